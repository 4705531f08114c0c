/*
 * A GUI element that shows a thumbnail image inside a background box, with a title button below it
 * and a tooltip. GetSizeThatFits reports a preferred size, either for a given width or from the
 * thumbnail's natural size. Layout divides bounds into background, thumbnail and button
 * rectangles, keeping the image's aspect ratio. PassOnGUI draws the three parts and switches
 * button style and cursor by hover state. A static constructor loads one background texture shared
 * by all instances.
 */
using UnityEngine;

public class TitledThumbnail : SVGUIElement {

	protected static readonly Texture2D background;

	protected string title;
	protected Texture2D thumbnail;
	protected string toolTip;

	protected float thumbnailPaddingPercent;

	protected GUIStyle thumbnailBoxStyle;
	protected Font originalFont;
	protected GUIStyle buttonNormalStyle = new GUIStyle();
	protected GUIStyle buttonHoverStyle;
	protected Rect buttonRect = new Rect( 0, 0, 0, 0 );
	protected Rect thumbnailRect = new Rect( 0, 0, 0, 0 );
	protected Rect backgroundRect = new Rect( 0, 0, 0, 0 );
	protected GUIStyle backgroundBoxStyle = new GUIStyle();

	public TitledThumbnail( string _title, string pathToThumbnail, string _toolTip ) {
		title = _title;
		thumbnail = (Texture2D)ResourceLoader.Instance.Get( pathToThumbnail );
		toolTip = _toolTip;
		buttonNormalStyle.clipping = TextClipping.Overflow;
		buttonNormalStyle.alignment = TextAnchor.MiddleCenter;
		buttonNormalStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButton" );
		originalFont = (Font)Resources.Load( "Fonts/DIN 18" );
		buttonNormalStyle.font = originalFont;
		buttonNormalStyle.normal.textColor = new Color( 0.698f, 0.698f, 0.698f, 1.0f );
		// The hover style copies the normal style and changes only its background and text color,
		// so font and alignment stay in sync.
		buttonHoverStyle = new GUIStyle( buttonNormalStyle );
		buttonHoverStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get( "gui/MainMenu/MMBottomButtonOver" );
		buttonHoverStyle.normal.textColor = Color.white;
		backgroundBoxStyle.normal.background = background;
		thumbnailBoxStyle = new GUIStyle( backgroundBoxStyle );
		thumbnailBoxStyle.normal.background = thumbnail;
	}

	static TitledThumbnail() {
		background = (Texture2D)ResourceLoader.Instance.Get( "thumbs/element_bg" );
	}

	public override Vector2 GetSizeThatFits(Vector2 size) {
		Vector2 fitSize = new Vector2( 0, 0 );
		// With a width given, height is the title height doubled plus the thumbnail scaled to the
		// width minus margins. Example: width 200, padding 0.1, 160x90 image: margin 20, image
		// height 160 / 1.78 = 90, plus 40, giving 130 plus the title.
		if( size.x > 0 ) {
			size.y = 0;
			fitSize.x = size.x;
			
			int originalSize;
			buttonNormalStyle.font = originalFont;
			Vector2 titleSize = Calc.CalcSize(buttonNormalStyle, title, size, 18, out originalSize);
			titleSize.y *= 2;
			
			fitSize.y += titleSize.y;
			
			Vector2 thumbnailSize = new Vector2( thumbnail.width, thumbnail.height );
			
			float ratio = thumbnailSize.x / thumbnailSize.y;
			
			float thumbMargin = size.x * thumbnailPaddingPercent;
			fitSize.y += ((size.x - (thumbMargin * 2))/ratio) + thumbMargin * 2;
		}
		else {
		
			// With no width, the natural size is used: the image plus padding on each side, at
			// least as wide as the title, with the title height doubled below it.
			Vector2 thumbnailSize = new Vector2( thumbnail.width, thumbnail.height );
		
			float padding = Mathf.Min( thumbnailSize.x, thumbnailSize.y ) * thumbnailPaddingPercent;
		
			Vector2 thumbnailRectSize = new Vector2( thumbnailSize.x + padding * 2, thumbnailSize.y + padding * 2 );
			
			Vector2 titleSize = buttonNormalStyle.CalcSize( new GUIContent( title ) );
			titleSize.y *= 2;
			
			fitSize.x = Mathf.Max( titleSize.x, thumbnailRectSize.x );
			fitSize.y = thumbnailRectSize.y + titleSize.y;
			
		}
		return fitSize;
	}
	
	protected override void Layout() {
		Vector2 thumbnailSize = new Vector2( thumbnail.width, thumbnail.height );
		
		int unusedFontSize;
		buttonNormalStyle.font = originalFont;
		buttonHoverStyle.font = buttonNormalStyle.font;
		Vector2 titleSize = Calc.CalcSize( buttonNormalStyle, title, new Vector2(bounds.width,bounds.height), 18, out unusedFontSize );
		buttonHoverStyle.font = buttonNormalStyle.font;
		
		// The title height is taken from the bottom of bounds; the background fills the rest.
		backgroundRect = bounds;
		backgroundRect.height -= titleSize.y;
		
		buttonRect = bounds;
		buttonRect.y += backgroundRect.height;
		buttonRect.height = titleSize.y;
		
		// Padding is a fraction of the background's shorter side here, while GetSizeThatFits with
		// a width scales it by that width.
		float padding = Mathf.Min( backgroundRect.width, backgroundRect.height ) * thumbnailPaddingPercent;
		
		float ratio = thumbnailSize.x / thumbnailSize.y;
		thumbnailRect.x = backgroundRect.x + padding;
		thumbnailRect.y = backgroundRect.y + padding;
		thumbnailRect.width = backgroundRect.width - padding * 2;
		thumbnailRect.height = backgroundRect.height - padding * 2;
		
		float thumbRatio = thumbnailRect.width / thumbnailRect.height;
		bool centeringNeeded = true;
		// The image is fitted inside the padded area at its own aspect ratio. Example: bounds
		// 200x200 with a 20-tall title leaves 200x180. Padding 18 gives a 164x144 area. A 160x90
		// image (ratio 1.78 > 1.14) becomes 164x92.25. The background then shrinks to 128.25, and
		// the button takes the remaining 71.75 below it.
		if( thumbRatio > ratio ) {
			thumbnailRect.width = thumbnailRect.height * ratio;
		}
		else if( thumbRatio < ratio ) {
			thumbnailRect.height = thumbnailRect.width / ratio;
		}
		else {
			centeringNeeded = false;
		}
		if( centeringNeeded ) {
			backgroundRect.height = thumbnailRect.height + padding * 2;
			buttonRect.height = bounds.height - backgroundRect.height;
			buttonRect.y = backgroundRect.y + backgroundRect.height;
			thumbnailRect.x = backgroundRect.x + backgroundRect.width/2 - thumbnailRect.width/2;
			thumbnailRect.y = backgroundRect.y + backgroundRect.height/2 - thumbnailRect.height/2;
		}
	}
	
	protected override void PassOnGUI() {
		GUIStyle buttonStyle = buttonNormalStyle;	
		// Hover or active with GUI enabled shows the hand cursor and hover style. Leaving, or
		// hovering while disabled, restores the default cursor.
		if( GUI.enabled && (state == State.Hover || state == State.Active) )
		{
			Cursor.Instance.CurrentType = Cursor.TypeEnum.Hand;
			buttonStyle = buttonHoverStyle;
		}
		else
		{
			if( state == State.Leave || (!GUI.enabled && state == State.Hover  && Cursor.Instance.CurrentType != Cursor.TypeEnum.Default) )
			{
				Cursor.Instance.CurrentType = Cursor.TypeEnum.Default;
			}
		}
		GUI.Box( backgroundRect, string.Empty, backgroundBoxStyle );
		GUI.Box( thumbnailRect, string.Empty, thumbnailBoxStyle );
		GUI.Button( buttonRect, title, buttonStyle );
		// The tooltip is set on every GUI pass this element draws.
		GUI.tooltip = toolTip;
	}

	protected override void PassOnPostRender() { }

	public float ThumbnailPaddingPercent {
		get {
			return thumbnailPaddingPercent;
		}
		set {
			thumbnailPaddingPercent = value;
			// Re-runs Layout so the rectangles reflect the new padding at once.
			Layout();
		}
	}

	/// <summary>
	/// The title button's rectangle as computed by the last Layout.
	/// </summary>
	public Rect TitleRect {
		get {
			return buttonRect;
		}
	}
}
