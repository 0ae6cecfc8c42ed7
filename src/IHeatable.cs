/// <summary>
/// Something a HeatPlatform heats: it is shown the time left (-1 when it steps off) and told when it
/// overheats.
/// </summary>
public interface IHeatable {
	void OnShowRemainTime(float time);
	void OnOverHeat(HeatPlatform platform);
}
