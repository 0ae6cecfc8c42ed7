/// <summary>
/// The scene a LogicSection passes to its events.
/// </summary>
public class LogicScene {
}
