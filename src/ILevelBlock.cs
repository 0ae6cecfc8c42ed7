/// <summary>
/// The block a level item is told it entered or left.
/// </summary>
public interface ILevelBlock {
}
