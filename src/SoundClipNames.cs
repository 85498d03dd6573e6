/// <summary>
/// One-shot sound clips, played by name with ZalnoviaAudioEventCode.PlayOneShotSound.
/// </summary>
public enum SoundClipNames
{
	CoinPickup,
	FuelPickup,
	OutOfFuel,
	NewRecord,
	PopupOpening1,
	PopupClosing1,
	Prestige,
	ResultsFanfare,
	ResultsLand,
	ResultsWhoosh,
	StoreOpen,
	HtwShowCards,
	HtwGetReward,
	HtwAbandon
}
