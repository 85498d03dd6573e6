/*
 * Tests the in-app store. StartOnline boots the game and then signs in against a fake backend that
 * records each requested end point in a shared list and answers login, purchase validation and
 * offer claims. A purchase flows from a row click, which opens the loading overlay, through
 * ZalnoviaStore.CompletePurchase to a validation request, whose reply sets the Premium balance.
 * Helpers such as Text, Texts, Click and Loading are internal, so other test classes use them too.
 */
using System.Collections.Generic;
using System.Linq;
using P31;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class StoreTests : SceneTest
{
	/// <summary>
	/// Every end point requested, in order, including the refused ones.
	/// </summary>
	readonly List<string> m_requests = new List<string>();

	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>
	/// Boots the game with the server on line and signed in (the profile is user; the server's clock runs with the
	/// frames from now on). The server validates each purchase with the profile's Premium balance and accepts the
	/// claims of offers, but refuses the requests to the refused end points; it knows no other request.
	/// </summary>
	internal static void StartOnline(List<string> requests, Dictionary<string, object> user = null, params string[] refused)
	{
		ZalnoviaBackend.Handler = request =>
		{
			requests.Add(request.EndPoint);
			// The refused end points are checked first, so they override even the login or
			// validation answers.
			if (System.Array.IndexOf(refused, request.EndPoint) >= 0)
			{
				request.Fail(403, "Refused");
			}
			else if (request.EndPoint == LoginManager.k_loginEndPoint)
			{
				request.Succeed(new Dictionary<string, object>
				{
					{ "userId", "u1" },
					{ "serverTime", System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") },
					{ "user", user ?? new Dictionary<string, object>() }
				});
			}
			else if (request.EndPoint == ZalnoviaStore.k_validateEndPoint)
			{
				// Every validation replies with 650 Premium, whatever the product; buying the 550
				// row gives 650, so the balance is taken from this reply, not added from the
				// product.
				request.Succeed(new Dictionary<string, object> { { "user", new Dictionary<string, object> { { "hardCurrency1", 650 } } } });
			}
			else if (request.EndPoint == "api/game/claimoffer")
			{
				request.Succeed(new Dictionary<string, object>());
			}
			else
			{
				request.Fail(404, "Not found");
			}
		};
		// The game boots before going on line, so the login has to be started explicitly
		// afterwards.
		Boot.Start();
		ZalnoviaBackend.Connected = true;
		Game.LoginManager.StartLogin();
	}

	internal static UIStore OpenStore()
	{
		ZalnoviaScreenManager.OpenPopup(PopupNames.Store);
		Frames(2);
		return Game.ScreenManager.GetComponentInChildren<UIStore>();
	}

	internal static void Click(Component button)
	{
		// After twenty frames the click goes straight to the button's handler with a pointer event
		// on the current event system, without any raycast.
		Frames(20);
		button.GetComponent<ZalnoviaButton>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	internal static string Text(Component root, string path)
	{
		return root.transform.Find(path).GetComponent<ZalnoviaText>().text;
	}

	/// <summary>A popup's title, body and button texts.</summary>
	internal static string Texts(Component popup, string confirm)
	{
		// For example "Title|Body|OK|Cancel", where the third text comes from the confirm path
		// given.
		return string.Join("|", new[] { "Title", "Body", confirm, "CancelButton/Text" }.Select(path => Text(popup, path)));
	}

	static UIStoreScrollerItem[] ProductRows(UIStore store)
	{
		// Only the rows of the Premium tab.
		return store.transform.Find("Tabs/Premium/Scroll/Content").GetComponentsInChildren<UIStoreScrollerItem>();
	}

	internal static bool Loading
	{
		get { return Object.FindObjectOfType<UILoadingOverlay>().IsOpen; }
	}

	[Fact]
	public void StorePopupSellsPremiumOnePurchaseAtATimeAndTheValidatedPurchaseAddsTheBalance()
	{
		StartOnline(m_requests);
		Assert.True(ZalnoviaStore.Get.IsStoreSetup);
		Assert.Equal("$4.99", ZalnoviaStore.Get.GetProduct("premium.tier2").m_sFormattedPrice);

		UIStore store = OpenStore();
		UIStoreScrollerItem[] rows = ProductRows(store);
		// A player who has never paid is shown one product fewer than the store sells.
		Assert.Equal(4, rows.Length);
		Assert.Equal("550", Text(rows[1], "Amount"));
		Assert.Equal("$4.99", Text(rows[1], "Price"));
		Assert.Equal("0", Text(store, "Balances/Premium"));

		Click(rows[1]);
		Assert.True(Loading);
		// A second purchase cannot start while one is waiting.
		Assert.False(Game.IAPManager.StartPurchase("premium.tier1"));

		// Completes the store side of the purchase, which sends the validation request.
		ZalnoviaStore.CompletePurchase("premium.tier2");
		Assert.Contains(ZalnoviaStore.k_validateEndPoint, m_requests);
		Assert.Equal(650, Game.Currency.GetBalance("Premium"));
		Assert.Equal("650", Text(store, "Balances/Premium"));
		Assert.Equal("650", Text(FrontEndTests.Shown<UITopBar>(), "Balances/Premium"));
		Assert.False(Loading);
		Assert.True(Game.IAPManager.IsPayingCustomer);

		store.Close();
		Frames(2);
		UIStoreScrollerItem[] paidRows = ProductRows(OpenStore());
		// After paying, the extra product is shown too.
		Assert.Equal(5, paidRows.Length);

		// Off line, a row opens the no-network popup and starts no purchase.
		ZalnoviaBackend.Connected = false;
		Click(paidRows[0]);
		Assert.Equal(ConnectionTests.k_noNetworkTexts + "Cancel", Texts(Object.FindObjectOfType<UINoNetworkPopup>(), "RetryButton/Text"));
		Assert.False(Loading);
	}

	[Fact]
	public void AnUnpaidPurchaseFailsOnTheNextFrameAndAfterLeavingTheAppAsksForARestore()
	{
		StartOnline(m_requests);
		string failed = null;
		Game.IAPManager.PurchaseFailed += productId => failed = productId;

		// Row 0 is premium.tier1; losing focus with it unpaid makes it fail on the next frame.
		Click(ProductRows(OpenStore())[0]);
		Game.IAPManager.SendMessage("OnApplicationFocus", false);
		Frames(1);
		Assert.Equal("premium.tier1", failed);
		Assert.False(Loading);
		Assert.DoesNotContain(ZalnoviaStore.k_validateEndPoint, m_requests);
		Assert.False(Game.IAPManager.IsPayingCustomer);

		// The purchase may have been paid while the game was away: the store is asked to restore, and it fails.
		Frames(2);
		// The restore attempt fails and shows the store's system dialog.
		Assert.Contains("Log: ZalnoviaDevice: system dialog '': The store is not available. Please try again later. [OK]", m_log);
		// Once failed, a new purchase can start.
		Assert.True(Game.IAPManager.StartPurchase("premium.tier1"));
	}

	[Fact]
	public void APurchaseThatTheServerRefusesAddsNoBalance()
	{
		// Validation is refused with 403 and "Refused".
		StartOnline(m_requests, null, ZalnoviaStore.k_validateEndPoint);
		object[] refused = null;
		EventRouter.Global.Subscribe(GameEventCode.Products_StorePurchaseValidateFailed, (code, parameter) => refused = (object[])parameter);

		Click(ProductRows(OpenStore())[2]);
		ZalnoviaStore.CompletePurchase("premium.tier3");
		Frames(1);

		// The event parameter is the product id and the server's message.
		Assert.Equal(new object[] { "premium.tier3", "Refused" }, refused);
		Assert.Equal(0, Game.Currency.GetBalance("Premium"));
	}

	[Fact]
	public void ASpenderIsAPayingCustomerAndIsMadeNoStarterOffer()
	{
		// The Spender flag in the profile makes a paying customer without any purchase.
		StartOnline(m_requests, new Dictionary<string, object> { { "flags", (int)Player.ProfileFlags.Spender } });

		UIStore store = OpenStore();
		Assert.True(Game.IAPManager.IsPayingCustomer);
		Assert.Equal(5, ProductRows(store).Length);
		Assert.False(Game.Player.PlayerOffers.HasTriggeredStarterOffer);
		Assert.False(store.transform.Find("TabRoot").gameObject.activeSelf);
	}

	[Fact]
	public void StorePopupShowsTheBalancesAndItsTabsOnceAnOfferIsAvailable()
	{
		StartOnline(m_requests);
		Game.Currency.AddToBalance(new Currency.Amount("MicroCoins", 120));

		UIStore store = OpenStore();
		Assert.Equal("120", Text(store, "Balances/Coins"));
		// The Workshop balance is hidden before any Workshop is added.
		Assert.False(store.transform.Find("Balances/Workshop").gameObject.activeSelf);
		// The store puts forward the starter offer, which shows from the next refresh on.
		Assert.True(Game.Player.PlayerOffers.HasTriggeredStarterOffer);
		// The starter offer is triggered, yet the tabs do not show until the store refreshes.
		Assert.False(store.transform.Find("TabRoot").gameObject.activeSelf);

		// The balance change refreshes the store, which now shows its tabs on the Premium tab.
		Game.Currency.AddToBalance(new Currency.Amount("Workshop", 30));
		Assert.Equal("30", Text(store, "Balances/Workshop/Text"));
		Assert.True(store.transform.Find("TabRoot").gameObject.activeSelf);
		Assert.True(store.transform.Find("Tabs/Premium").gameObject.activeSelf);
		Assert.False(store.transform.Find("Tabs/Offers").gameObject.activeSelf);

		Click(store.transform.Find("TabRoot/Offers"));
		Assert.True(store.transform.Find("Tabs/Offers").gameObject.activeSelf);
		Assert.False(store.transform.Find("Tabs/Premium").gameObject.activeSelf);
		// The tab that is on has its button switched off.
		Assert.False(store.transform.Find("TabRoot/Offers").GetComponent<ZalnoviaButton>().interactable);
		Assert.Single(store.transform.Find("Tabs/Offers/Scroll/Content").GetComponentsInChildren<UIOfferPanel>());
		// A balance change refreshes the store on the tab the player is on.
		Game.Currency.AddToBalance(new Currency.Amount("Workshop", 5));
		Assert.True(store.transform.Find("Tabs/Offers").gameObject.activeSelf);
	}

	[Fact]
	public void IAPDebugSectionCountsThePurchasesMade()
	{
		Boot.Start();
		GUI.s_press = "Debug";
		Frames(1);
		Assert.Contains("IAP", DebugPanelTests.Titles());
		GUI.s_press = "+";
		Frames(1);
		GUI.s_press = "+";
		Frames(1);
		GUI.s_press = "-";
		Frames(1);
		// Two presses of "+" and one of "-" leave one purchase, which is enough to make a paying
		// customer.
		Assert.Equal(1, Game.IAPManager.NumProductsPurchased);
		Assert.True(Game.IAPManager.IsPayingCustomer);
	}
}
