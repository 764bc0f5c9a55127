// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, Event...): nothing is drawn and nothing is ever clicked.
namespace UnityEngine
{
	public enum EventType { Layout, Repaint }

	/// The GUI event being handled: a Layout event unless set otherwise.
	public class Event
	{
		public static Event current { get; set; } = new Event();

		public EventType type { get; set; } = EventType.Layout;
		public Vector2 mousePosition { get; set; }
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int horizontal => left + right;
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
	}

	public class GUISkin
	{
		public GUIStyle label { get; set; } = new GUIStyle();
	}

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static GUISkin skin { get; set; } = new GUISkin();

		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }
		/// Nothing is typed here, so the text comes back unchanged.
		public static string TextField(Rect position, string text, int maxLength) { return text; }
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		/// Never clicked here.
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }

		/// Runs the window's contents as a GUI pass does and returns the rect it was given.
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			func(id);
			return screenRect;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
	}

	/// Text editing state; there is no clipboard here, so copying does nothing.
	public class TextEditor
	{
		public string text { get; set; } = "";
		public void SelectAll() { }
		public void Copy() { }
	}

	public static class GUILayoutUtility
	{
		/// Nothing is laid out, so the last rect is empty.
		public static Rect GetLastRect() { return new Rect(); }
	}
}
