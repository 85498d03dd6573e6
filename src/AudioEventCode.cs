/// <summary>
/// Sound events of the game, routed from scripts and animation events to the audio players.
/// </summary>
public enum AudioEventCode
{
	BombTimer,
	RunOutOfFuel,
	SuccessStunt,
	SuccessWheelie,
	SuccessBigAir,
	FuelCollected,
	HawkCry,
	BigAirLoop,
	CrowdCheering,
	BridgeCrumble,
	RopeBridge,
	GiftOpens,
	GiftContentsAppear,
	GiftCoins,
	GiftDiamond,
	GiftTruck,
	RaceWon,
	RaceLost,
	UIEngineRev,
	SetMusicVolumeMultiplier
}
