/*
 * Runs a multi-step breathing coaching page as a state machine over Section values. InitPage
 * starts a server session when connected and creates a Timer object. LayoutPage sizes the
 * animation and calls SetSection, which sets text, images, graph visibility, nav buttons and, for
 * the check steps, a yes/no dialog. Sections change through NavNext and NavPrev, through dialog
 * answers polled in PassOnGUIPage, and through PassUpdate when the timed practice ends; each
 * change sets guiNeedsLayout so the next GUI pass lays out again. prevSection remembers which step
 * led into the practice, so the right check question follows it. CleanupPage stops the session and
 * destroys the timer object.
 */
using UnityEngine;
using System;

public class PageBreathing : PageBase {
    /// <summary>
    /// Unknown means no section was chosen yet; InitPage replaces it with Intro. The string
    /// constructor can preset any other value.
    /// </summary>
    protected enum Section { Intro, PursedLip, PursedLipDetail, Abdominal, AbdominalDetail, Paced, PacedDetail, AbdominalCheck, PursedLipCheck, HyperventilationCheck, PacedCheckLoopA, PacedCheckLoopB, BreatheWithVideo, Hyperventilation, BreathingTest, BreathingTestIntro, Unknown };
	private BreathingDemo breathingDemo;
	private Rect animRect = new Rect(10,10,10,10);
	private float animPercentY = 0.8f;
	private float animPercentX = 1f;
    private float animRatio = 1.26f;
	private bool testing = false;
	/// <summary>
	/// Practice length in seconds, scaled by SVClient.TIME_SCALE; with a scale of 2 it would be 60
	/// seconds instead of 120.
	/// </summary>
	private float testTime = 120.0f / SVClient.TIME_SCALE;
	private Section section = Section.Unknown;
    /// <summary>
    /// Set when moving into a detail step, the hyperventilation step or the practice. When the
    /// practice ends, PassUpdate and NavNext read it to pick the check question. NavPrev on detail
    /// steps returns to it.
    /// </summary>
    private Section prevSection;
	/// <summary>
	/// Read once, when the page object is constructed, so GraphLayoutImpl.instance must already
	/// exist at that point.
	/// </summary>
	private PageNav pageNav = GraphLayoutImpl.instance.PageNav;
    private string captionText;
    private Rect captionRect;
    private GUIStyle captionStyle;
    private Rect detailButtonRect;
    private float buttonSpacing;
    private DialogWindow questionDlg;
	/// <summary>
	/// Only the Intro case in SetSection reads this.
	/// </summary>
	private PageNav.InitBy init;
	/// <summary>
	/// Keeps AnimInit from initialising the demo more than once per page instance.
	/// </summary>
	private bool breathingInit = false;
    protected string sessionSubtype = "Breathing";
	/// <summary>
	/// Holds the Timer component used for the practice; created in InitPage and destroyed in
	/// CleanupPage.
	/// </summary>
	protected GameObject go;
    private Timer timer;
	protected GraphLayoutImpl pGraphLayout;
	
	public PageBreathing () { // called by Nav
	}

    public PageBreathing(string _section)
    { // called from transition back from relaxation page when going to a coachSection breathing using SpecifiedPage
        // Enum.Parse matches the string against Section names and throws if none matches, so
        // callers must pass an exact name.
        section = (Section)(Enum.Parse(typeof(Section),_section));
    }

    /// <summary>
    /// Must run before LayoutPage, because SetSection and the GUI and update passes use
    /// breathingDemo, questionDlg and timer, which are only set here.
    /// </summary>
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy) {
        breathingDemo = BreathingDemo.Instance();
		init = initBy;
        pGraphLayout = graphLayout;
        // A section preset by the string constructor is kept; only an unset page starts at Intro.
        if (section == Section.Unknown) { section = Section.Intro; }
        prevSection = Section.Unknown;
        questionDlg = new DialogWindow();
        calcMainImage = true;
		
		// Session start and the recording flag happen only when connected; CleanupPage uses the
		// same check to stop them.
		if(SVClient.instance != null && SVClient.instance.IsConnected()){
			SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, sessionSubtype);
			SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
			ActiveUser.instance.SetRecordingSession(true);
		}
		
		// The timer lives on its own GameObject so it can be removed as a whole in CleanupPage.
		go = new GameObject("Timer");
    	go.AddComponent("Timer");
		timer = (Timer)go.GetComponent("Timer");
    }
	
	private void AnimInit(){
		if(breathingInit == false){
			// The breathing pace is read from the user only on the first call, so a later change
			// to seconds per breath does not reach this demo.
			breathingDemo.Init(ActiveUser.instance.GetSecondsPerBreath());
			breathingInit = true;
		}
	}

	public override void LayoutPage() {
		GraphLayoutImpl.instance.PageNav.LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);
        buttonSpacing = WindowLayout.GetButtonSpacing();
        // Remembers where the nav's next button sits after layout. PursedLip, Abdominal and Paced
        // then move the live button left by one width plus spacing from here. For example x 800,
        // width 120 and spacing 10 give 670.
        detailButtonRect = GraphLayoutImpl.instance.PageNav.nextButtonRect ;

		// Fits the animation into the full width and 80% of the height of the main area,
		// top-centred, using the demo's own proportions, then converts the result to GUI
		// coordinates.
		Rect animRectInMain = Calc.SizeRectInRect(mainContentRect, animPercentX, animPercentY, Calc.Align.TopCenter, new Vector2(0f,0f), breathingDemo.GetOriginalProportions(), false);
		Rect demoRect = Calc.RectToGUI(animRectInMain);
		breathingDemo.SetRect(demoRect);

        titleText = "Use your breath to smooth your heart rate";
		
		mainText = "";
		// SetSection runs after every layout, so a section-specific rect or button position
		// overrides the values set above.
		SetSection ();
    }
	
	/// <summary>
	/// Sets both nav buttons active and background rendering on first; each case then overrides
	/// only what differs. Ends by requesting a GUI layout.
	/// </summary>
	private void SetSection() {
		Debug.Log("Open breathing section: " + section.ToString ());
		pageNav.prevButton.active = true;
		pageNav.nextButton.active = true;
		breathingDemo.SetBackgroundRender(true);
		switch(section) {
			case Section.Intro:
				mainImage = (Texture)ResourceLoader.Instance.Get("images/Fotolia_8027005_X");
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
				textBoxText = "Breathing is an automatic process we usually don't pay attention to.\n\n"+
					"Without trying too hard or changing your natural breathing too much, let's explore a few breathing techniques that will have a smoothing effect on your heart rate.\n\n" +
					"When learning new ways of breathing, many people try too hard to immediately breathe exactly as demonstrated, making their breathing forced and uncomfortable. Instead, you get better results if you let go, melt into the chair, and tune your regular breathing to become peaceful and calm.";
				if (init == PageNav.InitBy.Next) {
					pageNav.prevButton.active = true;
					pageNav.nextButton.active = true;
				} // player clicked next. allow player to go to the previous page or move onto the breathing exercise
				// Entering Intro clears the user's hyperventAttempt count.
				ActiveUser.instance.hyperventAttempt = 0;
                if (pGraphLayout)
                {
                    pGraphLayout.ShowAllElements(false);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRV,true);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRLine,true);
                }
				break;
			case Section.PursedLip:
				mainImage = (Texture)ResourceLoader.Instance.Get("images/pursedLips");
				titleText = "Pursed lip breathing";
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
				textBoxText = "Pursed Lip Breathing\n\n" +
					"Breathe gently without trying too hard. Use your natural rhythms while pursing your lips as if you are blowing out a candle when you exhale.\n\n" +
						"Relax your lips and breathe gently. Pursing your lips as you breathe out activates a part of your nervous system that lowers your heart rate and helps you relax.\n\n" +
					"Watch your heart rate graph as you breathe through pursed lips for a few moments.";
				// Shifts the next button left of its laid-out position; see detailButtonRect.
				GraphLayoutImpl.instance.PageNav.nextButtonRect.x = detailButtonRect.x - detailButtonRect.width - buttonSpacing;
                if (pGraphLayout)
                {
                    pGraphLayout.ShowAllElements(false);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRV,true);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRLine,true);
                } 
				break;
			case Section.PursedLipDetail:
				mainImage = (Texture)ResourceLoader.Instance.Get("images/pursedLips");
				titleText = "Pursed lip breathing review";
				textBoxText = "Since you weren't breathing out as if you were blowing a candle, let's learn more about pursed lip breathing, then try the breathing practice again.\n\n" +
						"Practice pursed lip breathing right now by imagining that you are blowing out a candle as you gently exhale.\n\n" +
					"Repeat this cycle for several breaths.\n\n" +
					"Pursed lip breathing sends a signal to the body to relax and is a great way to quickly lower your heart rate and your respiratory rate, turning on your body's relaxation response.\n\n" +
					"In addition to helping you relax it causes the tiny air sacs deep in your lungs to more fully expand. This allows more oxygen to enter your bloodstream, thereby improving physical performance.\n\n" +
					"Pursed-lip breathing has long been used in medicine to ease respiratory distress.\n\n" +
					"Click next to repeat the breathing practice, this time with your focus on pursed lip breathing.";
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
                // Detail steps disable Prev, stop any running practice timer, clear testing and
                // pass -1 as the remaining time. NavPrev passes the same value when it leaves the
                // practice.
                pageNav.prevButton.active = false;
                pageNav.nextButton.active = true;
				timer.Stop();
                testing = false;
				GraphLayoutImpl.instance.SetSessionTimeRemain(-1);
                if (pGraphLayout) { pGraphLayout.ShowAllElements (true); }
				break;
			case Section.Abdominal:
				mainImage = null;
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
				titleText = "Abdominal breathing";
				textBoxText = "Abdominal Breathing\n\n" +
						"Place your hand over your belly button and watch your hand rise slightly (move away from your body) as you breathe in.\n\n" +
						"In the animation to the right, notice how the person's belly expands each time he inhales and contracts each time he exhales.\n\n"+
						"Now practice abdominal breathing at your own speed for a few moments, without breathing too deeply or trying too hard.\n\n" +
						"Has the "+ProjectSettings.Instance.SmoothnessWord+" slider moved at all?";
				GraphLayoutImpl.instance.PageNav.nextButtonRect.x = detailButtonRect.x - detailButtonRect.width - buttonSpacing;
				AnimInit();
				// Overrides the true set at the top of SetSection for this animated step.
				breathingDemo.SetBackgroundRender(false);
                if (pGraphLayout)
                {
                    pGraphLayout.ShowAllElements(false);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRV,true);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRLine,true);
                            }
				break;
			case Section.AbdominalDetail:
				mainImage = null;
				titleText = "Abdominal breathing review";
				textBoxText = "Since you were not satisfied with how much your belly is moving out, lets learn more about abdominal breathing then try again.\n\n" +
					"Put your attention in the area of your lower abdomen, just below your belly button.\n\n" +
					"Gently let your abdomen relax.\n\n" +
					"Let your belly round out slightly as you breathe in.\n\n" +
					"Notice as the tension eases in your upper torso.\n\n" +
					"Now, with attention at your lower abdomen, let your belly gently pull in as you breathe out.\n\n" +
					"Imagine that your breath is entering and exiting from the area below your belly button.\n\n" +
					"Repeat the cycle and feel your breath drop low.\n\n" +
					"Click next to repeat the breathing practice, this time with your focus on abdominal breathing.";
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
                pageNav.prevButton.active = false;
				pageNav.nextButton.active = true;
				timer.Stop();
				testing = false;
				GraphLayoutImpl.instance.SetSessionTimeRemain(-1);
				AnimInit();
				breathingDemo.SetBackgroundRender(false);
                if (pGraphLayout) { pGraphLayout.ShowAllElements (true); }
				break;
			case Section.Paced:
				mainImage = null;
                textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 22");
                titleText = "Paced breathing";
				textBoxText =
						"Paced Breathing\n\n" +
						"In the animation to the right, notice how slowly the person is breathing.\n\n" +
						"He is adjusting his breathing to the pacer you will now see at the bottom of the screen.\n\n" +
						"The pacer is there to help you pace your breathing.\n\n" +
						"This style of breathing can help you relax.\n\n" +
						"The pacer is easy to use:\nBreathe in when the pacer rises and breathe out as it goes down.\n\n" +
						"See if you can use the pacer to breathe at this pace, while still breathing in a calming way.\n\n" +
						"The number to the left of the pacer shows the pacer speed.";
				GraphLayoutImpl.instance.PageNav.nextButtonRect.x = detailButtonRect.x - detailButtonRect.width - buttonSpacing;
				AnimInit();
				breathingDemo.SetBackgroundRender(false);
                if (pGraphLayout)
                {
                    // Shows every graph except the heart-rate line and number.
                    pGraphLayout.ShowAllElements(true);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRLine,false);
                    pGraphLayout.ShowElement(GraphLayoutBase.Graph.HRNumber,false);
            }
				break;
			case Section.PacedDetail:
				mainImage = null;
                titleText = "Paced breathing detail";
                textBoxText = "More About Paced Breathing\n\n" +
				    "When your breath comes with shallow inhalation and rapid exhalation, the rapid respiratory rate sends an alarm signal to the body. The body enters a state of \"fight or flight\", causing stress chemicals to be released into the bloodstream.\n\n" +
					"When you allow the breath to relax, slow, and deepen, you signal to the body that all is well and the \"threat level\" is low.\n\n" +
					"Pacing your breathing, or setting up a deliberate rhythm to the inhale and the exhale, takes your mind off whatever situation you're in and allows you to change your focus to your breath.\n\n" +
					"Inhale slowly, counting to 3; then pause; then exhale slowly, counting to 3. On the next breath, count to 3 for the inhale, but slow your exhale down even more - count to 4. Continue this cycle, slowing down a bit each time.\n\n" +
					"Try to breathe at a rhythm of 4 for the inhale, and 6 for the exhale.\n\n" +
					"Allowing a longer exhale than inhale creates a beneficial cascade of physiological changes that include lower blood pressure and lower levels of stress hormones.";
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
                pageNav.prevButton.active = false;
				pageNav.nextButton.active = true;
				timer.Stop();
				testing = false;
				GraphLayoutImpl.instance.SetSessionTimeRemain(-1);
				AnimInit();
				breathingDemo.SetBackgroundRender(false);
                if (pGraphLayout) { pGraphLayout.ShowAllElements (true); }
				break;
			case Section.Hyperventilation:
				titleText = "Breathing too deeply";
				mainImage = (Texture)ResourceLoader.Instance.Get("images/Fotolia_3463832_XS");
				textBoxText = "If you are feeling light headed, you are probably breathing too deeply or with too much effort.\n\n" +
					"When people are learning to control their breathing they sometimes \"overbreathe,\" or hyperventilate, which actually reduces blood flow to the brain.\n\n" +
					"Exhaling too much carbon dioxide by breathing too quickly or too much can cause symptoms such as light-headedness and shortness of breath.\n\n" +
					"To stop these unpleasant feelings, refocus and allow your breath to flow in and out in a relaxed, effortless manner.\n\n" +
					"Try to match your breath rate to the breath pacer at the bottom of the screen without taking really deep breaths. Let your body ease into each breath without effort.";
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
                pageNav.prevButton.active = false;
				pageNav.nextButton.active = true;
				timer.Stop();
				testing = false;
				GraphLayoutImpl.instance.SetSessionTimeRemain(-1);
                if (pGraphLayout) { pGraphLayout.ShowAllElements (true); }
				break;
			case Section.BreathingTestIntro:
				mainImage = null;
				mainText = "";
                titleText = "Breathing practice";
				// Recomputes the animation rect using the fixed animRatio and the last flag true,
				// not the demo's original proportions. It replaces the rect LayoutPage just set,
				// because SetSection runs after it.
				animRect = Calc.SizeRectInRect (mainContentRect, animPercentX, animPercentY, Calc.Align.TopCenter, new Vector2 (0f, 0f), animRatio, true);
				breathingDemo.SetRect(animRect);
				AnimInit();
				textBoxText = "In the next exercise you will breathe along with a breathing animation for two minutes, using pursed lip, abdominal and paced breathing all together.\n\n"+
					"While you are practicing this breathing, relax into your chair and think of something positive or that you appreciate to smoothe your heart rate.\n\n" +
					"Breathe gently and try to combine a natural, relaxed breathing with these techniques.\n\n" +
					"There will be a timer above the "+ProjectSettings.Instance.SmoothnessWord+" slider.\n\nPress next to begin the breathing practice.";
				// The intro to the practice keeps background rendering on; BreathingTest below
				// turns it off.
				breathingDemo.SetBackgroundRender(true);
                pageNav.nextButton.active = true;
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
				pageNav.prevButton.active = true;
                if (pGraphLayout) { pGraphLayout.ShowAllElements (true); }
				break;
			case Section.BreathingTest:
				mainImage = null;
				mainText = "";
                titleText = "Breathing practice";
				animRect = Calc.SizeRectInRect (mainContentRect, animPercentX, animPercentY, Calc.Align.TopCenter, new Vector2 (0f, 0f), animRatio, true);
				breathingDemo.SetRect(animRect);
				AnimInit();
				textBoxText = "Breathe along with the animation for two minutes, using pursed lip, abdominal and paced breathing all together.\n\n"+
					"While you are practicing this style of breathing, relax into your chair and think of something positive or that you appreciate to smoothe your heart rate.\n\n" +
					"Begin to relax and breathe gently and naturally when you use these breathing techniques.\n\n" +
					"There is a timer above the "+ProjectSettings.Instance.SmoothnessWord+" slider.";
				breathingDemo.SetBackgroundRender(false);
                pageNav.nextButton.active = true;
				textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 22");
				pageNav.prevButton.active = true;
                if (pGraphLayout) { pGraphLayout.ShowAllElements (true); }
                break;
            // Each check step opens a yes/no dialog and disables both nav buttons, so the user
            // leaves the step by answering in PassOnGUIPage.
            case Section.AbdominalCheck:
                mainImage = null;
                // q is scoped to the whole switch block, so the later check cases assign it
                // without declaring it again.
                string q = "Are you satisfied with how much your belly is moving out each time you breathe in?";
                questionDlg.Init(mainContentRect, "Breathing", q, true, DialogWindow.Type.YesNo);
                questionDlg.Build();
				questionDlg.ShowWindow(true);
                textBoxText = "Let's see how you're doing.";
				pageNav.prevButton.active = false;
                pageNav.nextButton.active = false;
				mainText = "";
                break;
            case Section.PursedLipCheck:
                mainImage = null;
                q = "Are you breathing out as if you were blowing out a candle (pursed lip breathing)?";
                questionDlg.Init(mainContentRect, "Breathing", q, true, DialogWindow.Type.YesNo);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                textBoxText = "Let's see how you're doing.";
				pageNav.prevButton.active = false;
                pageNav.nextButton.active = false;
				mainText = "";
                break;
            case Section.HyperventilationCheck:
                mainImage = null;
                q = "Are you feeling even a little light headed?";
                questionDlg.Init(mainContentRect, "Breathing", q, true, DialogWindow.Type.YesNo);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                textBoxText = "Let's see how you're doing.";
				pageNav.prevButton.active = false;
                pageNav.nextButton.active = false;
				mainText = "";
                break;
            case Section.PacedCheckLoopA:
                mainImage = null;
                q = "Can you breathe this slowly comfortably?";
                questionDlg.Init(mainContentRect, "Breathing", q, true, DialogWindow.Type.YesNo);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                textBoxText = "Let's see how you're doing.";
				pageNav.prevButton.active = false;
                pageNav.nextButton.active = false;
				mainText = "";
                break;
            case Section.PacedCheckLoopB:
                Debug.Log("setting up paced check loop b");
                mainImage = null;
                bool clinicalVersion = false;
                // Without an SVClient instance the non-clinical wording is used; the two texts
                // differ only in the stated six-minute duration.
                if (SVClient.instance != null) { clinicalVersion = SVClient.instance.mClinicalVersion; }
                if (clinicalVersion) { q = "Would you feel comfortable breathing slower? If so you can press 'Yes' to determine what breathing rate creates the smoothest heart rate changes for you. This is important for all " + ProjectSettings.Instance.ProductName + " exercises and games."; }
                else { q = "Would you feel comfortable breathing slower? If so you can press 'Yes' to determine what breathing rate creates the smoothest heart rate changes for you. This takes 6 minutes altogether and is important for all " + ProjectSettings.Instance.ProductName + " exercises and games."; }
                questionDlg.Init(mainContentRect, "Breathing", q, true, DialogWindow.Type.YesNo);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                textBoxText = "Let's see how you're doing.";
                pageNav.prevButton.active = false;
                pageNav.nextButton.active = false;
				mainText = "";
                break;
            // Sets text only. NavNext returns false for this step and NavPrev goes back to
            // prevSection.
            case Section.BreatheWithVideo:
                mainImage = null;
                textBoxText = "Try breathing along with this animation for 4 complete breaths.";
                break;
    
		}
		
		// Makes the next PassOnGUIPage call LayoutGUI once before drawing.
		guiNeedsLayout = true;
	}

	/// <summary>
	/// Called per GUI pass: lays out if requested, draws the breathing demo, then polls the dialog.
	/// Answers to the check questions move the section forward or hand off to another page.
	/// </summary>
	public override void PassOnGUIPage () {
		if(guiNeedsLayout) {
			LayoutGUI();
			guiNeedsLayout = false;
		}
		breathingDemo.Render();

        // Any result other than Yes or No leaves the section unchanged.
        DialogWindow.ButtonType answer = questionDlg.GUIWindow();
        if (answer == DialogWindow.ButtonType.Yes) {
            guiNeedsLayout = true;
            // The check step becomes prevSection, so a detail step reached by No can go back to
            // its question through NavPrev.
            prevSection = section;
            switch (section) {

                case Section.AbdominalCheck:
                    section = Section.PursedLipCheck;
                    break;

                case Section.PursedLipCheck:
                    section = Section.HyperventilationCheck;
                    break;

				// Yes to feeling light headed leads to the hyperventilation explanation.
				case Section.HyperventilationCheck:
					section = Section.Hyperventilation;
					break;

                case Section.PacedCheckLoopA:
                    if (ActiveUser.instance != null) {
                        // A server-directed, connected user gets the next section from the server.
                        // guiNeedsLayout is cleared because this page does not change here.
                        // Otherwise, or with no active user, loop B follows.
                        if (ActiveUser.instance.IsDirectedByServer() && (SVClient.instance != null) && SVClient.instance.IsConnected()) {
                            Debug.Log("pcla requests next section");
                            SVClient.instance.SVRequestNextSection();
                            guiNeedsLayout = false;
                        }
						else{
                            Debug.Log("display paced check loop b");
                            section = Section.PacedCheckLoopB;
						}
                    }
                    else {
                        Debug.Log("pcla setting paced check loop b due to not having an active user");
                        section = Section.PacedCheckLoopB;
                    }
                    break;

                case Section.PacedCheckLoopB:
                    // Yes in loop B records Pacer as the coach page and opens it. Layout is not
                    // requested because another page takes over.
                    ActiveUser.instance.SetCoachPage((int)PageNav.Page.Pacer);
                    GraphLayoutImpl.instance.PageNav.Open(PageNav.Page.Pacer, PageNav.InitBy.Unknown);
                    guiNeedsLayout = false;
                    break;

            }
        }
        else if (answer == DialogWindow.ButtonType.No) {
            guiNeedsLayout = true;
            prevSection = section;
            switch (section) {

                case Section.AbdominalCheck:
                    section = Section.AbdominalDetail;
                    break;

                case Section.PursedLipCheck:
                    section = Section.PursedLipDetail;
                    break;

				case Section.HyperventilationCheck:
					section = Section.PacedCheckLoopA;
					break;

                case Section.PacedCheckLoopA:
                    // No in loop A opens the SlowBreathing page. The section is not changed here.
                    GraphLayoutImpl.instance.PageNav.Open(PageNav.Page.SlowBreathing, PageNav.InitBy.Next);
                    break;

                case Section.PacedCheckLoopB:
                    // Only the first time, the current seconds per breath becomes the optimal
                    // rate, and it is sent to the server with 1 when connected.
                    if (!ActiveUser.instance.IsOptimalBreathRateFound()) {
                        ActiveUser.instance.SetOptimalBreathTime(ActiveUser.instance.GetSecondsPerBreath());
                        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
                            SVClient.instance.SVSetBreathTime(ActiveUser.instance.GetSecondsPerBreath(), 1);
                        }
                    }
                    // Then it routes on: a server-directed user gets the next section only while
                    // connected. A user from the main menu has the flag cleared and the MainMenu
                    // scene loaded. Anyone else goes to SpoonBending.
                    if (ActiveUser.instance.IsDirectedByServer()) {
                        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
                            SVClient.instance.SVRequestNextSection();
                        }
                    }
                    else if (ActiveUser.instance.IsDirectedFromMMenu()) { // go back to the main menu
                        ActiveUser.instance.SetDirectedFromMMenu(false);
                        Application.LoadLevel("MainMenu");
                    }
                    else
					{
                        ActiveUser.instance.SetCoachPage((int)PageNav.Page.SpoonBending);
                        GraphLayoutImpl.instance.PageNav.Open(PageNav.Page.SpoonBending, PageNav.InitBy.Unknown);
                    }
                    guiNeedsLayout = false;
                    break;

            }
        }
    }

    public override void PassUpdate () {

        // The testing flag makes the timer start only once per practice, on the first update after
        // BreathingTest is entered.
        if (section == Section.BreathingTest && !testing) {
            testing = true;
            timer.Init(testTime);
            timer.Go();
        }
        if (testing) {
            // While the practice runs, the remaining seconds are pushed to the graph layout every
            // update.
            GraphLayoutImpl.instance.SetSessionTimeRemain(timer.GetSecondsRemain());
            if (timer.IsFinished()) {
                Debug.Log("timer is finished; prevSection: " + prevSection);
                // Picks the check question from the step that led into the practice. Example: No
                // to PursedLipCheck opens PursedLipDetail; Next sets prevSection to
                // PursedLipDetail and goes through BreathingTestIntro to BreathingTest; when the
                // time runs out, PursedLipCheck is asked again. Unlisted values fall back to
                // AbdominalCheck.
                switch (prevSection) {
                    case Section.Hyperventilation:
                        section = Section.HyperventilationCheck;
                        break;
                    case Section.AbdominalDetail:
                        section = Section.AbdominalCheck;
                        break;
                    case Section.PursedLipDetail:
                        section = Section.PursedLipCheck;
                        break;
                    default:
                        section = Section.AbdominalCheck;
                        break;
                }
                guiNeedsLayout = true;
                testing = false;
            }
        }
	}

	/// <summary>
	/// Returns false where this page has no forward step: PacedCheckLoopA, BreatheWithVideo and
	/// unlisted sections. Otherwise it requests a layout and returns true.
	/// </summary>
	public override bool NavNext () {
		switch (section) {
			case Section.Intro:
				section = Section.PursedLip;
				break;
			case Section.PursedLip:
				section = Section.Abdominal;
				break;
			case Section.PursedLipDetail:
				// After a MuscleRelaxation coach section, the server supplies the next section and
				// this page stays on PursedLipDetail. Otherwise the practice follows, with this
				// step remembered.
				if (Nav.instance.GetPrevCoachSection () == PageNav.Page.MuscleRelaxation) {
					SVClient.instance.SVRequestNextSection ();
				} else{
					prevSection = section;
					section = Section.BreathingTestIntro;
				}
				break;
			case Section.Abdominal:
				section = Section.Paced;
				break;
			case Section.AbdominalDetail:
				prevSection = section;
				section = Section.BreathingTestIntro;
				break;
			case Section.Paced:
				prevSection = section;
				section = Section.BreathingTestIntro;
				break;
			case Section.PacedDetail:
				// Returns to whatever step recorded prevSection last.
				section = prevSection;
				break;
            case Section.AbdominalCheck:
                section = Section.PursedLipCheck;
                break;
            case Section.PursedLipCheck:
                section = Section.HyperventilationCheck;
                break;
			case Section.BreathingTestIntro:
			 	section = Section.BreathingTest;
				break;
			// Maps prevSection like PassUpdate, except that Paced leads to AbdominalCheck and
			// unlisted values keep the section unchanged. If the timer is still running, it is
			// jumped to its end and AbdominalCheck follows regardless of the mapping.
			case Section.BreathingTest:
                Debug.Log("prevSection: " + prevSection);
                switch (prevSection) {
                    case Section.Hyperventilation:
                        section = Section.HyperventilationCheck;
                        break;
                    case Section.AbdominalDetail:
                        section = Section.AbdominalCheck;
                        break;
                    case Section.PursedLipDetail:
                        section = Section.PursedLipCheck;
                        break;
                    case Section.Paced:
                        section = Section.AbdominalCheck;
                        break;
                    default:
					break;
                }
                if (testing) { // only if we're in the middle of the timer
                    Debug.Log("Ending Timer");
                	timer.JumpToEnd();
                	section = Section.AbdominalCheck;
                }
                Debug.Log("testing: " + testing);
				break;
			case Section.HyperventilationCheck:
				section = Section.PacedCheckLoopA;
				break;
			case Section.Hyperventilation:
                prevSection = section;
                section = Section.BreathingTestIntro;
				break;
			case Section.PacedCheckLoopA:
                // Loop A has no Next step; the user leaves it only through the dialog.
                return false;
            case Section.BreatheWithVideo:
                return false;
			default:
				return false;
		}
		guiNeedsLayout = true;
		return true;
	}

	/// <summary>
	/// Returns false at Intro, at AbdominalCheck and for unlisted sections; otherwise it requests a
	/// layout and returns true. Detail steps and Hyperventilation go back to prevSection, which
	/// after a No answer is the question that led there.
	/// </summary>
	public override bool NavPrev () {

		switch (section) {
			case Section.Intro:
				return false;
			case Section.PursedLip:
				section = Section.Intro;
				break;
			case Section.PursedLipDetail:
				section = prevSection;
				break;
			case Section.Abdominal:
				section = Section.PursedLip;
				break;
			case Section.AbdominalDetail:
				section = prevSection;
				break;
			case Section.Paced:
				section = Section.Abdominal;
				break;
			case Section.PacedDetail:
				section = prevSection;
				break;
			case Section.BreathingTest:
				// Leaving the practice or its intro stops the timer, clears testing and passes -1
				// as the remaining time, then returns to Paced.
				timer.Stop();
				testing = false;
				GraphLayoutImpl.instance.SetSessionTimeRemain(-1);
				section = Section.Paced;
				break;
			case Section.BreathingTestIntro:
				timer.Stop();
				testing = false;
 				GraphLayoutImpl.instance.SetSessionTimeRemain(-1);
				section = Section.Paced;
				break;
			case Section.AbdominalCheck:
				return false;
            case Section.PursedLipCheck:
                section = Section.AbdominalCheck;
                break;
			case Section.PacedCheckLoopA:
                // The check questions step back in order: HyperventilationCheck to loop A, loop A
                // to PursedLipCheck, PursedLipCheck to AbdominalCheck.
                section = Section.PursedLipCheck;
				break;
			case Section.HyperventilationCheck:
				section = Section.PacedCheckLoopA;
				break;
			case Section.Hyperventilation:
				section = prevSection;
				break;
            case Section.BreatheWithVideo:
                section = prevSection;
                break;
			default:
				return false;
		}
		guiNeedsLayout = true;
		return true;
	}

    public override void CleanupPage()
    {
        base.CleanupPage();
		// Mirrors InitPage: the session is stopped only when connected, and the timer object is
		// destroyed in any case.
		if(SVClient.instance != null && SVClient.instance.IsConnected()){
			SVClient.instance.SVSessionStop();
			ActiveUser.instance.SetRecordingSession(false);
		}
		UnityEngine.Object.Destroy(go);
    }

	/// <summary>
	/// Pauses the practice timer when the page is disabled mid-practice and resumes it when the
	/// page is enabled again.
	/// </summary>
	public override bool Enabled {
		get { return base.Enabled; }
		set {
            bool wasEnabled = base.Enabled;
            base.Enabled = value;
            // Acts only on a real change, and only while a practice is running and unfinished.
            // Setting false twice pauses once, and enabling after the timer finishes does nothing.
            if (base.Enabled != wasEnabled && testing && !timer.IsFinished()) {
                if (!base.Enabled) {
                    timer.Pause();
                }
                else {
                    timer.Resume();
                }
            }
        }
	}

    
}
