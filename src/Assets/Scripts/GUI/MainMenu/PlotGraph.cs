/*
 * Draws one measurement of an SVSession as a line plot, with a grid, axis labels, zoom buttons, a
 * horizontal scrollbar and session markers shown as comments. init picks the measurement whose ID
 * matches the dict entry for measureType, loads the markers and works out how far the view can
 * zoom. layout turns mainRect into graphRect, finds the visible sample range and label sizes, then
 * rebuilds and paints the grid and plot textures. render runs during an OnGUI pass: it draws those
 * cached textures and labels, handles zoom and scroll, and calls layout again whenever needsLayout
 * is set. The fields pointStart, pointEnd, divider, gridSizeX and startPart are written by
 * GetVisibleInterval and GetBounds and read by the drawing and placing steps, so init must run
 * first and mainRect must be set before the first render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 *  A basic graph control. Can be used for plot some measurements.
 */
// PlotGraph.cs
//
// provides the graph used in the SessionCheck and SessionReview screens.  
// Graphs different features from different sessions.

[RequireComponent(typeof(Camera))]
public class PlotGraph : MonoBehaviour
{
    //============ P U B L I C   A P I ============//

    public enum MeasurementsType
    {
        AverageSmoothness,
        HeartRate,
        Pacer,
        AverageHeartRate,
        SecondsPerBreath,
        BVPAmplitude,
        SCL,
        SCLST
    }

    /// <summary>
    /// Used by init to cap zooming: the "+" button may keep halving the visible share while a
    /// screen would still hold at least this many samples.
    /// </summary>
    private const int minPointsPerScreen = 20;

    public MeasurementsType measureType = MeasurementsType.AverageHeartRate;
    /// <summary>
    /// Stays null until init finds a measurement whose ID matches dict[measureType]. While it has
    /// no value, Empty is true, GetVisibleInterval returns early and DrawGraph paints nothing.
    /// </summary>
    private SVSession.SessionMeasurement? sessionMeasurement = null;

    /// <summary>
    /// Set by the caller. layout copies it into graphRect and then cuts away room for the axis
    /// labels, the scrollbar and the zoom button column.
    /// </summary>
    public Rect mainRect = new Rect(0, 0, 0, 0);
    Rect graphRect = new Rect(0, 0, 0, 0);

    public Vector2 axisLabelMargin = new Vector2(4, 4);

    GUIStyle textureStyle;
    GUIStyle axisLabelStyleY, axisLabelStyleX;

    public bool showAxisYLabels = true;
    public bool showAxisXLabels = true;

    /// <summary>
    /// Static, so every PlotGraph shares one background. BackgroundTexture fills it with a blended
    /// copy on first use.
    /// </summary>
    static Texture graphBGtexture;

    string[] labelsAxisY = null;
    int numLabelsAxisY = 0;
    Rect[] labelAxisYRect = null;
    public bool axisYLabelsManual = false;

    string[] labelsAxisX = null;
    int numLabelsAxisX = 0;
    Rect[] labelAxisXRect = null;

    public AxisXLabelType typeAxisX;

    /// <summary>
    /// Pixel spacing between vertical grid lines. GetBounds first uses it as an estimate and then
    /// recomputes it as the pixel width of `divider` samples.
    /// </summary>
    int gridSizeX;

    int numGridLinesX = 1;
    public float gridXProportionCoef = 1.5f; // proportion of grids

    Texture2D plotTexture;
    Texture2D gridTexture;

    public Color gridColor = new Color(1, 1, 1, 0.6f);
    public Color graphColor = new Color(0.5f, 1, 0.5f, 0.8f);

    float maxValue = 1.0f;
    public int pointSize = 1;
    /// <summary>
    /// Scale of plotTexture relative to graphRect. GUI.Label stretches the larger texture back into
    /// graphRect, and DrawCommentsLines scales comment coordinates by this same factor.
    /// </summary>
    public float AAsize = 2.0f;

    /// <summary>
    /// scrollZoomValue is the visible share of the data in percent: "+" halves it and "-" doubles
    /// it. render copies it into zoomPositionWidth, which is also the scrollbar thumb size.
    /// scrollZoomPosition is the left edge in percent. maxZoomValue is the smallest share that "+"
    /// may reach.
    /// </summary>
    float scrollZoomValue = 100; //0 - 100%, 
    float scrollZoomPosition = 0f;
    float zoomPositionWidth = 10; //0 - 100% 
    float maxZoomValue = 100.0f;

    int pointsTotalCount; //all points in opened file
    /// <summary>
    /// pointStart and pointEnd are the inclusive indexes of the visible samples. pointStartGrid and
    /// pointEndGrid are the first and last multiples of divider inside that range. divider is the
    /// number of samples per X grid cell.
    /// </summary>
    int pointStart;
    int pointEnd;
    int pointStartGrid;
    int pointEndGrid;
    int divider = 1;
    int barWidth = 16;
    /// <summary>
    /// startPart is the offset, in grid cells, from the exact scroll position to the first grid
    /// sample. It shifts both the vertical grid lines and the X labels.
    /// </summary>
    float startPart;
    float endPart;
    Rect plusbtn;
    Rect minusbtn;

    GUIStyle commentsTextStyle = new GUIStyle();

    /// <summary>
    /// commentsRects and commentsStrings are parallel lists, rebuilt on every layout.
    /// combinedStringsIndexes holds one ArrayList of marker indexes per rect, and only the
    /// staggered mode fills it.
    /// </summary>
    ArrayList commentsRects,
              commentsStrings;
    ArrayList markers;
    ArrayList combinedStringsIndexes;

    /// <summary>
    /// Kept sorted by the CommentsToIgnore setter, because LayoutComment looks names up with a
    /// binary search.
    /// </summary>
    string[] commentsToIgnore = null;

    /// <summary>
    /// Starts true and is set again by OnEnable and by any scroll or zoom change, so the next
    /// render calls layout.
    /// </summary>
    bool needsLayout = true;

    public bool showComments = true;

    public bool canCombineComments = true;
    public bool staggeredSingleLineComments = true;

    /// <summary>
    /// Kind of labels shown under the X axis.
    /// </summary>
    public enum AxisXLabelType
    {
        AutoSessionDateAndDuration,
        AutoTimeStamps
    }

    // Measurements attributes
    int numGridLinesY = 1; //No zero grid lines for Y axis
    float minValue = 0;

    /// <summary>
    /// Pen state for LineTo: the end of the previous segment and whether a polyline has started.
    /// LineStart and LineEnd reset it.
    /// </summary>
    int lastX;
    int lastY;
    bool lineInProcess = false;

    public Color commentLineColor = new Color(0.91f, 0.81f, 0.28f, 1);
    private static readonly int commentLineSegmentSize = 7;
    private static readonly int commentLineSegmentSpacing = 3;

    /// <summary>
    /// The range of marker indexes LayoutComments walks. Both stay -1 when no marker is near the
    /// visible range.
    /// </summary>
    private int firstVisibleCommentIndex = -1;
    private int lastVisibleCommentIndex = -1;

    /// <summary>
    /// The minimal spacing between comments in pixels. LayoutComment derives it from
    /// commentsMinimalInterval for each comment.
    /// </summary>
    protected float commentsMinimalAbsoluteInterval;

    public float CommentsMinimalInterval
    {
        get
        {
            return commentsMinimalInterval;
        }
        set 
        { 
            commentsMinimalInterval = value; 
        }
    }

    public bool CommentsMinimalIntervalIsAbsolute
    {
        get
        {
            return commentsMinimalIntervalIsAbsolute;
        }
        set
        {
            commentsMinimalIntervalIsAbsolute = value;
        }
    }

    /// <summary>
    /// Read as a time span when commentsMinimalIntervalIsAbsolute is false, and as pixels when it
    /// is true.
    /// </summary>
    protected float commentsMinimalInterval = 1.0f;

    protected bool commentsMinimalIntervalIsAbsolute = false;

    /// <summary>
    /// Auto-init. Generate grid with labels for Y axis. 
    /// Graph size is defined in layout()
    /// </summary>
    public void init(SVSession _session)
    {
        // The session has to be stored before init runs, because init reads it to find the
        // measurement and the markers.
        session = _session;
        init();
    }

    protected bool multilineCombinedComments = false;
    public PlotGraph()
    {
    }
    

    public void init()
    {
        // Resets the view to show all data, so GetVisibleInterval below takes the full range.
        zoomPositionWidth = 100;
        scrollZoomValue = 100;

        // Maps each MeasurementsType to the measurement ID string compared with
        // SessionMeasurement.ID.
        dict = new Hashtable();
        dict[MeasurementsType.AverageSmoothness] = "WDHRVLFP";
        dict[MeasurementsType.HeartRate] = "WDHRS";
        dict[MeasurementsType.Pacer] = "BREATHPACER";
        dict[MeasurementsType.AverageHeartRate] = "WDHRA";
        dict[MeasurementsType.SecondsPerBreath] = "WDZ00SECONDSPERBREATH";
        dict[MeasurementsType.BVPAmplitude] = "WDZ17";
        dict[MeasurementsType.SCL] = "WDSCL";
        dict[MeasurementsType.SCLST] = "WDSCLST";

        // Load styles for GUI
        textureStyle = new GUIStyle();
        textureStyle.normal.background = (Texture2D) BackgroundTexture;

        axisLabelStyleY = new GUIStyle();
        axisLabelStyleY.font = (Font) Resources.Load("Fonts/DIN 12");
        axisLabelStyleY.wordWrap = false;
        axisLabelStyleY.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1);
        axisLabelStyleY.clipping = TextClipping.Overflow;
        axisLabelStyleY.alignment = TextAnchor.MiddleCenter;

        axisLabelStyleX = new GUIStyle();
        axisLabelStyleX.font = (Font) Resources.Load("Fonts/DIN 14");
        axisLabelStyleX.wordWrap = false;
        axisLabelStyleX.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1);
        axisLabelStyleX.clipping = TextClipping.Overflow;
        axisLabelStyleX.alignment = TextAnchor.MiddleCenter;

        commentsTextStyle.font = (Font) Resources.Load("Fonts/DIN 16");
        commentsTextStyle.normal.textColor = new Color(1, 1, 1, 1);
        commentsTextStyle.clipping = TextClipping.Overflow;
        commentsTextStyle.alignment = TextAnchor.LowerCenter;
        commentsTextStyle.wordWrap = true;


		// Measure type
		// for graph scale value for the current measure 
        if (session != null)
        {
            // The first measurement with a matching ID wins. If none matches, sessionMeasurement
            // keeps its earlier value, which is null on the first call.
            ArrayList measurementsAvaliable = session.GetMeasurements();
            foreach (SVSession.SessionMeasurement sm in measurementsAvaliable)
            {
                if (sm.ID == (string)dict[measureType])
                {
                    sessionMeasurement = sm;
                    break;
                }
            }
            markers = session.GetMarkers();
        }

        // This fills pointsTotalCount, which the zoom limit below needs.
        GetVisibleInterval();

        // Getting max zoom value 
        if (pointsTotalCount <= minPointsPerScreen)
        {
            // No zoom possible. Less points than possible points count per screen
        }
        else
        {
            // Halves the visible share while a screen still keeps at least minPointsPerScreen
            // samples. For example, 100 samples gives i=1: 50 ≥ 20, so the share is 50; i=2: 25 ≥
            // 20, so 25; i=3: 12 stops the loop. maxZoomValue is then 25, so "+" allows 100→50→25
            // and is disabled at 25.
            int i = 1;
            while ((pointsTotalCount / (int)Mathf.Pow(2.0f, i) >= minPointsPerScreen))
            {
                maxZoomValue = 100 / Mathf.Pow(2.0f, i);
                i++;
            }

            // Keeps a lower bound, so very long recordings still have a positive minimum share.
            if (maxZoomValue <= 0.001f)
            {
                maxZoomValue = 0.001f;
            }
        }
    }

    // Update graph view based on provided rect.
    public void layout()
    {
        // The order below matters. The visible range must be known before the labels are built,
        // and the label sizes must be known before graphRect shrinks and the labels are placed.
        needsLayout = false;
        // The button column and the scrollbar strip take their thickness from the skin's scrollbar
        // height, so they line up with the scrollbar render draws.
        barWidth = (int)GUI.skin.horizontalScrollbar.fixedHeight;
        graphRect = mainRect;  //mainRect provided by caller

        //code below must be executed FIRST because points total count needed
        GetVisibleInterval();
        // One variable is reused for both offsets: first the width of the Y labels, then the
        // height of the X labels.
        float graphHOffset = 0;

        GenerateAxisYLabel(ref graphHOffset);
        graphRect.width -= graphHOffset;
        graphRect.x += graphHOffset;

        GenerateAxisXLabel(ref graphHOffset);
        graphRect.height -= graphHOffset;

        // Remove space fo ruler and stretcher
        graphRect.width -= barWidth;
        graphRect.height -= barWidth;

        // Placing waits until graphRect has its final size, because label positions are measured
        // from its edges.
        PlaceAxisXLabel();
        PlaceAxisYLabel();

        // Whole-pixel sizes, so the textures built below match graphRect exactly.
        graphRect.x = Mathf.Floor(graphRect.x);
        graphRect.y = Mathf.Floor(graphRect.y);
        graphRect.width = Mathf.Floor(graphRect.width);
        graphRect.height = Mathf.Floor(graphRect.height);

        // Buttons below are used to set bounds for the visible areas of the graph
        plusbtn = new Rect(graphRect.x + graphRect.width + 1, graphRect.y,
                                    barWidth, graphRect.height / 2);
        minusbtn = new Rect(graphRect.x + graphRect.width + 1, graphRect.y + graphRect.height / 2,
                                    barWidth, graphRect.height / 2);

        // Both textures are cleared before drawing. Apply(false) uploads the pixels once, after
        // the graph and the comment lines are painted, and builds no mipmaps.
        GenerateGridTexture();
        GeneratePlotTexture();
        DrawGridLines(ref gridTexture);
        DrawGraph(ref plotTexture);

        //recreate the comments rects
        
        if (showComments && markers != null)
        {
            // Fresh lists on each layout, so comments are re-merged and re-stacked from scratch
            // for the new zoom and scroll.
            commentsRects = new ArrayList();
            commentsStrings = new ArrayList();
            combinedStringsIndexes = new ArrayList();
            LayoutComments();
            DrawCommentsLines(ref plotTexture);
        }

        gridTexture.Apply(false);
        plotTexture.Apply(false);
    }

    private void GenerateGridTexture()
    {
        if (gridTexture != null)
        {
            // Reuses the existing texture object when there is one, changing only its size.
            gridTexture.Resize((int)graphRect.width, (int)graphRect.height, TextureFormat.ARGB32, false);
        }
        else
        {
            gridTexture = new Texture2D((int)graphRect.width, (int)graphRect.height, TextureFormat.ARGB32, false);
        }

        // Clears the texture to transparent only when its pixel count is positive and below
        // 16777216; otherwise the pixels are left as they are.
        int size = gridTexture.GetPixels().Length;
        if (size > 0 && size < 16777216)
        {

            Color[] pixels = new Color[size];
            for (int i = 0; i < size; i++)
            {
                pixels[i].r = 0;
                pixels[i].g = 0;
                pixels[i].b = 0;
                pixels[i].a = 0;
            }
            gridTexture.SetPixels(pixels, 0);
        }
    }


    private void GeneratePlotTexture()
    {
        // AAsize values outside 1..3 fall back to 1, and pointSize values outside 1..10 fall back
        // to 2.
        if (AAsize < 1.0)
        {
            AAsize = 1;
        }

        if (AAsize > 3.0)
        {
            AAsize = 1;
        }

        if (pointSize < 1)
        {
            pointSize = 2;
        }

        if (pointSize > 10)
        {
            pointSize = 2;
        }

        if (plotTexture != null)
        {
            // The plot texture is AAsize times larger than graphRect in each direction.
            plotTexture.Resize((int)(AAsize * (float)graphRect.width), (int)(AAsize * graphRect.height), TextureFormat.ARGB32, false);
        }
        else
        {
            plotTexture = new Texture2D((int)(AAsize * (float)graphRect.width), (int)(AAsize * graphRect.height), TextureFormat.ARGB32, false);
        }

        int size = plotTexture.GetPixels().Length;
        if (size > 0 && size < 16777216)
        {

            Color[] pixels = new Color[size];
            for (int i = 0; i < size; i++)
            {
                pixels[i].r = 0;
                pixels[i].g = 0;
                pixels[i].b = 0;
                pixels[i].a = 0;
            }
            plotTexture.SetPixels(pixels, 0);
        }
    }

    /// <summary>
    /// Overload for callers that don't need the offset, which is discarded.
    /// </summary>
    private void GenerateAxisYLabel()
    {
        float graphHOffset = 0;
        GenerateAxisYLabel(ref graphHOffset);
    }

    private void GenerateAxisYLabel(ref float graphOffset)
    {
        if (showAxisYLabels)
        {
            // Measured with a sample containing both tall and descending glyphs, so every Y label
            // gets the same height.
            float h = axisLabelStyleY.CalcSize(new GUIContent("Aypqj")).y;
            float w = 0;
            float maxWidth = 0;

            numGridLinesY = 0;
            // Manual labels come from setYAxisLabels. The top and bottom labels sit on the edges
            // of the graph, so there are two fewer grid lines than labels.
            if (axisYLabelsManual && (numLabelsAxisY > 0))
            {
                numGridLinesY = System.Math.Max(numLabelsAxisY - 2, 0);

                for (int index = 0; index < numLabelsAxisY; index++)
                {
                    w = axisLabelStyleY.CalcSize(new GUIContent(labelsAxisY[index])).x;
                    labelAxisYRect[index].width = w;
                    labelAxisYRect[index].height = h;

                    if (w > maxWidth)
                    {
                        maxWidth = w;
                    }
                }
            }
            else
            {
                // Automatic labels. The count starts at 0, so with no measurement the axis shows
                // no labels and offset stays at 0.
                numLabelsAxisY = 0;
                numGridLinesY = 3;

                if (sessionMeasurement.HasValue)
                {
                    // Percent data and the pacer always use a 0..1 scale with 5 labels. (5 - i -
                    // 1) * 25 gives 100%, 75%, 50%, 25%, 0% from top to bottom, matching the 3
                    // interior grid lines.
                    if (sessionMeasurement.Value.IsPercent || measureType == MeasurementsType.Pacer)
                    {
                        maxValue = 1.0f;
                        minValue = 0.0f;
                        numLabelsAxisY = 5;

                        labelAxisYRect = new Rect[numLabelsAxisY];
                        labelsAxisY = new string[numLabelsAxisY];

                        for (int i = 0; i < numLabelsAxisY; i++)
                        {
                            labelsAxisY[i] = String.Format("{0}%", (numLabelsAxisY - i - 1) * 25);
                            w = axisLabelStyleY.CalcSize(new GUIContent(labelsAxisY[i])).x;
                            labelAxisYRect[i].width = w;
                            labelAxisYRect[i].height = h;

                            if (w > maxWidth)
                            {
                                maxWidth = w;
                            }
                        }
                    }
                    else
                    {
                        // Fallback scale of 0..1 in steps of 0.25. If the measurement has no
                        // Trends, numLabelsAxisY stays 0 and the arrays below are empty.
                        maxValue = 1.0f;
                        minValue = 0.0f;
                        float increment = 0.25f;

                        if (sessionMeasurement.Value.Trends != null)
                        {
                            foreach (SVSession.SessionTrend trend in sessionMeasurement.Value.Trends)
                            {
                                // The scale is widened outward to whole numbers: Min is floored
                                // and Max is ceiled.
                                if (trend.ID == "Min")
                                {
                                    minValue = Mathf.Floor(trend.Value);
                                }

                                if (trend.ID == "Max")
                                {
                                    maxValue = Mathf.Ceil(trend.Value);
                                }
                            }

                            // Seconds per breath always shows at least the span from 5 to 12.
                            if (measureType == MeasurementsType.SecondsPerBreath)
                            {
                                if (minValue > 5.0f)
                                {
                                    minValue = 5.0f;
                                }

                                if (maxValue < 12.0f)
                                {
                                    maxValue = 12.0f;
                                }
                            }

                            // The rounded min, max, label count and step returned by Calc replace
                            // the values computed above.
                            Calc.GraphAxis axisParams = Calc.GetGraphAxisParams(minValue, maxValue, 5);
                            minValue = axisParams.min;
                            maxValue = axisParams.max;
                            numLabelsAxisY = axisParams.numLabels;
                            increment = axisParams.increment;

                            if (numLabelsAxisY > 0)
                            {
                                numGridLinesY = System.Math.Max(numLabelsAxisY - 2, 0);
                            }
                        }

                        labelAxisYRect = new Rect[numLabelsAxisY];
                        labelsAxisY = new string[numLabelsAxisY];

                        // Unit suffix for the labels. Types with no branch below keep "bpm".
                        string measures = "bpm";
                        if ((measureType == MeasurementsType.HeartRate) || (measureType == MeasurementsType.AverageHeartRate))
                        {
                            measures = "bpm";
                        }
                        else if (measureType == MeasurementsType.SecondsPerBreath)
                        {
                            measures = string.Empty;
                        }
                        else if (measureType == MeasurementsType.SCL)
                        {
                            measures = "uSiemens";
                        }
                        else if (measureType == MeasurementsType.SCLST)
                        {
                            measures = "%";
                        }
                        else if (measureType == MeasurementsType.BVPAmplitude)
                        {
                            measures = string.Empty;
                        }

                        // Labels go from top to bottom: index 0 is maxValue. For example, min 60,
                        // max 100 and step 10 give "100 bpm", "90 bpm", … "60 bpm".
                        for (int i = 0; i < numLabelsAxisY; i++)
                        {
                            float val = maxValue - increment * i;
                            labelsAxisY[i] = val.ToString() + " " + measures;
                            w = axisLabelStyleY.CalcSize(new GUIContent(labelsAxisY[i])).x;
                            labelAxisYRect[i].width = w;
                            labelAxisYRect[i].height = h;

                            if (w > maxWidth)
                            {
                                maxWidth = w;
                            }
                        }
                    }
                }
            }

            // The graph moves right by the widest label plus twice axisLabelMargin.y.
            graphOffset = maxWidth + axisLabelMargin.y * 2;
        }
    }

    private void GenerateAxisXLabel()
    {
        float graphVOffset = 0;
        GenerateAxisXLabel(ref graphVOffset);
    }

    private void GenerateAxisXLabel(ref float graphOffset)
    {
        if (showAxisXLabels)
        {
            graphOffset = 0;
            // Date-and-duration mode uses a single label as wide as the graph, so it is centered
            // under it.
            if (typeAxisX == AxisXLabelType.AutoSessionDateAndDuration)
            {
                //if graph works as occasion there is no need >in grid<
                axisLabelStyleX.font = (Font)Resources.Load("Fonts/DIN 16");
                labelAxisXRect = new Rect[1];
                labelsAxisX = new string[1];
                numLabelsAxisX = 1;
                labelAxisXRect[0].width = graphRect.width;
                labelAxisXRect[0].height = axisLabelStyleX.CalcSize(new GUIContent("Abqjig")).y;
                graphOffset = labelAxisXRect[0].height + axisLabelMargin.x * 2;


                // Computes divider, the grid bounds and startPart, which render and DrawGridLines
                // rely on.
                GetBounds(graphOffset);

                if (session != null)
                {
                    // Convert.ToDateTime throws if the session date string can't be parsed.
                    DateTime start = Convert.ToDateTime(session.GetDate());
                    string startDateTime = string.Format("Session on {0} at {1}", start.ToShortDateString(), start.ToShortTimeString());
                    string duration = session.GetDuration();
                    if (duration != string.Empty)
                    {
                        startDateTime += "       ";
                        // Duration is in seconds. For example, 3725 gives seconds 5, minutes 62,
                        // then hours 1 and minutes 2, so the text is "1 hour 2 minutes". Seconds
                        // are dropped once there is a minute or an hour.
                        int seconds = (int)(Mathf.Round(Convert.ToSingle(duration)));
                        int minutes = (seconds - seconds % 60) / 60;
                        seconds %= 60;
                        int hours = (minutes - minutes % 60) / 60;
                        minutes %= 60;
                        // Under one minute, only seconds are shown, for example "45 seconds".
                        if (minutes == 0 && hours == 0)
                        {
                            startDateTime += seconds.ToString();
                            if (seconds == 1)
                            {
                                startDateTime += " second";
                            }
                            else
                            {
                                startDateTime += " seconds";
                            }
                        }
                        else
                        {
                            if (hours >= 1)
                            {
                                startDateTime += hours.ToString();
                                if (hours == 1)
                                {
                                    startDateTime += " hour";
                                }
                                else
                                {
                                    startDateTime += " hours";
                                }
                            }
                            startDateTime = startDateTime + " " + minutes.ToString();
                            if (minutes == 1)
                            {
                                startDateTime += " minute";
                            }
                            else
                            {
                                startDateTime += " minutes";
                            }
                        }
                    }

                    labelsAxisX[0] = startDateTime;
                }

            }
            else if (typeAxisX == AxisXLabelType.AutoTimeStamps)
            {
                axisLabelStyleX.font = (Font)Resources.Load("Fonts/DIN 12");
                float h = axisLabelStyleX.CalcSize(new GUIContent("Abqjig")).y;
                graphOffset = h + axisLabelMargin.x * 2;

                GetBounds(graphOffset);

                if (session != null)
                {
                    ArrayList timestamps = session.GetTimeStamps();

                    // One label per grid sample, both ends included. For example, grid samples 10
                    // to 40 with divider 5 give 7 labels.
                    numLabelsAxisX = (pointEndGrid - pointStartGrid) / divider + 1;
                    numGridLinesX = numLabelsAxisX;

                    labelAxisXRect = new Rect[numLabelsAxisX];
                    labelsAxisX = new string[numLabelsAxisX];

                    for (int i = 0; i < numLabelsAxisX; i++)
                    {
                        // pointStartGrid is advanced in place here, so after this loop it no
                        // longer holds the first grid index. The later placement uses startPart
                        // instead.
                        float seconds_f = Convert.ToSingle(timestamps[pointStartGrid]);
                        pointStartGrid += divider;
                        int seconds = (int)(Mathf.Round(seconds_f));
                        int minutes = (seconds - seconds % 60) / 60;
                        seconds %= 60;
                        int hours = (minutes - minutes % 60) / 60;
                        minutes %= 60;

                        string hour_text = string.Empty;
                        if (hours == 0)
                        {
                            // For example, 125 s becomes "2:05" and 3725 s becomes "1:02:05".
                            // Minutes and seconds are padded to two digits.
                            hour_text = String.Format("{0}:{1,2:00}", minutes, seconds);
                        }
                        else
                        {
                            hour_text = String.Format("{0}:{1,2:00}:{2,2:00}", hours, minutes, seconds);
                        }

                        labelsAxisX[i] = hour_text;
                        labelAxisXRect[i].height = h;

                        // Stops once the next grid sample would lie past the last sample.
                        if (pointStartGrid > pointsTotalCount - 1)
                        {
                            //last division must not be larger than last point (and it should not be this large)
                            break;
                        }
                    }
                }
            }
        }
    }

    private void GetBounds(float graphOffset)
    {
        axisLabelStyleX.font = (Font)Resources.Load("Fonts/DIN 14");
        float h = axisLabelStyleX.CalcSize(new GUIContent("Abqjig")).y;
        graphOffset = h + axisLabelMargin.x * 2;

        // Target cell width: the height left for the Y intervals, divided among them and scaled by
        // gridXProportionCoef. The default gives cells about 1.5 times as wide as a Y interval is
        // tall.
        gridSizeX = (int)graphRect.height;
        if (numLabelsAxisY > 1)
        {
            gridSizeX = (int)(((float)graphRect.height - graphOffset) / (numLabelsAxisY - 1) * gridXProportionCoef);
        }

        // Pixel width the whole recording would span at the current zoom. For example, a 600 px
        // wide graph at 25% gives 2400.
        float tempTotal = (float)(graphRect.width * 100) / zoomPositionWidth;

        int tempCount = (int)Mathf.Round(tempTotal / (float)gridSizeX) + 1;

        numGridLinesX = tempCount;

        // Finds the smallest number of samples per cell that gives at most about tempCount cells.
        // For example, 1000 samples with tempCount 20: at 43, 23 - 2 = 21 is more than 20; at 44,
        // 22 - 2 = 20 stops, so divider is 44.
        divider = 0;
        do
        {
            divider++;
        } while (pointsTotalCount / divider - 2 > tempCount);

        // Pixel width of one cell of divider samples. In the example above, 2400 / 1000 × 44 gives
        // 105.
        gridSizeX = (int)((float)tempTotal / (float)pointsTotalCount * (float)divider);

        // Rounds the first grid sample up to a multiple of divider. For example, pointStart 250
        // with divider 44 becomes 264.
        pointStartGrid = pointStart;
        if (pointStartGrid % divider != 0)
        {
            pointStartGrid += divider - (pointStart % divider);
        }

        // pointStart is truncated from the exact scroll position. If the grid sample still falls
        // left of that position, it moves one cell to the right.
        if ((float)pointStartGrid / (float)pointsTotalCount - scrollZoomPosition / 100 < 0)
        {
            pointStartGrid += divider;
        }

        // Rounds the last grid sample down to a multiple of divider.
        pointEndGrid = pointEnd - pointEnd % divider;

        // Distance, in cells, from the exact left edge to the first grid sample. In the example,
        // (0.264 - 0.25) × 1000 / 44 ≈ 0.32.
        startPart = ((float)pointStartGrid / (float)pointsTotalCount - scrollZoomPosition / 100) * (float)pointsTotalCount / (float)divider;
    }

    private void PlaceAxisYLabel()
    {
        if (showAxisYLabels)
        {
            if (numLabelsAxisY > 0)
            {
                for (int i = 0; i < numLabelsAxisY; i++)
                {
                    // Y labels are right-aligned just left of the graph and spaced evenly from the
                    // top edge (i = 0) to the bottom edge, each centered on its grid height.
                    labelAxisYRect[i].x = graphRect.x - labelAxisYRect[i].width - axisLabelMargin.x;
                    labelAxisYRect[i].y = graphRect.y - labelAxisYRect[i].height / 2 +
                                      (float)i / (float)(numLabelsAxisY - 1) * graphRect.height;
                }
            }
        }
    }

    private void PlaceAxisXLabel()
    {
        if (showAxisXLabels)
        {
            if (numLabelsAxisX > 0)
            {
                // X labels go below the graph and the scrollbar strip.
                float gridOffsetFromTop = graphRect.y + graphRect.height + axisLabelMargin.x + barWidth;
                // Axis X label case
                if (typeAxisX == AxisXLabelType.AutoTimeStamps)
                {
                    float labelWidth = gridSizeX;
                    for (int i = 0; i < numLabelsAxisX; i++)
                    {
                        labelAxisXRect[i].width = labelWidth;
                        // Each label is one cell wide, so its center falls at graphRect.x + (i +
                        // startPart) × gridSizeX, the same x where DrawGridLines draws grid line
                        // i.
                        labelAxisXRect[i].x = graphRect.x + (i + startPart - 1) * gridSizeX + gridSizeX / 2f;
                        labelAxisXRect[i].y = gridOffsetFromTop;
                        // Labels too close to either edge are blanked instead of hanging outside
                        // the graph.
                        if (labelAxisXRect[i].x < graphRect.x
                            || labelAxisXRect[i].x > graphRect.x + graphRect.width - gridSizeX)
                        {
                            labelsAxisX[i] = string.Empty;
                        }
                    }
                }
                else if (typeAxisX == AxisXLabelType.AutoSessionDateAndDuration)
                {
                    //occasion - x axis isn't in grid and is centred
                    labelAxisXRect[0].x = graphRect.x;
                    labelAxisXRect[0].y = gridOffsetFromTop;
                    labelAxisXRect[0].width = graphRect.width;
                }
            }
        }
    }

    /// <summary>
    /// Find how many points need to draw. Find which point indexes will be visible on screen.
    /// </summary>
    private void GetVisibleInterval()
    {
        // Without data, the previous range and count are kept.
        if (!sessionMeasurement.HasValue || sessionMeasurement.Value.RawData == null)
        {
            return;
        }

        // Points total count 
        pointsTotalCount = sessionMeasurement.Value.RawData.Count;

        pointStart = 0;
        pointEnd = 0;

        // Full view shows every sample.
        if (zoomPositionWidth == 100)
        {
            pointStart = 0;
            pointEnd = pointsTotalCount - 1;
        }
        else
        {
            // point start
            pointStart = (int)(pointsTotalCount * scrollZoomPosition / 100f);
            if (pointStart < 0)
            {
                pointStart = 0;
            }
            if (pointStart >= pointsTotalCount)
            {
                pointStart = pointsTotalCount - 2;
            }

            // point end 
            pointEnd = (int)(pointsTotalCount * (scrollZoomPosition + zoomPositionWidth) / 100);
            if (pointEnd < 0)
            {
                pointEnd = 0;
            }
            if (pointEnd >= pointsTotalCount)
            {
                pointEnd = pointsTotalCount - 1;
            }

            // Keeps the range ascending if clamping pushed the end below the start.
            if (pointEnd < pointStart)
            {
                int t = pointEnd;
                pointEnd = pointStart;
                pointStart = t;
            }
        }

        // Markers are matched to the new range, so LayoutComments only walks markers near the
        // view.
        if (markers != null)
        {
            CalculateVisibleMarkerRange();
        }
    }

    /// <summary>
    /// Draw graph.
    /// </summary>
    /// <param name="canvas"></param>
    private void DrawGraph(ref Texture2D canvas)
    {
        LineStart();
        if (sessionMeasurement.HasValue)
        {
            if (sessionMeasurement.Value.RawData != null && pointsTotalCount > 0)
            {
                int width = canvas.width;
                int height = canvas.height;

                int pointCounter = 0;
                // Fractional part of the exact scroll position beyond pointStart. Subtracting it
                // shifts the line left so scrolling moves smoothly, not in whole samples.
                float startWithPoint = (scrollZoomPosition / 100) * pointsTotalCount - pointStart;
                int numPointsToScaleFrom = pointEnd - pointStart + 1;
                float pointValueMax = maxValue - minValue;
                // When max equals min, every sample is drawn at the bottom instead of dividing by
                // zero.
                bool normalize = Mathf.Approximately(pointValueMax, 0);
                // Runs one sample past pointEnd so the line reaches the right edge. Past the end
                // of the data, the last sample is repeated.
                for (int i = pointStart; i <= pointEnd + 1; i++)
                {
                    float value = 0;
                    Color color = graphColor;
                    if (i >= pointsTotalCount)
                    {
                        value = Convert.ToSingle(sessionMeasurement.Value.RawData[pointsTotalCount - 1].value);
                        color = sessionMeasurement.Value.RawData[pointsTotalCount - 1].color;
                    }
                    else
                    {
                        value = Convert.ToSingle(sessionMeasurement.Value.RawData[i].value);
                        color = sessionMeasurement.Value.RawData[i].color;
                    }

                    // A sample color of Color.clear means "use graphColor".
                    if (color == Color.clear)
                    {
                        color = graphColor;
                    }

                    // For example, a canvas 1200 px wide showing samples 250 to 500 (251 samples)
                    // places each sample 1200 / 250 = 4.8 px apart. Texture y grows upward, so
                    // higher values are drawn higher, and pointSize is kept free at the top so the
                    // point squares fit.
                    int x = (int)(((float)width / (numPointsToScaleFrom - 1)) * (pointCounter - startWithPoint));
                    float valueInPercent = normalize ? 0 : (value - minValue) / pointValueMax;
                    int y = (int)(valueInPercent * ((float)height - pointSize));
                    LineTo(x, y, ref canvas, color);

                    pointCounter++;
                }
            }
        }
        LineEnd();
    }

    private void LineStart()
    {
        // Clearing lineInProcess makes the next LineTo start a new polyline instead of joining the
        // previous one.
        lastX = 0;
        lastY = 0;
        lineInProcess = false;
    }

    private void LineEnd()
    {
        lastX = 0;
        lastY = 0;
        lineInProcess = false;
    }

    /// <summary>
    /// Manage drawing points.
    /// </summary>
    /// <param name="inx"></param>
    /// <param name="iny"></param>
    /// <param name="canvas"></param>
    /// <param name="color"></param>
    private void LineTo(int inx, int iny, ref Texture2D canvas, Color color)
    {
        // The first call of a polyline starts at its own point, so it draws just that point.
        if (lineInProcess == false)
        {
            lineInProcess = true;
            lastX = inx;
            lastY = iny;
        }

        int x0 = lastX;
        int y0 = lastY;
        int x1 = inx;
        int y1 = iny;

        int dx = Mathf.Abs(x0 - x1);
        int dy = Mathf.Abs(y0 - y1);

        int x = 0;
        int y = 0;

        int width = canvas.width;
        int height = canvas.height;

        // Walks the longer axis one pixel at a time and derives the other by integer proportion.
        // For example, from (0,0) to (4,2): dx 4, dy 2, so y = i × 2 / 4 gives 0, 0, 1, 1, 2. Each
        // step stamps a pointSize square, and the shared end point is drawn by both neighbouring
        // segments.
        if (dx >= dy)
        {
            int x_step = x0 < x1 ? 1 : -1;
            int y_step = y0 < y1 ? 1 : -1;

            x = 0;
            y = 0;
            for (int i = 0; i <= dx; i++)
            {
                x = i;
                if (dx != 0)
                {
                    y = (x * dy) / dx;
                }
                else
                {
                    y = (x * dy);
                }

                x = x * x_step + x0;
                y = y * y_step + y0;

                DrawPoint(ref canvas, x, y, width, height, pointSize, color);
            }
        }
        else
        {
            int x_step = x0 < x1 ? 1 : -1;
            int y_step = y0 < y1 ? 1 : -1;

            x = 0;
            y = 0;
            for (int i = 0; i < dy + 1; i++) //need +1 in this case
            {
                y = i;
                if (dy != 0)
                {
                    x = (y * dx) / dy;
                }
                else
                {
                    x = (y * dx);
                }

                x = x * x_step + x0;
                y = y * y_step + y0;

                DrawPoint(ref canvas, x, y, width, height, pointSize, color);
            }
        }

        // The end of this segment becomes the start of the next one.
        lastX = inx;
        lastY = iny;
    }

    /// <summary>
    /// Draw point on graph.
    /// </summary>
    private void DrawPoint(ref Texture2D canvas, int x, int y, int width, int height, int size, Color color)
    {
        // Paints a size × size square that grows up and right from (x, y). Pixels off the canvas
        // are skipped one by one, so squares at the edge are partly drawn.
        int X = 0;
        int Y = 0;
        for (int i = 0; i < size; i++)
        {
            Y = y + i;
            if (Y < 0 || Y >= height)
            {
                continue; //out of screen
            }
            for (int j = 0; j < size; j++)
            {
                X = x + j;
                if (X < 0 || X >= width)
                {
                    continue; //out of screen
                }
                canvas.SetPixel(X, Y, color);
            }
        }
    }

    /// <summary>
    /// Draw sine. NOT USED
    /// </summary>
    private void DrawSineGraph(ref Texture2D canvas)
    {
        //Creating sine wave:
        for (int x = 0; x < canvas.width; x++)
        {
            int maxValue = canvas.height / 2;
            float thisPointY = maxValue + (maxValue - minPointsPerScreen) * Mathf.Sin(x / 10f);
            float nextPointY = 0;
            if (x != canvas.width - 1)
            {
                nextPointY = maxValue + (maxValue - minPointsPerScreen) * Mathf.Sin((x + 1) / 10f);
            }
            else
            {
                nextPointY = thisPointY;
            }

            int thisPointInt = (int)Mathf.Floor(thisPointY);
            int nextPointInt = (int)Mathf.Floor(nextPointY);
            float overlap = thisPointY - thisPointInt + nextPointY - nextPointInt;
            int numOfinterpolations = Mathf.Abs(nextPointInt - thisPointInt);
            int direction = (nextPointInt - thisPointInt) > 0 ? 1 : -1;
            if (numOfinterpolations > 1)
            {
                for (int c = 0; c < numOfinterpolations; c++)
                {
                    if ((overlap < 1 && c <= numOfinterpolations / 2)
                        || c < numOfinterpolations / 2)
                    {
                        canvas.SetPixel(x, thisPointInt + direction * c, graphColor);
                    }
                    else
                    {
                        canvas.SetPixel(x + 1, thisPointInt + direction * c, graphColor);
                    }
                }
            }
            else
            {
                canvas.SetPixel(x, thisPointInt, graphColor);
            }
        }
    }

    /// <summary>
    /// Draw grid lines.
    /// </summary>
    /// <param name="canvas"></param>
    private void DrawGridLines(ref Texture2D canvas)
    {
        // Horizontal lines split the height evenly. For example, 3 lines fall at 1/4, 2/4 and 3/4,
        // matching 5 Y labels from edge to edge.
        for (int i = 0; i < numGridLinesY; i++)
        {
            int gridY = canvas.height * (i + 1) / (numGridLinesY + 1);
            for (int w = 0; w < gridTexture.width; w++)
            {
                canvas.SetPixel(w, gridY, gridColor);
                canvas.SetPixel(w, gridY, gridColor);
            }
        }

        // With no data, vertical lines use the same spacing as the horizontal ones. For example, a
        // 600×400 canvas with 3 Y lines gives 400 / 4 = 100, so 6 lines at width × n / 7.
        if (Empty)
        {
            numGridLinesX =
                canvas.width / (canvas.height / (numGridLinesY + 1));
            for (int n = 1; n < numGridLinesX + 1; n++)
            {
                int gridX = canvas.width * n / (numGridLinesX + 1);
                for (int h = 0; h < canvas.height; h++)
                {
                    canvas.SetPixel(gridX, h, gridColor);
                    canvas.SetPixel(gridX, h, gridColor);
                }
            }
        }
        else
        {
            // With data, lines are drawn at (i + startPart) × gridSizeX, two more than
            // numGridLinesX so the scroll offset never leaves a gap. Lines at or beyond either
            // edge are skipped.
            for (int i = 0; i < numGridLinesX + 2; i++)
            {
                int gridX = (int)(gridSizeX * (i + startPart));
                if (gridX > 0 && gridX < canvas.width)
                {
                    for (int j = 0; j < plotTexture.height; j++)
                    {
                        canvas.SetPixel(gridX, j, gridColor);
                        canvas.SetPixel(gridX, j, gridColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Main method that runs for graph.
    /// </summary>
    public void render()
    {
        // Three layers go into the same rect in order: background, grid, then plot, so the
        // transparent grid and plot pixels show what lies beneath.
        textureStyle.normal.background = (Texture2D) BackgroundTexture;
        GUI.Label(graphRect, string.Empty, textureStyle);

        textureStyle.normal.background = gridTexture;
        GUI.Label(graphRect, string.Empty, textureStyle);

        textureStyle.normal.background = plotTexture;
        GUI.Label(graphRect, string.Empty, textureStyle);

        if (showAxisXLabels == true)
        {
            for (int index = 0; index < numLabelsAxisX; index++)
            {
                GUI.Label(labelAxisXRect[index], labelsAxisX[index], axisLabelStyleX);
            }
        }

        if (showAxisYLabels == true)
        {
            for (int index = 0; index < numLabelsAxisY; index++)
            {
                GUI.Label(labelAxisYRect[index], labelsAxisY[index], axisLabelStyleY);
            }
        }

        // The group makes comment rects relative to graphRect, which is how LayoutComment computed
        // them.
        if (showComments && markers != null)
        {
            GUI.BeginGroup(graphRect);
            DrawCommentsStrings();
            GUI.EndGroup();
        }

        // Saved so a change of zoom or scroll in this pass can be detected below.
        float zoomCache = scrollZoomValue;

        // "+" is drawn disabled when halving would go below maxZoomValue. It is still drawn so the
        // button stays visible, and GUI.enabled is restored only if it was on before.
        if (scrollZoomValue / 2.0f < maxZoomValue)
        {
            bool oldEnabled = GUI.enabled;
            if (oldEnabled)
            {
                GUI.enabled = false;
            }
            GUI.Button(plusbtn, "+");
            if (oldEnabled)
            {
                GUI.enabled = true;
            }
            
        }
        else if (GUI.Button(plusbtn, "+") && scrollZoomValue / 2.0f >= maxZoomValue)
        {
            scrollZoomValue /= 2.0f;
        }

        // "-" is drawn disabled when doubling would show more than 100%.
        if (scrollZoomValue * 2.0f > 100)
        {
            bool oldEnabled = GUI.enabled;
            if (oldEnabled)
            {
                GUI.enabled = false;
            }
            GUI.Button(minusbtn, "-");
            if (oldEnabled)
            {
                GUI.enabled = true;
            }      
        }
        else if (GUI.Button(minusbtn, "-") && scrollZoomValue * 2.0f <= 100)
        {
            scrollZoomValue *= 2.0f;
        }

        zoomPositionWidth = scrollZoomValue;

        // The scrollbar runs from 0 to 100 with a thumb as wide as the visible share, so the
        // position stays within 0..100 - width.
        if (!Empty)
        {
            float zoomPositionCache = scrollZoomPosition;
            scrollZoomPosition = GUI.HorizontalScrollbar(
                                    new Rect(graphRect.x, graphRect.y + graphRect.height + 1, graphRect.width, barWidth),
                                    scrollZoomPosition, zoomPositionWidth, 0, 100);

            if (scrollZoomPosition != zoomPositionCache || scrollZoomValue != zoomCache)
            {
                needsLayout = true;
            }
        }

        // Layout runs at the end of render, so textures rebuilt for a new zoom or scroll are drawn
        // on the next pass.
        if (needsLayout)
        {
            layout();
            needsLayout = false;
        }

    }

    /// <summary>
    /// Copies the first _count entries, so _labels must hold at least that many. They are used only
    /// when axisYLabelsManual is true; otherwise GenerateAxisYLabel replaces them.
    /// </summary>
    public void setYAxisLabels(string[] _labels, int _count)
    {
        numLabelsAxisY = _count;
        labelsAxisY = new string[numLabelsAxisY];
        labelAxisYRect = new Rect[numLabelsAxisY];
        for (int index = 0; index < numLabelsAxisY; index++)
        {
            labelsAxisY[index] = _labels[index];
        }
    }

    /// <summary>
    /// layout rebuilds these arrays whenever X labels are shown: always in date-and-duration mode,
    /// and in time-stamp mode when a session is set. Values passed here last only until then.
    /// </summary>
    public void setXAxisLabels(string[] _labels, int _count)
    {
        numLabelsAxisX = _count;
        labelsAxisX = new string[numLabelsAxisX];
        labelAxisXRect = new Rect[numLabelsAxisX];
        for (int index = 0; index < numLabelsAxisX; index++)
        {
            labelsAxisX[index] = _labels[index];
        }
    }

    // Return Graph rect (exclude Axis Labels)
    public Rect GetGraphRect()
    {
        // The plotting area after layout, without labels, scrollbar or buttons. Before the first
        // layout it is an empty rect.
        return graphRect;
    }

    /// <summary>
    /// Draw comment lines.
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="x"></param>
    /// <param name="yLower"></param>
    /// <param name="yUpper"></param>
    /// <param name="width"></param>
    /// <param name="segmentSize"></param>
    /// <param name="segmentSpacing"></param>
    private void DrawVerticalDashedLine(ref Texture2D canvas, int x, int yLower, int yUpper, int width, int segmentSize, int segmentSpacing)
    {
        // Draws whole dashes only, starting at yLower and moving toward yUpper. The count is
        // floor(length / (size + spacing)). For example, length 100 with size 14 and spacing 6
        // gives 5 dashes, and any leftover stays blank.
        float lineLen = yLower - yUpper;
        int stepDirection = segmentSpacing + segmentSize;
        int pixelDirection = 1;
        if (yUpper > yLower)
        {
            stepDirection = 0 - stepDirection;
            pixelDirection = 0 - pixelDirection;
            lineLen = yUpper - yLower;
        }
        int segmentCount = Mathf.FloorToInt(lineLen / (segmentSize + segmentSpacing));
        // Shifts the line left by a third of its width, roughly around x.
        x -= (width / 3);
        for (; segmentCount > 0; --segmentCount)
        {
            for (int i = 0; i < segmentSize; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (x + j < 0 || x + j >= canvas.width)
                    {
                        continue;
                    }
                    canvas.SetPixel(x + j, yLower - pixelDirection * i, commentLineColor);
                }
            }
            yLower -= stepDirection;
        }
    }

    /// <summary>
    /// Draw comments lines.
    /// </summary>
    /// <param name="canvas"></param>
    private void DrawCommentsLines(ref Texture2D canvas)
    {
        for (int i = 0; i < commentsRects.Count; i++)
        {
            Rect r = (Rect)commentsRects[i];
            // Converts each rect from GUI coordinates (y grows downward from the top of graphRect)
            // to texture coordinates (y grows upward, scaled by AAsize). The dash then rises from
            // the texture bottom at the rect's center to the rect's lower edge.
            DrawVerticalDashedLine(ref canvas, (int)((r.x + r.width / 2) * AAsize), 0, (int)((canvas.height - ((r.y + r.height) * AAsize))),
            (int)(3 * AAsize), (int)(commentLineSegmentSize * AAsize), (int)(commentLineSegmentSpacing * AAsize));
        }
    }

    private void DrawCommentsStrings()
    {
        // Each string and rect are added together in LayoutComment, so the same index picks the
        // matching pair.
        for (int i = 0; i < commentsStrings.Count; i++)
        {
            Rect r = (Rect)commentsRects[i];
            string commTxt = (string)commentsStrings[i];
            GUI.Label(r, commTxt, commentsTextStyle);
        }
    }

    private void LayoutComments()
    {
        // Runs only when CalculateVisibleMarkerRange found at least one marker.
        if (firstVisibleCommentIndex >= 0 && lastVisibleCommentIndex >= 0)
        {
            for (int i = firstVisibleCommentIndex; i <= lastVisibleCommentIndex; ++i)
            {
                LayoutComment(i);
            }
        }
    }

    //this method needs no return value since everything it does is based on the class variables
    /// <summary>
    /// Manage comments drawing
    /// This is used in layout() and so, all variables and arrays are set and stored on the layout step
    /// so that render() method may only operate with pre-cached values
    /// </summary>
    /// <param name="visibleCommentIndex">parameter is the visible marker index (not the session marker index)</param>
    private void LayoutComment(int visibleCommentIndex)
    {
        SVSession.SessionMarker marker = (SVSession.SessionMarker)markers[visibleCommentIndex];
        float time = marker.TimeStamp;
        string str = marker.Name;

        // Check comment text comparing it with a list of commentsToIgnore
        bool skipLayout = commentsToIgnore != null && Array.BinarySearch(commentsToIgnore, str) >= 0;
        if (skipLayout == true)
        {
            return; // do no layout this comment
        }

        ArrayList timestamps = session.GetTimeStamps();
        float start = (float)timestamps[0]; //I did not bother to check for 0 timestamps
        float end = (float)timestamps[timestamps.Count - 1];
        float range = end - start;
        // Position of the marker across the whole session. For example, start 0, end 600 and time
        // 150 give 0.25. Markers outside the session are not laid out.
        float relativePosition = (time - start) / range;

        if (relativePosition >= 0 && relativePosition <= 1)
        {
            float totalWidth = (graphRect.width * 100.0f) / zoomPositionWidth;

            // commentX is measured from the left edge of graphRect. For example, totalWidth 2400
            // with the first visible sample at 150 gives an offset of 600, so a marker at 0.25
            // lands at x = 0.
            float startWhereWeStopDrawing = (((float)timestamps[pointStart] - start) / range) * totalWidth;
            float commentX = (relativePosition * totalWidth) - startWhereWeStopDrawing;            

            //if new combine comments while strecthing
            bool combineComments = false;

            if (!commentsMinimalIntervalIsAbsolute)
            {
                //pass some visibleTotalWidth to account for cases when some markers
                //are beyond the current visible range (which we will ignore later in this function!)
                commentsMinimalAbsoluteInterval = Mathf.Clamp(commentsMinimalInterval, start, end) / range * totalWidth;
            }
            else
            {
                commentsMinimalAbsoluteInterval = commentsMinimalInterval;
            }
            // Single-line mode: a marker within the interval of an existing rect's center, with
            // different text, is joined to it with ";\r\n" instead of getting a rect of its own.
            if (canCombineComments && !staggeredSingleLineComments)
            {
                //here we implement just one-line comments
                //and we always combine them
                //at least the comment string is to be different
                for (int i = 0; i < commentsRects.Count; i++)
                {
                    Rect rct = (Rect)commentsRects[i];
                    if (Mathf.Abs(commentX - (rct.x + rct.width / 2)) < commentsMinimalAbsoluteInterval)
                    {
                        //string comparison
                        if (str != (string)commentsStrings[i])
                        {
                            // An empty name still counts as joined, so it adds no text and no
                            // rect.
                            if (!string.IsNullOrEmpty(str))
                            {
                                commentsStrings[i] = commentsStrings[i] + ";\r\n" + str;
                            }
                            combineComments = true;
                            break;
                        }
                    }
                }
            }
            else if (staggeredSingleLineComments)
            {
                // Staggered mode: the new rect is sized to its text, centered on commentX and
                // tried first at the top (y = 0).
                Vector2 textSize = string.IsNullOrEmpty(str) ?  new Vector2(0, 0) : commentsTextStyle.CalcSize(new GUIContent(str));
                Rect newRect = new Rect(commentX - (textSize.x / 2), 0, textSize.x, textSize.y);
                bool canFit = true;

                int searchAlreadyStartedIndex = 0;
                for (int i = 0; i < commentsRects.Count; i++)
                {
                    Rect sibling = (Rect)commentsRects[i];

                    if (Calc.RectsIntersect(sibling, newRect))
                    {
                        //case 1: if the comment intersects with another (always visible) comments
                        //must not be drawn over another already drawn one

                        if (canCombineComments && !combineComments &&
                            Mathf.Abs(commentX - (sibling.x + sibling.width / 2)) < commentsMinimalAbsoluteInterval)
                        {
                            //even though the new comment is closer to the current comment,
                            //they are joined only if the strings are not equal
                            //and the current comment wasn't already joined by the same comment text
                            bool newComment = true;
                            // Stops repeats: if a marker with this exact name is already merged
                            // into the rect, the new one is dropped instead.
                            ArrayList indexes = (ArrayList)combinedStringsIndexes[i];
                            for (int j = 0; j < indexes.Count; j++)
                            {
                                int markerIndex = (int)indexes[j];
                                SVSession.SessionMarker currMarker = (SVSession.SessionMarker)markers[markerIndex];
                                if (currMarker.Name == str)
                                {
                                    newComment = false;
                                    break;
                                }
                            }
                            if (newComment)
                            {
                                ((ArrayList)combinedStringsIndexes[i]).Add(visibleCommentIndex);
                                if (!string.IsNullOrEmpty(str))
                                {
                                    // The merged text is separated by ";\r\n" in multiline mode
                                    // and by "; " otherwise.
                                    commentsStrings[i] = commentsStrings[i] + (multilineCombinedComments ? ";\r\n" : "; " )+ str;
                                }

                                combineComments = true;
                                Vector2 combinedTextSize = commentsTextStyle.CalcSize(new GUIContent((string)commentsStrings[i]));
                                if (multilineCombinedComments)
                                {
                                    // In multiline mode, the height is one line per merged marker,
                                    // and y is set so the rect's bottom edge sits at graphRect.y +
                                    // graphRect.height.
                                    float yComb = commentsTextStyle.lineHeight * ((ArrayList)combinedStringsIndexes[i]).Count;
                                    sibling.y = graphRect.y + graphRect.height - yComb;
                                    sibling.height = yComb;
                                }
                                else
                                {
                                    sibling.height = combinedTextSize.y;
                                }
                                // The rect widens to the merged text while keeping its center.
                                sibling.x -= ((combinedTextSize.x - sibling.width) / 2);
                                sibling.width = combinedTextSize.x;
                                newRect = sibling;
                                // The scan restarts with the enlarged rect.
                                // searchAlreadyStartedIndex remembers which rect it is, so it is
                                // not moved away from itself.
                                searchAlreadyStartedIndex = i;
                                //recheck all siblings by restarting the loop
                                i = -1;

                                
                            }
                            else
                            {
                                canFit = false;
                                break;
                            }
                        }
                        else if ((!combineComments) || (i != searchAlreadyStartedIndex))
                        {
                            //case 2 (else): move the rect down
                            //one could add some code here to possibly address issues that could arise from having a lot of comments
                            //which could possible make the added rect created below too high on the screen
                            //to visually account for
                            newRect.y = sibling.y + sibling.height;
                            if (newRect.y + newRect.height > graphRect.height)
                            {
                                canFit = false;
                                break;
                            }
                            //recheck earlier siblings by restarting the foreach loop                                    
                            i = -1;
                        }

                    }
                }
                // The three lists grow together, so their indexes stay aligned for
                // DrawCommentsStrings and later merges.
                if (!combineComments && canFit)
                {
                    commentsRects.Add(newRect);
                    ArrayList indexes = new ArrayList();
                    indexes.Add(visibleCommentIndex);
                    combinedStringsIndexes.Add(indexes);
                    commentsStrings.Add(str);
                }
                else if (combineComments)
                {
                    // The merged rect replaces the entry it grew from.
                    commentsRects[searchAlreadyStartedIndex] = newRect;
                }
            }
            if (!combineComments && !staggeredSingleLineComments)
            {
                // Non-staggered comments get a rect whose height follows the measurement at the
                // marker's time. A negative result means no sample was found, and the comment is
                // skipped.
                float rangedMeasurementValue = FindRangedMeasurementValue(time);

                if (rangedMeasurementValue >= 0)
                {
                    commentsStrings.Add(str);

                    float minHeight = 0.3f;
                    float maxHeight = 0.8f;
                    // Maps the value into 0.3..0.8 of the graph height. For example, a value of
                    // 0.5 gives 0.55; at height 400, commentY is 220, so the rect spans the top
                    // 180 px and its dash reaches from the bottom up to there.
                    rangedMeasurementValue = Mathf.Lerp(minHeight, maxHeight, rangedMeasurementValue);

                    float commentY = rangedMeasurementValue * graphRect.height;
                    Rect commentRect = new Rect(commentX - commentsMinimalAbsoluteInterval / 2.0f, 0,
                                                commentsMinimalAbsoluteInterval, graphRect.height - commentY);
                    commentsRects.Add(commentRect);
                }
            }
        }
    }

    /// <summary>
    /// Find absolute value for provided measure time (visible comments count == markers count here).
    /// </summary>
    private float FindRangedMeasurementValue(float time)
    {
        // Returns -1 when the timestamp and sample counts differ, or when time is past the last
        // timestamp.
        float result = -1;
        ArrayList timestamps = session.GetTimeStamps();
        List<SVSession.DataSample> measurements = sessionMeasurement.Value.RawData;
        if (timestamps.Count == measurements.Count)
        {
            // Needs timestamps sorted in ascending order. With no exact hit, ~index gives the
            // first sample after time. For example, [0, 1, 2] searched for 1.5 gives index 2.
            int index = timestamps.BinarySearch(time);
            if (index >= 0)
            {
                // index&measurements.Count < 0 shoud be always false
                float val = measurements[index].value;
                // Scales the value into the Y range. Values outside min..max give results outside
                // 0..1, which Mathf.Lerp then clamps.
                result = (val - minValue) / (maxValue - minValue);
            }
            else
            {
                index = ~index;
                if (index < timestamps.Count)
                {
                    float val = measurements[index].value;
                    result = (val - minValue) / (maxValue - minValue);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Utility method: finding needed marker index.
    /// </summary>
    /// <param name="pointIndex">pointIndex</param>
    /// <param name="beforeThePoint">beforeThePoint</param>
    /// <returns></returns>
    private int GetNearestMarkerIndex(int pointIndex, bool beforeThePoint)
    {
        // The forward search (beforeThePoint false) finds the earliest marker at or after the
        // sample's time and strictly before the last timestamp. The backward search finds the
        // latest marker at or before it and strictly after the first timestamp. It returns -1 when
        // none qualifies.
        ArrayList timestamps = session.GetTimeStamps();
        float time = (float)timestamps[pointIndex];
        int index = -1;
        float end = (float)(beforeThePoint ? timestamps[0] : timestamps[timestamps.Count - 1]);
        for (int i = 0; i < markers.Count; ++i)
        {
            SVSession.SessionMarker m = (SVSession.SessionMarker)markers[i];
            if ((!beforeThePoint && m.TimeStamp >= time && m.TimeStamp < end) ||
                (beforeThePoint && m.TimeStamp <= time && m.TimeStamp > end))
            {
                end = m.TimeStamp;
                index = i;
            }
        }
        return index;
    }

    private void CalculateVisibleMarkerRange()
    {
        // LayoutComments walks marker indexes between these two, so the range matches the visible
        // span only when markers are stored in time order. When the view lies between two markers,
        // the first index exceeds the last and no comment is laid out.
        firstVisibleCommentIndex = GetNearestMarkerIndex(pointStart, false);
        lastVisibleCommentIndex = GetNearestMarkerIndex(pointEnd, true);
        // When only one end found a marker, the range collapses to that single marker.
        if (firstVisibleCommentIndex < 0 && lastVisibleCommentIndex >= 0)
        {
            firstVisibleCommentIndex = lastVisibleCommentIndex;
        }
        else if (firstVisibleCommentIndex >= 0 && lastVisibleCommentIndex < 0)
        {
            lastVisibleCommentIndex = firstVisibleCommentIndex;
        }
    }

    public bool Empty
    {
        get
        {
            // True before a measurement is matched or when it has no samples. render then hides
            // the scrollbar, and DrawGridLines uses square cells.
            return (sessionMeasurement.HasValue == false || pointsTotalCount == 0);
        }
        private set
        {
            // nop
        }
    }

    public string[] CommentsToIgnore
    {
        get
        {
            return commentsToIgnore;
        }
        set
        {
            if (value != null)
            {
                // Takes a sorted copy, so the binary search in LayoutComment works and the
                // caller's array is left unsorted.
                commentsToIgnore = (string[])value.Clone();
                Array.Sort(commentsToIgnore);
            }
            else
            {
                commentsToIgnore = value;
            }
        }
    }

    /// <summary>
    /// Release generated textures.
    /// </summary>
    private void OnDisable()
    {
        // Textures created in code must be destroyed explicitly. Setting the fields to null makes
        // the next layout create new ones.
        if (plotTexture != null)
        {
            Destroy(plotTexture);
            plotTexture = null;
        }

        if (gridTexture != null)
        {
            Destroy(gridTexture);
            gridTexture = null;
        }
    }

    
    private void OnEnable()
    {
        // Forces a full layout on the first render after the component is enabled again.
        needsLayout = true;
    }

    /// <summary>
    /// Background texture, blended with white on first use.
    /// </summary>
    public static Texture BackgroundTexture
    {
        get
        {
            if (graphBGtexture == null)
            {
                // Loaded once and then replaced by a copy with every pixel moved 40% toward white.
                // Later calls, from any instance, return that copy. GetPixel needs the source
                // texture to be readable.
                graphBGtexture = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMTopLeftBackground");
                Texture2D blendedBgTexture = new Texture2D(graphBGtexture.width, graphBGtexture.height, TextureFormat.ARGB32, false);
                float blendForColor = 0.4f;
                for (int i = 0; i < graphBGtexture.height; ++i)
                {
                    for (int j = 0; j < graphBGtexture.width; ++j)
                    {
                        blendedBgTexture.SetPixel(j, i, Color.Lerp(((Texture2D)graphBGtexture).GetPixel(j, i), Color.white, blendForColor));
                    }
                }
                blendedBgTexture.Apply();
                graphBGtexture = blendedBgTexture;
            }

            return graphBGtexture;
        }
    }

    private SVSession session;
    /// <summary>
    /// Filled by init, which maps each MeasurementsType to the measurement ID it looks up in the
    /// session.
    /// </summary>
    private Hashtable dict;
}
