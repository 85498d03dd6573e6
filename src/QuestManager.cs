using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the quest catalogue authored in the inspector and the server-issued quest list, with
/// per-user states held as bitmasks of quest masks.
/// </summary>
public class QuestManager : MonoBehaviour
{
	// Quests are differentiated on the client by bitmask
	public enum QuestGoTo
	{
		PVP,
		HTW,
		Home,
		Ad,
		Store,
		Meta
	}

	public enum QuestState
	{
		Active,
		Complete,
		Claimed
	}

	public enum QuestEventCode
	{
		Refreshed
	}

	[SerializeField]
	private QuestList m_questDataList;

	[Serializable]
	// We need this intermediary because Unity serializers don't allow us to serialize arbitrary interface implementers
	public class Quest
	{
		public QuestData data;
		
		[HideInInspector]
		public int actualGoal;
		
		[HideInInspector]
		public Currency.Amount actualReward;
		
		[SerializeField]
		public QuestGoTo goToAction;
	}

	[SerializeField]
	private List<Quest> m_masterQuestList;

	private List<Quest> m_currentQuestList = new List<Quest>();

	private int m_questsActive;
	private int m_questsComplete;
	private int m_questsClaimed;

	public void Awake()
	{
		EventRouter.Global.Subscribe(GameEventCode.Network_ReceivedUserProfile, OnReceivedUserProfile).AddTo(this);
	}

	/// <summary>
	/// The user profile that the server sends at sign-in (and with later answers) carries the quests issued to the
	/// player and the masks of their states; a profile without quests leaves them as they are.
	/// </summary>
	private void OnReceivedUserProfile(Enum eventCode, object parameter)
	{
		Dictionary<string, object> userProfile = parameter as Dictionary<string, object>;
		if (userProfile != null && userProfile.ContainsKey("quests"))
		{
			SyncQuestStates(userProfile);
			SetListOfCurrentQuests(userProfile);
		}
	}

	public void ApplyLatestABTestData()
	{
	}

	//Each quest has a bit mask. If the same bit exists in the users claimed quests, the quest is claimed.
	//Likewise for complete; otherwise the quest is active.
	public QuestState GetQuestState(Quest quest)
	{
		// Claimed is checked before Complete, so a quest whose bit is set in both masks reports
		// Claimed; a bit in neither mask reports Active.
		if((quest.data.Mask & m_questsClaimed) != 0)
		{
			return QuestState.Claimed;
		}
		else if((quest.data.Mask & m_questsComplete) != 0)
		{
			return QuestState.Complete;
		}
		else
		{
			return QuestState.Active;
		}
	}

	public void SetListOfCurrentQuests(IDictionary<string, object> dict)
	{
		// The list is cleared before parsing, so a response without a "quests" entry leaves no
		// current quests but still raises the Refreshed event.
		m_currentQuestList.Clear();

		object questsObject = null;
		dict.TryGetValue("quests", out questsObject);
		if(questsObject != null)
		{
			// Parse Quest
			IList<object> quests = (IList<object>)questsObject;
			foreach(object quest in quests)
			{
				IDictionary<string, object> questObjectDict = (IDictionary<string, object>)quest;
				string questIdStr = questObjectDict["questId"] as string;
				
				// The entry from the master list is reused and its reward and goal are overwritten
				// in place, so the same Quest object is shared between the master list and the
				// current list.
				Quest actualQuest = m_masterQuestList.Find((q) => { return q.data.QuestId == questIdStr; });
				if(actualQuest == null)
				{
					Debug.LogError("Quest ID " + questIdStr + " sent from server isn't in the client!");
					continue;
				}

				// Handle Reward
				IDictionary<string, object> rewardObject = (IDictionary<string, object>)questObjectDict["reward"];
				// The "reward" and "metadata" entries are cast without checks; a quest missing
				// either throws and stops parsing of every quest after it.
				actualQuest.actualReward = ParseRewards(actualQuest.data, rewardObject);

				// Handle Metadata
				IDictionary<string, object> metadataObject = (IDictionary<string, object>)questObjectDict["metadata"];
				actualQuest.actualGoal = ParseMetadata(actualQuest.data, metadataObject);

				m_currentQuestList.Add(actualQuest);
			}
		}

		Debug.Log("Quest parsing complete.");
		
		EventRouter.Global.RouteEvent(QuestEventCode.Refreshed);
	}

	private Currency.Amount ParseRewards(QuestData data, IDictionary<string, object> rewardObject)
	{
		// Returns null when none of the quest's reward keys appear in the server data; when
		// several match, the last key enumerated wins.
		Currency.Amount toReturn = null;

		foreach (KeyValuePair<string, object> rewardData in data.Reward)
		{
			if (rewardObject.ContainsKey(rewardData.Key))
			{
				// As of time of writing, all quests have premium currency rewards, so we just check for it blindly here
				toReturn = new Currency.Amount("Premium", Convert.ToInt32(rewardObject[rewardData.Key]));
			}
		}

		return toReturn;
	}

	private int ParseMetadata(QuestData data, IDictionary<string, object> metadataObject)
	{
		int toReturn = 0;
		
		// The goal is looked up with the metadata keys from the quest data, and it is 0 when none
		// match.
		foreach (string metadataKey in data.Metadata)
		{
			if (metadataObject.ContainsKey(metadataKey))
			{
				// Until we have a reliable value for precision we must parse as Int in order to handle integer values that come back without a trailing decimal.
				toReturn = Convert.ToInt32(metadataObject[metadataKey]);
			}
		}

		return toReturn;
	}

	public void SyncQuestStates(Dictionary<string, object> userProfile)
	{
		// The casts expect boxed longs from the JSON parser; a boxed int or double throws
		// InvalidCastException, and bits above 32 are dropped.
		m_questsActive = (int) (long) userProfile["activeQuests"];
		m_questsComplete = (int) (long) userProfile["completedQuests"];
		m_questsClaimed = (int) (long) userProfile["claimedQuests"];
	}

	public void ClaimReward(string questId, Action<IDictionary<string, object>> QuestUIUpdate)
	{
		string url = "/api/game/claimquest";
		
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("questId", questId);
		
		// Success goes straight to the caller's UI callback and failure to a handler that does
		// nothing, so the local masks stay stale until the next profile sync.
		Game.NetworkRequest(url, args, QuestUIUpdate, FailClaimQuest);
	}

	private void QuestClaimed (IDictionary<string, object> response)
	{
		// Nothing to do here, we just await the server verification and ship the updated dictionary that should arrive shortly after
	}

	private void FailGetQuests (int statusCode, string response) { }

	private void FailClaimQuest(int statusCode, string response) { }

	private void FailDebug(int statusCode, string response)
	{
		Debug.LogError("Quest debug server call failed! Please consult log for error detail.");
	}

	public bool AreQuestsAllClaimed
	{
		// This compares whole bitmask values, not counts, so it holds only when the claimed set
		// equals the active set exactly.
		get { return m_questsClaimed == m_questsActive; }
	}
	
	public bool IsAnyQuestClaimable
	{
		// This compares the masks as integers, so for example complete 0b0110 (6) against claimed
		// 0b0100 (4) gives true.
		get { return m_questsComplete > m_questsClaimed; }
	}

	public List<Quest> CurrentQuests
	{
		get
		{
			return m_currentQuestList;
		}
	}

	public void RenderDebug()
	{
		// The empty current list is used as the sign that the first sync has not arrived yet, even
		// though the rows below come from the master list.
		if(m_currentQuestList.Count == 0)
		{
			GUILayout.Label("Please wait for sync.");
			return;
		}

		foreach(Quest quest in m_masterQuestList)
		{
			GUILayout.BeginHorizontal();
				// GetQuestState returns only the three states handled below, so the INACTIVE
				// branch is never reached.
				GUILayout.Label(ZalnoviaCore.Localise(quest.data.Description), GUILayout.Width(200));
			
				if(GetQuestState(quest) == QuestState.Active)
				{
					GUILayout.Label("ACTIVE", GUILayout.Width(90));
				}
				else if(GetQuestState(quest) == QuestState.Complete)
				{
					GUILayout.Label("COMPLETE", GUILayout.Width(90));
				}
				else if(GetQuestState(quest) == QuestState.Claimed)
				{
					GUILayout.Label("CLAIMED", GUILayout.Width(90));
				}
				else
				{
					GUILayout.Label("INACTIVE", GUILayout.Width(90));
				}
			GUILayout.EndHorizontal();
		}
	}

	public void DebugRefreshQuests(IDictionary<string, object> response)
	{
		string url = "/debug/api/user/forcerefreshquests";

		Dictionary<string, object> args = new Dictionary<string, object>();

		// The response argument is ignored; the forced refresh response is parsed as a new quest
		// list.
		Game.NetworkRequest(url, args, SetListOfCurrentQuests, FailDebug);
	}

	public void DebugCompleteQuest(int questId)
	{
		string url = "/debug/api/user/forcecompletequest";
		
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("questId", questId);
		
		Game.NetworkRequest(url, args, QuestClaimed, FailDebug);
	}

	public void InspectorCreateQuestList()
	{
		int rebuildRemove = 0;
		int rebuildEdit = 0;
		int rebuildAdd = 0;

		// Remove obsolete
		foreach(Quest quest in new List<Quest>(m_masterQuestList))
		{
			bool found = false;
			for(int i = 0; i < m_questDataList.Quests.Count; i++)
			{
				// This is a linear scan for each quest, so the rebuild is quadratic in catalogue
				// size, which is fine for an editor-only tool.
				if(quest.data.QuestId == m_questDataList.Quests[i].QuestId)
				{
					found = true;
				}
			}

			if(!found)
			{
				m_masterQuestList.Remove(quest);
				rebuildRemove++;
			}
		}

		// Add and update
		foreach(QuestData data in m_questDataList.Quests)
		{
			bool found = false;
			int foundIndex = 0;
			for(int i = 0; i < m_masterQuestList.Count; i++)
			{
				if(m_masterQuestList[i].data.QuestId == data.QuestId)
				{
					found = true;
					// On duplicate IDs the last match is updated; existing runtime fields such as
					// goToAction are kept because only data is replaced.
					foundIndex = i;
				}
			}
			if(found)
			{
				m_masterQuestList[foundIndex].data = data;
				rebuildEdit++;
			}
			else
			{
				Quest newQuest = new Quest();
				newQuest.data = data;
				m_masterQuestList.Add(newQuest);
				rebuildAdd++;
			}
		}

		Debug.LogWarning("Rebuilt list: quests added " + rebuildAdd + " updated " + rebuildEdit + " removed " + rebuildRemove);
	}
}
