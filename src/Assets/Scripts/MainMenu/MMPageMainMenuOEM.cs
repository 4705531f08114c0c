/*
 * Runs the main menu dashboard page. It asks the server for per-session-type statistics and stays
 * in a loading state until the answers arrive. Then it shows one column per active section, each
 * with a thumbnail, HRV and usage rows, and a hover list of items with a history popout. InitPage
 * loads textures and styles, and Refresh sends new requests. PassUpdate leaves Loading by building
 * the sections and sizing the items background. LayoutPage turns mainContentRect into rectangles
 * using those sizes, and PassOnGUIPage draws everything and handles input, server dialogs and
 * chooser modes in one pass per GUI event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////////////////////
//	MMPageMainMenuOEM
//	Date: 11-2-13
//	Discription: Main Menu OEM Page Class
/////////////////////////////////////////////////////////////////////////////////////////////////
public partial class MMPageMainMenuOEM : MMPageBase
{
	/// <summary>
	/// Loading lasts from page start (it is the enum default) or Refresh until PassUpdate sees
	/// every statistic response; only then is the section array built and Ready reports true.
	/// </summary>
	private enum PageSection { Loading, Main };
	/// <summary>
	/// Columns in order from left to right; Count is not a column but bounds every loop over the
	/// section array.
	/// </summary>
	public enum SectionEnum { KnowHow, Techniques, Games, Count };
	
	// Section Parameters
	private struct Section
	{
		/// <summary>
		/// Per-column state; the Rect fields are recomputed by every LayoutPage from
		/// mainContentRect, and button is the label under the thumbnail that opens the items list.
		/// </summary>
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
		/// <summary>
		/// Set by LayoutPage when the items list would run below the screen and was pushed up; the
		/// top cap texture is then skipped, and the button is drawn as a box while the list is
		/// open.
		/// </summary>
		public bool itemsRectAdjusted;
		public Rect historyButtonRect;
		public Texture thumb;
		/// <summary>
		/// LayoutPage and the render loops walk only the first numItems entries, while
		/// AdjustItemsSize measures every entry of items.
		/// </summary>
		public int numItems;
		public SectionItem[] items;
		/// <summary>
		/// Indexed in parallel with items: stats[j] belongs to items[j] and feeds its history
		/// popout text.
		/// </summary>
		public SectionStat[] stats;
		/// <summary>
		/// Carries over between GUI passes: while it is true, keeping the mouse inside itemsRect
		/// keeps the list open after the pointer leaves the button.
		/// </summary>
		public bool showPopUp;
		public int numVisibleItems;
	}
	
	// Section Item
	struct SectionItem
	{
		public string text;
		/// <summary>
		/// Inactive items use the grey style with no hover background, ignore clicks and get no
		/// history popout.
		/// </summary>
		public bool active;
		public bool visible;
		//Item rect position and size are calculated from the text
		//if 'visible' is set to false these values will always be 0
		public Rect rect;
		//Item history rects are calculated on demand
		//history can be shown on demand
		//if 'historyCalculated' is set true this means 'historyRect', 'hrvRect' and 'usageRect' are calculated
		public bool historyCalculated;
		public Rect historyRect;
		public string hrvText;
		public string usageText;
		public Rect hrvRect;
		public Rect usageRect;
		/// <summary>
		/// Complete items use the lighter complete style and are passed over by the
		/// first-unfinished highlight in Know How and Techniques.
		/// </summary>
		public bool complete;
	}
	
	/// <summary>
	/// Statistics kept as strings: an empty avgHRVAverage suppresses the history popout, and a
	/// totalDuration of "-1" drops the duration from the usage text.
	/// </summary>
	struct SectionStat
	{
		public string avgHRVAverage;
		public string totalDuration;
		public int sessionCount;
	}
	
	//constants
	static readonly float encouragementLabelPercentX = 0.8f;
	/// <summary>
	/// Fraction of the encouragement panel width used as its padding on every side and as the gap
	/// around the suggestion button.
	/// </summary>
	static readonly float encouragementLabelInnerBorderWidth = 0.03f;
	static readonly float itemsBackgroundThumbHeight = 13.0f;
	static readonly string loadingMessage = "loading, please wait...";

	// Section relative Percent
	// Thumbs Width as Percent from Page Width
	protected const int itemsHistoryWidth = 178;
	private const float timeToCompleteItem = 120.0f;
	/// <summary>
	/// Layout fractions of mainContentRect: X values scale with its width, Y values with its
	/// height. For example, a 1000 pixel wide area gives 315 pixel thumbnails with 8.4 pixel gaps.
	/// </summary>
	float sectionThumbPercentX = 0.315f;
	float sectionLabelPercentY = 0.075f;
	float sectionHRVPercentY = 0.049f;
	float sectionUsagePercentY = 0.047f;
	float sectionHistoryPercentX = 0.833f;
	float sectionTopPercentY = 0.057f;
	float sectionMarginPercentX = 0.0084f;
	Rect sectionHistoryRect = new Rect(0, 0, 0, 0);
	Rect itemHistoryRect = new Rect(0, 0, 0, 0);
	/// <summary>
	/// Base pixel paddings and spacings; the X paddings are multiplied by itemsBackgroundScale when
	/// applied to styles, while the Y spacings are used unscaled.
	/// </summary>
	int itemsPaddingX = 9;
	float itemsSpacingY = 7;
	int itemsHistoryPaddingX = 25;
	float itemsHistorySpacingY = 5;
	
	/// <summary>
	/// Replaced by the statistics collected by the client when PassUpdate leaves Loading.
	/// </summary>
	SessionTypeSummary sessionTypeSummary = new SessionTypeSummary();
	private Section[] section;
	private PageSection currentSection;
	Texture sectionHRV;
	Texture sectionUsage;
	Texture sectionHistory;
	public Texture historyButton;
	Texture itemsBackground;
	Texture itemsBackgroundTop;
	Texture itemsHistoryBackground;
	Texture itemsOver;
	Vector2 itemsBackgroundSize;
	Vector2 itemsBackgroundTopSize;
	float itemsBackgroundScale;
	float itemsBackgroundOffsetY;
	float itemBGHeight;
	Vector2 itemsHistoryBackgroundSize;
	float itemsHistoryBackgroundScale;
	float itemsHistoryBackgroundOffsetY;
	float itemsHistoryBackgroundOffsetX;
	GUIStyle sectionHRVStyle = new GUIStyle();
	GUIStyle sectionUsageStyle = new GUIStyle();
	GUIStyle sectionItemsStyle = new GUIStyle();
	GUIStyle sectionItemsHistoryHRVStyle = new GUIStyle();
	GUIStyle sectionItemsHistoryUsageStyle = new GUIStyle();
	GUIStyle sectionInactiveItemsStyle = new GUIStyle();
	GUIStyle sectionCompleteItemsStyle = new GUIStyle();
	GUIStyle sectionFirstNotCompleteItemStyle = new GUIStyle();

	// suggestion
	DialogWindow welcomeWnd = new DialogWindow();
	/// <summary>
	/// Shared by the user progress notification and coach suggestions; the flags below decide which
	/// of them currently owns it.
	/// </summary>
	DialogWindow dialogSuggestion = new DialogWindow();
	PromptDialog promptDialog = new PromptDialog();
	/// <summary>
	/// userPromptReceived and suggestionReceived exclude each other: each is only raised while the
	/// other is false, and each is cleared when its dialog is answered.
	/// </summary>
	bool userPromptReceived = false;
	bool suggestionReceived = false; 
	GUIStyle encouragementStyle = new GUIStyle();
	Rect encouragementLabelRect = new Rect(0, 0, 0, 0);
	string encouragementText;
	Texture2D blueBackGround; 

	// user progress
	bool userProgressNotificationReceived = false;

	// biofeedback games/graph trainings chooser
	GUIStyle chooserModeTextStyle = new GUIStyle();
	Rect chooserModeTextRect = new Rect(0, 0, 0, 0);
	Rect loadingMessageRect = new Rect(0, 0, 0, 0);
	string chooserModeText;
	/// <summary>
	/// Run mode of the previous GUI pass, so the Games item deactivation in chooser mode runs only
	/// on the first pass of a new mode.
	/// </summary>
	SVClient.RunMode oldRunMode;

	SessionTypeSummary.ReqStatistic avgHRVAverage;
	SessionTypeSummary.ReqStatistic totalDuration;
	/// <summary>
	/// Set by Refresh to whether the statistics requests could be sent.
	/// </summary>
	protected bool needsRefresh = false;

	private PushButton showSuggestionButton = new PushButton();
	private bool showWelcomeWindow = true;
	/// <summary>
	/// Stays null when the client is not connected at InitPage; every difficulty step checks for
	/// null, and the suggestion button then takes input whenever no items list is open.
	/// </summary>
	private DropdownListButton difficultyLevelsButton = null;
	/// <summary>
	/// Count is not a real level, so it stands for no level recorded yet; PassUpdate compares the
	/// user's level against this to rewrite the dropdown title when the level changes elsewhere.
	/// </summary>
	protected ActiveUser.DifficultyLevel lastDifficultyLevel = ActiveUser.DifficultyLevel.Count;
	/// <summary>
	/// Index in the Techniques menu of the entry that opens the coach video page instead of a
	/// category item; the menu entries after it are shifted by one.
	/// </summary>
	protected int nBaseLineShiftingNumber = 2;
	/// <summary>
	/// Stops any running session, loads textures, builds the styles, sends the statistics requests
	/// and sets up the suggestion and difficulty buttons. The section data itself is only created
	/// later by PassUpdate.
	/// </summary>
	public override void InitPage(MainMenuNav.MMPage page)
	{
		Debug.Log("InitPage MainMenu");

		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSessionStop();
		}
		
		//Load section thumbs
		sectionHRV = ResourceLoader.Instance.Get("gui/MainMenu/MMHRV") as Texture;
		sectionUsage = ResourceLoader.Instance.Get("gui/MainMenu/MMUsage") as Texture;
		sectionHistory = ResourceLoader.Instance.Get("gui/MainMenu/MMHistory") as Texture;
		itemsBackground = ResourceLoader.Instance.Get("gui/MainMenu/MMOverSection") as Texture;
		itemsBackgroundTop= ResourceLoader.Instance.Get("gui/MainMenu/MMOverSectionTop") as Texture;
		itemsHistoryBackground = ResourceLoader.Instance.Get("gui/MainMenu/MMOverItem") as Texture;
		itemsOver = ResourceLoader.Instance.Get("gui/MainMenu/MMLeftButtonOver") as Texture;
		blueBackGround = ResourceLoader.Instance.Get("gui/BlueBackground") as Texture2D;

		//Calculate Items Background size, scale and positioning
		itemsBackgroundScale = 0.6f;
		itemsBackgroundOffsetY = 6;
		// The starting 0.6 scale and every size derived from it are replaced by AdjustItemsSize
		// once the item texts are known.
		itemsBackgroundSize = new Vector2(itemsBackground.width * itemsBackgroundScale, itemsBackground.height * itemsBackgroundScale);
		itemBGHeight = itemsBackgroundSize.y / 4;
		itemsBackgroundTopSize = new Vector2(itemsBackgroundTop.width * itemsBackgroundScale, itemsBackgroundTop.height * itemsBackgroundScale);

		//Calculate Items History Background size, scale and positioning
		//Set it to 178 because itemsHistoryWidth = 178
		itemsHistoryBackgroundScale = (float)itemsHistoryWidth / itemsHistoryBackground.width;
		// The popout offsets follow the items scale, not the history scale, so they grow and
		// shrink with the items list.
		itemsHistoryBackgroundOffsetY = 8 * itemsBackgroundScale;
		itemsHistoryBackgroundOffsetX = 25 * itemsBackgroundScale;
		// Example: a 356 pixel wide popout texture gives a scale of 0.5, so the popout is drawn
		// 178 pixels wide at half its texture height.
		itemsHistoryBackgroundSize = new Vector2(itemsHistoryBackground.width * itemsHistoryBackgroundScale, itemsHistoryBackground.height * itemsHistoryBackgroundScale);

		//Section Styles
		sectionHRVStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		sectionHRVStyle.normal.textColor = new Color(0.345f, 0.349f, 0.357f, 1.0f);
		
		sectionUsageStyle.font = (Font)Resources.Load("Fonts/DIN 12");
		sectionUsageStyle.normal.textColor = new Color(0.345f, 0.349f, 0.357f, 1.0f);
		
		sectionItemsStyle.font = (Font)Resources.Load("Fonts/Din 14");
		sectionItemsStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		sectionItemsStyle.hover.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		sectionItemsStyle.padding.left = (int)(itemsPaddingX * itemsBackgroundScale);
		sectionItemsStyle.hover.background = (Texture2D)itemsOver;
		sectionItemsStyle.alignment = TextAnchor.MiddleLeft;
		
		// These copies must come after sectionItemsStyle is configured, since each starts from its
		// font, padding, alignment and hover background.
		sectionInactiveItemsStyle = new GUIStyle(sectionItemsStyle);
		// Inactive items keep one color in both states and lose the hover highlight.
		sectionInactiveItemsStyle.hover.background = null;
		sectionInactiveItemsStyle.normal.textColor = new Color(0.447f, 0.447f, 0.447f, 1.0f);
		sectionInactiveItemsStyle.hover.textColor = sectionInactiveItemsStyle.normal.textColor;
		
		sectionCompleteItemsStyle = new GUIStyle(sectionItemsStyle);
		sectionCompleteItemsStyle.normal.textColor = new Color(0.917f, 0.917f, 0.917f, 1.0f);
		
		sectionFirstNotCompleteItemStyle = new GUIStyle(sectionItemsStyle);
		// Using the hover texture as the normal background keeps the first unfinished item
		// highlighted without the mouse over it.
		sectionFirstNotCompleteItemStyle.normal.background = sectionFirstNotCompleteItemStyle.hover.background;
		
		sectionItemsHistoryHRVStyle.font = (Font)Resources.Load("Fonts/Din 14");
		sectionItemsHistoryHRVStyle.normal.textColor = new Color(0.345f, 0.349f, 0.357f, 1.0f);
		sectionItemsHistoryHRVStyle.padding.left = (int)(itemsHistoryPaddingX * itemsBackgroundScale);
		sectionItemsHistoryHRVStyle.alignment = TextAnchor.MiddleLeft;
		
		sectionItemsHistoryUsageStyle.font = (Font)Resources.Load("Fonts/Din 12");
		sectionItemsHistoryUsageStyle.normal.textColor = new Color(0.345f, 0.349f, 0.357f, 1.0f);
		sectionItemsHistoryUsageStyle.padding.left = (int)(itemsHistoryPaddingX * itemsBackgroundScale);
		sectionItemsHistoryUsageStyle.alignment = TextAnchor.MiddleLeft;

		// The result is ignored here; the page is already in Loading, and PassUpdate waits for the
		// answers.
		RequestStatisticsFromServer();

		encouragementStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		encouragementStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
  		encouragementStyle.alignment = TextAnchor.MiddleLeft;
  		encouragementStyle.wordWrap = true;
  		encouragementStyle.normal.background = blueBackGround;
		encouragementStyle.clipping = TextClipping.Overflow;

		chooserModeTextStyle.font = (Font)Resources.Load("Fonts/DIN 24");
		chooserModeTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
		chooserModeTextStyle.clipping = TextClipping.Overflow;
		chooserModeTextStyle.alignment = TextAnchor.MiddleCenter;

		//suggestion
		promptDialog.Title = "COACH SPOT CHECK";	//msg set by server

		//suggestion button
		showSuggestionButton.Title = "Show suggestion";
		showSuggestionButton.Background = PushButton.BackgroundType.Blue;
		showSuggestionButton.Icon = ResourceLoader.Instance.Get("gui/MainMenu/MMCaret") as Texture;
		showSuggestionButton.IconHover = ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver") as Texture;

		// difficulty level button
		CreateDifficultyLevelsButton();
	}

	public override void LayoutPage()
	{
		string name = string.Empty;
		name = ActiveUser.instance.GetName();

		string leftBarText = "Welcome back, " +name+ "!\n\nThis Main Menu is your \"dashboard.\" Please explore the " + ProjectSettings.Instance.ProductName +
			" Know Hows, Techniques, and Games - after you spend time with each category, your average heart rate "+ProjectSettings.Instance.SmoothnessWord+" and usage will be displayed here on the Main Menu for your reference. The " +
			ProjectSettings.Instance.ProductName +
			" Coach will also follow you through all your activities and offer suggestions and tips that can help you.\n\n" +
			"Also be sure to access Coach resources from the left menu below.";

		MainMenuLayout.instance.SetLeftBarLabel(leftBarText);

		//Display Operation Mode...Wait
		if(currentSection == PageSection.Loading)
		{
			// In Loading, only the loading message is measured and centered in the content area.
			Vector2 size = chooserModeTextStyle.CalcSize(new GUIContent (loadingMessage));
			loadingMessageRect.width = size.x;
			loadingMessageRect.height = size.y;
			loadingMessageRect = Calc.AlignRectInRect(loadingMessageRect, mainContentRect, Calc.Align.CenterCenter, new Vector2(0, 0), true);
		}
		else
		{
			//Calculate Essential Parameters in Percents
			float secTopDelta = sectionTopPercentY * mainContentRect.height;
			// Example: a 1000 by 700 content area gives a 39.9 pixel top gap, 315 pixel thumbnails
			// and 8.4 pixel margins.
			float secThumbW = sectionThumbPercentX * mainContentRect.width;
			float secMargin = sectionMarginPercentX * mainContentRect.width;

			//Calculate Thumbs OffsetX
			float secTotalThumbWidth = 0;
			// Sums the active columns' widths plus gaps, then removes the gap after the last one.
			// With width 1000 and three active columns, this gives 3 x 323.4 - 8.4 = 961.8, so the
			// first thumbnail starts 19.1 pixels in.
			for(int sec = 0; sec < (int)SectionEnum.Count; sec++)
			{
				if(section[sec].button.active)
					secTotalThumbWidth += secThumbW + secMargin;
			}
			secTotalThumbWidth -= secMargin;
			float secOX = mainContentRect.x + (mainContentRect.width - secTotalThumbWidth) / 2;

			//Calculate size of the thumb based on known width
			float secAspectThumb = (float)section[0].thumb.width / (float)section[0].thumb.height;
			float secThumbH = secThumbW / secAspectThumb;
			// Left inset for the HRV and usage texts, taken from the caret position for this
			// thumbnail width.
			float smallGapX = Caret.instance.GetCaretLeft(secThumbW);

			for(int sec = 0; sec < (int)SectionEnum.Count; sec++)
			{
				if(section[sec].button.active)
				{
					//Thumbs
					section[sec].thumbRect = new Rect (secOX, mainContentRect.y + secTopDelta, secThumbW, secThumbH);
					secOX += (secThumbW + secMargin);
					//Labels = Section Buttons
					section[sec].button.rect = new Rect (section[sec].thumbRect.x, section[sec].thumbRect.y + section[sec].thumbRect.height, 
					                                     secThumbW, sectionLabelPercentY * mainContentRect.height);
					section[sec].button.Build();

					//Section HRV and Labels Rects
					section[sec].hrvRect = new Rect(section[sec].button.rect.x, section[sec].button.rect.y + section[sec].button.rect.height, 
					                                secThumbW, sectionHRVPercentY * mainContentRect.height);
					Vector2 hrvSize = sectionHRVStyle.CalcSize(new GUIContent(section[sec].hrvText));
					// Centers the text vertically in its row: y + (row height - text height) / 2.
					section[sec].hrvTextRect = new Rect(section[sec].hrvRect.x + smallGapX, section[sec].hrvRect.y + (section[sec].hrvRect.height - hrvSize.y) / 2, hrvSize.x, hrvSize.y);
					
					section[sec].usageRect = new Rect(section[sec].hrvRect.x, section[sec].hrvRect.y + section[sec].hrvRect.height, 
					                                  secThumbW, sectionUsagePercentY * mainContentRect.height);
					Vector2 usageSize = sectionUsageStyle.CalcSize(new GUIContent(section[sec].usageText));
					section[sec].usageTextRect = new Rect(section[sec].usageRect.x + smallGapX, section[sec].usageRect.y + (section[sec].usageRect.height - usageSize.y) / 2, usageSize.x, usageSize.y);

					//Items
					section[sec].itemsRect = new Rect(section[sec].button.rect.x, section[sec].button.rect.y + section[sec].button.rect.height - itemsBackgroundOffsetY, 
					                                  itemsBackgroundSize.x, 0);

					// The list starts just under the button, overlapping it by
					// itemsBackgroundOffsetY, and grows from height 0 by one row per visible item;
					// hidden items add nothing.
					for(int i = 0; i < section[sec].numItems; i++)
					{
						if(section[sec].items[i].visible)
						{
							Vector2 itemTextSize = sectionItemsStyle.CalcSize(new GUIContent (section[sec].items[i].text));
							// Row height is text height plus itemsSpacingY, and y stays 0 until
							// itemsRect.y is final. Clearing historyCalculated marks the history
							// rectangles as out of date after a relayout.
							section[sec].items[i].rect = new Rect(section[sec].itemsRect.x, 0, section[sec].itemsRect.width, itemTextSize.y + itemsSpacingY);
							section[sec].items[i].historyCalculated = false;
							section[sec].itemsRect.height += section[sec].items[i].rect.height;
						}
					}

					//pump up items background
					section[sec].itemsRect.height += (itemsSpacingY); 
					// One spacing is added above and one below the rows. For three 18 pixel rows
					// with spacing 7, the height is 3 x 25 + 14 = 89.
					section[sec].itemsRect.height += itemsSpacingY;
					
					//align section items
					//WARNING: This is compensation of stupid layout
					if(section[sec].itemsRect.y + section[sec].itemsRect.height > Screen.height)
					{
						// The list's bottom is moved up to Screen.height, where it can overlap the
						// button; PassOnGUIPage then draws the button as a box while the list is
						// open.
						section[sec].itemsRect.y = Screen.height - section[sec].itemsRect.height;
						section[sec].itemsRectAdjusted = true;
					}
					else
						section[sec].itemsRectAdjusted = false;
					
					// The top cap sits directly above the list and uses the scaled cap texture
					// size.
					section[sec].itemsTopRect = new Rect(section[sec].itemsRect.x, section[sec].itemsRect.y - itemsBackgroundTopSize.y, 
					                                     itemsBackgroundTopSize.x, itemsBackgroundTopSize.y);
					
					//realign items
					float offsetY = section[sec].itemsRect.y + itemsSpacingY; 
					// Rows are stacked in order, starting one spacing below the list's top, and
					// hidden items are skipped.
					for(int i = 0; i < section[sec].numItems; i++)
					{
						if(section[sec].items[i].visible)
						{
							section[sec].items[i].rect.y = offsetY;
							offsetY += section[sec].items[i].rect.height;
						}
					}
				}
			}

			// Encouragement text area
			// (copied most items from above)

			float encLabelWidth = mainContentRect.width * encouragementLabelPercentX;
			// Example: a 1000 pixel wide area gives an 800 pixel panel with a 24 pixel border; the
			// text area is eight lines tall, plus 48 pixels of border.
			float encLabelInnerBorderWidth = encouragementLabelInnerBorderWidth * encLabelWidth;			// Padding values are computed as a percent of the label's width
			float encLabelHeight = encouragementStyle.lineHeight * 8;
			RectOffset encPadding = new RectOffset();
			encPadding.left = (int)encLabelInnerBorderWidth;
			encPadding.top = (int)encLabelInnerBorderWidth;
			encPadding.right = (int)encLabelInnerBorderWidth;
			encPadding.bottom = (int)encLabelInnerBorderWidth;
			encouragementStyle.padding = encPadding;

			// The panel sits at the bottom of the content area, with a gap of one percent of its
			// height.
			float encouragementVerticalOffset = mainContentRect.height * 0.01f;
			encouragementLabelRect = new Rect(mainContentRect.x + mainContentRect.width / 2 - encLabelWidth / 2,
				mainContentRect.y + mainContentRect.height - encLabelHeight - encLabelInnerBorderWidth*2 - encouragementVerticalOffset,
				encLabelWidth,
				encLabelHeight + encLabelInnerBorderWidth*2);

			// Only the button width is set here; its height comes back through Bounds. The panel
			// is then grown upward by that height plus one border, so the button fits inside its
			// top edge.
			showSuggestionButton.Frame = new Rect(0, 0, encouragementLabelRect.width - encLabelInnerBorderWidth*2, 0);
			encouragementLabelRect.height += encLabelInnerBorderWidth + showSuggestionButton.Bounds.height;
			encouragementLabelRect.y -= encLabelInnerBorderWidth + showSuggestionButton.Bounds.height;
			showSuggestionButton.Position = new Vector2(encouragementLabelRect.x + encLabelInnerBorderWidth, 
					encouragementLabelRect.y + encLabelInnerBorderWidth );

			if(difficultyLevelsButton != null)
			{
				// The difficulty dropdown spans the panel width and sits just above it, with a gap
				// of two thirds of the border.
				difficultyLevelsButton.Frame = new Rect(0, 0, encouragementLabelRect.width, 0);
				difficultyLevelsButton.Position = new Vector2(encouragementLabelRect.x, 
					encouragementLabelRect.y - encLabelInnerBorderWidth*2/3 - difficultyLevelsButton.Bounds.height );

			}

			// The top padding grows by the button height and one border, so the encouragement text
			// starts below the button.
			encPadding.top += (int)(encLabelInnerBorderWidth + showSuggestionButton.Bounds.height);
			encouragementStyle.padding = encPadding;

			// bio vs env chooser message
			if (SVClient.instance != null)
			{
				SVClient.RunMode runMode = SVClient.instance.GetRunMode();
				// In either chooser mode, the message names the choice and is centered in the band
				// between the bottom of the target column's items list and the top of the panel.
				if (runMode == SVClient.RunMode.MiniGamesChooser || runMode == SVClient.RunMode.EnvironmentsChooser)
				{
					// This local shadows the section field, so the array is reached through
					// this.section below.
					SectionEnum section = runMode == SVClient.RunMode.MiniGamesChooser ? SectionEnum.Games : SectionEnum.KnowHow;
					chooserModeText = runMode == SVClient.RunMode.MiniGamesChooser ? "Select a mini-game" : "Select an environment";

					Rect targetSectionRect = this.section[(int)section].itemsRect;
					Vector2 size = chooserModeTextStyle.CalcSize(new GUIContent (chooserModeText));
					Rect chooserModeRect = new Rect(mainContentRect);
					chooserModeRect.y = targetSectionRect.y + targetSectionRect.height;
					chooserModeRect.height = encouragementLabelRect.y - chooserModeRect.y;
					chooserModeTextRect = new Rect(0, 0, size.x, size.y);
					chooserModeTextRect = Calc.AlignRectInRect(chooserModeTextRect, chooserModeRect, Calc.Align.CenterCenter, new Vector2(0, 0), false);
				}
			}			
		}
	}

	/// <summary>
	/// Places the history popout for item j of section i to the right of the item, overlapping it
	/// by itemsHistoryBackgroundOffsetX and starting itemsHistoryBackgroundOffsetY above it. It
	/// then lays out the HRV and usage rows inside the popout and builds the usage text from
	/// stats[j].
	/// </summary>
	void CalculateItemHistoryRects(int i, int j)
	{
		//Calculate Item History Background Rect
		section[i].items[j].historyRect = new Rect(section[i].items[j].rect.x + section[i].items[j].rect.width - itemsHistoryBackgroundOffsetX, 
		                                           section[i].items[j].rect.y - itemsHistoryBackgroundOffsetY, 
		                                           itemsHistoryBackgroundSize.x, 
		                                           itemsHistoryBackgroundSize.y);
		
		// Keeps the popout on screen: if its right edge would be 30 pixels past Screen.width, it
		// is moved 30 pixels left.
		float sideOffsetX = section[i].items[j].historyRect.x + section[i].items[j].historyRect.width - Screen.width;
		if(sideOffsetX > 0)
			section[i].items[j].historyRect.x -= sideOffsetX;
		
		Vector2 textSize = sectionItemsHistoryHRVStyle.CalcSize(new GUIContent(section[i].items[j].hrvText));
		section[i].items[j].hrvRect = new Rect(section[i].items[j].historyRect.x, 
		                                       section[i].items[j].historyRect.y + itemsHistorySpacingY, 
		                                       section[i].items[j].historyRect.width, 
		                                       textSize.y + itemsHistorySpacingY);
		
		// A totalDuration of "-1" means no duration, giving "used 3 times" instead of "used 3
		// times for" plus the duration.
		if(section[i].stats[j].totalDuration != "-1")
			section[i].items[j].usageText = string.Format("used {0} times for {1}", section[i].stats[j].sessionCount, section[i].stats[j].totalDuration);
		else
			section[i].items[j].usageText = string.Format("used {0} times", section[i].stats[j].sessionCount); 
		textSize = sectionItemsHistoryUsageStyle.CalcSize(new GUIContent(section[i].items[j].usageText));
		// The usage row sits below the HRV row, with one extra spacing between them.
		section[i].items[j].usageRect = new Rect(section[i].items[j].historyRect.x, 
		                                         section[i].items[j].hrvRect.y + section[i].items[j].hrvRect.height + itemsHistorySpacingY, 
		                                         section[i].items[j].historyRect.width,
		                                         textSize.y + itemsHistorySpacingY);
		
		
	}
	
	/// <summary>
	/// Runs once per GUI event. In Main it handles, in order: the welcome window, server
	/// notifications, prompts and suggestions, the encouragement text, column thumbnails and
	/// buttons, choosing which items list is open, that list with the hovered item's history, then
	/// the difficulty dropdown and suggestion button, which take input only when no list is open.
	/// Earlier controls can mark the event Used, so the original type is saved and restored before
	/// later controls.
	/// </summary>
	public override void PassOnGUIPage()
	{
		//Display Title and descriptions and then passthrough E-Fi
		if(currentSection == PageSection.Loading)
		{
			GUI.Label(loadingMessageRect, loadingMessage, chooserModeTextStyle);
		}
		else
		{
			// Display "Are you new here?"
			DialogWindow.ButtonType res = welcomeWnd.GUIWindow();
			// Any button closes the welcome window; DontShowAgain also stores the FirstMainMenu
			// user flag.
			if (res != DialogWindow.ButtonType.None)
			{
				showWelcomeWindow = false;
				if(res == DialogWindow.ButtonType.DontShowAgain)
				{
					Debug.Log("Don't Show Main Menu Message Again");
					ActiveUser.instance.SetUserFlag("FirstMainMenu", 1);
				}
			}

			// Server dialogs and the encouragement text are only handled while the client is
			// connected and the welcome window is not shown; otherwise runMode stays Normal.
			SVClient.RunMode runMode = SVClient.RunMode.Normal;
			// Put graphical output here....
			if(SVClient.instance != null && SVClient.instance.IsConnected() && !welcomeWnd.IsShown())
			{
				runMode = SVClient.instance.GetRunMode();
				// New notifications are only picked up in Normal mode, but dialogs already open
				// are still drawn and answered in chooser modes.
				if(runMode == SVClient.RunMode.Normal)
				{
					// User progress
					if(SVClient.instance.IsUserProgressNotificationReceived() == true)
					{
						// A user progress notification takes priority over prompts and
						// suggestions, and reuses dialogSuggestion with a single OK button.
						userProgressNotificationReceived = true;

						dialogSuggestion.Init(mainContentRect, "MainMenu", SVClient.instance.GetUserProgressNotificationText(), true, DialogWindow.Type.OK);
						dialogSuggestion.Build();
						dialogSuggestion.ShowWindow(true);

					}

					// suggestion
					if(!userProgressNotificationReceived)
					{
						// A prompt is only taken while no suggestion is open, and a suggestion
						// only while no prompt is open.
						if(suggestionReceived == false && SVClient.instance.IsUserPromptRequestReceived() == true)
						{
							userPromptReceived = true;
							ArrayList options = SVClient.instance.GetUserPromptOptions();
							promptDialog.RemoveAllButtons();
							// Each option pair is passed with its value as the first argument and
							// its key as the second.
							foreach(KeyValuePair<string, string> entry in options)
							{
								//swaped key/value 
								promptDialog.AddButton(entry.Value, entry.Key);
							}
	
							promptDialog.Visible = true;
							promptDialog.Text = SVClient.instance.GetUserPromptText();
							promptDialog.Modal = true;
						}
						else if(userPromptReceived == false && SVClient.instance.IsSuggestionReceived() == true)
						{
							suggestionReceived = true;
							DialogWindow.Type suggestionType = DialogWindow.Type.YesNo;
							// FYI suggestions get a single OK button instead of Yes and No.
							if(SVClient.instance.GetSuggestionType() == SVClient.SuggestionType.FYI)
							{
								suggestionType = DialogWindow.Type.OK;
							}
							
							dialogSuggestion.Init(mainContentRect, "COACH SPOT CHECK", SVClient.instance.GetSuggestionText(), true, suggestionType);
							dialogSuggestion.Build();
							dialogSuggestion.ShowWindow(true);
						}
					} // end of suggestion
				}

				if(userProgressNotificationReceived)
				{
					DialogWindow.ButtonType suggRes = dialogSuggestion.GUIWindow();
					// Only OK closes the notification; after that, a prompt or suggestion can be
					// taken again.
					if (suggRes == DialogWindow.ButtonType.OK)
					{
						userProgressNotificationReceived = false;
					}
				}

				if(suggestionReceived)
				{
					DialogWindow.ButtonType suggRes = dialogSuggestion.GUIWindow();
					// On any answer, the server is allowed to bring its window to the foreground
					// before the response is sent.
					if(suggRes != DialogWindow.ButtonType.None)
					{
						SVClient.instance.AllowSetForegroundWindow();
					}
				
					// Yes and OK both send 1, and No sends 0; clearing the flag lets a new
					// suggestion be picked up.
					if (suggRes == DialogWindow.ButtonType.Yes)
					{
						suggestionReceived = false;
						SVClient.instance.SVSendSuggestionResponse(1);
					}
					else if (suggRes == DialogWindow.ButtonType.No)
					{
						suggestionReceived = false;
						SVClient.instance.SVSendSuggestionResponse(0);
					}
					else if (suggRes == DialogWindow.ButtonType.OK)
					{
						suggestionReceived = false;
						SVClient.instance.SVSendSuggestionResponse(1);
					}
				}
			
				// The prompt is only rendered while the page is enabled; a non-null result is the
				// chosen option, and it is sent back once as the flag is cleared.
				if (userPromptReceived && Enabled)
				{
					object promptResult = promptDialog.Render();
					if(promptResult != null)
					{

						promptDialog.Visible = false;
						userPromptReceived = false;

						SVClient.instance.SVSendUserChoice(promptResult);
					}
				}

				GUI.Label(encouragementLabelRect, SVClient.instance.GetEncouragementText(), encouragementStyle);
			}

			EventType currentEventType = Event.current.type;
			// The suggestion button is drawn here without input, so later lists paint over it;
			// input is only taken in the second call near the end of this method.
			showSuggestionButton.AcceptsUserInput = false;
			showSuggestionButton.OnGUI();

			CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
			SessionCategories.Category sectionGames = sessionCategories.GetMiniGames();

			// In chooser modes, the GUI is disabled for everything except the target column, which
			// the loops below enable only around its own drawing.
			if(runMode != SVClient.RunMode.Normal)
			{
				GUI.Label(chooserModeTextRect, chooserModeText, chooserModeTextStyle);

				GUI.enabled = false;
				
				// update the bio vs env section items
				if(runMode != oldRunMode)
				{
					// On entering MiniGamesChooser, the leading Games items are deactivated and
					// only the trailing ones, as many as there are mini-games, are left as they
					// were. For example, with 10 items and 4 mini-games, items 0 to 5 are
					// deactivated.
					if(runMode == SVClient.RunMode.MiniGamesChooser)
					{
						int adjust = section[(int)SectionEnum.Games].numItems - sectionGames.GetItemCount();
						for(int i = 0; i < adjust; i++)
						{
							section[(int)SectionEnum.Games].items[i].active = false;
						}
					}
				}				
			}
			
			//Render Sections
			for(int sec = 0; sec < (int)SectionEnum.Count; sec++)
			{
				SectionEnum secType = (SectionEnum)sec;
				if(section[sec].button.active)
				{
					bool isSubSectionAvail = false;
					// Only the column that matches the chooser mode is enabled; in Normal mode,
					// GUI.enabled is left as it was.
					if(((secType == SectionEnum.KnowHow && runMode == SVClient.RunMode.EnvironmentsChooser) || 
					    (secType == SectionEnum.Games && runMode == SVClient.RunMode.MiniGamesChooser)))
					{
						GUI.enabled = true;
						isSubSectionAvail = true;
					}

					//Thumb
					GUI.Box (section[sec].thumbRect, string.Empty, section[sec].style);
					
					//Buttons
					if(section[sec].itemsRectAdjusted && section[sec].showPopUp)
						section[sec].button.GUIButtonAsBox();
					else
						section[sec].button.GUIButton();
					
					//Section HRV and Usage
					GUI.DrawTexture(section[sec].hrvRect, sectionHRV);
					GUI.DrawTexture(section[sec].usageRect, sectionUsage);
					
					GUI.Label(section[sec].hrvTextRect, section[sec].hrvText, sectionHRVStyle);
					GUI.Label(section[sec].usageTextRect, section[sec].usageText, sectionUsageStyle);

				 	if(isSubSectionAvail)
						GUI.enabled = false;
				} // if(section[sect].active)
			}

			// Picks the open list: the first active column whose button is hovered, the chooser's
			// target column, or a column whose list was open last pass and still has the mouse
			// inside it. A value of -1 means none is open, and the search is skipped in Normal
			// mode while the GUI is disabled.
			int showItemsSection = -1;
			if(GUI.enabled || runMode != SVClient.RunMode.Normal)
			{
				for(int sec = 0; sec < (int)SectionEnum.Count; sec++)
				{
					SectionEnum secType = (SectionEnum)sec;
					if(section[sec].button.active)
					{
						bool isCurrentRunMode = (secType == SectionEnum.KnowHow && runMode == SVClient.RunMode.EnvironmentsChooser) || 
							(secType == SectionEnum.Games && runMode == SVClient.RunMode.MiniGamesChooser);
						
						if(section[sec].button.Over() || isCurrentRunMode || (Calc.MouseInRect(section[sec].itemsRect) && section[sec].showPopUp))
						{
							showItemsSection = sec;
							break;
						}
					} // if(section[sect].active)
				}
			}

			// Drawn without input before the items list, so an open list is painted over it.
			if(difficultyLevelsButton != null)
			{
				// restore event type if set to Used 
				if(Event.current.type == EventType.Used)
					Event.current.type = currentEventType;

				difficultyLevelsButton.AcceptsUserInput = false;
				difficultyLevelsButton.Render();
			}

			if(GUI.enabled || runMode != SVClient.RunMode.Normal)
			{
				// restore event type if set to Used 
				if(Event.current.type == EventType.Used)
					Event.current.type = currentEventType;

				// Shared across the loop: it becomes true at the first active, unfinished Know How
				// or Techniques item in the open list.
				bool nextIsNotAvail = false;
				for(int sec = 0; sec < (int)SectionEnum.Count; sec++)
				{
					SectionEnum secType = (SectionEnum)sec;
					if(section[sec].button.active)
					{
						bool isSectionRunModeAvail = (secType == SectionEnum.KnowHow && runMode == SVClient.RunMode.EnvironmentsChooser) || 
							(secType == SectionEnum.Games && runMode == SVClient.RunMode.MiniGamesChooser);
						
						if(isSectionRunModeAvail)
							GUI.enabled = true;
						
						if(showItemsSection == sec)
						{
							//align & realign 
							if(!section[sec].itemsRectAdjusted)
								GUI.DrawTexture(section[sec].itemsTopRect, itemsBackgroundTop);
							
							GUI.DrawTexture(section[sec].itemsRect, itemsBackground);
							
							for(int i = 0; i < section[sec].numItems; i++)
							{
								if(section[sec].items[i].visible)
								{
									GUIStyle itemStyle = sectionItemsStyle;
									bool needsDim = false;
									// Style choice in order: inactive, complete, then for Know How
									// and Techniques, the first unfinished item gets the highlight
									// style. Any later unfinished items get an extra grey label,
									// offset one pixel down and right, under the normal button.
									if(section[sec].items[i].active == false)
									{
										itemStyle = sectionInactiveItemsStyle;
									}
									else
									{
										if(section[sec].items[i].complete)
										{
											itemStyle = sectionCompleteItemsStyle;
										}
										// Dim currently available item IF it's the first item on a draggable section
										else if(secType == SectionEnum.KnowHow || secType == SectionEnum.Techniques)
										{
											if(nextIsNotAvail)
											{
												Rect labelRect = section[sec].items[i].rect;
												labelRect.x += 1;
												labelRect.y += 1;
												Color lastColor = GUI.contentColor;
												GUI.contentColor = Color.grey;
												GUI.Label (labelRect, section[sec].items[i].text, sectionInactiveItemsStyle);
												GUI.contentColor = lastColor;
											}
											else
											{
												nextIsNotAvail = true;
												itemStyle = sectionFirstNotCompleteItemStyle;
												// Dim with semi-transparency until mouse goes to hover state
												needsDim = !Calc.MouseInRect(section[sec].items[i].rect);
											}
										}
									}

									//
									//	Item text
									//
									// CAUTION: We need fade out effect for first enabled but uncomplete item
									Color normalBgColor = GUI.backgroundColor;
									// The highlight's background alpha is multiplied by 0.7 until
									// the mouse is over the item, and restored right after the
									// button.
									if(needsDim)
									{
										Color dimBgColor = normalBgColor;
										dimBgColor.a *= 0.7f;
										GUI.backgroundColor = dimBgColor;
									}

									//Render item
									bool clickRes = GUI.Button(section[sec].items[i].rect, section[sec].items[i].text, itemStyle);

									//restore bg color for fade out effect
									if(needsDim)
										GUI.backgroundColor = normalBgColor;
									
									//process click
									if(clickRes && section[sec].items[i].active)
									{
										// Clicks on inactive items are ignored.
										SectionButtonClicked((SectionEnum)sec, i);
									}
								} //if visible
							} //render section items
							// Remembered for the next pass, so the list stays open while the mouse
							// moves from the button into it.
							section[sec].showPopUp = true;
						}
						else
						{
							section[sec].showPopUp = false;
						}
						
						if(isSectionRunModeAvail)
							GUI.enabled = false;
					} // if(section[sect].active)
				}

				// Chooser modes re-enable the GUI after the lists, so the controls below take
				// input.
				if(runMode != SVClient.RunMode.Normal)
					GUI.enabled = true;
				
				//Render items history
				int historyShownItem = -1;
				int historyCurItem = -1;
				int historyCurItemSection = -1;
				
				// For the open list, the hovered active item gets its history rectangles computed,
				// and its popout is drawn only when its HRV average is not empty.
				for(int sec = 0; sec < (int)SectionEnum.Count; sec++)
				{
					SectionEnum secType = (SectionEnum)sec;
					if(section[sec].button.active && section[sec].showPopUp)
					{
						historyCurItemSection = sec;
						for(int i = 0; i < section[sec].numItems; i++)
						{
							if(section[sec].items[i].active && section[sec].items[i].visible && Calc.MouseInRect(section[sec].items[i].rect))
							{
								historyCurItem = i;
								
								if(section[sec].items[i].historyCalculated == false)
								{
									CalculateItemHistoryRects(sec, i);
								
									if(section[sec].stats[i].avgHRVAverage != string.Empty)
									{
										GUI.DrawTexture(section[sec].items[i].historyRect, itemsHistoryBackground);
										GUI.Label(section[sec].items[i].hrvRect, section[sec].items[i].hrvText, sectionItemsHistoryHRVStyle);
										GUI.Label(section[sec].items[i].usageRect, section[sec].items[i].usageText, sectionItemsHistoryUsageStyle);
									}
								}
							} //if active and visible
						} //for section items
					} //if(section[sect].active && section[sect].showPopUp)
				} // for section
				
				//render item history that pops out in transparent mode
				if((historyCurItemSection >= 0) && (historyShownItem >= 0))
				{
					bool isNeedRenderTransparent = true;
					
					//make sure that item history was calculated
					if(section[historyCurItemSection].items[historyShownItem].historyCalculated == false)
						CalculateItemHistoryRects(historyCurItemSection, historyShownItem);
	
					if(historyCurItem >= 0)
					{
						//when item history was calculated for currently selected item
						//we need to check that popout invisible -> if not seems we have overlay
						//that means we don't need to render next transparent item history
						
						//make sure that item history was calculated
						if(section[historyCurItemSection].items[historyCurItem].historyCalculated == false)
							CalculateItemHistoryRects(historyCurItemSection, historyCurItem);
						
						if(Calc.RectsIntersectStrict(section[historyCurItemSection].items[historyShownItem].historyRect,
						                             section[historyCurItemSection].items[historyCurItem].historyRect))
						{
							isNeedRenderTransparent = false;
						}
						
					}
					
					if(isNeedRenderTransparent)
					{
						//store previous GUI color and set transarent parameters temporarily
						Color normalColor = GUI.color;
						Color transparentColor = normalColor;
						transparentColor.a *= 0.9f;
						GUI.color = transparentColor;
						
						//now render item history in transparent mode
						GUI.DrawTexture(section[historyCurItemSection].items[historyShownItem].historyRect, itemsHistoryBackground);
						GUI.Label(section[historyCurItemSection].items[historyShownItem].hrvRect, 
						          section[historyCurItemSection].items[historyShownItem].hrvText, sectionItemsHistoryHRVStyle);
						GUI.Label(section[historyCurItemSection].items[historyShownItem].usageRect, 
						          section[historyCurItemSection].items[historyShownItem].usageText, sectionItemsHistoryUsageStyle);
						
						//return normal color
						GUI.color = normalColor;
					}
				} // if((historyCurItemSection >= 0) && (historyShownItem >= 0))
			}

			// The suggestion button takes input only when no items list is open. When a difficulty
			// dropdown exists, it also needs nothing chosen this pass and the dropdown list
			// closed.
			bool AcceptShowSuggestionButtonUserInput = false;
			if(difficultyLevelsButton == null && showItemsSection < 0)
			{
				AcceptShowSuggestionButtonUserInput = true;
			}

			// difficulty levels button
			if(difficultyLevelsButton != null && showItemsSection < 0)
			{
				// restore event type if set to Used 
				if(Event.current.type == EventType.Used)
					Event.current.type = currentEventType;

				difficultyLevelsButton.AcceptsUserInput = true;
				// Render returns the chosen level index, or Count when nothing was chosen this
				// pass.
				int DifficultyItem = (ActiveUser.DifficultyLevel)difficultyLevelsButton.Render();

				// A new level is stored on the user, sent to the server when connected, and shown
				// in the dropdown title.
				if(DifficultyItem != (int)ActiveUser.DifficultyLevel.Count && DifficultyItem != (int)ActiveUser.instance.CurrentDifficultyLevel)
				{
					ActiveUser.instance.CurrentDifficultyLevel = (ActiveUser.DifficultyLevel)DifficultyItem;
					if(SVClient.instance != null && SVClient.instance.IsConnected())
					{
						SVClient.instance.SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);
					}
					difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
				}
				AcceptShowSuggestionButtonUserInput = (DifficultyItem == (int)ActiveUser.DifficultyLevel.Count) && !difficultyLevelsButton.DropdownListVisible;
			}

			// show suggestion button
			if (AcceptShowSuggestionButtonUserInput)
			{
				// restore event type if set to Used 
				if(Event.current.type == EventType.Used)
					Event.current.type = currentEventType;

				showSuggestionButton.AcceptsUserInput = true;
				SVGUIElement.State buttonState = showSuggestionButton.OnGUI();
				// An Active state means the button was pressed, so a suggestion is requested if
				// connected.
				if(buttonState == SVGUIElement.State.Active)
				{
					if(SVClient.instance != null && SVClient.instance.IsConnected())
					{
						SVClient.instance.SVRequestSuggestion();
					}
				}
			}
			// Stored last, so the mode-change check above fires only on the first pass in a new
			// mode.
			oldRunMode = runMode;
		}
	}
	
	/// <summary>
	/// Acts on a click on an item in a column. Know How and Techniques items start a video on the
	/// server, except the special Techniques entry, which opens the coach video page; Games items
	/// map to the fixed order described below.
	/// </summary>
	void SectionButtonClicked(SectionEnum section, int item)
	{
		CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
		string selectedGame = string.Empty;	
		
		switch (section)
		{
		case SectionEnum.KnowHow:
		case SectionEnum.Techniques:
			SessionCategories.Category items = null;
			
			if (section == SectionEnum.Techniques)
			{
				items = sessionCategories.GetTechniques();
			}
			else
			{
				items = sessionCategories.GetKnowHow();
			}
			Debug.Log("section " + section.ToString() + " item #" + item.ToString() + " count "+sessionCategories.GetKnowHow().GetItemCount().ToString()+ 
			          "sectino kh"+SectionEnum.KnowHow.ToString());
			// The Techniques entry at nBaseLineShiftingNumber (2) opens coach page 10 as a video
			// rather than a category item.
			if(section == SectionEnum.Techniques && item == nBaseLineShiftingNumber)
			{
				// hard-code is evil - a new tutorials/techniques system is coming in a later build anyway though
				// For Ease video special case
				Debug.Log("Open Ease video sequence.");
				ActiveUser.instance.SetCoachPage(10); // video.
				ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
				Nav.instance.OpenSection(Nav.Section.Coach);
			}
			else 
			{
				selectedGame = items.GetItem(item).Name;

				// Techniques entries after the special one sit one place further on than their
				// category item: menu item 3 uses category item 2.
				if (section == SectionEnum.Techniques && item >= nBaseLineShiftingNumber)
				{
					item--;
				}
				
				Debug.Log (items.GetItem(item).UserFriendlyName);
				// translate section item to begin sequence item
				CoachVideoPlaylist.Item beginItem = CoachVideoPlaylist.Item.Intro;
				// The item name is parsed into a playlist value; a name that is not a member is
				// logged, Intro is kept, and the video still starts.
				try
				{
					beginItem = (CoachVideoPlaylist.Item)System.Enum.Parse(typeof(CoachVideoPlaylist.Item), selectedGame);
				}
				catch (System.ArgumentException e)
				{
					Debug.Log(e.Message);
				}
				
				// The video started is the item's SessionSubType, sent with "Techniques" or "Know
				// How" as the section name.
				string selectedVideo = items.GetItem(item).SessionSubType;
				SVClient.instance.SVStartVideo(section == SectionEnum.Techniques ? "Techniques" : "Know How", selectedVideo);
			}
			break;
		case SectionEnum.Games:

			SessionCategories.Category games = sessionCategories.GetGames();
			SessionCategories.Category trainings = sessionCategories.GetGraphTrainings();
			
			// Games menu order, with T graph trainings and G games: 0 is the Biofeedback Games
			// video, 1 to T graph training, T + 1 environments, T + 2 mini-games, and T + 3 to T +
			// 2 + G the games. With T = 3 and G = 4, item 7 is game 1, and any other index does
			// nothing.
			if(item == 0)
			{//Biofeedback Games
				Debug.Log("Biofeedback Games");
				Debug.Log("Start Video. Biofeedback Games");
				SVClient.instance.SVStartVideo("Games", "Biofeedback Games");
			}
			else if(item > 0 && item < trainings.GetItemCount()+1)
			{//Graph Training
				Debug.Log("Graph Training");
				ActiveUser.instance.SetDirectedFromMMenu(true);
				Nav.instance.OpenSection(Nav.Section.GraphTraining);
			}
			else if(item == trainings.GetItemCount()+1)
			{//Environmetns
				Debug.Log("Environments");
				ActiveUser.instance.SetDirectedFromMMenu(true);
				MainMenuNav.instance.Open(MainMenuNav.MMPage.Environments);
			}
			else if(item == trainings.GetItemCount()+2)
			{//Mini-games
				Debug.Log("Mini-games");
				ActiveUser.instance.SetDirectedFromMMenu(true);
				MainMenuNav.instance.Open(MainMenuNav.MMPage.MiniGames);
			}
			else if (item > trainings.GetItemCount()+2 && item < trainings.GetItemCount()+3+games.GetItemCount()) 
			{
				int gameItem = item - trainings.GetItemCount()-3;
				selectedGame = games.GetItem(gameItem).SettingsFileName;
				Debug.Log(games.GetItem(gameItem).UserFriendlyName);

				string display = games.GetItem(gameItem).Display;
				string gameName = games.GetItem(gameItem).Name;
				// The two DualDrive entries differ only in the AutoPilot property, which is set
				// before switching the display.
				if(gameName == "DualDriveManual")
				{
					SVClient.instance.SVSetDisplayProperty(display, "AutoPilot", "0");
				}
				else if(gameName == "DualDriveAuto")
				{
					SVClient.instance.SVSetDisplayProperty(display, "AutoPilot", "1");
				}
				SVClient.instance.SVSwitchDisplay(display, selectedGame);
			}

			break;
		}
	}
	
	/// <summary>
	/// Turns a seconds string into coarse text: under 60 as seconds, under an hour as rounded
	/// minutes, otherwise as rounded hours, with a singular unit for 1. "59.6" rounds to 60, so it
	/// becomes 59.6 / 60 = 0.99, giving "1 minute"; "100" gives "2 minutes". A negative value
	/// matches no branch and returns an empty string, and a non-numeric string makes
	/// Convert.ToSingle throw.
	/// </summary>
	string GetRoundedTime(string _time)
	{
		string result = string.Empty;
		
		float timeValue = Convert.ToSingle(_time);
		int nTimeValue;
		
		if(timeValue >= 0 && Mathf.RoundToInt(timeValue) < 60)
		{
			nTimeValue = Mathf.RoundToInt(timeValue);
			result = String.Format("{0} seconds", nTimeValue);
		}
		else if(Mathf.RoundToInt(timeValue) >= 60 && Mathf.RoundToInt(timeValue) < 3600)
		{
			nTimeValue = Mathf.RoundToInt(timeValue / 60.0f);
			if(nTimeValue == 1)
				result = String.Format("{0} minute", nTimeValue);
			else
				result = String.Format("{0} minutes", nTimeValue);
		}
		else if(Mathf.RoundToInt(timeValue) >= 3600)
		{
			nTimeValue = Mathf.RoundToInt(timeValue / 3600.0f);
			if(nTimeValue == 1)
				result = String.Format("{0} hour", nTimeValue);
			else
				result = String.Format("{0} hours", nTimeValue);
		}
		
		return result;
	}
	
	/// <summary>
	/// Formats a fraction string as a whole percent, so "0.256" becomes "26%".
	/// </summary>
	string GetPercent(string _data)
	{
		float value = Convert.ToSingle(_data);
		return String.Format("{0}%", Mathf.RoundToInt(value * 100));
	}
	
	/// <summary>
	/// Sends new statistics requests and puts the page back in Loading, so PassUpdate rebuilds the
	/// sections when the answers arrive.
	/// </summary>
	public override void Refresh()
	{
		needsRefresh = RequestStatisticsFromServer();
		currentSection = PageSection.Loading;
	}

	/// <summary>
	/// First requests the duration total for every Techniques and Know How item. After appending
	/// the HRV average to the same list, it requests both statistics for every Games, mini-game,
	/// environment and graph training item, then requests the completed videos. Returns true only
	/// when a connected client was found.
	/// </summary>
	protected bool RequestStatisticsFromServer()
	{
		bool bResult = false; // don't need to re-init page
		
		// Statistics that must be loaded and displayed as hrv and usage info to the user
		avgHRVAverage =		new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVAverage, 
		                                                        SessionTypeSummary.Combination.Average);
		totalDuration =		new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.Duration, 
		                                                        SessionTypeSummary.Combination.Total);
		
		ArrayList allStatistics = new ArrayList();
		allStatistics.Add(totalDuration); // only if duration > 60 seconds should it be displayed shown, or remains hidden.
		
		SVClient.instance.ClearSessionTypeStatistic();
		
		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			CustomSessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
			
			// HRV statistics are not requested for Techniques and Know How
			// session types, HRV is added to the request list after them.
			
			SessionCategories.Category techniques = sessionCategories.GetTechniques();
			for(int i = 0; i < techniques.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = techniques.GetItem(i);
				SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, allStatistics);
			}

			SessionCategories.Category knowhow = sessionCategories.GetKnowHow();
			for(int i = 0; i < knowhow.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = knowhow.GetItem(i);
				SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, allStatistics);
			}
			
			// Appended only after the Techniques and Know How loops have issued their requests.
			allStatistics.Add(avgHRVAverage);
			
			SessionCategories.Category games = sessionCategories.GetGames();
			for(int i = 0; i < games.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = games.GetItem(i);
				SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, allStatistics);
			}
			
			SessionCategories.Category minigames = sessionCategories.GetMiniGames();
			for(int i = 0; i < minigames.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = minigames.GetItem(i);
				SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, allStatistics);
			}
			
			SessionCategories.Category environments = sessionCategories.GetEnvironments();
			for(int i = 0; i < environments.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = environments.GetItem(i);
				SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, allStatistics);
			}

			SessionCategories.Category training = sessionCategories.GetGraphTrainings();
			for (int i = 0; i < training.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = training.GetItem(i);
				SVClient.instance.SVRequestSessionTypeStatistic(item.SessionType, item.SessionSubType, allStatistics);
			}

			SVClient.instance.SVRequestCompletedVideos();
			bResult = true; // need to re-init page
		}//if(SVClient.instance != null && SVClient.instance.IsConnected())	
		
		return bResult;
	}
	
	/////////////////////////////////////////////////////////
	// Summary response from graph render request
	/////////////////////////////////////////////////////////
	public override void PassUpdate()
	{
		// While Loading, waits until every statistic response has returned and
		// IsCompletedVideosRequested reports true. Then it takes the statistics, builds sections
		// and items, sizes the items background and asks for a new layout. The order matters:
		// sizing measures the item texts, and layout uses the resulting sizes.
		if(currentSection == PageSection.Loading)
		{
			if(SVClient.instance.AllStatisticResponsesReturned() && SVClient.instance.IsCompletedVideosRequested())
			{
				currentSection = PageSection.Main;
				
				sessionTypeSummary = SVClient.instance.GetSessionTypeStatistic();
				
				CreateSections();
				UpdateSectionsItems();
				AdjustItemsSize();
				
				guiNeedsLayout = true;
			}
		}
		else
		{
			// In Main, keeps the dropdown title in step when the difficulty level changes outside
			// this page.
			if( difficultyLevelsButton != null && lastDifficultyLevel != ActiveUser.instance.CurrentDifficultyLevel )
			{
				difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
				lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
			}
		}
	}
	
	public override bool Enabled
	{
		get
		{
			return base.Enabled;
		}
		set
		{
			bool wasEnabled = base.Enabled; // Base impl checks for changed state
			base.Enabled = value;
			// Only on a real change, both dialogs are told to act as status alerts exactly while
			// the page is enabled.
			if (base.Enabled != wasEnabled)
			{
				welcomeWnd.IsStatusAlert = base.Enabled;
				dialogSuggestion.IsStatusAlert = base.Enabled;
			}
		}
	}
	
	/// <summary>
	/// The page reports ready only after the sections are built.
	/// </summary>
	public override bool Ready
	{
		get
		{
			return currentSection == PageSection.Main;
		}
	}

	/// <summary>
	/// Sizes the items list to the widest item text, plus 9, or to 0.6 of the texture width when no
	/// text has any width. That width sets the scale, and every derived size, offset and left
	/// padding follows. For example, a widest text of 200 on a 418 pixel texture gives 209 / 418 =
	/// 0.5. Must run before LayoutPage.
	/// </summary>
	protected void AdjustItemsSize()
	{
		float maxLength = 0.0f;	// no strings length worse than 0
		for(int sec = 0; sec < section.Length; sec++)
		{
			for (int item = 0; item < section[sec].items.Length; item++)
			{
				Vector2 msgLen = sectionItemsStyle.CalcSize(new GUIContent (section[sec].items[item].text));	// width of longest string with padding, in pixels
				if(msgLen.x > maxLength)
				{
					maxLength = msgLen.x;
				}
			}
		}
		
		if(maxLength == 0.0f)// no strings at all
		{
			// at least something
			maxLength = itemsBackground.width*0.6f; // need to remember magic 0.6
		}
		else
		{	// apply default scaling, and magic value to compensate for margins on the edges in original image
			maxLength += 9;
		}
		// and calculate the texture
		itemsBackgroundScale = maxLength/itemsBackground.width;
		itemsBackgroundOffsetY = 6;
		itemsBackgroundSize = new Vector2(itemsBackground.width * itemsBackgroundScale, itemsBackground.height * itemsBackgroundScale);
		itemBGHeight = itemsBackgroundSize.y / 4;
		itemsBackgroundTopSize = new Vector2(itemsBackgroundTop.width * itemsBackgroundScale, itemsBackgroundTop.height * itemsBackgroundScale);
		
		itemsHistoryBackgroundScale = (float)itemsHistoryWidth / itemsHistoryBackground.width;
		itemsHistoryBackgroundOffsetY = 8 * itemsBackgroundScale;
		itemsHistoryBackgroundOffsetX = 25 * itemsBackgroundScale;
		itemsHistoryBackgroundSize = new Vector2(itemsHistoryBackground.width * itemsHistoryBackgroundScale, itemsHistoryBackground.height * itemsHistoryBackgroundScale);
		
		sectionItemsStyle.padding.left = (int)(itemsPaddingX * itemsBackgroundScale);
		sectionInactiveItemsStyle.padding.left = (int)(itemsPaddingX * itemsBackgroundScale);
		sectionCompleteItemsStyle.padding.left = (int)(itemsPaddingX * itemsBackgroundScale);
		sectionItemsHistoryHRVStyle.padding.left = (int)(itemsHistoryPaddingX * itemsBackgroundScale);
		sectionItemsHistoryUsageStyle.padding.left = (int)(itemsHistoryPaddingX * itemsBackgroundScale);
		// Copied from the normal item style, so the highlighted item keeps the same text position.
		sectionFirstNotCompleteItemStyle.padding.left = sectionItemsStyle.padding.left;
	}

	/// <summary>
	/// Creates the difficulty dropdown once, only when at least one level exists and the client is
	/// connected. Items are added in enum order, so the index Render returns is the level value.
	/// </summary>
	void CreateDifficultyLevelsButton()
	{
		// difficulty level button
		if(((int)ActiveUser.DifficultyLevel.Count > 0) && difficultyLevelsButton == null && 
		   SVClient.instance != null && SVClient.instance.IsConnected())
		{
			difficultyLevelsButton = new DropdownListButton();
			difficultyLevelsButton.Title = ProjectSettings.Instance.SmoothnessWordCapital+" Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString ;
			difficultyLevelsButton.Background = PushButton.BackgroundType.Blue;
			difficultyLevelsButton.Icon = ResourceLoader.Instance.Get("gui/MainMenu/MMCaret") as Texture;
			difficultyLevelsButton.IconHover = ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver") as Texture;
			
			for(int i=0; i<(int)ActiveUser.DifficultyLevel.Count; i++)
			{
				difficultyLevelsButton.AddItem(ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)i));
			}

			// Recording the current level stops PassUpdate from rewriting the title on its first
			// pass.
			lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
		}
	}
}
//EOF
