/*
 * Holds one lazily created factory, chosen by project version, that builds main-menu page objects
 * and supplies shared menu components. Setting Page cleans up the previous page object before it
 * creates and initializes the next one, so at most one page object is live at a time. Subclasses
 * supply the navigation bars, backgrounds and base color.
 */
using UnityEngine;

public abstract class MMComponentFactory
{
	protected static MMComponentFactory instance = null;

	protected MainMenuNav.MMPage currentPage = MainMenuNav.MMPage.None;
	protected MMPageBase currentPageObject = null;

	public virtual MainMenuNav.MMPage Page
	{
		get
		{
			return currentPage;
		}
		set
		{
			// Assigning the same page again still cleans up and rebuilds its page object.
			currentPage = value;
			if (currentPageObject != null)
			{
				currentPageObject.CleanupPage();
				currentPageObject = null;
			}
			// With None, PageObject stays null after the old page is cleaned up.
			if (currentPage != MainMenuNav.MMPage.None)
			{
				currentPageObject = CreatePage(currentPage);
				// CreatePage returns null for pages it doesn't map, so InitPage is skipped for
				// them.
				if (currentPageObject != null)
				{
					currentPageObject.InitPage(currentPage);
				}
			}
		}
	}

	public MMPageBase PageObject
	{
		get
		{
			return currentPageObject;
		}
	}

	protected virtual MMPageBase CreatePage(MainMenuNav.MMPage page)
	{
		MMPageBase thePage = null;

		switch (page)
		{
			// These three pages share one class; InitPage receives the specific enum value.
			case MainMenuNav.MMPage.ChooseUser:
			case MainMenuNav.MMPage.AddUser:
			case MainMenuNav.MMPage.RemoveUser:
				thePage = new MMPageChooseUser();
				break;
			case MainMenuNav.MMPage.MainMenu:
				thePage = new MMPageMainMenu();
				break;
			case MainMenuNav.MMPage.SetPacer:
				thePage = new MMPageSetPacer();
				break;
			case MainMenuNav.MMPage.SessionReview:
				thePage = new MMPageSessionReview();
				break;
			case MainMenuNav.MMPage.MultiSession:
				thePage = new MMPageMultiSession();
				break;
			case MainMenuNav.MMPage.DetailedSingleSession:
				thePage = new MMPageDetailedSingleSession();
				break;
			case MainMenuNav.MMPage.DetailedMultiSession:
				thePage = new MMPageDetailedMultiSession();
				break;
			case MainMenuNav.MMPage.Environments:
				thePage = new MMPageEnvironments();
				break;
			case MainMenuNav.MMPage.MiniGames:
				thePage = new MMPageMiniGames();
				break;
			case MainMenuNav.MMPage.InnerTube:
				thePage = new MMPageInnerTube();
				break;
			case MainMenuNav.MMPage.ParticleEditor:
				thePage = new MMPageParticleEditor();
				break;
		}

		return thePage;
	}

	public abstract MMTextGUIElement NavigationBar
	{
		get;
	}

	public abstract SVGUIElement ExternalNavigationBar
	{
		get;
	}

	public abstract SVGUIElement Background
	{
		get;
	}

	public abstract SVGUIElement PageBackground
	{
		get;
	}

	public abstract Color BaseColor
	{
		get;
	}

	public static MMComponentFactory Instance
	{
		get
		{
			if (instance == null)
			{				
				// The version is read only on first access; later changes to ProjectVersion keep
				// the factory already built.
				switch (ProjectSettings.Instance.ProjectVersion)
				{
					case ProjectSettings.Version.Ease:
						instance = new MMEaseComponentFactory();
						break;
					default:
						instance = new MMDefaultComponentFactory();
						break;
				}
			}
			
			return instance;
		}
		private set
		{}
	}
};
