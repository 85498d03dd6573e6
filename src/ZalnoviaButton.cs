using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button that, besides its onClick listeners, runs its action type on the screen it sits on
/// (go to a screen, open a popup, back, close, confirm, cancel, prev, next, quit; a popup's close
/// button closes it as cancel does, or dismisses it without an action). Presses go through
/// the GestureController gate, so a second press within its cooldown is ignored.
/// </summary>
public class ZalnoviaButton : Button
{
	[SerializeField] private ButtonActionType m_actionType = ButtonActionType.None;
	[SerializeField] private ScreenNames m_targetScreen;
	[SerializeField] private PopupNames m_targetPopup;

	public ButtonActionType ActionType
	{
		get { return m_actionType; }
		set { m_actionType = value; }
	}

	public void Enable()
	{
		SetEnable(true);
	}

	public void Disable()
	{
		SetEnable(false);
	}

	public void SetEnable(bool enable)
	{
		interactable = enable;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		if (!IsActive() || !IsInteractable() || !GestureController.CanPressButton())
		{
			return;
		}
		base.OnPointerClick(eventData);
		RunAction();
	}

	private void RunAction()
	{
		if (m_actionType == ButtonActionType.QuitApp)
		{
			Application.Quit();
			return;
		}

		IScreenEventListener screen = GetComponentInParent<ZalnoviaScreenBase>();
		if (screen == null)
		{
			return;
		}
		switch (m_actionType)
		{
			case ButtonActionType.GoToScreen:
				screen.GoToScreen(m_targetScreen, gameObject);
				break;
			case ButtonActionType.OpenPopup:
				screen.OpenPopup(m_targetPopup, gameObject);
				break;
			case ButtonActionType.OnBackButton:
				screen.OnBackButton();
				break;
			case ButtonActionType.Close:
				screen.Close();
				break;
			case ButtonActionType.Confirm:
				screen.Confirm(gameObject);
				break;
			case ButtonActionType.Cancel:
			case ButtonActionType.ClosePopup:
				screen.Cancel(gameObject);
				break;
			case ButtonActionType.Dismiss:
				screen.Close();
				break;
			case ButtonActionType.Prev:
				screen.Prev(gameObject);
				break;
			case ButtonActionType.Next:
				screen.Next(gameObject);
				break;
		}
	}
}
