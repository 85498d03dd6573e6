// Stand-in for FuseSDK (the Fuse Powered ad and analytics plug-in): the ad network under ZalnoviaAds, whose blank ads raise its ad events as they show and close.
using System;

/// <summary>
/// The ad events of the plug-in, raised for the ads that ZalnoviaAds shows.
/// </summary>
public static class FuseSDK
{
	public static event Action AdWillClose;

	/// <summary>
	/// An ad was shown: the ad network id and the media type.
	/// </summary>
	public static event Action<int, int> AdDidShow;

	internal static void OnAdDidShow(int networkId, int mediaType)
	{
		if (AdDidShow != null)
		{
			AdDidShow(networkId, mediaType);
		}
	}

	internal static void OnAdWillClose()
	{
		if (AdWillClose != null)
		{
			AdWillClose();
		}
	}
}
