/*
 * Offers a paid retry of the current highway mile, or a way to give up and lose the prizes
 * gathered so far. RefreshContent shows the first-time bomb tutorial overlay until a profile flag
 * is set, and it shows the retry cost taken from the highway state. Pay routes a retry event only
 * when the player can afford that cost in premium currency, and otherwise opens the store. Giving
 * up goes through a confirmation popup, except for the back button, which gives up at once.
 */
using Zalnovia;
using UnityEngine;

namespace Zalnovia.Menus
{
    public class UIHighwayContinuePopup : ZalnoviaScreenBase
    {
        #region SerializeFields
        [SerializeField] private ZalnoviaText m_retryAmount;
        #endregion
        #region ScreenBase
        public override void RefreshContent(object payload)
        {
            // The tutorial overlay opens on each refresh until the player has the flag for
            // claiming the free retry.
            if (!Game.Player.HasProfileFlag(Player.ProfileFlags.ClaimedFreeH2WRetry))
            {
                OpenOverlay(OverlayNames.FTUE_HTW_Bomb, false);
            }

            m_retryAmount.text = Game.HighwayManager.CurrentState.nextRetryCost.ToString();
            
            base.RefreshContent(payload);
        }
        #endregion
        #region Button Callbacks
        public void Pay()
        {
            // Only checks that the cost can be paid. This method does not deduct it. The tutorial
            // overlay is closed with the retry so it does not stay over the game.
            if(Game.Currency.CanAfford(new Currency.Amount("Premium",Game.HighwayManager.CurrentState.nextRetryCost)))
            {
                EventRouter.Global.RouteEvent(HighwayEventCode.RetryMile);
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, OverlayNames.FTUE_HTW_Bomb);
                
                Close();
                // The flag is cleared and the state saved after Close, so the retry is kept on
                // disk.
                Game.HighwayManager.CurrentState.hasFlippedLatest = false;
                ZalnoviaSaveManager<Save>.SaveLocalAsync();
            }
            else
            {
                OpenPopup(PopupNames.Store);
            }
        }

        public void CheckForLose()
        {
            // The confirmation's confirm action is Lose, so the prizes are only given up if the
            // player confirms.
            UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.ARE_YOU_SURE, LocalisationKeys.LOSE_ALL_PRIZES, Lose);
            OpenPopup(PopupNames.ConfirmPopup, data);
        }

        public void Lose()
        {
            // Clears the highway play flag before routing the abandon event, so handlers of that
            // event see play as already over.
            Game.HighwayManager.m_isPlayingHtw = false;
            EventRouter.Global.RouteEvent(HighwayEventCode.Abandon);
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.HtwAbandon);
            Close();
        }
        #endregion
        #region IBackButtonListener
        /// <summary>
        /// Back skips the CheckForLose confirmation and abandons straight away.
        /// </summary>
        public override void OnBackButton()
        {
            Lose();
        }
        #endregion
    }
}
