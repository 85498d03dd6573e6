/// <summary>
/// The screens of the interface; one is open at a time.
/// </summary>
public enum ScreenNames
{
	MainScreen,
	VehicleSelect,
	LevelSelect,
	RaceScreen,
	ChallengeRaceScreen,
	ResultsSP2,
	HighwayScreen,
	Friends,
	Pvp,
	RaceEvent,
	MultiplayerInEvent,
	HUDPvP,
	MultiplayerResults
}
