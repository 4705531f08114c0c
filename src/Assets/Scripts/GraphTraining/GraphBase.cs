/*
 * Draws a 2D graph on a camera. After the camera renders, it draws a shaded background, a border
 * and solid and dashed grid lines in GL pixel space; through immediate-mode GUI it draws axis
 * labels, a caption and an optional autorange toggle button. Property setters and Layout(rect)
 * only raise bits in layoutFlags, and ProcessLayoutFlags later rebuilds the label lists, graphRect
 * and guiGraphRect on the next OnGUI or on a GraphRect or ToggleAutoRangeButtonFrame read. X
 * labels are measured first, then the y pass shrinks graphRect to fit the widest and tallest
 * label, and only then are x labels positioned, so that order matters. Subclasses extend behaviour
 * through the virtual On* hooks that the Unity message methods forward to.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class GraphBase : MonoBehaviour
{
	/// <summary>
	/// Per-label state shared by both axes: text, a rect relative to guiGraphRect, the data value,
	/// the pixel grid line offset from graphRect, and the aligned value, dashed step and dashed
	/// count used for intermediate grid lines. It is a value type, so every method reads a copy
	/// from axisLabelsX or axisLabelsY, edits it and writes it back at the same index; editing the
	/// copy alone changes nothing.
	/// </summary>
	protected struct AxisLabel
	{
		private string text;
		private Rect rect;
		private float value;
		private float gridLine;
		private bool visible;
		private float dashedGridLineStep;
		private float alignedValue;
		private bool valid;
		private int dashedGridLineCount;
		private float alignedGridLine;

		/// <summary>
		/// Both constructors start labels visible but invalid, whereas the parameterless struct
		/// default used elsewhere (new AxisLabel()) leaves Visible false and Text null.
		/// </summary>
		public AxisLabel(string labelText)
		{
			text = labelText;
			rect = new Rect(0, 0, 0, 0);
			value = 0;
			gridLine = 0;
			visible = true;
			alignedValue = 0;
			dashedGridLineStep = 0;
			valid = false;
			dashedGridLineCount = 0;
			alignedGridLine = 0;
		}

		public AxisLabel(string labelText, Rect labelRect)
		{
			text = labelText;
			rect = labelRect;
			value = 0;
			gridLine = 0;
			visible = true;
			alignedValue = 0;
			dashedGridLineStep = 0;
			valid = false;
			dashedGridLineCount = 0;
			alignedGridLine = 0;
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public float AlignedGridLine
		{
			get { return alignedGridLine; }
			set { alignedGridLine = value; }
		}

		public int DashedGridLineCount
		{
			get { return dashedGridLineCount; }
			set { dashedGridLineCount = value; }
		}

		/// <summary>
		/// Clearing Valid also hides the label, but setting it true does not make it visible again,
		/// so callers set Visible separately.
		/// </summary>
		public bool Valid
		{
			get { return valid; }
			set
			{
				valid = value;
				if (!valid)
					visible = false;
			}
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public float Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public float AlignedValue
		{
			get { return alignedValue; }
			set { alignedValue = value; }
		}

		public float GridLine
		{
			get { return gridLine; }
			set { gridLine = value; }
		}

		public float DashedGridLineStep
		{
			get { return dashedGridLineStep; }
			set { dashedGridLineStep = value; }
		}

		public Rect Rect
		{
			get { return rect; }
			set { rect = value; }
		}
		
		public Vector2 Origin
		{
			get { return new Vector2(rect.x, rect.y); }
			set 
			{ 
				rect.x = value.x;
				rect.y = value.y;
			}
		}
				
		public Vector2 Size
		{
			get { return new Vector2(rect.width, rect.height); }
			set 
			{
				rect.width = value.x;
				rect.height = value.y;
			}
		}
		
		/// <summary>
		/// Setting Center keeps the size and moves the origin, e.g. a 40x20 rect centred at
		/// (100,50) gets origin (80,40).
		/// </summary>
		public Vector2 Center
		{
			get { return new Vector2(rect.x + rect.width/2, rect.y + rect.height/2); }
			set 
			{
				rect.x = value.x - rect.width/2;
				rect.y = value.y - rect.height/2;
			}
		}
	}
	
	/// <summary>
	/// Bits for pending layout work; All (15) is the OR of the four single bits.
	/// </summary>
	[System.Flags()]
	private enum LayoutFlags
	{
		None = 0,
		XAxisLabels = 1,
		YAxisLabels = 2,
		Label = 4,
		ToggleAutoRangeButton = 8,
		All = 15
	}
	
	protected GUIStyle yAxisLabelStyle;

	protected Texture opacityCover;

    protected float updateTimer;

    /// <summary>
    /// A change flips the button's state, marks all layout as pending and reruns Layout(frame) so
    /// bounds gains or loses the strip reserved for the button.
    /// </summary>
    public bool HasToggleAutoRangeButton
	{
		get { return hasToggleAutoRangeButton; }
		set 
		{
			if (hasToggleAutoRangeButton != value)
			{
				hasToggleAutoRangeButton = value;
				toggleAutorangeButton.Toggle();
				layoutFlags |= LayoutFlags.All;
				Layout(frame);
			}
		}
	}

	protected bool autoAdjustsYAxisRange;

	/// <summary>
	/// Raw, unfloored y label count from CalculateYAxisLabels.
	/// </summary>
	protected float numAxisLabelsY;

	protected bool autoAdjustsYAxisLabelInterval;

	/// <summary>
	/// frame is the rect given to Layout, bounds is frame minus the button strip, graphRect is
	/// bounds minus label margins in the y-up pixel space used after GL.LoadPixelMatrix, and
	/// guiGraphRect is its GUI-space form from Calc.RectToGUI.
	/// </summary>
	protected Rect frame = new Rect(0, 0, 0, 0);

	protected Rect bounds = new Rect(0, 0, 0, 0);

	protected Rect graphRect = new Rect(0, 0, 0, 0);

	protected Rect guiGraphRect = new Rect(0, 0, 0, 0);

	protected Vector2 axisMin = new Vector2(0, 0);

	/// <summary>
	/// Default range is x 0..120 and y 0..1; with the default axisLabelInterval of (30, 0.2) this
	/// puts x labels every 30 and y labels every 0.2.
	/// </summary>
	protected Vector2 axisMax = new Vector2(120, 1);

	protected bool timeX = true;

	protected string labelText = string.Empty;

	protected Rect labelRect = new Rect(0, 0, 0, 0);

	protected GUIStyle labelStyle = new GUIStyle();

	protected bool showXGrid = true;

	protected bool showYGrid = true;

	protected bool showAxisLabelsX = true;

	protected bool showAxisLabelsY = true;

	protected Color gridLineColor = new Color(178f / 255, 178f / 255, 178f / 255, 0.8f);
	
	protected Color gridDashedLineColor = new Color(178f / 255, 178f / 255, 178f / 255, 0.5f);
	
	protected GUIStyle xAxisLabelStyle = new GUIStyle();

	private static readonly float dashedGridLineSegmentSize = 5.0f;
	
	private static readonly float dashedGridLineSegmentSpacing = 3.0f;
	
	protected bool drawBorder = true;

	protected Vector2 gridLabelRatio = new Vector2(1, 1);

	protected Vector2 axisLabelInterval = new Vector2(30f, 0.2f);

	protected Vector2 axisLabelPrecision = new Vector2(2, 2);

	protected List<AxisLabel> axisLabelsY = new List<AxisLabel>();

	protected List<AxisLabel> axisLabelsX = new List<AxisLabel>();

	protected float opacity = 1f;

	protected float targetOpacity = 1f;

    protected float updateInterval = 1 / 30f;

    protected bool showBackground = true;

	private static readonly Color backgroundBottomColor = new Color(0.539f, 0.539f, 0.539f, 1f);
	
	private static readonly Color backgroundTopColor = new Color(0.347f, 0.35f, 0.347f, 1);
	
	protected bool paused;
	
	protected bool recording;

	/// <summary>
	/// Shared by every instance and created once in Awake.
	/// </summary>
	protected static Material gridMaterial;
	
	/// <summary>
	/// Starts as All so the first GUI pass performs a full layout.
	/// </summary>
	private LayoutFlags layoutFlags = LayoutFlags.All;

    protected int guiDepth = 2;

    /// <summary>
    /// Holds the first range assigned through AxisMin and AxisMax, or the field defaults before
    /// that; ResetAll restores it and CalculateYAxisLabels compares against it.
    /// </summary>
    protected Vector2 initialAxisMin;

    protected Vector2 initialAxisMax;

    protected bool hasInitialAxisMin;

    protected bool hasInitialAxisMax;

    /// <summary>
    /// Largest label size measured in the latest pass, used for uniform label sizes and for graph
    /// margins.
    /// </summary>
    protected Vector2 xAxisMaxLabelSize = new Vector2(0, 0);

    protected Vector2 yAxisMaxLabelSize = new Vector2(0, 0);

    protected bool showYAxisLabelsOnTheRight = true;

    protected float labelIndent = 3f;

    protected bool xAxisLabelHPaddingIsPercent;

    protected bool xAxisLabelVPaddingIsPercent;

    protected bool yAxisLabelHPaddingIsPercent;

    protected bool yAxisLabelVPaddingIsPercent;

    protected bool allowXAxisLabelBackgroundShrinking;

    protected bool allowYAxisLabelBackgroundShrinking;

    protected Vector2 xAxisLabelPadding = new Vector2(3, 3);

    protected Vector2 yAxisLabelPadding = new Vector2(3, 3);

    /// <summary>
    /// When set, the AxisMin and AxisMax setters keep the current x bounds and change only y.
    /// </summary>
    protected bool preserveXAxisRange;

    protected bool preserveXAxisLabelInterval;

    protected bool xAxisLabelsOverlap;

    /// <summary>
    /// Label count from the last CalculateXAxisLabels; GetXAxisLabel uses it to detect the last
    /// index.
    /// </summary>
    protected int numAxisLabelsXInt;

    protected bool preventXAxisLabelsFromOverlapping;

    protected bool keepXAxisLabelsSameSize = true;

    protected bool keepYAxisLabelsSameSize = true;

    protected string xAxisUnits = string.Empty;

    protected string yAxisUnits = string.Empty;

    protected bool showLeftmostXAxisLabel = true;

    protected bool showRightmostXAxisLabel = true;

    protected bool guiEnabled = true;

    protected bool visible = true;

    protected Color disabledGUITintColor = new Color(1f, 1f, 1f, 0.6f);

    protected bool useSmartYAxisLabels = true;

	public bool UseSmartYAxisLabels
	{
		get { return useSmartYAxisLabels; }
		set 
		{
			if (useSmartYAxisLabels != value)
			{
				useSmartYAxisLabels = value;
				LayoutEntireGraph();
			}
		}
	}

	protected bool hasToggleAutoRangeButton;
	
	protected ToggleButton toggleAutorangeButton = new ToggleButton(false);

    protected float yAxisLabelBgTextureRatio;

    protected float toggleAutorangeButtonPercentHeight = 0.08f;

    protected Vector2 yAxisLabelBgSize = new Vector2(0, 0);

    /// <summary>
    /// Composite format string for y labels, rebuilt on each y pass.
    /// </summary>
    protected string yAxisLabelFormatString = string.Empty;

    /// <summary>
    /// Data-space distance between neighbouring y labels; LayoutYAxisLabel halves it to place one
    /// dashed line between them.
    /// </summary>
    protected float yAxisIntermediaryLabelIncrement;

    /// <summary>
    /// Copies the default range as initial values before any setter runs, and makes the y style a
    /// copy of the x style, so both start with the same background, font, colour and centring.
    /// </summary>
    public GraphBase() : base()
	{
		initialAxisMin = axisMin;
		initialAxisMax = axisMax;

		xAxisLabelStyle.normal.background = ResourceLoader.Instance.Get("gui/mark") as Texture2D;
		xAxisLabelStyle.font = Resources.Load("Fonts/DIN 12") as Font;
		xAxisLabelStyle.normal.textColor = Color.white;
		xAxisLabelStyle.alignment = TextAnchor.MiddleCenter;
		
		yAxisLabelStyle = new GUIStyle(xAxisLabelStyle);
	}

	public Color DisabledGUITintColor
	{
		get { return disabledGUITintColor; }
		set { disabledGUITintColor = value; }
	}

	public bool Visible
	{
		get { return visible; }
		set { visible = value; }
	}

	public virtual bool GUIEnabled
	{
		get { return guiEnabled; }
		set { guiEnabled = value; }
	}

	/// <summary>
	/// Reading the rect runs any pending layout first, so callers get a rect that reflects the
	/// latest settings.
	/// </summary>
	public Rect GraphRect
	{
		get
		{
			if (layoutFlags != LayoutFlags.None)
				ProcessLayoutFlags();
			return graphRect;
		}
	}

	public string XAxisUnits
	{
		get { return xAxisUnits; }
		set { xAxisUnits = value; }
	}

	public string YAxisUnits
	{
		get { return yAxisUnits; }
		set { yAxisUnits = value; }
	}

	/// <summary>
	/// Keeps the button's state in step with the flag; OnPostGUI clears hasToggleAutoRangeButton
	/// around its own assignment so that a click, which already toggled the button, is not toggled
	/// back here.
	/// </summary>
	public virtual bool AutoAdjustsYAxisRange
	{
		get { return autoAdjustsYAxisRange; }
		set
		{
			if (autoAdjustsYAxisRange != value)
			{
				autoAdjustsYAxisRange = value;
				if (hasToggleAutoRangeButton)
					toggleAutorangeButton.Toggle();
			}
		}
	}

	public bool AutoAdjustsYAxisLabelInterval
	{
		get { return autoAdjustsYAxisLabelInterval; }
		set { autoAdjustsYAxisLabelInterval = value; }
	}

	/// <summary>
	/// Padding is truncated to whole pixels, e.g. 3.7 becomes 3, while LayoutLabel uses the
	/// unrounded indent for the caption size.
	/// </summary>
	public float LabelIndent
	{
		get { return labelIndent; }
		set
		{
			labelIndent = value;
			labelStyle.padding.left = (int) labelIndent;
			labelStyle.padding.top = (int) labelIndent;
			layoutFlags |= LayoutFlags.Label;
		}
	}

	public bool ShowBackground
	{
		get { return showBackground; }
		set { showBackground = value; }
	}

	public bool ShowYAxisLabelsOnTheRight
	{
		get { return showYAxisLabelsOnTheRight; }
		set { showYAxisLabelsOnTheRight = value; }
	}

	/// <summary>
	/// Only the first assignment records initialAxisMin, so ResetAll returns to that range; every
	/// assignment schedules a full relayout.
	/// </summary>
	public virtual Vector2 AxisMin
	{
		get { return axisMin; }
		set
		{
			Vector2 axisMinCopy = value;
			if (preserveXAxisRange)
				axisMinCopy.x = axisMin.x;
			axisMin = axisMinCopy;
			if (!hasInitialAxisMin)
			{
				initialAxisMin = axisMin;
				hasInitialAxisMin = true;
			}
			LayoutEntireGraph();
		}
	}

	public virtual Vector2 AxisMax
	{
		get { return axisMax; }
		set
		{
			Vector2 axisMaxCopy = value;
			if (preserveXAxisRange)
				axisMaxCopy.x = axisMax.x;
			axisMax = axisMaxCopy;
			if (!hasInitialAxisMax)
			{
				initialAxisMax = axisMax;
				hasInitialAxisMax = true;
			}
			LayoutEntireGraph();
		}
	}

	public bool TimeX
	{
		get { return timeX; }
		set { timeX = value; }
	}

	public string LabelText
	{
		get { return labelText; }
		set
		{
			labelText = value;
			layoutFlags |= LayoutFlags.Label;
		}
	}

	public bool ShowXGrid
	{
		get { return showXGrid; }
		set { showXGrid = value; }
	}

	public bool ShowYGrid
	{
		get { return showYGrid; }
		set { showYGrid = value; }
	}

	public bool ShowAxisLabelsX
	{
		get { return showAxisLabelsX; }
		set { showAxisLabelsX = value; }
	}

	public bool ShowAxisLabelsY
	{
		get { return showAxisLabelsY; }
		set
		{
			if (showAxisLabelsY != value)
			{
				showAxisLabelsY = value;
				LayoutEntireGraph();
			}
		}
	}

	public Color GridLineColor
	{
		get { return gridLineColor; }
		set { gridLineColor = value; }
	}

	public Color GridDashedLineColor
	{
		get { return gridDashedLineColor; }
		set { gridDashedLineColor = value; }
	}

	public bool DrawBorder
	{
		get { return drawBorder; }
		set { drawBorder = value; }
	}

	public Vector2 GridLabelRatio
	{
		get { return gridLabelRatio; }
		set { gridLabelRatio = value; }
	}

	/// <summary>
	/// Changes take effect only at the next layout pass, and the x part is ignored while
	/// preserveXAxisLabelInterval is set.
	/// </summary>
	public virtual Vector2 AxisLabelInterval
	{
		get { return axisLabelInterval; }
		set
		{
			Vector2 axisLabelIntervalCopy = value;
			if (preserveXAxisLabelInterval)
				axisLabelIntervalCopy.x = axisLabelInterval.x;
			axisLabelInterval = axisLabelIntervalCopy;
			layoutFlags |= LayoutFlags.XAxisLabels | LayoutFlags.YAxisLabels | LayoutFlags.ToggleAutoRangeButton;
		}
	}

	public virtual Vector2 AxisLabelPrecision
	{
		get { return axisLabelPrecision; }
		set { axisLabelPrecision = value; }
	}

	public float Opacity
	{
		get { return opacity; }
		set { opacity = value; }
	}

	public float TargetOpacity
	{
		get { return targetOpacity; }
		set { targetOpacity = value; }
	}

	public Texture OpacityCover
	{
		get { return opacityCover; }
		set { opacityCover = value; }
	}

	public float UpdateInterval
	{
		get { return updateInterval; }
		set { updateInterval = value; }
	}

    /// <summary>
    /// Returns an empty rect when there is no button; otherwise pending layout is processed first
    /// so the button's position is current.
    /// </summary>
    public Rect ToggleAutoRangeButtonFrame
	{
		get
		{ 
			Rect guiRect = new Rect(0, 0, 0, 0);
			if (hasToggleAutoRangeButton)
			{
				if (layoutFlags != LayoutFlags.None)
					ProcessLayoutFlags();
				guiRect = Calc.GUIToRect(toggleAutorangeButton.Frame);
			}
			return guiRect;
		}
	}

	public int GUIDepth
	{
		get { return guiDepth; }
		set { guiDepth = value; }
	}

	public Texture2D LabelBackground
	{
		get { return labelStyle.normal.background; }
		set { labelStyle.normal.background = value; }
	}

	public Color LabelColor
	{
		get { return labelStyle.normal.textColor; }
		set { labelStyle.normal.textColor = value; }
	}

	public Font LabelFont
	{
		get { return labelStyle.font; }
		set
		{
			labelStyle.font = value;
			layoutFlags |= LayoutFlags.Label;
		}
	}

	public Font AxisLabelFont
	{
		get { return xAxisLabelStyle.font; }
		set
		{
			xAxisLabelStyle.font = value;
			yAxisLabelStyle.font = value;
		}
	}

	public Color AxisLabelTextColor
	{
		get { return xAxisLabelStyle.normal.textColor; }
		set
		{
			xAxisLabelStyle.normal.textColor = value;
			yAxisLabelStyle.normal.textColor = value;
		}
	}

	public Rect Frame
	{
		get { return frame; }
	}

    /// <summary>
    /// Moves bounds and graphRect with the frame, keeping their offsets from it, without
    /// recomputing labels, whose rects are relative to the graph. For example, with frame x 10 and
    /// graphRect x 40, moving to origin x 110 gives graphRect x 140.
    /// </summary>
    public virtual Vector2 FrameOrigin
	{
		get { return new Vector2(frame.x, frame.y); }
		set
		{
			bounds.x = value.x + (bounds.x - frame.x);
			bounds.y = value.y + (bounds.y - frame.y);
			graphRect.x = value.x + (graphRect.x - frame.x);
			graphRect.y = value.y + (graphRect.y - frame.y);
			guiGraphRect = Calc.RectToGUI(graphRect);

			// frame must change after the offsets above, which read its old position.
			frame.x = value.x;
			frame.y = value.y;

			LayoutToggleAutoRangeButton();
		}
	}

	void Start()
	{
		OnGraphStart();
	}

	/// <summary>
	/// The inline shader draws vertex colours with alpha blending and without depth writes or
	/// culling, as the GL line and quad calls need; the material is hidden and excluded from saving
	/// and unloading.
	/// </summary>
	void Awake()
	{
		if (gridMaterial == null)
		{
			gridMaterial = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass {   BindChannels { Bind \"Color\",color }   Blend SrcAlpha OneMinusSrcAlpha   ZWrite Off Cull Off Fog { Mode Off }} } }");
			gridMaterial.hideFlags = HideFlags.HideAndDontSave;
			gridMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}

		OnAwake();
	}
	
	protected virtual void OnAwake() { }
	
	/// <summary>
	/// ResetAll restores the initial range and clears the pause and record state; reassigning
	/// LabelIndent to itself applies the indent as padding on the freshly configured label style
	/// and marks the caption for layout.
	/// </summary>
	protected virtual void OnGraphStart()
	{
		ResetAll();

		labelStyle.font = Resources.Load("Fonts/DIN 13") as Font;
		labelStyle.normal.textColor = new Color(63f / 255, 63f / 255, 63f / 255, 1);
		labelStyle.clipping = TextClipping.Clip;
		labelStyle.normal.background = ResourceLoader.Instance.Get("gui/graph_label") as Texture2D;

		LabelIndent = labelIndent;
		
		toggleAutorangeButton.Title = "Autorange";
		toggleAutorangeButton.ButtonKind = ToggleButton.Kind.Bulb;
		toggleAutorangeButton.ToggleState = autoAdjustsYAxisRange ? ToggleButton.ToggleStateType.On : ToggleButton.ToggleStateType.Off;
	}
	
	void Update()
	{
		OnGraphUpdate();
	}

    /// <summary>
    /// Opacity steps toward targetOpacity once per frame through Calc.TargetOpacity, and nothing
    /// changes once they match.
    /// </summary>
    protected virtual void OnGraphUpdate()
	{
		if (opacity != targetOpacity)
			opacity = Calc.TargetOpacity(opacity, targetOpacity);
	}

	void OnPostRender()
	{
		OnGraphPostRender();
	}

	/// <summary>
	/// Runs after the camera renders, in pixel coordinates with y up, using graphRect and the label
	/// data from the latest layout pass.
	/// </summary>
	protected virtual void OnGraphPostRender()
	{
		// Draw grid lines.
		if (visible)
		{
			gridMaterial.SetPass(0);
			GL.PushMatrix();
			GL.LoadPixelMatrix();
			
			if (showBackground)
			{
				// The top edge uses backgroundTopColor and the bottom edge backgroundBottomColor,
				// giving a vertical gradient; both are tinted when the GUI is disabled.
				GL.Begin(GL.QUADS);
				GL.Color(guiEnabled ? backgroundTopColor : disabledGUITintColor * backgroundTopColor);
				GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0);
				GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
				GL.Color(guiEnabled ? backgroundBottomColor : disabledGUITintColor * backgroundBottomColor);
				GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0);
				GL.Vertex3(graphRect.x, graphRect.y, 0);
                if (axisLabelsY.Count > 0)
                {
                    GL.Color(new Color(0, 0, 0, 0.2f));
                    for (int i = 0; i < axisLabelsY.Count; i++)
                    {
                        AxisLabel label = axisLabelsY[i];
                        if (label.Valid)
                        {
                            float remainingHeight = label.AlignedGridLine + label.DashedGridLineStep;
                            bool drawPaddingQuad = true;
                            if (label.DashedGridLineCount == 0)
                            {
                                drawPaddingQuad = remainingHeight >= graphRect.height;
                                if (drawPaddingQuad)
                                    remainingHeight = graphRect.height;
                            }
                            if (drawPaddingQuad)
                            {
                                GL.Vertex3(graphRect.x, graphRect.y + label.GridLine, 0);
                                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + label.GridLine, 0);
                                float quadTopY = remainingHeight + graphRect.y;
                                GL.Vertex3(graphRect.x + graphRect.width, quadTopY, 0);
                                GL.Vertex3(graphRect.x, quadTopY, 0);
                            }
                        }
                    }
                }
				GL.End();
			}
			
			GL.Begin(GL.LINES);
			GL.Color(guiEnabled ? gridLineColor : disabledGUITintColor * gridLineColor);
            // graphRectBL holds the right edge x and the top edge y of graphRect.
            Vector2 graphRectBL = new Vector2(graphRect.x + graphRect.width, graphRect.y + graphRect.height);
            // Vertices are emitted in pairs because GL.LINES draws one segment per two vertices.
            if (drawBorder)
            {
                // Bottom side.
                GL.Vertex3(graphRect.x, graphRect.y, 0);
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0);
                // Right side.
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0);
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
                // Top side.
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
                GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0);
                // Left side.
                GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0);
                GL.Vertex3(graphRect.x, graphRect.y, 0);
            }
            
			float rectTopY = graphRect.y + graphRect.height;
			// Each valid x label draws a full-height solid line at its grid line, then
			// DashedGridLineCount dashed lines spaced DashedGridLineStep apart, to the right of
			// its aligned grid line.
			if (showXGrid)
				for (int i = 0; i < axisLabelsX.Count; i++)
				{
					AxisLabel label = axisLabelsX[i];
					if (label.Valid)
					{
						GL.Vertex3(graphRect.x + label.GridLine, rectTopY, 0);
						GL.Vertex3(graphRect.x + label.GridLine, graphRect.y, 0);
						
						float glIntermediaryGridLine = graphRect.x + label.AlignedGridLine + label.DashedGridLineStep;
						for (int j = 0; j < label.DashedGridLineCount; j++)
						{
							// useOwnContext is false because the enclosing GL.Begin(GL.LINES) is
							// still open.
							DrawVerticalDashedLine(glIntermediaryGridLine, graphRect.y, graphRectBL.y, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, gridDashedLineColor, false);
							glIntermediaryGridLine += label.DashedGridLineStep;
						}
					}
				}

			// Each valid y label draws a full-width solid line and, when counted, a single dashed
			// line half a label step above its aligned grid line.
			if (showYGrid)
				for (int i = 0; i < axisLabelsY.Count; i++)
				{
					AxisLabel label = axisLabelsY[i];
					if (label.Valid)
					{
						float glGridLine = graphRect.y + label.GridLine;
						GL.Vertex3(graphRect.x, glGridLine, 0);
						GL.Vertex3(graphRectBL.x, glGridLine, 0);
						if (label.DashedGridLineCount > 0)
							DrawHorizontalDashedLine(graphRect.y + label.AlignedGridLine + label.DashedGridLineStep, graphRect.x, graphRectBL.x, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, gridDashedLineColor, false);
					}
				}
			
			GL.End();
			GL.PopMatrix();
		}
	}
	
    protected virtual void OnGraphGUI()
	{
		if (layoutFlags != LayoutFlags.None)
			ProcessLayoutFlags();
		GUI.depth = guiDepth;
	}
	
	void OnGUI()
	{
		OnGraphGUI();
	}
	
	/// <summary>
	/// Builds x labels and their sizes but not their positions; LayoutXAxisLabels places them
	/// later. The count is floor(range / interval) + 2, so 0..100 with step 30 gives 5 labels at 0,
	/// 30, 60, 90 and 100, the last pinned to axisMax by GetXAxisLabel. With 0..120 and step 30 the
	/// count is 6, and indices 4 and 5 both hold 120.
	/// </summary>
	protected void CalculateXAxisLabels()
	{		
		float axisLength = axisMax.x - axisMin.x;
		float numLabels = axisLength/axisLabelInterval.x;
		numAxisLabelsXInt = Mathf.FloorToInt(numLabels) + 2;

		axisLabelsX.Clear();

		// Text height is measured on a sample string with ascenders and descenders, so every label
		// gets the same height whatever its characters.
		float textHeight = xAxisLabelStyle.CalcSize(new GUIContent("Aypqj")).y;
		
		Vector2 labelBackDimensions = new Vector2(xAxisLabelStyle.normal.background.width, xAxisLabelStyle.normal.background.height);
		// Label boxes keep the background texture's aspect ratio, e.g. a 64x32 texture gives ratio
		// 2.
		float textureWidthRatio = labelBackDimensions.x/labelBackDimensions.y;
		
		xAxisMaxLabelSize.x = 0;
		xAxisMaxLabelSize.y = 0;
		Rect labelRect = new Rect(0, 0, 0, 0);
		for (int i = 0; i < numAxisLabelsXInt; i++)
		{
			AxisLabel label = GetXAxisLabel(i);
			
			if (showAxisLabelsX)
			{
				float textWidth = xAxisLabelStyle.CalcSize(new GUIContent(label.Text)).x;
				// Percent padding divides instead of adding: 40 px of text with 0.1 gives 40 / 0.8
				// = 50 px, while a fixed padding of 3 gives 46 px.
				if (xAxisLabelHPaddingIsPercent)
					labelRect.width = textWidth / (1 - 2*xAxisLabelPadding.x);
				else
					labelRect.width = textWidth + 2*xAxisLabelPadding.x;
				
				// Unless shrinking is allowed, a label is never narrower than the texture, e.g. 46
				// px grows to 64 px, and its height then becomes 32 at ratio 2.
				if (!allowXAxisLabelBackgroundShrinking && labelRect.width < labelBackDimensions.x)
					labelRect.width = labelBackDimensions.x;
				
				labelRect.height = labelRect.width/textureWidthRatio;
				
				float textBoxHeight = textHeight + xAxisLabelPadding.y*2;
				if (xAxisLabelVPaddingIsPercent)
					textBoxHeight = textHeight / (1 - 2*xAxisLabelPadding.y);
				// If the height from the aspect ratio cannot fit the text plus padding, the height
				// wins and the width is regrown to keep the ratio.
				if (labelRect.height < textBoxHeight)
				{
					labelRect.height = textBoxHeight;
					labelRect.width = labelRect.height*textureWidthRatio;
				}
				
				// Tracks the largest label so that keepXAxisLabelsSameSize and the graph margins
				// can use it.
				if (xAxisMaxLabelSize.y < labelRect.height)
					xAxisMaxLabelSize.y = labelRect.height;
				if (xAxisMaxLabelSize.x < labelRect.width)
					xAxisMaxLabelSize.x = labelRect.width;
				
				label.Visible = true;
				label.Rect = labelRect;
			}
			else
				label.Visible = false;
			
			axisLabelsX.Add(label);
		}
	}

	/// <summary>
	/// Positions one x label centred on its value along the bottom edge of the GUI graph rect and
	/// derives its grid lines. With 0..120, width 480 and interval 30, value 30 gives fraction
	/// 0.25, a grid line at 120 px and a dashed step of 30/3/120*480 = 40 px, with dashed lines at
	/// 160 and 200, both inside (0, 480), so the count is 2. Value 120 gives an aligned line at
	/// 480, and 520 falls outside, so its count is 0.
	/// </summary>
	protected void LayoutXAxisLabel(int index)
	{
		AxisLabel axisLabel = axisLabelsX[index];
		Vector2 origin = axisLabel.Origin;
		Vector2 size = axisLabel.Size;
		float fraction = (float) (axisLabel.Value - axisMin.x)/(axisMax.x - axisMin.x);
		if (showAxisLabelsX)
		{
			// Should we overwrite all labels to have the same width? (Shorter labels end up taking up more vertical space than their size.y says...)
			if (keepXAxisLabelsSameSize)
			{
				size.y = xAxisMaxLabelSize.y;
				size.x = xAxisMaxLabelSize.x;
				axisLabel.Size = size;
			}
	
			// The origin is relative to guiGraphRect; OnPostGUI adds guiGraphRect's x and y when
			// drawing.
			origin.x = fraction*guiGraphRect.width - axisLabel.Rect.width/2;
			origin.y = guiGraphRect.height - axisLabel.Rect.height/2;
			
			axisLabel.Origin = origin;
		}
		
		axisLabel.GridLine = fraction*graphRect.width;

		// Two dashed lines at most are counted, at one third and two thirds of the interval past
		// the aligned line.
		float intermediaryLabelIncrement = axisLabelInterval.x/3;
		intermediaryLabelIncrement /= (axisMax.x - axisMin.x);

		int numLabelsToDraw = 0;

		intermediaryLabelIncrement *= graphRect.width;
		float alignedGridLine = (axisLabel.AlignedValue - axisMin.x)/(axisMax.x - axisMin.x) * graphRect.width;
		axisLabel.AlignedGridLine = alignedGridLine;

		alignedGridLine += intermediaryLabelIncrement;
		if (alignedGridLine > 0 && alignedGridLine < graphRect.width)
			numLabelsToDraw++;

		alignedGridLine += intermediaryLabelIncrement;
		if (alignedGridLine > 0 && alignedGridLine < graphRect.width)
			numLabelsToDraw++;

		axisLabel.DashedGridLineStep = intermediaryLabelIncrement;
		axisLabel.DashedGridLineCount = numLabelsToDraw;

		axisLabelsX[index] = axisLabel;
	}

	/// <summary>
	/// Places the first and last labels before the middle ones; xAxisLabelsOverlap records whether
	/// any neighbouring pair intersects and drives the interval doubling in ProcessLayoutFlags.
	/// </summary>
	protected void LayoutXAxisLabels()
	{
		xAxisLabelsOverlap = false;
		
		if (showAxisLabelsX)
		{
			LayoutXAxisLabel(0);
			LayoutXAxisLabel(axisLabelsX.Count - 1);
			
			if (axisLabelsX.Count > 2)
				xAxisLabelsOverlap = Calc.RectsIntersectStrict(axisLabelsX[0].Rect, axisLabelsX[1].Rect);
			
			for (int i = 1; i < axisLabelsX.Count - 1; i++)
			{
				LayoutXAxisLabel(i);
				
				if (!xAxisLabelsOverlap)
					xAxisLabelsOverlap = Calc.RectsIntersectStrict(axisLabelsX[i].Rect, axisLabelsX[i - 1].Rect);
			}
			
			// The second-to-last label is hidden when it collides with the last, which is pinned
			// to axisMax and may sit very close to it or, for a range that is an exact multiple of
			// the interval, at the same value.
			if (axisLabelsX.Count > 2)
			{
				AxisLabel label = axisLabelsX[axisLabelsX.Count - 2];
				label.Visible = !Calc.RectsIntersectStrict(axisLabelsX[axisLabelsX.Count - 2].Rect, axisLabelsX[axisLabelsX.Count - 1].Rect);
				axisLabelsX[axisLabelsX.Count - 2] = label;
			}
		}
	}
	
	/// <summary>
	/// Asks Calc.GetGraphAxisParams for an axis with about numLabelsDesired labels over the current
	/// y range, reports the returned min, max and step, and turns numLabelsDesired into the inner
	/// label count (total minus the two ends) before appending those inner labels.
	/// </summary>
	protected void CalculateIntermediaryYAxisLabels(ref int numLabelsDesired, out float realYAxisMin, out float realYAxisMax, out float increment)
	{
		Calc.GraphAxis axisParams = Calc.GetGraphAxisParams(axisMin.y, axisMax.y, numLabelsDesired, 0f);
		numLabelsDesired = axisParams.numLabels - 2;
		realYAxisMin = axisParams.min;
		realYAxisMax = axisParams.max;
		increment = axisParams.increment;
		CalculateIntermediaryYAxisLabels(axisParams);
	}

    /// <summary>
    /// Appends labels for indices 1 to numLabels-2, the end labels being supplied by the caller,
    /// e.g. min 0, increment 0.25 and numLabels 6 append 0.25, 0.5, 0.75 and 1.0. Each starts
    /// visible but with Valid false, which LayoutYAxisLabelsStrict then decides; their measured
    /// sizes also grow yAxisMaxLabelSize.
    /// </summary>
    protected void CalculateIntermediaryYAxisLabels(Calc.GraphAxis graphAxis)
    {
        Rect labelRect = new Rect(0, 0, 0, 0);

        AxisLabel label;
        label = new AxisLabel();
        label.Visible = true;

        // Create labels.
        for (int i = 1; i < graphAxis.numLabels - 1; i++)
        {
            float labelValue = graphAxis.min + graphAxis.increment * i;

            label.Text = string.Format(yAxisLabelFormatString, labelValue);
            label.Value = labelValue;
            label.AlignedValue = labelValue;
            CalculateYAxisLabelDimensions(label.Text, ref labelRect);
            label.Rect = labelRect;
            axisLabelsY.Add(label);
        }
    }
	
	/// <summary>
	/// Builds the y label format by placing the precision string after placeholder index 0 and
	/// appending the units.
	/// </summary>
	protected string CalculateYAxisLabelFormatString()
	{
		string format_y;
		
		format_y = Calc.GetPrecisionString((int)axisLabelPrecision.y);			
		format_y = "{0" + format_y + "}";
		if (yAxisUnits != string.Empty)
			format_y += yAxisUnits;
		
		return format_y;
	}
	
	/// <summary>
	/// Smart mode searches for the densest y labelling that fits. Starting from 3 desired labels
	/// and adding one per pass, it rebuilds the axisMin label, the inner labels and the axisMax
	/// label, refits graphRect and runs LayoutYAxisLabelsStrict until that reports an overlap. It
	/// then rebuilds the previous pass's labels from its saved min, max and step, or, when the pass
	/// had at most one inner label, removes the label at index 1. Otherwise it uses evenly spaced
	/// labels from axisLabelInterval.
	/// </summary>
	protected void CalculateAndLayoutYAxisLabels()
	{
		if (useSmartYAxisLabels && showAxisLabelsY)
		{
			yAxisLabelFormatString = CalculateYAxisLabelFormatString();

			// Texture size and ratio must be set before any label is measured, because
			// CalculateYAxisLabelSize reads them.
			yAxisLabelBgSize = new Vector2(yAxisLabelStyle.normal.background.width, yAxisLabelStyle.normal.background.height);
			yAxisLabelBgTextureRatio = yAxisLabelBgSize.x / yAxisLabelBgSize.y;

			yAxisMaxLabelSize.x = 0;
			yAxisMaxLabelSize.y = 0;

			// Create initial extreme labels.
			AxisLabel label;
			// One struct is reused for both end labels; both are valid and visible, and their text
			// and value are filled in on each pass.
			label = new AxisLabel();
			label.Visible = true;
			label.Valid = true;

			string labelText = string.Format(yAxisLabelFormatString, axisMin.y);
			Rect labelRect = new Rect(0, 0, 0, 0);
			CalculateYAxisLabelDimensions(labelText, ref labelRect);

			string labelText2 = string.Format(yAxisLabelFormatString, axisMax.y);
			Rect labelRect2 = new Rect(0, 0, 0, 0);
			CalculateYAxisLabelDimensions(labelText2, ref labelRect2);

			int numAxisLabels = 3;
			bool outOfSpace = false;
			float prevAxisMin = 0, prevAxisMax = 0, prevIncrement = 0;
			Vector2 prevYAxisMaxLabelSize = new Vector2(0, 0);

			// On each pass, prevNumAxisLabels carries the desired count into the call and comes
			// back holding that pass's inner label count, while numLabels keeps the previous
			// pass's inner count for the fallback.
			int prevNumAxisLabels = numAxisLabels;
			while (!outOfSpace)
			{
				// Layout the new labels.
				axisLabelsY.Clear();

				label.Text = labelText;
				label.Rect = labelRect;
				label.Value = axisMin.y;
				axisLabelsY.Add(label);

				float realYAxisMin, realYAxisMax, yAxisIncrement;
				int numLabels = prevNumAxisLabels;
				prevNumAxisLabels = numAxisLabels;
				CalculateIntermediaryYAxisLabels(ref prevNumAxisLabels, out realYAxisMin, out realYAxisMax, out yAxisIncrement);
				// The list holds a copy, so the aligned minimum is written back through a fresh
				// read.
				label = axisLabelsY[0];
				label.AlignedValue = realYAxisMin;
				axisLabelsY[0] = label;

				// label still carries index 0's other fields; only rect, text, value and aligned
				// value change for the max label.
				label.Rect = labelRect2;
				label.Text = labelText2;
				label.Value = axisMax.y;
				label.AlignedValue = realYAxisMax;
				axisLabelsY.Add(label);
				
				// Margins depend on the widest and tallest labels measured so far, so graphRect is
				// refitted before the strict layout test.
				AdjustGraphRectAlongXAxis();
                AdjustGraphRectAlongYAxis();
                yAxisIntermediaryLabelIncrement = yAxisIncrement;

				outOfSpace = !LayoutYAxisLabelsStrict();

				if (outOfSpace)
				{
					// Rebuilds with the previous pass's axis; numLabels + 2 restores the total
					// count including the end labels, e.g. 3 inner labels give 5.
					if (prevNumAxisLabels > 1)
					{
						axisLabelsY.Clear();
						label.Text = labelText;
						label.Rect = labelRect;
						label.Value = axisMin.y;
						label.AlignedValue = prevAxisMin;
						axisLabelsY.Add(label);


						Calc.GraphAxis axisParams;
						axisParams = new Calc.GraphAxis();
						axisParams.numLabels = numLabels + 2;
						axisParams.min = prevAxisMin;
						axisParams.max = prevAxisMax;
						axisParams.increment = prevIncrement;
						CalculateIntermediaryYAxisLabels(axisParams);

						label.Rect = labelRect2;
						label.Text = labelText2;
						label.Value = axisMax.y;
						label.AlignedValue = prevAxisMax;
						axisLabelsY.Add(label);
						
						AdjustGraphRectAlongXAxis();
                        AdjustGraphRectAlongYAxis();
                        yAxisIntermediaryLabelIncrement = prevIncrement;

						// Do not call LayoutGraph(), since we already did the layout and only removed the labels which overlapped.
						LayoutYAxisLabelsStrict();
					}
					else
						axisLabelsY.RemoveRange(1, 1);
				}
					
				// Saved for a possible fallback on the next pass; yAxisMaxLabelSize only grows
				// across passes, since it is reset once before the loop.
				prevAxisMin = realYAxisMin;
				prevAxisMax = realYAxisMax;
				prevIncrement = yAxisIncrement;
				prevYAxisMaxLabelSize = yAxisMaxLabelSize;

				numAxisLabels++;
			}
		}
		else
		{
			// Fixed-interval mode measures the labels, refits the rect and then positions every
			// label.
			CalculateYAxisLabels();
			AdjustGraphRectAlongXAxis();
			AdjustGraphRectAlongYAxis();
			LayoutYAxisLabels();
		}
	}

	/// <summary>
	/// Places one y label centred on its grid line at the left or right edge of the GUI graph rect.
	/// GUI y grows downward, so the origin is measured from the bottom: in a 200 px rect, fraction
	/// 0.25 and a 20 px label give y = 200 - 10 - 50 = 140. The grid line is the same fraction of
	/// graphRect's height, measured up from its bottom.
	/// </summary>
	protected void LayoutYAxisLabel(int index)
	{
		AxisLabel axisLabel = axisLabelsY[index];
		Vector2 origin = axisLabel.Origin;
		Vector2 size = axisLabel.Size;
		float fraction = (float) (axisLabel.Value - axisMin.y)/(axisMax.y - axisMin.y);
		if (showAxisLabelsY)
		{
			// Should we overwrite all labels to have the same width? (Shorter labels end up taking up more vertical space than their size.y says...)
			if (keepYAxisLabelsSameSize)
			{
				size.y = yAxisMaxLabelSize.y;
				size.x = yAxisMaxLabelSize.x;
				axisLabel.Size = size;
			}
			
			
			if (!showYAxisLabelsOnTheRight)
				origin.x = -axisLabel.Rect.width/2;
			else
				origin.x = guiGraphRect.width - axisLabel.Rect.width/2;
			origin.y = guiGraphRect.height - axisLabel.Rect.height/2 - fraction*guiGraphRect.height;
			axisLabel.Origin = origin;
		}

		axisLabel.GridLine = fraction*graphRect.height;

		// The intermediate y grid line sits half a label step above the aligned line, and at most
		// one is counted; e.g. step 0.2 over 0..1 with height 200 gives 20 px.
		float intermediaryLabelIncrement = yAxisIntermediaryLabelIncrement/2;
		intermediaryLabelIncrement /= (axisMax.y - axisMin.y);

		int numLabelsToDraw = 0;

		intermediaryLabelIncrement *= graphRect.height;
		float alignedGridLine = (axisLabel.AlignedValue - axisMin.y)/(axisMax.y - axisMin.y) * graphRect.height;
		axisLabel.AlignedGridLine = alignedGridLine;

		alignedGridLine += intermediaryLabelIncrement;
		if (alignedGridLine > 0 && alignedGridLine < graphRect.height)
			numLabelsToDraw++;

		axisLabel.DashedGridLineStep = intermediaryLabelIncrement;
		axisLabel.DashedGridLineCount = numLabelsToDraw;

		axisLabelsY[index] = axisLabel;
	}

	/// <summary>
	/// Lays out the end labels, then each inner label in order, and returns false as soon as an
	/// inner label from index 2 on intersects the one below it, leaving the rest un-laid-out. Inner
	/// labels whose grid line is at or above the top, or whose dashed coverage stays at or below
	/// the bottom, become invalid and hidden. Labels that only collide with an end label stay valid
	/// but hidden, and index 1 never causes failure.
	/// </summary>
	protected bool LayoutYAxisLabelsStrict()
	{
		bool isLayoutSuccesful = true;
		
		LayoutYAxisLabel(0);
		LayoutYAxisLabel(axisLabelsY.Count - 1);
		if (axisLabelsY.Count > 2)
		{
			LayoutYAxisLabel(1);
			AxisLabel tempLabel = axisLabelsY[1];
			tempLabel.Valid = true;

			if (tempLabel.GridLine >= graphRect.height
				|| tempLabel.AlignedGridLine + tempLabel.DashedGridLineCount * tempLabel.DashedGridLineStep <= 0)
				tempLabel.Valid = false;
			else if (Calc.RectsIntersectStrict(axisLabelsY[0].Rect, tempLabel.Rect)
			         || (axisLabelsY.Count == 3 && Calc.RectsIntersectStrict(axisLabelsY[2].Rect, axisLabelsY[1].Rect)))
				tempLabel.Visible = false;
			
			axisLabelsY[1] = tempLabel;
		}
			
		for (int i = 2; i < axisLabelsY.Count - 1; i++)
		{
			LayoutYAxisLabel(i);
			
			if (Calc.RectsIntersectStrict(axisLabelsY[i].Rect, axisLabelsY[i - 1].Rect))
			{
				isLayoutSuccesful = false;
				break;
			}

			AxisLabel tempLabel = axisLabelsY[i];
			tempLabel.Valid = true;
			
			if (tempLabel.GridLine >= graphRect.height
				|| tempLabel.AlignedGridLine + tempLabel.DashedGridLineCount * tempLabel.DashedGridLineStep <= 0)
				tempLabel.Valid = false;
			else if (Calc.RectsIntersectStrict(axisLabelsY[axisLabelsY.Count - 1].Rect, axisLabelsY[i].Rect))
				tempLabel.Visible = false;

			axisLabelsY[i] = tempLabel;
		}

		return isLayoutSuccesful;
	}

    /// <summary>
    /// Uses the same sizing rule as CalculateXAxisLabels, but with the y padding and background
    /// fields, which must already be set; only the width and height of labelRect change.
    /// </summary>
    protected void CalculateYAxisLabelSize(string labelText, ref Rect labelRect)
    {
        Vector2 labelTextSize = yAxisLabelStyle.CalcSize(new GUIContent(labelText));
        if (yAxisLabelHPaddingIsPercent)
            labelRect.width = labelTextSize.x / (1 - 2 * yAxisLabelPadding.x);
        else
            labelRect.width = labelTextSize.x + 2 * yAxisLabelPadding.x;
        if (!allowYAxisLabelBackgroundShrinking && labelRect.width < yAxisLabelBgSize.x)
            labelRect.width = yAxisLabelBgSize.x;
        labelRect.height = labelRect.width / yAxisLabelBgTextureRatio;
        float textBoxHeight = labelTextSize.y + yAxisLabelPadding.y * 2;
        if (yAxisLabelVPaddingIsPercent)
            textBoxHeight = labelTextSize.y / (1 - 2 * yAxisLabelPadding.y);
        if (labelRect.height < textBoxHeight)
        {
            labelRect.height = textBoxHeight;
            labelRect.width = labelRect.height * yAxisLabelBgTextureRatio;
        }
    }

    /// <summary>
    /// Measures a label and grows yAxisMaxLabelSize to cover it.
    /// </summary>
    protected void CalculateYAxisLabelDimensions(string labelText, ref Rect labelRect)
	{
        CalculateYAxisLabelSize(labelText, ref labelRect);

        if (yAxisMaxLabelSize.y < labelRect.height)
            yAxisMaxLabelSize.y = labelRect.height;
        if (yAxisMaxLabelSize.x < labelRect.width)
            yAxisMaxLabelSize.x = labelRect.width;
	}

	/// <summary>
	/// Remeasures an existing label in place and writes the copy back.
	/// </summary>
	protected void CalculateYAxisLabelDimensions(int labelIndex)
	{
		AxisLabel label = axisLabelsY[labelIndex];
		Rect labelRect = label.Rect;
		CalculateYAxisLabelDimensions(label.Text, ref labelRect);
		label.Rect = labelRect;
		axisLabelsY[labelIndex] = label;
	}
	
	/// <summary>
	/// Builds fixed-interval y labels from axisMin.y upward: range 0..1 with interval 0.2 gives
	/// floor(1 / 0.2) + 1 = 6 labels when the quotient is 5. When the interval is auto-adjusted and
	/// the range has moved from its initial values, the count stays 0 and the list is left empty.
	/// </summary>
	protected void CalculateYAxisLabels()
	{		
		float axisDistance = axisMax.y - axisMin.y;
		int numLabels = 0;
		
		if (!autoAdjustsYAxisLabelInterval || (Mathf.Approximately(initialAxisMin.y, axisMin.y) && Mathf.Approximately(initialAxisMax.y, axisMax.y)))
		{
			numAxisLabelsY = axisDistance / axisLabelInterval.y;
			numLabels = Mathf.FloorToInt(numAxisLabelsY) + 1;
		}
		
		axisLabelsY.Clear();
		
		if (numLabels > 0)
		{
			float textHeight = yAxisLabelStyle.CalcSize(new GUIContent("Aypqj")).y;

			yAxisLabelFormatString = Calc.GetPrecisionString((int)axisLabelPrecision.y);			
			yAxisLabelFormatString = "{0" + yAxisLabelFormatString + "}";
			yAxisLabelBgSize = new Vector2(yAxisLabelStyle.normal.background.width, yAxisLabelStyle.normal.background.height);
            yAxisLabelBgTextureRatio = yAxisLabelBgSize.x / yAxisLabelBgSize.y;
			yAxisMaxLabelSize.x = 0;
			yAxisMaxLabelSize.y = 0;
			if (yAxisUnits != string.Empty)
				yAxisLabelFormatString += yAxisUnits;

			// Fixed mode uses the full label interval as the step, so LayoutYAxisLabel places the
			// dashed line halfway between labels.
			yAxisIntermediaryLabelIncrement = axisLabelInterval.y;

			string labelText;
			AxisLabel label;
			label = new AxisLabel();
			label.Valid = true;
			Rect labelRect = new Rect(0, 0, 0, 0);
			for (int i = 0; i < numLabels; i++)
			{
				float value = axisMin.y + axisLabelInterval.y*i;
				label.Value = value;
				label.AlignedValue = value;

				labelText = string.Format(yAxisLabelFormatString, value);
				label.Text = labelText;
				
				CalculateYAxisLabelDimensions(labelText, ref labelRect);
				
				if (showAxisLabelsY)
				{
					label.Visible = true;
					label.Rect = labelRect;
				}
				else
					label.Visible = false;
				
				axisLabelsY.Add(label);
			}
			
			// With labels hidden, a zero max size keeps the margins from reserving room for them.
			if (!showAxisLabelsY)
			{
				yAxisMaxLabelSize.x = 0;
				yAxisMaxLabelSize.y = 0;
			}
		}
	}

	protected void LayoutYAxisLabels()
	{
		if (axisLabelsY.Count > 0)
			for (int i = 0; i < axisLabelsY.Count; i++)
				LayoutYAxisLabel(i);
	}
	
	/// <summary>
	/// Draws dashes upward from the lower y, swapping the ends if they are given reversed; each
	/// dash is segmentSize long and is followed by segmentSpacing. For a 100 px span with 5 and 3,
	/// floor(100 / 8) = 12 dashes end at 96, and a final 4 px dash reaches 100; a leftover under 1
	/// px is dropped. With useOwnContext false, the caller must already be inside
	/// GL.Begin(GL.LINES).
	/// </summary>
	protected static void DrawVerticalDashedLine(float x, float yLower, float yUpper, float segmentSize, float segmentSpacing, Color lineColor, bool useOwnContext)
	{
		if (yUpper < yLower)
		{
			float temp = yLower;
			yLower = yUpper;
			yUpper = temp;
		}

		if (useOwnContext)
			GL.Begin(GL.LINES);
		GL.Color(lineColor);

		for (int count = Mathf.FloorToInt((yUpper - yLower)/(segmentSize + segmentSpacing)); count > 0; count--)
		{
			GL.Vertex3(x, yLower, 0);
			yLower += segmentSize;
			GL.Vertex3(x, yLower, 0);
			yLower += segmentSpacing;
		}

		// Do not draw segment if it's size is less than 1 pixel.
		if (yUpper - yLower >= 1)
		{
			GL.Vertex3(x, yLower, 0);
			yLower += yUpper - yLower;
			GL.Vertex3(x, yLower, 0);
		}

		if (useOwnContext)
			GL.End();
	}

	/// <summary>
	/// Horizontal counterpart of DrawVerticalDashedLine, with the same dash rule, running left to
	/// right.
	/// </summary>
	protected static void DrawHorizontalDashedLine(float y, float xLeft, float xRight, float segmentSize, float segmentSpacing, Color lineColor, bool useOwnContext)
	{
		if (xRight < xLeft)
		{
			float temp = xLeft;
			xLeft = xRight;
			xRight = temp;
		}

		if (useOwnContext)
			GL.Begin(GL.LINES);
		GL.Color(lineColor);

		for (int count = Mathf.FloorToInt((xRight - xLeft) / (segmentSize + segmentSpacing)); count > 0; count--)
		{
			GL.Vertex3(xLeft, y, 0);
			xLeft += segmentSize;
			GL.Vertex3(xLeft, y, 0);
			xLeft += segmentSpacing;
		}

		// Do not draw segment if it's size is less than 1 pixel.
		if (xRight - xLeft >= 1)
		{
			GL.Vertex3(xLeft, y, 0);
			xLeft += xRight - xLeft;
			GL.Vertex3(xLeft, y, 0);
		}

		if (useOwnContext)
			GL.End();
	}

	/// <summary>
	/// Pauses plotting signals on graph (as opposed to stopping gelivf).
	/// </summary>
	/// <returns><c>true</c>, if graph was successfully paused, <c>false</c> otherwise.</returns>
	public virtual bool Pause()
	{
		// Pausing needs a running, unpaused graph; otherwise it returns false and changes nothing.
		bool success = false;
		if (!paused && recording)
		{
			paused = true;
			success = true;
		}
		return success;
	}

	/// <summary>
	/// Resumes plotting signals on graph; relies on gelivf running.
	/// </summary>
	/// <returns><c>true</c>, if graph was successfully resumed, <c>false</c> otherwise.</returns>
	public virtual bool Resume()
	{
		// Resuming needs a graph that is both running and paused.
		bool success = false;
		if (paused && recording)
		{
			paused = false;
			success = true;
		}
		return success;
	}

	/// <summary>
	/// Starts graph from beginning.
	/// </summary>
	/// <returns><c>true</c>, if graph was started, <c>false</c> otherwise.</returns>
	public virtual bool Run()
	{
		// Succeeds once until ResetAll clears recording, and leaves paused untouched.
		bool success = false;
		if (!recording)
		{
			recording = true;
			success = true;
		}
		return success;
	}

	/// <summary>
	/// Gets a value indicating whether this graph is running.
	/// </summary>
	/// <value><c>true</c> if is running; otherwise, <c>false</c>.</value>
	public bool IsRunning
	{
		get { return recording; }
		// The setter does nothing; recording changes only through Run and ResetAll.
		private set { }
	}

	/// <summary>
	/// Resets the graph to the values at start.
	/// </summary>
	public virtual void ResetAll()
	{
		// Assigning through the properties applies preserveXAxisRange and schedules layout; the
		// explicit LayoutEntireGraph call repeats that scheduling.
		AxisMin = initialAxisMin;
		AxisMax = initialAxisMax;
		LayoutEntireGraph();
		paused = false;
		recording = false;
	}

	protected void LayoutEntireGraphImmediately()
	{
		// Flags that were pending before the call are restored afterwards, so work that was
		// already scheduled still runs on the next pass.
		LayoutFlags preservedFlags = layoutFlags;
		LayoutEntireGraph();
		ProcessLayoutFlags();
		layoutFlags = preservedFlags;
	}

	/// <summary>
	/// Only schedules work; nothing is recomputed until ProcessLayoutFlags runs.
	/// </summary>
	protected void LayoutEntireGraph()
	{
		layoutFlags |= LayoutFlags.XAxisLabels | LayoutFlags.YAxisLabels | LayoutFlags.ToggleAutoRangeButton;
	}

	protected void LayoutGraphAlongXAxis()
	{
		layoutFlags |= LayoutFlags.XAxisLabels | LayoutFlags.ToggleAutoRangeButton;
	}

	protected void LayoutGraphAlongYAxis()
	{
		layoutFlags |= LayoutFlags.YAxisLabels | LayoutFlags.ToggleAutoRangeButton;
	}

	/// <summary>
	/// Shrinks graphRect vertically by the taller of the x and y label heights, half at the bottom
	/// and half at the top, so that labels centred on the edges fit; bounds height 300 with label
	/// heights 20 and 24 gives height 276, with y raised by 12.
	/// </summary>
	private void AdjustGraphRectAlongYAxis()
	{
		// Give 50% extra (bigger) y axis label's height and origin.
		graphRect.y = bounds.y;
		graphRect.height = bounds.height;
		float labelHeight = Mathf.Max(xAxisMaxLabelSize.y, yAxisMaxLabelSize.y);
		graphRect.height -= labelHeight;
		graphRect.y += labelHeight / 2;

		guiGraphRect = Calc.RectToGUI(graphRect);
	}

	/// <summary>
	/// Shrinks graphRect horizontally by half the widest label on each side that shows one; bounds
	/// x 0, width 400 and a widest label of 60 give x 30 and width 340. With the rightmost x label
	/// hidden, the right margin is half the y label width only.
	/// </summary>
	private void AdjustGraphRectAlongXAxis()
	{
		// Give 50% extra (bigger) x and y label width.
		graphRect.x = bounds.x;
		graphRect.width = bounds.width;
		float labelWidth = Mathf.Max(xAxisMaxLabelSize.x, yAxisMaxLabelSize.x);
		if (showLeftmostXAxisLabel)
		{
			graphRect.x += labelWidth / 2;
			graphRect.width -= labelWidth / 2;
		}
		if (showRightmostXAxisLabel)
		{
			graphRect.width -= labelWidth / 2;
		}
		else
		{
			graphRect.width -= yAxisMaxLabelSize.x / 2;
		}
		guiGraphRect = Calc.RectToGUI(graphRect);
	}

    /// <summary>
    /// Records the frame, reserves room for the autorange button by cutting its height, read back
    /// from the button's Bounds, plus 5 px off bounds, which trims the top in graphRect's y-up
    /// space, and schedules a full layout.
    /// </summary>
    public virtual void Layout(Rect rect)
	{
		frame = rect;

		// Layout the toggle autorange button on the upper right corner of the graph.
		// The y axis labels will move accordingly.
		bounds = rect;
		if (hasToggleAutoRangeButton)
		{
			Rect buttonFrame = new Rect(0, 0, rect.width, toggleAutorangeButtonPercentHeight * rect.height);
			toggleAutorangeButton.Frame = buttonFrame;
			buttonFrame = toggleAutorangeButton.Bounds;
			bounds.height -= buttonFrame.height + 5;
		}

		layoutFlags = LayoutFlags.All;
	}
	
	/// <summary>
	/// The caption size is the text size plus the indent on every side; its origin stays at 0,0
	/// inside the graph group drawn in OnPostGUI.
	/// </summary>
	protected void LayoutLabel()
	{
		Vector2 labelSize = labelStyle.CalcSize(new GUIContent(labelText));
		labelRect.width = labelSize.x + labelIndent*2;
		labelRect.height = labelSize.y + labelIndent*2;
	}

	/// <summary>
	/// The value is axisMin.x for index 0, axisMax.x for the last index, and min plus index times
	/// interval otherwise. Time axes format the truncated integer value through Calc.GetTimeLabel
	/// and ignore precision and units; other axes use the precision format plus units.
	/// </summary>
	protected virtual AxisLabel GetXAxisLabel(int labelIndex)
	{
		AxisLabel label;
		label = new AxisLabel();
		label.Valid = true;

		float value = axisMin.x;
		if (labelIndex == numAxisLabelsXInt - 1)
			value = axisMax.x;
		else if (labelIndex > 0)
			value = axisMin.x + axisLabelInterval.x*labelIndex;
		
		label.Value = value;
		label.AlignedValue = value;

		string precision = Calc.GetPrecisionString((int) axisLabelPrecision.x);			
		precision = "{0" + precision + "}";
		if (!timeX)
		{
			if (xAxisUnits != string.Empty)
				precision += xAxisUnits;
			label.Text = string.Format(precision, value);
		}
		else
		{
			label.Text = Calc.GetTimeLabel((int)value);
		}

		return label;
	}
	
	/// <summary>
	/// Draws the labels, opacity cover, caption and toggle button, offsetting the graph-relative
	/// label rects by guiGraphRect. When this graph is GUI-disabled while GUI was enabled,
	/// GUI.enabled is switched off for the duration and restored at the end.
	/// </summary>
	protected virtual void OnPostGUI()
	{
		// Draw labels.
		if (visible)
		{
			bool guiEnabledState = GUI.enabled;
			if (guiEnabledState && !guiEnabled)
                GUI.enabled = false;

			Rect labelRect;
			if (showAxisLabelsX)
			{
				// The rightmost x label is skipped when it hits the bottom y label (index 0) or
				// when showRightmostXAxisLabel is off; the leftmost is skipped by starting at
				// index 1.
				int maxXAxisLabelCount = axisLabelsX.Count;
				// If shearing will result in a rendering conflict, do not draw the rightmost label on the x axis.
				if ((showAxisLabelsY && axisLabelsX.Count > 1 && axisLabelsY.Count >= 1 && Calc.RectsIntersectStrict(axisLabelsX[axisLabelsX.Count - 1].Rect, axisLabelsY[0].Rect))
				    || !showRightmostXAxisLabel)
					maxXAxisLabelCount--;
			
				for (int i = showLeftmostXAxisLabel ? 0 : 1; i < maxXAxisLabelCount; i++)
					if (axisLabelsX[i].Visible)
					{
						labelRect = axisLabelsX[i].Rect;
						labelRect.x += guiGraphRect.x;
						labelRect.y += guiGraphRect.y;
						GUI.Label(labelRect, axisLabelsX[i].Text, xAxisLabelStyle);

					}
			}
			if (showAxisLabelsY)
				for (int i = 0; i < axisLabelsY.Count; i++)
					if (axisLabelsY[i].Visible)
					{
						labelRect = axisLabelsY[i].Rect;
						labelRect.x += guiGraphRect.x;
						labelRect.y += guiGraphRect.y;
						GUI.Label(labelRect, axisLabelsY[i].Text, yAxisLabelStyle);
					}
			
			// A cover texture drawn over the graph with alpha 1 - opacity fades it; opacity 0.3
			// draws the cover at 0.7.
			if (opacity != 1f)
			{
				GUI.color = new Color(1, 1, 1, 1 - opacity);
				GUI.DrawTexture(guiGraphRect, opacityCover);
			}
			
			// The caption is drawn inside a group at the graph's GUI rect, so labelRect's 0,0
			// origin is the graph's top-left corner.
			GUI.BeginGroup(Calc.RectToGUI(graphRect));
			GUI.Label(this.labelRect, labelText, labelStyle);
			GUI.EndGroup();

			// Handling of toggle auto range button.
			if (hasToggleAutoRangeButton)
			{
				toggleAutorangeButton.OnGUI();
				ToggleButton.ToggleStateType toggleState = toggleAutorangeButton.ToggleState;
				// hasToggleAutoRangeButton is cleared while AutoAdjustsYAxisRange is set, so that
				// setter does not toggle the button again after the click already did.
				hasToggleAutoRangeButton = false;
				if (toggleState == ToggleButton.ToggleStateType.FromOnToOff)
				{
					AutoAdjustsYAxisRange = false;
				}
				else if (toggleState == ToggleButton.ToggleStateType.FromOffToOn)
				{
					AutoAdjustsYAxisRange = true;
				}
				hasToggleAutoRangeButton = true;
			}

			if (guiEnabledState && !guiEnabled)
				GUI.enabled = true;
		}
	}
	
	/// <summary>
	/// Runs pending work in dependency order. With both axis bits set, x labels are measured, y
	/// labels are built and graphRect is refitted from both sizes, and then x labels are
	/// positioned; with only the x bit, only the horizontal margins are refitted. With
	/// preventXAxisLabelsFromOverlapping on, the x interval doubles (30, 60, 120…) and everything
	/// is rebuilt until no neighbours overlap; the field is then restored, while the current labels
	/// keep the wider spacing. Caption and button layout come last, since the button depends on
	/// graphRect.
	/// </summary>
	private void ProcessLayoutFlags()
	{
		if (IsLayoutFlagSet(LayoutFlags.XAxisLabels | LayoutFlags.YAxisLabels))
		{
			CalculateXAxisLabels();
			CalculateAndLayoutYAxisLabels();

			LayoutXAxisLabels();

			if (preventXAxisLabelsFromOverlapping)
			{
                float initialAxisLabelInterval = axisLabelInterval.x;
                while (xAxisLabelsOverlap)
                {
                	axisLabelInterval.x *= 2;
                	CalculateXAxisLabels();
                	CalculateAndLayoutYAxisLabels();
                    LayoutXAxisLabels();
                }
                axisLabelInterval.x = initialAxisLabelInterval;
			}

			ClearLayoutFlag(LayoutFlags.XAxisLabels | LayoutFlags.YAxisLabels);
		}
		else if (IsLayoutFlagSet(LayoutFlags.XAxisLabels))
		{
			CalculateXAxisLabels();
			AdjustGraphRectAlongXAxis();

			LayoutXAxisLabels();

			if (preventXAxisLabelsFromOverlapping)
			{
                float initialAxisLabelInterval = axisLabelInterval.x;
                while (xAxisLabelsOverlap)
                {
                	axisLabelInterval.x *= 2;
                	CalculateXAxisLabels();
                	CalculateAndLayoutYAxisLabels();
                    LayoutXAxisLabels();
                }
                axisLabelInterval.x = initialAxisLabelInterval;
			}

			ClearLayoutFlag(LayoutFlags.XAxisLabels);
		}
		else if (IsLayoutFlagSet(LayoutFlags.YAxisLabels))
		{
			CalculateAndLayoutYAxisLabels();

			ClearLayoutFlag(LayoutFlags.YAxisLabels);
		}
		if (IsLayoutFlagSet(LayoutFlags.Label))
		{
			LayoutLabel();
			ClearLayoutFlag(LayoutFlags.Label);
		}

		if (IsLayoutFlagSet(LayoutFlags.ToggleAutoRangeButton))
		{
			LayoutToggleAutoRangeButton();
			ClearLayoutFlag(LayoutFlags.ToggleAutoRangeButton);
		}
	}
	
	/// <summary>
	/// True only when every bit of flag is set, so the combined x and y test needs both.
	/// </summary>
	private bool IsLayoutFlagSet(LayoutFlags flag)
	{
		return ((layoutFlags & flag) == flag);
	}
	
	private void ClearLayoutFlag(LayoutFlags flag)
	{
		layoutFlags &= ~flag;
	}

    protected virtual void OnGraphDisable()
	{
	}

    protected virtual void OnGraphEnable()
	{
	}

	void OnEnable()
	{
		OnGraphEnable();
	}
	
	void OnDisable()
	{
        	OnGraphDisable();
	}
		
	/// <summary>
	/// Puts the button above the graph's top-right corner in GUI space, 5 px clear of the top edge
	/// and of the inner half of the y labels.
	/// </summary>
	private void LayoutToggleAutoRangeButton()
	{
		if (hasToggleAutoRangeButton)
			toggleAutorangeButton.Position = new Vector2(graphRect.x + graphRect.width - yAxisMaxLabelSize.x / 2 - 5 - toggleAutorangeButton.Bounds.width, guiGraphRect.y - 5 - toggleAutorangeButton.Bounds.height);
	}

	/// <summary>
	/// The value is clamped to 0..1; when a button is present, the frame is laid out again to
	/// resize the reserved strip.
	/// </summary>
	public float ToggleAutorangeButtonPercentHeight
	{
		get { return toggleAutorangeButtonPercentHeight; }
		set
		{
			toggleAutorangeButtonPercentHeight = Mathf.Clamp01(value);
			if (hasToggleAutoRangeButton)
				Layout(frame);
		}
	}
}
