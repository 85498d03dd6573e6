using System;
using UnityEngine;

/// <summary>
/// What Unity does at launch and no more: builds the boot object from its data (Resources/Game), runs frames until
/// the boot queue has routed BOOT_GameStarted or the frame limit passes, and prints the screen that is open then.
/// The log goes to the console as the engine stand-in writes it. The command line reaches the game as it is.
/// </summary>
public static class Host
{
	private const string k_bootObject = "Game";
	private const int k_frameLimit = 3000;
	private const float k_frameTime = 1.0f / 30.0f;

	public static int Main(string[] args)
	{
		bool started = false;
		EventRouter.Global.Subscribe(BootCodes.BOOT_GameStarted, () => started = true);

		UnityEngine.Object.Instantiate(Resources.Load<GameObject>(k_bootObject));

		int frames = 0;
		while (!started && frames < k_frameLimit)
		{
			Engine.Step(k_frameTime);
			++frames;
		}

		ZalnoviaScreenBase screen = Game.ScreenManager != null ? Game.ScreenManager.CurrentScreen : null;
		Console.WriteLine(started ? "Game started after " + frames + " frames." : "Game not started after " + frames + " frames.");
		Console.WriteLine("Open screen: " + (screen != null ? screen.ScreenName.ToString() : "none"));
		return started ? 0 : 1;
	}
}
