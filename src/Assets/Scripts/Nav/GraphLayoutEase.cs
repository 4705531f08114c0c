/*
 * Runs the coached video sequence screen on top of the shared left-column layout. OnStart reads
 * the coach page type and page number stored on ActiveUser and either selects a playlist video
 * (starting a recorded session when the server is connected) or opens a PageNav or EaseSequenceNav
 * page. OnUpdate loads and plays the selected clip, and when playback ends it writes the next page
 * type and number to ActiveUser and reopens the Coach section, so each step of the sequence is a
 * fresh start of this screen. After the last video it counts the completion in a user flag and
 * shows a bottom-right bar whose buttons go back to the main menu or start the next video on the
 * server. LayoutAll can widen or narrow the left column so the video area keeps the clip's aspect
 * ratio.
 */
using System;
using System.Linq;
using UnityEngine;

public class GraphLayoutEase : GraphLayoutImpl
{
#region Constructors

	public enum VideoScaleMode {
		StretchToFill				= 0,		// stretch to fill screen (scale width and height independently), retaining aspect ratio; may crop
		ScaleToFitNoBordersAllowed	= 1,		// scale proportionally to fit without borders
		ScaleToFit					= 2,		// scale to fit with borders
	}
	public VideoScaleMode videoScaleMode = VideoScaleMode.ScaleToFitNoBordersAllowed;	// Calculate the correct video size and position based on this

	public bool chooseUserButtonActive = true;


#endregion //Constructors


#region Methods

	protected override void OnStart()
	{
		base.OnStart();

		// Finds the "EmotionShiftAndResetOverview" item in the techniques category and records its
		// category and index; the Next Video button later uses them to start that video on the
		// server.
		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
			SessionCategories.Category techniques = categories.GetTechniques();
			
			ActiveUser.instance.NextGameCategory = techniques.Name;
			for(int i = 0; i < techniques.GetItemCount(); i++)
			{
				SessionCategories.Category.Item item = techniques.GetItem(i);
				if(item.Name == "EmotionShiftAndResetOverview")
				{
					ActiveUser.instance.NextGameCategoryItemIndex = i;
					break;
				}
			}
		}

		// Everything from here on runs after base.OnStart, which creates the left buttons and
		// loads the default textures that are replaced below.
		logo = ProjectSettings.Instance.Logo;

		mainBackgroundScaleMode = ScaleMode.ScaleAndCrop;
		CoachVideoPlaylist.Instance.ResetSelection();
		int pageAsInt = ActiveUser.instance.GetCoachPage();
Debug.Log("## pageAsInt " + pageAsInt);

bSequenceCompleted = false;

		// The page number means something different for each page type: a CoachVideoPlaylist.Item
		// for Video, a PageNav.Page for Coach, and it is not read for EaseCoach.
		switch(ActiveUser.instance.CoachPageType)
		{
		case ActiveUser.CoachPageTypeEnum.Video:
			CoachVideoPlaylist.Item page = (CoachVideoPlaylist.Item)pageAsInt;
			CoachVideoPlaylist.Instance.Select(page);

			if(SVClient.instance != null && SVClient.instance.IsConnected())
			{
				CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
				SessionCategories.Category techniques = categories.GetTechniques();
				SessionCategories.Category knowHow = categories.GetKnowHow();

				SessionCategories.Category.Item item = new SessionCategories.Category.Item();
				bool bSessionTypeInCategory = true;
				// The playlist item's name is looked up first among techniques and then among
				// know-how; the session is started and flagged as recording only if one of them
				// holds it.
				if(techniques.Contains(page.ToString()))
				{
					item = techniques.GetItem(page.ToString());
				}
				else if(knowHow.Contains(page.ToString()))
				{
					item = knowHow.GetItem(page.ToString());
				}
				else
				{
					bSessionTypeInCategory = false;
				}

				if(bSessionTypeInCategory == true)
				{
					SVClient.instance.SVSetSessionType(item.SessionType, item.SessionSubType);
					SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
					ActiveUser.instance.SetRecordingSession(true);
				}
			}

			ShowAllElements(false);
			break;
		case ActiveUser.CoachPageTypeEnum.Coach:
			Debug.Log("## get page nav");
			// The spoon bending page belongs to the EaseSequenceNav component, not PageNav, so it
			// reuses easeNav if it is already set and opens that page directly.
			if(pageAsInt == (int)PageNav.Page.SpoonBending)
			{
				if(easeNav == null)
				{
					easeNav = (EaseSequenceNav)gameObject.GetComponent("EaseSequenceNav");
					easeNav.Init(this);
				}
				easeNav.Open(EaseSequenceNav.Page.SpoonBending);

			}
			else
			{
				pageNav = (PageNav)gameObject.GetComponent("PageNav");
				pageNav.Init(this);
				pageNav.FirstPage();
			}
			break;

		case ActiveUser.CoachPageTypeEnum.EaseCoach:
			Debug.Log("Video sequence start.");
			easeNav = (EaseSequenceNav)gameObject.GetComponent("EaseSequenceNav");
			easeNav.Init(this);
			easeNav.FirstPage();
			break;
		}

		// create an audio track based on the selected movie texture
		audioObject = new GameObject("Audio Track");
		// The audio comes from a separate AudioSource, because OnUpdate gives it the movie's own
		// audio clip and starts both together.
		audioSource = audioObject.AddComponent("AudioSource") as AudioSource;
		audioSource.volume			= 1f;
		audioSource.playOnAwake 	= false;
		audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

       // Index 2 is LeftButtonEnum.NewUser; the array exists only after base.OnStart has run.
       leftButton[2].active = chooseUserButtonActive;

		hNavBar = new GraphLayoutHorizontalNavBar();
		hNavBar.Visible = false;

       // Overrides the main background set by the base; OnDrawGUI may draw backgroundOverlay over
       // it.
       mainBackground =  (Texture)ResourceLoader.Instance.Get("gui/white");
		backgroundOverlay  = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMMainBackground");
	}

	public override void LayoutAll()
	{
		// leftBarPercentX is changed only while base.LayoutAll runs and is put back afterwards, so
		// the public setting does not drift from one layout to the next.
		float save = leftBarPercentX;

		if(movieTexture != null && videoScaleMode == VideoScaleMode.ScaleToFitNoBordersAllowed)
		{
			movieTextureScaleMode = ScaleMode.StretchToFill;
			
			Rect m = CalcNumbersRect();

			// scale that will properly fit the texture while maintaining it's aspect ratio
			float aspect = (float)movieTexture.width / (float)movieTexture.height;

			// The video is sized to the full height above the numbers rect, and the left column
			// gets whatever width is left. For example, on a 1920×1080 screen with an 80 px
			// numbers rect and a 16:9 clip, vidWidth is 1000 × 1.778 ≈ 1778, which leaves about
			// 142 px for the left column.
			float vidWidth = (Screen.height - m.height) * aspect; 

			// The base turns this back into a width with floor(leftBarPercentX × standardWidth),
			// so the main rect it builds matches the clip's aspect ratio.
			leftBarPercentX = (float)(Screen.width - vidWidth) / (float)standardWidth;
		}
		else if(videoScaleMode == VideoScaleMode.StretchToFill)
		{
			movieTextureScaleMode = ScaleMode.StretchToFill;
		}
		else if(videoScaleMode == VideoScaleMode.ScaleToFit)
		{
			movieTextureScaleMode = ScaleMode.ScaleToFit;
		}

		base.LayoutAll();

		leftBarPercentX = save;

		// Stretches the text box from the top of the screen down to the nav bar, taking over the
		// column space the base gave to the logo.
		textBoxRect.y = 0f;
		textBoxRect.height = navBarRect.y;

		titleRect = new Rect(mainContentRect.x, 0f, mainContentRect.width, logoRect.height);
	}

	protected override void LayoutLogo()
	{
		if(logo != null)
		{
	        float scale = 0.9f;
	        float imageAspect = (float)logo.width / (float)logo.height;
	
			// Moves the logo image down by a fixed fraction of the current text box height; with
			// the height stretched by LayoutAll, this places it within that box.
			float yOffset = textBoxRect.height * logoYPercentOffset;
	        
	        logoImageRect = Calc.SizeRectInRect(logoRect, scale, scale, Calc.Align.CenterLeft, new Vector2(0f, 0f), imageAspect, false);
	        logoImageRect.y += yOffset;
		}
		else
		{
			logoImageRect = new Rect(0f, 0f, 0f, 0f);
		}
	}

	protected override void OnDrawGUI()
	{
		base.OnDrawGUI();

		// The overlay is drawn only where the video may leave borders (ScaleToFit) or before any
		// clip has been loaded.
		if(videoScaleMode == VideoScaleMode.ScaleToFit || movieTexture == null)
		{
			if(drawMainBackground)
			{
				GUI.DrawTexture(mainBackgroundRect, backgroundOverlay);
			}
		}

		if(movieTexture != null)
			GUI.DrawTexture(mainBackgroundRect, movieTexture, movieTextureScaleMode);

		if(pageNav != null)
			pageNav.PassOnGUI();

			GlobalKeyCheck.OnGuiCheckKeys();
			
		if(easeNav != null)
			easeNav.PassOnGUI();

		// LastButton clears itself when read, so each click on the bar is handled in exactly one
		// frame.
		hNavBar.OnGUI();
		GraphLayoutHorizontalNavBar.ButtonEnum navButton = hNavBar.LastButton;
        switch(navButton)
		{
        case GraphLayoutHorizontalNavBar.ButtonEnum.MainMenu:
			bPlayStarted = false;
			Nav.instance.OpenSection(Nav.Section.MainMenu);
            break;
        case GraphLayoutHorizontalNavBar.ButtonEnum.NextVideo:
			// Uses the category and item index stored by OnStart; both buttons then return to the
			// main menu.
			if(SVClient.instance != null && SVClient.instance.IsConnected())
			{
				CustomSessionCategories categories = SVClient.instance.GetSessionCategories();

				SessionCategories.Category techniques = categories.Get(ActiveUser.instance.NextGameCategory);
				SessionCategories.Category.Item item = techniques.GetItem(ActiveUser.instance.NextGameCategoryItemIndex);
				
				SVClient.instance.SVStartVideo(item.SessionType, item.SessionSubType);
			}
			
			bPlayStarted = false;
			Nav.instance.OpenSection(Nav.Section.MainMenu);
			break;
		}
	}

protected bool bSequenceCompleted = false;
protected bool bPlayStarted = false;
protected float timer;
	protected override void OnUpdate()
	{
		// preserve status alert handling
		GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> save = statusAlertWnd;

		// statusAlertWnd is saved before base.OnUpdate so that the code further down can tell
		// whether the alert window opened or closed during this frame.
		base.OnUpdate();
		timer += Time.deltaTime;

		if(bPlayStarted) 
		{
			// In the editor a clip counts as finished after 10 seconds of play.
			if(movieTexture.isPlaying == false || (Application.isEditor == true && timer >= 10f))
			{
				if(!bSequenceCompleted)
				{
					Debug.Log("Video completed. Go to next coach step.");
					// Clearing bPlayStarted makes this step run only once for each playback.
					bPlayStarted = false;
					if(SVClient.instance != null && SVClient.instance.IsConnected() && ActiveUser.instance.IsSessionRecording())
					{
						SVClient.instance.SVSessionStop();
						ActiveUser.instance.SetRecordingSession(false);
					}
					
					int pageValue = ActiveUser.instance.GetCoachPage();
					if(ActiveUser.instance != null)
					{
						// Sequence order: Intro video → EaseCoach pages → Video2 → spoon bending
						// page → Video3. The two page steps hand back through
						// SetEaseSequenceCompleted and SetSpoonBendingCompleted.
						if(pageValue == (int)CoachVideoPlaylist.Item.Intro) // go to next sequence video
						{
							ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.EaseCoach;
							ActiveUser.instance.SetCoachPage((int)CoachPage.Coach);
	Nav.instance.OpenSection(Nav.Section.Coach);
						}
						else if(pageValue == (int)CoachVideoPlaylist.Item.Video2) // go to spoon bending video
						{
							ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Coach;
							ActiveUser.instance.SetCoachPage((int)PageNav.Page.SpoonBending);
							Nav.instance.OpenSection(Nav.Section.Coach);
						}
						else if(pageValue == (int)CoachVideoPlaylist.Item.Video3)
						{
							// Treats a negative flag value as zero before adding one;
							// bSequenceCompleted stops this from being counted more than once on
							// the same screen.
							int num = ActiveUser.instance.GetUserFlag("SequenceCompleted");
							if(num < 0)
								num = 0;
							hNavBar.Visible = true;
							ActiveUser.instance.SetUserFlag("SequenceCompleted", num + 1);
							
							bSequenceCompleted = true;
						}
					}
				}
			}
		}

		if(movieTexture == null)
		{
			if(CoachVideoPlaylist.Instance.CurrentEntry.Ready)
			{
				movieTexture = CoachVideoPlaylist.Instance.CurrentEntry.Clip;

				if(movieTexture != null)
				{
					// Works on a copy of the playlist clip, so turning off looping and playing it
					// do not change the entry that CurrentEntry holds.
					movieTexture = (MovieTexture)MovieTexture.Instantiate(movieTexture);
					movieTexture.loop = false;
					audioSource.clip = movieTexture.audioClip;
				}
			}
		}

		if(movieTexture != null)
		{
			if(movieTexture.isReadyToPlay && !movieTexture.isPlaying)
			{
				// Both tracks start together only when the audio clip is missing or ready, and the
				// timer is reset so the 10-second editor cutoff counts from the start of playback.
				if(audioSource.clip == null || (audioSource.clip.isReadyToPlay && !audioSource.isPlaying))
				{
					movieTexture.Play();
					audioSource.Play();
					
					bPlayStarted = true;
					timer = 0;
				}
			}
		}

		if(pageNav != null)
		{
			pageNav.PassUpdate();

			// PageNav input is turned off while the status alert window is open and turned on
			// again when it closes.
			if(save == null && statusAlertWnd != null)
			{
				pageNav.BehaviourEnabled = false;
			}
			else if(save != null && statusAlertWnd == null)
			{
				pageNav.BehaviourEnabled = true;
			}
		}

		GlobalKeyCheck.OnUpdateCheckKeys();

		if(easeNav != null)
			easeNav.PassUpdate();
	}

	protected override void LeftButtonClicked(LeftButtonEnum button)
	{
		// Any left button first ends a recording session, clears the ActiveUser flags and stops
		// playback, and only then runs its own action.
		if(SVClient.instance != null && SVClient.instance.IsConnected() && ActiveUser.instance.IsSessionRecording())
		{
			SVClient.instance.SVSessionStop();
			ActiveUser.instance.SetRecordingSession(false);
		}
		ActiveUser.instance.SetDirectedByServer(false);
		ActiveUser.instance.SetDirectedFromMMenu(false);
		
		if(movieTexture != null)
			movieTexture.Stop();
		audioSource.Stop();
		
		switch(button)
		{
		case LeftButtonEnum.Quit:
			bPlayStarted = false;
			if(SVClient.instance != null && SVClient.instance.IsConnected())
			{
				SVClient.instance.SVCloseDisplayAndServer(ProjectSettings.Instance.ProductID);
			}
			break;
		case LeftButtonEnum.MainMenu:
			bPlayStarted = false;
			Nav.instance.OpenSection(Nav.Section.MainMenu);
			break;
		case LeftButtonEnum.NewUser:
			Nav.instance.OpenSection(Nav.Section.ChooseUser);
			break;
		}
	}

	protected override void OnDisableBehaviour()
	{
		// The status alert is closed before the base disables the behaviour.
		if(statusAlertWnd != null)
		{
			statusAlertWnd.Close();
		}

		base.OnDisableBehaviour();
	}

	protected override void LayoutGUI()
	{
		base.LayoutGUI();

		if(pageNav != null)
		{
			// The text area handed to the navigator starts just below the logo image and ends at
			// the bottom of the text box.
			Rect textRect = this.textBoxRect;
			textRect.y = logoImageRect.y + logoImageRect.height;
			textRect.height = this.textBoxRect.y + this.textBoxRect.height - textRect.y;

			pageNav.LayoutAll( Calc.GUIToRect(textRect), Calc.GUIToRect(mainContentRect), titleRect, textMargin );
		}

		if(easeNav != null)
		{
			Rect textRect = this.textBoxRect;
			textRect.y = logoImageRect.y + logoImageRect.height;
			textRect.height = this.textBoxRect.y + this.textBoxRect.height - textRect.y;
			
			easeNav.LayoutAll( Calc.GUIToRect(textRect), Calc.GUIToRect(mainContentRect), titleRect, textMargin );
		}

		Rect b = mainContentRect;

		// The bar sits at the bottom-right of the main content. For example, with 1000 px of
		// content width, buttonWidth is 165, its height is 55 and the bar is 2 × 165 × 1.4 = 462
		// px wide.
		float buttonWidth = (buttonPercentWidth*b.width);
		float buttonHeight =  buttonWidth/buttonRatio;
		float ButtonPercentX = 1.4f;

		hNavBar.Frame = new Rect(b.x + b.width - 2*buttonWidth*ButtonPercentX, b.y + b.height - buttonHeight,2*buttonWidth*ButtonPercentX, buttonHeight);;
	}

	public override PageNav PageNav { get { return pageNav; } }

	/// <summary>
	/// Moves on to the Video2 step by storing it on ActiveUser and reopening the Coach section,
	/// which runs OnStart again.
	/// </summary>
	public void SetEaseSequenceCompleted()
	{
		ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
		ActiveUser.instance.SetCoachPage((int)CoachVideoPlaylist.Item.Video2);
		Nav.instance.OpenSection(Nav.Section.Coach);
	}

	/// <summary>
	/// Moves on to the Video3 step in the same way; when Video3 finishes, the completion flag is
	/// counted and the nav bar is shown.
	/// </summary>
	public void SetSpoonBendingCompleted()
	{
		ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
		ActiveUser.instance.SetCoachPage((int)CoachVideoPlaylist.Item.Video3);
		Nav.instance.OpenSection(Nav.Section.Coach);
	}


#endregion //Methods


#region Properties

	/// <summary>
	/// Fraction of the text box height that LayoutLogo adds to the logo image's y position.
	/// </summary>
	protected const float logoYPercentOffset = 0.101f;

	protected MovieTexture			movieTexture;							// the movie clip 
	protected GameObject audioObject;
	protected AudioSource				audioSource;							// the audio source for the clip

	protected ScaleMode				movieTextureScaleMode;					// the scale mode for the movie clip depending on video scale mode

	protected Texture backgroundOverlay;

	protected Rect titleRect = new Rect(0, 0, 0, 0);

	float buttonPercentWidth = 0.165f;
	float buttonRatio = 3f;

	protected class GraphLayoutHorizontalNavBar : MMHorizontalNavBar
	{
		public enum ButtonEnum
		{
			MainMenu,
			NextVideo,
			Count
		}
		
		/// <summary>
		/// The title order must match ButtonEnum, because the clicked index is cast straight to
		/// that enum.
		/// </summary>
		protected static readonly string[] buttonTitles = { "Main Menu", "Next Video" };

		/// <summary>
		/// Count means that no click is waiting to be handled.
		/// </summary>
		protected ButtonEnum lastButton = ButtonEnum.Count;
		
		public GraphLayoutHorizontalNavBar() : base( buttonTitles )
		{
		}

		public ButtonEnum LastButton
		{
			get
			{
				// Returns the pending click and resets it to Count, so a single click is never
				// seen twice.
				ButtonEnum	lastButton = this.lastButton;
				this.lastButton = ButtonEnum.Count;
				return lastButton;
			}
			private set
			{}
		}
		
		protected override void OnButtonClicked( int buttonIndex )
		{
			this.lastButton = (ButtonEnum)buttonIndex;
		}
	}

	protected PageNav pageNav;
	protected EaseSequenceNav easeNav;
	/// <summary>
	/// Coach (1001) is the page number stored when moving from the Intro video to the EaseCoach
	/// pages.
	/// </summary>
	public enum CoachPage
	{
		Video1 = 1000,
		Coach = 1001,
		Video2 = 1002,
		SpoonBending = 1003,
		Video3 = 1004
	}
	protected GraphLayoutHorizontalNavBar hNavBar;

	protected CoachPage page = CoachPage.Video1;

#endregion //Properties
}
