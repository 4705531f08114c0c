/*
 * Lays out and draws a biofeedback screen made of a numbers panel (heart rate and breathing pacer
 * text), a line-graph area and a side slider panel, and keeps them in step with server data.
 * Unity's Awake, Start, Update and OnGUI each forward to a virtual hook (OnWake, OnStart,
 * OnUpdate, OnDrawGUI) that subclasses can override, and Start runs LayoutAll once after OnStart.
 * ShowElement and ShowAllElements only set target opacities, which OnUpdate and the graphs then
 * approach frame by frame. The SessionTime and HRVAverage setters mark layoutFlags that the next
 * OnUpdate applies to the active slider. LayoutAll sets guiNeedsLayout so the next OnDrawGUI
 * reloads fonts.
 */
using System;
using UnityEngine;

public class GraphLayoutBase : MonoBehaviour
{
	/// <summary>
	/// Set by the first OnWake; any later instance removes itself, so static callers reach the
	/// first one created.
	/// </summary>
	public static GraphLayoutBase instance; // singleton-style access
	public GUIStyle Style;

	// public members below
	public GUITexture graphBackground;
	public LineGraphGrid graphGrid;
	public LineGraph graphHR;
	public LineGraph graphPacer;
	public GUITexture numbersBackground;
	public GUIText numbersHRUnitsText;
	public GUIText numbersPacerUnitsText;
	public string FontName = "Arial";
	public SliderGraph hrvSlider;
	public SliderGraph sclSlider;
	/// <summary>
	/// The slider that receives layout, labels, pause/resume and opacity changes; only one slider
	/// is visible at a time.
	/// </summary>
	protected SliderGraph activeSlider = null;

	// guiNeedsLayout is to handle flush font stuff, force a relayout.
	protected bool guiNeedsLayout;

	public LineGraph graphRealPacer;
	public GameObject objectGraphRealPacer;
	/// <summary>
	/// True only when OnStart finds a connected client running the "BR" device, which enables the
	/// measured breathing trace.
	/// </summary>
	private bool bUserRealPacer;

	protected Rect graphRect = new Rect(0f,0f,0f,0f);
	protected Rect numbersRect = new Rect(0f,0f,0f,0f);
	protected Rect numbersHRRect = new Rect(0f,0f,0f,0f);
	protected Rect numbersPacerRect = new Rect(0f,0f,0f,0f);
	public float numbersRightMarginPercent = 0.1f;
	protected string HRText = "60";
	protected string PacerText = "10";
	protected Rect HRTextRect = new Rect(0f,0f,0f,0f);
	protected Rect PacerTextRect = new Rect(0f,0f,0f,0f);
	protected GUIStyle numbersStyle = new GUIStyle();
	protected Rect hrvRect = new Rect(0f,0f,0f,0f);
	protected Rect mainRect = new Rect(0f,0f,0f,0f);
	protected Rect mainContentRect = new Rect(0f,0f,0f,0f);
	public float standardRatio = 4f/3f;
	public float numbersPercentX = 0.116f;
	public float hrvPercentX = 0.371f;
	/// <summary>
	/// LayoutAll sets textMargin to this value times WindowLayout.GetFontScale().
	/// </summary>
	protected float baseMargin = 20; // base value for the physical margin between bounding rectangle of the graph lines (and similar) and the content thereof.  The minimum margin for widescreen (or above) resolution.  Apply "fontScale" as necessary
	protected float textMargin = 20; // base value for the boundary between text and objects, such as graph lines.  The minimum margin for widescreen (or above) resolution.  Apply "fontScale" as necessary.
	protected int screenWidth = Screen.width;
	protected int screenHeight = Screen.height;
	/// <summary>
	/// Current opacities of the HR and pacer numbers; OnUpdate moves them toward their target
	/// fields through Calc.TargetOpacity.
	/// </summary>
	protected float hrOpacity = 1f;
	public float targetHROpacity = 1f;
	protected float pacerOpacity = 1f;
	public float targetPacerOpacity = 1f;
	public float targetRealPacerOpacity = 1f;
	public Texture opacityCover;
	protected GUIStyle plusButtonStyle = new GUIStyle();
	protected GUIStyle minusButtonStyle = new GUIStyle();
	protected Rect plusRect = new Rect(0f,0f,0f,0f);
	protected Rect minusRect = new Rect(0f,0f,0f,0f);
	/// <summary>
	/// Opacity used for hidden elements, so they stay faintly visible instead of disappearing.
	/// </summary>
	protected float opacityLow = 0.15f;
	protected string sessionTime = String.Empty;
	protected string hrvAverage = String.Empty;
	/// <summary>
	/// Last value and text from StatusAlert; OnUpdate acts only when either changes, so the dialog
	/// is not reopened every frame.
	/// </summary>
	protected int lastStatus = 1;
	protected String lastStatusDescription = String.Empty;
	protected float numbersPercentY = 0.3f;
	/// <summary>
	/// Tracks which pacer unit the label shows so OnUpdate rewrites it only when the user setting
	/// changes.
	/// </summary>
	protected bool isSPB = true;
	protected float sessionTimeRemain;

	public static float FontLineSpacingAdjust = 0.85f;

	public enum Graph
	{
		HRNumber = 0,
		HRLine = 1,
		HRV = 2,
		SCL = 3,
		PacerNumber = 4,
		PacerLine = 5,
		HRPacerLine = 6,
		HRPacerNumber = 7
	}

	// if this script is in a child class, override OnWake, else Unity breaks at runtime
	protected virtual void OnWake()
	{
		if(instance != null)
		{
			Debug.Log ("Destroying duplicate GraphLayoutBase");
			Destroy(this);
			return;
		}
		instance = this;
	}

	// called by Unity only when in the scene
	private void Awake() 
	{
		// Default to active slider (for some classes)
		activeSlider = hrvSlider;
		if (sclSlider != null)
			sclSlider.Visible = false;
		OnWake();
	}

	protected virtual void OnStart()
	{
		WindowLayout.OnWindowResize();
		// set up the number display graph stuff
		minusButtonStyle.font = (Font)Resources.Load("Fonts/DIN 24");
		minusButtonStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
		minusButtonStyle.alignment = TextAnchor.LowerCenter;
		plusButtonStyle.font = (Font)Resources.Load("Fonts/DIN 24");
		plusButtonStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
		plusButtonStyle.alignment = TextAnchor.LowerCenter;
		numbersStyle.font = (Font)Resources.Load("Fonts/DIN 36");
		numbersStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
		numbersStyle.alignment = TextAnchor.LowerRight;
		numbersStyle.clipping = TextClipping.Overflow;

		// show the measured breathing trace when a breathing device is running
		if (SVClient.instance != null && SVClient.instance.IsConnected() && SVClient.instance.IsDeviceRunning("BR"))
			bUserRealPacer = true;

		if (bUserRealPacer && graphRealPacer == null)
		{
			// The real-pacer graph goes on the grid object as an extra LineGraph that shares the
			// grid's layout, and the designed pacer line is dimmed to alpha 0.3 so the measured
			// trace stands out.
			objectGraphRealPacer = GameObject.Find("Line Graph Grid");
			if (objectGraphRealPacer)
			{
				graphRealPacer = objectGraphRealPacer.AddComponent<LineGraph>();
				graphRealPacer.lineColor = new Color(0.55f, 0.84f, 0.96f, 1f);
				graphRealPacer.linkProp = ServerData.LinkProperty.BREATH_PACER_REAL;
				graphRealPacer.errorLinkProp = ServerData.LinkProperty.BREATH_PACER_REAL_ERROR;
				graphPacer.lineColor.a = 0.3f;
			}
		}
	}

	// Use this for initialization
	private void Start ()
	{
		OnStart();
		LayoutAll ();
	}

	/// <summary>
	/// The grid always returns to full opacity; every other element goes to 1 or to opacityLow
	/// (0.15).
	/// </summary>
	public void ShowAllElements(bool show)
	{
		float newOpacity = opacityLow;
		if (show)
			newOpacity = 1f;
		targetHROpacity = newOpacity;
		targetPacerOpacity = newOpacity;
		activeSlider.targetOpacity = newOpacity;
		graphGrid.targetOpacity = 1f;
		graphHR.targetOpacity = newOpacity;
		graphPacer.targetOpacity = newOpacity;
		if (graphRealPacer != null)
			graphRealPacer.targetOpacity = newOpacity;
	}

	/// <summary>
	/// Moves state from the old slider to the new one before swapping: pause state, rectangle, and
	/// the remaining-time, average and session-time label texts. This lets a switch during a
	/// session keep the display continuous. On the first call, or with the same slider, only the
	/// visibility and opacity steps run.
	/// </summary>
	protected void SetActiveSlider(SliderGraph slider)
	{
		if (activeSlider != null && activeSlider != slider)
		{
			if (activeSlider.IsPaused)
				slider.Pause();
			else
				slider.Resume();
			slider.hrvRect = activeSlider.hrvRect;
			slider.LayoutAll();
			if (slider.sessionTimeRemain != null && activeSlider.sessionTimeRemain != null)
				slider.sessionTimeRemain.text = activeSlider.sessionTimeRemain.text;
			if (slider.hrvAverage != null && activeSlider.hrvAverage != null)
				slider.hrvAverage.text = activeSlider.hrvAverage.text;
			if (slider.hrvSessionTime != null && activeSlider.hrvSessionTime != null)
				slider.hrvSessionTime.text = activeSlider.hrvSessionTime.text;
			slider.DynamicLabelsLayout();
			activeSlider.Visible = false;
		}

		activeSlider = slider;
		activeSlider.Visible = true;
		activeSlider.targetOpacity = 1f;
	}

	/// <summary>
	/// Showing one of the HR or pacer lines dims the other to opacityLow. For example,
	/// ShowElement(HRLine, true) sets graphHR to 1 and graphPacer to 0.15. Hiding a slider only
	/// fades it, and only if it is the active one.
	/// </summary>
	public void ShowElement(Graph graph, bool show)
	{
		float newOpacity = opacityLow;
		if (show)
			newOpacity = 1f;
		switch (graph)
		{
		case Graph.HRNumber:
			targetHROpacity = newOpacity;
			break;
		case Graph.HRLine:
			graphHR.targetOpacity = newOpacity;
			if (show)
			{
				graphPacer.targetOpacity = opacityLow;
				if (graphRealPacer != null)
					graphRealPacer.targetOpacity = opacityLow;
			}
			break;
		case Graph.HRV:
			if (show)
				SetActiveSlider(hrvSlider);
			else if (activeSlider != null && activeSlider == hrvSlider)
				activeSlider.targetOpacity = newOpacity;
			break;
		case Graph.SCL:
			// The SCL slider is optional, so SCL requests are ignored when none is assigned.
			if (sclSlider != null)
			{
				if (show)
					SetActiveSlider(sclSlider);
				else if (activeSlider != null && activeSlider == sclSlider)
					activeSlider.targetOpacity = newOpacity;
			}
			break;
		case Graph.PacerNumber:
			targetPacerOpacity = newOpacity;
			break;
		case Graph.PacerLine:
			graphPacer.targetOpacity = newOpacity;
			if (graphRealPacer != null)
				graphRealPacer.targetOpacity = newOpacity;
			if (show)
				graphHR.targetOpacity = opacityLow;
			break;
		case Graph.HRPacerLine:
			graphHR.targetOpacity = newOpacity;
			graphPacer.targetOpacity = newOpacity;
			if (graphRealPacer != null)
				graphRealPacer.targetOpacity = newOpacity;
			break;
		case Graph.HRPacerNumber:
			targetHROpacity = newOpacity;
			targetPacerOpacity = newOpacity;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Bits for label updates that are requested by the property setters and applied in
	/// ProcessLayoutFlags.
	/// </summary>
	[Flags]
	enum LayoutFlags
	{
		None		= 0,
		SessionTime	= 1 << 0,
		HRVAverage	= 1 << 1,
		All			= SessionTime | HRVAverage
	}

	protected virtual void OnUpdate()
	{
		// set up layout flags
		ProcessLayoutFlags();

		// update numbers graph
		HRText = ((int)ServerData.GetNonRangedProp(ServerData.LinkProperty.ABS_HEART_RATE)).ToString();
		PacerText = ActiveUser.instance.GetBPMStringIfNeeded(ServerData.GetNonRangedProp(ServerData.LinkProperty.SECONDS_PER_BREATH));
		// isSPB holds the opposite of IsBreathsPerMinute; a mismatch means the unit setting
		// changed since the label was last written.
		if (isSPB != !ActiveUser.instance.IsBreathsPerMinute)
		{
			numbersPacerUnitsText.text = ActiveUser.instance.GetSecondsPerBreathLabel();
			isSPB = !ActiveUser.instance.IsBreathsPerMinute;
		}

		// check for need to re-layout
		if (screenWidth != Screen.width || screenHeight != Screen.height)
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			LayoutAll();
		}

		// tick toward target opacity values
		if (hrOpacity != targetHROpacity)
			hrOpacity = Calc.TargetOpacity(hrOpacity, targetHROpacity);
		if (pacerOpacity != targetPacerOpacity)
			pacerOpacity = Calc.TargetOpacity(pacerOpacity, targetPacerOpacity);

		// Check status & pause/resume
		if (StatusAlert.GetStatusAsPausing() != lastStatus || StatusAlert.GetStatusString() != lastStatusDescription)
		{
			// A pausing status of -1 opens a non-button message box (modal to all windows for
			// session statuses) and pauses every graph and the active slider; any other value
			// closes the box and resumes them.
			if (StatusAlert.GetStatusAsPausing() == -1)
			{
				if (statusAlertWnd != null)
				{
					statusAlertWnd.Close ();
					statusAlertWnd = null;
				}

				statusAlertWnd = GUIUtilities.Instance.MessageBox(
				StatusAlert.GetDeviceString(), 
				StatusAlert.GetStatusString () , 
				DialogWindow.Type.NoButtons, 
				StatusAlert.IsSessionStatus () ? GUIUtilities.DialogWindowModalityClass.ModalToWindowAll : GUIUtilities.DialogWindowModalityClass.NonModal,
				false);
				statusAlertWnd.ParentRect = mainRect;
				
				graphHR.Pause();
				graphPacer.Pause ();
				activeSlider.Pause ();
				if (graphRealPacer != null)
					graphRealPacer.Pause();
			}
			else
			{
				if (statusAlertWnd != null)
				{
					statusAlertWnd.Close ();
					statusAlertWnd = null;
				}
				graphHR.Resume();
				graphPacer.Resume();
				activeSlider.Resume ();
				if (graphRealPacer != null)
					graphRealPacer.Resume();
			}
			lastStatus = StatusAlert.GetStatusAsPausing();
			lastStatusDescription = StatusAlert.GetStatusString();
		}
	}

	private void Update ()
	{
		OnUpdate ();
	}

	protected GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> statusAlertWnd = null;

	protected virtual void LayoutGUI()
	{
		// Screens smaller than 1024x768 in either dimension get the smaller font set.
		if (Screen.width < 1024 || Screen.height < 768)
		{
			minusButtonStyle.font = (Font)Resources.Load("Fonts/DIN 16");
			plusButtonStyle.font = (Font)Resources.Load("Fonts/DIN 16");
			numbersStyle.font = (Font)Resources.Load("Fonts/DIN 30");
		}
		else
		{
			minusButtonStyle.font = (Font)Resources.Load("Fonts/DIN 24");
			plusButtonStyle.font = (Font)Resources.Load("Fonts/DIN 24");
			numbersStyle.font = (Font)Resources.Load("Fonts/DIN 42");
		}
	}

	// LayoutText explicitly handled in subclasses 
	// (likely covers same stuff covered here, but doesn't seem to be problem or good design to call again from here)
	protected virtual void OnDrawGUI()
	{
		// Fonts are swapped here, inside OnGUI, rather than in LayoutAll; the flag makes this
		// happen once per LayoutAll call.
		if (guiNeedsLayout)
		{
			LayoutGUI();
			guiNeedsLayout = false;
		}

		GUI.enabled = !GUIUtilities.Instance.IsModal;
		
		// draw the numerical displays
		Color adjustedColor = GUI.color;
		if (hrOpacity != 1f)
		{
			// Fades the numbers by drawing a cover with alpha 1 - opacity on top. For example,
			// hrOpacity 0.15 gives a cover alpha of 0.85.
			GUI.color = new Color(1f, 1f, 1f, 1f - hrOpacity);
			GUI.DrawTexture(Calc.RectToGUI(numbersHRRect), opacityCover);
		}
		if (pacerOpacity != 1f)
		{
			GUI.color = new Color(1f, 1f, 1f, 1f - pacerOpacity);
			GUI.DrawTexture(Calc.RectToGUI(numbersPacerRect), opacityCover);
		}
		// draw normally
		GUI.color = new Color(1f, 1f, 1f, hrOpacity);
		GUI.Label(Calc.RectToGUI(HRTextRect), HRText, numbersStyle);
		GUI.color = new Color(1f, 1f, 1f, pacerOpacity);
		GUI.Label(Calc.RectToGUI(PacerTextRect), PacerText, numbersStyle);
		
		if(SVClient.instance != null && SVClient.instance.IsConnected()) {
			// The +/- buttons appear only while connected, after the optimal breath rate is found,
			// and when the pacer numbers are fully shown both in target and in current opacity, so
			// they are hidden during a fade.
			if (ActiveUser.instance.IsOptimalBreathRateFound() && targetPacerOpacity == 1f && pacerOpacity == 1f)
			{
				if (GUI.Button(minusRect, "-", minusButtonStyle))
					SVClient.instance.SVDecBreathTime();
				if (GUI.Button(plusRect, "+", plusButtonStyle))
					SVClient.instance.SVIncBreathTime();
			}
		}

		GUI.color = adjustedColor;
	}

	private void OnGUI()
	{
		OnDrawGUI();
	}

	/// <summary>
	/// Also caches the standard and extra window dimensions in fields that LayoutAll reads right
	/// afterwards, so it must run before graphRect is computed. For example, a standardWidth of
	/// 1024 gives a width of floor(0.116 × 1024) = 118.
	/// </summary>
	protected Rect CalcNumbersRect()
	{
		// do layout calcs that depend on window-size-as-it-changes
		WindowLayout.OnWindowResize();

		extraWidth = WindowLayout.GetExtraWidth();
		extraHeight = WindowLayout.GetExtraHeight();
		standardWidth = WindowLayout.GetStandardWidth();
		standardHeight = WindowLayout.GetStandardHeight();
		
		// Normal layout: Right-Justified Numbers, HR/Pacer labels
		Rect _ret = new Rect(0f, 0f, Mathf.Floor((numbersPercentX * (float)standardWidth)), Mathf.Floor((numbersPercentY * (float)standardHeight)));
		
		return _ret;
	}
	
	protected int standardWidth;
	protected int standardHeight;
	protected int extraHeight;    // extra to the height based on screen aspect ratio
	protected int extraWidth;    // extra to the width based on screen aspect ratio
	
	public virtual void LayoutAll ()
	{
		numbersPacerUnitsText.text = ActiveUser.instance.GetSecondsPerBreathLabel();

		// Layout main features
		numbersRect = CalcNumbersRect();
		// The graph takes the width share left after the numbers panel and the slider. With the
		// default 0.116 and 0.371 that is 0.513 of standardWidth, plus all of extraWidth. The
		// slider then takes the rest of Screen.width.
		float graphPercentWidth = 1f - (numbersPercentX + hrvPercentX);   // avoids precision drift
		float graphWidth = graphPercentWidth * (float)standardWidth;
		graphRect = new Rect(numbersRect.width, numbersRect.y, Mathf.Floor(graphWidth + (float)extraWidth), numbersRect.height);
		hrvRect = new Rect(graphRect.x + graphRect.width, numbersRect.y, Screen.width - graphRect.x - graphRect.width, numbersRect.height);
		
		// Fit items around the layout
		textMargin = baseMargin * WindowLayout.GetFontScale();
		
		// Assign basic rectangles and textures
		numbersBackground.pixelInset = numbersRect;

		// calc rects for number displays
		float numHalfRectHeight = numbersRect.height / 2f;
		numbersHRRect = numbersRect;
		numbersHRRect.height -= numHalfRectHeight;
		numbersHRRect.y += numHalfRectHeight;
		numbersPacerRect = numbersRect;
		numbersPacerRect.height = numbersPacerRect.y + numbersHRRect.y;

		Rect numbersPacerGUIRect = Calc.RectToGUI(numbersPacerRect);
		// The minus and plus buttons are squares 15% of the pacer panel's GUI width, inset by 5%
		// and placed side by side.
		minusRect = new Rect(numbersPacerGUIRect.x + numbersPacerGUIRect.width * 0.05f, numbersPacerGUIRect.y + numbersPacerGUIRect.width * 0.05f, numbersPacerGUIRect.width * 0.15f, numbersPacerGUIRect.width * 0.15f);
		plusRect = new Rect(minusRect.x + minusRect.width, minusRect.y, numbersPacerGUIRect.width * 0.15f, numbersPacerGUIRect.width * 0.15f);

		// Layout numbers graph stuff
		numbersHRUnitsText.alignment = TextAlignment.Right;
		numbersPacerUnitsText.alignment = TextAlignment.Right;
		numbersHRUnitsText.anchor = TextAnchor.LowerRight;
		numbersPacerUnitsText.anchor = TextAnchor.LowerRight;
		numbersHRUnitsText.material.color = new Color(0f, 0f, 0f, 1f);
		numbersPacerUnitsText.material.color = new Color(0f, 0f, 0f, 1f);
		float rightMarginX = numbersRect.width * numbersRightMarginPercent;
		// Vertical padding for each half of the panel: half the panel height, minus the number's
		// line height and the unit label's height (both scaled by FontLineSpacingAdjust), divided
		// by two. Each unit label sits one padding above its half's base, and its number sits
		// directly above the label.
		float remainingHeight = (numbersRect.height / 2f - (numbersStyle.CalcSize(new GUIContent("60y")).y * FontLineSpacingAdjust) - (numbersHRUnitsText.GetScreenRect().height * FontLineSpacingAdjust)) / 2f;
		numbersHRUnitsText.pixelOffset = new Vector2(numbersRect.width - rightMarginX, numHalfRectHeight + remainingHeight);
		HRTextRect.x = numbersRect.width - rightMarginX;
		HRTextRect.y = numbersHRUnitsText.pixelOffset.y + numbersHRUnitsText.GetScreenRect().height;
		numbersPacerUnitsText.pixelOffset = new Vector2(numbersRect.width - rightMarginX, remainingHeight);
		PacerTextRect.x = numbersRect.width - rightMarginX;
		PacerTextRect.y = numbersPacerUnitsText.pixelOffset.y + numbersPacerUnitsText.GetScreenRect().height;
		
		graphBackground.pixelInset = graphRect;
		graphGrid.graphRect = graphRect;
		graphGrid.boxSize = graphRect.height / 4f;
		graphPacer.graphRect = graphRect;
		// The pacer graph fills the lower-y half of graphRect and the HR graph the half above it.
		// If graphRealPacer exists, it gets the same rectangle as the pacer so the two traces
		// overlay.
		graphPacer.graphRect.height = graphRect.height / 2f;
		graphPacer.LayoutAll();
		if (graphRealPacer != null)
		{
			graphRealPacer.graphRect = graphRect;
			graphRealPacer.graphRect.height = graphRect.height / 2f;
			graphRealPacer.LayoutAll();
		}
		graphHR.graphRect = graphRect;
		graphHR.graphRect.y = graphPacer.graphRect.height;
		graphHR.graphRect.height = graphPacer.graphRect.height;
		graphHR.LayoutAll();

		activeSlider.hrvRect = hrvRect;
		activeSlider.LayoutAll();

		// Makes the next OnDrawGUI call LayoutGUI to choose fonts for the new screen size.
		guiNeedsLayout = true;
	}
	
	public string SessionTime
	{
		get { return sessionTime; }
		set
		{
			sessionTime = value;
			layoutFlags |= LayoutFlags.SessionTime;
		}
	}

	public string HRVAverage
	{
		get { return hrvAverage; }
		set
		{
			hrvAverage = value;
			layoutFlags |= LayoutFlags.HRVAverage;
		}
	}
	
	/// <summary>
	/// Splits whole minutes off the rounded remaining seconds. For example, 125 gives "2 minutes 5
	/// seconds remaining", and 60 gives "1 minute 0 seconds remaining". Values below zero give an
	/// empty string.
	/// </summary>
	private string GetSessionTimeRemainString()
	{
		// convert remain + interval (seconds) into more friendly display                    
		if(sessionTimeRemain > 0)
		{        
			float timeMinutes = 0;
			string timeRemainString = "";
			
			if(Mathf.RoundToInt(sessionTimeRemain) >= 60)
			{
				timeMinutes = Mathf.Floor(sessionTimeRemain / 60.0f);
				sessionTimeRemain -= timeMinutes * 60f;
				timeRemainString = (timeMinutes == 1.0f) ? String.Format("{0:#} minute ", timeMinutes) : String.Format("{0:#} minutes ", timeMinutes);
			}

			timeRemainString += (Mathf.Floor(sessionTimeRemain) != 1.0f) ? String.Format("{0} seconds remaining", Mathf.FloorToInt(sessionTimeRemain)) : String.Format("{0} second remaining", Mathf.FloorToInt(sessionTimeRemain));
				return timeRemainString;
		}
        
		if(sessionTimeRemain == 0)
			return "0 seconds remaining";
		
		return String.Empty;
	}

	private LayoutFlags layoutFlags;
	
	private bool IsLayoutFlagSet(LayoutFlags flag)
	{
		// True only when every bit in the argument is set, so passing All requires both flags.
		return ((layoutFlags & flag) == flag);
	}

	private void ClearLayoutFlag(LayoutFlags flag)
	{
		layoutFlags &= ~flag;
	}

	/// <summary>
	/// Applies the deferred label texts to the active slider's labels and clears each flag even
	/// when that label is missing, so a missing label does not cause a retry every frame.
	/// </summary>
	private void ProcessLayoutFlags()
	{
		if (IsLayoutFlagSet(LayoutFlags.HRVAverage))
		{
			if (activeSlider.hrvAverage != null)
			{
				activeSlider.hrvAverage.text = hrvAverage;
				activeSlider.DynamicLabelsLayout();
			}

			ClearLayoutFlag(LayoutFlags.HRVAverage);
		}

		if (IsLayoutFlagSet(LayoutFlags.SessionTime))
		{
			if (activeSlider.hrvSessionTime != null)
			{
				activeSlider.hrvSessionTime.text = sessionTime;
				activeSlider.DynamicLabelsLayout();
			}

			ClearLayoutFlag(LayoutFlags.SessionTime);
		}
    }

	public void SetSessionTimeRemain(float _seconds)
	{
		// Rounded to whole seconds before formatting, so 59.6 is shown as "1 minute 0 seconds
		// remaining".
		sessionTimeRemain = Mathf.Round(_seconds);

		if (activeSlider != null)
		{
			if (activeSlider.sessionTimeRemain != null)
				activeSlider.sessionTimeRemain.text = GetSessionTimeRemainString();
			activeSlider.DynamicLabelsLayout();
		}
	}

	protected virtual void OnDisableBehaviour()
	{
	}

	public void OnDisable()
	{
		OnDisableBehaviour();
	}

	protected virtual void OnAppQuit()
	{
	}
	
	public void OnApplicationQuit()
	{
		OnAppQuit();
	}
}
