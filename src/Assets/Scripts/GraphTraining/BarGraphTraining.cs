using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Bar graph for use in training results scene and charts tool.
/// Derives from GraphBase.
/// </summary>
public class BarGraphTraining : GraphBase
{
    #region constructor

    public BarGraphTraining()
    {
        // set this instance's background
        xAxisLabelStyle.normal.background =
            (Texture2D)ResourceLoader.Instance.Get("gui/zone_mark");

        // deal with x - axis range - only support y-axis range changes
        xAxisLabelHPaddingIsPercent = true;
        xAxisLabelPadding.x = 0.141f;

        Vector2 newAxisMin = axisMin;
        newAxisMin.x = 0f;
        axisMin = newAxisMin;

        Vector2 newAxisMax = axisMax;
        newAxisMax.x = 100f;
        axisMax = newAxisMax;

        initialAxisMin = axisMin;
        initialAxisMax = axisMax;
        preserveXAxisRange = true;

        preserveXAxisLabelInterval = true;
        showLeftmostXAxisLabel = false;
        showRightmostXAxisLabel = false;
        allowXAxisLabelBackgroundShrinking = true;
    }

    #endregion constructor

    #region types

    protected struct Bar
    {
        // visuals
        public Color gradientFromColor;
        public Color gradientToColor;
        public string name;

        // layout
        public Rect rect;
        public float value;

        // current graphical state
        public Color currentTargetColor;
        public string shortName;

        public Bar(string barName)
        {
            gradientFromColor = Color.clear;
            gradientToColor = Color.clear;
            currentTargetColor = Color.clear;
            value = 0.0f;
            name = barName;
            rect = new Rect(0, 0, 0, 0);
            shortName = name;
        }
    } // end struct Bar

    protected enum LabelUseMode
    {
        Normal, // both "barname - val units"
        Short, // both "bname - val units"
        ShortNoValue, // only "bname"
    }

    [Flags]
    protected enum LayoutFlags
    {
        None = 0x00,
        Bars = 0x01,
        All = 0x01,
    }

    #endregion types

    #region fields

    protected ArrayList bars = new ArrayList();
    protected float optimalBarWidth;
    protected float barSpacingPercent = 0.10f; // default 10% (spacing exactly between all Bars)
    protected float barSpacingPixels;
    protected bool useShortXAxisLabels;
    protected LayoutFlags layoutFlags = LayoutFlags.Bars;
    protected LabelUseMode xAxisLabelUseMode;

    #endregion fields

    #region properties

    public float BarSpacingPercent
    {
        get { return barSpacingPercent; }
        set { barSpacingPercent = value; }
    }

    #endregion properties

    #region methods

    /// <summary>
    /// Adds a bar to the graph. Returns a handle that can be used with SetBarValue and with
    /// other methods. Returns null if no new Bar is created because one with the given name
    /// already exists.
    /// </summary>
    public object AddBar(string barName, string shortBarName, Color gradientFromColor, Color gradientToColor)
    {
        object key = null;

        if (!BarExists(barName))
        {
            Bar bar = new Bar(barName);

            if (shortBarName != string.Empty)
            {
                bar.shortName = shortBarName;
            }

            bar.gradientFromColor = gradientFromColor;
            bar.gradientToColor = gradientToColor;

            float rangeX = axisMax.x - axisMin.x;

            key = bars.Add(bar);

            Vector2 tmpAxisLabelInterval = AxisLabelInterval;
            tmpAxisLabelInterval.x = rangeX / (bars.Count + 1);

            preserveXAxisLabelInterval = false;
            AxisLabelInterval = tmpAxisLabelInterval;
            preserveXAxisLabelInterval = true;

            layoutFlags |= LayoutFlags.Bars;
        }

        return key;
    } // end AddBar()

    public void SetBarValue(string barName, float rangedValue)
    {
        int index = GetBarIndex(barName);
        if (index >= 0)
        {
            Bar bar = (Bar) bars[index];

            // Don't layout the bar again if we don't have to.
            if (!Mathf.Approximately(rangedValue, bar.value))
            {
                bar.value = rangedValue;
                bar.currentTargetColor =
                    Color.Lerp(bar.gradientFromColor, bar.gradientToColor, rangedValue);

                bars[index] = bar;
                LayoutBar(index);
                LayoutGraphAlongXAxis();
            }
        }
    } // end SetBarValue()

    public override void Layout(Rect rect)
    {
        base.Layout(rect);
        layoutFlags |= LayoutFlags.Bars;
    } // end Layout()

    protected override void OnGraphUpdate()
    {
        base.OnGraphUpdate();
    } // end OnGraphUpdate()

    protected override AxisLabel GetXAxisLabel(int labelIndex)
    {
        AxisLabel label = base.GetXAxisLabel(labelIndex);

        if (label.Valid && labelIndex > 0 && labelIndex < bars.Count + 1)
        {
            Bar bar = (Bar) bars[labelIndex - 1];

            // Handle showing different label text lengths
            if (xAxisLabelUseMode == LabelUseMode.Normal ||
                xAxisLabelUseMode == LabelUseMode.Short)
            {
                // Get a precision string, so we can show the values from zero to 1000
                // with the same number of decimal places.
                string precision = Calc.GetPrecisionString((int) axisLabelPrecision.y);

                string fmt =
                    (xAxisLabelUseMode == LabelUseMode.Normal ? bar.name : bar.shortName) +
                    " - {0" + precision + "}";

                if (yAxisUnits != string.Empty)
                    fmt += yAxisUnits;

                label.Text = string.Format(fmt, bar.value * (axisMax.y - axisMin.y) + axisMin.y);

            }
            else if (xAxisLabelUseMode == LabelUseMode.ShortNoValue)
            {
                label.Text = bar.shortName;
            }
        }

        return label;
    } // end GetXAxisLabel()

    protected void LayoutBars()
    {
        for (int i = 0; i < bars.Count; i++)
        {
            LayoutBar(i);
        }
    } // end LayoutBars()

    public bool BarExists(string barName)
    {
        bool exists = false;

        foreach (Bar bar in bars)
        {
            if (bar.name == barName)
            {
                exists = true;
                break;
            }
        }

        return exists;
    } // end BarExists(1)

    public bool BarExists(object barKey)
    {
        bool exists = false;

        int barIndex = (int) barKey;
        if (barIndex >= 0 && barIndex < bars.Count)
        {
            exists = true;
        }

        return exists;
    } // end BarExists(2)

    protected int GetBarIndex(string barName)
    {
        int barIndex = -1;

        for (int i = 0; i < bars.Count; i++)
        {
            Bar bar = (Bar) bars[i];
            if (bar.name == barName)
            {
                barIndex = i;
                break;
            }
        }

        return barIndex;
    } // end GetBarIndex()

    public object GetBarKey(string barName)
    {
        int barIndex = GetBarIndex(barName);
        return barIndex >= 0 ? (object) barIndex : null;
    } // end GetBarKey()

    public void SetBarValue(object barKey, float rangedValue)
    {
        int index = (int) barKey;
        if (index >= 0 && index < bars.Count)
        {
            Bar bar = (Bar) bars[index];
            bar.value = rangedValue;
            bar.currentTargetColor =
                Color.Lerp(bar.gradientFromColor, bar.gradientToColor, rangedValue);

            bars[index] = bar;
            LayoutBar(index);
            LayoutGraphAlongXAxis();
        }
    } // end SetBarValue(2)

    protected void LayoutBar(int barIndex)
    {
        Bar bar = (Bar) bars[barIndex];
        bar.rect.y = 0;
        bar.rect.height = bar.value * graphRect.height;
        float percentXPos =
            (axisLabelInterval.x + axisLabelInterval.x * barIndex) / (axisMax.x - axisMin.x);
        bar.rect.x = percentXPos * graphRect.width - optimalBarWidth / 2;
        bar.rect.width = optimalBarWidth;

        bars[barIndex] = bar;
    } // end LayoutBar()


    /// <summary>
    /// Determines bar spacing that can exist between all of the bars.
    /// Also calculates the optimal width of the bars based on the
    /// x-axis label interval and bar spacing.
    /// </summary>
    private void CalculateOptimalBarWidth()
    {
        barSpacingPixels = barSpacingPercent * graphRect.width / bars.Count;
        if (barSpacingPixels < 1.0f)
        {
            barSpacingPixels = 1.0f; // minimum spacing
        }

        float barWidthPercent = 0;
        if (bars.Count == 1)
        {
            barWidthPercent = 1f;
        }
        else
        {
            barWidthPercent = axisLabelInterval.x / (axisMax.x - axisMin.x);
        }
        float barWidthPixels = barWidthPercent * graphRect.width;
        optimalBarWidth = barWidthPixels - barSpacingPixels;
    } // end CalculateOptimalBarWidth()

    protected override void OnGraphPostRender()
    {
        base.OnGraphPostRender();
        if (visible)
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Begin(GL.QUADS);

            for (int i = 0; i < bars.Count; i++)
            {
                Bar bar = (Bar) bars[i];

                GL.Color(guiEnabled ? bar.currentTargetColor : disabledGUITintColor * bar.currentTargetColor);
                GL.Vertex3(graphRect.x + bar.rect.x,
                    graphRect.y + bar.rect.y + bar.rect.height, 0.0f);
                GL.Vertex3(graphRect.x + bar.rect.x + bar.rect.width,
                    graphRect.y + bar.rect.y + bar.rect.height, 0.0f);
                GL.Color(guiEnabled ? bar.gradientFromColor : disabledGUITintColor * bar.gradientFromColor);
                GL.Vertex3(graphRect.x + bar.rect.x + bar.rect.width,
                    graphRect.y + bar.rect.y, 0.0f);
                GL.Vertex3(graphRect.x + bar.rect.x,
                    graphRect.y + bar.rect.y, 0.0f);
            }

            GL.End();
            GL.PopMatrix();
        }
    } // end OnGraphPostRender()

    /// <summary>
    /// This needs to be called in Unity's OnGUI method. 
    /// The GraphBase derived class takes care of updating its rect
    /// based on the location of the GraphBase objects GUIElement.
    /// </summary>
    protected override void OnGraphGUI()
    {
        // This resets the x - axis label display mode to normal/default
        xAxisLabelUseMode = LabelUseMode.Normal;

        // call the base class' version of this method so that necessary gui calculations are
        // peformed prior to layout
        base.OnGraphGUI();

        // layout bars if the base class resized the x-axis
        if (layoutFlags != LayoutFlags.None)
        {
            ProcessLayoutFlags();
        }

        // Iterate through the test label display modes until
        // x - axis labels don't overlap or until the modes
        // are depleted
        while (xAxisLabelsOverlap &&
               xAxisLabelUseMode != LabelUseMode.ShortNoValue)
        {
            // Fallback to the next mode dictated by LabelUseMode enum
            if (xAxisLabelUseMode == LabelUseMode.Normal)
            {
                xAxisLabelUseMode = LabelUseMode.Short;
            }
            else
            {
                xAxisLabelUseMode = LabelUseMode.ShortNoValue;
            }

            LayoutEntireGraphImmediately();
        }
        
        // Passes on to OnPostGUI not OnGUI.
        base.OnPostGUI();
    } // end OnGraphGUI()

    public override void ResetAll()
    {
        base.ResetAll();

        for (int i = 0; i < bars.Count; i++)
        {
            Bar bar = (Bar) bars[i];
            bar.value = 0f;

            bar.currentTargetColor = bar.gradientFromColor;
            bars[i] = bar;
        }

        layoutFlags |= LayoutFlags.Bars;

        LayoutGraphAlongXAxis();
    } // end ResetAll()

    protected bool IsLayoutFlagSet(LayoutFlags flag)
    {
        return ((layoutFlags & flag) == flag);
    }

    protected void ClearLayoutFlag(LayoutFlags flag)
    {
        layoutFlags &= (~flag);
    }

    protected void ProcessLayoutFlags()
    {
        if (IsLayoutFlagSet(LayoutFlags.Bars))
        {
            CalculateOptimalBarWidth();
            LayoutBars();
            ClearLayoutFlag(LayoutFlags.Bars);
        }
    }

    #endregion methods
} // end class BarGraphTraining
