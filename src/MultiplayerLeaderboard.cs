using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The tournament leaderboard of the player's league, as the backend sends it in a sync: the players
/// with their scores and the currency rewards for each rank.
/// </summary>
public class MultiplayerLeaderboard
{
	/// <summary>
	/// One row: a player of the league, its zero based rank and the rewards that rank earns.
	/// </summary>
	public class Entry
	{
		public int m_rank;
		public string m_name;
		public int m_score;
		public bool m_isPlayer;
		public string m_socialId;
		public int m_premiumCurrency;
		public int m_workshopCurrency;
		public int m_prestigeCurrency;
	}

	private List<Entry> m_entries = new List<Entry>();
	private int m_playerIndex = -1;

	/// <summary>
	/// Reads the "players" and "rewards" lists. The players come in no particular order (the player
	/// is appended after the others), so they are ranked here by score, highest first; rewards[i]
	/// belongs to rank i.
	/// </summary>
	public MultiplayerLeaderboard(IDictionary<string, object> leaderboard)
	{
		List<IDictionary<string, object>> players = ReadList(leaderboard, "players");
		List<IDictionary<string, object>> rewards = ReadList(leaderboard, "rewards");

		for (int i = 0; i < players.Count; ++i)
		{
			ResponseHelper player = new ResponseHelper(players[i]);
			Entry entry = new Entry();
			entry.m_name = player.GetString("name", string.Empty);
			entry.m_score = player.GetInt("score", 0);
			entry.m_isPlayer = player.ContainsKey("isPlayer") && Convert.ToBoolean(players[i]["isPlayer"]);
			entry.m_socialId = player.GetString("fbid", string.Empty);
			m_entries.Add(entry);
		}

		// OrderByDescending is stable, so players on the same score keep the order the backend sent.
		m_entries = m_entries.OrderByDescending(entry => entry.m_score).ToList();

		for (int rank = 0; rank < m_entries.Count; ++rank)
		{
			Entry entry = m_entries[rank];
			entry.m_rank = rank;
			if (entry.m_isPlayer)
			{
				m_playerIndex = rank;
			}

			if (rank < rewards.Count)
			{
				ResponseHelper reward = new ResponseHelper(rewards[rank]);
				entry.m_premiumCurrency = reward.GetInt("premiumReward", 0);
				entry.m_workshopCurrency = reward.GetInt("workshopReward", 0);
				entry.m_prestigeCurrency = reward.GetInt("prestigeReward", 0);
			}
		}
	}

	public int Count
	{
		get { return m_entries.Count; }
	}

	/// <summary>
	/// The player's rank, or -1 when the player has no row.
	/// </summary>
	public int PlayerIndex
	{
		get { return m_playerIndex; }
	}

	/// <summary>
	/// The entry at a rank, or null outside the board.
	/// </summary>
	public Entry GetEntry(int index)
	{
		return index >= 0 && index < m_entries.Count ? m_entries[index] : null;
	}

	/// <summary>
	/// The mock sends lists of dictionaries; a server answer parsed from JSON sends lists of objects.
	/// </summary>
	private static List<IDictionary<string, object>> ReadList(IDictionary<string, object> data, string key)
	{
		List<IDictionary<string, object>> result = new List<IDictionary<string, object>>();
		object value;
		if (data != null && data.TryGetValue(key, out value) && value is IEnumerable)
		{
			foreach (object item in (IEnumerable)value)
			{
				IDictionary<string, object> dictionary = item as IDictionary<string, object>;
				if (dictionary != null)
				{
					result.Add(dictionary);
				}
			}
		}
		return result;
	}
}
