/*
 * Runs the store's offers against a server set up by StoreTests.StartOnline, which records each
 * request path into m_requests. ZalnoviaStore.CompletePurchase finishes a pending purchase, and
 * the tests read the text of the offer rows. An offer is shown on the offers tab, bought and then
 * claimed with the server, which either unlocks its items or, when it refuses, leaves the offer
 * available. Dispose clears the static backend handler, the connection flag and the A/B test data,
 * so no test inherits another's server or variants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OfferTests : SceneTest
{
	const string k_buggyOfferId = "7b2e93a4-1c0d-4f6a-8e55-3d9b0a6c2f72";

	/// <summary>
	/// Request paths seen by the server, used to assert whether the claim was sent.
	/// </summary>
	readonly List<string> m_requests = new List<string>();

	public override void Dispose()
	{
		// These are static, so they must be cleared here or they would carry into the next test.
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object>());
		base.Dispose();
	}

	/// <summary>The offer rows of the store popup, on its offers tab.</summary>
	static UIOfferPanel[] OffersTab(UIStore store)
	{
		// Tab index 2 is the offers tab. One frame lets it build its rows before they are
		// collected.
		store.OnTabSelected(2);
		Frames(1);
		return store.transform.Find("Tabs/Offers/Scroll/Content").GetComponentsInChildren<UIOfferPanel>();
	}

	static Dictionary<string, object> ServerOffer(string offerId, string productId, DateTime expiry)
	{
		// The expiry is written as UTC with a literal Z. Callers pass times derived from
		// DateTime.UtcNow, so the suffix is true.
		return new Dictionary<string, object> { { "offerId", offerId }, { "productId", productId }, { "expiry", expiry.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") } };
	}

	[Fact]
	public void StarterOfferOnTheOffersTabIsBoughtAndClaimedWithTheServer()
	{
		StoreTests.StartOnline(m_requests);
		PlayerOffers offers = Game.Player.PlayerOffers;
		// The first opening shows the starter offer, which starts its clock.
		StoreTests.OpenStore().Close();
		Frames(2);

		UIOfferPanel panel = Assert.Single(OffersTab(StoreTests.OpenStore()));
		Assert.Equal("Starter offer", StoreTests.Text(panel, "Title"));
		Assert.Equal("$1.99", StoreTests.Text(panel, "BuyButton/Price"));
		Assert.Equal("+100%", StoreTests.Text(panel, "Bonus"));
		Assert.Equal("500", StoreTests.Text(panel, "Items/Item0/Label"));
		Assert.Equal("Flames", StoreTests.Text(panel, "Items/Item1/Label"));
		// Item1 is the flames paint, so its vehicle image stays hidden. Just after the start, 48
		// hours less a few seconds reads as 1d 23h, because minutes are not shown.
		Assert.False(panel.transform.Find("Items/Item1/Vehicle").gameObject.activeSelf);
		// The starter offer runs for 48 hours from when the store first showed it.
		Assert.Equal("Ends in 1d 23h", StoreTests.Text(panel, "OfferEnds"));

		List<object> claimed = new List<object>();
		// Claimed offers are collected from the event, to check that only the starter offer is
		// claimed, and once.
		EventRouter.Global.Subscribe(GameEventCode.PlayerOffers_OfferClaimed, (code, offer) => claimed.Add(offer));
		// The click starts a purchase and shows the loading state. Completing it for the product
		// id leads to the claim request.
		StoreTests.Click(panel.transform.Find("BuyButton"));
		Assert.True(StoreTests.Loading);
		ZalnoviaStore.CompletePurchase("offer.starter");

		Assert.Equal(new object[] { offers.StarterOffer }, claimed);
		Assert.Contains("api/game/claimoffer", m_requests);
		Assert.False(StoreTests.Loading);
		Assert.Empty(offers.AvailableOffers);
		// After the claim, the offer leaves the available list, its row hides and its paint item
		// is unlocked.
		Assert.False(panel.gameObject.activeSelf);
		CustomisationManager customisation = Game.CustomisationManager;
		Assert.True(customisation.IsItemUnlocked(customisation.m_data.GetItem("micro-flames-paint")));
	}

	[Fact]
	public void AnUnpaidPurchaseOrARefusedClaimLeavesTheOfferAvailable()
	{
		Dictionary<string, object> user = new Dictionary<string, object>
		{
			{ "flags", (int)Player.ProfileFlags.Spender },
			{ "offers", new List<object> { ServerOffer(k_buggyOfferId, "offer.buggy", DateTime.UtcNow.AddDays(1)) } }
		};
		// The third argument names a request that the server refuses, as the claim-failed count
		// below shows.
		StoreTests.StartOnline(m_requests, user, "api/game/claimoffer");
		PlayerOffers offers = Game.Player.PlayerOffers;
		// TriggerAnyNewOffers puts the server's buggy offer forward, so it gets a row.
		offers.TriggerAnyNewOffers();
		UIStore store = StoreTests.OpenStore();
		UIOfferPanel panel = Assert.Single(OffersTab(store));
		int failed = 0;
		EventRouter.Global.Subscribe(GameEventCode.PlayerOffers_OfferClaimFailed, () => ++failed);

		// The purchase is never completed: one frame later loading has ended, no claim was sent
		// and no failure was raised.
		StoreTests.Click(panel.transform.Find("BuyButton"));
		Frames(1);
		Assert.False(StoreTests.Loading);
		Assert.Equal(0, failed);
		Assert.DoesNotContain("api/game/claimoffer", m_requests);

		// Reselecting the tab refreshes the row before the second try.
		OffersTab(store);
		StoreTests.Click(panel.transform.Find("BuyButton"));
		// This time the purchase completes and the claim is sent but refused, so the offer stays
		// available and the buggy stays locked.
		ZalnoviaStore.CompletePurchase("offer.buggy");
		Frames(1);
		Assert.Equal(1, failed);
		Assert.Contains("api/game/claimoffer", m_requests);
		Assert.False(StoreTests.Loading);
		Assert.Single(offers.AvailableOffers);
		Assert.False(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);
	}

	[Fact]
	public void ServerOffersAreTitledByTheirKindAndEndWithTheirExpiry()
	{
		DateTime now = DateTime.UtcNow;
		Dictionary<string, object> user = new Dictionary<string, object>
		{
			{ "flags", (int)Player.ProfileFlags.Spender },
			{ "offers", new List<object>
				{
					ServerOffer(k_buggyOfferId, "offer.buggy", now.AddDays(2)),
					ServerOffer("e41a5c07-9d3b-42f8-b6a1-08c7d2e5f934", "offer.pvp.league3", now.AddSeconds(90))
				}
			}
		};
		StoreTests.StartOnline(m_requests, user);
		PlayerOffers offers = Game.Player.PlayerOffers;

		// One new offer is put forward a session.
		offers.TriggerAnyNewOffers();
		offers.TriggerAnyNewOffers();
		Assert.Single(offers.AvailableOffers);
		Assert.Equal("offer.buggy", offers.MostRecentOffer.ProductId);

		// Clearing the session flag lets the second offer come forward.
		offers.HasShownOfferThisSession = false;
		offers.TriggerAnyNewOffers();
		UIStore store = StoreTests.OpenStore();
		UIOfferPanel[] panels = OffersTab(store);
		Assert.Equal(2, panels.Length);
		// A truck offer is titled with the truck's name at prestige 0 and shows the vehicle. The
		// league3 product is titled Bronze league, and its 90 s expiry reads "Ends in 1m".
		Assert.Equal(Game.TruckLibrary.GetTruck("Buggy").LocalisedNameForPrestigeLevel(0) + " offer", StoreTests.Text(panels[0], "Title"));
		Assert.True(panels[0].transform.Find("Items/Item0/Vehicle").gameObject.activeSelf);
		Assert.Equal("Bronze league offer", StoreTests.Text(panels[1], "Title"));
		Assert.StartsWith("Ends in 1m", StoreTests.Text(panels[1], "OfferEnds"));

		// With the A/B value naming this product, the row is retitled as seasonal once the tab
		// refreshes. Adding 1 Premium comes before that refresh.
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object> { { "SeasonalOfferId", "offer.buggy" } });
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 1));
		OffersTab(store);
		Assert.Equal("Seasonal offer", StoreTests.Text(panels[0], "Title"));

		// The 100 frames of 1 s each take the league offer past its 90 s, so its row reads expired
		// and its buy button is off.
		Frames(100, 1f);
		Assert.Equal("Offer expired", StoreTests.Text(panels[1], "OfferEnds"));
		Assert.False(panels[1].transform.Find("BuyButton").GetComponent<ZalnoviaButton>().interactable);

		// The server runs the league offer a day longer: its row can be bought again.
		((List<object>)user["offers"])[1] = ServerOffer("e41a5c07-9d3b-42f8-b6a1-08c7d2e5f934", "offer.pvp.league3", now.AddDays(1));
		// Syncing reloads the user, whose league offer now ends a day later. After a balance
		// change and a frame, the button works again.
		Game.LoginManager.SyncServer();
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 1));
		Frames(1);
		Assert.True(panels[1].transform.Find("BuyButton").GetComponent<ZalnoviaButton>().interactable);
	}
}
