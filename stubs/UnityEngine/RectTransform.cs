// Stand-in for UnityEngine.RectTransform (Unity engine): the rectangle of a UI object; the anchored position is the local position.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		/// <summary>The lower left corner relative to the lower left anchor.</summary>
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		/// <summary>The upper right corner relative to the upper right anchor.</summary>
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		/// <summary>The size: sizeDelta plus the part of the parent's size between the anchors.</summary>
		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta;
				if (parent is RectTransform parentRect)
				{
					Rect parentSize = parentRect.rect;
					size += Vector2.Scale(anchorMax - anchorMin, new Vector2(parentSize.width, parentSize.height));
				}
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
