/*
 * Plots one or more live measurement streams as time-based line graphs, paging the x-axis forward
 * when time passes its right edge and growing the y-axis around the data. Samples arrive either by
 * polling the client's measurement table every update interval in OnGraphUpdate, or pushed through
 * OnUrgentMeasurement and UpdateGraphLineManually into UpdateGraphLine. Both paths add a point to
 * a CustomGraphLine, raise min/max/average events, and merge each line's data box into a shared
 * union box that drives y-axis growth. Layout and recalculation work is deferred through two
 * dirty-flag sets, applied in OnGraphUpdate (calc) and OnGraphGUI (layout) before drawing.
 * Timestamped text comments are placed above the plot, merged or stacked when they collide, and
 * drawn with dashed marker lines in the GL post-render pass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LineGraphTraining : GraphBase {

  /// <summary>
  /// Read-only view handed to GraphLineEventDelegate handlers; only TypeOfEvent and the value field
  /// matching it are refreshed for each event.
  /// </summary>
  public class GraphLineEventArgs : EventArgs {

    public enum EventType {
      None,
      MinValueChange,
      MaxValueChange,
      AverageValueChange
    };
    /// <summary>
    /// Fields are protected so the nested mutable subclass can write them while outside code sees
    /// getters only.
    /// </summary>
    protected EventType eventType;
    protected float averageValue;
    protected float minValue;
    protected float maxValue;
    protected string measurementID = String.Empty;

    public GraphLineEventArgs() {
    }

    public string MeasurementID {
      get {
        return measurementID;
      }
      private set {
      }
    }

    public EventType TypeOfEvent {
      get {
        return eventType;
      }
      private set {
      }
    }

    public float MaxValue {
      get {
        return maxValue;
      }
      private set {
      }
    }

    public float MinValue {
      get {
        return minValue;
      }
      private set {
      }
    }

    public float AverageValue {
      get {
        return averageValue;
      }
      private set {
      }
    }
  }

  /// <summary>
  /// Hides each base property with `new` to add a public setter; code holding a GraphLineEventArgs
  /// reference still sees only the base getters.
  /// </summary>
  protected class MutableGraphLineEventArgs : GraphLineEventArgs {

    public MutableGraphLineEventArgs() {
    }

    public new string MeasurementID {
      get {
        return measurementID;
      }
      set {
        measurementID = value;
      }
    }

    public new EventType TypeOfEvent {
      get {
        return eventType;
      }
      set {
        eventType = value;
      }
    }

    public new float MaxValue {
      get {
        return maxValue;
      }
      set {
        maxValue = value;
      }
    }

    public new float MinValue {
      get {
        return minValue;
      }
      set {
        minValue = value;
      }
    }

    public new float AverageValue {
      get {
        return averageValue;
      }
      set {
        averageValue = value;
      }
    }
  }

  /// <summary>
  /// Graph line that is keyed by a measurement ID, knows its slot in the owning graph, and can lay
  /// out its own dot-plus-text legend for the joined legend table.
  /// </summary>
  protected class CustomGraphLine : GraphLine {

    /// <summary>
    /// Pixel gap between the coloured dot and the legend text.
    /// </summary>
    protected const float interSpacing = 2f;
    protected string measurementID = string.Empty;
    /// <summary>
    /// -1 means the line belongs to no graph; AddLine refuses lines whose index is already 0 or
    /// above.
    /// </summary>
    protected int index = -1;
    /// <summary>
    /// One args instance per line, reused for every event, so a handler that keeps the reference
    /// will see it change on the next event.
    /// </summary>
    protected MutableGraphLineEventArgs eventArgs = new MutableGraphLineEventArgs();
    protected bool overrideDefaultLegendBehaviour = false;
    protected Rect dotRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Shared by all lines; built once in the static constructor with a white background texture
    /// that GUI.backgroundColor tints.
    /// </summary>
    protected static readonly GUIStyle dotStyle;
    protected string noDataMessage = string.Empty;

    public CustomGraphLine(string _measurementID) {
      measurementID = _measurementID;
      eventArgs.MeasurementID = measurementID;
    }

    public CustomGraphLine(string measurementID, string noDataMessage) {
      this.measurementID = measurementID;
      this.noDataMessage = noDataMessage;
      eventArgs.MeasurementID = measurementID;
    }

    /// <summary>
    /// Runs before the first CustomGraphLine is created, so ResourceLoader must already be able to
    /// serve the texture at that point.
    /// </summary>
    static CustomGraphLine() {
      dotStyle = new GUIStyle();
      dotStyle.normal.background = ResourceLoader.Instance.Get("gui/white") as Texture2D;
    }

    /// <summary>
    /// Setting a different offset marks both the transformed data and the visible point range of
    /// this line for rebuilding; values approximately equal to the current one are ignored.
    /// </summary>
    public float XAxisOffset {
      get {
        return xAxisOffset;
      }
      set {
        if (!Mathf.Approximately(xAxisOffset, value)) {
          xAxisOffset = value;
          rebuildTransformedData = true;
          calcVisiblePointRange = true;
        }
      }
    }

    public string NoDataMessage {
      get {
        return noDataMessage;
      }
      private set {
      }
    }

    /// <summary>
    /// A change re-flags the legend for layout, since the joined-table mode sizes the dot and text
    /// differently from the inherited legend.
    /// </summary>
    public bool OverrideDefaultLegendBehaviour {
      get {
        return overrideDefaultLegendBehaviour;
      }
      set {
        if (overrideDefaultLegendBehaviour != value) {
          overrideDefaultLegendBehaviour = value;
          legendNeedsLayout = true;
        }
      }
    }

    public bool DataPointsSorted {
      get {
        return dataPointsSorted;
      }
      set {
        dataPointsSorted = value;
      }
    }

    public string MeasurementID {
      get {
        return measurementID;
      }
      private set {
      }
    }

    public int Index {
      get {
        return index;
      }
      set {
        index = value;
      }
    }

    public MutableGraphLineEventArgs EventArgs {
      get {
        return eventArgs;
      }
      private set {
      }
    }

    /// <summary>
    /// Lays out first when needed so the returned size is current; width covers dot, gap and text,
    /// height is the text height.
    /// </summary>
    public Vector2 GetSizeThatFits() {
      if (overrideDefaultLegendBehaviour && legendNeedsLayout) {
        LayoutLegend();
        legendNeedsLayout = false;
      }
      return new Vector2(dotRect.width + interSpacing + legendRect.width, legendRect.height);
    }

    /// <summary>
    /// Sizes dot and text from the legend text. Example: text measuring 40x16 gives an 8x8 dot and
    /// a text rect 40+2+16=58 wide; GetSizeThatFits then reports 8+2+58=68 by 16. An empty legend
    /// leaves height 0, which DrawLegend treats as nothing to draw.
    /// </summary>
    protected void LayoutLegend() {
      legendRect.height = 0;
      if (legend != string.Empty) {
        Vector2 vec = legendStyle.CalcSize(new GUIContent(legend));
        legendRect.width = vec.x;
        legendRect.height = vec.y;
        dotRect.width = legendRect.height / 2f;
        dotRect.height = dotRect.width;
        legendRect.width += interSpacing + legendRect.height;
        legendRect.x = dotRect.x + dotRect.width + interSpacing;
        legendRect.y = dotRect.y + (dotRect.height - legendRect.height);
      }
    }

    public override void DrawLegend() {
      if (overrideDefaultLegendBehaviour) {
        if (legendNeedsLayout) {
          LayoutLegend();
          legendNeedsLayout = false;
        }

        if (legendRect.height > 0) {
          // The dot is drawn with the legend text colour by tinting the white texture, then the
          // previous background colour is restored so later GUI calls are not tinted.
          Color originalBGColor = GUI.backgroundColor;
          GUI.backgroundColor = legendStyle.normal.textColor;
          GUI.Box(dotRect, string.Empty, dotStyle);
          GUI.backgroundColor = originalBGColor;

          GUI.Label(legendRect, legend, legendStyle);
        }
      }
      else {
        base.DrawLegend();
      }
    }

    /// <summary>
    /// Setting the origin places the dot so its bottom lines up with the bottom of the text: with a
    /// 16-high text and 8-high dot, the dot sits 8 below value.y while the text starts at value.y.
    /// </summary>
    public Vector2 LegendOrigin {
      get {
        return new Vector2(dotRect.x, dotRect.y);
      }
      set {
        dotRect.x = value.x;
        dotRect.y = value.y + (legendRect.height - dotRect.height);
        if (overrideDefaultLegendBehaviour) {
          legendRect.x = dotRect.x + dotRect.width + interSpacing;
          legendRect.y = value.y;
        }
      }
    }
  }

  /// <summary>
  /// Pending per-line recalculations, applied and cleared by ProcessCalcFlags at the start of each
  /// OnGraphUpdate.
  /// </summary>
  [Flags]
  private enum CalcFlags {
    None = 0,
    VisiblePointRange = 1 << 0,
    TransformedData = 1 << 1,
    All = VisiblePointRange | TransformedData
  }
  /// <summary>
  /// Starts with everything pending so the first update rebuilds all lines.
  /// </summary>
  private CalcFlags calcFlags = CalcFlags.All;

  /// <summary>
  /// Pending layout work applied by ProcessLayoutFlags at the start of OnGraphGUI. AllComments
  /// contains the LastComment bit, so a full comment layout also covers the newest comment, while
  /// LastComment alone lays out just that one.
  /// </summary>
  [Flags]
  private enum LayoutFlags {
    None = 0,
    LastComment = 1 << 0,
    AllComments = LastComment | (1 << 1),
    CommentsMinimalAbsoluteInterval = 1 << 2,
    LineGraphRect = 1 << 3,
    Legend = 1 << 4,
    NoDataMessage = 1 << 5,
    All = CommentsMinimalAbsoluteInterval | LineGraphRect | Legend | NoDataMessage | AllComments
  }
  private LayoutFlags layoutFlags = LayoutFlags.All;

  protected const int originalNoDataMessageFontSize = 20;
  /// <summary>
  /// The no-data message box is 70% of the plot width.
  /// </summary>
  protected const float noDataMessagePercentWidth = 0.7f;
  /// <summary>
  /// Graph time of the latest sample, advanced by frame time while recording in polling mode or by
  /// incoming timestamps in urgent mode.
  /// </summary>
  private float currentTime = 0.0f;
  protected float commentsMinimalInterval = 0.0f;
  protected bool commentsMinimalIntervalIsAbsolute = true;
  protected float commentsMinimalAbsoluteInterval = 0.0f;
  protected bool canCombineComments = true;
  /// <summary>
  /// Graph time of the most recent added sample; comments added while paused and pause markers are
  /// stamped here.
  /// </summary>
  protected float lastAutoAddTime = 0.0f;
  protected Color commentLineColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
  protected bool autoAddsPauseMarkers = true;
  protected bool multilineCombinedComments = false;
  protected Rect lineGraphRect = new Rect(0, 0, 0, 0);
  protected Rect lineGraphGUIRect = new Rect(0, 0, 0, 0);
  protected bool alignEdgeCloseCommentsToGraphBorders = true;
  protected float yAxisMarginMin = 0f;
  protected float yAxisMarginMax = 0f;
  protected float yAxisMarginMinPercent = 0f;
  protected float yAxisMarginMaxPercent = 0f;
  protected bool yAxisMarginMinIsPercent = false;
  protected bool yAxisMarginMaxIsPercent = false;
  protected bool joinLineLegendsIntoTable = true;
  protected int graphLineIndexOfInterest = 0;
  protected GraphLineEventDelegate graphLineEventHandler;
  protected bool newPageResetsYAxisRange = false;
  protected bool useUrgentMeasurement = false;
  protected GUIStyle noDataMessageStyle = new GUIStyle();
  protected int noDataMessageFontSize = originalNoDataMessageFontSize;
  protected Rect noDataMessageRect = new Rect(0, 0, 0, 0);
  protected bool isNoDataMessageVisible = true;
  protected string combinedNoDataMessage = string.Empty;
  /// <summary>
  /// External timestamp treated as time zero for incoming measurements; AddComment subtracts it,
  /// together with the pause total, from external timestamps.
  /// </summary>
  protected float timeBase = 0.0f;
  protected int pageCount = 0;
  protected float totalPauseDuration = 0.0f;
  protected bool canStartNewPages = true;
  protected List<CustomGraphLine> graphLines = new List<CustomGraphLine>();
  /// <summary>
  /// Lookup by measurement ID, kept alongside the list so incoming measurements find their line
  /// without a scan.
  /// </summary>
  protected Dictionary<string, CustomGraphLine> graphLinesDictionary = new Dictionary<string, CustomGraphLine>();
  protected Font originalNoDataMessageFont;

  public delegate void GraphLineEventDelegate(LineGraphTraining sender, GraphLineEventArgs args);

  /// <summary>
  /// Enables the inherited x-axis label overlap prevention and gives the no-data message white text
  /// by default.
  /// </summary>
  public LineGraphTraining() {
    preventXAxisLabelsFromOverlapping = true;
    noDataMessageStyle.normal.textColor = Color.white;
  }

  public Color NoDataMessageTextColor {
    get {
      return noDataMessageStyle.normal.textColor;
    }
    set {
      noDataMessageStyle.normal.textColor = value;
    }
  }

  public bool UseUrgentMeasurement {
    get {
      return useUrgentMeasurement;
    }
    set {
      if (useUrgentMeasurement != value) {
        if (recording && SVClient.instance != null && SVClient.instance.IsConnected()) {
          if (useUrgentMeasurement) {
            for (int i = 0; i < graphLines.Count; i++) {
              graphLines[i].DataPointsSorted = false;
              SVClient.instance.SubscribeToUrgentMeasurement(graphLines[i].MeasurementID, OnUrgentMeasurement);
            }
          }
          else {
            for (int i = 0; i < graphLines.Count; i++) {
              graphLines[i].DataPointsSorted = true;
              SVClient.instance.UnsubscribeToUrgentMeasurement(graphLines[i].MeasurementID, OnUrgentMeasurement);
            }
          }
        }
        else {
          for (int i = 0; i < graphLines.Count; i++) {
            graphLines[i].DataPointsSorted = !useUrgentMeasurement;
          }
        }
        useUrgentMeasurement = value;
      }
    }
  }

  /// <summary>
  /// When set, a page turn resets the y-axis to the current union data range, or to the initial
  /// axis range if no data height exists yet.
  /// </summary>
  public bool NewPageResetsYAxisRange {
    get {
      return newPageResetsYAxisRange;
    }
    set {
      newPageResetsYAxisRange = value;
    }
  }

  /// <summary>
  /// A change marks the legend for layout and switches each line between its own legend table
  /// layout and the inherited legend behaviour.
  /// </summary>
  public bool JoinLineLegendsIntoTable {
    get {
      return joinLineLegendsIntoTable;
    }
    set {
      if (joinLineLegendsIntoTable != value) {
        joinLineLegendsIntoTable = value;
        layoutFlags |= LayoutFlags.Legend;
        for (int i = 0; i < graphLines.Count; i++) {
          graphLines[i].OverrideDefaultLegendBehaviour = joinLineLegendsIntoTable;
        }
      }
    }
  }

  public GraphLineEventDelegate GraphLineEventHandler {
    get {
      return graphLineEventHandler;
    }
    set {
      graphLineEventHandler = value;
    }
  }

  /// <summary>
  /// Getter returns an empty string when the stored index is past the end of the list; setter
  /// ignores IDs not in the dictionary.
  /// </summary>
  public string MeasurementOfInterest {
    get {
      return (graphLineIndexOfInterest < graphLines.Count ? graphLines[graphLineIndexOfInterest].MeasurementID : string.Empty);
    }
    set {
      CustomGraphLine graphLine = null;
      if (graphLinesDictionary.TryGetValue(value, out graphLine)) {
        graphLineIndexOfInterest = graphLine.Index;
      }
    }
  }

  /// <summary>
  /// Keeps the absolute and percent forms of the lower margin in step; the active mode's value is
  /// stored and the other is derived from range. Negative input is flipped positive. Example in
  /// percent mode: value 0.1 with range 80 gives an absolute margin of 8; in absolute mode, 8 with
  /// range 80 gives 0.1, and range 0 gives 0. force skips the equality test so a new range alone
  /// recomputes the derived form.
  /// </summary>
  protected void AdjustYAxisMarginMin(bool force, float value, float range) {
    if (yAxisMarginMinIsPercent) {
      if (force || !Mathf.Approximately(yAxisMarginMinPercent, value)) {
        yAxisMarginMinPercent = value;
        calcFlags |= CalcFlags.TransformedData;
        if (yAxisMarginMinPercent < 0) {
          yAxisMarginMinPercent = -yAxisMarginMinPercent;
        }
        yAxisMarginMin = range * yAxisMarginMinPercent;
      }
    }
    else if (force || !Mathf.Approximately(yAxisMarginMin, value)) {
      yAxisMarginMin = value;
      calcFlags |= CalcFlags.TransformedData;
      if (yAxisMarginMin < 0) {
        yAxisMarginMin = -yAxisMarginMin;
      }
      yAxisMarginMinPercent = (range > 0f ? yAxisMarginMin / range : 0f);
    }
  }

  /// <summary>
  /// Same scheme as AdjustYAxisMarginMin, for the margin above the data.
  /// </summary>
  protected void AdjustYAxisMarginMax(bool force, float value, float range) {
    if (yAxisMarginMaxIsPercent) {
      if (force || !Mathf.Approximately(yAxisMarginMaxPercent, value)) {
        yAxisMarginMaxPercent = value;
        calcFlags |= CalcFlags.TransformedData;
        if (yAxisMarginMaxPercent < 0) {
          yAxisMarginMaxPercent = -yAxisMarginMaxPercent;
        }
        yAxisMarginMax = range * yAxisMarginMaxPercent;
      }
    }
    else if (force || !Mathf.Approximately(yAxisMarginMax, value)) {
      yAxisMarginMax = value;
      calcFlags |= CalcFlags.TransformedData;
      if (yAxisMarginMax < 0) {
        yAxisMarginMax = -yAxisMarginMax;
      }
      yAxisMarginMaxPercent = (range > 0f ? yAxisMarginMax / range : 0f);
    }
  }

  public float YAxisMarginMin {
    get {
      return (yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin);
    }
    // Passes range 0, so in percent mode the absolute margin becomes 0 until a forced call
    // supplies the union data height.
    set {
      AdjustYAxisMarginMin(false, value, 0f);
    }
  }

  public float YAxisMarginMax {
    get {
      return (yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax);
    }
    set {
      AdjustYAxisMarginMax(false, value, 0f);
    }
  }

  public bool YAxisMarginMaxIsPercent {
    get {
      return yAxisMarginMaxIsPercent;
    }
    // The current number is carried into the new mode as-is, not converted, then reapplied through
    // AdjustYAxisMarginMax.
    set {
      if (yAxisMarginMaxIsPercent != value) {
        float yAxisMarginMax = (yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : this.yAxisMarginMax);
        yAxisMarginMaxIsPercent = value;
        AdjustYAxisMarginMax(false, yAxisMarginMax, 0f);
      }
    }
  }

  public bool YAxisMarginMinIsPercent {
    get {
      return yAxisMarginMinIsPercent;
    }
    set {
      if (yAxisMarginMinIsPercent != value) {
        float yAxisMarginMin = (yAxisMarginMinIsPercent ? yAxisMarginMinPercent : this.yAxisMarginMin);
        yAxisMarginMinIsPercent = value;
        AdjustYAxisMarginMin(false, yAxisMarginMin, 0f);
      }
    }
  }

  /// <summary>
  /// Offset from the top of the plot at which non-empty comment labels start; 0 here, open to
  /// override.
  /// </summary>
  protected virtual float CommentVerticalMargin {
    get {
      return 0f;
    }
    private set {
    }
  }

  public bool AlignEdgeCloseCommentsToGraphBorders {
    get {
      return alignEdgeCloseCommentsToGraphBorders;
    }
    // A change re-lays out every comment, since edge clamping affects all of them.
    set {
      if (alignEdgeCloseCommentsToGraphBorders != value) {
        alignEdgeCloseCommentsToGraphBorders = value;
        layoutFlags |= LayoutFlags.AllComments;
      }
    }
  }

  /// <summary>
  /// Minimal distance between comments for them to merge; a change re-derives the pixel form before
  /// the next comment layout.
  /// </summary>
  public float CommentsMinimalInterval {
    get {
      return commentsMinimalInterval;
    }
    set {
      commentsMinimalInterval = value;
      layoutFlags |= LayoutFlags.CommentsMinimalAbsoluteInterval;
    }
  }

  /// <summary>
  /// True means CommentsMinimalInterval is already pixels; false means it is in x-axis units and is
  /// scaled to pixels by the plot width.
  /// </summary>
  public bool CommentsMinimalIntervalIsAbsolute {
    get {
      return commentsMinimalIntervalIsAbsolute;
    }
    set {
      commentsMinimalIntervalIsAbsolute = value;
      layoutFlags |= LayoutFlags.CommentsMinimalAbsoluteInterval;
    }
  }

  public bool CanCombineComments {
    get {
      return canCombineComments;
    }
    set {
      canCombineComments = value;
    }
  }

  public Color CommentLineColor {
    get {
      return commentLineColor;
    }
    set {
      commentLineColor = value;
    }
  }

  public bool AutoAddsPauseMarkers {
    get {
      return autoAddsPauseMarkers;
    }
    set {
      autoAddsPauseMarkers = value;
    }
  }

  private Rect originalDataBox = new Rect(0, 0, 0, 0);
  protected virtual Rect OriginalDataBox {
    get {
      return originalDataBox;
    }
    set {
      originalDataBox = value;
    }
  }
  /// <summary>
  /// Returns the backing field directly, so it does not go through any override of OriginalDataBox.
  /// </summary>
  public Rect DataBox {
    get {
      return originalDataBox;
    }
  }
  /// <summary>
  /// True until the first sample after a reset; that sample's line data box seeds the union instead
  /// of being merged into the zero rect.
  /// </summary>
  bool initDataBox = true;

  /// <summary>
  /// Every added comment, in order; the two actual* lists are parallel and are the source for every
  /// layout pass.
  /// </summary>
  protected List<float> actualCommentsTimeStamps = new List<float>();
  protected List<string> actualCommentsStrings = new List<string>();
  /// <summary>
  /// Per displayed label: text, rect, x fraction of the axis, and the indexes of the actual
  /// comments merged into it; all four lists share indexes.
  /// </summary>
  protected List<string> displayedCommentsStrings = new List<string>();
  protected List<Vector2> rangedDataForDisplayedComments = new List<Vector2>();
  protected List<Rect> commentsRects = new List<Rect>();
  protected List<List<int>> combinedStringsIndexes = new List<List<int>>();
  protected GUIStyle commentsTextStyle = new GUIStyle();
  private static readonly float commentLineSegmentSize = 5f;
  private static readonly float commentLineSegmentSpacing = 3f;
  protected static readonly Vector2 thickLineConnectionPointOffset = new Vector2(0f, 0f);
  /// <summary>
  /// Sets up comment and no-data fonts and styles, and raises any line width below 1 to 1. The
  /// no-data font is remembered so each layout can restart from it before fitting.
  /// </summary>
  protected override void OnGraphStart() {
    base.OnGraphStart();

    commentsTextStyle.font = Resources.Load("Fonts/DIN 16") as Font;
    commentsTextStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    commentsTextStyle.clipping = TextClipping.Overflow;
    commentsTextStyle.alignment = TextAnchor.LowerCenter;
    commentsTextStyle.wordWrap = true;
    for (int i = 0; i < graphLines.Count; i++) {
      if (graphLines[i].LineWidth < 1) {
        graphLines[i].LineWidth = 1;
      }
    }
    noDataMessageFontSize = originalNoDataMessageFontSize;
    noDataMessageStyle.font = Resources.Load("Fonts/DIN " + noDataMessageFontSize.ToString()) as Font;
    originalNoDataMessageFont = noDataMessageStyle.font;
    noDataMessageStyle.wordWrap = true;
    noDataMessageStyle.alignment = TextAnchor.MiddleCenter;
  }

  #region virtual methods

  /// <summary>
  /// Extension hooks: update runs after sampling, GUI after all drawing, PrePostRender before GL
  /// line rendering, PostRender after the comment lines.
  /// </summary>
  protected virtual void OnLineGraphUpdate() {
  }
  protected virtual void OnLineGraphGUI() {
  }
  protected virtual void OnLineGraphPostRender() {
  }
  protected virtual void OnLineGraphPrePostRender() {
  }
  #endregion

  /// <summary>
  /// Calc flags are applied before sampling so new points land in lines whose transforms match the
  /// current axes.
  /// </summary>
  protected override void OnGraphUpdate() {
    base.OnGraphUpdate();

    if (calcFlags != CalcFlags.None) {
      ProcessCalcFlags();
    }

    // Polling mode only; in urgent mode points arrive through OnUrgentMeasurement instead.
    if (!useUrgentMeasurement) {
      if (recording) {
        currentTime += Time.deltaTime;
        updateTimer += Time.deltaTime;
      }
      if (updateTimer > updateInterval) {
        if (!paused && recording) {
          // When not connected, every line still gets a point at the fallback y so time keeps
          // advancing on the plot.
          bool isConnected = (SVClient.instance != null && SVClient.instance.IsConnected());
          Rect newOriginalDataBox = originalDataBox;
          Vector2 newAxisMin = axisMin;
          Vector2 newAxisMax = axisMax;
          bool adjustYAxisRange = false;
          Vector2 point = new Vector2(0f, 0f);
          for (int i = 0; i < graphLines.Count; i++) {
            // Fallback y for a missing measurement: 0 for pre-ranged lines, otherwise the initial
            // axis minimum.
            float y = (graphLines[i].PreRangedY ? 0f : initialAxisMin.y);
            Color lineColor = graphLines[i].LineColor;
            if (isConnected) {
              var measurements = SVClient.instance.GetMeasurements();
              Measurement m = null;
              if (measurements.TryGetValue(graphLines[i].MeasurementID, out m)) {
                isNoDataMessageVisible = false;
                // Pre-ranged lines map a 0..1 value into the measurement's low..high span; for
                // example low 40, high 180 and val 0.5 give 110.
                y = (graphLines[i].PreRangedY ? m.GetLow() + m.val * (m.GetHigh() - m.GetLow()) : m.val);
                Color mColorForValue = m.GetColorForValue();
                // Color.clear from the measurement means no override, so the line's own colour is
                // kept.
                if (mColorForValue != Color.clear) {
                  lineColor = mColorForValue;
                }
              }
            }
            point.x = currentTime;
            point.y = y;
            // Checked before adding, so a point past the right edge lands on a fresh page after
            // the window shifts and the lines are reset.
            CheckNewPageStart(point);
            // Data box and average are captured before AddPoint so the events below fire only when
            // this point changed them.
            Rect prevDataBox = graphLines[i].DataBox;
            float prevAverage = graphLines[i].AverageYValue;
            lineColor = CheckGraphLineSegmentColor(graphLines[i], point, lineColor);
            graphLines[i].AddPoint(point, lineColor);
            OnGraphLinePointAdded(graphLines[i], point);
            if (graphLineEventHandler != null) {
              if (!Mathf.Approximately(graphLines[i].DataBox.y, prevDataBox.y)) {
                graphLines[i].EventArgs.TypeOfEvent = GraphLineEventArgs.EventType.MinValueChange;
                graphLines[i].EventArgs.MinValue = graphLines[i].DataBox.y;
                graphLineEventHandler(this, graphLines[i].EventArgs);
              }
              if (!Mathf.Approximately(graphLines[i].DataBox.y + graphLines[i].DataBox.height, prevDataBox.y + prevDataBox.height)) {
                graphLines[i].EventArgs.TypeOfEvent = GraphLineEventArgs.EventType.MaxValueChange;
                graphLines[i].EventArgs.MaxValue = graphLines[i].DataBox.y + graphLines[i].DataBox.height;
                graphLineEventHandler(this, graphLines[i].EventArgs);
              }
              if (!Mathf.Approximately(graphLines[i].AverageYValue, prevAverage)) {
                graphLines[i].EventArgs.TypeOfEvent = GraphLineEventArgs.EventType.AverageValueChange;
                graphLines[i].EventArgs.AverageValue = graphLines[i].AverageYValue;
                graphLineEventHandler(this, graphLines[i].EventArgs);
              }
            }
            // Grows the union box to cover this line's data box; the union only expands between
            // resets.
            if (!initDataBox) {
              if (graphLines[i].DataBox.x < newOriginalDataBox.x) {
                newOriginalDataBox.width += newOriginalDataBox.x - graphLines[i].DataBox.x;
                newOriginalDataBox.x = graphLines[i].DataBox.x;
              }
              if (graphLines[i].DataBox.x + graphLines[i].DataBox.width > (newOriginalDataBox.x + newOriginalDataBox.width)) {
                newOriginalDataBox.width += graphLines[i].DataBox.x + graphLines[i].DataBox.width - (newOriginalDataBox.x + newOriginalDataBox.width);
              }
              if (graphLines[i].DataBox.y < newOriginalDataBox.y) {
                newOriginalDataBox.height += newOriginalDataBox.y - graphLines[i].DataBox.y;
                newOriginalDataBox.y = graphLines[i].DataBox.y;
              }
              if (graphLines[i].DataBox.y + graphLines[i].DataBox.height > (newOriginalDataBox.y + newOriginalDataBox.height)) {
                newOriginalDataBox.height += graphLines[i].DataBox.y + graphLines[i].DataBox.height - (newOriginalDataBox.y + newOriginalDataBox.height);
              }
            }
            if (initDataBox && graphLines[i].GetDataSampleCount() == 1) {
              newOriginalDataBox = graphLines[i].DataBox;
              initDataBox = false;
            }
            // Without smart labels, the axis grows as soon as a value enters the margin band. The
            // new minimum is floored to a label interval: y = -3 with margin 2 and interval 5
            // gives -5, floor(-1) = -1, so -5. The maximum is not rounded.
            if (!useSmartYAxisLabels && autoAdjustsYAxisRange) {
              if (y < axisMin.y + yAxisMarginMin) {
                newAxisMin.y = y - yAxisMarginMin;
                int temp = (int)Math.Floor(newAxisMin.y / axisLabelInterval.y);
                newAxisMin.y = temp * axisLabelInterval.y;
                adjustYAxisRange = true;
              }
              if (y > axisMax.y - yAxisMarginMax) {
                newAxisMax.y = y + yAxisMarginMax;
                adjustYAxisRange = true;
              }
            }
          }
          // Smart-label mode reacts to union y-range changes rather than to individual values.
          bool yAxisUnionChanged = !Mathf.Approximately(newOriginalDataBox.y, originalDataBox.y) || !Mathf.Approximately(newOriginalDataBox.height, originalDataBox.height);
          lastAutoAddTime = currentTime;
          OriginalDataBox = newOriginalDataBox;
          if (useSmartYAxisLabels && yAxisUnionChanged) {
            OnAutoAdjustsYAxisRangeChange();
          }
          else if (!useSmartYAxisLabels && adjustYAxisRange) {
            // Margins are recomputed against the updated union height before the axis is moved, so
            // percent margins track the data range.
            AdjustYAxisMarginMin(true, yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin, OriginalDataBox.height);
            AdjustYAxisMarginMax(true, yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax, OriginalDataBox.height);
            AxisMin = newAxisMin;
            AxisMax = newAxisMax;
          }
          updateTimer = 0.0f;
        }
      }
    }

    OnLineGraphUpdate();
  }

  /// <summary>
  /// Shifts the x window forward by one page width when the point is past the right edge: axis
  /// 0..60 and x = 60.5 give 60..120. Only one page is skipped per call. On a turn all line data
  /// and comments are cleared and pageCount grows; the return value reports whether that happened.
  /// </summary>
  private bool CheckNewPageStart(Vector2 vec) {
    bool didResetData = false;
    if (canStartNewPages) {
      didResetData = true;
      float pageSize = axisMax.x - axisMin.x;
      Vector2 newAxisMin = axisMin;
      Vector2 newAxisMax = axisMax;
      if (vec.x > axisMax.x) {
        newAxisMin.x += pageSize;
        newAxisMax.x += pageSize;
      }
      else {
        didResetData = false;
      }
      if (didResetData) {
        if (newPageResetsYAxisRange) {
          if (originalDataBox.height > 0f) {
            newAxisMin.y = originalDataBox.y;
            newAxisMax.y = originalDataBox.y + originalDataBox.height;
          }
          else if (hasInitialAxisMin && hasInitialAxisMax) {
            newAxisMin.y = initialAxisMin.y;
            newAxisMax.y = initialAxisMax.y;
          }
        }
        AxisMin = newAxisMin;
        AxisMax = newAxisMax;
        resetData();
        ResetComments();
        pageCount++;
      }
    }
    return didResetData;
  }

  private void resetData() {
    // Capacity is one page of samples plus 10 spare; for a 60-wide page and 0.5 interval that is
    // 120+10 = 130.
    int defaultCapacity = Mathf.CeilToInt((axisMax.x - axisMin.x) / updateInterval) + 10;
    for (int i = 0; i < graphLines.Count; i++) {
      graphLines[i].DefaultCapacity = defaultCapacity;
      graphLines[i].Reset();
    }
    // Zero rect plus initDataBox means the next sample seeds the union afresh.
    originalDataBox = new Rect(0, 0, 0, 0);
    initDataBox = true;
  }

  public override void ResetAll() {
    isNoDataMessageVisible = true;
    // Urgent subscriptions are dropped before the base reset while still connected and recording,
    // so no callbacks arrive for cleared lines.
    if (recording && useUrgentMeasurement && SVClient.instance != null && SVClient.instance.IsConnected()) {
      for (int i = 0; i < graphLines.Count; i++) {
        SVClient.instance.UnsubscribeToUrgentMeasurement(graphLines[i].MeasurementID, OnUrgentMeasurement);
      }
    }
    base.ResetAll();
    resetData();
    currentTime = 0;
    timeBase = 0;
    pageCount = 0;
    ResetComments();
  }

  /// <summary>
  /// Unlike LayoutComments, also clears the actual comment lists, so the comments are gone rather
  /// than just re-laid out.
  /// </summary>
  private void ResetComments() {
    commentsRects.Clear();
    rangedDataForDisplayedComments.Clear();
    displayedCommentsStrings.Clear();
    combinedStringsIndexes.Clear();
    actualCommentsTimeStamps.Clear();
    actualCommentsStrings.Clear();
  }

  /// <summary>
  /// Rebuilds all displayed labels from scratch in insertion order, so earlier comments claim space
  /// first.
  /// </summary>
  private void LayoutComments() {
    commentsRects.Clear();
    rangedDataForDisplayedComments.Clear();
    displayedCommentsStrings.Clear();
    combinedStringsIndexes.Clear();
    for (int cIdx = 0; cIdx < actualCommentsStrings.Count; cIdx++) {
      LayoutComment(cIdx);
    }
  }

  /// <summary>
  /// Places one comment relative to the plot. Example: timestamp 45 on axis 30..90 gives fraction
  /// 0.25, and a 400-wide plot gives xPos 100, centred on that. Timestamps outside the visible x
  /// range are skipped. Empty text gives a zero-size rect at the top that can still merge with a
  /// neighbour to share its marker line.
  /// </summary>
  private void LayoutComment(int commentIndex) {
    float commentTimeStamp = actualCommentsTimeStamps[commentIndex];
    string commentString = actualCommentsStrings[commentIndex];

    float origXPos = (commentTimeStamp - axisMin.x) / (axisMax.x - axisMin.x);
    if (origXPos >= 0f && origXPos <= 1f) {
      bool wasCombinedWithCloseComment = false;
      float xPos = origXPos * lineGraphGUIRect.width;

      Vector2 stringSize = new Vector2(0f, 0f);
      float commentPositionY = 0f;
      if (!string.IsNullOrEmpty(commentString)) {
        commentPositionY = CommentVerticalMargin;
        stringSize = commentsTextStyle.CalcSize(new GUIContent(commentString));
      }
      Rect rect = new Rect(xPos - stringSize.x / 2f, commentPositionY, stringSize.x, stringSize.y);
      bool canAddComment = true;
      int combineWithRect = 0;
      // Scans placed labels for overlap. Each time the candidate rect changes (merged or pushed
      // down), the index is set to -1 so the scan restarts from the first label against the new
      // rect.
      for (int cRectIdx = 0; cRectIdx < commentsRects.Count; cRectIdx++) {
        Rect commentRect = commentsRects[cRectIdx];
        if (Calc.RectsIntersect(commentRect, rect)) {
          Vector2 rCDFCData = rangedDataForDisplayedComments[cRectIdx];
          float cRXPos = rCDFCData.x * lineGraphGUIRect.width;
          // Merge only if merging is on, this comment has not merged yet, and its anchor is within
          // the minimal pixel interval of that label's anchor.
          if (canCombineComments && !wasCombinedWithCloseComment && Mathf.Abs(xPos - cRXPos) < commentsMinimalAbsoluteInterval) {
            bool combineStrings = true;
            var combinedIndexes = combinedStringsIndexes[cRectIdx];
            for (int idx = 0; idx < combinedIndexes.Count; idx++) {
              int bIdx = combinedIndexes[idx];
              string cS = actualCommentsStrings[bIdx];
              // A comment whose text already appears in the group is dropped rather than shown
              // twice.
              if (cS == commentString) {
                combineStrings = false;
                break;
              }
            }
            if (combineStrings) {
              combinedStringsIndexes[cRectIdx].Add(commentIndex);
              if (!string.IsNullOrEmpty(commentString)) {
                // Empty text joins the group without adding to the displayed string.
                displayedCommentsStrings[cRectIdx] = displayedCommentsStrings[cRectIdx] + (multilineCombinedComments ? ";\r\n" : "; ") + commentString;
              }
              wasCombinedWithCloseComment = true;
              {
                // Recomputes the merged label size and widens it around its old centre; in
                // multiline mode height is line height times the number of merged comments.
                Vector2 dCSize = commentsTextStyle.CalcSize(new GUIContent(displayedCommentsStrings[cRectIdx]));
                if (multilineCombinedComments) {
                  float h = commentsTextStyle.lineHeight * combinedStringsIndexes[cRectIdx].Count;
                  commentRect.y = commentPositionY;
                  commentRect.height = h;
                }
                else {
                  commentRect.height = dCSize.y;
                }
                commentRect.x -= (dCSize.x - commentRect.width) / 2f;
                commentRect.width = dCSize.x;
                rect = commentRect;
              }
              combineWithRect = cRectIdx;
              cRectIdx = -1;
            }
            else {
              canAddComment = false;
              break;
            }
          }
          else if (!wasCombinedWithCloseComment || cRectIdx != combineWithRect) {
            rect.y = commentRect.y + commentRect.height;
            if (rect.y + rect.height > lineGraphGUIRect.height - (xAxisMaxLabelSize.y / 2f)) {
              canAddComment = false;
              break;
            }
            cRectIdx = -1;
          }
        }
      }
      // Clamps labels near the edges: a negative x is moved to 0, otherwise a right edge past the
      // plot width is pulled back inside.
      if (alignEdgeCloseCommentsToGraphBorders) {
        float xCorrection = -rect.x;
        if (xCorrection > 0) {
          rect.x += xCorrection;
        }
        else if (xCorrection < 0) {
          xCorrection = lineGraphGUIRect.width - (rect.x + rect.width);
          if (xCorrection < 0) {
            rect.x += xCorrection;
          }
        }
      }

      // A new label gets its own entries in all four parallel lists; a merged one only replaces
      // the rect of the label it joined.
      if (!wasCombinedWithCloseComment && canAddComment) {
        commentsRects.Add(rect);
        rangedDataForDisplayedComments.Add(new Vector2(origXPos, 0f));
        List<int> indexes = new List<int>();
        indexes.Add(commentIndex);
        combinedStringsIndexes.Add(indexes);
        displayedCommentsStrings.Add(commentString);
      }
      else if (wasCombinedWithCloseComment) {
        commentsRects[combineWithRect] = rect;
      }
    }
  }

  /// <summary>
  /// Labels are drawn inside a GUI group on the plot rect, so their rects are plot-relative; the
  /// style's alignment is restored after each label because the style is shared.
  /// </summary>
  private void DrawCommentStrings() {
    GUI.BeginGroup(lineGraphGUIRect);
    for (int cIdx = 0; cIdx < commentsRects.Count; cIdx++) {
      Rect guiRect = commentsRects[cIdx];
      string commentString = displayedCommentsStrings[cIdx];
      TextAnchor originalAlignment = commentsTextStyle.alignment;
      if (Mathf.Approximately(guiRect.x, lineGraphRect.x)) {
        commentsTextStyle.alignment = TextAnchor.LowerLeft;
      }
      else if (Mathf.Approximately(guiRect.x + guiRect.width, lineGraphRect.x + lineGraphRect.width)) {
        commentsTextStyle.alignment = TextAnchor.LowerRight;
      }
      GUI.Label(guiRect, commentString, commentsTextStyle);
      commentsTextStyle.alignment = originalAlignment;
    }
    GUI.EndGroup();
  }

  /// <summary>
  /// Runs under GL.LoadPixelMatrix, which puts the origin at the bottom-left. Each dashed line
  /// rises from the plot bottom at the label's x fraction and stops short of the top by the label's
  /// bottom offset, reaching the label.
  /// </summary>
  private void DrawCommentLines() {
    for (int dIdx = 0; dIdx < rangedDataForDisplayedComments.Count; dIdx++) {
      Vector2 commentTimeStamp = rangedDataForDisplayedComments[dIdx];
      Rect guiRect = commentsRects[dIdx];
      float origXPos = commentTimeStamp.x;
      DrawVerticalDashedLine(lineGraphRect.x + (lineGraphRect.width * origXPos), lineGraphRect.y, lineGraphRect.y + lineGraphRect.height - (guiRect.y + guiRect.height), commentLineSegmentSize, commentLineSegmentSpacing, commentLineColor, true);
    }
  }

  /// <summary>
  /// Only applies when the x-axis is time. Paused: stamped at the last sample. Negative stamp:
  /// stamped now. Otherwise the stamp is external time, so timeBase and pauses are removed;
  /// timeBase 100, pauses 5 and stamp 130 give 25. Only the new comment is laid out on the next GUI
  /// pass.
  /// </summary>
  public void AddComment(string commentText, float timeStamp) {
    if (timeX) {
      if (paused) {
        timeStamp = lastAutoAddTime;
      }
      else if (timeStamp < 0) {
        timeStamp = currentTime;
      }
      else {
        timeStamp -= timeBase + totalPauseDuration;
      }
      actualCommentsTimeStamps.Add(timeStamp);
      actualCommentsStrings.Add(commentText);
      layoutFlags |= LayoutFlags.LastComment;
    }
  }

  protected override void OnGraphPostRender() {
    base.OnGraphPostRender();

    OnLineGraphPrePostRender();

    // Lines in GL mode are drawn here; lines in GUI mode are drawn in OnGraphGUI instead.
    if (visible) {
      for (int i = 0; i < graphLines.Count; i++) {
        if (graphLines[i].LineRenderMode == GraphLineBase.RenderMode.GL) {
          graphLines[i].RenderUsingGL();
        }
      }
      GL.PushMatrix();
      GL.LoadPixelMatrix();
      DrawCommentLines();
      GL.PopMatrix();
    }

    OnLineGraphPostRender();
  }

  /// <summary>
  /// With a border the plot area is inset by 1 pixel on every side and converted to GUI space;
  /// without one it matches the inherited GUI graph rect.
  /// </summary>
  protected void CalcLineGraphRect() {
    lineGraphRect = graphRect;
    if (drawBorder) {
      lineGraphRect.y++;
      lineGraphRect.height -= 2.0f;
      lineGraphRect.x++;
      lineGraphRect.width -= 2.0f;
      lineGraphGUIRect = Calc.RectToGUI(lineGraphRect);
    }
    else {
      lineGraphGUIRect = guiGraphRect;
    }
  }

  protected override void OnGraphGUI() {
    base.OnGraphGUI();

    // Layout runs before drawing so comments, legends and the no-data message use current sizes
    // this frame.
    if (layoutFlags != LayoutFlags.None) {
      ProcessLayoutFlags();
    }

    bool guiEnabled = GUI.enabled;
    // Forces GUI controls disabled while this graph is disabled and restores enabled afterwards;
    // when GUI was already disabled it is left untouched.
    if (guiEnabled && !this.guiEnabled) {
      GUI.enabled = false;
    }

    if (visible) {
      // The no-data message shows only while recording and before any measurement for these lines
      // has been seen.
      if (recording && isNoDataMessageVisible && noDataMessageRect.height > 0f) {
        GUI.Label(noDataMessageRect, combinedNoDataMessage, noDataMessageStyle);
      }
      // Joined legends are laid out relative to the plot rect, so they are drawn inside a group on
      // it.
      if (joinLineLegendsIntoTable) {
        GUI.BeginGroup(lineGraphGUIRect);
      }
      for (int i = 0; i < graphLines.Count; i++) {
        if (graphLines[i].LineRenderMode == GraphLineBase.RenderMode.GUI) {
          graphLines[i].RenderUsingGUI();
        }
        graphLines[i].DrawLegend();
      }
      if (joinLineLegendsIntoTable) {
        GUI.EndGroup();
      }
      DrawCommentStrings();
    }

    OnLineGraphGUI();
    OnPostGUI();

    if (guiEnabled && !this.guiEnabled) {
      GUI.enabled = true;
    }
  }

  /// <summary>
  /// After a successful resume the time spent paused is cut out: last sample 40 and currentTime 52
  /// give a 12-second pause, a marker at 40, currentTime rewound to 40, and 12 added to the pause
  /// total. The marker's stamp has timeBase and the old pause total added so AddComment's
  /// subtraction maps it back to 40. The label truncates to whole seconds.
  /// </summary>
  public override bool Resume() {
    bool result = base.Resume();
    if (result) {
      float pauseDuration = currentTime - lastAutoAddTime;
      if (autoAddsPauseMarkers) {
        string pauseDurationString = Calc.GetTimeLabel((int)pauseDuration);
        AddComment("Paused " + pauseDurationString, lastAutoAddTime + timeBase + totalPauseDuration);
      }
      currentTime = lastAutoAddTime;
      totalPauseDuration += pauseDuration;
    }
    return result;
  }

  public override void Layout(Rect rect) {
    base.Layout(rect);

    // A new frame rect invalidates all transformed points and every layout result.
    calcFlags |= CalcFlags.TransformedData;
    layoutFlags |= LayoutFlags.All;
  }

  /// <summary>
  /// Relative mode converts axis units to pixels: interval 5 on a 60-wide axis with a 600-pixel
  /// plot gives 50 pixels.
  /// </summary>
  private void AdjustCommentsMinimalAbsoluteInterval() {
    if (!commentsMinimalIntervalIsAbsolute) {
      commentsMinimalAbsoluteInterval = commentsMinimalInterval / (axisMax.x - axisMin.x) * lineGraphRect.width;
    }
    else {
      commentsMinimalAbsoluteInterval = commentsMinimalInterval;
    }
  }

  public override Vector2 AxisMin {
    get {
      return base.AxisMin;
    }
    // Any axis change rebuilds transformed data; only an x change also recomputes the visible
    // point range. Comment layout depends only on x, so on a y-only change the comment bits this
    // call would add are removed again, keeping any already pending. The new axis is pushed to
    // every line.
    set {
      Vector2 oldValue = base.AxisMin;
      bool xChanged = !Mathf.Approximately(oldValue.x, value.x);
      calcFlags |= CalcFlags.TransformedData;
      if (xChanged) {
        calcFlags |= CalcFlags.VisiblePointRange;
      }
      LayoutFlags oldLayoutFlags = layoutFlags;
      layoutFlags |= LayoutFlags.All;
      if ((oldLayoutFlags != (oldLayoutFlags | LayoutFlags.AllComments)) && !xChanged) {
        ClearLayoutFlag(LayoutFlags.AllComments & ~oldLayoutFlags);
      }
      base.AxisMin = value;
      for (int i = 0; i < graphLines.Count; i++) {
        graphLines[i].AxisMin = base.AxisMin;
      }
    }
  }

  public override Vector2 AxisMax {
    get {
      return base.AxisMax;
    }
    set {
      Vector2 oldValue = base.AxisMax;
      bool xChanged = !Mathf.Approximately(oldValue.x, value.x);
      calcFlags |= CalcFlags.TransformedData;
      if (xChanged) {
        calcFlags |= CalcFlags.VisiblePointRange;
      }
      LayoutFlags oldLayoutFlags = layoutFlags;
      layoutFlags |= LayoutFlags.All;
      if ((oldLayoutFlags != (oldLayoutFlags | LayoutFlags.AllComments)) && !xChanged) {
        ClearLayoutFlag(LayoutFlags.AllComments & ~oldLayoutFlags);
      }
      base.AxisMax = value;
      for (int i = 0; i < graphLines.Count; i++) {
        graphLines[i].AxisMax = base.AxisMax;
      }
    }
  }

  private bool IsCalcFlagSet(CalcFlags flag) {
    return (calcFlags & flag) == flag;
  }

  private void ClearCalcFlag(CalcFlags flag) {
    calcFlags &= ~flag;
  }

  private bool IsLayoutFlagSet(LayoutFlags flag) {
    return (layoutFlags & flag) == flag;
  }

  private void ClearLayoutFlag(LayoutFlags flag) {
    layoutFlags &= ~flag;
  }

  /// <summary>
  /// Visible ranges are computed before transformed data is rebuilt, and each flag is cleared once
  /// all lines are processed.
  /// </summary>
  private void ProcessCalcFlags() {
    if (IsCalcFlagSet(CalcFlags.VisiblePointRange)) {
      for (int i = 0; i < graphLines.Count; i++) {
        graphLines[i].CalculateVisiblePointRange();
      }
      ClearCalcFlag(CalcFlags.VisiblePointRange);
    }
    if (IsCalcFlagSet(CalcFlags.TransformedData)) {
      for (int i = 0; i < graphLines.Count; i++) {
        graphLines[i].RebuildTransformedData();
      }
      ClearCalcFlag(CalcFlags.TransformedData);
    }
  }

  private void ProcessLayoutFlags() {
    // Full comment layout covers the last comment too and clears both bits, so the single-comment
    // step below is skipped that pass.
    if (IsLayoutFlagSet(LayoutFlags.AllComments)) {
      LayoutComments();
      ClearLayoutFlag(LayoutFlags.AllComments);
    }
    if (IsLayoutFlagSet(LayoutFlags.LastComment)) {
      if (actualCommentsStrings.Count > 0) {
        LayoutComment(actualCommentsStrings.Count - 1);
      }
      ClearLayoutFlag(LayoutFlags.LastComment);
    }
    if (IsLayoutFlagSet(LayoutFlags.CommentsMinimalAbsoluteInterval)) {
      AdjustCommentsMinimalAbsoluteInterval();
      ClearLayoutFlag(LayoutFlags.CommentsMinimalAbsoluteInterval);
    }
    if (IsLayoutFlagSet(LayoutFlags.LineGraphRect)) {
      CalcLineGraphRect();
      ClearLayoutFlag(LayoutFlags.LineGraphRect);
    }
    if (IsLayoutFlagSet(LayoutFlags.Legend)) {
      LayoutLegend();
      ClearLayoutFlag(LayoutFlags.Legend);
    }
    if (IsLayoutFlagSet(LayoutFlags.NoDataMessage)) {
      LayoutNoDataMessage();
      ClearLayoutFlag(LayoutFlags.NoDataMessage);
    }
  }

  /// <summary>
  /// Centres a box 70% of the plot width and sized to fit the combined message. The font is reset
  /// to the original first so Calc.CalcSize fits from the starting size each time and reports the
  /// chosen size through noDataMessageFontSize. An empty message gives height 0, which keeps it
  /// from being drawn.
  /// </summary>
  protected void LayoutNoDataMessage() {
    if (isNoDataMessageVisible) {
      if (string.IsNullOrEmpty(combinedNoDataMessage)) {
        noDataMessageRect.height = 0f;
      }
      else {
        noDataMessageRect = lineGraphGUIRect;
        noDataMessageRect.width *= noDataMessagePercentWidth;
        noDataMessageStyle.font = originalNoDataMessageFont;
        noDataMessageRect.height = Calc.CalcSize(noDataMessageStyle, combinedNoDataMessage, new Vector2(noDataMessageRect.width, noDataMessageRect.height), originalNoDataMessageFontSize, out noDataMessageFontSize).y;
        noDataMessageRect.x = lineGraphGUIRect.x + (lineGraphGUIRect.width / 2f) - (noDataMessageRect.width / 2f);
        noDataMessageRect.y = lineGraphGUIRect.y + (lineGraphGUIRect.height / 2f) - (noDataMessageRect.height / 2f);
      }
    }
  }

  public override bool AutoAdjustsYAxisRange {
    get {
      return base.AutoAdjustsYAxisRange;
    }
    set {
      // Only an actual change triggers the axis refit.
      if (base.AutoAdjustsYAxisRange != value) {
        base.AutoAdjustsYAxisRange = value;
        OnAutoAdjustsYAxisRangeChange();
      }
    }
  }

  /// <summary>
  /// Expands the axis to hold the union data box plus the margins (it never shrinks it), then
  /// forces both margins to recompute against the union height.
  /// </summary>
  protected virtual void OnAutoAdjustsYAxisRangeChange() {
    if (base.AutoAdjustsYAxisRange) {
      Vector2 axisMin = base.AxisMin;
      Vector2 axisMax = base.AxisMax;
      if (originalDataBox.y < axisMin.y + yAxisMarginMin) {
        axisMin.y = originalDataBox.y - yAxisMarginMin;
        AxisMin = axisMin;
      }
      if (originalDataBox.y + originalDataBox.height > axisMax.y - yAxisMarginMax) {
        axisMax.y = originalDataBox.y + originalDataBox.height + yAxisMarginMax;
        AxisMax = axisMax;
      }
      AdjustYAxisMarginMin(true, yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin, originalDataBox.height);
      AdjustYAxisMarginMax(true, yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax, originalDataBox.height);
    }
  }

  public override Vector2 FrameOrigin {
    get {
      return base.FrameOrigin;
    }
    set {
      // The plot rect is recalculated immediately so each line's drawing origin follows the new
      // frame position.
      base.FrameOrigin = value;
      CalcLineGraphRect();
      Vector2 origin = new Vector2(lineGraphRect.x, lineGraphRect.y);
      for (int i = 0; i < graphLines.Count; i++) {
        graphLines[i].DrawingOrigin = origin;
      }
    }
  }

  /// <summary>
  /// Lines must come from these factories, since AddLine accepts CustomGraphLine only.
  /// </summary>
  public static GraphLineBase CreateLine(string measurementID) {
    CustomGraphLine graphLine = new CustomGraphLine(measurementID);
    return graphLine;
  }
  public static GraphLineBase CreateLine(string measurementID, string noDataMessage) {
    CustomGraphLine graphLine = new CustomGraphLine(measurementID, noDataMessage);
    return graphLine;
  }

  /// <summary>
  /// Rejects lines of another type, IDs already present, and lines whose Index shows another graph
  /// owns them. Accepted lines get the next index, current axes, plot rect, page capacity and
  /// legend and sorting modes, and their no-data text is appended to the combined message on a new
  /// line.
  /// </summary>
  public void AddLine(GraphLineBase graphLine) {
    if (graphLine is CustomGraphLine) {
      CustomGraphLine customGraphLine = (CustomGraphLine)graphLine;
      if (!graphLinesDictionary.ContainsKey(customGraphLine.MeasurementID)) {
        if (customGraphLine.Index < 0) {
          if (!string.IsNullOrEmpty(customGraphLine.NoDataMessage)) {
            if (!string.IsNullOrEmpty(combinedNoDataMessage)) {
              combinedNoDataMessage += "\n";
            }
            combinedNoDataMessage += customGraphLine.NoDataMessage;
            layoutFlags |= LayoutFlags.NoDataMessage;
          }
          graphLinesDictionary.Add(customGraphLine.MeasurementID, customGraphLine);
          graphLines.Add(customGraphLine);
          customGraphLine.Index = graphLines.Count - 1;
          customGraphLine.AxisMin = this.AxisMin;
          customGraphLine.AxisMax = this.AxisMax;
          customGraphLine.DrawingRect = lineGraphRect;
          customGraphLine.DefaultCapacity = Mathf.CeilToInt((axisMax.x - axisMin.x) / updateInterval) + 10;
          customGraphLine.OverrideDefaultLegendBehaviour = joinLineLegendsIntoTable;
          customGraphLine.DataPointsSorted = !useUrgentMeasurement;
          // A line added while urgent recording is running is subscribed at once; otherwise Run
          // subscribes it.
          if (recording && useUrgentMeasurement && SVClient.instance != null && SVClient.instance.IsConnected()) {
            SVClient.instance.SubscribeToUrgentMeasurement(customGraphLine.MeasurementID, OnUrgentMeasurement);
          }
        }
        else {
          Debug.LogError("This graph line object is already being used by another graph!");
        }
      }
      else {
        Debug.LogError("This graph line object is already being used by the graph!");
      }
    }
    else {
      Debug.LogError("Only graph line objects created via LineGraphTraining.CreateLine are allowed!");
    }
  }

  public void RemoveLine(string measurementID) {
    CustomGraphLine graphLine = null;
    if (graphLinesDictionary.TryGetValue(measurementID, out graphLine)) {
      graphLine.Index = -1;
      graphLinesDictionary.Remove(measurementID);
    }
  }

  /// <summary>
  /// Hook called after each added point with the page-relative x.
  /// </summary>
  protected virtual void OnGraphLinePointAdded(CustomGraphLine destinationGraphLine, Vector2 point) {

  }

  /// <summary>
  /// Hook that can change the colour of the segment ending at the new point; the base keeps the
  /// given colour.
  /// </summary>
  protected virtual Color CheckGraphLineSegmentColor(CustomGraphLine graphLine, Vector2 point, Color segColor) {
    return segColor;
  }

  public override bool GUIEnabled {
    get {
      return base.GUIEnabled;
    }
    // The enabled state is pushed to lines only when it actually changed.
    set {
      bool prevEnabled = base.GUIEnabled;
      base.GUIEnabled = value;
      if (base.GUIEnabled != prevEnabled) {
        for (int i = 0; i < graphLines.Count; i++) {
          graphLines[i].Enabled = base.GUIEnabled;
        }
      }
    }
  }

  /// <summary>
  /// Stacks legend entries in columns starting 2 pixels below the graph label. When the next entry
  /// would pass the plot height, a new column starts at the top, moved right by the widest entry of
  /// the previous column. Example: entries 16 high in a 50-high plot starting at y 10 fill y 10 and
  /// 26, and the third starts the next column.
  /// </summary>
  protected void LayoutLegend() {
    if (joinLineLegendsIntoTable) {
      float initialY = labelRect.y + labelRect.height + 2f;
      Vector2 origin = new Vector2(labelRect.x, initialY);
      Vector2 GraphLineSizethatFits;
      float highest = 0f;
      for (int i = 0; i < graphLines.Count; i++) {
        GraphLineSizethatFits = graphLines[i].GetSizeThatFits();
        if (origin.y + GraphLineSizethatFits.y > lineGraphGUIRect.height) {
          origin.x += highest;
          highest = 0f;
          origin.y = initialY;
        }
        if (GraphLineSizethatFits.x > highest) {
          highest = GraphLineSizethatFits.x;
        }
        graphLines[i].LegendOrigin = origin;
        origin.y += GraphLineSizethatFits.y;
        graphLines[i].DrawingRect = lineGraphRect;
      }
    }
    else {
      for (int i = 0; i < graphLines.Count; i++) {
        graphLines[i].DrawingRect = lineGraphRect;
      }
    }
  }

  /// <summary>
  /// Stamps the measurement so UpdateGraphLine computes x as exactly currentTime: totalPause +
  /// offset + currentTime minus pause and offset leaves currentTime. Ignored while paused or for
  /// unknown IDs.
  /// </summary>
  public void UpdateGraphLineManually(ref Measurement measurement) {
    CustomGraphLine graphLine = null;
    if (graphLinesDictionary.TryGetValue(measurement.id, out graphLine) && !paused) {
      measurement.TimeStamp = totalPauseDuration + graphLine.XAxisOffset + currentTime;
      UpdateGraphLine(graphLine, ref measurement);
    }
  }

  /// <summary>
  /// Adds one pushed measurement to one line, with the same events, union-box merging and y-axis
  /// growth as polling.
  /// </summary>
  protected void UpdateGraphLine(CustomGraphLine graphLine, ref Measurement measurement) {
    Rect newOriginalDataBox = originalDataBox;
    Vector2 newAxisMin = axisMin;
    Vector2 newAxisMax = axisMax;
    bool adjustYAxisRange = false;
    Vector2 point = new Vector2(0f, 0f);
    float y = (graphLine.PreRangedY ? 0f : initialAxisMin.y);
    Color lineColor = graphLine.LineColor;
    if (measurement != null) {
      y = (graphLine.PreRangedY ? measurement.GetLow() + measurement.val * (measurement.GetHigh() - measurement.GetLow()) : measurement.val);
      Color mColorForValue = measurement.GetColorForValue();
      if (mColorForValue != Color.clear) {
        lineColor = mColorForValue;
      }
    }
    // The first sample on the first page, or any earlier timestamp, becomes the line's x offset so
    // its x starts near 0; timeBase follows on the first sample or when the offset exceeds it.
    if ((pageCount == 0 && graphLine.GetDataSampleCount() == 0) || graphLine.XAxisOffset > measurement.TimeStamp) {
      graphLine.XAxisOffset = measurement.TimeStamp;
      if ((pageCount == 0 && graphLine.GetDataSampleCount() == 0) || timeBase < graphLine.XAxisOffset) {
        timeBase = graphLine.XAxisOffset;
      }
    }
    // The page check uses x with the offset removed, AddPoint gets x with only pauses removed, and
    // the hook below gets the offset-free x again.
    point.x = measurement.TimeStamp - totalPauseDuration - graphLine.XAxisOffset;
    point.y = y;
    CheckNewPageStart(point);
    Rect prevDataBox = graphLine.DataBox;
    float prevAverage = graphLine.AverageYValue;
    point.x = measurement.TimeStamp - totalPauseDuration;
    lineColor = CheckGraphLineSegmentColor(graphLine, point, lineColor);
    graphLine.AddPoint(point, lineColor);
    point.x = measurement.TimeStamp - totalPauseDuration - graphLine.XAxisOffset;
    OnGraphLinePointAdded(graphLine, point);
    if (graphLineEventHandler != null) {
      if (!Mathf.Approximately(graphLine.DataBox.y, prevDataBox.y)) {
        graphLine.EventArgs.TypeOfEvent = GraphLineEventArgs.EventType.MinValueChange;
        graphLine.EventArgs.MinValue = graphLine.DataBox.y;
        graphLineEventHandler(this, graphLine.EventArgs);
      }
      if (!Mathf.Approximately(graphLine.DataBox.y + graphLine.DataBox.height, prevDataBox.y + prevDataBox.height)) {
        graphLine.EventArgs.TypeOfEvent = GraphLineEventArgs.EventType.MaxValueChange;
        graphLine.EventArgs.MaxValue = graphLine.DataBox.y + graphLine.DataBox.height;
        graphLineEventHandler(this, graphLine.EventArgs);
      }
      if (!Mathf.Approximately(graphLine.AverageYValue, prevAverage)) {
        graphLine.EventArgs.TypeOfEvent = GraphLineEventArgs.EventType.AverageValueChange;
        graphLine.EventArgs.AverageValue = graphLine.AverageYValue;
        graphLineEventHandler(this, graphLine.EventArgs);
      }
    }
    if (!initDataBox) {
      if (graphLine.DataBox.x < newOriginalDataBox.x) {
        newOriginalDataBox.width += newOriginalDataBox.x - graphLine.DataBox.x;
        newOriginalDataBox.x = graphLine.DataBox.x;
      }
      if (graphLine.DataBox.x + graphLine.DataBox.width > (newOriginalDataBox.x + newOriginalDataBox.width)) {
        newOriginalDataBox.width += graphLine.DataBox.x + graphLine.DataBox.width - (newOriginalDataBox.x + newOriginalDataBox.width);
      }
      if (graphLine.DataBox.y < newOriginalDataBox.y) {
        newOriginalDataBox.height += newOriginalDataBox.y - graphLine.DataBox.y;
        newOriginalDataBox.y = graphLine.DataBox.y;
      }
      if (graphLine.DataBox.y + graphLine.DataBox.height > (newOriginalDataBox.y + newOriginalDataBox.height)) {
        newOriginalDataBox.height += graphLine.DataBox.y + graphLine.DataBox.height - (newOriginalDataBox.y + newOriginalDataBox.height);
      }
    }
    if (initDataBox && graphLine.GetDataSampleCount() == 1) {
      newOriginalDataBox = graphLine.DataBox;
      initDataBox = false;
    }
    // Same margin-band growth and label-interval flooring as the polling path.
    if (!useSmartYAxisLabels && autoAdjustsYAxisRange) {
      if (y < axisMin.y + yAxisMarginMin) {
        newAxisMin.y = y - yAxisMarginMin;
        int temp = (int)Math.Floor(newAxisMin.y / axisLabelInterval.y);
        newAxisMin.y = temp * axisLabelInterval.y;
        adjustYAxisRange = true;
      }
      if (y > axisMax.y - yAxisMarginMax) {
        newAxisMax.y = y + yAxisMarginMax;
        adjustYAxisRange = true;
      }
    }
    bool yAxisUnionChanged = !Mathf.Approximately(newOriginalDataBox.y, originalDataBox.y) || !Mathf.Approximately(newOriginalDataBox.height, originalDataBox.height);
    OriginalDataBox = newOriginalDataBox;
    if (useSmartYAxisLabels && yAxisUnionChanged) {
      OnAutoAdjustsYAxisRangeChange();
    }
    else if (!useSmartYAxisLabels && adjustYAxisRange) {
      AdjustYAxisMarginMin(true, yAxisMarginMinIsPercent ? yAxisMarginMinPercent : yAxisMarginMin, OriginalDataBox.height);
      AdjustYAxisMarginMax(true, yAxisMarginMaxIsPercent ? yAxisMarginMaxPercent : yAxisMarginMax, OriginalDataBox.height);
      AxisMin = newAxisMin;
      AxisMax = newAxisMax;
    }
  }

  /// <summary>
  /// Callback for pushed measurements; only acts while recording and for lines this graph owns.
  /// Seeing one hides the no-data message even while paused.
  /// </summary>
  protected void OnUrgentMeasurement(ref Measurement measurement) {
    CustomGraphLine graphLine = null;
    if (recording && graphLinesDictionary.TryGetValue(measurement.id, out graphLine)) {
      isNoDataMessageVisible = false;
      if (!paused) {
        UpdateGraphLine(graphLine, ref measurement);
      }
      // currentTime only moves forward, to the newest relative timestamp seen; lastAutoAddTime
      // follows it except while paused.
      if (currentTime < measurement.TimeStamp - totalPauseDuration - graphLine.XAxisOffset) {
        currentTime = measurement.TimeStamp - totalPauseDuration - graphLine.XAxisOffset;
      }
      if (!paused) {
        lastAutoAddTime = currentTime;
      }
    }
  }

  /// <summary>
  /// A successful run clears the pause total and, in urgent mode with a live connection, subscribes
  /// every line.
  /// </summary>
  public override bool Run() {
    bool result = base.Run();

    if (result) {
      totalPauseDuration = 0f;
      if (useUrgentMeasurement && SVClient.instance != null && SVClient.instance.IsConnected()) {
        for (int i = 0; i < graphLines.Count; i++) {
          SVClient.instance.SubscribeToUrgentMeasurement(graphLines[i].MeasurementID, OnUrgentMeasurement);
        }
      }
    }

    return result;
  }

  /// <summary>
  /// True once any measurement for these lines has been seen since the last ResetAll, while
  /// recording.
  /// </summary>
  public bool IsReceivingData {
    get {
      return (recording && !isNoDataMessageVisible);
    }
    private set {
    }
  }
}
