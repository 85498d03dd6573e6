// Stand-in for ZalnoviaSupport (the maker's SDK: the player-support desk and its FAQ): opening a FAQ asks the game for its metadata, then shows nothing, as a device off line; the log tells which FAQ was asked for.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The support desk. Before it opens, it asks the game to fill in the metadata and tags sent with a
/// support request (<see cref="UpdateMetadata"/>).
/// </summary>
public class ZalnoviaSupport : ZalnoviaService<ZalnoviaSupport>
{
	public event Action<Dictionary<string, object>, List<string>> UpdateMetadata;

	public void ShowFAQQuestion(string questionId)
	{
		if (UpdateMetadata != null)
		{
			UpdateMetadata(new Dictionary<string, object>(), new List<string>());
		}
		Debug.Log("ZalnoviaSupport: FAQ " + questionId + " not shown (off line)");
	}

	// This device gets no push, so support does not register for it.
	public void RegisterForPushNotifications(string senderId)
	{
	}
}
