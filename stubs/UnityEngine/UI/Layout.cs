// Stand-in for the layout parts of Unity UI (the layout groups and LayoutRebuilder): nothing is laid out, so the rects keep what the code sets.
using UnityEngine.EventSystems;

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
}
