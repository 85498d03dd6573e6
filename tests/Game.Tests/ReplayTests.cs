using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Ghosts and replays: the run recorded, kept and raced against, the friend's run from the server, the ghost's label.</summary>
public class ReplayTests : SceneTest
{
	public override void Dispose()
	{
		Race.SignOut();
		base.Dispose();
	}

	/// <summary>Races Countryside to its finish line and comes back to the race HUD.</summary>
	static UIRaceScreen Finish(UIRaceScreen hud)
	{
		Race.Hold(hud, "Gas");
		for (float x = 0f; x <= 150f; x += 15f)
		{
			Race.DriveTo(x);
			Race.Until(() => false, 6);
		}
		Race.DriveTo(153f);
		Assert.True(Race.Until(() => Game.ScreenManager.CurrentScreen is UIResultsSP));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
		Assert.True(Race.Until(() => hud.IsOpen && !GestureController.WaitingForScreens));
		return hud;
	}

	[Fact]
	public void TheBestRunIsKeptAndRacedAsAGhostThatReplaysIt()
	{
		// A new install's first race is against the stage's first ghost, labelled with its name, time and avatar.
		UIRaceScreen first = Race.Open();
		Assert.Equal("OpponentMicro", Game.Level.OpponentTruck.name);
		Transform label = first.transform.Find("GhostLabel");
		Assert.Equal("Ace 0:45.00", label.Find("Name").GetComponent<Text>().text + " " + label.Find("Score").GetComponent<Text>().text);
		Assert.Same(Game.GhostAvatars[0].texture, label.Find("Avatar").GetComponent<RawImage>().texture);
		Finish(first);
		ReplayDescription best = Game.ReplayManager.GetGhostReplay(1);
		RaceRecorder.RaceData run = RaceRecorder.ExtractData(best.ghostData, true);
		Assert.Equal("Micro", run.m_truckType);
		// The recording ends over the finish line.
		Assert.Equal(153, run.m_distance);
		Assert.True(run.m_samples.Count >= 10, run.m_samples.Count.ToString());

		// The level select unlocks Quarry; the app sent to the background and closed keeps that and the race's result.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.LevelSelect);
		Frames(2);
		ZalnoviaSingleton<Game>.Get.SendMessage("OnApplicationPause", true);
		// Read back from the device on the next launch, the ghost is still the personal best.
		Boot.Restart();
		StageInfo countryside = Game.SetLibrary.FindStageByName("Countryside");
		Assert.True(Game.SetLibrary.FindStageByName("Quarry").IsUnlocked);
		Assert.True(countryside.IsCompleted);
		Assert.Equal(1, countryside.Runs);
		Assert.NotEqual("0m", countryside.PbAsString);
		Assert.Equal(152, ZalnoviaSaveManager<Save>.Current.m_metresTravelled);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIRaceScreen && !GestureController.WaitingForScreens));
		UIRaceScreen hud = (UIRaceScreen)Game.ScreenManager.CurrentScreen;
		best = Game.Level.OpponentReplayDesc;
		Assert.Equal(ReplayManager.ReplayType.PersonalBest, best.replayType);
		Assert.Equal(152, best.distanceCovered);
		Assert.Equal("OpponentMicro", Game.Level.OpponentTruck.name);

		// The label over the ghost: "PB" and its time, the player's avatar.
		label = hud.transform.Find("GhostLabel");
		Assert.True(label.gameObject.activeSelf);
		Assert.Equal("PB", label.Find("Name").GetComponent<Text>().text);
		Assert.Equal(string.Format("0:{0:00.00}", best.timeTaken), label.Find("Score").GetComponent<Text>().text);
		Assert.Same(Game.DefaultAvatar, label.Find("Avatar").GetComponent<RawImage>().texture);

		// From the first pedal the ghost's truck runs the recorded poses and pedals.
		Race.Hold(hud, "Gas");
		Frames(30);
		TruckController ghost = Game.Level.OpponentTruckController;
		Assert.True(ghost.RightInput);
		Assert.InRange(ghost.PlayerPosition, run.m_samples[3].m_positions[0].x, run.m_samples[5].m_positions[0].x);
		Assert.Equal(ghost.PlayerPosition, Game.Level.OpponentPosition);
		// Past its last sample the ghost stands where the run ended, its pedals up.
		Frames(60);
		Assert.False(ghost.RightInput);
		Assert.Equal(run.m_samples[run.m_samples.Count - 1].m_positions[0].x, ghost.PlayerPosition);
	}

	[Fact]
	public void TheRunOfTheFriendAheadComesFromTheServerAndIsRacedUnderTheirName()
	{
		UIRaceScreen hud = Finish(Race.Open());
		byte[] run = Game.ReplayManager.GetGhostReplay(1).ghostData;
		Dictionary<string, object> ghost = new Dictionary<string, object> { { "distanceCovered", 152 }, { "displayName", "Ann" }, { "fbid", "ann" }, { "ghostData", Convert.ToBase64String(run) } };
		Race.SignIn(request =>
		{
			switch (request.EndPoint)
			{
				case "api/social/leaderboard/1":
					Dictionary<string, object> ann = new Dictionary<string, object> { { "socialId", "ann" }, { "socialDisplayName", "Ann" }, { "zalnoviaId", "zAnn" }, { "vehicle", "Micro" }, { "distance", 152 }, { "time", 90 } };
					return new Dictionary<string, object> { { "leaderboard", new List<object> { ann } } };
				case "api/social/ghost/1":
					return ghost;
			}
			return null;
		});

		// Ann finished ahead: the first pedal asks for her run, whose answer lacks its time and is not kept.
		Race.Hold(hud, "Gas");
		Frames(1);
		Assert.Null(Game.ReplayManager.GetSocialReplay(1));
		ghost["timeTaken"] = 0.9f;
		Game.Level.StageInfo.Leaderboard.GetSocialLeaderboard(true);
		ReplayDescription friend = Game.ReplayManager.GetSocialReplay(1);
		Assert.Equal("Ann", friend.displayName);
		Assert.Equal("FB:ann", friend.avatarInfo);
		Assert.Equal(ReplayManager.ReplayType.Social, friend.replayType);
		// Her recording tells how far and how long.
		Assert.Equal(153, friend.distanceCovered);
		Assert.Same(friend, Game.ReplayManager.GetGhostReplay(1));

		// The next race is against her, labelled with her name and time.
		Race.Hold(hud, "Gas", false);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
		Assert.True(FramesUntil(() => hud.IsOpen && !GestureController.WaitingForScreens));
		Assert.Same(friend, Game.Level.OpponentReplayDesc);
		Transform label = hud.transform.Find("GhostLabel");
		Assert.Equal("Ann", label.Find("Name").GetComponent<Text>().text);
		Assert.Equal(string.Format("0:{0:00.00}", friend.timeTaken), label.Find("Score").GetComponent<Text>().text);
	}
}
