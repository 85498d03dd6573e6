/*
 * Boots the real game with Boot.Start and Boot.Restart and checks what a launch leaves behind: the
 * save and onboarding step, the loaded stages, truck and stage, and the opening screen and popups.
 * It also checks how command-line switches and a corrupt or reset save change a launch. A restart
 * reads what the earlier run wrote, so each test sets and saves what it needs before restarting.
 */
using UnityEngine;
using Xunit;

public class BootTests : SceneTest
{
	[Fact]
	public void FirstStartCreatesTheSaveLoadsTruckAndStageAndOpensTheMainScreen()
	{
		Game game = Boot.Start();

		Assert.True(ZalnoviaSaveManager<Save>.HasSave(Game.k_saveName));
		Assert.Equal(OnBoardingStep.Skipped, ZalnoviaSaveManager<Save>.Current.m_onboardingStep);
		Assert.Equal(new[] { 1, 2 }, Game.SetLibrary.Stages.ConvertAll(s => s.LevelIndex));
		Assert.All(Game.SetLibrary.Stages, s => Assert.True(s.Initialized));
		foreach (Truck truck in Game.TruckLibrary.Trucks)
		{
			// Every truck's currency pref exists and holds 0. The -1 default would show that the
			// pref was never written.
			Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("Currency_" + truck.CurrencyName, -1));
		}
		Assert.Equal("Micro", Game.Player.LoadedTruck.Name);
		Assert.NotNull(Game.Player.LoadedTruck.TruckController);
		Assert.Equal("Countryside", Game.Level.StageInfo.m_name);
		Assert.Same(Game.Level.StageInfo, Game.Player.SelectedStage);
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Facebook_Popup));
		// A boot that logged an exception fails here, even though it reached the main screen.
		Assert.DoesNotContain(m_log, line => line.StartsWith("Exception"));

		// The customisation hint once shown, the app quits: the save in memory is written.
		ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased = 3;
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Game.Currency.AddToBalance(new Currency.Amount("Workshop", 1));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		Assert.True(FramesUntil(() => Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_Customisation)));
		game.SendMessage("OnApplicationQuit");
		Boot.Restart();

		// A restart builds a new Game instance, because the launch destroys every object of the
		// earlier run.
		Assert.NotSame(game, ZalnoviaSingleton<Game>.Get);
		Assert.Equal(3, ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased);
		Assert.Equal(OnBoardingStep.Skipped, ZalnoviaSaveManager<Save>.Current.m_onboardingStep);
		// The opening popup shows on the first launch only.
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.Facebook_Popup));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		// Also waits until the gesture controller stops waiting for screens, so the overlay check
		// is not made in the middle of a transition.
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIVehicleSelectScreen && !GestureController.WaitingForScreens));
		Assert.False(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_Customisation));
	}

	[Fact]
	public void RestartLoadsTheLastStageAndTheLastTruckOnlyWhenUnlocked()
	{
		Boot.Start();
		StageInfo quarry = Game.SetLibrary.FindStageByName("Quarry");
		// The stage and truck are set only in memory here. The restart shows that the stage comes
		// back, but a locked truck falls back to Micro.
		ZalnoviaSingleton<Game>.Get.LastLoadedStage = quarry;
		Game.Player.LoadTruck("Buggy", true);

		Boot.Restart();
		Assert.Equal("Quarry", Game.Level.StageInfo.m_name);
		Assert.Equal("Micro", Game.Player.LoadedTruck.Name);

		// The truck is unlocked in the save and the save is written locally before the truck is
		// loaded again; together these let the next restart keep Buggy.
		ZalnoviaSaveManager<Save>.Current.GetDataForTruck(VehicleType.Buggy).m_isUnlocked = true;
		ZalnoviaSaveManager<Save>.SaveLocal();
		Game.Player.LoadTruck("Buggy", true);
		Boot.Restart();
		Assert.Equal("Buggy", Game.Player.LoadedTruck.Name);
	}

	[Fact]
	public void AnUnreadableSaveIsReplacedByANewOne()
	{
		Boot.Start();
		ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased = 3;
		ZalnoviaSaveManager<Save>.SaveLocal();
		// Overwrites the saved file with text that is not valid JSON, so the next load fails to
		// parse it.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, Game.k_saveName + ".json"), "{ not json");

		Boot.Restart();

		Assert.Contains(m_log, line => line.StartsWith("Error: ZalnoviaSaveManager: save 'save' could not be loaded"));
		Assert.Equal(0, ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased);
		// The replacement save was written back, so a new local load of it succeeds.
		Assert.True(ZalnoviaSaveManager<Save>.LoadlLocal(Game.k_saveName));
	}

	[Fact]
	public void ResetSwitchStartsANewSaveAndClearsTheDevicePrefs()
	{
		Boot.Start();
		ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased = 3;
		ZalnoviaSaveManager<Save>.SaveLocal();
		Game.Settings.EnableNotifications = false;

		// The -reset switch clears both the save and a setting that a plain restart would keep.
		Boot.Restart("-reset");

		Assert.Equal(0, ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased);
		Assert.True(Game.Settings.EnableNotifications);
	}

	[Fact]
	public void SkipTutorialUnlockAllAndLanguageSwitches()
	{
		try
		{
			Boot.Start("-skiptutorial", "-unlockAll", "-language", "fr");

			Save save = ZalnoviaSaveManager<Save>.Current;
			Assert.Equal(OnBoardingStep.Complete, save.m_onboardingStep);
			Assert.True(save.m_multiplayerSave.m_tutorialShown);
			Assert.All(Game.TruckLibrary.Trucks, t => Assert.True(t.IsUnlocked));
			Assert.All(Game.SetLibrary.Stages, s => Assert.True(s.IsUnlocked));
			Assert.Equal("Annuler", ZalnoviaCore.Localise("BUTTON_CANCEL"));
			Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		}
		finally
		{
			// Switching back inside finally keeps later tests in English even when an assertion
			// here fails.
			Language.SwitchLanguage("EN");
		}
	}
}
