/*
 * Asks the player to link the account to Facebook and reports the result. Login events are
 * subscribed when the popup transitions in and removed when it transitions out, so they only reach
 * the popup while it is shown. Confirm checks the connection, shows the loading overlay and starts
 * the association. A success closes through the base confirm. Any failure hides the overlay and,
 * unless the account is already linked, opens a retry popup that runs Confirm again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnovia.Menus
{
    public class UIFacebookPopup : UIConfirmPopup
    {
        /// <summary>
        /// Timeout, in seconds, passed to the connection check that runs before associating.
        /// </summary>
        private const float k_loginTimeout = 10f;
        
        #region ScreenBase
        public override void OnWillTransitionIn()
        {
            base.OnWillTransitionIn();

            LoginManager loginManager = Game.LoginManager;
            loginManager.AssociateSuccess += OnAssociateSuccess;
            loginManager.AssociateFail += OnAssociateFailure;
            
            ZalnoviaSocial.NetworkLogInFail += OnSocialLoginFail;
        }

        public override void OnWillTransitionOut()
        {
            base.OnWillTransitionOut();
            
            LoginManager loginManager = Game.LoginManager;
            loginManager.AssociateSuccess -= OnAssociateSuccess;
            loginManager.AssociateFail -= OnAssociateFailure;

            ZalnoviaSocial.NetworkLogInFail -= OnSocialLoginFail;
        }
        #endregion

        #region Popop Callbacks
        public override void Confirm(GameObject source)
        {
            // If there is no connection, the check is given a callback that runs Confirm again
            // with the same source, and this call returns without starting the association.
            bool connected = Game.CheckConnection(true,k_loginTimeout,() => Confirm(source));
            if (!connected)
                return;
            
            // The overlay stays up until one of the success or failure handlers below hides it.
            UILoadingOverlay.Show();
            Game.LoginManager.Associate(ZalnoviaSocial.ESocialProvider.k_eFacebook, null);
        }

        /// <summary>
        /// Retry target for the error popups. It goes back through Confirm, so the connection check
        /// runs again.
        /// </summary>
        private void OnAttemptLogin()
        {
            Confirm(null);
        }
        #endregion

        #region Login Event Handling
        private void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response)
        {
            UILoadingOverlay.Hide();
            // Calls the base confirm directly, which skips this class's override and so does not
            // start another association.
            base.Confirm(null);
        }

        private void OnAssociateFailure(ZalnoviaSocial.ESocialProvider provider, ZalnoviaBackend.AssociationError error)
        {
            UILoadingOverlay.Hide();
            
            // Special case when we find a duplicate account for the Social ID, but its not an issue because its this account
            // This means we're already logged in with Facebook
            if (error == ZalnoviaBackend.AssociationError.SameAccount || error == ZalnoviaBackend.AssociationError.AlreadyAssociated)
            {
                // If Facebook is already linked, nothing is shown and this popup stays open. If it
                // is not, the failure falls through to the retry popup like any other error.
                if (Game.LoginManager.IsAssociated(ZalnoviaSocial.ESocialProvider.k_eFacebook))
                    return;
            }
            
            UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.POPUP_SORRY,LocalisationKeys.CONNECTION_TO_SERVER_FAILED, OnAttemptLogin);
            data.SetConfirmationText(LocalisationKeys.BUTTON_RETRY);
            ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, data);
        }

        /// <summary>
        /// A social login failure gets the same retry popup as a failed association.
        /// </summary>
        private void OnSocialLoginFail(ZalnoviaSocial.ESocialProvider provider)
        {
            UILoadingOverlay.Hide();
            
            UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.POPUP_SORRY,LocalisationKeys.CONNECTION_TO_SERVER_FAILED, OnAttemptLogin);
            data.SetConfirmationText(LocalisationKeys.BUTTON_RETRY);
            ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, data);
        }
        #endregion
    }
}
