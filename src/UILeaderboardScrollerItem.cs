using UnityEngine;

/// <summary>
/// Scroller row for one entry of the leaderboard that the results show: rank, name, and the time
/// of a finished run or the distance of an unfinished one; the player's own row is highlighted.
/// </summary>
public class UILeaderboardScrollerItem : ZalnoviaScrollerItem
{
	[SerializeField] private ZalnoviaText m_rankText;
	[SerializeField] private ZalnoviaText m_nameText;
	[SerializeField] private ZalnoviaText m_scoreText;
	[SerializeField] private ZalnoviaImage m_playerHighlight;

	protected override void OnIndexChanged(int index)
	{
		base.OnIndexChanged(index);

		Leaderboard.LeaderboardEntry entry = GetComponentInParent<UIResultsSP>().ShownLeaderboard.GetEntry(index);
		float time = entry.m_timeInSeconds;
		m_rankText.text = entry.m_rank.ToString();
		m_nameText.text = entry.m_name;
		m_scoreText.text = entry.m_isFinished ? string.Format("{0}:{1:00.00}", (int)time / 60, time % 60) : entry.m_distance.ToString() + Game.Player.GetDistanceCharacter;
		m_playerHighlight.enabled = entry.m_isPlayer;
	}
}
