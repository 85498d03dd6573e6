// Stand-in for ZalnoviaAds (the maker's SDK: adverts): a device that gets ads, each a blank one: a zone's ad asked for ahead is available from a later frame until shown; a shown ad starts (FuseSDK.AdDidShow) on a later frame and ends on the one after with the zone's reward (named by the zone id, quantity 1): IncentivePerformed, FuseSDK.AdWillClose, AdClosed.
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The ad service of a device that gets ads. Every ad is a blank one that ends by itself a frame after it shows,
/// watched to the end; the reward that the service gives for a zone is named by the zone id.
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

	private readonly HashSet<string> m_cachedZones = new HashSet<string>();

	/// <summary>
	/// Whether the zone's ad has been fetched and not shown since.
	/// </summary>
	public bool IsAdAvailable(string zoneId)
	{
		return m_cachedZones.Contains(zoneId);
	}

	/// <summary>
	/// Asks for the ad of the zone to be fetched ahead; it is available from the next frame.
	/// </summary>
	public void CacheAd(string zoneId)
	{
		StartCoroutine(Fetch(zoneId));
	}

	/// <summary>
	/// Asks for the ad of the zone; returns whether one is shown: a fetched one, else (ShowUncached) one at once.
	/// </summary>
	public bool ShowAd(string zoneId, AdShowOptions options)
	{
		if (!m_cachedZones.Remove(zoneId) && options == AdShowOptions.OnlyIfCached)
		{
			return false;
		}
		StartCoroutine(Show(zoneId));
		return true;
	}

	private IEnumerator Fetch(string zoneId)
	{
		yield return null;
		m_cachedZones.Add(zoneId);
	}

	private IEnumerator Show(string zoneId)
	{
		yield return null;
		FuseSDK.OnAdDidShow(0, 0);
		yield return null;
		if (IncentivePerformed != null)
		{
			IncentivePerformed(zoneId, 1);
		}
		FuseSDK.OnAdWillClose();
		if (AdClosed != null)
		{
			AdClosed();
		}
	}
}
