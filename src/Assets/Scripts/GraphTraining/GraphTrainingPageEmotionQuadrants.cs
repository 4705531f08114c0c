/*
 * Shows a page with two ranged line graphs stacked in a narrow left column and an emotion quadrant
 * graph filling the space to their right. The constructor builds each line graph on its own
 * GameObject under "/GUI Layout/Line Graphs", gives it one line and a range, and routes its events
 * to this page. LayoutPage divides the content area into a three-column, two-row grid, puts the
 * line graphs in the first column and gives the quadrant graph the remaining width. Start, Stop,
 * Pause and Resume call the base first and forward to the graphs only when the base returns true,
 * while the depth and enabled setters push the page's state down to each line graph.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphTrainingPageEmotionQuadrants : GraphTrainingPageBase 
{
  /// <summary>
  /// Index 0 holds the WDSCL graph and index 1 the WDHRS graph; every loop in the class walks up to
  /// numLineGraphs, so the array length and that count must stay equal.
  /// </summary>
  protected AdvancedLineGraph[] lineGraphs;
  protected int numLineGraphs = 2;

  protected static readonly float absSCLGraphPercentWidth = 0.92f;

  protected static readonly float graphSpacingPercent = 0.02f;

  protected static readonly float updateInterval = 33E-3f;
  
  protected static readonly float toggleVisibilityButtonPercentHeight = 0.04f;

  protected float updateTimer;

  /// <summary>
  /// LayoutPage sets this to graphSpacingPercent of the content height and uses it as a horizontal
  /// inset on both sides, e.g. a 600 pixel tall area gives 12 pixels.
  /// </summary>
  protected float graphSpacing;

  protected QuadrantGraphEmotion quadrantGraph;

  protected Rect tableRect = new Rect(0f, 0f, 0f, 0f);
  protected Rect bounds = new Rect(0f, 0f, 0f, 0f);

  public GraphTrainingPageEmotionQuadrants() : base()
  {
    lineGraphs = new AdvancedLineGraph[numLineGraphs];

    {
      GameObject go;

      // WD SCL lineGraph
      go = new GameObject("Advanced Line Graph " + 0);
      // GameObject.Find must locate this path when the page is constructed; if it returns null,
      // reading .transform throws and the constructor fails.
      go.transform.parent = GameObject.Find("/GUI Layout/Line Graphs").transform;
      CreateCameraForTheGraph(go);
      // The component is added and then looked up by its string name, so this name must match the
      // AdvancedLineGraph type exactly.
      go.AddComponent("AdvancedLineGraph");
      lineGraphs[0] = (AdvancedLineGraph)go.GetComponent("AdvancedLineGraph");


      // WD HR lineGraph
      go = new GameObject("Advanced Line Graph " + 1);
      go.transform.parent = GameObject.Find("/GUI Layout/Line Graphs").transform;
      CreateCameraForTheGraph(go);
      go.AddComponent("AdvancedLineGraph");
      lineGraphs[1] = (AdvancedLineGraph)go.GetComponent("AdvancedLineGraph");
    }

    int g = 0;
    GraphLineBase[] lines = new GraphLineBase[2];
    {
      // Each line is created from a measurement ID string and added to its own graph: WDSCL goes
      // to graph 0 and WDHRS goes to graph 1.
      lines[g] = LineGraphTraining.CreateLine("WDSCL");
      lines[g].SetProperties(
        GraphLineBase.LineConfig.Default,
        new Color(1f, 0.5f, 0.0f, 1f),
        string.Empty,
        false,
        lineGraphs[0].DisabledGUITintColor
      );

      lineGraphs[0].AddLine(lines[g]);

      g++;
      lines[g] = LineGraphTraining.CreateLine("WDHRS");
      lines[g].SetProperties(
        GraphLineBase.LineConfig.Default,
        new Color(1f, 0.5f, 0.0f, 1f),
        string.Empty,
        false,
        lineGraphs[0].DisabledGUITintColor
      );

      lineGraphs[1].AddLine(lines[g]);
    }

    // Both graphs use the Ranged config, and the measurement ID passed here matches the line added
    // to that graph above.
    lineGraphs[0].SetProperties(
      AdvancedLineGraph.GraphConfig.Ranged,
       "WDSCL", "SCL",
       2f, 4f, 1f, true
    );
    lineGraphs[1].SetProperties(
      AdvancedLineGraph.GraphConfig.Ranged,
       "WDHRS", "HR",
       60f, 90f, 10f, true
    );

    // Both graphs report to this page's two handlers, so any reaction to graph or line events
    // belongs in OnAdvancedGraphEvent and OnGraphLineEvent.
    for (int i = 0; i < numLineGraphs; i++)
    {
      lineGraphs[i].EventCallback = new AdvancedLineGraph.AdvancedGraphEventDelegate(OnAdvancedGraphEvent);
      lineGraphs[i].GraphLineEventHandler = new LineGraphTraining.GraphLineEventDelegate(OnGraphLineEvent);
    }

    quadrantGraph = new QuadrantGraphEmotion();
  }

  protected override void LayoutPage()
  {
    bounds = contentRect;

    graphSpacing = graphSpacingPercent * bounds.height;

    // Only the horizontal extent is inset; y and height keep the full content area.
    bounds.x += graphSpacing;
    bounds.width -= graphSpacing * 2f;

    float kh = bounds.height;
    float kw = bounds.width;

    Rect graphRect2 = bounds;
    {
      int graphGridCols = 3;
      int graphGridRows = 2;

      // Each grid cell is a third of the width and half the height, e.g. a 976 by 600 bounds gives
      // 325.33 by 300 cells.
      graphRect2.width /= (float)graphGridCols;
      graphRect2.height /= (float)graphGridRows;
      
      float y = graphRect2.y + graphRect2.height*(graphGridRows - 1);//bottom row of the grid
      
      int graphIndex = 0;
      graphRect2.y = y;
      // Starting from the bottom-row cell, y drops by one cell height per graph, so in the example
      // graph 0 sits at y = 300 and graph 1 at y = 0; the break also stops at numLineGraphs.
      for(int i = 0; i < graphGridRows; i++)
      {
        lineGraphs[graphIndex].Layout(graphRect2);
        lineGraphs[graphIndex].ToggleAutorangeButtonPercentHeight = 0f;

        graphIndex++;
        graphRect2.y -= graphRect2.height;
        if(graphIndex >= numLineGraphs)
        {
          break;
        }
      }

      graphRect2.y = bounds.y;//reset y back to top
      // The quadrant graph starts one column to the right and spans the full bounds height; its
      // width is bounds.width minus that x, e.g. with bounds.x = 12 it starts at 337.33 and is 976
      // − 337.33 = 638.67 wide.
      graphRect2.x += graphRect2.width;
      graphRect2.height = bounds.height;
      graphRect2.width = bounds.width - graphRect2.x;

      // Only the quadrant graph gets a rect converted by Calc.RectToGUI; the line graphs received
      // unconverted grid cells.
      Rect graphRectGUI = Calc.RectToGUI(graphRect2);
      quadrantGraph.Layout(graphRectGUI);
    }
  }

  protected override void PassOnGUIPage()
  {
    quadrantGraph.PassOnGUI();
  }

  public override void PassUpdate()
  {
    updateTimer += Time.deltaTime;

    quadrantGraph.PassUpdate();
  }

  public override bool Start()
  {
    // The graphs start only if the base reports a successful start, and the flag is passed back
    // unchanged.
    bool ret = base.Start();
    if (ret)
    {
      for (int i = 0; i < numLineGraphs; i++)
      {
        lineGraphs[i].Run();
      }
      quadrantGraph.Start();

      // calibrate the SCL measurement
      if (SVClient.instance != null && SVClient.instance.IsConnected())
      {
        // Auto-calibration is switched off before the recalibration request, and both are skipped
        // when there is no connected client.
        SVClient.instance.SVSetAutoCalibrate(false);
        SVClient.instance.SVSCLRecalibrate();
      }
    }
    return ret;
  }

  public override bool Stop()
  {
    bool ret = base.Stop();
    if (ret)
    {
      for (int i = 0; i < numLineGraphs; i++)
      {
        // Each line graph is reset with ResetAll and has its y-axis selection and baseline hidden
        // before the quadrant graph stops.
        lineGraphs[i].ResetAll();
        lineGraphs[i].YAxisSelectionVisible = false;
        lineGraphs[i].BaseLineVisible = false;
      }
      quadrantGraph.Stop();
    }
    return ret;
  }

  public override void Reset()
  {
    // Start runs only after a successful Stop, and its result is discarded, so a failed restart
    // leaves the page stopped with no signal to the caller.
    if (Stop())
    {
      Start();
    }
  }

  public override bool Pause()
  {
    bool ret = base.Pause();
    if (ret)
    {
      for (int i = 0; i < numLineGraphs; i++)
      {
        lineGraphs[i].Pause();
      }
      quadrantGraph.Pause();
    }
    return ret;
  }

  public override bool Resume()
  {
    bool ret = base.Resume();
    if (ret)
    {
      for (int i = 0; i < numLineGraphs; i++)
      {
        lineGraphs[i].Resume();
      }
      quadrantGraph.Resume();
    }
    return ret;
  }

  public override void AddComment(string commentText)
  {
    for (int i = 0; i < numLineGraphs; i++)
    {
      // The same text goes to every line graph, each with -1f as the second argument; the quadrant
      // graph receives nothing.
      lineGraphs[i].AddComment(commentText, -1f);
    }
  }

  public override void PassOnPostRenderPage()
  {
  }

  public override void Destroy()
  {
    for (int i = 0; i < numLineGraphs; i++)
    {
      // Destroying each line graph's GameObject also removes the AdvancedLineGraph component and
      // anything else attached to that object.
      UnityEngine.GameObject.Destroy(lineGraphs[i].gameObject);
    }
  }

  protected void OnAdvancedGraphEvent( AdvancedLineGraph sender, AdvancedLineGraph.GraphEventType type )
  {
  }

  protected void OnGraphLineEvent( LineGraphTraining sender, LineGraphTraining.GraphLineEventArgs args )
  {
  }

  /// <summary>
  /// Returns 0 when the client is missing, disconnected or has no entry for measurementID, so a 0
  /// result can mean either no data or a real zero reading.
  /// </summary>
  private float GetMeasurementValue(string measurementID)
  {
    float val = 0f;
    if(SVClient.instance != null && SVClient.instance.IsConnected())
    {
      Dictionary<string,Measurement> measurements = SVClient.instance.GetMeasurements();
      Measurement measurement;
      if(measurements.TryGetValue(measurementID, out measurement)) 
      {
          val = measurement.val;
      }
    }
    return val;
  }

  public override float RightPadding
  {
    get
    {
      //get the padding between the right edge of the QuadrantGraph and the content area
      //return value in pixels
      float rightPadding = contentRect.x+contentRect.width - (quadrantGraph.GraphRect.x + quadrantGraph.GraphRect.width);
      return rightPadding;
    }
  }

  public override bool Enabled
  {
    set
    {
      // The change check runs before base.Enabled is assigned, so the line graphs are touched only
      // on a real change while the base is always set.
      if (Enabled != value)
      {
        for (int i = 0; i < numLineGraphs; i++)
        {
          lineGraphs[i].GUIEnabled = value;
        }
      }
      base.Enabled = value;
    }
  }

  public override float CameraDepth
  {
    get
    {
      return base.CameraDepth;
    }
    set
    {
      // The base setter runs first, then the Camera on each line graph's GameObject, if there is
      // one, takes the cameraDepth field value.
      base.CameraDepth = value;
      for (int i = 0; i < numLineGraphs; i++)
      {
        Camera c = (Camera)lineGraphs[i].gameObject.GetComponent("Camera");
        if (c != null)
        {
          c.depth = cameraDepth;
        }
      }
    }
  }

  public override int GUIDepth
  {
    get
    {
      return base.GUIDepth;
    }
    set
    {
      // The base setter runs first, then each line graph takes the guiDepth field value.
      base.GUIDepth = value;
      for (int i = 0; i < numLineGraphs; i++)
      {
        lineGraphs[i].GUIDepth = guiDepth;
      }
    }
  }

}
