/// <summary>
/// A movement a Movement component holds.
/// </summary>
public interface IMovement {
}
