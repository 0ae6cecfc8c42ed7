// Stand-in for SplineTrailRenderer: a trail with no points, only its maximum length.
using UnityEngine;

public class SplineTrailRenderer : MonoBehaviour {
	public float maxLength;

	public void Clear() {
	}
}
