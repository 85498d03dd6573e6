/*
 * Covers the game's network gate, its connection check and its pause. A fake backend answers the
 * login and a test end point and fails every other end point with 404. Dispose clears the handler
 * and the connection so later tests start off line.
 */
using System;
using System.Collections.Generic;
using P31;
using UnityEngine;
using Xunit;

public class GameTests : SceneTest
{
	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	[Fact]
	public void NetworkRequestNeedsASignInAndTakesTheServerTimeFromTheAnswer()
	{
		List<string> requests = new List<string>();
		// Every end point is recorded, so the test can tell a request refused in the game from one
		// that was sent.
		ZalnoviaBackend.Handler = request =>
		{
			requests.Add(request.EndPoint);
			if (request.EndPoint == LoginManager.k_loginEndPoint)
			{
				request.Succeed(new Dictionary<string, object> { { "userId", "u1" } });
			}
			else if (request.EndPoint == "api/test")
			{
				request.Succeed(new Dictionary<string, object> { { "serverTime", "2030-01-02T03:04:05.000Z" } });
			}
			else
			{
				request.Fail(404, "Not found");
			}
		};
		Boot.Start();

		bool succeeded = false;
		// Before going on line no sign-in has happened, so the request returns false without
		// reaching the handler.
		Assert.False(Game.NetworkRequest("api/test", null, response => succeeded = true));
		Assert.DoesNotContain("api/test", requests);
		Assert.Contains("Error: Game:NetworkRequest - User is not currently logged in!", m_log);

		// Coming on line, the top bar signs in.
		ZalnoviaBackend.Connected = true;
		// Once connected, the sign-in goes through and the request is answered before the call
		// returns, so succeeded is already true.
		Assert.True(Game.NetworkRequest("api/test", null, response => succeeded = true));
		Assert.True(succeeded);
		TimeSpan offset = Game.ServerTime - new DateTime(2030, 1, 2, 3, 4, 5);
		// The server time is taken from the answer's stamp and keeps running, so the offset lies
		// between 0 and 1 second.
		Assert.InRange(offset.TotalSeconds, 0, 1);

		int failure = 0;
		// The failure status is checked only after a frame has passed.
		Assert.True(Game.NetworkRequest("api/missing", null, null, (status, message) => failure = status));
		Frames(1);
		Assert.Equal(404, failure);
	}

	[Fact]
	public void CheckConnectionOffersTheNoNetworkPopupUntilTheServerIsBack()
	{
		Boot.Start();
		bool reconnected = false;

		// Off line, the check returns false and opens the no-network popup. Once connected, a
		// frame later the callback runs and the popup closes.
		Assert.False(Game.CheckConnection(true, 30.0f, () => reconnected = true));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));

		ZalnoviaBackend.Connected = true;
		Frames();
		Assert.True(reconnected);
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));
	}

	[Fact]
	public void PauseStopsTimeAndUnpauseRestartsIt()
	{
		Boot.Start();

		Game.Pause();
		float before = Time.time;
		Frames(10);
		Assert.Equal(0.0f, Time.timeScale);
		// With the time scale at 0, Time.time stays the same across the ten frames.
		Assert.Equal(before, Time.time);

		Game.Unpause();
		Frames(10);
		Assert.Equal(1.0f, Time.timeScale);
		Assert.True(Time.time > before);
	}
}
