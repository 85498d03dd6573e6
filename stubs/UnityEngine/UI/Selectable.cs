// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and Slider (Unity UI): interactable state, selection and the events that a click or a value change raises.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		[SerializeField]
		bool m_Interactable = true;
		[SerializeField]
		Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		public Transition transition { get; set; } = Transition.ColorTint;

		public Image image
		{
			get { return m_TargetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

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
				if (group.ignoreParentGroups)
				{
					break;
				}
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem.current?.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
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
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				if (!value && m_Group != null && !m_Group.allowSwitchOff && m_Group.IsOnly(this))
				{
					return;
				}
				m_IsOn = value;
				if (value)
				{
					m_Group?.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				m_Group?.m_Toggles.Remove(this);
				m_Group = value;
				m_Group?.RegisterToggle(this);
				if (m_IsOn)
				{
					m_Group?.NotifyToggleOn(this);
				}
			}
		}

		protected override void OnEnable()
		{
			m_Group?.RegisterToggle(this);
		}

		protected override void OnDisable()
		{
			m_Group?.m_Toggles.Remove(this);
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

		public bool allowSwitchOff { get; set; }

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
			{
				m_Toggles.Add(toggle);
			}
		}

		internal bool IsOnly(Toggle toggle)
		{
			return m_Toggles.TrueForAll(t => t == toggle || !t.isOn);
		}

		/// <summary>Turns off the group's other toggles when one is turned on.</summary>
		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in m_Toggles.ToArray())
			{
				if (other != toggle && other.isOn)
				{
					other.isOn = false;
				}
			}
		}

		public bool AnyTogglesOn()
		{
			return m_Toggles.Exists(t => t.isOn);
		}

		public void SetAllTogglesOff()
		{
			bool oldAllowSwitchOff = allowSwitchOff;
			allowSwitchOff = true;
			foreach (Toggle toggle in m_Toggles.ToArray())
			{
				toggle.isOn = false;
			}
			allowSwitchOff = oldAllowSwitchOff;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		float m_Value;
		[SerializeField]
		float m_MinValue;
		[SerializeField]
		float m_MaxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; this.value = m_Value; }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; this.value = m_Value; }
		}

		public float value
		{
			get { return m_Value; }
			set
			{
				float clamped = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == clamped)
				{
					return;
				}
				m_Value = clamped;
				onValueChanged.Invoke(m_Value);
			}
		}
	}
}
