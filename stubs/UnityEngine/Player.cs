// Stand-in for Unity's engine (UnityEngine): the player that Unity is. Player (not a Unity class) is the start:
// scene builders, the frame loop and the console commands; Engine holds the loop's state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public static class Player
	{
		public static void AddScene(string name, Action build)
		{
			Engine.scenes[name] = build;
		}

		public static int Run(string firstScene, TextReader commands, TextWriter screen)
		{
			return 0;
		}
	}

	internal static class Engine
	{
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static string levelName = "";
		internal static string pendingLevel;
		internal static bool quitRequested;
		internal static float time, deltaTime, levelLoadTime;
		internal static int frameCount;
		internal static KeyCode keyDown;
		internal static bool mousePressed, mouseDownFrame, mouseUpFrame;
		internal static Vector2 mouse;

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static void Destroy(Object obj, bool immediate) { obj.destroyed = true; }
		internal static Object Clone(Object original) { return original; }
		internal static void Send(Component c, string message) { }
		internal static void ActiveChanged(GameObject go, bool nowActive) { }
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) { return new Coroutine { owner = owner, routine = routine }; }
		internal static GameObject Find(string name) { return null; }
		internal static Type FindType(string name) { return null; }

		internal static Component AddComponent(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			return c;
		}
	}

	internal static class Imgui
	{
		internal static Event evt = new Event();
		internal static int depth;
		internal static Matrix4x4 matrix = Matrix4x4.identity;
		internal static string nextName, focusName;

		internal static string Text(GUIContent content) { return content == null ? "" : content.text; }
		internal static string Text(Texture image) { return image == null ? "" : image.name; }
		internal static void Draw(string kind, Rect r, string text) { }
		internal static bool Button(string kind, Rect r, string text) { return false; }
		internal static bool RepeatButton(Rect r, string text) { return false; }
		internal static string TextField(string kind, Rect r, string text, int maxLength) { return text; }
		internal static float Slider(string kind, Rect r, float value, float size, float start, float end, bool horizontal) { return value; }
		internal static void BeginGroup(Rect r, Vector2 scroll) { }
		internal static void EndGroup() { }
		internal static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view) { return scroll; }
		internal static void FocusControl(string name) { focusName = name; }
		internal static void BeginLayout(Rect r, bool horizontal, bool area) { }
		internal static void EndLayout(bool area) { }
		internal static Rect NextLayoutRect() { return new Rect(); }
		internal static Rect LayoutRect(Vector2 size) { return new Rect(0, 0, size.x, size.y); }
		internal static Vector2 ToLocal(Vector2 screen) { return screen; }
		internal static Vector2 ToScreen(Vector2 local) { return local; }
		internal static Vector2 Unclip(Vector2 local) { return local; }
	}
}
