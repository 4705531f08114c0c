/*
 * Runs the main menu page: three category columns (workshops, environments, games), each with a
 * thumbnail, a roll button, aggregate smoothness and usage lines, and a hover pop-up list whose
 * entries open coach pages or switch displays. The page moves through load states. InitPage sends
 * statistics requests, PassUpdate polls SVClient until every response has returned, and then
 * CreateSections and UpdateSectionsItems fill the section arrays and set guiNeedsLayout.
 * LayoutPage computes every rect from mainContentRect and the screen size, and PassOnGUIPage draws
 * those rects and routes clicks. In review or simulation mode a per-feedback-type summary request
 * comes first, so the feedback dropdown can list only the types that have recorded sessions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Derives from MMPageBase, which supplies mainContentRect, guiNeedsLayout and the Enabled state
/// used throughout. Fields such as the dialog flags and the lazily built dropdowns survive Refresh.
/// The section arrays are rebuilt each time loading completes.
/// </summary>
public class MMPageMainMenuOld : MMPageBase
{
    /// <summary>
    /// Load state machine. InitializingReview waits for the per-feedback-type summaries, Loading
    /// waits for the full statistics, and Main draws the menu. PassUpdate advances it, and Ready
    /// reports true only in Main.
    /// </summary>
    private enum PageSection
    {
        InitializingReview = 0,
        Loading,
        Main
    };

    /// <summary>
    /// Starts at Loading. InitPage switches it to InitializingReview in review or simulation mode,
    /// and Refresh sets it again on every reload, so Ready goes false until the new data is in.
    /// </summary>
    private PageSection currentSection = PageSection.Loading;

    /// <summary>
    /// Per-column data. items and stats are parallel arrays of length numItems, indexed by the same
    /// slot, and separator slots take a slot in both. The rect fields are filled by LayoutPage.
    /// showPopUp records whether the column's pop-up was drawn on the previous GUI pass.
    /// </summary>
    private struct Section
    {
        public RollButton       button;
        public GUIStyle         style;
        /// <summary>
        /// Column aggregates formatted in CreateSections, such as "65% smoothness" and "used 4
        /// times for 7 minutes". They are drawn at hrvTextRect and usageTextRect.
        /// </summary>
        public string           hrvText;
        public string           usageText;
        /// <summary>
        /// Screen-pixel rects set by LayoutPage. thumbRect, the button rect, hrvRect and usageRect
        /// stack downward in that order inside each column.
        /// </summary>
        public Rect             thumbRect;
        public Rect             hrvRect;
        public Rect             hrvTextRect;
        public Rect             usageRect;
        public Rect             usageTextRect;
        /// <summary>
        /// Pop-up background area. Its height is the sum of the visible item heights plus two
        /// spacing gaps, and its y may be pulled up so the pop-up ends at the screen bottom.
        /// </summary>
        public Rect             itemsRect;
        public Rect             itemsTopRect;
        /// <summary>
        /// True when LayoutPage moved itemsRect up to fit the screen. The top cap is then not
        /// drawn, and while the pop-up is showing the roll button is drawn as a box instead of a
        /// button.
        /// </summary>
        public bool             itemsRectAdjusted;
        public Rect             historyButtonRect;
        public Texture          thumb;
        /// <summary>
        /// Slot count fixed in CreateSections. items and stats are allocated with exactly this
        /// length, and every slot write in UpdateSectionsItems checks against it.
        /// </summary>
        public int              numItems;
        public SectionItem[]    items;
        public SectionStat[]    stats;
        public bool             showPopUp;
        public int              numVisibleItems;        
    };

    /// <summary>
    /// Column order. The values double as indices into section, and Count sizes that array. Some
    /// code indexes the same columns with the literals 0, 1 and 2, so the order here and those
    /// literals must agree.
    /// </summary>
    public enum SectionEnum
    {
        Techniques,
        Alive,
        Games,
        Count
    };

    /// <summary>
    /// One pop-up slot. Struct fields default to false or null, so a slot that UpdateSectionsItems
    /// never fills stays invisible and takes no height. Separator slots have isSeparator set and
    /// are drawn as a line rather than a button.
    /// </summary>
    private struct SectionItem
    {
        public string  text;
        public bool    active;
        public bool    visible;
        public Rect    rect;
        /// <summary>
        /// Reset to false on every layout. The hover code in PassOnGUIPage recomputes and draws the
        /// history box only while this is false, and nothing shown here sets it to true.
        /// </summary>
        public bool    historyCalculated;
        public Rect    historyRect;
        /// <summary>
        /// History box strings and rects, filled by CalculateItemHistoryRects when the mouse is
        /// over the item.
        /// </summary>
        public string  hrvText;
        public string  usageText;
        public Rect    hrvRect;
        public Rect    usageRect;
        public bool isSeparator;
    };

    /// <summary>
    /// Preformatted strings and the count for one item's history box. An empty avgHRVAverage
    /// suppresses the box, which is how separators and the exercises without statistics avoid one.
    /// </summary>
    private struct SectionStat
    {
        public string avgHRVAverage;
        public string totalDuration;
        public int sessionCount;
    };  

    /// <summary>
    /// Null until CreateSections runs after loading completes. LayoutPage and PassOnGUIPage reach
    /// the section code only once currentSection is Main.
    /// </summary>
    private Section[]  section;
    private Texture     sectionHRV;
    private Texture     sectionUsage;
    private Texture     sectionHistory;
    public Texture     historyButton;
    private Texture     itemsBackground;
    private Texture     itemsBackgroundTop;
    private Texture     itemsHistoryBackground;
    private Texture     itemsOver;
    private Vector2     itemsBackgroundSize;
    private Vector2     itemsBackgroundTopSize;
    /// <summary>
    /// Pop-up textures are drawn at this scale (0.6). The pixel paddings and the history-box
    /// offsets are multiplied by the same factor so they stay in proportion.
    /// </summary>
    private float      itemsBackgroundScale;
    private float      itemsBackgroundOffsetY;
    private float      itemBGHeight;
    private Vector2     itemsHistoryBackgroundSize;
    private float      itemsHistoryBackgroundScale;
    private float      itemsHistoryBackgroundOffsetY;
    private float      itemsHistoryBackgroundOffsetX;
    /// <summary>
    /// These flags mark which server dialog is open. Each one blocks the other from opening, and
    /// each clears when the user answers its dialog.
    /// </summary>
    private bool       userPromptReceived = false;
    private bool       suggestionReceived = false;
    private string     encouragementText;
    private Texture2D  blueBackGround;
    /// <summary>
    /// The encouragement box width is this fraction of the mainContentRect width. Its inner border
    /// is the next fraction of that box width.
    /// </summary>
    private static readonly float encouragementLabelPercentX         = 0.8f;
    private static readonly float encouragementLabelInnerBorderWidth = 0.03f;
    private static readonly float itemsBackgroundThumbHeight         = 13f;
    /// <summary>
    /// Set while the progress notification dialog is open. While it is true, no prompt or
    /// suggestion is started, because they share the same dialog window.
    /// </summary>
    private bool       userProgressNotificationReceived = false;
    private string     chooserModeText;
    
    /// <summary>
    /// Run mode seen on the previous GUI pass. PassOnGUIPage compares against it so the chooser
    /// item deactivation runs once, on the pass where the mode changes.
    /// </summary>
    private SVClient.RunMode oldRunMode = SVClient.RunMode.Normal;

    /// <summary>
    /// Styles are created here and configured in InitPage. LayoutPage later changes the font and
    /// bottom padding of the item styles when the screen height crosses 768 pixels.
    /// </summary>
    private GUIStyle    sectionHRVStyle = new GUIStyle();
    private GUIStyle    sectionUsageStyle = new GUIStyle();
    private GUIStyle    sectionItemsStyle = new GUIStyle();
    private GUIStyle    sectionItemsHistoryHRVStyle = new GUIStyle();
    private GUIStyle    sectionItemsHistoryUsageStyle = new GUIStyle();
    private GUIStyle    sectionInactiveItemsStyle = new GUIStyle();



    /// <summary>
    /// Layout fractions of mainContentRect: the thumbnail width comes from the width, and the
    /// vertical bands (top gap, label, HRV line, usage line) and the side margin come from the
    /// sizes noted on each.
    /// </summary>
    private float       sectionThumbPercentX = 0.315f;
                    
    private float       sectionLabelPercentY = 0.075f;
    private float       sectionHRVPercentY = 0.049f;
    private float       sectionUsagePercentY = 0.047f;
    private float       sectionHistoryPercentX = 0.833f;
    private float       sectionTopPercentY = 0.057f;
    private float       sectionMarginPercentX = 0.0084f;

    private Rect        sectionHistoryRect = new Rect(0, 0, 0, 0);
    private Rect        itemHistoryRect = new Rect(0,0,0,0);
    /// <summary>
    /// Request keys from the last full statistics request. UpdateSectionsItems reuses these same
    /// objects as lookup keys into sessionTypeSummary.
    /// </summary>
    private SessionTypeSummary.ReqStatistic avgHRVAverage;
    private SessionTypeSummary.ReqStatistic totalDuration;

    /// <summary>
    /// Pixel paddings and gaps before scaling. itemsSpacingY also changes between 7 and 5 in
    /// LayoutPage, depending on whether the screen is taller than 768 pixels.
    /// </summary>
    private int         itemsPaddingX = 9;
    private float      itemsSpacingY = 7;
    private int         itemsHistoryPaddingX = 25;
    private float      itemsHistorySpacingY = 5;

    private const float showSuggestionButtonPercentHeight = 0.05f;

    /// <summary>
    /// Inset of the separator line from each side of the pop-up. It is also subtracted twice from
    /// the separator texture width in InitPage.
    /// </summary>
    private const float separatorHorizontalPadding = 4f;
    /// <summary>
    /// Vertical space added to the separator texture height to get the slot height for separator
    /// items.
    /// </summary>
    private const int minSeparatorHeight = 6;

    private static readonly string  loadingMessage = "loading, please wait...";

    protected bool       needsRefresh  = false;  // True if the sensor was removed after startup.
    /// <summary>
    /// Holds the statistics last fetched from SVClient. PassUpdate replaces it, and CreateSections,
    /// UpdateSectionsItems and PopulateFeedbackTypeOptions read it.
    /// </summary>
    private SessionTypeSummary sessionTypeSummary   = new SessionTypeSummary();

    /// <summary>
    /// welcomeWnd and dialogSuggestion are rebuilt with Init and Build each time they open.
    /// dialogSuggestion is shared by progress notifications and suggestions.
    /// </summary>
    private DialogWindow         welcomeWnd           = new DialogWindow();
    private DialogWindow         dialogSuggestion     = new DialogWindow();
    private PromptDialog         promptDialog         = new PromptDialog();
    private GUIStyle             encouragementStyle   = new GUIStyle();
    private Rect                 encouragementLabelRect         = new Rect(0,0,0,0);
    private GUIStyle             chooserModeTextStyle = new GUIStyle();
    private Rect                 chooserModeTextRect = new Rect(0, 0, 0, 0);
    private Rect                 loadingMessageRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Drawn twice per GUI pass, first without input so the pop-ups can cover it, and last with
    /// input when nothing else claims the mouse.
    /// </summary>
    private PushButton           showSuggestionButton = new PushButton();
    /// <summary>
    /// Cleared when the user presses any welcome window button, so later layouts do not reopen the
    /// window for the life of this page object.
    /// </summary>
    private bool                 showWelcomeWindow = true;
    private Texture2D            separatorTexture = null;
    /// <summary>
    /// Slot height for separator items and the line's offset inside that slot, both computed once
    /// in InitPage.
    /// </summary>
    private float               separatorHeight = 0f;
    private float               separatorVOffset = 0f;
    /// <summary>
    /// Feedback type identifiers offered in the feedback dropdown. It is filled only when empty and
    /// is cleared by Refresh, so each reload rebuilds it.
    /// </summary>
    private List<string>         feedbackTypeOptions = new List<string>();
    /// <summary>
    /// Built lazily by CreateFeedbackButton. Null means there is no feedback selector, which in
    /// review mode also hides the encouragement label.
    /// </summary>
    private DropdownListButton   feedbackButton = null;
    /// <summary>
    /// Screen height seen by the last layout. It starts at 0 so the first layout picks the item
    /// font for the current screen.
    /// </summary>
    private int                  screenHeight;
    private DropdownListButton   difficultyLevelsButton;
    /// <summary>
    /// Starts at the Count sentinel and is set to the user's level when the difficulty button is
    /// built. PassUpdate retitles the button whenever the level differs from it.
    /// </summary>
    private ActiveUser.DifficultyLevel lastDifficultyLevel = ActiveUser.DifficultyLevel.Count;
    
    /// <summary>
    /// Sets up the page once: stops any running session, picks the start state from the run mode,
    /// loads textures and fonts, sends the first statistics request, and builds the separator
    /// texture and the dropdowns.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
    {
        Debug.Log("InitPage MainMenu");
        SVClient.RunMode runMode = SVClient.RunMode.Normal;
        bool simulation = false;
        // Stopping a session and reading the mode need a live connection. Without one, the page
        // assumes Normal mode with no simulation and goes down the Loading path.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSessionStop();
            runMode = SVClient.instance.GetRunMode();
            simulation = SVClient.instance.IsSimulation;
        }
        // Review mode and simulation both take the review path, which first asks the server which
        // feedback types have data.
        if (runMode == SVClient.RunMode.Review || simulation)
        {
            currentSection = PageSection.InitializingReview;
        }

        sectionHRV      = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHRV");
        sectionUsage    = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMUsage");
        sectionHistory  = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHistory");
        itemsBackground    = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMOverSection");
        itemsBackgroundTop = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMOverSectionTop");
        itemsHistoryBackground = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMOverItem");
        itemsOver          = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMLeftButtonOver");
        blueBackGround     = (Texture2D)ResourceLoader.Instance.Get("gui/BlueBackground");

        // Pop-up textures are drawn at 60% of their pixel size. The background height divided by
        // four is kept as itemBGHeight.
        itemsBackgroundScale    = 0.6f;
        itemsBackgroundOffsetY  = 6f;
        // For a 500×400 background the drawn size is 300×240, and itemBGHeight becomes 60.
        itemsBackgroundSize     = new Vector2(itemsBackground.width*itemsBackgroundScale, itemsBackground.height*itemsBackgroundScale );
        itemBGHeight            = itemsBackgroundSize.y/4f;

        itemsBackgroundTopSize  = new Vector2(itemsBackgroundTop.width*itemsBackgroundScale, itemsBackgroundTop.height*itemsBackgroundScale );

        itemsHistoryBackgroundScale     = 0.65f;
        // The history-box offsets are 8 and 25 pixels scaled by the pop-up factor, which gives 4.8
        // and 15.
        itemsHistoryBackgroundOffsetY   = 8f*itemsBackgroundScale;
        itemsHistoryBackgroundOffsetX   = 25f*itemsBackgroundScale;
        itemsHistoryBackgroundSize      = new Vector2(itemsHistoryBackground.width*itemsHistoryBackgroundScale, itemsHistoryBackground.height*itemsHistoryBackgroundScale );

        sectionHRVStyle.font        = (Font)Resources.Load( "Fonts/DIN 14" );

        sectionHRVStyle.normal.textColor      = new Color( 0.247f, 0.247f, 0.247f, 1f );
        sectionUsageStyle.font      = (Font)Resources.Load( "Fonts/DIN 12" );
        sectionUsageStyle.normal.textColor    = new Color( 0.247f, 0.247f, 0.247f, 1f );

        sectionItemsStyle.font      = (Font)Resources.Load( "Fonts/Din 14" );
        sectionItemsStyle.normal.textColor    = new Color(0.247f, 0.247f, 0.247f, 1f);
        sectionItemsStyle.hover.textColor = new Color(1f, 1f, 1f, 1f);
        // Left padding 9 × 0.6 is truncated to 5 pixels by the int cast.
        sectionItemsStyle.padding.left     = (int)(itemsPaddingX*itemsBackgroundScale);

        // Hovering an active item shows the highlight texture behind white text.
        sectionItemsStyle.hover.background    = (Texture2D)itemsOver;
        sectionItemsStyle.alignment           = TextAnchor.MiddleLeft;
        // Bottom padding is half the item gap, rounded up: a gap of 7 gives 4 and a gap of 5 gives
        // 3.
        sectionItemsStyle.padding.bottom      = Mathf.CeilToInt( itemsSpacingY / 2f );

        // The inactive style copies the active one, then drops the hover highlight and keeps its
        // grey text colour under the mouse, so disabled entries give no hover feedback.
        sectionInactiveItemsStyle = new GUIStyle(sectionItemsStyle);
        sectionInactiveItemsStyle.hover.background = null;
        sectionInactiveItemsStyle.normal.textColor  = new Color(0.447f, 0.447f, 0.447f, 1f);
        sectionInactiveItemsStyle.hover.textColor   = sectionInactiveItemsStyle.normal.textColor;

        sectionItemsHistoryHRVStyle.font           = (Font)Resources.Load( "Fonts/Din 14" );
        sectionItemsHistoryHRVStyle.normal.textColor       = new Color( 1f, 1f, 1f, 1f );
        sectionItemsHistoryHRVStyle.padding.left           = (int)(itemsHistoryPaddingX*itemsBackgroundScale);
        sectionItemsHistoryHRVStyle.alignment              = TextAnchor.MiddleLeft;

        sectionItemsHistoryUsageStyle.font         = (Font)Resources.Load( "Fonts/Din 12" );
        sectionItemsHistoryUsageStyle.normal.textColor     = new Color( 1f, 1f, 1f, 1f );
        sectionItemsHistoryUsageStyle.padding.left         = (int)(itemsHistoryPaddingX*itemsBackgroundScale);
        sectionItemsHistoryUsageStyle.alignment            = TextAnchor.MiddleLeft;

        // On the review path the feedback options are not filled yet, because they depend on the
        // summaries; PassUpdate fills them once those arrive. The normal path lists every feedback
        // type now and asks for the full statistics straight away.
        if (currentSection == PageSection.InitializingReview)
        {
            RequestStatisticsForReviewFromServer();
        }
        else
        {
            PopulateFeedbackTypeOptions();
            RequestStatisticsFromServer();
        }

        encouragementStyle.font        = (Font)Resources.Load( "Fonts/DIN 14" );
        encouragementStyle.normal.textColor      = new Color( 0.247f, 0.247f, 0.247f, 1f );
        encouragementStyle.alignment    = TextAnchor.MiddleLeft;
        encouragementStyle.wordWrap     = true;
        // Word-wrapped text on the blue background. Overflow clipping lets text draw past the rect
        // instead of being cut.
        encouragementStyle.normal.background    = blueBackGround;
        encouragementStyle.clipping             = TextClipping.Overflow;

        chooserModeTextStyle.font          = (Font)Resources.Load("Fonts/DIN 24");
        chooserModeTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
        chooserModeTextStyle.clipping = TextClipping.Overflow;
        chooserModeTextStyle.alignment = TextAnchor.MiddleCenter;

        promptDialog.Title  = "COACH SPOT CHECK";
        showSuggestionButton.Title      = "Show suggestion";
        showSuggestionButton.Background = PushButton.BackgroundType.Blue;
        showSuggestionButton.Icon       = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
        showSuggestionButton.IconHover  = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");
        // The suggestion button starts hidden only in Review mode. PassUpdate also hides it while
        // the welcome window is open.
        showSuggestionButton.Visible    = runMode != SVClient.RunMode.Review;
        // Create a line of pixels to use for the separator images
        separatorTexture = new Texture2D(Mathf.FloorToInt(itemsBackgroundSize.x-2f*separatorHorizontalPadding), 2, TextureFormat.ARGB32, false);
        // The line texture is two pixels tall and as wide as the scaled pop-up background less 4
        // pixels on each side, so its width follows the background texture.
        Color colorPixel = new Color(0.258f, 0.262f, 0.266f, 1f);
        
        // solid line
        colorPixel.a = 0.75f;
        // Interior columns get 75% alpha. The loop skips the first and last columns, which are set
        // separately below: 30% alpha on the left end and 60% on the right.
        for (int i = 1; i < separatorTexture.width-1; ++i)
        {
            separatorTexture.SetPixel(i, 0, colorPixel);
            separatorTexture.SetPixel(i, 1, colorPixel);
        }
        
        colorPixel.a = 0.3f;
        separatorTexture.SetPixel(0, 0, colorPixel);
        separatorTexture.SetPixel(0, 1, colorPixel);
        
        colorPixel.a = 0.6f;
        separatorTexture.SetPixel(separatorTexture.width-1, 0, colorPixel);
        separatorTexture.SetPixel(separatorTexture.width-1, 1, colorPixel);

        // SetPixel changes take effect in the texture only after Apply uploads them.
        separatorTexture.Apply();
        // The slot height is the line height plus 6, with one pixel added when the two parities
        // differ so the line can sit centred on whole pixels. For the 2-pixel line: 6 + 2 = 8,
        // both even, no extra pixel.
        int separatorGUIHeight = minSeparatorHeight + separatorTexture.height;
        bool textureHeightEven = ((separatorTexture.height & 1) == 0);
        bool dimensionEven = ((separatorGUIHeight & 1) == 0);
        if (separatorTexture.height > 1)
        {
            if (textureHeightEven && !dimensionEven ||
                !textureHeightEven && dimensionEven)
            {
                ++separatorGUIHeight;
            }
        }
        // Integer division truncates both halves before subtracting: 8/2 − 2/2 = 3, so the line is
        // drawn 3 pixels into its 8-pixel slot.
        separatorVOffset = separatorGUIHeight/2 - separatorTexture.height/2;
        separatorHeight = separatorGUIHeight;

        // Both dropdowns are skipped when disconnected. PassUpdate retries the feedback dropdown
        // on each update once the page is ready.
        CreateFeedbackButton();
        CreateDifficultyLevelsButton();
    }

    /// <summary>
    /// Builds the feedback dropdown at most once, and only when connected, with the clinical flag
    /// set and more than one option. The title shows the user's current feedback type.
    /// </summary>
    private void CreateFeedbackButton()
    {
        if( feedbackButton == null && SVClient.instance != null && SVClient.instance.IsConnected())
        {
            FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();
            if (SVClient.instance.mClinicalVersion && feedbackTypeOptions.Count > 1)
            {
                feedbackButton = new DropdownListButton();
                FeedbackTypes.Feedback feedback = feedbackTypes.Get(ActiveUser.instance.FeedbackType); // this should be valid since the options only contain valid feedback types
                feedbackButton.Title      = feedback.UserFriendlyName;
                feedbackButton.Background = PushButton.BackgroundType.Black;
                feedbackButton.Icon       = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
                feedbackButton.IconHover  = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");

                // Items are added in option order, so dropdown index i names
                // feedbackTypeOptions[i].
                for (int i = 0; i < feedbackTypeOptions.Count; ++i)
                {
                    feedback = feedbackTypes.Get(feedbackTypeOptions[i]);
                    feedbackButton.AddItem(feedback.UserFriendlyName);
                }
                // Flags a relayout so LayoutPage sizes and places the new dropdown.
                guiNeedsLayout = true;
            }
        }
    }

    /// <summary>
    /// Allocates the three columns and fills their headers: button labels, thumbnails, and the
    /// aggregate smoothness and usage lines. Item text and per-item stats come later from
    /// UpdateSectionsItems, which must run after this because it writes into the arrays allocated
    /// here.
    /// </summary>
    private void CreateSections()
    {
        section = new Section[(int)SectionEnum.Count];

        // Local request keys built the same way as those sent by RequestStatisticsFromServer, used
        // to read values back from sessionTypeSummary.
        SessionTypeSummary.ReqStatistic currentAvgHRVAverage = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVAverage, SessionTypeSummary.Combination.Average);
        SessionTypeSummary.ReqStatistic currentTotalDuration = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.Duration, SessionTypeSummary.Combination.Total);

        // The workshops column reads the overall Techniques aggregate directly. For example, 0.734
        // becomes "73%" and 420 seconds becomes "7 minutes".
        string percentValue = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", string.Empty, currentAvgHRVAverage));
        string durationValue = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", string.Empty, currentTotalDuration));
        int sessionCount = sessionTypeSummary.GetSessionCount("Techniques", string.Empty);

        //Techniques
        section[0].button           = new RollButton(RollButton.Type.DefaultLarge, "Alive Workshops" );
        section[0].thumb            = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMTechniquesIcon");
        section[0].hrvText          = string.Format("{0} smoothness", percentValue);
        section[0].usageText        = string.Format("used {0} times for {1}", sessionCount, durationValue);
        section[0].style            = new GUIStyle();
        section[0].style.normal.background = (Texture2D)section[0].thumb;
        // Fixed at 20 slots: graph training, one separator and 18 exercises. These match the slots
        // UpdateSectionsItems writes and the cases SectionButtonClicked switches on.
        section[0].numItems         = 20;
        section[0].numVisibleItems  = section[0].numItems;
        section[0].items            = new SectionItem[section[0].numItems];
        section[0].stats            = new SectionStat[section[0].numItems];
        section[0].showPopUp        = false;

        // The environments aggregate is built from the active items: a session-weighted running
        // mean of smoothness, plus summed durations and session counts.
        float totalCoherenceX_Duration = 0f;
        float totalDuration = 0f;
        sessionCount = 0;

        CustomSessionCategories categories = SVClient.instance.GetSessionCategories();

        SessionCategories.Category cat = categories.GetEnvironments();
        // Get the session type data first,
        // we will use it for the main session categories and any track-based session categories that may be active
        for (int i = 0; i < cat.GetItemCount(); ++i)
        {
            SessionCategories.Category.Item item = cat.GetItem(i);
            if (item.IsActive)
            {
                string type = item.SessionType;
                string subtype = item.SessionSubType;

                float itemTotalDuration_f = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue(type, subtype, currentTotalDuration));
                float itemAverageCoherenceX_f = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue(type, subtype, currentAvgHRVAverage));
                int itemCount = sessionTypeSummary.GetSessionCount(type, subtype);
                // Running weighted mean: with 2 sessions at 0.5 so far and an item of 2 sessions
                // at 0.8, the mean becomes (0.5·2 + 0.8·2)/4 = 0.65. The guard skips the division
                // while both counts are zero, so the mean stays at its previous value.
                if (sessionCount + itemCount > 0)
                {
                    totalCoherenceX_Duration = ((((totalCoherenceX_Duration * sessionCount)) + (itemAverageCoherenceX_f * itemCount)) / (sessionCount + itemCount));
                }
                totalDuration += itemTotalDuration_f;
                sessionCount += itemCount;
            }
        }
        // The float totals are turned back into strings because GetPercent and GetRoundedTime take
        // strings.
        percentValue = GetPercent(totalCoherenceX_Duration.ToString());
        durationValue = GetRoundedTime(totalDuration.ToString());

        // Environments
        section[(int)SectionEnum.Alive].button          = new RollButton(RollButton.Type.DefaultLarge, "Alive Environments" );
        section[(int)SectionEnum.Alive].thumb           = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMAliveIcon");
        section[(int)SectionEnum.Alive].hrvText         = string.Format("{0} smoothness", percentValue);
        section[(int)SectionEnum.Alive].usageText       = string.Format("used {0} times for {1}", sessionCount, durationValue);
        section[(int)SectionEnum.Alive].style           = new GUIStyle();
        section[(int)SectionEnum.Alive].style.normal.background  = (Texture2D)section[(int)SectionEnum.Alive].thumb;
        // Uses the total item count, the same count UpdateSectionsItems walks with GetAnyItem,
        // where separator entries also take slots.
        section[(int)SectionEnum.Alive].numItems        = cat.GetTotalItemCount();
        section[(int)SectionEnum.Alive].numVisibleItems = section[(int)SectionEnum.Alive].numItems;
        section[(int)SectionEnum.Alive].items           = new SectionItem[section[(int)SectionEnum.Alive].numItems];
        section[(int)SectionEnum.Alive].stats           = new SectionStat[section[(int)SectionEnum.Alive].numItems];
        section[(int)SectionEnum.Alive].showPopUp       = false;

 
        // Games
        SessionCategories.Category miniGamesCategory = categories.GetMiniGames();
        totalCoherenceX_Duration = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue("Games", string.Empty, currentAvgHRVAverage));
        totalDuration = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue("Games", string.Empty, currentTotalDuration));
        sessionCount = sessionTypeSummary.GetSessionCount("Games", string.Empty);
        for (int i = 0; i < miniGamesCategory.GetItemCount(); ++i)
        {
            SessionCategories.Category.Item item = miniGamesCategory.GetItem(i);
            if (item.IsActive) 
            {
                float itemTotalDuration_f = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, currentTotalDuration));
                float itemAverageCoherenceX_f = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, currentAvgHRVAverage));
                int itemCount = sessionTypeSummary.GetSessionCount(item.SessionType, item.SessionSubType);
                if (sessionCount + itemCount > 0)
                {
                    totalCoherenceX_Duration = ((((totalCoherenceX_Duration * sessionCount)) + (itemAverageCoherenceX_f * itemCount)) / (sessionCount + itemCount));
                }
                totalDuration += itemTotalDuration_f;
                sessionCount += itemCount;
            }
        }
        
        SessionCategories.Category gamesCategory = categories.GetGames();

        percentValue = GetPercent(totalCoherenceX_Duration.ToString());
        durationValue = GetRoundedTime(totalDuration.ToString());

        section[(int)SectionEnum.Games].button          = new RollButton(RollButton.Type.DefaultLarge, "Alive Games");
        section[(int)SectionEnum.Games].thumb           = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMGameIcon");
        section[(int)SectionEnum.Games].hrvText         = string.Format("{0} smoothness", percentValue);
        section[(int)SectionEnum.Games].usageText       = string.Format("used {0} times for {1}", sessionCount, durationValue);
        section[(int)SectionEnum.Games].style           = new GUIStyle();
        section[(int)SectionEnum.Games].style.normal.background = (Texture2D)section[(int)SectionEnum.Games].thumb;
        section[(int)SectionEnum.Games].numItems        = gamesCategory.GetItemCount() + miniGamesCategory.GetItemCount() + 1; // 1 additional item for the separator
        section[(int)SectionEnum.Games].numVisibleItems = section[(int)SectionEnum.Games].numItems;
        // Slots are laid out as games, then the separator, then mini-games. SectionButtonClicked
        // depends on this order when it subtracts the game count.
        section[(int)SectionEnum.Games].items           = new SectionItem[section[(int)SectionEnum.Games].numItems];
        section[(int)SectionEnum.Games].stats           = new SectionStat[section[(int)SectionEnum.Games].numItems];
        section[(int)SectionEnum.Games].showPopUp       = false;
    }

    /// <summary>
    /// Recomputes the page's rects. It always sets the left-bar welcome text. While loading, it
    /// places only the loading caption; otherwise it lays out the columns, pop-ups, encouragement
    /// box, dropdowns, chooser caption and welcome window.
    /// </summary>
    public override void LayoutPage()
    {
        SVClient.RunMode currentRunMode = SVClient.RunMode.Normal;
        if( SVClient.instance != null && SVClient.instance.IsConnected() )
        {
            currentRunMode = SVClient.instance.GetRunMode();
        }
        string userName = "";
        userName = ActiveUser.instance.GetName();

        // Review mode gets its own left-bar text. Both texts use the user name from ActiveUser.
        if( currentRunMode != SVClient.RunMode.Review )
        {
            string welcomeMessage = "Welcome back, " + userName + "!" + "\n\nThis Main Menu is your \"dashboard.\" Please explore the Alive Workshops, Environments, and Games - after you spend time with each category, your average heart rate smoothness and usage will be displayed here on the Main Menu for your reference. The Alive Coach will also follow you through all your activities and offer suggestions and tips that can help you." + "\n\nAlso be sure to access Coach resources from the left menu below.";

            MainMenuLayout.instance.SetLeftBarLabel( welcomeMessage );
        }
        else
        {
            string welcomeMessage = "Welcome back, " + userName + "!" + "\n\nAlive is open in review mode. This mode allows you to review previously recorded sessions without having to attach a heart rate sensor.\n\nTo use the workshops, environments, or games, please attach a heart rate sensor and reopen Alive.";
            MainMenuLayout.instance.SetLeftBarLabel( welcomeMessage );
        }

        // While loading, only the loading caption is placed, centred in mainContentRect.
        if( currentSection == PageSection.Loading || currentSection == PageSection.InitializingReview )
        {
            // Measured with the chooser caption style, which is also the style PassOnGUIPage uses
            // to draw the loading text.
            Vector2 messageSize = chooserModeTextStyle.CalcSize(new GUIContent(loadingMessage));
            loadingMessageRect.width = messageSize.x;
            loadingMessageRect.height = messageSize.y;
            loadingMessageRect = Calc.AlignRectInRect(loadingMessageRect, mainContentRect, Calc.Align.CenterCenter, new Vector2(0f, 0f), true);
        }
        else
        {
            // Font and gap change only when the height crosses the 768-pixel line. On the first
            // layout screenHeight is 0. On a short screen it is set to 769, so the second branch
            // switches to the size-12 font and a 5-pixel gap. On a tall screen the first branch
            // keeps the size-14 font and 7-pixel gap.
            if( screenHeight != Screen.height )
            {
                // If on low resolution (i.e. 1024x600 )
                if( screenHeight <= 0 && Screen.height <= 768 )
                    screenHeight = 769;
                if( Screen.height > 768 && screenHeight <= 768 )
                {
                    sectionItemsStyle.font = (Font)Resources.Load( "Fonts/DIN 14" );
                    sectionInactiveItemsStyle.font = sectionItemsStyle.font;
                    itemsSpacingY = 7f;
                    sectionItemsStyle.padding.bottom = Mathf.CeilToInt(itemsSpacingY / 2f);
                    sectionInactiveItemsStyle.padding.bottom = sectionItemsStyle.padding.bottom;
                }
                else if( Screen.height <= 768 && screenHeight > 768 )
                {
                    sectionItemsStyle.font = (Font)Resources.Load( "Fonts/DIN 12" );
                    sectionInactiveItemsStyle.font = sectionItemsStyle.font;
                    itemsSpacingY = 5f;
                    sectionItemsStyle.padding.bottom = Mathf.CeilToInt(itemsSpacingY / 2f);
                    sectionInactiveItemsStyle.padding.bottom = sectionItemsStyle.padding.bottom;
                }
                // Recorded so that later layouts touch the styles only after a resize that crosses
                // the threshold.
                screenHeight = Screen.height;
            }

            // The top gap is 5.7% of the content height, about 40 pixels for a 700-pixel content
            // area.
            float sectionTopHeight = sectionTopPercentY * mainContentRect.height;
            float sectionThumbWidth = sectionThumbPercentX * mainContentRect.width;
            // Calculate Total Width
            float sectionMarginWidth = sectionMarginPercentX * mainContentRect.width;
            // Width of the active columns: each one adds thumbnail plus margin, and the trailing
            // margin is removed. For 1000 pixels with three active columns: 3 × (315 + 8.4) − 8.4
            // = 961.8, so the first column starts (1000 − 961.8)/2 = 19.1 pixels in.
            float totalWidth = 0;
            for (int w = 0; w < (int)SectionEnum.Count; w++)
            {
                if (section[w].button.active)
                    totalWidth += (sectionThumbWidth + sectionMarginWidth);
            }
            totalWidth -= sectionMarginWidth;

            float sectionX = mainContentRect.x + ((mainContentRect.width - totalWidth) / 2);

            // Every column's height follows the workshops thumbnail's aspect ratio applied to the
            // shared thumbnail width.
            float xScale_f = (float)section[(int)SectionEnum.Techniques].thumb.width / (float)section[(int)SectionEnum.Techniques].thumb.height;
            float sectionHeight = sectionThumbWidth / xScale_f;

            // Now position and layout the Sections
            float caretLeft = Caret.instance.GetCaretLeft(sectionThumbWidth);
            for (int i = 0; i < (int)SectionEnum.Count; i++)
            {
                if (section[i].button.active)
                {
                    // Stacked top to bottom: thumbnail, roll button, HRV line, usage line. The
                    // pop-up starts at the button's bottom, raised by itemsBackgroundOffsetY so it
                    // overlaps the HRV band.
                    section[i].thumbRect = new Rect(sectionX, mainContentRect.y + sectionTopHeight, sectionThumbWidth, sectionHeight);
                    sectionX += sectionThumbWidth + sectionMarginWidth;

                    section[i].button.rect = new Rect(section[i].thumbRect.x, section[i].thumbRect.y + section[i].thumbRect.height, sectionThumbWidth, sectionLabelPercentY * mainContentRect.height);
                    section[i].button.Build();

                    section[i].hrvRect = new Rect(section[i].button.rect.x, section[i].button.rect.y + section[i].button.rect.height, sectionThumbWidth, sectionHRVPercentY * mainContentRect.height);
                    
                    Vector2 textSize = sectionHRVStyle.CalcSize(new GUIContent(section[i].hrvText));
                    // Text is centred vertically in its band at y + (band height − text height)/2.
                    section[i].hrvTextRect = new Rect(section[i].hrvRect.x + caretLeft, section[i].hrvRect.y + (section[i].hrvRect.height - textSize.y) / 2, textSize.x, textSize.y);

                    section[i].usageRect = new Rect(section[i].hrvRect.x, section[i].hrvRect.y + section[i].hrvRect.height, sectionThumbWidth, sectionUsagePercentY * mainContentRect.height);
                    
                    textSize = sectionUsageStyle.CalcSize(new GUIContent(section[i].usageText));
                    section[i].usageTextRect = new Rect(section[i].usageRect.x + caretLeft, section[i].usageRect.y + (section[i].usageRect.height - textSize.y) / 2, textSize.x, textSize.y);

                    // itemsRect.height is accumulated once we know how many items are visible
                    section[i].itemsRect = new Rect(section[i].button.rect.x, 
                                                    section[i].button.rect.y + section[i].button.rect.height - itemsBackgroundOffsetY, 
                                                    itemsBackgroundSize.x, 
                                                    0f);
                    
                    
                    // Only visible items take height. Text items take their text height plus one
                    // gap, and separator items take separatorHeight.
                    for (int j = 0; j < section[i].numItems; j++)
                    {
                        if (section[i].items[j].visible)
                        {
                            if (!section[i].items[j].isSeparator)
                            {
                                textSize = sectionItemsStyle.CalcSize(new GUIContent(section[i].items[j].text));
                                // A 17-pixel text line with the 7-pixel gap gives a 24-pixel item.
                                section[i].items[j].rect = new Rect(section[i].itemsRect.x, 0, section[i].itemsRect.width, textSize.y + itemsSpacingY * 1);
                            }
                            else
                            {
                                section[i].items[j].rect = new Rect(section[i].itemsRect.x, 0, section[i].itemsRect.width, separatorHeight);
                            }
                            
                            // Reset so the hover code recomputes the history box against the new
                            // item rects.
                            section[i].items[j].historyCalculated = false;
                            section[i].itemsRect.height += section[i].items[j].rect.height;
                        }
                    }

                    section[i].itemsRect.height += itemsSpacingY * 1;  // bottom spacing for itemsRect
                    // A second gap, matching the top gap that runningY starts with below, so items
                    // sit between equal margins.
                    section[i].itemsRect.height += itemsSpacingY * 1;

                    // A pop-up that would run past the screen bottom is moved up to end exactly at
                    // Screen.height. For example, y 600 and height 300 on a 768-pixel screen move
                    // to y 468.
                    if( section[i].itemsRect.y + section[i].itemsRect.height > Screen.height )
                    {
                        section[i].itemsRect.y = Screen.height - section[i].itemsRect.height;
                        section[i].itemsRectAdjusted = true;
                    }
                    else
                        section[i].itemsRectAdjusted = false;

                    // The top cap sits directly above the pop-up body, at the scaled size of its
                    // texture.
                    section[i].itemsTopRect = new Rect(section[i].itemsRect.x, section[i].itemsRect.y - itemsBackgroundTopSize.y, itemsBackgroundTopSize.x, itemsBackgroundTopSize.y);

                    // Start layout of Popup (section.itemsRect) - note: gui.box doesn't work to put section.itemsRect around the Showpops, it just doesn't draw them

                    float runningY = section[i].itemsRect.y + itemsSpacingY * 1;

                    // The second pass assigns y in order, so visible items stack without gaps.
                    // Hidden items keep whatever y they had before.
                    for (int j = 0; j < section[i].numItems; j++)
                    {
                        if (section[i].items[j].visible)
                        {
                            section[i].items[j].rect.y = runningY;
                            runningY += section[i].items[j].rect.height;
                        }
                    }
                }
            }

            // Encouragement box: 80% of the content width, a border of 3% of that width, eight
            // text lines tall, and bottom-aligned 1% above the content bottom. At 1000 pixels wide
            // this gives a width of 800 and a border of 24.
            float ELWidth = (mainContentRect.width * encouragementLabelPercentX);
            float ELBorder = encouragementLabelInnerBorderWidth * ELWidth;


            // lineHeight × 8 reserves eight wrapped lines before the border padding is added.
            float ELHeight = encouragementStyle.lineHeight * 8;

            RectOffset ELPadding = new RectOffset();
            ELPadding.left   = (int)ELBorder;
            ELPadding.top    = (int)ELBorder;
            ELPadding.right  = (int)ELBorder;
            ELPadding.bottom = (int)ELBorder;

            float yoffset = mainContentRect.height * 0.01f;

            encouragementLabelRect = new Rect(mainContentRect.x + (mainContentRect.width / 2) - (ELWidth / 2), mainContentRect.y + mainContentRect.height - ELHeight - (2 * ELBorder) - yoffset, ELWidth, ELHeight + ELBorder * 2);

            // Only the width is fixed here. The button's height is read back from Bounds to grow
            // the box.
            showSuggestionButton.Frame = new Rect(0, 0, encouragementLabelRect.width - 2 * ELBorder, 0);
            // The encouragement label is bigger, to make room for the show suggestion button.
            encouragementLabelRect.height += ELBorder + showSuggestionButton.Bounds.height;
            encouragementLabelRect.y -= ELBorder + showSuggestionButton.Bounds.height;    
            // The suggestion button sits inside the top border, at the top-left of the enlarged
            // box.
            showSuggestionButton.Position = new Vector2(encouragementLabelRect.x + ELBorder, encouragementLabelRect.y + ELBorder);

            // Layout for the dropdown buttons
            float largestHeight = 0f;
            // reusable position and size variables
            Vector2 pos = new Vector2(encouragementLabelRect.width, 0f);
            Vector2 sz = new Vector2(0f, 0f);

            // The dropdowns share the box width evenly, with one border between neighbours. Two
            // buttons in an 800-pixel box with a 24-pixel border get floor((800 − 24)/2) = 388
            // pixels each.
            int numButtons = 0;
            if (feedbackButton != null)
                numButtons++;
            if (difficultyLevelsButton != null)
                numButtons++;

            // With no dropdowns, pos.x keeps the full box width and no button uses it.
            if (numButtons > 0)
                pos.x = Mathf.Floor((pos.x - ELBorder*(numButtons-1f)) / numButtons);

            if (feedbackButton != null)
            {
                // First pass: a width-driven fit at the shared width, used only to read a natural
                // height.
                feedbackButton.AutoFitsByWidth = true;
                feedbackButton.AutoFitsByHeight = false;
                // We call this method to get the best height, then we override it with the height we want on the next step
                sz = feedbackButton.GetSizeThatFits(pos);
                // The taller fitted height is kept so both dropdowns share one height.
                if (sz.y > largestHeight)
                    largestHeight = sz.y;
            }
            if (difficultyLevelsButton != null)
            {
                difficultyLevelsButton.AutoFitsByWidth = true;
                difficultyLevelsButton.AutoFitsByHeight = false;
                // We call this method to get the best height, then we override it with the height we want on the next step
                sz = difficultyLevelsButton.GetSizeThatFits(pos);
                if (sz.y > largestHeight)
                    largestHeight = sz.y;
            }

            // Now layout each button
            float buttonXPos = encouragementLabelRect.x;
            // The dropdowns sit above the box, two thirds of a border clear of its top edge.
            float smallestTop = encouragementLabelRect.y - (2 * ELBorder / 3) - largestHeight;
            float buttonWidth = encouragementLabelRect.width;

            if (feedbackButton != null)
            {
                // Second pass: the frame is set explicitly at the shared height, and height
                // auto-fit is switched back on.
                feedbackButton.AutoFitsByWidth = false;
                feedbackButton.AutoFitsByHeight = true;
                // We set the position and size manually
                feedbackButton.Frame = new Rect(buttonXPos, smallestTop, pos.x, largestHeight);
                // The difficulty dropdown then takes all the remaining width up to the box's right
                // edge.
                buttonXPos += feedbackButton.Bounds.width + ELBorder;
                buttonWidth -= (feedbackButton.Bounds.width + ELBorder);
            }
            if (difficultyLevelsButton != null)
            {
                difficultyLevelsButton.AutoFitsByWidth = false;
                difficultyLevelsButton.AutoFitsByHeight = true;
                // We set the position and size manually
                difficultyLevelsButton.Frame = new Rect(buttonXPos, smallestTop, buttonWidth, largestHeight);
            }

            // EncouragementLabel
            ELPadding.top += (int)(ELBorder + showSuggestionButton.Bounds.height);
            // The top padding also clears the suggestion button, so the encouragement text starts
            // below it.
            encouragementStyle.padding = ELPadding;

            // The chooser caption is placed only in the two chooser modes, centred in the band
            // between the chosen column's pop-up bottom and the top of the dropdowns.
            if( SVClient.instance != null && SVClient.instance.IsConnected() )
            {
                if( currentRunMode == SVClient.RunMode.MiniGamesChooser ||
                    currentRunMode == SVClient.RunMode.EnvironmentsChooser )
                {
                    // The environments chooser uses the SectionEnum.Alive column, and the
                    // mini-games chooser uses the Games column.
                    SectionEnum chooserSection = (currentRunMode == SVClient.RunMode.MiniGamesChooser ? SectionEnum.Games : SectionEnum.Alive);

                    chooserModeText = currentRunMode == SVClient.RunMode.MiniGamesChooser ? "Select a mini-game" : "Select an environment";

                    Rect itemsRect = section[(int)chooserSection].itemsRect;
                    Vector2 textBounds = chooserModeTextStyle.CalcSize(new GUIContent(chooserModeText));
                    // Rect to contain the chooserModeText
                    Rect bounds = new Rect(mainContentRect);
                    bounds.y = itemsRect.y + itemsRect.height;
                    bounds.height = smallestTop - bounds.y;
                    // If the pop-up already reaches the dropdowns, the band starts below that
                    // column's usage line instead.
                    if (bounds.height <= 0.0)
                    {
                        itemsRect = section[(int)chooserSection].usageRect;
                        bounds.y = itemsRect.y + itemsRect.height;
                        bounds.height = smallestTop - bounds.y;
                    }
                    chooserModeTextRect = new Rect(0,0,textBounds.x, textBounds.y);
                    chooserModeTextRect = Calc.AlignRectInRect(chooserModeTextRect, bounds, Calc.Align.CenterCenter, new Vector2(0f,0f), false);
                }
            }

            // Display the welcome window
            if( currentRunMode != SVClient.RunMode.Review &&
                showWelcomeWindow == true &&
                ActiveUser.instance.GetUserFlag("FirstMainMenu") <= 0 )
            {
                // Rebuilt on every layout while these conditions hold. A stored FirstMainMenu flag
                // of 1, set by the DontShowAgain button, keeps it closed on later visits.
                welcomeWnd.Init( mainContentRect, "Welcome to the Main Menu"
                                               , "The Alive Main Menu\n\n"+
                                                 "There are three main categories of training activity in the Alive Main Menu: "+
                                                 "Alive Workshops, Alive Environments, and Alive Games."+
                                                 "\n\nEach has a drop-down menu of fun activities you can use to train yourself "+
                                                 "in different ways and for different durations of time."+
                                                 "\n\nAlive Workshops - A set of short workshops in which our Coach works with you to "+
                                                 "help you learn stress relief and relaxation techniques."+
                                                 "\n\nAlive Environments - A much more visual, less intellectual approach to learning to "+
                                                 "relax and smooth your heart rate. Lovely abstracts, images, and geometries respond "+
                                                 "interactively with your breathing and heart rate smoothness levels."+
                                                 "\n\nAlive Games - For the competitor, and when you’re in the mood for fun, Alive offers "+
                                                 "specially-designed casual games. Alive provides two versions of its Dual Drive car-racing "+
                                                 "game (relax to accelerate!) and a series of mini-games that challenge you to smooth your "+
                                                 "breathing enough to make flowers bloom, change the seasons, build your dream house, and more."+
                                                 "\n\nAs we've mentioned, the Coach is always with you."+
                                                 "\n\nFor more information please read the User Guide."
                                               , true
                                               , DialogWindow.Type.ShowAgainButtons );
                welcomeWnd.Build();
                welcomeWnd.ShowWindow(true);
            }

        }
    }

    /// <summary>
    /// Places the hover history box for one item. The box overlaps the item's right edge by the
    /// scaled X offset, rises by the scaled Y offset, and is then pushed left to stay on screen.
    /// Its two text lines come from the item's stats and are stacked with itemsHistorySpacingY
    /// gaps.
    /// </summary>
    private void CalculateItemHistoryRects(int sectionIdx, int itemIdx)
    {
        section[sectionIdx].items[itemIdx].historyRect  = new Rect(section[sectionIdx].items[itemIdx].rect.x + section[sectionIdx].items[itemIdx].rect.width - itemsHistoryBackgroundOffsetX,
                                                                   section[sectionIdx].items[itemIdx].rect.y - itemsHistoryBackgroundOffsetY,
                                                                   itemsHistoryBackgroundSize.x,
                                                                   itemsHistoryBackgroundSize.y);
        // Adjust to keep in bounds
        float rightBounds = section[sectionIdx].items[itemIdx].historyRect.x + section[sectionIdx].items[itemIdx].historyRect.width - Screen.width;
        // Right-edge clamp example: an item at x 700 with width 300 puts the box at 985. A
        // 400-wide box on a 1280-wide screen then overshoots by 105 and moves to x 880.
        if (rightBounds > 0)
            section[sectionIdx].items[itemIdx].historyRect.x -= rightBounds;

        // The strings are built from the stats that UpdateSectionsItems stored for this slot.
        section[sectionIdx].items[itemIdx].hrvText      = string.Format("{0} smoothness", section[sectionIdx].stats[itemIdx].avgHRVAverage);
        Vector2 textBounds                              = sectionItemsHistoryHRVStyle.CalcSize(new GUIContent(section[sectionIdx].items[itemIdx].hrvText));
        section[sectionIdx].items[itemIdx].hrvRect      = new Rect( section[sectionIdx].items[itemIdx].historyRect.x,
                                                                        section[sectionIdx].items[itemIdx].historyRect.y + itemsHistorySpacingY,
                                                                        section[sectionIdx].items[itemIdx].historyRect.width,
                                                                        textBounds.y + itemsHistorySpacingY );
        section[sectionIdx].items[itemIdx].usageText    = string.Format("used {0} times for {1}", section[sectionIdx].stats[itemIdx].sessionCount, section[sectionIdx].stats[itemIdx].totalDuration);
        textBounds                                      = sectionItemsHistoryUsageStyle.CalcSize(new GUIContent(section[sectionIdx].items[itemIdx].usageText));
        section[sectionIdx].items[itemIdx].usageRect    = new Rect( section[sectionIdx].items[itemIdx].historyRect.x,
                                                                        section[sectionIdx].items[itemIdx].hrvRect.y + section[sectionIdx].items[itemIdx].hrvRect.height + itemsHistorySpacingY,
                                                                        section[sectionIdx].items[itemIdx].historyRect.width,
                                                                        textBounds.y + itemsHistorySpacingY );
    }

    /// <summary>
    /// Draws the page on each GUI event and handles input. Order matters: dialogs and labels come
    /// first, then the column headers, non-interactive dropdowns, pop-ups and history boxes. The
    /// interactive dropdowns and the suggestion button come last, and they get input only when no
    /// column pop-up is under the mouse.
    /// </summary>
    public override void PassOnGUIPage()
    {
        // Until the statistics arrive, only the loading caption is drawn and the section arrays
        // are not touched.
        if( currentSection == PageSection.Loading || currentSection == PageSection.InitializingReview)
        {
            GUI.Label(loadingMessageRect, loadingMessage, chooserModeTextStyle);
            return;
        }

        // The dropdowns are hidden while the welcome window is shown and brought back once it
        // closes.
        if( welcomeWnd.IsShown() )
        {
            if (feedbackButton != null && feedbackButton.Visible)
                feedbackButton.Visible = false;

            if (difficultyLevelsButton != null && difficultyLevelsButton.Visible)
                difficultyLevelsButton.Visible = false;
        }
        else
        {
            if (feedbackButton != null && !feedbackButton.Visible)
                feedbackButton.Visible = true;

            // The difficulty dropdown comes back only for the HRV feedback type, matching the rule
            // in CreateDifficultyLevelsButton.
            if (difficultyLevelsButton != null && !difficultyLevelsButton.Visible && ActiveUser.instance.FeedbackType == "HRV")
                difficultyLevelsButton.Visible = true;
        }

        // Any button closes the window for this page object. Only DontShowAgain also stores the
        // user flag that LayoutPage checks.
        DialogWindow.ButtonType welcomeResult = welcomeWnd.GUIWindow();
        if (welcomeResult != DialogWindow.ButtonType.None)
        {
            showWelcomeWindow = false;
            if (welcomeResult == DialogWindow.ButtonType.DontShowAgain)
            {
                Debug.Log("Don't Show Main Menu Message Again");
                ActiveUser.instance.SetUserFlag("FirstMainMenu", 1);
            }
        }

        SVClient.RunMode currentRunMode = SVClient.RunMode.Normal;
        // Server dialogs are skipped while disconnected or while the welcome window is up. In that
        // case currentRunMode stays Normal for the rest of this pass.
        if( SVClient.instance != null && SVClient.instance.IsConnected() && !welcomeWnd.IsShown() )
        {
            currentRunMode = SVClient.instance.GetRunMode();

            // New notifications are picked up only in Normal mode. A progress notification takes
            // the shared dialogSuggestion window, and while it is open no prompt or suggestion is
            // started.
            if( currentRunMode == SVClient.RunMode.Normal )
            {
                if( SVClient.instance.IsUserProgressNotificationReceived() )
                {
                    userProgressNotificationReceived = true;
                    // The notification window is reinitialised on each pass in which the client
                    // reports one pending. Its OK button clears the flag.
                    dialogSuggestion.Init( mainContentRect, "MainMenu"
                                         , SVClient.instance.GetUserProgressNotificationText(), true, DialogWindow.Type.OK );
                    dialogSuggestion.Build();
                    dialogSuggestion.ShowWindow(true);
                }

                if( userProgressNotificationReceived == false )
                {
                    // A user prompt and a suggestion never open together: each branch requires the
                    // other's flag to be false, and the flags are set only here.
                    if( suggestionReceived == false &&
                        SVClient.instance.IsUserPromptRequestReceived() )
                    {
                        userPromptReceived = true;
                        // Each option becomes a button labelled with the entry's value and
                        // carrying its key. The key is what gets sent back when the button is
                        // chosen.
                        System.Collections.ArrayList userChoices = SVClient.instance.GetUserPromptOptions();
                        promptDialog.RemoveAllButtons();
                        foreach( System.Collections.Generic.KeyValuePair<string, string> entry in userChoices)
                        {
                            promptDialog.AddButton<string>(entry.Value, entry.Key);
                        }

                        promptDialog.Visible  = true;
                        promptDialog.Text     = SVClient.instance.GetUserPromptText();
                        promptDialog.Modal    = true;
                    }
                    else if( userPromptReceived == false &&
                             SVClient.instance.IsSuggestionReceived() )
                    {
                        suggestionReceived = true;
                        DialogWindow.Type dialogWindowType = DialogWindow.Type.YesNo;
                        // FYI suggestions get a single OK button; all others ask Yes or No.
                        if( SVClient.instance.GetSuggestionType() == SVClient.SuggestionType.FYI )
                            dialogWindowType = DialogWindow.Type.OK;

                        dialogSuggestion.Init( mainContentRect, "COACH SPOT CHECK"
                                             , SVClient.instance.GetSuggestionText(), true, dialogWindowType );
                        dialogSuggestion.Build();
                        dialogSuggestion.ShowWindow(true);
                    }
                }
            }

            // The notification and the suggestion share dialogSuggestion. Each flag decides
            // whether this pass renders the window and how its result is read.
            if( userProgressNotificationReceived == true )
            {
                DialogWindow.ButtonType result = dialogSuggestion.GUIWindow();
                if( result == DialogWindow.ButtonType.OK )
                {
                    userProgressNotificationReceived = false;
                }
            }

                                   
            if( suggestionReceived == true )
            {
                DialogWindow.ButtonType result = dialogSuggestion.GUIWindow();
                // Answers are sent as 1 for Yes and OK and 0 for No. Clearing the flag lets a new
                // suggestion be accepted later.
                if( result == DialogWindow.ButtonType.Yes )
                {
                    suggestionReceived = false;
                    SVClient.instance.SVSendSuggestionResponse(1); // Yes
                }
                else if( result == DialogWindow.ButtonType.No )
                {
                    suggestionReceived = false;
                    SVClient.instance.SVSendSuggestionResponse(0); // No
                }
                else if( result == DialogWindow.ButtonType.OK )
                {
                    suggestionReceived = false;
                    SVClient.instance.SVSendSuggestionResponse(1); // OK - Yes
                }
            }

            // The prompt is rendered only while the page is enabled. A non-null result is the
            // chosen key: it is sent to the server and the dialog is hidden.
            if( userPromptReceived && Enabled )
            {
                object selectedResult = promptDialog.Render();
                if( selectedResult != null )
                {
                    promptDialog.Visible = false;
                    userPromptReceived = false;
                    SVClient.instance.SVSendUserChoice(selectedResult);
                }
            }

            // Show the encouragement text unless we are in review mode without a feedback selector
            if (currentRunMode != SVClient.RunMode.Review || feedbackButton != null)
            {
                GUI.Label(encouragementLabelRect, SVClient.instance.GetEncouragementText(), encouragementStyle);
            }
        }


        // Event type saved at this point. Before each later widget, a current type of KeyDown is
        // replaced by this saved value.
        EventType eventType = Event.current.type;

        // Drawn here without input so the pop-ups drawn later cover it. The input-taking draw
        // comes at the end of the pass.
        showSuggestionButton.AcceptsUserInput = false;
        showSuggestionButton.OnGUI();
        // Mini-game data is read here for the chooser slot limit below.
        CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
        SessionCategories.Category miniGamesCategory = categories.GetMiniGames();
        // Any mode other than Normal and Review is treated as a chooser. The caption is drawn and
        // the whole GUI is disabled, and the chooser column is re-enabled around its own draws
        // below.
        if ((currentRunMode != SVClient.RunMode.Normal) && (currentRunMode != SVClient.RunMode.Review))
        {
            GUI.Label(chooserModeTextRect, chooserModeText, chooserModeTextStyle);

            GUI.enabled = false;
            // On entering the mini-games chooser, the game slots ahead of the separator are made
            // inactive. The limit is numItems − mini-game count − 1, which equals the game count.
            if (currentRunMode != oldRunMode)
            {
                if (currentRunMode == SVClient.RunMode.MiniGamesChooser)
                {
                    for (int p = 0, limit = section[2].numItems - miniGamesCategory.GetItemCount() - 1; p < limit; p++)
                    {
                        section[2].items[p].active = false;
                    }
                }
            }
        }

        // Technique / Environments / Games   (i.e. MainCategories)
        for( int section = 0; section < (int)SectionEnum.Count; section++ )
        {
            SectionEnum sectionEnum = (SectionEnum)section;
            if( this.section[section].button.active )
            {
                // Special cases for enabled during chooser mode
                bool specialCaseEnabled = false;
                // GUI.enabled is switched on only for the chooser column and switched off again
                // after it.
                if( ( sectionEnum == SectionEnum.Alive && currentRunMode == SVClient.RunMode.EnvironmentsChooser ) ||
                    ( sectionEnum == SectionEnum.Games && currentRunMode == SVClient.RunMode.MiniGamesChooser ) )
                {
                    GUI.enabled = true;
                    specialCaseEnabled = true;
                }
                // MainMenu thumbnail
                GUI.Box(this.section[section].thumbRect, string.Empty, this.section[section].style);
                
                // Just use the button which will bring you to the first page - make this style match with all the popup buttons though & handle mouse over
                if( !this.section[section].itemsRectAdjusted || !this.section[section].showPopUp )
                    this.section[section].button.GUIButton();
                else
                    this.section[section].button.GUIButtonAsBox();

                // Band textures are drawn first, then the text labels over them.
                GUI.DrawTexture(this.section[section].hrvRect, this.sectionHRV);
                GUI.DrawTexture(this.section[section].usageRect, this.sectionUsage);
                GUI.Label(this.section[section].hrvTextRect, this.section[section].hrvText, this.sectionHRVStyle);
                GUI.Label(this.section[section].usageTextRect, this.section[section].usageText, this.sectionUsageStyle);

                if( specialCaseEnabled )
                    GUI.enabled = false;
            }
        }

        // Determine what popup to display
        int overSection = -1;
        // The hovered column is looked for only when the GUI is enabled, or in chooser modes,
        // where GUI.enabled is false but the chooser column still opens.
        if( GUI.enabled || ( currentRunMode != SVClient.RunMode.Normal && currentRunMode != SVClient.RunMode.Review ) )
        {
            for( int section = 0; section < (int)SectionEnum.Count; section++ )
            {
                SectionEnum sectionEnum = (SectionEnum)section;
                if( this.section[section].button.active )
                {
                    bool specialCaseEnabled = false;
                    if( ( sectionEnum == SectionEnum.Alive && currentRunMode == SVClient.RunMode.EnvironmentsChooser ) ||
                        ( sectionEnum == SectionEnum.Games && currentRunMode == SVClient.RunMode.MiniGamesChooser ) )
                    {
                        specialCaseEnabled = true;
                    }
                    // A column counts as hovered through its button, by being the chooser column,
                    // or by the mouse being inside a pop-up that was shown last pass. The first
                    // match wins, so at most one pop-up opens per pass.
                    if( this.section[section].button.Over() || specialCaseEnabled || (Calc.MouseInRect(this.section[section].itemsRect) && this.section[section].showPopUp) )
                    {
                        overSection = section;
                        break;
                    }
                }
            }
        }

        // Non-interactive draws of the dropdowns, done before the pop-ups so that a pop-up drawn
        // later covers them.
        if (feedbackButton != null)
        {
            if (Event.current.type == EventType.KeyDown)
                Event.current.type = eventType;
            // With AcceptsUserInput false this draw is visual only; the interactive draw comes
            // after the pop-ups.
            feedbackButton.AcceptsUserInput = false;
            feedbackButton.Render();
        }

        if (difficultyLevelsButton != null)
        {
            if (Event.current.type == EventType.KeyDown)
                Event.current.type = eventType;
            difficultyLevelsButton.AcceptsUserInput = false;
            difficultyLevelsButton.Render();
        }

        // Same guard as the hover search, so pop-ups are drawn only where a hovered column could
        // have been found.
        if (GUI.enabled || (currentRunMode != SVClient.RunMode.Normal && currentRunMode != SVClient.RunMode.Review))
        {
            if (Event.current.type == EventType.KeyDown)
                Event.current.type = eventType;

            // Render the pops on an available section
            for( int section = 0; section < (int)SectionEnum.Count; section++ )
            {
                SectionEnum sectionEnum = (SectionEnum)section;
                if( this.section[section].button.active )
                {
                    // If we're in chooser mode, for games and environments, enable them for this section
                    bool specialCaseEnabled = false;
                    if( ( sectionEnum == SectionEnum.Alive && currentRunMode == SVClient.RunMode.EnvironmentsChooser ) ||
                        ( sectionEnum == SectionEnum.Games && currentRunMode == SVClient.RunMode.MiniGamesChooser ) )
                    {
                        specialCaseEnabled = true;
                        GUI.enabled = true;
                    }

                    // Only the hovered column draws its pop-up: the top cap unless the pop-up was
                    // shifted, then the body, then each visible slot.
                    if (overSection == section)
                    {
                        // Only render the top background when we don't need to adjust items to fit on the screen
                        if( !this.section[section].itemsRectAdjusted )
                            GUI.DrawTexture(this.section[section].itemsTopRect, this.itemsBackgroundTop);
                        GUI.DrawTexture(this.section[section].itemsRect, this.itemsBackground);
                        
                        // The click index counts every non-separator slot, visible or not, so it
                        // gives the item's position among the non-separator entries. For example,
                        // the first exercise, after the graph-training slot and the separator,
                        // gets index 1.
                        int currentActiveItem = 0;
                        for (int item = 0; item < this.section[section].numItems; item++)
                        {
                            if (this.section[section].items[item].visible)
                            {
                                Rect itemRect = this.section[section].items[item].rect;
                                if (!this.section[section].items[item].isSeparator)
                                {
                                    // If they are clicked
                                    if (GUI.Button(itemRect, this.section[section].items[item].text, (this.section[section].items[item].active ? this.sectionItemsStyle : this.sectionInactiveItemsStyle)))
                                    {
                                        // Event Occurred
                                        if (this.section[section].items[item].active && currentRunMode != SVClient.RunMode.Review)
                                            SectionButtonClicked( (SectionEnum)section, currentActiveItem );
                                    }
                                }
                                else if (separatorTexture != null)
                                {
                                    // The separator line is drawn at its own texture height, inset
                                    // on both sides and moved down by separatorVOffset to sit
                                    // inside its slot.
                                    float heightf = separatorTexture.height;
                                    itemRect.y += separatorVOffset;
                                    itemRect.height = heightf;
                                    itemRect.x += separatorHorizontalPadding;
                                    itemRect.width -= 2f*separatorHorizontalPadding;
                                    GUI.DrawTexture(itemRect, separatorTexture);
                                }
                            }

                            // Hidden slots are counted too, which keeps the indices aligned with
                            // the categories rather than with what is shown.
                            if (!this.section[section].items[item].isSeparator)
                                currentActiveItem++;
                        }
                        // Recorded for the next pass, so moving the mouse from the button into the
                        // pop-up keeps the pop-up open.
                        this.section[section].showPopUp = true;
                    }
                    else
                        this.section[section].showPopUp = false;

                    // Restore proper enable state if necessary for chooser mode
                    if( specialCaseEnabled )
                        GUI.enabled = false;
                }
            }

            // Allows you to mouse off the thumbnail and hover over the popup
            if( currentRunMode != SVClient.RunMode.Normal &&currentRunMode != SVClient.RunMode.Review )
                GUI.enabled = true;
            // History boxes are drawn after all pop-ups so they sit on top. Only a hovered item
            // that is active and visible, in a pop-up that was drawn this pass, gets one.
            for (int section = 0; section < (int)SectionEnum.Count; section++)
            {
                if( this.section[section].button.active )
                {
                    if( Calc.MouseInRect( this.section[section].itemsRect ) && this.section[section].showPopUp)
                    {
                        for (int item = 0; item < this.section[section].numItems; item++)
                        {
                            // OnMouseEnter
                            if( this.section[section].items[item].active && this.section[section].items[item].visible &&
                                (Calc.MouseInRect(this.section[section].items[item].rect) && this.section[section].items[item].historyCalculated == false) )
                            {
                                // Recalculate View Items
                                CalculateItemHistoryRects(section, item);

                                // Separators and the two exercises stored with an empty string
                                // show no history box.
                                if( this.section[section].stats[item].avgHRVAverage != string.Empty )
                                {
                                    GUI.DrawTexture(this.section[section].items[item].historyRect, itemsHistoryBackground);
                                    GUI.Label(this.section[section].items[item].hrvRect, this.section[section].items[item].hrvText, sectionItemsHistoryHRVStyle);
                                    GUI.Label(this.section[section].items[item].usageRect, this.section[section].items[item].usageText, sectionItemsHistoryUsageStyle);
                                }
                            }
                        }
                    }
                }
            }
        }


        // For our dropdowns, set event if needed, then enable it
        // If the main menu popup is visible and the mouse is still over it, do not allow these other buttons to receive the mouse event
        bool overOtherButtons = overSection < 0;
        // Dropdowns take input only when no pop-up is hovered. A chosen index is looked up in the
        // client's full feedback type list, stored on the user and sent to the server. The page
        // then reloads through Refresh, and SessionReview is cleared.
        if (feedbackButton != null && overSection < 0)
        {
            if (Event.current.type == EventType.KeyDown)
                Event.current.type = eventType;
            feedbackButton.AcceptsUserInput = true;
            int choice = feedbackButton.Render();
            // A choice is acted on only while connected.
            if (choice >= 0 && SVClient.instance != null && SVClient.instance.IsConnected())
            {
                FeedbackTypes.Feedback feedback = SVClient.instance.GetFeedbackTypes().Get(choice);
                string feedbackString = feedback.Type;
                ActiveUser.instance.FeedbackType = feedbackString;
                SVClient.instance.SVSetFeedbackType(feedbackString);
                feedbackButton.Title = feedback.UserFriendlyName;
                // The difficulty dropdown follows the new type and is shown only for HRV.
                if (difficultyLevelsButton != null)
                    difficultyLevelsButton.Visible = ActiveUser.instance.FeedbackType == "HRV";
                
                // Refresh drops feedbackButton and resets the load state, so statistics for the
                // new type are fetched. PassUpdate rebuilds the button once the page is ready
                // again.
                Refresh();
                SessionReview.Clear();
            }
            overOtherButtons = choice < 0 && !feedbackButton.DropdownListVisible;
        }

        if (difficultyLevelsButton != null && overSection < 0)
        {
            if (Event.current.type == EventType.KeyDown)
                Event.current.type = eventType;
            difficultyLevelsButton.AcceptsUserInput = true;
            // Render returns an index into the levels, which were added in enum order; the Count
            // value stands for no choice.
            ActiveUser.DifficultyLevel level = (ActiveUser.DifficultyLevel)difficultyLevelsButton.Render();
            // Choosing the level that is already current changes nothing.
            if (level != ActiveUser.DifficultyLevel.Count && level != ActiveUser.instance.CurrentDifficultyLevel)
            {
                ActiveUser.instance.CurrentDifficultyLevel = level;
                if (SVClient.instance != null && SVClient.instance.IsConnected())
                    SVClient.instance.SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);
                // The title shows the new level, and a relayout resizes the buttons for the new
                // text.
                difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
                guiNeedsLayout = true;
            }
            // overOtherButtons stays true only while neither dropdown made a choice this pass and
            // neither has its list open.
            if (overOtherButtons)
                overOtherButtons = level == ActiveUser.DifficultyLevel.Count && !difficultyLevelsButton.DropdownListVisible;
        }

        // This button always responds ...may need to override this hardcoding to allow mouse interaction to the popups
        if (overOtherButtons)
        {
            // Set up any feedback buttons (i.e. dropdowns) before showSuggestionButton or anything that might respond to a mouse event AND not let this other element receive those events
            if (Event.current.type == EventType.KeyDown)
                Event.current.type = eventType;
            // An Active state from this input-taking draw asks the server for a suggestion,
            // provided the client is connected.
            showSuggestionButton.AcceptsUserInput = true;
            SVGUIElement.State showSuggestionState = showSuggestionButton.OnGUI();
                    
            if( showSuggestionState == SVGUIElement.State.Active &&
                SVClient.instance != null && SVClient.instance.IsConnected() )
            {
                SVClient.instance.SVRequestSuggestion();
            }
        }

        // Stored for the run-mode change check on the next pass.
        oldRunMode = currentRunMode;
    }

    /// <summary>
    /// Acts on a pop-up click, where item is the number of non-separator slots before the clicked
    /// one. Workshops open graph training for 0 or a coach page for 1 to 18. Environments and
    /// mini-games may detour to SCL settings, and games switch displays.
    /// </summary>
    private void SectionButtonClicked( SectionEnum section, int item )
    {
        CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
        string settings = string.Empty;
        switch ( ( section ) )
        {
            // Techniques
            case SectionEnum.Techniques:
                // Case numbers follow the slot order written by UpdateSectionsItems, with the
                // separator skipped. Reordering either side changes which page opens.
                switch ( item )
                {
                    // Show Graph Training
                    case 0:
                        Debug.Log("Graph Training");
                        // Marks the navigation as coming from the main menu before the section
                        // opens.
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.GraphTraining);
                        break;
                    // Show 3-Step Breathing
                    case 1:
                        Debug.Log("Breathing");
                        // Coach entries store the target coach page on the user first, then open
                        // the shared Coach section.
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_3stepBreathing);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Muscle Relaxation
                    case 2:
                        Debug.Log("Muscle Relaxation");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_MuscleRelaxation);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Trying Too Hard
                    case 3:
                        Debug.Log("Trying Too Hard");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_TryingTooHard);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Optimize Breathing Speed
                    case 4:
                        Debug.Log("Optimize Breathing Speed");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_OptimizeBreath);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Paced Breathing
                    case 5:
                        Debug.Log("Paced Breathing");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_PacedBreathing);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Advanced Breathing
                    case 6:
                        Debug.Log("Advanced Breathing");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_AdvancedBreathing);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Progressive Muscle Relaxation
                    case 7:
                        Debug.Log("Progressive Muscle Relaxation");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_MuscleRelaxationBasic);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Letting Go
                    case 8:
                        Debug.Log("Letting Go");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_LettingGo);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Body Scan
                    case 9:
                        Debug.Log("Body Scan");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_BodyScan);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Mindfulness of Breath
                    case 10:
                        Debug.Log("Mindfulness of Breath");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_MindfulnessOfBreath);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Mindfulness of Thoughts
                    case 11:
                        Debug.Log("Mindfulness of Thoughts");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_MindfulnessOfThoughts);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // 5-Minute Daily Break
                    case 12:
                        Debug.Log("5-Minute Daily Break");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_5minuteDailyBreak);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Safe Place
                    case 13:
                        Debug.Log("Safe Place");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_SafePlace);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // ZoomOut
                    case 14:
                        Debug.Log("Zoom Out");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_ZoomOut);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Finding Gratitude
                    case 15:
                        Debug.Log("Finding Gratitude");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_FindingGratitude);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Mental Imagery
                    case 16:
                        Debug.Log("Mental Imagery");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_MentalImagery);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Remedial Clinic
                    case 17:
                        Debug.Log("Remedial Clinic");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_RemedialClinic);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                    // Slow Breathing
                    case 18:
                        Debug.Log("Slow Breathing");
                        ActiveUser.instance.SetCoachPage((int)Nav.Page.Coach_SlowDownYourBreathing);
                        ActiveUser.instance.SetDirectedFromMMenu(true);
                        Nav.instance.OpenSection(Nav.Section.Coach);
                        break;
                }
                break;
            case SectionEnum.Alive:
                // For the SCL feedback type, the display switches only once the AdvancedGraphing
                // display is confirmed running. Otherwise the target category name and index are
                // stored on the user and the SCL settings section opens instead. The break inside
                // the if leaves the switch.
                SVClient.RequestResult<bool> advancedGraphingResult;
                SessionCategories.Category environments = categories.GetEnvironments();
                advancedGraphingResult = SVClient.instance.IsDisplayRunning("AdvancedGraphing");
                if (ActiveUser.instance.FeedbackType == "SCL")
                {
                    if (!advancedGraphingResult.IsComplete || !advancedGraphingResult)
                    {
                        // Launch the AdvancedGraphing
                        ActiveUser.instance.NextGameCategory = environments.Name;
                        ActiveUser.instance.NextGameCategoryItemIndex = item;
                        Nav.instance.OpenSection(Nav.Section.SCLSettings);
                        break;
                    }
                }

                settings = environments.GetItem(item).SettingsFileName;
                Debug.Log(environments.GetItem(item).UserFriendlyName);
                SVClient.instance.SVSwitchDisplay(environments.GetItem(item).Display, settings);
                break;
            case SectionEnum.Games:
                SessionCategories.Category games = categories.GetGames();
                // Indices below the game count are games. The rest, after subtracting that count,
                // are mini-games, because the separator slot between them is not counted.
                if( item < games.GetItemCount() )
                {
                    settings = games.GetItem(item).SettingsFileName;
                    Debug.Log(games.GetItem(item).UserFriendlyName);
                    string display = games.GetItem(item).Display;
                    string itemName = games.GetItem(item).Name;
                    // Two game items share one display and differ only in the AutoPilot property,
                    // which is set to 0 or 1 before switching.
                    if (itemName == "DualDriveManual") {
                        SVClient.instance.SVSetDisplayProperty(display, "AutoPilot", "0");
                    } else if (itemName == "DualDriveAuto") {
                        SVClient.instance.SVSetDisplayProperty(display, "AutoPilot", "1");
                    }
                    SVClient.instance.SVSwitchDisplay(display, settings);
                }
                else
                {
                    item = item - games.GetItemCount(); // Mini-Games Index
                    SessionCategories.Category miniGames = categories.GetMiniGames();
                    advancedGraphingResult = SVClient.instance.IsDisplayRunning("AdvancedGraphing");
                    if (ActiveUser.instance.FeedbackType == "SCL") {
                        if (!advancedGraphingResult.IsComplete || !advancedGraphingResult)
                        {
                            // Launch the AdvancedGraphing
                            ActiveUser.instance.NextGameCategory = miniGames.Name;
                            ActiveUser.instance.NextGameCategoryItemIndex = item;
                            Nav.instance.OpenSection(Nav.Section.SCLSettings);
                            break;
                        }
                    }

                    settings = miniGames.GetItem(item).SettingsFileName;
                    Debug.Log(miniGames.GetItem(item).UserFriendlyName);
                    SVClient.instance.SVSwitchDisplay(miniGames.GetItem(item).Display, settings);
                }
                break;
        }
    }

    /// <summary>
    /// Formats a seconds value as whole seconds, minutes or hours, using the singular form for 1.
    /// Examples: 1 gives "1 second", 45 gives "45 seconds", 3599 gives 59.98 rounded, so "60
    /// minutes", and 7200 gives "2 hours". A negative value matches no branch and yields the empty
    /// string.
    /// </summary>
    private string GetRoundedTime( string _time )
    {
        string seconds = string.Empty;
        float f = System.Convert.ToSingle(_time);

        // The seconds branch tests the raw value for the lower bound and the rounded value for the
        // upper bound, so 59.4 stays as "59 seconds" while 59.6 rounds to 60 and becomes "1
        // minute".
        if( f >= 0 && Mathf.RoundToInt(f) < 60 )
        {
			int i = Mathf.RoundToInt(f);
			if (i == 1) 
			{
				seconds = string.Format("{0} second", i);
			} 
			else 
			{
				seconds = string.Format ("{0} seconds", i);
			}
        }
        else if( Mathf.RoundToInt(f) >= 60 && Mathf.RoundToInt(f) < 3600 )
        {
			// Minutes round the quotient: 170 seconds is 2.83, which gives "3 minutes".
			int i = Mathf.RoundToInt(f / 60);
			if (i == 1) 
			{
				seconds = string.Format("{0} minute", i);
			} 
			else 
			{
				seconds = string.Format("{0} minutes", i);
			}
        }
		else if( Mathf.RoundToInt(f) >= 3600 )
		{
			// Hours round the quotient too: 5000 seconds is 1.39, which gives "1 hour".
			int i = Mathf.RoundToInt (f / 3600);
			if (i == 1) 
			{
				seconds = string.Format ("{0} hour", i);
			} 
			else 
			{
				seconds = string.Format ("{0} hours", i);
			}
		}

        return seconds;
    }

    /// <summary>
    /// Parses a fraction and shows it as a rounded whole percentage: "0.734" becomes 73.4, which
    /// gives "73%". A non-numeric string makes Convert.ToSingle throw.
    /// </summary>
    private string GetPercent( string _data )
    {
        float data = System.Convert.ToSingle(_data);
        return string.Format( "{0}%", Mathf.RoundToInt( data*100f ) );
    }

    /// <summary>
    /// Restarts loading. It clears the feedback options and drops the feedback dropdown so both are
    /// rebuilt, then re-enters InitializingReview or Loading and sends the matching request. Ready
    /// reports false until PassUpdate reaches Main again.
    /// </summary>
    public override void Refresh()
    {
        SVClient.RunMode currentRunMode = SVClient.RunMode.Normal;
        bool simulation = false;
        if( SVClient.instance != null && SVClient.instance.IsConnected() )
        {
            currentRunMode = SVClient.instance.GetRunMode();
            simulation = SVClient.instance.IsSimulation;
        }

        feedbackTypeOptions.Clear();
        feedbackButton = null;

        if (currentRunMode == SVClient.RunMode.Review || simulation)
        {
            // In review mode, we don't want to request session type statistics because they will be calculated when the feedback can be set
            currentSection = PageSection.InitializingReview;
            RequestStatisticsForReviewFromServer();
        }
        else
        {
            currentSection = PageSection.Loading;
            PopulateFeedbackTypeOptions();
            // needsRefresh records whether the request was sent, which happens only while
            // connected.
            needsRefresh = RequestStatisticsFromServer();
        }
    }

    /// <summary>
    /// Asks for total duration and average HRV for every key the menu reads: the overall
    /// Techniques, Alive and Games types, each active graph training, each listed workshop, each
    /// active environment and mini-game, and three fixed game subtypes. SVClient collects the
    /// results, and PassUpdate polls AllStatisticResponsesReturned and reads them with
    /// GetSessionTypeStatistic. Returns true when the requests went out.
    /// </summary>
    protected bool RequestStatisticsFromServer()
    {
        bool result = false;

        // Stored in fields because UpdateSectionsItems uses these same objects as lookup keys.
        avgHRVAverage = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVAverage,  SessionTypeSummary.Combination.Average);
        totalDuration = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.Duration,     SessionTypeSummary.Combination.Total);

        ArrayList reqStatistics = new ArrayList();
        reqStatistics.Add(totalDuration);
        reqStatistics.Add(avgHRVAverage);
        // Earlier results are cleared before the new batch is requested.
        SVClient.instance.ClearSessionTypeStatistic();

        // Nothing is sent while disconnected, and the method then returns false.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            // Every request is filtered by the user's current feedback type.
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, string.Empty, ActiveUser.instance.FeedbackType, reqStatistics);

            CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
            SessionCategories.Category graphTrainingCategory    = categories.GetGraphTrainings();
            SessionCategories.Category workshopsCategory        = categories.GetWorkshops();
            SessionCategories.Category environmentsCategory     = categories.GetEnvironments();
            SessionCategories.Category miniGamesCategory        = categories.GetMiniGames();

            // Sub-item Techniques - Graph Training
            for (int i = 0; i < graphTrainingCategory.GetItemCount(); ++i)
            {
                SessionCategories.Category.Item item = graphTrainingCategory.GetItem(i);
                if (item.IsActive)
                {
                    SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, item.SessionSubType
                                                                   , ActiveUser.instance.FeedbackType, reqStatistics);
                }
            }
            // Sub-item Techniques - Workshops
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("TryingTooHard").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            // Each workshop is requested by its category key. UpdateSectionsItems reads the
            // results back under subtype strings.
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("Breathing").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("MuscleRelaxation").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("AdvancedBreathing").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("ProgressiveMuscleRelaxation").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("LettingGo").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("BodyScan").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("MindfulnessOfBreath").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("MindfulnessOfThoughts").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("MindfulnessDaily").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("SafePlace").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("ZoomOut").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("FindingGratitude").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("MentalImagery").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("RemedialClinic").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("SlowBreathing").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Techniques, workshopsCategory.GetItem("PacedBreathing").SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);

            // Sub-item Environments
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Alive, string.Empty, ActiveUser.instance.FeedbackType, reqStatistics);
            // The overall type is requested once, then each active environment's subtype.
            for( int i = 0; i < environmentsCategory.GetItemCount(); ++i )
            {
                SessionCategories.Category.Item item = environmentsCategory.GetItem(i);
                if (item.IsActive)
                {
                    SVClient.instance.SVRequestSessionTypeStatistic( SVClient.SessionType.Alive, item.SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
                }
            }

            // Sub-item Games
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Games, string.Empty, ActiveUser.instance.FeedbackType, reqStatistics);
            // Three fixed game subtypes are requested by name after the overall Games type.
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Games, "Dual Drive Autopilot", ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Games, "Dual Drive Manual", ActiveUser.instance.FeedbackType, reqStatistics);
            SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Games, "Half Life 2", ActiveUser.instance.FeedbackType, reqStatistics);

            // Sub-item Mini-Games
            for( int i = 0; i < miniGamesCategory.GetItemCount(); ++i )
            {
                SessionCategories.Category.Item item = miniGamesCategory.GetItem(i);
                if (item.IsActive)
                {
                    // Mini-games are requested under SessionType.Alive, each with its own subtype.
                    SVClient.instance.SVRequestSessionTypeStatistic(SVClient.SessionType.Alive, item.SessionSubType, ActiveUser.instance.FeedbackType, reqStatistics);
                }
            }

            result = true;
        }

        return result;
    }

    /// <summary>
    /// Fills item text, active and visible flags, and per-item stats for the three columns from
    /// sessionTypeSummary, writing slots in display order. Every slot write is guarded by numItems,
    /// so a category longer than its column stops filling at the last slot.
    /// </summary>
    protected void UpdateSectionsItems()
    {
        CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
        SessionCategories.Category graphTrainingCategory = categories.GetGraphTrainings();
        SessionCategories.Category games = categories.GetGames();
        // i is shared: it is a loop index here, and the next free slot for the environments and
        // games columns.
        int i = 0;
        {
            // Techniques - workshops/exercises
            int currentSectionIndex = 0;

            // Get the session type data first,
            // we will use it for the main session categories and any track-based session categories that may be active
            float totalCoherenceX_Duration = 0f;
            float totalDurationSum = 0f;
            int sessionCount = 0;
            // The graph training entry shows one aggregate over its active trainings, using the
            // same weighted mean as CreateSections.
            for (i = 0; i < graphTrainingCategory.GetItemCount(); ++i)
            {
                SessionCategories.Category.Item item = graphTrainingCategory.GetItem(i);
                if (item.IsActive)
                {
                    string type = item.SessionType;
                    string subtype = item.SessionSubType;

                    float itemTotalDuration_f = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue(type, subtype, totalDuration));
                    float itemAverageCoherenceX_f = System.Convert.ToSingle(sessionTypeSummary.GetStatisticValue(type, subtype, avgHRVAverage));
                    int itemCount = sessionTypeSummary.GetSessionCount(type, subtype);
                    if (sessionCount + itemCount > 0)
                    {
                        totalCoherenceX_Duration = ((((totalCoherenceX_Duration * sessionCount)) + (itemAverageCoherenceX_f * itemCount)) / (sessionCount + itemCount));
                    }
                    totalDurationSum += itemTotalDuration_f;
                    sessionCount += itemCount;
                }
            }
            // currentSectionIndex is pre-incremented before each later slot, giving slots 0 to 19
            // for the 20-slot column.
            if (currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = graphTrainingCategory.UserFriendlyName;
                // Aggregates become display strings here; for example, 0.65 becomes "65%".
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(totalCoherenceX_Duration.ToString());
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(totalDurationSum.ToString());
                section[0].stats[currentSectionIndex].sessionCount = sessionCount;
            }

            // Add Break
            if (++currentSectionIndex < section[0].numItems)
            {
                // The separator slot is active and visible so it takes height and draws. Its empty
                // smoothness string keeps the history box off.
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = string.Empty;
                section[0].stats[currentSectionIndex].avgHRVAverage = string.Empty;
                section[0].items[currentSectionIndex].isSeparator = true;
            }

            // ExerciseItem 0
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Ways To Breathe";
                // Each exercise's stats are looked up under the Techniques type and a subtype
                // string.
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Breathing", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Breathing", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Breathing");
            }

            // ExerciseItem 1
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Relax Your Muscles";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Muscle Relaxation", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Muscle Relaxation", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Muscle Relaxation");
            }

            // ExerciseItem 2
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Trying Too Hard?";
                // No statistics are stored for this exercise, and the empty string suppresses its
                // history box.
                section[0].stats[currentSectionIndex].avgHRVAverage = string.Empty;
            }

            // ExerciseItem 3
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Optimize Breath Pacer";
                section[0].stats[currentSectionIndex].avgHRVAverage = string.Empty;
            }

            // ExerciseItem 4
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Paced Breathing";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Paced Breathing", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Paced Breathing", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Paced Breathing");
            }

            // ExerciseItem 5
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Advanced Breathing";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Advanced Breathing", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Advanced Breathing", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Advanced Breathing");
            }

            // ExerciseItem 6
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Progressive Muscle Rel.";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Progressive Muscle Relaxation", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Progressive Muscle Relaxation", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Progressive Muscle Relaxation");
            }

            // ExerciseItem 7
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Letting Go";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Letting Go", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Letting Go", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Letting Go");
            }

            // ExerciseItem 8
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Body Scan";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Body Scan", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Body Scan", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Body Scan");
            }

            // ExerciseItem 9
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Mindfulness of Breath";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Mindfulness of Breath", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Mindfulness of Breath", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Mindfulness of Breath");
            }

            // ExerciseItem 10
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Mindfulness of Thoughts";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Mindfulness of Thoughts", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Mindfulness of Thoughts", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Mindfulness of Thoughts");
            }

            // ExerciseItem 11
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "5-Minute Daily Break";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "5-Minute Daily Break", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "5-Minute Daily Break", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "5-Minute Daily Break");
            }

            // ExerciseItem 12
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Safe Place";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Safe Place", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Safe Place", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Safe Place");
            }

            // ExerciseItem 13
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Zoom Out";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Zoom Out", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Zoom Out", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Zoom Out");
            }

            // ExerciseItem 14
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Finding Gratitude";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Finding Gratitude", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Finding Gratitude", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Finding Gratitude");
            }

            // ExerciseItem 15
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Mental Imagery";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Mental Imagery", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Mental Imagery", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Mental Imagery");
            }

            // ExerciseItem 16
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Remedial Clinic";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Remedial Clinic", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Remedial Clinic", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Remedial Clinic");
            }

            // ExerciseItem 17
            if (++currentSectionIndex < section[0].numItems)
            {
                section[0].items[currentSectionIndex].active = true;
                section[0].items[currentSectionIndex].visible = true;
                section[0].items[currentSectionIndex].text = "Trouble Breathing Slowly?";
                section[0].stats[currentSectionIndex].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue("Techniques", "Slow Breathing", avgHRVAverage));
                section[0].stats[currentSectionIndex].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue("Techniques", "Slow Breathing", totalDuration));
                section[0].stats[currentSectionIndex].sessionCount = sessionTypeSummary.GetSessionCount("Techniques", "Slow Breathing");
            }
        }

        {
            // Alive Environments
            i = 0;
            // Environment slots follow GetAnyItem order, separators included. Inactive items are
            // hidden but still take a slot, which keeps the click index aligned with the category.
            SessionCategories.Category environmentsCategory = categories.GetEnvironments();
            for( int j = 0; j < environmentsCategory.GetTotalItemCount(); j++ )
            {
                // Filling stops once the column's slots run out.
                if( i < section[1].numItems )
                {
                    SessionCategories.Category.Item item = environmentsCategory.GetAnyItem(j);
                    // Non-separator entries copy their activity into both active and visible.
                    // Separator entries become separator slots.
                    if (!item.IsSeparator)
                    {
                        string type = item.SessionType;
                        string subtype = item.SessionSubType;
                        section[1].items[i].active = item.IsActive;
                        section[1].items[i].visible = item.IsActive;
                        if (item.IsActive)
                        {
                            section[1].items[i].text = item.UserFriendlyName;
                            section[1].stats[i].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue(type, subtype, avgHRVAverage));
                            section[1].stats[i].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue(type, subtype, totalDuration));
                        }
                        section[1].stats[i].sessionCount = sessionTypeSummary.GetSessionCount(type, subtype);
                    }
                    else
                    {
                        section[1].items[i].active = true;
                        section[1].items[i].visible = true;
                        section[1].items[i].text = string.Empty;
                        section[1].stats[i].avgHRVAverage = string.Empty;
                        section[1].items[i].isSeparator = true;
                    }
                    i++;
                }
            }
        }
        // Games
        i = 0;
        // Games fill from slot 0, and both counters advance together. Inactive games are hidden
        // but keep their slot.
        for (int j = 0; j < games.GetItemCount() && i < section[2].numItems; i++, j++)
        {
            SessionCategories.Category.Item item = games.GetItem(j);
            section[2].items[i].active = item.IsActive;
            section[2].items[i].visible = item.IsActive;
            if (item.IsActive)
            {
                section[2].items[i].text = item.UserFriendlyName;
                section[2].stats[i].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, avgHRVAverage));
                section[2].stats[i].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, totalDuration));
                section[2].stats[i].sessionCount = sessionTypeSummary.GetSessionCount(item.SessionType, item.SessionSubType);
            }
        }
        // Add Break
        if (i < section[2].numItems)
        {
            // The separator lands right after the games, at the slot equal to the game count.
            section[2].items[i].active = true;
            section[2].items[i].visible = true;
            section[2].items[i].text = string.Empty;
            section[2].stats[i].avgHRVAverage = string.Empty;
            section[2].items[i].isSeparator = true;
            i++;
        }
        SessionCategories.Category miniGamesCategory = categories.GetMiniGames();
        // Mini-games fill the remaining slots after the separator, in category order.
        for (int j = 0; j < miniGamesCategory.GetItemCount(); j++)
        {
            // Mini-Games
            if( i < section[2].numItems )
            {
                SessionCategories.Category.Item item = miniGamesCategory.GetItem(j);
                section[2].items[i].active = item.IsActive;
                section[2].items[i].visible = item.IsActive;
                if (item.IsActive)
                {
                    section[2].items[i].text = item.UserFriendlyName;
                    section[2].stats[i].avgHRVAverage = GetPercent(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, avgHRVAverage));
                    section[2].stats[i].totalDuration = GetRoundedTime(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, totalDuration));
                    section[2].stats[i].sessionCount = sessionTypeSummary.GetSessionCount(item.SessionType, item.SessionSubType);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Advances the load state by polling SVClient. Once in Main, it keeps the dropdowns and the
    /// suggestion button in step with the user and the run mode.
    /// </summary>
    public override void PassUpdate()
    {
        if( currentSection == PageSection.InitializingReview ) // Reviewing a past session, need this data and then to show the "Loading..." screen momentarily before populating the MainMenu with it, because the feedback (for question defaults) can change
        {
            // When the review summaries are in, they are kept in sessionTypeSummary for
            // PopulateFeedbackTypeOptions to read. Only then is the full request sent, which
            // clears the client's statistics, so the order matters.
            if( SVClient.instance.AllStatisticResponsesReturned() )
            {
                sessionTypeSummary = SVClient.instance.GetSessionTypeStatistic();
                currentSection = PageSection.Loading;
                PopulateFeedbackTypeOptions();
                RequestStatisticsFromServer();
            }
        }
        else if( currentSection == PageSection.Loading )
        {
            if( SVClient.instance.AllStatisticResponsesReturned() )
            {
                // CreateSections must run before UpdateSectionsItems, which writes into its
                // arrays. guiNeedsLayout then lets LayoutPage place the new items.
                currentSection = PageSection.Main;
                sessionTypeSummary = SVClient.instance.GetSessionTypeStatistic();
                CreateSections();
                UpdateSectionsItems();
                guiNeedsLayout = true;
            }
        }
        else
        {
            // Retried on every update because the dropdown needs a connection and more than one
            // option, and Refresh drops it.
            CreateFeedbackButton();
            // Picks up difficulty level changes made outside this page and retitles the button.
            if (difficultyLevelsButton != null && lastDifficultyLevel != ActiveUser.instance.CurrentDifficultyLevel)
            {
                difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
                lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
                guiNeedsLayout = true;
            }
            SVClient.RunMode currentRunMode = SVClient.RunMode.Normal;
            if( SVClient.instance != null && SVClient.instance.IsConnected() )
            {
                currentRunMode = SVClient.instance.GetRunMode();
            }
            // The suggestion button shows outside Review mode and only while the welcome window is
            // closed.
            if (showSuggestionButton.Visible != (currentRunMode != SVClient.RunMode.Review && !welcomeWnd.IsShown()))
            {
                showSuggestionButton.Visible = currentRunMode != SVClient.RunMode.Review && !welcomeWnd.IsShown();
            }
        }
    }

    /// <summary>
    /// Forwards a change in the page's enabled state to the welcome and suggestion windows as their
    /// status-alert flag.
    /// </summary>
    public override bool Enabled
    {
        set
        {
            bool oldEnabled = base.Enabled;
            base.Enabled = value;
            if (base.Enabled != oldEnabled)
            {
                // The windows are updated only when the value actually changed; setting the same
                // value again does nothing.
                welcomeWnd.IsStatusAlert = Enabled;
                dialogSuggestion.IsStatusAlert = Enabled;
            }
        }
        get
        {
            return base.Enabled;
        }
    }

    /// <summary>
    /// Ready once the statistics are loaded and the sections are built.
    /// </summary>
    public override bool Ready
    {
        get
        {
            return currentSection == PageSection.Main;
        }
    }

    /// <summary>
    /// Destroys the separator texture made in InitPage. Setting the field to null makes the pop-up
    /// drawing skip separator lines.
    /// </summary>
    public override void CleanupPage()
    {
        // Destroy all dynamically-created resources allocated in this page
        if (separatorTexture != null)
        {
            Destroy(separatorTexture);
            separatorTexture = null;
        }
    }

    /// <summary>
    /// Fills feedbackTypeOptions once per reload. In Normal mode it lists every feedback type in
    /// client order, so dropdown indices equal the client's type indices. In review or simulation
    /// mode it lists only types with recorded sessions, and if the user's current type is not among
    /// them it switches to the default type when present, or else to the first option.
    /// </summary>
    private void PopulateFeedbackTypeOptions()
    {
        // Skipped when options already exist or when disconnected.
        if (feedbackTypeOptions.Count == 0 && SVClient.instance != null && SVClient.instance.IsConnected())
        {
            FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();
            int feedbackCount = feedbackTypes.GetCount();
            if (SVClient.instance.GetRunMode() == SVClient.RunMode.Review || SVClient.instance.IsSimulation)
            {
                // Populate the options from the feedback types found in the returned session type statistics
                if (SVClient.instance.AllStatisticResponsesReturned())
                {
                    // Used only if all summary responses have returned. Otherwise the list stays
                    // empty and a later call fills it.
                    bool resetLab = true;
                    bool haveDefaultFeedback = false;
                    // Each summary entry with sessions and a non-empty feedback type adds that
                    // type.
                    for (int i = 0; i < sessionTypeSummary.Count(); ++i)
                    {
                        if (sessionTypeSummary.GetSessionCount(i) > 0)
                        {
                            string feedbackType = sessionTypeSummary.GetSessionFeedbackType(i);
                            if (feedbackType != string.Empty)
                            {
                                feedbackTypeOptions.Add(feedbackType);
                                // Long-life page object, ensure current lab corresponds to the available data
                                if (ActiveUser.instance.FeedbackType == feedbackType)
                                {
                                    // resetLab stays true unless the user's current type has data.
                                    resetLab = false;
                                }
                                if (feedbackType == feedbackTypes.DefaultFeedbackType)
                                {
                                    haveDefaultFeedback = true;
                                }
                            }
                        }
                    }

                    // When the current type has no data it is replaced and sent to the server.
                    // With no options at all, nothing changes.
                    if (resetLab)
                    {
                        // Restore the default feedback type, otherwise the first available one
                        if (haveDefaultFeedback)
                        {
                            ActiveUser.instance.FeedbackType = feedbackTypes.DefaultFeedbackType;
                            SVClient.instance.SVSetFeedbackType(feedbackTypes.DefaultFeedbackType);
                            // The difficulty dropdown follows the new type and is visible only for
                            // HRV.
                            if (difficultyLevelsButton != null)
                                difficultyLevelsButton.Visible = ActiveUser.instance.FeedbackType == "HRV";
                        }
                        else if (feedbackTypeOptions.Count > 0)
                        {                            
                            ActiveUser.instance.FeedbackType = feedbackTypeOptions[0];
                            SVClient.instance.SVSetFeedbackType(feedbackTypeOptions[0]);
                            if (difficultyLevelsButton != null)
                                difficultyLevelsButton.Visible = ActiveUser.instance.FeedbackType == "HRV";
                        }
                    }
                }
            }
            else // Normal mode
            {
                // Normal mode offers every feedback type the client knows, in its order.
                for (int i = 0; i < feedbackCount; ++i)
                {
                    feedbackTypeOptions.Add(feedbackTypes.Get(i).Type);
                }
            }
        }
    }

    /// <summary>
    /// Clears cached statistics and, when connected, asks for a total-duration summary once per
    /// feedback type. PassUpdate reads these summaries to learn which types have data. Returns true
    /// when the requests were sent.
    /// </summary>
    protected bool RequestStatisticsForReviewFromServer()
    {
        bool result = false;
        if (SVClient.instance != null)
        {
            // Cached statistics are cleared even when disconnected.
            SVClient.instance.ClearSessionTypeStatistic();

            if (SVClient.instance.IsConnected())
            {
                totalDuration = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.Duration, SessionTypeSummary.Combination.Total);

                ArrayList reqStatistics = new ArrayList();
                reqStatistics.Add(totalDuration);
                FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();
                int feedbackCount = feedbackTypes.GetCount();
                for (int i = 0; i < feedbackCount; ++i)
                {
                    // Empty category arguments request the summary across all categories for this
                    // feedback type.
                    SVClient.instance.SVRequestSummaryStatisticByCategory(string.Empty, string.Empty, feedbackTypes.Get(i).Type, reqStatistics);
                }

                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the difficulty dropdown once, when connected and the level enum is not empty. The
    /// button is visible only for the HRV feedback type.
    /// </summary>
    private void CreateDifficultyLevelsButton()
    {
        if ((int)ActiveUser.DifficultyLevel.Count > 0 && difficultyLevelsButton == null && SVClient.instance != null && SVClient.instance.IsConnected())
        {
            difficultyLevelsButton = new DropdownListButton();
            difficultyLevelsButton.Title      = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
            difficultyLevelsButton.Background = PushButton.BackgroundType.Black;
            difficultyLevelsButton.Icon       = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
            difficultyLevelsButton.IconHover  = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");

            // Levels are added in enum order from 0 to Count − 1, so the index Render returns
            // casts straight back to the level.
            for (int i = 0; i < (int)ActiveUser.DifficultyLevel.Count; ++i)
            {
                difficultyLevelsButton.AddItem(ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)i));
            }
            // Records the level the title was built from, for PassUpdate's change check.
            lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
            difficultyLevelsButton.Visible = ActiveUser.instance.FeedbackType == "HRV";
        }
    }
}
