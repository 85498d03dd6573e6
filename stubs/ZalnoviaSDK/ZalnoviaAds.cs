// Stand-in for ZalnoviaAds (the maker's SDK: adverts): no ad is available and none is shown, so its events are never raised.
using System;

/// <summary>
/// The ad service of a device that gets no ads: every request answers not available / not shown.
/// </summary>
public class ZalnoviaAds : ZalnoviaService<ZalnoviaAds>
{
	public enum AdShowOptions
	{
		ShowUncached,
		OnlyIfCached
	}

	/// <summary>
	/// A rewarded ad was watched to the end: the reward name and quantity.
	/// </summary>
	public static event Action<string, int> IncentivePerformed;

	public static event Action AdClosed;

	public bool IsAdAvailable(string zoneId)
	{
		return false;
	}

	/// <summary>
	/// Asks for the ad of the zone to be fetched ahead; none ever comes.
	/// </summary>
	public void CacheAd(string zoneId)
	{
	}

	/// <summary>
	/// Asks for the ad of the zone; returns whether one is shown (never).
	/// </summary>
	public bool ShowAd(string zoneId, AdShowOptions options)
	{
		return false;
	}
}
