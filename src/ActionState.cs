/// <summary>
/// The hero's states; PlayerControllerDemo binds state_Enter, state_Update and state_Exit by these
/// names.
/// </summary>
public enum ActionState {
	stand,
	walk,
	run,
	accRun,
	slide,
	slideTurn,
	preJump,
	jump,
	passiveAir,
	passiveAirWithWind,
	land,
	attack,
	roll
}
