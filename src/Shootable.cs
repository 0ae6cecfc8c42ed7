/// <summary>
/// What a Shooter fires.
/// </summary>
public interface Shootable {
	void Shoot();
}
