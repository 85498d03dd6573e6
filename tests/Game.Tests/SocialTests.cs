/*
 * Tests the social layer: linking a Facebook account from the first-start popup, through its retry
 * popup or the debug test-user section, and the demo managers reading and reporting leaderboard
 * scores. ServeAssociations installs a fake backend that takes account-link replies from a queue
 * and whose login reply lists the providers linked so far, so a restart can show the link coming
 * back from the server. Each link request is noted in m_associations for the assertions. Dispose
 * clears every static handler and the connected flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Zalnovia.Menus;
using Social = ZalnoviaSocial;

public class SocialTests : SceneTest
{
	const Social.ESocialProvider k_facebook = Social.ESocialProvider.k_eFacebook;

	/// <summary>
	/// Each account-link request, as its provider and access code joined by a space.
	/// </summary>
	readonly List<string> m_associations = new List<string>();

	/// <summary>
	/// The handlers and the connected flag are static, so they are reset here; otherwise the next
	/// test would inherit this test's fake server and sign-in.
	/// </summary>
	public override void Dispose()
	{
		Social.LogInHandler = null;
		Social.ScoresHandler = null;
		Social.ReportScoreHandler = null;
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>
	/// Puts the server on line; it answers the account links in turn (null: linked, else the refusal), and a login with
	/// the providers linked.
	/// </summary>
	void ServeAssociations(params string[] replies)
	{
		// One reply is dequeued per link request; more link requests than replies would make
		// Dequeue throw InvalidOperationException.
		Queue<string> queue = new Queue<string>(replies);
		// Shared by the closure: a successful link adds its provider, and every later login
		// returns this same list.
		List<object> linked = new List<object>();
		ZalnoviaBackend.Handler = request =>
		{
			if (request.EndPoint == LoginManager.k_loginEndPoint)
			{
				request.Succeed(new Dictionary<string, object> { { "userId", "u1" }, { "providers", linked } });
				return;
			}
			if (request.EndPoint != LoginManager.k_associateEndPoint)
			{
				request.Fail(404, "Not found");
				return;
			}
			// With an empty access code, as from the popup's sign-in, the entry is "k_eFacebook "
			// with a trailing space.
			m_associations.Add(request.Payload["provider"] + " " + request.Payload["accessCode"]);
			string reply = queue.Dequeue();
			if (reply == null)
			{
				// Only a null reply counts as linked.
				linked.Add(request.Payload["provider"]);
				request.Succeed(new Dictionary<string, object>());
			}
			else
			{
				// A non-null reply is the refusal message, sent with status 409.
				request.Fail(409, reply);
			}
		};
		ZalnoviaBackend.Connected = true;
	}

	/// <summary>The first start offers the Facebook popup over the main screen; its closing is noted.</summary>
	UIFacebookPopup BootToFacebookPopup(List<string> closed)
	{
		Boot.Start();
		EventRouter.Global.Subscribe(UIMainMenu.Events.FacebookPopupClosed, () => closed.Add("closed"));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Facebook_Popup));
		return Game.ScreenManager.GetComponentInChildren<UIFacebookPopup>();
	}

	[Fact]
	public void FacebookPopupLinksTheAccountThroughTheSignInAndOffersARetryOnFailure()
	{
		List<string> closed = new List<string>();
		// The sign-in succeeds for any provider, so only the server's link can fail.
		Social.LogInHandler = provider => new Social.User { m_sName = "Fb" };
		UIFacebookPopup popup = BootToFacebookPopup(closed);
		Assert.Equal("Connect to Facebook|Connect to Facebook to keep your progress safe and race your friends.|OK|Cancel", StoreTests.Texts(popup, "ConfirmButton/Text"));
		// Off line, Confirm offers the no-network popup, with the cancel text that it passes.
		ConnectionTests.Press(popup, "ConfirmButton");
		UINoNetworkPopup noNetwork = Object.FindObjectOfType<UINoNetworkPopup>();
		Assert.Equal(ConnectionTests.k_noNetworkTexts + "Go", StoreTests.Texts(noNetwork, "RetryButton/Text"));
		ConnectionTests.Press(noNetwork, "CancelButton");
		// The first link is refused with "Failed" and the second succeeds, so the first Confirm
		// fails and the retry links.
		ServeAssociations("Failed", null);

		ConnectionTests.Press(popup, "ConfirmButton");
		Frames(1);
		Assert.True(popup.IsOpen);
		Assert.False(Game.LoginManager.IsAssociated(k_facebook));
		Assert.False(Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
		// The Facebook popup is itself a UIConfirmPopup, so it is skipped to find the retry popup.
		UIConfirmPopup retry = System.Array.Find(Game.ScreenManager.GetComponentsInChildren<UIConfirmPopup>(), p => !(p is UIFacebookPopup));
		Assert.Equal(LocalisationKeys.BUTTON_RETRY, retry.transform.Find("ConfirmButton/Text").GetComponent<ZalnoviaText>().LocalisationKey);

		ConnectionTests.Press(retry, "ConfirmButton");
		// Two link requests, the refused one and the retry, both with an empty access code.
		Assert.Equal(new[] { "k_eFacebook ", "k_eFacebook " }, m_associations);
		Assert.True(Game.LoginManager.IsAssociated(k_facebook));
		Assert.False(popup.IsOpen);
		Assert.Equal(new[] { "closed" }, closed);

		// The next launch's login brings the link back from the server.
		Boot.Restart();
		Assert.True(Game.LoginManager.IsAssociated(k_facebook));
		// The count stays at 2: after the restart the link is restored from the login reply, not
		// requested again.
		Assert.Equal(2, m_associations.Count);
	}

	[Fact]
	public void FbTestUserSectionLinksTheChosenUserWhichConfirmsTheOpenFacebookPopup()
	{
		List<string> closed = new List<string>();
		UIFacebookPopup popup = BootToFacebookPopup(closed);
		// A single null reply, so the one link request succeeds.
		ServeAssociations(new string[] { null });
		Make<DebugPanel>();
		DebugSwitchUser switchUser = Make<DebugSwitchUser>();
		switchUser.m_users = new List<DebugSwitchUser.FbTestUser> { new DebugSwitchUser.FbTestUser { userName = "Tester", accessCode = "code1" } };
		Frames(1);

		// The pressed label is "Tester", so the debug GUI presses that user's button on the next
		// frame.
		GUI.s_press = "Tester";
		Frames(1);
		// The chosen test user's access code is what gets sent.
		Assert.Equal(new[] { "k_eFacebook code1" }, m_associations);
		Assert.Equal("Tester", ZalnoviaPlayerPrefs.GetString("FbTestUserName", null));
		Assert.True(Game.LoginManager.IsAssociated(k_facebook));
		Assert.False(popup.IsOpen);
		Assert.Equal(new[] { "closed" }, closed);

		GUI.s_press = "Clear";
		Frames(1);
		// "Clear" empties the stored test-user code.
		Assert.Equal(string.Empty, ZalnoviaPlayerPrefs.GetString("FbTestUserCode", null));
	}

	[Fact]
	public void DemoManagersSignInAndReadTheLeaderboardThroughTheSocialNetworks()
	{
		Social.User me = new Social.User { m_sName = "Me" };
		Social.User rival = new Social.User { m_sName = "Rival" };
		List<string> reported = new List<string>();
		// Only Game Center signs in; every other provider gets null.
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
		// Scores are in hundredths of a second: Rival's 1500 gives 15 and Me's 1234 gives 12.34;
		// by default the fastest time excludes the player's own score.
		Assert.Equal(15f, leaderboards.FastestTime);
		Assert.Equal("Rival", leaderboards.FastestTimeUserName);
		Assert.Equal(12.34f, leaderboards.MyFastestTime);
		leaderboards.FastestTimeExcludeUser = false;
		// With the exclusion off, Me's 12.34 beats Rival's 15.
		Assert.Equal("Me", leaderboards.FastestTimeUserName);

		leaderboards.FastestTime = 11.999f;
		// 11.999 s is reported as 1199, truncated rather than rounded up to 1200, and only to Game
		// Center.
		Assert.Equal(new[] { "Leaderboard_Track1 1199 k_eGameCenter" }, reported);
	}

	[Fact]
	public void SignedOutLeaderboardHasNoTimesAndReportsNowhere()
	{
		bool asked = false;
		// Either handler being called marks the test as failed.
		Social.ScoresHandler = (id, providers) => { asked = true; return null; };
		Social.ReportScoreHandler = (id, score, providers) => asked = true;

		Make<Demo.SocialManager>();
		Demo.LeaderboardsManager leaderboards = Make<Demo.LeaderboardsManager>();
		leaderboards.FastestTime = 10f;

		Assert.False(asked);
		// Signed out, every time reads -1 and the name is empty, without calling the handlers.
		Assert.Equal(-1f, leaderboards.FastestTime);
		Assert.Equal(string.Empty, leaderboards.FastestTimeUserName);
		Assert.Equal(-1f, leaderboards.MyFastestTime);
		Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt("GPGSLoginAttemps"));
	}
}
