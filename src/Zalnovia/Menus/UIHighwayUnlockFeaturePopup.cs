/*
 * Introduces the highway feature and opens its tutorial overlay once the player confirms. The
 * server must have been synced before that. RefreshContent resets the highway state and uses the
 * payload to decide whether the close button is shown. Confirm goes straight to the highway if a
 * sync has already finished. Otherwise it starts a sync and a coroutine that waits behind the
 * loading overlay until the sync is done. A missing connection or a failed boot sync cancels that
 * wait and opens a no-network popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnovia.Menus
{
    public class UIHighwayUnlockFeaturePopup : UIConfirmPopup
    {
        /// <summary>
        /// The wait for the current sync. Only one runs at a time, and NoNetwork clears it.
        /// </summary>
        private Coroutine m_syncWait;
        #region Constructor
        protected override void Awake()
        {
            base.Awake();

            // A failed boot sync goes through the same path as having no connection when
            // confirming.
            SubscribeToEvent(() => NoNetwork(), GameEventCode.Network_BootSyncFailed);
        }
        #endregion
        #region ScreenBase
        public override void RefreshContent(object payload)
        {
            base.RefreshContent(payload);
            
            // The payload must be a boxed bool, and a null payload throws here. True hides the
            // close button.
            bool hidePopup = (bool) payload;
            m_closeButton.gameObject.SetActive(!hidePopup);
            
            Game.HighwayManager.ResetAndGetState();
        }
        #endregion
        #region Popup Callbacks


        public override void Confirm(GameObject source)
        {
            if (!ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected)
            {
                NoNetwork();
                return;
            }
            
            // If no sync has finished yet, a sync is started behind the loading overlay and the
            // mode opens once it has finished.
            if (!Game.LoginManager.HasSynced) {
                Game.LoginManager.SyncServer();
                UILoadingOverlay.Show();
                // A second confirm while a wait is running replaces the old wait, so GoToHighway
                // runs only once.
                if (m_syncWait != null) StopCoroutine(m_syncWait);
                m_syncWait = StartCoroutine(WaitForSyncThenGoToHighway());
            }
            else
            {
                GoToHighway();
            }
        }

        private IEnumerator WaitForSyncThenGoToHighway()
        {
            // Checked once per frame. If the sync never finishes, only a boot sync failure
            // reaching NoNetwork stops this wait.
            yield return new WaitUntil(() => Game.LoginManager.HasSynced);
            m_syncWait = null;
            GoToHighway();
        }

        // Popup Event Handling
        private void GoToHighway()
        {
            UILoadingOverlay.Hide();
            
            Close();

            OpenOverlay(OverlayNames.FTUE_HTW);
        }
        #endregion
        
        #region Popup Callbacks
        private void NoNetwork()
        {
            // A failed sync ends the wait; the player confirms again once on line.
            if (m_syncWait != null)
            {
                StopCoroutine(m_syncWait);
                m_syncWait = null;
            }
            UILoadingOverlay.Hide();
            // Passes this popup's Close as the last callback of the no-network popup.
            OpenPopup(PopupNames.Popup_NoNetwork, new UINoNetworkPopup.Data(LocalisationKeys.BUTTON_RETRY, LocalisationKeys.None, null, Close));
        }
        
        #endregion
        #region IBackButtonListener
        /// <summary>
        /// Back does nothing, so the popup can only be left through its buttons.
        /// </summary>
        public override void OnBackButton()
        {
            
        }
        #endregion
        
    }
}
