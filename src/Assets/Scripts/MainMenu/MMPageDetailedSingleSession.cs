/*
 * Shows a detailed review of the current session: a title block, one time plot per physiological
 * measurement inside a scroll view, an optional table of per-sub-session statistics under each
 * plot, and a back button to the session review page. InitPage picks the measurement list, builds
 * the styles and title text, and attaches one PlotGraph per measurement to a camera GameObject.
 * The page starts in the Loading section, where PassOnGUIPage polls the session summary and the
 * sub-session queries on each GUI pass and switches to Main once they are ready. LayoutPage then
 * stacks each plot, its optional table and a margin down the scroll content, and CleanupPage
 * destroys the GameObject that holds the plots.
 */
using UnityEngine;
using System.Collections;
using System;

public class MMPageDetailedSingleSession : MMPageBase
{
    /// <summary>
    /// Loading shows only a centred wait message; Main shows the title, graphs and back button. The
    /// page moves from Loading to Main once, and Ready reports true only in Main.
    /// </summary>
    public enum PageSection { Loading, Main }
    PageSection currentSection = PageSection.Loading;

    // rect stuff
    Rect scrollRect = new Rect(0,0,0,0);
    /// <summary>
    /// Virtual content size of the scroll view; only width and height are ever set, so content
    /// coordinates start at 0,0 and every graph, title and table rect is placed in that space.
    /// </summary>
    Rect scrollAreaRect = new Rect(0,0,0,0);
    Rect titleRect = new Rect(0,0,0,0);
    Rect loadingRect = new Rect(0,0,0,0);
    Rect leftSideTextRect = new Rect(0,0,0,0);

    // buttons
    RollButton backButton = new RollButton();
    /// <summary>
    /// On a 1920-pixel-wide screen the back button is 192 wide and, at ratio 2, 96 high.
    /// </summary>
    float backButtonPercentX = 0.1f;    // button width as percent of page width
    float backButtonRatio = 2.0f;       // button width to height ratio


    // styles
    GUIStyle titleStyle = new GUIStyle();
    GUIStyle graphBGStyle = new GUIStyle();
    GUIStyle graphTitleStyle = new GUIStyle();
    GUIStyle graphLegendStyle = new GUIStyle();
    GUIStyle loadingTextStyle = new GUIStyle();
    /// <summary>
    /// Size part of the font resource loaded for graph titles, giving "Fonts/DIN 24".
    /// </summary>
    const int originalGraphTitleFontSize = 24;

    // how many graphs to display at once - used to calculate the height of each graph rect
    const int graphNumPerScroll = 1;

    // loading
    static readonly string loadingText = "loading, please wait...";

    // variables
    Vector2 scrollPos = new Vector2(0, 0);
    /// <summary>
    /// Reset to 4 in InitPage and raised to at most 7; every per-graph array is sized by it, and
    /// index i of each array refers to the same measurement.
    /// </summary>
    int graphNum = 4; // the number of graphs -- 4 baseline, plus bvp and scl + sclst if applicable
    string titleText;
    string leftSideText = String.Empty;
    SVSession session;

    // graph data
    Texture graphBG;

    /// <summary>
    /// Filled by LayoutPage in scroll-content coordinates: the plot panel on the right, and in the
    /// column to its left the title above its stats text.
    /// </summary>
    Rect[] graphRects;
    Rect[] graphTitleRect;
    Rect[] graphStatsRect;

    /// <summary>
    /// Row 0 holds each graph's title, row 1 its average/minimum/maximum text; the column is the
    /// graph index.
    /// </summary>
    string[,] graphLegend;

    float graphRectHeight;
    float graphMarginsYPercent = 0.1f;  // space between graphs = rect height * this var
    float graphRectXPercent = 0.75f;     // %this var of scroll area width
    float graphMarginY;
    float graphMarginRight = 0.05f;      // %this var of whitespace on right
    const float statTableMarginYPercent = 0.04f;
    float statTableMarginY;

    // for the line graphs //

    PlotGraph[] plotGraph;

    // graph status stuff (for if graph fails to display)
    string[] graphStatus;
    /// <summary>
    /// A zero height means the plot has data and no status label is drawn; otherwise the rect
    /// covers the plot area and shows the no-data message.
    /// </summary>
    Rect[] graphStatusRect;

    GUIStyle graphStatusStyle;
    Font originalGraphTitleFont;
	/// <summary>
	/// Holds the camera and all PlotGraph components; created in InitPage and destroyed in
	/// CleanupPage.
	/// </summary>
	GameObject go;
    /// <summary>
    /// Set once in InitPage; they decide graphNum and which IDs are appended to measurementIDs.
    /// </summary>
    bool useSCL = false;
    bool useBVP = false;

    /// <summary>
    /// Handed to every PlotGraph as its CommentsToIgnore.
    /// </summary>
    static readonly string[] commentsToIgnore = 
    {
        "Error measuring heart rate (movement error)"
    };

    /// <summary>
    /// Stays null until the sub-session queries are issued in the Loading section; once set, it and
    /// subSessionStatTables have graphNum entries indexed like measurementIDs, and a null table
    /// entry means no table is shown for that graph.
    /// </summary>
    SubSessionReview.ResultSet[] subSessionStats = null;
    string[] measurementIDs = null;
    CellGridView[] subSessionStatTables = null;
    /// <summary>
    /// Incremented each time a table is built for a graph.
    /// </summary>
    int statTableCount = 0;


    /// <summary>
    /// Prepares everything except layout: channel flags, graph count, styles, title and left-side
    /// text, the per-graph arrays, measurement IDs and plot components. LayoutPage and
    /// PassOnGUIPage index these arrays up to graphNum, so all of them are sized here.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
    {
        if (SVSession.currentSession != null)
        {
            session = SVSession.currentSession;
        } else
        {
            // With no current session the navigator is sent back to the session review page.
            Debug.Log("session is not initialized to use");
            MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
        }

        
        if( SVClient.instance != null )
        {
            // In simulation or review mode the client's availability flags can be false while the
            // session still holds the channels, so the session's own measurements are checked as
            // well.
            bool sim = SVClient.instance.IsSimulation || SVClient.instance.GetRunMode() == SVClient.RunMode.Review;
            useSCL = SVClient.instance.SCLAvailable;
            useBVP = SVClient.instance.BVPAvailable;

            if (!useSCL || !useBVP)
            {
                if (sim && session != null)
                {
                    System.Collections.ArrayList measurements = session.GetMeasurements();
                    foreach (SVSession.SessionMeasurement measurement in measurements)
                    {
                        if (!useSCL && measurement.ID == "WDSCL")
                        {
                            useSCL = true;
                        }

                        if (!useBVP && measurement.ID == "WDZ17")
                        {
                            useBVP = true;
                        }

                        // Scanning stops as soon as both channels have been found.
                        if (useSCL && useBVP)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // Example: SCL and BVP both present give 4 + 2 + 1 = 7 graphs; neither gives 4.
        graphNum = 4;
        if (useSCL)
        {
            graphNum += 2;
        }
        if (useBVP)
        {
            graphNum++;
        }

        // Fonts are chosen by size through the resource name.
        titleStyle.font = (Font)Resources.Load("Fonts/DIN 18");
        titleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.UpperRight;

        originalGraphTitleFont = (Font)Resources.Load("Fonts/DIN " + originalGraphTitleFontSize);
        graphTitleStyle.font = originalGraphTitleFont;
        graphTitleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphTitleStyle.clipping = TextClipping.Overflow;
        graphTitleStyle.alignment = TextAnchor.LowerRight;

        graphLegendStyle.font = (Font)Resources.Load("Fonts/DIN 14");
        graphLegendStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphLegendStyle.clipping = TextClipping.Overflow;
        graphLegendStyle.alignment = TextAnchor.UpperRight;
        graphLegendStyle.wordWrap = true;
        
        // Load the images and initialize the styles after they're loaded
        graphBG = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMGraphBG");
        // A label drawn with graphBGStyle paints this texture as the graph panel background.
        graphBGStyle.normal.background = (Texture2D)graphBG;


        // Initialize the page content (labels and titles)
        titleText = String.Format("Detailed Session Review for {0}\r\n",ActiveUser.instance.GetName());

        // Convert.ToDateTime throws a FormatException when the session date text is not a
        // recognisable date.
        DateTime date = System.Convert.ToDateTime(session.GetDate());

        titleText += String.Format("Session on {0} at {1}\r\n", date.ToShortDateString(), date.ToShortTimeString());
        // Third title line is the duration in words, such as "1 hour 2 minutes 6 seconds".
        titleText += SecondsToLongTimeString(session.GetDuration());

        string desc = session.GetFeedbackString();
		Debug.Log (desc);
		// Swaps the capitalised and lower-case smoothness words in the feedback for the project's
		// configured words, the same word the smoothness graph title uses.
		if(desc.IndexOf("Smoothness") > 0){
			Debug.Log ("has Smoothness");
			desc = desc.Replace ("Smoothness",ProjectSettings.Instance.SmoothnessWordCapital);
		}
		if(desc.IndexOf("smoothness") > 0){
			Debug.Log ("has smoothness");
			desc = desc.Replace ("smoothness",ProjectSettings.Instance.SmoothnessWord);
		}
		Debug.Log (desc);
			leftSideText = String.Empty;
            if (desc != string.Empty)
            {
                leftSideText = "Training: ";
                leftSideText += desc;
            }

            // Difficulty levels are added only when the feedback does not mention Skin Conductance
            // Level; a line break separates the two parts only when both are present.
            if (desc.IndexOf("Skin Conductance Level") < 0)
            {
                string levels = session.GetDifficultyLevelsString();
                if (levels != string.Empty)
                {
                    if (leftSideText != string.Empty)
                    {
                        leftSideText += "\r\n";
                    }
                    leftSideText += "Difficulty: ";
                    leftSideText += levels;
                }
            }

        graphRects = new Rect[graphNum];
        graphTitleRect = new Rect[graphNum];
        graphStatsRect = new Rect[graphNum];

        graphLegend = new string[2, graphNum];

        // init the line graphs
        plotGraph = new PlotGraph[graphNum];

        // init the measurementID array
        int measurementNum = 0;
        // The order here is the graph order from top to bottom: four baseline channels, then BVP,
        // then the two SCL channels. The entries added match the increments to graphNum above, so
        // every slot gets an ID.
        measurementIDs = new string[graphNum];
        measurementIDs[measurementNum++] = "WDHRVLFP";  // lf/hf plot
        measurementIDs[measurementNum++] = "WDHRS";       // hrs plot
        measurementIDs[measurementNum++] = "WDZ00SECONDSPERBREATH";  // breathing plot
        measurementIDs[measurementNum++] = "WDHRA";       // mean ibi plot
        if (useBVP)
        {
            measurementIDs[measurementNum++] = "WDZ17";      // bvp plot
        }
        if( useSCL )
        {
            measurementIDs[measurementNum++] = "WDSCL";     // scl plot
            measurementIDs[measurementNum++] = "WDSCLST";     // sclst plot
        }

        // init the GameObject
		go = new GameObject("ECGGraph");
		// clearFlags Nothing keeps this camera from clearing what has already been drawn.
		go.AddComponent("Camera");
		Camera cam = (Camera)go.GetComponent("Camera");
		cam.clearFlags = CameraClearFlags.Nothing;
		for( int i = 0; i < graphNum; i++ )
		{
			// Every plot is a component on the same GameObject, so destroying go in CleanupPage
			// removes all of them.
			plotGraph[i] = (PlotGraph)go.AddComponent("PlotGraph");
			plotGraph[i].CommentsToIgnore = commentsToIgnore;
		}
		

        // init the loading text
        loadingTextStyle.font = (Font)Resources.Load("Fonts/DIN 16");
        loadingTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
        loadingTextStyle.clipping = TextClipping.Overflow;
        loadingTextStyle.alignment = TextAnchor.MiddleLeft;
        loadingTextStyle.wordWrap = true; 

        // init the local status vars
        graphStatusRect = new Rect[graphNum];
        graphStatus = new string[graphNum];
        // A copy of the graph title style, centred on one line, for the message drawn over an
        // empty plot.
        graphStatusStyle = new GUIStyle(graphTitleStyle);
        graphStatusStyle.wordWrap = false;
        graphStatusStyle.alignment = TextAnchor.MiddleCenter;

    }
    
    /// <summary>
    /// Plots get init(session) only on the first Main layout; later layouts only reposition them.
    /// </summary>
    bool graphsInitialized = false;

    // Full-screen layout: the title, one plot per measurement (with its sub-session table below it)
    // in a scroll view, and the back button.
    public override void LayoutPage()
    {
        // Layout is recomputed from the full screen size on every call.
        mainContentRect = new Rect(0f, 0f, Screen.width, Screen.height);

        switch (currentSection)
        {
        case PageSection.Loading:
            // The loading text is measured at its natural size and centred on the screen.
            Vector2 v = loadingTextStyle.CalcSize(new GUIContent(loadingText));
            loadingRect = Calc.AlignRectInRect(new Rect(0f, 0f, v.x, v.y), mainContentRect, Calc.Align.CenterCenter, new Vector2(0f, 0f));
            break;

        case PageSection.Main:
            titleRect = Calc.SizeRectInRect(mainContentRect, 0.95f, 0.12f, Calc.Align.TopLeft, new Vector2(0f, 0f));
            leftSideTextRect = titleRect;
            scrollRect = Calc.SizeRectInRect(mainContentRect, 0.95f, 1.0f, Calc.Align.CenterLeft, new Vector2(0f, 0f));
            // The scroll view begins under the title and loses the title's height.
            scrollRect.y += titleRect.height;
            scrollRect.height -= titleRect.height;

            backButton.Init(RollButton.Type.Default, "back");
            float backButtonWidth = mainContentRect.width * backButtonPercentX;
            float backButtonHeight = backButtonWidth / backButtonRatio;
            // Example: a 96-high button takes 211.2 off the scroll height; the button is then
            // placed one button height below the scroll view, flush with its right edge.
            scrollRect.height -= backButtonHeight * 2.2f;
            backButton.rect = new Rect(scrollRect.x + scrollRect.width - backButtonWidth, scrollRect.y + scrollRect.height + backButtonHeight,
                                       backButtonWidth, backButtonHeight);
            backButton.Build();

            // With graphNumPerScroll at 1, each plot panel is as tall as the visible scroll area,
            // so one plot fills the view at a time.
            graphRectHeight = scrollRect.height / graphNumPerScroll;
            graphMarginY = graphRectHeight * graphMarginsYPercent;
            statTableMarginY = graphRectHeight * statTableMarginYPercent;
            // Content is 16 narrower than the view so the vertical scrollbar does not cover it.
            scrollAreaRect.width = scrollRect.width - 16; // the 16 is for the bar at the right

            float y = 0f;
            for (int i = 0; i < graphNum; i++)
            {
                graphRects[i].width = scrollAreaRect.width * graphRectXPercent;
                graphRects[i].height = graphRectHeight;
                // Example with a content width of 1000: the plot is 750 wide at x 200, its right
                // edge at 950 leaves the 5% right margin, and the title column to its left is 190
                // wide.
                graphRects[i].x = scrollAreaRect.width * (1.0f - graphMarginRight) - graphRects[i].width;
                graphRects[i].y = y;
                // The title takes the top fifth of the left column and the stats text the rest.
                graphTitleRect[i] = new Rect(0f, y, graphRects[i].x * 0.95f, graphRectHeight * 0.2f);
                graphStatsRect[i] = new Rect(0f, y + graphTitleRect[i].height, graphTitleRect[i].width, graphRectHeight - graphTitleRect[i].height);

                // The measurement type is set before init runs on the first pass.
                plotGraph[i].measureType = GetMeasurementType(measurementIDs[i]);
                plotGraph[i].typeAxisX = PlotGraph.AxisXLabelType.AutoTimeStamps;
                if (!graphsInitialized)
                {
                    plotGraph[i].init(session);
                }
                // The plot draws in the central 90% by 80% of its panel.
                plotGraph[i].mainRect = Calc.SizeRectInRect(graphRects[i], 0.9f, 0.8f, Calc.Align.CenterCenter, new Vector2(0f, 0f));
                plotGraph[i].layout();

                graphLegend[0, i] = GetGraphTitle(measurementIDs[i]);
                graphLegend[1, i] = String.Format("Average: {0}\r\nMinimum: {1}\r\nMaximum: {2}", FormatTrend(measurementIDs[i], "Avg"),
                                                  FormatTrend(measurementIDs[i], "Min"), FormatTrend(measurementIDs[i], "Max"));

                // An empty plot gets the no-data message over its drawing area; otherwise a zero
                // height hides the status label.
                if (!plotGraph[i].Empty)
                {
                    graphStatusRect[i].height = 0;
                }
                else
                {
                    graphStatus[i] = "No data were recorded for this channel";
                    graphStatusRect[i] = plotGraph[i].mainRect;
                }

                y += graphRectHeight;
                // A built table is framed under the plot after a statTableMarginY gap, and its
                // Bounds height is read after Frame is set. Example with a 500-high panel: 20
                // table gap and 50 between graphs.
                if (subSessionStatTables != null && subSessionStatTables[i] != null)
                {
                    subSessionStatTables[i].Frame = new Rect(graphRects[i].x, y + statTableMarginY, graphRects[i].width, graphRectHeight);
                    y += statTableMarginY + subSessionStatTables[i].Bounds.height;
                }
                y += graphMarginY;
            }
            graphsInitialized = true;
            // The margin after the last graph is dropped. Example: four 500-high graphs without
            // tables give y = 4 × 550 = 2200 and a content height of 2150.
            scrollAreaRect.height = y - graphMarginY;
            break;
        }
    }

    /// <summary>
    /// WDHRA and any ID not listed fall through to AverageHeartRate.
    /// </summary>
    private static PlotGraph.MeasurementsType GetMeasurementType(string measurementID)
    {
        switch (measurementID)
        {
            case "WDHRVLFP": return PlotGraph.MeasurementsType.AverageSmoothness;
            case "WDHRS": return PlotGraph.MeasurementsType.HeartRate;
            case "WDZ00SECONDSPERBREATH": return PlotGraph.MeasurementsType.SecondsPerBreath;
            case "WDZ17": return PlotGraph.MeasurementsType.BVPAmplitude;
            case "WDSCL": return PlotGraph.MeasurementsType.SCL;
            case "WDSCLST": return PlotGraph.MeasurementsType.SCLST;
        }
        return PlotGraph.MeasurementsType.AverageHeartRate;
    }

    /// <summary>
    /// WDHRA and any ID not listed fall through to the average heart rate title.
    /// </summary>
    private static string GetGraphTitle(string measurementID)
    {
        switch (measurementID)
        {
            case "WDHRVLFP": return "Heart Rate " + ProjectSettings.Instance.SmoothnessWordCapital + ", %";
            case "WDHRS": return "Heart Rate, bpm";
            case "WDZ00SECONDSPERBREATH": return "Breath Time, seconds per breath";
            case "WDZ17": return "Pulse Amplitude";
            case "WDSCL": return "Skin Conductance Level, uSiemens";
            case "WDSCLST": return "Sweat Stability, %";
        }
        return "Average Heart Rate, bpm";
    }

    // One trend of a measurement of the session, as a percent for percent measurements.
    private string FormatTrend(string measurementID, string trendID)
    {
        // A measurement marked IsPercent is shown as a whole percent, so 0.456 becomes "46%"; any
        // other value keeps up to two decimals, so 72.345 gives "72.35" and 60 gives "60".
        float value = session.GetTrendValue(measurementID, trendID);
        foreach (SVSession.SessionMeasurement measurement in session.GetMeasurements())
        {
            if (measurement.ID == measurementID && measurement.IsPercent)
            {
                return String.Format("{0:0}%", value * 100f);
            }
        }
        return value.ToString("0.##");
    }

    public override void PassOnGUIPage()
    {
	
        // Draws with the rects LayoutPage computed for the current section.
        switch(currentSection)
		{
		case PageSection.Main:
	        // Both labels share titleStyle in the same rect, so its alignment is switched before
	        // each: right for the title block, left for the training text.
	        titleStyle.alignment = TextAnchor.UpperRight;
	        GUI.Label( titleRect, titleText, titleStyle );
	        titleStyle.alignment = TextAnchor.UpperLeft;
	        GUI.Label( leftSideTextRect, leftSideText, titleStyle );

	        // check for scroll action
	        if( Event.current.type == EventType.ScrollWheel )
	        {
	            // The wheel delta is added to scrollPos before BeginScrollView, which receives the
	            // updated position.
	            scrollPos.y += Event.current.delta.y;
	        }


	        // render all the graphs
	        scrollPos = GUI.BeginScrollView( scrollRect, scrollPos, scrollAreaRect );
	        // Each graph is drawn in order: background, plot, title, stats, the no-data message
	        // when set, then its table if one was built.
	        for( int i = 0; i < graphNum; i++ )
	        {
	            // render the background
	            GUI.Label( graphRects[i], string.Empty, graphBGStyle );

	            // render the graph
	            plotGraph[i].render();

	            // render the label and stats
	            GUI.Label( graphTitleRect[i], graphLegend[0, i], graphTitleStyle );
	            GUI.Label( graphStatsRect[i], graphLegend[1, i], graphLegendStyle );

	            if( graphStatusRect[i].height > 0 )
	                GUI.Label( graphStatusRect[i], graphStatus[i], graphStatusStyle );

                if (subSessionStatTables != null && subSessionStatTables[i] != null)
                {
                    subSessionStatTables[i].Render();
                }
	        }

	        GUI.EndScrollView();


	        // render the back button
	        if( backButton.GUIButton() )
	        {
	            // open that screenerooni
	            MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
	        }
	        break;

		case PageSection.Loading:
			// render the loading text
	        GUI.Label( loadingRect, loadingText, loadingTextStyle );
	
	        // Runs on every GUI pass while loading; nothing happens until the session summary
	        // reports Ready.
	        SessionReview.Summary summary = SessionReview.GetCurrentSummary();
	        if (summary.CurrentState == SessionReview.Summary.State.Ready)
	        {
                bool ready = true;

                // Passes after the queries were issued: wait for every result set, then build the
                // tables.
                if (subSessionStats != null)
                {
                    SubSessionReview subSessionReview = SVClient.instance.GetSubSessionReview(summary);
                    if (subSessionReview != null)
                    {
                        for (int i = 0; i < graphNum; i++)
                        {
                            // Any result set not yet ready keeps the page loading; tables already
                            // built on this pass stay built because of the null check below, so
                            // each table is built only once.
                            if (!subSessionStats[i].Ready)
                            {
                                ready = false;
                                break;
                            }

                            if (subSessionStatTables[i] == null)
                            {
                                // Only a result set the review can advance gets a table; otherwise
                                // the entry stays null and no table is shown.
                                if (subSessionReview.CanAdvance(subSessionStats[i]))
                                {
                                    subSessionStatTables[i] = new CellGridView();
                                    statTableCount++;

                                    CellGridView.Column subSessionNameColumn = CreateSubSessionStatsColumn(subSessionStatTables[i], "Name", true, true);
                                    subSessionNameColumn.PercentWidth = 0.25f;
                                    subSessionNameColumn.CellAlignment = TextAnchor.MiddleLeft;

                                    CellGridView.Column subSessionStartTimeColumn = CreateSubSessionStatsColumn(subSessionStatTables[i], "Start Time", true, false);
                                    CellGridView.Column subSessionLengthColumn = CreateSubSessionStatsColumn(subSessionStatTables[i], "Length", true, false);

                                    // Column j is created for statistic value j, so indexing
                                    // measurementTypeColumns by the cast Statistic below lands on
                                    // the matching header.
                                    const int statisticsTypeCount = (int)SubSessionReview.SubSession.Measurement.Statistic.Count;
                                    CellGridView.Column[] measurementTypeColumns = new CellGridView.Column[statisticsTypeCount];

                                    for (int j = 0; j < statisticsTypeCount; j++)
                                    {
                                        measurementTypeColumns[j] = CreateSubSessionStatsColumn(subSessionStatTables[i],
                                            GetSubSessionMeasurementStatisticUserFriendlyName((SubSessionReview.SubSession.Measurement.Statistic)j), true, false);
                                    }

                                    int lastSubSessionIndex = -1;
                                    CellGridView.Row row = null;
                                    // Results for one sub-session are expected one after another;
                                    // a new row starts when the sub-session index changes.
                                    // Example: results (0, Average), (0, Max), (1, Average) give
                                    // two rows, the first with Average and Max filled.
                                    while (subSessionReview.Advance(subSessionStats[i]))
                                    {
                                        if (lastSubSessionIndex != subSessionStats[i].SubSessionIndex)
                                        {
                                            row = subSessionStatTables[i].AddRow(string.Empty);
                                            lastSubSessionIndex = subSessionStats[i].SubSessionIndex;

                                            row.SetCellValue(subSessionNameColumn, subSessionStats[i].SubSessionName);

                                            // Times are rounded to whole seconds first, so 12.4 to
                                            // 75.6 gives a start of 12 and a length of 76 − 12 =
                                            // 64.
                                            int beginTime = Mathf.RoundToInt(subSessionStats[i].SubSessionStartTime);
                                            int endTime = Mathf.RoundToInt(subSessionStats[i].SubSessionEndTime);

                                            row.SetCellValue(subSessionStartTimeColumn, Calc.GetTimeLabel(beginTime));
                                            row.SetCellValue(subSessionLengthColumn, Calc.GetTimeLabel(endTime - beginTime));
                                        }

                                        if (row != null)
                                        {
                                            row.SetCellValue(measurementTypeColumns[(int)subSessionStats[i].Statistic],
                                                subSessionStats[i].StatisticValue.ToString("F2"));
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                else
                {
                    // First pass after the summary is ready: when connected and a sub-session
                    // review exists, one query per measurement is issued and the page stays
                    // loading; otherwise ready stays true and Main opens without tables.
                    bool isConnected = SVClient.instance != null && SVClient.instance.IsConnected();
                    if (isConnected)
                    {
                        SubSessionReview subSessionReview = SVClient.instance.GetSubSessionReview(summary);
                        if (subSessionReview != null)
                        {
                            ready = false;
                            subSessionStats = new SubSessionReview.ResultSet[graphNum];
                            subSessionStatTables = new CellGridView[graphNum];

                            for (int i = 0; i < graphNum; i++)
                            {
                                subSessionStats[i] = subSessionReview.ProcessQuery(string.Empty, measurementIDs[i]);
                            }
                        }
                    }
                }

                // Sets guiNeedsLayout alongside the section switch so the page is laid out for
                // Main.
                if (ready)
                {
                    currentSection = PageSection.Main;
                    guiNeedsLayout = true;
                }
	        }
	        break;
		}
	}

    public override void CleanupPage()
    {
		// Destroying the GameObject also removes its camera and PlotGraph components.
		Destroy (go);
    }

    /// <summary>
    /// Splits a seconds count into hours, minutes and rounded seconds. Example: "3725.6" gives 1
    /// hour, then 125.6 gives 2 minutes, then 5.6 rounds to 6, so "1 hour 2 minutes 6 seconds".
    /// Zero gives an empty string, and float.Parse throws a FormatException on text it cannot
    /// parse.
    /// </summary>
    private string SecondsToLongTimeString(string secondsText)
    {
        float timeTotal = float.Parse(secondsText);
        int seconds = 0;
        int minutes = 0;
        int hours = 0;
        string measuredTotal = String.Empty;

        if (timeTotal >= 3600)
        {
            hours = (int)(timeTotal / 3600);
            timeTotal -= hours * 3600;
        }
        if (timeTotal >= 60)
        {
            minutes = (int)(timeTotal / 60);
            timeTotal -= minutes * 60;
        }

        if (timeTotal < 60)
        {
            seconds = Mathf.RoundToInt(timeTotal);
        }

        if (hours > 0)
        {
            measuredTotal = (hours > 1) ? String.Format("{0} hours ", hours) : String.Format("{0} hour ", hours);
        }

        // Minutes are written, even as zero, whenever hours are, and seconds whenever either is.
        if (minutes > 0 || hours > 0)
        {
            measuredTotal += (minutes != 1) ? String.Format("{0} minutes ", minutes) : String.Format("{0} minute ", minutes);
        }

        if (seconds > 0 || minutes > 0 || hours > 0)
        {
            measuredTotal += (seconds != 1) ? String.Format("{0} seconds", seconds) : String.Format("{0} second", seconds);
        }

        return measuredTotal;
    }

    /// <summary>
    /// Applies the shared header and cell colours and 14-point fonts; the other two overloads call
    /// this one and then set width or word wrap.
    /// </summary>
    private static CellGridView.Column CreateSubSessionStatsColumn(CellGridView gridView, string headerTitle)
    {
        CellGridView.Column column = gridView.AddColumn(headerTitle, string.Empty);

        Color headerBackgroundColor = MMComponentFactory.Instance.BaseColor;
        headerBackgroundColor.a = 0.6f;
        column.HeaderBackgroundColor = headerBackgroundColor;

        Color headerTextColor = Color.white;
        headerTextColor.a = 0.8f;
        column.HeaderTextColor = headerTextColor;

        column.CellBackgroundColor = Color.clear;
        column.CellTextColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);

        column.HeaderFontSize = 14;
        column.CellFontSize = 14;

        return column;
    }

    /// <summary>
    /// Adds a column with the shared styling and sets its PercentWidth.
    /// </summary>
    private static CellGridView.Column CreateSubSessionStatsColumn(CellGridView gridView, string headerTitle, float percentWidth)
    {
        CellGridView.Column column = CreateSubSessionStatsColumn(gridView, headerTitle);
        column.PercentWidth = percentWidth;
        return column;
    }

    /// <summary>
    /// Adds a column with the shared styling and sets header and cell word wrap.
    /// </summary>
    private static CellGridView.Column CreateSubSessionStatsColumn(CellGridView gridView, string headerTitle, bool wordWrapHeader, bool wordWrapCells)
    {
        CellGridView.Column column = CreateSubSessionStatsColumn(gridView, headerTitle);
        column.WordWrapHeader = wordWrapHeader;
        column.WordWrapCells = wordWrapCells;
        return column;
    }

    /// <summary>
    /// Header text for each statistic column; a value outside the six listed returns the marker
    /// string.
    /// </summary>
    private static string GetSubSessionMeasurementStatisticUserFriendlyName(SubSessionReview.SubSession.Measurement.Statistic statistic)
    {
        switch (statistic)
        {
            case SubSessionReview.SubSession.Measurement.Statistic.Average:
                return "Average";
            case SubSessionReview.SubSession.Measurement.Statistic.Max:
                return "Max";
            case SubSessionReview.SubSession.Measurement.Statistic.Min:
                return "Min";
            case SubSessionReview.SubSession.Measurement.Statistic.Change:
                return "Change";
            case SubSessionReview.SubSession.Measurement.Statistic.Start:
                return "Start";
            case SubSessionReview.SubSession.Measurement.Statistic.End:
                return "End";
        }

        return "UNKNOWN STATISTIC!";
    }

    /// <summary>
    /// Reports ready only after the Loading section has switched to Main.
    /// </summary>
    public override bool Ready
    {
        get
        {
            return currentSection == PageSection.Main;
        }
    }
}
