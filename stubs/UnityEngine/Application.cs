// Stand-in for Unity's engine (UnityEngine): Application, Time, Screen, Input, Debug and their enums.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer in this stub, unlike Unity, which reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static string persistentDataPath
		{
			get
			{
				string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Limbus");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static string loadedLevelName { get { return Engine.levelName; } }

		// Applied at the end of the current frame.
		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}

		public static void Quit()
		{
			Engine.quitRequested = true;
		}
	}

	public static class Time
	{
		public static float time { get { return Engine.time; } }
		public static float deltaTime { get { return Engine.deltaTime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeSinceLevelLoad { get { return Engine.time - Engine.levelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 800 in this stub, where Unity reports the current window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 800; } }
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; }

		public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 800, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new Resolution[] { currentResolution }; } }

		// The stand-in's screen keeps its fixed size.
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			fullScreen = fullscreen;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.keyDown == key && key != KeyCode.None; }
		/// <summary>
		/// True only on the frame of the press here; Unity's GetKey stays true for as long as the
		/// key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
		/// <summary>
		/// Always false in this stub, while Unity reports the frame in which a key is released.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool anyKeyDown { get { return Engine.keyDown != KeyCode.None || Engine.mouseDownFrame; } }
		/// <summary>
		/// Only the left button (0) is tracked here; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && Engine.mousePressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && Engine.mouseDownFrame; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && Engine.mouseUpFrame; }

		// Unity's bottom-left origin.
		public static Vector3 mousePosition { get { return new Vector3(Engine.mouse.x, Screen.height - Engine.mouse.y, 0f); } }
	}

	public static class Debug
	{
		static readonly object gate = new object();

		// One line a message, safe from any thread.
		static void Write(string prefix, object message)
		{
			string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace('\n', ' ');
			lock (gate)
				Console.Error.WriteLine(prefix + text);
		}

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception)
		{
			Write("Exception: ", exception.GetType().FullName + ": " + exception.Message + (exception.TargetSite != null ? " (at " + exception.TargetSite.DeclaringType + "." + exception.TargetSite.Name + ")" : ""));
		}
	}

	public static class Security
	{
		// No web player here: there is no socket policy to fetch.
		public static bool PrefetchSocketPolicy(string ip, int atPort)
		{
			return true;
		}
	}
}
