using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Demo
{
	public class SocialManager : ZalnoviaSingleton< SocialManager >
	{
		#region Fields

		/// <summary>
		/// This key's value is the PlayerPrefs key. Changing the string resets the stored count, so
		/// players would see the prompt again.
		/// </summary>
		private const string	k_sGPGSLoginAttempts	= "GPGSLoginAttemps";

		#endregion

		#region Primary Methods

		private void Awake()
		{
			// Subscribe before creating ZalnoviaSocial and logging in, so a success raised during
			// log-in is not missed.
			ZalnoviaSocial.NetworkLogInSuccess += SocialNetworkLogInSuccess;

            ZalnoviaSingleton<ZalnoviaSocial>.Create();

			ZalnoviaSocial.Get.LogIn( ZalnoviaSocial.ESocialProvider.k_eGameCenter | ZalnoviaSocial.ESocialProvider.k_eGetSocial, false, false );

			int nAttempts = PlayerPrefs.GetInt( k_sGPGSLoginAttempts, 0 );

			// if it is the first attempt then let it show the UI
			// if it failed then future attempts should use the silent
			// flag to determine whether to show the UI (i.e. when
			// they would rather stay in the dashboard). See:
			// http://developers.google.com/games/services/common/concepts/testing
			// for testing details
			if( nAttempts == 0 )
			{
				ZalnoviaSocial.Get.LogIn( ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices, false, false );

				// The count goes up when the attempt is made, not when it succeeds. This means
				// only the first launch ever shows the interactive prompt.
				PlayerPrefs.SetInt( k_sGPGSLoginAttempts, nAttempts + 1 );
			}
			else
			{
				// attempt silent log-in. If it fails then there will
				// not be a native UI for pop-up to login, so the user
				// must manually login through the menu system.
				ZalnoviaSocial.Get.LogIn( ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices, false, true );
			}
		}

		/// <summary>
		/// Providers without a case here are ignored.
		/// </summary>
		private void SocialNetworkLogInSuccess( ZalnoviaSocial.ESocialProvider eProvider )
		{
			switch( eProvider )
			{
			case ZalnoviaSocial.ESocialProvider.k_eFacebook:
				ZalnoviaCore.Log( "Facebook user id: ", ZalnoviaSocial.Get.PlayerUser.FacebookID );
				ZalnoviaCore.Log( "Facebook user name: ", ZalnoviaSocial.Get.PlayerUser.m_sName );
				break;

			case ZalnoviaSocial.ESocialProvider.k_eTwitter:
				ZalnoviaCore.Log( "Twitter user name: ", ZalnoviaSocial.Get.PlayerUser.m_sName );
				break;

			case ZalnoviaSocial.ESocialProvider.k_eGameCenter:
				ZalnoviaCore.Log( "GameCenter user name: ", ZalnoviaSocial.Get.PlayerUser.m_sName );
				break;

			case ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices:
				ZalnoviaCore.Log( "GPGS user name: ", ZalnoviaSocial.Get.PlayerUser.m_sName );
				break;
			}
		}


		#endregion
	}
}
