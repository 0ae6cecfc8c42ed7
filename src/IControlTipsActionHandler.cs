/// <summary>
/// The action behind a control tip.
/// </summary>
public interface IControlTipsActionHandler {
	bool DoTipsAction();
	bool CanDoTipsAction();
	void SetCanDoTipsAction(bool can);
}
