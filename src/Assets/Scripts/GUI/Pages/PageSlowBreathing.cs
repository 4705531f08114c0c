/*
 * Walks the user through slow breathing in timed pacer intervals and stores the pace reached as
 * the optimal breath time. InitPage sets up the graphs, dialog, timer and button, and NavNext
 * leaves the instructions and starts a recorded session. Each section change only flags
 * setSection, and LayoutPage applies it through SetSection. PassOnGUIPage renders the pacer, reads
 * dialog answers and the interval timer, and picks the next section. After each interval a "too
 * slow?" question leads to a shorter try, a retry or a longer breath, and a No after Pacer8 ends
 * the flow. CleanupPage stops any open recording and destroys the timer.
 */
using System;
using UnityEngine;

public class PageSlowBreathing : PageBase
{
    /// <summary>
    /// Each pacer section fixes a breath length: Pacer12 5 s, Pacer11 5.5 s, Pacer10 6 s, Pacer9
    /// 6.5 s and Pacer8 7.5 s per breath, as passed to GetBPMRoundedInSPBIfNeeded. The last four
    /// values are dialog or end states. Unknown is the default value of section before InitPage
    /// runs.
    /// </summary>
    public enum Section
    {
        Unknown, Instructions,
        Pacer10, Pacer9, Pacer12, Pacer8, Pacer11,
        TryAgain, TryNextSpeed, IsTooSlow, ReturnToBreathing
    }

    /// <summary>
    /// A single dialog is reused for every question. SetSection re-inits it for each section, and
    /// LayoutPage rebuilds it while it is shown.
    /// </summary>
    private DialogWindow questionDlg;
    private BreathingDemo breathingDemo = BreathingDemo.Instance();
    /// <summary>
    /// section backs CurrentSection. prevSection remembers the pacer that just ended, so the dialog
    /// answers know where to go next and TryAgain can return to it.
    /// </summary>
    private Section section;
    private Section prevSection;

    /// <summary>
    /// Length of one pacer interval in seconds: 120 divided by the client's time scale. With a
    /// scale of 1 this is the two minutes the texts mention.
    /// </summary>
    private float timePerSection = 120.0f / SVClient.TIME_SCALE;

    /// <summary>
    /// Seconds per breath, ordered from shortest to longest. currentSpeedIndex points at the value
    /// the current pacer uses; Pacer10 sets it to 2, which is 6 s.
    /// </summary>
    private float[] speed = new float[] { 5f, 5.5f, 6f, 6.5f, 7.5f };
    private int currentSpeedIndex = 2;

    /// <summary>
    /// True only while a pacer interval's timer is counting. It gates the time-remaining update and
    /// the end-of-interval check in PassOnGUIPage, and the pause or resume in Enabled.
    /// </summary>
    private bool checkTime;

    /// <summary>
    /// Starts true in InitPage and is cleared the first time Pacer12 opens. A "too slow" answer
    /// after Pacer10 therefore leads to Pacer12 once, and to TryAgain after that.
    /// </summary>
    private bool neverTried12;

    /// <summary>
    /// go hosts the Timer component and is destroyed in CleanupPage together with it.
    /// </summary>
    private GameObject go;
    private Timer timer;

    private PushButton comfortableButton = new PushButton();
    /// <summary>
    /// Set when the user already had an optimal breath rate on entry. InitPage then zeroes the
    /// stored value, and CleanupPage writes the current seconds per breath back.
    /// </summary>
    private bool optimalBreathTimeWasFound;

    private PageNav pageNav;
    /// <summary>
    /// needsLayout is raised from SetSection, which runs inside LayoutPage, and is turned into
    /// guiNeedsLayout on the next GUI pass.
    /// </summary>
    private bool needsLayout;

    /// <summary>
    /// Set by the CurrentSection setter. SetSection runs from LayoutPage only when this is true, so
    /// several changes between layouts apply just the last one.
    /// </summary>
    private bool setSection;

    public PageSlowBreathing()
    {
    }
		
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        // Cleared to -1 until an interval starts publishing its remaining seconds; CleanupPage
        // resets it to 0.
        GraphLayoutImpl.instance.SetSessionTimeRemain(-1.0f);

        pageNav = graphLayout.PageNav;
		
        // Setting the section only flags setSection, so the Pacer10 case, which uses timer, cannot
        // run before timer is created below. Without a PageNav there is no Next button, so NavNext
        // is called at once and Pacer10 replaces Instructions before any layout.
        CurrentSection = Section.Instructions;
        if (pageNav == null)
        {
            NavNext();
        }
		
        Debug.Log("Init slow breathing.");
        questionDlg = new DialogWindow();
        neverTried12 = true;

        calcMainImage = true;
        // Every graph element is hidden first, leaving only the pacer number, pacer line and HRV
        // graph visible.
        graphLayout.ShowAllElements(false);
        graphLayout.ShowElement(GraphLayoutBase.Graph.PacerNumber, true);
        graphLayout.ShowElement(GraphLayoutBase.Graph.PacerLine, true);
        graphLayout.ShowElement(GraphLayoutBase.Graph.HRV, true);

        breathingDemo.SetBackgroundRender(false);

        if (ActiveUser.instance.IsOptimalBreathRateFound())
        {
            optimalBreathTimeWasFound = true;
            ActiveUser.instance.SetOptimalBreathTime(0);
        }

        go = new GameObject("Timer");
        go.AddComponent("Timer");
        timer = (Timer)go.GetComponent("Timer");
			
        Texture comfortableIcon = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
        Texture comfortableIconHover = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");

        comfortableButton.Title = "I am comfortable at this speed";
        comfortableButton.Background = PushButton.BackgroundType.Black;
        comfortableButton.Icon = comfortableIcon;
        comfortableButton.IconHover = comfortableIconHover;
        comfortableButton.AutoFitsByWidth = true;
    }

    public override void LayoutPage()
    {
        // PageNav lays out its buttons first. The pacer rect is then fitted at the top of the main
        // content with the factors 0.9 and 0.6, keeping the demo's original proportions, and
        // converted to GUI coordinates.
        GraphLayoutImpl.instance.PageNav.LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);

        // Pacer rectangle in relation to the background
        Rect pacerRect = Calc.SizeRectInRect(mainContentRect, 0.9f, 0.6f, Calc.Align.TopCenter, new Vector2(0.0f, textMargin), breathingDemo.GetOriginalProportions(), false);
        pacerRect = Calc.RectToGUI(pacerRect);
        breathingDemo.SetRect(pacerRect);

        // A pending section change is applied here, after mainContentRect, which the dialogs use,
        // has been updated.
        if (setSection)
        {
            SetSection();
            setSection = false;
        }

        // A dialog already on screen is re-initialised with its own title, message, modality and
        // type, so it follows a new mainContentRect.
        if (questionDlg.IsShown())
        {
            questionDlg.Init(mainContentRect, questionDlg.Title, questionDlg.Message, questionDlg.IsModal, questionDlg.DialogType);
            questionDlg.Build();
            questionDlg.ShowWindow(true);
        }

        // The button is aligned to the bottom right of mainTextRect. Position is recomputed from
        // Bounds after Frame is set, so an auto-fitted width still ends at the right edge.
        Rect comfortableRect = Calc.SizeRectInRect(mainTextRect, 0.35f, 0.07f, Calc.Align.BottomRight, new Vector2(0, 0), 0, true);
        comfortableButton.Frame = comfortableRect;
        comfortableButton.Position = new Vector2(mainTextRect.x + mainTextRect.width - comfortableButton.Bounds.width, mainTextRect.y + mainTextRect.height - comfortableButton.Bounds.height);
        titleText = "Slow your Breathing to Smooth your Heart Rate";
    }

    /// <summary>
    /// Applies CurrentSection. Each pacer case sets the index into speed, the counting hint and the
    /// text box. It then sends the breath time to the client, restarts the pacer demo, and starts a
    /// fresh interval timer with checkTime on. Dialog sections only show questionDlg; their answers
    /// are handled in PassOnGUIPage.
    /// </summary>
    private void SetSection()
    {
        Debug.Log("Open slow breathing section: " + this.CurrentSection);

        switch (CurrentSection)
        {
            case Section.Instructions:
                textBoxText = "Notice if you are breathing with a shallow inhale and a fast exhale. " +
                    "This way of breathing increases your respiration rate and causes a stress response: an alarm signal is immediately sent to your body putting you into a state of \"fight or flight\"; a release of " +
                    "stress chemicals gets activated into your bloodstream; you get tense; your heart rate smoothness lowers.\n\n" +
                    "When you relax your inhale and slow down your exhale, the \"threat level\" drops. A signal is sent to your body that all is well. You then begin to relax and your heart rate smoothness rises.\n\n" +
                    "Following your pacer line graph will help you slow down your breathing.\n\n" +
                    "The " + ActiveUser.instance.GetBPMStringIfNeeded(6) + ", noted to the left of the pacer below, indicates that when you breathe with the pacer you will be breathing at the rate of " + ActiveUser.instance.GetBPMStringIfNeeded(6) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + ". This means that each breath cycle (inhale and exhale together) lasts for 6.0 seconds.\n\n" +
                    "The next exercise will help you learn how to slow down your breathing to smooth your heart rate. During the following 2 minute intervals you will be gradually increasing the length of each breath to at least " + ActiveUser.instance.GetBPMStringIfNeeded(7.5f) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + ".\n\n" +
                    "When you start this exercise, count to 3 as you slowly breathe in and the pacer line rises. Then count to 4 as you slowly breathe out, with pursed lips, and the pacer line gently falls.\n\n" +
                    "Press Next to begin.\n\n";
                // Instructions enables Next and shows the 6 s pacer without timing it, so NavNext
                // is the only way forward.
                pageNav.nextButton.active = true;

                SetBreathTime(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(6));
                breathingDemo.Init(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(6));

                //end the countdown timer for the optimalBreath test
                checkTime = false;

                break;
            case Section.Pacer10:
                currentSpeedIndex = 2;
                mainText = "Count to 3 as you breathe in and 4 as you breathe out.";
                textBoxText = "Breathe with the pacer at the speed of " + ActiveUser.instance.GetBPMStringIfNeeded(6) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + " for two minutes.";
                SetBreathTime(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(6));
                breathingDemo.Init(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(6));
                timer.Init(timePerSection);
                timer.Go();
                checkTime = true;
                break;

            case Section.Pacer11:
                currentSpeedIndex = 1;
                mainText = "Count to 2 as you breathe in and 3 as you breathe out.";
                textBoxText = "Breathe with the pacer at the speed of " + ActiveUser.instance.GetBPMStringIfNeeded(5.5f) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + " for two minutes.";
                SetBreathTime(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(5.5f));
                breathingDemo.Init(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(5.5f));
                timer.Init(timePerSection);
                timer.Go();
                checkTime = true;
                break;

            case Section.Pacer12:
                currentSpeedIndex = 0;
                mainText = "Count to 2 as you breathe in and 3 as you breathe out.";
                textBoxText = "Breathe with the pacer at the speed of " + ActiveUser.instance.GetBPMStringIfNeeded(5f) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + " for two minutes.";
                SetBreathTime(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(5f));
                breathingDemo.Init(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(5f));
                timer.Init(timePerSection);
                timer.Go();
                checkTime = true;
                // This is the only place neverTried12 is cleared.
                neverTried12 = false;
                break;

            case Section.Pacer8:
                currentSpeedIndex = 4;
                mainText = "Count to 4 as you breathe in and 6 as you breathe out.";
                textBoxText = "Breathe with the pacer at the speed of " + ActiveUser.instance.GetBPMStringIfNeeded(7.5f) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + " for two minutes.";
                SetBreathTime(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(7.5f));
                breathingDemo.Init(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(7.5f));
                timer.Init(timePerSection);
                timer.Go();
                checkTime = true;
                break;

            case Section.Pacer9:
                currentSpeedIndex = 3;
                mainText = "Count to 4 as you breathe in and 5 as you breathe out.";
                textBoxText = "Breathe with the pacer at the speed of " + ActiveUser.instance.GetBPMStringIfNeeded(6.5f) + " " + (ActiveUser.instance.GetSecondsPerBreathLabel()) + " for two minutes.";
                SetBreathTime(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(6.5f));
                breathingDemo.Init(ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(6.5f));
                timer.Init(timePerSection);
                timer.Go();
                checkTime = true;
                break;

            case Section.IsTooSlow:
                // question is declared here and reused by the later cases of the same switch.
                string question = "Did that feel too slow?";
                questionDlg.offset = new Vector2(0.5f, 0.1f);
                questionDlg.Init(mainContentRect, "Slow breathing", question, true, DialogWindow.Type.YesNo);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                break;

            case Section.TryNextSpeed:
                // Names the next longer speed. From Pacer10, index 2, it shows speed[3], which is
                // 6.5.
                question = string.Format("Now we will breathe at {0} {1}.", ActiveUser.instance.GetBPMStringIfNeeded(speed[currentSpeedIndex + 1]), ActiveUser.instance.GetSecondsPerBreathLabel());
                questionDlg.offset = new Vector2(0.5f, 0.1f);
                questionDlg.Init(mainContentRect, "SlowBreathing", question, true, DialogWindow.Type.OK);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                break;

            case Section.TryAgain:
                // The OK answer returns to prevSection, which restarts that pacer's interval.
                textBoxText = "Let's try again at this breathing speed.";
                question = "Try again at this breathing speed.";
                questionDlg.offset = new Vector2(0.5f, 0.1f);
                questionDlg.Init(mainContentRect, "Slow breathing", question, true, DialogWindow.Type.OK);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                break;

            case Section.ReturnToBreathing:
                textBoxText = string.Empty;
                mainText = "Well done! You are now breathing to smooth your heart rate.";

                // When the user came from the main menu, Next becomes a "Main Menu" button.
                // Replacing the button needs a new layout, requested through needsLayout because
                // this code already runs inside LayoutPage. If the button is already that one, it
                // is just re-enabled. Otherwise a dialog explains the next step, and its OK opens
                // the Pacer page.
                if (ActiveUser.instance.IsDirectedFromMMenu() && pageNav != null)
                {
                    if (pageNav.nextButton.text != "Main Menu")
                    {
                        pageNav.nextButton = new RollButton(RollButton.Type.Default, "Main Menu");
                        needsLayout = true;
                    }
                    else
                    {
                        pageNav.nextButton.active = true;
                    }
                }
                else
                {
                    question = "You are now breathing at the quickest speed that can smooth your heart rate.  We will now find your optimal breathing speed.";
                    questionDlg.offset = new Vector2(0.5f, 0.1f);
                    questionDlg.Init(mainContentRect, "Slow breathing", question, true, DialogWindow.Type.OK);
                    questionDlg.Build();
                    questionDlg.ShowWindow(true);
                }

                // The value is read back from ActiveUser rather than from speed. The same value
                // goes to the client, and a recording started in NavNext is stopped here.
                ActiveUser.instance.SetOptimalBreathTime(ActiveUser.instance.GetSecondsPerBreath());                                //in seconds per breath
                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSetBreathTime(ActiveUser.instance.GetSecondsPerBreath(), 0);
                    if (ActiveUser.instance.IsSessionRecording())
                    {
                        SVClient.instance.SVSessionStop();
                        ActiveUser.instance.SetRecordingSession(false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Sends the breath time only when the client is connected; otherwise only the local demo
    /// changes.
    /// </summary>
    private void SetBreathTime(float val)
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSetBreathTime(val, 0);
        }
    }

    /// <summary>
    /// Runs on each GUI pass. It draws the dialog and reads its answer, renders the pacer in the
    /// instruction and pacer sections, and polls the comfortable button. It then handles a dialog
    /// answer or, when none came, checks the interval timer. Every transition sets guiNeedsLayout
    /// so that LayoutPage applies the new section.
    /// </summary>
    public override void PassOnGUIPage()
    {
        // Turns a layout request made during LayoutPage into guiNeedsLayout for the next cycle.
        if (needsLayout)
        {
            guiNeedsLayout = true;
            needsLayout = false;
        }
        // The answer is read first, so the dialog is drawn on every pass; it is acted on further
        // down.
        DialogWindow.ButtonType answer = questionDlg.GUIWindow();
        switch(CurrentSection)
        {
            case Section.Instructions:
            case Section.Pacer10:
            case Section.Pacer9:
            case Section.Pacer12:
            case Section.Pacer8:
            case Section.Pacer11:
                breathingDemo.Render();
                break;
        }
        // The button is polled only in the five pacer sections, and pressing it stops the interval
        // timer.
        switch (CurrentSection)
        {
            case Section.Pacer10:
            case Section.Pacer9:
            case Section.Pacer12:
            case Section.Pacer8:
            case Section.Pacer11:
                if (comfortableButton.OnGUI() == SVGUIElement.State.Active)
                {
                    timer.Stop();
                }
                break;
        }

        // Yes to "too slow" after Pacer10 tries the shorter 5 s Pacer12 once. Each other pacer, or
        // Pacer10 once Pacer12 has run, goes to TryAgain at the same speed.
        if (answer == DialogWindow.ButtonType.Yes)
        {
            Debug.Log("yes pressed.");
            if (CurrentSection == Section.IsTooSlow)
            {
                switch (prevSection)
                {
                    case Section.Pacer10:
                        if (neverTried12)
                            CurrentSection = Section.Pacer12;
                        else
                            CurrentSection = Section.TryAgain;
                        break;
                    case Section.Pacer9:
                    case Section.Pacer12:
                    case Section.Pacer8:
                    case Section.Pacer11:
                        CurrentSection = Section.TryAgain;
                        break;
                }
            }

            guiNeedsLayout = true;
        }
        else if (answer == DialogWindow.ButtonType.No)
        {
            Debug.Log("no pressed.");
            if (CurrentSection == Section.IsTooSlow)
            {
                switch (prevSection)
                {
                    case Section.Pacer10:
                        CurrentSection = Section.Pacer9;
                        break;
                    case Section.Pacer12:
                        CurrentSection = Section.Pacer11;
                        break;
                    case Section.Pacer11:
                        CurrentSection = Section.Pacer10;
                        break;
                    case Section.Pacer9:
                        CurrentSection = Section.Pacer8;
                        break;
                    case Section.Pacer8:
                        CurrentSection = Section.ReturnToBreathing;
                        break;
                }
            }

            guiNeedsLayout = true;
        }
        else if (answer == DialogWindow.ButtonType.OK)
        {
            Debug.Log("OK pressed");
            // OK on TryAgain reopens the pacer stored in prevSection. Because that differs from
            // TryAgain, the setter flags it and SetSection restarts its timer.
            if (CurrentSection == Section.TryAgain)
            {
                CurrentSection = prevSection;
            }
            else if (CurrentSection == Section.ReturnToBreathing)
            {
                GraphLayoutImpl.instance.PageNav.Open(PageNav.Page.Pacer, PageNav.InitBy.Unknown);
            }
            else if (CurrentSection == Section.TryNextSpeed)
            {
                // TryNextSpeed follows the same pacer order as a No answer.
                switch (prevSection)
                {
                    case Section.Pacer10:
                        CurrentSection = Section.Pacer9;
                        break;
                    case Section.Pacer12:
                        CurrentSection = Section.Pacer11;
                        break;
                    case Section.Pacer11:
                        CurrentSection = Section.Pacer10;
                        break;
                    case Section.Pacer9:
                        CurrentSection = Section.Pacer8;
                        break;
                }
            }

            guiNeedsLayout = true;
        }
        else if (checkTime)
        {
            GraphLayoutImpl.instance.SetSessionTimeRemain(timer.GetSecondsRemain());
            if (timer.IsFinished())
            {
                checkTime = false;
                switch (CurrentSection)
                {
                    case Section.Pacer10:
                    case Section.Pacer9:
                    case Section.Pacer12:
                    case Section.Pacer8:
                    case Section.Pacer11:
                        prevSection = CurrentSection;
                        CurrentSection = Section.IsTooSlow;
                        break;
                }
                guiNeedsLayout = true;
            }
        }
    }

    /// <summary>
    /// Clears the main-menu flag and writes back an optimal breath time that InitPage zeroed. It
    /// also stops a recording that is still open, for example when leaving mid-interval, destroys
    /// the timer object and resets the session clock to 0.
    /// </summary>
    public override void CleanupPage()
    {
        base.CleanupPage();
        ActiveUser.instance.SetDirectedFromMMenu(false);
        if (optimalBreathTimeWasFound)
        {
            ActiveUser.instance.SetOptimalBreathTime(ActiveUser.instance.GetSecondsPerBreath());
        }
        if (SVClient.instance != null && SVClient.instance.IsConnected() && ActiveUser.instance.IsSessionRecording())
        {
            SVClient.instance.SVSessionStop();
            ActiveUser.instance.SetRecordingSession(false);
        }

        UnityEngine.Object.Destroy(go);
        GraphLayoutImpl.instance.SetSessionTimeRemain(0);
    }

    /// <summary>
    /// Next acts only in Instructions. It moves to Pacer10, starts a recorded "Slow Breathing"
    /// session when connected, and disables Next for the pacer sections. In every other section it
    /// returns false.
    /// </summary>
    public override bool NavNext()
    {
        bool res = true;
        if (CurrentSection == Section.Instructions)
        {
            CurrentSection = Section.Pacer10;
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, "Slow Breathing");
                SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
                ActiveUser.instance.SetRecordingSession(true);
            }
            guiNeedsLayout = true;
            if (pageNav != null)
            {
                pageNav.nextButton.active = false;
            }
        }
        else
            res = false;

        return res;
    }

    /// <summary>
    /// The setter flags setSection only on an actual change, so assigning the current section again
    /// does not re-run SetSection.
    /// </summary>
    protected Section CurrentSection
    {
        set
        {
            if (section != value)
            {
                section = value;
                setSection = true;
            }
        }
        get
        {
            return section;
        }
    }

    /// <summary>
    /// Pauses or resumes the interval timer only when the enabled state really changes while an
    /// unfinished interval is being timed. Otherwise only the base value changes.
    /// </summary>
    public override bool Enabled
    {
        set
        {
            bool old_value = Enabled;
            base.Enabled = value;
            if (base.Enabled != old_value && checkTime && !timer.IsFinished())
            {
                if (!base.Enabled)
                {
                    timer.Pause();
                }
                else
                {
                    timer.Resume();
                }
            }
        }
        get
        {
            return base.Enabled;
        }
    }
}
