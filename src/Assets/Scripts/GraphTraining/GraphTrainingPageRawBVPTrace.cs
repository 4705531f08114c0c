/*
 * Shows two stacked graphs on one training page: an absolute heart rate graph and a raw blood
 * volume pulse trace drawn from the "WDBVP" line. The constructor builds both graph objects under
 * the line-graphs GUI node, and LayoutPage splits the padded content area between them. Start,
 * Stop, Pause and Resume call the base class first and only touch the graphs when it returns true,
 * while pause lengths are summed. Heartbeats from SVClient are turned into BPM comments on the
 * trace, and Destroy removes the handler the constructor added.
 */
using UnityEngine;

public class GraphTrainingPageRawBVPTrace : GraphTrainingPageBase
{
    protected HeartRateGraph      absHRGraph;
    protected AdvancedLineGraph   rawBVPTraceGraph;

    protected float updateTimer;
    protected float recordingStartTime;

    protected float pauseTimeStamp;
    protected float totalPauseDuration;

    public GraphTrainingPageRawBVPTrace()
        : base("HRV")
    {
        // The handler is attached only if the client instance exists at construction time; Destroy
        // detaches it under the same check.
        if (SVClient.instance != null) SVClient.instance.HeartBeatEventHandler += OnHeartBeat;

        GameObject mainGO;
        GameObject graphsParentGO = GameObject.Find("/GUI Layout/Line Graphs");

        mainGO                 = new GameObject ("Main HR Line Graph");
        mainGO.transform.parent = graphsParentGO.transform;

        // I really just need the camera for the line graph to render to the GUI camera's target texture
        // -- no need for the graph's mesh object to confuse matters

        CreateCameraForTheGraph (mainGO);

        // add the line graph component

        mainGO.AddComponent ("HeartRateGraph");
        absHRGraph = (HeartRateGraph) mainGO.GetComponent("HeartRateGraph");
        // Starting window is 0 to 120 on x and 50 to 90 on y; auto-adjust (set below) lets the y
        // range move, and a new page resets it.
        absHRGraph.AxisMin = new Vector2(0f, 50f); 
        absHRGraph.AxisMax = new Vector2(120f, 90f); 
        absHRGraph.LabelText = "Heart Rate";
        absHRGraph.DrawBorder = true;
        absHRGraph.AxisLabelInterval = new Vector2(15, 10);
        absHRGraph.AxisLabelPrecision = new Vector2(2, 0);
        absHRGraph.ShowYAxisLabelsOnTheRight = true;
        absHRGraph.AutoAdjustsYAxisRange = true;
        absHRGraph.CommentsMinimalInterval = 1f;
        absHRGraph.CommentsMinimalIntervalIsAbsolute = false;
        absHRGraph.CommentLineColor = new Color (0.905f, 0.807f, 0.286f, 1f);
        absHRGraph.NewPageResetsYAxisRange = true;

        // raw BVP trace graph

        mainGO = new GameObject ("Raw BVP Trace Line Graph");
        // The parent is looked up again; it is the same path as for the heart rate graph.
        graphsParentGO = GameObject.Find ("/GUI Layout/Line Graphs");
        mainGO.transform.parent = graphsParentGO.transform;

        // I really just need the camera for the line graph to render to the GUI camera's target texture
        // -- no need for the graph's mesh object to confuse matters

        CreateCameraForTheGraph(mainGO);

        // add the line graph component

        mainGO.AddComponent("AdvancedLineGraph");
        rawBVPTraceGraph = (AdvancedLineGraph) mainGO.GetComponent("AdvancedLineGraph");

        // add the line

        GraphLineBase line = LineGraphTraining.CreateLine ("WDBVP", "Raw Pulse Data Not Available With This Sensor");
        line.PreRangedY        = false;
        line.LineWidth         = 3; // pixels
        line.LineRenderMode    = GraphLineBase.RenderMode.GL;
        line.DisabledLineTintColor = rawBVPTraceGraph.DisabledGUITintColor;
        rawBVPTraceGraph.AddLine (line);

        // The starting y range is only one unit wide, so the visible scale comes from the y
        // auto-adjust turned on further down.
        rawBVPTraceGraph.AxisMin = new Vector2(0f, 999f); 
        rawBVPTraceGraph.AxisMax = new Vector2(40f, 1000f); 
        rawBVPTraceGraph.LabelText = "Blood Volume Pulse";
        rawBVPTraceGraph.DrawBorder = true;
        rawBVPTraceGraph.AxisLabelInterval = new Vector2(5, 10);
        rawBVPTraceGraph.AxisLabelPrecision = new Vector2(2, 0);
        rawBVPTraceGraph.ShowYAxisLabelsOnTheRight = true;
        rawBVPTraceGraph.AutoAdjustsYAxisRange = true;
        rawBVPTraceGraph.AutoAddsPauseMarkers = false;
        rawBVPTraceGraph.CommentLineColor = new Color (0.905f, 0.807f, 0.286f, 1f);

        // The trace refreshes every 0.01 s, much more often than the page's own 0.033 s interval.
        rawBVPTraceGraph.UpdateInterval = 0.01f;
        rawBVPTraceGraph.UseUrgentMeasurement = true;

        rawBVPTraceGraph.AxisMaxLabelPixelInterval = new Vector2 (120f, 120f);
        rawBVPTraceGraph.AxisMinLabelPixelInterval = new Vector2 (120f, 60f);
    }

    static private readonly float graphSpacingPercent = 0.02f; // 2%
    static private readonly float updateInterval = 0.033f;

    protected override void LayoutPage()
    {
        // make the content rect smaller for a little padding around the graphs

        float padding = graphSpacingPercent * contentRect.height;

        // Example: a content height of 500 gives 10 of padding, so the rect shrinks by 20 in each
        // dimension, to a height of 480.
        contentRect.x += padding;
        contentRect.y += padding;
        contentRect.width -= 2f * padding;
        contentRect.height -= 2f * padding;

        // abs HR graph

        Rect subRect = new Rect(contentRect);
        // Continuing the example, each graph gets (480 - 10) / 2 = 235, and the second starts 245
        // below the first, leaving one padding gap between them.
        subRect.height = (contentRect.height - padding) / 2f;
        absHRGraph.Layout (subRect);

        // raw BVP trace graph

        subRect.y += subRect.height + padding;
        rawBVPTraceGraph.Layout (subRect);
    }

    protected override void PassOnGUIPage()
    {
    }

    public override bool Start()
    {
        bool res = base.Start();

        // starts the training session

        if (res)
        {
            // Recording start and the pause total are reset here, so a restart through Reset
            // begins with a fresh pause count.
            recordingStartTime = Time.timeSinceLevelLoad;
            totalPauseDuration = 0f;

            absHRGraph.Run();
            rawBVPTraceGraph.Run();
        }

        return res;
    }	

    public override bool Stop()
    {
        bool res = base.Stop();

        if (res)
        {
            // ResetAll clears both graphs when the session stops, which is what makes Reset empty
            // them.
            absHRGraph.ResetAll();
            rawBVPTraceGraph.ResetAll();
        }

        return res;
    }

    public override void Reset()
    {
        // resets the session data (includes clearing graphs)

        if (Stop()) Start();
    }

    public override bool Pause()
    {
        bool res = base.Pause();

        if (res)
        {
            pauseTimeStamp = Time.timeSinceLevelLoad;

            absHRGraph.Pause();
            rawBVPTraceGraph.Pause();
        }

        return res;
    }

    public override bool Resume()
    {
        bool res = base.Resume();

        if (res)
        {
            // Example: paused at 30 s and resumed at 42 s adds 12 s to the total.
            totalPauseDuration += Time.timeSinceLevelLoad - pauseTimeStamp;

            absHRGraph.Resume();
            rawBVPTraceGraph.Resume();
        }

        return res;
    }

    public override void AddComment(string commentText)
    {
        // User comments go only to the heart rate graph; the trace gets the automatic BPM comments
        // instead.
        absHRGraph.AddComment(commentText, -1f);
    }

    public override void PassOnPostRenderPage()
    {
    }

    public override void Destroy()
    {
        base.Destroy();

        GameObject.Destroy(absHRGraph.gameObject);
        GameObject.Destroy(rawBVPTraceGraph.gameObject);

        if (SVClient.instance != null) SVClient.instance.HeartBeatEventHandler -= OnHeartBeat;
    }

    public override bool Enabled
    {
        set
        {
            // Graph GUI state is pushed only on a real change, but the base value is always
            // assigned.
            if (base.Enabled != value)
            {
                absHRGraph.GUIEnabled  = value;
                rawBVPTraceGraph.GUIEnabled = value;
            }

            base.Enabled = value;
        }
    }

    protected void OnHeartBeat(float interBeatInterval, float timeStamp)
    {
        // No comment is added while stopped, paused, or when the trace has no incoming data.
        if (isRunning && !isPaused && rawBVPTraceGraph.IsReceivingData)
        {
            // Example: an inter-beat interval of 0.8 gives 60 / 0.8 = 75 BPM, placed at the beat's
            // timestamp.
            int bpm = Mathf.RoundToInt (60f / interBeatInterval);
            rawBVPTraceGraph.AddComment(bpm.ToString(), timeStamp);
        }
    }
}
