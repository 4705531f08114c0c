/*
 * Runs a page-by-page coaching flow as a Unity component. Open builds the page object for a Page
 * value, sets its Prev and Next targets and starts its audio; PassOnGUI draws the page and the two
 * buttons, and calls Open again when a button is pressed or the page reports it is complete. The
 * host must call Init with a graph layout before FirstPage or Open, then forward PassUpdate,
 * PassOnGUI and LayoutAll each frame or on resize. Flags on ActiveUser (directed by server,
 * directed from main menu, baseline state) and lastPage decide whether a subsection's end leads to
 * the main menu or asks the server for the next section. PassUpdate also shows server suggestions
 * in a dialog and pauses or resumes the server session around it.
 */
using UnityEngine;

public class PageNav : MonoBehaviour 
{
    /// <summary>
    /// Page object for currentPage. Open and JumpTo replace it, and CleanupCurrentPage sets it to
    /// null, so every reader here checks for null or runs right after a switch case has set it.
    /// </summary>
    private PageBase currentPageObject;
    /// <summary>
    /// Overwritten in Init by the PulseAudio component on this GameObject; only its paused flag is
    /// used, through PlayPulseAudio.
    /// </summary>
    public PulseAudio pulseAudio;

    /// <summary>
    /// Member values are implicit, so Level1Start is 1 and WhatIsStress is 2. FirstPage casts the
    /// integer from ActiveUser.GetCoachPage back to this enum, so inserting or reordering members
    /// changes which page a stored number maps to.
    /// </summary>
    public enum Page
    {
        None = -1,
        /// <summary>
        /// Doubles as "no target": a nextPage or prevPage of Unknown hides that button in
        /// PassOnGUI, and FirstPage treats it as "no saved page to resume".
        /// </summary>
        Unknown = 0 ,
        Level1Start ,
        WhatIsStress,
        EffectsOfStressBody ,
        EffectsOfStressMind ,
        WhatCausesStress,
        AmIStressed,
        Level1Complete,
        IntroVideo, 
        PsychTest,
        IntroAverageHR ,
        IntroECG ,
        HRLineGraph ,
        WhyHRChanges,
        IntroHRV, 
        IntroHRV1,
        IntroHRV2,
        IntroHRV3,
        MeaningHRV,
        IntroRelax, 
        Breathing , 
        BreathingLoading,
        Video, 
        SpoonBending , 
        BaselineAndPostMiniGame , 
        Pacer, 
        BodyScan,
        ProgressiveMuscleRelaxation,
        TryingTooHard ,
        MainMenu,
        AskServer,
        SlowBreathing,
        OptimalBreathRate, 
        Grounding, 
        MuscleRelaxation,
        MultiSessionReview,
        PacedBreathing,
        AdvancedBreathing,
        LettingGo,
        MindfulnessOfBreath,
        MindfulnessOfThoughts,
        ExtendedMindfulness,
        MindfulnessDaily,
        SafePlace,
        ZoomOut,
        FindingGratitude,
        MentalImagery,
        RemedialClinic,
        Level1IntroVideo,
        SpoonBendingGame,
        Q1AfterBaseline,
        Count
    }

    /// <summary>
    /// Set by Open or JumpTo before the page object is built; InitBreathing and the bonus checks
    /// read it.
    /// </summary>
    private Page currentPage;
	/// <summary>
	/// Targets of the Next and Prev buttons. Open resets both to Unknown on each call, so a case
	/// that leaves one unset hides that button.
	/// </summary>
	private Page nextPage;
	private Page prevPage;
    private Page firstPage;
    /// <summary>
    /// Last page of the current subsection, set by SetSubSectionBoundaries. When Open reaches it,
    /// Next is redirected to AskServer or MainMenu. It keeps its old value when the entered page
    /// matches no case there.
    /// </summary>
    private Page lastPage;

    /// <summary>
    /// Last margin passed to LayoutAll, reused when Open lays out a new page.
    /// </summary>
    float textMargin;
    GraphLayoutImpl graphLayout;

    /// <summary>
    /// The button width is this fraction of the content width, and the height is width divided by
    /// buttonRatio. A 1000-pixel-wide content area gives 165 by 55 buttons.
    /// </summary>
    float buttonPercentWidth = 0.165f;
    float buttonRatio = 3.0f;

    /// <summary>
    /// Setup is done in Init, which the host calls with the graph layout, rather than here.
    /// </summary>
    void Start () 
    {
    
    }

    /// <summary>
    /// True unpauses the pulse sound and false pauses it. Open pauses it on every page change, and
    /// only IntroECG turns it back on.
    /// </summary>
    private void PlayPulseAudio(bool play)
    {
        if (pulseAudio != null)
            pulseAudio.paused = !play;
    }

    /// <summary>
    /// Static, so one player is shared by every PageNav. Init assigns it, and the page audio in
    /// Open and PassOnGUI goes through it.
    /// </summary>
    public static AudioPlayer audioPlayer;

    /// <summary>
    /// Called both from CleanupCurrentPage and again in Open and JumpTo, so no sound from the
    /// previous page carries into the next one.
    /// </summary>
    private void StopAudioPlayer()
    {
        if (audioPlayer != null)
            audioPlayer.Stop(true);
    }

    /// <summary>
    /// Must run before FirstPage, Open or LayoutAll, since those use graphLayout and the two
    /// buttons created here.
    /// </summary>
    public void Init(GraphLayoutImpl _graphLayout)
    {
        graphLayout = _graphLayout;

        // Starts with the spoon inactive; the spoon-bending pages manage it from then on.
        PageSpoonBendingBase.StaticActivateSpoon(false);

        // get the pulse audio object.
        pulseAudio = (PulseAudio)gameObject.GetComponent("PulseAudio");
        // Starts paused. This requires a PulseAudio component on the same GameObject, because the
        // lookup result is used without a null check.
        pulseAudio.paused = true;

        // These are the default buttons. Pages that end a flow replace nextButton with one
        // labelled Main Menu, which LayoutAll draws wider.
        nextButton = new RollButton(RollButton.Type.Default, "Next");
        prevButton = new RollButton(RollButton.Type.Default, "Prev");

        // Also requires an AudioPlayer component on this GameObject, since Init is called on the
        // result right away.
        audioPlayer = (AudioPlayer)gameObject.GetComponent("AudioPlayer");
        audioPlayer.Init();

        Debug.Log("Init Audio Player");
    }

    /// <summary>
    /// Picks the starting page. A saved coach page is read only in single-section mode, or when the
    /// coach is unfinished or the user is directed by the server or from the main menu. Example: a
    /// user who finished the coach and is neither server- nor menu-directed keeps Unknown and
    /// starts at Level1IntroVideo.
    /// </summary>
    public void FirstPage()
    {
        Page lastCoachPage = Page.Unknown;
        if (SingleSectionMode || 
            ActiveUser.instance.IsCompletedCoach() == false ||
            ActiveUser.instance.IsDirectedByServer() == true ||
            ActiveUser.instance.IsDirectedFromMMenu() == true)
        {
            lastCoachPage = (Page)ActiveUser.instance.GetCoachPage();
            // Resuming directly into SpoonBending counts as another attempt at it.
            if (!SingleSectionMode && lastCoachPage == Page.SpoonBending)
            {
                ActiveUser.instance.IncSpoonBendingTryCounter();
            }
        }
        // in baseline mode...
        if (!SingleSectionMode &&
            ActiveUser.instance.IsBaselineRecorded() == false &&
            ActiveUser.instance.IsCompletedCoach() == false)
        {
            ActiveUser.instance.SetRecordingBaseline(true);

            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                SVClient.instance.SVSetSessionType(SVClient.SessionType.BaseLine, string.Empty);
                SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
            }

            lastCoachPage = Page.Unknown;
        }
        else
        {
            ActiveUser.instance.SetRecordingBaseline(false);
        }
        // A fresh start is opened with InitBy.Next, so Open does not compute subsection
        // boundaries. A resumed page uses InitBy.Unknown, which does.
        if (lastCoachPage == Page.Unknown)
        {
            lastCoachPage = Page.Level1IntroVideo;
            if (ActiveUser.instance.IsBaselineRecorded() && ActiveUser.instance.IsPsychTestCompleted())
            {
                Open(lastCoachPage, InitBy.Next);
            }
            else
            {
                Open(lastCoachPage, InitBy.Next);
            }
        }
        else
        {
            Open(lastCoachPage, InitBy.Unknown);
        }
    }

    /// <summary>
    /// Tells the new page which direction it was reached from. Unknown marks an entry into a
    /// subsection and makes Open call SetSubSectionBoundaries.
    /// </summary>
    public enum InitBy
    {
        Unknown = 0 ,
        Next,
        Prev
    }

    /// <summary>
    /// Builds and shows a page. Steps, in order: clean up the old page, report the page to the
    /// server, reset the links, create the page object and its links in the switch, apply the
    /// server and main-menu boundary rules, store the section, initialise breathing, init and lay
    /// out the page, then start its audio.
    /// </summary>
    public void Open(Page page , InitBy initBy)
    {
        Debug.Log("Open " + page.ToString());

        // cleanup current
        CleanupCurrentPage();

        // MainMenu and MultiSessionReview are sections handled by Nav, not pages. Control is
        // handed over before currentPage changes, and any pending bonus is paid before going to
        // the main menu.
        if (page == Page.MainMenu)
        {
            AwardBonusIfNecessary();
            Nav.instance.OpenSection(Nav.Section.MainMenu);
            return;
        }
        else if (page == Page.MultiSessionReview)
        {
            Nav.instance.OpenSection(Nav.Section.MultiSessionReview);
            return;
        }

        // The page name is sent as the coach status whenever a server connection exists, except in
        // single-section mode.
        if (!SingleSectionMode)
        {
            if (SVClient.instance != null)
            {
                if (SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSendCoachStatus(page.ToString());
                }
            }
        }

        // hookup Prev/Next
        currentPage = page;
        // Each case below sets only the links it needs; anything left Unknown hides that button.
        // Both buttons are re-enabled here in case a page turned one off.
        nextPage = Page.Unknown;
        prevPage = Page.Unknown;
        nextButton.active = true;
        prevButton.active = true; // on by default unless set

        // show all elements, turn off for particular pages
        graphLayout.ShowAllElements(true);

        PlayPulseAudio(false);

        StopAudioPlayer();

        // Every page passed to Open needs a case here that creates a page object, because the code
        // after the switch calls InitPage on currentPageObject, which CleanupCurrentPage has just
        // set to null.
        switch ( currentPage )
        {
            case ( Page.Unknown              ): break ;
            case ( Page.Level1IntroVideo        ): 
                currentPageObject = new PageLevel1IntroVideo() ;
                nextPage = Page.Level1Start;
                break ;

            case ( Page.Level1Start          ) :
                currentPageObject = new PageLevel1Start();
                nextPage = Page.WhatIsStress;
                prevPage = Page.Level1IntroVideo;
                break;
            
            case ( Page.WhatIsStress         ) :
                currentPageObject = new PageWhatIsStress();
                nextPage = Page.EffectsOfStressBody;
                prevPage = Page.Level1Start;
                break ;
            
            case ( Page.EffectsOfStressBody  ) : 
                currentPageObject = new PageEffectsOfStressBody();
                prevPage = Page.WhatIsStress;
                nextPage = Page.EffectsOfStressMind;
                break ;
            
            case ( Page.EffectsOfStressMind  ) :
                currentPageObject = new PageEffectsOfStressMind();
                prevPage = Page.EffectsOfStressBody;
                nextPage = Page.WhatCausesStress;
                break ;
            
            case ( Page.WhatCausesStress     ) :
                currentPageObject = new PageWhatCausesStress();
                prevPage = Page.EffectsOfStressMind;
                nextPage = Page.AmIStressed ;
                break ;
            case ( Page.AmIStressed          ) :
                currentPageObject = new PageAmIStressed();
                prevPage = Page.WhatCausesStress;
                nextPage = Page.PsychTest;
                break ;

            case ( Page.Level1Complete       ) :
                currentPageObject = new PageLevel1Complete();
                prevPage = Page.PsychTest;
                nextPage = Page.IntroAverageHR;
                break ; 


            // Next skips the psych test only when both the baseline and the test are already done.
            case ( Page.IntroVideo               ) :
                currentPageObject = new PageIntroVideo();
                if (ActiveUser.instance.IsBaselineRecorded() && ActiveUser.instance.IsPsychTestCompleted())
                    nextPage = Page.IntroAverageHR;
                else
                    nextPage = Page.PsychTest;
                break;

            // From the main menu the test returns to MultiSessionReview with no Prev. Otherwise
            // Next goes to Level1Complete the first time and to IntroAverageHR once the test is
            // marked completed. Completion is read when the page opens, not when Next is pressed.
            case ( Page.PsychTest     ) :
                currentPageObject = new PagePsychTest();
                if (!ActiveUser.instance.IsDirectedFromMMenu())
                {
                    prevPage = Page.AmIStressed;

                    if (!ActiveUser.instance.IsPsychTestCompleted())
                        nextPage = Page.Level1Complete;
                    else
                        nextPage = Page.IntroAverageHR;

                    Debug.Log(ActiveUser.instance.GetAge() + " - " + ActiveUser.instance.GetSex());
                }
                else
                {
                    nextPage = Page.MultiSessionReview;
                }
                break ;

            // Reaching this page ends baseline recording: the recording flag becomes "baseline
            // recorded" and the server session started in FirstPage is stopped. Prev back to the
            // psych test is offered only outside main-menu mode.
            case (Page.IntroAverageHR) :
                currentPageObject = new PageIntroAverageHR();
                if (!ActiveUser.instance.IsDirectedFromMMenu())
                {
                    prevPage = Page.PsychTest;
                }
                nextPage = Page.IntroECG;

                if (ActiveUser.instance.IsRecordingBaseline())
                {
                    ActiveUser.instance.SetRecordingBaseline(false);
                    ActiveUser.instance.SetBaselineRecorded(true);
                }
                    
                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSessionStop();
                }
                break;

            case (Page.IntroECG) :
                currentPageObject = new PageIntroECG();
                prevPage = Page.IntroAverageHR;
                nextPage = Page.HRLineGraph;
                // The only page here that plays the pulse sound.
                PlayPulseAudio(true);
                break ;

            case (Page.HRLineGraph) : 
                currentPageObject = new PageHRLineGraph();
                prevPage = Page.IntroECG;
                nextPage = Page.WhyHRChanges;
                break ;

            case (Page.WhyHRChanges) :
                currentPageObject = new PageWhyHRChanges();
                prevPage = Page.HRLineGraph;
                nextPage = Page.IntroHRV;
                break ;           


            case (Page.IntroHRV) :
                currentPageObject = new PageIntroHRV();
                prevPage = Page.WhyHRChanges;
                nextPage = Page.IntroHRV1;
                break ;

            // Not linked from IntroHRV, whose Next goes straight to IntroHRV1; this page joins the
            // same chain at IntroHRV1.
            case (Page.MeaningHRV) :
                currentPageObject = new PageMeaningHRV();
                prevPage = Page.IntroHRV;
                nextPage = Page.IntroHRV1;
                break ;

            case (Page.IntroHRV1) :
                currentPageObject = new PageIntroHRV1();
                prevPage = Page.IntroHRV;
                nextPage = Page.IntroHRV2;
                break ;

            case (Page.IntroHRV2) :
                currentPageObject = new PageIntroHRV2();
                prevPage = Page.IntroHRV1;
                nextPage = Page.IntroHRV3;
                break ;

            case (Page.IntroHRV3) :
                currentPageObject = new PageIntroHRV3();
                prevPage = Page.IntroHRV2;
                nextPage = Page.IntroRelax;
                break ;

            case (Page.IntroRelax) :
                currentPageObject = new PageIntroRelax();
                prevPage = Page.IntroHRV3;
                nextPage = Page.Breathing;
                break ;
      
            // In single-section mode the nested PageBreathingAnimation is used with no links, so
            // neither button is drawn.
            case (Page.Breathing) :
                if (!SingleSectionMode)
                {
                    currentPageObject = new PageBreathing();
                    prevPage = Page.IntroRelax;
                    nextPage = Page.SpoonBending;
                }
                else
                {
                    currentPageObject = new PageBreathingAnimation();
                }
                break;

            case (Page.Pacer) :
                currentPageObject = new PagePacer();
                prevPage = Page.Unknown;
                nextPage = Page.SpoonBending;
                break ;

            // Outside main-menu mode, Next reopens this same page, repeating the exercise.
            case (Page.SlowBreathing) :
                currentPageObject = new PageSlowBreathing();
                if (ActiveUser.instance.IsDirectedFromMMenu())
                {
                    nextPage = Page.MainMenu;
                }
                else
                nextPage = Page.SlowBreathing;
                break;

            // Marks a bonus as pending. AwardBonusIfNecessary pays it when the user leaves to
            // MainMenu or AskServer.
            case (Page.TryingTooHard) :
                currentPageObject = new PageTryingTooHard();
                if (ActiveUser.instance.IsDirectedByServer())
                {
                    nextPage = Page.AskServer;
                }
                else
                {
                    nextPage = Page.MainMenu;
                    nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                }
                shouldAwardBonus = true;
                stageToCompleteToGetPoints = "Trying Too Hard";
                break;
                
            case (Page.Video) :
                currentPageObject = new PageVideo();
                prevPage = Page.Breathing;
                break ;
            
            // While connected, nextPage stays Unknown, so no Next button is drawn, and the
            // Intermediate bonus is sent on each open of this page. Offline, Next leads to
            // BaselineAndPostMiniGame.
            case (Page.SpoonBending) : 
                if (!SingleSectionMode)
                {
                    currentPageObject = new PageSpoonBending();
                    prevPage = Page.Breathing;
                    if (SVClient.instance == null || !SVClient.instance.IsConnected())
                    {
                        nextPage = Page.BaselineAndPostMiniGame;
                    }
                    else
                    {
                        SVClient.instance.SVAwardBonus("Intermediate", 100);
                    }
                }
                else
                {
                    currentPageObject = new PageSpoonBendingStandalone();
                }
                break ;

            // Marks the coach as completed and tells the server, only while connected and only
            // once. Offline, the completed flag is left as it was.
            case (Page.BaselineAndPostMiniGame) :
                currentPageObject = new PageBaselineAndPostMiniGame();
                nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                if (SVClient.instance != null && SVClient.instance.IsConnected() &&
                    !ActiveUser.instance.IsCompletedCoach())
                {
                    ActiveUser.instance.SetCompletedCoach(true);
                    SVClient.instance.SVSendCoachCompleted();
                }
                break ;


            case (Page.OptimalBreathRate) :
                currentPageObject = new PageOptimalBreathRate();
                nextPage = Page.SpoonBending;
                break ;


            // Server-directed users go back to the server for their next section; others continue
            // to MuscleRelaxation.
            case (Page.Grounding) :
                currentPageObject = new PageGrounding();
                if (ActiveUser.instance.IsDirectedByServer())
                {
                    nextPage = Page.AskServer;
                }
                else
                {
                    nextPage = Page.MuscleRelaxation;
                }
                break ;

            // This and the exercise pages below are standalone: Next returns to the main menu, and
            // its button is relabelled, which LayoutAll makes 1.4 times wider.
            case (Page.PacedBreathing) :
                currentPageObject = new PagePacedBreathing();
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                nextPage = Page.MainMenu;
                break ;

            // No links, so no buttons are drawn; InitBreathing returns early for this page.
            case (Page.BreathingLoading) :
                currentPageObject = new PageBreathingLoading();
                break ;

            case (Page.MuscleRelaxation) :
                currentPageObject = new PageMuscleRelaxation();
                nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                nextPage = Page.MainMenu;
                break ;

            case (Page.SpoonBendingGame) :
                currentPageObject = new PageSpoonBendingGame();
                nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                nextPage = Page.MainMenu;
                break;

            case (Page.AdvancedBreathing) :
                currentPageObject = new PageAdvancedBreathing();
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                nextPage = Page.MainMenu;
                break ;

            case (Page.ProgressiveMuscleRelaxation):
                currentPageObject = new PageProgressiveMuscleRelaxation();
                nextPage = Page.MainMenu;
                nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                break;

            case (Page.LettingGo):
                currentPageObject = new PageLettingGo();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.MindfulnessOfBreath) :
                currentPageObject = new PageMindfulnessOfBreath();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.MindfulnessOfThoughts) :
                currentPageObject = new PageMindfulnessOfThoughts();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.ExtendedMindfulness) :
                currentPageObject = new PageExtendedMindfulness();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.MindfulnessDaily) :
                currentPageObject = new PageMindfulnessDaily();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.SafePlace) :
                currentPageObject = new PageSafePlace();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.BodyScan) :
                currentPageObject = new PageBodyScan();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.ZoomOut) :
                currentPageObject = new PageZoomOut();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.FindingGratitude) :
                currentPageObject = new PageFindingGratitude();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.MentalImagery) :
                currentPageObject = new PageMentalImagery();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;

            case (Page.RemedialClinic) :
                currentPageObject = new PageRemedialClinic();
                nextPage = Page.MainMenu;
                nextButton = new RollButton (RollButton.Type.Default, "Main Menu");
                break ;
        }

        // The suggestion dialog's title follows the page currently shown.
        if (currentPageObject != null && suggestionDlg != null)
        {
            suggestionDlg.Title = currentPageObject.SuggestionDlgTitle;
        }

        // set firstPage and lastPage for user
        if (initBy == InitBy.Unknown)
        {
            SetSubSectionBoundaries(page, string.Empty, ActiveUser.instance.IsDirectedByServer(), ActiveUser.instance.IsDirectedFromMMenu());
        }

        // For server-directed users the last page of the subsection sends Next to AskServer, so
        // PassOnGUI asks the server for the next section. A page with no Next keeps none. Reaching
        // BaselineAndPostMiniGame ends server direction instead.
        if (!SingleSectionMode && ActiveUser.instance.IsDirectedByServer())
        {
            if (page != Page.BaselineAndPostMiniGame)
            {
                if (page == lastPage)
                {
                    nextPage = ((nextPage == Page.Unknown) ? Page.Unknown : Page.AskServer);
                }
            }
            else
            {
                ActiveUser.instance.SetDirectedByServer(false);
            }
        }

        // Example: entering IntroAverageHR from the menu sets lastPage to IntroHRV3. The user
        // steps through IntroECG to IntroHRV3, where Next changes from IntroRelax to MainMenu and
        // the button is relabelled.
        if (!SingleSectionMode && ActiveUser.instance.IsDirectedFromMMenu())
        {
            if (page == lastPage)
            {
                nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                nextPage = ((nextPage == Page.Unknown) ? Page.Unknown : Page.MainMenu);
            }
            // Muscle relaxation started from the menu earns a bonus, paid when leaving to the main
            // menu.
            if (currentPage == Page.MuscleRelaxation)
            {
                shouldAwardBonus = true;
                stageToCompleteToGetPoints = "Muscle Relaxation";
            }
        }


        // Save data for the server is a reconnect occurs. Only store if this is a SubSection type of page
        // as new subsections are started.  The reset state is considered part of the intro section for now.
        Nav.instance.StoreCurrentCoachSection(currentPage);

        // May call Open for BreathingLoading from inside this call when the breathing demo does
        // not exist yet.
        InitBreathing();

        // The direction lets the page choose its starting state, for example its first or last
        // internal step.
        currentPageObject.InitPage(graphLayout, initBy);

        // reset scrollbar for every page - this MUST occur on each page transition to keep the scroll bar behavior
        // for all pages.
        currentPageObject.ResetScroll();

        // A page created while behaviour is disabled starts disabled too; the BehaviourEnabled
        // setter only updates the page that exists at that moment.
        currentPageObject.Enabled = behaviourEnabled;

        if (currentPageObject.playAudio == true)
        {
            // CoachAudioPlaylist.Item.Count marks "no playlist item", in which case the page's
            // single audio file is played instead.
            if (currentPageObject.AudioPlaylistItem != CoachAudioPlaylist.Item.Count)
            {
                CoachAudioPlaylist.Instance.Select(currentPageObject.AudioPlaylistItem);
                audioPlayer.PlayList(CoachAudioPlaylist.Instance);
            }
            else
            {
                audioPlayer.PlayFile(currentPageObject.audioFile);
            }
        }

        // Lays out the buttons and the new page with the rectangles from the last LayoutAll call;
        // until that call they are all zero.
        LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);
    }

    /// <summary>
    /// Per-frame work. It handles global keys, then any new server suggestion, then the user's
    /// answer to an open suggestion dialog, then the page's own update.
    /// </summary>
    public void PassUpdate()
    {
        GlobalKeyCheck.OnUpdateCheckKeys();

        bool isConnected = SVClient.instance != null && SVClient.instance.IsConnected();
        if (isConnected && SVClient.instance.IsSuggestionReceived())
        {
            // A new suggestion always closes any open dialog. The session is paused only when a
            // dialog appears where none was, and resumed only when one closes without a
            // replacement. Replacing one dialog with another leaves the session paused.
            bool existed = false;
            if (suggestionDlg != null)
            {
                suggestionDlg.Close();
                suggestionDlg = null;
                existed = true;
            }

            bool createdType = false;
            SVClient.SuggestionType suggestionType = SVClient.instance.GetSuggestionType();
            // On shows a plain message with OK, and YesNo shows a question. Other types only close
            // an existing dialog.
            if (suggestionType == SVClient.SuggestionType.On || suggestionType == SVClient.SuggestionType.YesNo)
            {
                suggestionDlg = GUIUtilities.Instance.MessageBox(currentPageObject != null ? currentPageObject.SuggestionDlgTitle : string.Empty,
                    SVClient.instance.GetSuggestionText(),
                    suggestionType == SVClient.SuggestionType.YesNo ? DialogWindow.Type.ServerQuestion : DialogWindow.Type.Message,
                    GUIUtilities.DialogWindowModalityClass.Low,
                    false);
                if (suggestionDlg != null)
                {
                    createdType = true;
                    suggestionDlg.ParentRect = mainContentRect;
                }
            }

            if (existed && !createdType)
            {
                SVClient.instance.SVSessionResume();
            }
            else if (!existed && createdType)
            {
                SVClient.instance.SVSessionPause();
            }
        }

        if (suggestionDlg != null)
        {
            // Value stays None until the user clicks. The dialog reference is dropped even when
            // offline, but the session resume and the response are sent only when connected.
            DialogWindow.ButtonType buttonType = suggestionDlg.Value;
            if (buttonType != DialogWindow.ButtonType.None)
            {
                // By the time we pass the suggestion off to the server, the supression dialog is already gone.
                suggestionDlg = null;

                if (isConnected)
                {
                    SVClient.instance.SVSessionResume();

                    // Response codes sent to the server: Yes is 1, No is 2, OK is 3. Any other
                    // button sends nothing.
                    if (buttonType == DialogWindow.ButtonType.Yes)
                    {
                        SVClient.instance.SVSendSuggestionResponse(1);
                    }
                    else if (buttonType == DialogWindow.ButtonType.No)
                    {
                        SVClient.instance.SVSendSuggestionResponse(2);
                    }
                    else if (buttonType == DialogWindow.ButtonType.OK)
                    {
                        SVClient.instance.SVSendSuggestionResponse(3);
                    }
                }
            }
        }

        if ( currentPageObject != null )
        {
            currentPageObject.PassUpdate();
        }
    }

    /// <summary>
    /// Draws the page, its audio controls when it plays audio, and then the Next and Prev buttons.
    /// A press leads to a navigation call only when the page's NavNext or NavPrev returns false.
    /// </summary>
    public void PassOnGUI()
    {
        GlobalKeyCheck.OnGuiCheckKeys();

        if ( currentPageObject != null )
        {
            currentPageObject.PassOnGUI ();

            if ( currentPageObject.playAudio == true )
            {
                audioPlayer.PassOnGUI ();
            }
        }

        if ( nextPage != Page.Unknown )
        {
            // Next fires on a click or, without one, as soon as the page reports IsComplete, which
            // advances automatically. An inactive button is neither drawn nor checked.
            if ( nextButton.active && ( nextButton.GUIButton () || ( currentPageObject != null && currentPageObject.IsComplete) ) )
            {
                if ( currentPageObject.NavNext () == false )
                {
                    // AskServer is not a page. It requests the next section from the server when
                    // connected, and pays any pending bonus even when offline.
                    if ( nextPage != Page.AskServer )
                    {
                        Open (nextPage, InitBy.Next);
                    }
                    else
                    {
                        if (SVClient.instance != null && SVClient.instance.IsConnected())
                        {
                            // This is not always the next section needed, depending on how the client is jumping around in the sections. This is the default in
                            // that case.
                            SVClient.instance.SVRequestNextSection();
                        }
                        AwardBonusIfNecessary();
                    }
                }
            }
        }

		if ( prevPage != Page.Unknown )
		{
			if ( prevButton.active && prevButton.GUIButton ()) 
			{
				if ( currentPageObject != null && currentPageObject.NavPrev () == false )
				{
                    // When Next points to AskServer, Prev also asks the server for the next
                    // section instead of opening prevPage.
                    if (nextPage != Page.AskServer)
                    {
                        Open(prevPage, InitBy.Prev);
                    }
                    else if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
                        // This is not always the previous section needed, depending on how the client is jumping around in the sections. This is the default in
                        // that case.
                        SVClient.instance.SVRequestNextSection();
                    }
                }
			}
		}
    }

    /// <summary>
    /// Stops audio and lets the page release its own objects. Open, JumpTo and OnDisable all call
    /// it before a page goes away.
    /// </summary>
    public void CleanupCurrentPage()
    {
        StopAudioPlayer();
        if ( currentPageObject != null )
        {
            currentPageObject.CleanupPage ();
            currentPageObject = null;
        }
    }

    /// <summary>
    /// Stores the rectangles so Open and JumpTo can reuse them, then places the buttons along the
    /// bottom of the content area. Example: a converted area at 0,0 sized 1000 by 600 puts Next at
    /// 835,545 sized 165 by 55; a Main Menu button is 231 wide starting at 769. Prev sits at 0,545.
    /// </summary>
    public void LayoutAll(Rect _textBoxRect, Rect _mainContentRect , Rect _titleRect , float _textMargin)
    {
        textBoxRect = _textBoxRect;
        mainContentRect = _mainContentRect;
        textMargin = _textMargin;
        titleRect = _titleRect;

        var r = Calc.RectToGUI(mainContentRect);

        var w = buttonPercentWidth * r.width;
        var h = w / buttonRatio;

        var nextButtonWidthPercent = 1.0f;
        // The check compares the label text, so only buttons built with exactly "Main Menu" get
        // the wider size.
        if (nextButton.text == "Main Menu")
        {
            nextButtonWidthPercent = 1.4f;
        }

        nextButton.rect = new Rect(r.x + r.width - (w * nextButtonWidthPercent), r.y + r.height - h, w * nextButtonWidthPercent, h);
        nextButton.Build();

        prevButton.rect = new Rect(r.x, r.y + r.height - h, w, h);
        prevButton.Build();
        // Prev is left-aligned, so its caret is drawn on the left.
        prevButton.ShowCaretLeft();

        if ( currentPageObject != null )
        {
            currentPageObject.LayoutAll (textBoxRect , mainContentRect , titleRect , textMargin );
        }
        if (suggestionDlg != null)
        {
            suggestionDlg.ParentRect = mainContentRect;
        }
    }

    /// <summary>
    /// Variant of Open that starts Breathing at a named section. It always passes InitBy.Next, so
    /// no subsection boundaries are set, and it starts no page audio and sets no dialog title. Only
    /// Breathing and MainMenu have handling here; any other page leaves currentPageObject null
    /// before InitPage.
    /// </summary>
    public void JumpTo (Page page , string _section)
    {
        Debug.Log("Open " + page.ToString());

        // cleanup current
        CleanupCurrentPage();

        if (page == Page.MainMenu)
        {
            // Leaving for the main menu this way also clears the directed-from-menu flag; Open
            // does not do this.
            ActiveUser.instance.SetDirectedFromMMenu(false);
            Nav.instance.OpenSection(Nav.Section.MainMenu);
            return;
        }

        if (!SingleSectionMode)
        {
            if (SVClient.instance != null)
            {
                if (SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSendCoachStatus(page.ToString());
                }
            }
        }

        // hookup Prev/Next
        currentPage = page;
        nextPage = Page.Unknown;
        prevPage = Page.Unknown;
        nextButton.active = true;
        prevButton.active = true; // on by default unless set

        // show all elements, turn off for particular pages
        graphLayout.ShowAllElements(true);

        PlayPulseAudio(false);

        StopAudioPlayer();

        switch (currentPage)
        {
            case (Page.Breathing) :
                currentPageObject = new PageBreathing(_section);
                if (!SingleSectionMode)
                {
                    nextPage = Page.SpoonBending;
                    prevPage = Page.IntroRelax;
                }
                break ;
        }

        // Save data for the server is a reconnect occurs. Only store if this is a SubSection type of page
        // as new subsections are started.  The reset state is considered part of the intro section for now.
        Nav.instance.StoreCurrentCoachSection(currentPage);

        InitBreathing();

        currentPageObject.InitPage(graphLayout, InitBy.Next);

        LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);
    }

    /// <summary>
    /// When true, the server status and baseline steps are skipped, Breathing and SpoonBending use
    /// standalone page classes without links, and the server and main-menu boundary rules in Open
    /// are bypassed.
    /// </summary>
    public bool SingleSectionMode = false;
    /// <summary>
    /// Sets firstPage to the entered page and lastPage only for the pages listed. When both flags
    /// are true the menu switch runs second, so its value wins.
    /// </summary>
    private void SetSubSectionBoundaries(Page page, string _section, bool byServer, bool fromMMenu)
    {
        firstPage = page;

        if (byServer)
        {
            switch (page)
            {
                // In single-section mode lastPage is left unchanged here.
                case (Page.Breathing) :
                    if (!SingleSectionMode)
                    {
                        lastPage = Page.OptimalBreathRate;
                    }
                    break;
                case (Page.Grounding) :
                    lastPage = Page.Breathing;
                    break;
                case (Page.TryingTooHard) :
                    lastPage = Page.TryingTooHard;
                    break;
                case (Page.MuscleRelaxation) :
                    lastPage = Page.MuscleRelaxation;
                    break;
            }
        }

        if (fromMMenu)
        {
            switch (page)
            {
                case Page.IntroAverageHR:
                    lastPage = Page.IntroHRV3;
                    break;
                // Pacer and Breathing share the same end of subsection.
                case (Page.Pacer) :
                case (Page.Breathing) :
                    if (!SingleSectionMode)
                    {
                        lastPage = Page.OptimalBreathRate;
                    }
                    break ;
                case (Page.TryingTooHard) :
                    lastPage = Page.TryingTooHard;
                    break;
                case (Page.MuscleRelaxation) :
                    lastPage = Page.MuscleRelaxation;
                    break;
            }
        }
    }

    /// <summary>
    /// Unity calls this when the component is disabled, so the page's audio and objects are
    /// released then.
    /// </summary>
    void OnDisable()
    {
        CleanupCurrentPage();
    }

    /// <summary>
    /// One-shot: the flag is cleared even when there is no connection, so a bonus earned offline is
    /// not paid later.
    /// </summary>
    private void AwardBonusIfNecessary()
    {
        if (shouldAwardBonus == true)
        {
            // If there are no sessions (e.g. this is the first run), trying to award bonuses will cause an exception
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                SVClient.instance.SVAwardBonus(stageToCompleteToGetPoints, 100);
            }
            shouldAwardBonus = false;
        }
    }

    /// <summary>
    /// Breathing data must exist before most pages run. Returning early on BreathingLoading stops
    /// the Open call below from re-entering itself.
    /// </summary>
    private void InitBreathing()
    {
        if (currentPage == Page.BreathingLoading)
            return;

        // The demo exists but is not initialised: it is initialised with the user's seconds per
        // breath, and GUI input, disabled while loading, is turned back on.
        if (BreathingDemo.instance != null)
        {
            if (!BreathingDemo.instance.IsInit())
            {
                BreathingDemo.instance.Init(ActiveUser.instance.GetSecondsPerBreath());
                Debug.Log("just init");
                GUI.enabled = true;
            }
        }
        else
        {
            // Without the demo, these pages can still run when reached from the menu or the
            // server; any other page gets the loading page and GUI input is disabled.
            if (ActiveUser.instance.IsDirectedFromMMenu() || ActiveUser.instance.IsDirectedByServer())
            {
                if (currentPage == Page.BodyScan ||
                    currentPage == Page.MuscleRelaxation || 
                    currentPage == Page.TryingTooHard || 
                    currentPage == Page.MuscleRelaxation ||
                    currentPage == Page.PsychTest)
                {
                    return;
                }
            }

            Debug.Log("open loading");
            this.Open(PageNav.Page.BreathingLoading, PageNav.InitBy.Unknown);
            GUI.enabled = false;
        }
    }

    /// <summary>
    /// Breathing page used in single-section mode. It always starts at the Paced section and shows
    /// the graph alone, clearing the text box and title after the base layout.
    /// </summary>
    private class PageBreathingAnimation : PageBreathing
    {
        public PageBreathingAnimation() : base(Section.Paced.ToString())
        {
        }

        public override void LayoutPage()
        {
            base.LayoutPage();
            textBoxText = string.Empty;
            if (pGraphLayout)
            {
                pGraphLayout.ShowAllElements(true);
            }
            titleText = string.Empty;
        }

        /// <summary>
        /// Replaces the base cleanup entirely by destroying go.
        /// </summary>
        public override void CleanupPage()
        {
            Destroy(go);
        }
    }

    public RollButton nextButton;
    public Rect nextButtonRect = new Rect ( 0 , 0 , 0 , 0 );

    public RollButton prevButton;
    public Rect prevButtonRect = new Rect ( 0 , 0 , 0 , 0 );

    /// <summary>
    /// Last rectangles passed to LayoutAll, reused by Open and JumpTo when laying out a new page.
    /// </summary>
    Rect textBoxRect = new Rect ( 0 , 0 , 0 , 0 );

    Rect mainContentRect = new Rect ( 0 , 0 , 0 , 0 );
    Rect titleRect = new Rect ( 0 , 0 , 0 , 0 );

    #region SpoonMiniGame
    /// <summary>
    /// Set by TryingTooHard and by menu-started MuscleRelaxation; cleared by AwardBonusIfNecessary.
    /// </summary>
    bool shouldAwardBonus = false;
    #endregion

    /// <summary>
    /// Stage name sent with the pending bonus; it holds whichever page last set the flag.
    /// </summary>
    private string stageToCompleteToGetPoints = string.Empty;

    /// <summary>
    /// Remembered so pages created later by Open start in the same enabled state.
    /// </summary>
    private bool behaviourEnabled = true;

    public bool BehaviourEnabled
    {
        get { return behaviourEnabled; }
        set
        {
            // Assigning the same value does nothing; a change is pushed to the current page at
            // once.
            if (behaviourEnabled != value)
            {
                if (currentPageObject != null)
                {
                    currentPageObject.Enabled = value;
                }

                behaviourEnabled = value;
            }
        }
    }

    /// <summary>
    /// Open suggestion dialog, or null. PassUpdate polls its Value each frame, and LayoutAll keeps
    /// its parent rectangle in step with the content area.
    /// </summary>
    GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> suggestionDlg = null;
}
