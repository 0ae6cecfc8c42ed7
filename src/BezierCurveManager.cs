using UnityEngine;

/// <summary>
/// Holds a Bezier chain (see MyBezier) whose points are local to this object, and moves along it
/// at constant speed: GetPositionAtTime(t) lies t / time of the curve's length from its start,
/// time being 1 until SetTime changes it. The points are taken into world space on first use and
/// kept there, so a curve carried by a moving parent (BezierPathMove) stays where it was.
/// </summary>
public class BezierCurveManager : MonoBehaviour {
	public Vector2[] points;
	public bool isFullLoop;

	const int SAMPLES = 200;

	MyBezier bezier;
	float[] lengths;
	float z;
	float time = 1;

	public bool IsFullLoop { get { return isFullLoop; } }

	public float Length { get { Build(); return lengths[SAMPLES]; } }

	void Build() {
		if (bezier != null) return;
		Vector2[] world = new Vector2[points.Length];
		for (int i = 0; i < points.Length; i++) {
			world[i] = transform.TransformPoint(points[i]);
		}
		bezier = new MyBezier(world);
		z = transform.position.z;
		// Arc length at each sample, so a distance can be turned back into curve time.
		lengths = new float[SAMPLES + 1];
		Vector2 last = bezier.GetPointAtTime(0, isFullLoop);
		for (int i = 1; i <= SAMPLES; i++) {
			Vector2 p = bezier.GetPointAtTime((float)i / SAMPLES, isFullLoop);
			lengths[i] = lengths[i - 1] + Vector2.Distance(last, p);
			last = p;
		}
	}

	/// <summary>
	/// Sets how long the whole curve takes, in the unit later times are given in.
	/// </summary>
	public void SetTime(float time) {
		this.time = time;
	}

	float CurveTime(float t) {
		Build();
		float d = Mathf.Clamp01(t / time) * lengths[SAMPLES];
		int i = 0;
		while (i < SAMPLES - 1 && lengths[i + 1] < d) i++;
		float seg = lengths[i + 1] - lengths[i];
		return (i + (seg > 0 ? (d - lengths[i]) / seg : 0)) / SAMPLES;
	}

	public Vector3 GetPositionAtTime(float t) {
		float s = CurveTime(t);
		Vector2 p = bezier.GetPointAtTime(s, isFullLoop);
		return new Vector3(p.x, p.y, z);
	}

	public Vector2 GetGradientAtTime(float t) {
		float s = CurveTime(t);
		return bezier.GetPointGradientAtTime(s, isFullLoop);
	}

	/// <summary>
	/// The curve in world space, for callers that sample it themselves.
	/// </summary>
	public MyBezier CopyBezier() {
		Build();
		return bezier;
	}
}
