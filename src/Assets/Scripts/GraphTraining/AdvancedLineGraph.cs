/*
 * Extends the training line graph with three additions: a scrollable, zoomable virtual graph
 * larger than the visible plot, a draggable two-border selection band on the y axis, and a dashed
 * base line. Property setters do little work themselves. They set bits in three flag sets, and
 * each OnLineGraphGUI pass processes layout, then calculations, then GUI actions; SetCalcFlag adds
 * dependent calculations so one change cascades in a fixed order. Positions are kept both in data
 * units (VirtualGraphExtent, scrollPos) and in pixels (virtualGraphPixelExtent, pixelScrollPos),
 * converted through the ratio of axisLabelPixelInterval to axisLabelInterval. OnLineGraphGUI
 * records the left button and drives the scroll and zoom controls, OnLineGraphUpdate hands that
 * state to HandleMouseInput for selection dragging and EventCallback notifications, and
 * OnLineGraphPrePostRender draws the band with GL.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Work flows one way per GUI pass: setters mark what is stale, ProcessLayoutFlags and
/// ProcessCalcFlags rebuild it, and drawing reads only the rects and colours they produced. Code
/// that changes a field directly without setting the matching flag leaves the view stale until
/// something else queues that work.
/// </summary>
public class AdvancedLineGraph : LineGraphTraining {
	
	/// <summary>
	/// HandleMouseInput calls this with the graph itself after each drag step that moved a border,
	/// once per border moved.
	/// </summary>
	public delegate void AdvancedGraphEventDelegate( AdvancedLineGraph sender, GraphEventType type );

    /// <summary>
    /// A band drag moves both borders and reports FirstBorderMove followed by SecondBorderMove in
    /// the same step.
    /// </summary>
    public enum GraphEventType
    {
        YAxisSelectionFirstBorderMove = 0,
        YAxisSelectionSecondBorderMove = 1,
    }

    public enum GraphConfig
    {
        Ranged = 0,
    }
	
	/// <summary>
	/// Only one holder is kept: the EventCallback setter replaces it rather than adding to it, and
	/// null means no notifications, which HandleMouseInput checks before every call.
	/// </summary>
	protected AdvancedGraphEventDelegate eventCallback;
	
    /// <summary>
    /// Fractions of the free width (x) and free height (y) that LayoutControls first gives the two
    /// zoom sliders, before both lengths are cut to the shorter of the two.
    /// </summary>
    static protected readonly float			xAxisZoombarPercentX = 0.3f;
    static protected readonly float			yAxisZoombarPercentY = 0.3f;
	
    /// <summary>
    /// Pixel gap used by LayoutControls around the scroll bars and zoom sliders and, doubled, by
    /// CommentVerticalMargin.
    /// </summary>
    static protected readonly float			controlSpacing = 10f;
	
    /// <summary>
    /// Border values in data units along y, in either order; layout code sorts and clamps copies of
    /// them into VirtualGraphExtent for drawing and leaves these values as set.
    /// </summary>
    protected float							yAxisSelectionFirstBorder;
    protected float							yAxisSelectionSecondBorder;
    /// <summary>
    /// Data-unit y of the dashed line; LayoutBaseLine clamps a copy of it into the virtual extent
    /// before mapping it to pixels.
    /// </summary>
    protected float							baseLine;
    protected int							yAxisSelectionBorderLineWidth;
    /// <summary>
    /// Dash length and gap in texture pixels; their sum is the stride of the repeating pattern,
    /// e.g. 3 + 2 = 5 pixels per dash.
    /// </summary>
    static protected readonly int			baseLineSegmentSize = 3;
    static protected readonly int			baseLineSegmentSpacing = 2;
    protected int							baseLineWidth = 1;
    protected bool							allowYAxisSelectionAdjusting = true;
    /// <summary>
    /// These two hold the configured fill colours; the Actual pair below holds what is really drawn
    /// at the band's upper and lower edges after LayoutYAxisSelection has ordered the borders and
    /// clipped the band to the view.
    /// </summary>
    protected Color							yAxisSelectionFirstColor = Color.clear;
    protected Color							yAxisSelectionSecondColor = Color.clear;
    protected Color							yAxisSelectionActualFirstColor = Color.clear;
    protected Color							yAxisSelectionActualSecondColor = Color.clear;
    protected Color							yAxisSelectionBorderColor = Color.clear;
    protected Color							baseLineColor = Color.clear;
    /// <summary>
    /// Border and band rects are stored in the bottom-left-origin screen space that
    /// GL.LoadPixelMatrix and Input.mousePosition use; a height of zero hides them from both
    /// drawing and hit-testing.
    /// </summary>
    protected Rect							yAxisSelectionFirstBorderRect = new Rect( 0, 0, 0, 0 );
    protected Rect							yAxisSelectionSecondBorderRect = new Rect( 0, 0, 0, 0 );
    protected Rect							baseLineRect = new Rect( 0, 0, 0, 0 );
    protected string						yAxisSelectionFirstBorderTitle = string.Empty;
    protected string						yAxisSelectionSecondBorderTitle = string.Empty;
    protected string						baseLineTitle = string.Empty;
    protected Rect							yAxisSelectionRect = new Rect( 0, 0, 0, 0 );
    /// <summary>
    /// The four control rects are in GUI space with a top-left origin, so HandleMouseInput tests
    /// them with a y-flipped mouse position.
    /// </summary>
    protected Rect							xAxisScrollbarRect = new Rect( 0, 0, 0, 0 );
    protected Rect							yAxisScrollbarRect = new Rect( 0, 0, 0, 0 );
    protected Rect							xAxisZoombarRect = new Rect( 0, 0, 0, 0 );
    protected Rect							yAxisZoombarRect = new Rect( 0, 0, 0, 0 );
    /// <summary>
    /// Range 0 to 1: 0 maps the virtual graph to minGraphPixelExtent and 1 to maxGraphPixelExtent;
    /// ProcessCalcFlags derives them back from the pixel extent when sizes change.
    /// </summary>
    protected float							xAxisZoomLevel;
    protected float							yAxisZoomLevel;
    /// <summary>
    /// Whole scrollable graph in pixels: width and height grow with zoom or new pages, and x/y are
    /// the data origin scaled to pixels.
    /// </summary>
    private Rect							virtualGraphPixelExtent = new Rect( 0, 0, 0, 0 );
    /// <summary>
    /// Whole scrollable graph in data units. Read it through VirtualGraphExtent, whose getter may
    /// widen the y span to cover the selection borders; writes go to this field.
    /// </summary>
    private Rect							virtualGraphExtent = new Rect( 0, 0, 0, 0 );
    /// <summary>
    /// Lower-left corner of the visible window, in pixels here and in data units in scrollPos;
    /// ProcessCalcFlags converts whichever one changed into the other and clamps it.
    /// </summary>
    protected Vector2						pixelScrollPos = new Vector2( 0, 0 );
    protected Vector2						scrollPos = new Vector2( 0, 0 );
    /// <summary>
    /// Bounds that the pixel distance between axis labels is clamped into; the maximum also limits
    /// how far each axis can be zoomed in.
    /// </summary>
    protected Vector2						axisMinLabelPixelInterval = new Vector2( 100, 100 );
    protected Vector2						axisMaxLabelPixelInterval = new Vector2( 200, 200 );
    /// <summary>
    /// Smallest data step between labels that the label precision allows, e.g. precision 2 gives
    /// 0.01; used to size the fully zoomed-in graph.
    /// </summary>
    protected Vector2						axisMinLabelInterval = new Vector2( 1, 1 );
    /// <summary>
    /// Current pixels between labels; divided by axisLabelInterval it is the pixels-per-data-unit
    /// scale used by every extent conversion.
    /// </summary>
    protected Vector2						axisLabelPixelInterval;
    /// <summary>
    /// Background tint for scroll bars and sliders that are neither hovered nor in use.
    /// </summary>
    protected Color							inactiveControlBkColor;

    /// <summary>
    /// Single pointer-interaction state shared by HandleMouseInput (selection borders and band) and
    /// OnLineGraphGUI (scroll bars and zoom bars). A hovering state turns into its dragging,
    /// scrolling or zooming counterpart on button down and back on release.
    /// </summary>
    protected enum MouseEventHandlerStateEnum
    {
        None,
        HoveringYAxisSelectionFirstBorder,
        HoveringYAxisSelectionSecondBorder,
        HoveringYAxisSelection,
        DraggingYAxisSelectionFirstBorder,
        DraggingYAxisSelectionSecondBorder,
        DraggingYAxisSelection,
        ZoomingYAxis,
        ZoomingXAxis,
        ScrollingYAxis,
        ScrollingXAxis,
        HoveringHorizontalScrollbar,
        HoveringVerticalScrollbar,
        HoveringHorizontalZoombar,
        HoveringVerticalZoombar,
    };

    /// <summary>
    /// Pending layout work. Setters OR bits in and ProcessLayoutFlags clears each one after
    /// handling it, so several changes between GUI passes cost a single layout.
    /// </summary>
    [Flags]
    private enum LayoutFlags
    {
        None = 0,
        GraphExtent = 1 << 0,
        Controls = 1 << 1,
        YAxisSelection = 1 << 2,
        YAxisSelectionBorderTitles = 1 << 3,
        BaseLine = 1 << 4,
        BaseLineTitle = 1 << 5,

        All = GraphExtent |
            Controls |
            YAxisSelection |
            YAxisSelectionBorderTitles |
            BaseLine |
            BaseLineTitle,
    }
    /// <summary>
    /// Starts with every bit set so the first GUI pass lays out everything.
    /// </summary>
    private LayoutFlags						layoutFlags = LayoutFlags.All;

    /// <summary>
    /// The region most recently appended to the virtual graph in data units, written by the
    /// OriginalDataBox setter when data runs past an edge.
    /// </summary>
    protected Rect							lastAddedPage = new Rect( 0, 0, 0, 0 );

    /// <summary>
    /// Pending derived-value calculations. SetCalcFlag adds the bits that depend on a requested
    /// one, and ProcessCalcFlags evaluates them in a fixed order so each value's inputs are
    /// computed before it.
    /// </summary>
    [Flags]
    private enum CalcFlags
    {
        None = 0,

        XAxisMinLabelInterval = 1 << 0,
        YAxisMinLabelInterval = 1 << 1,

        YAxisMaxGraphPixelExtent = 1 << 2,
        YAxisMinGraphPixelExtent = 1 << 3,

        XAxisMaxGraphPixelExtent = 1 << 4,
        XAxisMinGraphPixelExtent = 1 << 5,

        XAxisZoomLevel = 1 << 6,
        YAxisZoomLevel = 1 << 7,

        XAxisLabelPixelInterval = 1 << 8,
        YAxisLabelPixelInterval = 1 << 9,

        XAxisLabelInterval = 1 << 10,
        YAxisLabelInterval = 1 << 11,

        XAxisRange = 1 << 12,
        YAxisRange = 1 << 13,

        XAxisPixelScrollPos = 1 << 14,
        YAxisPixelScrollPos = 1 << 15,

        XAxisScrollPos = 1 << 16,
        YAxisScrollPos = 1 << 17,

        XAxisExtent = 1 << 18,
        YAxisExtent = 1 << 19,

        XAxisPixelExtent = 1 << 20,
        YAxisPixelExtent = 1 << 21,
    }
    private CalcFlags						calcFlags = CalcFlags.None;

    /// <summary>
    /// Pixel extents that zoom levels 1 and 0 map to; the minimum equals the visible graph area and
    /// is set by LayoutGraphExtent.
    /// </summary>
    protected Vector2						maxGraphPixelExtent = new Vector2( 0, 0 );
    protected Vector2						minGraphPixelExtent = new Vector2( 0, 0 );

    /// <summary>
    /// Mouse position from the last HandleMouseInput call that saw movement; drag steps use the
    /// difference from it.
    /// </summary>
    protected Vector2						lastMousePosition = new Vector2( 0, 0 );

    protected int							yAxisSelectionBorderTitleFontSize = 16;
    protected int							baseLineTitleFontSize = 16;
    /// <summary>
    /// Shared styles for the two border titles and the base line title; the border style's
    /// alignment is overwritten just before each title is drawn.
    /// </summary>
    protected GUIStyle						yAxisSelectionBorderTitleStyle = new GUIStyle();
    protected GUIStyle						baseLineTitleStyle = new GUIStyle();
    /// <summary>
    /// Chosen by LayoutYAxisSelectionBorderTitles so each title sits outside the band, above the
    /// higher border and below the lower one.
    /// </summary>
    protected TextAnchor					yAxisSelectionFirstBorderTitleAlignment = TextAnchor.LowerRight;
    protected TextAnchor					yAxisSelectionSecondBorderTitleAlignment = TextAnchor.LowerRight;
    /// <summary>
    /// GUI rects relative to the lineGraphGUIRect group that OnLineGraphGUI opens; a height of zero
    /// hides the title.
    /// </summary>
    protected Rect							yAxisSelectionFirstBorderTitleRect = new Rect( 0, 0, 0, 0 );
    protected Rect							yAxisSelectionSecondBorderTitleRect = new Rect( 0, 0, 0, 0 );
    protected Rect							baseLineTitleRect = new Rect( 0, 0, 0, 0 );

    /// <summary>
    /// The label pixel interval starts at its minimum and the current label interval becomes the
    /// value ResetAll restores. Flagging both minimum label intervals also queues, through
    /// SetCalcFlag, the maximum pixel extents and zoom levels.
    /// </summary>
    public AdvancedLineGraph()
    {
        preventXAxisLabelsFromOverlapping = false;
        canStartNewPages = false;
        axisLabelPixelInterval = axisMinLabelPixelInterval;

        initialAxisLabelInterval = this.AxisLabelInterval;

        this.SetCalcFlag(
            CalcFlags.XAxisMinLabelInterval |
            CalcFlags.YAxisMinLabelInterval );

        InitializeStyles();
    }

    /// <summary>
    /// Fonts are loaded by a resource name built from the font size, so the size properties reload
    /// from a different resource. Text colours start clear, which keeps titles invisible until a
    /// text colour property is set.
    /// </summary>
    private void InitializeStyles()
    {
        yAxisSelectionBorderTitleStyle.font = (Font)Resources.Load( "Fonts/DIN " + yAxisSelectionBorderTitleFontSize.ToString() );
        yAxisSelectionBorderTitleStyle.normal.textColor = Color.clear;
        yAxisSelectionBorderTitleStyle.clipping = TextClipping.Overflow;
        yAxisSelectionBorderTitleStyle.alignment = TextAnchor.LowerRight;
        yAxisSelectionBorderTitleStyle.padding.left = 4;

        baseLineTitleStyle.font = (Font)Resources.Load( "Fonts/DIN " + baseLineTitleFontSize.ToString() );
        baseLineTitleStyle.normal.textColor = Color.clear;
        baseLineTitleStyle.clipping = TextClipping.Overflow;
        baseLineTitleStyle.alignment = TextAnchor.LowerLeft;
        baseLineTitleStyle.padding.left = 4;

        inactiveControlBkColor = new Color( 1f, 1f, 1f, 0.60f );
    }

    protected bool								initialValueCentersGraphAlongYAxis;
    /// <summary>
    /// When true, OnGraphLinePointAdded centres the y view on the first sample of the line of
    /// interest.
    /// </summary>
    public bool InitialValueCentersGraphAlongYAxis
    {
    	get { return initialValueCentersGraphAlongYAxis; }
    	set { initialValueCentersGraphAlongYAxis = value; }
    }

    protected bool								yAxisSelectionVisible;
    /// <summary>
    /// Hiding zeroes every band and title rect height, which stops drawing and hit-testing at once.
    /// Showing only queues a relayout, because ProcessLayoutFlags skips the selection while it is
    /// hidden and its rects are stale.
    /// </summary>
    public bool YAxisSelectionVisible
    {
        get { return yAxisSelectionVisible; }
        set
        {
            if( yAxisSelectionVisible && !value )
            {
                yAxisSelectionFirstBorderRect.height = 0;
                yAxisSelectionSecondBorderRect.height = 0;
                yAxisSelectionRect.height = 0;
                yAxisSelectionFirstBorderTitleRect.height = yAxisSelectionSecondBorderTitleRect.height = 0;
            }
            else if( !yAxisSelectionVisible && value )
            {
                layoutFlags |= LayoutFlags.YAxisSelection;
            }
            yAxisSelectionVisible = value;
        }
    }

    protected bool								baseLineVisible;
    /// <summary>
    /// Hiding frees the dash texture and zeroes its rects; showing queues LayoutBaseLine, which
    /// builds a new texture and queues its pixels to be written.
    /// </summary>
    public bool BaseLineVisible
    {
        get { return baseLineVisible; }
        set
        {
            if( baseLineVisible && !value )
            {
                baseLineRect.height = 0;
                baseLineTitleRect.height = 0;
                if( baseLineTexture != null )
                {
                    UnityEngine.Object.Destroy( baseLineTexture );
                    baseLineTexture = null;
                }
            }
            else if( !baseLineVisible && value )
            {
                layoutFlags |= LayoutFlags.BaseLine;
            }
            baseLineVisible = value;
        }
    }

    /// <summary>
    /// Dash pattern drawn with GUI.DrawTexture; created and owned here, and destroyed when the line
    /// is hidden or the graph disabled.
    /// </summary>
    protected Texture2D								baseLineTexture;

    public AdvancedGraphEventDelegate EventCallback
    {
        get { return eventCallback; }
        set { eventCallback = value; }
    }

    /// <summary>
    /// Only an axis whose precision really changed is flagged; that recomputes its minimum label
    /// interval and, through SetCalcFlag, its maximum pixel extent and zoom level.
    /// </summary>
    public override Vector2 AxisLabelPrecision
    {
        get { return base.AxisLabelPrecision; }
        set
        {
            Vector2 oldAxisLabelPrecision = base.AxisLabelPrecision;

            base.AxisLabelPrecision = value;

            if( !Mathf.Approximately( oldAxisLabelPrecision.x, value.x ) )
            {
                SetCalcFlag( CalcFlags.XAxisMinLabelInterval );
            }
            if( !Mathf.Approximately( oldAxisLabelPrecision.y, value.y ) )
            {
                SetCalcFlag( CalcFlags.YAxisMinLabelInterval );
            }
        }
    }

    // The extent of the initial virtual graph and any page to add must be consistent with the preceding values
    protected Vector2 initialAxisLabelInterval;

    /// <summary>
    /// A larger upper label spacing lets the graph be zoomed in further, so each changed axis
    /// queues its maximum pixel extent and, through SetCalcFlag, its zoom level.
    /// </summary>
    public Vector2 AxisMaxLabelPixelInterval
    {
        get { return axisMaxLabelPixelInterval; }
        set
        {
            if( !Mathf.Approximately( axisMaxLabelPixelInterval.x, value.x ) )
            {
                axisMaxLabelPixelInterval.x = value.x;
                SetCalcFlag( CalcFlags.XAxisMaxGraphPixelExtent );
            }
            if( !Mathf.Approximately( axisMaxLabelPixelInterval.y, value.y ) )
            {
                axisMaxLabelPixelInterval.y = value.y;
                SetCalcFlag( CalcFlags.YAxisMaxGraphPixelExtent );
            }
        }
    }

    /// <summary>
    /// A new lower bound can change the clamped label pixel interval, so each changed axis queues
    /// that and, through SetCalcFlag, its data label interval.
    /// </summary>
    public Vector2 AxisMinLabelPixelInterval
    {
        get { return axisMinLabelPixelInterval; }
        set
        {
            if( !Mathf.Approximately( axisMinLabelPixelInterval.x, value.x ) )
            {
                axisMinLabelPixelInterval.x = value.x;
                SetCalcFlag( CalcFlags.XAxisLabelPixelInterval );
            }
            if( !Mathf.Approximately( axisMinLabelPixelInterval.y, value.y ) )
            {
                axisMinLabelPixelInterval.y = value.y;
                SetCalcFlag( CalcFlags.YAxisLabelPixelInterval );
            }
        }
    }

    /// <summary>
    /// Sets the pixel width directly from the clamped level: with min 600, max 2400 and level 0.5
    /// the width becomes 600 + 1800 * 0.5 = 1500 pixels. The data width stays, so only the label
    /// spacing is recomputed.
    /// </summary>
    public float XAxisZoomLevel
    {
        get { return xAxisZoomLevel; }
        set
        {
            xAxisZoomLevel = value;
            if( xAxisZoomLevel < 0 ) xAxisZoomLevel = 0;
            else if( xAxisZoomLevel > 1 ) xAxisZoomLevel = 1;

            virtualGraphPixelExtent.width = minGraphPixelExtent.x + ( maxGraphPixelExtent.x - minGraphPixelExtent.x ) * xAxisZoomLevel;

            SetCalcFlag( CalcFlags.XAxisLabelPixelInterval );
            
            // The scroll positions do not have to be re-calculated because re-calcing the y axis label interval does not change the ranges.
        }
    }

    /// <summary>
    /// The pixel height follows the level only for a manual y range; in auto range mode it stays
    /// tied to the visible area. Either way the view is then recentred on the live measurement.
    /// </summary>
    public float YAxisZoomLevel
    {
        get { return yAxisZoomLevel; }
        set
        {
            yAxisZoomLevel = value;
            if( yAxisZoomLevel < 0 ) yAxisZoomLevel = 0;
            else if( yAxisZoomLevel > 1 ) yAxisZoomLevel = 1;
			
		    if( !base.AutoAdjustsYAxisRange )
            {
                virtualGraphPixelExtent.height = minGraphPixelExtent.y + ( maxGraphPixelExtent.y - minGraphPixelExtent.y ) * yAxisZoomLevel;

                SetCalcFlag( CalcFlags.YAxisLabelPixelInterval );
                            
                layoutFlags |= LayoutFlags.YAxisSelection | LayoutFlags.BaseLine;

                // The scroll positions do not have to be re-calculated because re-calcing the y axis label interval does not change the ranges.
            }

            // Centre used when there is no connected client or it has no value under
            // MeasurementOfInterest.
            float valueOfInterest = 3;
            if( SVClient.instance != null && SVClient.instance.IsConnected() )
            {
                Dictionary<string, Measurement> measurements = SVClient.instance.GetMeasurements();
                Measurement currentMeasurement;
                if( measurements.TryGetValue( MeasurementOfInterest, out currentMeasurement ) )
                {
                    valueOfInterest = currentMeasurement.val;
                }
            }

            // Always do this
            this.CenterGraphY( valueOfInterest );
        }
    }

    /// <summary>
    /// With a manual range, VirtualGraphExtent's getter includes the borders, so a move can widen
    /// it and the pixel extent is recomputed; in auto range mode the axis range is recomputed
    /// instead so the borders stay in view.
    /// </summary>
    public float YAxisSelectionFirstBorder
    {
    	get { return yAxisSelectionFirstBorder; }
    	set
        {
            if( !Mathf.Approximately( value, yAxisSelectionFirstBorder ) )
            {
                yAxisSelectionFirstBorder = value;

                layoutFlags |= LayoutFlags.YAxisSelection;

                if( !base.AutoAdjustsYAxisRange )
                {
                    SetCalcFlag( CalcFlags.YAxisPixelExtent );
                }
                else
                {
                    this.OnAutoAdjustsYAxisRangeChange();
                }
            }
        }
    }

    /// <summary>
    /// Same rules as the first border: only a real change counts, and the follow-up work depends on
    /// the auto range mode.
    /// </summary>
    public float YAxisSelectionSecondBorder
    {
    	get { return yAxisSelectionSecondBorder; }
    	set
        {
            if( !Mathf.Approximately( value, yAxisSelectionSecondBorder ) )
            {
                yAxisSelectionSecondBorder = value;

                layoutFlags |= LayoutFlags.YAxisSelection;

                if( !base.AutoAdjustsYAxisRange )
                {
                    SetCalcFlag( CalcFlags.YAxisPixelExtent );
                }
                else
                {
                    this.OnAutoAdjustsYAxisRangeChange();
                }
            }
        }
    }

    /// <summary>
    /// Only a real change queues LayoutBaseLine, which also queues the title layout.
    /// </summary>
    public float BaseLine
    {
        get { return baseLine; }
        set
        {
            if( !Mathf.Approximately( baseLine, value ) )
            {
                baseLine = value;

                layoutFlags |= LayoutFlags.BaseLine;
            }
        }
    }

    /// <summary>
    /// The width becomes the texture height in pixels and is kept at least 1, so 0 or -2 become 1.
    /// </summary>
    public int BaseLineWidth
    {
        get { return baseLineWidth; }
        set
        {
            if( baseLineWidth != value )
            {
                baseLineWidth = value;
                if( baseLineWidth < 1 ) baseLineWidth = 1;

                layoutFlags |= LayoutFlags.BaseLine;
            }
        }
    }

    /// <summary>
    /// A colour change needs new texture pixels, not new geometry, so it goes through the GUI flags
    /// to UpdateBaseLineColor.
    /// </summary>
    public Color BaseLineColor
    {
        get { return baseLineColor; }
        set
        {
            baseLineColor = value;

            guiFlags |= GUIFlags.BaseLineColor;
        }
    }

    /// <summary>
    /// No bound is applied here; LayoutYAxisSelection uses the value as the border rect height and
    /// its integer half as a centring offset.
    /// </summary>
    public int YAxisSelectionBorderLineWidth
    {
        get { return yAxisSelectionBorderLineWidth; }
        set
        {
            yAxisSelectionBorderLineWidth = value;

            layoutFlags |= LayoutFlags.YAxisSelection;
        }
    }

    /// <summary>
    /// Gates HandleMouseInput's selection hit-testing and its rule for keeping a drag alive; the
    /// scroll bars and zoom bars in OnLineGraphGUI ignore it.
    /// </summary>
    public bool AllowYAxisSelectionAdjusting
    {
        get { return allowYAxisSelectionAdjusting; }
        set { allowYAxisSelectionAdjusting = value; }
    }

    /// <summary>
    /// Each fill colour stays with its own border whichever border is higher; LayoutYAxisSelection
    /// turns the pair into the drawn gradient.
    /// </summary>
    public Color YAxisSelectionFirstColor
    {
        get { return yAxisSelectionFirstColor; }
        set
        {
            yAxisSelectionFirstColor = value;

            layoutFlags |= LayoutFlags.YAxisSelection;
        }
    }

    public Color YAxisSelectionSecondColor
    {
        get { return yAxisSelectionSecondColor; }
        set
        {
            yAxisSelectionSecondColor = value;

            layoutFlags |= LayoutFlags.YAxisSelection;
        }
    }

    /// <summary>
    /// Read only at draw time, so no relayout is queued.
    /// </summary>
    public Color YAxisSelectionBorderColor
    {
        get { return yAxisSelectionBorderColor; }
        set
        {
            yAxisSelectionBorderColor = value;
        }
    }

    /// <summary>
    /// Compared first so assigning the same text does not queue a title relayout.
    /// </summary>
    public string YAxisSelectionFirstBorderTitle
    {
        get { return yAxisSelectionFirstBorderTitle; }
        set
        {
            if( yAxisSelectionFirstBorderTitle != value )
            {
                yAxisSelectionFirstBorderTitle = value;

                layoutFlags |= LayoutFlags.YAxisSelectionBorderTitles;
            }
        }
    }

    public string YAxisSelectionSecondBorderTitle
    {
        get { return yAxisSelectionSecondBorderTitle; }
        set
        {
            if( yAxisSelectionSecondBorderTitle != value )
            {
                yAxisSelectionSecondBorderTitle = value;

                layoutFlags |= LayoutFlags.YAxisSelectionBorderTitles;
            }
        }
    }

    /// <summary>
    /// Reloads the font for the new size before queuing a relayout, because the title rects come
    /// from CalcSize with this font.
    /// </summary>
    public int YAxisSelectionBorderTitleFontSize
    {
        get { return yAxisSelectionBorderTitleFontSize; }
        set
        {
            if( yAxisSelectionBorderTitleFontSize != value )
            {
                yAxisSelectionBorderTitleFontSize = value;
                yAxisSelectionBorderTitleStyle.font = (Font)Resources.Load( "Fonts/DIN " + yAxisSelectionBorderTitleFontSize.ToString() );

                layoutFlags |= LayoutFlags.YAxisSelectionBorderTitles;
            }
        }
    }

    /// <summary>
    /// Stored on the style itself, so it takes effect at the next draw without layout.
    /// </summary>
    public Color YAxisSelectionBorderTitleTextColor
    {
        get { return yAxisSelectionBorderTitleStyle.normal.textColor; }
        set { yAxisSelectionBorderTitleStyle.normal.textColor = value; }
    }

    /// <summary>
    /// The title is measured by LayoutBaseLineTitle, so only a real change queues that.
    /// </summary>
    public string BaseLineTitle
    {
        get { return baseLineTitle; }
        set
        {
            if( baseLineTitle != value )
            {
                baseLineTitle = value;

                layoutFlags |= LayoutFlags.BaseLineTitle;
            }
        }
    }

    /// <summary>
    /// As with the border titles, the font is reloaded by size and the title relaid out to its new
    /// measured size.
    /// </summary>
    public int BaseLineTitleFontSize
    {
        get { return baseLineTitleFontSize; }
        set
        {
            if( baseLineTitleFontSize != value )
            {
                baseLineTitleFontSize = value;
                baseLineTitleStyle.font = (Font)Resources.Load( "Fonts/DIN " + baseLineTitleFontSize.ToString() );

                layoutFlags |= LayoutFlags.BaseLineTitle;
            }
        }
    }

    public Color BaseLineTitleTextColor
    {
        get { return baseLineTitleStyle.normal.textColor; }
        set { baseLineTitleStyle.normal.textColor = value; }
    }

    /// <summary>
    /// Draws in screen pixels after the base graph. A border taller than one pixel becomes a quad,
    /// one between zero and one pixel a single GL line, and a zero-height border (hidden or clipped
    /// away) nothing. The fill quad puts the first actual colour on its upper edge and the second
    /// on its lower edge, so GL interpolates a vertical gradient; disabled GUI multiplies colours
    /// by the tint.
    /// </summary>
    protected override void OnLineGraphPrePostRender()
    {
        base.OnLineGraphPrePostRender();

        if( visible )
        {
            // LoadPixelMatrix makes vertex coordinates screen pixels with a bottom-left origin,
            // the space these rects are stored in; the push and pop keep the caller's matrices
            // intact.
            GL.PushMatrix();
            GL.LoadPixelMatrix();

            if( yAxisSelectionFirstBorderRect.height > 1 )
            {
                GL.Begin( GL.QUADS );
                GL.Color( guiEnabled ? yAxisSelectionBorderColor : ( disabledGUITintColor * yAxisSelectionBorderColor ) );
                GL.Vertex3( yAxisSelectionFirstBorderRect.x, yAxisSelectionFirstBorderRect.y + yAxisSelectionFirstBorderRect.height, 0 );
                GL.Vertex3( yAxisSelectionFirstBorderRect.x + yAxisSelectionFirstBorderRect.width, yAxisSelectionFirstBorderRect.y + yAxisSelectionFirstBorderRect.height, 0 );
                GL.Vertex3( yAxisSelectionFirstBorderRect.x + yAxisSelectionFirstBorderRect.width, yAxisSelectionFirstBorderRect.y, 0 );
                GL.Vertex3( yAxisSelectionFirstBorderRect.x, yAxisSelectionFirstBorderRect.y, 0 );
                GL.End();
            }
            else if( yAxisSelectionFirstBorderRect.height > 0 )
            {
                GL.Begin( GL.LINES );
                GL.Color( guiEnabled ? yAxisSelectionBorderColor : ( disabledGUITintColor * yAxisSelectionBorderColor ) );
                GL.Vertex3( yAxisSelectionFirstBorderRect.x, yAxisSelectionFirstBorderRect.y, 0 );
                GL.Vertex3( yAxisSelectionFirstBorderRect.x + yAxisSelectionFirstBorderRect.width, yAxisSelectionFirstBorderRect.y, 0 );
                GL.End();
            }
            if( yAxisSelectionSecondBorderRect.height > 1 )
            {
                GL.Begin( GL.QUADS );
                GL.Color( guiEnabled ? yAxisSelectionBorderColor : ( disabledGUITintColor * yAxisSelectionBorderColor ) );
                GL.Vertex3( yAxisSelectionSecondBorderRect.x, yAxisSelectionSecondBorderRect.y + yAxisSelectionSecondBorderRect.height, 0 );
                GL.Vertex3( yAxisSelectionSecondBorderRect.x + yAxisSelectionSecondBorderRect.width, yAxisSelectionSecondBorderRect.y + yAxisSelectionSecondBorderRect.height, 0 );
                GL.Vertex3( yAxisSelectionSecondBorderRect.x + yAxisSelectionSecondBorderRect.width, yAxisSelectionSecondBorderRect.y, 0 );
                GL.Vertex3( yAxisSelectionSecondBorderRect.x, yAxisSelectionSecondBorderRect.y, 0 );
                GL.End();
            }
            else if( yAxisSelectionSecondBorderRect.height > 0 )
            {
                GL.Begin( GL.LINES );
                GL.Color( guiEnabled ? yAxisSelectionBorderColor : ( disabledGUITintColor * yAxisSelectionBorderColor ) );
                GL.Vertex3( yAxisSelectionSecondBorderRect.x, yAxisSelectionSecondBorderRect.y, 0 );
                GL.Vertex3( yAxisSelectionSecondBorderRect.x + yAxisSelectionSecondBorderRect.width, yAxisSelectionSecondBorderRect.y, 0 );
                GL.End();
            }
            if( yAxisSelectionRect.height > 0 )
            {
                GL.Begin( GL.QUADS );
                GL.Color( guiEnabled ? yAxisSelectionActualFirstColor : ( disabledGUITintColor * yAxisSelectionActualFirstColor ) );
                GL.Vertex3( yAxisSelectionRect.x, yAxisSelectionRect.y + yAxisSelectionRect.height, 0 );
                GL.Vertex3( yAxisSelectionRect.x + yAxisSelectionRect.width, yAxisSelectionRect.y + yAxisSelectionRect.height, 0 );
                GL.Color( guiEnabled ? yAxisSelectionActualSecondColor : ( disabledGUITintColor * yAxisSelectionActualSecondColor ) );
                GL.Vertex3( yAxisSelectionRect.x + yAxisSelectionRect.width, yAxisSelectionRect.y, 0 );
                GL.Vertex3( yAxisSelectionRect.x, yAxisSelectionRect.y, 0 );
                GL.End();
            }

            GL.PopMatrix();
        }
    }


    /// <summary>
    /// Written through the property in HandleMouseInput and directly in OnLineGraphGUI; None means
    /// nothing is hovered or held.
    /// </summary>
    protected MouseEventHandlerStateEnum	mouseEventHandlerState = MouseEventHandlerStateEnum.None;

    protected MouseEventHandlerStateEnum MouseEventHandlerState
    {
        get { return mouseEventHandlerState; }
        set
        {
            mouseEventHandlerState = value;
        }
    }

    /// <summary>
    /// Called each update with Input.mousePosition, whose origin is bottom left. Control rects are
    /// in GUI space and are tested with a flipped copy, while the selection rects use the raw
    /// position. A pointer over any control never starts a selection interaction. Targets are tried
    /// in the order first border, second border, band, and the first hit claims the pointer.
    /// </summary>
    protected void HandleMouseInput( Vector2 mousePosition, bool mouseButtonDown )
    {
        Vector2 flippedMousePosition = mousePosition;
        flippedMousePosition.y = Screen.height - mousePosition.y;

        // Stays true while no selection target has claimed the pointer; it blocks lower-priority
        // targets and then triggers the reset to idle.
        bool blockOtherControls = true;

        bool withinScrollbar = xAxisScrollbarRect.Contains( flippedMousePosition )
            || yAxisScrollbarRect.Contains( flippedMousePosition )
                || xAxisZoombarRect.Contains( flippedMousePosition )
                    || yAxisZoombarRect.Contains( flippedMousePosition );

        // Only relevant if Y-Axis Selection adjusting is allowed
        if( !withinScrollbar && allowYAxisSelectionAdjusting && guiEnabled )
        {
            if( yAxisSelectionFirstBorderRect.Contains( mousePosition ) )
            {
                // Entering from idle or any other hover state takes over, starting a drag at once
                // if the button is already down; from this border's own hover or drag state only
                // the button switches between hovering and dragging.
                if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                {
                    MouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.DraggingYAxisSelectionFirstBorder : MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder;
                    Cursor.Instance.CurrentType = Cursor.TypeEnum.TrackNorthSouth;
                }
                else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder )
                {
                    MouseEventHandlerState = MouseEventHandlerStateEnum.DraggingYAxisSelectionFirstBorder;
                }
                else if( !mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionFirstBorder )
                {
                    MouseEventHandlerState = MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder;
                }

                blockOtherControls = false;
            }

            if( blockOtherControls && yAxisSelectionSecondBorderRect.Contains( mousePosition ) )
            {
                // Same transitions as the first border; this branch is reached only if the first
                // border did not claim the pointer.
                if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                {
                    MouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.DraggingYAxisSelectionSecondBorder : MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder;
                    Cursor.Instance.CurrentType = Cursor.TypeEnum.TrackNorthSouth;
                }
                else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder )
                {
                    MouseEventHandlerState = MouseEventHandlerStateEnum.DraggingYAxisSelectionSecondBorder;
                }
                else if( !mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionSecondBorder )
                {
                    MouseEventHandlerState = MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder;
                }

                blockOtherControls = false;
            }

            if( blockOtherControls && yAxisSelectionRect.Contains( mousePosition ) )
            {
                // The band sits below both borders in priority, so a pointer on a border line
                // never drags the whole band.
                if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar
                    || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                {
                    MouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.DraggingYAxisSelection : MouseEventHandlerStateEnum.HoveringYAxisSelection;
                    Cursor.Instance.CurrentType = Cursor.TypeEnum.Hand;
                }
                else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection )
                {
                    MouseEventHandlerState = MouseEventHandlerStateEnum.DraggingYAxisSelection;
                }
                else if( !mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelection )
                {
                    MouseEventHandlerState = MouseEventHandlerStateEnum.HoveringYAxisSelection;
                }

                blockOtherControls = false;
            }
        }

        if( blockOtherControls )
        {
            // With the button held, an active drag, scroll or zoom survives the pointer leaving
            // its target so fast moves do not drop it; anything else returns to idle with the
            // default cursor.
            bool keepCurrentState = allowYAxisSelectionAdjusting && guiEnabled && mouseButtonDown &&
               ( mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionFirstBorder
               || mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionSecondBorder
               || mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelection
               || mouseEventHandlerState == MouseEventHandlerStateEnum.ScrollingXAxis
               || mouseEventHandlerState == MouseEventHandlerStateEnum.ScrollingYAxis
               || mouseEventHandlerState == MouseEventHandlerStateEnum.ZoomingXAxis
               || mouseEventHandlerState == MouseEventHandlerStateEnum.ZoomingYAxis );

            if( !keepCurrentState && mouseEventHandlerState != MouseEventHandlerStateEnum.None )
            {
                MouseEventHandlerState = MouseEventHandlerStateEnum.None;
                Cursor.Instance.CurrentType = Cursor.TypeEnum.Default;
            }
        }

        // Movement is converted to data units with the current vertical scale: a 40 pixel upward
        // move on a virtual graph 800 pixels tall spanning 20 units adds 40 / 800 * 20 = 1. Input
        // y grows upward, so dragging up raises the value.
        if( !Mathf.Approximately( mousePosition.x, lastMousePosition.x ) || !Mathf.Approximately( mousePosition.y, lastMousePosition.y ) )
        {
            if( mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionFirstBorder )
            {
                float mouseYDelta = mousePosition.y - lastMousePosition.y;
                float adjustedMouseYDelta = mouseYDelta / virtualGraphPixelExtent.height * VirtualGraphExtent.height;

                // Goes through the property, so the change also queues relayout and the extent or
                // range update.
                YAxisSelectionFirstBorder += adjustedMouseYDelta;

                if( eventCallback != null )
                {
                    eventCallback( this, GraphEventType.YAxisSelectionFirstBorderMove );
                }

            }
            else if( mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionSecondBorder )
            {
                float mouseYDelta = mousePosition.y - lastMousePosition.y;
                float adjustedMouseYDelta = mouseYDelta / virtualGraphPixelExtent.height * VirtualGraphExtent.height;

                YAxisSelectionSecondBorder += adjustedMouseYDelta;

                if( eventCallback != null )
                {
                    eventCallback( this, GraphEventType.YAxisSelectionSecondBorderMove );
                }

            }
            else if( mouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelection )
            {
                // Both borders move by the same amount, keeping the band's height, and listeners
                // hear about both moves in order.
                float mouseYDelta = mousePosition.y - lastMousePosition.y;
                float adjustedMouseYDelta = mouseYDelta / virtualGraphPixelExtent.height * VirtualGraphExtent.height;

                YAxisSelectionFirstBorder += adjustedMouseYDelta;

                YAxisSelectionSecondBorder += adjustedMouseYDelta;

                if( eventCallback != null )
                {
                    eventCallback( this, GraphEventType.YAxisSelectionFirstBorderMove );
                    eventCallback( this, GraphEventType.YAxisSelectionSecondBorderMove );
                }
            }

            // Updated on every movement, dragging or not, so a drag that starts later measures
            // from the latest position.
            lastMousePosition = mousePosition;
        }
    }

    /// <summary>
    /// Built on first use inside GUICheckMouseButtonDown from the skin's button style with all
    /// backgrounds removed, so the button draws nothing.
    /// </summary>
    protected GUIStyle fakeButtonStyle;

    /// <summary>
    /// Left button state recorded from GUI events in OnLineGraphGUI and read in OnLineGraphUpdate.
    /// </summary>
    protected bool								guiIsLeftMouseButtonDown;

    protected bool GUICheckMouseButtonDown()
    {
        // This code picks up mouse button 1-down inside the control volume, and also ANY mouse button down outside it this should be used in tandem
        // with first checking that Event.current.isMouse and Event.current.button == 0

        bool toReturn = false;

        if( fakeButtonStyle == null )
        {
            fakeButtonStyle = new GUIStyle( GUI.skin.button );
            fakeButtonStyle.normal.background = null;
            fakeButtonStyle.hover.background = null;
            fakeButtonStyle.active.background = null;
        }

        // GUI controls can mark the event as used, which would hide it from later GUI code; the
        // original type is put back afterwards.
        EventType oldTypeValue = Event.current.type;

        // RepeatButton always returns true if DOWN, so its controls below behavior pretty nicely
        if( GUI.RepeatButton( lineGraphGUIRect, string.Empty, fakeButtonStyle ) )
        {
            toReturn = true;
        }

        Event.current.type = oldTypeValue;

        return toReturn;
    }

    /// <summary>
    /// Selection dragging runs once per update with the button state the last GUI pass recorded,
    /// not with a direct input query.
    /// </summary>
    protected override void OnLineGraphUpdate()
    {
        base.OnLineGraphUpdate();

        if( visible )
        {
            HandleMouseInput( Input.mousePosition, guiIsLeftMouseButtonDown );
        }
    }

    /// <summary>
    /// Copied from GUI.skin at the start of each GUI pass, before layout, because LayoutControls
    /// and CommentVerticalMargin need them.
    /// </summary>
    protected float									horizontalScrollBarFixedHeight;
    protected float									horizontalSliderFixedHeight;
    protected float									verticalScrollBarFixedWidth;
    protected float									verticalSliderFixedWidth;

    /// <summary>
    /// Per GUI pass: cache skin sizes, run pending layout, calculation and GUI work, record the
    /// left button, run the scroll and zoom hover state machine, draw titles and base line inside
    /// the graph group, then draw the scroll bars and sliders and apply what they return. Layout
    /// can queue calculations and calculations can queue layout; anything queued after its stage
    /// ran waits for the next pass.
    /// </summary>
    protected override void OnLineGraphGUI()
    {
        horizontalScrollBarFixedHeight = GUI.skin.horizontalScrollbar.fixedHeight;
        horizontalSliderFixedHeight = GUI.skin.horizontalSlider.fixedHeight;
        verticalScrollBarFixedWidth = GUI.skin.verticalScrollbar.fixedWidth;
        verticalSliderFixedWidth = GUI.skin.verticalSlider.fixedWidth;

        base.OnLineGraphGUI();

        // Layout runs first because LayoutGraphExtent sets the minimum pixel extents and queues
        // the extent calculations; GUI flags run last because their scrolling starts from axis
        // ranges the calculations just produced.
        if( layoutFlags != LayoutFlags.None )
        {
            ProcessLayoutFlags();
        }
        if( calcFlags != CalcFlags.None )
        {
            ProcessCalcFlags();
        }
        if( guiFlags != GUIFlags.None )
        {
            ProcessGUIFlags();
        }
        // MouseDrag counts as down so the flag stays set through a drag even if the MouseDown was
        // seen elsewhere.
        if( Event.current.isMouse && ( Event.current.button == 0 ) )
        {
            if( ( Event.current.type == EventType.MouseDown ) || ( Event.current.type == EventType.MouseDrag ) )
            {
                guiIsLeftMouseButtonDown = true;
            }
            else if( Event.current.type == EventType.MouseUp )
            {
                guiIsLeftMouseButtonDown = false;
            }
        }
        if( visible )
        {
            Vector2 mousePosition = Event.current.mousePosition;

            bool skipControlsCode = false;

            // While the selection is being dragged, mouse events are consumed so the scroll bars
            // and sliders drawn below do not react, and their hover tracking is skipped.
            if( Event.current.isMouse )
            {
                if(	MouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionFirstBorder
                   || MouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelectionSecondBorder
                   || MouseEventHandlerState == MouseEventHandlerStateEnum.DraggingYAxisSelection )
                {
                    Event.current.Use();
                    skipControlsCode = true;
                }
            }

            bool blockOtherControls = true;

            if( !skipControlsCode && guiEnabled )
            {
                bool mouseButtonDown = false;
                bool mouseButtonUp = false;
                if( Event.current.isMouse && ( Event.current.button == 0 ) )
                {
                    if( ( Event.current.type == EventType.MouseDown ) || ( Event.current.type == EventType.MouseDrag ) )
                    {
                        mouseButtonDown = true;
                    }
                    else if( Event.current.type == EventType.MouseUp )
                    {
                        mouseButtonUp = true;
                    }
                }

                // Horizontal controls are tried before vertical ones and the first rect holding
                // the pointer claims it. Leaving a control does not reset the state here;
                // HandleMouseInput does that on its next update.
                if( xAxisScrollbarRect.Contains( mousePosition ) )
                {
                    if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                    {
                        mouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.ScrollingXAxis : MouseEventHandlerStateEnum.HoveringHorizontalScrollbar;
                    }
                    else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar )
                    {
                        mouseEventHandlerState = MouseEventHandlerStateEnum.ScrollingXAxis;
                    }
                    else if( mouseButtonUp && mouseEventHandlerState == MouseEventHandlerStateEnum.ScrollingXAxis )
                    {
                        mouseEventHandlerState = MouseEventHandlerStateEnum.HoveringHorizontalScrollbar;
                    }

                    blockOtherControls = false;
                }

                if( blockOtherControls && xAxisZoombarRect.Contains( mousePosition ) )
                {
                    if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar
                        || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                    {
                        mouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.ZoomingXAxis : MouseEventHandlerStateEnum.HoveringHorizontalZoombar;
                    }
                    else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar )
                    {
                        mouseEventHandlerState = MouseEventHandlerStateEnum.ZoomingXAxis;
                    }
                    else if( mouseButtonUp && mouseEventHandlerState == MouseEventHandlerStateEnum.ZoomingXAxis )
                    {
                        mouseEventHandlerState = MouseEventHandlerStateEnum.HoveringHorizontalZoombar;
                    }

                    blockOtherControls = false;
                }

                // Vertical scrolling and zooming exist only for a manual y range; in auto range
                // mode those controls are neither hit-tested nor drawn.
                if( !base.AutoAdjustsYAxisRange )
                {
                    if( blockOtherControls && yAxisScrollbarRect.Contains( mousePosition ) )
                    {
                        if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                        {
                            mouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.ScrollingYAxis : MouseEventHandlerStateEnum.HoveringVerticalScrollbar;
                        }
                        else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar )
                        {
                            mouseEventHandlerState = MouseEventHandlerStateEnum.ScrollingYAxis;
                        }
                        else if( mouseButtonUp && mouseEventHandlerState == MouseEventHandlerStateEnum.ScrollingYAxis )
                        {
                            mouseEventHandlerState = MouseEventHandlerStateEnum.HoveringVerticalScrollbar;
                        }

                        blockOtherControls = false;
                    }

                    if( blockOtherControls && yAxisZoombarRect.Contains( mousePosition ) )
                    {
                        if( mouseEventHandlerState == MouseEventHandlerStateEnum.None
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionFirstBorder
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelectionSecondBorder
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringYAxisSelection
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalZoombar
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringHorizontalScrollbar
                            || mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalScrollbar )
                        {
                            mouseEventHandlerState = mouseButtonDown ? MouseEventHandlerStateEnum.ZoomingYAxis : MouseEventHandlerStateEnum.HoveringVerticalZoombar;
                        }
                        else if( mouseButtonDown && mouseEventHandlerState == MouseEventHandlerStateEnum.HoveringVerticalZoombar )
                        {
                            mouseEventHandlerState = MouseEventHandlerStateEnum.ZoomingYAxis;
                        }
                        else if( mouseButtonUp && mouseEventHandlerState == MouseEventHandlerStateEnum.ZoomingYAxis )
                        {
                            mouseEventHandlerState = MouseEventHandlerStateEnum.HoveringVerticalZoombar;
                        }

                        blockOtherControls = false;
                    }
                }
            }
            // ** GUI Begin **
            GUI.BeginGroup( lineGraphGUIRect );

            if( yAxisSelectionFirstBorderTitle != string.Empty && yAxisSelectionFirstBorderTitleRect.height > 0 )
            {
                yAxisSelectionBorderTitleStyle.alignment = yAxisSelectionFirstBorderTitleAlignment;
                GUI.Label( yAxisSelectionFirstBorderTitleRect, yAxisSelectionFirstBorderTitle, yAxisSelectionBorderTitleStyle );
            }

            if( yAxisSelectionSecondBorderTitle != string.Empty && yAxisSelectionSecondBorderTitleRect.height > 0 )
            {
                yAxisSelectionBorderTitleStyle.alignment = yAxisSelectionSecondBorderTitleAlignment;
                GUI.Label( yAxisSelectionSecondBorderTitleRect, yAxisSelectionSecondBorderTitle, yAxisSelectionBorderTitleStyle );
            }

            if( baseLineRect.height > 0 )
            {
                // DrawTexture needs the texture; baseLineRect has height only after
                // LayoutBaseLine, which creates it first.
                GUI.DrawTexture( baseLineRect, baseLineTexture, ScaleMode.ScaleToFit );
            }

            if( baseLineTitle != string.Empty && baseLineTitleRect.height > 0 )
            {
                GUI.Label( baseLineTitleRect, baseLineTitle, baseLineTitleStyle );
            }

            GUI.EndGroup();
            // ** GUI End **

            // new scroll bars
            Vector2 newPixelScrollPos = pixelScrollPos;
            // HorizontalScrollbar takes value, thumb size and range ends. With a 600 pixel view
            // over 1800 virtual pixels from x 0 the thumb is 600 over 0 to 1800; when virtual and
            // view widths match within one pixel the thumb is 0 and both ends equal, so the bar
            // cannot move.
            float scrollBarSize = lineGraphRect.width;
            float maxScrollValue = virtualGraphPixelExtent.x + virtualGraphPixelExtent.width;

            if( Mathf.Abs( virtualGraphPixelExtent.width - scrollBarSize ) < 1 )
            {
                maxScrollValue = virtualGraphPixelExtent.x;
                scrollBarSize = 0;
            }
            // Controls neither hovered nor in use get the translucent background, and the previous
            // background colour is restored right after each one is drawn.
            Color tempGUIColor = GUI.backgroundColor;
            if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringHorizontalScrollbar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ScrollingXAxis )
            {
                GUI.backgroundColor = inactiveControlBkColor;
            }
            newPixelScrollPos.x = GUI.HorizontalScrollbar( xAxisScrollbarRect, pixelScrollPos.x, scrollBarSize, virtualGraphPixelExtent.x, maxScrollValue );
            if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringHorizontalScrollbar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ScrollingXAxis )
            {
                GUI.backgroundColor = tempGUIColor;
            }
            if( !base.AutoAdjustsYAxisRange )
            {
                // new scroll bars
                scrollBarSize = lineGraphRect.height;
                maxScrollValue = virtualGraphPixelExtent.y + virtualGraphPixelExtent.height;
                if( Mathf.Abs( virtualGraphPixelExtent.height - scrollBarSize ) < 1 )
                {
                    maxScrollValue = virtualGraphPixelExtent.y;
                    scrollBarSize = 0;
                }
                if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringVerticalScrollbar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ScrollingYAxis )
                {
                    GUI.backgroundColor = inactiveControlBkColor;
                }
                // The virtual top is passed as the top value and the bottom as the bottom value,
                // so moving the thumb up scrolls toward larger y.
                newPixelScrollPos.y = GUI.VerticalScrollbar( yAxisScrollbarRect, pixelScrollPos.y, scrollBarSize, maxScrollValue, virtualGraphPixelExtent.y );
                if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringVerticalScrollbar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ScrollingYAxis )
                {
                    GUI.backgroundColor = tempGUIColor;
                }
                // The wheel scrolls by its raw vertical delta in pixels; ProcessCalcFlags clamps
                // the result on the next pass.
                if( Event.current.type == EventType.ScrollWheel )
                {
                    newPixelScrollPos.y -= Event.current.delta.y;
                }
            }
            // Both axes go through one call, which flags only the axis whose value really changed.
            ScrollPixelGraph( newPixelScrollPos );

            if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringHorizontalZoombar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ZoomingXAxis )
            {
                GUI.backgroundColor = inactiveControlBkColor;
            }
            // The slider returns the level in 0 to 1; only a real change goes through the
            // property, which resizes the virtual width.
            float newXAxisScale = GUI.HorizontalSlider( xAxisZoombarRect, xAxisZoomLevel, 0, 1 );
            if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringHorizontalZoombar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ZoomingXAxis )
            {
                GUI.backgroundColor = tempGUIColor;
            }
            if( !Mathf.Approximately( newXAxisScale, xAxisZoomLevel ) )
            {
                XAxisZoomLevel = newXAxisScale;
                // This is a quirk of the library...the XAxisZoomLevel function changes the width of the virtual graph, but not the scroll positions.
                this.ScrollGraphHorzToTheCurrentCenter();
            }

            if( !base.AutoAdjustsYAxisRange )
            {
                if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringVerticalZoombar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ZoomingYAxis )
                {
                    GUI.backgroundColor = inactiveControlBkColor;
                }
                // The reversed range puts the highest zoom at the top of the slider.
                float newYAxisScale = GUI.VerticalSlider( yAxisZoombarRect, yAxisZoomLevel, 1, 0 );
                if( this.MouseEventHandlerState != MouseEventHandlerStateEnum.HoveringVerticalZoombar && this.MouseEventHandlerState != MouseEventHandlerStateEnum.ZoomingYAxis )
                {
                    GUI.backgroundColor = tempGUIColor;
                }
                if( !Mathf.Approximately( newYAxisScale, yAxisZoomLevel ) )
                {
                    YAxisZoomLevel = newYAxisScale;
                }
            }
        }
    }

    /// <summary>
    /// Any change of the graph's rectangle invalidates every layout stage.
    /// </summary>
    public override void Layout( Rect rect )
    {
        base.Layout( rect );

        layoutFlags |= LayoutFlags.All;
    }

    /// <summary>
    /// Ties the minimum pixel extents to the visible area, so zoom 0 shows the whole graph in view,
    /// and grows the virtual pixel extent if it is smaller than the view. Returns false when
    /// SetCalcFlag dropped the extent request because the opposite conversion was already pending,
    /// which leaves the layout flag set for a retry next pass.
    /// </summary>
    protected bool LayoutGraphExtent()
    {
        bool didExpandVirtualGraph = true;

        minGraphPixelExtent.x = lineGraphRect.width;
        minGraphPixelExtent.y = lineGraphRect.height;

        // Both zoom levels and both visible ranges are recomputed after any size change.
        SetCalcFlag( CalcFlags.XAxisZoomLevel | CalcFlags.YAxisZoomLevel | CalcFlags.XAxisRange | CalcFlags.YAxisRange );

        if( virtualGraphPixelExtent.width < lineGraphRect.width )
        {
            virtualGraphPixelExtent.width = lineGraphRect.width;

            SetCalcFlag( CalcFlags.XAxisExtent );
            didExpandVirtualGraph = IsCalcFlagSet( CalcFlags.XAxisExtent );
        }
        if( !base.AutoAdjustsYAxisRange || !this.recording )
        {
            if( virtualGraphPixelExtent.height < lineGraphRect.height )
            {
                virtualGraphPixelExtent.height = lineGraphRect.height;

                SetCalcFlag( CalcFlags.YAxisExtent );
                didExpandVirtualGraph = IsCalcFlagSet( CalcFlags.YAxisExtent );
            }
        }
        else
        {
            // height calculations are based on axis min/max set dynamically by the detected ranges, so do not go through the trouble of resizing
            virtualGraphPixelExtent.height = lineGraphRect.height;
        }

        return didExpandVirtualGraph;
    }

    /// <summary>
    /// Pixel-space scroll request from the scroll bars; ProcessCalcFlags turns it into data units
    /// and axis ranges, and a y change also moves the selection and base line.
    /// </summary>
    protected void ScrollPixelGraph( Vector2 scrollingPos )
    {
        if( !Mathf.Approximately( scrollingPos.x, pixelScrollPos.x ) )
        {
            pixelScrollPos.x = scrollingPos.x;
            SetCalcFlag( CalcFlags.XAxisScrollPos );
        }
        if( !Mathf.Approximately( scrollingPos.y, pixelScrollPos.y ) )
        {
            pixelScrollPos.y = scrollingPos.y;
            SetCalcFlag( CalcFlags.YAxisScrollPos );

            layoutFlags |= LayoutFlags.YAxisSelection | LayoutFlags.BaseLine;
        }
    }

    /// <summary>
    /// Moves the window right by one visible range: axis 30 to 60 moves scrollPos.x from 30 to 60,
    /// showing 60 to 90. ProcessCalcFlags shifts it back if that passes the right edge of the
    /// virtual graph.
    /// </summary>
    protected void ScrollGraphHorzToTheEnd()
    {
        // Want to keep yAxis origin the same
        Vector2 newScrollPos = scrollPos;
        float rangeX = this.AxisMax.x - this.AxisMin.x;

        newScrollPos.x += rangeX;

        ScrollGraph( newScrollPos );
    }

    /// <summary>
    /// Puts the window's left edge at the time of the last automatically added point.
    /// </summary>
    protected void ScrollGraphHorzToTheCurrent()
    {
        Vector2 newScrollPos = scrollPos;

        newScrollPos.x = lastAutoAddTime;

        ScrollGraph( newScrollPos );
    }

    /// <summary>
    /// Puts the last added point in the middle of the window: with a 30 unit range and
    /// lastAutoAddTime 100, the left edge goes to 85.
    /// </summary>
    protected void ScrollGraphHorzToTheCurrentCenter()
    {
        Vector2 newScrollPos = scrollPos;

        newScrollPos.x = lastAutoAddTime;
        newScrollPos.x -= ( this.AxisMax.x - this.AxisMin.x ) / 2f;

        ScrollGraph( newScrollPos );
    }

    /// <summary>
    /// Signed overshoot in data units set by OnGraphLinePointAdded and consumed by
    /// ScrollGraphVertical.
    /// </summary>
    protected float yAxisScrollAmount;

    /// <summary>
    /// Both full-page vertical scrolls move by one visible y range and are clamped later by
    /// ProcessCalcFlags.
    /// </summary>
    protected void ScrollGraphVerticalUp()
    {
        Vector2 newScrollPos = scrollPos;
        float rangeY = this.AxisMax.y - this.AxisMin.y;

        newScrollPos.y += rangeY;

        ScrollGraph( newScrollPos );
    }

    protected void ScrollGraphVerticalDown()
    {
        Vector2 newScrollPos = scrollPos;
        float rangeY = this.AxisMax.y - this.AxisMin.y;

        newScrollPos.y -= rangeY;

        ScrollGraph( newScrollPos );
    }

    /// <summary>
    /// Scrolls only as far as the newest point overshot the view, so it just comes back into sight.
    /// </summary>
    protected void ScrollGraphVertical()
    {
        Vector2 newScrollPos = scrollPos;

        newScrollPos.y += yAxisScrollAmount;

        ScrollGraph( newScrollPos );
    }

    /// <summary>
    /// Data-space scroll request; each changed axis is queued for conversion to pixels and
    /// clamping, and a y change also moves the selection and base line.
    /// </summary>
    protected void ScrollGraph( Vector2 scrollingPos )
    {
        if( !Mathf.Approximately( scrollingPos.x, scrollPos.x ) )
        {
            scrollPos.x = scrollingPos.x;
            SetCalcFlag( CalcFlags.XAxisPixelScrollPos );
        }
        if( !Mathf.Approximately( scrollingPos.y, scrollPos.y ) )
        {
            scrollPos.y = scrollingPos.y;
            SetCalcFlag( CalcFlags.YAxisPixelScrollPos );

            layoutFlags |= LayoutFlags.YAxisSelection | LayoutFlags.BaseLine;
        }
    }





    /// <summary>
    /// True only when every bit of the given flag is set.
    /// </summary>
    private bool IsLayoutFlagSet( LayoutFlags flag )
    {
        return ( layoutFlags & flag ) == flag;
    }

    private void ClearLayoutFlag( LayoutFlags flag )
    {
        layoutFlags &= ~flag;
    }

    /// <summary>
    /// Each stage clears its bit after running, except GraphExtent, which stays set until
    /// LayoutGraphExtent succeeds.
    /// </summary>
    private void ProcessLayoutFlags()
    {
        if( IsLayoutFlagSet( LayoutFlags.GraphExtent ) )
        {
            // Call first because this resets the scroll position, which other calcs require
            if( LayoutGraphExtent() == true )
            {
                ClearLayoutFlag( LayoutFlags.GraphExtent );
            }
        }
        if( IsLayoutFlagSet( LayoutFlags.Controls ) )
        {
            LayoutControls();
            ClearLayoutFlag( LayoutFlags.Controls );
        }
        // Cleared even while hidden; the visibility setter queues it again when the selection is
        // shown. The selection layout also queues its titles, which run later in this same pass.
        if( IsLayoutFlagSet( LayoutFlags.YAxisSelection ) )
        {
            if( yAxisSelectionVisible )
            {
                LayoutYAxisSelection();
            }
            ClearLayoutFlag( LayoutFlags.YAxisSelection );
        }
        if( IsLayoutFlagSet( LayoutFlags.YAxisSelectionBorderTitles ) )
        {
            if( yAxisSelectionVisible )
            {
                LayoutYAxisSelectionBorderTitles();
            }
            ClearLayoutFlag( LayoutFlags.YAxisSelectionBorderTitles );
        }
        if( IsLayoutFlagSet( LayoutFlags.BaseLine ) )
        {
            if( baseLineVisible )
            {
                LayoutBaseLine();
            }
            ClearLayoutFlag( LayoutFlags.BaseLine );
        }
        if( IsLayoutFlagSet( LayoutFlags.BaseLineTitle ) )
        {
            if( baseLineVisible )
            {
                LayoutBaseLineTitle();
            }
            ClearLayoutFlag( LayoutFlags.BaseLineTitle );
        }
    }

    /// <summary>
    /// Scrolls so theCenter is mid-window, growing the virtual extent if the window would leave it.
    /// With axis y 0 to 10 and centre 3 the new bottom is -2; if the extent starts at 0 it grows
    /// down by 2 to start at -2, then the scroll moves there.
    /// </summary>
    protected void CenterGraphY( float theCenter )
    {
        Vector2	graphMin = AxisMin;
        Vector2 graphMax = AxisMax;
        float graphRangeY = graphMax.y - graphMin.y;

        float newVirtualGraphExtentYMinPotential = theCenter - graphRangeY / 2;

        if( newVirtualGraphExtentYMinPotential < VirtualGraphExtent.y )
        {
            float offsetBreachForMin = VirtualGraphExtent.y - newVirtualGraphExtentYMinPotential;

            virtualGraphExtent.height += offsetBreachForMin;
            virtualGraphExtent.y -= offsetBreachForMin;

            SetCalcFlag( CalcFlags.YAxisPixelExtent );
        }

        // Grows only the height, keeping the bottom, so the window top fits inside the extent too.
        if( newVirtualGraphExtentYMinPotential + graphRangeY > ( VirtualGraphExtent.y + VirtualGraphExtent.height ) )
        {
            float offsetBreachForMax = ( newVirtualGraphExtentYMinPotential + graphRangeY ) - ( VirtualGraphExtent.y + VirtualGraphExtent.height );

            virtualGraphExtent.height += offsetBreachForMax;

            SetCalcFlag( CalcFlags.YAxisPixelExtent );
        }

        Vector2 newScrollPos = scrollPos;

        newScrollPos.y = newVirtualGraphExtentYMinPotential;

        ScrollGraph( newScrollPos );

        // Stays set until the next OriginalDataBox assignment, which then skips its extent growth
        // once and clears it; OnGraphLinePointAdded also skips its auto-scroll checks while it is
        // set.
        ignoreCheck = true;
    }

    protected bool ignoreCheck;

    /// <summary>
    /// Acts only for the line of interest. Auto-scrolling fires just when the previous point was
    /// inside the view and the newest left it, so a user who scrolled away is not pulled back, and
    /// never while the user is dragging that axis's scroll bar.
    /// </summary>
    protected override void OnGraphLinePointAdded( CustomGraphLine destinationGraphLine, Vector2 point )
    {
        if( destinationGraphLine.Index == graphLineIndexOfInterest )
        {
            if( destinationGraphLine.GetDataSampleCount() == 1 && initialValueCentersGraphAlongYAxis )
            {
                Vector2 initialValue = destinationGraphLine.GetDataSampleOriginalValue( 0 );
                CenterGraphY( initialValue.y );
            }

            if( !ignoreCheck )
            {
                if( destinationGraphLine.GetDataSampleCount() > 1 )
                {
                    // The line's XAxisOffset is removed so the comparison is in the same x units
                    // as the axis range.
                    Vector2 newestValue = destinationGraphLine.GetDataSampleOriginalValue( destinationGraphLine.GetDataSampleCount() - 1 );
                    newestValue.x -= destinationGraphLine.XAxisOffset;

                    Vector2 secondNewestValue = destinationGraphLine.GetDataSampleOriginalValue( destinationGraphLine.GetDataSampleCount() - 2 );
                    secondNewestValue.x -= destinationGraphLine.XAxisOffset;


                    // x only follows points leaving on the right; the page step is queued as a GUI
                    // flag and runs in the next OnLineGraphGUI pass.
                    if( secondNewestValue.x <= axisMax.x && secondNewestValue.x >= axisMin.x && newestValue.x > axisMax.x && MouseEventHandlerState != MouseEventHandlerStateEnum.ScrollingXAxis )
                    {
                        guiFlags |= GUIFlags.AutoScrollGraphH;
                    }
                    if( !base.AutoAdjustsYAxisRange && MouseEventHandlerState != MouseEventHandlerStateEnum.ScrollingYAxis && secondNewestValue.y <= axisMax.y && secondNewestValue.y >= axisMin.y )
                    {
                        // The amount is the overshoot past the nearest edge: with axis y 0 to 10
                        // and a new point at 12.5, the view scrolls up by 2.5.
                        if( newestValue.y < axisMin.y )
                        {
                            yAxisScrollAmount = ( newestValue.y - axisMin.y );
                            guiFlags |= GUIFlags.AutoScrollGraphVertical;
                        }
                        else if( newestValue.y > axisMax.y )
                        {
                            yAxisScrollAmount = ( newestValue.y - axisMax.y );
                            guiFlags |= GUIFlags.AutoScrollGraphVertical;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grows the virtual graph so recorded data always fits, unless CenterGraphY just set
    /// ignoreCheck, in which case this assignment is skipped and the flag cleared. Growth on the
    /// left adds data width; growth on the right adds one view of pixels; y growth keeps the
    /// margins.
    /// </summary>
    protected override Rect OriginalDataBox
    {
        get { return base.OriginalDataBox; }
        set
        {
            base.OriginalDataBox = value;

            if( !ignoreCheck )
            {
                // The extent starts at the data's left edge and keeps its right edge; the pixel
                // extent is then derived from the new data extent.
                if( OriginalDataBox.x < VirtualGraphExtent.x )
                {
                    float widthIncrease = VirtualGraphExtent.x - OriginalDataBox.x;

                    virtualGraphExtent.width += widthIncrease;
                    virtualGraphExtent.x = OriginalDataBox.x;

                    SetCalcFlag( CalcFlags.XAxisPixelExtent );
                }
                if( OriginalDataBox.x + OriginalDataBox.width > VirtualGraphExtent.x + VirtualGraphExtent.width )
                {
                    // A new page is one view wide: with a 600 pixel view, label interval 15 and
                    // label pixel interval 60 it adds 600 pixels, and lastAddedPage.width is 600 *
                    // 15 / 60 = 150 units; the data width is then recomputed from the pixels.
                    lastAddedPage.x = VirtualGraphExtent.x + VirtualGraphExtent.width;

                    virtualGraphPixelExtent.width += lineGraphRect.width;

                    lastAddedPage.width = lineGraphRect.width * axisLabelInterval.x / axisLabelPixelInterval.x;

                    SetCalcFlag( CalcFlags.XAxisExtent );
                }
                if( !base.AutoAdjustsYAxisRange )
                {
                    // Keeps the lower margin below the data: extent bottom 0, margin 1, data
                    // bottom -3 grows the extent down by 0 - (-3 - 1) = 4.
                    if( OriginalDataBox.y < VirtualGraphExtent.y + yAxisMarginMin )
                    {
                        float heightIncrease = VirtualGraphExtent.y - ( OriginalDataBox.y - yAxisMarginMin );

                        lastAddedPage.y = OriginalDataBox.y;
                        lastAddedPage.height = heightIncrease;

                        virtualGraphExtent.height += heightIncrease;
                        virtualGraphExtent.y -= heightIncrease;

                        AdjustYAxisMarginMin( true, yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin, OriginalDataBox.height );
                        AdjustYAxisMarginMax( true, yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax, OriginalDataBox.height );

                        SetCalcFlag( CalcFlags.YAxisPixelExtent );
                    }
                    // Keeps the upper margin above the data: extent top 10, margin 1, data top 12
                    // grows the height by 13 - 10 = 3.
                    if( OriginalDataBox.y + OriginalDataBox.height > VirtualGraphExtent.y + VirtualGraphExtent.height - yAxisMarginMax )
                    {
                        float heightIncrease = ( OriginalDataBox.y + OriginalDataBox.height + yAxisMarginMax ) - ( VirtualGraphExtent.y + VirtualGraphExtent.height );

                        lastAddedPage.y = VirtualGraphExtent.y + VirtualGraphExtent.height;

                        virtualGraphExtent.height += heightIncrease;

                        AdjustYAxisMarginMin( true, yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin, OriginalDataBox.height );
                        AdjustYAxisMarginMax( true, yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax, OriginalDataBox.height );

                        lastAddedPage.height = heightIncrease;

                        SetCalcFlag( CalcFlags.YAxisPixelExtent );
                    }
                }
            }
            else
            {
                ignoreCheck = false;
            }
        }
    }

    /// <summary>
    /// After an initial minimum exists, assignments are ignored unless the y range adjusts
    /// automatically, and then only the y value is applied.
    /// </summary>
    public override Vector2 AxisMin
    {
        get { return base.AxisMin; }
        set
        {
            if( !hasInitialAxisMin || AutoAdjustsYAxisRange )
            {
                InternalSetAxisMin( value, hasInitialAxisMin );
            }
        }
    }

    /// <summary>
    /// The y bottom moves while the top stays at AxisMax.y. A full assignment also resets x, moves
    /// the scroll origin to the new minimum and queues the pixel conversions and a graph extent
    /// layout; the y-only path just recomputes label spacing and moves the selection and base line.
    /// </summary>
    protected void InternalSetAxisMin( Vector2 value, bool ignoreXAxisExtentAndScrollPos )
    {
        Vector2 newValue = base.AxisMin;
        newValue.y = value.y;

        virtualGraphExtent.y = newValue.y;
        virtualGraphExtent.height = base.AxisMax.y - virtualGraphExtent.y;

        if( !ignoreXAxisExtentAndScrollPos )
        {
            newValue.x = value.x;
            virtualGraphExtent.x = newValue.x;
            virtualGraphExtent.width = base.AxisMax.x - virtualGraphExtent.x;

            scrollPos.x = newValue.x;
            scrollPos.y = newValue.y;

            SetCalcFlag( CalcFlags.XAxisPixelScrollPos | CalcFlags.YAxisPixelScrollPos | CalcFlags.XAxisPixelExtent | CalcFlags.YAxisPixelExtent );

            layoutFlags |= LayoutFlags.GraphExtent;
        }
        else
        {
            SetCalcFlag( CalcFlags.YAxisLabelPixelInterval );

            layoutFlags |= LayoutFlags.YAxisSelection | LayoutFlags.BaseLine;
        }

        base.AxisMin = newValue;
    }

    /// <summary>
    /// Same gating as AxisMin: ignored once an initial maximum exists, unless the y range adjusts
    /// automatically.
    /// </summary>
    public override Vector2 AxisMax
    {
        get { return base.AxisMax; }
        set
        {
            if( !hasInitialAxisMax || AutoAdjustsYAxisRange )
            {
                InternalSetAxisMax( value, hasInitialAxisMax );
            }
        }
    }

    /// <summary>
    /// Keeps the bottom and moves the top, so only heights and widths change; the scroll origin is
    /// left for AxisMin to set.
    /// </summary>
    protected void InternalSetAxisMax( Vector2 value, bool ignoreXAxisExtentAndScrollPos )
    {
        Vector2 newValue = base.AxisMax;

        newValue.y = value.y;

        virtualGraphExtent.height = newValue.y - virtualGraphExtent.y;

        if( !ignoreXAxisExtentAndScrollPos )
        {
            newValue.x = value.x;

            virtualGraphExtent.width = newValue.x - virtualGraphExtent.x;

            SetCalcFlag( CalcFlags.XAxisPixelExtent | CalcFlags.YAxisPixelExtent );

            layoutFlags |= LayoutFlags.GraphExtent;
        }
        else
        {
            SetCalcFlag( CalcFlags.YAxisLabelPixelInterval );

            layoutFlags |= LayoutFlags.YAxisSelection | LayoutFlags.BaseLine;
        }

        base.AxisMax = newValue;
    }

    /// <summary>
    /// Assigning an interval defines the reset value and re-lays out the graph extent with the new
    /// scale.
    /// </summary>
    public override Vector2 AxisLabelInterval
    {
        get { return base.AxisLabelInterval; }
        set
        {
            // xAxisLabelInterval is one of the few member variables that can be set to initialize / reset the graph.
            base.AxisLabelInterval = value;
            initialAxisLabelInterval = base.AxisLabelInterval;

            layoutFlags |= LayoutFlags.GraphExtent;
        }
    }

    /// <summary>
    /// Switching to a manual range reapplies the stored y zoom to rebuild the pixel height.
    /// Switching to auto zooms y to 0 so the height matches the view, restores the stored level for
    /// later, scrolls to the extent bottom, and runs the queued calculations before the base flag
    /// changes, while SetCalcFlag and ProcessCalcFlags still treat the range as manual.
    /// </summary>
    public override bool AutoAdjustsYAxisRange
    {
        get { return base.AutoAdjustsYAxisRange; }
        set
        {
            if( base.AutoAdjustsYAxisRange && !value )
            {
                SetCalcFlag( CalcFlags.YAxisPixelExtent );

                base.AutoAdjustsYAxisRange = value;

                YAxisZoomLevel = yAxisZoomLevel;
            }
            else if( !base.AutoAdjustsYAxisRange && value )
            {
                SetCalcFlag( CalcFlags.YAxisPixelExtent );

                // The zoom setter overwrites the field, so the level is kept here and written back
                // directly without the setter's side effects.
                float cachedZoomLevel = YAxisZoomLevel;

                YAxisZoomLevel = 0;

                yAxisZoomLevel = cachedZoomLevel;

                this.scrollPos.y = VirtualGraphExtent.y;

                SetCalcFlag( CalcFlags.YAxisPixelScrollPos );

                ProcessCalcFlags();

                base.AutoAdjustsYAxisRange = value;
            }
            else
            {
                base.AutoAdjustsYAxisRange = value;
            }
        }
    }

    /// <summary>
    /// Fits the y axis to the data plus the visible selection borders plus margins: data 2 to 8,
    /// borders 1 and 9, margins 0.5 give 0.5 to 9.5. An empty or inverted span leaves the axis as
    /// it was.
    /// </summary>
    protected override void OnAutoAdjustsYAxisRangeChange()
    {
        if( base.AutoAdjustsYAxisRange )
        {
            Vector2 newAxisMin = base.AxisMin;
            Vector2 newAxisMax = base.AxisMax;

            if( yAxisSelectionVisible )
            {
                newAxisMin.y = Mathf.Min( OriginalDataBox.y,
                                  yAxisSelectionFirstBorder,
                                  yAxisSelectionSecondBorder ) - yAxisMarginMin;
                newAxisMax.y = Mathf.Max( OriginalDataBox.y + OriginalDataBox.height,
                                                  yAxisSelectionFirstBorder,
                                                  yAxisSelectionSecondBorder ) + yAxisMarginMax;
            }
            else
            {
                newAxisMin.y = OriginalDataBox.y - yAxisMarginMin;
                newAxisMax.y = OriginalDataBox.y + OriginalDataBox.height + yAxisMarginMax;
            }
            if( ( newAxisMax.y - newAxisMin.y ) > 0 )
            {
                // Goes through the overrides, which in auto range mode apply only the y values.
                this.AxisMin = newAxisMin;
                this.AxisMax = newAxisMax;
            }

            this.AdjustYAxisMarginMin( true, yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin, OriginalDataBox.height );
            this.AdjustYAxisMarginMax( true, yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax, OriginalDataBox.height );
        }
    }

    /// <summary>
    /// One-shot actions that must run during a GUI pass; ProcessGUIFlags runs and clears each set
    /// one.
    /// </summary>
    [Flags]
    private enum GUIFlags
    {
        None = 0,

        AutoScrollGraphH = 1 << 0,
        AutoScrollGraphVerticalDown = 1 << 1,
        AutoScrollGraphVerticalUp = 1 << 2,
        BaseLineColor = 1 << 3,
        AutoScrollGraphVertical = 1 << 4,

        All = AutoScrollGraphH |
            AutoScrollGraphVerticalDown |
            AutoScrollGraphVerticalUp |
            BaseLineColor,
    }
    private GUIFlags						guiFlags = GUIFlags.None;
    private bool IsGUIFlagSet( GUIFlags flag )
    {
        return ( guiFlags & flag ) == flag;
    }

    private void ClearGUIFlag( GUIFlags flag )
    {
        guiFlags &= ~flag;
    }

    /// <summary>
    /// Logs the pending set on each call. The page scrolls and the overshoot scroll each run once
    /// and clear themselves; the colour update is skipped while the base line is hidden.
    /// </summary>
    private void ProcessGUIFlags()
    {
        Debug.Log( "ProcessGUIFlags - " + guiFlags.ToString() );
        if( IsGUIFlagSet( GUIFlags.AutoScrollGraphH ) )
        {
            ScrollGraphHorzToTheEnd();
            ClearGUIFlag( GUIFlags.AutoScrollGraphH );
        }
        if( IsGUIFlagSet( GUIFlags.AutoScrollGraphVerticalUp ) )
        {
            ScrollGraphVerticalUp();
            ClearGUIFlag( GUIFlags.AutoScrollGraphVerticalUp );
        }
        if( IsGUIFlagSet( GUIFlags.AutoScrollGraphVerticalDown ) )
        {
            ScrollGraphVerticalDown();
            ClearGUIFlag( GUIFlags.AutoScrollGraphVerticalDown );
        }
        if( IsGUIFlagSet( GUIFlags.AutoScrollGraphVertical ) )
        {
            ScrollGraphVertical();
            ClearGUIFlag( GUIFlags.AutoScrollGraphVertical );
        }
        if( IsGUIFlagSet( GUIFlags.BaseLineColor ) )
        {
            if( baseLineVisible )
            {
                UpdateBaseLineColor();
            }
            ClearGUIFlag( GUIFlags.BaseLineColor );
        }
    }

    /// <summary>
    /// Lays out a control row at the top of the graph: the x scroll bar from the labels' right edge
    /// to the x zoom bar, and on the right a vertical column with the y zoom bar above the y scroll
    /// bar. Controls of different heights share a centre line within the row.
    /// </summary>
    protected void LayoutControls()
    {
        float horizontalControlMaxHeight = Mathf.Max( horizontalScrollBarFixedHeight, horizontalSliderFixedHeight );
        float verticalControlMaxWidth = Mathf.Max( verticalScrollBarFixedWidth, verticalSliderFixedWidth );

        float rightBorder = graphRect.x + graphRect.width - ( yAxisMaxLabelSize.x / 2 ) - controlSpacing;

        float totalXAvailableSpace = rightBorder - (graphRect.x + labelRect.x + labelRect.width + controlSpacing);

        float bottomBorder = guiGraphRect.y + guiGraphRect.height - controlSpacing - ( xAxisMaxLabelSize.y / 2 );

        // Free width 500 gives a 150 pixel x zoom bar and free height 300 a 90 pixel y zoom bar;
        // both are then cut to 90 so the two sliders match in length.
        xAxisZoombarRect.width = xAxisZoombarPercentX * totalXAvailableSpace;
        xAxisZoombarRect.height = horizontalSliderFixedHeight;
        xAxisZoombarRect.y = guiGraphRect.y + controlSpacing + ( horizontalControlMaxHeight / 2 ) - ( xAxisZoombarRect.height / 2 );

        float totalYAvailableSpace = bottomBorder - ( xAxisZoombarRect.y + xAxisZoombarRect.height + controlSpacing );

        yAxisZoombarRect.height = yAxisZoombarPercentY * totalYAvailableSpace;

        yAxisZoombarRect.width = verticalSliderFixedWidth;
        yAxisZoombarRect.x = graphRect.x + graphRect.width - ( yAxisMaxLabelSize.x / 2 ) - controlSpacing - ( verticalControlMaxWidth / 2 ) - ( yAxisZoombarRect.width / 2 );

        xAxisZoombarRect.width = Mathf.Min( xAxisZoombarRect.width, yAxisZoombarRect.height );
        yAxisZoombarRect.height = xAxisZoombarRect.width;

        xAxisZoombarRect.x = rightBorder - xAxisZoombarRect.width;
        yAxisZoombarRect.y = guiGraphRect.y + controlSpacing * 2 + horizontalControlMaxHeight;


        // The x scroll bar fills what is left of the row, ending one spacing before the x zoom
        // bar.
        xAxisScrollbarRect.x = graphRect.x + labelRect.x + labelRect.width + controlSpacing;

        xAxisScrollbarRect.width = xAxisZoombarRect.x - controlSpacing - xAxisScrollbarRect.x;
        xAxisScrollbarRect.height = horizontalScrollBarFixedHeight;
        xAxisScrollbarRect.y = guiGraphRect.y + controlSpacing + ( horizontalControlMaxHeight / 2 ) - ( xAxisScrollbarRect.height / 2 );

        yAxisScrollbarRect.width = verticalScrollBarFixedWidth;

        yAxisScrollbarRect.x = graphRect.x + graphRect.width - ( yAxisMaxLabelSize.x / 2 ) - controlSpacing - ( verticalControlMaxWidth / 2 ) - ( yAxisScrollbarRect.width / 2 );

        // The y scroll bar fills the column from below the y zoom bar to the bottom border.
        yAxisScrollbarRect.height = bottomBorder - ( yAxisZoombarRect.y + yAxisZoombarRect.height + controlSpacing );
        yAxisScrollbarRect.y = bottomBorder - yAxisScrollbarRect.height;
    }

    /// <summary>
    /// Builds the band from the borders: clamp them into the virtual extent, map each to GUI y,
    /// clip the rects to the visible graph, then convert to screen rects. When a clip cuts the
    /// band, the colour at the cut edge is interpolated so the gradient keeps its slope instead of
    /// stretching over what remains.
    /// </summary>
    protected void LayoutYAxisSelection()
    {
        yAxisSelectionRect.x = lineGraphRect.x;
        yAxisSelectionFirstBorderRect.x = lineGraphRect.x;
        yAxisSelectionSecondBorderRect.x = lineGraphRect.x;

        yAxisSelectionRect.width = lineGraphRect.width;
        yAxisSelectionFirstBorderRect.width = lineGraphRect.width;
        yAxisSelectionSecondBorderRect.width = lineGraphRect.width;



        yAxisSelectionActualFirstColor = yAxisSelectionFirstColor;
        yAxisSelectionActualSecondColor = yAxisSelectionSecondColor;

        float unclampedFirstBorder = yAxisSelectionFirstBorder;
        float unclampedSecondBorder = yAxisSelectionSecondBorder;

        // clamp FirstBorder and SecondBorder inside graph
        if( unclampedFirstBorder < VirtualGraphExtent.y )
        {
            unclampedFirstBorder = VirtualGraphExtent.y;
        }
        if( unclampedSecondBorder < VirtualGraphExtent.y )
        {
            unclampedSecondBorder = VirtualGraphExtent.y;
        }
        if( unclampedFirstBorder > ( VirtualGraphExtent.y + VirtualGraphExtent.height ) )
        {
            unclampedFirstBorder = VirtualGraphExtent.y + VirtualGraphExtent.height;
        }
        if( unclampedSecondBorder > ( VirtualGraphExtent.y + VirtualGraphExtent.height ) )
        {
            unclampedSecondBorder = VirtualGraphExtent.y + VirtualGraphExtent.height;
        }

        // define top and bottom anchor border for rectangle taking the clamped values
        float topAnchorBorder = unclampedFirstBorder;
        float bottomAnchorBorder = unclampedSecondBorder;

        Rect topBorderRect = yAxisSelectionSecondBorderRect;
        Rect bottomBorderRect = yAxisSelectionFirstBorderRect;

        Color bottomColor = yAxisSelectionActualSecondColor;
        Color topColor = yAxisSelectionActualFirstColor;

        // In GUI space a larger data value has a smaller y, so the rect computed from the larger
        // border ends up with the smaller y; the swap keeps each colour with its border.
        if( topAnchorBorder < bottomAnchorBorder )
        {
            bottomAnchorBorder = unclampedFirstBorder;
            topAnchorBorder = unclampedSecondBorder;

            topBorderRect = yAxisSelectionFirstBorderRect;
            bottomBorderRect = yAxisSelectionSecondBorderRect;

            bottomColor = yAxisSelectionActualFirstColor;
            topColor = yAxisSelectionActualSecondColor;
        }

        topBorderRect.height = yAxisSelectionBorderLineWidth;
        bottomBorderRect.height = yAxisSelectionBorderLineWidth;

        // Half the line width, in integer pixels, centres the border line on its value: a width of
        // 3 gives 1.
        int adjustmentValue = yAxisSelectionBorderLineWidth / 2;

        // Data value to GUI y: with the group at y 50 and height 400, an extent of 0 to 20 over
        // 800 pixels, no scroll and value 5, this gives 50 + 400 - (0 + 200 - 0 + 1) = 249.
        bottomBorderRect.y = lineGraphGUIRect.y + lineGraphGUIRect.height
                                - ( virtualGraphPixelExtent.y
                                    + ( topAnchorBorder - VirtualGraphExtent.y ) / VirtualGraphExtent.height * virtualGraphPixelExtent.height
                                    - pixelScrollPos.y + adjustmentValue );

        topBorderRect.y = lineGraphGUIRect.y + lineGraphGUIRect.height
                                - ( virtualGraphPixelExtent.y
                                    + ( bottomAnchorBorder - VirtualGraphExtent.y ) / VirtualGraphExtent.height * virtualGraphPixelExtent.height
                                    - pixelScrollPos.y + adjustmentValue );


        // Span between the two borders before clipping; the colour interpolation below measures
        // how much of it is still visible.
        float yAxisLocationDelta = topBorderRect.y - ( bottomBorderRect.y + bottomBorderRect.height );

        // clamp toplineborder inside of lineGraphGUIRect
        if( topBorderRect.y + topBorderRect.height > lineGraphGUIRect.y + lineGraphGUIRect.height )
        {
            topBorderRect.height = lineGraphGUIRect.y + lineGraphGUIRect.height - topBorderRect.y;
            if( topBorderRect.height < 0 )
            {
                topBorderRect.height = 0;
            }
            float newTopBorderRectY = lineGraphGUIRect.y + lineGraphGUIRect.height - topBorderRect.height;

            // The edge colour moves toward the other end's colour by the fraction of the original
            // span that remains visible.
            bottomColor = Color.Lerp( topColor, bottomColor, ( ( newTopBorderRectY ) - ( bottomBorderRect.y + bottomBorderRect.height ) ) / yAxisLocationDelta );

            topBorderRect.y = newTopBorderRectY;
        }

        // clamp topline border inside of lineGraphGUIRect
        if( topBorderRect.y < lineGraphGUIRect.y )
        {
            float newTopBorderHeight = ( topBorderRect.y + topBorderRect.height ) - lineGraphGUIRect.y;
            if( newTopBorderHeight < 0 )
            {
                newTopBorderHeight = 0;
            }

            topBorderRect.height = newTopBorderHeight;

            topBorderRect.y = lineGraphGUIRect.y;
        }

        // clamp bottomline border inside of lineGraphGUIRect

        if( bottomBorderRect.y + bottomBorderRect.height > lineGraphGUIRect.y + lineGraphGUIRect.height )
        {
            bottomBorderRect.height = lineGraphGUIRect.y + lineGraphGUIRect.height - bottomBorderRect.y;
            if( bottomBorderRect.height < 0 )
            {
                bottomBorderRect.height = 0;
            }
            float newBottomBorderRectY = lineGraphGUIRect.y + lineGraphGUIRect.height - bottomBorderRect.height;

            bottomBorderRect.y = newBottomBorderRectY;
        }

        if( bottomBorderRect.y < lineGraphGUIRect.y )
        {
            float newBottomBorderHeight = ( bottomBorderRect.y + bottomBorderRect.height ) - lineGraphGUIRect.y;
            if( newBottomBorderHeight < 0 )
            {
                newBottomBorderHeight = 0;
            }

            // Same proportional interpolation for the other colour when the band is cut at the
            // other edge of the view.
            topColor = Color.Lerp( topColor, bottomColor, ( ( lineGraphGUIRect.y + newBottomBorderHeight ) - ( bottomBorderRect.y + bottomBorderRect.height ) ) / yAxisLocationDelta );

            bottomBorderRect.height = newBottomBorderHeight;
            bottomBorderRect.y = lineGraphGUIRect.y;
        }

        // assign vertical distance
        yAxisSelectionRect.height = topBorderRect.y - ( bottomBorderRect.y + bottomBorderRect.height );
        yAxisSelectionRect.y = bottomBorderRect.y + bottomBorderRect.height;

        // From here on the rects are in bottom-left screen space for GL drawing and hit-testing
        // against Input.mousePosition.
        yAxisSelectionRect = Calc.GUIToRect( yAxisSelectionRect );

        // Writes each rect back to the border it was computed from, so hit-testing and events stay
        // tied to the right border.
        if( unclampedFirstBorder < unclampedSecondBorder )
        {
            yAxisSelectionFirstBorderRect = Calc.GUIToRect( topBorderRect );
            yAxisSelectionSecondBorderRect = Calc.GUIToRect( bottomBorderRect );
        }
        else
        {
            yAxisSelectionFirstBorderRect = Calc.GUIToRect( bottomBorderRect );
            yAxisSelectionSecondBorderRect = Calc.GUIToRect( topBorderRect );
        }

        yAxisSelectionActualSecondColor = bottomColor;
        yAxisSelectionActualFirstColor = topColor;

        // Title positions follow the border rects, so they are relaid in this same pass.
        layoutFlags |= LayoutFlags.YAxisSelectionBorderTitles;
    }

    /// <summary>
    /// A title is hidden when its border was clipped thinner than the line width. Otherwise the
    /// higher border's title sits above its line and the lower one's below, both outside the band.
    /// </summary>
    protected void LayoutYAxisSelectionBorderTitles()
    {
        float unclampedFirstBorder = yAxisSelectionFirstBorder;
        float unclampedSecondBorder = yAxisSelectionSecondBorder;

        // clamp yAxisSel.First and yAxisSel.Second inside graph
        if( unclampedFirstBorder < VirtualGraphExtent.y )
        {
            unclampedFirstBorder = VirtualGraphExtent.y;
        }
        if( unclampedSecondBorder < VirtualGraphExtent.y )
        {
            unclampedSecondBorder = VirtualGraphExtent.y;
        }
        if( unclampedFirstBorder > ( VirtualGraphExtent.y + VirtualGraphExtent.height ) )
        {
            unclampedFirstBorder = VirtualGraphExtent.y + VirtualGraphExtent.height;
        }
        if( unclampedSecondBorder > ( VirtualGraphExtent.y + VirtualGraphExtent.height ) )
        {
            unclampedSecondBorder = VirtualGraphExtent.y + VirtualGraphExtent.height;
        }

        if( yAxisSelectionFirstBorderRect.height < yAxisSelectionBorderLineWidth )
        {
            yAxisSelectionFirstBorderTitleRect.height = 0;
        }
        else
        {
            // hor
            yAxisSelectionFirstBorderTitleRect.x = 0;

            // vert
            Vector2 yAxisSelectionFirstBorderTitleSize = yAxisSelectionBorderTitleStyle.CalcSize( new GUIContent( yAxisSelectionFirstBorderTitle ) );
            yAxisSelectionFirstBorderTitleRect.height = yAxisSelectionFirstBorderTitleSize.y;
            yAxisSelectionFirstBorderTitleRect.width = yAxisSelectionFirstBorderTitleSize.x;

            // Converts the screen rect back to a GUI y with a top-left origin; subtracting
            // lineGraphGUIRect.y later makes it relative to the group the title is drawn in.
            float notFlippedRectY = Screen.height - yAxisSelectionFirstBorderRect.y - yAxisSelectionFirstBorderRect.height;

            if( unclampedFirstBorder > unclampedSecondBorder )
            {
                yAxisSelectionFirstBorderTitleAlignment = TextAnchor.LowerLeft;

                yAxisSelectionFirstBorderTitleRect.y = notFlippedRectY - yAxisSelectionFirstBorderTitleRect.height - lineGraphGUIRect.y;
            }
            else
            {
                yAxisSelectionFirstBorderTitleAlignment = TextAnchor.UpperLeft;

                yAxisSelectionFirstBorderTitleRect.y = notFlippedRectY + yAxisSelectionFirstBorderRect.height - lineGraphGUIRect.y;
            }
        }

        if( yAxisSelectionSecondBorderRect.height < yAxisSelectionBorderLineWidth )
        {
            yAxisSelectionSecondBorderTitleRect.height = 0;
        }
        else
        {
            // hor
            yAxisSelectionSecondBorderTitleRect.x = 0;

            // vert
            Vector2 yAxisSelectionSecondBorderTitleSize = yAxisSelectionBorderTitleStyle.CalcSize( new GUIContent( yAxisSelectionSecondBorderTitle ) );
            yAxisSelectionSecondBorderTitleRect.height = yAxisSelectionSecondBorderTitleSize.y;
            yAxisSelectionSecondBorderTitleRect.width = yAxisSelectionSecondBorderTitleSize.x;

            float notFlippedRectY = Screen.height - yAxisSelectionSecondBorderRect.y - yAxisSelectionSecondBorderRect.height;

            if( unclampedFirstBorder > unclampedSecondBorder )
            {
                yAxisSelectionSecondBorderTitleAlignment = TextAnchor.UpperLeft;

                yAxisSelectionSecondBorderTitleRect.y = notFlippedRectY + yAxisSelectionSecondBorderRect.height - lineGraphGUIRect.y;
            }
            else
            {
                yAxisSelectionSecondBorderTitleAlignment = TextAnchor.LowerLeft;

                yAxisSelectionSecondBorderTitleRect.y = notFlippedRectY - yAxisSelectionSecondBorderTitleRect.height - lineGraphGUIRect.y;
            }
        }
    }
    /// <summary>
    /// Sizes the dash texture to a whole number of strides covering the graph width, growing or
    /// creating it when too small and reusing it otherwise, then maps the clamped base value to GUI
    /// y the same way the selection borders are mapped.
    /// </summary>
    protected void LayoutBaseLine()
    {
        bool curTextureValid = true;

        // calculate minimum texture size, and the texture itself if necessary
        int curBaseLineSegmentStride = baseLineSegmentSize + baseLineSegmentSpacing;
        // A 601 pixel wide graph with a 5 pixel stride needs ceil(120.2) = 121 dashes, giving a
        // 605 pixel texture.
        int curBaseLineSegmentCount = Mathf.CeilToInt( lineGraphRect.width / curBaseLineSegmentStride );
        int curBaseLineTextWidth = curBaseLineSegmentStride * curBaseLineSegmentCount;
        int curBaseLineTextHeight = baseLineWidth;

        if( baseLineTexture == null )
        {
            baseLineTexture = new Texture2D( curBaseLineTextWidth, curBaseLineTextHeight, TextureFormat.ARGB32, false );
        }
        else if( ( baseLineTexture.width < curBaseLineTextWidth )
            || ( baseLineTexture.height < curBaseLineTextHeight ) )
        {
            baseLineTexture.Resize( curBaseLineTextWidth, curBaseLineTextHeight, TextureFormat.ARGB32, false );
        }
        else
        {
            // A reused texture already holds the pattern, so no colour update is queued; a new or
            // resized one is.
            curTextureValid = false;
        }

        if( curTextureValid )
        {
            guiFlags |= GUIFlags.BaseLineColor;
        }

        // calculate filled value exent
        float curBaseLine = baseLine;

        if( curBaseLine < VirtualGraphExtent.y )
        {
            curBaseLine = VirtualGraphExtent.y;
        }
        if( curBaseLine > ( VirtualGraphExtent.y + VirtualGraphExtent.height ) )
        {
            curBaseLine = VirtualGraphExtent.y + VirtualGraphExtent.height;
        }

        // layout filled value rect
        baseLineRect.x = 0;
        // This could be set once in the layout, but the resize isn't called until later so I just put it here)
        baseLineRect.width = baseLineTexture.width;
        baseLineRect.height = baseLineTexture.height;
        baseLineRect.y = lineGraphGUIRect.y + lineGraphGUIRect.height
                            - ( virtualGraphPixelExtent.y
                                + ( curBaseLine - VirtualGraphExtent.y ) / VirtualGraphExtent.height * virtualGraphPixelExtent.height
                                - pixelScrollPos.y );

        // The line is hidden once its lower edge leaves the visible graph, not clipped like the
        // selection.
        if( baseLineRect.y + baseLineRect.height > lineGraphGUIRect.y + lineGraphGUIRect.height )
        {
            baseLineRect.height = 0;
        }
        else if( baseLineRect.y + baseLineRect.height < lineGraphGUIRect.y )
        {
            baseLineRect.height = 0;
        }

        // Made relative to the group it is drawn in.
        baseLineRect.y -= lineGraphGUIRect.y;

        // Title position depends on the line's rect, so it is relaid in this same pass.
        layoutFlags |= LayoutFlags.BaseLineTitle;
    }

    /// <summary>
    /// Writes the dash pattern: one stride-wide block whose first baseLineSegmentSize columns take
    /// baseLineColor and the rest clear, stamped side by side across the graph width, then uploaded
    /// with Apply.
    /// </summary>
    protected void UpdateBaseLineColor()
    {
        // compute area for one segment of baseline (e.g. segment size "====" plus segment space "  ")
        int curBaseLineSegmentStride = baseLineSegmentSize + baseLineSegmentSpacing;

        // create transparent line
        Color[] theUpdatedSegmentTransparentColors = new Color[curBaseLineSegmentStride * baseLineTexture.height];

        // create array containg pixels for one segment area
        int theSegmentCount = Mathf.CeilToInt( lineGraphRect.width / curBaseLineSegmentStride );


        // set alpha 0/1 mask for segment area
        for( int i = 0; i < theUpdatedSegmentTransparentColors.Length; ++i )
        {
            // The block is row-major with the stride as its width, so i modulo the stride is the
            // column: with 3 + 2, columns 0 to 2 are coloured and 3 to 4 clear, and i = 7 is
            // column 2.
            int currentPosition = i % ( curBaseLineSegmentStride );

            if( currentPosition < baseLineSegmentSize )
            {
                theUpdatedSegmentTransparentColors[i] = baseLineColor;
            }
            else
            {
                theUpdatedSegmentTransparentColors[i] = Color.clear;
            }
        }

        // set alpha 0/1 mask for all segments on base line
        int curStartWidthPos = 0;
        while( theSegmentCount > 0 )
        {

            baseLineTexture.SetPixels( curStartWidthPos, 0, curBaseLineSegmentStride, baseLineTexture.height, theUpdatedSegmentTransparentColors );

            curStartWidthPos += curBaseLineSegmentStride;

            --theSegmentCount;
        }

        // apply changes
        baseLineTexture.Apply();
    }

    /// <summary>
    /// Places the title's bottom on the line's top edge and hides it when that edge falls outside
    /// the group.
    /// </summary>
    protected void LayoutBaseLineTitle()
    {
        baseLineTitleRect.x = 0;

        Vector2 baseLineTitleSize = baseLineTitleStyle.CalcSize( new GUIContent( baseLineTitle ) );

        baseLineTitleRect.height = baseLineTitleSize.y;
        baseLineTitleRect.width = baseLineTitleSize.x;
        baseLineTitleRect.y = baseLineRect.y - baseLineTitleRect.height;

        if( baseLineTitleRect.y + baseLineTitleRect.height < 0
            || baseLineTitleRect.y + baseLineTitleRect.height > lineGraphGUIRect.height )
        {
            baseLineTitleRect.height = 0;
        }
    }

    /// <summary>
    /// Instance overloads work on calcFlags; the static overloads let SetCalcFlag test and trim the
    /// request it was given before merging it.
    /// </summary>
    private bool IsCalcFlagSet( CalcFlags flag )
    {
        return IsCalcFlagSet( calcFlags, flag );
    }

    private static bool IsCalcFlagSet( CalcFlags inFlags, CalcFlags flag )
    {
        return ( inFlags & flag ) == flag;
    }

    private void ClearCalcFlag( CalcFlags flag )
    {
        ClearCalcFlag( ref calcFlags, flag );
    }

    private static void ClearCalcFlag( ref CalcFlags inFlags, CalcFlags flag )
    {
        inFlags &= ~flag;
    }

    /// <summary>
    /// Adds a request together with what depends on it: a minimum label interval queues the maximum
    /// pixel extent, which queues the zoom level; a label pixel interval queues the label interval;
    /// a scroll position queues the range. Data extent and pixel extent are two directions of one
    /// conversion, so a request for one is dropped while the other is pending, and in auto range
    /// mode y zoom and y range requests are dropped.
    /// </summary>
    private void SetCalcFlag( CalcFlags flag )
    {
        if( IsCalcFlagSet( flag, CalcFlags.XAxisMinLabelInterval ) )
        {
            SetCalcFlag( CalcFlags.XAxisMaxGraphPixelExtent );
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisMinLabelInterval ) )
        {
            SetCalcFlag( CalcFlags.YAxisMaxGraphPixelExtent );
        }
        if( IsCalcFlagSet( flag, CalcFlags.XAxisMaxGraphPixelExtent ) )
        {
            SetCalcFlag( CalcFlags.XAxisZoomLevel );
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisMaxGraphPixelExtent ) )
        {
            SetCalcFlag( CalcFlags.YAxisZoomLevel );
        }
        if( IsCalcFlagSet( flag, CalcFlags.XAxisLabelPixelInterval ) )
        {
            SetCalcFlag( CalcFlags.XAxisLabelInterval );
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisLabelPixelInterval ) )
        {
            SetCalcFlag( CalcFlags.YAxisLabelInterval );
        }
        if( IsCalcFlagSet( flag, CalcFlags.XAxisScrollPos ) )
        {
            SetCalcFlag( CalcFlags.XAxisRange );
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisScrollPos ) )
        {
            SetCalcFlag( CalcFlags.YAxisRange );
        }
        // A changed data extent changes the fully zoomed-in size too, so it queues the maximum
        // pixel extent; a changed pixel extent only changes the zoom level.
        if( IsCalcFlagSet( flag, CalcFlags.XAxisExtent ) )
        {
            if( !IsCalcFlagSet( CalcFlags.XAxisPixelExtent ) )
            {
                SetCalcFlag( CalcFlags.XAxisMaxGraphPixelExtent );
            }
            else
            {
                ClearCalcFlag( ref flag, CalcFlags.XAxisExtent );
            }
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisExtent ) )
        {
            if( !IsCalcFlagSet( CalcFlags.YAxisPixelExtent ) )
            {
                SetCalcFlag( CalcFlags.YAxisMaxGraphPixelExtent );
            }
            else
            {
                ClearCalcFlag( ref flag, CalcFlags.YAxisExtent );
            }
        }
        if( IsCalcFlagSet( flag, CalcFlags.XAxisPixelExtent ) )
        {
            if( !IsCalcFlagSet( CalcFlags.XAxisExtent ) )
            {
                SetCalcFlag( CalcFlags.XAxisZoomLevel );
            }
            else
            {
                ClearCalcFlag( ref flag, CalcFlags.XAxisPixelExtent );
            }
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisPixelExtent ) )
        {
            if( !IsCalcFlagSet( CalcFlags.YAxisExtent ) )
            {
                SetCalcFlag( CalcFlags.YAxisZoomLevel );
            }
            else
            {
                ClearCalcFlag( ref flag, CalcFlags.YAxisPixelExtent );
            }
        }

        if( IsCalcFlagSet( flag, CalcFlags.YAxisZoomLevel ) && AutoAdjustsYAxisRange )
        {
            ClearCalcFlag( ref flag, CalcFlags.YAxisZoomLevel );
        }
        if( IsCalcFlagSet( flag, CalcFlags.YAxisRange ) && AutoAdjustsYAxisRange )
        {
            ClearCalcFlag( ref flag, CalcFlags.YAxisRange );
        }

        calcFlags |= flag;
    }

    /// <summary>
    /// Evaluates in a fixed order: extents, minimum label intervals, maximum pixel extents, zoom
    /// levels, label pixel intervals, label intervals, scroll positions, axis ranges. Every
    /// pixel/data conversion uses the scale axisLabelPixelInterval / axisLabelInterval.
    /// </summary>
    private void ProcessCalcFlags()
    {
        if( IsCalcFlagSet( CalcFlags.XAxisExtent ) )
        {
            // 1200 pixels at 60 pixels per 15-unit label interval gives a data width of 1200 * 15
            // / 60 = 300.
            virtualGraphExtent.width = virtualGraphPixelExtent.width * axisLabelInterval.x / axisLabelPixelInterval.x;
            ClearCalcFlag( CalcFlags.XAxisExtent );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisExtent ) )
        {
            virtualGraphExtent.height = virtualGraphPixelExtent.height * axisLabelInterval.y / axisLabelPixelInterval.y;
            ClearCalcFlag( CalcFlags.YAxisExtent );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisPixelExtent ) )
        {
            // A 20-unit height at 60 pixels per 5 units becomes 240 pixels, and a bottom at 2
            // becomes a pixel origin of 24.
            virtualGraphPixelExtent.height = VirtualGraphExtent.height * axisLabelPixelInterval.y / axisLabelInterval.y;
            virtualGraphPixelExtent.y = VirtualGraphExtent.y * axisLabelPixelInterval.y / axisLabelInterval.y;
            ClearCalcFlag( CalcFlags.YAxisPixelExtent );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisPixelExtent ) )
        {
            virtualGraphPixelExtent.width = VirtualGraphExtent.width * axisLabelPixelInterval.x / axisLabelInterval.x;
            virtualGraphPixelExtent.x = VirtualGraphExtent.x * axisLabelPixelInterval.x / axisLabelInterval.x;
            ClearCalcFlag( CalcFlags.XAxisPixelExtent );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisMinLabelInterval ) )
        {
            // A time axis or a precision below 1 gives a step of 1; otherwise the step is 10 to
            // the minus whole precision, so 2.7 gives 0.01.
            if( this.TimeX || this.AxisLabelPrecision.x < 1 )
            {
                axisMinLabelInterval.x = 1;
            }
            else
            {
                axisMinLabelInterval.x = 1 / Mathf.Pow( 10, Mathf.Floor( this.AxisLabelPrecision.x ) );
            }
            ClearCalcFlag( CalcFlags.XAxisMinLabelInterval );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisMinLabelInterval ) )
        {
            if( this.AxisLabelPrecision.y >= 1 )
            {
                axisMinLabelInterval.y = 1 / Mathf.Pow( 10, Mathf.Floor( this.AxisLabelPrecision.y ) );
            }
            else
            {
                axisMinLabelInterval.y = 1;
            }
            ClearCalcFlag( CalcFlags.YAxisMinLabelInterval );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisMaxGraphPixelExtent ) )
        {
            // Fully zoomed in, each smallest step gets the maximum label spacing: 180 units with
            // step 1 and 120 pixels give 21600 pixels.
            maxGraphPixelExtent.x = VirtualGraphExtent.width / axisMinLabelInterval.x * axisMaxLabelPixelInterval.x;
            ClearCalcFlag( CalcFlags.XAxisMaxGraphPixelExtent );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisMaxGraphPixelExtent ) )
        {
            if( !this.useSmartYAxisLabels )
            {
                maxGraphPixelExtent.y = VirtualGraphExtent.height / axisMinLabelInterval.y * axisMaxLabelPixelInterval.y;
            }
            else
            {
                // With smart y labels the zoomed-in height comes from label text size instead: the
                // taller of the labels for the bottom and top values, once plus once per further
                // label reported by Calc.GetGraphAxisParams.
                String yAxisSizeString = CalculateYAxisLabelFormatString();
                Rect tempYAxisLabelRect = new Rect( 0, 0, 0, 0 );
                String theYTestString;


                // new code to handle huges numbers or very small numbers correctly
                theYTestString = String.Format( yAxisSizeString, VirtualGraphExtent.y );

                CalculateYAxisLabelSize( theYTestString, ref tempYAxisLabelRect );

                float yAxisMinTextExtent = tempYAxisLabelRect.height;


                theYTestString = String.Format( yAxisSizeString, ( VirtualGraphExtent.y + VirtualGraphExtent.height ) );

                CalculateYAxisLabelSize( theYTestString, ref tempYAxisLabelRect );

                float yAxisMaxTextExtent = tempYAxisLabelRect.height;

                float yAxisMaxExtent = Mathf.Max( yAxisMinTextExtent, yAxisMaxTextExtent );

                maxGraphPixelExtent.y = yAxisMaxExtent;

                // divisions
                int numberOfSignificantDigits = Mathf.CeilToInt( VirtualGraphExtent.height / axisMinLabelInterval.y ) + 1;
                Calc.GraphAxis myGraphAxisParams = Calc.GetGraphAxisParams( VirtualGraphExtent.y, VirtualGraphExtent.y + VirtualGraphExtent.height, numberOfSignificantDigits, axisMinLabelInterval.y );


                // With label height 20 and seven labels reported, the maximum becomes 20 + 20 * 5
                // = 120 pixels; when two or fewer are reported it stays at one label height.
                myGraphAxisParams.numLabels -= 2;

                if( myGraphAxisParams.numLabels > 0 )
                {
                    maxGraphPixelExtent.y = maxGraphPixelExtent.y + yAxisMaxExtent * myGraphAxisParams.numLabels;
                }
            }
            ClearCalcFlag( CalcFlags.YAxisMaxGraphPixelExtent );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisZoomLevel ) )
        {
            // Width 1500 between a minimum of 600 and a maximum of 2400 gives (1500 - 600) / 1800
            // = 0.5; the result is not clamped here.
            xAxisZoomLevel = ( virtualGraphPixelExtent.width - minGraphPixelExtent.x ) / ( maxGraphPixelExtent.x - minGraphPixelExtent.x );
            ClearCalcFlag( CalcFlags.XAxisZoomLevel );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisZoomLevel ) )
        {
            yAxisZoomLevel = ( virtualGraphPixelExtent.height - minGraphPixelExtent.y ) / ( maxGraphPixelExtent.y - minGraphPixelExtent.y );
            layoutFlags |= LayoutFlags.YAxisSelection | LayoutFlags.BaseLine;
            ClearCalcFlag( CalcFlags.YAxisZoomLevel );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisLabelPixelInterval ) )
        {
            // Pixels per current label interval, clamped to the configured bounds: 1500 pixels for
            // 300 units with interval 15 gives 75, inside 60 to 120.
            axisLabelPixelInterval.x = virtualGraphPixelExtent.width * axisLabelInterval.x / VirtualGraphExtent.width;
            if( axisLabelPixelInterval.x > axisMaxLabelPixelInterval.x )
            {
                axisLabelPixelInterval.x = axisMaxLabelPixelInterval.x;
            }
            else if( axisLabelPixelInterval.x < axisMinLabelPixelInterval.x )
            {
                axisLabelPixelInterval.x = axisMinLabelPixelInterval.x;
            }
            ClearCalcFlag( CalcFlags.XAxisLabelPixelInterval );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisLabelPixelInterval ) )
        {
            axisLabelPixelInterval.y = virtualGraphPixelExtent.height * axisLabelInterval.y / VirtualGraphExtent.height;
            if( axisLabelPixelInterval.y > axisMaxLabelPixelInterval.y )
            {
                axisLabelPixelInterval.y = axisMaxLabelPixelInterval.y;
            }
            else if( axisLabelPixelInterval.y < axisMinLabelPixelInterval.y )
            {
                axisLabelPixelInterval.y = axisMinLabelPixelInterval.y;
            }
            ClearCalcFlag( CalcFlags.YAxisLabelPixelInterval );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisLabelInterval ) )
        {
            Vector2 curAxisLabelInterval = AxisLabelInterval;
            // Turns the clamped pixel spacing back into a data interval: 120 pixels at 3000 pixels
            // per 300 units gives 12.
            curAxisLabelInterval.x = axisLabelPixelInterval.x * VirtualGraphExtent.width / virtualGraphPixelExtent.width;

            base.AxisLabelInterval = curAxisLabelInterval;

            layoutFlags |= LayoutFlags.GraphExtent;

            ClearCalcFlag( CalcFlags.XAxisLabelInterval );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisLabelInterval ) )
        {
            Vector2 curAxisLabelInterval = AxisLabelInterval;
            curAxisLabelInterval.y = axisLabelPixelInterval.y * VirtualGraphExtent.height / virtualGraphPixelExtent.height;

            base.AxisLabelInterval = curAxisLabelInterval;

            layoutFlags |= LayoutFlags.GraphExtent;

            ClearCalcFlag( CalcFlags.YAxisLabelInterval );
        }
        // This block is kind of hacked together, and it does not necessarily flip between clear and set for the flags, but
        // at the end of the block the Axis min/max is being compared to be certain that it has changed before reflecting that in
        // the member variables.
        bool alignToEdgeHack = false;

        // Keeps the visible range's length while clamping the window inside the extent: extent 0
        // to 300, range 60 and scrollPos 270 would end at 330, so the window becomes 240 to 300
        // and scrollPos 240. The pixel position then follows from the clamped data position.
        if( IsCalcFlagSet( CalcFlags.XAxisPixelScrollPos ) )
        {
            Vector2 axisMaxTemp = base.AxisMax;
            Vector2 axisMinTemp = base.AxisMin;
            float	rangeX = axisMaxTemp.x - axisMinTemp.x;

            if( scrollPos.x < VirtualGraphExtent.x )
            {
                scrollPos.x = VirtualGraphExtent.x;
            }

            axisMinTemp.x = scrollPos.x;
            axisMaxTemp.x = axisMinTemp.x + rangeX;

            if( axisMaxTemp.x > VirtualGraphExtent.x + VirtualGraphExtent.width )
            {
                axisMaxTemp.x = VirtualGraphExtent.x + VirtualGraphExtent.width;
                axisMinTemp.x = axisMaxTemp.x - rangeX;
                if( axisMinTemp.x < VirtualGraphExtent.x )
                {
                    axisMinTemp.x = VirtualGraphExtent.x;
                }
                scrollPos.x = axisMinTemp.x;
            }
            base.AxisMin = axisMinTemp;
            base.AxisMax = axisMaxTemp;

            pixelScrollPos.x = virtualGraphPixelExtent.x + ( scrollPos.x - VirtualGraphExtent.x ) / VirtualGraphExtent.width * virtualGraphPixelExtent.width;

            ClearCalcFlag( CalcFlags.XAxisPixelScrollPos );

            alignToEdgeHack = true;
        }
        if( IsCalcFlagSet( CalcFlags.YAxisPixelScrollPos ) )
        {
            Vector2 axisMaxTemp = base.AxisMax;
            Vector2 axisMinTemp = base.AxisMin;
            float rangeY = axisMaxTemp.y - axisMinTemp.y;

            if( scrollPos.y < VirtualGraphExtent.y )
            {
                scrollPos.y = VirtualGraphExtent.y;
            }

            axisMinTemp.y = scrollPos.y;
            axisMaxTemp.y = axisMinTemp.y + rangeY;

            if( axisMaxTemp.y > VirtualGraphExtent.y + VirtualGraphExtent.height )
            {
                axisMaxTemp.y = VirtualGraphExtent.y + VirtualGraphExtent.height;
                axisMinTemp.y = axisMaxTemp.y - rangeY;
                if( axisMinTemp.y < VirtualGraphExtent.y )
                {
                    axisMinTemp.y = VirtualGraphExtent.y;
                }
                scrollPos.y = axisMinTemp.y;
            }
            base.AxisMin = axisMinTemp;
            base.AxisMax = axisMaxTemp;

            pixelScrollPos.y = virtualGraphPixelExtent.y + ( scrollPos.y - VirtualGraphExtent.y ) / VirtualGraphExtent.height * virtualGraphPixelExtent.height;
            ClearCalcFlag( CalcFlags.YAxisPixelScrollPos );
        }
        if( IsCalcFlagSet( CalcFlags.XAxisScrollPos ) )
        {
            // Reverse conversion for a pixel-space scroll, clamped to the extent ends.
            scrollPos.x = VirtualGraphExtent.x + ( pixelScrollPos.x - virtualGraphPixelExtent.x ) / virtualGraphPixelExtent.width * VirtualGraphExtent.width;
            if( scrollPos.x < VirtualGraphExtent.x )
            {
                scrollPos.x = VirtualGraphExtent.x;
            }
            if( scrollPos.x > VirtualGraphExtent.x + VirtualGraphExtent.width )
            {
                scrollPos.x = VirtualGraphExtent.x + VirtualGraphExtent.width;
            }

            ClearCalcFlag( CalcFlags.XAxisScrollPos );
            alignToEdgeHack = true;
        }
        if( IsCalcFlagSet( CalcFlags.YAxisScrollPos ) )
        {
            scrollPos.y = VirtualGraphExtent.y + ( pixelScrollPos.y - virtualGraphPixelExtent.y ) / virtualGraphPixelExtent.height * VirtualGraphExtent.height;
            if( scrollPos.y < VirtualGraphExtent.y )
            {
                scrollPos.y = VirtualGraphExtent.y;
            }
            if( scrollPos.y > VirtualGraphExtent.y + VirtualGraphExtent.height )
            {
                scrollPos.y = VirtualGraphExtent.y + VirtualGraphExtent.height;
            }
            ClearCalcFlag( CalcFlags.YAxisScrollPos );
        }
        // Only after an x scroll: flags the base graph to align edge comments when the window
        // touches either horizontal end of the virtual graph.
        if( alignToEdgeHack )
        {
            if( Mathf.Approximately( virtualGraphPixelExtent.x, pixelScrollPos.x ) ||
              Mathf.Approximately( virtualGraphPixelExtent.x + virtualGraphPixelExtent.width, pixelScrollPos.x + lineGraphRect.width ) )
            {
                alignEdgeCloseCommentsToGraphBorders = true;
            }
            else
            {
                alignEdgeCloseCommentsToGraphBorders = false;
            }
        }
        if( IsCalcFlagSet( CalcFlags.XAxisRange ) )
        {
            Vector2 newAxisMin = axisMin;
            Vector2 newAxisMax = axisMax;

            // The window's pixel span mapped to data: 300 to 900 pixels of a 1200 pixel, 300-unit
            // extent gives 75 to 225.
            newAxisMin.x = VirtualGraphExtent.x + ( pixelScrollPos.x - virtualGraphPixelExtent.x ) / virtualGraphPixelExtent.width * VirtualGraphExtent.width;
            newAxisMax.x = VirtualGraphExtent.x + ( ( pixelScrollPos.x + lineGraphRect.width ) - virtualGraphPixelExtent.x ) / virtualGraphPixelExtent.width * VirtualGraphExtent.width;
            if( newAxisMin.x < VirtualGraphExtent.x )
            {
                newAxisMin.x = VirtualGraphExtent.x;
            }
            if( newAxisMax.x > VirtualGraphExtent.x + VirtualGraphExtent.width )
            {
                newAxisMax.x = VirtualGraphExtent.x + VirtualGraphExtent.width;
            }
            base.AxisMax = newAxisMax;
            base.AxisMin = newAxisMin;

            ClearCalcFlag( CalcFlags.XAxisRange );
        }
        if( IsCalcFlagSet( CalcFlags.YAxisRange ) )
        {
            Vector2 newAxisMin = axisMin;
            Vector2 newAxisMax = axisMax;

            newAxisMin.y = VirtualGraphExtent.y + ( pixelScrollPos.y - virtualGraphPixelExtent.y ) / virtualGraphPixelExtent.height * VirtualGraphExtent.height;
            newAxisMax.y = VirtualGraphExtent.y + ( ( pixelScrollPos.y + lineGraphRect.height ) - virtualGraphPixelExtent.y ) / virtualGraphPixelExtent.height * VirtualGraphExtent.height;
            if( newAxisMin.y < VirtualGraphExtent.y )
            {
                newAxisMin.y = VirtualGraphExtent.y;
            }
            if( newAxisMax.y > VirtualGraphExtent.y + VirtualGraphExtent.height )
            {
                newAxisMax.y = VirtualGraphExtent.y + VirtualGraphExtent.height;
            }
            base.AxisMax = newAxisMax;
            base.AxisMin = newAxisMin;

            ClearCalcFlag( CalcFlags.YAxisRange );
        }
    }

    /// <summary>
    /// Returns to the configured state: base pixel scale, zero zoom and empty pixel extents, and
    /// the label interval captured as the reset value. The initial-axis flags are cleared while
    /// base.ResetAll runs so the AxisMin and AxisMax overrides are not gated during it, then
    /// restored.
    /// </summary>
    public override void ResetAll()
    {
        axisLabelPixelInterval = axisMinLabelPixelInterval;
        virtualGraphPixelExtent = new Rect( 0, 0, 0, 0 );

        bool temp = hasInitialAxisMax;
        bool temp2 = hasInitialAxisMin;
        hasInitialAxisMax = false;
        hasInitialAxisMin = false;

        base.ResetAll();

        hasInitialAxisMax = temp;
        hasInitialAxisMin = temp2;

        base.AxisLabelInterval = initialAxisLabelInterval;
        xAxisZoomLevel = 0;
        yAxisZoomLevel = 0;
        maxGraphPixelExtent = new Vector2( 0, 0 );
        minGraphPixelExtent = new Vector2( 0, 0 );

        layoutFlags |= LayoutFlags.GraphExtent;
    }

    public override bool Run()
    {
        bool theExternalRunCondition = base.Run();

        return theExternalRunCondition;
    }

    /// <summary>
    /// Vertical room kept for the control row: twice the spacing plus the taller of scroll bar and
    /// slider, e.g. 10 * 2 + 15 = 35.
    /// </summary>
    protected override float CommentVerticalMargin
    {
        get
        {
            float baseSum = controlSpacing * 2f + Mathf.Max( horizontalScrollBarFixedHeight, horizontalSliderFixedHeight );

            return baseSum;
        }
    }

    /// <summary>
    /// Moves cached rects by the offset from the old frame origin to the new one before the base
    /// stores it. Selection rects shift directly; the control rects have their y taken through
    /// Screen.height - y - height before the shift.
    /// </summary>
    public override Vector2 FrameOrigin
    {
        get { return base.FrameOrigin; }
        set
        {
            yAxisSelectionRect.x = value.x + ( yAxisSelectionRect.x - frame.x );
            yAxisSelectionRect.y = value.y + ( yAxisSelectionRect.y - frame.y );
            yAxisSelectionFirstBorderRect.x = value.x + ( yAxisSelectionFirstBorderRect.x - frame.x );
            yAxisSelectionFirstBorderRect.y = value.y + ( yAxisSelectionFirstBorderRect.y - frame.y );

            yAxisSelectionSecondBorderRect.x = value.x + ( yAxisSelectionSecondBorderRect.x - frame.x );
            yAxisSelectionSecondBorderRect.y = value.y + ( yAxisSelectionSecondBorderRect.y - frame.y );

            yAxisScrollbarRect.x = value.x + ( yAxisScrollbarRect.x - frame.x );
            yAxisScrollbarRect.y = value.y + ( Screen.height - yAxisScrollbarRect.y - yAxisScrollbarRect.height - frame.y );

            xAxisScrollbarRect.x = value.x + ( xAxisScrollbarRect.x - frame.x );
            xAxisScrollbarRect.y = value.y + ( Screen.height - xAxisScrollbarRect.y - xAxisScrollbarRect.height - frame.y );

            yAxisZoombarRect.x = value.x + ( yAxisZoombarRect.x - frame.x );
            yAxisZoombarRect.y = value.y + ( Screen.height - yAxisZoombarRect.y - yAxisZoombarRect.height - frame.y );

            xAxisZoombarRect.x = value.x + ( xAxisZoombarRect.x - frame.x );
            xAxisZoombarRect.y = value.y + ( Screen.height - xAxisZoombarRect.y - xAxisZoombarRect.height - frame.y );

            base.FrameOrigin = value;
        }
    }

    /// <summary>
    /// Configures the graph for one measurement: x spans 0 to 180 with labels every 15, y spans the
    /// given range. The range is manual while the borders are set, so their setters queue pixel
    /// extent updates, and switching to auto afterwards runs the zoom-to-0 path. Both borders start
    /// at the axis minimum, giving an empty band.
    /// </summary>
    public void SetProperties( GraphConfig theConfig, string propMeasurementID, string propLabel, float propMinY, float propMaxY, float propIntervalY, bool theCenterYAxis )
    {
        MeasurementOfInterest = propMeasurementID;
        AxisMin = new Vector2( 0, propMinY );
        AxisMax = new Vector2( 180, propMaxY );
        LabelText = propLabel;
        DrawBorder = true;
        AxisLabelInterval = new Vector2( 15, propIntervalY );
        AxisLabelPrecision = new Vector2( 2, 2 );
        ShowYAxisLabelsOnTheRight = true;
        AutoAdjustsYAxisRange = false;
        CommentsMinimalInterval = 1f;
        CommentsMinimalIntervalIsAbsolute = false;
        CommentLineColor = new Color( 0.905f, 0.807f, 0.286f, 1f );
        YAxisSelectionFirstBorder = AxisMin.y;
        YAxisSelectionSecondBorder = AxisMin.y;
        YAxisSelectionBorderLineWidth = 3;

        // One hue for border and fill; the fill's alphas 0.1 and 0.6 make a gradient between the
        // borders.
        Color selectionColor = new Color( 0.153f, 0.694f, 0.867f, 1f );
        YAxisSelectionBorderColor = selectionColor;
        selectionColor.a = 0.1f;
        YAxisSelectionFirstColor = selectionColor;
        selectionColor.a = 0.6f;
        YAxisSelectionSecondColor = selectionColor;

        Color titleColor = Color.white;
        titleColor.a = 0.5f;
        YAxisSelectionFirstBorderTitle = "Low " + propLabel;
        YAxisSelectionSecondBorderTitle = "High " + propLabel;
        YAxisSelectionBorderTitleTextColor = titleColor;

        HasToggleAutoRangeButton = false;
        AutoAdjustsYAxisRange = true;
        AxisMaxLabelPixelInterval = new Vector2( 120, 120 );
        AxisMinLabelPixelInterval = new Vector2( 60, 60 );
        YAxisSelectionBorderTitleFontSize = 14;
        BaseLineTitleFontSize = 14;
        YAxisMarginMin = 0.1f;
        YAxisMarginMinIsPercent = true;
        YAxisMarginMax = 0.1f;
        YAxisMarginMaxIsPercent = true;
        InitialValueCentersGraphAlongYAxis = theCenterYAxis;
        inactiveControlBkColor = new Color( 1f, 1f, 1f, 0.25f );
    }

    /// <summary>
    /// Frees the dash texture while disabled; OnGraphEnable queues its rebuild.
    /// </summary>
    protected override void OnGraphDisable()
    {
        if( baseLineTexture != null )
        {
            UnityEngine.Object.Destroy( baseLineTexture );
            baseLineTexture = null;
        }
    }

    /// <summary>
    /// LayoutBaseLine creates a fresh texture if it is visible and queues its pixels.
    /// </summary>
    protected override void OnGraphEnable()
    {
        layoutFlags |= LayoutFlags.BaseLine;
    }

    /// <summary>
    /// For a manual y range with the selection shown, the extent is widened to cover both borders
    /// plus margins: extent 0 to 10, borders -1 and 12, margins 0.5 give -1.5 to 12.5. The field
    /// itself is left unchanged.
    /// </summary>
    protected Rect VirtualGraphExtent
    {
        get
        {
            Rect extent = virtualGraphExtent;
            if( !base.AutoAdjustsYAxisRange && yAxisSelectionVisible )
            {
                float extentTop = extent.y + extent.height;
                extent.y = Mathf.Min( extent.y, yAxisSelectionFirstBorder - yAxisMarginMin, yAxisSelectionSecondBorder - yAxisMarginMin );
                extent.height = Mathf.Max( extentTop, yAxisSelectionFirstBorder + yAxisMarginMax, yAxisSelectionSecondBorder + yAxisMarginMax ) - extent.y;
            }
            return extent;
        }
        set { virtualGraphExtent = value; }
    }
}
