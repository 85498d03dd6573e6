using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The main screen, under the top bar: its buttons go to the race, the highway, the daily quests and the
/// cross-promotion inbox, which shows while a campaign waits. While it is open the top bar's tabs go to the screen
/// they name, and the highway button follows the highway's state as the top bar's does (each second, and when the
/// connection changes). When it opens while the Facebook popup is shown over it, it refreshes once that popup has closed,
/// since the account may have been linked meanwhile.
/// </summary>
public class UIMainMenu : ZalnoviaScreenBase<UIMainMenu.Data>
{
	public enum Events
	{
		FacebookPopupClosed,
	}

	public class Data
	{
		public bool m_isShowingFacebookPopup;

		public Data(bool isShowingFacebookPopup)
		{
			m_isShowingFacebookPopup = isShowingFacebookPopup;
		}
	}

	[SerializeField] private UIHighwayButton m_highwayButton;
	[SerializeField] private GameObject m_inboxButton;

	private Coroutine m_highwayButtonTimer;

	public override void OnWillTransitionIn()
	{
		if (HasData && m_data.m_isShowingFacebookPopup)
		{
			SubscribeToEvent(OnFacebookPopupClosed, Events.FacebookPopupClosed);
		}
		SubscribeToEvent(OnTopBarTabClicked, UIEventCode.TopBar_SwitchTabClicked);
		SubscribeToEvent(ShowInboxButton, UIEventCode.NewMessageAvailable);
		m_highwayButton.Setup();
		m_highwayButtonTimer = StartCoroutine(UpdateHighwayButton());
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
		ShowInboxButton();
		base.OnWillTransitionIn();
	}

	public override void OnWillTransitionOut()
	{
		StopCoroutine(m_highwayButtonTimer);
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
		base.OnWillTransitionOut();
	}

	protected override void OnOverlaysRefreshed()
	{
		base.OnOverlaysRefreshed();
		OpenOverlay(OverlayNames.TopBar, false);
	}

	private void OnFacebookPopupClosed(Enum eventCode, object parameter)
	{
		m_data.m_isShowingFacebookPopup = false;
		RefreshContent(null);
	}

	/// <summary>
	/// Sets the highway button up again each second of real time while the screen is shown: its cooldown counts down.
	/// </summary>
	private IEnumerator UpdateHighwayButton()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(1f);
			m_highwayButton.Setup();
		}
	}

	private void OnConnectionStateChanged(bool connected)
	{
		m_highwayButton.Setup();
	}

	private void OnTopBarTabClicked(Enum eventCode, object parameter)
	{
		GoToScreen((ScreenNames)parameter);
	}

	private void ShowInboxButton()
	{
		CrossPromoRequest inbox = ZalnoviaSingleton<Game>.Get.InboxCrossPromotion;
		m_inboxButton.SetActive(inbox != null && inbox.HasCampaign);
	}
}
