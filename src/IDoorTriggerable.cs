/// <summary>
/// A target a LanternKey activates, with the key's activeIndex.
/// </summary>
public interface IDoorTriggerable {
	void OnActive(int index);
}
