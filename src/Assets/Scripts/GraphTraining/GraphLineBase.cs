/*
 * Holds the shared style and behaviour settings for one graph line: colour, width, render mode,
 * clipping mode, minimum point spacing, enabled state and a legend drawn with a GUIStyle. The
 * constructor loads the legend font from Resources by size, and the LegendFontSize setter reloads
 * it whenever the size changes, so font and size stay paired. SetProperties applies a fixed preset
 * over these fields and derives the legend colour from the line colour.
 */
using UnityEngine;

public class GraphLineBase {
    public enum RenderMode : int {
        GL,
        GUI,
    }


    public enum GLLineClippingType : int {
        GL,
        Custom,
    }




    public enum LineConfig : int {
        Default,
    }

    protected bool preRangedX = false;

    protected bool preRangedY = true;

    /// <summary>
    /// Default line colour is opaque orange (red 1, green 0.5, blue 0); the constructor copies it
    /// into the legend text colour.
    /// </summary>
    protected Color lineColor = new Color(1f, 0.5f, 0f, 1f);

    protected int lineWidth = 0;

    protected RenderMode renderMode;

    protected GLLineClippingType glLineClippingType = GLLineClippingType.Custom;

    protected float minPointDistance = 1.44f;

    protected Color disabledLineTintColor = Color.white;

    protected bool enabled = true;

    protected string legend = string.Empty;

    protected int legendFontSize = 16;

    protected Rect legendRect = new Rect(0f, 0f, 0f, 0f);

    protected GUIStyle legendStyle = new GUIStyle();

    public GraphLineBase() {
        // The path is built from the size, so the default 16 gives "Fonts/DIN 16"; Resources.Load
        // returns null when no asset exists at that path, leaving the style without a font.
        legendStyle.font = (Font)Resources.Load("Fonts/DIN " + legendFontSize.ToString());
        legendStyle.normal.textColor = lineColor;
        legendStyle.clipping = TextClipping.Overflow;
        legendStyle.alignment = TextAnchor.MiddleLeft;
    }

    public virtual string Legend {
        get {
            return legend;
        }
        set {
            legend = value;
        }
    }

    public virtual int LegendFontSize {
        get {
            return legendFontSize;
        }
        set {
            // Skips the reload when the size is unchanged, so setting the same value again does
            // not go back to Resources.
            if (legendFontSize != value) {
                legendFontSize = value;
                legendStyle.font = (Font)Resources.Load("Fonts/DIN " + legendFontSize.ToString());
            }
        }
    }

    /// <summary>
    /// Reads and writes the style directly rather than lineColor, so legend and line colours can
    /// differ after construction.
    /// </summary>
    public Color LegendColor {
        get {
            return legendStyle.normal.textColor;
        }
        set {
            legendStyle.normal.textColor = value;
        }
    }

    public bool PreRangedY {
        get {
            return preRangedY;
        }
        set {
            this.preRangedY = value;
        }
    }

    public bool PreRangedX {
        get {
            return preRangedX;
        }
        set {
            this.preRangedX = value;
        }
    }

    public Color LineColor {
        get {
            return lineColor;
        }
        set {
            lineColor = value;
        }
    }

    public virtual int LineWidth {
        get {
            return lineWidth;
        }
        set {
            lineWidth = value;
        }
    }

    public virtual RenderMode LineRenderMode {
        get {
            return renderMode;
        }
        set {
            renderMode = value;
        }
    }

    public virtual GLLineClippingType GLLineClippingMode {
        get {
            return glLineClippingType;
        }
        set {
            glLineClippingType = value;
        }
    }

    public virtual float MinPointDistance {
        get {
            return minPointDistance;
        }
        set {
            minPointDistance = value;
        }
    }

	public bool Enabled {
		get {
			return enabled;
		}
		set {
			enabled = value;
		}
	}

	public Color DisabledLineTintColor {
		get {
			return disabledLineTintColor;
		}
		set {
			disabledLineTintColor = value;
		}
	}

    /// <summary>
    /// theConfig is never read; every call also forces PreRangedX to false and LineWidth to 2,
    /// whatever was set before.
    /// </summary>
    public void SetProperties(GraphLineBase.LineConfig theConfig, Color theColor, string theLegend, bool thePreRangedY, Color disabledtintColor) {
        PreRangedY = thePreRangedY;
        UnityEngine.Debug.Log("Line preranging: " + PreRangedY);
        PreRangedX = false;
        LineWidth = 2;
        DisabledLineTintColor = disabledtintColor;
        LineColor = theColor;
        Legend = theLegend;
        // Color is a struct, so lowering alpha on this copy leaves LineColor opaque; an orange
        // line gives a legend colour of (1, 0.5, 0, 0.5).
        Color color = LineColor;
        color.a = 0.5f;
        LegendColor = color;
    }
}
