// Stand-in for UnityEngine.UI.Selectable, Button, Toggle and ToggleGroup (Unity UI): interactable state, the events that a click or a change of value raises, one toggle on in a group, which keeps it on.
using System;
using System.Collections.Generic;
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
		[SerializeField]
		ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>
		/// Setting a new value raises onValueChanged; turning on turns the others of the group off. The group's one toggle
		/// on stays on (a group allows no switch off, as Unity's by default), but while the group turns them all off.
		/// </summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (!value && m_Group != null && m_Group.isActiveAndEnabled && IsActive() && !m_Group.m_switchingAllOff && !m_Group.AnyOtherOn(this))
				{
					value = true;
				}
				if (m_IsOn != value)
				{
					m_IsOn = value;
					if (value && m_Group != null)
					{
						m_Group.NotifyToggleOn(this);
					}
					onValueChanged.Invoke(m_IsOn);
				}
			}
		}

		public ToggleGroup group
		{
			get { return m_Group; }
		}

		protected override void Awake()
		{
			base.Awake();
			m_Group?.m_Toggles.Add(this);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> m_Toggles = new List<Toggle>();
		internal bool m_switchingAllOff;

		internal bool AnyOtherOn(Toggle toggle)
		{
			return m_Toggles.Exists(other => other != toggle && other.isOn);
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in m_Toggles.ToArray())
			{
				if (other != toggle)
				{
					other.isOn = false;
				}
			}
		}

		public void SetAllTogglesOff()
		{
			m_switchingAllOff = true;
			foreach (Toggle toggle in m_Toggles.ToArray())
			{
				toggle.isOn = false;
			}
			m_switchingAllOff = false;
		}
	}
}
