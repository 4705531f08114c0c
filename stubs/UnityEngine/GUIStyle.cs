// Stand-in for Unity's engine (UnityEngine): GUIStyle, GUIStyleState, GUIContent, GUISkin, Font and the GUI enums.
// Sizes are estimated from the font size and the text length (no real fonts here).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextClipping { Overflow, Clip }
	public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAlignment { Left, Center, Right }

	public sealed class Font : Object
	{
		public Material material { get; set; }

		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }

		internal GUIStyleState Copy() { return (GUIStyleState)MemberwiseClone(); }
	}

	public class GUIContent
	{
		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }

		public GUIContent() : this("", null, "")
		{
		}

		public GUIContent(string text) : this(text, null, "")
		{
		}

		public GUIContent(string text, string tooltip) : this(text, null, tooltip)
		{
		}

		public GUIContent(Texture image) : this("", image, "")
		{
		}

		public GUIContent(string text, Texture image, string tooltip)
		{
			this.text = text;
			this.image = image;
			this.tooltip = tooltip;
		}
	}

	public class GUIStyle
	{
		public string name { get; set; }
		public GUIStyleState normal { get; set; }
		public GUIStyleState hover { get; set; }
		public GUIStyleState active { get; set; }
		public GUIStyleState focused { get; set; }
		public GUIStyleState onNormal { get; set; }
		public GUIStyleState onHover { get; set; }
		public GUIStyleState onActive { get; set; }
		public GUIStyleState onFocused { get; set; }
		public RectOffset border { get; set; }
		public RectOffset padding { get; set; }
		public RectOffset margin { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public TextClipping clipping { get; set; }
		public ImagePosition imagePosition { get; set; }
		public bool wordWrap { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public bool stretchWidth { get; set; }
		public bool stretchHeight { get; set; }

		public GUIStyle()
		{
			name = "";
			normal = new GUIStyleState();
			hover = new GUIStyleState();
			active = new GUIStyleState();
			focused = new GUIStyleState();
			onNormal = new GUIStyleState();
			onHover = new GUIStyleState();
			onActive = new GUIStyleState();
			onFocused = new GUIStyleState();
			border = new RectOffset();
			padding = new RectOffset();
			margin = new RectOffset();
			stretchWidth = true;
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = other.normal.Copy();
			hover = other.hover.Copy();
			active = other.active.Copy();
			focused = other.focused.Copy();
			onNormal = other.onNormal.Copy();
			onHover = other.onHover.Copy();
			onActive = other.onActive.Copy();
			onFocused = other.onFocused.Copy();
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			font = other.font;
			fontSize = other.fontSize;
			alignment = other.alignment;
			clipping = other.clipping;
			imagePosition = other.imagePosition;
			wordWrap = other.wordWrap;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
		}

		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}

		// style.fontSize, else the size in the font's name ("DIN 14" -> 14), else 12.
		float Size
		{
			get
			{
				if (fontSize > 0)
					return fontSize;
				Match m = font != null && font.name != null ? Regex.Match(font.name, @"(\d+)(?!.*\d)") : Match.Empty;
				return m.Success ? int.Parse(m.Groups[1].Value) : 12;
			}
		}

		public float lineHeight { get { return Mathf.Round(Size * 1.25f); } }

		float CharWidth { get { return Size * 0.55f; } }

		static string[] Lines(GUIContent content)
		{
			return (content == null || content.text == null ? "" : content.text).Replace("\r", "").Split('\n');
		}

		float ImageWidth(GUIContent content) { return content != null && content.image != null ? content.image.width : 0f; }
		float ImageHeight(GUIContent content) { return content != null && content.image != null ? content.image.height : 0f; }

		public Vector2 CalcSize(GUIContent content)
		{
			float w = 0f;
			string[] lines = Lines(content);
			foreach (string l in lines)
				w = Mathf.Max(w, l.Length * CharWidth);
			float h = (content == null || string.IsNullOrEmpty(content.text)) ? 0f : lines.Length * lineHeight;
			if (imagePosition == ImagePosition.ImageOnly || string.IsNullOrEmpty(content == null ? null : content.text))
			{
				w = Mathf.Max(w, ImageWidth(content));
				h = Mathf.Max(h, ImageHeight(content));
			}
			else
			{
				w += ImageWidth(content);
				h = Mathf.Max(h, ImageHeight(content));
			}
			if (h == 0f)
				h = lineHeight;
			w = fixedWidth > 0f ? fixedWidth : w + padding.left + padding.right;
			h = fixedHeight > 0f ? fixedHeight : h + padding.top + padding.bottom;
			return new Vector2(Mathf.Ceil(w), Mathf.Ceil(h));
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0f)
				return fixedHeight;
			float inner = width - padding.left - padding.right;
			int n = 0;
			foreach (string l in Lines(content))
				n += wordWrap && inner > 0f ? WrappedLines(l, inner) : 1;
			return Mathf.Max(n * lineHeight, ImageHeight(content)) + padding.top + padding.bottom;
		}

		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			maxWidth = CalcSize(content).x;
			float longest = 0f;
			foreach (string l in Lines(content))
				foreach (string word in l.Split(' '))
					longest = Mathf.Max(longest, word.Length * CharWidth);
			minWidth = wordWrap ? Mathf.Ceil(longest) + padding.left + padding.right : maxWidth;
		}

		int WrappedLines(string line, float width)
		{
			int perLine = Math.Max(1, (int)(width / CharWidth)), lines = 1, used = 0;
			foreach (string word in line.Split(' '))
			{
				int len = word.Length;
				if (used > 0 && used + 1 + len > perLine)
				{
					lines++;
					used = 0;
				}
				if (used > 0)
					used++;
				used += len;
				while (used > perLine)
				{
					lines++;
					used -= perLine;
				}
			}
			return lines;
		}

		public override string ToString() { return "GUIStyle '" + name + "'"; }
	}

	public sealed class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		public GUISkin()
		{
			name = "BuiltinSkin";
			foreach (string s in new string[] { "box", "button", "toggle", "label", "textField", "textArea", "window", "horizontalSlider", "horizontalSliderThumb",
				"verticalSlider", "verticalSliderThumb", "horizontalScrollbar", "horizontalScrollbarThumb", "verticalScrollbar", "verticalScrollbarThumb", "scrollView" })
			{
				GUIStyle st = new GUIStyle();
				st.name = s;
				st.normal.textColor = Color.white;
				styles[s] = st;
			}
			foreach (string s in new string[] { "box", "button", "toggle", "textField", "textArea", "window" })
				styles[s].padding = new RectOffset(6, 6, 3, 3);
			styles["button"].alignment = TextAnchor.MiddleCenter;
			styles["box"].alignment = TextAnchor.UpperCenter;
			styles["window"].alignment = TextAnchor.UpperCenter;
			styles["window"].padding = new RectOffset(8, 8, 20, 8);
			styles["label"].wordWrap = true;
			styles["textArea"].wordWrap = true;
			styles["horizontalScrollbar"].fixedHeight = 15f;
			styles["verticalScrollbar"].fixedWidth = 15f;
		}

		public Font font { get; set; }
		public GUIStyle box { get { return styles["box"]; } set { styles["box"] = value; } }
		public GUIStyle button { get { return styles["button"]; } set { styles["button"] = value; } }
		public GUIStyle toggle { get { return styles["toggle"]; } set { styles["toggle"] = value; } }
		public GUIStyle label { get { return styles["label"]; } set { styles["label"] = value; } }
		public GUIStyle textField { get { return styles["textField"]; } set { styles["textField"] = value; } }
		public GUIStyle textArea { get { return styles["textArea"]; } set { styles["textArea"] = value; } }
		public GUIStyle window { get { return styles["window"]; } set { styles["window"] = value; } }
		public GUIStyle horizontalSlider { get { return styles["horizontalSlider"]; } set { styles["horizontalSlider"] = value; } }
		public GUIStyle verticalSlider { get { return styles["verticalSlider"]; } set { styles["verticalSlider"] = value; } }
		public GUIStyle horizontalScrollbar { get { return styles["horizontalScrollbar"]; } set { styles["horizontalScrollbar"] = value; } }
		public GUIStyle verticalScrollbar { get { return styles["verticalScrollbar"]; } set { styles["verticalScrollbar"] = value; } }

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle st;
			if (styleName != null && styles.TryGetValue(styleName, out st))
				return st;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}
}
