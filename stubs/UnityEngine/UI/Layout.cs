// Stand-in for the layout parts of Unity UI (the layout groups, LayoutRebuilder, ScrollRect): nothing is laid out or scrolled by itself, so the rects keep what the code sets.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public static class LayoutRebuilder
	{
		/// <summary>Lays out the rect at once: there is no layout to run.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField]
		RectTransform m_Content;
		[SerializeField]
		RectTransform m_Viewport;
		[SerializeField]
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		Vector2 m_NormalizedPosition;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public Vector2 velocity { get; set; }

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set
			{
				if (m_NormalizedPosition != value)
				{
					m_NormalizedPosition = value;
					m_OnValueChanged.Invoke(value);
				}
			}
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
		}

		public virtual void StopMovement()
		{
			velocity = Vector2.zero;
		}
	}
}
