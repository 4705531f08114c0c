// Stand-in for Unity's engine (UnityEngine): immediate-mode GUI (GUI, GUILayout, GUIUtility, Event).
// Every control drawn is recorded by the stand-in's Imgui (kind, screen rect, text); input comes from the console.
using System;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7,
		Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12,
		[Obsolete] mouseDown = 0
	}

	public class Event
	{
		internal Vector2 screenMouse;

		public static Event current { get { return Imgui.evt; } set { Imgui.evt = value; } }

		public EventType type { get; set; }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public int clickCount { get; set; }
		public Vector2 delta { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }

		// In the current GUI space (groups, scroll views and GUI.matrix undone), like Unity.
		public Vector2 mousePosition
		{
			get { return Imgui.ToLocal(screenMouse); }
			set { screenMouse = Imgui.ToScreen(value); }
		}

		public void Use()
		{
			type = EventType.Used;
		}
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin m_skin;
		public static GUISkin skin { get { if (m_skin == null) m_skin = new GUISkin(); return m_skin; } set { m_skin = value; } }
		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;
		public static bool enabled = true;
		public static string tooltip = "";

		public static int depth { get { return Imgui.depth; } set { Imgui.depth = value; } }
		public static Matrix4x4 matrix { get { return Imgui.matrix; } set { Imgui.matrix = value; } }

		public static void Label(Rect position, string text) { Label(position, text, skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Imgui.Draw("Label", position, text, style); }

		public static void Box(Rect position, string text) { Box(position, text, skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { Imgui.Draw("Box", position, text, style); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Imgui.Draw("Box", position, Imgui.Text(content), style); }
		public static void Box(Rect position, Texture image, GUIStyle style) { Imgui.Draw("Box", position, Imgui.Text(image), style); }

		public static void DrawTexture(Rect position, Texture image) { Imgui.Draw("Texture", position, Imgui.Text(image), null); }
		/// <summary>
		/// The scaleMode and alphaBlend arguments of these overloads are ignored, and the texture
		/// is recorded at the full rect, while Unity stretches, crops or fits the image by
		/// scaleMode.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image); }

		public static bool Button(Rect position, string text) { return Button(position, text, skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Imgui.Button("Button", position, text, style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Imgui.Button("Button", position, Imgui.Text(content), style); }
		public static bool RepeatButton(Rect position, string text, GUIStyle style) { return Imgui.RepeatButton(position, text, style); }

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			return Imgui.Button("Toggle", position, text, style) ? !value : value;
		}

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
		{
			int n = texts.Length, cols = Math.Max(1, xCount), rows = (n + cols - 1) / cols;
			float w = position.width / cols, h = rows > 0 ? position.height / rows : 0f;
			for (int i = 0; i < n; i++)
				if (Imgui.Button("Button", new Rect(position.x + (i % cols) * w, position.y + (i / cols) * h, w, h), texts[i], skin.button))
					selected = i;
			return selected;
		}

		public static string TextField(Rect position, string text) { return TextField(position, text, -1, skin.textField); }
		public static string TextField(Rect position, string text, GUIStyle style) { return TextField(position, text, -1, style); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Imgui.TextField("TextField", position, text, maxLength, style); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return Imgui.TextField("TextArea", position, text, -1, style); }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return Imgui.Slider("Slider", position, value, 0f, leftValue, rightValue, true); }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return Imgui.Slider("Slider", position, value, 0f, topValue, bottomValue, false); }
		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) { return Imgui.Slider("Scrollbar", position, value, size, leftValue, rightValue, true); }
		public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) { return Imgui.Slider("Scrollbar", position, value, size, topValue, bottomValue, false); }

		public static void BeginGroup(Rect position) { Imgui.BeginGroup(position, Vector2.zero); }
		public static void EndGroup() { Imgui.EndGroup(); }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return BeginScrollView(position, scrollPosition, viewRect, false, false);
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			// The alwaysShow flags are ignored here, unlike Unity, which shows a scrollbar
			// whenever its flag is set.
			return Imgui.BeginScrollView(position, scrollPosition, viewRect);
		}

		public static void EndScrollView() { Imgui.EndGroup(); }

		/// <summary>
		/// Here func runs at once inside this call and the rect comes back unchanged, while Unity
		/// runs window functions in a pass of their own and returns the rect moved by any drag.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			Imgui.Draw("Window", clientRect, text, style);
			Imgui.BeginGroup(clientRect, Vector2.zero);
			Imgui.windowLevel++;
			try
			{
				func(id);
			}
			finally
			{
				Imgui.windowLevel--;
				Imgui.EndGroup();
			}
			return clientRect;
		}

		/// <summary>
		/// Empty here, so windows never move, unlike Unity, where dragging inside this rect moves
		/// the window.
		/// </summary>
		public static void DragWindow(Rect position) { }
		public static void BringWindowToFront(int windowID) { }
		public static void FocusWindow(int windowID) { }

		public static void SetNextControlName(string name) { Imgui.nextName = name; }
		public static void FocusControl(string name) { Imgui.FocusControl(name); }
		public static string GetNameOfFocusedControl() { return Imgui.focusName ?? ""; }
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUILayout
	{
		public static void BeginArea(Rect screenRect) { Imgui.BeginLayout(screenRect, false, true); }
		public static void EndArea() { Imgui.EndLayout(true); }
		/// <summary>
		/// The layout options are ignored in these GUILayout calls, while Unity uses them to fix or
		/// limit widths and heights.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { Imgui.BeginLayout(Imgui.NextLayoutRect(), true, false); }
		public static void EndHorizontal() { Imgui.EndLayout(false); }
		public static void BeginVertical(params GUILayoutOption[] options) { Imgui.BeginLayout(Imgui.NextLayoutRect(), false, false); }
		public static void EndVertical() { Imgui.EndLayout(false); }

		public static void Label(string text, params GUILayoutOption[] options)
		{
			Vector2 size = GUI.skin.label.CalcSize(new GUIContent(text));
			GUI.Label(Imgui.LayoutRect(size), text);
		}
	}

	public class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector2 p = Imgui.Unclip(pivotPoint);
			Vector3 pivot = new Vector3(p.x, p.y, 0f);
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
