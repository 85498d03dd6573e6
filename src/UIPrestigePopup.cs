/*
 * Shows the player's Prestige balance and the last previewed truck, and on confirmation asks the
 * server to raise that truck's prestige level. OnImport opens a confirm popup whose confirm action
 * starts the OnPrestige coroutine. That coroutine waits for the request's callbacks, then passes
 * the result to OnPrestigeComplete. On success it reports analytics, resets the truck's currency,
 * closes and notifies the caller; on failure it opens a connection-error popup. Balance updates
 * are subscribed on transition in and removed on transition out or destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPrestigePopup : ZalnoviaPopupBase<UIPrestigePopup.Data> {
	private const string k_prestigeServerKey = "api/game/prestige";

	[SerializeField] private ZalnoviaText m_currency;
	/// <summary>
	/// Each element is pointed at the last previewed truck and set up again on refresh and on each
	/// Prestige balance change.
	/// </summary>
	[SerializeField] private UIPrestigeVehicle[] m_prestigeVehicles = new UIPrestigeVehicle[3];


	public override void RefreshContent(object payload) {
		base.RefreshContent(payload);

		Currency currency = Game.Currency;
		m_currency.text = currency.GetBalance("Prestige").ToString();

		m_bodyText.text = string.Format(ZalnoviaCore.Localise("POPUP_PRESTIGE_BODY", null), Game.Player.LastPreviewedTruck.Name);

		foreach (UIPrestigeVehicle vehicle in m_prestigeVehicles) {
			vehicle.m_truck = Game.Player.LastPreviewedTruck;
			vehicle.Setup();
		}
	}

	public override void OnWillTransitionIn() {
		base.OnWillTransitionIn();
		// Paired with the removal in OnHasTransitionedOut, so balance updates reach the popup only
		// while it is shown.
		ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged += OnCurrencyBalanceChanged;
	}

	public override void OnHasTransitionedOut() {
		base.OnHasTransitionedOut();
		ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged -= OnCurrencyBalanceChanged;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		// Checks Exists before Get so the unsubscribe is skipped when no store instance is
		// present.
		if (ZalnoviaSingleton<ZalnoviaStore>.Exists) {
			ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged -= OnCurrencyBalanceChanged;
		}
	}

	public void OnImport() {
		AskToConfirm();
	}

	public void OnHelp() {
		ZalnoviaSingleton<ZalnoviaSupport>.Get.ShowFAQQuestion("517");
	}



	private void AskToConfirm() {
		LocalisationKeys header = LocalisationKeys.POPUP_CONFIRMATION_QUESTION;
		Truck truck = Game.Player.LastPreviewedTruck;
		string truckname = truck.LocalisedName;
		int cost = truck.NextPrestigeCost;
		string bodytext = string.Format(ZalnoviaText.Localise(LocalisationKeys.POPUP_PRESTIGE_CONFIRMATION_BODY), truckname, cost);
		// The confirm action starts the prestige coroutine on this popup; there is no cancel
		// action.
		UIConfirmPopup.Data popupData = new UIConfirmPopup.Data(header, bodytext, 
			() => { StartCoroutine(OnPrestige(OnPrestigeComplete)); },
			null
		);
		
		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, popupData);
	}
	
	private void OnCurrencyBalanceChanged(string currencyName, int balance, int nChange) {
		// Only Prestige changes refresh the vehicles and the shown amount, which is taken from the
		// event's balance rather than from Currency.
		if (currencyName == "Prestige") {
			Truck truck = Game.Player.LastPreviewedTruck;

			int cost = truck.NextPrestigeCost;

			foreach(UIPrestigeVehicle vehicle in m_prestigeVehicles) {
				vehicle.m_truck = Game.Player.LastPreviewedTruck;
				vehicle.Setup();
			}
			m_currency.text = balance.ToString();
		}
	}

	private void OnPrestigeComplete(bool success) {
		// Runs for both outcomes, hiding the overlay that OnPrestige shows before sending the
		// request.
		UILoadingOverlay.Hide();

		if (success) {
			Currency currency = Game.Currency;
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.Prestige);

			Truck truck = Game.Player.LastPreviewedTruck;

			int levelunlock = truck.UnlockedPrestigeLevel;
			string truckName = truck.NameForPrestigeLevel(levelunlock);
			int levelcost = levelunlock == 1 ? 500 : 1000;
			// Read before ResetBalance so analytics records the amount held when the level
			// unlocked.
			int balance = currency.GetBalance(truck.CurrencyName);
			ZalnoviaSingleton<AnalyticsCollector>.Get.TruckUnlock(truckName, true, levelcost, Truck.TruckPurchaseLocation.VehicleScreen, levelunlock, balance);
			
			currency.ResetBalance(truck.CurrencyName);

			Close();

			// The caller's callback runs only after a successful prestige and Close, and may be
			// null.
			if (m_data.OnPrestigeComplete != null) {
				m_data.OnPrestigeComplete();
			}
		} else {
			LocalisationKeys title = LocalisationKeys.CONNECTION_ERROR_TITLE;
			LocalisationKeys body = LocalisationKeys.CONNECTION_TO_SERVER_FAILED;
			UIConfirmPopup.Data popupData = new UIConfirmPopup.Data(title, body, null, null);
			popupData.SetOneButton(true);
			ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, popupData);
		}
	}
	
	private IEnumerator OnPrestige(System.Action<bool> onComplete) {
		// Stays false when not logged in, so onComplete(false) runs at once and the
		// connection-error popup opens.
		bool success = false;
		if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
			bool submitting = true;
			Player player = Game.Player;
			Truck truck = player.LastPreviewedTruck;
			Debug.Log("[UIPrestigePopup] - Prestige truck '" + truck.Name + "'.");

			UILoadingOverlay.Show();

			IDictionary<string, object> args = new Dictionary<string, object>();
			VehicleType type = truck.Type;
			args.Add("vehicle", type.ToString());
			// Asks for the next level capped at 2: unlocked level 0 requests 1, level 1 requests
			// 2, and level 2 still requests 2.
			int prestigeLevel = Mathf.Clamp(truck.UnlockedPrestigeLevel + 1, 0, 2);
			args.Add("prestigeLevel", prestigeLevel);
			// Both callbacks clear submitting; only the success callback sets success and applies
			// the response to the truck library.
			Game.NetworkRequest(k_prestigeServerKey, args, delegate(IDictionary<string, object> response)
			{
				submitting = false;
				success = true;
				Game.TruckLibrary.SetStateFromServer(response);
			}, delegate(int error, string errorResponse)
			{
				Debug.LogError("UIPrestigePopup] - Error when prestiging the truck '" + truck.Name + "' to prestige level '" + prestigeLevel + "'.");
				submitting = false;
			}, false, 10);
			// Yields one frame at a time until a request callback clears submitting.
			while (submitting) {
				yield return null;
			}
		}
		if (onComplete != null) {
			onComplete(success);
		}
	}

	public class Data : ZalnoviaPopupData {
		public System.Action OnPrestigeComplete;

		public Data(LocalisationKeys title, string body, System.Action onPrestigeComplete) : base(title, body) {
			this.OnPrestigeComplete = onPrestigeComplete;
		}
	}
}
