/// <summary>
/// Something that starts a talk by its conversation id.
/// </summary>
public interface ITalkable {
	void Talk(string id);
	void StoryTalk(string id);
}
