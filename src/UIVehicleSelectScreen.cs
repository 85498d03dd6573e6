/*
 * Runs the vehicle selection screen: it previews trucks in a shared render-texture area, steps
 * through them by a flat slot index that also counts prestige levels, unlocks trucks, equips and
 * buys customisation items, and starts a normal race or a multiplayer challenge. Most methods read
 * the player's LastPreviewedTruck, while LastValidSelectedTruck keeps the last unlocked pick that
 * the screen falls back to when racing or leaving. Select turns a slot into a truck and prestige
 * level, sends any unsent customisation changes, updates both player fields and calls SetVehicle.
 * SetVehicle shows the model and calls ShowCorrectPanel, which picks the locked, normal or
 * cooldown layout. Purchases and cooldown removals finish in callbacks that hide the loading
 * overlay and refresh the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Overrides the base screen's RefreshContent, transition hooks and Select/Next/Prev navigation,
/// and adds handlers for buttons, tabs and router events.
/// </summary>
public class UIVehicleSelectScreen : ZalnoviaScreenBase
{
	/// <summary>
	/// Timeout passed to Game.CheckConnection before the customisation purchase confirmation opens.
	/// </summary>
	private const float k_customisationPurchaseTimeout = 5.0f;
	/// <summary>
	/// Question id passed to the support FAQ by OnCustomisationHelp.
	/// </summary>
	private const string k_customisationHelpID = "514";

	/// <summary>
	/// Rotates the preview by this frame's horizontal mouse movement times m_dragGain, and ignores
	/// the event data; for example, a Mouse X of 0.5 with the default gain of 3 drags by 1.5.
	/// </summary>
	public void OnVehicleDrag(BaseEventData data)
	{
		Game.RenderTextureArea.Drag(Input.GetAxis("Mouse X") * m_dragGain);
	}

	/// <summary>
	/// Refreshes only the scroll list so its entries are rebuilt in the new language; the language
	/// code is not read.
	/// </summary>
	protected virtual void ChangedLanguage(string languageCode)
	{
		m_vehicleScrollRect.RefreshContent();
	}

	/// <summary>
	/// Does work only while the cooldown panel is active, which ShowCorrectPanel turns on when the
	/// previewed unlocked truck has a multiplayer cooldown. Each frame it either updates the
	/// countdown text or, once the cooldown for the truck type and selected prestige level has
	/// ended, calls SetVehicle. That call reruns ShowCorrectPanel, which hides the panel and stops
	/// the polling.
	/// </summary>
	void Update()
	{
		if (m_cooldownPanel.isActiveAndEnabled)
		{
			Player player = Game.Player;
			Truck previewedTruck = player.LastPreviewedTruck;
			string vehicleId = previewedTruck.Type.ToString();
			int selectedPrestigeLevel = previewedTruck.SelectedPrestigeLevel;

			MultiplayerManager multiplayerManger = Game.MultiplayerManager;
			// True exactly when HasCooldown reports no cooldown for this type and prestige level.
			bool cooldownFinished = multiplayerManger.HasCooldown(vehicleId, selectedPrestigeLevel) ? false : true;

			if (cooldownFinished)
			{
				// Refresh equipment in cooldown end to show proper equipment
				SetVehicle(vehicleId, selectedPrestigeLevel, previewedTruck.EquippedPaintJobID, previewedTruck.EquippedMascotID, previewedTruck.EquippedHubID);
			}
			else
			{
				string cooldownTimeString = multiplayerManger.GetCooldownAsString(vehicleId, selectedPrestigeLevel);
				m_cooldownPanel.SetTimer(cooldownTimeString);
			}
		}
	}

	public override void RefreshContent(object payload)
	{
		// Kept in a field rather than a local because OnWillTransitionIn opens the unlock popup
		// for this truck and then clears it.
		m_pendingTruckUnlock = Game.TruckLibrary.GetPendingTruckUnlock();
		
		// use latest 
		if (m_pendingTruckUnlock != null) 
		{
			Game.Player.LastValidSelectedTruck = m_pendingTruckUnlock;
		}

        // Assigns the shared background texture only when none is set yet. ShowCorrectPanel tints
        // this image only once a texture is present.
        if (m_backgroundImage&&m_backgroundImage.texture == null)
        {
            m_backgroundImage.texture = Game.RenderTextureArea.BackgroundRenderTexture;
        }

        // Previews the last unlocked truck, so reopening the screen drops any locked truck that
        // was previewed before. With no such truck, only the panel is redrawn for whatever
        // LastPreviewedTruck already holds.
        Truck preview = Game.Player.LastValidSelectedTruck;

        if (preview != null)
        {
            Game.Player.LastPreviewedTruck = preview;

            SetVehicle(   preview.Name,
                          preview.SelectedPrestigeLevel,
                          preview.EquippedPaintJobID,
                          preview.EquippedMascotID,
                          preview.EquippedHubID);
        }
        else
        {
            ShowCorrectPanel();
        }

		// LastPreviewedTruck was normally just set above, so Select usually finds the same truck
		// at the same prestige level and only re-shows the model instead of running the full
		// selection.
		int truckIndex = GetIndex(Game.Player.LastPreviewedTruck);

		Select(truckIndex, null);

		// One item per slot, prestige slots included, so the list's indices match GetIndex and
		// GetAvailableTruckByIndex.
		m_vehicleScrollRect.ItemCount = Game.TruckLibrary.NumberTrucksAvailable;

		m_vehicleScrollRect.RefreshContent();

		m_vehicleScrollRect.SelectedIndex = truckIndex;

		m_adButton.SetReward(Game.AdsManager.W2EReward);

		// Passing null hides the locked-item panel.
		UpdateLockedPanel(null);

		UpdateMultipliers();

		SetW2EUpgradeUI();

		// Outside the Beta state these objects keep whatever active state the scene gives them.
		if (Game.State == Game.GameState.Beta)
		{
			foreach (GameObject o in m_betaOnlyUI)
			{
				o.SetActive(true);
			}

			foreach (GameObject o in m_nonBetaUI)
			{
				o.SetActive(false);
			}
		}

		base.RefreshContent(payload);
	}

	//------------------------------------------------------------------------
	public override void OnWillTransitionIn()
	{
		// Backend connection and ad reward handlers are added here and removed in
		// OnWillTransitionOut, so each transition in has to be paired with one transition out or
		// the handlers would run twice.
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
		Game.AdsManager.W2ERewardChanged += OnW2ERewardChanged;
		// Opens the customisation tutorial overlay at most once per save. It opens only when the
		// player holds some Workshop currency, onboarding is past StealTruck, no truck unlock is
		// pending and the try-upgrading overlay is closed. The flag is set at once so later
		// entries skip it.
		if(!ZalnoviaSaveManager<Save>.Current.m_hasSeenCustomisationFtue && Game.Currency.GetBalance("Workshop") > 0
			&& ZalnoviaSaveManager<Save>.Current.m_onboardingStep > OnBoardingStep.StealTruck
			&& Game.TruckLibrary.GetPendingTruckUnlock() == null
			&& !Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_TryUpgrading))
		{
			OpenOverlay(OverlayNames.FTUE_Customisation, false);
			ZalnoviaSaveManager<Save>.Current.m_hasSeenCustomisationFtue = true;
		}

		// The handle is kept so OnWillTransitionOut can stop the loop.
		m_timerCoroutine = StartCoroutine(UpdateTimers());

        // AR support is reset on every entry, and TryEnableARButton does nothing while it is
        // false, so the AR button stays hidden.
        m_arSupported = false;
        m_arViewerButton.gameObject.SetActive(false);

        // During the Upgrade onboarding step, the loaded truck is given enough funds for its first
        // upgrade before the upgrade-speed tutorial overlay opens, and analytics records the step.
        if (ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Upgrade)
		{
			Game.Player.LoadedTruck.EnsureSufficientFundsForFirstUpgrade();
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, OverlayNames.FTUE_TryUpgradeSpeed);
			ZalnoviaSingleton<AnalyticsCollector>.Get.FtueUpgrade();
		}

		// open unlock popup when seeing car for the first time//
		if(m_pendingTruckUnlock!=null)
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] { PopupNames.UnlockPopUp, m_pendingTruckUnlock });
			// The first truck is taken (the unlock saves the step with it): the first level's onboarding starts.
			if (ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.StealTruck)
			{
				ZalnoviaSaveManager<Save>.Current.m_onboardingStep = OnBoardingStep.Level1;
			}
			// The truck is unlocked after its popup is queued and is then shown. The list is
			// refreshed so its slot no longer looks locked, and clearing the field stops the popup
			// from opening again on the next entry.
			m_pendingTruckUnlock.Unlock();
			SetVehicle(m_pendingTruckUnlock.Name, m_pendingTruckUnlock.SelectedPrestigeLevel, m_pendingTruckUnlock.EquippedPaintJobID, m_pendingTruckUnlock.EquippedMascotID, m_pendingTruckUnlock.EquippedHubID);

			m_vehicleScrollRect.RefreshContent();
			m_pendingTruckUnlock = null;
		}

		// ensure default tab is selected //
		SelectDefaultTab();
		// Runs after the default tab is selected so the customisation panels start from what the
		// truck has equipped.
		Game.CustomisationManager.SelectEquippedItems();

		// Show the vehicle //
		Player player = Game.Player;
		// A queued StageToLoad takes priority over the selected stage when picking the backdrop
		// environment.
		string currentEnvironmentType = player.StageToLoad == null ? player.SelectedStage.m_environmentType.ToString() : player.StageToLoad.m_environmentType.ToString();
		Game.RenderTextureArea.ShowBackground(currentEnvironmentType);

		// Setup events //
		SubscribeToEvent(OnSelectVehicleEvent, UIEventCode.SelectVehicle);
		SubscribeToEvent(OnUpgradeComplete, "UpgradeComplete");
		SubscribeToEvent(OnTopBarTabClicked, UIEventCode.TopBar_SwitchTabClicked);
		SubscribeToEvent(OnTruckUnlocked, GameEventCode.Truck_Unlocked);

		base.OnWillTransitionIn();
	}

	public override void OnWillTransitionOut()
	{
		// The null check covers a transition out with no earlier transition in. Stopping the
		// coroutine ends the one-second ad button refresh loop.
		if (m_timerCoroutine != null)
		{
			StopCoroutine(m_timerCoroutine);
		}
		
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
		Game.AdsManager.W2ERewardChanged -= OnW2ERewardChanged;

		// Closes both upgrade tutorial overlays so they do not remain over the next screen.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, OverlayNames.FTUE_TryUpgradeSpeed);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, OverlayNames.FTUE_TryUpgrading);

		Game.RenderTextureArea.Hide();

		base.OnWillTransitionOut();
	}

	protected override void OnOverlaysRefreshed()
	{
        base.OnOverlaysRefreshed();

		// Setup the overlays //
		MultiplayerManager mpManager = Game.MultiplayerManager;
		// TopBar3 is the default top bar, and TopBarBack replaces it while in multiplayer.
		OverlayNames overlay = OverlayNames.TopBar3;

		if (mpManager.IsInMultiplayer)
		{
			overlay = OverlayNames.TopBarBack;
		}

		OpenOverlay(overlay, false);
	}

	public override void OnHasTransitionedOut()
	{
		base.OnHasTransitionedOut();
		// Customisation selections are cleared only once the screen has fully left, after the base
		// handling.
		Game.CustomisationManager.RemoveSelectedItems();
	}

	/// <summary>
	/// Endless loop that refreshes the ad button about once a second. It counts unscaled delta
	/// time, so it keeps its pace when the game's time scale is zero or slowed; at 60 fps one
	/// refresh spans about 60 frames. It ends only when OnWillTransitionOut stops it.
	/// </summary>
	IEnumerator UpdateTimers()
	{
		while (true)
		{
			m_adButton.UpdateStatus(Game.AdsManager.IsW2EAvailable, Game.AdsManager.TimeToNextAd);

			float timeToNextUpdate = 1.0f;
			while (timeToNextUpdate > 0.0f)
			{
				timeToNextUpdate -= Time.unscaledDeltaTime;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Each item bonus for the previewed truck gets a leading plus sign, and the total gets an "x"
	/// (3 shows as "x3"); a total of zero shows the dash placeholder.
	/// </summary>
	void UpdateMultipliers()
	{
		m_multiplierHub.text = "+" + Game.CustomisationManager.GetHubMultiplier(Game.Player.LastPreviewedTruck, true, true);
		m_multiplierMascot.text = "+" + Game.CustomisationManager.GetMascotMultiplier(Game.Player.LastPreviewedTruck, true, true);
		m_multiplierPaintJob.text = "+" + Game.CustomisationManager.GetPaintJobMultiplier(Game.Player.LastPreviewedTruck, true, true);
		m_multiplierSet.text = "+" + Game.CustomisationManager.GetSetCompletionMultiplier(Game.Player.LastPreviewedTruck, true);

		int multiplierTotal = Game.CustomisationManager.GetMultiplierTotalPreview(Game.Player.LastPreviewedTruck);
		m_multiplierTotal.text = multiplierTotal != 0 ? "x" + multiplierTotal : "––";
	}

	/// <summary>
	/// The panel is shown only for a non-null item the player does not own, and its buy button is
	/// enabled only if the Workshop balance covers the price. A null item hides the panel; for an
	/// owned item the fields are filled but the panel stays hidden.
	/// </summary>
	void UpdateLockedPanel(CustomisationItem item)
	{
		bool show = item != null;
		if (show)
		{
			bool isOwned = Game.CustomisationManager.IsItemUnlocked(item);
			bool canAfford = Game.Currency.CanAfford(new Currency.Amount("Workshop", item.m_price));
			m_lockedPanelButtonPrice.text = item.m_price.ToString();
			m_lockedPanelButton.interactable = canAfford;
			m_lockedPanelItemIcon.sprite = item.m_thumbnail;
			m_lockedPanelItemName.text = item.LocalisedName;

			show = show && !isOwned;
		}
		m_lockedPanelObject.SetActive(show);
	}

	/// <summary>
	/// A locked truck opens the unlock confirmation. Unsent customisation changes are sent first
	/// behind the loading overlay, and the callback calls this method again. Otherwise the truck is
	/// loaded and the screen moves to level select. Neither parameter is read, which is why the
	/// callback can pass nulls.
	/// </summary>
	void OnTopBarTabClicked(System.Enum enumType, System.Object parameter)
	{
		Player player = Game.Player;
		Truck truck = player.LastPreviewedTruck;
		if (!truck.IsUnlocked)
		{
			TryUnlockSelected();
		}
		else
		{
			// If there are changes, send them first
			if (Game.CustomisationManager.HasUnsentCustomisationChanges())
			{
				UILoadingOverlay.Show();
				Game.CustomisationManager.SendCustomisationChanges(OnCustomisationsSentOnTopBarTab);
			}
			else
			{
				player.LoadTruck(truck.m_name, true);

				Game.RenderTextureArea.Hide();
				GoToScreen(ScreenNames.LevelSelect);
			}
		}
	}

	/// <summary>
	/// Cancel action of the unlock confirmation: it moves the preview, highlight and scroll
	/// position back to the loaded truck's slot.
	/// </summary>
	void ScrollToLastLoadedTruck()
	{
		int index = GetIndex(Game.Player.LoadedTruck);
		Select(index, null);
		m_vehicleScrollRect.SelectedIndex = index;
		m_vehicleScrollRect.AutoScroll(index);
	}

	void OnSelectVehicleEvent(System.Enum enumType, System.Object parameter)
	{
		// The event parameter must be a Truck, or the cast throws.
		Truck selectedTruck = (Truck)parameter;
		Select(GetIndex(selectedTruck), null);
	}

	void OnCustomisationsSentAfterVehicleSwap()
    {
        // Only hides the overlay, because Select has already switched trucks while the send was
        // running.
        UILoadingOverlay.Hide();
	}

	public override void Select(int index, GameObject source)
	{
		int selectedPrestigeLevel = 0;
		// The library turns the flat slot index into a truck and the prestige level that slot
		// stands for.
		Truck selectedTruck = Game.TruckLibrary.GetAvailableTruckByIndex(index, out selectedPrestigeLevel);
		Truck previewedTruck = Game.Player.LastPreviewedTruck;
		// A full reselect happens when the truck differs, or when it is the same truck at a
		// different prestige level; the same truck at the same level only re-shows the model.
		bool reselect = previewedTruck != selectedTruck || (previewedTruck == selectedTruck && previewedTruck.SelectedPrestigeLevel != selectedPrestigeLevel);
		if (reselect)
		{
			// If there are changes, it's safest to send them first
			if (Game.CustomisationManager.HasUnsentCustomisationChanges())
			{
				// The send does not hold up the swap: the new truck is applied straight away while
				// the loading overlay covers the pending send.
				UILoadingOverlay.Show();
				Game.CustomisationManager.SendCustomisationChanges(OnCustomisationsSentAfterVehicleSwap);
			}

			// Set before SetVehicle, because ShowCorrectPanel and GetIndex read
			// SelectedPrestigeLevel from the truck.
			selectedTruck.SelectedPrestigeLevel = selectedPrestigeLevel;
			Game.Player.LastPreviewedTruck = selectedTruck;
			// LastValidSelectedTruck follows only unlocked trucks, so previewing a locked one
			// leaves the last usable truck in place for racing and leaving the screen.
			if (selectedTruck.IsUnlocked)
			{
				Game.Player.LastValidSelectedTruck = selectedTruck;
			}

			TryEnableARButton(selectedTruck.IsUnlocked);

			SetVehicle(   selectedTruck.m_name,
						  selectedPrestigeLevel,
						  selectedTruck.EquippedPaintJobID,
						  selectedTruck.EquippedMascotID,
						  selectedTruck.EquippedHubID);
			Game.CustomisationManager.SelectEquippedItems();
			SelectDefaultTab();

			UpdateMultipliers();
			SetW2EUpgradeUI();

			m_vehicleScrollRect.RefreshContent();
			m_vehicleScrollRect.SelectedIndex = index;

			// Tells the currency overlay that the truck changed so it can switch to that truck's
			// currency.
			EventRouter.Global.RouteEvent(UICurrencyOverlay.Events.ChangeTruckCurrency);

			EventRouter.Global.RouteEvent(FeedbackEventCode.VehicleSelect);
		}
		else
		{
			// Same truck and level: the model is shown again with its equipped items, and panels
			// and multipliers are left as they are.
			Game.RenderTextureArea.ShowVehicle(   previewedTruck.Name,
												  previewedTruck.SelectedPrestigeLevel,
												  previewedTruck.EquippedPaintJobID,
												  previewedTruck.EquippedMascotID,
												  previewedTruck.EquippedHubID);
		}

		base.Select(index, source);
	}

	public override void Next(GameObject source)
	{
		int newPrestigeLevel = 0; // reset, always select new vehicle at non prestige level 

		// The next truck's base slot comes after the previewed truck's prestige slots (GetIndex
		// counts them and skips unavailable trucks); Select previews the truck at that slot.
		Truck previewedTruck = Game.Player.LastPreviewedTruck;
		// Worked example: a truck whose base slot is 4, viewed at prestige level 1 (GetIndex gives
		// 5), with 2 unlocked prestige levels, gives 5 - 1 + 2 + 1 = 7, the next truck's base
		// slot.
		int newIndex = GetIndex(previewedTruck) - previewedTruck.SelectedPrestigeLevel + previewedTruck.UnlockedPrestigeLevel + 1;
		// Moving past the last slot wraps to slot 0.
		if (newIndex > (Game.TruckLibrary.NumberTrucksAvailable - 1))
		{
			newIndex = 0;
		}
		m_vehicleScrollRect.SelectedIndex = newIndex;

		Select(newIndex, source);
	}

	public override void Prev(GameObject source)
	{
		int newPrestigeLevel = 0; // reset, always select prev vehicle at non prestige level 

		// Subtracting the selected prestige level gives this truck's base slot, and one less is
		// the slot just before it. From base slot 0 this wraps to the last slot.
		int newIndex = GetIndex(Game.Player.LastPreviewedTruck) - Game.Player.LastPreviewedTruck.SelectedPrestigeLevel - 1;
		if (newIndex < 0)
		{
			newIndex = Game.TruckLibrary.NumberTrucksAvailable - 1;
		}
		// That slot is the previous truck's last prestige slot; its base slot is as many before.
		Game.TruckLibrary.GetAvailableTruckByIndex(newIndex, out newPrestigeLevel);
		// Example: if slot 3 is reported at prestige level 2, the previous truck's base slot is 3
		// - 2 = 1.
		newIndex -= newPrestigeLevel;
		m_vehicleScrollRect.SelectedIndex = newIndex;

		Select(newIndex, source);
	}

	//------------------------------------------------------------------------
	protected override object CreateScreenPayload(ScreenNames target, GameObject source)
	{
		// Any move to level select first puts the preview back on LastValidSelectedTruck, so a
		// locked preview is not carried out. From the GoToLevelButton, the previewed truck's
		// required stage is read before that reset and returned as the payload; a null stage only
		// logs a warning. Other targets get the base payload.
		switch (target)
		{
			case ScreenNames.LevelSelect:

				if (source != null && source.name == "GoToLevelButton")
				{
					StageInfo previewStage = Game.Player.LastPreviewedTruck.m_requiredStage;
					if (previewStage == null)
					{
						Debug.LogWarning("Truck " + Game.Player.LastPreviewedTruck.Name + " has no required stage.");
					}

					Game.Player.LastPreviewedTruck = Game.Player.LastValidSelectedTruck;

					return previewStage;
				}

				Game.Player.LastPreviewedTruck = Game.Player.LastValidSelectedTruck;

				break;
		}

		return base.CreateScreenPayload(target, source);
	}

	public override void OnBackButton()
	{
		// Back does nothing while the upgrade-speed tutorial overlay is open.
		if (!Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_TryUpgradeSpeed))
		{
			base.OnBackButton();

			// Restore the original truck
			Select(GetIndex(Game.Player.LoadedTruck), null);

			MultiplayerManager multiplayerManager = Game.MultiplayerManager;
			bool isInMultiplayer = multiplayerManager.IsInMultiplayer;

			if (isInMultiplayer)
			{
				GoToScreen(ScreenNames.Pvp);
			}
			else
			{
				// Outside multiplayer, the destination depends on whether onboarding is complete.
				GoToScreen(Game.Player.IsOnboardingComplete ? ScreenNames.MainScreen : ScreenNames.Friends);
			}
		}
	}

	private void OnCustomisationsSentOnRaceButton()
    {
        // Callback after customisation changes were sent: it calls OnRaceButton again, which
        // starts its checks from the top.
        UILoadingOverlay.Hide();

        OnRaceButton();
	}


	private void OnCustomisationsSentOnTopBarTab()
	{
        UILoadingOverlay.Hide();

        OnTopBarTabClicked(null, null);
	}


	public void OnRaceButton()
	{
		Player player = Game.Player;
		Truck previewedTruck = player.LastPreviewedTruck;

		// Refreshes the top bar before any branch, including the unlock and send paths.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, new object[] { OverlayNames.TopBar, null });

		if (!previewedTruck.IsUnlocked)
		{
			TryUnlockSelected();
		}
		else
		{
			// If there are changes, send them first
			if (Game.CustomisationManager.HasUnsentCustomisationChanges())
			{
				UILoadingOverlay.Show();
				Game.CustomisationManager.SendCustomisationChanges(OnCustomisationsSentOnRaceButton);
				// Returns before the preview is hidden; the callback calls this method again when
				// the send is done.
				return;
			}
			else
			{
				MultiplayerManager multiplayerManager = Game.MultiplayerManager;

                if (!multiplayerManager.IsInMultiplayer)
                {
                    if (ShouldShowUpgradeReminder())
					{
						// The counter is reset and the try-upgrading overlay opens instead of the
						// race, so the player has to press race again.
						ZalnoviaSaveManager<Save>.Current.m_racesWithoutUpgrading = 0;
						EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, OverlayNames.FTUE_TryUpgrading);
						return;
					}
					else
					{
						Truck lastSelectedTruck = player.LastValidSelectedTruck;
						if (lastSelectedTruck.IsUnlocked)
						{
                            // Only an unlocked truck is loaded, so a locked last selection leaves
                            // the loaded truck unchanged.
                            player.LoadTruck(lastSelectedTruck.m_name, true);
						}

						// Load the Stage that we want to race on
						if (player.StageToLoad != null && player.StageToLoad != player.LastLoadedStage)
						{
							// The stage is loaded only when a queued stage differs from the last
							// loaded one. OnLevelLoaded is attached before LoadStage and detaches
							// itself; otherwise it is called directly.
							UILoadingOverlay.Show();
							player.SelectedStage = player.StageToLoad;
							Game.OnLevelLoaded += OnLevelLoaded;
							ZalnoviaSingleton<Game>.Get.LoadStage(player.SelectedStage, true, false);
						}
						else
						{
							OnLevelLoaded(false);
						}

						// Puts the preview back on the last unlocked truck after the race setup.
						player.LastPreviewedTruck = lastSelectedTruck;
					}
                }
                else
                {

                    // The connection check gets OnRaceButton and a callback that returns to the
                    // main screen. A false result ends this call.
                    bool success = Game.CheckConnection(true, 30, OnRaceButton, () => 
                                    {
                                        multiplayerManager.ReturnToMainScreen();
                                    });

                    if (!success)
                        return;

                    // The challenge starts only if the tournament has not ended; the callback
                    // given here returns to the main screen.
                    bool tournamentEnded = multiplayerManager.CheckTournamentHasEnded(() => multiplayerManager.ReturnToMainScreen(true));

                    if (!tournamentEnded)
                        OnChallengeBegin();
                }

				// Reached in both race paths except the early returns above, so the preview stays
				// visible when the reminder overlay opens or the connection check fails.
				Game.RenderTextureArea.Hide();
			}
		}
	}

	public void OnW2EButtonClicked()
	{
		if (Game.AdsManager.W2EReward != 0)
		{
			// Short-circuit order: the connection check and the ad run only when a reward is set
			// and the ad wait has run out. Sounds are muted and the server is told only when
			// ShowAdIfRequired reports that an ad was shown.
			if (Game.AdsManager.TimeToNextAd.TotalSeconds <= 0 && Game.CheckConnection(true) && Game.AdsManager.ShowAdIfRequired(AdsManager.ZoneType.RainbowReward, true, ZalnoviaAds.AdShowOptions.ShowUncached))
			{
				Game.Settings.MuteAllSounds(true);
				Game.AdsManager.PostAdShownToServer();
			}
		}
	}

	void OnW2ERewardChanged(int reward)
	{
		// Keeps the reward label in step with the ads manager's event.
		m_adButton.SetReward(reward);
	}

	bool ShouldShowUpgradeReminder()
	{
		// All three must hold. With the default frequency of 3, the reminder can appear from the
		// third race without upgrading, and only while the upgrades panel is visible.
		return m_upgradesPanel.activeInHierarchy && 
			Game.Player.LastPreviewedTruck.HasLotsOfUpgradesAvailable() && 
			ZalnoviaSaveManager<Save>.Current.m_racesWithoutUpgrading >= m_upgradeReminderFrequency;
	}

	/// <summary>
	/// Highlights at most one upgrade for watch-to-earn. While the player's watch-to-earn cooldown
	/// is still running, every highlight and the remembered choice are cleared. A remembered choice
	/// stays highlighted for its own truck while it remains eligible and is dropped once it is not.
	/// When another truck is previewed, all highlights are turned off and no new choice is made.
	/// With no choice remembered, the eligible upgrade with the highest current level is picked.
	/// With an empty upgrade array nothing changes.
	/// </summary>
	void SetW2EUpgradeUI()
	{
		int bestIndex = -1;
		int highestUpgradesLevel = 0;
		for (int i = 0; i < m_upgradeUIs.Length; i++)
		{
			// Every case in this part returns, so only the first pass of the loop can reach it.
			if (Game.Player.W2UpgradeCooldownTime != null && (Game.Player.W2UpgradeCooldownTime.Value - Game.ServerTime).TotalSeconds > 0)
			{
				foreach (var x in m_upgradeUIs)
				{
					x.WatchToEarnActive = false;
				}
				m_truckWithW2EActive = null;
				m_upgradeIndexWithW2EActive = -1;
				return;
			}

			if (m_truckWithW2EActive != null)
			{
				if (m_truckWithW2EActive == Game.Player.LastPreviewedTruck)
				{
					// if still eligible, do nothing
					if (!m_upgradeUIs[m_upgradeIndexWithW2EActive].IsEligibleForWatchToEarn())
					{
						m_truckWithW2EActive = null;
						m_upgradeIndexWithW2EActive = -1;
						foreach (var x in m_upgradeUIs)
						{
							x.WatchToEarnActive = false;
						}
						return;
					}
					foreach (var x in m_upgradeUIs)
					{
						if (m_upgradeUIs[m_upgradeIndexWithW2EActive] == x)
						{
							x.WatchToEarnActive = true;
						}
						else
						{
							x.WatchToEarnActive = false;
						}
					}
				}
				else
				{
					foreach (var x in m_upgradeUIs)
					{
						x.WatchToEarnActive = false;
					}
				}
				return;
			}
			// The search starts at level 0 with a strict greater-than test, so a tie, including an
			// eligible upgrade still at level 0, replaces the current pick only on a coin flip.
			// Example: eligible levels 2, 5, 5 pick index 1 at 5, and index 2 replaces it half the
			// time.
			if (m_upgradeUIs[i].IsEligibleForWatchToEarn())
			{
				if (Game.Player.LastPreviewedTruck.CurrentUpgradeLevel(m_upgradeUIs[i].m_upgradePart) > highestUpgradesLevel)
				{
					bestIndex = i;
					highestUpgradesLevel = Game.Player.LastPreviewedTruck.CurrentUpgradeLevel(m_upgradeUIs[i].m_upgradePart);
				}
				else if (Game.Player.LastPreviewedTruck.CurrentUpgradeLevel(m_upgradeUIs[i].m_upgradePart) == highestUpgradesLevel && UnityEngine.Random.value > 0.5f)
				{
					bestIndex = i;
					highestUpgradesLevel = Game.Player.LastPreviewedTruck.CurrentUpgradeLevel(m_upgradeUIs[i].m_upgradePart);
				}
			}
		}
		// The pick is remembered together with its truck so that later calls keep the same
		// highlight instead of choosing again.
		if (bestIndex != -1)
		{
			m_truckWithW2EActive = Game.Player.LastPreviewedTruck;
			m_upgradeIndexWithW2EActive = bestIndex;
			m_upgradeUIs[bestIndex].WatchToEarnActive = true;
		}
	}

	public void TryUnlockSelected()
	{
		Truck preview = Game.Player.LastPreviewedTruck;

		string truckName = preview.LocalisedName;

		// Title and body are localised with the truck's name. Confirming runs UnlockTruck, and
		// cancelling runs ScrollToLastLoadedTruck.
		var data = new UIConfirmPurchasePopup.Data
		(
			ZalnoviaText.Localise(LocalisationKeys.POPUP_UNLOCK_TITLE,truckName),// Title
			ZalnoviaText.Localise(LocalisationKeys.POPUP_UNLOCK_BODY,truckName),// Body
			preview.m_cost, 	// price
			UnlockTruck, 		// Action to Buy
			ScrollToLastLoadedTruck // Action To Cancel
		);

		data.m_confirmButtonText = LocalisationKeys.UNLOCK_NOW;

		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPurchasePopup, data);
	}

	void ReturnToMainMenu()
	{
		GoToScreen(ScreenNames.MainScreen);
	}

	/// <summary>
	/// Flat slot numbering: each available truck has one base slot followed by one slot per
	/// unlocked prestige level, and unavailable trucks are skipped. Example: truck A with 1
	/// unlocked prestige level takes slots 0 and 1, an unavailable truck B takes none, and truck C
	/// at prestige 0 is slot 2. The clamp turns -1, from a missing library or no available trucks,
	/// into 0.
	/// </summary>
	private int GetIndex(Truck truck)
	{
		int index = -1;

		TruckLibrary lib = Game.TruckLibrary;

		if (lib != null)
		{
			foreach (Truck t in lib.Trucks)
			{
				if (t.IsAvailableInCurrentGameState)
				{
					index++;
					if (truck == t)
					{
						index += t.SelectedPrestigeLevel;
						break;
					}

					index += t.UnlockedPrestigeLevel;
				}
			}
		}

		return Mathf.Max(index, 0);
	}

	/// <summary>
	/// Picks one of three layouts for the previewed truck: locked (buy info), normal (details,
	/// boost bar, import), or cooldown (details hidden, cooldown panel, greyed background). The
	/// cooldown is checked only for unlocked trucks while multiplayer is enabled and the player is
	/// in it. A null truck changes nothing.
	/// </summary>
	private void ShowCorrectPanel()
	{
		Truck truck = Game.Player.LastPreviewedTruck;

		if (truck != null)
		{
			bool isLocked = !(truck.IsUnlocked);

			bool onCooldown = false;
			bool showNormalPanel = !isLocked;
			if (!isLocked)
			{
				MultiplayerManager multiplayerManger = Game.MultiplayerManager;
				if (multiplayerManger.IsEnabled)
				{
					if (multiplayerManger.IsInMultiplayer)
					{
						string vehicleId = truck.Type.ToString();
						int selectedPrestigeLevel = truck.SelectedPrestigeLevel;
						onCooldown = multiplayerManger.HasCooldown(vehicleId, selectedPrestigeLevel);
						showNormalPanel &= !onCooldown;
					}
				}
			}

			// The details panel is hidden through alpha rather than deactivated.
			m_detailsPanelCanvasGroup.alpha = showNormalPanel ? 1 : 0;
			m_lockedPanel.SetActive(isLocked);
			m_buyButtonText.SetActive(isLocked);
			m_continueButtonIcon.SetActive(!isLocked);
			m_cooldownPanel.gameObject.SetActive(onCooldown);

			// title text
			m_nameText.text = truck.LocalisedName;

			if (isLocked)
			{
				m_costText.text = truck.m_cost.ToString();
				m_unlockText.text = truck.m_unlockCriterion.ToString();
				m_descriptionText.text = truck.DescriptionText;
			}
			
			if (showNormalPanel)
			{
				bool isPrestiged = truck.SelectedPrestigeLevel > 0;

				// The boost upgrade bar is shown only when a prestige level above 0 is selected.
				m_boostUpgradeBar.gameObject.SetActive(isPrestiged);

				bool canBeImported = truck.CanBeImported;
				m_importGameobject.SetActive(canBeImported);

				if (canBeImported)
				{
					UpdateImportUI();
				}
			}

			if (m_backgroundImage && m_backgroundImage.texture != null)
			{
				// Equal RGB components tint the background grey while on cooldown; otherwise it is
				// drawn untinted.
				m_backgroundImage.color = (onCooldown ? new Color(0.5568628f, 0.5568628f, 0.5568628f, 1.0f) : Color.white);
			}
		}
	}


	private void SetVehicleButtonHighlight()
	{
		if (m_vehicleScrollRect != null)
		{
			// Null-guarded so it can run before the list is assigned.
			m_vehicleScrollRect.SelectedIndex = GetIndex(Game.Player.LastPreviewedTruck);
		}
	}

	private void SetVehicle(string truckName, int prestigeLevel, string paintjobGuid, string mascotGuid, string hubGuid)
	{
		// The callback is set before ShowVehicle so VehiclePreviewLoaded can clear it once the
		// preview has loaded.
		Game.RenderTextureArea.Callback = VehiclePreviewLoaded;
		Game.RenderTextureArea.ShowVehicle(truckName, prestigeLevel, paintjobGuid, mascotGuid, hubGuid, false);
		// ShowCorrectPanel and everything below read LastPreviewedTruck, not truckName, so callers
		// have to set the player's previewed truck before calling this.
		ShowCorrectPanel();

        Player player = Game.Player;
		Truck previewedTruck = player.LastPreviewedTruck;

		bool unlocked = previewedTruck.IsUnlocked;

		bool onCooldown = false;
		MultiplayerManager multiplayerManger = Game.MultiplayerManager;

		if (multiplayerManger.IsEnabled)
		{
			if (multiplayerManger.IsInMultiplayer)
			{
				string vehicleId = previewedTruck.Type.ToString();
				int selectedPrestigeLevel = prestigeLevel;
				// The prestige level comes from the argument, while the vehicle type comes from
				// the previewed truck.
				onCooldown = multiplayerManger.HasCooldown(vehicleId, selectedPrestigeLevel);
			}
		}

		m_raceButton.interactable = !onCooldown;
		// On cooldown the race button is disabled and shown at half opacity.
		m_raceButton.GetComponent<CanvasGroup>().alpha = m_raceButton.interactable ? 1.0f : 0.5f;

		{
			SurfaceTypeFlags[] values = (SurfaceTypeFlags[])Enum.GetValues(typeof(SurfaceTypeFlags));
			for (int i = 0; i < m_terrainIcons.Length; i++)
			{
				// Icon i is matched to enum value i + 1, so the first enum value has no icon;
				// example: icon 0 lights up when the truck's flags include values[1]. The icon
				// array must be shorter than the enum's value list.
				m_terrainIcons[i].SetActive((previewedTruck.TerrainSpecialties & values[i + 1]) == 0 ? false : true);
			}
		}

		// update the gears etc..overlays if any needed
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, new object[] { OverlayNames.TopBar, null });
		// Calls the base refresh rather than this class's, which would rerun the whole selection.
		base.RefreshContent(null);
	}

	void EnableBackground(string environmentType)
	{
	}

	private void VehiclePreviewLoaded()
	{
		// Clears the callback set in SetVehicle.
		Game.RenderTextureArea.Callback = null;
	}

	void SelectDefaultTab()
	{
		// Turns every toggle in the group off before switching the default on. Does nothing when
		// the tab is missing or already on, and expects the tab to belong to a toggle group.
		if (m_defaultTab != null && !m_defaultTab.isOn)
		{
			m_defaultTab.group.SetAllTogglesOff();
			m_defaultTab.isOn = true;
		}
	}

	void OnLevelLoaded(bool levelChanged)
    {
        Player player = Game.Player;
        // Detaches first, so one load triggers this handler only once.
        Game.OnLevelLoaded -= OnLevelLoaded;

        // Recording the stage lets OnRaceButton skip reloading the same stage next time. The
        // parameter is not read.
        player.LastLoadedStage = player.SelectedStage;

        UILoadingOverlay.Hide();
        
        ScreenNames nextScreen = Game.Player.IsOnboardingCompleteExceptReminder ? ScreenNames.MainScreen : ScreenNames.Friends;

		GoToScreen(nextScreen);
	}

	void UnlockTruck()
	{
		Truck preview = Game.Player.LastPreviewedTruck;

		// Truck unlocks are paid in Premium currency at the truck's listed cost.
		Currency.Amount cost = new Currency.Amount("Premium", preview.m_cost);

		// Unlocks the truck, then spends the currency and opens the unlock popup, and finally
		// refreshes the screen.
		preview.Unlock();
		Game.Currency.SpendOfflineCurrency(cost, Currency.PurchaseType.Vehicle, preview.Name);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] { PopupNames.UnlockPopUp, preview });
		RefreshContent(null);
	}

	void OnTruckUnlocked(System.Enum evt, System.Object param)
	{
		// The event parameter must be a Truck. It becomes the valid selection, so the refresh
		// previews it.
		Game.Player.LastValidSelectedTruck = (Truck)param;
		RefreshContent(null);
	}

	public void OnSelectedItem(CustomisationItem item)
	{
		// Equips the item at once, even if it is not owned; the locked panel then offers it for
		// purchase.
		Game.CustomisationManager.EquipItem(item);

		bool isOwned = Game.CustomisationManager.IsItemUnlocked(item);
		// The AR button is shown only for owned items.
		TryEnableARButton(isOwned);
		UpdateLockedPanel(item);
		UpdateMultipliers();
	}

	public void BuySelectedCustomisationItem()
	{
		// Without a connection the check returns false and is given this method as the retry
		// action.
		bool success = Game.CheckConnection(true, k_customisationPurchaseTimeout, () =>
		{
			BuySelectedCustomisationItem();
		});
		if (!success)
			return;

		// Works only while the previewed truck is also the last valid one, which Select allows
		// only for unlocked trucks.
		if (Game.Player.LastPreviewedTruck != Game.Player.LastValidSelectedTruck)
			return;

		CustomisationItem.Category category = CustomisationItem.Category.None;

		// These checks run one after another, so if more than one panel is active the later one
		// wins (hubs, then mascots, then paint jobs). With none active the category stays None.
		if (m_paintjobsPanel.gameObject.activeInHierarchy)
		{
			category = CustomisationItem.Category.PaintJobs;
		}
		if (m_mascotsPanel.gameObject.activeInHierarchy)
		{
			category = CustomisationItem.Category.Mascots;
		}
		if (m_hubsPanel.gameObject.activeInHierarchy)
		{
			category = CustomisationItem.Category.Hubs;
		}

		CustomisationItem customisation = Game.CustomisationManager.GetSelectedItem(category);

		string cost = customisation.m_price.ToString();

		LocalisationKeys title = LocalisationKeys.POPUP_CONFIRMATION_CUSTOMISATION_TITLE;
		string body = string.Format(ZalnoviaText.Localise(LocalisationKeys.POPUP_CONFIRMATION_CUSTOMISATION_BODY), cost);

		// The price is in Workshop currency; confirming runs OnPurchaseCustomisationItem.
		UIConfirmBuyPopup.Data data = new UIConfirmBuyPopup.Data(new Currency.Amount("Workshop", customisation.m_price), title, body, OnPurchaseCustomisationItem);
		data.m_closeIfNoConnection = true;

		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmBuyPopup, data);
	}

	void OnPurchaseCustomisationItem()
	{
		UILoadingOverlay.Show();
		// The buy button stays disabled until OnBoughtItem enables it again.
		m_lockedPanelButton.interactable = false;

		// Resolves the category the same way as BuySelectedCustomisationItem, so the item bought
		// is the one that was confirmed, as long as the active panels have not changed in between.
		CustomisationItem.Category category = CustomisationItem.Category.None;

		if (m_paintjobsPanel.gameObject.activeInHierarchy)
		{
			category = CustomisationItem.Category.PaintJobs;
		}
		if (m_mascotsPanel.gameObject.activeInHierarchy)
		{
			category = CustomisationItem.Category.Mascots;
		}
		if (m_hubsPanel.gameObject.activeInHierarchy)
		{
			category = CustomisationItem.Category.Hubs;
		}

		CustomisationItem customisation = Game.CustomisationManager.GetSelectedItem(category);
		Game.CustomisationManager.BuyItem(customisation, Game.Player.LastPreviewedTruck.Name, OnBoughtItem);
	}

	void OnBoughtItem(bool success)
	{
		// Both outcomes hide the overlay and enable the button again.
		UILoadingOverlay.Hide();
		m_lockedPanelButton.interactable = true;

		if (success)
		{
			m_lockedPanelObject.SetActive(false);

			Debug.Log("Customisation purchase succeeded");
			UpdateMultipliers();

			// Only the panels that are currently active redraw their buttons to show the new
			// ownership.
			if (m_paintjobsPanel && m_paintjobsPanel.gameObject.activeInHierarchy)
			{
				m_paintjobsPanel.UpdateButtons();
			}
			if (m_mascotsPanel && m_mascotsPanel.gameObject.activeInHierarchy)
			{
				m_mascotsPanel.UpdateButtons();
			}
			if (m_hubsPanel && m_hubsPanel.gameObject.activeInHierarchy)
			{
				m_hubsPanel.UpdateButtons();
			}
		}
		else
		{
			Debug.LogError("[UIVehicleSelectScreen] - Customisation purchase failed");
			LocalisationKeys title = LocalisationKeys.CONNECTION_ERROR_TITLE;
			LocalisationKeys body = LocalisationKeys.CONNECTION_TO_SERVER_FAILED;
			UIConfirmPopup.Data data = new UIConfirmPopup.Data(title, body);
			// Failure shows a one-button connection error popup.
			data.SetOneButton();
			ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, data);
		}
	}

	public void OnUpgradesTab()
	{
		// Tab handlers also fire when a toggle turns off, so each returns unless its tab is now
		// on.
		if (!m_defaultTab.isOn)
		{
			return;
		}

		// Put the vehicle back to the default position //
		Game.RenderTextureArea.ResetCamera();

		CustomisationManager manager = Game.CustomisationManager;
		// An unowned item previewed in the last category goes back to the truck's equipped item
		// when the player leaves that category.
		if (m_lastCategory != CustomisationItem.Category.None && !manager.IsSelectedItemUnlocked(m_lastCategory))
		{
			manager.SelectEquippedItem(m_lastCategory);
		}
		m_lastCategory = CustomisationItem.Category.None;

		TryEnableARButton(Game.Player.LastPreviewedTruck.IsUnlocked);

		UpdateLockedPanel(null);
		UpdateMultipliers();
	}

	public void OnPaintsTab()
	{
		if (!m_paintsTab.isOn)
		{
			return;
		}

		SwitchCustomisationCategory(CustomisationItem.Category.PaintJobs);
	}

	public void OnHubsTab()
	{
		if (!m_hubsTab.isOn)
		{
			return;
		}

		SwitchCustomisationCategory(CustomisationItem.Category.Hubs);
	}

	public void OnMascotsTab()
	{
		if (!m_mascotsTab.isOn)
		{
			return;
		}

		SwitchCustomisationCategory(CustomisationItem.Category.Mascots);
	}

	public void SwitchTab(CustomisationItem.Category tabCategory)
	{
		// Turns on the tab for the category and resets its panel. None selects the upgrades tab
		// and resets no panel.
		switch (tabCategory)
		{
			case CustomisationItem.Category.None:
				{
					m_defaultTab.isOn = true;
				}
				break;
			case CustomisationItem.Category.Mascots:
				{
					m_mascotsTab.isOn = true;
					m_mascotsPanel.Reset();
				}
				break;
			case CustomisationItem.Category.PaintJobs:
				{
					m_paintsTab.isOn = true;
					m_paintjobsPanel.Reset();
				}
				break;
			case CustomisationItem.Category.Hubs:
				{
					m_hubsTab.isOn = true;
					m_hubsPanel.Reset();
				}
				break;
		}
	}

	private void SwitchCustomisationCategory(CustomisationItem.Category category)
	{
		// The revert, panel reset and UI refresh run only when the category changes. The camera
		// focus below runs every time, including a repeat of the same category.
		if (m_lastCategory != category)
		{
			CustomisationManager manager = Game.CustomisationManager;
			if (m_lastCategory != CustomisationItem.Category.None && !manager.IsSelectedItemUnlocked(m_lastCategory))
			{
				manager.SelectEquippedItem(m_lastCategory);
			}
			m_lastCategory = category;

			// Recorded before the selected item is updated, so the next category switch knows
			// which category to revert.
			manager.UpdatedSelectedItem(category);

			switch (category)
			{
				case CustomisationItem.Category.Mascots:
					{
						m_mascotsPanel.Reset();
					}
					break;
				case CustomisationItem.Category.PaintJobs:
					{
						m_paintjobsPanel.Reset();
					}
					break;
				case CustomisationItem.Category.Hubs:
					{
						m_hubsPanel.Reset();
					}
					break;
			}
			TryEnableARButton(Game.Player.LastPreviewedTruck.IsUnlocked);

			UpdateLockedPanel(null);
			UpdateMultipliers();
		}
        
        Game.RenderTextureArea.FocusOn(category);
	}

	private void OnUpgradeComplete(string evt, object parameter)
	{
		Truck previewedTruck = Game.Player.LastPreviewedTruck;
		bool canBeImported = previewedTruck.CanBeImported;
		if (canBeImported)
		{
			// Updates the import bar only for trucks that can be imported.
			UpdateImportUI();
		}
		// Re-evaluates the watch-to-earn pick, which is dropped if the upgrade is no longer
		// eligible.
		SetW2EUpgradeUI();
	}

	void OnConnectionStateChanged(bool connected)
	{
		// The connection flag is not read. The ad button is enabled only while the ads manager
		// reports an ad available and login succeeded without failing.
		bool canAccessAds = Game.LoginManager.LoginSucceeded && !Game.LoginManager.LoginFailed;
		m_adButton.UpdateStatus(Game.AdsManager.IsW2EAvailable && canAccessAds, Game.AdsManager.TimeToNextAd);
	}

	public void OnMultiplayerStaminaUnlockButton()
	{
		Player player = Game.Player;
		Truck previewedTruck = player.LastPreviewedTruck;

		string vehicleId = previewedTruck.Type.ToString();
		int selectedPrestigeLevel = previewedTruck.SelectedPrestigeLevel;

		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		// Removes the cooldown with stamina. The callback refreshes the truck captured when the
		// button was clicked, whether or not the removal succeeded.
		multiplayerManager.RemoveVehicleCooldown(vehicleId, selectedPrestigeLevel, MultiplayerManager.RemoveCooldownType.Stamina, (success, hasTournamentEnded) =>
		{
            UILoadingOverlay.Hide();

            if(success)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.PVPCooldownPurchased();
            }

			SetVehicle(previewedTruck.Name, previewedTruck.SelectedPrestigeLevel, previewedTruck.EquippedPaintJobID, previewedTruck.EquippedMascotID, previewedTruck.EquippedHubID);
		});
	}

	public void OnMultiplayerPremiumUnlockButton()
	{
		Player player = Game.Player;
		Truck previewedTruck = player.LastPreviewedTruck;

		string vehicleId = previewedTruck.Type.ToString();
		int selectedPrestigeLevel = previewedTruck.SelectedPrestigeLevel;

		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		// Same as the stamina path, but pays with premium currency and passes false to the
		// analytics call.
		multiplayerManager.RemoveVehicleCooldown(vehicleId, selectedPrestigeLevel, MultiplayerManager.RemoveCooldownType.Premium, (success, hasTournamentEnded) =>
		{
            UILoadingOverlay.Hide();

            if (success)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.PVPCooldownPurchased(false);
            }

			SetVehicle(previewedTruck.Name, previewedTruck.SelectedPrestigeLevel, previewedTruck.EquippedPaintJobID, previewedTruck.EquippedMascotID, previewedTruck.EquippedHubID);
		});
	}

	private void OnChallengeBegin()
	{
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;

        UILoadingOverlay.Show();

        int stageId = multiplayerManager.StageId;

		// Static events are attached before the request. Each result handler detaches both, so
		// whichever fires first cleans up for both.
		MultiplayerManager.OnSetupChallengeSuccess += OnChallengeBeginSuccess;
		MultiplayerManager.OnSetupChallengeFailed += OnChallengeBeginErrorConfirm;

		multiplayerManager.UpdateChallengeReplays(stageId, null);
	}

	private void OnChallengeBeginSuccess()
    {
		MultiplayerManager.OnSetupChallengeSuccess -= OnChallengeBeginSuccess;
		MultiplayerManager.OnSetupChallengeFailed -= OnChallengeBeginErrorConfirm;

		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		// On success the player is marked as in a challenge, the race is set up and the PvP HUD
		// opens.
		multiplayerManager.IsInChallenge = true;

		Game.Level.SetupRace();

		GoToScreen(ScreenNames.HUDPvP);
	}

	private void OnChallengeBeginErrorConfirm()
	{
		MultiplayerManager.OnSetupChallengeSuccess -= OnChallengeBeginSuccess;
		MultiplayerManager.OnSetupChallengeFailed -= OnChallengeBeginErrorConfirm;
	}

	void UpdateImportUI()
	{
		Truck previewedTruck = Game.Player.LastPreviewedTruck;

		int currentOverallLevel = previewedTruck.TotalUpgradeLevel;
		int maxOverallLevel = previewedTruck.MaxTotalUpgradeLevel;
		float fullBarWidth = m_importBarBackground.rect.width;

		// Shows "current / max" total upgrade levels.
		m_importText.text = currentOverallLevel.ToString() + " / " + maxOverallLevel.ToString();

		// Bar width scales with progress; for example, 30 of 60 levels on a 200-unit background
		// gives a 100-unit fill.
		float ratio = (float) currentOverallLevel / maxOverallLevel;
		float barWidth = fullBarWidth * ratio;
		m_importBarFill.sizeDelta = new Vector2(barWidth, m_importBarFill.sizeDelta.y);

		Currency currency = Game.Currency;
		int prestige = currency.GetBalance("Prestige");
		int cost = previewedTruck.NextPrestigeCost;
		// The notification shows once the truck is fully upgraded and the Prestige balance covers
		// the next prestige cost.
		bool alert = currentOverallLevel >= maxOverallLevel && prestige >= cost;
		m_importNotification.gameObject.SetActive(alert);
	}

	public void OnImport()
	{
		Truck previewedTruck = Game.Player.LastPreviewedTruck;
		// The popup has no title key; its body is localised with the truck name in upper case, and
		// confirming runs OnPrestiged.
		string body = ZalnoviaText.Localise(LocalisationKeys.POPUP_PRESTIGE_DESCRIPTION_1, previewedTruck.Name.ToUpper());
		UIPrestigePopup.Data data = new UIPrestigePopup.Data
		(
			LocalisationKeys.None,
			body,
			OnPrestiged
		);
		OpenPopup(PopupNames.PrestigePopupNew, data);
	}

	void OnPrestiged()
	{
		Player player = Game.Player;
		Truck previewedTruck = player.LastPreviewedTruck;
		// Switches the truck to its highest unlocked prestige level, then refreshes the screen and
		// the currency overlay.
		previewedTruck.SelectedPrestigeLevel = previewedTruck.UnlockedPrestigeLevel;
		RefreshContent(null);

        EventRouter.Global.RouteEvent(UICurrencyOverlay.Events.ChangeTruckCurrency);
    }

    private void TryEnableARButton(bool enable)
	{
        // Acts only when AR is supported and the requested state differs from the current one.
        if (m_arSupported && m_arViewerButton.gameObject.activeSelf != enable)
		{
			m_arViewerButton.gameObject.SetActive(enable);

			// force button update
			var canvasParent = m_arViewerButton.transform.parent.gameObject;
			// Turning the parent off and on makes Unity run the disable and enable callbacks for
			// that whole subtree.
			canvasParent.SetActive(false);
			canvasParent.SetActive(true);
        }
	}

	public void OnCustomisationHelp()
	{
		ZalnoviaSingleton<ZalnoviaSupport>.Get.ShowFAQQuestion(k_customisationHelpID);
	}

	#region Inspector

	/// <summary>
	/// Scene references assigned in the inspector.
	/// </summary>
	[SerializeField]
	private GameObject m_lockedPanel;
	[SerializeField]
	private GameObject m_continueButtonIcon;
	[SerializeField]
    private GameObject m_buyButtonText;
    [SerializeField]
    private ZalnoviaText m_unlockText;
    [SerializeField]
    private ZalnoviaText m_descriptionText;
    [SerializeField]
	private ZalnoviaText m_nameText;
	[SerializeField]
	private ZalnoviaText m_costText;
	[SerializeField]
	private CanvasGroup m_detailsPanelCanvasGroup;

	[SerializeField]
	private ZalnoviaScrollRect m_vehicleScrollRect;

	[SerializeField]
	private ZalnoviaTab m_defaultTab;

	[SerializeField]
	private ZalnoviaTab m_paintsTab;

	[SerializeField]
	private ZalnoviaTab m_mascotsTab;

	[SerializeField]
	private ZalnoviaTab m_hubsTab;

	[SerializeField]
	private RawImage m_backgroundImage;

	[SerializeField]
	private ZalnoviaButton m_raceButton;

	[SerializeField]
	private GameObject m_lockedPanelObject;
	[SerializeField]
    private ZalnoviaButton m_lockedPanelButton;
    [SerializeField]
    private ZalnoviaText m_lockedPanelButtonPrice;
    [SerializeField]
    private ZalnoviaImage m_lockedPanelItemIcon;
    [SerializeField]
    private ZalnoviaText m_lockedPanelItemName;
	[SerializeField]
	private ZalnoviaText m_multiplierMascot;
	[SerializeField]
	private ZalnoviaText m_multiplierHub;
	[SerializeField]
	private ZalnoviaText m_multiplierPaintJob;
	[SerializeField]
	private ZalnoviaText m_multiplierSet;
	[SerializeField]
	private ZalnoviaText m_multiplierTotal;
	/// <summary>
	/// Its active state also decides whether Update polls the cooldown.
	/// </summary>
	[SerializeField]
	private UIMultiplayerCooldownPanel m_cooldownPanel;

	[SerializeField]
	private GameObject m_upgradesPanel;
	[SerializeField]
	private UICustomisationPanel m_hubsPanel;
	[SerializeField]
	private UICustomisationPanel m_mascotsPanel;
	[SerializeField]
	private UICustomisationPanel m_paintjobsPanel;

	[SerializeField]
	private GameObject[] m_betaOnlyUI;
	[SerializeField]
	private GameObject[] m_nonBetaUI;

	[SerializeField]
	private UIUpgrade m_boostUpgradeBar;

	/// <summary>
	/// Number of races without upgrading after which ShouldShowUpgradeReminder can hold.
	/// </summary>
	[SerializeField]
	private int m_upgradeReminderFrequency = 3;
	[SerializeField]
	private GameObject m_importGameobject;
	[SerializeField]
	private UnityEngine.UI.Text m_importText;
	[SerializeField]
	private RectTransform m_importBarBackground;
	[SerializeField]
	private RectTransform m_importBarFill;
	[SerializeField]
	private ZalnoviaImage m_importNotification;

	[SerializeField]
	private UIUpgrade[] m_upgradeUIs;

	/// <summary>
	/// Icon i stands for the enum value at position i + 1, as read in SetVehicle.
	/// </summary>
	[SerializeField]
	[Header("Order of icon array should match enum order of SurfaceTypeFlags")]
	private GameObject[] m_terrainIcons;

	/// <summary>
	/// Ad button widgets and their refresh logic, serialised as a group so they can be assigned in
	/// the inspector.
	/// </summary>
	[Serializable]
	private class TimerButton
	{
		public UnityEngine.UI.Button m_button;
		public GameObject m_rewardObject;
		public UnityEngine.UI.Text m_rewardText;
		public GameObject m_timerObject;
		public UnityEngine.UI.Text m_timerText;
		public GameObject m_noConnectionObject;

		public void SetReward(int reward)
		{
			if (m_rewardText)
			{
				m_rewardText.text = reward.ToString();
			}
		}

		/// <summary>
		/// Unlocked with the timer running: the countdown shows and the button is disabled.
		/// Unlocked with no timer: the button follows availability, and the no-connection marker
		/// shows when no ad is available. Locked: the button is disabled and neither the timer nor
		/// the marker shows. The reward object follows availability in every case.
		/// </summary>
		public void UpdateStatus(bool isAvailable, TimeSpan timeSpan, bool isUnlocked = true)
		{
			if (m_button == null)
				return;

			bool isTimerActive = (timeSpan.TotalSeconds > 0);
	        m_timerObject.SetActive(isTimerActive && isUnlocked);
	        
			// False while the timer runs or the button is locked, otherwise true; in the unlocked,
			// no-timer case it is overwritten below with availability.
			m_button.interactable = (isTimerActive || !isUnlocked) ? false : isUnlocked;

			if (isTimerActive && isUnlocked != false)
			{
				// Two-digit fields from the TimeSpan components; for example, 1 h 5 m 9 s becomes
				// "01:05:09".
				m_timerText.text = timeSpan.Hours.ToString("D2") + ":" + timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");

				if (m_noConnectionObject)
				{
					m_noConnectionObject.SetActive(false);
				}
			}
			else if (isUnlocked)
			{
				if (m_noConnectionObject)
				{
					m_noConnectionObject.SetActive(!isAvailable);
				}
				m_button.interactable = isAvailable;
			}
			else
			{
				if (m_noConnectionObject)
				{
					m_noConnectionObject.SetActive(false);
				}
			}

			if (m_rewardObject)
			{
				m_rewardObject.SetActive(isAvailable);
			}
		}
    }

	[SerializeField]
	private TimerButton m_adButton;

	/// <summary>
	/// Handle of the UpdateTimers loop, so it can be stopped on transition out.
	/// </summary>
	Coroutine m_timerCoroutine;

	#endregion
    #region ARViewer

	[SerializeField]
	private ZalnoviaButton m_arViewerButton;

	/// <summary>
	/// Reset to false in OnWillTransitionIn; TryEnableARButton does nothing while it is false.
	/// </summary>
	private bool m_arSupported;

	#endregion Inspector
    #region fields

    /// <summary>
    /// Truck whose unlock popup is still to be shown; set by RefreshContent and cleared once the
    /// popup has opened.
    /// </summary>
    Truck m_pendingTruckUnlock = null;

	/// <summary>
	/// Multiplier from mouse movement to preview rotation in OnVehicleDrag.
	/// </summary>
	private float m_dragGain = 3.0f;

	/// <summary>
	/// Customisation category last opened; used to revert an unowned previewed item when the
	/// category changes. None means the upgrades tab.
	/// </summary>
	CustomisationItem.Category m_lastCategory = CustomisationItem.Category.None;
	/// <summary>
	/// Index in m_upgradeUIs of the remembered watch-to-earn pick, or -1 when there is none.
	/// </summary>
	int m_upgradeIndexWithW2EActive = -1;
	Truck m_truckWithW2EActive = null; // prevents changing the upgrades each time selected

	#endregion
}
