/*
 * Drives a scroll rect from the multiplayer manager's leaderboard data: RefreshEntries sizes and
 * rebuilds it, and RemoveEntries empties it.
 */
using UnityEngine;

public class UIMultiplayerLeaderboard : MonoBehaviour
{
	private ZalnoviaScrollRect m_scrollRect;

	private void Awake()
	{
		m_scrollRect = GetComponent<ZalnoviaScrollRect>();
	}

	public void RefreshEntries()
	{
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		// The item count is set before RefreshContent rebuilds the content. Snapping to the
		// player's index comes last, so it acts on the rebuilt list.
		m_scrollRect.ItemCount = multiplayerManager.NumLeaderboardEntries;
		m_scrollRect.RefreshContent();
		int playerLeaderboardIndex = multiplayerManager.PlayerLeaderboardIndex;
		m_scrollRect.Snap(playerLeaderboardIndex);
	}

	public void RemoveEntries()
	{
		m_scrollRect.ItemCount = 0;
	}
}
