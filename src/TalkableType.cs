/// <summary>
/// Which ITalkable call a talk trigger makes.
/// </summary>
public enum TalkableType {
	Talk,
	StoryTalk
}
