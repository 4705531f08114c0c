using System;
using UnityEngine;

public class PacerGraph : AdvancedLineGraph
{
    protected int pacerGraphLineIndex = -1;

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

        LineGraphTraining.CustomGraphLine pacerGraphLine = (LineGraphTraining.CustomGraphLine)LineGraphTraining.CreateLine("BREATHPACER");
        pacerGraphLine.PreRangedY = false;
        pacerGraphLine.LineWidth = 3;
        pacerGraphLine.DisabledLineTintColor = DisabledGUITintColor;
        pacerGraphLine.LineColor = new Color(0.553f, 0.843f, 0.961f); //same as rest of paced breathing UI
        ShowAxisLabelsY = false; //this can be changed to true for testing         
        Color legendColor = pacerGraphLine.LineColor;
        legendColor.a = 0.5f; // default to half opacity (all HR graphs seem to use this),
        pacerGraphLine.LegendColor = legendColor;
        inactiveControlBkColor = new Color(1f, 1f, 1f, 0.3f);

        AddLine(pacerGraphLine);
        pacerGraphLineIndex = pacerGraphLine.Index;

        this.autoAdjustsYAxisRange = true;

    }

    public GraphLineBase PacerGraphLine
    {
        get
        {
            GraphLineBase result = null;
            if (pacerGraphLineIndex >= 0)
            {
                result = graphLines[pacerGraphLineIndex];
            }
            return result;
        }
        private set { }
    }


}
