using System;
using UnityEngine;

/// <summary>
/// The main screen, under the top bar: its buttons go to the race, the highway, the daily quests and the
/// cross-promotion inbox, which shows while a campaign waits. While it is open the top bar's tabs go to the screen
/// they name. When it opens while the Facebook popup is shown over it, it refreshes once that popup has closed,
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

	public override void OnWillTransitionIn()
	{
		if (HasData && m_data.m_isShowingFacebookPopup)
		{
			SubscribeToEvent(OnFacebookPopupClosed, Events.FacebookPopupClosed);
		}
		SubscribeToEvent(OnTopBarTabClicked, UIEventCode.TopBar_SwitchTabClicked);
		SubscribeToEvent(ShowInboxButton, UIEventCode.NewMessageAvailable);
		m_highwayButton.Setup();
		ShowInboxButton();
		base.OnWillTransitionIn();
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
