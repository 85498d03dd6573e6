// Stand-in for LoginManager (Prime31's REST sign-in kit as the maker's SDK uses it): it signs in to the game's server and links social accounts through ZalnoviaBackend and ZalnoviaSocial; with no server or network answering, each attempt fails.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Signs the player in to the game's server and links social accounts to the server's user. The
/// answers come from the server (ZalnoviaBackend's handler): a login answer may give "userId" and
/// "providers", the names of the providers linked to the user.
/// </summary>
public class LoginManager : MonoBehaviour
{
	public const string k_loginEndPoint = "api/user/login";
	public const string k_associateEndPoint = "api/user/associate";

	public event Action<IDictionary<string, object>> ServerLoginSuccess;
	public event Action ServerLoginFail;
	public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>> AssociateSuccess;
	public event Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFail;

	private ZalnoviaSocial.ESocialProvider m_associated;
	private bool m_syncing;

	/// <summary>
	/// True once a login has been accepted.
	/// </summary>
	public bool LoginSucceeded { get; private set; }

	/// <summary>
	/// True when the last login failed.
	/// </summary>
	public bool LoginFailed { get; private set; }

	/// <summary>
	/// True once the player's data has been synced with the server (at a login).
	/// </summary>
	public bool HasSynced { get; private set; }

	public void StartLogin()
	{
		SyncServer();
	}

	/// <summary>
	/// Logs in to the server with this device and syncs the player's data from its answer. A sync asked for while
	/// one is under way (until its answer has come) is not sent again.
	/// </summary>
	public void SyncServer()
	{
		if (m_syncing)
		{
			return;
		}
		m_syncing = true;
		Dictionary<string, object> payload = new Dictionary<string, object> { { "deviceId", SystemInfo.deviceUniqueIdentifier } };
		ZalnoviaBackend.Get.Execute(k_loginEndPoint, payload, OnLoginSuccess, OnLoginFailure, 0);
	}

	public bool IsAssociated(ZalnoviaSocial.ESocialProvider provider)
	{
		return (m_associated & provider) != 0;
	}

	/// <summary>
	/// Links the provider's account to the server's user. With no access code, the account is the one
	/// signed in on the network, and the network's sign-in comes first (its failure is told by
	/// ZalnoviaSocial.NetworkLogInFail). A refusal names the AssociationError in its message.
	/// </summary>
	public void Associate(ZalnoviaSocial.ESocialProvider provider, string accessCode)
	{
		if (accessCode == null)
		{
			ZalnoviaSocial social = ZalnoviaSocial.Get;
			if (!social.IsLoggedIn(provider))
			{
				social.LogIn(provider, false, false);
			}
			if (!social.IsLoggedIn(provider))
			{
				return;
			}
		}

		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "provider", provider.ToString() },
			{ "accessCode", accessCode }
		};
		ZalnoviaBackend.Get.Execute(k_associateEndPoint, payload,
			(IDictionary<string, object> response) =>
			{
				m_associated |= provider;
				if (AssociateSuccess != null)
				{
					AssociateSuccess(provider, response);
				}
			},
			(int statusCode, string message) =>
			{
				ZalnoviaBackend.AssociationError error;
				if (!Enum.TryParse(message, out error))
				{
					error = ZalnoviaBackend.AssociationError.Failed;
				}
				if (AssociateFail != null)
				{
					AssociateFail(provider, error);
				}
			}, 0);
	}

	/// <summary>
	/// Loads a Facebook user's profile picture through the social networks (null: none).
	/// </summary>
	public virtual void FetchFacebookProfilePicture(string facebookId, Action<Texture2D> onComplete)
	{
		ZalnoviaSocial.Get.FetchFacebookProfilePic(facebookId, onComplete);
	}

	private void OnLoginSuccess(IDictionary<string, object> response)
	{
		object userId;
		response.TryGetValue("userId", out userId);
		ZalnoviaBackend.Get.SetLoggedIn(userId as string);
		object providers;
		response.TryGetValue("providers", out providers);
		foreach (object name in providers as IEnumerable ?? new object[0])
		{
			ZalnoviaSocial.ESocialProvider provider;
			if (Enum.TryParse(name as string, out provider))
			{
				m_associated |= provider;
			}
		}
		LoginSucceeded = true;
		LoginFailed = false;
		HasSynced = true;
		m_syncing = false;
		if (ServerLoginSuccess != null)
		{
			ServerLoginSuccess(response);
		}
	}

	private void OnLoginFailure(int statusCode, string message)
	{
		LoginFailed = true;
		m_syncing = false;
		if (ServerLoginFail != null)
		{
			ServerLoginFail();
		}
	}
}
