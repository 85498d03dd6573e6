using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's ads over ZalnoviaAds: one ad zone a place in the game (ZoneType, with its zone id set in the boot
/// object), zones that a purchase suppresses, and the watch-to-earn reward of the garage (W2EReward, offered again
/// m_w2eCooldownMinutes after each ad watched, with the server told of each watch). The sounds that a screen mutes while
/// its ad shows are given back once the ad has closed.
/// </summary>
public class AdsManager : MonoBehaviour
{
	public enum ZoneType
	{
		AfterRace,
		Checkpoint,
		Upgrade,
		RainbowReward
	}

	[Serializable]
	public class Zone
	{
		public ZoneType m_type;
		public string m_zoneId;
	}

	private const string k_nextW2EAdTimeKey = "NextW2EAdTime";
	private const string k_w2eEndPoint = "api/game/watchtoearn";

	[SerializeField] private Zone[] m_zones = new Zone[0];
	[SerializeField] private int m_w2eReward = 0;
	[SerializeField] private float m_w2eCooldownMinutes = 60.0f;

	private readonly HashSet<ZoneType> m_suppressedZones = new HashSet<ZoneType>();

	/// <summary>
	/// Raised with the new watch-to-earn reward whenever it changes.
	/// </summary>
	public event Action<int> W2ERewardChanged;

	private void Awake()
	{
		ZalnoviaAds.AdClosed += OnAdClosed;
	}

	private void OnDestroy()
	{
		ZalnoviaAds.AdClosed -= OnAdClosed;
	}

	private void OnAdClosed()
	{
		Game.Settings.MuteAllSounds(false);
	}

	#region Zones
	/// <summary>
	/// Shows the zone's ad unless the zone is suppressed; an interstitial (not rewarded) only once the player has had
	/// enough sessions. Answers whether an ad is shown.
	/// </summary>
	public bool ShowAdIfRequired(ZoneType zone, bool isRewarded, ZalnoviaAds.AdShowOptions options)
	{
		if (m_suppressedZones.Contains(zone) || (!isRewarded && !Game.ShouldShowInterstitials))
		{
			return false;
		}
		return ZalnoviaSingleton<ZalnoviaAds>.Get.ShowAd(GetZoneId(zone), options);
	}

	/// <summary>
	/// A suppressed zone shows no ad until it is released.
	/// </summary>
	public void SuppressAdZone(ZoneType zone, bool suppress)
	{
		if (suppress)
		{
			m_suppressedZones.Add(zone);
		}
		else
		{
			m_suppressedZones.Remove(zone);
		}
	}

	public bool IsAdCached(ZoneType zone)
	{
		return ZalnoviaSingleton<ZalnoviaAds>.Get.IsAdAvailable(GetZoneId(zone));
	}

	/// <summary>
	/// Asks the ad service to fetch the zone's ad ahead of showing it.
	/// </summary>
	public void CacheAd(ZoneType zone)
	{
		ZalnoviaSingleton<ZalnoviaAds>.Get.CacheAd(GetZoneId(zone));
	}

	private string GetZoneId(ZoneType zone)
	{
		foreach (Zone entry in m_zones)
		{
			if (entry.m_type == zone)
			{
				return entry.m_zoneId;
			}
		}
		return zone.ToString();
	}
	#endregion

	#region Watch to earn
	public int W2EReward
	{
		get { return m_w2eReward; }
	}

	/// <summary>
	/// How long until the next watch-to-earn ad; zero or less once it may be watched.
	/// </summary>
	public TimeSpan TimeToNextAd
	{
		get
		{
			string ticks = ZalnoviaPlayerPrefs.GetString(k_nextW2EAdTimeKey, string.Empty);
			return string.IsNullOrEmpty(ticks) ? TimeSpan.Zero : new DateTime(long.Parse(ticks), DateTimeKind.Utc) - Game.ServerTime;
		}
	}

	public bool IsW2EAvailable
	{
		get { return m_w2eReward > 0 && TimeToNextAd.TotalSeconds <= 0; }
	}

	/// <summary>
	/// Tells the server that the watch-to-earn ad was shown, so that it grants the reward; starts the cooldown. The
	/// answer may set the next reward ("w2eReward").
	/// </summary>
	public void PostAdShownToServer()
	{
		DateTime nextAdTime = Game.ServerTime.AddMinutes(m_w2eCooldownMinutes);
		ZalnoviaPlayerPrefs.SetString(k_nextW2EAdTimeKey, nextAdTime.Ticks.ToString());

		var payload = new Dictionary<string, object> { { "zone", GetZoneId(ZoneType.RainbowReward) }, { "reward", m_w2eReward } };
		Game.NetworkRequest(k_w2eEndPoint, payload, (IDictionary<string, object> response) =>
		{
			object reward;
			if (response.TryGetValue("w2eReward", out reward) && reward != null)
			{
				SetW2EReward(Convert.ToInt32(reward));
			}
		});
	}

	private void SetW2EReward(int reward)
	{
		if (reward != m_w2eReward)
		{
			m_w2eReward = reward;
			if (W2ERewardChanged != null)
			{
				W2ERewardChanged(m_w2eReward);
			}
		}
	}
	#endregion
}
