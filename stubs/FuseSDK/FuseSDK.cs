// Stand-in for FuseSDK (the Fuse Powered ad and analytics plug-in): no ad is shown, so its ad events are never raised.
using System;

/// <summary>
/// The ad events of the plug-in; no ad shows, so none is raised.
/// </summary>
public static class FuseSDK
{
	public static event Action AdWillClose;

	/// <summary>
	/// An ad was shown: the ad network id and the media type.
	/// </summary>
	public static event Action<int, int> AdDidShow;
}
