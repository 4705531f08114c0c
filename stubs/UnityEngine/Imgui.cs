// Stand-in for Unity's engine (UnityEngine): the IMGUI machinery behind GUI and GUILayout. It runs the OnGUI
// passes of a frame, keeps the group/scroll/matrix offsets, records every control drawn (kind, screen rect,
// text or image name) and answers the console's input the way IMGUI does.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	internal static class Imgui
	{
		internal class Input
		{
			public bool click;
			public Vector2 point;
			public string typed;
			public KeyCode key;
		}

		internal class Control
		{
			public string kind, text, key;
			public Rect rect;
		}

		class Layout
		{
			public Vector2 pos, start;
			public bool horizontal, area;
			public float w, h;
		}

		static readonly Rect NoClip = new Rect(-1e6f, -1e6f, 2e6f, 2e6f);
		internal static Event evt = Idle();
		internal static List<Control> lastFrame = new List<Control>();
		static List<Control> drawing;
		internal static Matrix4x4 matrix = Matrix4x4.identity;
		internal static string nextName, focusName;
		static string wantFocus, hot, focus, typing;
		static string selected;	// a single-line field given focus through FocusControl: its text is all selected
		static MonoBehaviour current;
		static Vector2 origin;
		static Rect clip = NoClip;
		static readonly Stack<KeyValuePair<Vector2, Rect>> groups = new Stack<KeyValuePair<Vector2, Rect>>();
		static readonly Stack<Layout> layouts = new Stack<Layout>();
		// Windows lie on top and take the input over them: inside a window function windowLevel > 0.
		internal static int windowLevel;
		static bool overWindow;

		internal static int depth
		{
			get { return current != null ? current.guiDepth : 0; }
			set { if (current != null) current.guiDepth = value; }
		}

		internal static void Reset()
		{
			lastFrame = new List<Control>();
			nextName = focusName = wantFocus = hot = focus = typing = selected = null;
			evt = Idle();
		}

		static Event Idle()
		{
			return new Event { type = EventType.Ignore, screenMouse = Engine.mouse };
		}

		// Layout, then one pass per input event (topmost GUI first), then Repaint, which records the controls.
		internal static void Frame(List<MonoBehaviour> gui, Input input)
		{
			List<MonoBehaviour> order = new List<MonoBehaviour>(gui);
			for (int i = 0; i < order.Count; i++)
				order[i].guiSort = i;
			order.Sort((a, b) => a.guiDepth != b.guiDepth ? b.guiDepth.CompareTo(a.guiDepth) : a.guiSort.CompareTo(b.guiSort));
			List<Event> events = new List<Event>();
			// Layout runs once here, ahead of all of the frame's events. Unity instead sends a
			// Layout event before each input event and before Repaint.
			events.Add(new Event { type = EventType.Layout });
			if (input != null && input.click)
			{
				// A click becomes a MouseDown and a MouseUp in the same frame, both at the same
				// mouse point. In Unity these are separate events that can arrive in different
				// frames.
				events.Add(new Event { type = EventType.MouseDown, clickCount = 1 });
				events.Add(new Event { type = EventType.MouseUp, clickCount = 1 });
			}
			if (input != null && input.typed != null)
			{
				typing = input.typed;
				if (focus == null)
				{
					Control first = lastFrame.Find(c => c.kind == "TextField" || c.kind == "TextArea");
					focus = first != null ? first.key : null;
				}
				// The whole typed string arrives as one KeyDown that carries only its last
				// character, and TextField appends all of it at once. Unity sends one KeyDown per
				// character typed.
				events.Add(new Event { type = EventType.KeyDown, character = input.typed.Length > 0 ? input.typed[input.typed.Length - 1] : '\0' });
			}
			if (input != null && input.key != KeyCode.None)
				events.Add(new Event { type = EventType.KeyDown, keyCode = input.key, character = (int)input.key >= 32 && (int)input.key < 127 ? (char)input.key : '\0' });
			events.Add(new Event { type = EventType.Repaint });
			foreach (Event e in events)
			{
				e.screenMouse = Engine.mouse;
				if (e.type == EventType.Repaint)
					drawing = new List<Control>();
				bool isInput = e.type != EventType.Layout && e.type != EventType.Repaint;
				overWindow = isInput && lastFrame.Exists(c => c.kind == "Window" && c.rect.Contains(e.screenMouse));
				for (int i = 0; i < order.Count; i++)
				{
					MonoBehaviour m = order[isInput ? order.Count - 1 - i : i];
					if (!Engine.Runs(m))
						continue;
					current = m;
					evt = e;
					matrix = Matrix4x4.identity;
					GUI.color = GUI.backgroundColor = GUI.contentColor = Color.white;
					GUI.enabled = true;
					origin = Vector2.zero;
					clip = NoClip;
					groups.Clear();
					layouts.Clear();
					Engine.Send(m, "OnGUI");
				}
				if (e.type == EventType.Repaint)
				{
					lastFrame = drawing;
					drawing = null;
				}
			}
			typing = null;
			current = null;
			matrix = Matrix4x4.identity;
			evt = Idle();
		}

		// The last-drawn control whose text equals TEXT, else contains it; clickable controls preferred.
		internal static Control FindControl(string text)
		{
			foreach (bool exact in new bool[] { true, false })
				foreach (bool clickable in new bool[] { true, false })
					for (int i = lastFrame.Count - 1; i >= 0; i--)
					{
						Control c = lastFrame[i];
						bool isClickable = c.kind != "Label" && c.kind != "Box" && c.kind != "Texture" && c.kind != "Window";
						if ((exact ? c.text == text : c.text.Contains(text)) && (!clickable || isClickable))
							return c;
					}
			return null;
		}

		internal static Vector2 Unclip(Vector2 local) { return origin + local; }
		internal static Vector2 ToScreen(Vector2 local) { return matrix.MultiplyPoint3x4(Unclip(local)); }
		internal static Vector2 ToLocal(Vector2 screen) { return (Vector2)matrix.inverse.MultiplyPoint3x4(screen) - origin; }

		static Rect Intersect(Rect a, Rect b)
		{
			float x = Mathf.Max(a.x, b.x), y = Mathf.Max(a.y, b.y);
			return new Rect(x, y, Mathf.Min(a.xMax, b.xMax) - x, Mathf.Min(a.yMax, b.yMax) - y);
		}

		static Rect Transform(Rect u)
		{
			Vector2 a = matrix.MultiplyPoint3x4(new Vector3(u.x, u.y, 0f)), b = matrix.MultiplyPoint3x4(new Vector3(u.xMax, u.y, 0f));
			Vector2 c = matrix.MultiplyPoint3x4(new Vector3(u.x, u.yMax, 0f)), d = matrix.MultiplyPoint3x4(new Vector3(u.xMax, u.yMax, 0f));
			float x = Mathf.Min(a.x, b.x, c.x, d.x), y = Mathf.Min(a.y, b.y, c.y, d.y);
			return new Rect(x, y, Mathf.Max(a.x, b.x, c.x, d.x) - x, Mathf.Max(a.y, b.y, c.y, d.y) - y);
		}

		static Rect Unclipped(Rect r) { return new Rect(origin.x + r.x, origin.y + r.y, r.width, r.height); }
		static string Key(string kind, Rect r) { return kind + Transform(Unclipped(r)).ToString(); }

		static bool Inside(Rect r)
		{
			if (overWindow && windowLevel == 0)
				return false;
			Vector2 p = matrix.inverse.MultiplyPoint3x4(evt.screenMouse);
			return Unclipped(r).Contains(p) && clip.Contains(p);
		}

		static string TakeName()
		{
			string n = nextName;
			nextName = null;
			return n;
		}

		static string Caption(string text, GUIStyle style)
		{
			if (!string.IsNullOrEmpty(text) || style == null || style.normal.background == null)
				return text ?? "";
			return style.normal.background.name ?? "";
		}

		internal static string Text(GUIContent content)
		{
			if (content == null)
				return "";
			return !string.IsNullOrEmpty(content.text) || content.image == null ? content.text ?? "" : content.image.name;
		}

		internal static string Text(Texture image) { return image == null ? "" : image.name ?? ""; }

		static void Record(string kind, Rect r, string text)
		{
			if (drawing == null)
				return;
			Rect v = Intersect(Unclipped(r), clip);
			if (v.width < 0f || v.height < 0f || (v.width == 0f && r.width > 0f) || (v.height == 0f && r.height > 0f))
				return;
			drawing.Add(new Control { kind = kind, rect = Transform(v), text = text ?? "", key = Key(kind, r) });
		}

		internal static void Draw(string kind, Rect r, string text, GUIStyle style)
		{
			TakeName();
			if (evt.type == EventType.Repaint)
				Record(kind, r, Caption(text, style));
		}

		// True on the MouseUp pass when the press started and ended inside (IMGUI's hot control).
		internal static bool Button(string kind, Rect r, string text, GUIStyle style)
		{
			TakeName();
			string key = Key(kind, r);
			switch (evt.type)
			{
			case EventType.MouseDown:
				if (GUI.enabled && Inside(r))
				{
					hot = key;
					evt.Use();
				}
				break;
			case EventType.MouseUp:
				if (hot == key)
				{
					hot = null;
					evt.Use();
					return Inside(r);
				}
				break;
			case EventType.Repaint:
				Record(kind, r, Caption(text, style));
				break;
			}
			return false;
		}

		internal static bool RepeatButton(Rect r, string text, GUIStyle style)
		{
			TakeName();
			string key = Key("RepeatButton", r);
			if (evt.type == EventType.MouseDown && GUI.enabled && Inside(r))
			{
				hot = key;
				evt.Use();
				return true;
			}
			if (evt.type == EventType.MouseUp && hot == key)
			{
				hot = null;
				evt.Use();
			}
			else if (evt.type == EventType.Repaint)
				Record("RepeatButton", r, Caption(text, style));
			return false;
		}

		internal static string TextField(string kind, Rect r, string text, int maxLength, GUIStyle style)
		{
			string name = TakeName(), key = Key(kind, r);
			if (name != null && name == wantFocus)
			{
				if (kind == "TextField")
					selected = key;
				focus = key;
				focusName = name;
				wantFocus = null;
			}
			switch (evt.type)
			{
			case EventType.MouseDown:
				if (GUI.enabled && Inside(r))
				{
					focus = key;
					focusName = name;
					selected = null;
					evt.Use();
				}
				else if (focus == key)
					focus = focusName = null;
				break;
			case EventType.KeyDown:
				if (focus != key || !GUI.enabled)
					break;
				if (typing != null)
				{
					text = (selected == key ? "" : text ?? "") + typing;
					typing = null;
					selected = null;
				}
				else if (evt.keyCode == KeyCode.Backspace && !string.IsNullOrEmpty(text))
					text = text.Substring(0, text.Length - 1);
				else
					break;
				if (maxLength >= 0 && text.Length > maxLength)
					text = text.Substring(0, maxLength);
				evt.Use();
				break;
			case EventType.Repaint:
				Record(kind, r, text);
				break;
			}
			return text;
		}

		// Sliders and scrollbars take the value at the clicked point.
		internal static float Slider(string kind, Rect r, float value, float size, float start, float end, bool horizontal)
		{
			TakeName();
			string key = Key(kind, r);
			bool set = false;
			if (evt.type == EventType.MouseDown && GUI.enabled && Inside(r))
			{
				hot = key;
				set = true;
			}
			else if (evt.type == EventType.MouseUp && hot == key)
			{
				hot = null;
				set = true;
			}
			if (set)
			{
				Vector2 p = ToLocal(evt.screenMouse);
				// The value jumps to the pressed or released point. Unity's slider follows
				// MouseDrag events while held, and this stub never sends those.
				float t = Mathf.Clamp01(horizontal ? (p.x - r.x) / r.width : (p.y - r.y) / r.height);
				float lo = Mathf.Min(start, end), hi = Mathf.Max(start, end) - size;
				value = Mathf.Clamp(start + t * (end - start) - size / 2f, lo, Mathf.Max(lo, hi));
				evt.Use();
			}
			if (evt.type == EventType.Repaint)
				Record(kind, r, value.ToString("0.##", CultureInfo.InvariantCulture));
			return value;
		}

		internal static void BeginGroup(Rect r, Vector2 scroll)
		{
			groups.Push(new KeyValuePair<Vector2, Rect>(origin, clip));
			clip = Intersect(clip, Unclipped(r));
			origin = origin + new Vector2(r.x, r.y) - scroll;
		}

		internal static void EndGroup()
		{
			// With no group open, this returns quietly, whereas Unity reports an error for an
			// EndGroup without a matching BeginGroup.
			if (groups.Count == 0)
				return;
			KeyValuePair<Vector2, Rect> g = groups.Pop();
			origin = g.Key;
			clip = g.Value;
		}

		internal static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view)
		{
			scroll.x = Mathf.Clamp(scroll.x, 0f, Mathf.Max(0f, view.width - position.width));
			scroll.y = Mathf.Clamp(scroll.y, 0f, Mathf.Max(0f, view.height - position.height));
			BeginGroup(position, scroll + new Vector2(view.x, view.y));
			return scroll;
		}

		internal static void FocusControl(string name)
		{
			wantFocus = name;
			if (string.IsNullOrEmpty(name))
				focus = focusName = null;
		}

		// GUILayout: controls one after the other, down a column or along a row.
		static Layout Top()
		{
			if (layouts.Count == 0)
				layouts.Push(new Layout());
			return layouts.Peek();
		}

		internal static Rect NextLayoutRect()
		{
			Layout l = Top();
			return new Rect(l.pos.x, l.pos.y, 0f, 0f);
		}

		internal static Rect LayoutRect(Vector2 size)
		{
			Layout l = Top();
			Rect r = new Rect(l.pos.x, l.pos.y, size.x, size.y);
			if (l.horizontal)
			{
				// A fixed gap of 4 follows each entry here, whereas Unity's GUILayout spaces
				// entries by their styles' margins.
				l.pos.x += size.x + 4f;
				l.h = Mathf.Max(l.h, size.y);
			}
			else
			{
				l.pos.y += size.y + 4f;
				l.w = Mathf.Max(l.w, size.x);
			}
			return r;
		}

		internal static void BeginLayout(Rect r, bool horizontal, bool area)
		{
			if (area)
			{
				BeginGroup(r, Vector2.zero);
				r = new Rect(0f, 0f, r.width, r.height);
			}
			Vector2 p = new Vector2(r.x, r.y);
			layouts.Push(new Layout { pos = p, start = p, horizontal = horizontal, area = area });
		}

		internal static void EndLayout(bool area)
		{
			if (layouts.Count == 0)
				return;
			Layout l = layouts.Pop();
			if (l.area)
				EndGroup();
			else
				LayoutRect(l.horizontal ? new Vector2(l.pos.x - l.start.x, l.h) : new Vector2(l.w, l.pos.y - l.start.y));
		}
	}
}
