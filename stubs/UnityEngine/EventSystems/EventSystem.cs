// Stand-in for UnityEngine.EventSystems (Unity engine): UIBehaviour, the event system and its event data, EventTrigger and the handler interfaces; no raycaster is present, so a raycast hits nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}

		protected virtual void OnRectTransformDimensionsChange()
		{
		}

		protected virtual void OnCanvasHierarchyChanged()
		{
		}

		protected virtual void OnCanvasGroupChanged()
		{
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();
		GameObject m_selected;

		public static EventSystem current
		{
			get { return s_systems.Count > 0 ? s_systems[0] : null; }
			set
			{
				s_systems.Remove(value);
				s_systems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_selected; }
		}

		/// <summary>Moves the selection: OnDeselect to the old object's handlers, OnSelect to the new one's.</summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			if (selected == m_selected)
			{
				return;
			}
			BaseEventData data = new BaseEventData(this);
			if (m_selected != null)
			{
				foreach (IDeselectHandler handler in m_selected.GetComponents<IDeselectHandler>())
				{
					handler.OnDeselect(data);
				}
			}
			m_selected = selected;
			if (m_selected != null)
			{
				foreach (ISelectHandler handler in m_selected.GetComponents<ISelectHandler>())
				{
					handler.OnSelect(data);
				}
			}
		}

		/// <summary>Asks the raycasters of the scene; the stand-in has none, so the list ends empty.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}

		protected override void OnEnable()
		{
			s_systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_systems.Remove(this);
		}
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual bool used
		{
			get { return m_Used; }
		}

		public virtual void Use()
		{
			m_Used = true;
		}
	}

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}

		public GameObject selectedObject
		{
			get { return m_EventSystem?.currentSelectedGameObject; }
			set { m_EventSystem?.SetSelectedGameObject(value); }
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public InputButton button { get; set; }
		public int clickCount { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public bool dragging { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public float distance;
		public int index;
		public Vector3 worldPosition;
		public Vector2 screenPosition;
	}

	public enum EventTriggerType
	{
		PointerEnter,
		PointerExit,
		PointerDown,
		PointerUp,
		PointerClick,
		Drag,
		Drop,
		Scroll,
		UpdateSelected,
		Select,
		Deselect,
		Move,
		InitializePotentialDrag,
		BeginDrag,
		EndDrag,
		Submit,
		Cancel
	}

	/// <summary>Calls the callbacks of its entries for the events that reach it.</summary>
	public class EventTrigger : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData>
		{
		}

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField]
		List<Entry> m_Delegates;

		public List<Entry> triggers
		{
			get { return m_Delegates ?? (m_Delegates = new List<Entry>()); }
			set { m_Delegates = value; }
		}

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
			{
				if (entry.eventID == id)
				{
					entry.callback?.Invoke(eventData);
				}
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerClick, eventData);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			Execute(EventTriggerType.Select, eventData);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			Execute(EventTriggerType.Deselect, eventData);
		}
	}
}
