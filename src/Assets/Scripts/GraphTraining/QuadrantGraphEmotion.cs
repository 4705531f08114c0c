/*
 * Specializes the quadrant chart into an emotion map over valence and arousal, fed each frame by
 * PassUpdate from the connected SVClient's measurements. A calibration counter picks the layout.
 * Whenever it changes, the arrays are rebuilt through Init, SetArea and InitDots. The counter
 * starts at 2, so the first call builds the 14-area emotion map. Callers still need Start for dots
 * to move and PassOnGUI to draw. The measurements tint areas by strength, mark the strongest area,
 * place the main dot and position the per-signal dots along the axes.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuadrantGraphEmotion : QuadrantGraph
{
    /// <summary>
    /// Areas start white at alpha 0.3. An amountActive of 1 adds this 0.7 alpha, so the strongest
    /// area becomes opaque.
    /// </summary>
    protected Color defaultColor = new Color(1f, 1f, 1f, 0.3f);
    protected Color defaultColorChange = new Color(0f, 0f, 0f, 0.7f);
    protected Color dotColor = new Color(1f, 0.5f, 0f, 1f);
    /// <summary>
    /// Sizes are in axis units; SetDot replaces x and y with the center shift.
    /// </summary>
    protected Rect dotSize = new Rect(0f, 0f, 0.1f, 0.1f);
    protected Color blackDotColor = new Color(0.15f, 0f, 0, 0.5f);
    protected Color whiteDotColor = new Color(0f, 0f, 0.15f, 0.5f);
    protected Rect smallDotSize = new Rect(0, 0, 0.04f, 0.04f);
    private int lastCalibration;
    private int calibration;
    /// <summary>
    /// This is the area index of the strongest emotion from the last update. It is -1 when no entry
    /// had a strength above zero.
    /// </summary>
    public int quadrantIndexMostActive;

    public QuadrantGraphEmotion() : base()
    {
        quadrantIndexMostActive = -1;
        lastCalibration = -1;
        calibration = 2;
    }
    /// <summary>
    /// Dot 0 is the main marker, in group 0. With smallDots, dots 3 to 6 form group 1 and are later
    /// moved along the vertical axis, and dots 7 to 10 form group 2 on the horizontal axis. Dots 1
    /// and 2 form group 3, which is disabled here, so they are not drawn.
    /// </summary>
    private void InitDots(bool smallDots)
    {
        SetDotWithColor(0, string.Empty, dotSize, dotColor, 0);
        if (smallDots)
        {
            SetDotWithColor(1, string.Empty, new Rect(0, 0, 0.07f, 0.06f), whiteDotColor, 3);
            SetDotWithColor(2, string.Empty, new Rect(0, 0, 0.07f, 0.06f), whiteDotColor, 3);
            SetDotWithColor(3, "A", smallDotSize, blackDotColor, 1);
            SetDotWithColor(4, "S", smallDotSize, blackDotColor, 1);
            SetDotWithColor(5, "R", smallDotSize, blackDotColor, 1);
            SetDotWithColor(6, "H", smallDotSize, blackDotColor, 1);
            SetDotWithColor(7, "R", smallDotSize, whiteDotColor, 2);
            SetDotWithColor(8, "L", smallDotSize, whiteDotColor, 2);
            SetDotWithColor(9, "S", smallDotSize, whiteDotColor, 2);
            SetDotWithColor(10, "P", smallDotSize, whiteDotColor, 2);
            SetGroupEnabled(3, false);
        }
    }

    private void InitEmotion()
    {
        Init(14, 11);
        // Area rects are in axis units with x and y at the lower-left corner. So Pleasant spans
        // valence 0.1 to 1.0 and arousal -0.2 to 0.5, and several areas overlap.
        SetArea(0, "Pleasant", new Rect(0.1f, -0.2f, 0.9f, 0.7f), defaultColor, defaultColorChange);
        SetArea(1, "Alert", new Rect(-0.5f, 0.5f, 0.8f, 0.4f), defaultColor, defaultColorChange);
        SetArea(2, "Elated", new Rect(0.6f, 0.85f, 0.4f, 0.15f), defaultColor, defaultColorChange);
        SetArea(3, "Calm", new Rect(-0.35f, -0.8f, 0.95f, 0.6f), defaultColor, defaultColorChange);
        SetArea(4, "Peaceful", new Rect(0.7f, -1.0f, 0.3f, 0.6f), defaultColor, defaultColorChange);
        SetArea(5, "Relaxed", new Rect(-0.5f, -0.9f, 1.1f, 0.1f), defaultColor, defaultColorChange);
        SetArea(6, "Anxious", new Rect(-1, 0.5f, 0.5f, 0.4f), defaultColor, defaultColorChange);
        SetArea(7, "Scared", new Rect(-1, 0.9f, 0.2f, 0.1f), defaultColor, defaultColorChange);
        SetArea(8, "Angry", new Rect(-0.8f, 0.95f, 0.65f, 0.05f), defaultColor, defaultColorChange);
        SetArea(9, "Unhappy", new Rect(-1, -1, 0.1f, 1.5f), defaultColor, defaultColorChange);
        SetArea(10, "Very Excited", new Rect(-0.05f, 0.9f, 0.65f, 0.1f), defaultColor, defaultColorChange);
        SetArea(11, "Happy", new Rect(0.4f, 0.5f, 0.6f, 0.35f), defaultColor, defaultColorChange);
        SetArea(12, "Deeply Relaxed", new Rect(-0.8f, -1f, 1.4f, 0.1f), defaultColor, defaultColorChange);
        SetArea(13, "Uncomfortable", new Rect(-0.9f, 0.075f, 0.3f, 0.425f), defaultColor, defaultColorChange);
        InitDots(true);
    }

    public string GetAreaName(int areaIndex)
    {
        return area[areaIndex].name;
    }

    /// <summary>
    /// Calibration layouts use one target area, which PassUpdate checks against dot 0.
    /// </summary>
    private void InitCalibrationHigh()
    {
        Init(1, 11);
        SetArea(0, "Happy", new Rect(0.5f, -0.8f, 0.5f, 1.8f), defaultColor, defaultColorChange);
        InitDots(true);
    }

    private void InitCalibrationLow()
    {
        Init(1, 11);
        SetArea(0, "Sad", new Rect(-1.0f, -0.8f, 0.2f, 1.3f), defaultColor, defaultColorChange);
        InitDots(true);
    }

    public void PassUpdate()
    {
        // During a calibration step, dot 0 reaching area 0 advances the counter to the next
        // layout.
        if (calibration == 0 || calibration == 1)
        {
            if (DotOverSquare(0, 0))
            {
                calibration++;
            }
        }
        if (calibration < 0)
        {
            calibration = 0;
        }
        // Rebuilding only on a change keeps Init from clearing the arrays every frame.
        if (lastCalibration != calibration)
        {
            lastCalibration = calibration;
            if (calibration == 0)
            {
                InitCalibrationHigh();
            }
            else if (calibration == 1)
            {
                InitCalibrationLow();
            }
            else
            {
                InitEmotion();
            }
        }
        bool hasSVClient = (SVClient.instance != null && SVClient.instance.IsConnected());
        if (hasSVClient)
        {
            Dictionary<string, Measurement> dataMeasurements = SVClient.instance.GetMeasurements();
            if (calibration >= 0)
            {
                if (dataMeasurements.ContainsKey(Measurement.ID_EMOTIONSTRENGTHSARRAY))
                {
                    // Each spectral entry is read as a Vector2 whose x is an area index and whose
                    // y is its strength. The index must be valid for the current layout.
                    int numEmotions = dataMeasurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral.Count;
                    quadrantIndexMostActive = -1;
                    float quadrantMostActive = 0.0f;
                    for (int i = 0; i < numEmotions; i++)
                    {
                        Vector2 v = (Vector2)dataMeasurements[Measurement.ID_EMOTIONSTRENGTHSARRAY].spectral[i];
                        float active = v.y;
                        // The strict comparison starting from 0 means zero or negative strengths
                        // never win. On ties, the first entry is kept.
                        if (active > quadrantMostActive)
                        {
                            quadrantIndexMostActive = (int)v.x;
                            quadrantMostActive = active;
                        }
                        // Red and blue drop with strength while green stays 1. Strength 0.4 gives
                        // (0.6, 1, 0.6, 0.3), and strength 1 gives pure green at alpha 0.3.
                        Color newColor = defaultColor;
                        newColor.r = 1.0f - active;
                        newColor.b = newColor.r;
                        SetAreaColor((int)v.x, newColor);
                        // Activity is cleared for every listed area first, so only the strongest
                        // area is raised below.
                        SetAreaAmountActive((int)v.x, 0.0f);
                    }
                    if (quadrantIndexMostActive != -1)
                    {
                        SetAreaAmountActive(quadrantIndexMostActive, 1.0f);
                    }
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_VALENCEADJUSTED) && dataMeasurements.ContainsKey(Measurement.ID_AROUSAL))
                {
                    float x = dataMeasurements[Measurement.ID_VALENCEADJUSTED].val;
                    float y = dataMeasurements[Measurement.ID_AROUSAL].val;
                    // Disabling group 1 pins the main dot to arousal 0, and disabling group 2 pins
                    // it to valence 0.
                    if (!GetGroupEnabled(1))
                    {
                        y = 0.0f;
                    }
                    if (!GetGroupEnabled(2))
                    {
                        x = 0.0f;
                    }
                    MoveDotTo(0, x, y);
                }
                // Support for "extra" info dots
                if (dataMeasurements.ContainsKey(Measurement.ID_SCLABOVEAVERAGERANGED))
                {
                    // Signal dots slide along one axis: dots 3 to 6 keep x at 0, and dots 7 to 10
                    // keep y at 0. Like the main dot, they ignore updates while paused.
                    MoveDotTo(3, 0.0f, dataMeasurements[Measurement.ID_SCLABOVEAVERAGERANGED].val);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_SCLSTABILITYRANGED))
                {
                    MoveDotTo(4, 0.0f, dataMeasurements[Measurement.ID_SCLSTABILITYRANGED].val);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_SCLRANGED))
                {
                    MoveDotTo(5, 0.0f, dataMeasurements[Measurement.ID_SCLRANGED].val);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_ACTIVITY))
                {
                    MoveDotTo(6, 0.0f, dataMeasurements[Measurement.ID_ACTIVITY].val);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_HRRANGERANGED))
                {
                    MoveDotTo(7, dataMeasurements[Measurement.ID_HRRANGERANGED].val, 0.0f);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_HRVRANGED))
                {
                    MoveDotTo(8, dataMeasurements[Measurement.ID_HRVRANGED].val, 0.0f);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_HRSMOOTH))
                {
                    MoveDotTo(9, dataMeasurements[Measurement.ID_HRSMOOTH].val, 0.0f);
                }
                if (dataMeasurements.ContainsKey(Measurement.ID_VALENCE))
                {
                    MoveDotTo(10, dataMeasurements[Measurement.ID_VALENCE].val, 0.0f);
                }
            }
        }
    }

}
