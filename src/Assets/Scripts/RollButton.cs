/*
 * Draws an immediate-mode GUI button whose label sits beside a small caret icon, with both
 * changing look when the mouse is over the button. Init first picks a caret provider singleton by
 * button type and copies its textures, size and style. It then builds a GUIStyle whose
 * backgrounds, font and text colour also depend on the type. Callers set rect, call Build to place
 * the caret and pad the text, then call GUIButton or GUIButtonAsBox on each GUI pass.
 */
using UnityEngine;

public class RollButton
{
	public Rect rect;
	/// <summary>
	/// Used only by Over when it tests the mouse, not when drawing; Init resets it to zero.
	/// </summary>
	public Vector2 offset;
	public Texture2D texture;
	public Texture2D textureOver;
	/// <summary>
	/// Computed from rect by Build, so it goes stale if rect changes without another Build.
	/// </summary>
	public Rect caretRect;
	public string text;
	private GUIStyle style;
	public bool active;
	private Texture2D caret;
	private Texture2D caretOver;
	private Texture2D caretLeft;
	private Texture2D caretLeftOver;
	private Vector2 caretSize;
	private GUIStyle caretStyle;
	private Caret bCaret;
	private bool showCaretLeft;
	/// <summary>
	/// Init sets this to false only for the NoHighlight types, and then GUIButton never draws the
	/// caret's over texture.
	/// </summary>
	private bool rolloverChangesBackground = true;
	private bool over;
	private bool showCaret = true;

	public enum Type
	{
		Default,
		DefaultSmall,
		DefaultLarge,
		MMLeft,
		UserName,
		UserNameNoHighlight,
		UserNameSmall,
		UserNameSmallNoHighlight,
		History,
		Start,
		StartSmall,
		Pause,
		PauseSmall,
		Stop,
		StopSmall
	}

	/// <summary>
	/// Leaves style and bCaret unset, so Init must run before any member that uses them.
	/// </summary>
	public RollButton()
	{
	}

	public RollButton( Type buttonType, string _text )
	{
		Init( buttonType, _text );
	}

	public void Init( Type buttonType, string _text )
	{
		text = _text;
		rolloverChangesBackground = true;
		// Every member of Type picks a provider here, so bCaret is set before the texture calls
		// below for any defined value.
		switch ( buttonType )
		{
			case Type.UserNameNoHighlight:
			case Type.UserNameSmallNoHighlight:
				bCaret = Caret.instance;
				rolloverChangesBackground = false;
				break;
			case Type.Default:
			case Type.DefaultSmall:
			case Type.DefaultLarge:
			case Type.MMLeft:
			case Type.UserName:
			case Type.UserNameSmall:
			case Type.History:
				bCaret = Caret.instance;
				break;
			case Type.Start:
			case Type.StartSmall:
				bCaret = PlayCaret.instance;
				break;
			case Type.Pause:
			case Type.PauseSmall:
				bCaret = PauseCaret.instance;
				break;
			case Type.Stop:
			case Type.StopSmall:
				bCaret = StopCaret.instance;
				break;
		}
		// The provider's textures and size are copied once, so later changes to the provider are
		// not seen by this button.
		caret = bCaret.GetTexture();
		caretOver = bCaret.GetTextureOver();
		caretSize = bCaret.GetCaretSize();
		caretStyle = bCaret.GetStyle();
		// A fresh style is made on each Init; hover text is always white, while the normal colour
		// is chosen per type below.
		style = new GUIStyle();
		style.clipping = TextClipping.Overflow;
		style.hover.textColor = new Color(1f, 1f, 1f, 1f);
		style.alignment = TextAnchor.MiddleLeft;
		offset = new Vector2( 0, 0 );
		active = true;
		over = false;
		switch ( buttonType )
		{
			case RollButton.Type.Default:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButtonOver" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 15" ) as Font;
				style.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1f );
				break;
			case Type.DefaultSmall:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButtonOver" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 12" ) as Font;
				style.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1f );
				break;
			case Type.DefaultLarge:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButtonOver" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 15" ) as Font;
				style.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1f );
				break;
			case Type.UserName:
				// UserName adds a hover background and then jumps to share the UserButton setup.
				// The NoHighlight variants never assign textureOver, so their hover background is
				// whatever the field already held, which is null on a new object.
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButtonOver" ) as Texture2D;
				goto case Type.UserNameNoHighlight;
			case Type.UserNameNoHighlight:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/UserButton" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 16" ) as Font;
				style.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1f );
				break;
			case Type.UserNameSmall:
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButtonOver" ) as Texture2D;
				goto case Type.UserNameSmallNoHighlight;
			case Type.UserNameSmallNoHighlight:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/UserButton" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 12" ) as Font;
				style.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1f );
				break;
			case Type.MMLeft:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMLeftButton" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMLeftButtonOver" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 13" ) as Font;
				style.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1f );
				break;
			case Type.History:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMLabelHistory" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMLabelHistory" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 15" ) as Font;
				style.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1f );
				break;
			// These types use the same texture for both states, so the background does not change
			// on hover, though the caret still does.
			case RollButton.Type.Start:
			case RollButton.Type.Pause:
			case RollButton.Type.Stop:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 15" ) as Font;
				style.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1f );
				break;
			case RollButton.Type.StartSmall:
			case RollButton.Type.PauseSmall:
			case RollButton.Type.StopSmall:
				texture = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				textureOver = ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" ) as Texture2D;
				style.font = Resources.Load( "Fonts/DIN 12" ) as Font;
				style.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1f );
				break;
		}
		style.normal.background = texture;
		style.hover.background = textureOver;
	}

	/// <summary>
	/// Replaces the backgrounds that Init chose. Passing false for doShowCaret stops both draw
	/// methods from drawing the caret.
	/// </summary>
	public void SetImages( string textureFileNotOver, string textureFileOver, bool doShowCaret )
	{
		texture = ResourceLoader.Instance.Get( textureFileNotOver ) as Texture2D;
		textureOver = ResourceLoader.Instance.Get( textureFileOver ) as Texture2D;
		style.normal.background = texture;
		style.hover.background = textureOver;
		showCaret = doShowCaret;
	}

	public Color TextColor
	{
		get
		{
			return style.normal.textColor;
		}
		set
		{
			style.normal.textColor = value;
		}
	}

	public float GetSourceTextureRatio()
	{
		// Width over height of the normal background; a 200 by 50 texture gives 4, which lets a
		// caller size rect to keep that shape.
		return (float)texture.width / (float)texture.height;
	}

	public void Build()
	{
		// Centres the caret vertically: a rect 40 high with a 16 high caret puts it at rect.y +
		// 12. The horizontal place comes from the provider, given the button width.
		caretRect = new Rect( rect.x + bCaret.GetCaretLeft( rect.width ), rect.y + ( rect.height - caretSize.y ) / 2, caretSize.x, caretSize.y );
		// text should have fixed padding from caret
		style.padding.left = (int)bCaret.GetTextLeft( rect.width );
	}

	/* adding this non-mutating method so that it can be clear how to get at the 
	 * style without creating a side effect. */
	public GUIStyle Style {
		get {
			return style;
		}
	}

	/// <summary>
	/// Returns true only for the event in which GUI.Button reports a click; an inactive button
	/// draws nothing and returns false. The caret is drawn after the button so it lies on top.
	/// </summary>
	public bool GUIButton()
	{
		bool pushed = false;
		if ( active )
		{
			if ( GUI.Button( rect, text, style ) )
			{
				pushed = true;
			}
			if ( showCaret )
			{
				if ( rolloverChangesBackground && Over() )
				{
					if ( showCaretLeft )
					{
						GUI.Box( caretRect, caretLeftOver, caretStyle );
					}
					else
					{
						GUI.Box( caretRect, caretOver, caretStyle );
					}
				}
				else
				{
					if ( showCaretLeft )
					{
						GUI.Box( caretRect, caretLeft, caretStyle );
					}
					else
					{
						GUI.Box( caretRect, caret, caretStyle );
					}
				}
			}
		}
		return pushed;
	}

	/// <summary>
	/// Draws the same look with GUI.Box, which takes no clicks, and the caret always uses its plain
	/// textures.
	/// </summary>
	public void GUIButtonAsBox()
	{
		if ( active )
		{
			GUI.Box( rect, text, style );
			if ( showCaret )
			{
				if ( showCaretLeft )
				{
					GUI.Box( caretRect, caretLeft, caretStyle );
				}
				else
				{
					GUI.Box( caretRect, caret, caretStyle );
				}
			}
		}
	}

	public bool Over()
	{
		// When the GUI is disabled the button never counts as hovered, so the caret keeps its
		// plain texture.
		if ( GUI.enabled )
		{
			// For example, rect (10, 10, 100, 30) with offset (5, 0) tests x from 15 to 115.
			Rect over = new Rect( rect.x + offset.x, rect.y + offset.y, rect.width, rect.height );
			bool ret = over.Contains( Event.current.mousePosition );
			return ret;
		}
		else
		{
			return false;
		}
	}

	public void ShowCaretLeft()
	{
		// The left textures are fetched only here, and nothing in this class sets showCaretLeft
		// back to false.
		caretLeft = bCaret.GetTextureLeft();
		caretLeftOver = bCaret.GetTextureLeftOver();
		showCaretLeft = true;
	}

	/* Used when the button changes left/right... for those pesky settings buttons */
	public void SwapCarets()
	{
		// Swaps the plain and over textures of whichever pair is in use, so a second call restores
		// them.
		if ( showCaretLeft )
		{
			Texture2D temp = caretLeft;
			caretLeft = caretLeftOver;
			caretLeftOver = temp;
		}
		else
		{
			Texture2D temp = caret;
			caret = caretOver;
			caretOver = temp;
		}
	}
}
