/*
 * Fills one recycled leaderboard row from the MultiplayerManager entry at the row's index. It sets
 * the name (or the localised "you" label), score, avatar, medal, promotion or demotion marker and
 * any currency rewards. OnIndexChanged rewrites every widget each time the row is reused, unless
 * no entry exists for that index. The avatar arrives asynchronously, so m_entry and
 * m_fetchingFacebookProfilePicture let the callback tell whether the row still shows the entry
 * that asked for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMultiplayerLeaderboardScrollerItem : ZalnoviaScrollerItem
{
    [SerializeField] private ZalnoviaText m_nameText = null;
    [SerializeField] private ZalnoviaText m_scoreText = null;
    [SerializeField] private RawImage m_profileImage = null;
    
    [SerializeField] private GameObject m_medalGameObject = null;
    [SerializeField] private ZalnoviaImage m_medalImage = null;

    [SerializeField] private ZalnoviaImage m_playerHighlight = null;

    [SerializeField] private ZalnoviaImage m_promotionIcon = null;
    [SerializeField] private ZalnoviaImage m_demotionIcon = null;
    
    [SerializeField] private ZalnoviaImage m_rewardsObject = null;
    
    [SerializeField] private GameObject m_premiumCurrencyGameObject = null;
    [SerializeField] private ZalnoviaText m_premiumCurrencyText = null;
    [SerializeField] private ZalnoviaImage m_premiumRewardIcon = null;
    
    [SerializeField] private GameObject m_workshopCurrencyGameObject = null;
    [SerializeField] private ZalnoviaText m_workshopCurrencyText = null;
    [SerializeField] private ZalnoviaImage m_workshopRewardIcon = null;
    
    [SerializeField] private GameObject m_prestigeCurrencyGameObject = null;
    [SerializeField] private ZalnoviaText m_prestigeCurrencyText = null;
    [SerializeField] private ZalnoviaImage m_prestigeRewardIcon = null;
    
    /// <summary>
    /// The entry currently shown; the picture callback reads it again to compare social ids.
    /// </summary>
    private MultiplayerLeaderboard.Entry m_entry = null;
    /// <summary>
    /// True only while a picture request for the current entry may still land; cleared on every
    /// index change.
    /// </summary>
    private bool m_fetchingFacebookProfilePicture = false;

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        // Cleared before the lookup so that, even when the new index has no entry, a pending
        // callback for the old entry is ignored.
        m_fetchingFacebookProfilePicture = false;

        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        
        m_entry = multiplayerManager.GetLeaderboardEntry(index);
        
        if(m_entry == null)
            return;
        
        bool isPlayer = m_entry.m_isPlayer;
        
        m_nameText.text = isPlayer ? ZalnoviaText.Localise(LocalisationKeys.MP_YOU) : m_entry.m_name;
        m_scoreText.text = m_entry.m_score.ToString();
	    // The default avatar shows at once and stays if the entry has no social id or the fetch
	    // returns null.
	    m_profileImage.texture = Game.DefaultAvatar;
	    string socialId = m_entry.m_socialId;
	    if (!string.IsNullOrEmpty(socialId))
	    {
		    m_fetchingFacebookProfilePicture = true;
		    Game.LoginManager.FetchFacebookProfilePicture(
			    socialId,
			    delegate(Texture2D tex)
			    {
				    // The flag drops callbacks after the row moved to an entry without a social
				    // id, and the id comparison drops a late callback for an earlier entry.
				    if (m_fetchingFacebookProfilePicture && m_entry.m_socialId == socialId)
				    {
					    m_profileImage.texture = tex == null ? Game.DefaultAvatar : tex;
				    }
			    });
	    }
        m_playerHighlight.enabled = isPlayer;

        int rank = m_entry.m_rank;
        // Ranks are zero-based, so ranks 0, 1 and 2 get a medal, and the rank is cast straight to
        // the Medals enum.
        bool showMedal = rank >= 0 && rank <= 2;
        
        m_medalGameObject.gameObject.SetActive(showMedal);
        
        if(showMedal)
        {
            MultiplayerManager.Medals medal = (MultiplayerManager.Medals)rank;
            
            m_medalImage.sprite = multiplayerManager.GetMedalSprite(medal);
        }
        // Promotion is tested first, so a rank also in the demotion range shows only the promotion
        // icon; negative ranks show neither.
        if (m_entry.m_rank < multiplayerManager.PromotionSlots &&
            m_entry.m_rank >= 0)
        {
            //Player will be promoted
            m_promotionIcon.gameObject.SetActive(true);
            m_demotionIcon.gameObject.SetActive(false);
        }
        else
        {
            m_promotionIcon.gameObject.SetActive(false);
            
            // Demotion covers the last DemotionSlots ranks: with 20 entries and 5 demotion slots,
            // ranks 15 to 19 show the icon.
            if (m_entry.m_rank >= multiplayerManager.NumLeaderboardEntries - multiplayerManager.DemotionSlots &&
                m_entry.m_rank >= 0)
            {
                //Players score will mean that they are demoted
                m_demotionIcon.gameObject.SetActive(true);
            }
            else
            {
                m_demotionIcon.gameObject.SetActive(false);
            }
        }
        
        int premiumCurrency = m_entry.m_premiumCurrency;
        int workshopCurrency = m_entry.m_workshopCurrency;
        int prestigeCurrency = m_entry.m_prestigeCurrency;

        bool showPremium = premiumCurrency > 0;
        bool showWorkshop = workshopCurrency > 0;
        bool showPrestige = prestigeCurrency > 0;
        
        // The reward block also appears for a medal alone, even when every currency amount is
        // zero.
        bool showAny = showPremium || showWorkshop || showPrestige || showMedal;
        
        m_rewardsObject.gameObject.SetActive(showAny);
        m_premiumCurrencyGameObject.SetActive(showPremium);

        if (showPremium)
        {
            // Only positive amounts are shown, with an "x" prefix, so 50 becomes "x50".
            m_premiumCurrencyText.text = "x" + premiumCurrency;
            m_premiumRewardIcon.sprite = Currency.GetCurrencyIcon("Premium");
        }

        m_workshopCurrencyGameObject.SetActive(showWorkshop);
        
        if (showWorkshop)
        {
            m_workshopCurrencyText.text = "x" + workshopCurrency;
            m_workshopRewardIcon.sprite = Currency.GetCurrencyIcon("Workshop");
        }
        
        m_prestigeCurrencyGameObject.SetActive(showPrestige);
        
        if (showPrestige)
        {
            m_prestigeCurrencyText.text = "x" + prestigeCurrency;
            m_prestigeRewardIcon.sprite = Currency.GetCurrencyIcon("Prestige");
        }
    }
}
