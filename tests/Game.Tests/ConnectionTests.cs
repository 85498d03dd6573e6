/*
 * Tests Game.CheckConnection and its no-network popup while the backend is off line. OpenOffline
 * boots, asserts that the check fails at once and opens the popup, and counts the success and
 * failure callbacks in m_succeeded and m_failed. Press waits out the popup's press gate, then
 * clicks a named button directly. Dispose sets the backend off line again for the next test.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ConnectionTests : SceneTest
{
	internal const string k_noNetworkTexts = "Connection error|No internet connection. Please check your connection and try again.|Retry|";

	int m_succeeded;
	int m_failed;

	public override void Dispose()
	{
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>Presses the button under the open popup, once the press gate lets it through.</summary>
	internal static void Press(Component popup, string button)
	{
		Frames(20);
		popup.transform.Find(button).GetComponent<ZalnoviaButton>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	UINoNetworkPopup OpenOffline(bool allowCancel, float timeout = 30f)
	{
		Boot.Start();
		Assert.False(Game.CheckConnection(allowCancel, timeout, () => m_succeeded++, () => m_failed++));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));
		return Object.FindObjectOfType<UINoNetworkPopup>();
	}

	static bool Locked(UINoNetworkPopup popup)
	{
		// Locked means both Retry and Cancel are not interactable, as they are while a retry is in
		// progress.
		return !popup.transform.Find("RetryButton").GetComponent<Button>().interactable && !popup.m_cancelButton.interactable;
	}

	[Fact]
	public void RetryWaitsForTheBackendAndTheReconnectClosesThePopupAndRunsTheAction()
	{
		UINoNetworkPopup popup = OpenOffline(true);
		Assert.True(popup.m_cancelButton.gameObject.activeSelf);

		Press(popup, "RetryButton");
		Frames(30);

		Assert.True(Locked(popup));
		Assert.True(Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
		Assert.Equal(0, m_succeeded);

		// Setting Connected is enough. The assertions right after it step no frames, so the popup
		// closes, the overlay hides and the success action runs at once.
		ZalnoviaBackend.Connected = true;

		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));
		Assert.False(Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
		Assert.Equal(1, m_succeeded);
		Assert.Equal(0, m_failed);
	}

	[Fact]
	public void RetryTimesOutAfterItsSecondsAndUnlocksTheButtons()
	{
		// A one-second timeout. Fifty-five frames after the press the buttons are still locked,
		// and ten more frames unlock them.
		UINoNetworkPopup popup = OpenOffline(true, 1f);

		Press(popup, "RetryButton");
		Frames(55);
		Assert.True(Locked(popup));

		Frames(10);
		Assert.False(Locked(popup));
		Assert.False(Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
		Assert.True(popup.IsOpen);
		// A timeout runs neither callback, and the popup stays open for another try.
		Assert.Equal(0, m_succeeded + m_failed);
	}

	[Fact]
	public void WithoutCancelOnlyRetryShowsAndBackRetriesWithCancelTheCancelButtonRunsTheFailure()
	{
		UINoNetworkPopup popup = OpenOffline(false);
		Assert.False(popup.m_cancelButton.gameObject.activeSelf);
		Assert.False(popup.m_closeButton.enabled);
		Assert.Equal(0f, popup.m_closeButtonCanvasGroup.alpha);
		// With cancel not allowed, Back runs the success action at once.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Assert.Equal(1, m_succeeded);
		Frames(1);
		// The comparison uses Unity's overloaded equality, which is true once the popup object has
		// been destroyed.
		Assert.True(popup == null);

		Assert.False(Game.CheckConnection(true, 30f, () => m_succeeded++, () => m_failed++));
		popup = Object.FindObjectOfType<UINoNetworkPopup>();
		// With cancel allowed, the cancel button carries the GarageMenuGo text key.
		Assert.Equal(LocalisationKeys.GarageMenuGo, popup.m_cancelButton.GetComponentInChildren<ZalnoviaText>().LocalisationKey);
		Press(popup, "CancelButton");
		Assert.Equal(1, m_failed);
		Assert.Equal(1, m_succeeded);
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.Popup_NoNetwork));
	}
}
