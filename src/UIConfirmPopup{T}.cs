using UnityEngine;

/// <summary>
/// A popup with a confirm and a cancel button: each closes the popup, then runs the data's action.
/// In one-button mode the cancel and close buttons are hidden; back counts as cancel.
/// </summary>
public class UIConfirmPopup<T> : ZalnoviaPopupBase<T> where T : UIConfirmPopup.Data
{
	[SerializeField] protected ZalnoviaText m_confirmText;
	[SerializeField] protected ZalnoviaButton m_cancelButton;
	[SerializeField] protected ZalnoviaText m_cancelText;
	[SerializeField] protected ZalnoviaButton m_closeButton;

	private bool m_listensToConnection;

	protected override void OnDataReceived(T popupData)
	{
		base.OnDataReceived(popupData);

		if (m_confirmText != null)
		{
			m_confirmText.LocalisationKey = popupData.m_confirmButtonText;
		}

		bool isOneButton = popupData.m_isOneButton;
		if (m_cancelButton != null)
		{
			m_cancelButton.gameObject.SetActive(!isOneButton);
		}
		if (m_cancelText != null && !isOneButton)
		{
			m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
		}

		if (m_closeButton != null)
		{
			m_closeButton.gameObject.SetActive(!isOneButton && popupData.m_showCloseButton);
			m_closeButton.ActionType = popupData.m_closeButtonTriggersCancel ? ButtonActionType.Cancel : ButtonActionType.Close;
		}

		if (popupData.m_closeIfNoConnection && !m_listensToConnection)
		{
			m_listensToConnection = true;
			ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
		}
	}

	public override void OnWillTransitionOut()
	{
		StopListeningToConnection();
		base.OnWillTransitionOut();
	}

	protected override void OnDestroy()
	{
		StopListeningToConnection();
		base.OnDestroy();
	}

	public override void Confirm(GameObject source = null)
	{
		base.Confirm(source);
		if (m_data != null && m_data.ConfirmAction != null)
		{
			m_data.ConfirmAction();
		}
	}

	public override void Cancel(GameObject source = null)
	{
		base.Cancel(source);
		if (m_data != null && m_data.CancelAction != null)
		{
			m_data.CancelAction();
		}
	}

	public override void OnBackButton()
	{
		Cancel(null);
	}

	/// <summary>
	/// A popup that asks for it closes, without running an action, when the connection is lost.
	/// </summary>
	private void OnConnectionStateChanged(bool connected)
	{
		if (!connected)
		{
			Close();
		}
	}

	private void StopListeningToConnection()
	{
		if (m_listensToConnection && ZalnoviaSingleton<ZalnoviaBackend>.Exists)
		{
			ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
		}
		m_listensToConnection = false;
	}
}
