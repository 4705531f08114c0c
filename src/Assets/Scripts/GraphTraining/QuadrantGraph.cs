/*
 * Draws a two-axis chart in Unity's immediate-mode GUI. Named rectangular areas and movable dots
 * are given in axis units from -1 to 1 and converted to screen rectangles inside a background.
 * Callers run Init to size the arrays, then call Layout, SetArea and SetDot, and call PassOnGUI
 * from OnGUI every frame. The setters only raise guiNeedsRefresh, and the next PassOnGUI rebuilds
 * styles, fonts and every screen rectangle in LayoutAll. Dots move only after Start or Resume,
 * because paused begins true. Each frame, areas are tinted by their activity and by whether dot 0
 * overlaps them, and a toggle forwards the weak-emotions option to the connected SVClient.
 */
using UnityEngine;

public class QuadrantGraph
{
    /// <summary>
    /// The value rect is in axis units with x and y at its lower-left corner. graphRect is the
    /// screen rectangle derived from it during layout and stays all zero until then. amountActive
    /// scales overColor when the area is tinted.
    /// </summary>
    protected struct Area
    {
        public string name;
        public Rect rect;
        public Rect graphRect;
        public Color color;
        public Color overColor;
        public float amountActive;

        public Area(string theName, Rect theRect, Color theColor, Color theOverColor)
        {
            name = theName;
            rect = theRect;
            graphRect = new Rect(0, 0, 0, 0);
            color = theColor;
            overColor = theOverColor;
            amountActive = 0;
        }
    }

    /// <summary>
    /// rect holds the dot's top-left corner in axis units, because SetDot converts the given
    /// center. group indexes groupEnabled, which decides whether PassOnGUI draws the dot.
    /// </summary>
    protected struct Dot
    {
        public string name;
        public Color color;
        public Rect rect;
        public Rect graphRect;
        public int group;

        public Dot(string theName, Rect theRect, Color theColor, int theGroup)
        {
            name = theName;
            rect = theRect;
            graphRect = new Rect(0, 0, 0, 0);
            color = theColor;
            group = theGroup;
        }
    }

    protected Texture2D backgroundImage;
    protected Texture2D graphBackgroundImage;
    protected Texture2D dotImage;
    protected Texture2D areaImage;
    protected Font labelFont;
    /// <summary>
    /// bounds is the whole widget area set by Layout. graphRect is the plotting region inside it,
    /// which LayoutAll recomputes.
    /// </summary>
    protected Rect bounds = new Rect(0, 0, 0, 0);
    protected Rect graphRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// This is the axis range used by ConvertRectToGraphArea. With -1 to 1 on each axis, the value
    /// span is 2.
    /// </summary>
    protected Vector2 axisMin = new Vector2(-1, -1);
    protected Vector2 axisMax = new Vector2(1, 1);
    protected GUIStyle labelStyle = new GUIStyle();
    //font sizes
    protected int labelSize = 14;
    protected int smallLabelSize = 16;
    protected int mediumLabelSize = 24;
    protected int bigLabelSize = 28;
    protected GUIStyle boxStyle = new GUIStyle();
    protected GUIStyle toggleStyleX = new GUIStyle();
    protected GUIStyle toggleStyleY = new GUIStyle();
    protected GUIStyle toggleStyleVolatile = new GUIStyle();
    protected Rect xToggleRect = new Rect(0, 0, 0, 0);
    protected Rect yToggleRect = new Rect(0, 0, 0, 0);
    protected Rect volatileToggleRect = new Rect(0, 0, 0, 0);
    protected bool xOn = true;
    protected bool yOn = true;
    /// <summary>
    /// The spaced letters let this word wrap into a vertical column, because LayoutAll gives the x
    /// label the width of a single letter.
    /// </summary>
    protected string xLabel = "V a l e n c e";
    protected string yLabel = "Arousal";
    /// <summary>
    /// Any geometry change sets this flag. It is cleared only at the end of LayoutAll, which runs
    /// inside PassOnGUI.
    /// </summary>
    protected bool guiNeedsRefresh;
    protected bool volatileOn;

    /// <summary>
    /// This starts true, so MoveDotTo and MoveDotToWithColor do nothing until Start or Resume is
    /// called.
    /// </summary>
    protected bool paused = true;
    protected bool showAxes = true;

    protected Area[] area;
    protected int numAreas;
    protected Dot[] dot;
    protected int numDots;
    /// <summary>
    /// Init sizes this by the dot count, so dot group numbers must stay below numDots.
    /// </summary>
    protected bool[] groupEnabled;

    public QuadrantGraph()
    {
        backgroundImage = (Texture2D)ResourceLoader.Instance.Get("gui/largegraph_bg");
        graphBackgroundImage = (Texture2D)ResourceLoader.Instance.Get("gui/Quadrants");
        dotImage = (Texture2D)ResourceLoader.Instance.Get("gui/QuadrantsDot");
        labelStyle.clipping = TextClipping.Clip;
        labelStyle.normal.textColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        labelStyle.alignment = TextAnchor.LowerLeft;
    }

    /// <summary>
    /// Replaces all area and dot arrays, so earlier SetArea and SetDot data is discarded, and every
    /// group starts enabled. Entries keep default values until they are set, and PassOnGUI visits
    /// all numAreas and numDots entries.
    /// </summary>
    public void Init(int theNumAreas, int theNumDots)
    {
        numAreas = theNumAreas;
        numDots = theNumDots;
        area = new Area[numAreas];
        dot = new Dot[numDots];
        groupEnabled = new bool[numDots];
        for (int i = 0; i < numDots; i++)
        {
            groupEnabled[i] = true;
        }
    }

    /// <summary>
    /// bounds becomes 95% of the given rect, centered. The plotting rect and the fonts are derived
    /// later by LayoutAll, because they need GUI.skin.
    /// </summary>
    public void Layout(Rect theRect)
    {
        bounds = Calc.SizeRectInRect(theRect, 0.95f, 0.95f, Calc.Align.CenterCenter, new Vector2(0, 0), 0, true);
        guiNeedsRefresh = true;
    }

    /// <summary>
    /// Maps an axis-unit rect to screen pixels. x and width become fractions of the axis span, and
    /// y is flipped because GUI y grows downward and the rect's top edge is y + height. Example
    /// with axes -1 to 1 and the rect (0.1, -0.2, 0.9, 0.7): x = 1.1 / 2 = 0.55, width = 0.45,
    /// height = 0.35, and y = 1 - (0.4 + 0.35) = 0.25. The rect therefore starts 55% across and 25%
    /// down graphRect. With square set, the height fraction copies the width fraction.
    /// </summary>
    private Rect ConvertRectToGraphArea(Rect theValueRect, bool square)
    {
        float valueWidth = axisMax.x - axisMin.x;
        float x = (theValueRect.x - axisMin.x) / valueWidth;
        float width = theValueRect.width / valueWidth;

        float valueHeight = axisMax.y - axisMin.y;
        float height;
        if (square)
        {
            height = width;
        }
        else
        {
            height = theValueRect.height / valueHeight;
        }

        float y = 1 - (((theValueRect.y - axisMin.y) / valueHeight) + height);
        Rect rect = new Rect(graphRect.x + (graphRect.width * x), graphRect.y + (graphRect.height * y), graphRect.width * width, graphRect.height * height);
        return rect;
    }

    /// <summary>
    /// This stores only the value rect; the next LayoutAll fills in its screen rect.
    /// </summary>
    public void SetArea(int areaIndex, string theName, Rect theValueRect, Color theColor, Color theColorChange)
    {
        area[areaIndex] = new Area(theName, theValueRect, theColor, theColorChange);
        guiNeedsRefresh = true;
    }

    /// <summary>
    /// Color and activity affect only the tint, so these setters request no relayout.
    /// </summary>
    public void SetAreaColor(int areaIndex, Color theColor)
    {
        area[areaIndex].color = theColor;
    }

    public void SetAreaAmountActive(int areaIndex, float theActive)
    {
        area[areaIndex].amountActive = theActive;
    }

    /// <summary>
    /// theRect gives the dot's center, and shifting by half the size stores the top-left corner.
    /// For example, a 0.1-wide dot at 0 gets x = -0.05. The color starts fully transparent, so this
    /// dot is invisible until a color is set.
    /// </summary>
    public void SetDot(int dotIndex, string theName, Rect theRect, int theGroup)
    {
        theRect.x -= theRect.width / 2;
        theRect.y -= theRect.height / 2;
        dot[dotIndex] = new Dot(theName, theRect, new Color(0, 0, 0, 0), theGroup);
        guiNeedsRefresh = true;
    }

    public void SetDotWithColor(int dotIndex, string theName, Rect theRect, Color theColor, int theGroup)
    {
        theRect.x -= theRect.width / 2;
        theRect.y -= theRect.height / 2;
        dot[dotIndex] = new Dot(theName, theRect, theColor, theGroup);
        guiNeedsRefresh = true;
    }

    /// <summary>
    /// Tests only a core of the dot. The screen rect is shrunk to 15% of its width and height
    /// around its center before Calc.RectsIntersect. For example, a 20-pixel dot becomes 3 pixels
    /// wide, offset 8.5 pixels from its edge. The test reads graphRect values, so it reflects the
    /// last layout or move.
    /// </summary>
    public bool DotOverSquare(int dotIndex, int areaIndex)
    {
        Rect dotRect = dot[dotIndex].graphRect;
        float sizeAdjust = 0.15f;
        float newWidth = sizeAdjust * dotRect.width;
        float newHeight = sizeAdjust * dotRect.height;
        dotRect.x += (dotRect.width - newWidth) / 2;
        dotRect.width = newWidth;
        dotRect.y += (dotRect.height - newHeight) / 2;
        dotRect.height = newHeight;
        return (Calc.RectsIntersect(dotRect, area[areaIndex].graphRect));
    }

    /// <summary>
    /// Uses the same centering as SetDot, but recomputes the screen rect at once from the current
    /// graphRect instead of waiting for a relayout. Calls made while paused are dropped, not
    /// queued.
    /// </summary>
    public void MoveDotToWithColor(int dotIndex, float theX, float theY, Color theColor)
    {
        if (paused)
        {
            return;
        }
        dot[dotIndex].rect.x = theX - (dot[dotIndex].rect.width / 2);
        dot[dotIndex].rect.y = theY - (dot[dotIndex].rect.height / 2);
        dot[dotIndex].graphRect = ConvertRectToGraphArea(dot[dotIndex].rect, true);
        dot[dotIndex].color = theColor;
    }

    /// <summary>
    /// Works like MoveDotToWithColor but keeps the dot's current color.
    /// </summary>
    public void MoveDotTo(int dotIndex, float theX, float theY)
    {
        if (paused)
        {
            return;
        }
        dot[dotIndex].rect.x = theX - (dot[dotIndex].rect.width / 2);
        dot[dotIndex].rect.y = theY - (dot[dotIndex].rect.height / 2);
        dot[dotIndex].graphRect = ConvertRectToGraphArea(dot[dotIndex].rect, true);
    }

    public bool GetGroupEnabled(int groupIndex)
    {
        return groupEnabled[groupIndex];
    }

    public void SetGroupEnabled(int groupIndex, bool theGroupEnabled)
    {
        groupEnabled[groupIndex] = theGroupEnabled;
    }

    /// <summary>
    /// Builds the styles from GUI.skin, which Unity only provides during OnGUI; this is why
    /// PassOnGUI calls it on demand. Fonts are loaded as "Fonts/DIN &lt;size&gt;", with the box
    /// font chosen by bounds width: 28 above 800, 24 above 600, 16 above 450, and 14 otherwise.
    /// </summary>
    private void LayoutAll()
    {
        boxStyle = new GUIStyle(GUI.skin.GetStyle("box"));
        boxStyle.alignment = TextAnchor.MiddleCenter;
        boxStyle.clipping = TextClipping.Overflow;
        toggleStyleX = new GUIStyle(GUI.skin.GetStyle("label"));
        toggleStyleY = new GUIStyle(GUI.skin.GetStyle("label"));
        toggleStyleVolatile = new GUIStyle(GUI.skin.GetStyle("toggle"));
        toggleStyleX.alignment = TextAnchor.MiddleLeft;
        toggleStyleX.clipping = TextClipping.Overflow;
        toggleStyleX.wordWrap = true;
        toggleStyleY.alignment = TextAnchor.MiddleLeft;
        toggleStyleY.clipping = TextClipping.Overflow;
        toggleStyleVolatile.alignment = TextAnchor.MiddleLeft;
        toggleStyleVolatile.clipping = TextClipping.Overflow;
        float toggleFontSize;
        if (bounds.width > 800)
        {
           boxStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + bigLabelSize.ToString());
            labelStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + smallLabelSize.ToString());
            toggleFontSize = mediumLabelSize;
        }
        else if (bounds.width > 600)
        {
            boxStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + mediumLabelSize.ToString());
            labelStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + smallLabelSize.ToString());
            toggleFontSize = smallLabelSize;
        }
        else if (bounds.width > 450)
        {
            boxStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + smallLabelSize.ToString());
            labelStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + labelSize.ToString());
            toggleFontSize = labelSize;
        }
        else
        {
           boxStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + labelSize.ToString());
            labelStyle.font = (Font)Resources.Load("Fonts/" + "DIN " + labelSize.ToString());
            toggleFontSize = labelSize;
        }
        toggleStyleX.font = (Font)Resources.Load("Fonts/" + "DIN " + toggleFontSize.ToString());
        toggleStyleY.font = (Font)Resources.Load("Fonts/" + "DIN " + toggleFontSize.ToString());
        toggleStyleVolatile.font = (Font)Resources.Load("Fonts/" + "DIN " + toggleFontSize.ToString());
        // The plotting area is 90% of bounds, centered. Every area and dot rect below is converted
        // against it.
        graphRect = Calc.SizeRectInRect(bounds, 0.9f, 0.9f, Calc.Align.CenterCenter, new Vector2(0, 0), 0, true);
        // The x label gets the width of one letter with word wrap on, so its spaced letters stack
        // vertically to the left of the graph at mid height.
        float toggleWidth = toggleStyleX.CalcSize(new GUIContent("V")).x;
        float toggleHeight = 14;
        xToggleRect = new Rect(graphRect.x - 8 - (toggleWidth * 0.8f), graphRect.y + (graphRect.height / 2) - toggleHeight, toggleWidth, toggleHeight);
        // The weak-emotions toggle sits just above the graph's top-left corner. It shares that row
        // with the y label, which is centered above the graph using the label's measured width.
        volatileToggleRect = new Rect(graphRect.x, graphRect.y - (toggleHeight * 1.4f), toggleWidth, toggleHeight);
        toggleWidth = toggleStyleY.CalcSize(new GUIContent(yLabel)).x;
        yToggleRect = new Rect(graphRect.x + (graphRect.width / 2) - (toggleWidth / 2), graphRect.y - (toggleHeight * 1.4f), toggleWidth, toggleHeight);
        // Areas keep their own height, while dots are converted as squares.
        for (int i = 0; i < numAreas; i++)
        {
            area[i].graphRect = ConvertRectToGraphArea(area[i].rect, false);
        }
        for (int i = 0; i < numDots; i++)
        {
            dot[i].graphRect = ConvertRectToGraphArea(dot[i].rect, true);
        }
        guiNeedsRefresh = false;
    }

    /// <summary>
    /// Must be called from OnGUI each frame, because it both lays out on demand and draws.
    /// </summary>
    public void PassOnGUI()
    {
        if (guiNeedsRefresh)
        {
            LayoutAll();
        }
        GUI.DrawTexture(bounds, backgroundImage);
        if (showAxes)
        {
            GUI.DrawTexture(graphRect, graphBackgroundImage);
        }
        for (int i = 0; i < numAreas; i++)
        {

            // Area highlighting follows dot 0 only. When dot 0 overlaps, 0.25 is added to the
            // activity factor. With white at alpha 0.3, overColor alpha 0.7 and activity 1, alpha
            // becomes 0.3 + 0.7 * 1.25 = 1.175.
            if (numDots > 0 && DotOverSquare(0, i))
            {
                GUI.color = area[i].color + (area[i].overColor * (area[i].amountActive + 0.25f));
            }
            else
            {
                GUI.color = area[i].color + (area[i].overColor * area[i].amountActive);
            }
            GUI.Box(area[i].graphRect, area[i].name, boxStyle);
        }
        for (int i = 0; i < numDots; i++)
        {
            // Dots whose group is disabled are skipped entirely, labels included.
            if (groupEnabled[dot[i].group])
            {
                GUI.color = dot[i].color;
                GUI.DrawTexture(dot[i].graphRect, dotImage);
                if (dot[i].name != string.Empty)
                {
                    // The label starts just right of the dot and one dot height above it. It is
                    // 200 pixels wide and two dot heights tall.
                    GUI.Label(new Rect(dot[i].graphRect.x + dot[i].graphRect.width, dot[i].graphRect.y - dot[i].graphRect.height, 200, dot[i].graphRect.height * 2), dot[i].name, labelStyle);
                }
            }
        }
        // Resets the tint so later GUI calls, the axis labels included, are drawn untinted.
        GUI.color = new Color(1, 1, 1, 1);
        if (showAxes)
        {
            GUI.Label(xToggleRect, xLabel, toggleStyleX);
            GUI.Label(yToggleRect, yLabel, toggleStyleY);
        }
        // Local state changes on every click, but SVSetEmoOption is sent only while the client is
        // connected. A click made while disconnected is not resent later.
        bool volatileToggleRaw = GUI.Toggle(volatileToggleRect, volatileOn, "Include Weak Emotions", toggleStyleVolatile);
        if (volatileToggleRaw != volatileOn)
        {
            volatileOn = volatileToggleRaw;
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                if (volatileOn)
                {
                    SVClient.instance.SVSetEmoOption(1);
                }
                else
                {
                    SVClient.instance.SVSetEmoOption(0);
                }
            }
        }
    }

    /// <summary>
    /// This virtual hook here only unpauses dot movement.
    /// </summary>
    public virtual void Start()
    {
        Resume();
    }

    public void Stop()
    {
        Pause();
    }

    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }

    public Rect GraphRect
    {
        get
        {
            return graphRect;
        }
        private set { }
    }

}
