/*
 * Checks that quests come from the sign-in profile. The test server answers with a profile of four
 * quests, one of them unknown to the client. The test follows the rest through QuestManager into
 * the quest popup, where a claim is sent and the server's answer updates the quest states.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class QuestTests : SceneTest
{
	/// <summary>
	/// One server quest: the reward is in hardCurrency1, and the goal is kept under metadata with
	/// any key and read back as actualGoal (3 for WIN_PVP).
	/// </summary>
	static Dictionary<string, object> Quest(string id, long reward, string goalKey, long goal)
	{
		return new Dictionary<string, object>
		{
			{ "questId", id },
			{ "reward", new Dictionary<string, object> { { "hardCurrency1", reward } } },
			{ "metadata", new Dictionary<string, object> { { goalKey, goal } } }
		};
	}

	/// <summary>The user profile with today's quests: all three issued, the masks of those completed and claimed.</summary>
	static Dictionary<string, object> Profile(long completed, long claimed)
	{
		return new Dictionary<string, object>
		{
			{ "hardCurrency1", 20L },
			{ "quests", new List<object> { Quest("WIN_PVP", 20, "wins", 3), Quest("RETIRED", 5, "runs", 1), Quest("VISIT_STORE", 5, "visits", 1), Quest("PLAY_HTW", 5, "cards", 4) } },
			{ "activeQuests", 7L }, { "completedQuests", completed }, { "claimedQuests", claimed }
		};
	}

	[Fact]
	public void TheSignInProfileGivesTheQuestsThatThePopupShowsAndClaims()
	{
		using (TestServer server = new TestServer(Profile(4, 0)))
		{
			// The claim's answer carries a profile whose claimed mask equals the completed one, 4,
			// so afterwards nothing is claimable.
			server.m_answers["/api/game/claimquest"] = r => new Dictionary<string, object> { { "user", Profile(4, 4) } };
			Boot.Start();
			QuestManager quests = Game.QuestManager;

			// A quest that the client does not know is left out.
			Assert.Equal(new[] { "WIN_PVP", "VISIT_STORE", "PLAY_HTW" }, quests.CurrentQuests.Select(q => q.data.QuestId));
			// The dropped quest is reported in the log as an error.
			Assert.Contains("Error: Quest ID RETIRED sent from server isn't in the client!", m_log);
			QuestManager.Quest win = quests.CurrentQuests[0];
			Assert.Equal(20, win.actualReward.Quantity);
			Assert.Equal(3, win.actualGoal);
			Assert.Equal(QuestManager.QuestState.Active, quests.GetQuestState(win));
			Assert.True(quests.IsAnyQuestClaimable);

			FrontEndTests.Tap(FrontEndTests.Shown<UIMainMenu>(), "QuestsButton");
			UIQuestPopup popup = FrontEndTests.Shown<UIQuestPopup>();
			// Quest1 is the second kept quest, VISIT_STORE, the completed one.
			Animator store = popup.transform.Find("Panels/Quest1").GetComponent<Animator>();
			Assert.True(store.GetBool("Complete"));
			Assert.True(popup.transform.Find("Panels/Quest0").GetComponent<Animator>().GetBool("Active"));
			Assert.Equal("Visit the store", popup.transform.Find("Panels/Quest1/Description").GetComponent<ZalnoviaText>().text);

			TestServer.Click(popup.transform.Find("Panels/Quest1/ClaimButton"));
			// The claim request names the quest of the clicked panel.
			Assert.Equal("VISIT_STORE", server.m_requests.Last().Payload["questId"]);
			Assert.True(store.GetBool("JustClaimed"));
			Assert.Equal(QuestManager.QuestState.Claimed, quests.GetQuestState(quests.CurrentQuests[1]));
			Assert.False(quests.IsAnyQuestClaimable);
			Assert.False(quests.AreQuestsAllClaimed);

			// Go on a PvP quest leaves the popup for the game.
			TestServer.Click(popup.transform.Find("Panels/Quest0/GoButton"));
			Assert.False(popup.IsOpen);
			// No exception was logged anywhere along the flow.
			Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
		}
	}
}
