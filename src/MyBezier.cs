using UnityEngine;

/// <summary>
/// A chain of cubic Bezier segments over world points laid out as anchor, handle, handle, anchor,
/// handle, handle, anchor ... A full loop closes the chain with one more segment back to the first
/// anchor. Time runs from 0 to 1 over the whole chain, each segment taking an equal share.
/// </summary>
public class MyBezier {
	Vector2[] points;

	public MyBezier(Vector2[] points) {
		this.points = points;
	}

	int SegmentAt(float t, bool isFullLoop, out float s, out int count) {
		count = isFullLoop ? points.Length / 3 : (points.Length - 1) / 3;
		float f = Mathf.Clamp01(t) * count;
		int i = Mathf.Min((int)f, count - 1);
		s = f - i;
		return i * 3;
	}

	Vector2 P(int i) {
		return points[i % points.Length];
	}

	public Vector2 GetPointAtTime(float t, bool isFullLoop) {
		float s, u;
		int count;
		int i = SegmentAt(t, isFullLoop, out s, out count);
		u = 1 - s;
		return u * u * u * P(i) + 3 * u * u * s * P(i + 1) + 3 * u * s * s * P(i + 2) + s * s * s * P(i + 3);
	}

	/// <summary>
	/// The derivative of the point by time, so it points along the curve.
	/// </summary>
	public Vector2 GetPointGradientAtTime(float t, bool isFullLoop) {
		float s, u;
		int count;
		int i = SegmentAt(t, isFullLoop, out s, out count);
		u = 1 - s;
		return count * (3 * u * u * (P(i + 1) - P(i)) + 6 * u * s * (P(i + 2) - P(i + 1)) + 3 * s * s * (P(i + 3) - P(i + 2)));
	}
}
