// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (Unity engine): the canvas settings; turning a canvas on or off tells the UI under it, as Unity does.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;

		public bool isRootCanvas
		{
			get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
		}

		internal override void OnEnabled()
		{
			NotifyHierarchy();
		}

		internal override void OnDisabled()
		{
			NotifyHierarchy();
		}

		/// <summary>Sends OnCanvasHierarchyChanged to the UI behaviours under the canvas, disabled ones too.</summary>
		void NotifyHierarchy()
		{
			foreach (UIBehaviour behaviour in gameObject.GetComponentsInChildren<UIBehaviour>(true))
			{
				if (behaviour.gameObject.activeInHierarchy)
				{
					Engine.SendMessage(behaviour, "OnCanvasHierarchyChanged", null);
				}
			}
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField]
		float m_Alpha = 1f;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}

		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		float m_alpha = 1f;

		public Color GetColor()
		{
			return m_color;
		}

		public void SetColor(Color color)
		{
			m_color = color;
		}

		Color m_color = Color.white;

		public float GetAlpha()
		{
			return m_alpha;
		}

		public void SetAlpha(float alpha)
		{
			m_alpha = alpha;
		}

		public bool cull { get; set; }
	}

	public static class RectTransformUtility
	{
		/// <summary>The screen point of a world point: without a camera (an overlay canvas) it is the point's x and y.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		/// <summary>Where the ray through the screen point meets the rect's plane, in the rect's local space.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, -100f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
			Vector3 direction = cam == null ? Vector3.forward : (origin - cam.transform.position).normalized;
			Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
			float facing = Vector3.Dot(direction, normal);
			if (Mathf.Abs(facing) < 1e-6f)
			{
				return false;
			}
			float distance = Vector3.Dot(rect.position - origin, normal) / facing;
			localPoint = rect.InverseTransformPoint(origin + direction * distance);
			return true;
		}
	}
}
