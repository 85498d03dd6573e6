/// <summary>
/// Events of the game: level, network, player level, offers, store and trucks.
/// </summary>
public enum GameEventCode
{
	Level_Reset,
	Level_Quit,
	Level_UnPaused,
	Level_Finished,
	Checkpoint_Reached,
	Network_RequestStarted,
	Network_RequestSucceeded,
	Network_RequestFailed,
	Network_RequestRetried,
	Network_ReceivedUserProfile,
	Network_BootSyncComplete,
	Network_BootSyncFailed,
	PlayerLevel_LevelChanged,
	PlayerLevel_XPChanged,
	PlayerOffers_OfferTriggered,
	PlayerOffers_OfferClaimed,
	PlayerOffers_OfferClaimFailed,
	Products_StorePurchaseValidateSucceeded,
	Products_StorePurchaseValidateFailed,
	Truck_Unlocked
}
