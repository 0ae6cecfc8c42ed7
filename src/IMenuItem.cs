/// <summary>
/// A menu a MenuController shows and dismisses.
/// </summary>
public interface IMenuItem {
	void OnShow(System.Action doneCallback);
	void OnDismiss(System.Action doneCallback);
}
