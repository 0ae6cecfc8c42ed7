/// <summary>
/// The parent a TransitTrigger moves on when the hero enters it.
/// </summary>
public interface ITransitable {
	void TransitAction();
}
