/// <summary>
/// Events of the game's own interface.
/// </summary>
public enum UIEventCode
{
	SelectVehicle,
	TopBar_SwitchTabClicked,
	TopBar_EnableStuntButton,
	StuntStart,
	StuntEnd,
	StuntAirStart,
	StuntAirEnd,
	ToggleRecordButton,
	ToggleBroadcastButton,
	Offer_Trigger,
	Offer_Claim,
	NewMessageAvailable
}
