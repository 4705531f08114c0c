/*
 * Draws a horizontal slider gauge from GUITexture and GUIText components: a background filling
 * hrvRect, a bar centered inside it, a dot that slides along the bar, min/max labels, an average
 * label and two session-time labels. Start loads fonts and calls LayoutAll, which derives every
 * rectangle from hrvRect and then calls DynamicLabelsLayout for the text labels. Fitting the
 * average label's font needs a GUIStyle built from GUI.skin, which exists only inside OnGUI. So
 * the first layout sets layoutLabels, and OnGUI repeats the label layout once. Update eases
 * opacity and moves the dot whenever the value read from ServerData changes.
 */
using UnityEngine;
using Action = System.Action;

public class SliderGraph : MonoBehaviour {

	/// <summary>
	/// Screen-pixel rectangle of the whole gauge; all other rectangles and label offsets are
	/// derived from it, and ApplyOffset rewrites it.
	/// </summary>
	public Rect hrvRect = new Rect( 650, 0, 400, 150 );
	/// <summary>
	/// Bar width as a fraction of hrvRect width; the bar height follows from the bar texture's
	/// aspect ratio.
	/// </summary>
	public float hrvBarPercent = 0.5f;
	/// <summary>
	/// Dot width as a fraction of hrvRect width, not of the bar width.
	/// </summary>
	public float hrvDotPercent = 0.16f;
	
	const int originalHRVAverageFontSize = 32;
	
	public GUITexture hrvBackground;
	public GUITexture hrvBar;
	public GUITexture hrvDot;
	public GUIText hrvMin;
	public GUIText hrvMax;
	public GUIText hrvAverage;
	public GUIText hrvSessionTime;
	public GUIText sessionTimeRemain;
	public float valueMax = 1.0f;
	public float valueMin;
	
	private Rect sliderRect = new Rect( 0, 0, 0, 0 );
	private Rect dotRect = new Rect( 0, 0, 0, 0 );
	private Rect averageRect = new Rect( 0, 0, 0, 0 );
	private Rect sessionTimeRect = new Rect(0, 0, 0, 0);
	private Rect sessionTimeRemRect = new Rect(0, 0, 0, 0);
	/// <summary>
	/// Sentinel that differs from typical readings, so the next Update treats the value as changed
	/// and repositions the dot.
	/// </summary>
	private float lastValue = -0.1f;
	private float currentValue;
	
	private bool paused;
	private float opacity = 1.0f;
	public float targetOpacity = 1.0f;
	public Texture opacityCover;
	public ServerData.LinkProperty linkProp;
	private Rect middleLabelRect;
	private GUIStyle middleLabelStyle = new GUIStyle();
	private string middleLabel;
	private Font originalHRVAverageFont;
	/// <summary>
	/// Starts at the size named in the loaded font path and is overwritten through the out
	/// parameter of Calc.CalcSize.
	/// </summary>
	private int hrvAverageFontSize = originalHRVAverageFontSize;
	private GUIStyle hrvAverageStyle;
	/// <summary>
	/// Set when label layout had to run before OnGUI created hrvAverageStyle; OnGUI then repeats
	/// DynamicLabelsLayout once and clears it.
	/// </summary>
	private bool layoutLabels;

	protected bool visible = true;
	
	// Use this for initialization
	void Start() {
		LayoutAll();
		
		if( hrvAverage != null ) {
			hrvAverage.font = (Font)Resources.Load( "Fonts/DIN " + hrvAverageFontSize );
			originalHRVAverageFont = hrvAverage.font;
			hrvAverage.material.color = new Color( 1, 1, 1, 1 );
		}
		if( hrvSessionTime != null ) {
			hrvSessionTime.font = (Font)Resources.Load("Fonts/DIN 12");
			hrvSessionTime.material.color = new Color(0, 0, 0, 1);
		}
		// sessionTimeRemain is used without a null check here and throughout the class, unlike
		// hrvAverage and hrvSessionTime.
		sessionTimeRemain.font = (Font)Resources.Load("Fonts/DIN 16");
		sessionTimeRemain.material.color = new Color(1, 1, 1, 0.8f);
		
		middleLabelStyle.font = (Font)Resources.Load( "Fonts/DIN 12" );
		middleLabelStyle.normal.textColor = new Color( 1, 1, 1, 1 );
		middleLabelStyle.alignment = TextAnchor.LowerCenter;
		// In the Ease version the middle label shows a word under the bar, and the min/max labels
		// are blanked. Default and PPZ show no middle label.
		switch( ProjectSettings.Instance.ProjectVersion ) {
		case ProjectSettings.Version.Default:
		case ProjectSettings.Version.PPZ:
			middleLabel = string.Empty;
			break;
		case ProjectSettings.Version.Ease:
			middleLabel = "coherence";
			hrvMin.text = string.Empty;
			hrvMax.text = string.Empty;
			break;
		}
	}
	
	public void LayoutAll() {
		hrvBackground.pixelInset = hrvRect;
		
		// Example: a 400x20 bar texture gives ratio 20. With hrvRect 400x150 and percent 0.5, the
		// bar is 200x10 at x = 650 + 100 = 750 and y = 0 + 70 = 70, centered in hrvRect.
		float ratio = ((float)hrvBar.texture.width) / (float)(hrvBar.texture.height);
		float width = hrvBarPercent * hrvRect.width;
		float height = width / ratio;
		
		sliderRect = new Rect(hrvRect.x + (hrvRect.width - width) / 2, hrvRect.y + (hrvRect.height - height) / 2, width, height);
		hrvBar.pixelInset = sliderRect;
		
		float dotRatio = ((float)hrvDot.texture.width) / (float)(hrvDot.texture.height);
		float dotWidth = hrvDotPercent * hrvRect.width;
		float dotHeight = dotWidth / dotRatio;
		
		// The dot starts at the bar's left edge and is vertically centered on it; Update later
		// sets only its x.
		dotRect = new Rect(sliderRect.x, sliderRect.y + sliderRect.height/2 - dotHeight/2, dotWidth, dotHeight);
		hrvDot.pixelInset = dotRect;
		hrvMin.alignment = TextAlignment.Left;
		hrvMax.alignment = TextAlignment.Right;
		hrvMin.anchor = TextAnchor.LowerLeft;
		hrvMax.anchor = TextAnchor.LowerRight;
		
		hrvMin.material.color = new Color( 1, 1, 1, 1 );
		hrvMax.material.color = new Color( 1, 1, 1, 1 );
		
		// Labels sit 30% of the bar height above the bar's top edge.
		float space = sliderRect.height * 0.3f;
		
		hrvMin.pixelOffset = new Vector2( sliderRect.x, sliderRect.y + sliderRect.height + space );
		hrvMax.pixelOffset = new Vector2( sliderRect.x + sliderRect.width, sliderRect.y + sliderRect.height + space );
		
		Vector2 middleLabelSize = middleLabelStyle.CalcSize( new GUIContent( middleLabel ) );
		middleLabelRect = new Rect(sliderRect.x + (sliderRect.width / 2) - middleLabelSize.x/2, sliderRect.y + sliderRect.height + space, middleLabelSize.x, middleLabelSize.y );
				
		DynamicLabelsLayout();
		
		// Layout reset the dot to the bar's left edge, so forcing a change here makes the next
		// Update put it back at the current value.
		lastValue = -0.1f;
	}
	
	public void DynamicLabelsLayout() {
		
		if( hrvAverage != null ) {
			hrvAverage.alignment = TextAlignment.Center;
			hrvAverage.anchor = TextAnchor.UpperLeft;
		}
		if( hrvSessionTime != null ) {
			hrvSessionTime.alignment = TextAlignment.Center;
			hrvSessionTime.anchor = TextAnchor.LowerLeft;
		}
		sessionTimeRemain.alignment = TextAlignment.Center;
		sessionTimeRemain.anchor = TextAnchor.LowerLeft;
		
		if( hrvSessionTime != null ) {
			sessionTimeRect = hrvSessionTime.GetScreenRect();
		}
		sessionTimeRemRect = sessionTimeRemain.GetScreenRect();
		
		// Resets the style to the original font before each call, so every fit starts from the
		// same font rather than from the previous result. The max size is unbounded in width and
		// 35% of the gauge height; whatever font the style holds afterwards is copied to the label
		// with its material.
		if( hrvAverageStyle != null ) {
			hrvAverageStyle.font = originalHRVAverageFont;
			Calc.CalcSize( hrvAverageStyle, hrvAverage.text, new Vector2( float.MaxValue, hrvRect.height * 0.35f ), originalHRVAverageFontSize, out hrvAverageFontSize );
			hrvAverage.font = hrvAverageStyle.font;
			hrvAverage.material = hrvAverage.font.material;
		}
		else if( hrvAverage != null ) {
			layoutLabels = true;
		}
		
		if( hrvAverage != null ) {
			averageRect = hrvAverage.GetScreenRect();
			// The average label is centered horizontally using its measured width and placed at
			// 40% of the gauge height. The session time goes at 5% and the remaining-time label at
			// 80%.
			hrvAverage.pixelOffset = new Vector2( hrvRect.x + ( hrvRect.width - averageRect.width ) / 2, hrvRect.y + hrvRect.height * 0.4f );
		}
		if( hrvSessionTime != null ) {
			hrvSessionTime.pixelOffset = new Vector2(hrvRect.x + (hrvRect.width - sessionTimeRect.width) / 2, hrvRect.y + hrvRect.height * 0.05f);
		}
		sessionTimeRemain.pixelOffset = new Vector2(hrvRect.x + (hrvRect.width - sessionTimeRemRect.width) / 2, hrvRect.y + hrvRect.height * 0.8f);
	}
	
	
	// Update is called once per frame
	void Update(){
		if( opacity != targetOpacity ) {
			// Calc.TargetOpacity moves opacity toward targetOpacity over successive frames. It
			// runs even while paused, so fades continue.
			opacity = Calc.TargetOpacity( opacity, targetOpacity );
		}
		if (!paused) {
			currentValue = ServerData.GetRangedProp(linkProp);
			// Only a change in the read value moves the dot, so an unchanged reading costs one
			// property read per frame.
			if( lastValue == currentValue ) {
				return; // nothing to do
			}
			lastValue = currentValue;
			// update visuals
			float pct = Mathf.Clamp01( (currentValue - valueMin) / (valueMax - valueMin) );
			
			dotRect.x = sliderRect.x + (sliderRect.width * pct) - (dotRect.width/2);
			hrvDot.pixelInset = dotRect;
		}
	}
	
	public void Pause() {
		paused = true;
	}
	
	public void Resume() {
		paused = false;
	}
	
	public bool IsPaused {
		get { return paused; }
		private set {}
	}
	
	private void OnGUI() {
		// GUI.skin can only be read inside OnGUI, so the average label's style is created here on
		// the first GUI pass.
		if( hrvAverageStyle == null && hrvAverage != null ) {
			hrvAverageStyle = new GUIStyle( GUI.skin.label );
			hrvAverageStyle.font = originalHRVAverageFont;
		}
		if( layoutLabels ) {
			layoutLabels = false;
			DynamicLabelsLayout();
		}
		if( this.Visible ) {
			GUI.Label( Calc.RectToGUI( middleLabelRect ), middleLabel, middleLabelStyle );
			
			// The cover is drawn over the gauge with alpha 1 - opacity. Example: opacity 0.25
			// draws the cover at alpha 0.75, hiding most of the gauge.
			if( opacity != 1.0f ) {
				GUI.color = new Color( 1, 1, 1, 1 - opacity );
				GUI.DrawTexture( Calc.RectToGUI( hrvRect ), opacityCover );
			}
		}
	}
	
	public bool Visible {
		get {
			return visible;
		}
		set {
			// Components are toggled only on a real change of visibility; assigning the current
			// value just stores it. The middle label and cover are drawn by OnGUI and follow
			// visible directly.
			if( !visible && value ) {
				hrvBackground.enabled = true;
				hrvBar.enabled = true;
				hrvDot.enabled = true;
				hrvMin.enabled = true;
				hrvMax.enabled = true;
				if( hrvAverage != null ) {
					hrvAverage.enabled = true;
				}
				if( hrvSessionTime != null ) {
					hrvSessionTime.enabled = true;
				}
				sessionTimeRemain.enabled = true;
			}
			else if( visible && !value ) {
				hrvBackground.enabled = false;
				hrvBar.enabled = false;
				hrvMin.enabled = false;
				hrvMax.enabled = false;
				hrvDot.enabled = false;
				if( hrvAverage != null ) {
					hrvAverage.enabled = false;
				}
				if( hrvSessionTime != null ) {
					hrvSessionTime.enabled = false;
				}
				sessionTimeRemain.enabled = false;
			}
			visible = value;
		}
	}
	
	/// <summary>
	/// Shifts every component by offset from its current placement. It also writes the results back
	/// into hrvRect, sliderRect and dotRect, so Update and later layouts work from the moved
	/// positions.
	/// </summary>
	public void ApplyOffset( Vector2 offset ) {
		Rect rect = hrvBackground.pixelInset;
		rect.x += offset.x;
		rect.y += offset.y;
		hrvRect = rect;
		hrvBackground.pixelInset = rect;
		
		rect = hrvBar.pixelInset;
		rect.x += offset.x;
		rect.y += offset.y;
		sliderRect = rect;
		hrvBar.pixelInset = rect;
		
		rect = hrvDot.pixelInset;
		rect.x += offset.x;
		rect.y += offset.y;
		dotRect = rect;
		hrvDot.pixelInset = rect;
		
		Vector2 pos = hrvMin.pixelOffset;
		pos.x += offset.x;
		pos.y += offset.y;
		hrvMin.pixelOffset = pos;
		
		pos = hrvMax.pixelOffset;
		pos.x += offset.x;
		pos.y += offset.y;
		hrvMax.pixelOffset = pos;
		
		if( hrvAverage != null ) {
			pos = hrvAverage.pixelOffset;
			pos.x += offset.x;
			pos.y += offset.y;
			hrvAverage.pixelOffset = pos;
		}
		if( hrvSessionTime != null ) {
			pos = hrvSessionTime.pixelOffset;
			pos.x += offset.x;
			pos.y += offset.y;
			hrvSessionTime.pixelOffset = pos;
		}
		pos = sessionTimeRemain.pixelOffset;
		pos.x += offset.x;
		pos.y += offset.y;
		sessionTimeRemain.pixelOffset = pos;
	}
}
