/*
 * Shows a no-network popup whose Data carries retry and cancel callbacks, button labels,
 * one-button and close-button flags and a retry timeout. Retry checks both internet reach and the
 * backend connection; if either is missing it shows the loading overlay, locks both buttons and
 * starts a countdown. A backend connection event, received between transition in and out, or an
 * immediate success ends in ConnectionSuccess. ConnectionSuccess stops the countdown, closes the
 * popup and runs the confirm callback. If the countdown runs out first, the buttons unlock and the
 * overlay hides while the popup stays open.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UINoNetworkPopup : ZalnoviaPopupBase<UINoNetworkPopup.Data>
{
    /// <summary>
    /// Hides the base popup's Data type name; the four constructors differ only in taking
    /// localisation keys or literal strings for title and body.
    /// </summary>
    public new class Data : ZalnoviaPopupData
    {
        public const float k_defaultTimeout = 30.0f;

        public Action ConfirmAction = null;
        public Action CancelAction  = null;

        public bool m_isOneButton = false;
        public LocalisationKeys m_retryButtonText = LocalisationKeys.BUTTON_RETRY;
        public LocalisationKeys m_cancelButtonText = LocalisationKeys.BUTTON_CANCEL;
        public bool m_showCloseButton = true;

        /// <summary>
        /// The Range attribute only limits the inspector slider to 0–30 seconds; SetTimeout stores
        /// any value unchecked.
        /// </summary>
        [Range( 0, k_defaultTimeout )] public float m_timeout = k_defaultTimeout;

        public Data(LocalisationKeys title, LocalisationKeys body, Action retryAction = null, Action cancelAction = null) : base(title, body) { ConfirmAction = retryAction; CancelAction = cancelAction; }
        public Data(LocalisationKeys title, string body, Action retryAction = null, Action cancelAction = null) : base(title, body) { ConfirmAction = retryAction; CancelAction = cancelAction; }
        public Data(string title, LocalisationKeys body, Action retryAction = null, Action cancelAction = null) : base(title, body) { ConfirmAction = retryAction; CancelAction = cancelAction; }
        public Data(string title, string body, Action retryAction = null, Action cancelAction = null) : base(title, body) { ConfirmAction = retryAction; CancelAction = cancelAction; }

        public void SetOneButton( bool isOneButton ) { m_isOneButton = isOneButton; }
        public void SetTimeout( float timeout ) { m_timeout = timeout; }
        public void SetConfirmationText( LocalisationKeys text ) { m_retryButtonText = text; }
        public void SetCancelText( LocalisationKeys text ) { m_cancelButtonText = text; }
        public void ShowCloseButton( bool showCloseButton ) { m_showCloseButton = showCloseButton; }
    }

    [SerializeField] private ZalnoviaText   m_retryText    = null;
    [SerializeField] private ZalnoviaButton m_retryButton  = null;
    [SerializeField] public  ZalnoviaButton m_cancelButton = null;
    [SerializeField] private ZalnoviaText   m_cancelText   = null;
    [SerializeField] public  ZalnoviaButton m_closeButton  = null;
    [SerializeField] public  CanvasGroup m_closeButtonCanvasGroup = null;

    [SerializeField] public GameObject m_spinner = null;

    public override void OnBackButton()
    {
        if (m_data != null )
        {
            // In one-button mode back runs the confirm callback, otherwise the cancel one; a
            // one-button popup with no confirm callback still falls through to cancel.
            if (m_data.m_isOneButton && m_data.ConfirmAction != null)
            {
                m_data.ConfirmAction();
            }
            else if (m_data.CancelAction != null )
            {
                m_data.CancelAction();
            }
        }

        base.OnBackButton();
    }

    public override void OnWillTransitionIn()
    {
        // Subscribed here and removed in OnWillTransitionOut, so connection events reach the popup
        // only between its transition in and out.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;

        m_retryButton.interactable = true;

        m_spinner.SetActive( false );
    }

    public override void OnWillTransitionOut()
    {
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
    }

    protected override void OnDataReceived( Data popupData )
    {
        base.OnDataReceived( popupData );

        if (m_retryText != null )
        {
            m_retryText.LocalisationKey = popupData.m_retryButtonText;
        }

        bool isOneButton = popupData.m_isOneButton;
        if (m_cancelButton != null )
        {
            m_cancelButton.gameObject.SetActive( !isOneButton );
            m_cancelButton.interactable = true;

            if (!isOneButton && m_cancelText != null )
            {
                m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
            }
        }

        if ( m_closeButton != null )
        {
            // The close button is usable only with two buttons and m_showCloseButton set, and its
            // canvas group alpha mirrors that; for example, one-button mode gives enabled false
            // and alpha 0.
            m_closeButton.enabled = !isOneButton && popupData.m_showCloseButton;

            if ( m_closeButtonCanvasGroup != null )
            {
                m_closeButtonCanvasGroup.alpha = m_closeButton.enabled ? 1 : 0;
            }
        }
    }

    public void Retry()
    {
        bool connected = false;

        connected = ZalnoviaCore.IsInternetAvailable();
        // The non-short-circuit &= reads the backend flag even when internet is absent, and both
        // must be true to count as connected.
        connected &= ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected;

        if (!connected)
        {
            UILoadingOverlay.Show();

            m_retryButton.interactable = false;
            m_cancelButton.interactable = false;

            // With a timeout of zero or less the loop never yields, so the coroutine unlocks the
            // buttons and hides the overlay before StartCoroutine returns.
            StartCoroutine( WaitForInternet() );
        }
        else
        {
            ConnectionSuccess();
        }
    }

    private void ConnectionSuccess()
    {
        UILoadingOverlay.Hide();
        // Stops the countdown so it cannot later unlock buttons or hide the overlay again; the
        // popup closes before the confirm callback runs.
        StopAllCoroutines();

        Close();

        if (m_data != null && m_data.ConfirmAction != null)
        {
            m_data.ConfirmAction();
        }
    }

    public override void Cancel(GameObject source)
    {
        base.Cancel( source );

        if ( m_data != null && m_data.CancelAction != null )
        {
            m_data.CancelAction();
        }
    }

    private void OnConnectionStateChanged( bool connected )
    {
        if (connected)
        {
            ConnectionSuccess();
        }
    }

    private IEnumerator WaitForInternet()
    {
        // Counts down the real time of each rendered frame, so the wait lasts m_timeout seconds
        // whatever the frame rate, and also while the game is paused.
        float time = ( m_data == null ) ? Data.k_defaultTimeout : m_data.m_timeout;
        while (time > 0.0f)
        {
            time -= Time.unscaledDeltaTime;
            yield return null;
        }

        m_retryButton.interactable = true;
        m_cancelButton.interactable = true;

        UILoadingOverlay.Hide();
    }
}
