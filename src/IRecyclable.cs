/// <summary>
/// A pooled object: Init when it is handed out, Recycle to give it back to the pool.
/// </summary>
public interface IRecyclable {
	void Init();
	void Recycle();
}
