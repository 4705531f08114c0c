using UnityEngine;
using System;


/// <summary>
/// Detailed Multi Session Review page
/// </summary>
public partial class MMPageDetailedMultiSession : MMPageBase
{
    public enum PageSection { Loading, Main }
    PageSection currentSection = PageSection.Loading;


    // rect stuff
    Rect scrollRect = new Rect(0,0,0,0);
    Rect scrollAreaRect = new Rect(0,0,0,0);
    Rect titleRect = new Rect(0,0,0,0);
    Rect loadingRect = new Rect(0,0,0,0);

    
    // buttons
    RollButton backButton = new RollButton();
    float backButtonPercentX = 0.1f;    // button width as percent of page width
    float backButtonRatio = 2.0f;       // button width to height ratio


    // styles
    GUIStyle titleStyle = new GUIStyle();
    GUIStyle graphBGStyle = new GUIStyle();
    GUIStyle graphTitleStyle = new GUIStyle();
    GUIStyle graphLegendStyle = new GUIStyle();
    GUIStyle suggestionTextStyle = new GUIStyle();
    const int originalGraphTitleFontSize = 18;

    // how many graphs to display at once - used to calculate the height of each graph rect
    const int graphNumPerScroll = 2;

    // loading
    string loadingText;

    // variables
    Vector2 scrollPos = new Vector2(0, 0);
    bool isLoaded = false;
    bool creatingGraphs = false;
    int graphNum = 16; // the number of graphs
    float loadPercent = 0.0f;

    // titles
    string titleText;

    // graph data
    Texture graphBG;

    Rect[] graphRects;
    Rect[] graphTitleRect;
    Rect[] graphStatsRect;

    string[,] graphLegend;

    float graphRectHeight;
    float graphMarginsYPercent = 0.1f;  // space between graphs = rect height * this var
    float graphRectXPercent = 0.75f;     // %this var of scroll area width
    float graphMarginY;
    float graphMarginRight = 0.05f;      // %this var of whitespace on right

    bool useSCL = false;
    bool useBVP = false;

    // for the bar graphs //

    SRBarGraph[] barGraph;
    int createdBarGraphCount;

    // graph status stuff (for if graph fails to display)
    string[] graphStatus;
    Rect[] graphStatusRect;

    GameObject go;
    GUIStyle graphStatusStyle;
    Font originalGraphTitleFont;



    public override void InitPage(MainMenuNav.MMPage page)
    {
        if( SVClient.instance != null )
        {
            bool sim = SVClient.instance.IsSimulation || SVClient.instance.GetRunMode() == SVClient.RunMode.Review;
            useSCL = SVClient.instance.SCLAvailable || sim;
            useBVP = SVClient.instance.BVPAvailable || sim;
        }

        graphNum = 15;
        if( useSCL )
            graphNum += 3;
        if( useBVP )
            graphNum += 1;
        
        titleStyle.font = (Font)Resources.Load("Fonts/DIN 20");
        titleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.UpperRight;

        originalGraphTitleFont = (Font)Resources.Load("Fonts/DIN " + originalGraphTitleFontSize);
        graphTitleStyle.font = originalGraphTitleFont;
        graphTitleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphTitleStyle.clipping = TextClipping.Overflow;
        graphTitleStyle.alignment = TextAnchor.LowerRight;
        graphTitleStyle.wordWrap = true;

        graphLegendStyle.font = (Font)Resources.Load("Fonts/DIN 14");
        graphLegendStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphLegendStyle.clipping = TextClipping.Overflow;
        graphLegendStyle.alignment = TextAnchor.UpperRight;
        graphLegendStyle.wordWrap = true;

        suggestionTextStyle.font = (Font)Resources.Load("Fonts/DIN 16");
        suggestionTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
        suggestionTextStyle.clipping = TextClipping.Overflow;
        suggestionTextStyle.alignment = TextAnchor.MiddleLeft;
        suggestionTextStyle.wordWrap = true;


        // Load the images and initialize the styles after they're loaded
        graphBG = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMGraphBG");
        graphBGStyle.normal.background = (Texture2D)graphBG;


        // Initialize the page content (labels and titles)
        titleText = String.Format("{0} Multi Session Review\r\nfor {1}", SessionReview.GetCurrentCategoryDisplayName(), ActiveUser.instance.GetName());

        graphRects = new Rect[graphNum];
        graphTitleRect = new Rect[graphNum];
        graphStatsRect = new Rect[graphNum];
        graphLegend = new string[2, graphNum];

        // init the graphs
        barGraph = new SRBarGraph[graphNum];

        graphStatusRect = new Rect[graphNum];
        graphStatus = new string[graphNum];
        graphStatusStyle = new GUIStyle(graphTitleStyle);
        graphStatusStyle.wordWrap = false;
        graphStatusStyle.alignment = TextAnchor.MiddleCenter;

        if (!SessionReview.IsActive())
        {
            SessionReview.EndReview();
            SessionReview.BeginLastCategoryReview();
        }

        SessionReview.PreloadSummaries = true;
    }
    
    public override void LayoutPage()
    {
        mainContentRect = new Rect(0f, 0f, Screen.width, Screen.height);
        
        isLoaded = false;
		
		switch(currentSection)
		{
		case PageSection.Loading:
			loadingText = "loading, please wait...";

			// calc loading percent label rect
			Vector2 v = suggestionTextStyle.CalcSize(new GUIContent(loadingText));
			loadingRect.width = v.x;
			loadingRect.height = v.y;
			loadingRect = Calc.AlignRectInRect(loadingRect, mainContentRect, Calc.Align.CenterCenter, new Vector2(0f, 0f));
			break;
		case PageSection.Main:

        // grab the title rect
        titleRect = Calc.SizeRectInRect(mainContentRect, 0.95f, 0.08f, Calc.Align.TopLeft, new Vector2(0f, 0f), 0f );

        // grab the graph rect
        scrollRect = Calc.SizeRectInRect(mainContentRect, 0.95f, 1.0f, Calc.Align.CenterLeft, new Vector2(0f, 0f), 0f );

        // push down scroll rect to account for the space taken for the title
        scrollRect.y += titleRect.height;

        // shrink the scroll area height to account for the title
        scrollRect.height -= titleRect.height;


        // setup the back button
        backButton.Init(RollButton.Type.Default, "done");

        // define back button rect
        float backButtonWidth = mainContentRect.width * backButtonPercentX;
        float backButtonHeight = backButtonWidth / backButtonRatio;

        // shrink the scroll rect from the bottom to make space for the back button
        scrollRect.height -= backButtonHeight * 2.2f;

        backButton.rect = new Rect(scrollRect.x + scrollRect.width - backButtonWidth, scrollRect.y + scrollRect.height + backButtonHeight, 
                                   backButtonWidth, backButtonHeight);

        backButton.Build();
		
        
        // calculate graph rect dimensions
        graphRectHeight = scrollRect.height / graphNumPerScroll;
        graphMarginY = graphRectHeight * graphMarginsYPercent;

        scrollAreaRect.height = (graphRectHeight * graphNum) + (graphMarginY * (graphNum - 1));
        scrollAreaRect.width = scrollRect.width - 16; // the 16 is for the bar at the right

        for( int i = 0; i < graphNum; i++ )
        {
            graphRects[i].y = (i * (graphRectHeight + graphMarginY));
            graphRects[i].height = graphRectHeight;
            graphRects[i].width = scrollAreaRect.width * graphRectXPercent;
            graphRects[i].x = scrollAreaRect.width * (1.0f - graphMarginRight) - graphRects[i].width;
            
            graphTitleRect[i].width = graphRects[i].x * 0.95f;
            graphTitleRect[i].y = graphRects[i].y;
            graphTitleRect[i].height = graphRectHeight * 0.2f;
            
            graphStatsRect[i].width = graphTitleRect[i].width;
            graphStatsRect[i].y = graphTitleRect[i].y + graphTitleRect[i].height;
            graphStatsRect[i].height = graphRectHeight - graphTitleRect[i].height;


            // setup the bar graph
            barGraph[i].showAxisXLabels = false;
            barGraph[i].showAxisYLabels = true;
            barGraph[i].axisYLabelsManual = false;

            if ((!useSCL && useBVP) && (i == (graphNum - 1)))
                barGraph[i].SetDataType(SessionReview.SummaryValue.BVPAmplitudeChange);
            else
                barGraph[i].SetDataType((SessionReview.SummaryValue)i);

            barGraph[i].init();


            // assign all the rect of the graph
            barGraph[i].mainRect = Calc.SizeRectInRect(graphRects[i], 0.9f, 0.8f, Calc.Align.CenterCenter, new Vector2(0f, 0f));

            // have the axis graph layout itself
            barGraph[i].layout();


            // check if the graph is valid -- aka, if data was found
            if( !barGraph[i].Empty )
            {
                // update the status rect
                graphStatusRect[i].height = 0;

            } else
            {
                // update the status label
                graphStatus[i] = "No data were recorded for this channel";

                // update the status rect
                graphStatusRect[i] = barGraph[i].mainRect;
                graphStatusRect[i].y += graphStatusRect[i].height;
                graphStatusRect[i].height = (graphRects[i].y + graphRects[i].height) - graphStatusRect[i].y;


                // calculate the rect containing the status string
                graphStatusStyle.font = originalGraphTitleFont;
                int fontSize;
                Calc.CalcSize(graphStatusStyle, graphStatus[i], new Vector2(graphStatusRect[i].width, graphStatusRect[i].height), 
                              originalGraphTitleFontSize, out fontSize);
            }


        }

        break;
		
		} // end switch
        
    }

    // creates one bar graph component per call, spreading the work over
    // several frames, and defines the graphs once all of them exist
    private void CreateGraphs()
    {
        if( !creatingGraphs )
        {
            // init the GameObject
            go = new GameObject("ECGGraph");
            go.AddComponent("Camera");
            Camera cam = (Camera)go.GetComponent("Camera");
            cam.clearFlags = CameraClearFlags.Nothing;

            creatingGraphs = true;
        }

        if( createdBarGraphCount < graphNum )
        {
            barGraph[createdBarGraphCount] = (SRBarGraph)go.AddComponent("SRBarGraph");
            createdBarGraphCount++;

        } else if( !isLoaded )
        {
            DefineGraphs();
            isLoaded = true;
        }
    }
    
    public override void PassOnGUIPage()
    {
        switch(currentSection)
		{
		case PageSection.Main:
	        GUI.Label( titleRect, titleText, titleStyle );


	        // check for scroll action
	        if( Event.current.type == EventType.ScrollWheel )
	        {
	            scrollPos.y += Event.current.delta.y;
	        }


	        // render all the graphs
	        scrollPos = GUI.BeginScrollView( scrollRect, scrollPos, scrollAreaRect );

	        for( int i = 0; i < graphNum; i++ )
	        {
	            // render the background
	            GUI.Label( graphRects[i], string.Empty, graphBGStyle );

	            // render the graph
	            barGraph[i].Render( scrollPos, ref scrollRect );

	            // render the label and stats
	            GUI.Label( graphTitleRect[i], graphLegend[0, i], graphTitleStyle );
	            GUI.Label( graphStatsRect[i], graphLegend[1, i], graphLegendStyle );

	            if( graphStatusRect[i].height > 0 )
	                GUI.Label( graphStatusRect[i], graphStatus[i], graphStatusStyle );
	        }

	        GUI.EndScrollView();


	        // render the back button
	        if( backButton.GUIButton() )
	        {
	            // open that screenerooni
	            MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
	        }
	        break;
		case PageSection.Loading:
			if (!isLoaded && SessionReview.IsReadyForUse())
			{
				GUI.Label(loadingRect, loadingText, suggestionTextStyle);

				CreateGraphs();
			}
			
			if (isLoaded)
			{
				currentSection = PageSection.Main;
				guiNeedsLayout = true;
			}
			break;
		}
	}

    public override void CleanupPage()
    {
        SessionReview.EndReview();

        for( int i = 0; i < graphNum; i++ )
            Destroy( barGraph[i] );

        Destroy( go );
    }


    public override bool Ready
    {
        get
        {
            return currentSection == PageSection.Main;
        }
    }
}
