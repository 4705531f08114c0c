/*
 * Shows the review of one recorded session: a loading message until the session arrives, then a
 * title, user and history buttons, a plotted graph of average smoothness, a suggestion text and a
 * bottom navigation bar. InitPage loads styles, builds the history dropdown and creates a camera
 * object that carries the PlotGraph. The page starts in Loading because that is the enum's default
 * value. PassUpdate asks the server once for the current summary's file; when the client reports a
 * parsed session, PassUpdate gives it to the graph and switches to Main. LayoutPage computes every
 * rectangle for the current page and PassOnGUIPage draws from them, so layout has to run again
 * after a page switch. Picking a history entry restarts the review for that category or item and
 * reopens the multi-session page, and CleanupPage destroys the graph object.
 */
using System;
using UnityEngine;

/// <summary>
/// MainMenu page for the review of one session.
/// </summary>
public class MMPageSessionReview : MMPageBase
{
	/* members */

	private enum Page
	{
		/// <summary>
		/// Default value, so a newly created page shows the loading text until PassUpdate switches
		/// to Main.
		/// </summary>
		Loading,
		Main,
	}

	private Texture reviewBGImage;
	private Texture graphBGImage;

	private Rect reviewBGRect = new Rect(0, 0, 0, 0);
	/// <summary>
	/// Fractions of mainContentRect that the review background covers: 90% of the width and 77% of
	/// the height.
	/// </summary>
	private float backgroundPercentX = 0.9f;
	private float backgroundPercentY = 0.77f;

	private Rect graphBGRect = new Rect(0, 0, 0, 0);

	private string sessionReviewTitle = "Session Review";
	private string sessionNameTitle = string.Empty;
	
	private string titleText;

	private Rect titleRect = new Rect(0, 0, 0, 0);
	private Rect reviewRect = new Rect(0, 0, 0, 0);
	
	private string suggestionText = string.Empty;
	private Rect suggestionRect = new Rect(0, 0, 0, 0);

	private string textAvgSmothness;
	private Rect avgTextRect = new Rect(0, 0, 0, 0);

	/// <summary>
	/// Drawn twice in each GUI pass: once without input, under the history popup, and again with
	/// input only while the popup is hidden.
	/// </summary>
	private MMReviewNavigationBar navBar = new MMReviewNavigationBar();
	private float backButtonPercentX = 0.1f;
	/// <summary>
	/// Back-button width as a fraction of content width, and its width-to-height ratio; a content
	/// width of 1000 gives a 100 x 50 band for the nav bar.
	/// </summary>
	private float backButtonRatio = 2.0f;

    private RollButton userButton = new RollButton();

    private RollButton moreInfoButton = new RollButton();

    private Page currentPage;

    private Rect loadingRect = new Rect(0, 0, 0, 0);
    private string loadingText;
    /// <summary>
    /// Height of the user and history buttons, as a fraction of the review background height.
    /// </summary>
    private float upperButtonsPercentY = 0.1f;

    private PlotGraph plotGraph;

    private GUIStyle titleStyle = new GUIStyle();
    private GUIStyle reviewSectionStyle = new GUIStyle();
    private GUIStyle suggestionTextStyle = new GUIStyle();
    private GUIStyle avgTextStyle = new GUIStyle();

    /// <summary>
    /// Holds the graph camera and the PlotGraph component; CleanupPage destroys it.
    /// </summary>
    private GameObject go;
    private Rect graphRect;

    private Section historySection;

    private SVSession session;

    /// <summary>
    /// Cleared after the first request, so each page instance asks for the session only once.
    /// </summary>
    private bool requestSessionFromServer = true;

    /// <summary>
    /// State of the history dropdown: the button that opens it, the popup itself, and one entry per
    /// popup row. Entries are stored in the order the rows were added, so a row index from the
    /// popup indexes itemData directly.
    /// </summary>
    private struct Section
    {
        public RollButton button;
        public DropdownList popUp;
        public SectionItem[] itemData;
    }

    /// <summary>
    /// categoryItemIndex is -1 for the All row and for whole-category rows; otherwise it is the
    /// item's index within its category. category holds the category name that is passed to
    /// SessionReview.BeginReview.
    /// </summary>
    private struct SectionItem
    {
        public string text;
        public DropdownList.Item self;
        public int categoryItemIndex;
        public string category;
    }

	/* methods */
    private static readonly string[] commentsToIgnore = { "Error measuring heart rate (movement error)" };

    /// <summary>
    /// Must run before LayoutPage or the GUI passes, because they use the popup, graph and session
    /// created here.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
	{
        // textures
		reviewBGImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/UserBackground");
		graphBGImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHistoryLighten");

        // styles
        titleStyle.font = (Font)Resources.Load("Fonts/DIN 26");
        titleStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        titleStyle.clipping = TextClipping.Overflow; 
        titleStyle.alignment = TextAnchor.UpperLeft; 


        avgTextStyle.font = (Font)Resources.Load("Fonts/DIN 20");
        avgTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
        avgTextStyle.clipping = TextClipping.Overflow;
        avgTextStyle.alignment = TextAnchor.MiddleLeft;

        historySection.button = new RollButton();

        // count the history entries
        CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
        // Starts at 1 for the All row. Each category of interest that exists adds rows: the
        // graph-trainings category adds one; any other adds one for itself plus one per item, or
        // nothing when it has no items. Example: a category with 3 items plus the graph category
        // gives 1 + 4 + 1 = 6.
        int itemCount = 1;
        string[] categoriesOfInterest = ProjectSettings.Instance.CategoriesOfInterest;
        foreach (string categoryName in categoriesOfInterest) {
            if (sessionCategories.Exists(categoryName)) {
                SessionCategories.Category category = sessionCategories.Get(categoryName);
                if (category.Name != sessionCategories.GetGraphTrainings().Name) {
                    if (category.GetItemCount() > 0)
                        itemCount += 1 + category.GetItemCount();
                } else {
                    itemCount++;
                }
            }
        }
        
        historySection.popUp = new DropdownList();
        historySection.popUp.TipIsAtBottom = false;
        historySection.popUp.IsScrollable = true;
        historySection.popUp.Visible = false;
        historySection.itemData = new SectionItem[itemCount];

        historySection.itemData[0].text = "All";
        historySection.itemData[0].self = historySection.popUp.Add(historySection.itemData[0].text);
        historySection.itemData[0].categoryItemIndex = -1;
        historySection.itemData[0].category = historySection.itemData[0].self.Text;

        // Rows are filled in this order: All at 0, then categories, then items, which matches the
        // order of the popUp.Add calls.
        int idx = 1;

        // categories, sorted by name
        SectionItem[] categoryItems = new SectionItem[categoriesOfInterest.Length];
        Debug.Log(categoriesOfInterest.Length);
        int count = 0;
        foreach (string categoryName in categoriesOfInterest) {
            // Adds one row per category of interest, in the order of the settings list before
            // sorting.
            SessionCategories.Category category = sessionCategories.Get(categoryName);
            categoryItems[count].text = category.UserFriendlyName;
            categoryItems[count].category = category.Name;
            count++;
        }
        // Sorting by display name lists the categories alphabetically; each struct carries its
        // category name through the sort.
        SortItemsByText(categoryItems);

        foreach (SectionItem item in categoryItems) {
            historySection.itemData[idx].text = item.text;
            historySection.itemData[idx].self = historySection.popUp.Add(item.text);
            historySection.itemData[idx].categoryItemIndex = -1;
            historySection.itemData[idx].category = item.category;
            idx++;
        }

        // category items, sorted by name
        int totalItemCount = 0;
        // Sizes the item array to hold every item of every non-graph category; the graph-trainings
        // category adds no item rows.
        foreach (string categoryName in categoriesOfInterest) {
            SessionCategories.Category category = sessionCategories.Get(categoryName);
            if (category.Name != sessionCategories.GetGraphTrainings().Name)
                totalItemCount += category.GetItemCount();
        }

        count = 0;
        SectionItem[] subItems = new SectionItem[totalItemCount];
        foreach (string categoryName in categoriesOfInterest) {
            SessionCategories.Category category = sessionCategories.Get(categoryName);
            if (category.Name != sessionCategories.GetGraphTrainings().Name) {
                int categoryItemCount = category.GetItemCount();
                for (int itemIndex = 0; itemIndex < categoryItemCount; itemIndex++) {
                    SessionCategories.Category.Item categoryItem = category.GetItem(itemIndex);
                    subItems[count].text = categoryItem.UserFriendlyName;
                    // The index within the category is kept because BeginReview takes the category
                    // name plus this index, not the display text.
                    subItems[count].categoryItemIndex = itemIndex;
                    subItems[count].category = category.Name;
                    count++;
                }
            }
        }
        // Items from all categories are sorted together by display name, so items of different
        // categories interleave.
        SortItemsByText(subItems);

        foreach (SectionItem item in subItems) {
            historySection.itemData[idx].text = item.text;
            historySection.itemData[idx].self = historySection.popUp.Add(item.text);
            historySection.itemData[idx].categoryItemIndex = item.categoryItemIndex;
            historySection.itemData[idx].category = item.category;
            idx++;
        }

        
        suggestionTextStyle.font = (Font)Resources.Load("Fonts/DIN 16");
        suggestionTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
        suggestionTextStyle.clipping = TextClipping.Overflow;
        suggestionTextStyle.alignment = TextAnchor.MiddleLeft;
        suggestionTextStyle.wordWrap = true;
        // Initial text; LayoutPage replaces it with GetTotalsSuggestion on each Main layout.
        suggestionText = "You're getting better with these techniques. Keep challenge yourself with different games. It's OK to revisit \"the coach\" for refreshers on techniques.Keep it up, you're doing really well!";

        

        // graph
        go = new GameObject("ECGGraph");
        go.AddComponent("Camera");
        Camera cam = (Camera)go.GetComponent("Camera");
        // With CameraClearFlags.Nothing, the graph camera draws over the existing frame instead of
        // clearing it.
        cam.clearFlags = CameraClearFlags.Nothing;
        plotGraph = (PlotGraph)go.AddComponent("PlotGraph");
        
        plotGraph.showAxisXLabels = true;
        plotGraph.showAxisYLabels = true;
        plotGraph.axisYLabelsManual = false;
        plotGraph.typeAxisX = PlotGraph.AxisXLabelType.AutoSessionDateAndDuration;
        plotGraph.measureType = PlotGraph.MeasurementsType.AverageSmoothness;
        plotGraph.pointSize = 5;
        plotGraph.AAsize = 1.5f;
        plotGraph.graphColor = new Color(1.0f, 0.4f, 0.0f, 0.95f);  //Orange

        // Placeholder session until PassUpdate assigns SVSession.currentSession.
        session = new SVSession();

        // Set once here; PassOnGUIPage checks IsMoreInfoEnabled again on every pass before drawing
        // the button.
        moreInfoButton.active = SessionReview.IsMoreInfoEnabled();

        plotGraph.CommentsToIgnore = commentsToIgnore;
    }

    /// <summary>
    /// Sorts in place, ascending by text, using string.Compare (culture-aware and case-sensitive).
    /// Each position i is compared with every later one and swapped when the later text sorts
    /// first. This is O(n²) and not stable; empty or one-element arrays skip the loop.
    /// </summary>
    private static void SortItemsByText(SectionItem[] items)
    {
        for (int i = 0; i < items.Length - 1; i++) {
            for (int j = i + 1; j < items.Length; j++) {
                if (string.Compare(items[i].text, items[j].text) > 0) {
                    SectionItem swap = items[i];
                    items[i] = items[j];
                    items[j] = swap;
                }
            }
        }
    }

	/// <summary>
	/// Called when the page needs layout; PassUpdate sets guiNeedsLayout after switching to Main.
	/// Only the current page's rectangles are recomputed.
	/// </summary>
	public override void LayoutPage() 
	{
        switch (currentPage) {
            case Page.Main:

                // get rects and offsets
                reviewBGRect = Calc.SizeRectInRect(mainContentRect, backgroundPercentX, backgroundPercentY, Calc.Align.CenterCenter, new Vector2(0.0f, 20.0f), 0.0f, true);
                // The margin is 3% of the background width. For example, a width of 1000 gives 30,
                // so reviewRect is inset 60 on the left and 36 on top, is 910 wide, and is 66
                // shorter.
                int reviewBGRectOffset = Mathf.RoundToInt(reviewBGRect.width - (reviewBGRect.width * 0.97f));
                reviewRect.x = reviewBGRect.x + (reviewBGRectOffset*2);
                reviewRect.y = reviewBGRect.y + (reviewBGRectOffset*1.2f);
                reviewRect.width = reviewBGRect.width - (reviewBGRectOffset*3);
                reviewRect.height = reviewBGRect.height - (reviewBGRectOffset*2.2f);

                // header
                titleText = sessionReviewTitle;

                // The title becomes "Session Review: <name>" only when a session name is set.
                if (sessionNameTitle != string.Empty)
                    titleText = titleText + ": " + sessionNameTitle;

                // The title rect is sized to the rendered text, so the user buttons start right
                // below it.
                Vector2 titleSize = titleStyle.CalcSize(new GUIContent(titleText));


                titleRect.x = reviewRect.x;
                titleRect.y = reviewRect.y;
                titleRect.width = titleSize.x;
                titleRect.height = titleSize.y;

                // select user and history
                float sectionButtonY = reviewRect.y + titleRect.height + reviewBGRectOffset;
                // The two buttons share 90% of the review width: the user button takes 60.3% after
                // a 5.5% inset, and the history button sits directly to its right at 40%. With 910
                // wide that is 819, giving about 494 and 328 px.
                float sectionButtonsWidth = reviewRect.width - (reviewRect.width * 0.10f);

                // Init and Build run on every layout, so the user name is read from ActiveUser
                // each time.
                userButton.Init(RollButton.Type.UserName, ActiveUser.instance.GetName());
                userButton.rect = new Rect(reviewRect.x + reviewRect.width * 0.055f,
                                           sectionButtonY,
                                           sectionButtonsWidth * 0.603f,
                                           upperButtonsPercentY * reviewBGRect.height);
                userButton.Build();

                historySection.button.Init(RollButton.Type.History, "history");
                historySection.button.rect = new Rect(userButton.rect.x + userButton.rect.width,
                                                      sectionButtonY,
                                                       sectionButtonsWidth * 0.4f,
                                                       upperButtonsPercentY * reviewBGRect.height);
                historySection.button.Build();
                

                // graph background rect
                graphBGRect.x = reviewRect.x;
                graphBGRect.y = userButton.rect.y + userButton.rect.height;
                // The graph background spans the button row plus the left inset; its height comes
                // from mainContentRect, not reviewRect.
                graphBGRect.width = sectionButtonsWidth + (reviewRect.width * 0.055f);
                graphBGRect.height = mainContentRect.height * 0.35f;

                historySection.popUp.Frame = mainBackgroundRect;
                // The offset is reset before TipRect is read. It is then recomputed relative to
                // mainBackgroundRect: x is the history button's left edge plus the tip's centre,
                // and y is the button's bottom minus the tip height and 2 px.
                historySection.popUp.Offset = new Vector2(0.0f, 0.0f);

                Rect tipRect = historySection.popUp.TipRect;
                Vector2 offset = new Vector2(historySection.button.rect.x - mainBackgroundRect.x + tipRect.x + tipRect.width / 2.0f,
                                             (historySection.button.rect.y - mainBackgroundRect.y + historySection.button.rect.height) - tipRect.height - 2.0f);
                historySection.popUp.Offset = offset;
                
                // suggestions
                suggestionRect = Calc.SizeRectInRect(reviewRect, 0.75f, 0.2f, Calc.Align.BottomLeft, new Vector2(0.0f, 0.0f), 0.0f, true);

                // suggestion text
                suggestionText = GetTotalsSuggestion();

                // The back-button band is 10% of the content width and half as tall (ratio 2); for
                // example, 800 wide gives 80 x 40. The nav bar sits on the bottom edge of
                // reviewRect, at the size it reports for that height.
                float backButtonWidth = mainContentRect.width * backButtonPercentX;
                float backButtonHeight = backButtonWidth / backButtonRatio;
                Vector2 navSize = navBar.GetSizeThatFits(new Vector2(reviewRect.width, backButtonHeight));
                navBar.Frame = new Rect(reviewRect.x, 
                                        (reviewRect.y + reviewRect.height) - backButtonHeight,
                                        navSize.x,
                                        navSize.y);

                // plotgraph
                graphRect = Calc.SizeRectInRect(graphBGRect, 0.94f, 0.6f, Calc.Align.TopCenter, new Vector2(0.0f, Mathf.RoundToInt(graphBGRect.height * 0.15f)), 0.0f, true);
                // The graph area is 94% x 60% of the graph background, top-centred and pushed down
                // by 15% of its height. layout() runs before GetGraphRect is read for the Clinical
                // View button.
                plotGraph.mainRect = graphRect;
                plotGraph.layout();

                // show more button
                float moreWidth = mainContentRect.width * 0.16f;
                // The Clinical View button is 16% of the content width and a fifth as tall, placed
                // directly above the graph's plotting rect.
                float moreHeight = moreWidth / 5.0f;
                moreInfoButton.rect = new Rect(plotGraph.GetGraphRect().x, plotGraph.GetGraphRect().y - moreHeight, moreWidth, moreHeight);
                moreInfoButton.Init(RollButton.Type.DefaultSmall, "Clinical View");
                moreInfoButton.Build();


                // avg smoothness text
                float avgSmoothness = session.GetTrendValue("WDHRVLFP", "Avg");
                // The label reads "<subtype or type> - Avg. <word>: N%", with the trend average
                // scaled to a rounded percent; for example, 0.734 gives 73%.
                if (session.GetSessionSubType() != string.Empty)
                    textAvgSmothness = session.GetSessionSubType() + " - ";
                else
                    textAvgSmothness = session.GetSessionType() + " - ";
                textAvgSmothness += string.Format("Avg. " + ProjectSettings.Instance.SmoothnessWordCapital + ": {0}%", Mathf.RoundToInt(avgSmoothness * 100.0f));

                avgTextRect.x = graphRect.x;
                avgTextRect.y = graphRect.y + graphRect.height;
                avgTextRect.width = graphRect.width;
                // The average label fills the gap from the graph's bottom to the bottom of the
                // graph background.
                avgTextRect.height = (graphBGRect.height + graphBGRect.y) - avgTextRect.y;
                
                break;

            case Page.Loading:

                loadingText = "loading, please wait...";

                // The loading text is measured with the suggestion style it is drawn in, then
                // centred in mainContentRect.
                Vector2 loadingTextSize = suggestionTextStyle.CalcSize(new GUIContent(loadingText));
                loadingRect.width = loadingTextSize.x;
                loadingRect.height = loadingTextSize.y;
                loadingRect = Calc.AlignRectInRect(loadingRect,
                                             mainContentRect,
                                             Calc.Align.CenterCenter, 
                                             new Vector2(0.0f, 0.0f),
                                             true);           
                
                break;

        }


	}

	/// <summary>
	/// Picks one of nine messages from the current summary. An average of 0.70 or more gets
	/// "great", below 0.30 suggests returning to the coach, and anything between gets "good".
	/// Within each band, an end-minus-start change of at most 0.05 either way counts as steady, a
	/// larger rise as improved, and anything else as dropped. Example: avg 0.75, start 0.60, end
	/// 0.80 is a change of 0.20, giving the improved text with 75%, 60% and 80%. {0:0} rounds to
	/// whole numbers.
	/// </summary>
	private string GetTotalsSuggestion()
	{

		SessionReview.Summary summary = SessionReview.GetCurrentSummary();

		float avgValue;
		summary.TryGetValue(SessionReview.SummaryValue.HRVAvg, out avgValue);

		float startValue;
		summary.TryGetValue(SessionReview.SummaryValue.startHRV, out startValue);

		float endValue;
		summary.TryGetValue(SessionReview.SummaryValue.HRVLast, out endValue);

		if (avgValue >= 0.70f)
		{
			
			if (Mathf.Abs(endValue-startValue) <= 0.05f)
			{
				return "You're doing great!  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " stayed around {0:0}% during the session. ", avgValue*100.0f);
			}
			if (endValue-startValue > 0.0f) 
			{
				return "You're doing great!  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, which improved from {1:0}% in the beginning of the session to {2:0}% at the end of the session.",avgValue*100.0f,startValue*100.0f,endValue*100.0f);
			}
			else 
			{
				return "You're doing great!  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but dropped from {1:0}% at the beginning to {2:0}% at the end of the session.  If this happens often you may be trying too hard or need a break.",avgValue*100.0f,startValue*100.0f,endValue*100.0f);
			}
		}
		
		if (avgValue < 0.30f)
		{
			if (Mathf.Abs(endValue-startValue) <= 0.05f)
			{
				return "Your average " + ProjectSettings.Instance.SmoothnessWord + " indicates that it may be useful to return to the coach or techniques.  \r\n" + 
					string.Format("Your average stayed around {0:0}% during the session.",avgValue*100.0f);
			}
			if (endValue-startValue>0.0f)
			{
				return string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but improved during the session from from {1:0}% at the beginning of the session to {2:0}% at the end of the session.  \r\nYou're on the right track.  Keep training!",avgValue*100.0f,startValue*100.0f,endValue*100.0f);
			}
			else
			{
				return "Your average " + ProjectSettings.Instance.SmoothnessWord + " indicates that it may be useful to return to the coach or techniques.  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but dropped from {1:0}% at the beginning to {2:0}% at the end of the session.",avgValue*100.0f,startValue*100.0f,endValue*100.0f);
			}
		}

		if (Mathf.Abs(endValue-startValue) <= 0.05f)
		{
			return "You're doing good!  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " stayed around {0:0}% during the session. ", avgValue*100.0f);
		}
		if (endValue-startValue > 0.0f) 
		{
			return "You're doing good!  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, which improved from {1:0}% in the beginning of the session to {2:0}% at the end of the session.",avgValue*100.0f,startValue*100.0f,endValue*100.0f);
		}
		else 
		{
			return "You're doing good!  \r\n" + string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but dropped from {1:0}% at the beginning to {2:0}% at the end of the session.  If this happens often you may be trying too hard or need a break.",avgValue*100.0f,startValue*100.0f,endValue*100.0f);
		}

	}

	/// <summary>
	/// Runs on every update. In Loading, it requests the summary's file once the summary is Ready
	/// and the client is connected; the flag limits this to one request.
	/// </summary>
	public override void PassUpdate() 
	{
        if (currentPage == Page.Loading) {
            SessionReview.Summary summary = SessionReview.GetCurrentSummary();
            if (
                requestSessionFromServer && 
                summary.CurrentState == SessionReview.Summary.State.Ready &&
                SVClient.instance != null && 
                SVClient.instance.IsConnected()
                ) 
            {
                SVClient.instance.RequestSessionFromServer(summary.FileName);
                requestSessionFromServer = false;
            }
        }

        // Not limited to Loading: whenever the connected client reports a parsed session, the page
        // takes SVSession.currentSession, reinitialises the graph, switches to Main and requests
        // layout.
        if (SVClient.instance != null && SVClient.instance.IsConnected() && SVClient.instance.IsSessionParsed()) {
            session = SVSession.currentSession;
            plotGraph.init(session);
            currentPage = Page.Main;
            guiNeedsLayout = true;
        }          
        
    }

	/// <summary>
	/// Draws the session review page
	/// </summary>
	public override void PassOnGUIPage() 
	{

        // Backgrounds are drawn first, then the controls and the graph; the history popup comes
        // after the controls it may overlap.
        switch (currentPage) {
            case Page.Main:
                // background
                GUI.DrawTexture(reviewBGRect, reviewBGImage);
                GUI.DrawTexture(graphBGRect, graphBGImage);

                // title
                GUI.Label(titleRect, titleText, titleStyle);


                // user and history
                userButton.GUIButton();
                
                if (!historySection.popUp.Visible) {
                    historySection.button.GUIButton();
                } else {
                    historySection.button.GUIButtonAsBox();
                }

                // nav bar
                navBar.AcceptsUserInput = false;
                // First nav bar pass, with input off: the bar shows behind an open popup but
                // ignores clicks.
                navBar.OnGUI();

                // suggestions
                GUI.Label(suggestionRect, suggestionText, suggestionTextStyle);

                // plotgraph
                plotGraph.render();
                GUI.Label(avgTextRect, textAvgSmothness, avgTextStyle);

                // show more button;
                if (SessionReview.IsMoreInfoEnabled()) {
                    // A click opens the detailed single-session page.
                    if (moreInfoButton.GUIButton()) {
                        MainMenuNav.instance.Open(MainMenuNav.MMPage.DetailedSingleSession);
                    }
                }
                
                // history popup
                bool overHistoryButton = historySection.button.Over();

                // Hovering over the history button opens the popup.
                if (overHistoryButton)
                    historySection.popUp.Visible = true;

                SVGUIElement.State popUpState = historySection.popUp.OnGUI();
                // A row picked while the popup is open closes it and is handled at once.
                // Otherwise, when the pointer is away from the button, the popup stays open only
                // while the pointer hovers over or presses it.
                if (historySection.popUp.Visible && historySection.popUp.LastSelectedItemIndex >= 0) {
                    historySection.popUp.Visible = false;
                    SectionButtonClicked(historySection.popUp.LastSelectedItemIndex);
                } else {
                    if (!overHistoryButton)
                        historySection.popUp.Visible = popUpState == SVGUIElement.State.Hover || popUpState == SVGUIElement.State.Active;
                }

                // Second nav bar pass, with input on, only while the popup is closed so a click
                // cannot reach both; Back returns to the multi-session page.
                if (!historySection.popUp.Visible) {
                    navBar.AcceptsUserInput = true;
                    navBar.OnGUI();

                    if (navBar.LastClickedButton == MMReviewNavigationBar.ButtonEnum.Back)
                        MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
                }

                break;

            case Page.Loading:

                GUI.Label(loadingRect, loadingText, suggestionTextStyle);
                break;
        }
        
	}

	public override void CleanupPage() 
	{
        // Destroys the camera and graph object made in InitPage.
        UnityEngine.Object.Destroy(go);
	}

    /// <summary>
    /// btn is a popup row index. A valid row ends the current review and begins one for that row's
    /// category and item index (-1 for All and for whole categories). The multi-session page opens
    /// in every case, even for an out-of-range index.
    /// </summary>
    private void SectionButtonClicked(int btn)
    {
        Debug.Log("Button clicked: " + btn + "; MaxButton: " + historySection.itemData.Length + ";");
        if (btn >= 0 && btn < historySection.itemData.Length) {
            SessionReview.EndReview();
            SessionReview.BeginReview(historySection.itemData[btn].category, historySection.itemData[btn].categoryItemIndex);
        }

        MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
    }

    /// <summary>
    /// True only after a session has been parsed and the page has switched to Main.
    /// </summary>
    public override bool Ready { get { return currentPage == Page.Main; } }
}
