/*
 * Shows the highway prizes gathered so far and plays a reward sound each time it refreshes. Five
 * fixed icon slots map to premium, prestige, workshop and stamina amounts, read from a prize
 * dictionary, plus a count of customisation items. Each slot is shown only when its prize is
 * present. Confirming, and also pressing back, runs the base confirm and then the data's confirm
 * action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnovia.Menus
{
    public class UIHighwayRewardsPopup : ZalnoviaPopupBase<UIHighwayRewardsPopup.Data>
    {
        #region ZalnoviaPopupData
        [Serializable]
        public class Data : ZalnoviaPopupData
        {
            public System.Action ConfirmAction;
            /// <summary>
            /// There is no default for the confirm action, because Confirm invokes it without a
            /// null check, so callers must pass one.
            /// </summary>
            public Data(System.Action confirmAction, LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None) : base(title, body)
            {
                ConfirmAction = confirmAction;
            }
        }
        #endregion
        #region SerializeFields
        /// <summary>
        /// Fixed slot order: 0 premium, 1 prestige, 2 workshop, 3 stamina, 4 customisation items.
        /// The prefab must assign all five.
        /// </summary>
        [SerializeField] private UIHighwayRewardIcon[] m_rewards = new UIHighwayRewardIcon[5];
        #endregion
        #region ScreenBase
        public override void RefreshContent(object payload)
        {
            base.RefreshContent(payload);
            
            // Custom Highway sound
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.HtwGetReward);
            
            // Prize amounts keyed by lower-case currency name. A key that is missing hides its
            // slot instead of showing zero.
            Dictionary<string, int> dictionary =
                Game.HighwayManager.CurrentState.cumulativePreviousPrizes.m_prizeAmounts;

            // For example, a dictionary holding only premium 50 shows slot 0 with "50" and hides
            // slots 1 to 3.
            if (dictionary.ContainsKey("premium"))
            {
                m_rewards[0].gameObject.SetActive(true);
                m_rewards[0].m_icon.sprite = Game.HighwayManager.premiumSprite;
                m_rewards[0].m_amount.text = dictionary["premium"].ToString();
            }
            else
            {
                m_rewards[0].gameObject.SetActive(false);
            }

            if (dictionary.ContainsKey("prestige"))
            {
                m_rewards[1].gameObject.SetActive(true);
                m_rewards[1].m_icon.sprite = Game.HighwayManager.prestigeSprite;
                m_rewards[1].m_amount.text = dictionary["prestige"].ToString();
            }
            else
            {
                m_rewards[1].gameObject.SetActive(false);
            }

            if (dictionary.ContainsKey("workshop"))
            {
                m_rewards[2].gameObject.SetActive(true);
                m_rewards[2].m_icon.sprite = Game.HighwayManager.workshopSprite;
                m_rewards[2].m_amount.text = dictionary["workshop"].ToString();
            }
            else
            {
                m_rewards[2].gameObject.SetActive(false);
            }

            if (dictionary.ContainsKey("stamina"))
            {
                m_rewards[3].gameObject.SetActive(true);
                m_rewards[3].m_icon.sprite = Game.HighwayManager.staminaSprite;
                m_rewards[3].m_amount.text = dictionary["stamina"].ToString();
            }
            else
            {
                m_rewards[3].gameObject.SetActive(false);
            }

            // Slot 4 shows how many customisation items there are, not an amount, and it is hidden
            // when the list is empty.
            if (Game.HighwayManager.CurrentState.cumulativePreviousPrizes.customisationItems.Count > 0)
            {
                m_rewards[4].gameObject.SetActive(true);
                m_rewards[4].m_icon.sprite = Game.HighwayManager.customisationSprite;
                m_rewards[4].m_amount.text =
                    Game.HighwayManager.CurrentState.cumulativePreviousPrizes.customisationItems.Count.ToString();
            }
            else
            {
                m_rewards[4].gameObject.SetActive(false);
            }
        }
        #endregion
        #region ZalnoviaPopupBase
        #region Popup Callbacks
        public override void Confirm(GameObject source)
        {
            base.Confirm(source);

            // This throws if the data carries no action, which the Data constructor is there to
            // prevent.
            m_data.ConfirmAction.Invoke();
        }
        #endregion
        #endregion
        #region ZalnoviaScreenBase
        /// <summary>
        /// Back counts as confirming, so it also runs the confirm action.
        /// </summary>
        public override void OnBackButton()
        {
            Confirm(null);
        }
        #endregion
    }
}
