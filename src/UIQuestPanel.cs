/*
 * Drives one quest row: its animator state, localised description, the action of its go button and
 * reward claiming. UpdateQuestUI must run before ClaimQuest, since both read the stored quest.
 * Most go actions just close the parent screen. The store action opens the store popup when online
 * and ready, and otherwise the no-network popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestPanel : ScreenTransitionListener
{
    [SerializeField] private ZalnoviaButton m_goButton = null;
    [SerializeField] private Animator m_animator = null;
    [SerializeField] private ZalnoviaText m_description = null;

    private QuestManager.Quest m_quest;

    public void UpdateQuestUI(QuestManager.Quest quest)
    {
        m_quest = quest;

        //check what state to put the quest in
        switch (Game.QuestManager.GetQuestState(quest))
        {
            case QuestManager.QuestState.Active:
                m_animator.SetTrigger("Active");
                break;
            case QuestManager.QuestState.Complete:
                m_animator.SetTrigger("Complete");
                break;
            case QuestManager.QuestState.Claimed:
                m_animator.SetTrigger("Claimed");
                break;
        }

        //set the quest description
        m_description.text = ZalnoviaCore.Localise(m_quest.data.Description);

        //Set the button action
        m_goButton.onClick.RemoveAllListeners();

        switch (m_quest.goToAction)
        {
            case QuestManager.QuestGoTo.Ad:
                m_goButton.onClick.AddListener(Ad);
                break;
            case QuestManager.QuestGoTo.Home:
                m_goButton.onClick.AddListener(Home);
                break;
            case QuestManager.QuestGoTo.HTW:
                m_goButton.onClick.AddListener(Htw);
                break;
            case QuestManager.QuestGoTo.Meta:
                m_goButton.onClick.AddListener(null);
                break;
            case QuestManager.QuestGoTo.PVP:
                m_goButton.onClick.AddListener(Pvp);
                break;
            case QuestManager.QuestGoTo.Store:
                m_goButton.onClick.AddListener(Store);
                break;
            default:
                Debug.LogError("Quest has no action type associated with it.");
                break;
        }
    }

    private void Ad()
    {
        m_parentScreen.Close();
    }

    private void Home()
    {
        m_parentScreen.Close();
    }

    private void Htw()
    {
        m_parentScreen.Close();
    }

    private void Pvp()
    {
        m_parentScreen.Close();
    }

    private void Store()
    {
        // The store opens only when the connection check passes, the store is set up and login has
        // synced. Any failure closes this screen and shows the no-network popup.
        if (Game.CheckConnection(true, 30f) && ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup && Game.LoginManager.HasSynced)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.Store);
        }
        else
        {
            m_parentScreen.Close();
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.Popup_NoNetwork);
        }
    }

    public void ClaimQuest()
    {
        // The claim is keyed by QuestId. QuestClaimed ignores the returned dictionary and only
        // plays the just-claimed animation.
        Game.QuestManager.ClaimReward(m_quest.data.QuestId, QuestClaimed);
    }

    private void QuestClaimed(System.Collections.Generic.IDictionary<string, object> dict)
    {
        m_animator.SetTrigger("JustClaimed");
    }
}
