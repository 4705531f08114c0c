using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// A HeartRateGraph is the advanced line graph that is used to show the heart rate on the HRV training page,
/// although this class type may have other uses as well.
/// </summary>
public class HeartRateGraph : AdvancedLineGraph
{
	
  /// <summary>
  /// The index of the "Heart Rate" line within the <see cref="AdvancedLineGraph.graphLines"/> list of lines.
  /// Changing the value of this variable while the graph is showing the heart rate thru the "Heart Rate"
  /// line, may lead to incorrect behavior of the graph.
  /// </summary>
  protected int heartRateGraphLineIndex = -1;

  /// <summary>
  /// Constructs a HeartRateGraph object.
  /// </summary>
  public HeartRateGraph()
  { }

  protected static readonly Color heartRateErrorColor = new Color(209.0f / 255.0f, 45.0f / 255.0f, 45.0f / 255.0f, 1.0f);

  protected override Color CheckGraphLineSegmentColor(LineGraphTraining.CustomGraphLine graphLine, Vector2 point, Color segColor)
  {
    Color newSegColor = segColor;
    if (graphLine.Index == heartRateGraphLineIndex)
    {  // This is the heart rate line (instead of the arbitary data line)
      bool isClientConnected = SVClient.instance != null && SVClient.instance.IsConnected();
      if (isClientConnected)
      { // Do the intra-beat-interval check
        Dictionary<string, Measurement> livemeasurements = SVClient.instance.GetMeasurements();
        Measurement value;
        if (livemeasurements.TryGetValue("WDZ41", out value) && value.val > 0)
        {
          newSegColor = heartRateErrorColor;
        }
      }
    }
    return newSegColor;
  }

  /// <summary>
  /// Called when the RealTime GraphComponent (and all MonoBehaviours) are beginning to start. It is here that
  /// we add a line to the graph to use as the heart rate line. We also save the index of the line to the
  /// #heartRateGraphLineIndex variable, to make the current code both more efficient, and easier to read.
  /// </summary>
  protected override void OnAwake()
  {
    base.OnAwake();

    LineGraphTraining.CustomGraphLine line = (LineGraphTraining.CustomGraphLine)LineGraphTraining.CreateLine("WDHRS");
    line.PreRangedY = false;
    line.LineWidth = 3;
    line.DisabledLineTintColor = DisabledGUITintColor;
    Color tmpColor = line.LineColor;
    tmpColor.a = 0.5f; // Half opacity
    line.LegendColor = tmpColor;
    AddLine(line);
    heartRateGraphLineIndex = (line).Index;

    // In clinical mode, use a fixed Y axis range with a button to toggle auto ranging.
    if (SVClient.instance != null && SVClient.instance.mClinicalVersion)
    {
      autoAdjustsYAxisRange = false;
      this.HasToggleAutoRangeButton = true;
    }
    else
    {
      autoAdjustsYAxisRange = true;
    }
  }


  /// <summary>
  /// Returns the GraphLine instance at the #heartRateGraphLineIndex index.
  /// </summary>	
  /// <para>
  /// This is the "Heart Rate Line" that is used to show the heart rate
  /// of the player.
  /// </para>
  public GraphLineBase HeartRateGraphLine
  {
    get
    {
      GraphLineBase foundGraphLineBase = null;
      if (heartRateGraphLineIndex >= 0)
      {
        foundGraphLineBase = graphLines[heartRateGraphLineIndex];
      }
      return foundGraphLineBase;
    } // End Get
    private set
    { // Nothing To Set
    } // End Set
  } // End HeartRateGraphLine
} // End HeartRateGraph class
