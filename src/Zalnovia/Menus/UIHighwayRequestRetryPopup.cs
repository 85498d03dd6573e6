/*
 * A configurable confirm or cancel popup for highway retry requests. The data carries the title
 * and body, the two callbacks, and options for one-button mode, button labels, the close button
 * and closing when the connection changes. OnDataReceived applies these options to whichever
 * optional widgets are assigned. Confirm and cancel run the base behaviour and then the matching
 * callback. When closing on a connection change is asked for, a backend event handler is added in
 * OnDataReceived and removed again in OnWillTransitionOut.
 */
using System;
using UnityEngine;

namespace Zalnovia.Menus
{
    public class UIHighwayRequestRetryPopup : ZalnoviaPopupBase<UIHighwayRequestRetryPopup.Data>
    {
        #region ZalnoviaPopupData
        [Serializable]
        public class Data : ZalnoviaPopupData
        {
            public System.Action ConfirmAction;
            public System.Action CancelAction;

            //1 button popups for FTUE screen
            public bool m_isOneButton;

            //Close popup if internet connection is closed
            public bool m_closeIfNoConnection;

            // Label buttons
            public LocalisationKeys m_confirmButtonText = LocalisationKeys.BUTTON_OK;
            public LocalisationKeys m_cancelButtonText = LocalisationKeys.BUTTON_CANCEL;
            
            // Close button displayed
            public bool m_showCloseButton = true;
            
            // Close button action when triggered
            public bool m_closeButtonTriggersCancel = true;
            
            /// <summary>
            /// The four constructors cover every mix of localisation key and raw string for the
            /// title and body. All of them store the two callbacks the same way.
            /// </summary>
            public Data(LocalisationKeys title, LocalisationKeys body, System.Action confirmAction = null, System.Action cancelAction = null) : base(title,body)
            {
                ConfirmAction = confirmAction;
                CancelAction = cancelAction;
            }

            public Data(LocalisationKeys title, string body, System.Action confirmAction = null, System.Action cancelAction = null) : base(title,body)
            {
                ConfirmAction = confirmAction;
                CancelAction = cancelAction;
            }

            public Data(string title, LocalisationKeys body, System.Action confirmAction = null, System.Action cancelAction = null) : base(title,body)
            {
                ConfirmAction = confirmAction;
                CancelAction = cancelAction;
            }

            public Data(string title, string body, System.Action confirmAction = null, System.Action cancelAction = null) : base(title,body)
            {
                ConfirmAction = confirmAction;
                CancelAction = cancelAction;
            }

            public void SetOneButton(bool isOneButton)
            {
                m_isOneButton = isOneButton;
            }

            public void SetConfirmationText(LocalisationKeys text)
            {
                m_confirmButtonText = text;
            }

            public void SetCancelText(LocalisationKeys text)
            {
                m_cancelButtonText = text;
            }

            public void ShowCloseButton(bool showCloseButton)
            {
                m_showCloseButton = showCloseButton;
            }
            
            public void SetCloseButtonTriggersCancel(bool triggersCancel)
            {
                m_closeButtonTriggersCancel = triggersCancel;
            }
        }
        #endregion
        #region Front End Elements
        [SerializeField] private ZalnoviaText m_confirmText;
        /// <summary>
        /// The cancel widgets, the confirm text and the close button are all optional, and each is
        /// null-checked before use.
        /// </summary>
        [SerializeField] public ZalnoviaButton m_cancelButton;
        [SerializeField] private ZalnoviaText m_cancelText;

        [SerializeField] public ZalnoviaButton m_closeButton;
        [SerializeField] public CanvasGroup m_closeButtonCanvasGroup;
        #endregion
        
        #region Event Handlers
        /// <summary>
        /// The new state is ignored. Any change closes the popup.
        /// </summary>
        private void OnConnectionStateChanged(bool connected)
        {
            Close();
        }
        #endregion
        #region ZalnoviaPopupBase
        #region ZalnoviaScreenBase
        public override void OnWillTransitionOut()
        {
            // Removed on every transition out, even if it was never added. Removing a handler that
            // is not subscribed has no effect on a C# event.
            ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
        }
        #endregion
        #region ScreenBase
        protected override void OnDataReceived(UIHighwayRequestRetryPopup.Data popupData)
        {
            base.OnDataReceived(popupData);
            //This is so some panels don't use the confirmButtonText.text system
            if (m_confirmText != null)
            {
                // The confirm label key is applied only when a text widget is assigned.
                m_confirmText.LocalisationKey = popupData.m_confirmButtonText;
            }
            
            bool showOneButton = popupData.m_isOneButton;
            if (m_cancelButton != null)
            {
                m_cancelButton.gameObject.SetActive(!showOneButton);
                if (!showOneButton && m_cancelText != null)
                {
                    m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
                }
            }

            if (m_closeButton != null)
            {
                // For example, m_isOneButton false with m_showCloseButton true enables the button,
                // but m_isOneButton true disables it even if m_showCloseButton is true.
                m_closeButton.enabled = !showOneButton && popupData.m_showCloseButton;
                if (m_closeButton.enabled)
                {
                    // If the close button should trigger cancel, it is set to close the popup.
                    // Otherwise it only dismisses.
                    m_closeButton.ActionType = m_data.m_closeButtonTriggersCancel
                                                 ? ButtonActionType.ClosePopup
                                                 : ButtonActionType.Dismiss;
                }

                if (m_closeButtonCanvasGroup != null)
                {
                    // A disabled button stays in the layout, so it is also made fully transparent
                    // to hide it.
                    m_closeButtonCanvasGroup.alpha = m_closeButton.enabled ? 1 : 0;
                }
            }
            
            bool closeIfNoConnection = m_data.m_closeIfNoConnection;
            
            if(closeIfNoConnection)
            {
                ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
            }

        }
        #endregion
        #region Popup Callbacks
        public override void Confirm(GameObject source)
        {
            base.Confirm(source);
            // The action is run after the base confirm has been handled. A null action or missing
            // data is skipped.
            if (m_data != null && m_data.ConfirmAction != null)
            {
                m_data.ConfirmAction();
            }
        }
        
        public override void Cancel(GameObject source)
        {
            base.Cancel(source);
            if (m_data != null && m_data.CancelAction != null)
            {
                m_data.CancelAction();
            }
        }
        #endregion
        #endregion
        #region ZalnoviaScreenBase
        /// <summary>
        /// Back counts as cancelling, so the cancel action runs.
        /// </summary>
        public override void OnBackButton()
        {
            Cancel(null);
        }
        #endregion
    }
}
