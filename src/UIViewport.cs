using UnityEngine;

/// <summary>
/// Attach this to the camera that you want to be used as a viewable area on some other camera.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    private Camera mCam;

    void Start ()
    {
        mCam = GetComponent<Camera>();
        if(sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate ()
    {
        // Position this transform to match the desired rectangle
        if (topLeft != null && bottomRight != null)
        {
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
            // Screen points divided by screen size give 0..1 viewport values with y measured from
            // the bottom, so br.y is the bottom edge. Example: on a 1000x500 screen, tl (200,400)
            // and br (600,100) give x 0.2, y 0.2, width 0.4, height 0.6.
            var rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

            // The orthographic size scales with the rect's height, so fullSize applies only when
            // the rect fills the screen height.
            float size = fullSize * rect.height;

            if (rect != mCam.rect) mCam.rect = rect;
            if (mCam.orthographicSize != size) mCam.orthographicSize = size;
        }
    }
}
