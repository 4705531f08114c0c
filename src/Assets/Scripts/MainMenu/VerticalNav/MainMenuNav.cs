using UnityEngine;
using System;

public class MainMenuNav
{
	public bool userThumbnails = false;	// Used to manage the thumbnails
	
	public bool userPage = false;
	public bool moreInfoReviewPage = false;
	
	// Might want to change this later.  This enum listing defines
	// the order of the nav, and the only reason the order matters
	// now is because AdditionalParametersToMMPage() uses 
	// Enum.GetValues(typeof(MMPage)) to get the list of indexes,
	// which in turn is keyed to the order that the pages appear
	// in the nav.
	public enum MMPage
	{
		Unknown,
		MainMenu, 
		ChooseUser, 
		AddUser, 
		RemoveUser, 
		SetPacer,
		MultiSession, 
		SessionReview, 
		DetailedSingleSession, 
		DetailedMultiSession, 
		Environments, 
		MiniGames, 
		InnerTube, 
		ParticleEditor,
		None = Unknown
	} 
	
	MMPageBase currentPageObject = null;
	MMPage currentPage = MMPage.Unknown;
	
	private MainMenuNav(){}
	public static MainMenuNav instance = new MainMenuNav();
	
    public bool IsDisplayingUserSystemMessage { get { return (userSystemMessage != null); } }


	// A GUIUtilities.MessageWindow object used to pass
	// messages up from the server to the user that
	// occur in any page.
	GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> userSystemMessage = null;

	bool enabled = false;
	
	// Region allocated for the main content of each page
	Rect mainContentRect = new Rect(0f, 0f, 0f, 0f);
	Rect mainBgRect = new Rect(0f, 0f, 0f, 0f);

	bool subscribedToUserSystemEvents = false;

	public void Init(){		
		if (Nav.instance.GetCurrentSection() == Nav.Section.ChooseUser) {
			Open(MMPage.ChooseUser);
		} 
		else if (Nav.instance.GetCurrentSection() == Nav.Section.MultiSessionReview) {
			Open(MMPage.MultiSession);
		} 
		else {
			Open(MMPage.MainMenu);
		}
	}
	
	public void Open(MMPage page)
	{
		Debug.Log("Open " + page);
		
		currentPage = page;
		
		if( (SVClient.instance != null) && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSendCoachStatus(currentPage.ToString());
		}
	
            Debug.Log(currentPage.ToString());
		
	 userPage = false;
	 moreInfoReviewPage = false;
	
		// User has some additional rules.	
		MMComponentFactory.Instance.Page = currentPage;
		currentPageObject = MMComponentFactory.Instance.PageObject;

		switch (currentPage) {
		    case MMPage.ChooseUser:
		    case MMPage.AddUser:
		    case MMPage.RemoveUser:
			    // user needs a spinner while everything is initiated and so we can release
			    // any old profiles...
			    ActiveUser.instance.SetUserDataLoaded(false);
			    userPage = true;
			    break;

		    case MMPage.DetailedSingleSession:
			    moreInfoReviewPage = true;
			    // see ComponentFactory for additional work...
			    break;            

		    case MMPage.DetailedMultiSession:
			    moreInfoReviewPage = true;
			    break;
		}
		
		if (currentPageObject != null) {
			currentPageObject.Enabled = enabled;
		}
		
		MainMenuLayout.instance.SetNeedsLayout();
		LayoutAll(mainContentRect, mainBgRect);

        // Used by the nav so that if we restart the application
        // in the middle of a review, the review can be restarted
        // with all the correct parameters.
        Nav.instance.StoreCurrentMainMenuSection(currentPage);


	}
    public void PassUpdate()
    {
        if (userSystemMessage != null)
        {
            DialogWindow.ButtonType result = (DialogWindow.ButtonType)(userSystemMessage.Value);
            if (result != DialogWindow.ButtonType.Invalid)
            {
                userSystemMessage = null;
            }
        }

        if (!subscribedToUserSystemEvents && (SVClient.instance != null))
        {
            SVClient.instance.UserSystemEventHandler += OnUserSystemEvent;
            subscribedToUserSystemEvents = true;
        }


	  if(!userPage)
	  {
	      GlobalKeyCheck.OnUpdateCheckKeys();
	  }
      
        if (currentPageObject != null)
        {
            currentPageObject.PassUpdate();
        }
    }
    public void PassOnGUI()
    {
	  if(!userPage)
	  {
		GlobalKeyCheck.OnGuiCheckKeys();
	  }
	  
        if (currentPageObject != null)
        {
            currentPageObject.PassOnGUI();
        }
    }
	public void LayoutAll(Rect _mainContentRect, Rect _mainBgRect)
    {
		mainContentRect = _mainContentRect;
		mainBgRect = _mainBgRect;
		if (currentPageObject != null) {
			currentPageObject.LayoutAll(mainContentRect, mainBgRect);
		}
    }
	public MMPage GetCurrentPage()
	{
		return currentPage;
	}
	public void RefreshCurrentPage()
	{
		if (currentPageObject != null) {
            currentPageObject.Refresh();
		}
	}
	
	public bool Enabled {
		 
		 get {return enabled;}
		 set {
			if (enabled != value) {
				if (currentPageObject != null) {
					currentPageObject.Enabled = value;
				}
				enabled = value;
			}
		}
	}
	
	public bool Ready { 
		get {
			bool ready = true;
			if (currentPageObject != null) {
				ready = currentPageObject.Ready;
			}
			return ready;
		} 
	}


	private void OnUserSystemEvent(string briefDescription,string detailedDescription)
	{
		if (briefDescription != string.Empty && detailedDescription != string.Empty)
		{
			if (userSystemMessage != null)
			{
				DialogWindow.ButtonType result = (DialogWindow.ButtonType)(userSystemMessage.Value);
				if (result == DialogWindow.ButtonType.Invalid) { userSystemMessage.Close(); }
				userSystemMessage = null;
			}			
			userSystemMessage =  GUIUtilities.Instance.MessageBox(briefDescription, detailedDescription, DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false);
		}
	}

}
