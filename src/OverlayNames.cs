/// <summary>
/// The overlays of the interface, shown over screens and popups.
/// </summary>
public enum OverlayNames
{
	TopBar,
	TopBar3,
	TopBarBack,
	HUD_Overlay,
	HudFtueOverlay,
	HUD_FTUE_Overlay_ABTest,
	OutOfFuel,
	FTUE,
	FTUE_Customisation,
	FTUE_TryUpgrading,
	FTUE_TryUpgradeSpeed,
	FTUE_HTW,
	FTUE_HTW_Bomb
}
