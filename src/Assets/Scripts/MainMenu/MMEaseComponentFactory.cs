/*
 * Builds the main menu's concrete pieces: a vertical bar of menu actions, a horizontal bar of
 * outward actions, two backgrounds, a base color and the main menu page. Each element is created
 * on the first read of its property and then reused, so every caller shares one instance. The
 * vertical bar opens pages through MainMenuNav or calls SVClient. Each frame it works out again
 * which of its buttons show, from the current page and whether a user page is open, and sets
 * needsLayout when that changes. The horizontal bar sends help, link and quit requests to SVClient
 * only while it is connected.
 */
using UnityEngine;

public class MMEaseComponentFactory : MMComponentFactory
{
	// VERTICAL nav bar contains:
//	"change user", "change breath pacer", "watch intro", "community", "intro to heart rate", "review progress", "main menu"

	// index 3 "community" is hidden, index 4  "intro to heart rate" is hidden
	protected MMEaseVerticalNavBar navigationBar;
	// HORIZONTAL nav bar contains:
	//"purchase", "about ease", "install half life 2", "forum", "go deeper", "user guide", "quit"
	protected MMEaseHorizontalNavBar externalNavigationBar;

	/// <summary>
	/// Created on the first read of Background and kept for every later read.
	/// </summary>
	protected SVGUIElement background;
	protected SVGUIElement pageBackground;

	public MMEaseComponentFactory()
	{
	}

	/// <summary>
	/// Declared as MMTextGUIElement, but the instance behind it is always the vertical bar subclass
	/// below.
	/// </summary>
	public override MMTextGUIElement NavigationBar 
	{
		get
		{
			if (navigationBar == null)
			{
				navigationBar = new MMEaseVerticalNavBar();
			}
			
			return navigationBar;
		}
	}

	public override SVGUIElement ExternalNavigationBar
	{
		get
		{
			if (externalNavigationBar == null)
			{
				externalNavigationBar = new MMEaseHorizontalNavBar();
			}
			
			return externalNavigationBar;
		}
	}

	public override SVGUIElement Background
	{
		get
		{
			if (background == null)
			{
				background = new MMEaseBackground();
			}
			
			return background;
		}
	}

	public override SVGUIElement PageBackground
	{
		get
		{
			if (pageBackground == null)
			{
                // Unlike Background, this uses the plain MMBackground, with no white underlay
                // drawn beneath it.
                pageBackground = new MMBackground("gui/MainMenu/MMMainBackground", true);
			}
			return pageBackground;
		}
	}


	//=======PAGES!======


	protected override MMPageBase CreatePage( MainMenuNav.MMPage page )
	{
		MMPageBase ret = null;

		// Only the MainMenu page is swapped for the OEM variant; every other page comes from the
		// base factory unchanged.
		if( page!=MainMenuNav.MMPage.MainMenu )
		{
			ret = base.CreatePage( page );
		}else{
			ret=new MMPageMainMenuOEM();
		}
		return ret;
	}

    public override Color BaseColor
    {
        get
        {
            // Channels are divided by 255 to map 0–255 values into Unity's 0–1 range: (121, 204,
            // 0) gives about (0.47, 0.80, 0.00), fully opaque.
            return new UnityEngine.Color(121.0f / 255.0f, 204.0f / 255.0f, 0, 1.0f);
        }
    }




    protected class MMEaseVerticalNavBar : MMVerticalNavBar
    {
        /// <summary>
        /// Member order must match buttonTitles, because each value is used directly as an index
        /// into buttons; Count equals the seven titles.
        /// </summary>
        public enum ButtonEnum : int
        {
            ChangeUser,
            SetPacer,
            GoToCoach,
            Community,
            Help,
            ReviewSession,
            MainMenu,
            Count
        };


        protected const float logoYPercentOffset = 0.153f;
        protected const float textBoxXOffsetPercent = 0.05f;


        protected static readonly string[] buttonTitles = new string[]
        {
            "change user",
            "change breath pacer",
            "watch intro",
            "community",
            "intro to heart rate",
            "review progress",
            "main menu",
        };

        public MMEaseVerticalNavBar() : base(buttonTitles)
        {
            // PassOnGUI never changes these two buttons, so they stay inactive for the bar's whole
            // life.
            buttons[(int)ButtonEnum.Community].active = false;
            buttons[(int)ButtonEnum.Help].active = false;

            // 115/255 is about 0.45 on each channel, giving a mid grey.
            textStyle.normal.textColor = new UnityEngine.Color(115.0f/255.0f, 115.0f/255.0f, 115.0f/255.0f, 1.0f);
        }

        protected override void OnButtonClicked(int buttonIndex)
        {
            // Community has a case but does nothing, so a click on it only reaches the run-mode
            // reset below.
            ButtonEnum button = (ButtonEnum)buttonIndex;
            switch (button)
            {
                case ButtonEnum.ChangeUser:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.ChooseUser);
                    break;

                case ButtonEnum.GoToCoach:
			        // While SVClient is missing or not connected, this click starts no video.
			        if(SVClient.instance != null && SVClient.instance.IsConnected())
			        {
				        SVClient.instance.SVStartVideo("Know How", "Introduction");
			        }
                    break;

                case ButtonEnum.Community:
                    break;

                case ButtonEnum.Help:
                    // Both values are set before OpenSection, so they are already in place when
                    // the Coach section opens.
                    ActiveUser.instance.SetDirectedFromMMenu(true);
                    ActiveUser.instance.SetCoachPage(10);
                    Nav.instance.OpenSection(Nav.Section.Coach);
                    break;

                case ButtonEnum.ReviewSession:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
                    break;

                case ButtonEnum.SetPacer:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.SetPacer);
                    break;

                case ButtonEnum.MainMenu:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
                    break;

            }

            // This runs after any click, with no connection check, and returns a chooser run mode
            // (environments or mini-games) to Normal.
            if (SVClient.instance != null)
            {
                SVClient.RunMode runMode = SVClient.instance.GetRunMode();
                bool playingEnv = (runMode == SVClient.RunMode.EnvironmentsChooser || runMode == SVClient.RunMode.MiniGamesChooser);
                if (playingEnv)
                {
                    SVClient.instance.SetRunMode(SVClient.RunMode.Normal);
                }
            }
        }

        /// <summary>
        /// Button visibility is worked out here on every GUI pass, before the base class draws.
        /// </summary>
        protected override void PassOnGUI()
        {
            SVClient.RunMode runMode = SVClient.RunMode.Normal;
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                runMode = SVClient.instance.GetRunMode();
            }
            bool playingEnv = false;
            // With playingEnv false, normalRunMode reduces to "no user page is open".
            bool normalRunMode = (MainMenuNav.instance.userPage == false && playingEnv == false);
            // if in a profile, hide these, else show
            if (buttons[(int)ButtonEnum.ChangeUser].active != normalRunMode)
            {
                // The value is written and needsLayout set only when it differs, so layout is
                // requested only on a real change.
                buttons[(int)ButtonEnum.ChangeUser].active = normalRunMode;
                needsLayout = true;
            }
            // if in a profile, hide these, else show
            if (buttons[(int)ButtonEnum.GoToCoach].active != normalRunMode)
            {
                buttons[(int)ButtonEnum.GoToCoach].active = normalRunMode;
                needsLayout = true;
            }
            // if in a profile, hide these, else show
            if (buttons[(int)ButtonEnum.ReviewSession].active != normalRunMode)
            {
                buttons[(int)ButtonEnum.ReviewSession].active = normalRunMode;
                needsLayout = true;
            }

            // if in  SetPacer, hide this thing, else show
            if (MainMenuNav.instance.GetCurrentPage() == MainMenuNav.MMPage.SetPacer)
            {
                if (buttons[(int)ButtonEnum.SetPacer].active == true)
                {
                    buttons[(int)ButtonEnum.SetPacer].active = false;
                    needsLayout = true;
                }
            }
            else
            {
                if (buttons[(int)ButtonEnum.SetPacer].active != normalRunMode)
                {
                    buttons[(int)ButtonEnum.SetPacer].active = normalRunMode;
                    needsLayout = true;
                }
            }
            // if NOT in MainMenu, show this
            if (MainMenuNav.instance.GetCurrentPage() == MainMenuNav.MMPage.MainMenu && (playingEnv == false))
            {
                if (buttons[(int)ButtonEnum.MainMenu].active == true)
                {
                    buttons[(int)ButtonEnum.MainMenu].active = false;
                    needsLayout = true;
                }
            }
            else
            {
                if (buttons[(int)ButtonEnum.MainMenu].active != !MainMenuNav.instance.userPage)
                {
                    buttons[(int)ButtonEnum.MainMenu].active = !MainMenuNav.instance.userPage;
                    needsLayout = true;
                }
            }
           
            // Called last, so the buttons drawn this frame already reflect the flags set above.
            base.PassOnGUI();
        }

        protected override void Layout()
        {
            // Base layout runs first, since buttonBackgroundRect and bounds must be set before the
            // logo and text are placed.
            base.Layout();

            if (logo != null)
            {
                // The logo sits 15.3% of the way down the gap above the buttons: with bounds.y 0
                // and buttonBackgroundRect.y 200, logoRect.y is 30.6.
                logoRect.y = bounds.y + (buttonBackgroundRect.y - bounds.y) * logoYPercentOffset;
                logoRect.x = bounds.x;

                // The text starts one full logo height below the logo's bottom edge and runs to
                // the bottom of bounds.
                textRect.y = logoRect.y + logoRect.height + logoRect.height;
                textRect.height = (bounds.y + bounds.height) - textRect.y;
                // Insets the text by 5% of width on each side: a width of 400 gives an offset of
                // 20 and a text width of 360.
                float textBoxXOffset = textBoxXOffsetPercent * bounds.width;
                textRect.x = bounds.x + textBoxXOffset;
                textRect.width = bounds.width - (textBoxXOffset * 2);
            }
        }

        protected override void LayoutLogo()
        {
            if (logo != null)
            {
                float logoHeightScale = 0.9f;
                float logoAspectRatio = ((float)logo.width / (float)logo.height);
                // Sized with Calc.SizeRectInRect from bounds, top-centre aligned and kept to the
                // logo's width-to-height ratio.
                logoRect = Calc.SizeRectInRect(bounds, 1f, 0.5f, Calc.Align.TopCenter, new Vector2(0, 10), logoAspectRatio, true);
            }
            else
            {
                // With no logo, a zero rect is used so later layout maths has defined values.
                logoRect = new Rect(0, 0, 0, 0);
            }
        }
    }
        
    protected class MMEaseHorizontalNavBar : MMHorizontalNavBar
    {
        /// <summary>
        /// Order must match buttonTitles, as each value indexes buttons; Help is the "user guide"
        /// entry.
        /// </summary>
        public enum ButtonEnum : int
        {
            Purchase,
            AboutEase,
            InstallHL2,
            Forum,
			GoDeeper,
            Help,
            Quit,
            Count
        };
        protected static readonly string[] buttonTitles = new string[]
        {
   			"purchase",
			"about ease",
            "install half life 2",
            "forum",
			"go deeper",
            "user guide",
            "quit",
        };
        public MMEaseHorizontalNavBar() : base(buttonTitles)
		{
			// Four of seven are hidden, so only install, user guide and quit show; Layout gives
			// hidden buttons no space.
			buttons[(int)ButtonEnum.Purchase].Visible = false;
			buttons[(int)ButtonEnum.AboutEase].Visible = false;

			buttons[(int)ButtonEnum.Forum].Visible = false;
			buttons[(int)ButtonEnum.GoDeeper].Visible = false;
		}

		protected override void OnButtonClicked(int buttonIndex)
		{
			ButtonEnum button = (ButtonEnum)buttonIndex;
			switch(button)
			{
                // Purchase and AboutEase have cases but do nothing when clicked.
                case ButtonEnum.Purchase:
                    break;

                case ButtonEnum.AboutEase:
                    break;

                case ButtonEnum.Help:
					if(SVClient.instance != null && SVClient.instance.IsConnected())
					{
                        SVClient.instance.SVOpenHelp();
					}
                    break;

                case ButtonEnum.Forum:
				{
					if(SVClient.instance != null && SVClient.instance.IsConnected())
					{
						SVClient.instance.SVOpenUrl("http://www.studio.example/forum/");
					}
					}
                    break;

				case ButtonEnum.GoDeeper:
					{
						if(SVClient.instance != null && SVClient.instance.IsConnected())
						{
							SVClient.instance.SVOpenUrl("http://www.studio.example/godeeper/");
						}
					}
					break;
                case ButtonEnum.Quit:
					if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
						// Passes the project's ProductID so the close request names this product.
						SVClient.instance.SVCloseDisplayAndServer(ProjectSettings.Instance.ProductID);
                    }
                    break;
				
				case ButtonEnum.InstallHL2:
                    if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
						SVClient.instance.SVOpenUrl("http://www.studio.example/halflifehowto/");
                    }
                    break;
			}
		}
    }

    /// <summary>
    /// A background that paints a white texture over its whole bounds before the base image is
    /// drawn on top.
    /// </summary>
    protected class MMEaseBackground : MMBackground
    {
        protected Texture underlay;
        public MMEaseBackground() : base("gui/MainMenu/MMBackground", true)
        {
            // If this lookup yields null, PassOnGUI just skips the underlay.
            underlay = (Texture)ResourceLoader.Instance.Get("gui/white");
        }
        protected override void PassOnGUI()
        {
            if (underlay != null)
            {
                GUI.DrawTexture(bounds, underlay);
            }
            base.PassOnGUI();
        }
    }

}
