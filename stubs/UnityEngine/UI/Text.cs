// Stand-in for UnityEngine.UI.Text and Font (Unity UI): the string and the settings it is shown with; no glyphs are made.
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

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
	}
}

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = "";
		[SerializeField]
		Font m_Font;
		[SerializeField]
		int m_FontSize = 14;
		[SerializeField]
		TextAnchor m_Alignment;
		[SerializeField]
		FontStyle m_FontStyle;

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

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; SetAllDirty(); }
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

		public FontStyle fontStyle
		{
			get { return m_FontStyle; }
			set { m_FontStyle = value; SetVerticesDirty(); }
		}

		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
	}
}
