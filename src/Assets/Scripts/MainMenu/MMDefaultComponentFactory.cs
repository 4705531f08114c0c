/*
 * Supplies the main menu's default parts: a vertical bar of in-app actions, a horizontal bar of
 * external actions, two backgrounds and a base color. Each bar and background is built on first
 * access and then reused. Both bar classes map a clicked index onto their ButtonEnum and pass the
 * action on to the navigation singletons or to the SVClient connection. Their PassOnGUI overrides
 * work out again, on every pass, which buttons show from the run mode, the current page and
 * whether a user page is open, and then hand drawing to the base bar. CreatePage withholds the
 * main menu page until the active user has completed the coach.
 */
using System;
using UnityEngine;

public class MMDefaultComponentFactory : MMComponentFactory 
{
	// VERTICAL nav bar contains:
	// 0 "export all sessions to Excel CSV",
	// 1 "clinical control panel", 
	// 2 "change user", 3 "change breath pacer", 4 "repeat orientation", 5 "community", 
	// 6 "intro to heart rate", 
	// 7 "progress review", 8 "main menu"
	protected MMDefaultVerticalNavBar navigationBar;

	// HORIZONTAL nav bar contains:
	// 0 "purchase", 1 "about ease", 2 "install half life 2", 3 "forum", 4 "user guide", 5 "quit"
	protected MMDefaultHorizontalNavBar externalNavigationBar;

    protected SVGUIElement background;
	protected SVGUIElement pageBackground;

	public MMDefaultComponentFactory()
	{
	}

	public override MMTextGUIElement NavigationBar 
	{
		get
		{
			// The bar is created on first read and kept, so every caller gets the same instance
			// and its button state persists between reads.
			if (navigationBar == null)
			{
				navigationBar = new MMDefaultVerticalNavBar();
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
				externalNavigationBar = new MMDefaultHorizontalNavBar();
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
				background = new MMBackground();
			}
			return background;
		}
	}

	public override MainMenuNav.MMPage Page
	{
		get
		{
			return base.Page;
		}

		set
		{
            base.Page = value;
		}

	}

	protected override MMPageBase CreatePage(MainMenuNav.MMPage page)
	{
		MMPageBase ret = null;
		// Returns null instead of a main menu page while the active user has not completed the
		// coach. Every other page, and the main menu once the coach is done, comes from the base
		// factory.
		if ( page==MainMenuNav.MMPage.MainMenu && ActiveUser.instance.IsCompletedCoach() == false )
           ret = null;
		else
			ret = base.CreatePage(page);
		return ret;
	}

	public override SVGUIElement PageBackground
	{
		get
		{
			if (pageBackground == null)
			{
                pageBackground = new MMBackground("gui/MainMenu/MMMainBackground", false);
			}
			return pageBackground;
		}
	}

	public override Color BaseColor
	{
		get
		{
			// Channels of 18, 156 and 199 out of 255 give roughly 0.071, 0.612 and 0.780, fully
			// opaque; a new value is built on each read.
			return new UnityEngine.Color (18.0f / 255.0f, 156.0f / 255.0f, 199f / 255.0f, 1.0f);
		}
	}

    protected class MMDefaultVerticalNavBar : MMVerticalNavBar
    {
        /// <summary>
        /// Member order must match buttonTitles, because each value is used as an index into
        /// buttons; Count equals the number of titles, nine.
        /// </summary>
        public enum ButtonEnum : int
        {
            ExportMultisession,
            ClinicalControlPanel,
            ChangeUser,
            SetPacer,
            GoToCoach,
            Community,
            Help,
            ReviewSession,
            MainMenu,
            Count
        };
        protected static readonly string[] buttonTitles = new string[]
        {
            "export all sessions to Excel CSV",
            "clinical control panel",
            "change user",
            "change breath pacer",
            "repeat orientation",
            "community",
            "intro to heart rate",


            "progress review",
            "main menu",
        };

        public MMDefaultVerticalNavBar() : base(buttonTitles)
        {
            // Run mode stays Normal unless a client exists and is connected. This also means the
            // Review branch below can only be reached with a non-null SVClient.instance.
            SVClient.RunMode runMode = SVClient.RunMode.Normal;
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                runMode = SVClient.instance.GetRunMode();
            }

            if (runMode == SVClient.RunMode.Review)
            {
                // Review mode starts with every button hidden, then turns back on only change
                // user, progress review and, for the clinical version, the export.
                for (int i = 0; i < (int)ButtonEnum.Count; i++)
                {
                    buttons[i].active = false;
                }
                buttons[(int)ButtonEnum.ChangeUser].active = true;
                buttons[(int)ButtonEnum.ReviewSession].active = true;



                buttons[(int)ButtonEnum.ExportMultisession].active = SVClient.instance.mClinicalVersion;

            }
            else
            {
                // Outside review mode, community, intro to heart rate and export start hidden.
                // PassOnGUI never touches community or intro to heart rate, so those two stay
                // hidden in either branch.
                buttons[(int)ButtonEnum.Community].active = false;
                buttons[(int)ButtonEnum.Help].active = false;
                buttons[(int)ButtonEnum.ExportMultisession].active = false;
            }

            background = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMTopLeftBackground2");
        }

        protected override void OnButtonClicked(int buttonIndex)
        {
            // Indices from the base bar are cast straight to ButtonEnum. Community has no action,
            // and any value without a case does nothing.
            ButtonEnum button = (ButtonEnum)buttonIndex;
            switch (button)
            {
                case ButtonEnum.ChangeUser:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.ChooseUser);
                    break;

                case ButtonEnum.GoToCoach:
                    Nav.instance.OpenSection(Nav.Section.Coach);
                    break;

                case ButtonEnum.Community:
                    break;

                case ButtonEnum.Help:
                    ActiveUser.instance.SetDirectedFromMMenu(true);
                    // The direction flag and the coach page are both set before OpenSection, so
                    // they are already in place when the Coach section opens.
                    ActiveUser.instance.SetCoachPage((int)PageNav.Page.IntroAverageHR);
                    Nav.instance.OpenSection(Nav.Section.Coach);
                    break;

                case ButtonEnum.ReviewSession:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
                    break;

                case ButtonEnum.SetPacer:
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.SetPacer);
                    break;

                case ButtonEnum.MainMenu:
                    // Leaving an environment or mini game chooser resets the run mode to Normal
                    // before the main menu page opens; any other run mode is kept.
                    if (SVClient.instance != null)
                    {
                        SVClient.RunMode runMode = SVClient.instance.GetRunMode();
                        bool playingEnv = (runMode == SVClient.RunMode.EnvironmentsChooser || runMode == SVClient.RunMode.MiniGamesChooser);
                        if (playingEnv)
                        {
                            SVClient.instance.SetRunMode(SVClient.RunMode.Normal);
                        }
                    }
                    MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
                    break;
                case ButtonEnum.ClinicalControlPanel:
                    GlobalKeyCheck.Visible = true;
                    break;
                case ButtonEnum.ExportMultisession:
                    GlobalKeyCheck.ExportMultisession();
                    break;

            }
        }

        protected override void PassOnGUI()
        {
            // With no connected client, the mode is treated as Normal and the version as
            // non-clinical.
            bool clinicalVersion = false;
            SVClient.RunMode runMode = SVClient.RunMode.Normal;
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                runMode = SVClient.instance.GetRunMode();
                clinicalVersion = SVClient.instance.mClinicalVersion;
            }

            bool playingEnv = (runMode == SVClient.RunMode.EnvironmentsChooser || runMode == SVClient.RunMode.MiniGamesChooser);
            // Worked case: run mode Review, no user page, clinical version. Here normalRunMode is
            // false while notUserPage and topLeftReviewVersion are true, so change user, progress
            // review and export show, and orientation, pacer and clinical control panel hide.
            bool normalRunMode = (MainMenuNav.instance.userPage == false && playingEnv == false && runMode != SVClient.RunMode.Review);
            bool notUserPage = (MainMenuNav.instance.userPage == false && playingEnv == false);
            bool topLeftReviewVersion = (MainMenuNav.instance.userPage == false && playingEnv == false && (runMode == SVClient.RunMode.Review) && clinicalVersion);

            // if in a profile, hide these, else show
            if (buttons[(int)ButtonEnum.ChangeUser].active != notUserPage)
            {
                buttons[(int)ButtonEnum.ChangeUser].active = notUserPage;
                needsLayout = true;
            }
            // if in a profile, hide these, else show
            if (buttons[(int)ButtonEnum.GoToCoach].active != normalRunMode)
            {
                buttons[(int)ButtonEnum.GoToCoach].active = normalRunMode;
                needsLayout = true;
            }
            // if in a profile, hide these, else show
            if (buttons[(int)ButtonEnum.ReviewSession].active != notUserPage)
            {
                buttons[(int)ButtonEnum.ReviewSession].active = notUserPage;
                needsLayout = true;
            }

            // if in a profile, hide these, else show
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
            // The main menu button hides on the main menu page unless an environment or mini game
            // chooser is active; elsewhere it shows whenever no user page is open.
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


            if (buttons[(int)ButtonEnum.ClinicalControlPanel].active != normalRunMode)
            {
                buttons[(int)ButtonEnum.ClinicalControlPanel].active = normalRunMode;
                needsLayout = true;
            }
            if (buttons[(int)ButtonEnum.ExportMultisession].active != topLeftReviewVersion)
            {
                buttons[(int)ButtonEnum.ExportMultisession].active = topLeftReviewVersion;
                needsLayout = true;
            }
          
            base.PassOnGUI();
        }
    }



    protected class MMDefaultHorizontalNavBar : MMHorizontalNavBar
    {
        public enum ButtonEnum : int
        {
            Purchase,
            AboutEase,
            InstallHL2,
            Forum,
            Help,
            Quit,
            Count
        };
        /// <summary>
        /// Order must match ButtonEnum, whose values index these buttons.
        /// </summary>
        protected static readonly string[] buttonTitles = new string[]
        {
            "purchase",
            "about ease",
            "install half life 2",
            "forum",
            "user guide",
            "quit",
        };

        public MMDefaultHorizontalNavBar() : base(buttonTitles)
		{
			// Purchase, about and install start hidden. Forum shows only when there is no client
			// or emotion detection is off, and also the project version is not PPZ.
			buttons[(int)ButtonEnum.Purchase].Visible = false;
			buttons[(int)ButtonEnum.AboutEase].Visible = false;

            buttons[(int)ButtonEnum.Forum].Visible = ((SVClient.instance == null || SVClient.instance.mEmotionDetection == false) && ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ);
			buttons[(int)ButtonEnum.InstallHL2].Visible = false;
		}

		protected override void OnButtonClicked(int buttonIndex)
		{
			ButtonEnum button = (ButtonEnum)buttonIndex;
			switch(button)
			{
                // Purchase and about have no action. The other actions run only with a connected
                // client and are dropped otherwise.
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
					if(SVClient.instance != null && SVClient.instance.IsConnected())
					{
						SVClient.instance.SVOpenUrl("http://www.vendor.example/aliveforumredirect.php");
					}
                    break;

                case ButtonEnum.Quit:
					if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
						SVClient.instance.SVCloseDisplayAndServer(ProjectSettings.Instance.ProductID);
                    }
                    break;
				
				case ButtonEnum.InstallHL2:
                    if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
						SVClient.instance.SVOpenUrl("http://www.vendor.example/installhalflife2");
                    }
                    break;
			}
		}

		protected override void PassOnGUI()
		{
			// The install button only ever turns on here, so once it is shown the device and
			// category lookups are skipped on later passes. It is shown when either device name
			// reports running and the HL2 games item is not active.
			if(!buttons[(int)ButtonEnum.InstallHL2].Visible)
			{
				if(SVClient.instance != null && SVClient.instance.IsConnected())
				{
					if(SVClient.instance.IsDeviceRunning("HMD") || SVClient.instance.IsDeviceRunning("HM"))
					{
						CustomSessionCategories custom = SVClient.instance.GetSessionCategories();
						SessionCategories.Category games = custom.GetGames();
						SessionCategories.Category.Item greatDismal = games.GetItem("HL2");
						if(!greatDismal.IsActive)
						{
							buttons[(int)ButtonEnum.InstallHL2].Visible = true;
							needsLayout = true;
						}
					}
				}
			}
			base.PassOnGUI();
		}

    }
}
