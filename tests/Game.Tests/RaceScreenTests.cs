using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The screens of a race: the HUD, the pause popup, the input record and playback tool, the respawn popup and the results.</summary>
public class RaceScreenTests : SceneTest
{
	public override void Dispose()
	{
		ZalnoviaAnalytics.ReceiveABTestData(new System.Collections.Generic.Dictionary<string, object>());
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	static string Text(Component screen, string path)
	{
		return screen.transform.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void PedalsDriveTheTruckAndTheHudShowsDistanceTimeFuelAndTurbo()
	{
		UIRaceScreen hud = Race.Open(0, () => Game.Player.LoadedTruck.SelectedPrestigeLevel = 1);
		ZalnoviaRapidActionButton turbo = hud.transform.Find("Turbo").GetComponent<ZalnoviaRapidActionButton>();
		Assert.True(turbo.gameObject.activeSelf);
		Assert.Equal("x1", Text(hud, "Turbo/Count"));

		Race.Hold(hud, "Brake");
		Frames(1);
		Assert.True(Game.Level.HasRaceStarted);
		Assert.True(Race.Truck.LeftInput);
		Race.Hold(hud, "Brake", false);
		Race.Hold(hud, "Gas");
		Frames(1);
		Assert.False(Race.Truck.LeftInput);
		Assert.True(Race.Truck.RightInput);

		Race.DriveTo(50f);
		Frames(59);
		Assert.Equal("50m", Text(hud, "Distance"));
		Assert.Equal("0:01.00", Text(hud, "Time"));
		Assert.Equal("0m", Text(hud, "PersonalBest"));
		Image fuel = hud.transform.Find("FuelBar").GetComponent<Image>();
		Assert.Equal(Race.Truck.FuelLevel, fuel.fillAmount);
		Assert.True(fuel.fillAmount < 1f);

		// One boost a prestige level, pushing with the stunt tracker's force times the truck's scale: the button is off
		// while it runs and after the last one.
		Game.Player.LoadedTruck.BoostForceScale = 2f;
		Race.Hold(hud, "Turbo");
		Frames(2);
		Assert.True(Race.Truck.IsBoosting);
		Assert.Equal(20f, Vector2.Dot(Race.Truck.RigidBodyNear.m_lastForce, Race.Truck.TransformNear.right), 3);
		Assert.Equal(1, Game.Level.NumBoostsUsed);
		Assert.False(turbo.interactable);
		Assert.True(FramesUntil(() => !Race.Truck.IsBoosting));
		Frames(1);
		Assert.Equal("x0", Text(hud, "Turbo/Count"));
		Assert.False(turbo.interactable);

		// An empty tank shows the out-of-fuel overlay; back then ends the run for the respawn popup.
		Assert.True(FramesUntil(() => Race.Truck.FuelLevel <= 0f, 6000));
		Frames(1);
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.OutOfFuel));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Assert.Equal(Player.CauseOfDeath.NoFuel, Race.Truck.CauseOfDeath);
		Race.Popup<UIRespawn>();
		Assert.False(Game.ScreenManager.IsOverlayOpen(OverlayNames.OutOfFuel));
	}

	[Fact]
	public void PausePopupStopsTimeSetsTheSoundAndResumesRestartsOrQuits()
	{
		UIRaceScreen hud = Race.Open(0, () => Game.Player.LoadedTruck.SelectedPrestigeLevel = 1);
		// The race plays its stage's ambient loop (Countryside is tropical: the beach); a coin plays on the sound effects.
		Transform audio = Object.FindObjectOfType<ZalnoviaAudioManager>().transform;
		AudioSource sfx = audio.Find("SoundEffects").GetComponent<AudioSource>();
		AudioSource ambient = audio.Find("Ambient").GetComponent<AudioSource>();
		AudioSource musicSource = Object.FindObjectOfType<StreamedMusicFixer>().GetComponent<AudioSource>();
		Assert.True(ambient.isPlaying);
		Assert.Equal("AtmosphereBeach", ambient.clip.name);
		Race.Hold(hud, "Gas");
		Assert.False(sfx.isPlaying);
		Object.FindObjectOfType<CoinObject>().SendMessage("OnTriggerEnter2D", Race.Truck.TransformNear.GetComponent<Collider2D>());
		Assert.True(sfx.isPlaying);
		Race.DriveTo(40f);
		Frames(10);
		Race.Hold(hud, "Gas", false);

		// Muted for an ad, as the respawn popup does around one: both volumes to 0, and back.
		Game.Settings.MuteAllSounds(true);
		Frames(30);
		Assert.Equal(0f, sfx.volume);
		Assert.Equal(0f, ambient.volume);
		Assert.Equal(0f, musicSource.volume);
		Game.Settings.MuteAllSounds(false);
		Frames(30);
		Assert.Equal(1f, sfx.volume);
		Assert.Equal(1f, musicSource.volume);

		// The front-end music plays from the boot on into the race; the pause popup's music toggle turns it off and on.
		Assert.True(musicSource.isPlaying);
		Assert.Equal("FrontendMusic", musicSource.clip.name);
		Race.Click(hud, "Pause");
		UIPausePopup pause = Race.Popup<UIPausePopup>();
		Assert.Equal(0f, Time.timeScale);
		float time = Game.Level.RaceTime;
		Frames(30);
		Assert.Equal(time, Game.Level.RaceTime);

		// The toggles show the settings and set them.
		Toggle music = pause.transform.Find("Music").GetComponent<Toggle>();
		Assert.True(music.isOn);
		Race.Click(pause, "Music");
		Assert.Equal(0f, Game.Settings.MusicVolume);
		Race.Click(pause, "Sfx");
		Assert.Equal(0f, Game.Settings.SfxVolume);
		Frames(30);
		Assert.Equal(0f, musicSource.volume);
		Race.Click(pause, "Music");
		Assert.Equal(1f, Game.Settings.MusicVolume);
		Frames(30);
		Assert.True(musicSource.isPlaying && musicSource.volume == 1f);

		bool unpaused = false;
		EventRouter.Global.Subscribe(GameEventCode.Level_UnPaused, () => unpaused = true);
		Race.Click(pause, "Resume");
		Assert.True(unpaused);
		Assert.False(Game.ScreenManager.IsAnyPopupOpen());
		Assert.True(FramesUntil(() => Time.timeScale == 1f && Game.Level.RaceTime > time));

		// Restart (paused by the device's back key): the same race from the start, waiting for the pedal, its turbo back.
		Race.Hold(hud, "Turbo");
		Assert.True(FramesUntil(() => Text(hud, "Turbo/Count") == "x0"));
		FrontEndTests.BackKey();
		Race.Click(Race.Popup<UIPausePopup>(), "Restart");
		Assert.False(Game.Level.HasRaceStarted);
		Assert.Equal(-5f, Race.Truck.PlayerPosition);
		Assert.Equal("x1", Text(hud, "Turbo/Count"));

		// Quit: back to the garage, the run not counted.
		Race.Hold(hud, "Gas");
		Frames(2);
		Race.Hold(hud, "Gas", false);
		bool quit = false;
		EventRouter.Global.Subscribe(GameEventCode.Level_Quit, () => quit = true);
		Race.Click(hud, "Pause");
		Race.Click(Race.Popup<UIPausePopup>(), "Quit");
		Assert.True(quit);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.VehicleSelect));
		Assert.False(ambient.isPlaying);
		Assert.True(musicSource.isPlaying);
		Assert.False(Game.Level.HasRaceStarted);
		Assert.Equal(0, Game.Level.StageInfo.Runs);
		Assert.False(Game.CloudProfileManager.SyncPaused);
	}

	[Fact]
	public void InputRecordedOnARaceIsPlayedBackOnTheNext()
	{
		UIRaceScreen hud = Race.Open(0, () => Game.Player.LoadedTruck.SelectedPrestigeLevel = 2);
		string file = Path.Combine(Application.persistentDataPath, "RecordedInput", "Micro_Countryside_0_0_0_0.txt");
		Assert.Equal("Micro_Countryside_0_0_0_0", UIRaceScreen.GetPlaybackName());
		Assert.False(UIRaceScreen.PlaybackInput());
		Assert.True(UIRaceScreen.RecordInput());

		// Gas and a turbo from the start, gas for 0.5 s, then brake for 0.25 s.
		Race.Hold(hud, "Gas");
		Race.Hold(hud, "Turbo");
		Frames(30);
		Race.Hold(hud, "Gas", false);
		Race.Hold(hud, "Brake");
		Frames(15);
		Race.Hold(hud, "Brake", false);
		Assert.False(UIRaceScreen.RecordInput());
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		Assert.True(FramesUntil(() => File.Exists(file)));
		Assert.False(UIRaceScreen.m_recordInput);

		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
		Assert.True(FramesUntil(() => hud.IsOpen && !GestureController.WaitingForScreens));
		Assert.True(UIRaceScreen.PlaybackInput());
		Assert.True(Game.Level.HasRaceStarted);
		Assert.False(hud.transform.Find("Gas").GetComponent<ZalnoviaRapidActionButton>().enabled);
		Frames(2);
		Assert.True(Race.Truck.RightInput);
		Frames(30);
		Assert.False(Race.Truck.RightInput);
		Assert.True(Race.Truck.LeftInput);
		Frames(15);
		Assert.False(Race.Truck.LeftInput);
		// The recorded turbo uses one of the two boosts, once.
		Assert.True(FramesUntil(() => Text(hud, "Turbo/Count") == "x1"));
		Frames(200);
		Assert.Equal("x1", Text(hud, "Turbo/Count"));

		// Stopped, the pedals are the player's again.
		Assert.True(UIRaceScreen.PlaybackInput(false));
		Assert.True(hud.transform.Find("Gas").GetComponent<ZalnoviaRapidActionButton>().enabled);
		Race.Hold(hud, "Gas");
		Frames(1);
		Assert.True(Race.Truck.RightInput);
	}

	[Fact]
	public void RespawnCostsMorePremiumEachTimeAndSendsAShortPlayerToTheStore()
	{
		UIRaceScreen hud = Race.Open();
		Race.Hold(hud, "Gas");
		Frames(1);
		Race.Hold(hud, "Gas", false);
		Race.Explode();
		UIRespawn respawn = Race.Popup<UIRespawn>();
		Assert.Equal(Player.CauseOfDeath.Exploded, Race.Truck.CauseOfDeath);
		Assert.Equal("Your truck exploded!", Text(respawn, "DeathText"));
		Assert.Equal("10", Text(respawn, "BuyRespawn/Cost"));

		// 4 Premium short of 10: the not-enough popup asks for the 6 missing.
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 4));
		Race.Click(respawn, "BuyRespawn");
		UINotEnoughPopup notEnough = Race.Popup<UINotEnoughPopup>();
		Assert.Equal("6", Text(notEnough, "Amount"));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Assert.True(Race.Truck.IsDead);
		Assert.True(respawn.IsOpen);

		Game.Currency.AddToBalance(new Currency.Amount("Premium", 26));
		Race.Click(respawn, "BuyRespawn");
		Assert.False(Race.Truck.IsDead);
		Assert.Equal(20, Game.Currency.GetBalance("Premium"));
		Assert.True(FramesUntil(() => !Game.ScreenManager.IsAnyPopupOpen()));

		// The second costs 20, the third and later 40.
		Race.Hold(hud, "Gas");
		Frames(2);
		Race.Hold(hud, "Gas", false);
		Race.Explode();
		respawn = Race.Popup<UIRespawn>();
		Assert.Equal("20", Text(respawn, "BuyRespawn/Cost"));

		// Or for an ad: off line the no-network popup opens; on line the game waits, paused, until the ad has closed, and
		// the Premium is kept.
		Race.Click(respawn, "AdRespawn");
		Race.Popup<UINoNetworkPopup>();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		ZalnoviaBackend.Connected = true;
		Race.Click(respawn, "AdRespawn");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Race.Truck.IsDead);
		Assert.True(FramesUntil(() => !Race.Truck.IsDead, 5));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(20, Game.Currency.GetBalance("Premium"));
		Assert.True(FramesUntil(() => !Game.ScreenManager.IsAnyPopupOpen()));
	}

	[Fact]
	public void ResultsShowTheRunThePersonalBestAndTheLeaderboardsAndContinue()
	{
		// Interstitials are due from the first session: the first continue fetches one, the next shows it.
		UIRaceScreen hud = Race.Open(0, () => ZalnoviaAnalytics.ReceiveABTestData(new System.Collections.Generic.Dictionary<string, object> { { "SessionsBeforeFirstAd", 1 } }));
		System.Collections.Generic.List<object> sounds = new System.Collections.Generic.List<object>();
		EventRouter.Global.Subscribe(ZalnoviaAudioEventCode.PlayOneShotSound, (code, sound) => sounds.Add(sound));
		UIResultsSP results = Race.CrashAt(hud, 40f);

		// A crash at 40 of 152: the first run is a record, shown as a distance; the results land one by one, with the record's sound.
		Assert.EndsWith("ResultsLand ResultsLand NewRecord ResultsLand ResultsWhoosh ResultsWhoosh", string.Join(" ", sounds));
		Assert.True(results.transform.Find("Fail").gameObject.activeSelf);
		Assert.False(results.transform.Find("Success").gameObject.activeSelf);
		Assert.Equal("The Micro exploded!", Text(results, "Fail"));
		Assert.Equal("40", Text(results, "Score"));
		Assert.Equal("/152m", Text(results, "MaxDistance"));
		Assert.Equal("40", Text(results, "PersonalBest"));
		Assert.Equal("m", Text(results, "PersonalBest/Fraction"));
		Assert.True(results.transform.Find("NewRecord").gameObject.activeSelf);
		// The stage's board (two ghosts and the player, marked), then the player's trucks.
		ZalnoviaScrollRect board = results.transform.Find("Leaderboard").GetComponent<ZalnoviaScrollRect>();
		System.Func<string> rows = () => string.Join(", ", System.Linq.Enumerable.Select(board.content.GetComponentsInChildren<UILeaderboardScrollerItem>(),
			r => Text(r, "Rank") + " " + Text(r, "Name") + " " + Text(r, "Score") + (r.transform.Find("Highlight").GetComponent<Image>().enabled ? " *" : "")));
		Assert.Equal("1 Ace 0:45.00, 2 Dusty 90m, 3 You 40m *", rows());
		ScreenTests.Click(results.transform.Find("TrucksTab"));
		Assert.Equal("1 Micro 40m", rows());
		Assert.Equal(1, board.ItemViewIndex);
		ScreenTests.Click(results.transform.Find("FriendsTab"));
		Assert.Equal(3, board.content.GetComponentsInChildren<ZalnoviaScrollerItem>().Length);
		Race.Click(results, "Continue");
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.VehicleSelect));

		// A finish on a device that writes decimals with a comma: the time splits at its decimal point.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
		try
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
			Assert.True(FramesUntil(() => hud.IsOpen && !GestureController.WaitingForScreens));
			Race.Hold(hud, "Gas");
			Frames(60);
			Race.DriveTo(153f);
			sounds.Clear();
			Assert.True(FramesUntil(() => results.IsOpen && !GestureController.WaitingForScreens));
			Assert.Equal("ResultsFanfare ResultsLand ResultsLand NewRecord ResultsLand ResultsWhoosh ResultsWhoosh", string.Join(" ", sounds));
			Assert.Equal("0:" + Game.Level.RaceTime.ToString("00.00"), Text(results, "Score"));
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
		Assert.True(results.transform.Find("Success").gameObject.activeSelf);
		Assert.Equal("0:" + Game.Level.RaceTime.ToString("00.00", System.Globalization.CultureInfo.InvariantCulture), Text(results, "PersonalBest") + Text(results, "PersonalBest/Fraction"));
		Assert.StartsWith(".", Text(results, "PersonalBest/Fraction"));
		Assert.True(results.transform.Find("NewRecord").gameObject.activeSelf);

		Race.Click(results, "Continue");
		Frames(1);
		Assert.Same(results, Game.ScreenManager.CurrentScreen);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen != results, 5));
	}
}
