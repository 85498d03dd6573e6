using System;

/// <summary>
/// The main screen. When it opens while the Facebook popup is shown over it, it refreshes once that
/// popup has closed, since the account may have been linked meanwhile.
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

	public override void OnWillTransitionIn()
	{
		if (HasData && m_data.m_isShowingFacebookPopup)
		{
			SubscribeToEvent(OnFacebookPopupClosed, Events.FacebookPopupClosed);
		}
		base.OnWillTransitionIn();
	}

	private void OnFacebookPopupClosed(Enum eventCode, object parameter)
	{
		m_data.m_isShowingFacebookPopup = false;
		RefreshContent(null);
	}
}
