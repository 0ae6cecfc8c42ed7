/// <summary>
/// A talk box controller's state; EMPTY means a new talk may start.
/// </summary>
public enum BoxControlState {
	EMPTY,
	TRANSITING,
	WAITING,
	WAITING_FOR_INPUT,
	FINISHED
}
