/// <summary>
/// The popups of the interface, opened over a screen.
/// </summary>
public enum PopupNames
{
	/// <summary>
	/// ConfirmPopup is the first member, so it has the value 0 and is the default of a PopupNames
	/// field that is never set.
	/// </summary>
	ConfirmPopup,
	ConfirmBuyPopup,
	ConfirmPurchasePopup,
	NotEnoughPopup,
	PausePopup,
	Store,
	Popup_NoNetwork,
	ConflictPopup,
	Facebook_Popup,
	UnlockPopUp,
	LevelUnlockPopup,
	VehicleSignPostPopup,
	PrestigePopupNew,
	TutorialGasPopup,
	TutorialBrakePopup,
	TutorialMascotPopup,
	SetCompletion_Popup,
	HighwayContinuePopup,
	HighwayHelpPopup,
	HighwayRequestRetryPopup,
	HighwayRewardPopup,
	HighwayUnlockPopup,
	PopupHtWUnlockCriteria,
	MultiplayerFreeStaminaPopup,
	UpgradePopup,
	RespawnPopup,
	CrossPromoPopup,
	/// <summary>
	/// Members are numbered in the order they are declared, so adding or moving one above this line
	/// changes the values of all the members after it.
	/// </summary>
	QuestPopup
}
