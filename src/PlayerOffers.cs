using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's timed store offers. The server lists the offers made to the player in the user profile ("offers":
/// each with its "offerId", "productId" and the ISO "expiry"); the starter offer is the game's own, running for
/// m_starterOfferHours from when it is first shown, for a player who has bought nothing yet. An offer is shown once
/// (UIEventCode.Offer_Trigger) and then stays available until it expires or is claimed. Claiming
/// (UIEventCode.Offer_Claim) buys its product through IAPManager and, once paid, sends the offer's GUID to the server
/// (api/game/claimoffer); the result is routed as GameEventCode.PlayerOffers_OfferClaimed or _OfferClaimFailed (a
/// purchase that the store fails or cancels is told by the store's own events).
/// </summary>
public class PlayerOffers : MonoBehaviour
{
	/// <summary>
	/// One offer made to the player.
	/// </summary>
	public class OfferData
	{
		public GUID Guid;
		public string ProductId;

		/// <summary>
		/// When the offer ends (UTC); DateTime.MaxValue for an offer that runs from when it is first shown.
		/// </summary>
		public DateTime Expiry;

		public OfferData(GUID guid, string productId, DateTime expiry)
		{
			Guid = guid;
			ProductId = productId;
			Expiry = expiry;
		}
	}

	private const string k_claimEndPoint = "api/game/claimoffer";
	private const string k_triggeredOffersKey = "TriggeredOffers";
	private const string k_claimedOffersKey = "ClaimedOffers";
	private const string k_starterOfferTimeKey = "StarterOfferTriggerTime";
	private const string k_isoFormat = @"yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

	/// <summary>
	/// The bundles that the offers sell, found by their offer GUID.
	/// </summary>
	[SerializeField] private OfferBundle[] m_offerBundles = new OfferBundle[0];
	[SerializeField] private OfferBundle m_starterOfferBundle = null;
	[SerializeField] private float m_starterOfferHours = 48.0f;

	/// <summary>
	/// The product of the running seasonal offer (A/B attribute "SeasonalOfferId").
	/// </summary>
	[SerializeField] private string m_seasonalOfferId = string.Empty;

	private readonly List<OfferData> m_serverOffers = new List<OfferData>();
	private OfferData m_starterOffer = null;
	private OfferData m_mostRecentOffer = null;
	private OfferData m_pendingClaim = null;

	void Awake()
	{
		if (m_starterOfferBundle != null)
		{
			m_starterOffer = new OfferData(m_starterOfferBundle.m_offerId, m_starterOfferBundle.m_productId, DateTime.MaxValue);
		}

		EventRouter.Global.Subscribe(UIEventCode.Offer_Trigger, OnOfferTrigger).AddTo(this);
		EventRouter.Global.Subscribe(UIEventCode.Offer_Claim, OnOfferClaim).AddTo(this);
		EventRouter.Global.Subscribe(GameEventCode.Network_ReceivedUserProfile, OnReceivedUserProfile).AddTo(this);
	}

	void Start()
	{
		Game.IAPManager.PurchaseSucceeded += OnPurchaseSucceeded;
		Game.IAPManager.PurchaseFailed += OnPurchaseFailed;
		Game.IAPManager.PurchaseCancelled += OnPurchaseFailed;
	}

	void OnDestroy()
	{
		if (Game.Exists && Game.IAPManager != null)
		{
			Game.IAPManager.PurchaseSucceeded -= OnPurchaseSucceeded;
			Game.IAPManager.PurchaseFailed -= OnPurchaseFailed;
			Game.IAPManager.PurchaseCancelled -= OnPurchaseFailed;
		}
	}

	public void ApplyLatestABTestData()
	{
		m_seasonalOfferId = ZalnoviaAnalytics.GetABTestAttributeString("SeasonalOfferId", m_seasonalOfferId, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
	}

	#region Offers
	public OfferData StarterOffer
	{
		get { return m_starterOffer; }
	}

	public string SeasonalOfferId
	{
		get { return m_seasonalOfferId; }
	}

	/// <summary>
	/// The starter offer is for a player who has never paid, and only until it has run out or been claimed.
	/// </summary>
	public bool StarterOfferAvailable
	{
		get
		{
			return m_starterOffer != null && !Game.IAPManager.IsPayingCustomer && !IsClaimed(m_starterOffer)
				&& GetOfferExpiryDateTime(m_starterOffer) > Game.ServerTime;
		}
	}

	public bool HasTriggeredStarterOffer
	{
		get { return m_starterOffer != null && IsTriggered(m_starterOffer); }
	}

	/// <summary>
	/// Whether an offer has been shown to the player since the game started; only one is put forward a session.
	/// </summary>
	public bool HasShownOfferThisSession { get; set; }

	/// <summary>
	/// The offers shown to the player that have neither expired nor been claimed, the starter offer first.
	/// </summary>
	public List<OfferData> AvailableOffers
	{
		get
		{
			var offers = new List<OfferData>();
			foreach (OfferData offer in AllOffers())
			{
				if (IsTriggered(offer) && !IsClaimed(offer) && GetOfferExpiryDateTime(offer) > Game.ServerTime
					&& (offer != m_starterOffer || StarterOfferAvailable))
				{
					offers.Add(offer);
				}
			}
			return offers;
		}
	}

	public bool HasAnyAvailableOffers
	{
		get { return AvailableOffers.Count > 0; }
	}

	/// <summary>
	/// The offer shown last.
	/// </summary>
	public OfferData MostRecentOffer
	{
		get { return m_mostRecentOffer; }
	}

	/// <summary>
	/// When the offer ends: the server's expiry, or for the starter offer m_starterOfferHours after it was first shown
	/// (DateTime.MaxValue while it has not been shown).
	/// </summary>
	public DateTime GetOfferExpiryDateTime(OfferData offer)
	{
		if (offer == m_starterOffer)
		{
			string ticks = ZalnoviaPlayerPrefs.GetString(k_starterOfferTimeKey, string.Empty);
			return string.IsNullOrEmpty(ticks) ? DateTime.MaxValue : new DateTime(long.Parse(ticks), DateTimeKind.Utc).AddHours(m_starterOfferHours);
		}
		return offer.Expiry;
	}

	public OfferBundle GetOfferBundleByGuid(GUID guid)
	{
		if (m_starterOfferBundle != null && m_starterOfferBundle.m_offerId == guid)
		{
			return m_starterOfferBundle;
		}
		foreach (OfferBundle bundle in m_offerBundles)
		{
			if (bundle.m_offerId == guid)
			{
				return bundle;
			}
		}
		return null;
	}

	/// <summary>
	/// Puts forward the first offer not yet shown that the player can take, unless one was shown this session.
	/// </summary>
	public void TriggerAnyNewOffers()
	{
		if (HasShownOfferThisSession)
		{
			return;
		}
		foreach (OfferData offer in AllOffers())
		{
			bool canTake = offer == m_starterOffer ? StarterOfferAvailable : GetOfferExpiryDateTime(offer) > Game.ServerTime;
			if (canTake && !IsTriggered(offer) && !IsClaimed(offer))
			{
				EventRouter.Global.RouteEvent(UIEventCode.Offer_Trigger, offer);
				return;
			}
		}
	}
	#endregion

	#region Event handlers
	private void OnOfferTrigger(Enum eventCode, object parameter)
	{
		var offer = parameter as OfferData;
		if (offer == null)
		{
			return;
		}
		if (offer == m_starterOffer && !IsTriggered(offer))
		{
			ZalnoviaPlayerPrefs.SetString(k_starterOfferTimeKey, Game.ServerTime.Ticks.ToString());
		}
		AddToList(k_triggeredOffersKey, offer.Guid);
		m_mostRecentOffer = offer;
		HasShownOfferThisSession = true;
		EventRouter.Global.RouteEvent(GameEventCode.PlayerOffers_OfferTriggered, offer);
	}

	/// <summary>
	/// The payload is the offer, or an array whose first item is the offer. One claim runs at a time; a claim that
	/// cannot start fails on the next frame, once the claimer listens.
	/// </summary>
	private void OnOfferClaim(Enum eventCode, object parameter)
	{
		object[] parameters = parameter as object[];
		var offer = (parameters != null && parameters.Length > 0 ? parameters[0] : parameter) as OfferData;
		if (offer == null || m_pendingClaim != null || !Game.IAPManager.StartPurchase(offer.ProductId))
		{
			StartCoroutine(RouteClaimFailedNextFrame(offer));
			return;
		}
		m_pendingClaim = offer;
	}

	private IEnumerator RouteClaimFailedNextFrame(OfferData offer)
	{
		yield return null;
		EventRouter.Global.RouteEvent(GameEventCode.PlayerOffers_OfferClaimFailed, offer);
	}

	private void OnPurchaseSucceeded(string productId)
	{
		OfferData offer = m_pendingClaim;
		if (offer == null || offer.ProductId != productId)
		{
			return;
		}

		var payload = new Dictionary<string, object> { { "offerId", offer.Guid.ToString() }, { "productId", productId } };
		bool sent = Game.NetworkRequest(k_claimEndPoint, payload, (IDictionary<string, object> response) =>
		{
			m_pendingClaim = null;
			AddToList(k_claimedOffersKey, offer.Guid);
			AwardBundle(GetOfferBundleByGuid(offer.Guid));
			EventRouter.Global.RouteEvent(GameEventCode.PlayerOffers_OfferClaimed, offer);
		}, (int statusCode, string message) =>
		{
			ClaimFailed();
		});

		if (!sent)
		{
			ClaimFailed();
		}
	}

	/// <summary>
	/// A purchase that the store failed or cancelled ends the claim; the claimer hears of it from the store itself.
	/// </summary>
	private void OnPurchaseFailed(string productId)
	{
		if (m_pendingClaim != null && m_pendingClaim.ProductId == productId)
		{
			m_pendingClaim = null;
		}
	}

	private void ClaimFailed()
	{
		OfferData offer = m_pendingClaim;
		m_pendingClaim = null;
		EventRouter.Global.RouteEvent(GameEventCode.PlayerOffers_OfferClaimFailed, offer);
	}

	/// <summary>
	/// Unlocks the trucks and customisation items of a claimed bundle; its currencies come with the server's profile.
	/// </summary>
	private void AwardBundle(OfferBundle bundle)
	{
		if (bundle == null)
		{
			return;
		}
		foreach (OfferBundle.BundleItem item in bundle.m_items)
		{
			if (item.m_type == OfferBundle.ItemType.Vehicle)
			{
				Truck truck = Game.TruckLibrary.GetTruck(item.m_name);
				if (!truck.IsUnlocked)
				{
					truck.Unlock();
				}
			}
			else if (item.m_type == OfferBundle.ItemType.Customisation)
			{
				CustomisationItem customisation = Game.CustomisationManager.m_data.GetItem(item.m_name);
				if (customisation != null)
				{
					Game.CustomisationManager.UnlockItem(customisation);
				}
			}
		}
	}

	private void OnReceivedUserProfile(Enum eventCode, object parameter)
	{
		var user = parameter as IDictionary<string, object>;
		object offers;
		if (user == null || !user.TryGetValue("offers", out offers) || !(offers is IList<object>))
		{
			return;
		}

		m_serverOffers.Clear();
		foreach (object entry in (IList<object>)offers)
		{
			var helper = new ResponseHelper(entry as IDictionary<string, object>);
			DateTime expiry = DateTime.ParseExact(helper.GetString("expiry", string.Empty), k_isoFormat, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			m_serverOffers.Add(new OfferData(new GUID(helper.GetString("offerId", string.Empty)), helper.GetString("productId", string.Empty), expiry));
		}
	}
	#endregion

	#region Helpers
	private IEnumerable<OfferData> AllOffers()
	{
		if (m_starterOffer != null)
		{
			yield return m_starterOffer;
		}
		foreach (OfferData offer in m_serverOffers)
		{
			yield return offer;
		}
	}

	private bool IsTriggered(OfferData offer)
	{
		return ListContains(k_triggeredOffersKey, offer.Guid);
	}

	private bool IsClaimed(OfferData offer)
	{
		return ListContains(k_claimedOffersKey, offer.Guid);
	}

	private static bool ListContains(string key, GUID guid)
	{
		foreach (string entry in ZalnoviaPlayerPrefs.GetString(key, string.Empty).Split(','))
		{
			if (new GUID(entry) == guid)
			{
				return true;
			}
		}
		return false;
	}

	private static void AddToList(string key, GUID guid)
	{
		if (!ListContains(key, guid))
		{
			string list = ZalnoviaPlayerPrefs.GetString(key, string.Empty);
			ZalnoviaPlayerPrefs.SetString(key, string.IsNullOrEmpty(list) ? guid.ToString() : list + "," + guid);
		}
	}
	#endregion
}
