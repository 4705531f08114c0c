/*
 * Shows a results page with a two-column bar graph. One bar is the user's "hrv75Percentage"
 * summary value for the "BaseLine" session and the other is the same value for the "SpoonBending"
 * session, each shown as a percentage. PassUpdate fetches the two values from SVClient one after
 * the other, because both are read from the same shared SessionTypeSummary.sessionSummary array
 * after IsSummaryReceived reports true. Each arrival clamps the value to 0..1 and reruns
 * LayoutPage, which recomputes every rectangle and scales each bar by its value. PassOnGUIPage
 * then draws labels with GUI.Label and the bars and grid with GL. InitPage must run before
 * LayoutPage, because layout measures text with titleTextStyle.
 */
using UnityEngine;

public class PageBaselineAndPostMiniGame : PageBase
{
    private GameObject performanceGraph;    
    private LineGraphComplex lineGraph;

    private Rect graphTitleRect = new Rect(0,0,0,0);    // Coordinates for text in graph title
    private Rect graphYAxisLabels = new Rect(0, 0, 0, 0);    // Coordinates for axis labels
    private Rect graphXAXisBaseLine = new Rect(0, 0, 0, 0); // X Label for baseline game
    private Rect graphXAXisSpoonBending = new Rect(0, 0, 0, 0); // X Label for spoon bending game
    /// <summary>
    /// Bar rectangles: laid out as full-height columns, shrunk to the value, then converted with
    /// Calc.RectToGUI for GL drawing.
    /// </summary>
    private Rect graphBarBaseLineRect = new Rect(0,0,0,0);
    private Rect graphBarSpoonBendingRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Copies of the unscaled columns taken before shrinking; Rect is a struct, so later edits to
    /// the bars don't touch them. The big percentage text is centred in these copies.
    /// </summary>
    private Rect baseLineNumbers = new Rect(0, 0, 0, 0);
    private Rect spoonBendingNumbers = new Rect(0, 0, 0, 0);
    private Rect label0Percent = new Rect(0, 0, 0, 0);
    private Rect label50Percent= new Rect(0, 0, 0, 0);
    private Rect label100Percent= new Rect(0, 0, 0, 0);
    /// <summary>
    /// Outline of the plot area, converted for GL, used to draw the frame and the centre divider.
    /// </summary>
    private Rect rectGrid= new Rect(0, 0, 0, 0);

    private Rect graphRect;
    private GUIStyle textStyle;
    private GUIStyle bigTextStyle;

    
    /// <summary>
    /// Kept between 0 and 1 once received. They stay 0 until then, so the bars have zero height and
    /// the labels read "0%".
    /// </summary>
    private float baseLineHRVAverage;
    private float spoonBendingHRVAverage;
    /// <summary>
    /// Request and receive flags drive PassUpdate's steps: request BaseLine, wait for it, then
    /// request SpoonBending, then wait for that.
    /// </summary>
    private bool baseLineHRVAverageReceived;
    private bool baseLineHRVAverageRequested;
    private bool spoonBendingHRVAverageReceived;
    private bool spoonBendingHRVAverageRequested;
    private GUIStyle titleTextStyle;

    public PageBaselineAndPostMiniGame() : base()
    {
    }

    /// <summary>
    /// Builds the three GUIStyles used for labels and for measuring text. LayoutPage reads
    /// titleTextStyle, so it must come after this.
    /// </summary>
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        textStyle = new GUIStyle();
        textStyle.font = (Font)Resources.Load("Fonts/DIN 14");
        textStyle.wordWrap = true;
        textStyle.normal.textColor = new Color(0.1f, 0.1f, 0.0f, 1);
        textStyle.clipping = TextClipping.Overflow;
        textStyle.alignment = TextAnchor.MiddleCenter;

        // Copies textStyle's font, colour and wrapping, and differs only in aligning text to the
        // bottom centre.
        titleTextStyle = new GUIStyle(textStyle);
        titleTextStyle.alignment = TextAnchor.LowerCenter;

        bigTextStyle = new GUIStyle();
        bigTextStyle.font = (Font)Resources.Load("Fonts/DIN 40");
        bigTextStyle.wordWrap = false;
        bigTextStyle.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1);
        bigTextStyle.clipping = TextClipping.Overflow;
        bigTextStyle.alignment = TextAnchor.MiddleCenter;        
    }

    /// <summary>
    /// Recomputes every rectangle from mainContentRect, textMargin and the two current averages. It
    /// is called again whenever a summary arrives, so the bars follow the new values.
    /// </summary>
    public override void LayoutPage()
    {     
        // The graph height is 30% of the content width, not its height. For example, a width of
        // 1000 gives a graph 300 high, and the text area starts one margin above the graph's
        // bottom edge.
        float graphPercentHeight = 0.3f;
        float graphHeight = mainContentRect.width * graphPercentHeight;

        // Graph window size
        graphRect = new Rect(mainContentRect.x, mainContentRect.y, mainContentRect.width, graphHeight);
        mainTextRect = new Rect(mainContentRect.x, mainContentRect.y + graphHeight - textMargin, mainContentRect.width, mainContentRect.height - graphRect.height);

        // Apply generic margins for page
        mainTextRect = Calc.ShrinkRect(mainTextRect, textMargin);
        graphRect = Calc.ShrinkRect(graphRect, textMargin);

        // The y-axis label column is two margins wide, and the plot starts to the right of it.
        float yAxisLabelWidth = 2 * textMargin;
        // The title band sits at the top, with a height equal to the margin less the measured line
        // height of a sample string in the title style.
        graphTitleRect = new Rect(graphRect.x + yAxisLabelWidth, graphRect.y, graphRect.width - yAxisLabelWidth, textMargin - titleTextStyle.CalcSize(new GUIContent("aqAQ")).y);
        graphYAxisLabels = new Rect(graphRect.x, graphRect.y + textMargin, yAxisLabelWidth, graphRect.height - 2 * textMargin);

        // A strip one margin high along the bottom of the graph, split into two halves for the
        // x-axis labels under each bar.
        Rect allGraphRect = new Rect(graphRect.x + yAxisLabelWidth, graphRect.y + (graphRect.height - textMargin), graphRect.width - yAxisLabelWidth, textMargin);
        graphXAXisBaseLine = new Rect(allGraphRect.x, allGraphRect.y, allGraphRect.width / 2, allGraphRect.height);
        graphXAXisSpoonBending = new Rect(allGraphRect.x + allGraphRect.width / 2, allGraphRect.y, allGraphRect.width / 2, allGraphRect.height);

        // The plot area lies between the top and bottom margin bands.
        Rect allGraphs = new Rect(graphRect.x + yAxisLabelWidth, graphRect.y + textMargin, graphRect.width - yAxisLabelWidth, graphRect.height - 2 * textMargin);

        // Each bar is one half of the plot, inset by a margin on both sides. The scaled bar keeps
        // its bottom edge: with a column height of 200 and an average of 0.25, y moves down by 150
        // and the height becomes 50.
        graphBarBaseLineRect = new Rect(allGraphs.x + textMargin, allGraphs.y, allGraphs.width / 2 - 2 * textMargin, allGraphs.height);
        baseLineNumbers = graphBarBaseLineRect;
        graphBarBaseLineRect.y += graphBarBaseLineRect.height * (1 - baseLineHRVAverage);
        graphBarBaseLineRect.height *= baseLineHRVAverage;

        graphBarSpoonBendingRect = new Rect(allGraphs.x + allGraphs.width / 2 + textMargin, allGraphs.y, allGraphs.width / 2 - 2 * textMargin, allGraphs.height);

        // rectGrid is transformed to GUI coordinates, we can't transform the rect graphRect as its a GUI control and has already been laid out by unity.
        rectGrid = Calc.RectToGUI(new Rect(graphYAxisLabels.x + graphYAxisLabels.width, graphYAxisLabels.y, graphXAXisBaseLine.width + graphXAXisBaseLine.width, baseLineNumbers.height));
      
        spoonBendingNumbers = graphBarSpoonBendingRect;
        graphBarSpoonBendingRect.y += graphBarSpoonBendingRect.height * (1 - spoonBendingHRVAverage);
        graphBarSpoonBendingRect.height *= spoonBendingHRVAverage;
                
        // The three y-axis labels are placed at the top, middle and bottom of the label column,
        // each one margin high.
        label100Percent = new Rect(graphYAxisLabels.x, graphYAxisLabels.y, yAxisLabelWidth, textMargin);
        label50Percent = new Rect(graphYAxisLabels.x, graphYAxisLabels.y + graphYAxisLabels.height / 2 - textMargin / 2, yAxisLabelWidth, textMargin);
        label0Percent = new Rect(graphYAxisLabels.x, graphYAxisLabels.y + graphYAxisLabels.height - textMargin, yAxisLabelWidth, textMargin);

        // transform these coords from left handed to right handed coordinate system with (0,0) in bottom left of screen to (0,0) in top left of screen.
        graphBarBaseLineRect = Calc.RectToGUI(graphBarBaseLineRect);
        graphBarSpoonBendingRect = Calc.RectToGUI(graphBarSpoonBendingRect);
        
        // Content
        textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 22");
        titleText = "Results";
        // ProjectSettings words are concatenated in, so they are read again on every layout.
        textBoxText = "You're doing very well!\n\n" +
                      "Compare the " + ProjectSettings.Instance.SmoothnessWord + " of your heart rate when you first started " + ProjectSettings.Instance.ProductName + " to the " + ProjectSettings.Instance.SmoothnessWord + " during the spoon bending game.\n\n" +                      
                      "By passing the spoon bending game, you have unlocked the " + ProjectSettings.Instance.ProductName + " Main Menu, and can start exploring relaxing Environments, fun Games, and additional Coach workshops.\n\n" +
                      "A main menu button is now available in any coach section, located between quit and change user. " + 
                      "If you return to this Coach for review, you will always be able to exit by pressing main menu.\n\n" +
                      "Press main menu to continue.";

        mainText = string.Empty;
    }

    /// <summary>
    /// Draws the axis labels and title, then each bar with its percentage, then the grid lines on
    /// top.
    /// </summary>
    public override void PassOnGUIPage()
    {

        GUI.Label(graphXAXisBaseLine, "Start of Coach", textStyle);
        GUI.Label(graphXAXisSpoonBending, "Spoon Bending", textStyle);
        
        GUI.Label(label0Percent, "0%", textStyle);
        GUI.Label(label50Percent, "50%", textStyle);
        GUI.Label(label100Percent, "100%", textStyle);

        GUI.Label(graphTitleRect, "Your average heart rate " + ProjectSettings.Instance.SmoothnessWord + " when you started the coach and were learning about stress compared with your spoon bending.", titleTextStyle);

        // draw average baseline HRV bar and results
        int avg = Mathf.RoundToInt(baseLineHRVAverage * 100);
        Color color = new Color(0, 1, 0, 0.5f);

        if (avg < 30)
            color = new Color(1, 0, 0, 0.5f);
        else if (avg < 70)
            color = new Color(0, 0, 1, 0.5f);

        DrawBar(graphBarBaseLineRect, color);
        
        // The label uses the full-column rectangle, so the number stays centred in the column
        // whatever the bar height.
        GUI.Label(baseLineNumbers, avg.ToString() + "%", bigTextStyle);
        
        // draw average gameplay HRV bar and results
        avg = Mathf.RoundToInt(spoonBendingHRVAverage * 100);

        color = new Color(0, 1, 0, 0.5f);

        if (avg < 30)
            color = new Color(1, 0, 0, 0.5f);
        else if (avg < 70)
            color = new Color(0, 0, 1, 0.5f);

        DrawBar(graphBarSpoonBendingRect, color);
        GUI.Label(spoonBendingNumbers, avg.ToString() + "%", bigTextStyle);

        // Draw graph lines        
        GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Color(new Color(0, 0, 0, 0.4f));
            float z = 0f;
            GL.Begin( GL.LINES );
            GL.Vertex3(rectGrid.x, rectGrid.y , z); GL.Vertex3(rectGrid.x + rectGrid.width, rectGrid.y, z);
            GL.Vertex3(rectGrid.x + rectGrid.width, rectGrid.y, z); GL.Vertex3(rectGrid.x + rectGrid.width, rectGrid.y + rectGrid.height, z);            
            GL.Vertex3(rectGrid.x + rectGrid.width, rectGrid.y + rectGrid.height, z); GL.Vertex3(rectGrid.x, rectGrid.y + rectGrid.height, z);
            GL.Vertex3(rectGrid.x, rectGrid.y + rectGrid.height, z); GL.Vertex3(rectGrid.x, rectGrid.y, z);
            GL.Vertex3(rectGrid.x + rectGrid.width / 2, rectGrid.y, z); GL.Vertex3(rectGrid.x + rectGrid.width / 2, rectGrid.y + rectGrid.height, z);
            GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Fills a rectangle in pixel coordinates with one colour as a single quad. Push and pop
    /// restore the GL matrices for the drawing that follows.
    /// </summary>
    private void DrawBar(Rect rect, Color color)
    {        
        GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Color(color);
            float z = 0f;
            GL.Begin(GL.QUADS);
            GL.Vertex3(rect.x, rect.y, z);
            GL.Vertex3(rect.x, rect.y + rect.height, z);
            GL.Vertex3(rect.x + rect.width, rect.y + rect.height, z);
            GL.Vertex3(rect.x + rect.width, rect.y, z);
            GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Runs one step per call and never blocks. While the client is missing or disconnected,
    /// nothing happens and the next call retries. After a request, each call only checks
    /// IsSummaryReceived. The SpoonBending request is not sent until the BaseLine value has been
    /// stored, since both values come through the same summary array.
    /// </summary>
    public override void PassUpdate()
    {
        // Get the data we need from the server for the current session screen        
        if(!baseLineHRVAverageReceived)
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                if (!baseLineHRVAverageRequested)
                {
                    baseLineHRVAverageRequested = true;
                    SVClient.instance.SVRequestSummary("BaseLine", string.Empty);
                    Debug.Log("BaseLine summary requested.");
                }
                else if (SVClient.instance.IsSummaryReceived())
                {
                    baseLineHRVAverageReceived = true;
                    // Reads one entry from the shared summary array, indexed by the SummaryType
                    // enum value.
                    baseLineHRVAverage = SessionTypeSummary.sessionSummary[(int)SummaryType.hrv75Percentage];

                    // clip to stay inside graph.
                    if (baseLineHRVAverage > 1)
                        baseLineHRVAverage = 1;
                    else
                        if (baseLineHRVAverage < 0)
                            baseLineHRVAverage = 0;

                    Debug.Log("BaseLine summary received.");
                    
                    // Relayout is needed because the bar rectangles are computed only in
                    // LayoutPage from the stored averages.
                    LayoutPage();
                }
            }
        }
        else
        if(!spoonBendingHRVAverageReceived)
        {
                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    if (!spoonBendingHRVAverageRequested)
                    {
                    spoonBendingHRVAverageRequested = true;
                    SVClient.instance.SVRequestSummary("SpoonBending", string.Empty);
                    Debug.Log("SpoonBending summary requested.");
                }
                else if (SVClient.instance.IsSummaryReceived())
                {
                        spoonBendingHRVAverageReceived = true;
                        // The same read, clamp and relayout as for BaseLine, now for the spoon
                        // bending value.
                        spoonBendingHRVAverage = SessionTypeSummary.sessionSummary[(int)SummaryType.hrv75Percentage];

                        // clip to stay inside graph.
                        if (spoonBendingHRVAverage > 1)
                            spoonBendingHRVAverage = 1;
                        else
                            if (spoonBendingHRVAverage < 0)
                                spoonBendingHRVAverage = 0;

                        Debug.Log("SpoonBending summary received.");
                        
                        LayoutPage();
                    }
                }
        }
    }

    /// <summary>
    /// Runs the base cleanup, then destroys the performanceGraph object.
    /// </summary>
    public override void CleanupPage()
    {
        base.CleanupPage();
        Destroy(performanceGraph);
    }
}
