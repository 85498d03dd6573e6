/*
 * Defines a confirmation popup whose payload is the nested Data class. Data carries a title and
 * body, given either as localisation keys or as literal strings, plus optional confirm and cancel
 * callbacks, button label keys and flags for one-button mode, the close button and back behaviour.
 * Callers build a Data, adjust it with its setters and pass it to the popup. The defaults are OK
 * and Cancel labels, two buttons, a visible close button that counts as cancel, and no back action
 * chosen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Zalnovia;

/// <summary>
/// Specialises the generic popup base with the nested Data type as its payload.
/// </summary>
public class UIConfirmPopup : UIConfirmPopup<UIConfirmPopup.Data>
{
    public class Data : ZalnoviaPopupData
    {
        public LocalisationKeys m_confirmButtonText = LocalisationKeys.BUTTON_OK;
        public LocalisationKeys m_cancelButtonText = LocalisationKeys.BUTTON_CANCEL;
        public Action ConfirmAction;
        public Action CancelAction;
        public bool m_isOneButton;
        public bool m_showCloseButton = true;
        public bool m_closeButtonTriggersCancel = true;
        public bool m_closeIfNoConnection;
        /// <summary>
        /// Nullable, so null means no back behaviour has been chosen; SetBackActionType is the only
        /// member here that assigns it.
        /// </summary>
        public BackActionType? m_backActionType;

        /// <summary>
        /// The four constructors differ only in whether title and body are localisation keys or
        /// plain strings; both callbacks default to null.
        /// </summary>
        public Data(LocalisationKeys title, LocalisationKeys body, Action confirmAction = null, Action cancelAction = null) :
            base (title, body)
        {
            ConfirmAction = confirmAction;
            CancelAction = cancelAction;
        }

        public Data(LocalisationKeys title, string body, Action confirmAction = null, Action cancelAction = null) :
            base(title, body)
        {
            ConfirmAction = confirmAction;
            CancelAction = cancelAction;
        }

        public Data(string title, LocalisationKeys body, Action confirmAction = null, Action cancelAction = null) :
            base(title, body)
        {
            ConfirmAction = confirmAction;
            CancelAction = cancelAction;
        }

        public Data(string title, string body, Action confirmAction = null, Action cancelAction = null) :
            base(title, body)
        {
            ConfirmAction = confirmAction;
            CancelAction = cancelAction;
        }

        public void SetOneButton(bool isOneButton = true)
        {
            m_isOneButton = isOneButton;
        }

        public void SetConfirmationText(LocalisationKeys text)
        {
            m_confirmButtonText = text;
        }

        /// <summary>
        /// Unlike the other setters this returns the same instance, so it can be chained after
        /// construction, as in new Data(title, body).SetCancelText(key).
        /// </summary>
        public Data SetCancelText(LocalisationKeys text)
        {
            m_cancelButtonText = text;
            return this;
        }

        public void ShowCloseButton(bool showCloseButton)
        {
            m_showCloseButton = showCloseButton;
        }

        public void SetCloseButtonTriggersCancel(bool triggersCancel)
        {
            m_closeButtonTriggersCancel = triggersCancel;
        }

        public void SetBackActionType(BackActionType backActionType)
        {
            m_backActionType = backActionType;
        }
    }
}
