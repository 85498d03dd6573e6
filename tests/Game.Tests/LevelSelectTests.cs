using System.Linq;
using Xunit;

/// <summary>The level select as the results' Continue and the garage's levels tab open it: its stages, the unlock of the next one and a tap on a stage.</summary>
public class LevelSelectTests : SceneTest
{
	static UILevelSelectScrollerItem[] Rows(UILevelSelectScreen screen)
	{
		return screen.GetComponentsInChildren<UILevelSelectScrollerItem>();
	}

	[Fact]
	public void ContinueAfterAFinishUnlocksTheNextStageWithItsPopupAndATapOnItRacesThere()
	{
		UIRaceScreen hud = Race.Open();
		StageInfo quarry = Game.SetLibrary.Stages[1];
		Race.Hold(hud, "Gas");
		Frames(1);
		Race.DriveTo(153f);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIResultsSP && !GestureController.WaitingForScreens));
		Race.Click(Game.ScreenManager.CurrentScreen, "Continue");

		UILevelSelectScreen screen = Assert.IsType<UILevelSelectScreen>(Game.ScreenManager.CurrentScreen);
		Assert.True(quarry.IsUnlocked);
		Assert.Null(Game.SetLibrary.GetPendingStageUnlock());
		UILevelUnlockPopup popup = Race.Popup<UILevelUnlockPopup>();
		Assert.Equal("2", StoreTests.Text(popup, "Panel/LevelNumber"));
		UILevelSelectScrollerItem[] rows = Rows(screen);
		Assert.Equal(new[] { "Countryside", "Quarry" }, rows.Select(r => StoreTests.Text(r, "Name")));
		Assert.False(rows[1].transform.Find("Locked").gameObject.activeSelf);
		Assert.True(rows[1].IsSelected && !rows[0].IsSelected);
		Race.Click(popup, "CloseButton");

		// Back leaves for the main screen, not for the results of the race that is over; the levels tab opens it again.
		FrontEndTests.BackKey();
		Assert.IsType<UIMainMenu>(Game.ScreenManager.CurrentScreen);
		FrontEndTests.Tap(FrontEndTests.Shown<UITopBar>(), "LevelsButton");
		Assert.Same(screen, Game.ScreenManager.CurrentScreen);
		rows = Rows(screen);

		// The tapped stage loads behind the loading overlay, then the main screen's race is on it.
		ScreenTests.Click(rows[1]);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIMainMenu));
		Assert.Same(quarry, Game.Level.StageInfo);
		Assert.Same(quarry, Game.Player.StageToLoad);
		Assert.Same(quarry, Game.Player.LastLoadedStage);
		Race.Click(Game.ScreenManager.CurrentScreen, "RaceButton");
		Assert.True(FramesUntil(() => hud.IsOpen && !GestureController.WaitingForScreens));
		Race.Hold(hud, "Gas");
		Frames(1);
		Assert.True(Game.Level.HasRaceStarted);
		Assert.Equal(398f, Game.Level.GetLevelDistance());
	}

	[Fact]
	public void ALockedStageTellsItsRuleAndLoadsNothingAndBackReturnsToTheGarage()
	{
		Boot.Start();
		StageInfo countryside = Game.SetLibrary.Stages[0];
		// The top bar's vehicles tab, then its levels tab, which the garage answers.
		FrontEndTests.Tap(FrontEndTests.Shown<UITopBar>(), "VehiclesButton");
		FrontEndTests.Tap(FrontEndTests.Shown<UITopBar>(), "LevelsButton");
		UILevelSelectScreen screen = Assert.IsType<UILevelSelectScreen>(Game.ScreenManager.CurrentScreen);
		UILevelSelectScrollerItem[] rows = Rows(screen);
		Assert.Equal(new[] { "1", "2" }, rows.Select(r => StoreTests.Text(r, "Number")));
		Assert.True(rows[0].IsSelected);
		Assert.True(rows[1].transform.Find("Locked").gameObject.activeSelf);
		Assert.Null(UnityEngine.Object.FindObjectOfType<UILevelUnlockPopup>());

		ScreenTests.Click(rows[1]);
		Frames(30);
		Assert.Same(countryside, Game.Level.StageInfo);
		Assert.Null(Game.Player.StageToLoad);
		Assert.Same(screen, Game.ScreenManager.CurrentScreen);
		Assert.Equal("Complete Countryside (level 1) to unlock", StoreTests.Text(screen, "UnlockRule"));

		Race.Click(screen, "BackButton");
		UIVehicleSelectScreen garage = Assert.IsType<UIVehicleSelectScreen>(Game.ScreenManager.CurrentScreen);

		// A locked truck's GoToLevelButton shows the stage that unlocks it selected.
		Race.Click(garage, "NextButton");
		Race.Click(garage, "NextButton");
		Race.Click(garage, "LockedPanel/GoToLevelButton");
		Assert.Same(screen, Game.ScreenManager.CurrentScreen);
		Assert.True(rows[1].IsSelected && !rows[0].IsSelected);
	}
}
