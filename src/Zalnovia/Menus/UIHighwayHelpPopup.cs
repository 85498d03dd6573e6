/*
 * Popup for highway help that can run an optional action when confirmed and can open a support FAQ
 * entry. Confirming, and also pressing back, runs the base confirm first and then the action
 * carried in the popup data, if there is one.
 */
using System;
using UnityEngine;

namespace Zalnovia.Menus
{
    public class UIHighwayHelpPopup : ZalnoviaPopupBase<UIHighwayHelpPopup.Data>
    {
        #region ZalnoviaPopupData
        [Serializable]
        public class Data : ZalnoviaPopupData
        {
            /// <summary>
            /// May be null, in which case confirming only does what the base confirm does.
            /// </summary>
            public System.Action ConfirmAction;
            public Data(System.Action confirmAction = null,LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None) : base(title, body)
            {
                ConfirmAction = confirmAction;
            }
        }
        #endregion
        #region Popup Callbacks
        public override void Confirm(GameObject source)
        {
            base.Confirm(source);
            // Both the data and the action are checked, so the popup also works when no data was
            // given.
            if (m_data != null && m_data.ConfirmAction != null)
            {
                m_data.ConfirmAction();
            }
        }
        #endregion
        #region ZalnoviaScreenBase
        /// <summary>
        /// Back counts as confirming, so the confirm action runs on back too.
        /// </summary>
        public override void OnBackButton()
        {
            Confirm(null);
        }
        #endregion
        #region Button Callbacks
        public void OnHelp()
        {
            ZalnoviaSingleton<ZalnoviaSupport>.Get.ShowFAQQuestion("506");
        }
        #endregion
    }
}
