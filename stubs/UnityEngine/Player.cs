// Stand-in for Unity's engine (UnityEngine): the player that Unity is. Player (not a Unity class) is the start:
// scene builders, the frame loop and the console commands; Engine holds the objects, the messages and coroutines.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Runs a scene-based player loop: scene builders are registered by name, then Run loads the
	/// first scene and paces frames at about 30 per second while a console applies text commands
	/// between frames. Engine keeps the live objects, sends messages by reflection, steps
	/// coroutines and defers destruction and level loads to the end of each frame.
	/// </summary>
	public static class Player
	{
		const float FrameSeconds = 1f / 30f;

		public static void AddScene(string name, Action build)
		{
			Engine.scenes[name] = build;
			if (!Engine.sceneOrder.Contains(name))
				Engine.sceneOrder.Add(name);
		}

		// Loads the first scene and runs frames until Application.Quit, `quit` or the end of the commands.
		public static int Run(string firstScene, TextReader commands, TextWriter screen)
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				try
				{
					string line;
					while ((line = commands.ReadLine()) != null)
						lines.Add(line);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			Engine.Reset();
			Engine.LoadLevel(firstScene);
			Console console = new Console(screen);
			double next = Engine.clock.Elapsed.TotalSeconds;
			while (!Engine.quitRequested)
			{
				if (Engine.frameCount > 0 && !console.Step(lines))
					break;
				Engine.Frame(console.input);
				console.input = null;
				next += FrameSeconds;
				double wait = next - Engine.clock.Elapsed.TotalSeconds;
				if (wait > 0)
					Thread.Sleep(TimeSpan.FromSeconds(wait));
				else
					next = Engine.clock.Elapsed.TotalSeconds;
			}
			Engine.Quit();
			screen.Flush();
			// Like a player, the process ends with it: a script's own thread (a socket read) keeps it alive a moment only.
			Thread end = new Thread(() => { Thread.Sleep(2000); Environment.Exit(0); });
			end.IsBackground = true;
			end.Start();
			return 0;
		}

		// The console commands, applied between frames in order.
		class Console
		{
			readonly TextWriter screen;
			internal Imgui.Input input;
			string untilText;
			float busyUntil = -1f;

			internal Console(TextWriter screen)
			{
				this.screen = screen;
			}

			void Print(string s)
			{
				screen.WriteLine(s);
				screen.Flush();
			}

			// False once the commands are over (quit, or the end of the input with nothing left to do).
			internal bool Step(BlockingCollection<string> lines)
			{
				if (untilText != null)
				{
					bool found = Imgui.lastFrame.Exists(c => c.text.Contains(untilText));
					if (!found && Time.time < busyUntil)
						return true;
					if (!found)
						Print("until: timed out waiting for " + untilText);
					untilText = null;
					busyUntil = -1f;
				}
				if (Time.time < busyUntil)
					return true;
				string line;
				while (lines.TryTake(out line))
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
						continue;
					if (!Apply(line))
						return false;
					if (input != null || untilText != null || Time.time < busyUntil)
						return true;
				}
				return !lines.IsCompleted;
			}

			bool Apply(string line)
			{
				int sp = line.IndexOf(' ');
				string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
				float f;
				switch (cmd)
				{
				case "quit":
					return false;
				case "wait":
					busyUntil = Time.time + (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f);
					break;
				case "until":
					int last = arg.LastIndexOf(' ');
					float timeout = 30f;
					if (last > 0 && float.TryParse(arg.Substring(last + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					{
						timeout = f;
						arg = arg.Substring(0, last);
					}
					untilText = arg;
					busyUntil = Time.time + timeout;
					break;
				case "click":
					string[] xy = arg.Split(' ');
					float x, y;
					if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
						input = new Imgui.Input { click = true, point = new Vector2(x, y) };
					else
					{
						Imgui.Control c = Imgui.FindControl(arg);
						if (c == null)
							Print("click: no control " + arg);
						else
							input = new Imgui.Input { click = true, point = c.rect.center };
					}
					break;
				case "type":
					input = new Imgui.Input { typed = arg };
					break;
				case "key":
					try
					{
						input = new Imgui.Input { key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true) };
					}
					catch (ArgumentException)
					{
						Print("key: no key " + arg);
					}
					break;
				case "screen":
					foreach (Imgui.Control c in Imgui.lastFrame)
						screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", c.kind, Mathf.RoundToInt(c.rect.x), Mathf.RoundToInt(c.rect.y),
							Mathf.RoundToInt(c.rect.width), Mathf.RoundToInt(c.rect.height), c.text.Replace("\r", "").Replace('\n', ' ')).TrimEnd());
					Print("--");
					break;
				default:
					Print("unknown command: " + line);
					break;
				}
				return true;
			}
		}
	}

	internal static class Engine
	{
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<string> sceneOrder = new List<string>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static string levelName = "";
		internal static string pendingLevel;
		internal static bool quitRequested;
		internal static float time, deltaTime, levelLoadTime;
		internal static int frameCount;
		internal static KeyCode keyDown;
		internal static bool mousePressed, mouseDownFrame, mouseUpFrame;
		internal static Vector2 mouse = new Vector2(-1f, -1f);

		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static double lastFrameTime;

		internal static void Register(GameObject go) { objects.Add(go); }

		// A fresh player for each run (tests run the player more than once in a process).
		internal static void Reset()
		{
			objects.Clear();
			toDestroy.Clear();
			coroutines.Clear();
			touching.Clear();
			levelName = "";
			pendingLevel = null;
			quitRequested = false;
			time = deltaTime = levelLoadTime = 0f;
			frameCount = 0;
			keyDown = KeyCode.None;
			mousePressed = mouseDownFrame = mouseUpFrame = false;
			mouse = new Vector2(-1f, -1f);
			Imgui.Reset();
		}

		// All live components of active objects, in creation order.
		static List<Component> Live()
		{
			List<Component> all = new List<Component>();
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.activeInHierarchy)
					all.AddRange(g.components.FindAll(c => !c.destroyed));
			return all;
		}

		internal static bool Runs(Component c)
		{
			Behaviour b = c as Behaviour;
			return !c.destroyed && c.go != null && !c.go.destroyed && c.go.activeInHierarchy && (b == null || b.enabled);
		}

		// One frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnPostRender, OnGUI, end of frame.
		internal static void Frame(Imgui.Input input)
		{
			double now = clock.Elapsed.TotalSeconds;
			deltaTime = frameCount == 0 ? 1f / 30f : (float)Math.Min(now - lastFrameTime, 1.0 / 3.0);
			lastFrameTime = now;
			time += deltaTime;
			frameCount++;
			keyDown = input != null ? input.key : KeyCode.None;
			mouseDownFrame = mousePressed = input != null && input.click;
			mouseUpFrame = false;
			if (input != null && input.click)
				mouse = input.point;

			RunStarts();
			// FixedUpdate is sent exactly once per frame here, before Update, while Unity sends it
			// on a fixed timestep, zero or more times per frame.
			foreach (Component c in Live())
				if (c is MonoBehaviour && ((MonoBehaviour)c).started && Runs(c))
					Send(c, "FixedUpdate");
			Triggers();
			foreach (Component c in Live())
				if (c is MonoBehaviour && ((MonoBehaviour)c).started && Runs(c))
					Send(c, "Update");
			RunCoroutines(false);
			foreach (Component c in Live())
				if (c is MonoBehaviour && ((MonoBehaviour)c).started && Runs(c))
					Send(c, "LateUpdate");
			RunStarts();

			List<Camera> cameras = new List<Camera>();
			foreach (Component c in Live())
				if (c is Camera && Runs(c))
					cameras.Add((Camera)c);
			cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
			foreach (Camera cam in cameras)
				foreach (Component c in cam.go.components.ToArray())
					if (c is MonoBehaviour && Runs(c))
						Send(c, "OnPostRender");

			List<MonoBehaviour> gui = new List<MonoBehaviour>();
			foreach (Component c in Live())
				if (c is MonoBehaviour && Runs(c) && Method(c.GetType(), "OnGUI") != null)
					gui.Add((MonoBehaviour)c);
			Imgui.Frame(gui, input);
			mousePressed = false;
			mouseUpFrame = input != null && input.click;

			RunCoroutines(true);
			EndOfFrame();
		}

		// OnTriggerEnter to both objects of a collider pair (one a trigger) that has begun to overlap.
		static readonly HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

		/// <summary>
		/// Unlike Unity, no Rigidbody is needed on either object, OnTriggerEnter is sent without a
		/// Collider argument, and OnTriggerStay and OnTriggerExit are never sent.
		/// </summary>
		static void Triggers()
		{
			List<Collider> all = Live().FindAll(c => c is Collider).ConvertAll(c => (Collider)c);
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
					if ((all[i].isTrigger || all[j].isTrigger) && all[i].Overlaps(all[j]) && now.Add(Tuple.Create(all[i], all[j])) && !touching.Contains(Tuple.Create(all[i], all[j])))
						foreach (Component m in all[i].go.components.ToArray().Concat(all[j].go.components.ToArray()))
							Send(m, "OnTriggerEnter");
			touching.Clear();
			touching.UnionWith(now);
		}

		static void RunStarts()
		{
			foreach (Component c in Live())
			{
				MonoBehaviour m = c as MonoBehaviour;
				if (m != null && !m.started && m.awoken && Runs(m))
				{
					m.started = true;
					Send(m, "Start");
				}
			}
		}

		static void EndOfFrame()
		{
			// Destroy calls take effect here, after OnGUI and end-of-frame coroutines, while Unity
			// destroys such objects after the Update loop and before rendering.
			while (toDestroy.Count > 0)
			{
				Object[] list = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (Object o in list)
					DestroyNow(o);
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevel(level);
			}
		}

		internal static void LoadLevel(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.dontDestroy)
					DestroyNow(g);
			levelName = name;
			levelLoadTime = time;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			foreach (Component c in Live())
				if (c is MonoBehaviour && Runs(c))
					Send(c, "OnLevelWasLoaded", sceneOrder.IndexOf(name));
		}

		// Application.Quit: OnApplicationQuit on every component, then OnDisable and OnDestroy.
		internal static void Quit()
		{
			foreach (Component c in Live())
				if (c is MonoBehaviour)
					Send(c, "OnApplicationQuit");
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null)
					DestroyNow(g);
			coroutines.Clear();
		}

		internal static void Destroy(Object obj, bool immediate)
		{
			if ((object)obj == null || obj.destroyed)
				return;
			if (immediate)
				DestroyNow(obj);
			else if (!obj.destroyPending)
			{
				obj.destroyPending = true;
				toDestroy.Add(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject g = obj as GameObject;
			Component comp = obj as Component;
			if (g != null)
			{
				foreach (Transform child in g.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in g.components.ToArray())
					if (!(c is Transform))
						DestroyComponent(c);
				g.destroyed = true;
				g.transform.destroyed = true;
				if (g.transform.parent != null)
					g.transform.parent.children.Remove(g.transform);
				objects.Remove(g);
			}
			else if (comp is Transform)
				DestroyNow(comp.go);
			else if (comp != null)
				DestroyComponent(comp);
			else
				obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (c.awoken && c.go.activeInHierarchy)
			{
				if (b != null && b.enabled)
					Send(c, "OnDisable");
				Send(c, "OnDestroy");
			}
			c.destroyed = true;
			c.go.components.Remove(c);
			coroutines.RemoveAll(r => r.owner == c);
		}

		internal static Object Clone(Object original)
		{
			if (original is GameObject)
				return CloneObject((GameObject)original, null);
			if (original is Component)
			{
				Component c = (Component)original;
				GameObject copy = CloneObject(c.go, null);
				return copy.components[c.go.components.IndexOf(c)];
			}
			Object o = original.CloneShallow();
			o.name = original.name + "(Clone)";
			return o;
		}

		static GameObject CloneObject(GameObject g, Transform parent)
		{
			GameObject n = new GameObject(parent == null ? g.name + "(Clone)" : g.name);
			n.tag = g.tag;
			n.transform.localPosition = g.transform.localPosition;
			n.transform.localRotation = g.transform.localRotation;
			n.transform.localScale = g.transform.localScale;
			if (parent != null)
				n.transform.parent = parent;
			List<Component> added = new List<Component>();
			foreach (Component c in g.components)
				if (!(c is Transform))
				{
					// MemberwiseClone copies field values only, so a copied component still refers
					// to the original's objects and components, whereas Unity points references
					// inside the cloned hierarchy to their copies.
					Component nc = (Component)c.CloneShallow();
					nc.go = n;
					nc.awoken = false;
					if (nc is MonoBehaviour)
						((MonoBehaviour)nc).started = false;
					n.components.Add(nc);
					added.Add(nc);
				}
			foreach (Transform child in g.transform.children)
				CloneObject(child.gameObject, n.transform);
			if (!g.activeSelf)
				n.SetActive(false);
			foreach (Component c in added)
				Wake(c);
			return n;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: no component type " + (type == null ? "(unknown name)" : type.Name));
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(r.m_Type0) == null)
					AddComponent(go, r.m_Type0);
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			c.go = go;
			go.components.Add(c);
			Wake(c);
			return c;
		}

		// Awake and OnEnable, synchronously, when the component's object is active in the scene.
		static void Wake(Component c)
		{
			if (c.awoken || !c.go.inScene || !c.go.activeInHierarchy || c.destroyed)
				return;
			c.awoken = true;
			Send(c, "Awake");
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !c.destroyed && c.go.activeInHierarchy)
				Send(c, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (nowActive)
				{
					if (!c.awoken)
						Wake(c);
					else if (b != null && b.enabled)
						Send(c, "OnEnable");
				}
				else if (c.awoken && b != null && b.enabled)
					Send(c, "OnDisable");
			}
			if (!nowActive)
				coroutines.RemoveAll(r => r.owner != null && r.owner.go == go);
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					ActiveChanged(child.gameObject, nowActive);
		}

		// Messages are found by reflection, private ones too, once per type.
		static MethodInfo Method(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo m;
			lock (messages)
			{
				if (messages.TryGetValue(key, out m))
					return m;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && !mi.IsAbstract && mi.GetParameters().Length <= 1 && (mi.GetParameters().Length == 0 || mi.GetParameters()[0].ParameterType == typeof(int)))
						{
							m = mi;
							break;
						}
				messages[key] = m;
			}
			return m;
		}

		internal static void Send(Component c, string message)
		{
			Send(c, message, 0);
		}

		static void Send(Component c, string message, int arg)
		{
			if (!(c is MonoBehaviour))
				return;
			MethodInfo m = Method(c.GetType(), message);
			if (m == null)
				return;
			try
			{
				object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { arg });
				if (r is IEnumerator)
					StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			if (routine == null)
			{
				co.done = true;
				return co;
			}
			Step(co);
			if (!co.done)
				coroutines.Add(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				co.done = true;
				return;
			}
			co.waiting = co.routine.Current;
			co.resumeFrame = frameCount + 1;
			if (co.waiting is WaitForSeconds)
				co.resumeTime = time + ((WaitForSeconds)co.waiting).seconds;
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.waiting;
			if (w is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (w is WaitForSeconds)
				return time >= co.resumeTime;
			if (w is Coroutine)
				return ((Coroutine)w).done;
			if (w is WWW)
				return ((WWW)w).isDone;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			return frameCount >= co.resumeFrame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed || !coroutines.Contains(co) || !Ready(co, endOfFrame))
					continue;
				Step(co);
			}
			coroutines.RemoveAll(co => co.done || co.owner.destroyed);
		}

		// A component type by name: the app's assemblies first, then the engine's own.
		internal static Type FindType(string name)
		{
			Type t;
			lock (types)
			{
				if (types.TryGetValue(name, out t))
					return t;
				Assembly engine = typeof(Engine).Assembly;
				List<Assembly> asms = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				asms.Remove(engine);
				asms.Add(engine);
				foreach (Assembly a in asms)
				{
					t = a.GetType(name, false) ?? (a == engine ? a.GetType("UnityEngine." + name, false) : null);
					if (t != null && typeof(Component).IsAssignableFrom(t))
						break;
					t = null;
				}
				if (t != null)
					types[name] = t;
			}
			return t;
		}

		// GameObject.Find: active objects only; "/A/B" is a path from a root, "A/B" a path from any A.
		internal static GameObject Find(string name)
		{
			if (name == null)
				return null;
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject g in objects.ToArray())
			{
				if (g.destroyed || !g.activeInHierarchy || g.name != parts[0] || (fromRoot && g.transform.parent != null))
					continue;
				Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}
	}
}
