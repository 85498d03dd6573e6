/// <summary>
/// The stages of the boot, routed as persistent events so that a script that subscribes late still hears them.
/// </summary>
public enum BootCodes
{
	BOOT_DebugPanelInitialized,
	BOOT_PlatformInitialized,
	BOOT_GameInitialized,
	BOOT_GameStarted
}
