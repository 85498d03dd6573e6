using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The front end as the booted game shows it: the main screen, the top bar over it and the garage, tapped.</summary>
public class FrontEndTests : SceneTest
{
	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>A tap on the object once the press gate lets one through: each click handler on it hears it, as Unity's event system sends it.</summary>
	internal static void Tap(Component root, string path)
	{
		Frames(20);
		foreach (IPointerClickHandler handler in root.transform.Find(path).GetComponents<IPointerClickHandler>())
		{
			handler.OnPointerClick(new PointerEventData(EventSystem.current));
		}
	}

	/// <summary>A press of the device's back key once the press gate lets one through.</summary>
	internal static void BackKey()
	{
		Frames(20);
		Input.s_keyDown = KeyCode.Escape;
		Frames(1);
	}

	/// <summary>The screen, overlay or popup of that class that is open.</summary>
	internal static T Shown<T>() where T : ZalnoviaScreenBase
	{
		return Game.ScreenManager.GetComponentsInChildren<T>().Single(s => s.IsOpen);
	}

	static ScreenNames Current()
	{
		return Game.ScreenManager.CurrentScreen.ScreenName;
	}

	void AssertNoMissingName()
	{
		Assert.DoesNotContain(m_log, l => l.StartsWith("Error: ZalnoviaScreenManager: no "));
	}

	[Fact]
	public void TopBarTabsLeadToTheGarageAndBackWhoseRaceButtonReturnsToTheMainScreenWhoseRaceButtonOpensTheHud()
	{
		Boot.Start();
		Tap(Shown<UIConfirmPopup>(), "CloseButton");
		UIMainMenu main = Shown<UIMainMenu>();
		Assert.False(main.transform.Find("InboxButton").gameObject.activeSelf);
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.TopBar));
		// A new install has no quests: the quest popup closes itself as it is refreshed, and does not open.
		Tap(main, "QuestsButton");
		Assert.False(Game.ScreenManager.IsAnyPopupOpen());
		// The bar shows the balances: Premium and the coins of the truck.
		Game.Currency.AddToBalance(new Currency.Amount("MicroCoins", 120));
		Assert.Equal("0", StoreTests.Text(Shown<UITopBar>(), "Balances/Premium"));
		Assert.Equal("120", StoreTests.Text(Shown<UITopBar>(), "Balances/Coins"));

		Tap(Shown<UITopBar>(), "VehiclesButton");
		Assert.Equal(ScreenNames.VehicleSelect, Current());
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.TopBar3));
		// The tab of the screen shown is off.
		Assert.False(Shown<UITopBar>().transform.Find("VehiclesButton").GetComponent<ZalnoviaButton>().interactable);
		Assert.False(Game.ScreenManager.IsOverlayOpen(OverlayNames.TopBar));
		// The next truck's coins.
		Tap(Game.ScreenManager.CurrentScreen, "NextButton");
		Assert.Equal("0", StoreTests.Text(Shown<UITopBar>(), "Balances/Coins"));

		BackKey();
		Assert.Equal(ScreenNames.MainScreen, Current());
		Assert.Equal("120", StoreTests.Text(Shown<UITopBar>(), "Balances/Coins"));

		Tap(Shown<UITopBar>(), "VehiclesButton");
		StageInfo quarry = Game.SetLibrary.Stages[1];
		Game.Player.StageToLoad = quarry;
		Tap(Game.ScreenManager.CurrentScreen, "RaceButton");
		Assert.True(FramesUntil(() => Current() == ScreenNames.MainScreen && Game.Level.StageInfo == quarry));

		Tap(main, "RaceButton");
		Assert.Equal(ScreenNames.RaceScreen, Current());
		AssertNoMissingName();
	}

	[Fact]
	public void TopBarShopOpensTheStoreOnLineAndItsBadgeShowsTheOfferThatItPutsForward()
	{
		StoreTests.StartOnline(new List<string>());
		UITopBar bar = Shown<UITopBar>();
		Assert.False(bar.transform.Find("ShopButton/Badge").gameObject.activeSelf);

		Tap(bar, "ShopButton");
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Store));
		Assert.True(bar.transform.Find("ShopButton/Badge").gameObject.activeSelf);
	}

	[Fact]
	public void HighwayButtonsTellWhyTheyAreOffAndOpenTheHighwayOnceItIsUnlockedOnLine()
	{
		Boot.Start();
		UIMainMenu main = Shown<UIMainMenu>();
		Tap(main, "HighwayButton");
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));

		// Coming on line, the top bar signs in.
		using (TestServer server = new TestServer(new Dictionary<string, object>()))
		{
			server.m_answers["api/game/highwaytowealth"] = r => HighwayTests.Run(1, HighwayTests.Prize(premium: 10), HighwayTests.Prize());
			server.m_answers["api/tournament/tournamentStatus"] = r => new Dictionary<string, object>();
			Assert.True(Game.LoginManager.HasSynced);
			Tap(main, "HighwayButton");
			Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.PopupHtWUnlockCriteria));

			Game.SetLibrary.FindStageById(2).DebugSetCompleted(true);
			Frames(40);
			server.m_holdAnswers = true;
			Tap(Shown<UITopBar>(), "HighwayButton");
			server.LetAnswersGo();
			Assert.Equal(ScreenNames.HighwayScreen, Current());
		}
		AssertNoMissingName();
	}

	[Fact]
	public void ASignInWithTheHighwayUnlockedAndItsIntroUnseenOpensItsUnlockPopup()
	{
		Boot.Start();
		Tap(Shown<UIConfirmPopup>(), "CloseButton");
		Game.SetLibrary.FindStageById(2).DebugSetCompleted(true);
		using (TestServer server = new TestServer(new Dictionary<string, object>()))
		{
			server.m_answers["api/game/highwaytowealth"] = r => HighwayTests.Run(1, HighwayTests.Prize(premium: 10), HighwayTests.Prize());
			Assert.True(FramesUntil(() => Game.ScreenManager.IsPopupOpen(PopupNames.HighwayUnlockPopup)));
		}
	}

	[Fact]
	public void TheFirstRaceShowsTheHudHintAndTheGasTipWhichClosesOnConfirm()
	{
		Boot.Start();
		ZalnoviaSaveManager<Save>.Current.m_onboardingStep = OnBoardingStep.Pedals1;
		Tap(Shown<UIMainMenu>(), "RaceButton");

		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.HudFtueOverlay));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.TutorialGasPopup));
		// The hint's input blocker dims the screen around the gas pedal.
		Frames(30);
		RectTransform blocker = (RectTransform)Game.ScreenManager.transform.Find("HudFtueOverlay(Clone)/Blocker");
		Vector3[] gas = new Vector3[4];
		((RectTransform)Game.ScreenManager.CurrentScreen.transform.Find("Gas")).GetWorldCorners(gas);
		Assert.Equal(new Vector2(gas[0].x / Screen.width, gas[0].y / Screen.height), blocker.anchorMin);
		Assert.Equal(0.5f, blocker.Find("Top").GetComponent<ZalnoviaImage>().color.a, 2);
		Tap(Game.ScreenManager.transform.Find("TutorialGasPopup(Clone)"), "ConfirmButton");
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.TutorialGasPopup));
		AssertNoMissingName();
	}

	[Fact]
	public void TheGaragesUpgradeTutorialsPointAtTheSpeedUpgradeAndRemindBeforeARace()
	{
		Boot.Start();
		Tap(Shown<UIConfirmPopup>(), "CloseButton");
		Save save = ZalnoviaSaveManager<Save>.Current;
		save.m_onboardingStep = OnBoardingStep.Upgrade;
		Tap(Shown<UITopBar>(), "VehiclesButton");
		UIVehicleSelectScreen garage = Shown<UIVehicleSelectScreen>();
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_TryUpgradeSpeed));
		Frames(30);
		Vector3[] speed = new Vector3[4];
		((RectTransform)garage.transform.Find("Details/Upgrades/Speed/Button")).GetWorldCorners(speed);
		Assert.Equal(new Vector2(speed[2].x / Screen.width, speed[2].y / Screen.height), ((RectTransform)Game.ScreenManager.transform.Find("FtueTryUpgradeSpeedOverlay(Clone)/Blocker")).anchorMax);

		// After three races without an upgrade, the first tap of the race button reminds; the next races.
		save.m_onboardingStep = OnBoardingStep.Complete;
		save.m_racesWithoutUpgrading = 3;
		Game.Currency.AddToBalance(new Currency.Amount(Game.Player.LastPreviewedTruck.CurrencyName, 5000));
		Tap(garage, "RaceButton");
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_TryUpgrading));
		Assert.Equal(ScreenNames.VehicleSelect, Current());
		Tap(garage, "RaceButton");
		Assert.True(FramesUntil(() => Current() == ScreenNames.MainScreen));
		AssertNoMissingName();
	}

	[Fact]
	public void ANewInstallInTheIntroCohortPlaysTheIntroGetsItsTruckAndTipsAndIsLedThroughItsFirstUpgrade()
	{
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object> { { "IntroLevel", true } });
		try
		{
			// The intro: a test drive of the Supercar on the intro stage.
			Boot.Start();
			Save save = ZalnoviaSaveManager<Save>.Current;
			Tap(Shown<UIConfirmPopup>(), "CloseButton");
			UIRaceScreen hud = Shown<UIRaceScreen>();
			Assert.Equal(OnBoardingStep.Intro, save.m_onboardingStep);
			Assert.Equal("Supercar", Game.Player.LoadedTruck.Name);
			Assert.Equal("Intro", Game.Level.StageInfo.m_name);
			Assert.True(hud.transform.Find("TestDrive").gameObject.activeSelf);
			// It races its stage's ghost. Quit from the back key's pause, or a crash given up, goes to the garage and back to the intro.
			Assert.Equal("OpponentSupercar", Game.Level.OpponentTruck.name);
			Assert.True(hud.transform.Find("GhostLabel").gameObject.activeSelf);
			Race.Hold(hud, "Gas");
			BackKey();
			Race.Click(Race.Popup<UIPausePopup>(), "Quit");
			Assert.True(FramesUntil(() => Current() == ScreenNames.VehicleSelect));
			BackKey();
			Tap(Race.CrashAt(Shown<UIRaceScreen>(), 30f), "Continue");
			Assert.True(FramesUntil(() => Current() == ScreenNames.VehicleSelect));
			BackKey();
			Assert.Same(hud, Shown<UIRaceScreen>());
			Assert.Equal(OnBoardingStep.Intro, save.m_onboardingStep);
			Race.Hold(hud, "Gas");
			Frames(2);
			Race.DriveTo(51f);
			Assert.True(FramesUntil(() => Current() == ScreenNames.ResultsSP2 && !GestureController.WaitingForScreens));
			Assert.Equal(OnBoardingStep.StealTruck, save.m_onboardingStep);

			// The garage gives the first truck; its race button goes on to the first level.
			Tap(Shown<UIResultsSP>(), "Continue");
			Tap(Shown<UIUnlockPopup>(), "ConfirmButton");
			Assert.True(Game.TruckLibrary.GetTruck("Micro").IsUnlocked);
			Assert.Equal(OnBoardingStep.Level1, save.m_onboardingStep);
			Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE));
			UIVehicleSelectScreen garage = Shown<UIVehicleSelectScreen>();
			Tap(garage, "RaceButton");
			Assert.True(FramesUntil(() => Game.Level != null && Game.Level.StageInfo == Game.SetLibrary.Stages[0] && !GestureController.WaitingForScreens));
			// Under the name Friends, the same race screen: the gas hint and the brake tip.
			Assert.Same(hud, Game.ScreenManager.CurrentScreen);
			Assert.Equal("Micro", Game.Player.LoadedTruck.Name);
			Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.HudFtueOverlay));
			Tap(Game.ScreenManager.transform.Find("TutorialBrakePopup(Clone)"), "ConfirmButton");
			Assert.Equal(OnBoardingStep.Pedals3Pending, save.m_onboardingStep);
			Tap(Race.CrashAt(hud, 40f), "Continue");
			Assert.Equal(OnBoardingStep.Upgrade, save.m_onboardingStep);

			// The forced first upgrade, paid for, ends the onboarding; a restart keeps it ended.
			Assert.True(FramesUntil(() => Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_TryUpgradeSpeed)));
			Tap(garage, "Details/Upgrades/Speed/Button");
			UIUpgradePopup upgrade = Shown<UIUpgradePopup>();
			Assert.True(upgrade.transform.Find("FtueHand").gameObject.activeSelf);
			Tap(upgrade, "ConfirmButton");
			Assert.Equal(1, Game.TruckLibrary.GetTruck("Micro").CurrentUpgradeLevel(Truck.UpgradePart.Speed));
			Assert.Equal(OnBoardingStep.Complete, save.m_onboardingStep);
			Tap(garage, "RaceButton");
			Assert.True(FramesUntil(() => Current() == ScreenNames.MainScreen));
			AssertNoMissingName();
			Boot.Restart();
			Assert.Equal(OnBoardingStep.Complete, ZalnoviaSaveManager<Save>.Current.m_onboardingStep);
			Assert.Equal(ScreenNames.MainScreen, Current());
		}
		finally
		{
			ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object>());
		}
	}

	[Fact]
	public void DebugPanelOfTheBootObjectDrawsTheGamesSectionsAndItsOwn()
	{
		Boot.Start();
		// Closed, the panel draws no section; its toggle opens it.
		StageInfo quarry = Game.SetLibrary.Stages[1];
		GUI.s_press = "Unlock all";
		Frames(1);
		Assert.False(quarry.IsUnlocked);
		GUI.s_press = "Debug";
		Frames(1);
		GUI.s_press = "Unlock all";
		Frames(1);
		Assert.True(quarry.IsUnlocked);
		Assert.Subset(new HashSet<string>(DebugPanelTests.Titles()), new HashSet<string> { "Trucks", "Stages", "Highway to Wealth", "Daily Quests", "A/B Testing", "Memory Info", "Language", "FB Test User" });
		Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
	}
}
