/*
 * Draws a Unity GUI button for the SVGUI element tree, with an optional icon at its left edge.
 * Setting the title, icon or font size marks the element for layout. Layout then sizes the bounds
 * and pushes the label right so the text clears the icon. The Background setter swaps text colours
 * and background textures fetched through ResourceLoader. PassOnGUI draws the button first and the
 * icon over it.
 */
using UnityEngine;

public partial class PushButton : SVGUIElement
{
	public PushButton()
	{
		this.style.clipping = UnityEngine.TextClipping.Overflow;
		this.style.alignment = UnityEngine.TextAnchor.MiddleLeft;
		// The font asset is chosen by size, so the default of 16 loads "Fonts/DIN 16".
		this.style.font = (UnityEngine.Font)UnityEngine.Resources.Load("Fonts/DIN " + this.fontSize.ToString());
		this.originalFont = this.style.font;
		this.layoutChangesBounds = true;
		// backgroundType starts as Blue, so assigning Black here counts as a change and makes the
		// setter load the colours and textures.
		this.Background = PushButton.BackgroundType.Black;
	}

	public virtual UnityEngine.Texture Icon
	{
		get
		{
			return this.currentIcon;
		}
		set
		{
			this.currentIcon = value;
			this.needsLayout = true;
		}
	}

	public virtual UnityEngine.Texture IconHover
	{
		get
		{
			return this.currentIconHover;
		}
		set
		{
			this.currentIconHover = value;
			this.needsLayout = true;
		}
	}

	/// <summary>
	/// Measures without disturbing the laid-out state. The font and left padding are saved and
	/// restored around InternalGetSizeThatFits, and the icon size and gap it reports are dropped.
	/// </summary>
	public override UnityEngine.Vector2 GetSizeThatFits(UnityEngine.Vector2 size)
	{
		UnityEngine.Font font = this.style.font;
		int left = this.style.padding.left;
		float iconGap;
		UnityEngine.Vector2 iconSize;
		UnityEngine.Vector2 result = this.InternalGetSizeThatFits(size, out iconSize, out iconGap);
		this.style.font = font;
		this.style.padding.left = left;
		return result;
	}

	protected override void PassOnGUI()
	{
		UnityEngine.GUI.Button(this.bounds, this.title, this.style);
		// The hover icon is used only in the Hover state and only when one is set; otherwise the
		// normal icon is drawn, and nothing is drawn if that is null.
		UnityEngine.Texture texture = (this.state != SVGUIElement.State.Hover || this.currentIconHover == null) ? this.currentIcon : this.currentIconHover;
		if (texture != null)
		{
			UnityEngine.GUI.DrawTexture(this.iconRect, texture);
		}
	}

	public virtual string Title
	{
		get
		{
			return this.title;
		}
		set
		{
			if (this.title != value)
			{
				this.title = value;
				this.needsLayout = true;
			}
		}
	}

	public int FontSize
	{
		get
		{
			// Reading the size first settles any pending layout.
			if (this.needsLayout)
			{
				this.Layout();
				this.needsLayout = false;
			}
			return this.fontSize;
		}
		set
		{
			if (this.fontSize != value)
			{
				this.fontSize = value;
				this.style.font = (UnityEngine.Font)UnityEngine.Resources.Load("Fonts/DIN " + this.fontSize.ToString());
				this.originalFont = this.style.font;
				this.needsLayout = true;
			}
		}
	}

	protected override void Layout()
	{
		// Bounds keep the frame's size but sit at the origin.
		this.bounds = this.frame;
		this.bounds.x = 0f;
		this.bounds.y = 0f;
		float iconGap;
		UnityEngine.Vector2 iconSize;
		UnityEngine.Vector2 size = this.InternalGetSizeThatFits(new UnityEngine.Vector2(this.bounds.width, this.bounds.height), out iconSize, out iconGap);
		this.iconRect.width = iconSize.x;
		this.iconRect.height = iconSize.y;
		this.bounds.width = size.x;
		this.bounds.height = size.y;
		this.iconRect.x = this.bounds.x;
		// A positive gap is split: one third goes left of the icon and two thirds between icon and
		// text. For an icon 24 wide and a gap of 9, the icon starts at x 3 and the left padding
		// becomes 30.
		this.style.padding.left = (int)this.iconRect.width;
		if (iconGap > 0f)
		{
			this.iconRect.x = this.iconRect.x + iconGap / 3f;
			this.style.padding.left += (int)(2f * iconGap / 3f);
		}
		// Centers the icon vertically; a 40-high button with a 24-high icon puts it at y 8.
		this.iconRect.y = this.bounds.y + this.bounds.height / 2f - this.iconRect.height / 2f;
	}

	public UnityEngine.Vector2 Position
	{
		get
		{
			return new UnityEngine.Vector2(this.frame.x, this.frame.y);
		}
		set
		{
			// Only the frame origin moves and no layout is flagged, since Layout reads just the
			// frame's size.
			this.frame.x = value.x;
			this.frame.y = value.y;
		}
	}

	public PushButton.BackgroundType Background
	{
		get
		{
			return this.backgroundType;
		}
		set
		{
			// Assigning the current type does nothing. Both types share the hover background and
			// white hover text; they differ only in normal text colour and normal background.
			if (value != this.backgroundType)
			{
				this.backgroundType = value;
				if (this.backgroundType == PushButton.BackgroundType.Black)
				{
					this.style.normal.textColor = new UnityEngine.Color(0.698f, 0.698f, 0.698f, 1f);
					this.style.hover.textColor = UnityEngine.Color.white;
					this.normalBackground = (UnityEngine.Texture2D)ResourceLoader.Instance.Get("gui/MainMenu/MMBottomButton");
					this.style.normal.background = this.normalBackground;
					this.selectedBackground = (UnityEngine.Texture2D)ResourceLoader.Instance.Get("gui/MainMenu/MMBottomButtonOver");
					this.style.hover.background = this.selectedBackground;
				}
				else if (this.backgroundType == PushButton.BackgroundType.Blue)
				{
					this.style.hover.textColor = UnityEngine.Color.white;
					this.style.normal.textColor = new UnityEngine.Color(0.247f, 0.247f, 0.247f, 1f);
					this.normalBackground = (UnityEngine.Texture2D)ResourceLoader.Instance.Get("gui/MainMenu/UserButton");
					this.style.normal.background = this.normalBackground;
					this.selectedBackground = (UnityEngine.Texture2D)ResourceLoader.Instance.Get("gui/MainMenu/MMBottomButtonOver");
					this.style.hover.background = this.selectedBackground;
				}
			}
		}
	}

	protected UnityEngine.Font originalFont;

	protected UnityEngine.Texture currentIcon;

	protected UnityEngine.Texture2D normalBackground;

	protected UnityEngine.Texture2D selectedBackground;

	protected UnityEngine.Texture currentIconHover;

	protected static readonly int originalFontSize = 16;

	protected int fontSize = PushButton.originalFontSize;

	protected UnityEngine.GUIStyle style = new UnityEngine.GUIStyle();

	protected string title = string.Empty;

	protected UnityEngine.Rect iconRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);

	protected PushButton.BackgroundType backgroundType = PushButton.BackgroundType.Blue;

	public enum BackgroundType
	{
		Black,
		Blue
	}
}
