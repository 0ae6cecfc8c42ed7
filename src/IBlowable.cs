using UnityEngine;

/// <summary>
/// Something a wind can push; the wind tells it when it comes in and goes out.
/// </summary>
public interface IBlowable {
	void _OnWindEnter(IBlowee wind);
	void _OnWindExit(IBlowee wind);
	Bounds GetBounds();
}
