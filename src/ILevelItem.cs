/// <summary>
/// Anything inside a level block that the block tells about reset, pause, entering and leaving.
/// </summary>
public interface ILevelItem {
	void OnReset();
	void OnPause(bool isPause);
	void OnEntertBlock(ILevelBlock block);
	void OnLeaveBlock(ILevelBlock block);
	void OnPickingTime(float time);
}
