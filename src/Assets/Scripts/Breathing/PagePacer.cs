/*
 * Runs a paced-breathing test that moves a breathing pacer through a fixed series of stages, each
 * at a longer seconds-per-breath, and times each stage. It then asks ActiveUser for per-stage
 * results and picks the user's optimal breath time from them. LayoutPage calls SetSection, which
 * turns currentRate into a pacer time, instruction text and a dialog that announces the next
 * stage. PassUpdate starts the timer and the SVClient session for a stage, watches for the stage
 * to end and evaluates results; PassOnGUIPage draws the dialog and the demo and advances
 * currentRate when a dialog button is pressed. Both loops share section, currentRate,
 * testCompleted and isInitRateSeries, and a new stage starts only after a button handler clears
 * isInitRateSeries.
 */
using UnityEngine;
using System;

public class PagePacer : PageBase
{
    private BreathingDemo breathingDemo;

    /// <summary>
    /// One dialog is reused for every prompt. Each Init and Build replaces its content, so what it
    /// shows is whatever SetSection or PassUpdate built last.
    /// </summary>
    private DialogWindow dlg = new DialogWindow();

    private string captionText;
    private Rect captionRect;
    private GUIStyle captionStyle;

    /// <summary>
    /// RateSeries runs the paced stages. OptimalRateAlreadyFound asks whether to run the test
    /// again. Review waits for stored results and then opens the results page.
    /// </summary>
    public enum Section
    {
        RateSeries,
        OptimalRateAlreadyFound,
        Review,
    }
    private Section section;

    private GraphLayoutImpl mGraphLayout;

    /// <summary>
    /// Stages in the order the button handlers advance through them. Count is not a rate: it marks
    /// that the series is over. The seconds-per-breath for each stage is set in SetSection, not
    /// taken from these names.
    /// </summary>
    private enum Rate
    {
        Rate8,
        Rate75,
        Rate7,
        Rate6,
        Rate55,
        Rate5,
        Rate46,
        Rate43,
        Count,
    }
    private Rate currentRate;
    /// <summary>
    /// This initializer reads ActiveUser.instance when the page object is built. SetSection
    /// overwrites the value for every stage that has a pacer.
    /// </summary>
    private float currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)7.5);    // 7.5 SPB, 8 BPM
    /// <summary>
    /// Set to true once the current stage's timer has finished. While it is true the demo is not
    /// rendered and the timer is not checked again; any dialog button press sets it back to false.
    /// </summary>
    private bool testCompleted;
    /// <summary>
    /// Length of each stage in minutes. InitPage replaces it with 2 for the clinical build and 1.5
    /// otherwise.
    /// </summary>
    private float recordTime = (float)1.5;    // for example 1 and 30 seconds - record time (1.5 minutes)

    private GameObject go;
    private Timer timer;

    private bool isInitRate1Minute = false;
    /// <summary>
    /// False means PassUpdate must start the timer and session for the current stage on its next
    /// call. The button handlers clear it to begin the next stage.
    /// </summary>
    private bool isInitRateSeries = false;

    private string LFHFRatio = string.Empty;
    private Rect LFHFRatioRect = new Rect();
    private GUIStyle LFHFRatioStyle = new GUIStyle();
    string HRRange = string.Empty;
    Rect HRRangeRect = new Rect();
    string LFHighestPeak = string.Empty;
    Rect LFHighestPeakRect = new Rect();

    protected HRSpectralGraph FFTGraph;
    private static Vector2 FFTGraphMargin = new Vector2(20, 5);

    private PageNav pageNav;
    private PageNav.InitBy initBy;
    /// <summary>
    /// Longest breath time chosen by the result scan in PassUpdate. It is also sent to SVClient and
    /// stored on ActiveUser.
    /// </summary>
    private float optimalSecondsPerBreath;

    private Rect FFTGraphRect = new Rect();
    private Rect originalTextBoxRect = new Rect();

    private bool isBreathsPerMinute = false;
    private bool isClinical;    // a flag indicating the app being compiled to the clinical version or the general version
    /// <summary>
    /// When true, the LF/HF label is not drawn and the WDZ42 value is labelled as a coherence value
    /// instead of a peak percentage.
    /// </summary>
    private bool usingCoherence = false;

    /// <summary>
    /// Only the clinical build changes the layout. It reserves a band under the top of the main
    /// content for three text labels and the spectral graph, then shrinks the text box to the space
    /// below that band before the base lays it out.
    /// </summary>
    public override void LayoutAll(Rect _textBoxRect, Rect _mainContentRect, Rect _titleRect, float _textMargin)
    {
        if (isClinical)
        {
            originalTextBoxRect = _textBoxRect;
            const float fftGraphFractionOfMainContent = 2.0f;
            // The graph is sized from half the text box width. For example, a width of 600 gives
            // fftGraphWidth 300, a top padding of 60 and a graph height of 270.
            float fftGraphWidth = _textBoxRect.width / fftGraphFractionOfMainContent;
            const float fftGraphPaddingFromTitle = 0.20f;
            float fftGraphPaddingTop = fftGraphWidth * fftGraphPaddingFromTitle;
            const float LFHFTextBoxHeightEmpty = 25;
            FFTGraphRect = new Rect(_textBoxRect.x, _mainContentRect.y + fftGraphPaddingTop, _textBoxRect.width, fftGraphWidth * 0.9f /*proportion for w to h*/);

            // The label rect is built in main-content coordinates and then converted with
            // Calc.RectToGUI, so the offsets applied below work in the converted space.
            LFHFRatioRect = Calc.RectToGUI(new Rect(_textBoxRect.x + FFTGraphMargin.x, _mainContentRect.y, _textBoxRect.width - FFTGraphMargin.x, LFHFTextBoxHeightEmpty));

            // create LFHFRatioStyle to set the font size
            LFHFRatioStyle = new GUIStyle();
            LFHFRatioStyle.font = (Font)Resources.Load("Fonts/DIN 18");
            LFHFRatioStyle.wordWrap = true;
            LFHFRatioStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
            LFHFRatioStyle.clipping = TextClipping.Overflow;
            LFHFRatioStyle.alignment = TextAnchor.LowerLeft;

            // Moves the LF/HF label by its own height and then by the graph width, so it sits
            // clear of the graph area.
            LFHFRatioRect.y -= LFHFRatioRect.height;

            LFHFRatioRect.y -= fftGraphWidth;

            // The peak label and the HR range label each start from the label before them and move
            // one label height (25) further, which stacks the three labels in a column.
            LFHighestPeakRect = LFHFRatioRect;
            LFHighestPeakRect.y -= LFHFRatioRect.height;
            HRRangeRect = LFHighestPeakRect;
            HRRangeRect.y -= LFHighestPeakRect.height;

            // Set text area as appropriate
            float totalHeight = fftGraphWidth + LFHFTextBoxHeightEmpty * 3f + 5f;
            // totalHeight is the graph width plus three 25-unit labels plus a 5-unit gap. With a
            // width of 600 this is 300 + 75 + 5 = 380, so the text box starts 380 below the top of
            // the main content and loses that much height.
            _textBoxRect.height = _mainContentRect.height - totalHeight;
            _textBoxRect.y = _mainContentRect.y + totalHeight;
        }
        base.LayoutAll(_textBoxRect, _mainContentRect, _titleRect, _textMargin);
    }

    /// <summary>
    /// Resets the test to the first stage and reads the per-user and per-build flags. It creates
    /// the stage timer and, in the clinical build, the spectral graph. It also turns on the
    /// SVClient measurement stream, which CleanupPage turns off again.
    /// </summary>
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy _initBy)
    {
        section = Section.RateSeries;
        currentRate = Rate.Rate8;

        LFHFRatio = string.Empty;
        HRRange = string.Empty;
        LFHighestPeak = string.Empty;

        // Breaths-per-minute mode changes the pacer values, the totals shown in SetSection, and
        // whether PassUpdate can offer more stages.
        isBreathsPerMinute = ActiveUser.instance.IsBreathsPerMinute;

        // Without an SVClient instance the page behaves as the general build.
        isClinical = false;
        if(SVClient.instance != null)
        {
            isClinical = SVClient.instance.mClinicalVersion;
        }

        usingCoherence = ActiveUser.instance.IsUsingCoherence();

        if(isClinical)
        {
            recordTime = 2f;    // as per content for "Clinical Version Development File 2014-10-01"
        }else
        {
            recordTime = (float)1.5;
        }

        breathingDemo = BreathingDemo.Instance();

        mGraphLayout = graphLayout;
        pageNav = mGraphLayout.PageNav;
        initBy = _initBy;
        
        if(ActiveUser.instance != null)
        {
            // A stored OptimalRateFound flag of 1 makes the page open with the Yes/No question
            // instead of starting the series. currentRate stays Rate8, so answering Yes starts
            // from the first stage.
            if(ActiveUser.instance.GetUserFlag("OptimalRateFound")==1)
            {
                section = Section.OptimalRateAlreadyFound;
            }
        }

        // The Timer component is looked up by its type name right after it is added. PassUpdate
        // and the Enabled setter use it through the timer field.
        go = new GameObject("Timer");
        go.AddComponent<Timer>();
        timer = (Timer)go.GetComponent("Timer");

        calcMainImage = true;

        if (isClinical)
        {
            // The go field is reused here, so from this point it refers to the graph object and
            // not the timer object.
            go = new GameObject("FFT Spectral Graph");
            go.AddComponent<Camera>();
            Camera camera = go.GetComponent<Camera>();
            if (camera != null)
            {
                // The camera neither clears the screen nor renders any layer, so it only hosts the
                // HRSpectralGraph component.
                camera.clearFlags = CameraClearFlags.Nothing;
                camera.cullingMask = 0;
            }
            go.AddComponent<HRSpectralGraph>();
            FFTGraph = go.GetComponent<HRSpectralGraph>();
            FFTGraph.FixedBarCount = 20;
            FFTGraph.Run();
        }

        // Measurement data feeds the clinical labels that PassUpdate fills in.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.RequestMeasurementData(true);
        }
    }
    /// <summary>
    /// Rebuilds the page text and layout and then calls SetSection, so this is also where a change
    /// to section or currentRate turns into a new pacer time and a new dialog.
    /// </summary>
    public override void LayoutPage() /* called whenever the window size changes */
    {
        GraphLayoutImpl.instance.PageNav.LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);

        if (isClinical)
        {
            textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 20");
        }

        // breathing demo goes into maincontent
        Rect screen = Calc.RectToGUI(
            Calc.SizeRectInRect(
            mainContentRect,
            (float)1.0,
            (float)0.8,
            Calc.Align.TopCenter,
            new Vector2((float)0, (float)0),
            breathingDemo.GetOriginalProportions(),
            false)
            );
        breathingDemo.SetRect(screen);

        // The title ends with the project's configured word, so the wording depends on
        // ProjectSettings.
        titleText = "Your optimal breathing speed for heart rate " + ProjectSettings.Instance.SmoothnessWord;

        mainText = "Click next to continue";
        // Both buttons are enabled here, but SetSection disables them again in RateSeries and
        // OptimalRateAlreadyFound. Only the Review section keeps them enabled.
        pageNav.nextButton.active = true;
        pageNav.prevButton.active = true;

        SetSection();

        if (isClinical)
        {
            // The graph is drawn inside FFTGraphRect, inset by 20 on each side and 5 at the top
            // and bottom.
            FFTGraph.Layout(new Rect(FFTGraphRect.x + FFTGraphMargin.x, FFTGraphRect.y + FFTGraphMargin.y,
                FFTGraphRect.width - FFTGraphMargin.x * 2, FFTGraphRect.height - FFTGraphMargin.y * 2));
        }
    }

    /// <summary>
    /// Applies the current section. In RateSeries it sets the pacer time for currentRate, writes
    /// the instruction text, and builds a dialog that names the next stage's pacer value. That
    /// dialog is not shown here; PassUpdate shows it when the stage timer ends.
    /// </summary>
    private void SetSection()
    {
        breathingDemo.SetBackgroundRender(false);

        switch (section)
        {
            case Section.RateSeries:

                mainImage = null;

                // The clinical build shows every graph element. The general build shows only the
                // HR line, the pacer number, the pacer line and HRV.
                if(isClinical)
                {
                    mGraphLayout.ShowAllElements(true);
                }else
                {
                    mGraphLayout.ShowAllElements(false);
                    mGraphLayout.ShowElement(GraphLayoutBase.Graph.HRLine, true);
                    mGraphLayout.ShowElement(GraphLayoutBase.Graph.PacerNumber, true);
                    mGraphLayout.ShowElement(GraphLayoutBase.Graph.PacerLine, true);
                    mGraphLayout.ShowElement(GraphLayoutBase.Graph.HRV, true);
                }

                // First stage. Its text gives the length of the whole test. Without
                // breaths-per-minute mode this is 4 × 1.5 = 6 minutes, or 4 × 2 = 8 in the
                // clinical build. Breaths-per-minute mode adds one stage length: 5 × 1.5 = 7.5
                // minutes.
                if (currentRate == Rate.Rate8)
                {
                    // first, pre-test message
                    float totalMinutes = 4f;
                    // because in "breaths per minute" mode we are displaying
                    // the pacer at the high Rate8 breaths/minute and not
                    // the low 7.5 breaths/minute, we need to tack on an additional 30
                    // seconds or 0.5 minutes
                    if (isBreathsPerMinute)
                    {
                        totalMinutes++;
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)9.23);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)7.5);
                    }
                    // The minutes still to go are the remaining stage count times recordTime. The
                    // later stages use 3, 2 and 1 in place of 4.
                    totalMinutes = totalMinutes * recordTime;
                    
                    

                    if(isClinical)
                    {
                        textBoxText = string.Format("Let's work together to find your optimal breathing speed. This test will take {0} minutes.\n\nBreathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for {1} minutes.", totalMinutes, recordTime);
                    }else
                    {
                        textBoxText = string.Format("Let's work together to find your optimal breathing speed.\n\nThis test will take {0} minutes.\n\nBreathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for {1} minutes.", totalMinutes, recordTime);
                    }

                    // Each dialog announces the value that the next stage's case sets. Here it is
                    // 8.5, or 10 in breaths-per-minute mode, which matches the Rate7 branch below.
                    if(isBreathsPerMinute)
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Now take a few breaths at your normal, comfortable, speed.  If you have been feeling lightheaded at all you are probably hyperventilating (breathing too deeply) and need to breathe less deeply during this slow breathing.  Press OK when you are ready to begin the next breathing rate.\n\nThe pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)10) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }else
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Now take a few breaths at your normal, comfortable, speed.  If you have been feeling lightheaded at all you are probably hyperventilating (breathing too deeply) and need to breathe less deeply during this slow breathing.  Press OK when you are ready to begin the next breathing rate.\n\nThe pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)8.5) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }

                    dlg.Build();
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }
                // These checks are independent ifs, not else-ifs, but only the branch matching
                // currentRate does anything.
                if (currentRate == Rate.Rate7)
                {
                    float totalMinutes = 3f;
                    // because in "breaths per minute" mode we are displaying
                    // the pacer at the high Rate7 breaths/minute and not
                    // the low 7 SPB, we need to tack on an additional 30
                    // seconds or 0.5 minutes
                    if (isBreathsPerMinute)
                    {
                        totalMinutes++;
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)10);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)8.5);
                    }

                    totalMinutes = totalMinutes * recordTime;

                    textBoxText = string.Format("Breathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for {0} minutes.\n\nThere are {1} minutes left in this test.", recordTime, totalMinutes);

                    if(isBreathsPerMinute)
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Now take a few breaths at your normal, comfortable, speed.  If you are lightheaded at all breathe less deeply.  Press OK when you are ready to begin the next breathing rate.\n\nThe pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)10.91) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }else
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Now take a few breaths at your normal, comfortable, speed.  If you are lightheaded at all breathe less deeply.  Press OK when you are ready to begin the next breathing rate.\n\nThe pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)10) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }
                    
                    dlg.Build();
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }
                if (currentRate == Rate.Rate6)
                {
                    float totalMinutes = 2f;
                    // because in "breaths per minute" mode we are displaying
                    // the pacer at the high Rate6 breaths/minute and not
                    // the low 7 SPB, we need to tack on an additional 30
                    // seconds or 0.5 minutes
                    if (isBreathsPerMinute)
                    {
                        totalMinutes++;
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)10.91);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)10);
                    }

                    totalMinutes = totalMinutes * recordTime;

                    textBoxText = string.Format("Breathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for {0} minutes.\n\nThere are {1} minutes left in this test.", recordTime, totalMinutes);

                    if(isBreathsPerMinute)
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Take a few breaths at your normal, comfortable, speed before pressing OK.  The pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)12) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }else
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Take a few breaths at your normal, comfortable, speed before pressing OK.  The pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)11) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }
                    
                    dlg.Build();
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }
                // Last stage that builds a dialog here. From Rate5 on, the next prompt is built in
                // PassUpdate after the results are scanned.
                if (currentRate == Rate.Rate55)
                {
                    float totalMinutes = 1f;
                    // because in "breaths per minute" mode we are displaying
                    // the pacer at the high Rate5 breaths/minute and not
                    // the low 7 SPB, we need to tack on an additional 30
                    // seconds or 0.5 minutes
                    if (isBreathsPerMinute)
                    {
                        totalMinutes++;
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)12);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)11);
                    }

                    totalMinutes = totalMinutes * recordTime;
                    textBoxText = string.Format("Breathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for {0} minutes.\n\nThere are {1} minutes left in this test.", recordTime, totalMinutes);

                    if(isBreathsPerMinute)
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Take a few breaths at your normal, comfortable, speed before pressing OK.  The pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)13.33) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }else
                    {
                        dlg.Init(mainContentRect, "Breath pacer", "Take a few breaths at your normal, comfortable, speed before pressing OK.  The pacer will now be set at " + ActiveUser.instance.GetBPMStringIfNeeded((float)12) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.", true, DialogWindow.Type.OK);
                    }
                    dlg.Build();
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }
                // In the last three stages the text gives only this stage's length. When their
                // timers end, PassUpdate requests results instead of showing a dialog.
                if (currentRate == Rate.Rate5)
                {
                    if(isBreathsPerMinute)
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)13.33);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)12);
                    }
                    textBoxText = "Breathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.";
                    
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }else if(currentRate == Rate.Rate46)
                {
                    if(isBreathsPerMinute)
                    {
                        // Both modes use 13 for this stage.
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)13);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)13);
                    }
                    textBoxText = "Breathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.";
                    
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }else if (currentRate == Rate.Rate43)
                {
                    if(isBreathsPerMinute)
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)15);
                    }else
                    {
                        currentBreathingTime = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded((float)14);
                    }
                    textBoxText = "Breathe along with the animation or pacer bar set at " + ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " for " + recordTime.ToString() + " minutes.";
                    
                    Debug.Log("Pacer set at " + currentBreathingTime + " Rate: " + currentRate);
                }else if (currentRate == Rate.Count)
                {
                    // After the last stage, or when the user quits, the closing dialog is shown at
                    // once. Its OK opens the results page.
                    dlg.Init(mainContentRect, "Breath pacer", "We have finished determining your optimal breathing speed.  Press 'OK' to see the results.", true, DialogWindow.Type.OK);
                    dlg.Build();
                    dlg.ShowWindow(true);
                }
                
                // Navigation stays locked during the test. Movement between stages happens only
                // through dialog buttons.
                pageNav.nextButton.active = false;
                pageNav.prevButton.active = false;

                mainText = string.Empty;

                // The demo keeps its last pacer time at Count, because no pacer value was set for
                // that state.
                if (currentRate != Rate.Count) // don't set new breathing time to break - causes porblems
                {
                    breathingDemo.Init(currentBreathingTime);
                }

                break;
            case Section.OptimalRateAlreadyFound:

                mainImage = null;
                string startText = string.Format("Would you like to determine your optimal breathing speed again?  Press NO" +
                    " to review your prior optimal breathing speed results.");

                dlg.Init(mainContentRect, "Breath pacer", startText, true, DialogWindow.Type.YesNo);
                dlg.Build();
                dlg.ShowWindow(true);
                pageNav.nextButton.active = false;
                pageNav.prevButton.active = false;
                mainText = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Draws the dialog and, in RateSeries, the pacer demo, then acts on the button pressed this
    /// frame. Any press clears testCompleted, so the demo and the timer checks start again for the
    /// next stage.
    /// </summary>
    public override void PassOnGUIPage()
    {
        DialogWindow.ButtonType buttonType = dlg.GUIWindow();

        if (buttonType != DialogWindow.ButtonType.None)
        {
            testCompleted = false;
        }

        switch (section)
        {
            case Section.RateSeries:

                // The demo is drawn only while a stage is running.
                if (!testCompleted)
                {
                    breathingDemo.Render();
                }

                break;
        }

        // next button handler
        switch (buttonType)
        {
            case DialogWindow.ButtonType.Yes:

                // Yes on the opening question switches to the series, starting at the currentRate
                // set in InitPage.
                if (section == Section.OptimalRateAlreadyFound)
                {
                    section = Section.RateSeries;
                }else if (section == Section.RateSeries)
                {
                    // Yes in the series comes from the "continue with slower breathing" prompt
                    // built in PassUpdate. Clearing isInitRateSeries makes PassUpdate restart the
                    // timer and session for the stage that currentRate now names.
                    isInitRate1Minute = false; isInitRateSeries = false;
                    switch (currentRate)
                    {
                        case Rate.Rate55:
                            currentRate = Rate.Rate5;
                            break;
                        case Rate.Rate5:
                            currentRate = Rate.Rate46;
                            break;
                        case Rate.Rate46:
                            currentRate = Rate.Rate43;
                            break;
                    }
                }
                // currentBreathingTime and the texts change only when SetSection runs from
                // LayoutPage, so changing currentRate does not by itself change the pacer.
                guiNeedsLayout = true;

                break;
            case DialogWindow.ButtonType.No:

                if (section == Section.OptimalRateAlreadyFound)
                {
                    // No on the opening question skips the test. PassUpdate opens the results page
                    // in review mode once ActiveUser reports that the results have arrived.
                    textBoxText = "We are generating your optimal breathing speed results. \n\nPlease wait...";
                    ActiveUser.instance.RequestBreathRateInfo();
                    section = Section.Review;
                }else if (section == Section.RateSeries)    // user wants to bail out of test
                {
                    Debug.Log("test is over voluntarily");
                    // No in the series ends the test early. The closing dialog appears when
                    // SetSection next runs.
                    currentRate = Rate.Count;
                    guiNeedsLayout = true;
                }

                break;
            case DialogWindow.ButtonType.OK:
            case DialogWindow.ButtonType.Third:

                // OK and the third button both advance one stage in enum order. At Count, OK
                // instead opens the results page with isReview false, since these results are new.
                isInitRate1Minute = false; isInitRateSeries = false;
                switch (currentRate)
                {
                    case Rate.Rate8:
                        currentRate = Rate.Rate7;
                        break;
                    case Rate.Rate7:
                        currentRate = Rate.Rate6;
                        break;
                    case Rate.Rate6:
                        currentRate = Rate.Rate55;
                        break;
                    case Rate.Rate55:
                        currentRate = Rate.Rate5;
                        break;
                    case Rate.Rate5:
                        currentRate = Rate.Rate46;
                        break;
                    case Rate.Rate46:
                        currentRate = Rate.Rate43;
                        break;
                    case Rate.Count:
                        PageOptimalBreathRate.isReview = false;
                        mGraphLayout.PageNav.Open(PageNav.Page.OptimalBreathRate, PageNav.InitBy.Next);
                        
                        break;
                }
                guiNeedsLayout = true;

                break;
        }

        // render the LFHFRatio
        GUI.Label(HRRangeRect, HRRange, LFHFRatioStyle);
        // The three clinical labels are drawn every frame. They stay empty strings until
        // PassUpdate fills them, which happens only in the clinical build.
        GUI.Label(LFHighestPeakRect, LFHighestPeak, LFHFRatioStyle);
        if(!usingCoherence)
        {
            GUI.Label(LFHFRatioRect, LFHFRatio, LFHFRatioStyle);
        }
        

        
    }

    /// <summary>
    /// Each frame this fills the clinical measurement labels, starts a pending stage, handles
    /// results that have arrived, and checks whether the running stage's timer has finished. The
    /// first three steps form an else-if chain, so a frame that starts a stage does not also
    /// evaluate results.
    /// </summary>
    public override void PassUpdate()
    {
        // Update LFHR Ratio
        if(isClinical)
        {
            // Labels change only while SVClient is connected. Otherwise they keep their last text.
            bool isConnected = SVClient.instance != null && SVClient.instance.IsConnected();
            if (isConnected)
            {
                // Display spectral info
                System.Collections.Generic.Dictionary<string, Measurement> m = SVClient.instance.GetMeasurements();
                // Only the first key is checked. WDHRR and WDZ42 are read with the Dictionary
                // indexer, which throws KeyNotFoundException if either is missing.
                if (m.ContainsKey("WDHRVLFPABS"))
                {
                    Measurement theMeasurement = m["WDHRVLFPABS"];
                    // Values are formatted with fixed decimals. For example, 0.4567 shows as "LF /
                    // Other: 0.46", and a WDZ42 value of 0.5 shows as "Highest LF Peak Power:
                    // 50.0%".
                    LFHFRatio = string.Format("LF / Other: {0:0.00}", theMeasurement.val);
                    theMeasurement = m["WDHRR"];
                    HRRange = string.Format("HR Max-Min: {0:0.0} bpm", theMeasurement.val);
                    theMeasurement = m["WDZ42"];
                    if(usingCoherence)
                    {
                        LFHighestPeak = string.Format("Raw Coherence Value: {0:0.00}", theMeasurement.val);
                    }else
                    {
                        LFHighestPeak = string.Format("Highest LF Peak Power: {0:0.0}%", theMeasurement.val * 100f);
                    }
                    
                }
            }
        }
        

        // initialize the record timer
        if (section == Section.RateSeries && !isInitRateSeries)
        {
            // The timer length is recordTime minutes in seconds, divided by SVClient.TIME_SCALE.
            // For example, 1.5 minutes gives 90 seconds before scaling.
            timer.Init(recordTime * 60f / SVClient.TIME_SCALE); // record time in minutes * 60 seconds
            timer.Go();

            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                // A new SVClient session is opened for every stage, using the pacer time that
                // currentBreathingTime holds at this moment. The session is stopped when the stage
                // timer ends.
                SVClient.instance.SVSetBreathTime(currentBreathingTime, 0);
                SVClient.instance.SVSetBreathPercent(0);
                SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, "OptimalBreathing");
                Debug.Log("starting session " + currentBreathingTime);
                SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
            }

            isInitRateSeries = true;
        }
        // LFHF ratio information is received in a separate request from the breath rate information
        else if(section == Section.Review && ActiveUser.instance.IsBreathRateInfoReceived())
        {
            // Review mode: once the stored results have arrived, the results page opens in review
            // mode.
            PageOptimalBreathRate.isReview = true;
            mGraphLayout.PageNav.Open(PageNav.Page.OptimalBreathRate, PageNav.InitBy.Next);
        }else if (section == Section.RateSeries && ActiveUser.instance.IsBreathRateInfoReceived() && ActiveUser.instance.breathSessionInfoArray != null && ActiveUser.instance.breathSessionInfoArray.Count > 0)
        {

            // Scans the per-stage results and keeps an entry only if its score (hrrange in the
            // clinical build, hrv otherwise) is at least the best so far, its breath time is no
            // longer than the current stage, and its breath time is at least the one already
            // chosen. Example with current 10: (7.5, score 3) is taken, (8.5, score 5) replaces
            // it, and (10, score 4) is rejected, so the result is 8.5.
            float minruncoh = 0;
            optimalSecondsPerBreath = 0f;
            foreach (ActiveUser.BreathSessionInfo info in ActiveUser.instance.breathSessionInfoArray)
            {

                if (isClinical)
                {
                    // All three tests must pass. A later entry with a higher score but a shorter
                    // breath than the chosen one is skipped, and a tie on score goes to the later
                    // entry.
                    if (info.hrrange >= minruncoh && info.secondsPerBreath <= currentBreathingTime && 
                            info.secondsPerBreath >= optimalSecondsPerBreath)
                    {
                        minruncoh = info.hrrange;
                        optimalSecondsPerBreath = info.secondsPerBreath;
                    }
                }else
                {
                    if (info.hrv >= minruncoh && info.secondsPerBreath <= currentBreathingTime &&
                            info.secondsPerBreath >= optimalSecondsPerBreath)
                    {
                        minruncoh = info.hrv;
                        optimalSecondsPerBreath = info.secondsPerBreath;
                    }
                }
            }

            // The chosen time is sent to SVClient and stored on ActiveUser even when the test goes
            // on. This line uses SVClient.instance without the null check used elsewhere.
            SVClient.instance.SVSetBreathTime(optimalSecondsPerBreath, 1);

            ActiveUser.instance.SetOptimalBreathTime(optimalSecondsPerBreath);

            // The best result so far is at the current stage, which suggests a longer breath could
            // be better still.
            bool isOptimal = Mathf.Approximately(optimalSecondsPerBreath, currentBreathingTime);
            Debug.Log("checking optimal for rate: " + currentRate + " is optimal: " + isOptimal);
            // More stages are offered only outside breaths-per-minute mode, only when the current
            // stage is the best so far, and never after Rate43. In every other case the test ends.
            if (!isBreathsPerMinute && isOptimal && currentRate != Rate.Rate43)
            {
                Debug.Log("is test over? " + currentRate);
                // At Rate5 the user is asked Yes or No. Yes advances to Rate46 in PassOnGUIPage,
                // and No ends the test.
                if (currentRate == Rate.Rate5)
                {
                    dlg.Init(mainContentRect, "Breath pacer", ActiveUser.instance.GetBPMStringIfNeeded(currentBreathingTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + " is your optimal breathing speed so far, but may indicate a longer breath is even more optimal.  Would you like to continue and check even slower breathing?", true, DialogWindow.Type.YesNo);
                }else
                {
                    Debug.Log("test isn't over");
                    // The prompt for later stages names a pacer one second per breath longer than
                    // the current one. Its OK advances currentRate by one stage.
                    float newBPM = ActiveUser.instance.GetBPMRoundedInSPBIfNeeded(currentBreathingTime + 1);
                    dlg.Init(mainContentRect, "Breath pacer", "Take a few breaths at your normal, comfortable, speed before pressing OK.  We will now breathe at " + ActiveUser.instance.GetBPMStringIfNeeded(newBPM) + " " + ActiveUser.instance.GetSecondsPerBreathLabel() + ".", true, DialogWindow.Type.OK);
                }
                dlg.Build();

                dlg.ShowWindow(true);
            }else
            {
                Debug.Log("test is over");
                // Moving to Count, followed by a layout pass, makes SetSection show the closing
                // dialog.
                currentRate = Rate.Count;
                guiNeedsLayout = true;
            }

        }

        // The stage timer is checked only after a stage has been started and until it completes.
        // Meanwhile the remaining seconds are sent to the graph layout for display.
        if (isInitRate1Minute || isInitRateSeries)
        {
            if (!testCompleted)
            {
                GraphLayoutImpl.instance.SetSessionTimeRemain(timer.GetSecondsRemain());
                if (timer.IsFinished())
                {
                    Debug.Log("timer finished");
                    testCompleted = true;

                    bool showWindow = true;
                    if (section == Section.RateSeries)
                    {
                        if (SVClient.instance != null && SVClient.instance.IsConnected())
                        {
                            Debug.Log("stopping session");
                            SVClient.instance.SVSessionStop();
                        }

                        // The last three stages end by requesting results. The outcome is handled
                        // in the result branch above, and no dialog is shown here.
                        if (currentRate == Rate.Rate5 || currentRate == Rate.Rate46 || currentRate == Rate.Rate43)
                        {
                            showWindow = false;
                            Debug.Log("Requesting the breath series info...");
                            textBoxText = "We are determining your optimal breathing speed. \n\n Please wait...";
                            ActiveUser.instance.RequestBreathRateInfo();
                        }
                    }
                    if (showWindow)
                    {
                        dlg.ShowWindow(true);
                    }
                }
            }
        }

        // Restarts the spectral graph whenever it has stopped running.
        if (isClinical && !FFTGraph.IsRunning)
        {
            FFTGraph.Run();
        }
    }

    /// <summary>
    /// In RateSeries this requests a layout pass and returns true. Every other section returns
    /// false.
    /// </summary>
    public override bool NavNext()
    {
        switch (section)
        {
            case Section.RateSeries:

                guiNeedsLayout = true;

                return true;
        }

        return false;
    }

    public override bool NavPrev()
    {
        return false;
    }

    /// <summary>
    /// Destroys the spectral graph component and the object in go, stops any open session, clears
    /// the time-remaining display, and turns off the measurement stream that InitPage turned on.
    /// </summary>
    public override void CleanupPage()
    {
        base.CleanupPage();
        UnityEngine.Object.Destroy(FFTGraph);
        UnityEngine.Object.Destroy(go);

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSessionStop();
        }

        GraphLayoutImpl.instance.SetSessionTimeRemain(0);

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.RequestMeasurementData(false);
        }
    }

    /// <summary>
    /// Setting Enabled passes the value to the clinical graph's GUI, and pauses or resumes the
    /// stage timer only when the value actually changes.
    /// </summary>
    public override bool Enabled
    {
        set
        {
            bool prev = base.Enabled;
            base.Enabled = value;
            if(isClinical)
            {
                FFTGraph.GUIEnabled = value;
            }
            

            if (base.Enabled != prev)
            {
                if (isInitRate1Minute || isInitRateSeries)
                {
                    // The timer is paused or resumed only while a stage is in progress. It is left
                    // alone once the stage has finished or timed out.
                    if (!testCompleted && !timer.IsFinished())
                    {
                        if (!base.Enabled)
                        {
                            timer.Pause();
                        }else
                        {
                            timer.Resume();
                        }
                    }
                }
            }
        }
        get
        {
            return base.Enabled;
        }
    }
}
