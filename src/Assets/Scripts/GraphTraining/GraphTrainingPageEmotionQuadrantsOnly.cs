/*
 * Shows a page holding only an emotion quadrant graph, sized and centred inside the content area.
 * The line graph fields and loops have the same shape as in a multi-graph page, but numLineGraphs
 * is 0 and lineGraphs is never assigned, so every loop runs zero times and only the quadrant graph
 * does any work. Start, Stop, Pause and Resume call the base first and forward to the quadrant
 * graph only when the base returns true. Start also turns off auto-calibration and requests an SCL
 * recalibration when a client is connected.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphTrainingPageEmotionQuadrantsOnly : GraphTrainingPageBase 
{
  protected AdvancedLineGraph[] lineGraphs;
  /// <summary>
  /// Every loop is bounded by this count while lineGraphs stays null, so a value above 0 would make
  /// those loops index a null array.
  /// </summary>
  protected int numLineGraphs = 0;

  protected static readonly float absSCLGraphPercentWidth = 0.92f;

  protected static readonly float graphSpacingPercent = 0.02f;

  protected static readonly float updateInterval = 33E-3f;
  
  protected static readonly float toggleVisibilityButtonPercentHeight = 0.04f;

  protected float updateTimer;

  protected float graphSpacing;

  protected QuadrantGraphEmotion quadrantGraph;

  protected Rect tableRect = new Rect(0f, 0f, 0f, 0f);
  protected Rect bounds = new Rect(0f, 0f, 0f, 0f);

  public GraphTrainingPageEmotionQuadrantsOnly() : base()
  {
    quadrantGraph = new QuadrantGraphEmotion();
  }

  protected override void LayoutPage()
  {
    bounds = contentRect;

    // This is 2% of the content height, taken off the left and right sides, e.g. a 600 pixel tall
    // area loses 12 pixels on each side.
    graphSpacing = graphSpacingPercent * bounds.height;

    bounds.x += graphSpacing;
    bounds.width -= graphSpacing * 2f;

    float kh = bounds.height;
    float kw = bounds.width;

    Rect graphRect2 = bounds;
    // The whole inset area is converted with Calc.RectToGUI, then fitted with Calc.SizeRectInRect
    // using centre alignment and a zero offset, and the quadrant graph lays itself out in the
    // result.
    Rect graphRectGUI = Calc.RectToGUI(graphRect2);
    graphRectGUI = Calc.SizeRectInRect(graphRectGUI, 1f, 1f, Calc.Align.CenterCenter, new Vector2(), 1.25f, true);
    quadrantGraph.Layout(graphRectGUI);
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
    // The quadrant graph starts only if the base start succeeds, and the flag is returned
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
        // when no client is connected.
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
    // Start runs only after a successful Stop, and its result is ignored.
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
      UnityEngine.GameObject.Destroy(lineGraphs[i].gameObject);
    }
  }

  protected void OnAdvancedGraphEvent( AdvancedLineGraph sender, AdvancedLineGraph.GraphEventType type )
  {
  }

  protected void OnGraphLineEvent( LineGraphTraining sender, LineGraphTraining.GraphLineEventArgs args )
  {
  }

  private float GetMeasurementValue(string measurementID)
  {
    // Returns 0 when the client is missing, disconnected or lacks measurementID, so 0 cannot be
    // told apart from a real zero reading.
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
      // Reports no padding, wherever the quadrant graph was laid out.
      return 0f;
    }
  }

  public override bool Enabled
  {
    set
    {
      // With no line graphs the loop does nothing, so only base.Enabled takes effect.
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
      // With numLineGraphs at 0, only the base depth changes; no camera is looked up.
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
      base.GUIDepth = value;
      for (int i = 0; i < numLineGraphs; i++)
      {
        lineGraphs[i].GUIDepth = guiDepth;
      }
    }
  }

}
