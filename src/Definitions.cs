/*
 * Declares the enums and listener interfaces shared across the program, with no state or logic.
 * Enums without explicit values number from zero in declaration order. The interfaces only fix
 * method shapes for implementers.
 */
using System.Collections.Generic;
using UnityEngine;

public enum AmbientClipNames
{
	None,
	AtmosphereBeach,
	AtmosphereCity,
	AtmosphereMountain,
}

/// <summary>
/// None is 0, so an unassigned ButtonActionType defaults to it; inserting a member anywhere but the
/// end renumbers every member after it, and any stored value would then read back as a different
/// member.
/// </summary>
public enum ButtonActionType
{
	None,
	GoToScreen,
	OpenPopup,
	OnBackButton,
	Close,
	Confirm,
	Cancel,
	Prev,
	Next,
	ToggleExpanded,
	ToggleSelected,
	QuitApp,
	Custom,
	ClosePopup,
	Dismiss,
}

public enum ButtonAnimationNames
{
	None,
	Default,
	PressureSensitive,
	Custom,
}

public enum ColorValues
{
	R, G, B, A, Hue, Saturation, Value
}

public enum FeedbackEventCode
{
	CurrencySpend,
	LevelSelect,
	VehicleSelect,
	MascotTrigger,
	VehicleExplode,
	CoinPickup,
	PipeExplode
}

/// <summary>
/// Unlike the other enums here, None comes last and equals 7, so the default value 0 is
/// SelectionChange.
/// </summary>
public enum HapticFeedbackType
{
	SelectionChange,
	ImpactLight,
	ImpactMedium,
	ImpactHeavy,
	Success,
	Warning,
	Failure,
	None
}

public enum HighwayEventCode
{
	GetState,
	Start,
	NextMile,
	RetryMile,
	Abandon,
	AwardAllPrizes,
	CardSelected,
	ShowCards,
	UpdatePrizes,
	FailWin,
	FailExit,
	QueryReady_State,
	QueryReady_Bank,
	QueryReady_Retry,
	QueryReady_Abandon,
	QueryReady_Continue
}

/// <summary>
/// With None set to -1, PlayOneShotSound is 0 and StopAmbient is 6, so
/// default(ZalnoviaAudioEventCode) is PlayOneShotSound, not None.
/// </summary>
public enum ZalnoviaAudioEventCode
{
	None = -1,
	PlayOneShotSound,
	PlayMusic,
	StopMusic,
	SetSFXVolume,
	SetMusicVolume,
	PlayAmbient,
	StopAmbient,
}

/// <summary>
/// Same layout as the audio codes: None is -1, GoToScreen is 0 and HapticFeedback is 12.
/// </summary>
public enum ZalnoviaUIEventCode
{
	None = -1,
	GoToScreen,
	OpenPopup,
	ClosePopup,
	Back,
	RaycastAndBack,
	ScreenOpened,
	CloseUnusedOverlays,
	OpenOverlay,
	CloseOverlay,
	Prewarm,
	FindUITag,
	RefreshContent,
	HapticFeedback
}

/// <summary>
/// N is the first member and so equals 0, the default value; regional variants such as ES_MX and
/// ZH_TW are separate members whose values depend on their position.
/// </summary>
public enum LanguageCode
{
	N, AA, AB, AF, AM, AR, AS, AY, AZ, BA, BE, BG, BH, BI, BN, BO, BR, CA, CO, CS, CY, DA, DE, DZ, EL, EN, EO,
	ES, ES_MX, ES_419, ET, EU, FA, FI, FJ, FO, FR, FY, GA, GD, GL, GN, GU, HA, HI, HE, HR, HU, HY, IA, ID, IE,
	IK, IN, IS, IT, IU, IW, JA, JI, JW, KA, KK, KL, KM, KN, KO, KS, KU, KY, LA, LN, LO, LT, LV, MG, MI, MK, ML, MN,
	MO, MR, MS, MT, MY, NA, NE, NL, NO, OC, OM, OR, PA, PL, PS, PT, PT_BR, PT_PT, QU, RM, RN, RO, RU, RW, SA, SD, SG,
	SH, SI, SK, SL, SM, SN, SO, SQ, SR, SS, ST, SU, SV, SW, TA, TE, TG, TH, TI, TK, TL, TN, TO, TR, TS, TT, TW, UG,
	UK, UR, UZ, VI, VO, WO, XH, YI, YO, ZA, ZH, ZH_CN, ZH_TW, ZU
}

public enum LimitToTypeListOptions
{
	SpecifiedOnly, SpecifiedAndDerived
}

public enum LocalisationFilters
{
	ALL_KEYS, UI, FTUE, STAGES, VEHICLES, DAILY, CUSTOM
}

public interface IScreenEventListener
{
	void Open();
	void Close();
	void OnBackButton();
	/// <summary>
	/// Omitting source passes null, so implementations must handle a null GameObject.
	/// </summary>
	void Confirm(GameObject source = null);
	void Cancel(GameObject source = null);
	void Prev(GameObject source = null);
	void Next(GameObject source = null);
	void GoToScreen(ScreenNames target, GameObject source = null);
	void OpenPopup(PopupNames target, GameObject source = null);
	void Select(int index, GameObject source = null);
	void Deselect(int index, GameObject source = null);
}

public interface IItemEventListener
{
	void ToggleExpanded();
	void ToggleSelected();
	int Index { get; }
	bool IsSelected { get; }
}

public interface IScreenTransitionListener
{
	void RefreshContent(object payload);
	void OnWillTransitionIn();
	void OnHasTransitionedIn();
	void OnWillTransitionOut();
	void OnHasTransitionedOut();
}

public interface IRapidActionListener
{
	/// <summary>
	/// Only the start call returns a bool; the other three return void.
	/// </summary>
	bool RapidActionStart(RapidActionType action, string custom, GameObject source);
	void RapidActionEnd(RapidActionType action, string custom, GameObject source);
	void RapidAction(RapidActionType action, string custom, GameObject source);
	void RapidActionPressure(RapidActionType action, float pressure, string custom, GameObject source);
}

public interface IGoogleSheetRoot
{
	void SetWorkSheets(IEnumerable<ScriptableObject> worksheets);
}

public interface IGoogleWorksheet
{
	/// <summary>
	/// Entries arrive as a non-generic IEnumerable, so elements come through as object and must be
	/// cast.
	/// </summary>
	void SetEntries(System.Collections.IEnumerable entries);
}

public interface ICloneAndDeprecate
{
	bool WasJustAdded { get; set; }
}
