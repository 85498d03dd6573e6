/*
 * Tests the garage's watch-to-earn button against a scripted backend. StartInTheGarage boots on
 * line and wraps the handler that StoreTests.StartOnline installs: watch-to-earn requests are
 * answered here, and every other endpoint falls through to the original handler. It then opens the
 * vehicle select screen. Dispose clears the handler and the connected flag, so the next test
 * starts off line without this stub.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsTests : SceneTest
{
	readonly List<string> m_requests = new List<string>();
	/// <summary>
	/// Each reward value the client sent in a watch-to-earn request, in order. An empty list shows
	/// that no ad request reached the server.
	/// </summary>
	readonly List<object> m_rewards = new List<object>();

	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>
	/// Boots on line; the server grants each watch-to-earn ad (10 Premium in the profile) and sets the next reward.
	/// </summary>
	UIVehicleSelectScreen StartInTheGarage()
	{
		StoreTests.StartOnline(m_requests);
		// Kept so the wrapper can pass every other endpoint on to the handler that StartOnline set
		// up.
		Action<RESTAPIRequest> server = ZalnoviaBackend.Handler;
		ZalnoviaBackend.Handler = request =>
		{
			if (request.EndPoint == "api/game/watchtoearn")
			{
				m_rewards.Add(request.Payload["reward"]);
				// The reply sets the next reward to 15 and puts 10 into the profile's hard
				// currency. The test reads these back as the new label and the Premium balance.
				request.Succeed(new Dictionary<string, object> { { "w2eReward", 15 }, { "user", new Dictionary<string, object> { { "hardCurrency1", 10 } } } });
			}
			else
			{
				server(request);
			}
		};
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		Frames(1);
		return (UIVehicleSelectScreen)Game.ScreenManager.CurrentScreen;
	}

	[Fact]
	public void WatchToEarnRewardIsGrantedByTheServerWhichSetsTheNextOneAndTheCooldownRuns()
	{
		UIVehicleSelectScreen garage = StartInTheGarage();
		Transform button = garage.transform.Find("W2EButton");
		Assert.Equal("10", button.Find("Reward").GetComponent<Text>().text);
		Assert.True(button.GetComponent<ZalnoviaButton>().interactable);

		// Off line the button offers the no-network popup and no ad.
		ZalnoviaBackend.Connected = false;
		StoreTests.Click(button);
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));
		ZalnoviaBackend.Connected = true;
		Frames(5);
		Assert.Empty(m_rewards);
		Assert.True(Game.AdsManager.IsW2EAvailable);

		StoreTests.Click(button);
		Assert.Equal(new object[] { 10 }, m_rewards);
		Assert.Equal(10, Game.Currency.GetBalance("Premium"));
		Assert.Equal("15", button.Find("Reward").GetComponent<Text>().text);
		Assert.False(Game.AdsManager.IsW2EAvailable);
		Frames(70);
		Assert.True(button.Find("Timer").gameObject.activeSelf);
		Assert.StartsWith("00:59:", button.Find("Timer").GetComponent<Text>().text);
		Assert.False(button.GetComponent<ZalnoviaButton>().interactable);
	}
}
