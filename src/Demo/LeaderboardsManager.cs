/*
 * Wraps one track leaderboard. Awake registers it with Game Center and Google Play Game Services
 * and fetches scores if logged in. The properties convert between seconds and hundredths of a
 * second, stored as long scores. FastestTime and FastestTimeUserName read the top entry,
 * optionally skipping the player's own entry, and return -1 or an empty string when no entry
 * exists.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Demo
{
	public class LeaderboardsManager : ZalnoviaSingleton< LeaderboardsManager >
	{
		#region Fields

		/// <summary>
		/// When true, index 0 is skipped if the player holds it, so the best rival is shown
		/// instead.
		/// </summary>
		private bool m_bFastestTimeExcludeUser	= true;

		#endregion

		#region Properties

		public bool FastestTimeExcludeUser
		{
			set { m_bFastestTimeExcludeUser = value; }
		}

		public string GameCurrentLeaderboardId
		{
			get { return "Leaderboard_Track1"; }
		}

		public float FastestTime
		{
			get
			{
				int nScoreIndex = 0;
				// Example: the player ranks first with exclusion on, so index 1 is read.
				if( m_bFastestTimeExcludeUser && ZalnoviaSocial.Get.GetPlayerScoreIndex( GameCurrentLeaderboardId ) == 0 )
				{
					nScoreIndex++;
				}

				long	lTicks			= ZalnoviaSocial.Get.GetScore( GameCurrentLeaderboardId, nScoreIndex );
				float	fTicksPerSecond	= 100f;

				// A score of -1 means there is no score at that index, so it is returned as -1
				// seconds instead of -0.01.
				if( lTicks == -1L )
				{
					return -1f;
				}

				// Example: 1234 hundredths gives 12.34 seconds.
				float	fRet			= lTicks / fTicksPerSecond;

				return fRet;
			}
			set
			{
				// The cast truncates rather than rounds, so 12.349 seconds is reported as 1234.
				long lTicks = (long) ( value * 100f );

				ZalnoviaSocial.Get.ReportScore( GameCurrentLeaderboardId, lTicks, ZalnoviaSocial.ESocialProvider.k_eAll );
			}
		}

		public string FastestTimeUserName
		{
			get
			{
				int nScoreIndex = 0;
				if( m_bFastestTimeExcludeUser && ZalnoviaSocial.Get.GetPlayerScoreIndex( GameCurrentLeaderboardId ) == 0 )
				{
					nScoreIndex++;
				}
				ZalnoviaSocial.User	user	= ZalnoviaSocial.Get.GetScoreUser( GameCurrentLeaderboardId, nScoreIndex );

				if( user == null )
				{
					return string.Empty;
				}

				return user.m_sName;
			}
		}
		public float MyFastestTime
		{
			get
			{
				int nScoreIndex = ZalnoviaSocial.Get.GetPlayerScoreIndex( GameCurrentLeaderboardId );

				// An index of -1 means the player has no entry on this leaderboard.
				if( nScoreIndex == -1 )
				{
					return -1f;
				}

				long	lTicks			= ZalnoviaSocial.Get.GetScore( GameCurrentLeaderboardId, nScoreIndex );
				float	fTicksPerSecond	= 100f;

				if( lTicks == -1L )
				{
					return -1f;
				}

				float	fRet			= lTicks / fTicksPerSecond;

				return fRet;
			}
		}

		#endregion

		#region Primary Methods

		private void Awake()
		{
			// Low-to-high order ranks shorter times first, and the hundredths format matches the
			// factor of 100 used by the properties.
			ZalnoviaSocial.Get.AddLeaderboard( "Leaderboard_Track1", UserScope.FriendsOnly, TimeScope.AllTime, 1, 10,
				ZalnoviaSocial.EScoreFormatType.k_eElapsedTimeHun, ZalnoviaSocial.EScoreSortOrder.k_eLowToHigh,
				ZalnoviaSocial.ESocialProvider.k_eGameCenter | ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices );

			// Scores are requested only when logged in, so until then the getters may find no
			// entries.
			if( ZalnoviaSocial.Get.IsLoggedIn( ZalnoviaSocial.ESocialProvider.k_eGameCenter | ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices ) )
			{
				ZalnoviaSocial.Get.RequestScores( ZalnoviaSocial.ESocialProvider.k_eGameCenter | ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices );
			}
		}

		private void OnShowLeaderboards()
		{
			ZalnoviaCore.Log( "ShowNativeLeaderboardUI for all leaderboards." );
			// A null id opens the UI for every leaderboard.
			ZalnoviaSocial.Get.ShowNativeLeaderboardUI( null, ZalnoviaSocial.ESocialProvider.k_eAll );
		}
		private void OnShowResultsLeaderboard()
		{
			ZalnoviaCore.Log( "ShowNativeLeaderboardUI( " + GameCurrentLeaderboardId + " )" );
			ZalnoviaSocial.Get.ShowNativeLeaderboardUI( GameCurrentLeaderboardId, ZalnoviaSocial.ESocialProvider.k_eAll );
		}


		#endregion
	}
}
