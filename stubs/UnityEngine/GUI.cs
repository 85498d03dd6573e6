// Stand-in for Unity's IMGUI (GUI, GUILayout, GUIStyle, GUILayoutOption; Unity engine): draws nothing; a button is never pressed; other controls hand back the value passed in.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly string m_kind;
		internal readonly object m_value;

		internal GUILayoutOption(string kind, object value)
		{
			m_kind = kind;
			m_value = value;
		}
	}

	public class GUIStyle
	{
	}

	public class GUI
	{
		public static bool enabled { get; set; } = true;
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption("Width", width);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption("Height", height);
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption("ExpandWidth", expand);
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

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
		{
			return selected;
		}
	}
}
