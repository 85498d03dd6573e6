using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A button that is held (a pedal, the turbo): pressing it reports RapidActionStart to its screen and
/// releasing it RapidActionEnd, with its action type and custom string. A press that the screen does
/// not take reports no release.
/// </summary>
public class ZalnoviaRapidActionButton : ZalnoviaButton, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField] private RapidActionType m_rapidActionType;
	[SerializeField] private string m_customActionString;

	private bool m_isHeld;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!IsActive() || !IsInteractable())
		{
			return;
		}
		ZalnoviaScreenBase screen = GetComponentInParent<ZalnoviaScreenBase>();
		m_isHeld = screen != null && screen.RapidActionStart(m_rapidActionType, m_customActionString, gameObject);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!m_isHeld)
		{
			return;
		}
		m_isHeld = false;
		ZalnoviaScreenBase screen = GetComponentInParent<ZalnoviaScreenBase>();
		if (screen != null)
		{
			screen.RapidActionEnd(m_rapidActionType, m_customActionString, gameObject);
		}
	}
}
