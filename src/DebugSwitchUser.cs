/*
 * Adds an "FB Test User" section to the debug panel that lists the test users set in m_users.
 * Picking one stores its name and access code in ZalnoviaPlayerPrefs and associates the login with
 * Facebook using that code. Clear blanks both stored values. The label reads the stored name, so a
 * change shows on the next render.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugSwitchUser : MonoBehaviour
{
	[System.Serializable]
	public struct FbTestUser
	{
		public string userName;
		public string accessCode;
	}

	public List<FbTestUser> m_users;

	void Start()
	{
		DebugPanel.RegisterSection("FB Test User", 90, RenderDebugPanel);
	}

	private void OnDestroy()
	{
		if (DebugPanel.Exists)
		{
			DebugPanel.UnregisterSection("FB Test User");
		}
	}

	void RenderDebugPanel()
	{
		GUILayout.BeginVertical();
		// Shows an empty name when no user is stored.
		GUILayout.Label("Current User: " + ZalnoviaPlayerPrefs.GetString("FbTestUserName", string.Empty));
		if (GUILayout.Button("Clear", GUILayout.Width(150)))
		{
			// Clear only blanks the stored values and makes no LoginManager call.
			ZalnoviaPlayerPrefs.SetString("FbTestUserName", string.Empty);
			ZalnoviaPlayerPrefs.SetString("FbTestUserCode", string.Empty);
		}
		GUILayout.Label("Switch user to:");

		for (int i = 0; i < m_users.Count; ++i)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space(20);
			FbTestUser user = m_users[i];
			if (GUILayout.Button(user.userName, GUILayout.Width(150)))
			{
				ZalnoviaPlayerPrefs.SetString("FbTestUserName", m_users[i].userName);
				ZalnoviaPlayerPrefs.SetString("FbTestUserCode", m_users[i].accessCode);
				Game.LoginManager.Associate(ZalnoviaSocial.ESocialProvider.k_eFacebook, m_users[i].accessCode);
			}
			GUILayout.EndHorizontal();
		}

		GUILayout.EndVertical();
	}
}
