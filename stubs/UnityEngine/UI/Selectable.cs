// Stand-in for UnityEngine.UI.Selectable, Button and Toggle (Unity UI): interactable state and the events that a click or a change of value raises.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField]
		bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>Interactable, and so is every canvas group above it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
			{
				if (!group.interactable)
				{
					return false;
				}
			}
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField]
		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		/// <summary>A click on an active, interactable button raises onClick.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Setting a new value raises onValueChanged.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn != value)
				{
					m_IsOn = value;
					onValueChanged.Invoke(m_IsOn);
				}
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}
}
