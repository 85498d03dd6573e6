// Stand-in for UnityEngine.UI.Text (Unity UI): the string and the size and alignment it is shown with; no glyphs are made.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}
}

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = "";
		[SerializeField]
		int m_FontSize = 14;
		[SerializeField]
		TextAnchor m_Alignment;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text != value)
				{
					m_Text = value ?? "";
					SetVerticesDirty();
				}
			}
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; SetVerticesDirty(); }
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set { m_Alignment = value; SetVerticesDirty(); }
		}
	}
}
