// Stand-in for Unity's IMGUI (GUI, GUILayout, GUIStyle, GUISkin; Unity engine): draws nothing; a control is pressed only when a test names it (GUI.s_press, internal); other controls hand back the value passed in.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}

	public enum FontStyle
	{
		Normal,
		Bold
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		public string name { get; set; } = "";
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
	}

	public class GUI
	{
		static GUISkin s_skin;

		public static bool enabled { get; set; } = true;

		/// <summary>The text of the control that the user presses in the next OnGUI pass, as the mouse would (set by the tests).</summary>
		internal static string s_press;

		/// <summary>Whether the enabled control of that text is the one pressed; a press is used once.</summary>
		internal static bool Pressed(string text)
		{
			if (!enabled || s_press == null || text != s_press)
			{
				return false;
			}
			s_press = null;
			return true;
		}

		public static GUISkin skin
		{
			get { return s_skin ?? (s_skin = ScriptableObject.CreateInstance<GUISkin>()); }
			set { s_skin = value; }
		}
	}

	public class GUILayout
	{
		/// <summary>
		/// The width is ignored here; in Unity the option fixes the control's width.
		/// </summary>
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		/// <summary>
		/// The height is ignored here; in Unity the option fixes the control's height.
		/// </summary>
		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption();
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.Pressed(text);
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Pressed(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return GUI.Pressed(text) ? !value : value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
		{
			for (int i = 0; i < texts.Length; ++i)
			{
				if (GUI.Pressed(texts[i]))
				{
					return i;
				}
			}
			return selected;
		}
	}
}
