using System.Collections.Generic;
using System.Linq;
using P31;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The garage as the game runs it: booted, on the vehicle select screen, its buttons and popups pressed.</summary>
public class GarageTests : SceneTest
{
	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object>());
		base.Dispose();
	}

	static UIVehicleSelectScreen OpenGarage()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		Frames(1);
		return (UIVehicleSelectScreen)Game.ScreenManager.CurrentScreen;
	}

	static T Find<T>(Component root, string path) where T : Component
	{
		return (path == null ? root.transform : root.transform.Find(path)).GetComponent<T>();
	}

	/// <summary>A tap on the button, once the press gate lets one through.</summary>
	static void Click(Component root, string path)
	{
		Frames(20);
		Find<Selectable>(root, path).GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	/// <summary>The popup of that class last opened (the main screen's Facebook popup is a confirm popup too).</summary>
	static T Popup<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>().Last(popup => popup.GetType() == typeof(T));
	}

	static Truck Named(string name)
	{
		return Game.TruckLibrary.GetTruck(name);
	}

	static string Shown()
	{
		return Game.RenderTextureArea.VehicleTruckController.name;
	}

	[Fact]
	public void NextPrevSignpostAndRaceButtonLoadTheSelectedTruckAndStage()
	{
		Boot.Start();
		Truck micro = Named("Micro"), buggy = Named("Buggy"), rod = Named("MonsterRod");
		micro.UnlockedPrestigeLevel = 1;
		buggy.Unlock(false);
		UIVehicleSelectScreen garage = OpenGarage();

		// Next and previous step from truck to truck at their base level, past the GT slot and the trucks of other releases.
		Click(garage, "NextButton");
		Assert.Same(buggy, Game.Player.LastPreviewedTruck);
		Assert.Equal("Buggy", Shown());
		Assert.Equal(buggy.LocalisedName, Find<Text>(garage, "Name").text);
		Click(garage, "NextButton");
		Assert.Same(rod, Game.Player.LastPreviewedTruck);
		Assert.True(garage.transform.Find("LockedPanel").gameObject.activeSelf);
		Click(garage, "NextButton");
		Assert.Same(micro, Game.Player.LastPreviewedTruck);
		Assert.Equal(0, micro.SelectedPrestigeLevel);
		Click(garage, "PrevButton");
		Assert.Same(rod, Game.Player.LastPreviewedTruck);

		// The signpost popup selects its truck; the race button races it on the stage picked to load.
		ZalnoviaScreenManager.OpenPopup(PopupNames.VehicleSignPostPopup, buggy);
		Click(Popup<UIVehicleSignpostPopup>(), "ConfirmButton");
		Assert.Same(buggy, Game.Player.LastValidSelectedTruck);
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.VehicleSignPostPopup));
		StageInfo quarry = Game.SetLibrary.Stages[1];
		Game.Player.StageToLoad = quarry;
		Click(garage, "RaceButton");
		Assert.True(FramesUntil(() => Game.Level != null && Game.Level.StageInfo == quarry && Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.MainScreen));
		Assert.Same(buggy, Game.Player.LoadedTruck);
		Assert.Equal("PlayerTruck_Buggy", buggy.TruckController.name);
	}

	[Fact]
	public void LibraryFindsTrucksCountsPrestigeSlotsAndHandsOverTheTruckEarnedOnAStage()
	{
		Boot.Start();
		TruckLibrary library = Game.TruckLibrary;
		Truck micro = library.GetTruck("Micro"), buggy = library.GetTruckByType(VehicleType.Buggy);
		Assert.Same(buggy, library.GetTruckById((int)VehicleType.Buggy));
		Assert.Equal(1, library.GetTruckID("Buggy"));
		Assert.Equal(-1, library.GetTruckID("Hovercraft"));
		Assert.Same(micro, library.GetTruck("Hovercraft"));
		Assert.Equal(new[] { micro }, library.GetOwnedTrucks());

		// A slot for each truck of this release (the beta leaves out APC and Tank) and one for each prestige level unlocked.
		Assert.Equal(3, library.NumberTrucksAvailable);
		micro.UnlockedPrestigeLevel = 2;
		int prestige;
		Assert.Same(micro, library.GetAvailableTruckByIndex(2, out prestige));
		Assert.Equal(2, prestige);
		Assert.Same(buggy, library.GetAvailableTruckByIndex(3, out prestige));
		Assert.Equal(0, prestige);
		Assert.Null(library.GetAvailableTruckByIndex(5, out prestige));

		// Completing the first stage earns the Buggy: the garage shows it with the unlock popup and it is owned.
		Assert.Null(library.GetPendingTruckUnlock());
		Game.SetLibrary.Stages[0].DebugSetCompleted(true);
		Assert.Same(buggy, library.GetPendingTruckUnlock());
		UIVehicleSelectScreen garage = OpenGarage();
		Assert.True(buggy.IsUnlocked);
		Assert.Same(buggy, Game.Player.LastPreviewedTruck);
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.UnlockPopUp));
		Assert.Equal("Buggy unlocked!", Popup<UIUnlockPopup>().transform.Find("Anim/Body").GetComponent<ZalnoviaText>().text);
		Click(Popup<UIUnlockPopup>(), "ConfirmButton");
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.UnlockPopUp));
		Assert.Equal(2, library.NumOwnedVehicles);
		Assert.Null(library.GetPendingTruckUnlock());

		// The "Trucks" debug section comes with the debug panel: a truck opened in it can be locked again.
		Make<DebugPanel>();
		Frames(1);
		Assert.Contains("Trucks", DebugPanelTests.Titles());
		GUI.s_press = "Buggy";
		Frames(1);
		GUI.s_press = "Lock";
		Frames(1);
		Assert.False(buggy.IsUnlocked);
		Assert.DoesNotContain(m_log, line => line.StartsWith("Exception"));
	}

	[Fact]
	public void UpgradePopupSpendsTheTrucksCoinsAndRaisesThePartInTheController()
	{
		Boot.Start();
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object> { { "Micro.TopSpeed", 1000.0f } });
		Truck micro = Named("Micro");
		Game.Currency.AddToBalance(new Currency.Amount(micro.CurrencyName, 120));
		UIVehicleSelectScreen garage = OpenGarage();
		Assert.Equal("50", Find<Text>(garage, "Details/Upgrades/Speed/Cost/Text").text);

		Click(garage, "Details/Upgrades/Speed/Button");
		UIUpgradePopup popup = Popup<UIUpgradePopup>();
		Assert.Equal("50", Find<Text>(popup, "ConfirmButton/Cost").text);
		Click(popup, "ConfirmButton");

		// Level 1 of Speed: its row of the Speed table, added to the A/B test's top speed, reaches the controller.
		Assert.Equal(70, Game.Currency.GetBalance(micro.CurrencyName));
		Assert.Single(m_log, "Log: iOSHapticFeedback: Success");
		Assert.Equal(1, micro.CurrentUpgradeLevel(Truck.UpgradePart.Speed));
		Assert.Equal(1060.0f, micro.TruckController.m_forwardSpeed);
		Assert.Equal(840.0f, micro.TruckController.m_maxTorque);
		Assert.Equal("2/10", Find<Text>(garage, "Details/Upgrades/Speed/Level").text);
		Assert.Equal("10000", micro.UpgradeString);
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.UpgradePopup));

		// Too few coins buy nothing and the not-enough popup shows the coins missing; a maxed part costs nothing and its
		// button is off.
		Click(garage, "Details/Upgrades/Speed/Button");
		Click(Popup<UIUpgradePopup>(), "ConfirmButton");
		Assert.Equal(1, micro.CurrentUpgradeLevel(Truck.UpgradePart.Speed));
		UINotEnoughPopup missing = Popup<UINotEnoughPopup>();
		Assert.Equal("80", Find<Text>(missing, "Amount").text);
		Assert.True(missing.transform.Find("CoinIcon").gameObject.activeSelf);
		Click(missing, "CancelButton");
		micro.DebugSetUpgradeLevel(Truck.UpgradePart.Grip, 20);
		Frames(1);
		Assert.True(micro.IsMaxUpgraded(Truck.UpgradePart.Grip));
		Assert.Equal(0, micro.GetCostOfNextUpgrade(Truck.UpgradePart.Grip));
		Assert.False(Find<Selectable>(garage, "Details/Upgrades/Grip/Button").interactable);
		Assert.Equal("19000", micro.UpgradeString);
		Click(garage, "NextButton");
		Frames(1);
		Assert.Equal("80", Find<Text>(garage, "Details/Upgrades/Speed/Cost/Text").text);

		// The upgrade code of a ghost: a letter for the levels past 9, as an SX truck reaches.
		Assert.Equal(new[] { 1, 10, 13, 0, 9 }, Truck.ParseUpgradeString("1AD09"));
		micro.ApplyUpgrades(Truck.ParseUpgradeString("00000"));
		Assert.Equal(1000.0f, micro.TruckController.m_forwardSpeed);
	}

	[Fact]
	public void WatchToEarnMarksTheHighestUnaffordableBarOfThoseShown()
	{
		Boot.Start();
		Truck micro = Named("Micro");
		micro.DebugSetUpgradeLevel(Truck.UpgradePart.Speed, 1);
		micro.DebugSetUpgradeLevel(Truck.UpgradePart.Boost, 2);
		UIVehicleSelectScreen garage = OpenGarage();

		// The Boost bar, hidden on a truck without a turbo, is passed over.
		Assert.False(garage.transform.Find("Details/Upgrades/Boost").gameObject.activeSelf);
		Assert.False(Find<UIUpgrade>(garage, "Details/Upgrades/Boost").WatchToEarnActive);
		Assert.True(Find<UIUpgrade>(garage, "Details/Upgrades/Speed").WatchToEarnActive);

		// Its popup's ad upgrades the part for free once watched, with the sounds muted until the ad has closed, and no
		// bar is offered for an ad until the cooldown ends.
		List<float> volumes = new List<float>();
		EventRouter.Global.Subscribe(ZalnoviaAudioEventCode.SetSFXVolume, (code, volume) => volumes.Add((float)volume));
		ZalnoviaBackend.Connected = true;
		Click(garage, "Details/Upgrades/Speed/Button");
		Click(Popup<UIUpgradePopup>(), "WatchAdButton");
		Assert.Equal(1, micro.CurrentUpgradeLevel(Truck.UpgradePart.Speed));
		Assert.True(FramesUntil(() => micro.CurrentUpgradeLevel(Truck.UpgradePart.Speed) == 2, 5));
		Assert.Equal(new[] { 0f, 1f }, volumes);
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.UpgradePopup));
		Assert.Equal(0, Game.Currency.GetBalance(micro.CurrencyName));
		Assert.InRange((Game.Player.W2UpgradeCooldownTime.Value - Game.ServerTime).TotalMinutes, 59, 60);
		Assert.False(Find<UIUpgrade>(garage, "Details/Upgrades/Speed").WatchToEarnActive);
		Click(garage, "NextButton");
		Click(garage, "PrevButton");
		Assert.DoesNotContain(garage.GetComponentsInChildren<UIUpgrade>(), bar => bar.WatchToEarnActive);
	}

	[Fact]
	public void UnlockingATruckWithPremiumAsksToConfirmAndSaysWhatIsMissing()
	{
		Boot.Start();
		Truck buggy = Named("Buggy");
		UIVehicleSelectScreen garage = OpenGarage();
		Click(garage, "NextButton");
		Assert.True(garage.transform.Find("RaceButton/BuyText").gameObject.activeSelf);
		Assert.Equal("150", Find<Text>(garage, "LockedPanel/Cost").text);

		// Not enough Premium: the purchase popup leads to the not-enough popup, and the truck stays locked.
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 100));
		Click(garage, "RaceButton");
		UIConfirmPurchasePopup purchase = Popup<UIConfirmPurchasePopup>();
		Assert.Equal("150", Find<Text>(purchase, "Price").text);
		Click(purchase, "ConfirmButton");
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughPopup));
		Assert.Equal("50", Find<Text>(Popup<UINotEnoughPopup>(), "Amount").text);
		Assert.False(buggy.IsUnlocked);
		Assert.Equal(100, Game.Currency.GetBalance("Premium"));
		Click(Popup<UINotEnoughPopup>(), "CancelButton");

		// Enough: the Premium is spent, the truck is unlocked and the unlock popup shows it.
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 100));
		Click(garage, "RaceButton");
		Click(Popup<UIConfirmPurchasePopup>(), "ConfirmButton");
		Assert.True(buggy.IsUnlocked);
		Assert.Equal(50, Game.Currency.GetBalance("Premium"));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.UnlockPopUp));
		Assert.Same(buggy, Game.Player.LastValidSelectedTruck);
		Assert.False(garage.transform.Find("LockedPanel").gameObject.activeSelf);
	}

	/// <summary>Plays the server: it signs the player in and answers the end points given (others are not found).</summary>
	static Dictionary<string, IDictionary<string, object>> Serve(Dictionary<string, Dictionary<string, object>> answers)
	{
		Dictionary<string, IDictionary<string, object>> requests = new Dictionary<string, IDictionary<string, object>>();
		answers[LoginManager.k_loginEndPoint] = new Dictionary<string, object> { { "userId", "u1" } };
		ZalnoviaBackend.Handler = request =>
		{
			requests[request.EndPoint] = request.Payload;
			if (answers.ContainsKey(request.EndPoint))
			{
				request.Succeed(answers[request.EndPoint]);
			}
			else
			{
				request.Fail(404, "Not found");
			}
		};
		ZalnoviaBackend.Connected = true;
		Game.LoginManager.StartLogin();
		return requests;
	}

	[Fact]
	public void PrestigePopupAsksTheServerAndTheFullyUpgradedTruckComesBackAsItsGTVersion()
	{
		Boot.Start();
		// A release build: the beta offers no prestige.
		ScreenTests.SetField(ZalnoviaSingleton<Game>.Get, "m_gameState", Game.GameState.Global);
		var requests = Serve(new Dictionary<string, Dictionary<string, object>>
		{
			{ "api/game/prestige", new Dictionary<string, object> { { "user", new Dictionary<string, object> { { "vehiclesPrestiged1", 1 } } } } }
		});
		Truck micro = Named("Micro");
		foreach (Truck.UpgradePart part in new[] { Truck.UpgradePart.Speed, Truck.UpgradePart.Grip, Truck.UpgradePart.Stability, Truck.UpgradePart.Terrain })
		{
			micro.DebugSetUpgradeLevel(part, 9);
		}
		Game.Currency.AddToBalance(new Currency.Amount(micro.CurrencyName, 40));
		Game.Currency.AddToBalance(new Currency.Amount("Prestige", 500));
		UIVehicleSelectScreen garage = OpenGarage();

		Click(garage, "Details/Upgrades/Import/ImportButton");
		UIPrestigePopup popup = Popup<UIPrestigePopup>();
		Assert.Equal("500", Find<Text>(popup, "Currency").text);
		Assert.True(Find<Selectable>(popup, "Vehicle1/Button").interactable);
		Assert.False(Find<Selectable>(popup, "Vehicle2/Button").interactable);
		Click(popup, "Vehicle1/Button");
		Click(Popup<UIConfirmPopup>(), "ConfirmButton");
		Frames(2);

		Assert.Equal("Micro", requests["api/game/prestige"]["vehicle"]);
		Assert.Equal(1, requests["api/game/prestige"]["prestigeLevel"]);
		Assert.Equal(1, micro.UnlockedPrestigeLevel);
		Assert.Equal(1, micro.SelectedPrestigeLevel);
		Assert.Equal(12, micro.MaxUpgradeLevel);
		Assert.Equal(0, micro.CurrentUpgradeLevel(Truck.UpgradePart.Speed));
		Assert.Equal(0, Game.Currency.GetBalance(micro.CurrencyName));
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.PrestigePopupNew));
		Assert.EndsWith(" GT", Find<Text>(garage, "Name").text);
		Assert.True(garage.transform.Find("Details/Upgrades/Boost").gameObject.activeSelf);
	}

	[Fact]
	public void CustomisationWearsOwnedItemsPreviewsOthersWithTheirMultipliersAndBuysWithWorkshop()
	{
		Boot.Start();
		var requests = Serve(new Dictionary<string, Dictionary<string, object>>
		{
			{ "api/game/customisations/buy", new Dictionary<string, object>() },
			{ "api/game/customisations/equip", new Dictionary<string, object>() }
		});
		Truck micro = Named("Micro");
		CustomisationManager customisation = Game.CustomisationManager;
		customisation.UnlockItem(customisation.m_data.GetItem("micro-flames-hub"));
		customisation.UnlockItem(customisation.m_data.GetItem("micro-flames-mascot"));
		Game.Currency.AddToBalance(new Currency.Amount("Workshop", 300));
		UIVehicleSelectScreen garage = OpenGarage();
		// With Workshop currency the customisation hint opens, once.
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_Customisation));

		// Owned items are worn as soon as they are picked; a category's rows are one choice, so one tap picks any row.
		Click(garage, "Tabs/Hubs");
		UICustomisationButton[] hubs = garage.transform.Find("Details/Hubs/List/Content").GetComponentsInChildren<UICustomisationButton>();
		Click(hubs[1], null);
		Click(hubs[0], null);
		Assert.False(hubs[1].Toggle.isOn);
		Click(hubs[1], null);
		// A tap on the row picked keeps it picked.
		Click(hubs[1], null);
		Assert.True(hubs[1].Toggle.isOn);
		Click(garage, "Tabs/Mascots");
		Click(garage.transform.Find("Details/Mascots/List/Content").GetChild(1).GetComponentInChildren<UICustomisationButton>(), null);
		Assert.Equal("micro-flames-hub", micro.EquippedHubID);
		Assert.Equal("micro-flames-mascot", micro.EquippedMascotID);

		// A paint job not owned is only previewed, with its price, and its multiplier completes the set's.
		Click(garage, "Tabs/Paints");
		Transform rows = garage.transform.Find("Details/Paints/List/Content");
		Assert.Equal(3, rows.childCount);
		Click(rows.GetChild(1).GetComponentInChildren<UICustomisationButton>(), null);
		Renderer paint = Game.RenderTextureArea.VehicleTruckController.transform.Find("Near/Body").GetComponent<Renderer>();
		Assert.Equal("Micro_Flames", paint.sharedMaterial.name);
		Assert.Equal("Default", micro.EquippedPaintJobID);
		Assert.True(garage.transform.Find("LockedItemPanel").gameObject.activeSelf);
		Assert.Equal("200", Find<Text>(garage, "LockedItemPanel/BuyButton/Price").text);
		Assert.Equal("+2", Find<Text>(garage, "Multipliers/PaintJob").text);
		Assert.Equal("+2", Find<Text>(garage, "Multipliers/Set").text);
		Assert.Equal("x8", Find<Text>(garage, "Multipliers/Total").text);

		// Back on the upgrades, the preview is dropped.
		Click(garage, "Tabs/Upgrades");
		Assert.Equal("Micro_Stock", paint.sharedMaterial.name);
		Assert.Equal("x4", Find<Text>(garage, "Multipliers/Total").text);

		// Bought through the server with Workshop currency, it is owned and worn.
		Click(garage, "Tabs/Paints");
		Click(rows.GetChild(1).GetComponentInChildren<UICustomisationButton>(), null);
		Click(garage, "LockedItemPanel/BuyButton");
		Click(Popup<UIConfirmBuyPopup>(), "ConfirmButton");
		Assert.Equal("micro-flames-paint", requests["api/game/customisations/buy"]["customisationId"]);
		Assert.Equal(100, Game.Currency.GetBalance("Workshop"));
		Assert.Equal("micro-flames-paint", micro.EquippedPaintJobID);
		Assert.False(garage.transform.Find("LockedItemPanel").gameObject.activeSelf);
		Assert.Equal(8, customisation.GetHubMultiplier(micro, false, false) + customisation.GetMascotMultiplier(micro, false, false)
			+ customisation.GetPaintJobMultiplier(micro, false, false) + customisation.GetSetCompletionMultiplier(micro, false));

		// The race button sends what the truck wears first.
		Click(garage, "RaceButton");
		Assert.Equal("micro-flames-paint", ((Dictionary<string, object>)((List<object>)requests["api/game/customisations/equip"]["vehicles"])[0])["paintJobId"]);
		Assert.False(customisation.HasUnsentCustomisationChanges());
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		OpenGarage();
		Assert.False(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_Customisation));
	}
}
