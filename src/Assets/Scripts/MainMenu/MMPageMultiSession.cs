/*
 * Shows a progress review of recorded sessions: a bar graph, an average-value caption, a
 * suggestion message, and a history dropdown that picks which category or single training to
 * review. InitPage builds the dropdown entries, starts a review through SessionReview, and creates
 * a camera GameObject that carries the SRBarGraph. The page starts in Loading, and PassOnGUIPage
 * polls SessionReview.IsReadyForUse to switch to Main and request a layout. LayoutPage then sizes
 * every rect from mainContentRect. When a dropdown entry is chosen, the review is restarted and
 * barGraphNeedsResetting is set; PassUpdate resets the graph once the new review is ready.
 * CleanupPage ends the review and destroys the graph object.
 */
using System;

using UnityEngine;

public class MMPageMultiSession : MMPageBase
{
	/// <summary>
	/// Loading is shown until SessionReview reports it is ready for use. Main is shown after that,
	/// and Ready is true only in Main.
	/// </summary>
	public enum  PageSection { Loading = 0, Main};
	private PageSection currentSection;

	private Texture		reviewBGImage;
	private Texture		historyBGImage;
	private Texture		graphBGImage;
	private string		titleText;
	private string		textHRVAvg;

	private Rect        reviewBGRect = new Rect(0f, 0f, 0f, 0f);
	/// <summary>
	/// Fractions of mainContentRect that reviewBGRect covers.
	/// </summary>
	private float		backgroundPercentX = 0.9f;
	private float		backgroundPercentY = 0.77f;

	private Rect       	graphBGRect = new Rect(0f, 0f, 0f, 0f);

	private SRBarGraph	barGraph;
	private GameObject	go;

	private string  	multiSessionTitle = "Progress Review";
	private string		sessionNameTitle = string.Empty;
	private string  	suggestionText = string.Empty;
	private string		loadingText = string.Empty;

	private Rect 		titleRect = new Rect(0f, 0f, 0f, 0f);
	private Rect       	reviewRect = new Rect(0f, 0f, 0f, 0f);
	private Rect       	suggestionRect = new Rect(0f, 0f, 0f, 0f);
	private Rect       	loadingRect = new Rect(0f, 0f, 0f, 0f);
	private Rect       	avgTextRect = new Rect(0f, 0f, 0f, 0f);

	MMReviewNavigationBar	navBar = new MMReviewNavigationBar();
	private float			backButtonPercentX = 0.1f;
	private float           backButtonRatio = 2f;

	private RollButton      userButton = new RollButton();
	private RollButton      moreInfoButton = new RollButton();
	private RollButton		reviewTestButton = new RollButton();
	private Section			historySection = new Section();
	/// <summary>
	/// Height of the user and history buttons, as a fraction of reviewBGRect's height.
	/// </summary>
	private float	        upperButtonsPercentY = 0.1f;

	/// <summary>
	/// Set when a history entry is picked. It is cleared by PassUpdate once the new review is ready
	/// and the graph has been reset.
	/// </summary>
	private bool            barGraphNeedsResetting = false;
	
    private GUIStyle 		titleStyle = new GUIStyle();
	private GUIStyle		reviewSectionStyle = new GUIStyle();
	private GUIStyle 		suggestionTextStyle = new GUIStyle();
	private GUIStyle 		avgTextStyle = new GUIStyle();
	private GUIStyle 		tooltipStyle = new GUIStyle();
	private Rect			tooltipRect = new Rect(0, 0, 0, 0);
	
	private DialogWindow    welcomeWnd = new DialogWindow();	
	/// <summary>
	/// Cleared for the rest of this page's life once any button of the welcome dialog is pressed.
	/// </summary>
	private bool            showWelcomeWindow = true;

	/// <summary>
	/// One dropdown entry. categoryItemIndex is -1 for the "All" entry and for whole-category
	/// entries, and otherwise holds the item's index within its category. Both fields are passed to
	/// SessionReview.BeginReview.
	/// </summary>
	private struct SectionItem
	{
		public string text;
		public DropdownList.Item self;
		public int categoryItemIndex;
		public string category;
	};
	
	private struct Section
	{
		public RollButton button;
		public DropdownList popUp;
		public SectionItem[] itemData;
	};
	
	public MMPageMultiSession()
	{
	}

	#region Base Class Overrides
	
	public override void InitPage(MainMenuNav.MMPage page)
	{
		reviewBGImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/UserBackground");
		graphBGImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHistoryLighten");

		titleStyle.font = (Font)Resources.Load("Fonts/DIN 26");
		titleStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
		titleStyle.clipping = TextClipping.Overflow;
		titleStyle.alignment = TextAnchor.UpperLeft;

		avgTextStyle.font = (Font)Resources.Load("Fonts/DIN 20");
		avgTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
		avgTextStyle.clipping = TextClipping.Overflow;
		avgTextStyle.alignment = TextAnchor.MiddleLeft;

		historySection.button = new RollButton();

		CustomSessionCategories categories = SVClient.instance.GetSessionCategories();

		// Counts dropdown slots. There is one for "All". Each existing category other than graph
		// trainings that has items adds one slot for itself plus one per item, and the
		// graph-trainings category adds one. For example, a category with 3 items plus graph
		// trainings gives 1 + 4 + 1 = 6.
		int itemsCount = 1; //All
		string[] categoriesOfInterestArray = ProjectSettings.Instance.CategoriesOfInterest;
		int numberCOI = categoriesOfInterestArray.Length; 
		foreach (string category in categoriesOfInterestArray)
		{
			if (categories.Exists(category))
			{
				SessionCategories.Category theCategory = categories.Get(category);
				if (theCategory.Name != categories.GetGraphTrainings().Name)
				{
					if (theCategory.GetItemCount() > 0)
					{
						itemsCount += 1 + theCategory.GetItemCount();
					}
				}
				else
				{
					itemsCount++;
				}
			}
		}
		
		historySection.popUp = new DropdownList();
		historySection.popUp.TipIsAtBottom = false;
		historySection.popUp.IsScrollable = true;
		historySection.popUp.Visible = false;
		historySection.itemData = new SectionItem[itemsCount];
		
		// Entry 0 is always "All". Its category string is taken from the added dropdown item's
		// Text.
		historySection.itemData[0].text = "All";
		historySection.itemData[0].self = historySection.popUp.Add(historySection.itemData[0].text);
		historySection.itemData[0].categoryItemIndex = -1;
		historySection.itemData[0].category = historySection.itemData[0].self.Text;

		int index = 1;
		SectionItem[] categoriesArray = new SectionItem[categoriesOfInterestArray.Length];
		Debug.Log(categoriesOfInterestArray.Length);
		int n = 0;
		// Gathers every category of interest by display name and internal name, ready for sorting.
		foreach (string category in categoriesOfInterestArray)
		{
			SessionCategories.Category theCategory = categories.Get(category);
			categoriesArray[n].text = theCategory.UserFriendlyName;
			categoriesArray[n].category = theCategory.Name;
			n++;
		}
		Debug.Log(n);
		// Exchange sort in ascending order by display text, using String.Compare. The whole
		// categories are sorted first, and then the single trainings are sorted by the same method
		// further down.
		for (int i = 0; i < categoriesArray.Length - 1; i++)
		{
			for (int j = i + 1; j < categoriesArray.Length; j++)
			{
				if (String.Compare(categoriesArray[i].text, categoriesArray[j].text) > 0)
				{
					SectionItem temp = categoriesArray[i];
					categoriesArray[i] = categoriesArray[j];
					categoriesArray[j] = temp;
				}
			}
		}

		// Category entries follow "All", in sorted order. Dropdown positions match itemData
		// indices, so the selected index maps straight to an itemData entry.
		for (int i = 0; i < categoriesArray.Length; ++i)
		{
			historySection.itemData[index].text = categoriesArray[i].text;
			historySection.itemData[index].self = historySection.popUp.Add(categoriesArray[i].text);
			historySection.itemData[index].categoryItemIndex = -1;
			historySection.itemData[index].category = categoriesArray[i].category;
			++index;
		}

		// Counts the items of every category except graph trainings, so the array below can hold
		// one entry per training.
		int numberOfTrainings = 0;
		foreach (string category in categoriesOfInterestArray)
		{
			SessionCategories.Category theCategory = categories.Get(category);
			if (theCategory.Name != categories.GetGraphTrainings().Name)
			{
				numberOfTrainings += theCategory.GetItemCount();
			}
		}
		n = 0;
		SectionItem[] trainingSessionsArray = new SectionItem[numberOfTrainings];
		foreach (string category in categoriesOfInterestArray)
		{
			SessionCategories.Category theCategory = categories.Get(category);
			if (theCategory.Name != categories.GetGraphTrainings().Name)
			{
				for (int i = 0, count = theCategory.GetItemCount(); i < count; ++i)
				{
					SessionCategories.Category.Item item = theCategory.GetItem(i);
					trainingSessionsArray[n].text = item.UserFriendlyName;
					trainingSessionsArray[n].categoryItemIndex = i;
					trainingSessionsArray[n].category = theCategory.Name;
					n++;
				}
			}
		}

		// Training items come last in the dropdown, also sorted by display text, and each keeps
		// its index within its own category.
		for (int i = 0; i < trainingSessionsArray.Length - 1; i++)
		{
			for (int j = i + 1; j < trainingSessionsArray.Length; j++)
			{
				if (String.Compare(trainingSessionsArray[i].text, trainingSessionsArray[j].text) > 0)
				{
					SectionItem temp = trainingSessionsArray[i];
					trainingSessionsArray[i] = trainingSessionsArray[j];
					trainingSessionsArray[j] = temp;
				}
			}
		}

		for (int i = 0; i < trainingSessionsArray.Length; ++i)
		{
			historySection.itemData[index].text = trainingSessionsArray[i].text;
			historySection.itemData[index].self = historySection.popUp.Add(trainingSessionsArray[i].text);
			historySection.itemData[index].categoryItemIndex = trainingSessionsArray[i].categoryItemIndex;
			historySection.itemData[index].category = trainingSessionsArray[i].category;
			++index;
		}

		// Sets the title suffix from whatever review is already current, before a new review may
		// be started below.
		SetSessionType();

		// Suggestion style
		suggestionTextStyle.font = (Font)Resources.Load("Fonts/DIN 16");
		suggestionTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		suggestionTextStyle.clipping = TextClipping.Overflow;
		suggestionTextStyle.alignment = TextAnchor.MiddleLeft;
		suggestionTextStyle.wordWrap = true;

		// Tooltip style
		tooltipStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		tooltipStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		tooltipStyle.clipping = TextClipping.Overflow;
		tooltipStyle.alignment = TextAnchor.MiddleLeft;

		suggestionText = "You're doing great!\r\n\nTo review an individual session double click on the bar above the session date";
		currentSection = PageSection.Loading;

		// When no review is active, any leftover review is ended and the most recently used
		// category is reviewed.
		if (!SessionReview.IsActive())
		{
			SessionReview.EndReview();
			SessionReview.BeginLastCategoryReview();
		}

		SessionReview.PreloadSummaries = true;

		// The camera uses CameraClearFlags.Nothing, so it clears neither color nor depth and draws
		// over what is already on screen. The bar graph component is attached to this same object.
		go = new GameObject("ECGGraph");
		go.AddComponent("Camera");
		Camera cam = (Camera)go.GetComponent("Camera");
		cam.clearFlags = CameraClearFlags.Nothing;
		
		barGraph = ((SRBarGraph)go.AddComponent("SRBarGraph")); 
		barGraph.init();

		moreInfoButton.active = SessionReview.IsMoreInfoEnabled();
	}

	public override void LayoutPage()
	{
		switch (currentSection)
		{
		case PageSection.Main:
			// While the review is still loading, the loading label is laid out as well, because
			// the Main branch of PassOnGUIPage draws it until SessionReview is ready.
			if (!SessionReview.IsReadyForUse())
			{
				LayoutLoadingMessage();
			}

			reviewBGRect = Calc.SizeRectInRect(mainContentRect, backgroundPercentX, backgroundPercentY, Calc.Align.CenterCenter, new Vector2(0f, 20f), 0f, true);
			
			// The border is 3% of the background width, rounded. For example, a width of 1000
			// gives 30, so reviewRect is inset 60 on the left, 36 at the top, 30 on the right and
			// 30 at the bottom.
			int reviewRectBorder = Mathf.RoundToInt(reviewBGRect.width - reviewBGRect.width * 0.97f);
			
			// Frame of review rect;
			reviewRect.x = reviewBGRect.x + reviewRectBorder * 2;
			reviewRect.y = reviewBGRect.y + (float)reviewRectBorder * 1.2f;
			reviewRect.width = reviewBGRect.width - reviewRectBorder * 3;
			reviewRect.height = reviewBGRect.height - (float)reviewRectBorder * 2.2f;
						
			titleText = multiSessionTitle;
			// sessionNameTitle is empty when the review is "All", so the title then shows only
			// "Progress Review".
			if (sessionNameTitle != string.Empty)
			{
				titleText += ": " + sessionNameTitle;
			}

			Vector2 titleSize = titleStyle.CalcSize(new GUIContent(titleText));
			titleRect.x = reviewRect.x;
			titleRect.y = reviewRect.y;
			titleRect.width = titleSize.x;
			titleRect.height = titleSize.y;
			
			// Calculate common size of review buttons
			float upperButtonsY = reviewRect.y + titleRect.height + (float)reviewRectBorder;
			// The button row uses 90% of the review width. The user button takes 60.3% of that and
			// the history button takes 40%, starting where the user button ends.
			float upperButtonsWidth = reviewRect.width - reviewRect.width * 0.1f;

			userButton.Init(RollButton.Type.UserName, ActiveUser.instance.GetName());
			userButton.rect = new Rect(reviewRect.x + reviewRect.width * 0.055f,
			                           upperButtonsY,
			                           upperButtonsWidth * 0.603f,
			                           upperButtonsPercentY * reviewBGRect.height);
			userButton.Build();

			historySection.button.Init(RollButton.Type.History, "history");
			historySection.button.rect = new Rect(userButton.rect.x + userButton.rect.width,
			                                      upperButtonsY, 
			                                      upperButtonsWidth * 0.4f, 
			                                      upperButtonsPercentY * reviewBGRect.height );			
			historySection.button.Build();

			graphBGRect.x = reviewRect.x;
			graphBGRect.y = userButton.rect.y + userButton.rect.height;
			graphBGRect.width = upperButtonsWidth + reviewRect.width * 0.055f;
			graphBGRect.height = mainContentRect.height * 0.35f;
			
			historySection.popUp.Frame = mainBackgroundRect;
			historySection.popUp.Offset = new Vector2(0f, 0f); 
			Rect tipRect = historySection.popUp.TipRect;
			// The offset is measured from mainBackgroundRect, which is the dropdown's frame. The
			// dropdown tip is centred horizontally on tipRect's midpoint relative to the history
			// button and sits 2 pixels above the button's bottom edge.
			Vector2 popupOffset = new Vector2((historySection.button.rect.x - mainBackgroundRect.x + tipRect.x + (tipRect.width / 2)),
			                                  (historySection.button.rect.y - mainBackgroundRect.y + historySection.button.rect.height - tipRect.height - 2f));
			
			historySection.popUp.Offset = popupOffset;
			
			suggestionRect = Calc.SizeRectInRect(reviewRect, 0.8f, 0.2f, Calc.Align.BottomLeft, new Vector2(0f, 0f), 0f, true);
		
			// The back button is 10% of the content width wide and half as tall. For example, a
			// width of 800 gives an 80 by 40 button, and the nav bar is anchored to the bottom of
			// reviewRect.
			float bBtnWidth = mainContentRect.width * backButtonPercentX;
			float bBtnHeight = bBtnWidth / backButtonRatio;
			Vector2 barSize = navBar.GetSizeThatFits(new Vector2(reviewRect.width, bBtnHeight));
			navBar.Frame = new Rect(reviewRect.x, (reviewRect.y + reviewRect.height) - bBtnHeight, barSize.x, barSize.y);

			textHRVAvg = SessionReview.GetCurrentCategoryDisplayName();
			// The average is a fraction scaled to a rounded percent. For example, 0.634 shows as
			// 63%.
			textHRVAvg += string.Format(" - Avg. " + ProjectSettings.Instance.SmoothnessWordCapital + ": {0}%", 
			                            Mathf.RoundToInt(SessionReview.GetCurrentSummarySetAvgOf(SessionReview.SummaryValue.HRVAvg) * 100f));
			                                    
			// Graph bar 
	
			barGraph.mainRect = Calc.SizeRectInRect(graphBGRect, 0.94f, 0.6f, Calc.Align.TopCenter, new Vector2(0, Mathf.RoundToInt(graphBGRect.height * 0.15f)), 0f, true);                    
			barGraph.SetDataType(SessionReview.SummaryValue.HRVAvg);
			barGraph.layout();

			float  moreInfoButtonW = (mainContentRect.width * 0.16f);
			float  moreInfoButtonH = moreInfoButtonW / 5f;
			moreInfoButton.rect = new Rect(barGraph.GetGraphRect().x,
			                               barGraph.GetGraphRect().y - moreInfoButtonH,
			                               moreInfoButtonW,
			                               moreInfoButtonH);

			moreInfoButton.Init(RollButton.Type.DefaultSmall, "Clinical View");
			moreInfoButton.Build();            

			// An empty summary set replaces the suggestion with a "no sessions" message and
			// disables the clinical-view button.
			if(SessionReview.GetCurrentSummarySetSize() == 0)
			{
				if (SessionReview.GetCurrentCategoryDisplayName() == "All")
				{
					suggestionText = "No sessions recorded.";
				}
				else
				{
					suggestionText = string.Format("No \"{0}\" sessions recorded.", SessionReview.GetCurrentCategoryDisplayName());
				}
				moreInfoButton.active = false;
			}
			else
			{
				moreInfoButton.active = true;
				suggestionText = GetTotalsSuggestion();
			}
			
			// The tooltip label is as large as the more-info button and sits to its right, with a
			// gap of 0.3 of the button's width.
			tooltipRect.x = moreInfoButton.rect.x + moreInfoButton.rect.width * 1.3f;
			tooltipRect.y = moreInfoButton.rect.y;
			tooltipRect.width = moreInfoButton.rect.width;
			tooltipRect.height = moreInfoButton.rect.height;
			
			titleSize = avgTextStyle.CalcSize(new GUIContent(textHRVAvg));
			avgTextRect.x = barGraph.mainRect.x;
			avgTextRect.y = barGraph.mainRect.y + barGraph.mainRect.height;
			avgTextRect.width = barGraph.mainRect.width;
			// The caption fills the space from the bottom of the graph down to the bottom of
			// graphBGRect.
			avgTextRect.height = (graphBGRect.height + graphBGRect.y) - avgTextRect.y;
	
			reviewTestButton.rect = new Rect(reviewBGRect.x,
			                                 reviewBGRect.y + reviewBGRect.height,
			                                 reviewBGRect.width * 0.3f,                               
			                                 bBtnHeight);
			reviewTestButton.Init(RollButton.Type.DefaultSmall, "review questionnaire");
			reviewTestButton.Build();

			// The dialog is rebuilt on each layout while the user flag is unset or zero and the
			// dialog has not been dismissed on this page.
			if(showWelcomeWindow == true && ActiveUser.instance.GetUserFlag("FirstProgressReview") <= 0)
			{
				welcomeWnd.Init(mainContentRect,
				                "Welcome to Progress Review",
				                "In the Progress Review you can view how your heart rate " + ProjectSettings.Instance.SmoothnessWord + " is changing over time.\n\n" +
				                "To review an individual session, click the session bar.\n\n" +
				                "To review sessions of a certain type, such as workshops, or games, choose the type from the history drop down.",
				                false,
				                DialogWindow.Type.ShowAgainButtons);
				welcomeWnd.Build();
				welcomeWnd.ShowWindow(true);
			}

            break;
        case PageSection.Loading:
			LayoutLoadingMessage();
            break;
		}
	}
	
	private void LayoutLoadingMessage()
	{
		loadingText = "loading, please wait...";
		Vector2 size = suggestionTextStyle.CalcSize(new GUIContent(loadingText));
		loadingRect.width = size.x;
		loadingRect.height = size.y;
		// The label is sized to its text and then centred in the content rect.
		loadingRect = Calc.AlignRectInRect(loadingRect, mainContentRect, Calc.Align.CenterCenter, new Vector2(0f, 0f), true);
	}
	
	private string GetTotalsSuggestion()
	{
		// Overall average plus the averages of the earliest and latest sessions. All are fractions
		// between 0 and 1.
		var percentHRVAvg = SessionReview.GetCurrentSummarySetAvgOf(SessionReview.SummaryValue.HRVAvg);
		var percentHRVFirst = SessionReview.GetCurrentSummarySetAvgFirst15Of(SessionReview.SummaryValue.HRVAvg);
		var percentHRVLast = SessionReview.GetCurrentSummarySetAvgLast33Of(SessionReview.SummaryValue.HRVAvg);
		// There are three bands: at least 0.7, below 0.3, and everything in between. Within each
		// band, a change of 0.05 or less counts as steady, a positive change counts as improved,
		// and anything else counts as dropped. For example, an average of 0.75 with first 0.6 and
		// last 0.8 selects the improved message with 75%, 60% and 80%, since {0:0} rounds to whole
		// numbers.
		if (percentHRVAvg >= 0.7f)
		{
			if (Mathf.Abs(percentHRVLast - percentHRVFirst) <= 0.05f)
			{
				return string.Format("You're doing great!  \r\nYour average " + ProjectSettings.Instance.SmoothnessWord + " has stayed around {0:0}%.", (percentHRVAvg * 100f));
			}
			else if ((percentHRVLast - percentHRVFirst) > 0f)
			{
				return string.Format("You're doing great!  \r\nYour average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, which improved from " + 
				                     "{1:0}% for the first few sessions to {2:0}% for the last few sessions.", 
				                     (percentHRVAvg * 100f), (percentHRVFirst * 100f), (percentHRVLast * 100f));
			}
			else
			{
				return string.Format("You're doing great!  Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but dropped from " + 
				                     "{1:0}% for the first few sessions to {2:0}% for the last few sessions.  \r\nIf you are trying harder " +
				                     "games this may be why your " + ProjectSettings.Instance.SmoothnessWord + " declined.", 
				                     (percentHRVAvg * 100f), (percentHRVFirst * 100f), (percentHRVLast * 100f));
			}
		}
		else if (percentHRVAvg < 0.3f)
		{
			if (Mathf.Abs(percentHRVLast - percentHRVFirst) <= 0.05f)
			{
				return string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " indicates that it may " +
				                     "be useful to return to the coach or techniques, or use " + ProjectSettings.Instance.ProductName + ".  Your average " + ProjectSettings.Instance.SmoothnessWord + 
				                     " has stayed around {0:0}%.  \r\nDon't " +
				                     "give up, do shorter training sessions, remembering not to try too hard.  You will " +
				                     "naturally learn how to make this change over time.", (percentHRVAvg * 100f));
			}
			else if ((percentHRVLast - percentHRVFirst) > 0f)
			{
				return string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but improved from {1:0}% for the first few " +
				                     "sessions to {2:0}% for the last few sessions.  \r\nYou're on the right track.  Keep training!",
				                     (percentHRVAvg * 100f), (percentHRVFirst * 100f), (percentHRVLast * 100f));
			}
			else
			{
				return string.Format("Your average " + ProjectSettings.Instance.SmoothnessWord + " indicates that it may " +
				                     "be useful to return to the coach or techniques, or use " + ProjectSettings.Instance.ProductName + ".  Your average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but dropped from {1:0}% " +
				                     "for the first few sessions to {2:0}% for the last few sessions.    \r\nDon't " + 
				                     "give up, do shorter training sessions,\n" +
				                     "remembering not to try too hard.\n" + 
				                     "You will naturally learn how to make this change over time.",
				                     (percentHRVAvg * 100f), (percentHRVFirst * 100f), (percentHRVLast * 100f));
			}
		}
		else
		{
			if (Mathf.Abs(percentHRVLast - percentHRVFirst) <= 0.05f)
			{
				return string.Format("You're doing good!  \r\nYour average " + ProjectSettings.Instance.SmoothnessWord + " has stayed around {0:0}%. ",
				                     (percentHRVAvg * 100f));
			}
			else if ((percentHRVLast - percentHRVFirst) > 0f)
			{
				return string.Format("You're doing good!  \r\nYour average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, which improved from {1:0}% for the first few " +
				                     "sessions to {2:0}% for the last few sessions.",
				                     (percentHRVAvg * 100f), (percentHRVFirst * 100f), (percentHRVLast * 100f));
			}
			else
			{
				return string.Format("You're doing good!  \r\nYour average " + ProjectSettings.Instance.SmoothnessWord + " is {0:0}%, but dropped from {1:0}% for the first few sessions " +
				                     "to {2:0}% for the last few sessions.  If you are trying harder " +
				                     "games this may be why your " + ProjectSettings.Instance.SmoothnessWord + " declined.\n" +
				                     "Also, you may be trying too hard or need a break.",
				                     (percentHRVAvg * 100f), (percentHRVFirst * 100f), (percentHRVLast * 100f));
			}
		}
	}
	
	public override void PassOnGUIPage()
	{
		switch (currentSection)
		{
		case PageSection.Main:
			// The welcome dialog is drawn first. Any button closes it for this page, and "don't
			// show again" also stores the user flag that LayoutPage checks.
			DialogWindow.ButtonType buttonType = welcomeWnd.GUIWindow();
			if(buttonType != DialogWindow.ButtonType.None)
			{
				showWelcomeWindow = false;
				if(buttonType == DialogWindow.ButtonType.DontShowAgain)
				{
					Debug.Log("Don't Show Progress Review Message Again");
					ActiveUser.instance.SetUserFlag("FirstProgressReview", 1);
				}
			}

			bool disabledGUI = false;
			// While the review loads, the whole page is drawn disabled. GUI.enabled is restored at
			// the end only if this method turned it off, so a GUI that was already disabled stays
			// disabled.
			if (!SessionReview.IsReadyForUse())
			{
				GUI.Label(loadingRect, loadingText, suggestionTextStyle);
				if (GUI.enabled)
				{
					GUI.enabled = false;
					disabledGUI = true;
				}
			}

			GUI.DrawTexture(reviewBGRect, reviewBGImage);
			GUI.DrawTexture(graphBGRect, graphBGImage);

			GUI.Label(titleRect, titleText, titleStyle);
			
			// User button
			userButton.GUIButton();
			
			// Session Type button
			if (!historySection.popUp.Visible)
			{
				historySection.button.GUIButton();
			}
			else
			{
				historySection.button.GUIButtonAsBox();
			}
			
			GUI.Label(suggestionRect, suggestionText, suggestionTextStyle);
			
			GUI.Label(avgTextRect, textHRVAvg, avgTextStyle);
			// The nav bar is drawn without input here so it stays visible under an open dropdown.
			// It is drawn again with input only when the dropdown is closed.
			navBar.AcceptsUserInput = false;
			navBar.OnGUI();
			
			SVGUIElement.State buttonState;
			bool overHistoryButton = historySection.button.Over();
			
			EventType eventType = Event.current.type;
			// Hovering the history button opens the dropdown. The graph is rendered with true
			// while the dropdown is open or about to open.
			if (overHistoryButton)
			{
				barGraph.Render(true);
				historySection.popUp.Visible = true;
			}
			else if(historySection.popUp.Visible)
			{
				barGraph.Render(true);
			}
			else
			{
				barGraph.Render();
			}
			
			// If drawing the graph marked the event as used while the dropdown is open, the
			// original event type is put back so the dropdown still receives it.
			if (historySection.popUp.Visible && Event.current.type == EventType.Used)
			{
				Event.current.type = eventType;
			}
			
			buttonState = historySection.popUp.OnGUI();
			// A selection closes the dropdown and restarts the review for that entry. Otherwise,
			// when the pointer is not on the button, the dropdown stays open only while it reports
			// a hover or active state.
			if (historySection.popUp.Visible == true && historySection.popUp.LastSelectedItemIndex >= 0)
			{
				historySection.popUp.Visible = false;
				SectionButtonClicked(historySection.popUp.LastSelectedItemIndex);
			}
			else if (overHistoryButton == false)
			{
				historySection.popUp.Visible = buttonState == SVGUIElement.State.Hover || buttonState == SVGUIElement.State.Active;
			}

			if (!historySection.popUp.Visible)
			{
				navBar.AcceptsUserInput = true;
				navBar.OnGUI();
				
				// Determine if navbar button was clicked
				if (navBar.LastClickedButton == MMReviewNavigationBar.ButtonEnum.Back)
				{
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
				}
			}
			
			if (SessionReview.IsMoreInfoEnabled())
            {
                if (moreInfoButton.GUIButton())
                {
					MainMenuNav.instance.Open(MainMenuNav.MMPage.DetailedMultiSession);
                }
            }            

			// GUI.tooltip holds the tooltip recorded for the control under the pointer in this
			// pass.
			GUI.Label(tooltipRect, GUI.tooltip, tooltipStyle);

			if (disabledGUI)
			{
				GUI.enabled = true;
			}

            break;

		case PageSection.Loading:
			GUI.Label(loadingRect, loadingText, suggestionTextStyle);

			// Once the review is ready, the page switches to Main, asks for a new layout and
			// resets the graph.
			if (SessionReview.IsReadyForUse())
			{
				currentSection = PageSection.Main;
				guiNeedsLayout = true;
				barGraph.ResetReview();
			}
            break;
		}
	}

	public override void PassUpdate()
	{
		if (currentSection == PageSection.Main)
		{
			// A returned test list leads to a request for the last questionnaire in
			// TestData.psychTests. A returned test opens the coach section on its psych-test page.
			if (SVClient.instance != null && SVClient.instance.IsConnected())
			{
				if (SVClient.instance.IsTestListReturned())
				{
					TestData.Questionnaire q1 = (TestData.Questionnaire)TestData.psychTests[TestData.psychTests.Count - 1];
					SVClient.instance.SVRequestTest(q1.userName, q1.testName, q1.finishTime, true);
				}
				if (SVClient.instance.IsTestReturned())
				{
					ActiveUser.instance.SetCoachPage((int)PageNav.Page.PsychTest);
					ActiveUser.instance.SetDirectedFromMMenu(true);
					Nav.instance.OpenSection(Nav.Section.Coach);
				}
			}
			
			// The graph reset after a history change waits here until the new review can be used.
			if (SessionReview.IsReadyForUse() && barGraphNeedsResetting)
			{
				guiNeedsLayout = true;
				barGraph.ResetReview();
				barGraphNeedsResetting = false;
			}
		}
	}
	
	public override void CleanupPage()
	{
		SessionReview.EndReview();
		UnityEngine.Object.Destroy(go);
	}
	
	#endregion
	
	#region History stuff

	private void SectionButtonClicked(int btn)
	{
		Debug.Log("Button clicked: "+btn+"; MaxButton: "+historySection.itemData.Length+";");
		
		// Out-of-range indices are ignored, but a layout is still requested. A valid entry ends
		// the current review and begins one for its category and item index, where -1 means the
		// whole category.
		if ((btn >= 0) && (btn < historySection.itemData.Length))
		{
			Debug.Log("Button clicked Name: "+historySection.itemData[btn].category+"; Index: "+historySection.itemData[btn].categoryItemIndex+";");
			SessionReview.EndReview();
			SessionReview.BeginReview(historySection.itemData[btn].category, historySection.itemData[btn].categoryItemIndex);
			barGraphNeedsResetting = true;
			SetSessionType();
		}
		
		guiNeedsLayout = true;
	}
	
	private void SetSessionType()
	{
		sessionNameTitle = SessionReview.GetCurrentCategoryDisplayName();
		// "All" is shown as no suffix, so the title reads just "Progress Review".
		if (sessionNameTitle == "All")
		{
			sessionNameTitle = string.Empty;
		}
	}
	
	#endregion

	public override bool Enabled
	{
		get
		{
			return base.Enabled;
		}
		
		set
		{
			bool previousEnabled = base.Enabled;
			
			base.Enabled = value;
			
			// The dialog's status-alert flag is changed only when the enabled state actually
			// changes.
			if (base.Enabled != previousEnabled)
			{
				welcomeWnd.IsStatusAlert = base.Enabled;
			}
		}
	}
	
	public override bool Ready
	{
		get
		{
			return (currentSection == PageSection.Main);
		}
	}
}
