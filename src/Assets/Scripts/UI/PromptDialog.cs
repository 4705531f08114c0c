/*
 * Shows a centered, draggable Unity GUI window with a wrapped message and a vertical stack of
 * equal-size buttons, each tied to a caller-supplied ID. AddButton grows the shared button size to
 * fit the widest label. Layout sizes the text area and buttons against each other and the screen.
 * Render draws the window and returns the last pressed button's ID, so callers poll it every GUI
 * pass. Layout reruns when a setter marks it needed or the screen size changes.
 */
using System;
using UnityEngine;

public class PromptDialog
{
	public PromptDialog()
	{
		this.textStyle.clipping = UnityEngine.TextClipping.Overflow;
		this.textStyle.font = (UnityEngine.Font)UnityEngine.Resources.Load("Fonts/DIN " + this.textFontSize.ToString());
		this.textStyle.normal.textColor = new UnityEngine.Color(0.247f, 0.247f, 0.247f, 1f);
		this.textStyle.alignment = UnityEngine.TextAnchor.MiddleLeft;
		this.textStyle.wordWrap = true;
	}

	public UnityEngine.Color TextColor
	{
		get
		{
			return this.textStyle.normal.textColor;
		}
		set
		{
			this.textStyle.normal.textColor = value;
		}
	}

	public UnityEngine.Rect Rect
	{
		get
		{
			return this.windowRect;
		}
		set
		{
			this.windowRect = value;
			this.needsLayout = true;
		}
	}

	public virtual bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			// Going from hidden to shown clears the previous answer, so Render returns null until
			// a button is pressed during this showing.
			if (!this.visible && value)
			{
				this.lastResult = null;
				this.lastPressedButtonIndex = -1;
			}
			this.visible = value;
		}
	}

	public string Title
	{
		get
		{
			return this.title;
		}
		set
		{
			this.title = value;
			this.needsLayout = true;
		}
	}

	public string Text
	{
		get
		{
			return this.text;
		}
		set
		{
			this.text = value;
			this.needsLayout = true;
		}
	}

	public bool Modal
	{
		get
		{
			return this.modal;
		}
		set
		{
			this.modal = value;
		}
	}

	public void AddButton<T>(string title, T id)
	{
		// Both arrays double together when full, so each ID stays at its button's index; eight
		// slots grow to sixteen.
		if (this.actualButtonCount == this.buttons.Length)
		{
			Array.Resize<RollButton>(ref this.buttons, this.buttons.Length * 2);
			Array.Resize<object>(ref this.buttonsIDs, this.buttonsIDs.Length * 2);
		}
		this.buttons[this.actualButtonCount] = new RollButton(RollButton.Type.Default, title);
		this.buttonsIDs[this.actualButtonCount] = id;
		this.buttons[this.actualButtonCount].Build();
		float textWidth = this.buttons[this.actualButtonCount].Style.CalcSize(new UnityEngine.GUIContent(title)).x;
		// Width is the label width plus the caret's text offset plus a 25-pixel margin, and height
		// keeps a 6:1 ratio, so a 180-wide button is 30 high. buttonSize only grows, tracking the
		// widest label.
		float buttonWidth = textWidth + Caret.instance.GetTextLeft(textWidth) + PromptDialog.buttonRightOffset;
		if (buttonWidth > this.buttonSize.x)
		{
			this.buttonSize.x = buttonWidth;
			this.buttonSize.y = buttonWidth / PromptDialog.buttonRatio;
		}
		this.actualButtonCount++;
		this.needsLayout = true;
	}

	public void RemoveAllButtons()
	{
		// Only the count and shared size are reset; later AddButton calls overwrite the old slots.
		this.actualButtonCount = 0;
		this.buttonSize.x = 0f;
		this.buttonSize.y = 0f;
		this.needsLayout = true;
	}

	public virtual object Render()
	{
		if (this.visible)
		{
			if (this.needsLayout || UnityEngine.Screen.width != this.lastScreenWidth || UnityEngine.Screen.height != this.lastScreenHeight)
			{
				this.Layout();
				this.needsLayout = false;
				this.lastScreenWidth = UnityEngine.Screen.width;
				this.lastScreenHeight = UnityEngine.Screen.height;
			}
			// GUI.Window returns the rectangle after any drag this pass, and storing it keeps the
			// moved position until Layout runs again.
			this.windowRect = UnityEngine.GUI.Window(this.windowID, this.windowRect, new UnityEngine.GUI.WindowFunction(this.WindowFunc), this.title, this.windowStyle);
			// This is set after the window is drawn, so when modal is on, controls drawn later in
			// the same pass are disabled.
			UnityEngine.GUI.enabled = !this.modal;
		}
		return this.lastResult;
	}

	public object LastResult
	{
		get
		{
			return this.lastResult;
		}
	}

	protected virtual void Layout()
	{
		float y = PromptDialog.windowTitleHeight;
		// The text area starts at 36% of screen width, which is 360 on a 1000-wide screen; a
		// single line shrinks it to the text's own width.
		this.textRect.width = (float)UnityEngine.Screen.width * PromptDialog.textAreaPercentWidth;
		UnityEngine.Vector2 actualButtonSize = this.buttonSize;
		if (this.text != string.Empty)
		{
			int lineCount;
			UnityEngine.Vector2 textSize = Calc.CalcSize(this.text, this.textStyle, this.textRect.width, out lineCount);
			if (lineCount == 1)
			{
				this.textRect.width = textSize.x;
			}
			// Text and buttons end up the same width. Narrower text widens to the buttons and is
			// re-measured if it wraps, while wider text stretches the buttons and their 6:1
			// height.
			if (this.textRect.width < actualButtonSize.x)
			{
				this.textRect.width = actualButtonSize.x;
				if (lineCount > 1)
				{
					textSize = Calc.CalcSize(this.text, this.textStyle, this.textRect.width, out lineCount);
				}
			}
			else if (this.textRect.width > actualButtonSize.x)
			{
				actualButtonSize.x = this.textRect.width;
				actualButtonSize.y = actualButtonSize.x / PromptDialog.buttonRatio;
			}
			y += PromptDialog.buttonVMargin;
			this.textRect.x = PromptDialog.buttonHMargin;
			this.textRect.y = y;
			this.textRect.height = textSize.y;
			y += textSize.y + PromptDialog.buttonVMargin;
		}
		// With no text and two 30-high buttons, y goes 20 then 25, the buttons sit at 25 and 60, y
		// reaches 95, and the last margin makes the window 100 high.
		y += PromptDialog.buttonVMargin;
		for (int i = 0; i < this.actualButtonCount; i++)
		{
			this.buttons[i].rect.x = PromptDialog.buttonHMargin;
			this.buttons[i].rect.y = y;
			this.buttons[i].rect.width = actualButtonSize.x;
			this.buttons[i].rect.height = actualButtonSize.y;
			y += actualButtonSize.y + PromptDialog.buttonVMargin;
			this.buttons[i].Build();
		}
		y += PromptDialog.buttonVMargin;
		this.windowRect.width = PromptDialog.buttonHMargin * 2f + actualButtonSize.x;
		this.windowRect.height = y;
		// Every layout recenters the window, so a dragged dialog snaps back when its content or
		// the screen size changes.
		this.windowRect.x = ((float)UnityEngine.Screen.width - this.windowRect.width) / 2f;
		this.windowRect.y = ((float)UnityEngine.Screen.height - this.windowRect.height) / 2f;
		this.windowTexture = (UnityEngine.Texture2D)ResourceLoader.Instance.Get("gui/ModifiedSkin/window");
		this.windowStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.GetStyle("window"));
		this.windowStyle.normal.background = this.windowTexture;
		this.windowStyle.normal.background = this.windowTexture;
		this.windowStyle.onNormal.background = this.windowTexture;
		this.windowStyle.onHover.background = this.windowTexture;
		this.windowStyle.font = (UnityEngine.Font)UnityEngine.Resources.Load("Fonts/DIN " + this.titleTextFontSize.ToString());
		this.windowStyle.normal.textColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
		this.windowStyle.onNormal.textColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
		this.windowStyle.onHover.textColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
	}

	protected virtual void OnPostButtonDraw(int buttonIndex)
	{
	}

	protected virtual void OnWindowPreRender()
	{
	}

	protected virtual void OnWindowPostRender()
	{
	}

	protected void WindowFunc(int id)
	{
		this.OnWindowPreRender();
		UnityEngine.GUI.Label(this.textRect, this.text, this.textStyle);
		// Rebuilt each pass; ends as the last button under the pointer, or -1.
		this.hoveredButtonIndex = -1;
		for (int i = 0; i < this.actualButtonCount; i++)
		{
			// A press stores that button's ID, which persists until the dialog is hidden and shown
			// again.
			if (this.buttons[i].GUIButton())
			{
				this.lastResult = this.buttonsIDs[i];
				this.lastPressedButtonIndex = i;
			}
			if (this.buttons[i].Over())
			{
				this.hoveredButtonIndex = i;
			}
			this.OnPostButtonDraw(i);
		}
		this.OnWindowPostRender();
		// Only the top 20 pixels, the title strip, work as a drag handle.
		UnityEngine.GUI.DragWindow(new UnityEngine.Rect(0f, 0f, 10000f, 20f));
	}

	protected static readonly float buttonRightOffset = 25f;

	protected static readonly float textAreaPercentWidth = 0.36f;

	protected static readonly float buttonVMargin = 5f;

	protected static readonly float buttonHMargin = 12f;

	protected static readonly float windowTitleHeight = 20f;

	protected static readonly float buttonRatio = 6f;

	protected bool visible;

	protected RollButton[] buttons = new RollButton[8];

	protected object[] buttonsIDs = new object[8];

	protected int actualButtonCount;

	protected string text = string.Empty;

	protected string title = string.Empty;

	protected bool needsLayout = true;

	protected UnityEngine.Rect windowRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);

	protected object lastResult;

	protected UnityEngine.GUIStyle windowStyle;

	protected UnityEngine.GUIStyle textStyle = new UnityEngine.GUIStyle();

	protected int textFontSize = 16;

	protected int titleTextFontSize = 12;

	protected UnityEngine.Rect textRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);

	protected bool modal = true;

	protected UnityEngine.Texture2D windowTexture;

	protected UnityEngine.Vector2 buttonSize = new UnityEngine.Vector2(0f, 0f);

	protected int lastScreenWidth;

	protected int lastScreenHeight;

	/// <summary>
	/// Unity tells windows apart by this ID, so dialogs shown at the same time need different
	/// values.
	/// </summary>
	protected int windowID = 2;

	protected int lastPressedButtonIndex = -1;

	protected int hoveredButtonIndex = -1;
}
