// Stand-in for ZalnoviaSocial (the maker's SDK: the social networks' sign-in, leaderboards, achievements and profile pictures): signed out; a sign-in fails and no score comes unless a test gives the networks' answers; no profile picture loads (off line).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// The social networks. A test plays them: <see cref="LogInHandler"/> signs a user in,
/// <see cref="ScoresHandler"/> gives a leaderboard's scores and <see cref="ReportScoreHandler"/> receives
/// the reported ones. Nothing is shown natively.
/// </summary>
public class ZalnoviaSocial : ZalnoviaService<ZalnoviaSocial>
{
	[Flags]
	public enum ESocialProvider
	{
		k_eFacebook = 1 << 0,
		k_eTwitter = 1 << 1,
		k_eGameCenter = 1 << 2,
		k_eGooglePlayGameServices = 1 << 3,
		k_eGetSocial = 1 << 4,
		k_eAll = k_eFacebook | k_eTwitter | k_eGameCenter | k_eGooglePlayGameServices | k_eGetSocial
	}

	public enum EScoreFormatType
	{
		k_eElapsedTimeHun
	}

	public enum EScoreSortOrder
	{
		k_eLowToHigh
	}

	/// <summary>
	/// A user of the social networks: the name and the id on each network.
	/// </summary>
	public class User
	{
		public string m_sName;
		public readonly Dictionary<ESocialProvider, string> m_socialIds = new Dictionary<ESocialProvider, string>();

		public string FacebookID
		{
			get { return SocialId(ESocialProvider.k_eFacebook); }
		}

		/// <summary>
		/// The user's id on the provider; null when the user has none there.
		/// </summary>
		public string SocialId(ESocialProvider provider)
		{
			string socialId;
			m_socialIds.TryGetValue(provider, out socialId);
			return socialId;
		}
	}

	/// <summary>
	/// One entry of a leaderboard.
	/// </summary>
	public class Score
	{
		public User m_user;
		public long m_lScore;
	}

	/// <summary>
	/// A network's answer to a sign-in: the user signed in on the provider, or null when it refuses.
	/// Null (the default): every sign-in fails.
	/// </summary>
	public static Func<ESocialProvider, User> LogInHandler;

	/// <summary>
	/// The networks' answer to a request for the scores of a leaderboard (its id, the providers asked),
	/// in rank order; a null answer (or no handler): the request fails and the scores stay as they were.
	/// </summary>
	public static Func<string, ESocialProvider, List<Score>> ScoresHandler;

	/// <summary>
	/// The networks receive a reported score: the leaderboard id, the score and the signed-in providers
	/// that it goes to. Null: it goes nowhere.
	/// </summary>
	public static Action<string, long, ESocialProvider> ReportScoreHandler;

	public static event Action<ESocialProvider> NetworkLogInSuccess;
	public static event Action<ESocialProvider> NetworkLogInFail;

	private ESocialProvider m_loggedIn;
	private readonly Dictionary<string, List<Score>> m_leaderboards = new Dictionary<string, List<Score>>();

	/// <summary>
	/// The user last signed in; while signed out, a user with no name and no ids.
	/// </summary>
	public User PlayerUser { get; private set; } = new User();

	// The networks have nothing to start on this device.
	public void Init()
	{
	}

	/// <summary>
	/// Signs in on each provider named; each one's success or failure is told through the events.
	/// </summary>
	public void LogIn(ESocialProvider providers, bool bReauthorise, bool bSilent)
	{
		foreach (ESocialProvider provider in Enum.GetValues(typeof(ESocialProvider)))
		{
			if (provider == ESocialProvider.k_eAll || (providers & provider) == 0)
			{
				continue;
			}
			User user = LogInHandler != null ? LogInHandler(provider) : null;
			if (user == null)
			{
				if (NetworkLogInFail != null)
				{
					NetworkLogInFail(provider);
				}
				continue;
			}
			m_loggedIn |= provider;
			PlayerUser = user;
			if (NetworkLogInSuccess != null)
			{
				NetworkLogInSuccess(provider);
			}
		}
	}

	/// <summary>
	/// True when signed in on any of the providers named.
	/// </summary>
	public bool IsLoggedIn(ESocialProvider providers)
	{
		return (m_loggedIn & providers) != 0;
	}

	public void AddLeaderboard(string leaderboardId, UserScope userScope, TimeScope timeScope, int start, int count,
		EScoreFormatType format, EScoreSortOrder sortOrder, ESocialProvider providers)
	{
		if (!m_leaderboards.ContainsKey(leaderboardId))
		{
			m_leaderboards.Add(leaderboardId, new List<Score>());
		}
	}

	/// <summary>
	/// Asks the networks for the scores of every leaderboard added; nothing is asked while signed out.
	/// </summary>
	public void RequestScores(ESocialProvider providers)
	{
		if (!IsLoggedIn(providers) || ScoresHandler == null)
		{
			return;
		}
		foreach (string leaderboardId in m_leaderboards.Keys.ToList())
		{
			List<Score> scores = ScoresHandler(leaderboardId, providers);
			if (scores != null)
			{
				m_leaderboards[leaderboardId] = new List<Score>(scores);
			}
		}
	}

	/// <summary>
	/// The score at the index of the leaderboard; -1 when there is no entry there.
	/// </summary>
	public long GetScore(string leaderboardId, int index)
	{
		Score score = GetEntry(leaderboardId, index);
		return score != null ? score.m_lScore : -1L;
	}

	/// <summary>
	/// The user at the index of the leaderboard; null when there is no entry there.
	/// </summary>
	public User GetScoreUser(string leaderboardId, int index)
	{
		Score score = GetEntry(leaderboardId, index);
		return score != null ? score.m_user : null;
	}

	/// <summary>
	/// The index of the signed-in user's entry (the one whose user is PlayerUser); -1 when there is none.
	/// </summary>
	public int GetPlayerScoreIndex(string leaderboardId)
	{
		List<Score> scores;
		if (!m_leaderboards.TryGetValue(leaderboardId, out scores))
		{
			return -1;
		}
		return scores.FindIndex(score => score.m_user == PlayerUser);
	}

	/// <summary>
	/// Sends the score to the providers named that are signed in; while signed out it goes nowhere.
	/// </summary>
	public void ReportScore(string leaderboardId, long score, ESocialProvider providers)
	{
		ESocialProvider signedIn = m_loggedIn & providers;
		if (signedIn != 0 && ReportScoreHandler != null)
		{
			ReportScoreHandler(leaderboardId, score, signedIn);
		}
	}

	// The achievement goes nowhere: no network records it.
	public void ReportAchievement(string achievementId, float percentComplete)
	{
	}

	// This device has no native leaderboard screen.
	public void ShowNativeLeaderboardUI(string leaderboardId, ESocialProvider providers)
	{
	}

	/// <summary>
	/// Loads the profile picture of a Facebook user: off line, the answer is no picture (null).
	/// </summary>
	public void FetchFacebookProfilePic(string facebookId, Action<Texture2D> onComplete)
	{
		if (onComplete != null)
		{
			onComplete(null);
		}
	}

	private Score GetEntry(string leaderboardId, int index)
	{
		List<Score> scores;
		if (!m_leaderboards.TryGetValue(leaderboardId, out scores) || index < 0 || index >= scores.Count)
		{
			return null;
		}
		return scores[index];
	}
}
