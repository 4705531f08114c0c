using System;
using UnityEngine;

public class PacerGraph : AdvancedLineGraph
{
    protected int heartRateGraphLineIndex = -1;

    public PacerGraph() : base()
    {
    }

    protected override void OnAwake()
    {

        base.OnAwake();

        // set defaults
        AutoAdjustsYAxisLabelInterval = false;
        useSmartYAxisLabels = false;
        AxisLabelInterval = new UnityEngine.Vector2(5.0f, 0.25f);
        AxisLabelPrecision = new Vector2(2, 1); // how many numbers after decimal place are NOT rounded off on the x-axis and y-axis 

        LineGraphTraining.CustomGraphLine hrGraphLine = (LineGraphTraining.CustomGraphLine)LineGraphTraining.CreateLine("BREATHPACER");
        hrGraphLine.PreRangedY = false;
        hrGraphLine.LineWidth = 3;
        hrGraphLine.DisabledLineTintColor = DisabledGUITintColor;
        hrGraphLine.LineColor = new Color(0.553f, 0.843f, 0.961f); //same as rest of paced breathing UI
        ShowAxisLabelsY = false; //this can be changed to true for testing         
        Color legendColor = hrGraphLine.LineColor;
        legendColor.a = 0.5f; // default to half opacity (all HR graphs seem to use this),
        hrGraphLine.LegendColor = legendColor;
        inactiveControlBkColor = new Color(1f, 1f, 1f, 0.3f);

        AddLine(hrGraphLine);
        heartRateGraphLineIndex = hrGraphLine.Index;

        this.autoAdjustsYAxisRange = true;

    }

    public GraphLineBase HeartRateGraphLine
    {
        get
        {
            GraphLineBase result = null;
            if (heartRateGraphLineIndex >= 0)
            {
                result = graphLines[heartRateGraphLineIndex];
            }
            return result;
        }
        private set { }
    }


}
