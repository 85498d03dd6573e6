// Stand-in for the native device part of the maker's SDK (ZalnoviaCore's plug-in): the system dialog and the photo album; there is no screen or album here, so each request is logged and no button is ever pressed.
using System;
using UnityEngine;

public static class ZalnoviaDevice
{
	/// <summary>Shows a system dialog; the callback would get true for OK, but no one is there to press a button.</summary>
	public static void ShowSystemDialog(string title, string body, string ok, string cancel, Action<bool> callback)
	{
		Debug.Log("ZalnoviaDevice: system dialog '" + title + "': " + body + " [" + ok + (cancel != null ? " / " + cancel : "") + "]");
	}

	public static void SaveScreenshotToPhotoAlbum(string albumName)
	{
		Debug.Log("ZalnoviaDevice: screenshot for album '" + albumName + "' not saved: the device has no photo album");
	}
}
