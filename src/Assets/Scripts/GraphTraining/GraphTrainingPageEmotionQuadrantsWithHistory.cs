/*
 * Shows an emotion page that pairs one history line graph carrying fourteen lines (IDs EMO_0 to
 * EMO_13) with a quadrant graph. The line graph takes the left half of the content area and the
 * quadrant graph the right half. Each PassUpdate first updates the quadrant graph. When its most
 * active index changes to a non-negative value, the area name is added as a comment to the line
 * graphs and sent to the SVClient session. It then copies the y component of the first fourteen
 * entries of the emotion strengths spectral array into the matching EMO measurements and pushes
 * each one to its graph line. Start, Stop, Pause and Resume call the base class first and only
 * touch the graphs when the base call returns true.
 */
using UnityEngine;
using System.Collections.Generic;

//======================================================================
/// <summary>
/// Graph training page that displays the emotion biofeedback.
/// </summary>
public class GraphTrainingPageEmotionQuadrantsWithHistory : GraphTrainingPageBase
{    
    static protected readonly float absSCLGraphPercentWidth = 0.92f;
    /// <summary>
    /// Multiplied by the content height in LayoutPage to give graphSpacing, which is used as a
    /// horizontal inset; a 500 px tall content area gives 10 px on each side.
    /// </summary>
    static protected readonly float graphSpacingPercent = 0.02f;
    /// <summary>
    /// The interval between graphing updates.
    /// </summary>
    static protected readonly float updateInterval = 0.033f;
    /// <summary>
    /// The percentage of the page height at which to position the graph visibility toggle buttons.
    /// </summary>
    static protected readonly float toggleVisibilityButtonPercentHeight = 0.04f;


    //======================================================================
    /// <summary>
    /// Line graphs
    /// </summary>
    protected AdvancedLineGraph[] lineGraphs;
    /// <summary>
    /// The timer for deciding when to update the graph.
    /// </summary>
    protected float updateTimer;
    /// <summary>
    /// The spacing between the graphs.
    /// </summary>
    protected float graphSpacing;

    /// <summary>
    /// Right-hand quadrant display; PassUpdate reads its quadrantIndexMostActive before and after
    /// each update to detect a change of area.
    /// </summary>
    protected QuadrantGraphEmotion quadrantGraph;
    /// <summary>
    /// Number of line graph objects
    /// </summary>
    protected int numLineGraphs = 1;
    /// <summary>
    /// Stores the graph.
    /// </summary>
    protected Rect tableRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Stores the bounds of the layout.
    /// </summary>
    protected Rect bounds = new Rect(0, 0, 0, 0);

    //======================================================================
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphTrainingPageEmotionQuadrantsWithHistory"/> class.
    /// </summary>
    public GraphTrainingPageEmotionQuadrantsWithHistory()
    {
        // Field initializers run before the constructor body, so numLineGraphs is already 1 here.
        // Every line below is added to lineGraphs[0], so the count must stay at least 1.
        lineGraphs = new AdvancedLineGraph[numLineGraphs];
        
        // Fourteen lines, one per EMO ID; PassUpdate registers and fills the same fourteen IDs
        // from spectral indices 0 to 13, so all three must stay in step.
        int lineGraphLineNum = 14; //amount of line for emotion chart.
        GraphLineBase[] lineGraphLines = new GraphLineBase[lineGraphLineNum];

        for (int l=0; l < numLineGraphs; l++) {
           
            // Each graph gets its own GameObject, parented under the scene object at this path,
            // which must already exist when the page is constructed or the next line cannot take
            // its transform.
            GameObject goAdvancedLineGraph = new GameObject("Advanced Line Graph " + l);
            GameObject guiLine = GameObject.Find("/GUI Layout/Line Graphs");
            goAdvancedLineGraph.transform.parent = guiLine.transform;

            // The CameraDepth setter later looks up a Camera component on lineGraphs[l].gameObject
            // and skips the graph if none is found.
            GraphTrainingPageBase.CreateCameraForTheGraph(goAdvancedLineGraph);

            // The component is added by its type name and then fetched back by the same name and
            // cast, so the string must match the AdvancedLineGraph class name.
            goAdvancedLineGraph.AddComponent("AdvancedLineGraph");
            lineGraphs[l] = (AdvancedLineGraph)goAdvancedLineGraph.GetComponent("AdvancedLineGraph");
        }

        
        // create the line for the first line graph
        lineGraphLines[0] = LineGraphTraining.CreateLine("EMO_0"); /// PLEASANT
        // Each line is created with an ID that matches a measurement key, given its own colour and
        // an empty label, and tinted with the graph's disabled colour. The ID is the link
        // PassUpdate relies on when it hands a Measurement to UpdateGraphLineManually.
        lineGraphLines[0].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.267f, 0.82f, 1f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[0]);

        lineGraphLines[1] = LineGraphTraining.CreateLine("EMO_1"); /// ALERT
        lineGraphLines[1].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.698f, 0.267f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[1]);

        lineGraphLines[2] = LineGraphTraining.CreateLine("EMO_2"); /// ELATED
        lineGraphLines[2].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.973f, 0.267f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[2]);

        lineGraphLines[3] = LineGraphTraining.CreateLine("EMO_3"); /// CALM
        lineGraphLines[3].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.176f, 0.467f, 0.769f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[3]);

        lineGraphLines[4] = LineGraphTraining.CreateLine("EMO_4"); /// PEACEFUL
        lineGraphLines[4].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.016f, 0.745f, 0.624f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[4]);

        lineGraphLines[5] = LineGraphTraining.CreateLine("EMO_5"); // RELAXED
        lineGraphLines[5].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.016f, 0.196f, 0.776f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[5]);

        lineGraphLines[6] = LineGraphTraining.CreateLine("EMO_6"); /// ANXIOUS
        lineGraphLines[6].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.212f, 0f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[6]);


        lineGraphLines[7] = LineGraphTraining.CreateLine("EMO_7"); /// SCARED
        lineGraphLines[7].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.502f, 0f, 0f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[7]);

        lineGraphLines[8] = LineGraphTraining.CreateLine("EMO_8"); /// ANGRY
        lineGraphLines[8].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0f, 0f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[8]);

        lineGraphLines[9] = LineGraphTraining.CreateLine("EMO_9"); /// UNHAPPY
        lineGraphLines[9].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.439f, 0.247f, 0.247f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[9]);

        lineGraphLines[10] = LineGraphTraining.CreateLine("EMO_10"); /// VERY_EXCITED
        lineGraphLines[10].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0f, 0.565f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[10]);

        lineGraphLines[11] = LineGraphTraining.CreateLine("EMO_11"); /// HAPPY
        lineGraphLines[11].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0f, 1f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[11]);

        lineGraphLines[12] = LineGraphTraining.CreateLine("EMO_12"); /// DEEPLY_RELAXED
        lineGraphLines[12].SetProperties(GraphLineBase.LineConfig.Default, new Color(0f, 0.078f, 0.235f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[12]);

        lineGraphLines[13] = LineGraphTraining.CreateLine("EMO_13"); /// UNCOMFORTABLE
        lineGraphLines[13].SetProperties(GraphLineBase.LineConfig.Default, new Color(0.463f, 0.255f, 0.031f, 1f), string.Empty, true, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lineGraphLines[13]);    
        // Set on the graph only after all fourteen lines have been added.
        lineGraphs[0].UseUrgentMeasurement = false;

        for (int l=0; l < numLineGraphs; l++)
        {
            // Both callbacks point at handlers that are empty in this class, so graph and line
            // events currently have no effect on the page.
            lineGraphs[l].EventCallback = new AdvancedLineGraph.AdvancedGraphEventDelegate(this.OnAdvancedGraphEvent);
            lineGraphs[l].GraphLineEventHandler = new LineGraphTraining.GraphLineEventDelegate(this.OnGraphLineEvent);
        }

        // Created last and not sized until LayoutPage passes it the right half of the content
        // area.
        quadrantGraph = new QuadrantGraphEmotion();
    }

    //======================================================================
    /// <summary>
    /// Creates the layout in the content area.
    /// </summary>
    protected override void LayoutPage()
    {
        // Example: contentRect of x=0, width 1000, height 500 gives graphSpacing 10, so bounds
        // becomes x=10, width 980. Only the horizontal edges are inset; the height stays at 500.
        bounds = contentRect;
        graphSpacing = graphSpacingPercent * bounds.height;
        bounds.x += graphSpacing;
        bounds.width -= 2 * graphSpacing;

        //
        // split the range evenly between the 2 graphs
        float availableHeight = bounds.height;
        float availableWidth = bounds.width;


        // Layout the left line graph
        Rect graphRect = bounds;
        // Halving gives each graph 490 px in the example, with the line graph taking the left
        // half.
        graphRect.width /= 2f;
        lineGraphs[0].Layout(graphRect);
        // A zero height is passed for the graph's autorange toggle button.
        lineGraphs[0].ToggleAutorangeButtonPercentHeight = 0.0f;


        // Moves the rect to the right half (x = 10 + 490 = 500 in the example). The quadrant graph
        // receives it through Calc.RectToGUI, while the line graph got its rect unconverted.
        graphRect.x += graphRect.width;
        quadrantGraph.Layout(Calc.RectToGUI(graphRect));
    }

    

    //======================================================================
    /// <summary>
    /// Draw GUI
    /// </summary>
    protected override void PassOnGUIPage()
    {
        // Only the quadrant graph is drawn from this page's GUI pass.
        quadrantGraph.PassOnGUI();
    }
    
    public override void PassUpdate() 
    {
        updateTimer += Time.deltaTime;

        // The index is captured before PassUpdate so the comparison below can see whether this
        // frame's update changed it.
        int lastQuadrantID = quadrantGraph.quadrantIndexMostActive;

        quadrantGraph.PassUpdate();
       
        // Comments are only emitted on a change to a non-negative index. Example: 2 to 2 adds
        // nothing; 2 to 3 adds the name for 3; 3 to -1 adds nothing; -1 to 3 adds the name for 3
        // again.
        if (quadrantGraph.quadrantIndexMostActive != lastQuadrantID && quadrantGraph.quadrantIndexMostActive >= 0) {
            string areaName = quadrantGraph.GetAreaName(quadrantGraph.quadrantIndexMostActive);
            // The same text goes to every line graph through AddComment and to the SVClient
            // session, so the history and the session record show the same area change.
            AddComment(areaName);

            SVClient.instance.SVSessionComment(areaName);
        }

        // adjacent measurement array (for each line )...
        Dictionary<string, Measurement> measurements = SVClient.instance.GetMeasurements();
        // Only EMO_0 is checked, and all fourteen measurements are added together in this block,
        // so the presence of EMO_0 stands for the whole set. An ID added elsewhere as EMO_0 alone
        // would stop the other thirteen from being registered.
        if (!measurements.ContainsKey("EMO_0")) { 
            Measurement myMeasurement = null;

            // Every measurement is registered with the unit "percent" and the short unit "%", and
            // its ID matches the line created in the constructor.
            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_0");
            myMeasurement.SetName("Pleasant");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_1");
            myMeasurement.SetName("Alert");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_2");
            myMeasurement.SetName("Elated");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_3");
            myMeasurement.SetName("Calm");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_4");
            myMeasurement.SetName("Peaceful");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_5");
            myMeasurement.SetName("Relaxed");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_6");
            myMeasurement.SetName("Anxious");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_7");
            myMeasurement.SetName("Scared");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_8");
            myMeasurement.SetName("Angry");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_9");
            myMeasurement.SetName("Unhappy");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_10");
            myMeasurement.SetName("Very Excited");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_11");
            myMeasurement.SetName("Happy");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_12");
            myMeasurement.SetName("Deeply Relaxed");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);

            myMeasurement = new Measurement();
            myMeasurement.SetID("EMO_13");
            myMeasurement.SetName("Uncomfortable");
            myMeasurement.SetUnit("percent");
            myMeasurement.SetShortUnit("%");
            SVClient.instance.AddMeasurement(myMeasurement);
        }

        // The spectral list must hold at least fourteen entries that cast to Vector2. For each
        // index i, only the y component is used, as the value of EMO_i. Example: spectral[3] =
        // (0.0, 42.0) sets EMO_3 to 42.0.
        if (measurements.ContainsKey (Measurement.ID_EMOTIONSTRENGTHSARRAY)) { 
            Vector2 forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[0];
            SVClient.instance.SetMeasurementValue ("EMO_0", forLoop.y);    

            // The value is written through SVClient first, then the entry is read from the
            // dictionary fetched at the top of this method and passed by ref to the graph line
            // with the same ID. Indexing the dictionary throws KeyNotFoundException if that ID is
            // missing from it.
            Measurement graphLine = measurements["EMO_0"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);
            
            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[1];
            SVClient.instance.SetMeasurementValue ("EMO_1", forLoop.y);

            graphLine = measurements["EMO_1"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);


            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[2];
            SVClient.instance.SetMeasurementValue ("EMO_2", forLoop.y);

            graphLine = measurements["EMO_2"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[3];
            SVClient.instance.SetMeasurementValue ("EMO_3", forLoop.y);

            graphLine = measurements["EMO_3"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);


            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[4];
            SVClient.instance.SetMeasurementValue ("EMO_4", forLoop.y);

            graphLine = measurements["EMO_4"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[5];
            SVClient.instance.SetMeasurementValue ("EMO_5", forLoop.y);

            graphLine = measurements["EMO_5"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[6];
            SVClient.instance.SetMeasurementValue ("EMO_6", forLoop.y);

            graphLine = measurements["EMO_6"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);


            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[7];
            SVClient.instance.SetMeasurementValue ("EMO_7", forLoop.y);

            graphLine = measurements["EMO_7"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);
           
            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[8];
            SVClient.instance.SetMeasurementValue ("EMO_8", forLoop.y);

            graphLine = measurements["EMO_8"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);


            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[9];
            SVClient.instance.SetMeasurementValue ("EMO_9", forLoop.y);

            graphLine = measurements["EMO_9"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[10];
            SVClient.instance.SetMeasurementValue ("EMO_10", forLoop.y);

            graphLine = measurements["EMO_10"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[11];
            SVClient.instance.SetMeasurementValue ("EMO_11", forLoop.y);

            graphLine = measurements["EMO_11"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[12];
            SVClient.instance.SetMeasurementValue ("EMO_12", forLoop.y);

            graphLine = measurements["EMO_12"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);

            forLoop = (Vector2)measurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[13];
            SVClient.instance.SetMeasurementValue ("EMO_13", forLoop.y);

            graphLine = measurements["EMO_13"];
            lineGraphs[0].UpdateGraphLineManually(ref graphLine);
        }
    }


    //======================================================================
    /// <summary>
    /// Starts this instance.
    /// </summary>
    public override bool Start()
    {
        // The graphs are only started if the base Start succeeds, and that result is returned
        // unchanged.
        bool result = base.Start();
        
        if (result)
        {
            // run the graphs
            for (int l=0; l < numLineGraphs; l++) {
                lineGraphs[l].Run();
            }
            // The quadrant graph is started after the line graphs.
            quadrantGraph.Start();

            // Auto-calibration is turned off and SCL recalibration is requested only when a client
            // exists and reports a connection; without one, Start still returns the base result.
            bool isConnected = (SVClient.instance != null) && SVClient.instance.IsConnected();

            if (isConnected) {
                SVClient.instance.SVSetAutoCalibrate (false);
                SVClient.instance.SVSCLRecalibrate ();
            }
        }
        
        return result;
    }
    
    //======================================================================
    /// <summary>
    /// Stops this instance.
    /// </summary>
    public override bool Stop() 
    {
        // After a successful base Stop, each line graph's data is cleared and its Y-axis selection
        // and baseline are hidden before the quadrant graph is stopped.
        bool result = base.Stop();
        
        if (result)
        {
            for (int l=0; l < numLineGraphs; l++) {
                lineGraphs[l].ResetAll();
                lineGraphs[l].YAxisSelectionVisible = false;
                lineGraphs[l].BaseLineVisible = false;
            }
            quadrantGraph.Stop();
        }

        return result;
    }
    
    //======================================================================
    /// <summary>
    /// Resets this instance.
    /// </summary>
    public override void Reset()
    {
        // Reset is a Stop followed by a Start, and Start runs only if Stop returned true. The
        // result of Start is discarded.
        if (Stop()) {
            Start();
        }
    }
    
    //======================================================================
    /// <summary>
    /// Pause the training
    /// </summary>
    public override bool Pause()
    {
        // Pausing is forwarded to the graphs only when the base Pause reports success.
        bool result = base.Pause();
        
        if (result)
        {
            for (int l=0; l < numLineGraphs; l++) {
                lineGraphs[l].Pause();
            }
            quadrantGraph.Pause();
        }
        
        return result;
    }
    
    //======================================================================
    /// <summary>
    /// Resume the training
    /// </summary>
    public override bool Resume()
    {
        // Mirrors Pause: the graphs resume only when the base Resume reports success.
        bool result = base.Resume();
        
        if (result)
        {
            for (int l=0; l < numLineGraphs; l++) {
                lineGraphs[l].Resume();
            }
            quadrantGraph.Resume();
        }
        
        return result;
    }
    
    //======================================================================
    /// <summary>
    /// Adds the comment.
    /// </summary>
    public override void AddComment(string commentText)
    {
        // The comment is added to every line graph with -1.0f as the second argument; how that
        // value is treated is decided inside AdvancedLineGraph.
        for (int l=0; l < numLineGraphs; l++) {
            lineGraphs[l].AddComment (commentText, -1.0f);
        }
    }

    //======================================================================
    /// <summary>
    /// Called in OnPostRender to allow drawing directly to the screen.
    /// </summary>
    public override void PassOnPostRenderPage()
    {
    }

    //======================================================================
    /// <summary>
    /// Destroy the all graph objects
    /// </summary>
    public override void Destroy()
    {
        for (int l=0; l < numLineGraphs; l++) {
            // Only the line graph GameObjects are destroyed. The quadrant graph receives no call
            // here.
            Object.Destroy(lineGraphs[l].gameObject);
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// Handles the advanced graph event.
    /// </summary>
    /// <param name='sender'>
    /// Sender.
    /// </param>
    /// <param name='type'>
    /// Type.
    /// </param>
    protected void OnAdvancedGraphEvent(AdvancedLineGraph sender, AdvancedLineGraph.GraphEventType type)
    {
    }
    
    //------------------------------------------------------------------
    /// <summary>
    /// Handles the graph line event.
    /// </summary>
    /// <param name='sender'>
    /// Sender.
    /// </param>
    /// <param name='args'>
    /// Arguments.
    /// </param>
    protected void OnGraphLineEvent(LineGraphTraining sender, LineGraphTraining.GraphLineEventArgs args)
    {
    }

    //------------------------------------------------------------------

    private float GetMeasurementValue (string measurementID)
    {
        // Returns 0 when there is no client, when the client is not connected, or when the ID is
        // not in the measurements, so callers cannot tell a missing value from a real zero.
        float result = 0.0f;

        bool isConnected = (SVClient.instance != null) && SVClient.instance.IsConnected();

        if (isConnected) {
            Dictionary<string, Measurement> measurements = SVClient.instance.GetMeasurements();
            // adjacent measurement (for each line )...
            Measurement myMeasurement = null;

            // TryGetValue is used so that an unknown ID falls back to the default of 0 instead of
            // throwing.
            if (measurements.TryGetValue (measurementID, out myMeasurement)) {
                result = myMeasurement.val;

            }
        }

        return result;
    }

    
    /// <summary>
    /// Gets the distance between the right edge of the graph and the right edge of the content area.
    /// </summary>
    /// <value>
    /// The distance between the right edge of the graph and the right edge of the content area.
    /// </value>
    public override float RightPadding
    {
        get
        {
            // Measures from the content's right edge to the line graph's right edge. Example:
            // content x=0, width 1000 and a GraphRect of x=10, width 490 gives 1000 - 500 = 500,
            // so the padding includes the half used by the quadrant graph.
            return contentRect.x + contentRect.width - (lineGraphs[0].GraphRect.x + lineGraphs[0].GraphRect.width);
        }
    }

    /// <summary>
    /// Sets a value indicating whether this <see cref="GraphTrainingPageEmotionQuadrantsWithHistory"/> is enabled.
    /// </summary>
    /// <value>
    /// If set to <c>true</c> enabled.
    /// </value>
    public override bool Enabled
    {
        set
        {
            // Compares against the current Enabled value before base.Enabled is assigned, so
            // GUIEnabled is pushed to the graphs only on a real change; the base value is assigned
            // either way.
            if (Enabled != value) 
            {
                for (int l=0; l < numLineGraphs; l++) {
                    lineGraphs[l].GUIEnabled = value;
                }
            }
            
            base.Enabled = value;
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// Gets the camera depth for the graph to render.
    /// </summary>
    /// <value>
    /// The camera depth.
    /// </value>
    public override float CameraDepth
    {
        get
        {
            return base.CameraDepth;
        }
        set
        {
            // After the base setter runs, the inherited cameraDepth field is copied to each
            // graph's Camera. The camera is looked up by type name, and graphs without one are
            // skipped.
            base.CameraDepth = value;
            
            for (int l=0; l < numLineGraphs; l++) {
                Camera camera = (Camera) lineGraphs[l].gameObject.GetComponent("Camera");

                if (camera != null) {
                    camera.depth = cameraDepth;
                }
            }
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// Gets and sets the depth for GUI graphs &amp; buttons.
    /// </summary>
    public override int GUIDepth
    {
        get
        {
            return base.GUIDepth;
        }
        set
        {
            // After the base setter runs, the inherited guiDepth field is copied to every line
            // graph so their GUI elements share the page's depth.
            base.GUIDepth = value;

            for (int l=0; l < numLineGraphs; l++) {
                lineGraphs[l].GUIDepth = guiDepth;
            }
        }
    }
}
