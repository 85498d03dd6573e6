using System.Collections.Generic;
using Xunit;
using Social = ZalnoviaSocial;

public class SocialTests : SceneTest
{
	public override void Dispose()
	{
		Social.LogInHandler = null;
		Social.ScoresHandler = null;
		Social.ReportScoreHandler = null;
		base.Dispose();
	}

	[Fact]
	public void DemoManagersSignInAndReadTheLeaderboardThroughTheSocialNetworks()
	{
		Social.User me = new Social.User { m_sName = "Me" };
		Social.User rival = new Social.User { m_sName = "Rival" };
		List<string> reported = new List<string>();
		Social.LogInHandler = provider => provider == Social.ESocialProvider.k_eGameCenter ? me : null;
		Social.ScoresHandler = (id, providers) => new List<Social.Score>
		{
			new Social.Score { m_user = me, m_lScore = 1234 },
			new Social.Score { m_user = rival, m_lScore = 1500 }
		};
		Social.ReportScoreHandler = (id, score, providers) => reported.Add(id + " " + score + " " + providers);

		Make<Demo.SocialManager>();
		Demo.LeaderboardsManager leaderboards = Make<Demo.LeaderboardsManager>();

		Assert.Contains("Log: GameCenter user name: Me", m_log);
		Assert.Equal(15f, leaderboards.FastestTime);
		Assert.Equal("Rival", leaderboards.FastestTimeUserName);
		Assert.Equal(12.34f, leaderboards.MyFastestTime);
		leaderboards.FastestTimeExcludeUser = false;
		Assert.Equal("Me", leaderboards.FastestTimeUserName);

		leaderboards.FastestTime = 11.999f;
		Assert.Equal(new[] { "Leaderboard_Track1 1199 k_eGameCenter" }, reported);
	}

	[Fact]
	public void SignedOutLeaderboardHasNoTimesAndReportsNowhere()
	{
		bool asked = false;
		Social.ScoresHandler = (id, providers) => { asked = true; return null; };
		Social.ReportScoreHandler = (id, score, providers) => asked = true;

		Make<Demo.SocialManager>();
		Demo.LeaderboardsManager leaderboards = Make<Demo.LeaderboardsManager>();
		leaderboards.FastestTime = 10f;

		Assert.False(asked);
		Assert.Equal(-1f, leaderboards.FastestTime);
		Assert.Equal(string.Empty, leaderboards.FastestTimeUserName);
		Assert.Equal(-1f, leaderboards.MyFastestTime);
		Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt("GPGSLoginAttemps"));
	}
}
