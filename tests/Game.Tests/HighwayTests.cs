using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalnovia.Menus;

/// <summary>
/// The game's server as a test plays it: the device is on line, each request is kept and answered by the
/// answer set for its end point (a request with none is refused, 404).
/// </summary>
internal sealed class TestServer : IDisposable
{
	public readonly List<RESTAPIRequest> m_requests = new List<RESTAPIRequest>();
	public readonly Dictionary<string, Func<RESTAPIRequest, Dictionary<string, object>>> m_answers = new Dictionary<string, Func<RESTAPIRequest, Dictionary<string, object>>>();

	public TestServer(Dictionary<string, object> userProfile)
	{
		m_answers["api/user/login"] = r => new Dictionary<string, object> { { "userId", "player" }, { "user", userProfile } };
		ZalnoviaBackend.Handler = Answer;
		ZalnoviaBackend.Connected = true;
	}

	public IEnumerable<string> EndPoints
	{
		get { return m_requests.Select(r => r.EndPoint); }
	}

	/// <summary>
	/// While set, requests wait for their answers (as on a slow network) until LetAnswersGo.
	/// </summary>
	public bool m_holdAnswers;
	private readonly List<RESTAPIRequest> m_waiting = new List<RESTAPIRequest>();

	public void LetAnswersGo()
	{
		m_holdAnswers = false;
		m_waiting.ForEach(Reply);
		m_waiting.Clear();
	}

	private void Answer(RESTAPIRequest request)
	{
		m_requests.Add(request);
		if (m_holdAnswers)
		{
			m_waiting.Add(request);
		}
		else
		{
			Reply(request);
		}
	}

	private void Reply(RESTAPIRequest request)
	{
		Func<RESTAPIRequest, Dictionary<string, object>> answer;
		if (m_answers.TryGetValue(request.EndPoint, out answer))
		{
			request.Succeed(answer(request));
		}
		else
		{
			request.Fail(404, "Not found");
		}
	}

	public void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
	}

	/// <summary>A press on the button after the press cooldown, as a tap reaches it.</summary>
	public static void Click(Transform button)
	{
		Engine.Step(0.3f);
		button.GetComponent<ZalnoviaButton>().OnPointerClick(new PointerEventData(EventSystem.current));
	}
}

public class HighwayTests : SceneTest
{
	static readonly DateTime s_now = new DateTime(2024, 5, 1, 12, 0, 0);

	internal static Dictionary<string, object> Prize(long premium = 0, long workshop = 0, long prestige = 0, long stamina = 0, string item = null)
	{
		return new Dictionary<string, object>
		{
			{ "hardCurrency1", premium }, { "hardCurrency2", workshop }, { "hardCurrency3", prestige }, { "hardCurrency4", stamina },
			{ "customisations", item == null ? null : new Dictionary<string, object> { { item, 1L } } }
		};
	}

	/// <summary>The server's answer with the run: started an hour ago, two hours of cooldown once ended.</summary>
	internal static Dictionary<string, object> Run(int step, Dictionary<string, object> current, Dictionary<string, object> banked, bool lost = false, bool ended = false, params Dictionary<string, object>[] lostPrizes)
	{
		Dictionary<string, object> state = new Dictionary<string, object>
		{
			{ "step", (long)step }, { "timeStarted", s_now.AddHours(-1).ToString(TimeUtils.JavaScriptISOTimeFormat) }, { "cooldownTime", 7200000L },
			{ "retriesPurchased", 0L }, { "ended", ended }, { "currentStepLost", lost }, { "currentPrize", current }, { "prizes", banked },
			{ "lostPrizes", lostPrizes.Cast<object>().ToList() }
		};
		return new Dictionary<string, object>
		{
			{ "state", state }, { "retryPrice", new Dictionary<string, object> { { "hardCurrency1", 100L } } },
			{ "serverTime", s_now.ToString(TimeUtils.JavaScriptISOTimeFormat) }, { "customisationIds", null }
		};
	}

	static TestServer SignedIn(long premium, Dictionary<string, object> run)
	{
		TestServer server = new TestServer(new Dictionary<string, object> { { "hardCurrency1", premium }, { "flags", 0L } });
		server.m_answers["api/game/highwaytowealth"] = r => run;
		server.m_answers["api/tournament/tournamentStatus"] = r => new Dictionary<string, object>();
		Boot.Start();
		Game.SetLibrary.FindStageById(2).DebugSetCompleted(true);
		return server;
	}

	/// <summary>Goes to the highway, as its button does, and starts the run from the help popup.</summary>
	static UIHighwayScreen Enter()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HighwayScreen);
		UIHighwayScreen screen = (UIHighwayScreen)Game.ScreenManager.CurrentScreen;
		TestServer.Click(Popup<UIHighwayHelpPopup>().transform.Find("ConfirmButton"));
		return screen;
	}

	static T Popup<T>() where T : ZalnoviaScreenBase
	{
		return (T)Game.ScreenManager.GetComponentsInChildren<ZalnoviaScreenBase>().Single(p => p.GetType() == typeof(T) && p.IsOpen);
	}

	/// <summary>A tap on a card, once the end of the hand's intro has let the cards be tapped.</summary>
	static void Pick(UIHighwayScreen screen, int slot)
	{
		Button card = Card(screen, slot).GetComponent<Button>();
		Assert.True(FramesUntil(() => card.interactable));
		card.OnPointerClick(new PointerEventData(EventSystem.current));
	}

	static Transform Card(UIHighwayScreen screen, int slot, bool picked = false)
	{
		return screen.transform.Find((picked ? "Cards/SelectedCard" : "Cards/Card") + slot);
	}

	static string Face(UIHighwayScreen screen, int slot, bool picked = false)
	{
		Transform card = Card(screen, slot, picked);
		HighwayManager highway = Game.HighwayManager;
		string amount = card.Find("Amount").GetComponent<ZalnoviaText>().text;
		return card.Find("Background").GetComponent<Image>().sprite == highway.failCardBG ? "roadblock" : card.Find("Icon").GetComponent<Image>().sprite.name + " " + amount;
	}

	static int ActiveCards(UIHighwayScreen screen)
	{
		return Enumerable.Range(0, 4).Count(i => Card(screen, i).gameObject.activeSelf);
	}

	static string Text(Component root, string path)
	{
		return root.transform.Find(path).GetComponent<ZalnoviaText>().text;
	}

	[Fact]
	public void ARunDealsCardsFlipsThePickGoesOnAMileAndBanksThePrizes()
	{
		using (TestServer server = SignedIn(0, Run(1, Prize(premium: 10), Prize(), false, false, Prize(prestige: 2), Prize(stamina: 5), Prize(workshop: 4))))
		{
			UIHighwayScreen screen = Enter();

			Assert.Equal("29", Text(screen, "SuperJackpot/Label"));
			Assert.Equal("0", Text(screen, "Miles/Mile0/Number"));
			Assert.Equal(4, ActiveCards(screen));
			Pick(screen, 1);
			Assert.Equal("Premium 10", Face(screen, 1, true));
			Assert.Equal(new[] { "Prestige 2", "Stamina 5", "Workshop 4" }, new[] { Face(screen, 0), Face(screen, 2), Face(screen, 3) });
			Assert.True(screen.transform.Find("ClaimButton").GetComponent<Button>().interactable);
			// The pick moves away: the tapped card leaves the hand.
			Frames(40);
			Assert.False(Card(screen, 1).gameObject.activeSelf);
			Assert.Equal(3, ActiveCards(screen));

			server.m_answers["api/game/highwaytowealth/continue"] = r => Run(2, Prize(workshop: 3), Prize(premium: 10), false, false, Prize(premium: 20));
			TestServer.Click(screen.transform.Find("ContinueButton"));
			// The cards leave: the answer waits for the end of their outro.
			Assert.False(screen.transform.Find("Prizes/Premium").gameObject.activeSelf);
			Frames(60);

			Assert.Equal("28", Text(screen, "SuperJackpot/Label"));
			Assert.Equal("1", Text(screen, "Miles/Mile0/Number"));
			Assert.Equal("10", Text(screen, "Prizes/Premium/Amount"));
			Assert.False(screen.transform.Find("Prizes/Workshop").gameObject.activeSelf);
			Assert.Equal(3, ActiveCards(screen));
			Pick(screen, 0);
			Assert.Equal("Workshop 3", Face(screen, 0, true));
			Assert.Equal(new[] { "Premium 20", "roadblock" }, new[] { Face(screen, 1), Face(screen, 2) }.OrderBy(f => f));

			// A request retried while the claim is being confirmed: its popup goes, the confirmation stays.
			TestServer.Click(screen.transform.Find("ClaimButton"));
			EventRouter.Global.RouteEvent(GameEventCode.Network_RequestRetried);
			TestServer.Click(Popup<UIHighwayRequestRetryPopup>().transform.Find("ConfirmButton"));
			server.m_answers["api/game/highwaytowealth/bank"] = r => Bank(r);
			TestServer.Click(Popup<UIConfirmPopup>().transform.Find("ConfirmButton"));

			Assert.Equal(2L, Convert.ToInt64(server.m_requests.Last(r => r.EndPoint.EndsWith("bank")).Payload["step"]));
			UIHighwayRewardsPopup rewards = Popup<UIHighwayRewardsPopup>();
			Assert.Equal(new[] { "Premium 10", "Workshop 3", "Customisation 1" },
				rewards.GetComponentsInChildren<UIHighwayRewardIcon>().Select(i => i.name + " " + i.m_amount.text));
			CustomisationItem mascot = Game.CustomisationManager.m_data.GetItem("micro-flames-mascot");
			Assert.True(Game.CustomisationManager.IsItemUnlocked(mascot));

			TestServer.Click(rewards.transform.Find("ConfirmButton"));
			UIHighwaySetCompletionPopup set = Popup<UIHighwaySetCompletionPopup>();
			Assert.Equal("Micro", Text(set, "CarName"));
			Assert.Equal("1 / 3", Text(set, "Total"));
			Assert.False(set.transform.Find("Cards/Mascot/Locked").gameObject.activeSelf);
			Assert.True(set.transform.Find("Cards/Hubs/Locked").gameObject.activeSelf);
			Assert.True(set.transform.Find("Cards/Mascot").GetComponent<Animator>().GetBool("Award"));

			// The last popup leaves the highway: the stage is loaded again behind the loading overlay.
			TestServer.Click(set.transform.Find("ConfirmButton"));
			Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.MainScreen));
			Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
		}
	}

	[Fact]
	public void ARoadblockOffersToPayForARetryOrToGiveUpTheRun()
	{
		using (TestServer server = SignedIn(60, Run(3, Prize(premium: 50), Prize(premium: 10), true, false, Prize(workshop: 2))))
		{
			UIHighwayScreen screen = Enter();
			Pick(screen, 2);

			Assert.Equal("roadblock", Face(screen, 2, true));
			Assert.Equal(new[] { "Premium 50", "Workshop 2" }, new[] { Face(screen, 0), Face(screen, 1) }.OrderBy(f => f));
			Assert.False(screen.transform.Find("ClaimButton").GetComponent<Button>().interactable);
			TestServer.Click(screen.transform.Find("ContinueButton"));
			UIHighwayContinuePopup offer = Popup<UIHighwayContinuePopup>();
			Assert.Equal("100", Text(offer, "PayButton/Amount"));
			Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_HTW_Bomb));

			// Too little Premium: the store is offered and the run waits.
			TestServer.Click(offer.transform.Find("PayButton"));
			Assert.True(offer.IsOpen);
			Assert.DoesNotContain("api/game/highwaytowealth/retry", server.EndPoints);

			Game.Currency.AddToBalance(new Currency.Amount("Premium", 100));
			server.m_answers["api/game/highwaytowealth/retry"] = r => Paid(Run(3, Prize(premium: 50), Prize(premium: 10), false, false, Prize(workshop: 2), Prize(stamina: 1)));
			TestServer.Click(offer.transform.Find("PayButton"));
			Assert.False(offer.IsOpen);
			Assert.False(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_HTW_Bomb));
			Assert.Equal(60, Game.Currency.GetBalance("Premium"));
			Assert.Equal(3, ActiveCards(screen));
			Pick(screen, 0);
			Assert.Equal("Premium 50", Face(screen, 0, true));

			// The next mile is lost too: backing out of the offer gives the run up and leaves the highway.
			server.m_answers["api/game/highwaytowealth/continue"] = r => Run(4, Prize(premium: 80), Prize(premium: 60), true, false, Prize(stamina: 3));
			server.m_answers["api/game/highwaytowealth/abandon"] = r => Run(4, Prize(), Prize(), false, true);
			TestServer.Click(screen.transform.Find("ContinueButton"));
			Pick(screen, 1);
			TestServer.Click(screen.transform.Find("ContinueButton"));
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);

			Assert.Contains("api/game/highwaytowealth/abandon", server.EndPoints);
			Assert.False(screen.transform.Find("Prizes/Premium").gameObject.activeSelf);
			Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.MainScreen));
			Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
		}
	}

	[Fact]
	public void AConfirmBeforeAnySyncLeadsOnToTheHighwayOnceItsSyncSucceeds()
	{
		Boot.Start();
		// On line before the server answers: the top bar's sign-in fails, and its next try waits for a slow answer.
		ZalnoviaBackend.Connected = true;
		Frames(2);
		using (TestServer server = new TestServer(new Dictionary<string, object>()))
		{
			server.m_answers["api/game/highwaytowealth"] = r => Run(1, Prize(premium: 10), Prize());
			server.m_holdAnswers = true;
			ZalnoviaScreenManager.OpenPopup(PopupNames.HighwayUnlockPopup, true);
			TestServer.Click(Popup<UIHighwayUnlockFeaturePopup>().transform.Find("ConfirmButton"));
			Assert.True(UnityEngine.Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
			server.LetAnswersGo();
			Assert.True(FramesUntil(() => Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_HTW)));
			Assert.False(UnityEngine.Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
		}
	}

	[Fact]
	public void AnEndedRunCountsDownItsCooldownAndTheUnlockPopupLeadsOnToTheHighway()
	{
		using (TestServer server = SignedIn(0, Run(6, Prize(), Prize(), false, true)))
		{
			UIMainMenu main = FrontEndTests.Shown<UIMainMenu>();
			UIHighwayButton button = main.transform.Find("HighwayButton").GetComponent<UIHighwayButton>();
			Text timer = button.transform.Find("Timer/Text").GetComponent<Text>();

			ZalnoviaScreenManager.OpenPopup(PopupNames.HighwayUnlockPopup, true);
			UIHighwayUnlockFeaturePopup unlock = Popup<UIHighwayUnlockFeaturePopup>();
			Assert.False(unlock.transform.Find("CloseButton").gameObject.activeSelf);
			// The popup asked for the state again: the run has ended, an hour of its cooldown is left, counting down.
			Assert.Equal("01:00:00", timer.text);
			Assert.True(timer.transform.parent.gameObject.activeSelf);
			Assert.False(button.IsInteractable());
			Frames(70);
			Assert.StartsWith("00:59:5", timer.text);
			TestServer.Click(unlock.transform.Find("ConfirmButton"));
			Assert.False(unlock.IsOpen);
			Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUE_HTW));

			// Off line the button tells so; back on line two hours later the cooldown is over, and a tap starts a new run.
			Dictionary<string, object> later = Run(6, Prize(), Prize(), false, true);
			later["serverTime"] = s_now.AddHours(2).ToString(TimeUtils.JavaScriptISOTimeFormat);
			server.m_answers["api/game/highwaytowealth"] = r => later;
			ZalnoviaBackend.Connected = false;
			Assert.True(button.transform.Find("NoConnection").gameObject.activeSelf);
			ZalnoviaBackend.Connected = true;
			Assert.False(timer.transform.parent.gameObject.activeSelf);
			Assert.True(button.IsInteractable());
			server.m_answers["api/game/highwaytowealth"] = r => Run(1, Prize(premium: 10), Prize(), false, false, Prize(stamina: 5));
			server.m_holdAnswers = true;
			FrontEndTests.Tap(main, "HighwayButton");
			Assert.True(UnityEngine.Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
			server.LetAnswersGo();

			Assert.Equal(ScreenNames.HighwayScreen, Game.ScreenManager.CurrentScreen.ScreenName);
			Assert.Equal(1, Game.HighwayManager.CurrentState.currentStep);
			Assert.True(ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue);
			Make<DebugPanel>();
			Frames(1);
			GUI.s_press = "Make FTUE popup available";
			Frames(1);
			Assert.False(ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue);

			// Leaving the highway asks for its state again: the tap's wait has ended, and the main screen stays without the
			// highway's help popup.
			// (Its help popup and the first launch's Facebook popup close first.)
			for (int i = 0; i < 3; ++i)
			{
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
			}
			Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.MainScreen));
			Frames(30);
			Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
			Assert.False(Game.ScreenManager.IsAnyPopupOpen());
			Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
		}
	}

	[Fact]
	public void LeavingTheHighwayOffLineReturnsToTheMainScreenOnce()
	{
		using (SignedIn(0, Run(1, Prize(premium: 10), Prize(), false, false, Prize(stamina: 5))))
		{
			Enter();
			ZalnoviaBackend.Connected = false;
			TestServer.Click(Popup<UINoNetworkPopup>().transform.Find("CancelButton"));
			Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.MainScreen));
			// The state query of the exit failed once; its failure started no second exit.
			Assert.Single(m_log, l => l == "Error: error 0");
		}
	}

	/// <summary>The answer to a paid retry, with the player's Premium after the price.</summary>
	static Dictionary<string, object> Paid(Dictionary<string, object> answer)
	{
		answer["user"] = new Dictionary<string, object> { { "hardCurrency1", 60L } };
		return answer;
	}

	static Dictionary<string, object> Bank(RESTAPIRequest request)
	{
		Dictionary<string, object> answer = Run(2, Prize(), Prize(premium: 10, workshop: 3, item: "micro-flames-mascot"), false, true);
		answer["customisationIds"] = new List<object> { "micro-flames-mascot" };
		return answer;
	}
}
