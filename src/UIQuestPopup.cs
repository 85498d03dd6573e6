/*
 * Fills each quest panel with the current quest at the same index, and closes with a warning when
 * the panel and quest counts differ.
 */
using UnityEngine;

public class UIQuestPopup : ZalnoviaScreenBase
{
    [SerializeField]
    private UIQuestPanel[] m_panels;


    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        if (m_panels.Length != Game.QuestManager.CurrentQuests.Count)
        {
            Debug.LogWarning("Number of quests is not as expected!");
            Close();
            return;
        }

        for (int i = 0; i < m_panels.Length; ++i)
        {
            m_panels[i].UpdateQuestUI(Game.QuestManager.CurrentQuests[i]);
        }
    }
}
