/*
 * Runs the main menu page: three sections (workshops, environments and games), each with a
 * thumbnail, a roll button, summary statistics and a hover pop-up list of launchable entries.
 * PassUpdate steps a state machine from InitializingReview or InitializingGameEntries through
 * Loading to Main. On the way it asks the server for statistics and feature registration, then
 * waits until every response is back before it fills the section array. LayoutPage turns that
 * array into screen rectangles whenever guiNeedsLayout is raised, and PassOnGUIPage draws it and
 * handles clicks, coach dialogs and the feedback, difficulty and suggestion buttons. A static
 * GameEntries cache builds the entry list once from the session categories, and its per-section
 * order fixes every item index used here.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Coach = PageNav;
using Pair = Util.Pair<string, string>;

/// <summary>
/// The section array, the three ReqStatistic fields and sessionTypeSummary are filled during
/// loading and then read by layout and drawing, so those methods only touch section data once
/// currentSection has reached Main.
/// </summary>
public class MMPageMainMenu : MMPageBase {
	/// <summary>
	/// Fraction of the main content width given to the encouragement label; with a 1000 pixel wide
	/// content area the label is 800 pixels wide.
	/// </summary>
	private static readonly float encouragementLabelPercentX = 0.8000f;					// Length of label.
	/// <summary>
	/// Fraction of the label width used as padding on every side and as the gap between the buttons
	/// above it; an 800 pixel label gives a border of 24 pixels.
	/// </summary>
	private static readonly float encouragementLabelInnerBorderWidth = 0.030f;			// Inner Box
	private static readonly float itemsBackgroundThumbHeight = 13.0f;					// uncalculated size of the item pop-up background black picture top part.

	/// <summary>
	/// Declared in load order; InitPage and Refresh pick the starting state, and PassUpdate only
	/// ever moves forward to Main.
	/// </summary>
	private enum PageSection { InitializingReview, InitializingGameEntries, Loading, Main }
	/// <summary>
	/// Starts at InitializingGameEntries; InitPage and Refresh switch to InitializingReview when
	/// the client is in review mode or simulation, so that the review statistics are collected
	/// first.
	/// </summary>
	private PageSection currentSection = PageSection.InitializingGameEntries;

	/// <summary>
	/// One element per SectionEnum value, created in CreateSections; stays null until loading
	/// finishes.
	/// </summary>
	private Section[] section;
	private Texture sectionHRV;
	private Texture sectionUsage;
	private Texture sectionHistory;
	public Texture historyButton;
	private Texture itemsBackground;
	private Texture itemsBackgroundTop;
	private Texture itemsHistoryBackground;
	private Texture itemsOver;
	/// <summary>
	/// The pop-up background and its top cap are scaled by itemsBackgroundScale in InitPage, and
	/// the pop-up width used in LayoutPage comes from this size.
	/// </summary>
	private Vector2 itemsBackgroundSize;
	private Vector2 itemsBackgroundTopSize;
	private float itemsBackgroundScale;
	private float itemsBackgroundOffsetY;
	private float itemBGHeight;
	/// <summary>
	/// Size and offsets of the per-item statistics box that appears beside a hovered pop-up entry;
	/// CalculateItemHistoryRects uses them.
	/// </summary>
	private Vector2 itemsHistoryBackgroundSize;
	private float itemsHistoryBackgroundScale;
	private float itemsHistoryBackgroundOffsetY;
	private float itemsHistoryBackgroundOffsetX;
	private const float showSuggestionButtonPercentHeight = 0.050f;
	private const float separatorHorizontalPadding = 4.0f;
	private const int minSeparatorHeight = 6;
	/// <summary>
	/// A coach prompt and a coach suggestion are never opened together: each flag blocks the other
	/// from starting in PassOnGUIPage until its dialog is answered.
	/// </summary>
	private bool userPromptReceived = false;
    private bool suggestionReceived = false;
	private string encouragementText;
	private Texture2D blueBackGround;
	/// <summary>
	/// While true, user-progress notifications take precedence and no new prompt or suggestion is
	/// started.
	/// </summary>
	private bool userProgressNotificationReceived;
	private string chooserModeText;
	/// <summary>
	/// Run mode seen in the previous GUI pass; chooser-mode item restyling runs only on the pass
	/// where the mode changes.
	/// </summary>
	private SVClient.RunMode oldRunMode;
	/// <summary>
	/// Request descriptors built in RequestStatisticsFromServer; UpdateSectionItem passes these
	/// same objects back to sessionTypeSummary to look up per-entry values.
	/// </summary>
	private SessionTypeSummary.ReqStatistic avgHRVAverage;
	private SessionTypeSummary.ReqStatistic totalDuration;
	private SessionTypeSummary.ReqStatistic last3avgHRVAverage;
	private Texture2D separatorTexture;
	/// <summary>
	/// Height of a separator slot in a pop-up and the vertical offset of the two-pixel texture
	/// inside it; both are set at the end of InitPage.
	/// </summary>
	private float separatorHeight;
	private float separatorVOffset;
	private DropdownListButton difficultyLevelsButton;
	private GUIStyle sectionHRVStyle = new GUIStyle();
	private GUIStyle sectionHRVLast3Style = new GUIStyle();
	private GUIStyle sectionUsageStyle = new GUIStyle();

	private GUIStyle sectionItemsStyle = new GUIStyle();
	private GUIStyle sectionItemsHistoryHRVStyle = new GUIStyle();
	private GUIStyle sectionItemsHistoryHRVLast3Style = new GUIStyle();
	private GUIStyle sectionItemsHistoryUsageStyle = new GUIStyle();

	private GUIStyle sectionInactiveItemsStyle = new GUIStyle();
	private GUIStyle sectionSlightlyDisabledItemsStyle = new GUIStyle();

	/// <summary>
	/// Layout fractions of the main content rect: thumbnail width, label height, the two statistic
	/// strips and the top margin. For example, 0.315 of a 1000 pixel width gives a 315 pixel
	/// thumbnail.
	/// </summary>
	private float sectionThumbPercentX = 0.3150f;
	private float sectionLabelPercentY = 0.0750f;
	private float sectionHRVPercentY = 0.0490f;
	private float sectionUsagePercentY = 0.0470f;
	private float sectionHistoryPercentX = 0.8330f;
	private float sectionTopPercentY = 0.0570f;
	private float sectionMarginPercentX = 0.0084f;
	private Rect sectionHistoryRect = new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	private Rect itemHistoryRect = new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	/// <summary>
	/// Unscaled pixel paddings and vertical spacings; the X paddings are multiplied by
	/// itemsBackgroundScale when applied to styles.
	/// </summary>
	private int itemsPaddingX = 9;
	private float itemsSpacingY = 7.0f;
	private int itemsHistoryPaddingX = 25;
	private float itemsHistorySpacingY = 5.0f;


	/// <summary>
	/// Replaced wholesale by the client's collected statistics once all responses have returned.
	/// </summary>
	private SessionTypeSummary sessionTypeSummary = new SessionTypeSummary();

	
	private DialogWindow welcomeWnd = new DialogWindow();
	private DialogWindow dialogSuggestion = new DialogWindow();

	private PromptDialog promptDialog = new PromptDialog();

	private GUIStyle encouragementStyle = new GUIStyle();
	private Rect encouragementLabelRect = new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
    private GUIStyle chooserModeTextStyle = new GUIStyle();
    private Rect chooserModeTextRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    private Rect loadingMessageRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    private PushButton showSuggestionButton = new PushButton();

	/// <summary>
	/// Cleared after the welcome dialog gets any answer, so LayoutPage does not reopen it for the
	/// rest of this page's life.
	/// </summary>
	private bool showWelcomeWindow = true;

	/// <summary>
	/// Feedback type identifiers in the same order as the feedback dropdown items, so a dropdown
	/// index maps straight back to a type string.
	/// </summary>
	private List<string> feedbackTypeOptions = new List<string>();

	private static readonly string loadingMessage = "loading, please wait...";
	/// <summary>
	/// Starts at the Count sentinel so the first Main-state update in PassUpdate always refreshes
	/// the difficulty title.
	/// </summary>
	private ActiveUser.DifficultyLevel lastDifficultyLevel = ActiveUser.DifficultyLevel.Count;

	#region MMPageBase Methods

	/// <summary>
	/// Stops any running session, loads textures and fonts, builds every GUI style and the
	/// separator texture, and creates the dropdown buttons. Review statistics are requested here
	/// only when the page starts in InitializingReview.
	/// </summary>
	public override void InitPage( MainMenuNav.MMPage page ) {
		Debug.Log("InitPage MainMenu");

		SVClient.RunMode runMode = SVClient.RunMode.Normal;
		bool isSimulation = false;

		// Without a connected client the page runs as in Normal mode, with no simulation.
		if(SVClient.instance != null && SVClient.instance.IsConnected()) {
			SVClient.instance.SVSessionStop();
            runMode = SVClient.instance.GetRunMode();
            isSimulation = SVClient.instance.IsSimulation;
		}

        // Review or simulation sessions need the per-feedback-type summary before the feedback
        // options can be built, so the state machine starts one step earlier.
        if ((runMode == SVClient.RunMode.Review) || isSimulation)
        {
            currentSection = PageSection.InitializingReview;
        }

		sectionHRV = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHRV");
		sectionUsage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMUsage");
		sectionHistory = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHistory");
		itemsBackground = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMOverSection");
		itemsBackgroundTop = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMOverSectionTop");
		itemsHistoryBackground = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMOverItem");
		itemsOver = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMLeftButtonOver");
        blueBackGround = (Texture2D)ResourceLoader.Instance.Get("gui/BlueBackground");


		// Both pop-up textures share this scale so the top cap lines up with the body.
		itemsBackgroundScale = 0.65f;
		itemsBackgroundOffsetY = 6.0f;
		
		itemsBackgroundSize = new Vector2(	itemsBackground.width * itemsBackgroundScale,
											itemsBackground.height * itemsBackgroundScale );

		// Quarter of the scaled pop-up background height.
		itemBGHeight = (itemsBackgroundSize.y / 4.0f);

		itemsBackgroundTopSize = new Vector2(	itemsBackgroundTop.width * itemsBackgroundScale,
												itemsBackgroundTop.height * itemsBackgroundScale );

		itemsHistoryBackgroundScale = 0.65f;
		// Both history offsets use itemsBackgroundScale: 12 times 0.65 gives 7.8 pixels up, and 25
		// times 0.65 gives 16.25 pixels of overlap to the left.
		itemsHistoryBackgroundOffsetY = 12.0f * itemsBackgroundScale;
		itemsHistoryBackgroundOffsetX = 25.0f * itemsBackgroundScale;

		// The history box is stretched an extra 1.2 times vertically to make room for its three
		// text lines.
		itemsHistoryBackgroundSize = new Vector2(	itemsHistoryBackground.width * itemsHistoryBackgroundScale,
													itemsHistoryBackground.height * itemsHistoryBackgroundScale * 1.2f );

		// create the styles for the section displays.
		sectionHRVStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		sectionHRVStyle.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1.0f );

		sectionHRVLast3Style.font = (Font)Resources.Load("Fonts/DIN 14");
		sectionHRVLast3Style.normal.textColor = sectionHRVStyle.normal.textColor;
		
		sectionUsageStyle.font = (Font)Resources.Load("Fonts/DIN 12");
		sectionUsageStyle.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1.0f );

		sectionItemsStyle.font = (Font)Resources.Load("Fonts/Din 14");
		sectionItemsStyle.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1.0f );
		sectionItemsStyle.hover.textColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		// Padding left becomes (int)(9 × 0.65) = 5 pixels; hovering an entry swaps in the
		// highlight texture and white text.
		sectionItemsStyle.padding.left = (int)((float)itemsPaddingX * itemsBackgroundScale);
		sectionItemsStyle.hover.background = (Texture2D)itemsOver;
		sectionItemsStyle.alignment = TextAnchor.MiddleLeft;
		// Half the item spacing, rounded up, goes under the text: ceil(7 × 0.5) = 4 pixels.
		sectionItemsStyle.padding.bottom = (int)(Mathf.CeilToInt(itemsSpacingY * 0.5f));
		
		// Disabled entries copy the active style but drop the hover background and keep the same
		// grey when hovered, so they do not look clickable.
		sectionInactiveItemsStyle = new GUIStyle( sectionItemsStyle );
		sectionInactiveItemsStyle.hover.background = null;
		
		sectionInactiveItemsStyle.normal.textColor = new Color( 0.447f, 0.447f, 0.447f, 1.0f );
		sectionInactiveItemsStyle.hover.textColor = sectionInactiveItemsStyle.normal.textColor;

		// Slightly disabled entries differ from active ones only by 0.8 text alpha; they still
		// highlight on hover and can be clicked.
		sectionSlightlyDisabledItemsStyle = new GUIStyle( sectionItemsStyle );
		sectionSlightlyDisabledItemsStyle.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 0.8f );
		sectionSlightlyDisabledItemsStyle.hover.textColor =  new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		

		sectionItemsHistoryHRVStyle.font = (Font)Resources.Load("Fonts/Din 14");
		sectionItemsHistoryHRVStyle.normal.textColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		// History labels are white and indented (int)(25 × 0.65) = 16 pixels inside the dark
		// history box.
		sectionItemsHistoryHRVStyle.padding.left = (int)((float)itemsHistoryPaddingX * itemsBackgroundScale);
		sectionItemsHistoryHRVStyle.alignment = TextAnchor.MiddleLeft;

		sectionItemsHistoryHRVLast3Style.font = (Font)Resources.Load("Fonts/Din 14");
		sectionItemsHistoryHRVLast3Style.normal.textColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		sectionItemsHistoryHRVLast3Style.padding.left = (int)((float)itemsHistoryPaddingX * itemsBackgroundScale);
		sectionItemsHistoryHRVLast3Style.alignment = TextAnchor.MiddleLeft;

		sectionItemsHistoryUsageStyle.font = (Font)Resources.Load("Fonts/Din 12");
		sectionItemsHistoryUsageStyle.normal.textColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		sectionItemsHistoryUsageStyle.padding.left = (int)((float)itemsHistoryPaddingX * itemsBackgroundScale);
		sectionItemsHistoryUsageStyle.alignment = TextAnchor.MiddleLeft;

        if (currentSection == PageSection.InitializingReview)
        {
            // request some statistics for the review screen
            RequestStatisticsForReviewFromServer();
        }

		// encouragement area label style
		encouragementStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		encouragementStyle.normal.textColor = new Color( 0.247f, 0.247f, 0.247f, 1.0f );
		encouragementStyle.alignment = TextAnchor.MiddleLeft;
		encouragementStyle.wordWrap = true;
        // The blue background fills the whole encouragement rect, including the strip where the
        // suggestion button is drawn.
        encouragementStyle.normal.background = blueBackGround;
		encouragementStyle.clipping = TextClipping.Overflow;

        chooserModeTextStyle.font = (Font)Resources.Load("Fonts/DIN 24");
        chooserModeTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
        chooserModeTextStyle.clipping = TextClipping.Overflow;
        chooserModeTextStyle.alignment = TextAnchor.MiddleCenter;

		promptDialog.Title = "COACH SPOT CHECK";

        showSuggestionButton.Title = "Show suggestion";
        showSuggestionButton.Background = PushButton.BackgroundType.Blue;
        showSuggestionButton.Icon = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
        showSuggestionButton.IconHover = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");
        // Review mode has no coach interaction, so the suggestion button starts hidden; PassUpdate
        // keeps its visibility in step afterwards.
        showSuggestionButton.Visible = runMode != SVClient.RunMode.Review;

        /*** Create separators for sections ***/
		separatorTexture = new Texture2D((int)(itemsBackgroundSize.x-8.0f), 2, TextureFormat.ARGB32, false);
		Color c = new Color(0.258f, 0.262f, 0.266f, 1.0f);
		c.a = 0.75f;

        // Inner columns get alpha 0.75, the left edge 0.3 and the right edge 0.6, which softens
        // both ends of the line.
        for (int i = 1; i < separatorTexture.width - 1; i++)
        {
            separatorTexture.SetPixel(i, 0, c);
            separatorTexture.SetPixel(i, 1, c);
        }
        
        c.a = 0.3f;
		separatorTexture.SetPixel(0, 0, c);
        separatorTexture.SetPixel(0, 1, c);
        
        c.a = 0.6f;
		separatorTexture.SetPixel(separatorTexture.width-1, 0, c);
        separatorTexture.SetPixel(separatorTexture.width-1, 1, c);

		// Apply uploads the SetPixel changes to the GPU; until then the texture would not show
		// them.
		separatorTexture.Apply();

		// Slot height is the texture height plus 6 pixels of padding: 2 + 6 = 8.
		int separatorGUIHeight = 6 + separatorTexture.height;

        bool textureHeightIsEven = ((separatorTexture.height & 1) == 0);
        bool guiHeightIsEven = ((separatorGUIHeight & 1) == 0);

        // When the texture height and slot height differ in parity, the slot grows by one so the
        // line sits on a whole-pixel centre; with 2 and 8 both even, nothing changes.
        if (separatorTexture.height > 1)
        {
            if ((textureHeightIsEven && !guiHeightIsEven) || (!textureHeightIsEven && guiHeightIsEven))
            {
                separatorGUIHeight++;
            }
        }

		// Centres the line in the slot: (int)(8 / 2) − 2 / 2 = 3 pixels from the slot top.
		separatorVOffset = (int)(((float)separatorGUIHeight/2.0f)) - (separatorTexture.height / 2);

		separatorHeight = (float)separatorGUIHeight;

		// The feedback button needs feedbackTypeOptions, which is only filled during loading, so
		// on a first visit this call usually creates nothing and PassUpdate retries it in the Main
		// state.
		CreateFeedbackButton();
		CreateDifficultyLevelsButton();
	}

	/// <summary>
	/// Builds the feedback dropdown once, and only for a connected clinical client with more than
	/// one feedback type to offer. The title is the current type's friendly name, and the items
	/// follow feedbackTypeOptions order.
	/// </summary>
	private void CreateFeedbackButton()
	{
		if (feedbackButton == null)
		{
			if (SVClient.instance != null && SVClient.instance.IsConnected()) {
				FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();

				if (SVClient.instance.mClinicalVersion && (feedbackTypeOptions.Count > 1))
				{
					feedbackButton = new DropdownListButton();
					FeedbackTypes.Feedback feedback = feedbackTypes.Get(ActiveUser.instance.FeedbackType);
					feedbackButton.Title = feedback.UserFriendlyName;
					feedbackButton.Background = PushButton.BackgroundType.Black;
					feedbackButton.Icon = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
					feedbackButton.IconHover = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");

					for (int i = 0; i < feedbackTypeOptions.Count; ++i)
					{
						feedbackButton.AddItem(feedbackTypes.Get(feedbackTypeOptions[i]).UserFriendlyName);
					}

					// A new button changes how the buttons above the encouragement label are
					// split, so layout must run again.
					guiNeedsLayout = true;
				}
			}
		}
	}

	/// <summary>
	/// Fills the three section records from sessionTypeSummary: summary strings, thumbnail, title
	/// button and empty item and stat arrays sized by EstimateSectionItemCount. UpdateSectionsItems
	/// must run afterwards to fill the arrays.
	/// </summary>
	private void CreateSections() {
		//section[0] for Training
		section = new Section[3];
        SessionTypeSummary.ReqStatistic avgHRVAverage = new SessionTypeSummary.ReqStatistic( SessionTypeSummary.Statistic.HRVAverage, SessionTypeSummary.Combination.Average );
        SessionTypeSummary.ReqStatistic totalDuration = new SessionTypeSummary.ReqStatistic( SessionTypeSummary.Statistic.Duration, SessionTypeSummary.Combination.Total );
        SessionTypeSummary.ReqStatistic last3avgHRVAverage = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVAverage, SessionTypeSummary.Combination.AverageLast3);

        // The section's distinct category names are joined with '|' and split again, giving the
        // list the summary is queried with. An empty section yields a single empty string.
        string[] techniquesCategories = GetSectionCombinedCategoryString( SectionEnum.Techniques, '|' ).Split('|');
        // The summary returns numeric strings; a stored average of "0.634" becomes "63%", and a
        // total of 5400 seconds becomes "2 hours".
        string hrv = GetPercent( sessionTypeSummary.GetStatisticValue( techniquesCategories, string.Empty, ActiveUser.instance.FeedbackType, avgHRVAverage ) );
        string duration = GetRoundedTime( sessionTypeSummary.GetStatisticValue( techniquesCategories, string.Empty, ActiveUser.instance.FeedbackType, totalDuration ) );
        string last3hrv = GetPercent( sessionTypeSummary.GetStatisticValue(techniquesCategories, string.Empty, ActiveUser.instance.FeedbackType, last3avgHRVAverage));
        int sessionCount = sessionTypeSummary.GetSessionCount(techniquesCategories, string.Empty, ActiveUser.instance.FeedbackType);

		section[0].button = new RollButton( RollButton.Type.DefaultLarge, ProjectSettings.Instance.ProductName + " Workshops" );
		section[0].thumb = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMTechniquesIcon");
		section[0].hrvText = string.Format( "{0} smoothness", hrv );
        // One session reads "last 1 session"; otherwise the count is capped at three, so 0 gives
        // "last 0 sessions", 2 gives "last 2 sessions" and 7 gives "last 3 sessions".
        if (sessionCount == 1)
        {
            section[0].hrvLast3Text = string.Format("{0} last {1} session", last3hrv, sessionCount);
        }
        else
        {
            section[0].hrvLast3Text = string.Format("{0} last {1} sessions", last3hrv, (sessionCount < 3) ? sessionCount : 3);
        }

		section[0].usageText = string.Format( "used {0} times for {1}", sessionCount, duration );
		section[0].style = new GUIStyle();
		section[0].style.normal.background = (Texture2D)section[0].thumb;
		
		// Items and stats are parallel arrays of the same length, indexed by the slot number
		// including separator slots.
		section[0].numItems = EstimateSectionItemCount( SectionEnum.Techniques );
		section[0].numVisibleItems = section[0].numItems;
		section[0].items = new SectionItem[ section[0].numItems ];
		
		section[0].stats = new SectionStat[ section[0].numItems ];
		section[0].showPopUp = false;

		//section[1] for Alive
        string[] aliveCategories = GetSectionCombinedCategoryString( SectionEnum.Alive, '|').Split('|');

        // Same summary strings as above, built for the environments categories.
        hrv = GetPercent( sessionTypeSummary.GetStatisticValue( aliveCategories, string.Empty, ActiveUser.instance.FeedbackType, avgHRVAverage ) );
        duration = GetRoundedTime( sessionTypeSummary.GetStatisticValue( aliveCategories, string.Empty, ActiveUser.instance.FeedbackType, totalDuration ) );
        last3hrv = GetPercent(sessionTypeSummary.GetStatisticValue(aliveCategories, string.Empty, ActiveUser.instance.FeedbackType, last3avgHRVAverage));
        sessionCount = sessionTypeSummary.GetSessionCount( aliveCategories, string.Empty, ActiveUser.instance.FeedbackType );

		section[1].button = new RollButton( RollButton.Type.DefaultLarge, ProjectSettings.Instance.ProductName + " Environments" );
		section[1].thumb = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMAliveIcon");
		section[1].hrvText = string.Format( "{0} smoothness", hrv );
        if (sessionCount == 1)
        {
            section[1].hrvLast3Text = string.Format("{0} last {1} session", last3hrv, sessionCount);
        }
        else
        {
            section[1].hrvLast3Text = string.Format("{0} last {1} sessions", last3hrv, (sessionCount < 3) ? sessionCount : 3);
        }
        section[1].usageText = string.Format("used {0} times for {1}", sessionCount, duration);
		section[1].style = new GUIStyle();
		section[1].style.normal.background = (Texture2D)section[1].thumb;
		
		section[1].numItems = EstimateSectionItemCount( SectionEnum.Alive );
		section[1].numVisibleItems = section[1].numItems;
		section[1].items = new SectionItem[ section[1].numItems ];
		
		section[1].stats = new SectionStat[ section[1].numItems ];
		section[1].showPopUp = false;

		//section[2] for Games
        string[] gamesCategories = GetSectionCombinedCategoryString( SectionEnum.Games, '|' ).Split('|');
        
        // Same summary strings as above, built for the games categories.
        hrv = GetPercent( sessionTypeSummary.GetStatisticValue( gamesCategories, string.Empty, ActiveUser.instance.FeedbackType, avgHRVAverage ) );
        duration = GetRoundedTime( sessionTypeSummary.GetStatisticValue( gamesCategories, string.Empty, ActiveUser.instance.FeedbackType, totalDuration ) );
        last3hrv = GetPercent(sessionTypeSummary.GetStatisticValue(gamesCategories, string.Empty, ActiveUser.instance.FeedbackType, last3avgHRVAverage));
        sessionCount = sessionTypeSummary.GetSessionCount( gamesCategories, string.Empty, ActiveUser.instance.FeedbackType );

		section[2].button = new RollButton( RollButton.Type.DefaultLarge, ProjectSettings.Instance.ProductName + " Games" );
		section[2].thumb = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMGameIcon");
		section[2].hrvText = string.Format( "{0} smoothness", hrv );
        if (sessionCount == 1)
        {
            section[2].hrvLast3Text = string.Format("{0} last {1} session", last3hrv, sessionCount);
        }
        else
        {
            section[2].hrvLast3Text = string.Format("{0} last {1} sessions", last3hrv, (sessionCount < 3) ? sessionCount : 3);
        }

        section[2].usageText = string.Format("used {0} times for {1}", sessionCount, duration);
		section[2].style = new GUIStyle();
		section[2].style.normal.background = (Texture2D)section[2].thumb;
		
		section[2].numItems = EstimateSectionItemCount( SectionEnum.Games );
		section[2].numVisibleItems = section[2].numItems;
		section[2].items = new SectionItem[ section[2].numItems ];
		
		section[2].stats = new SectionStat[ section[2].numItems ];
		section[2].showPopUp = false;
	}
		
	/// <summary>
	/// Sets the left-bar text, then either centres the loading message (before Main) or lays out
	/// every active section, its pop-up list, the encouragement box with the buttons above it, and
	/// the chooser hint. It may also open the welcome dialog.
	/// </summary>
	public override void LayoutPage() {

		SVClient.RunMode runMode = SVClient.RunMode.Normal;

		if(SVClient.instance != null && SVClient.instance.IsConnected()) {
			runMode = SVClient.instance.GetRunMode();
		}

		string userName = string.Empty;
		userName = ActiveUser.instance.GetName();

        if (runMode != SVClient.RunMode.Review)
        {
            string basicUserMessage = "Welcome back, " + userName + "!\n\n" +
                "This Main Menu is your \"dashboard.\" Please explore the "+ ProjectSettings.Instance.ProductName +" Workshops, Environments, and Games - after you spend time with each category, your average heart rate smoothness and usage will be displayed here on the Main Menu for your reference. " +
                "The "+ ProjectSettings.Instance.ProductName +" Coach will also follow you through all your activities and offer suggestions and tips that can help you.\n\n" +
                "Also be sure to access Coach resources from the left menu below.";
            MainMenuLayout.instance.SetLeftBarLabel(basicUserMessage);
        }
        else
        {
            string reviewModeMessage = "Welcome back, " + userName + "!\n\n" + ProjectSettings.Instance.ProductName + " is open in review mode. " +
                "This mode allows you to review previously recorded sessions without having to attach a heart rate sensor.\n\n" +
                "To use the workshops, environments, or games, please attach a heart rate sensor and reopen " + ProjectSettings.Instance.ProductName + ".";
            MainMenuLayout.instance.SetLeftBarLabel(reviewModeMessage);
        }

        // Until the sections exist, only the loading message rect is needed.
        if ((currentSection == PageSection.Loading) || (currentSection == PageSection.InitializingReview) || (currentSection == PageSection.InitializingGameEntries))
        {
            Vector2 textSize = chooserModeTextStyle.CalcSize(new GUIContent(loadingMessage));
			loadingMessageRect.width = textSize.x;
			loadingMessageRect.height = textSize.y;				
			loadingMessageRect = Calc.AlignRectInRect( loadingMessageRect, mainContentRect, Calc.Align.CenterCenter, new Vector2( 0.0f, 0.0f ), true );
		} else {

			// The item font and spacing switch at a screen height of 768 pixels, and this only
			// runs when the height has changed since the last layout.
			if(screenHeight != Screen.height) {
					// On the first layout screenHeight is 0. For a 720 pixel screen it is forced
					// to 769 so the next test sees a large-to-small change and picks the 12 point
					// font, spacing 5 and bottom padding ceil(2.5) = 3.
					if(screenHeight <= 0 && Screen.height <= 768) {
						screenHeight = 769; // FORCE
					}

					// A first layout on a 1080 pixel screen takes this branch, since 0 ≤ 768, and
					// selects the 14 point font with spacing 7.
					if(Screen.height > 768 && screenHeight <= 768) {
						sectionItemsStyle.font = (Font)Resources.Load("Fonts/DIN 14");
                        sectionInactiveItemsStyle.font = sectionItemsStyle.font;
                        sectionSlightlyDisabledItemsStyle.font = sectionItemsStyle.font;
						itemsSpacingY = 7.0f;
						sectionItemsStyle.padding.bottom = (int)(Mathf.CeilToInt(itemsSpacingY * 0.5f));
                        sectionInactiveItemsStyle.padding.bottom = sectionItemsStyle.padding.bottom;
                        sectionSlightlyDisabledItemsStyle.padding.bottom = sectionItemsStyle.padding.bottom;
					} else if(Screen.height <= 768 && screenHeight > 768) {
						sectionItemsStyle.font = (Font)Resources.Load("Fonts/DIN 12");
                        sectionInactiveItemsStyle.font = sectionItemsStyle.font;
                        sectionSlightlyDisabledItemsStyle.font = sectionItemsStyle.font;
						itemsSpacingY = 5.0f;
						sectionItemsStyle.padding.bottom = (int)(Mathf.CeilToInt(itemsSpacingY * 0.5f));
                        sectionInactiveItemsStyle.padding.bottom = sectionItemsStyle.padding.bottom;
                        sectionSlightlyDisabledItemsStyle.padding.bottom = sectionItemsStyle.padding.bottom;
					}

					screenHeight = Screen.height;
			}
			
			float h = sectionTopPercentY * mainContentRect.height;
			
			float thumbnailWidth = sectionThumbPercentX * mainContentRect.width;
			float margin = sectionMarginPercentX * mainContentRect.width;
			
			float thumbAndLabelWidth = 0;
			// Total width of the active sections is n × (thumbnail + margin) − margin; for a 1000
			// pixel area with three active sections this is 3 × 323.4 − 8.4 = 961.8, so drawing
			// starts 19.1 pixels in.
			for(int i=0; i < section.Length; i++) {
				if(section[i].button.active) {
					thumbAndLabelWidth += thumbnailWidth + margin;
				}
			}
			
			thumbAndLabelWidth -= margin;
			
			// Calc the x coordinate to center the sections
			float w = mainContentRect.x + ((mainContentRect.width - thumbAndLabelWidth)/2.0f);
			
			// Every thumbnail's height comes from the first section's texture aspect ratio, so the
			// three thumbnails share one height.
			float aspectRatio = (float)section[0].thumb.width / (float)section[0].thumb.height;
			float thumbMultiplier = thumbnailWidth/aspectRatio;

			// Background arrow
			float bgArrowX = Caret.instance.GetCaretLeft(thumbnailWidth);
			
			for(int i=0; i < section.Length; i++) {
				if(section[i].button.active) {
			
					section[i].thumbRect = new Rect( w, mainContentRect.y + h , thumbnailWidth, thumbMultiplier );		
					w += thumbnailWidth + margin;
					
					section[i].button.rect = new Rect( section[i].thumbRect.x, section[i].thumbRect.y + section[i].thumbRect.height, thumbnailWidth, sectionLabelPercentY * mainContentRect.height );
					section[i].button.Build();
	
					section[i].hrvRect = new Rect( section[i].button.rect.x, section[i].button.rect.y + section[i].button.rect.height, thumbnailWidth, sectionHRVPercentY * mainContentRect.height * 1.2f );
					
					Vector2 hrvLabelSize = sectionHRVStyle.CalcSize( new GUIContent ( section[i].hrvText ) );
					// The HRV strip holds two lines: the average is centred on the strip's first
					// quarter line and the last-three value on its three-quarter line.
					section[i].hrvTextRect = new Rect( section[i].hrvRect.x + bgArrowX, section[i].hrvRect.y + ( ( section[i].hrvRect.height/4.0f) - (hrvLabelSize.y/2.0f) ), hrvLabelSize.x, hrvLabelSize.y );

					Vector2 hrvLast3LabelSize = sectionHRVLast3Style.CalcSize( new GUIContent ( section[i].hrvLast3Text ) );
					section[i].hrvLast3TextRect = new Rect( section[i].hrvRect.x + bgArrowX, section[i].hrvRect.y + ( (3.0f * section[i].hrvRect.height/4.0f) - (hrvLast3LabelSize.y/2.0f) ), hrvLast3LabelSize.x, hrvLast3LabelSize.y );

					section[i].usageRect = new Rect( section[i].hrvRect.x, section[i].hrvRect.y + section[i].hrvRect.height, thumbnailWidth, sectionUsagePercentY * mainContentRect.height );
				
					Vector2 useLabelSize = sectionUsageStyle.CalcSize( new GUIContent ( section[i].usageText ) );
					section[i].usageTextRect = new Rect( section[i].usageRect.x + bgArrowX, section[i].usageRect.y + ( (section[i].usageRect.height - useLabelSize.y)/2.0f ), useLabelSize.x, useLabelSize.y );
									
					// The pop-up starts just under the title button, pulled up by
					// itemsBackgroundOffsetY so it overlaps slightly; its height is summed from
					// the visible slots below.
					section[i].itemsRect = new Rect( section[i].button.rect.x, section[i].button.rect.y + section[i].button.rect.height - itemsBackgroundOffsetY, itemsBackgroundSize.x, 0.0f );

					for(int j=0; j < section[i].numItems; j++) {
						if(section[i].items[j].visible) {
							if(!section[i].items[j].isSeparator) {
								Vector2 itemSize = sectionItemsStyle.CalcSize( new GUIContent(section[i].items[j].text) );								
								// A text entry is as tall as its text plus one spacing, while a
								// separator slot has the fixed separatorHeight; y positions are
								// filled in after a possible shift.
								section[i].items[j].rect = new Rect( section[i].itemsRect.x, 0.0f, section[i].itemsRect.width, itemSize.y + itemsSpacingY );
							}
							else {
								section[i].items[j].rect = new Rect( section[i].itemsRect.x, 0.0f, section[i].itemsRect.width, separatorHeight);
							}
							
							section[i].items[j].historyCalculated = false;
							section[i].itemsRect.height += section[i].items[j].rect.height;
						}
					}

					// One spacing goes above the first entry and one below the last one.
					section[i].itemsRect.height += itemsSpacingY;
					section[i].itemsRect.height += itemsSpacingY;
					
					// A pop-up that would run past the screen bottom is moved up to end at the
					// bottom edge. The flag then hides the top cap and makes the title button draw
					// as a box while the pop-up covers it.
					if((section[i].itemsRect.y + section[i].itemsRect.height) > Screen.height) {
						section[i].itemsRect.y = Screen.height - section[i].itemsRect.height;
						section[i].itemsRectAdjusted = true;
					}
					else {
						section[i].itemsRectAdjusted = false;
					}

					section[i].itemsTopRect = new Rect( section[i].itemsRect.x, section[i].itemsRect.y - itemsBackgroundTopSize.y, itemsBackgroundTopSize.x, itemsBackgroundTopSize.y );
					// Second pass: slot y values are assigned only now, so they follow any upward
					// shift made just above.
					float shiftY = section[i].itemsRect.y + itemsSpacingY;
					for(int j=0; j < section[i].numItems; j++) {
						if(section[i].items[j].visible) {
							section[i].items[j].rect.y = shiftY;
							shiftY += section[i].items[j].rect.height;
						}
					}
				}
			}
			
			{
                // The label is 8 font lines tall plus the border on both sides, and sits 1% of the
                // content height above the bottom edge.
                float encouragementLabelWidth = mainContentRect.width * encouragementLabelPercentX;
                float encouragementLabelInnerBorder = encouragementLabelInnerBorderWidth * encouragementLabelWidth;
                float encouragementLabelHeight = encouragementStyle.lineHeight * 8;
                RectOffset borders = new RectOffset();
                borders.left = (int)encouragementLabelInnerBorder;
                borders.top = (int)encouragementLabelInnerBorder;
                borders.right = (int)encouragementLabelInnerBorder;
                borders.bottom = (int)encouragementLabelInnerBorder;
                float offsetFromBottom = mainContentRect.height * 0.010f;

                encouragementLabelRect = new Rect(mainContentRect.x + mainContentRect.width / 2.0f - encouragementLabelWidth / 2.0f, mainContentRect.y + mainContentRect.height - encouragementLabelHeight - (2.0f * encouragementLabelInnerBorder) - offsetFromBottom, encouragementLabelWidth, encouragementLabelHeight + (encouragementLabelInnerBorder * 2.0f));

                // The suggestion button is given the label's inner width. The label then grows
                // upward by one border plus the button's height, and the button sits in that new
                // top strip.
                showSuggestionButton.Frame = new Rect(0, 0, encouragementLabelRect.width - (2.0f * encouragementLabelInnerBorder), 0);
                encouragementLabelRect.height += encouragementLabelInnerBorder + showSuggestionButton.Bounds.height;
                encouragementLabelRect.y -= encouragementLabelInnerBorder + showSuggestionButton.Bounds.height;
                showSuggestionButton.Position = new Vector2(encouragementLabelRect.x + encouragementLabelInnerBorder, encouragementLabelRect.y + encouragementLabelInnerBorder);

                float maxHeight = 0;
                Vector2 maxSize = new Vector2(encouragementLabelRect.width, 0);
                Vector2 calcSize = new Vector2(0, 0);

                // The dropdowns share the label's width. With both present, an 800 pixel label and
                // a 24 pixel border, each gets floor((800 − 24) / 2) = 388 pixels.
                int maxButtonCount = 0;

                if (feedbackButton != null)
                {
                    maxButtonCount++;
                }

                if (difficultyLevelsButton != null)
                {
                    maxButtonCount++;
                }

                if (maxButtonCount > 0)
                {
                    maxSize.x = Mathf.Floor((maxSize.x - (encouragementLabelInnerBorder * (maxButtonCount - 1))) / (float)maxButtonCount);
                }

                // Each dropdown is measured with its width fixed to the share, and the taller
                // result sets the height of the whole row.
                if (feedbackButton != null)
                {
                    feedbackButton.AutoFitsByWidth = true;
                    feedbackButton.AutoFitsByHeight = false;
                    calcSize = feedbackButton.GetSizeThatFits(maxSize);

                    if (calcSize.y > maxHeight)
                    {
                        maxHeight = calcSize.y;
                    }
                }

                if (difficultyLevelsButton != null)
                {
                    difficultyLevelsButton.AutoFitsByWidth = true;
                    difficultyLevelsButton.AutoFitsByHeight = false;
                    calcSize = difficultyLevelsButton.GetSizeThatFits(maxSize);

                    if (calcSize.y > maxHeight)
                    {
                        maxHeight = calcSize.y;
                    }
                }

                // The row sits above the label with a gap of two thirds of a border.
                float startX = encouragementLabelRect.x;
                float startY = encouragementLabelRect.y - ((2.0f * encouragementLabelInnerBorder) / 3.0f) - maxHeight;
                float availableWidth = encouragementLabelRect.width;

                // The feedback dropdown takes the computed share, and the difficulty dropdown
                // fills whatever width remains; alone, it spans the full label width.
                if (feedbackButton != null)
                {
                    feedbackButton.AutoFitsByWidth = false;
                    feedbackButton.AutoFitsByHeight = true;
                    feedbackButton.Frame = new Rect(startX, startY, maxSize.x, maxHeight);
                    startX += feedbackButton.Bounds.width + encouragementLabelInnerBorder;
                    availableWidth -= feedbackButton.Bounds.width + encouragementLabelInnerBorder;
                }

                if (difficultyLevelsButton != null)
                {
                    difficultyLevelsButton.AutoFitsByWidth = false;
                    difficultyLevelsButton.AutoFitsByHeight = true;
                    difficultyLevelsButton.Frame = new Rect(startX, startY, availableWidth, maxHeight);
                }

                // Top padding pushes the encouragement text below the suggestion button strip.
                borders.top += (int)(encouragementLabelInnerBorder + showSuggestionButton.Bounds.height);
                encouragementStyle.padding = borders;


				if(SVClient.instance != null && SVClient.instance.IsConnected()) {	
	                // In a chooser mode the hint is centred in the space between the chooser
	                // section's pop-up and the dropdown row.
	                if ((runMode == SVClient.RunMode.MiniGamesChooser) || (runMode == SVClient.RunMode.EnvironmentsChooser))
	                {
	                    SectionEnum selectorSectionIndex = runMode == SVClient.RunMode.MiniGamesChooser ? SectionEnum.Games : SectionEnum.Alive;
	                    chooserModeText = (runMode == SVClient.RunMode.MiniGamesChooser) ? "Select a mini-game" : "Select an environment";
	                    Rect selectorSectionRect = section[(int)selectorSectionIndex].itemsRect;
	                    Vector2 selectionModeTextSize = chooserModeTextStyle.CalcSize(new GUIContent(chooserModeText));

	                    Rect chooserTextContainer = new Rect(mainContentRect);

	                    chooserTextContainer.y = selectorSectionRect.y + selectorSectionRect.height;
	                    chooserTextContainer.height = startY - chooserTextContainer.y;

	                    // When the pop-up already reaches the dropdown row, the space below that
	                    // section's usage strip is used instead.
	                    if (chooserTextContainer.height <= 0.0f)
	                    {
	                        selectorSectionRect = section[(int)selectorSectionIndex].usageRect;
	                        chooserTextContainer.y = selectorSectionRect.y + selectorSectionRect.height;
	                        chooserTextContainer.height = startY - chooserTextContainer.y;
	                    }

	                    chooserModeTextRect = new Rect(0, 0, selectionModeTextSize.x, selectionModeTextSize.y);
	                    chooserModeTextRect = Calc.AlignRectInRect(chooserModeTextRect, chooserTextContainer, Calc.Align.CenterCenter, new Vector2(0, 0), false);
	                }
				}
			}

			

			// Shown only outside review mode, only until it has been answered on this page, and
			// only while the user flag FirstMainMenu is not positive.
			if(runMode != SVClient.RunMode.Review && showWelcomeWindow && ActiveUser.instance.GetUserFlag("FirstMainMenu") <= 0) {
				welcomeWnd.Init(mainContentRect, "Welcome to the Main Menu", "The " + ProjectSettings.Instance.DetailedProductName + " Main Menu\n\n" +
				"There are three main categories of training activity in the " + ProjectSettings.Instance.ProductName + " Main Menu: " +
				ProjectSettings.Instance.ProductName + " Workshops, " + ProjectSettings.Instance.ProductName + " Environments, and " + ProjectSettings.Instance.ProductName + " Games.\n\n" +
				"Each has a drop-down menu of fun activities you can use to train yourself in different ways and for different durations of time.\n\n" +

				ProjectSettings.Instance.ProductName + " Workshops - A set of short workshops in which our Coach works with you to help you learn stress relief and relaxation techniques.\n\n" +
				
				ProjectSettings.Instance.ProductName + " Environments - A much more visual, less intellectual approach to learning to relax and smooth your heart rate. Lovely abstracts, images, and geometries " +
				"respond interactively with your breathing and heart rate smoothness levels.\n\n" +

				ProjectSettings.Instance.ProductName + " Games - For the competitor, and when you’re in the mood for fun, " + ProjectSettings.Instance.ProductName + " offers specially-designed casual games. " +
				ProjectSettings.Instance.ProductName + " provides two versions of its Dual Drive car-racing game (relax to accelerate!) and a series of mini-games that challenge you to smooth your breathing enough to make flowers bloom, change the seasons, build your dream house, and more.\n\n"+
				
				"As we've mentioned, the Coach is always with you.\n\n" +				
				
				"For more information please read the User Guide.", true, DialogWindow.Type.ShowAgainButtons);

				welcomeWnd.Build();
				welcomeWnd.ShowWindow(true);
			}
		}
	}
	
	
	/// <summary>
	/// Places the statistics box beside a hovered pop-up entry and builds its three lines from the
	/// entry's precomputed stats. The box overlaps the entry's right edge and is pushed left when
	/// it would leave the screen.
	/// </summary>
	private void CalculateItemHistoryRects(int sectionIndex, int itemIndex) {
		section[sectionIndex].items[itemIndex].historyRect = new Rect( section[sectionIndex].items[itemIndex].rect.x + section[sectionIndex].items[itemIndex].rect.width - itemsHistoryBackgroundOffsetX, section[sectionIndex].items[itemIndex].rect.y - itemsHistoryBackgroundOffsetY, itemsHistoryBackgroundSize.x, itemsHistoryBackgroundSize.y );
		// For example, a box reaching x = 2000 on a 1920 pixel screen has an overflow of 80 and is
		// moved 80 pixels left.
		float rightOverflow = (section[sectionIndex].items[itemIndex].historyRect.x + section[sectionIndex].items[itemIndex].historyRect.width) - Screen.width;
		if(rightOverflow > 0.0f) {
			section[sectionIndex].items[itemIndex].historyRect.x += -rightOverflow;
		}
		
		section[sectionIndex].items[itemIndex].hrvText = string.Format( "{0} smoothness", section[sectionIndex].stats[itemIndex].avgHRVAverage );
					
		Vector2 hrvLabelSize = sectionItemsHistoryHRVStyle.CalcSize( new GUIContent ( section[sectionIndex].items[itemIndex].hrvText ) );
		section[sectionIndex].items[itemIndex].hrvRect = new Rect( section[sectionIndex].items[itemIndex].historyRect.x, section[sectionIndex].items[itemIndex].historyRect.y + itemsHistorySpacingY, section[sectionIndex].items[itemIndex].historyRect.width, hrvLabelSize.y + itemsHistorySpacingY );
            
        // Same wording rule as the section summaries: "session" for exactly one, otherwise the
        // count capped at three.
        if (section[sectionIndex].stats[itemIndex].sessionCount == 1)
        {
            section[sectionIndex].items[itemIndex].hrvLast3Text = string.Format("{0} last {1} session", section[sectionIndex].stats[itemIndex].avgLast3HRVAverage, section[sectionIndex].stats[itemIndex].sessionCount);
        }
        else
        {
            section[sectionIndex].items[itemIndex].hrvLast3Text = string.Format("{0} last {1} sessions", section[sectionIndex].stats[itemIndex].avgLast3HRVAverage, (section[sectionIndex].stats[itemIndex].sessionCount < 3) ? section[sectionIndex].stats[itemIndex].sessionCount : 3);
        }
        Vector2 hrv3LabelSize = sectionItemsHistoryHRVLast3Style.CalcSize(new GUIContent(section[sectionIndex].items[itemIndex].hrvLast3Text));
        section[sectionIndex].items[itemIndex].hrvLast3TextRect = new Rect(section[sectionIndex].items[itemIndex].historyRect.x, section[sectionIndex].items[itemIndex].historyRect.y + section[sectionIndex].items[itemIndex].hrvRect.height + itemsHistorySpacingY, section[sectionIndex].items[itemIndex].historyRect.width, hrv3LabelSize.y + itemsHistorySpacingY);

		section[sectionIndex].items[itemIndex].usageText = string.Format( "used {0} times for {1}", section[sectionIndex].stats[itemIndex].sessionCount, section[sectionIndex].stats[itemIndex].totalDuration );
		
		Vector2 useLabelSize = sectionItemsHistoryUsageStyle.CalcSize( new GUIContent ( section[sectionIndex].items[itemIndex].usageText ) );
		// The usage line starts below the HRV line and the last-three line stacked on top of it.
		section[sectionIndex].items[itemIndex].usageRect = new Rect( section[sectionIndex].items[itemIndex].historyRect.x, section[sectionIndex].items[itemIndex].hrvRect.y + section[sectionIndex].items[itemIndex].hrvRect.height + section[sectionIndex].items[itemIndex].hrvLast3TextRect.height, section[sectionIndex].items[itemIndex].historyRect.width, useLabelSize.y + itemsHistorySpacingY );
	}
	
	
	/// <summary>
	/// Draws the page and handles its input for one IMGUI event. It first handles the welcome,
	/// coach and notification dialogs, then the sections and pop-ups. After that come the dropdowns
	/// and the suggestion button, each drawn first without input and later given input only when no
	/// section pop-up is open.
	/// </summary>
	public override void PassOnGUIPage() {
		SVClient.RunMode runMode = SVClient.RunMode.Normal;

        // Before Main only the loading text is drawn, and nothing else on the page is touched.
        if (currentSection == PageSection.Loading || (currentSection == PageSection.InitializingReview) || (currentSection == PageSection.InitializingGameEntries))
        {
			GUI.Label( loadingMessageRect, loadingMessage, chooserModeTextStyle);		// Info line
			return;
        }		
		else {

            // The dropdowns stay hidden while the welcome dialog is up. Afterwards the difficulty
            // dropdown returns only for the "HRV" feedback type.
            if (welcomeWnd.IsShown())
            {
                // hide these items when the welcome window is up since (1) it is frustrating to have a welcome-back message with a FeedbackType option when they aren't even in yet,
                // and (2) since they will obscure the welcome back message upon sign-in.
                if (feedbackButton != null && feedbackButton.Visible)
                {
                    feedbackButton.Visible = false;
                }

                if (difficultyLevelsButton != null && difficultyLevelsButton.Visible)
                {
                    difficultyLevelsButton.Visible = false;
                }
            }
            else
            {
                if (feedbackButton != null && !feedbackButton.Visible)
                {
                    feedbackButton.Visible = true;
                }

                if (difficultyLevelsButton != null && !difficultyLevelsButton.Visible && ActiveUser.instance.FeedbackType == "HRV")
                {
                    difficultyLevelsButton.Visible = true;
                }

            }

            // Any answer closes the welcome dialog for this page's life; "don't show again" also
            // sets the user flag that LayoutPage checks.
            DialogWindow.ButtonType wResult = welcomeWnd.GUIWindow();
            if (wResult != DialogWindow.ButtonType.None)
            {
                showWelcomeWindow = false;
                if (wResult == DialogWindow.ButtonType.DontShowAgain)
                {
                    Debug.Log("Don't Show Main Menu Message Again");
                    ActiveUser.instance.SetUserFlag("FirstMainMenu", 1);
                }
            }

			if(SVClient.instance != null && SVClient.instance.IsConnected() && !welcomeWnd.IsShown()) {
				runMode = SVClient.instance.GetRunMode();

                // A pending progress notification is shown in the shared suggestion dialog with
                // just an OK button, and it blocks new prompts and suggestions.
                if ((runMode == SVClient.RunMode.Normal) && SVClient.instance.IsUserProgressNotificationReceived())
                {
                    userProgressNotificationReceived = true;
                    dialogSuggestion.Init(mainContentRect, "MainMenu", SVClient.instance.GetUserProgressNotificationText(), true, DialogWindow.Type.OK);
                    dialogSuggestion.Build();
                    dialogSuggestion.ShowWindow(true);
                }

                if(runMode == SVClient.RunMode.Normal && !userProgressNotificationReceived)
                {
					// A prompt starts only if no suggestion is pending, and a suggestion only if
					// no prompt is pending. Each option pair adds one button, value first and key
					// second.
					if(!suggestionReceived && SVClient.instance.IsUserPromptRequestReceived())
					{
						userPromptReceived = true;
						ArrayList options = SVClient.instance.GetUserPromptOptions();
						promptDialog.RemoveAllButtons();

                        foreach (KeyValuePair<string, string> kvp in options)
                        {
                            promptDialog.AddButton(kvp.Value, kvp.Key);
                        }

						promptDialog.Visible = true;
						promptDialog.Text = SVClient.instance.GetUserPromptText();
						promptDialog.Modal = true;
					}
                    else if (!userPromptReceived && SVClient.instance.IsSuggestionReceived())
                    {
                        suggestionReceived = true;
                        DialogWindow.Type type = DialogWindow.Type.YesNo;
                        // Suggestions of type FYI get a single OK button; all others ask yes or
                        // no.
                        if (SVClient.instance.GetSuggestionType() == SVClient.SuggestionType.FYI)
                        {
                            type = DialogWindow.Type.OK;
                        }
                        dialogSuggestion.Init(mainContentRect, "COACH SPOT CHECK", SVClient.instance.GetSuggestionText(), true, type);
                        dialogSuggestion.Build();
                        dialogSuggestion.ShowWindow(true);
                    }
                }

	            if (userProgressNotificationReceived)
	            {
	                // Both the notification and a suggestion render through dialogSuggestion; the
	                // notification flag clears only on OK.
	                DialogWindow.ButtonType sResult = dialogSuggestion.GUIWindow();
	                if (sResult == DialogWindow.ButtonType.OK)
	                {
	                    userProgressNotificationReceived = false;
	                }
	            }
	            
	            if (suggestionReceived)
	            {
	                DialogWindow.ButtonType sResult = dialogSuggestion.GUIWindow();
	                // Yes and OK both answer the server with 1, and No with 0; any answer ends the
	                // pending suggestion.
	                if (sResult == DialogWindow.ButtonType.Yes)
	                {
	                    suggestionReceived = false;
	                    SVClient.instance.SVSendSuggestionResponse(1);
	                }
	                else if (sResult == DialogWindow.ButtonType.No)
	                {
	                    suggestionReceived = false;
	                    SVClient.instance.SVSendSuggestionResponse(0);
	                }
	                else if (sResult == DialogWindow.ButtonType.OK)
	                {
	                    suggestionReceived = false;
	                    SVClient.instance.SVSendSuggestionResponse(1);
	                }
	            }

				// The prompt is rendered only while the page is enabled; a non-null result hides
				// it and is sent back as the user's choice.
				if( userPromptReceived && this.Enabled )
				{
					object result = promptDialog.Render();

					if( result != null )
					{
						promptDialog.Visible = false;
						userPromptReceived = false;

						SVClient.instance.SVSendUserChoice(result);
					}
				}

	            //if it's not review mode, where the feedback button is no longer interactive OR 
	            //we're in review mode and there is a feedback button, display the need to sign in
	            if ((runMode != SVClient.RunMode.Review) || (feedbackButton != null))
	            {                
	                GUI.Label(encouragementLabelRect, SVClient.instance.GetEncouragementText(), encouragementStyle);
	            }
            }

		}

        // The event type at the start of the pass is kept. Before each later control runs,
        // Event.current.type is set back to it whenever it currently reads Repaint.
        EventType guiEventType = Event.current.type;

		// First drawing pass without input; the input pass happens at the end only when no pop-up
		// or open dropdown claims the event.
		showSuggestionButton.AcceptsUserInput = false;
		showSuggestionButton.OnGUI();

		CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();

		// In a chooser mode everything is drawn disabled except the section being chosen from,
		// which is re-enabled around its own drawing.
		if (runMode != SVClient.RunMode.Normal && runMode != SVClient.RunMode.Review)
        {
			// disable the buttons and render a text label
            GUI.Label(chooserModeTextRect, chooserModeText, chooserModeTextStyle);

            GUI.enabled = false;
            // Runs only on the pass where the run mode changes. Entries whose category differs
            // from the chooser category become Disabled, and j walks the section's entry list
            // while separator slots are skipped, keeping the two indexes aligned.
            if (runMode != oldRunMode)
            {
                if (runMode == SVClient.RunMode.MiniGamesChooser)
                {
                    SessionCategories.Category selectMiniGame = sessionCategories.GetMiniGames();
                    List<IGameEntry> gameItems = GameEntries.GetBySection(SectionEnum.Games);

                    int j = 0;
                    for (int i = 0; i < section[(int)SectionEnum.Games].numItems; ++i)
                    {
                        if (!section[(int)SectionEnum.Games].items[i].isSeparator)
                        {
                            if (gameItems[j].CategoryItem.CategoryName != selectMiniGame.Name)
                            {
                                section[(int)SectionEnum.Games].items[i].style = ItemStyle.Disabled;
                            }
                            ++j;
                        }
                    }
                }
                else if (runMode == SVClient.RunMode.EnvironmentsChooser)
                {
                    SessionCategories.Category selectEnvironment = sessionCategories.GetEnvironments();
                    List<IGameEntry> environmentItems = GameEntries.GetBySection(SectionEnum.Alive);

                    int j = 0;
                    for (int i = 0; i < section[(int)SectionEnum.Alive].numItems; ++i)
                    {
                        if (!section[(int)SectionEnum.Alive].items[i].isSeparator)
                        {
                            if (environmentItems[j].CategoryItem.CategoryName != selectEnvironment.Name)
                            {
                                section[(int)SectionEnum.Alive].items[i].style = ItemStyle.Disabled;
                            }
                            ++j;
                        }
                    }
                }
            }
        }

        // Section drawing: thumbnail, title button, statistic strips and their three labels.
        for (int i = 0; i < section.Length; i++)
        {
			SectionEnum sectionEnum = (SectionEnum)i;
			
			if(section[i].button.active) {
			
				bool ignoreDisableForChooser = false;
                if ((sectionEnum == SectionEnum.Alive && runMode == SVClient.RunMode.EnvironmentsChooser)
					||
					(sectionEnum == SectionEnum.Games && runMode == SVClient.RunMode.MiniGamesChooser))
				{
					GUI.enabled = true;
					ignoreDisableForChooser = true;
				}

				GUI.Box( section[i].thumbRect, "", section[i].style);

				// A pop-up that was shifted up covers the title button, so while it is open the
				// button is drawn as a box.
				if(!section[i].itemsRectAdjusted || !section[i].showPopUp) {
					section[i].button.GUIButton();
				}
				else {			
					section[i].button.GUIButtonAsBox();
				}

                GUI.DrawTexture(section[i].hrvRect, sectionHRV);
				GUI.DrawTexture(section[i].usageRect, sectionUsage);
				
				GUI.Label( section[i].hrvTextRect, section[i].hrvText, sectionHRVStyle);
				GUI.Label( section[i].hrvLast3TextRect, section[i].hrvLast3Text, sectionHRVLast3Style );
                GUI.Label(section[i].usageTextRect, section[i].usageText, sectionUsageStyle);
            
				if(ignoreDisableForChooser)
				{
					GUI.enabled = false;
				}
			}
		}
			
		// Picks at most one section whose pop-up is open: the first active one whose button is
		// hovered, or the chooser section, or one whose already-open pop-up contains the mouse.
		int highlightedSectionIndex = -1;
		if(GUI.enabled || ((runMode != SVClient.RunMode.Normal) && runMode != SVClient.RunMode.Review))
		{
			for(int i=0; i < section.Length; i++) {
				SectionEnum sectionEnum = (SectionEnum)i;
				
				if(section[i].button.active) {
						bool ignoreDisableForChooser = false;
						if(
							(sectionEnum == SectionEnum.Alive && runMode == SVClient.RunMode.EnvironmentsChooser)
							||
							(sectionEnum == SectionEnum.Games && runMode == SVClient.RunMode.MiniGamesChooser)
						  )
						{
							ignoreDisableForChooser = true;
						}

						// The chooser section counts as highlighted even though its button is
						// disabled, so its list stays open while the user picks.
						if(section[i].button.Over() || ignoreDisableForChooser ||	/* Use in chooser mode because the buttons are disabled but we still want to popup the sub-menu */
							(Calc.MouseInRect(section[i].itemsRect) && section[i].showPopUp))
						{
						highlightedSectionIndex = i;
						break;
					}
				}
			}
		}

		// Dropdowns are drawn here without input so the pop-ups drawn next appear on top of them.
		if(feedbackButton != null)
		{
			if (Event.current.type == EventType.Repaint)
			{
				Event.current.type = guiEventType;
			}

			feedbackButton.AcceptsUserInput = false;
			feedbackButton.Render();			
		}

		if(difficultyLevelsButton != null)
		{
			if (Event.current.type == EventType.Repaint)
			{
				Event.current.type = guiEventType;
			}

 			difficultyLevelsButton.AcceptsUserInput = false;
            difficultyLevelsButton.Render();
		}

		if(GUI.enabled || ((runMode != SVClient.RunMode.Normal) && runMode != SVClient.RunMode.Review))
		{
			if (Event.current.type == EventType.Repaint)
			{
				Event.current.type = guiEventType;
			}

			for(int i=0; i < section.Length; i++) {
				SectionEnum sectionEnum = (SectionEnum)i;
				
				if(section[i].button.active) {
					bool ignoreDisableForChooser = false;
					
					if(
						(sectionEnum == SectionEnum.Alive && runMode == SVClient.RunMode.EnvironmentsChooser)
						||
						(sectionEnum == SectionEnum.Games && runMode == SVClient.RunMode.MiniGamesChooser)
					  )
					{
						GUI.enabled = true;
						ignoreDisableForChooser = true;
					}

					// The top cap is drawn only when the pop-up keeps its natural position.
					if(highlightedSectionIndex == i) {
						if(!section[i].itemsRectAdjusted) {
							GUI.DrawTexture( section[i].itemsTopRect, itemsBackgroundTop );
						}
						
						GUI.DrawTexture( section[i].itemsRect, itemsBackground );

						// itemIndex counts only non-separator slots, so it matches the position in
						// the section's entry list that SectionButtonClicked expects.
						int itemIndex = 0;
						for(int j=0; j < section[i].numItems; j++) {
							if(section[i].items[j].visible) {
								Rect itemRect = section[i].items[j].rect;
								if(!section[i].items[j].isSeparator) {
									bool isButtonClicked = GUI.Button( itemRect, section[i].items[j].text, GetItemStyle(section[i].items[j].style) );
									
									// Clicks launch only Active or SlightlyDisabled entries and
									// are ignored in review mode; Disabled entries go to
									// OnInactiveButtonClicked.
									if (isButtonClicked && (section[i].items[j].style == ItemStyle.Active || section[i].items[j].style == ItemStyle.SlightlyDisabled))						//	- if clicked in the visible area run it already.
									{
										if(runMode != SVClient.RunMode.Review)
										{
											SectionButtonClicked( (SectionEnum)i, itemIndex );
										}
									}
									
									if (isButtonClicked && section[i].items[j].style == ItemStyle.Disabled) {
										OnInactiveButtonClicked( (SectionEnum)i, itemIndex );
									}
								}
								else {								
									// The two-pixel line is drawn at separatorVOffset inside its
									// slot, inset 4 pixels on each side, matching the texture
									// width.
									if(separatorTexture != null) {
										float height = separatorTexture.height;
										itemRect.y += separatorVOffset;
										itemRect.height = height;
										itemRect.x += 4;
										itemRect.width -= 8;
										GUI.DrawTexture(itemRect, separatorTexture );
                                    }
                                }
							}

							if(!section[i].items[j].isSeparator) {
								++itemIndex;
							}
						}
						// showPopUp remembers this frame's open pop-up; the next frame's highlight
						// test and the title-button box mode read it.
						section[i].showPopUp = true;
					}
					else {
						section[i].showPopUp = false;
					}

					if(ignoreDisableForChooser)
					{
						GUI.enabled = false;
					}
				}
			}

			// Re-enables the GUI after chooser drawing so the later controls are not left
			// disabled.
			if(runMode != SVClient.RunMode.Normal && runMode != SVClient.RunMode.Review) {
				GUI.enabled = true;
			}			

			// For the hovered, clickable entry in an open pop-up, the history box is computed and
			// drawn. Separator slots and entries without statistics carry an empty average string
			// and get no box.
			for(int i=0; i < section.Length; i++) {
				if(section[i].button.active) {
					if(Calc.MouseInRect( section[i].itemsRect ) && section[i].showPopUp) {
						for(int j=0; j < section[i].numItems; j++) {
							if(section[i].items[j].style == ItemStyle.Active || section[i].items[j].style == ItemStyle.SlightlyDisabled) {
								if(section[i].items[j].visible && Calc.MouseInRect( section[i].items[j].rect ) && !section[i].items[j].historyCalculated) {
									CalculateItemHistoryRects(i, j);
									
									if (section[i].stats[j].avgHRVAverage != "")
									{
										GUI.DrawTexture( section[i].items[j].historyRect, itemsHistoryBackground );
										
										GUI.Label( section[i].items[j].hrvRect, section[i].items[j].hrvText, sectionItemsHistoryHRVStyle);
										GUI.Label( section[i].items[j].hrvLast3TextRect, section[i].items[j].hrvLast3Text, sectionItemsHistoryHRVLast3Style);
										GUI.Label( section[i].items[j].usageRect, section[i].items[j].usageText, sectionItemsHistoryUsageStyle);
									}
								}
							}
						}
					}
				}
			}
		}

		// Controls below the pop-ups get input only when no pop-up is open.
		bool handleEvents = highlightedSectionIndex < 0;

		if (feedbackButton != null && highlightedSectionIndex < 0)
		{
			if (Event.current.type == EventType.Repaint)
			{
				Event.current.type = guiEventType;
			}

			feedbackButton.AcceptsUserInput = true;
			int feedbackChoice = feedbackButton.Render();

			// The returned index selects from feedbackTypeOptions. Choosing one sets the type on
			// the user and the server, updates the title and difficulty visibility, and restarts
			// loading through Refresh so every statistic is fetched again for the new type.
			if (feedbackChoice >= 0)
			{
				if (SVClient.instance != null && SVClient.instance.IsConnected()) {
					FeedbackTypes.Feedback feedback = SVClient.instance.GetFeedbackTypes().Get(feedbackTypeOptions[feedbackChoice]);
					string newFeedbackType = feedback.Type;
					ActiveUser.instance.FeedbackType = newFeedbackType;
					SVClient.instance.SVSetFeedbackType(newFeedbackType);
					feedbackButton.Title = feedback.UserFriendlyName;
					
					if (difficultyLevelsButton != null)
					{
						difficultyLevelsButton.Visible = (ActiveUser.instance.FeedbackType == "HRV");
					}
					
					Refresh();

					SessionReview.Clear();
				}
			}

			// Later controls receive the event only if nothing was chosen and the list is closed.
			handleEvents = feedbackChoice < 0 && !feedbackButton.DropdownListVisible;
		}

		if (difficultyLevelsButton != null && highlightedSectionIndex < 0)
		{
			if (Event.current.type == EventType.Repaint)
			{
				Event.current.type = guiEventType;
			}

            difficultyLevelsButton.AcceptsUserInput = true;
            // Item indexes equal DifficultyLevel values because the items were added in enum
            // order; Count means nothing was picked.
            ActiveUser.DifficultyLevel difficultyChoice = (ActiveUser.DifficultyLevel)difficultyLevelsButton.Render();

            if (difficultyChoice != ActiveUser.DifficultyLevel.Count)
            {
                // Picking the level already active changes nothing; a new level is stored, sent to
                // the server when connected, and the title is rebuilt.
                if ((difficultyChoice != ActiveUser.instance.CurrentDifficultyLevel))
                {
                    ActiveUser.instance.CurrentDifficultyLevel = difficultyChoice;

					if (SVClient.instance != null && SVClient.instance.IsConnected()) {
						SVClient.instance.SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);
					}

                    difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
					guiNeedsLayout = true;
                }
            }

			if (handleEvents)
			{
				handleEvents = (difficultyChoice == ActiveUser.DifficultyLevel.Count) && !difficultyLevelsButton.DropdownListVisible;
			}
		}

		// The suggestion button gets input last, and only when no pop-up or dropdown used the
		// event; an Active state asks the server for a suggestion.
		if(handleEvents) {
			if (Event.current.type == EventType.Repaint)
			{
				Event.current.type = guiEventType;
			}

			showSuggestionButton.AcceptsUserInput = true;
			SVGUIElement.State buttonState = showSuggestionButton.OnGUI();

			if (buttonState == SVGUIElement.State.Active)
			{
				if (SVClient.instance != null && SVClient.instance.IsConnected()) {
					SVClient.instance.SVRequestSuggestion();
				}
			}
		}

        // Remembered so chooser restyling runs only when the mode changes.
        oldRunMode = runMode;
	}

	/// <summary>
	/// item is the position among non-separator entries of the section; indexes past the end of the
	/// entry list are ignored, and registration is checked before launching.
	/// </summary>
	private void SectionButtonClicked(SectionEnum section, int item) {
		// activate coach / games
        List<IGameEntry> gameItems = GameEntries.GetBySection(section);
		
		if (item < gameItems.Count)
		{
            HandleGameEntrySelection(gameItems[item], true);
		}
	}
	
	/// <summary>
	/// Turns a seconds string into a whole-unit phrase. For example, 45.4 gives "45 seconds", 59.6
	/// rounds to 60 and gives "1 minute", 3599 gives "60 minutes" and 5400 gives "2 hours". A
	/// negative value matches no branch and yields an empty string.
	/// </summary>
	private string GetRoundedTime( string _time ) {
		string ret = string.Empty; 
		//x seconds
		//x minutes
		//x hours
		
		float f = System.Convert.ToSingle( _time );
		int roundedTime = 0;

		if(f >= 0.0f && Mathf.RoundToInt( f ) < 60) {
			roundedTime = Mathf.RoundToInt( f );
			ret = string.Format ("{0} seconds", roundedTime);
		}
		else if (Mathf.RoundToInt( f ) >= 60 && Mathf.RoundToInt( f ) < 3600) {
			// Minutes and hours are rounded independently of the seconds test, so 89 seconds gives
			// 1.48, shown as "1 minute".
			roundedTime = Mathf.RoundToInt( f / 60.0f);
			if(roundedTime == 1) {
				ret = string.Format ("{0} minute", roundedTime);
			}
			else {
				ret = string.Format ("{0} minutes", roundedTime);
			}
		}
		else if (Mathf.RoundToInt( f ) >= 3600) {
			roundedTime = Mathf.RoundToInt( f / 3600.0f);
			if(roundedTime == 1) {
				ret = string.Format ("{0} hour", roundedTime);		
			}
			else {
				ret = string.Format ("{0} hours", roundedTime);	
			}
		}
		
		return ret;	
	}
	
	/// <summary>
	/// Treats the value as a fraction and rounds it to a whole percent, so "0.634" gives "63%".
	/// </summary>
	private string GetPercent( string _data) {
		float f = System.Convert.ToSingle( _data ) * 100.0f;
		
		return string.Format ("{0}%", Mathf.RoundToInt( f ));
	}

	/// <summary>
	/// Drops the feedback options and the feedback button so both are rebuilt, then restarts
	/// loading; review and simulation runs also re-request the per-feedback-type durations.
	/// </summary>
	public override void Refresh()
	{
		SVClient.RunMode runMode = SVClient.RunMode.Normal;

		bool shouldDisableStatistics = false;
		if (SVClient.instance != null && SVClient.instance.IsConnected()) {
			 runMode = SVClient.instance.GetRunMode();
			 shouldDisableStatistics = SVClient.instance.IsSimulation;
		}

		feedbackTypeOptions.Clear();
		feedbackButton = null;

        if ((runMode == SVClient.RunMode.Review) || shouldDisableStatistics)
        {
            currentSection = PageSection.InitializingReview;

			// request some statistics for the review screen
			RequestStatisticsForReviewFromServer();
        }
        else
        {
            currentSection = PageSection.InitializingGameEntries;
        }
	}
	
	/// <summary>
	/// Sends one summary request per section by combined category names, then one per entry by
	/// session type and subtype. All use the user's current feedback type and the same three
	/// statistics. Returns true only when the requests went to a connected client.
	/// </summary>
	protected bool RequestStatisticsFromServer() {
		
		bool requestSent = false;
		
		avgHRVAverage = new SessionTypeSummary.ReqStatistic( SessionTypeSummary.Statistic.HRVAverage, SessionTypeSummary.Combination.Average );
        totalDuration = new SessionTypeSummary.ReqStatistic( SessionTypeSummary.Statistic.Duration, SessionTypeSummary.Combination.Total );
        last3avgHRVAverage = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVAverage, SessionTypeSummary.Combination.AverageLast3);
        
		ArrayList alReq = new ArrayList();
        alReq.Add(totalDuration);
        alReq.Add(avgHRVAverage);
        alReq.Add(last3avgHRVAverage);

		SVClient.instance.ClearSessionTypeStatistic();

		if(SVClient.instance != null && SVClient.instance.IsConnected()) {
            SVClient.instance.SVRequestSummaryStatisticByCategory(GetSectionCombinedCategoryString(SectionEnum.Techniques, '|'), string.Empty, ActiveUser.instance.FeedbackType, alReq);
            SVClient.instance.SVRequestSummaryStatisticByCategory(GetSectionCombinedCategoryString(SectionEnum.Alive, '|'), string.Empty, ActiveUser.instance.FeedbackType, alReq);
            SVClient.instance.SVRequestSummaryStatisticByCategory(GetSectionCombinedCategoryString(SectionEnum.Games, '|'), string.Empty, ActiveUser.instance.FeedbackType, alReq);

            /* Send the Requests for Statistics with SessionType & SubType defined */
            List<IGameEntry> techniqueItems = GameEntries.GetBySection(SectionEnum.Techniques);
            for (int i = 0; i < techniqueItems.Count; i++)
            {
                SessionCategories.Category.Item item = techniqueItems[i].CategoryItem;
                SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, ActiveUser.instance.FeedbackType, alReq);
            }
            
            List<IGameEntry> environmentItems = GameEntries.GetBySection(SectionEnum.Alive);
            for (int i = 0; i < environmentItems.Count; i++)
            {
                SessionCategories.Category.Item item = environmentItems[i].CategoryItem;
                SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, ActiveUser.instance.FeedbackType, alReq);
            }
            
            List<IGameEntry> gameItems = GameEntries.GetBySection(SectionEnum.Games);
            for (int i = 0; i < gameItems.Count; i++)
            {
                SessionCategories.Category.Item item = gameItems[i].CategoryItem;
                SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, ActiveUser.instance.FeedbackType, alReq);
            }

			requestSent = true;
		}
		
        return requestSent;
	}
	
	/// <summary>
	/// Fills each section's items from slot 0 using its entries in list order.
	/// </summary>
	protected void UpdateSectionsItems() {
        UpdateSectionItems(SectionEnum.Techniques, 0);
        UpdateSectionItems(SectionEnum.Alive, 0);
        UpdateSectionItems(SectionEnum.Games, 0);
	}
	
	/// <summary>
	/// Advances loading one step per update. In review, it waits for statistics, then for game
	/// entries, then for registration info and the section statistics, and then builds the
	/// sections. In Main it keeps the buttons current and handles purchase and download dialog
	/// answers.
	/// </summary>
	public override void PassUpdate() {
        if (currentSection == PageSection.InitializingReview)
        {
            // The per-feedback-type summary collected here is what PopulateFeedbackTypeOptions
            // reads on the next step.
            if (SVClient.instance.AllStatisticResponsesReturned())
            {
                sessionTypeSummary = SVClient.instance.GetSessionTypeStatistic();
                currentSection = PageSection.InitializingGameEntries;
            }
        }
        else if (currentSection == PageSection.InitializingGameEntries)
        {
            if (GameEntries.IsReady)
            {
                currentSection = PageSection.Loading;

				// Get the list of feedback types that have sessions in the database
				PopulateFeedbackTypeOptions();

				// If we're in review mode, we want to pull statistics using the proper feedback.
				RequestStatisticsFromServer();
				
                // Since these requests can come back out of order (and likely will as requests are executed), must loop and verify all requests are back
                for (int i = 0; i < GameEntries.Count; i++)
                {
                    IGameEntry ge = GameEntries.Get(i);
                    if (!ge.RegistrationStatus.IsComplete)
                    {
                        SVClient.instance.RequestFeatureInfo(ge.CategoryItem.Display, true);
                    }
                }
            }
        }
        else if (currentSection == PageSection.Loading)
        {
            bool itemsRegistered = true;

            for (int i = 0; i < GameEntries.Count; i++)
            {
                IGameEntry ge = GameEntries.Get(i);
                if (!ge.RegistrationStatus.IsComplete)
                {
                    itemsRegistered = false;
                    break;
                }
            }

            // Sections are built only after every statistic response is back and every entry's
            // registration is complete; laying out must follow.
            if (SVClient.instance.AllStatisticResponsesReturned() && itemsRegistered)
            {				
                currentSection = PageSection.Main;
                sessionTypeSummary = SVClient.instance.GetSessionTypeStatistic();
				CreateSections();
				UpdateSectionsItems();
				guiNeedsLayout = true;
            }
        }
		else
		{
			// Retried every update because the feedback options may appear only after InitPage
			// ran.
			CreateFeedbackButton();

			if (difficultyLevelsButton != null && lastDifficultyLevel != ActiveUser.instance.CurrentDifficultyLevel)
			{
				difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
				lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
				guiNeedsLayout = true;
			}

            SVClient.RunMode runMode = SVClient.RunMode.Normal;
			if(SVClient.instance != null && SVClient.instance.IsConnected()) {
	            runMode = SVClient.instance.GetRunMode();
			}

            // The suggestion button is visible outside review mode while the welcome dialog is
            // closed.
            if (showSuggestionButton.Visible != ((runMode != SVClient.RunMode.Review) && !welcomeWnd.IsShown()))
            {
                showSuggestionButton.Visible = ((runMode != SVClient.RunMode.Review) && !welcomeWnd.IsShown());
            }

            if (downloadDlg != null)
            {
                // Yes opens the entry's download address when connected; any answer clears the
                // dialog and the selected entry.
                DialogWindow.ButtonType result = downloadDlg.Value;
                if (result != DialogWindow.ButtonType.None)
                {
                    if (result == DialogWindow.ButtonType.Yes)
                    {
                        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
                            SVClient.instance.SVOpenUrl(selectedGameEntry.DownloadURL);
                        }
                    }
                    selectedGameEntry = null;
                    downloadDlg.Close();
                    downloadDlg = null;
                }
            }
            else if (purchaseDlg != null)
            {
                DialogWindow.ButtonType result = purchaseDlg.Value;
                if (result != DialogWindow.ButtonType.None)
                {
                    // Yes opens the purchase address. Any other answer re-runs the selection
                    // without the registration check, so an inactive entry can lead to the
                    // download dialog and a trial can launch. The entry is copied first because
                    // that call may select a new one.
                    purchaseDlg.Close();
                    purchaseDlg = null;
                    if (result == DialogWindow.ButtonType.Yes)
                    {
                        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
                            SVClient.instance.SVOpenUrl(selectedGameEntry.PurchaseURL);
                        }
                        selectedGameEntry = null;
                    }
                    else
                    {
                        IGameEntry temp = selectedGameEntry;
                        selectedGameEntry = null;
                        HandleGameEntrySelection(temp, false);
                    }
                }
            }
        }
    }

	/// <summary>
	/// When the page's enabled state flips, both dialogs' status-alert mode follows it.
	/// </summary>
	public override bool Enabled {
		get {
			return base.Enabled;
		}
		set {
			bool wasEnabled = base.Enabled;
			base.Enabled = value;

			if (base.Enabled != wasEnabled) {
				welcomeWnd.IsStatusAlert = base.Enabled;
				dialogSuggestion.IsStatusAlert = base.Enabled;
			}
		}
	}

	/// <summary>
	/// The page counts as ready only once the sections are built.
	/// </summary>
	public override bool Ready {
		get {
			return currentSection == PageSection.Main;
		}
	}

	public override void CleanupPage() {
	}

	#endregion
	
	#region enum Section
	/// <summary>
	/// Values 0 to 2 are the indexes of the section array; Count also marks a game entry with no
	/// section.
	/// </summary>
	public enum SectionEnum {
		Techniques,
		Alive,
		Games,
		Count
	}
	#endregion

	#region struct Section
	/// <summary>
	/// A struct, so every change must be written through section[i] itself; assigning an element to
	/// a local and editing it would only change the copy.
	/// </summary>
	private struct Section {
		public RollButton button;
		public GUIStyle style;
		public string hrvText;
		public string usageText;
		
		public Rect thumbRect;
		public Rect hrvRect;
		public Rect hrvTextRect;
		public Rect usageRect;
		public Rect usageTextRect;
		public Rect itemsRect;
		public Rect itemsTopRect;
		public bool itemsRectAdjusted;
		public Rect historyButtonRect;
		public Texture thumb;
		public int numItems;
		public SectionItem[] items;
		public SectionStat[] stats;
		public bool showPopUp;
		public int numVisibleItems;
        public string hrvLast3Text;
        public Rect hrvLast3TextRect;
    }
	#endregion

	#region struct SectionItem
	private enum ItemStyle { Active, Disabled, SlightlyDisabled }
	/// <summary>
	/// One pop-up slot, either an entry or a separator, together with its history-box text and
	/// rects.
	/// </summary>
	private struct SectionItem {
		public string text;
		public ItemStyle style;
		public bool visible;
		public Rect rect;
		public bool historyCalculated;
		public Rect historyRect;
		public string hrvText;
		public string usageText;
		public Rect hrvRect;
		public Rect usageRect;
		public bool isSeparator;
        public string hrvLast3Text;
        public Rect hrvLast3TextRect;
	}
	#endregion
	
	#region struct SectionStat
	/// <summary>
	/// Preformatted statistic strings for the slot with the same index; an empty average means no
	/// history box.
	/// </summary>
	private struct SectionStat {
		public string avgHRVAverage;
		public string totalDuration;
        public int sessionCount;
		public string avgLast3HRVAverage;
	}
	#endregion

	#region Game Entries
    /// <summary>
    /// A launchable main-menu entry: its section, separator and calibration flags, display name,
    /// registration state, purchase and download addresses, and how to open it.
    /// </summary>
    private interface IGameEntry {
        SectionEnum Section { get; }
        bool HasBothSeparators { get; }
        bool HasAnySeparators { get; }
        bool HasUpperSeparator { get; }
        bool HasLowerSeparator { get; }
		bool IsSet { get; }
		SessionCategories.Category.Item CategoryItem { get; }
        ItemStyle Style { get; }
        string UserFriendlyName { get; }
        bool RequiresSCLCalibration { get; }
        bool UsesStatistics { get; }
        bool Navigate();
        string PurchaseURL { get; }
        bool HasPurchaseURL { get; }
        string DownloadURL { get; }
        bool HasDownloadURL { get; }
		SVClient.RequestResult<SVClient.FeatureInfo> RegistrationStatus { get; }
	}

	private class GameEntry : IGameEntry {
        [System.Flags]
        public enum Flags { None = 0x0000, HasUpperSeparator = 0x0001, HasLowerSeparator = 0x0002, RequiresSCLCalibration = 0x0004, UsesStatistics = 0x0008, HasBothSeparators = HasUpperSeparator | HasLowerSeparator, All = HasUpperSeparator | HasLowerSeparator | RequiresSCLCalibration | UsesStatistics };
        /// <summary>
        /// Both separators plus statistics; only SCL calibration is left out.
        /// </summary>
        public const Flags DefaultFlags = Flags.All & ~Flags.RequiresSCLCalibration;

		protected SessionCategories.Category.Item categoryItem;
		protected SVClient.RequestResult<SVClient.FeatureInfo> registrationStatus = new SVClient.RequestResult<SVClient.FeatureInfo>();
        protected string purchaseURL = string.Empty;
        protected string downloadURL = string.Empty;
        protected SectionEnum mainMenuSection = SectionEnum.Count;
        protected Flags flags = DefaultFlags;

		public GameEntry(SectionEnum section, SessionCategories.Category.Item categoryItem, string purchaseURL, string downloadURL, Flags flags) {
            this.mainMenuSection = section;
			this.categoryItem = categoryItem;
            this.purchaseURL = purchaseURL;
            this.downloadURL = downloadURL;
            this.flags = flags;
		}

        public GameEntry(SectionEnum section, SessionCategories.Category.Item categoryItem, string purchaseURL, string downloadURL) : this(section, categoryItem, purchaseURL, downloadURL, DefaultFlags) { }
        public GameEntry(SectionEnum section, SessionCategories.Category.Item categoryItem, Flags flags) : this(section, categoryItem, string.Empty, string.Empty, flags) { }
        public GameEntry(SectionEnum section, SessionCategories.Category.Item categoryItem) : this(section, categoryItem, DefaultFlags) { }
        /// <summary>
        /// An entry with section Count, which IsSet reports as not set; GameEntries returns one of
        /// these for out-of-range indexes.
        /// </summary>
        public GameEntry() : this(SectionEnum.Count, new SessionCategories.Category.Item(), DefaultFlags) { }

        /// <summary>
        /// True only when every bit of flag is present, so HasBothSeparators needs both the upper
        /// and the lower bit.
        /// </summary>
        protected bool IsFlagSet(Flags flag) {
            return ((flags & flag) == flag);
        }

        #region IGameEntry interface
        /// <summary>
        /// Inactive or unregistered entries are SlightlyDisabled, and everything else is Active;
        /// Disabled is applied only by chooser-mode logic elsewhere.
        /// </summary>
        public ItemStyle Style {
            get {
				ItemStyle itemsStyle = ItemStyle.Active;

				if (!categoryItem.IsActive) {
                    itemsStyle = ItemStyle.SlightlyDisabled;
                }
                else if (((SVClient.FeatureInfo)RegistrationStatus).RegStatus == SVClient.FeatureInfo.RegistrationStatus.NotRegistered) {
                    itemsStyle = ItemStyle.SlightlyDisabled;
                }
 				
 				return itemsStyle;
             }
            private set { }
        }

        /// <summary>
        /// The first matching case wins: inactive gives " (add on)", then a trial gives " (trial)",
        /// then an unregistered entry gives " (purchase)".
        /// </summary>
        protected string UserFriendlyNameSuffix {
            get {
                string suffix = string.Empty;
                SVClient.FeatureInfo registrationInfo = RegistrationStatus;

                if (!categoryItem.IsActive) {
                    suffix = " (add on)";
                }
                else if (registrationInfo.RegStatus == SVClient.FeatureInfo.RegistrationStatus.Trial) {
                    suffix = " (trial)";
                }
                else if (registrationInfo.RegStatus == SVClient.FeatureInfo.RegistrationStatus.NotRegistered) {
                    suffix = " (purchase)";
                }

                return suffix;
            }
        }

        public virtual string UserFriendlyName {
            get { return categoryItem.UserFriendlyName + UserFriendlyNameSuffix; }
        }

        /// <summary>
        /// The base entry cannot open anything and reports false; subclasses supply the navigation.
        /// </summary>
        protected virtual bool OnNavigate() {
            return false;

        }

        protected virtual bool IsThisSet
        {
            get { return mainMenuSection != SectionEnum.Count; }
        }

        public bool Navigate() {
            return OnNavigate();
        }

        public bool IsSet {
            get
            {
                return IsThisSet;
            }
        }

		public SessionCategories.Category.Item CategoryItem {
			get {
				return categoryItem;
			}

			private set {}
		}
		
		/// <summary>
		/// While incomplete, every read asks the connected client again. Subclasses that set a
		/// Registered result in their constructor never query.
		/// </summary>
		public SVClient.RequestResult<SVClient.FeatureInfo> RegistrationStatus {
			get {
				if (!registrationStatus.IsComplete && (SVClient.instance != null && SVClient.instance.IsConnected())) {
					registrationStatus = SVClient.instance.GetFeatureInfo(categoryItem.Display);
				}

				return registrationStatus;
			}

			private set {}
		}

        public string PurchaseURL {
            get {
                return purchaseURL;
            }

            private set { }
        }

        public bool HasPurchaseURL {
            get {
                return !string.IsNullOrEmpty(purchaseURL);
            }

            private set { }
        }

        public string DownloadURL {
            get {
                return downloadURL;
            }

            private set { }
        }

        public bool HasDownloadURL {
            get {
                return !string.IsNullOrEmpty(downloadURL);
            }

            private set { }
        }

        public SectionEnum Section {
            get {
                return mainMenuSection;
            }

            private set { }
        }

        /// <summary>
        /// True when either separator bit is set, unlike HasBothSeparators, which needs both.
        /// </summary>
        public bool HasAnySeparators {
            get {
                return ((flags & Flags.HasBothSeparators) != 0);
            }

            private set { }
        }

        public bool HasBothSeparators {
            get {
                return IsFlagSet(Flags.HasBothSeparators);
            }

            private set { }
        }

        public bool HasUpperSeparator {
            get {
                return IsFlagSet(Flags.HasUpperSeparator);
            }

            private set { }
        }
        
        public bool HasLowerSeparator {
            get {
                return IsFlagSet(Flags.HasLowerSeparator);
            }

            private set { }
        }

        public bool RequiresSCLCalibration {
            get {
                return IsFlagSet(Flags.RequiresSCLCalibration);
            }

            private set { }
        }

        public bool UsesStatistics {
            get {
                return IsFlagSet(Flags.UsesStatistics);
            }

            private set { }
        }

        public bool IsNotRegistered {
            get {
				return ((SVClient.FeatureInfo)RegistrationStatus).RegStatus == SVClient.FeatureInfo.RegistrationStatus.NotRegistered;
            }

            private set {}
        }

        #endregion
    }

	/// <summary>
	/// Static, so the entry list and per-section grouping built on first use serve every instance
	/// of the page, and this class never rebuilds them.
	/// </summary>
	private static class GameEntries {
		private static IGameEntry[] entries = null;
        private static readonly GameEntry invalidGameEntry = new GameEntry();
		private static Dictionary<SectionEnum, List<IGameEntry>> sectionGameEntries = null;
		private static SVClient.RequestResult<SVClient.FeatureInfo> jetSkiGameInfo = new SVClient.RequestResult<SVClient.FeatureInfo>();
        private static Dictionary<string, PageNav.Page> categoryItemNameToCoachPageMap = null;

		public static int Count {
			get {
				int count = 0;

				if (Entries != null) {
					count = Entries.Length;
				}

				return count;
			}
		}

		/// <summary>
		/// Out-of-range or not-ready lookups return the shared invalid entry instead of null.
		/// </summary>
		public static IGameEntry Get(int index) {
			IGameEntry rtn = invalidGameEntry;

			if (Entries != null && index >= 0 && index < Entries.Length) {
				rtn = Entries[index];
			}

			return rtn;
		}

        /// <summary>
        /// Maps a category item name to the coach page it opens, using a dictionary filled on first
        /// use.
        /// </summary>
        private static PageNav.Page MapCategoryItemToCoachPage(SessionCategories.Category.Item item) {
            PageNav.Page page = PageNav.Page.Unknown;

            if (categoryItemNameToCoachPageMap == null) {
                // Initialize
                categoryItemNameToCoachPageMap = new Dictionary<string, PageNav.Page>();

				// Proj-AT stuff
                categoryItemNameToCoachPageMap.Add("Breathing", PageNav.Page.Breathing);
                categoryItemNameToCoachPageMap.Add("MuscleRelaxation", PageNav.Page.MuscleRelaxation);
                categoryItemNameToCoachPageMap.Add("TryingTooHard", PageNav.Page.TryingTooHard);

				// PPZ stuff
                categoryItemNameToCoachPageMap.Add("OptimalBreathing", PageNav.Page.Pacer);
                categoryItemNameToCoachPageMap.Add("PacedBreathing", PageNav.Page.PacedBreathing);
                categoryItemNameToCoachPageMap.Add("AdvancedBreathing", PageNav.Page.AdvancedBreathing);

                categoryItemNameToCoachPageMap.Add("ProgressiveMuscleRelaxation", PageNav.Page.ProgressiveMuscleRelaxation);
                categoryItemNameToCoachPageMap.Add("LettingGo", PageNav.Page.LettingGo);

                categoryItemNameToCoachPageMap.Add("BodyScan", PageNav.Page.BodyScan);
                categoryItemNameToCoachPageMap.Add("MindfulnessOfBreath", PageNav.Page.MindfulnessOfBreath);
                categoryItemNameToCoachPageMap.Add("MindfulnessOfThoughts", PageNav.Page.MindfulnessOfThoughts);
                categoryItemNameToCoachPageMap.Add("MindfulnessDaily", PageNav.Page.MindfulnessDaily);

                categoryItemNameToCoachPageMap.Add("SafePlace", PageNav.Page.SafePlace);
                categoryItemNameToCoachPageMap.Add("ZoomOut", PageNav.Page.ZoomOut);
                categoryItemNameToCoachPageMap.Add("FindingGratitude", PageNav.Page.FindingGratitude);
                categoryItemNameToCoachPageMap.Add("MentalImagery", PageNav.Page.MentalImagery);

                categoryItemNameToCoachPageMap.Add("RemedialClinic", PageNav.Page.RemedialClinic);
                categoryItemNameToCoachPageMap.Add("SlowBreathing", PageNav.Page.SlowBreathing);
            }

            categoryItemNameToCoachPageMap.TryGetValue(item.Name, out page);

            return page;
        }

		#region GameEntry lists
		/// <summary>
		/// Builds the entry list on first access with a connected client and cached session
		/// categories. Outside PPZ it first waits for the JetSki feature info, returning null until
		/// that completes, so IsReady stays false meanwhile. The order entries are added here fixes
		/// every index used by the sections.
		/// </summary>
		private static IGameEntry[] Entries {
			get {
				if (entries == null && (SVClient.instance != null && SVClient.instance.IsConnected())) {
		    		CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
                    if (sessionCategories != null)
                    {
						SessionCategories.Category jetSkis = sessionCategories.GetJetSki();
						
						if (ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ) {
							if (!jetSkiGameInfo.IsComplete)
							{
								// The feature request is sent only when none is pending; the
								// result is re-read every call until complete.
								if (!jetSkiGameInfo.IsPending)
								{
									SVClient.instance.RequestFeatureInfo(jetSkis.Display, true);
								}

								jetSkiGameInfo = SVClient.instance.GetFeatureInfo(jetSkis.Display);

								if (!jetSkiGameInfo.IsComplete)
								{
									return entries;
								}
							}
						}
						
						SessionCategories.Category graphTrainings = sessionCategories.GetGraphTrainings();
						SessionCategories.Category workshops = sessionCategories.GetWorkshops();
	                    SessionCategories.Category environments = sessionCategories.GetEnvironments();
	                    SessionCategories.Category particleEditors = sessionCategories.GetParticleEditor();
	                    SessionCategories.Category games = sessionCategories.GetGames();
	                    SessionCategories.Category miniGames = sessionCategories.GetMiniGames();
	                    SessionCategories.Category spoonBending = sessionCategories.GetSpoonBending();
	                    SessionCategories.Category innerTube = sessionCategories.GetInnerTube();
	                	SessionCategories.Category mediaPlayers = sessionCategories.Get("MediaPlayer");
	
	                    List<IGameEntry> ge = new List<IGameEntry>();

                        // This will be added before the workshops section if it's enabled, and it grabs the
                        // "GraphTraining" property from DisplayInfo.xml.
                        for (int i = 0; i < graphTrainings.GetTotalItemCount(); ++i)
                        {
					        SessionCategories.Category.Item gto = graphTrainings.GetAnyItem(i);

                            if (!gto.IsSeparator && (gto.Name == "GraphTraining")) {
                                ge.Add(new SectionGame(SectionEnum.Techniques, gto, Nav.Section.GraphTraining));
                                break;
                            }
                        }

						int techniquesItemIndex = 0;
                        bool followedSeparator = false;
	                    for (int i = 0; i < workshops.GetTotalItemCount(); ++i)
	                    {
					        SessionCategories.Category.Item techniques = workshops.GetAnyItem(i);
	
					        if (!techniques.IsSeparator)
					        {
								// Only workshop items with a mapped coach page become entries.
								PageNav.Page coachPage = MapCategoryItemToCoachPage( techniques );

								if(coachPage != PageNav.Page.Unknown) {
                                    // TryingTooHard and Pacer entries carry no statistics. The
                                    // first entry, and any entry after a separator, gets an upper
                                    // separator; for items A, separator, B, C, both A and B get
                                    // one and C does not.
                                    GameEntry.Flags techniquesGameEntryFlags = (coachPage == PageNav.Page.TryingTooHard || coachPage == PageNav.Page.Pacer) ?
                                        GameEntry.Flags.None : // No stats for TTH or Pacer
                                        GameEntry.Flags.UsesStatistics;
							                
						            if (techniquesItemIndex == 0 || followedSeparator)
						            {
                                        techniquesGameEntryFlags |= GameEntry.Flags.HasUpperSeparator; // Always the upper separator if it's the first, or if it followed a separator
						                followedSeparator = false;
						            }

                                    ge.Add(new CoachGame(SectionEnum.Techniques, techniques, techniquesGameEntryFlags, coachPage));
									++techniquesItemIndex;
								}
					        }
                            else
                            {
                                followedSeparator = true;
                            }
	                    }

						int environmentsGEItemIndex = 0;
                        followedSeparator = false;
	                    for (int i = 0; i < environments.GetTotalItemCount(); ++i)
	                    {
					        SessionCategories.Category.Item alive = environments.GetAnyItem(i);
	
					        if (!alive.IsSeparator)
					        {
                                // Environments need SCL calibration and use statistics; separators
                                // follow the same first-or-after-separator rule as workshops.
                                GameEntry.Flags environmentsGEFlags = GameEntry.Flags.RequiresSCLCalibration | GameEntry.Flags.UsesStatistics;

						        if (environmentsGEItemIndex == 0 || followedSeparator)
						        {
                                    environmentsGEFlags |= GameEntry.Flags.HasUpperSeparator; // Always the upper separator if it's the first, or if it followed a separator
						            followedSeparator = false;
						        }

						        ge.Add(new BundledGame(SectionEnum.Alive, alive, environmentsGEFlags));
								++environmentsGEItemIndex;
					        }
                            else
                            {
                                followedSeparator = true;
                            }
	                    }
	
	                    for (int i = 0; i < particleEditors.GetTotalItemCount(); i++) {
					         SessionCategories.Category.Item particleEditor = particleEditors.GetAnyItem(i);
							
							// Outside PPZ the particle editor is always offered: it is a
							// standalone entry with purchase and download addresses, which loses
							// its statistics flag when inactive. In PPZ it is offered only when
							// active, and it opens a main-menu page. Only the first matching item
							// is used.
							if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ || particleEditor.IsActive) {
						        if (!particleEditor.IsSeparator && particleEditor.Name == "ParticleEditor") {
								
									if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ) {
									
							            ge.Add(new StandaloneGame(SectionEnum.Alive, particleEditor, "http://www.teldetix.com/ParticleEditorAlive",
							                                 "http://www.teldetix.com/trial.php&amp;P=C",
									                         particleEditor.IsActive ? GameEntry.DefaultFlags : GameEntry.Flags.HasUpperSeparator | GameEntry.Flags.HasLowerSeparator,
																MainMenuNav.MMPage.ParticleEditor));
                                	} else {
																	
										ge.Add(new BundledGame(SectionEnum.Alive, particleEditor, MainMenuNav.MMPage.ParticleEditor));
									}
						            break;
						        }
							}
                    	}
					
	                    int gamesItemIndex = 0;
                        followedSeparator = false;
	                    for (int i = 0; i < games.GetTotalItemCount(); ++i)
	                    {
					        SessionCategories.Category.Item game = games.GetAnyItem(i);
							
							// Inactive separators are skipped, as is an inactive item named "HL2";
							// every other item is kept.
							if(game.IsActive || (!game.IsSeparator && game.Name != "HL2")) {
						        if (!game.IsSeparator)
						        {
						            GameEntry.Flags gamesGEFlags = GameEntry.Flags.UsesStatistics;

						            if (gamesItemIndex == 0 || followedSeparator)
						            {
                                        gamesGEFlags |= GameEntry.Flags.HasUpperSeparator; // Always the upper separator if it's the first, or if it followed a separator
						                followedSeparator = false;
						            }

									// The two DualDrive items launch the same display with the
									// AutoPilot property set to "0" or "1" first.
									Pair[] properties = null;
									if(game.Name == "DualDriveManual") {
										properties = new Pair[1];
										properties[0] = new Pair("AutoPilot", "0");
									}
									else if(game.Name == "DualDriveAuto") {
										properties = new Pair[1];
										properties[0] = new Pair("AutoPilot", "1");
									}

						            ge.Add(new BundledGame(SectionEnum.Games, game, gamesGEFlags, properties));
									++gamesItemIndex;
						        }
                                else
                                {
                                    followedSeparator = true;
                                }
							}
					
	                    }

						int miniGamesItemIndex = 0;
                        followedSeparator = false;
	                    for (int i = 0; i < miniGames.GetTotalItemCount(); ++i)
	                    {
					        SessionCategories.Category.Item miniGame = miniGames.GetAnyItem(i);
	
					        if (!miniGame.IsSeparator)
					        {
						    	GameEntry.Flags miniGamesGEFlags = GameEntry.Flags.RequiresSCLCalibration | GameEntry.Flags.UsesStatistics;
						            
						        if (miniGamesItemIndex == 0 || followedSeparator)
						        {
						           miniGamesGEFlags |= GameEntry.Flags.HasUpperSeparator; // Always the upper separator if it's the first, or if it followed a separator
						            followedSeparator = false;
						        }
						        
						        ge.Add(new BundledGame(SectionEnum.Games, miniGame, miniGamesGEFlags));
								++miniGamesItemIndex;
					        }
                            else
                            {
                                followedSeparator = true;
                            }
					
	                    }

	                    for (int i = 0; i < spoonBending.GetTotalItemCount(); ++i)
	                    {
					        SessionCategories.Category.Item sb = spoonBending.GetAnyItem(i);
	
					        if (!sb.IsSeparator && sb.Name == "SpoonBending")
					        {
						        // SpoonBending opens a coach page and carries all flags, including
						        // SCL calibration.
						        ge.Add(new CoachGame(SectionEnum.Games, sb, GameEntry.Flags.All, Coach.Page.SpoonBendingGame));
						        break;
					        }
				        }
                  
	                    // InnerTube follows the same PPZ rule as the particle editor.
	                    for (int i = 0; i < innerTube.GetTotalItemCount(); i++) {
							SessionCategories.Category.Item tube = innerTube.GetAnyItem(i);
							
							if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ || tube.IsActive) {
						        if (!tube.IsSeparator && tube.Name == "InnerTube") {
								
									if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ) {
							            ge.Add(new StandaloneGame(SectionEnum.Games, tube, 
																			"http://www.teldetix.com/InnerTubeAlive", 
									                         		"http://www.teldetix.com/trial.php&amp;P=B", 
									                         		tube.IsActive ? GameEntry.DefaultFlags : GameEntry.Flags.HasUpperSeparator | GameEntry.Flags.HasLowerSeparator,
																	MainMenuNav.MMPage.InnerTube));
									} else {
										ge.Add(new BundledGame(SectionEnum.Games, tube, MainMenuNav.MMPage.InnerTube));
									}
						            break;
						        }
							}
                    	}
						
						if (ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ) {
							SVClient.FeatureInfo jetSkiInfo = jetSkiGameInfo;
	                        System.Version currentVersion = null;
	                        
							// An unparsable version is logged and treated as absent. Autopilot
							// support needs at least version 2.2, so "2.1" fails and "2.2" passes.
							if (jetSkiInfo.HasVersion) {
								try {
									currentVersion = new System.Version(jetSkiInfo.Version);
								} catch (System.Exception e) {
									Debug.LogError(e.Message);
								}
							}
					
	                        bool haveJetSkiVersionForAutoPilot = currentVersion != null && currentVersion.CompareTo(new System.Version(2, 2)) >= 0;
							
	                        for (int i = 0; i < jetSkis.GetTotalItemCount(); ++i) {
						        SessionCategories.Category.Item js = jetSkis.GetAnyItem(i);
						        
								if (!js.IsSeparator && js.Name == "JetSki") {		
						            // A registered JetSki with a new enough version appears twice,
						            // once with autopilot and once as manual, and only the first
						            // has an upper separator. Otherwise there is one entry with no
						            // autopilot setting.
						            if (haveJetSkiVersionForAutoPilot && (jetSkiInfo.RegStatus == SVClient.FeatureInfo.RegistrationStatus.Registered)) {
						                ge.Add(new JetSkiGame(SectionEnum.Games, js, 
										                       (js.IsActive ? GameEntry.Flags.UsesStatistics : GameEntry.Flags.None) |
									                         		 GameEntry.Flags.RequiresSCLCalibration | GameEntry.Flags.HasUpperSeparator,
									                               true));
						                ge.Add(new JetSkiGame(SectionEnum.Games, js,
										                      (js.IsActive ? GameEntry.Flags.UsesStatistics : GameEntry.Flags.None) |
									                         		 GameEntry.Flags.RequiresSCLCalibration,
									                              false));
						            }
						            else {
										ge.Add(new JetSkiGame(SectionEnum.Games, js,
		                                                      (js.IsActive ? GameEntry.DefaultFlags : GameEntry.Flags.HasUpperSeparator | GameEntry.Flags.HasLowerSeparator) |
									                                  GameEntry.Flags.RequiresSCLCalibration,
					                                                    null));
	                        		}
	
						            break;
						        }
	                        }
							
							for (int i = 0; i < mediaPlayers.GetTotalItemCount(); i++) {
						        SessionCategories.Category.Item mp = mediaPlayers.GetAnyItem(i);
							
								// The media player is listed only outside PPZ and only when
								// active.
								if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ && mp.IsActive && !mp.IsSeparator && mp.Name == "MediaPlayer") {
						           	ge.Add(new StandaloneGame(SectionEnum.Games, mp, "http://www.teldetix.com/MediaPlayerAlive",
							        "http://www.teldetix.com/trial.php&amp;P=V", GameEntry.Flags.All));
						            break;
						        }
                    		}
						}

	                    entries = ge.ToArray();
	                }
                }

				return entries;
			}
		}
		#endregion

		/// <summary>
		/// Reading this triggers the lazy build, so polling it drives loading forward.
		/// </summary>
		public static bool IsReady {
			get {
				return Entries != null;
			}

			private set {}
		}

		#region List access
		public static List<IGameEntry> All {
			get {
				return IsReady ? new List<IGameEntry>(Entries) : new List<IGameEntry>();
			}
		}
		
		/// <summary>
		/// Groups the entries by section on first use after they are ready, keeping list order. The
		/// cached list itself is returned, and an empty new list comes back for a section with no
		/// entries or before the entries are ready.
		/// </summary>
		public static List<IGameEntry> GetBySection(SectionEnum section) {
			List<IGameEntry> items = new List<IGameEntry>();

			if(IsReady && sectionGameEntries == null) {
				sectionGameEntries = new Dictionary<SectionEnum, List<IGameEntry>>();
				for (int i = 0; i < entries.Length; i++)
				{
					List<IGameEntry> ges = null;
					if(!sectionGameEntries.TryGetValue(entries[i].Section, out ges)) {
						ges = new List<IGameEntry>();
						sectionGameEntries.Add(entries[i].Section, ges);
					}
					
					ges.Add(entries[i]);
				}
			}
			
			if (sectionGameEntries != null)
			{
				if (!sectionGameEntries.TryGetValue(section, out items))
				{
					items = new List<IGameEntry>();
				}
			}

			return items;
		}
		#endregion

		/// <summary>
		/// Opens a main-menu page when one was given; otherwise it switches the connected client to
		/// the item's display. Returns whether it did either.
		/// </summary>
		private class StandaloneGame : GameEntry {
			private MainMenuNav.MMPage mainMenuPage = MainMenuNav.MMPage.None;
	        
	        public StandaloneGame(SectionEnum section, SessionCategories.Category.Item categoryItem, string purchaseURL, string downloadURL, Flags flags, MainMenuNav.MMPage mainMenuPage)
	            : base(section, categoryItem, purchaseURL, downloadURL, flags) {
	            this.mainMenuPage = mainMenuPage;
	        }

	        public StandaloneGame(SectionEnum section, SessionCategories.Category.Item categoryItem, string purchaseURL, string downloadURL, MainMenuNav.MMPage mainMenuPage)
	            : base(section, categoryItem, purchaseURL, downloadURL) {
	            this.mainMenuPage = mainMenuPage;
	        }

	        public StandaloneGame(SectionEnum section, SessionCategories.Category.Item categoryItem, string purchaseURL, string downloadURL, Flags flags)
				: base(section, categoryItem, purchaseURL, downloadURL, flags) { }

	        public StandaloneGame(SectionEnum section, SessionCategories.Category.Item categoryItem, string purchaseURL, string downloadURL)
				: base(section, categoryItem, purchaseURL, downloadURL) { }

	        protected override bool OnNavigate() {
	            bool rtn = false;

	            if (mainMenuPage != MainMenuNav.MMPage.None) {
	                rtn = true;
	                ActiveUser.instance.SetDirectedFromMMenu(true);
	                MainMenuNav.instance.Open(mainMenuPage);
	            }
	            else if (SVClient.instance != null && SVClient.instance.IsConnected())
	            {
					rtn = true;
	                SVClient.instance.SVSwitchDisplay(categoryItem.Display, categoryItem.SettingsFileName);
	            }

	            return rtn;
	        }
	    }

		/// <summary>
		/// Before switching display, sets the AutoPilot property to "1" or "0" when an autopilot
		/// choice exists, and names the entry accordingly.
		/// </summary>
		private class JetSkiGame : StandaloneGame {
			private bool? autopilot;

	        public JetSkiGame(SectionEnum section, SessionCategories.Category.Item categoryItem, Flags flags, bool? autopilot) :
				base(section, categoryItem, "http://www.teldetix.com/TropicalHeatAlive",
				"http://www.teldetix.com/trial.php&amp;P=T", flags) {
				this.autopilot = autopilot;
			}

			protected override bool OnNavigate() {
				bool rtn = false;

				if(SVClient.instance != null && SVClient.instance.IsConnected()) {
					rtn = true;

					if(autopilot != null) {
						SVClient.instance.SVSetDisplayProperty(categoryItem.Display, "AutoPilot", autopilot == true ? "1" : "0");
					}

					// JetSki is slightly different then other games because it has no time limit and dynamic duration sessions
					SVClient.instance.SVSwitchDisplay(categoryItem.Display, categoryItem.SettingsFileName);
				}

				return rtn;
			}

			public override string UserFriendlyName {
				get {
					string name = categoryItem.UserFriendlyName;

					if (autopilot != null)
					{
						name += (autopilot == true ? " Autopilot" : " Manual");
					}

					return name + UserFriendlyNameSuffix;
				}
			}
		}

	    /// <summary>
	    /// Marked registered at construction; opening it stores the coach page on the user and
	    /// opens the Coach section.
	    /// </summary>
	    private class CoachGame : GameEntry {
	        private PageNav.Page coachPage = PageNav.Page.None;
			
	        public CoachGame(SectionEnum section, SessionCategories.Category.Item categoryItem, Flags flags, PageNav.Page coachPage) : base(section, categoryItem, flags) {
	            this.coachPage = coachPage;
				registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	        }
			
	        public CoachGame(SectionEnum section, SessionCategories.Category.Item categoryItem, PageNav.Page coachPage) : base(section, categoryItem) {
	            this.coachPage = coachPage;
				registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	        }

	        protected override bool IsThisSet {
				get {
	                return (base.IsThisSet && coachPage != PageNav.Page.None && coachPage != PageNav.Page.Count);
	            }
			}

	        protected override bool OnNavigate() {
	            bool rtn = false;

	            if (coachPage != PageNav.Page.None && coachPage != PageNav.Page.Count) {
	                rtn = true;
	                Debug.Log(categoryItem.UserFriendlyName);
	                ActiveUser.instance.SetCoachPage((int)coachPage);
	                ActiveUser.instance.SetDirectedFromMMenu(true);
	                Nav.instance.OpenSection(Nav.Section.Coach);
	            }

	            return rtn;
	        }
	    }

		/// <summary>
		/// Marked registered at construction; opening it navigates to a whole app section when the
		/// section value is a real one.
		/// </summary>
		private class SectionGame : GameEntry {
			private Nav.Section section;
	        public SectionGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem, Flags flags, Nav.Section section) : base(mainMenuSection, categoryItem, flags) {
				this.section = section;
				registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
			}
			
			public SectionGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem, Nav.Section section) : base(mainMenuSection, categoryItem) {
				this.section = section;
				registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
			}

	        protected override bool IsThisSet
	        {
	            get
	            {
	                return base.IsThisSet && section != Nav.Section.None && section != Nav.Section.Count;
	            }
	        }

	        protected override bool OnNavigate() {
	            bool rtn = false;

	            if (IsThisSet) {
	                rtn = true;
	                Debug.Log(categoryItem.UserFriendlyName);
	                ActiveUser.instance.SetDirectedFromMMenu(true);
	                Nav.instance.OpenSection(section);
	            }

	            return rtn;
	        }			
	    }

	    /// <summary>
	    /// Marked registered at construction. Opening it goes to a main-menu page if set; otherwise
	    /// it applies any display properties in order and then switches display.
	    /// </summary>
	    private class BundledGame : GameEntry {
			private MainMenuNav.MMPage mainMenuPage = MainMenuNav.MMPage.None;
			private Pair[] gameProperties;

	        public BundledGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem, Flags flags, Pair[] properties) : base(mainMenuSection, categoryItem, flags) {
	            registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	        	gameProperties = properties;
	        }

	        public BundledGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem, Flags flags) : base(mainMenuSection, categoryItem, flags) {
	            registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	        }

	        public BundledGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem, Pair[] properties) : base(mainMenuSection, categoryItem) {
	            registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	        	gameProperties = properties;
	        }

	        public BundledGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem) : base(mainMenuSection, categoryItem) {
	            registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	        }

	        public BundledGame(SectionEnum mainMenuSection, SessionCategories.Category.Item categoryItem, MainMenuNav.MMPage mainMenuPage)
	            : base(mainMenuSection, categoryItem) {
	            registrationStatus = new SVClient.FeatureInfo(SVClient.FeatureInfo.RegistrationStatus.Registered);
	            this.mainMenuPage = mainMenuPage;
	        }

	        protected override bool OnNavigate() {
	            bool rtn = false;

	            if (IsThisSet) {
	                if (mainMenuPage != MainMenuNav.MMPage.None) {
	                    rtn = true;
	                    ActiveUser.instance.SetDirectedFromMMenu(true);
	                    MainMenuNav.instance.Open(mainMenuPage);
	                }
	                else if (SVClient.instance != null && SVClient.instance.IsConnected())
	                {
						rtn = true;

						if(gameProperties != null) {
							for(int i=0; i < gameProperties.Length; i++) {					
								SVClient.instance.SVSetDisplayProperty(categoryItem.Display, gameProperties[i].First, gameProperties[i].Second);
							}
						}
						
	                    SVClient.instance.SVSwitchDisplay(categoryItem.Display, categoryItem.SettingsFileName);
	                }
	            }

	            return rtn;
	        }
	    }
	}
	#endregion

	#region Feedback Sub-menu
	/// <summary>
	/// Pending purchase and download dialogs; both share selectedGameEntry, which PassUpdate reads
	/// when an answer arrives.
	/// </summary>
	private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> purchaseDlg;
	private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> downloadDlg;
	private IGameEntry selectedGameEntry = null;

	private DropdownListButton feedbackButton = null;

    #endregion

    /// <summary>
    /// 0 until the first Main layout, which lets LayoutPage pick the font for the starting screen
    /// size.
    /// </summary>
    private int screenHeight = 0;

	/// <summary>
	/// Decides what a click does, in order. When checkRegStatus is true, an unregistered or trial
	/// entry asks to purchase. An inactive item asks to download. An SCL-calibrated entry under the
	/// "SCL" feedback type, with the graphing display not confirmed running, detours through SCL
	/// settings. Everything else navigates directly.
	/// </summary>
	private void HandleGameEntrySelection(IGameEntry ge, bool checkRegStatus)
	{
		SessionCategories.Category.Item gameCategoryItem = ge.CategoryItem;

		if(checkRegStatus && (((SVClient.FeatureInfo)ge.RegistrationStatus).RegStatus == SVClient.FeatureInfo.RegistrationStatus.NotRegistered || ((SVClient.FeatureInfo)ge.RegistrationStatus).RegStatus == SVClient.FeatureInfo.RegistrationStatus.Trial))
		{
			// Entries without a purchase address get no dialog, so for them the click ends here.
			ShowPurchaseDialog(ge);
		}
		else if(!gameCategoryItem.IsActive)
		{			
			ShowDownloadDialog(ge);
		}
		else if(ge.RequiresSCLCalibration)
		{
			SVClient.RequestResult<bool> result = SVClient.instance.IsDisplayRunning("AdvancedGraphing");

			if (ActiveUser.instance.FeedbackType == "SCL" && (!result.IsComplete || !(bool)result))
			{
				// After the SCL settings are done, OnNavigateNext receives this entry and launches
				// it.
				ActiveUser.instance.NavigateNextContext = new Util.Pair<ActiveUser.NavigateNextDelegate, object>(OnNavigateNext, ge);
				Nav.instance.OpenSection(Nav.Section.SCLSettings);
			}
			else
			{
				ge.Navigate();
			}
		}
		else
		{
			ge.Navigate();
		}
	}

    /// <summary>
    /// Logs the section and entry index of a click on a Disabled entry.
    /// </summary>
    private void OnInactiveButtonClicked(SectionEnum section, int item) {
        Debug.Log("OnInactiveButtonClicked " + section.ToString() + " " + item.ToString());
        switch (section) {
            case SectionEnum.Alive: {
                    break;
                }

            case SectionEnum.Games: {
                    break;
                }
        }
    }

    /// <summary>
    /// Maps an item style to its GUI style; any other value falls back to the active style.
    /// </summary>
    private GUIStyle GetItemStyle(ItemStyle itemStyleEnum) {
        GUIStyle itemStyle = sectionItemsStyle;

        switch (itemStyleEnum) {
            case ItemStyle.Active: {
                    itemStyle = sectionItemsStyle;
                }
                break;

            case ItemStyle.Disabled: {
                    itemStyle = sectionInactiveItemsStyle;
                }
                break;

            case ItemStyle.SlightlyDisabled: {
                    itemStyle = sectionSlightlyDisabledItemsStyle;
                }
                break;
        }

        return itemStyle;
    }
	
	/// <summary>
	/// Writes each entry of the section into consecutive slots and returns the next free slot
	/// index.
	/// </summary>
	private int UpdateSectionItems( SectionEnum section, int startIndex ) {
		List<IGameEntry> items = GameEntries.GetBySection( section );
		for(int i = 0; i < items.Count; ++i)
		{
            IGameEntry gd = items [i];
			startIndex = UpdateSectionItem( gd, startIndex );
		}

		return startIndex;
	}

    /// <summary>
    /// Writes one entry, plus any upper or lower separator slot it needs, into the section's arrays
    /// starting at index, and returns the next free index. In a chooser mode, entries outside the
    /// chosen category become Disabled.
    /// </summary>
    private int UpdateSectionItem(IGameEntry gd, int index) {
        // Disable buttons on a pop-up selector bar e.g. if something needs selecting first
        ItemStyle itemStyle = gd.Style;
		if(SVClient.instance != null) {
	        CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
	        if (SVClient.instance.GetRunMode() == SVClient.RunMode.MiniGamesChooser)
	        {
	            if (gd.CategoryItem.CategoryName != sessionCategories.GetMiniGames().Name)
	            {
	                itemStyle = ItemStyle.Disabled;
	            }
	        }
	        else if (SVClient.instance.GetRunMode() == SVClient.RunMode.EnvironmentsChooser)
	        {
	            if (gd.CategoryItem.CategoryName != sessionCategories.GetEnvironments().Name)
	            {
	                itemStyle = ItemStyle.Disabled;
	            }
	        }
		}
        // Done disabling chooser buttons

		bool addItem = (!gd.HasAnySeparators && index < section[(int)gd.Section].numItems);
		bool hasUpperSeparator = false;
        bool hasLowerSeparator = false;

		if(!addItem && gd.HasAnySeparators) {
			// Example: entries A (upper flag), B (no flags) and C (upper flag) with 4 slots. A
			// fills slot 0 with no separator above it, B fills slot 1, and C gets a separator in
			// slot 2 with C itself in slot 3.
			if (index == 0)
			{
				// Items in the first section always have an upper separator drawn above them if there are any separators present in a list
				if (section[(int)gd.Section].numItems > 0)
				{
					addItem = true;
				}

				if (addItem && gd.HasLowerSeparator && section[(int)gd.Section].numItems > 1)
				{
					// If the first item has both upper and lower separators only draw a lower separator if it's not the only item in the list
					hasLowerSeparator = true;
				}
			}
			else if (index == (section[(int)gd.Section].numItems - 1))
			{
				addItem = section[(int)gd.Section].items[index - 1].isSeparator; // Only draw the last item if the previous one was a lower separator
			}
			else if (index > 0 && index < (section[(int)gd.Section].numItems - 1))
			{
				// Always draw items if they're not the first or last
				addItem = true;
				// An upper separator is added only when the previous slot is not already a
				// separator.
				hasUpperSeparator = (gd.HasUpperSeparator && !section[(int)gd.Section].items[index - 1].isSeparator); // If the previous entry was a separator there is no need to draw the upper separator

				if (gd.HasLowerSeparator)
				{
					if (hasUpperSeparator)
					{
						// If there is an upper separator and the item wants a lower separator, draw a lower separator if it isn't the last item
						// - since the last item will fail the previous if comparison and not draw any form of iteself, not even a lower separator
						hasLowerSeparator = (index < section[(int)gd.Section].numItems - 2);
					}
					else
					{
						// Draw lower separator as currently configured since this item will always be drawn
						hasLowerSeparator = true;
					}
				}
			}
		}

		if(addItem) {
			if(hasUpperSeparator) {
				section[(int)gd.Section].items [index].style = ItemStyle.Active;
				section[(int)gd.Section].items [index].visible = true;
				section[(int)gd.Section].items [index].text = "";
				section[(int)gd.Section].stats [index].avgHRVAverage = string.Empty;
                section[(int)gd.Section].stats[index].avgLast3HRVAverage = string.Empty;
                section[(int)gd.Section].items [index].isSeparator = true;

                ++index;
			}

            section[(int)gd.Section].items [index].style = itemStyle;
			section[(int)gd.Section].items [index].visible = true;
			section[(int)gd.Section].items [index].text = gd.UserFriendlyName;
			section[(int)gd.Section].items [index].isSeparator = false;

            // Statistics are looked up by session type and subtype with the shared request
            // descriptors; entries without statistics get empty strings, so no history box
            // appears.
            if (gd.UsesStatistics) {
                section[(int)gd.Section].stats [index].avgHRVAverage = GetPercent( sessionTypeSummary.GetStatisticValue( gd.CategoryItem.SessionType, gd.CategoryItem.SessionSubType, avgHRVAverage ) );
                section[(int)gd.Section].stats [index].totalDuration = GetRoundedTime( sessionTypeSummary.GetStatisticValue( gd.CategoryItem.SessionType, gd.CategoryItem.SessionSubType, totalDuration ) );
                section[(int)gd.Section].stats [index].sessionCount = sessionTypeSummary.GetSessionCount( gd.CategoryItem.SessionType, gd.CategoryItem.SessionSubType );
                section[(int)gd.Section].stats[index].avgLast3HRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue(gd.CategoryItem.SessionType, gd.CategoryItem.SessionSubType, last3avgHRVAverage));
            } else {
                section[(int)gd.Section].stats [index].avgHRVAverage = string.Empty;
                section[(int)gd.Section].stats[index].avgLast3HRVAverage = string.Empty;
            }

            ++index;

            if (hasLowerSeparator) {
                section[(int)gd.Section].items [index].style = ItemStyle.Active;
                section[(int)gd.Section].items [index].visible = true;
                section[(int)gd.Section].items [index].text = "";
				section[(int)gd.Section].stats [index].avgHRVAverage = string.Empty;
                section[(int)gd.Section].stats[index].avgLast3HRVAverage = string.Empty;
                section[(int)gd.Section].items [index].isSeparator = true;

                ++index;
            }
        }
        
        return index;
    }
	
	/// <summary>
	/// Counts the slots needed: one per entry, an upper separator for flagged entries after the
	/// first unless the previous entry had a lower one, a lower separator per flagged entry, and no
	/// trailing separator at the end. Both-flag entries X then Y give 1 + 1, then 1 + 1, minus 1 =
	/// 3 slots.
	/// </summary>
	private static int EstimateSectionItemCount( SectionEnum section ) {
		int itemCount = 0;
		List<IGameEntry> items = GameEntries.GetBySection( section );
		
		bool hadLowerSeparator = false;
		for(int i=0; i < items.Count; i++)
		{
			IGameEntry gd = items[i];
			
			++itemCount; // Always draw the item
			if (gd.HasUpperSeparator && !hadLowerSeparator && i > 0)
			{
				// Draw upper separator if specified and not a separator if something wants an upper and lower separator (since that will also be the logic applied to THIS item)
				++itemCount;
			}

			if (gd.HasLowerSeparator)
			{
				++itemCount; // Always draw lower separator
				hadLowerSeparator = true;
			}
			else
			{
				hadLowerSeparator = false;
			}
		}

		if (hadLowerSeparator)
		{
			--itemCount;
		}

		return itemCount;
	}
	
	/// <summary>
	/// Joins the distinct category names of a section's entries with separator; two entries in "A"
	/// and one in "B" give "A" and "B" joined by '|'. An empty section gives an empty string.
	/// </summary>
	private static string GetSectionCombinedCategoryString( SectionEnum section, char separator ) {
		string s = string.Empty;
		List<IGameEntry> items = GameEntries.GetBySection( section );

        Dictionary<string, string> dict = new Dictionary<string, string>();
		for(int i=0; i < items.Count; i++)
		{			
			IGameEntry gd = items[i];
            dict[gd.CategoryItem.CategoryName] = string.Empty;
		}

        Dictionary<string, string>.KeyCollection k = dict.Keys;
        foreach (string i in k)
        {
            if (!string.IsNullOrEmpty(s))
            {
                s += separator;
            }
            s += i;
        }

		return s;
	}

    /// <summary>
    /// Resumes a launch postponed for SCL settings; any context that is not a game entry is
    /// ignored.
    /// </summary>
    private static void OnNavigateNext(object ctx) {
        if (ctx is IGameEntry) {
            IGameEntry gameEntry = (IGameEntry)ctx;
            gameEntry.Navigate();
        }
    }

    /// <summary>
    /// Closes any pending download dialog first. A new yes/no dialog opens only when the entry has
    /// a download address, and the entry is remembered for the answer.
    /// </summary>
    private void ShowDownloadDialog(IGameEntry gameEntry)
    {
        if (downloadDlg != null)
        {
            downloadDlg.Close();
            downloadDlg = null;
            selectedGameEntry = null;
        }

        if (gameEntry != null && gameEntry.HasDownloadURL)
        {
        	SessionCategories.Category.Item item = gameEntry.CategoryItem;
            Debug.Log("Ask to download " + item.UserFriendlyName);
			downloadDlg = GUIUtilities.Instance.MessageBox(string.Empty, item.UserFriendlyName + " is not yet installed. " +
				"While " + item.UserFriendlyName + " is downloading, you can continue to use " + ProjectSettings.Instance.ProductName + " normally. \n" +
				"Would you like to download and install " + item.UserFriendlyName + "?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.Low, true);
            selectedGameEntry = gameEntry;
        }
    }

    /// <summary>
    /// Same pattern for purchases: the old dialog is closed, and a new one opens only when a
    /// purchase address exists.
    /// </summary>
    private void ShowPurchaseDialog(IGameEntry gameEntry)
    {
        if (purchaseDlg != null)
        {
            purchaseDlg.Close();
            purchaseDlg = null;
            selectedGameEntry = null;
        }

        if (gameEntry != null && gameEntry.HasPurchaseURL)
        {
        	SessionCategories.Category.Item item = gameEntry.CategoryItem;
            Debug.Log("Ask to purchase " + item.UserFriendlyName);
            purchaseDlg = GUIUtilities.Instance.MessageBox(string.Empty, "Would you like to purchase " + item.UserFriendlyName + "?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.Low, true);
            selectedGameEntry = gameEntry;
        }
    }

	/// <summary>
	/// Fills the feedback options once, when empty and connected. Review and simulation use only
	/// feedback types with recorded sessions; otherwise every known type is listed in its defined
	/// order.
	/// </summary>
	private void PopulateFeedbackTypeOptions()
	{
		if (feedbackTypeOptions.Count == 0 && (SVClient.instance != null && SVClient.instance.IsConnected())) {
			FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();
			int numFeedbackTypes = feedbackTypes.GetCount();

			if ((SVClient.instance.GetRunMode() == SVClient.RunMode.Review) || SVClient.instance.IsSimulation)
			{
				// Until all review statistics have returned the list stays empty, so a later call
				// can try again.
				if (SVClient.instance.AllStatisticResponsesReturned())
				{
					bool shouldReplaceFeedbackType = true;
					bool shouldFallBackOnDefault = false;

					for (int i = 0; i < sessionTypeSummary.Count(); ++i)
					{
						if (sessionTypeSummary.GetSessionCount(i) > 0)
						{
							string feedbackType = sessionTypeSummary.GetSessionFeedbackType(i);

							if (feedbackType != string.Empty)
							{
								feedbackTypeOptions.Add(feedbackType);

								if (ActiveUser.instance.FeedbackType == feedbackType)
								{
									shouldReplaceFeedbackType = false;
								}

								if (feedbackType == feedbackTypes.DefaultFeedbackType)
								{
									shouldFallBackOnDefault = true;
								}
							}
						}
					}

					// If the user's type has no sessions, it switches to the default type when
					// that has sessions, else to the first listed type. With sessions only under
					// HRV and a user on SCL, the user moves to HRV, or to the default if it also
					// appears.
					if (shouldReplaceFeedbackType) {
						if (shouldFallBackOnDefault)
						{
							// Prefer the default feedback type.
							ActiveUser.instance.FeedbackType = feedbackTypes.DefaultFeedbackType;
							SVClient.instance.SVSetFeedbackType(feedbackTypes.DefaultFeedbackType);
							
							if (difficultyLevelsButton != null)
							{
								difficultyLevelsButton.Visible = (ActiveUser.instance.FeedbackType == "HRV");
							}
						}
						else if (feedbackTypeOptions.Count > 0)
						{
							// Default feedback type isn't in the list, so instead use the first result.
							ActiveUser.instance.FeedbackType = feedbackTypeOptions[0];
							SVClient.instance.SVSetFeedbackType(feedbackTypeOptions[0]);
							
							if (difficultyLevelsButton != null)
							{
								difficultyLevelsButton.Visible = (ActiveUser.instance.FeedbackType == "HRV");
							}
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < numFeedbackTypes; ++i)
				{
					feedbackTypeOptions.Add(feedbackTypes.Get(i).Type);
				}
			}
		}
	}

	/// <summary>
	/// Clears the collected statistics and asks, for each feedback type, for the total duration
	/// across all categories; PassUpdate reads the results in InitializingReview.
	/// </summary>
	protected bool RequestStatisticsForReviewFromServer() {
		 bool requestSent = false;

		if(SVClient.instance != null) {
			SVClient.instance.ClearSessionTypeStatistic();

			if(SVClient.instance.IsConnected()) {		
				totalDuration = new SessionTypeSummary.ReqStatistic( SessionTypeSummary.Statistic.Duration, SessionTypeSummary.Combination.Total );
						
				ArrayList alReq = new ArrayList();
				alReq.Add(totalDuration);
				
				FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();

				for(int j = 0, numFeedbackTypes = feedbackTypes.GetCount(); j < numFeedbackTypes; ++j) {
					SVClient.instance.SVRequestSummaryStatisticByCategory(string.Empty, string.Empty, feedbackTypes.Get(j).Type, alReq); //Feedback Dur by Session Type
				}
				
				requestSent = true;
			}
		}

		return requestSent;
	}

	/// <summary>
	/// Creates the difficulty dropdown once, when levels exist and the client is connected. Items
	/// are added in enum order so a chosen index casts straight to a level; it is visible only for
	/// the "HRV" feedback type.
	/// </summary>
	private void CreateDifficultyLevelsButton()
	{
		if (ActiveUser.DifficultyLevel.Count > 0 && difficultyLevelsButton == null && (SVClient.instance != null && SVClient.instance.IsConnected())) {
			difficultyLevelsButton = new DropdownListButton();
			difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
			difficultyLevelsButton.Background = PushButton.BackgroundType.Black;
			difficultyLevelsButton.Icon = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
			difficultyLevelsButton.IconHover = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");

			for (int i = 0; i < (int)ActiveUser.DifficultyLevel.Count; ++i)
			{
				difficultyLevelsButton.AddItem(ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)i));
			}

			lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
			difficultyLevelsButton.Visible = (ActiveUser.instance.FeedbackType == "HRV");
		}
	}
}
