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

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}

		protected virtual void OnCanvasHierarchyChanged()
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

		/// <summary>The first enabled event system.</summary>
		public static EventSystem current
		{
			get { return s_systems.Count > 0 ? s_systems[0] : null; }
		}

		/// <summary>Nothing selects an object here (no pointer or navigation input), so there is none.</summary>
		public GameObject currentSelectedGameObject
		{
			get { return null; }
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

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public enum EventTriggerType
	{
		PointerClick = 4,
		Select = 9
	}

	/// <summary>Calls the callbacks of its entries for the clicks that reach it.</summary>
	public class EventTrigger : MonoBehaviour, IPointerClickHandler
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
	}
}
