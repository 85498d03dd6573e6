/*
 * Holds quest rows imported from a sheet: QuestData maps columns by GoogleFieldName and parses its
 * Reward and Metadata JSON on first use, while QuestList receives rows through SetEntries.
 */
using UnityEngine;

using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

[System.Serializable]
public class QuestData {
	[GoogleFieldName( "QuestId" )]
	[SerializeField] string questId;
	
	[SerializeField]
	[GoogleFieldName( "Bitmask" )]
	int mask;
	
	[GoogleFieldName( "Description" )]
	[SerializeField]
	string description;
	
	[GoogleFieldName( "Reward" )]
	[SerializeField]
	string reward;
	
	[SerializeField]
	[GoogleFieldName( "Metadata" )]
	string metadata;
	
	[GoogleFieldName( "GenerationType" )]
	[SerializeField]
	int generationType;
	
	/// <summary>
	/// Private and unserialized, so these caches start null and are filled on the first read of
	/// Metadata or Reward.
	/// </summary>
	IList<string> m_metadata;
	IDictionary<string, object> m_reward;

	public QuestData() {
		
	}
	
	public string QuestId {
		get {
			return questId;
		}
	}
	
	public int Mask {
		get {
			return mask;
		}
	}
	
	public string Description {
		get {
			return description;
		}
	}
	
	public IDictionary<string, object> Reward {
		get {
			if (m_reward == null) {
				m_reward = JsonConvert.DeserializeObject<Dictionary<string, object>>(reward);
			}
			return m_reward;
		}
	}
	
	public IList<string> Metadata {
		get {
			if (m_metadata == null) {
				// We want to deserialize into an IList<string>, but we aren't allowed to create an
				// interface with Newtonsoft, so we create a list and return it as the interface
				m_metadata = JsonConvert.DeserializeObject<List<string>>(metadata);
			}
			return m_metadata;
		}
	}
	
	public QuestGenerationType QuestGenerationType {
		get {
			// No range check, so an int outside the enum yields an unnamed enum value.
			return (QuestGenerationType)generationType;
		}
	}
}

[ GoogleWorksheet( typeof(QuestData) ) ]
public class QuestList : ScriptableObject, IGoogleWorksheet {
	[SerializeField]
	List<QuestData> m_quests = new List<QuestData>();
	
	public void SetEntries( System.Collections.IEnumerable entries ) {
		// Replaces all previous quests, and any entry that is not a QuestData throws
		// InvalidCastException.
		m_quests = entries.Cast<QuestData>().ToList();
	}
	
	public List<QuestData> Quests {
		get {
			// Returns the stored list itself, so edits made by callers change the asset's data.
			return m_quests;
		}
	}
}
