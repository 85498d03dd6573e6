/*
 * Contract for a video-hosting parser: Parse and DecryptDownloadUrl return enumerators to be
 * stepped through and report results through callbacks, not return values.
 */
using UnityEngine;
using System.Collections.Generic;

internal interface IVideoHosting
{
	string GetVideoParserName();
	string[] GetVideoParserSignatures();
	bool TryNormalizeUrl(string url, out string normalizedUrl);
	System.Collections.IEnumerator Parse(string url, System.Action<string, VideoHostingInfo[]> doneAction, System.Action<string> errorAction);
	System.Collections.IEnumerator DecryptDownloadUrl(VideoHostingInfo videoInfo, System.Action<VideoHostingInfo> completeCallback);
}
