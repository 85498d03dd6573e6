/*
 * Implements the event system's select and deselect handlers with empty bodies, so selecting this
 * object triggers nothing here. It also holds a serialized button animator and two animation state
 * names.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIOptionsSlider : MonoBehaviour, ISelectHandler, IDeselectHandler, IEventSystemHandler
{
	private const string k_buttonOnAnimation = "IconBtn_Highlighted";

	private const string k_buttonOffAnimation = "IconBtn_Normal";

	[SerializeField]
	private Animator m_buttonAnimator;

	public void OnSelect(BaseEventData eventData)
	{
	}

	public void OnDeselect(BaseEventData eventData)
	{
	}
}
