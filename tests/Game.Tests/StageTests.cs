using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The stage catalogue (SetLibrary, StageInfo) and each stage's leaderboard.</summary>
public class StageTests : SceneTest
{
	public override void Dispose()
	{
		Race.SignOut();
		base.Dispose();
	}

	static Dictionary<string, object> Friend(string name, int distance, int? hundredths)
	{
		Dictionary<string, object> entry = new Dictionary<string, object> { { "socialId", name.ToLower() }, { "socialDisplayName", name }, { "zalnoviaId", "z" + name }, { "vehicle", "Buggy" }, { "distance", distance } };
		if (hundredths.HasValue)
		{
			entry["time"] = hundredths.Value;
		}
		return entry;
	}

	[Fact]
	public void StagesAreNumberedFoundChainedAndUnlockedInOrder()
	{
		Boot.Start();
		SetLibrary library = Game.SetLibrary;
		StageInfo countryside = library.Stages[0];
		StageInfo quarry = library.Stages[1];

		Assert.Equal(new[] { 1, 2 }, library.Stages.ConvertAll(s => s.LevelIndex));
		Assert.Same(quarry, library.FindStageById(2));
		Assert.Same(quarry, library.FindStageByName("Quarry"));
		// A name or id that no stage has gives the first stage.
		Assert.Same(countryside, library.FindStageById(9));
		Assert.Same(countryside, library.FindStageByName("Moon"));
		Assert.Same(library.Sets[0], library.GetSetByStageId(2));
		Assert.Same(quarry, library.GetNextStage(countryside));
		Assert.Same(countryside, library.GetPreviousStage(quarry));
		// Past either end the stage itself, without an error.
		Assert.Same(countryside, library.GetPreviousStage(countryside));
		Assert.Same(quarry, library.GetNextStage(quarry));
		Assert.DoesNotContain(m_log, l => l.StartsWith("Error: No"));

		// Quarry unlocks once Countryside is complete; unlocking its set in multiplayer unlocks it there.
		Assert.True(countryside.IsUnlocked);
		Assert.False(quarry.IsUnlocked);
		Assert.Null(library.GetPendingStageUnlock());
		countryside.DebugSetCompleted(true);
		Assert.Same(quarry, library.GetPendingStageUnlock());
		Assert.Equal("Complete Countryside (level 1) to unlock", quarry.m_unlockCriteria[0].ToString());
		Assert.False(library.IsSetUnlockedInMultiplayer(0));
		library.UnlockSetInMultiplayer(0, true);
		Assert.True(quarry.IsUnlocked);
		Assert.True(library.IsSetUnlockedInMultiplayer(0));
		Assert.Null(library.GetPendingStageUnlock());

		// The server's boards by stage id; an unknown id or a key that is no id is told.
		library.SetStateFromServer(new Dictionary<string, object>
		{
			{ "leaderboards", new Dictionary<string, object> { { "2", new List<object> { Friend("Ann", 398, 8000) } }, { "7", new List<object>() }, { "x", new List<object>() } } }
		});
		Assert.Equal("Ann", quarry.Leaderboard.GetEntry(0).m_name);
		Assert.Equal(80f, quarry.Leaderboard.GetEntry(0).m_timeInSeconds);
		Assert.Contains("Error: SetLibrary.SetStateFromServer: Could not find stage for id 7", m_log);
		Assert.Contains("Error: SetLibrary.SetStateFromServer: Invalid level id x", m_log);

		// The debug panel draws the "Stages" section, each stage open.
		Object.FindObjectOfType<Game>().gameObject.AddComponent<DebugPanel>();
		countryside.ExpandDebug = true;
		Frames(2);
		Assert.Contains("Stages", DebugPanelTests.Titles());
		Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void FirstLevelCohortsRaceAnotherFirstStageWhichUnlocksTheSecond()
	{
		Boot.Start();
		SetLibrary library = Game.SetLibrary;
		StageInfo countryside = library.Stages[0];

		ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort = 1;
		library.Init();
		Assert.Same(library.m_level1B, library.Stages[0]);
		Assert.Equal(1, library.m_level1B.LevelIndex);
		Assert.Same(library.m_level1B, library.Stages[1].m_unlockCriteria[0].Stage);

		ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort = 2;
		library.Init();
		Assert.Same(library.m_level1C, library.Stages[0]);

		ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort = 0;
		library.Reset();
		Assert.Same(countryside, library.Stages[0]);
		Assert.Same(countryside, library.Stages[1].m_unlockCriteria[0].Stage);
	}

	[Fact]
	public void RunsClimbTheBoardWithTheServersFriendsPayForTheOvertakesAndTheBoardIsKept()
	{
		UIRaceScreen hud = Race.Open();
		Leaderboard board = Game.Level.StageInfo.Leaderboard;
		System.Func<string[]> names = () => System.Linq.Enumerable.Range(0, board.NumEntries).Select(i => board.GetEntry(i).m_name).ToArray();
		// The built-in ghosts: Ace finished in 45 s, Dusty stopped at 90.
		Assert.Equal(new[] { "Ace", "Dusty" }, names());

		// Signed in with Facebook, the first pedal fetches the friends' board: Ann finished in 40 s, Bob stopped at 60.
		Race.SignIn(request => request.EndPoint == "api/social/leaderboard/1"
			? new Dictionary<string, object> { { "leaderboard", new List<object> { Friend("Bob", 60, null), Friend("Ann", 152, 4000) } } }
			: null);
		UIResultsSP results = Race.CrashAt(hud, 100f);
		Assert.Equal(new[] { "Ann", "Ace", "You", "Dusty", "Bob" }, names());
		Assert.Equal(2, board.NumFriends);
		Assert.False(board.PlayerBeatsAllFriends);

		// Leaving the results pays the ghost overtaken (Dusty, 20) and the friend (25) once.
		Race.Click(results, "Continue");
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.VehicleSelect && Game.Currency.GetBalance("MicroCoins") == 45));
		board.IssueAllRewards();
		Assert.Equal(45, Game.Currency.GetBalance("MicroCoins"));

		Race.SignOut();
		Boot.Restart();
		board = Game.Level.StageInfo.Leaderboard;
		Assert.Equal(new[] { "Ann", "Ace", "You", "Dusty", "Bob" }, names());
		Assert.Equal(2, board.PlayerIndex);
		Assert.Equal(100, board.PlayerEntry.m_distance);
		Assert.Equal(0, Leaderboard.CompareResults(null, null));
	}

	[Fact]
	public void EachUnlockPopupTellsOnlyTheStageOrTruckItIsOpenedFor()
	{
		Boot.Start();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.VehicleSelect && !GestureController.WaitingForScreens));
		StageInfo quarry = Game.SetLibrary.Stages[1];
		ZalnoviaScreenManager.OpenPopup(PopupNames.UnlockPopUp, quarry);
		UIUnlockPopup forStage = Race.Popup<UIUnlockPopup>();
		Assert.Equal(quarry.LocalisedName, forStage.transform.Find("Anim/Body").GetComponent<ZalnoviaText>().LocalisationParameter);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Frames(2);

		// The truck's popup is a popup of its own: no stage of the one before is left in it.
		Truck buggy = Game.TruckLibrary.GetTruck("Buggy");
		ZalnoviaScreenManager.OpenPopup(PopupNames.UnlockPopUp, buggy);
		UIUnlockPopup forTruck = Race.Popup<UIUnlockPopup>();
		Assert.True(forStage == null);
		Assert.Equal(buggy.LocalisedName, forTruck.transform.Find("Anim/Body").GetComponent<ZalnoviaText>().LocalisationParameter);
	}
}
