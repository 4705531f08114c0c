/*
 * Plots one line for the measurement ID given in OnAwake on an AdvancedLineGraph, and can repaint
 * its segments in an error red. OnAwake runs the base setup first, sets the axis defaults and
 * label intervals, then creates and adds the line and records its index.
 * CheckGraphLineSegmentColor and SmoothnessGraphLine find the line only through that index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SmoothnessGraph : AdvancedLineGraph
{
    protected int smoothnessGraphLineIndex = -1;

    public SmoothnessGraph() : base()
    {
    }

    /// <summary>
    /// This opaque red replaces a segment's color. Being static readonly, it is one value shared by
    /// every instance.
    /// </summary>
    protected static readonly Color heartRateErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f);

    // Override to get a selective color for the secondary heart rate graphing values
    protected override Color CheckGraphLineSegmentColor(LineGraphTraining.CustomGraphLine graphLine, Vector2 point, Color segColor)
    {
        Color result = segColor;

        // Only the line registered in OnAwake is affected; every other line keeps segColor. The
        // point argument is not used.
        if (graphLine.Index == smoothnessGraphLineIndex)
        {
            // Check the data source being used first
            bool hasSVClient = (SVClient.instance != null && SVClient.instance.IsConnected());
            if (hasSVClient)
            {
                Dictionary<string, Measurement> dataMeasurements = SVClient.instance.GetMeasurements();
                Measurement bvpvolMeasurement;

                // Red is used only when the client is connected, the key exists and its value is
                // above zero. A missing key, a disconnected client, or a value of zero or less
                // leaves the caller's color unchanged.
                if (dataMeasurements.TryGetValue("WDZ41", out bvpvolMeasurement) && (bvpvolMeasurement.val > 0))
                {
                    result = heartRateErrorColor;
                }
            }
        }

        return result;
    }

    protected override void OnAwake()
    {

        base.OnAwake();

        // set defaults
        AutoAdjustsYAxisLabelInterval = false;
        useSmartYAxisLabels = false;
        AxisMin = new Vector2(0.0f, 0.0f);
        AxisMax = new Vector2(120.0f, 1.05f);
        AxisLabelInterval = new Vector2(15f, 0.25f);
        AxisLabelPrecision = new Vector2(2, 2); // how many numbers after decimal place are NOT rounded off on the x-axis and y-axis 

        LineGraphTraining.CustomGraphLine smoothnessGraphLine = (LineGraphTraining.CustomGraphLine)LineGraphTraining.CreateLine("WDHRVLFP");
        smoothnessGraphLine.PreRangedY = false;
        smoothnessGraphLine.LineWidth = 3;
        smoothnessGraphLine.DisabledLineTintColor = DisabledGUITintColor;
        Color legendColor = smoothnessGraphLine.LineColor;
        legendColor.a = 0.5f; // default to half opacity (all HR graphs seem to use this),
        smoothnessGraphLine.LegendColor = legendColor;
        AddLine(smoothnessGraphLine);
        // The index is stored after AddLine so that the color check and SmoothnessGraphLine can
        // look this line up in graphLines.
        smoothnessGraphLineIndex = smoothnessGraphLine.Index;

        this.autoAdjustsYAxisRange = true;


    }

    /// <summary>
    /// Returns null until OnAwake has added the line. The setter is empty, so assignments are
    /// ignored.
    /// </summary>
    public GraphLineBase SmoothnessGraphLine
    {
        get
        {
            GraphLineBase result = null;
            if (smoothnessGraphLineIndex >= 0)
            {
                result = graphLines[smoothnessGraphLineIndex];
            }
            return result;
        }
        private set { }
    }

}
