/*
 * Runs a fixed, step-by-step walkthrough that introduces each element of the biofeedback graph.
 * Init wires up the audio components and the Next/Prev buttons, and it must run before Open, which
 * uses them along with graphLayout. Open cleans up the previous page and builds a coach page for
 * the requested step. It then shows only that step's graph elements, records the neighbouring
 * steps and reapplies the cached layout. The host calls PassUpdate and PassOnGUI every frame, and
 * PassOnGUI opens a neighbouring step when a button is pressed and the page does not handle the
 * press itself.
 */
using UnityEngine;

public class EaseSequenceNav : MonoBehaviour
{
    public enum Page
    {
        Unknown,
        HR,
        HRGraph,        
        HRGraphAndHRV,        
        BreathGraph,
        WholeBar,
        EndSequence,        
        SpoonBending,
        Count
    }

    private PageBase currentPageObject;
    private Page currentPage;
    /// <summary>
    /// Unknown means there is no step in that direction, so no button is drawn for it; Open resets
    /// both fields, so each case must set its own neighbours.
    /// </summary>
    private Page nextPage = Page.Unknown;
    private Page prevPage = Page.Unknown;

    private float textMargin;

    private GraphLayoutImpl graphLayout;

    public PulseAudio pulseAudio;
    /// <summary>
    /// Static, so one player is shared by every instance; StopAudioPlayer checks for null because
    /// OnDisable can run before Init has assigned it.
    /// </summary>
    public static AudioPlayer audioPlayer;

	public RollButton nextButton;
	public RollButton prevButton;
    public Rect nextButtonRect = new Rect(0, 0, 0, 0);
    public Rect prevButtonRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Button width as a fraction of the content width, and width divided by height: a
    /// 1000-pixel-wide content area gives 165 by 55 pixel buttons.
    /// </summary>
    private float buttonPercentWidth = 0.165f;
    private float buttonRatio = 3.0f;
    private Rect textBoxRect = new Rect(0, 0, 0, 0);
    private Rect mainContentRect = new Rect(0, 0, 0, 0);
    private Rect titleRect = new Rect(0, 0, 0, 0);

    private bool shouldAwardBonus;
    private string stageToCompleteToGetPoints = string.Empty;
    /// <summary>
    /// Copied into each new page's Enabled flag in Open.
    /// </summary>
    private bool behaviourEnabled = true;

    private Page firstPage = Page.HR;
    private Page lastPage = Page.EndSequence;

	void Start() {
	}

	private void PlayPulseAudio(bool play)
	{
		if (pulseAudio != null)
		{
			// The component exposes a paused flag, so the request to play is inverted.
			pulseAudio.paused = !play;
		}
	}

	private void StopAudioPlayer() {
		if (audioPlayer != null)
			audioPlayer.Stop(true);
	}

    public void Init(GraphLayoutEase _graphLayout)
    {
        graphLayout = _graphLayout;
				
		PageSpoonBendingBase.StaticActivateSpoon(false);

        pulseAudio = (PulseAudio) gameObject.GetComponent("PulseAudio");
		pulseAudio.paused = true;

		nextButton = new RollButton(RollButton.Type.Default, "Next");
		prevButton = new RollButton(RollButton.Type.Default, "Prev");
				
		audioPlayer = (AudioPlayer) gameObject.GetComponent("AudioPlayer");
		audioPlayer.Init();
		Debug.Log("Init Audio Player");
    }

    public void FirstPage() {
		Open(firstPage);
    }

    public void Open(Page page)
    {				
        Debug.Log("Open " + page.ToString());
        // Runs before any state changes, so the outgoing page stops its audio and cleans up while
        // currentPageObject still refers to it.
        CleanupCurrentPage();

        // The status is sent only when a client instance exists and reports a connection.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
            SVClient.instance.SVSendCoachStatus(page.ToString());

        currentPage = page;
        nextPage = Page.Unknown;
        prevPage = Page.Unknown;
        // Buttons are reset on every open because the WholeBar step renames Next, and the new
        // label would otherwise carry over to other steps.
        nextButton.active = true;
        nextButton.text = "Next";
        prevButton.active = true;
		PlayPulseAudio(false);
		StopAudioPlayer();

        PageCoachEase layoutCoach;
        Texture ease_bg_image = (Texture)ResourceLoader.Instance.Get("gui/EaseCoachBG");

        switch (currentPage)  // Match against the current enum value
        {
            case Page.Unknown:
                break;
            case Page.HR:
                layoutCoach = new PageCoachEase();
                layoutCoach.MainTexture = ease_bg_image;
                layoutCoach.SetTextBoxText(
                    "This heart rate number shows how many times your heart beats in a minute." +
                    "\n\nPress the Next button on the right side of each page to continue.");
                currentPageObject = layoutCoach;
                // Every element is hidden first, so each step shows exactly the elements it lists
                // after this call.
                graphLayout.ShowAllElements(false);
                graphLayout.ShowElement(GraphLayoutBase.Graph.HRNumber, true );
                nextPage = Page.HRGraph;
                break;

            case Page.HRGraph:
                layoutCoach = new PageCoachEase();
                layoutCoach.MainTexture = ease_bg_image;
                layoutCoach.SetTextBoxText(
                    "This heart rate variability graph represents the changes in your heart rate as you breathe in and out, and self-regulate.");
                currentPageObject = layoutCoach;
                graphLayout.ShowAllElements(false);
                graphLayout.ShowElement(GraphLayoutBase.Graph.HRLine, true);
                nextPage = Page.HRGraphAndHRV;
                prevPage = Page.HR;
                break;

            case Page.HRGraphAndHRV:
                layoutCoach = new PageCoachEase();
                layoutCoach.MainTexture = ease_bg_image;
                layoutCoach.SetTextBoxText(
                    "This slider shows how coherent your heart rate changes are.");
                currentPageObject = layoutCoach;
                graphLayout.ShowAllElements(false);
                graphLayout.ShowElement(GraphLayoutBase.Graph.HRLine, true);
                graphLayout.ShowElement(GraphLayoutBase.Graph.HRV, true);
                prevPage = Page.HRGraph;
                nextPage = Page.BreathGraph;
                break;

            case Page.BreathGraph:
                layoutCoach = new PageCoachEase();
                layoutCoach.MainTexture = ease_bg_image;
                layoutCoach.SetTextBoxText(
                    "This pacer can help you achieve and maintain coherence in your heart rate variability. Try to breathe in when the line goes up, and exhale when it goes down.");
                currentPageObject = layoutCoach;
                graphLayout.ShowAllElements(false);
                graphLayout.ShowElement(GraphLayoutBase.Graph.PacerLine, true);
                graphLayout.ShowElement(GraphLayoutBase.Graph.PacerNumber, true);
                graphLayout.ShowElement(GraphLayoutBase.Graph.HRV, true);
                prevPage = Page.HRGraphAndHRV;
                nextPage = Page.WholeBar;
                break;

            case Page.WholeBar:
                layoutCoach = new PageCoachEase();
                layoutCoach.MainTexture = ease_bg_image;
                layoutCoach.SetTextBoxText(
                    "Now you know what each element means, and you'll see them as you play the games and practice building coherence.");
                currentPageObject = layoutCoach;
                graphLayout.ShowAllElements(true);
                prevPage = Page.BreathGraph;
                nextPage = Page.EndSequence;
                // LayoutAll widens the Next button only for "Main Menu", so this label keeps the
                // standard width.
                nextButton.text = "Next video";
                break;
            
            case Page.EndSequence:
                // The last step builds no page of its own; it sets the coach page to the second
                // playlist video and switches the app to the Coach section.
                ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
				ActiveUser.instance.SetCoachPage((int)CoachVideoPlaylist.Item.Video2);
				Nav.instance.OpenSection(Nav.Section.Coach);
                break;

            case Page.SpoonBending:
                currentPageObject = new PageSpoonBendingEase();
                graphLayout.ShowAllElements(true);
                break;
                
        }

        // Each page is initialised afresh with the shared graph layout, its scroll is reset and it
        // is given the sequence's current enabled state.
        currentPageObject.InitPage(graphLayout, PageNav.InitBy.Unknown);
        currentPageObject.ResetScroll();
        currentPageObject.Enabled = behaviourEnabled;

        if (currentPageObject.playAudio)
        {
            // Count is used here as a marker for "no playlist item", and in that case the page's
            // single audio file is played instead of the coach playlist.
            if (currentPageObject.AudioPlaylistItem == CoachAudioPlaylist.Item.Count) {
                audioPlayer.PlayFile(currentPageObject.audioFile);
            }
            else {
                CoachAudioPlaylist.Instance.Select(currentPageObject.AudioPlaylistItem);
                audioPlayer.PlayList(CoachAudioPlaylist.Instance);
            }
        }

        // Reapplies the rects cached by the last LayoutAll call, so the new page and the
        // relabelled buttons are placed at once rather than waiting for the next resize.
        LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);
    }

    public void PassUpdate()
    {
        if (currentPageObject != null)
            currentPageObject.PassUpdate();
    }

    public void PassOnGUI()
    {
        if (currentPageObject != null)
        {
            currentPageObject.PassOnGUI();

            if (currentPageObject.playAudio)
                audioPlayer.PassOnGUI();
        }
        
        // A button is drawn only when a neighbour exists. The page gets the first chance to use
        // the press, and the sequence moves on only when NavNext returns false.
        if (nextPage != Page.Unknown && nextButton.active && nextButton.GUIButton())
        {
            if (!currentPageObject.NavNext())
            {
                Open(nextPage);
            }            
        } 
        // Mirrors the Next logic for moving backwards, using NavPrev and prevPage.
        if (prevPage != Page.Unknown && prevButton.active && prevButton.GUIButton())
        {
            if (!currentPageObject.NavPrev())
            {
                Open(prevPage);
            }            
        }
    }
	
    void CleanupCurrentPage() {

		StopAudioPlayer();

		if (currentPageObject != null)
			currentPageObject.CleanupPage();

    }

    public void LayoutAll(Rect _textBoxRect, Rect _mainContentRect, Rect _titleRect, float _textMargin)
    {
        textBoxRect = _textBoxRect;
        mainContentRect = _mainContentRect;
        textMargin = _textMargin;
        titleRect = _titleRect;

        // Buttons
        Rect contentRectGUI = Calc.RectToGUI(mainContentRect);
        // Sizes are derived from the content rect in GUI coordinates, so the buttons scale with
        // the layout.
        float buttonWidth = buttonPercentWidth * contentRectGUI.width;
        float buttonHeight = buttonWidth / buttonRatio;
        float nextButtonMultiplier = 1.0f;
        // "Main Menu" gets a 1.4 times wider button: 165 becomes 231 pixels, and the x offset is
        // subtracted so the button grows leftward while its right edge stays aligned.
        if (nextButton.text == "Main Menu")
            nextButtonMultiplier = 1.4f;
        nextButton.rect = new Rect(
            contentRectGUI.x + contentRectGUI.width - buttonWidth * nextButtonMultiplier,
            contentRectGUI.y + contentRectGUI.height - buttonHeight,
            buttonWidth * nextButtonMultiplier,
            buttonHeight);
        nextButton.Build();

        // Prev sits at the bottom-left corner of the content area with the standard size, and its
        // caret points left.
        prevButton.rect = new Rect(
            contentRectGUI.x,
            contentRectGUI.y + contentRectGUI.height - buttonHeight,
            buttonWidth,
            buttonHeight);
        prevButton.Build();
        prevButton.ShowCaretLeft();

        // The page is laid out with the same rects that Open reuses later for pages created after
        // this call.
        if (currentPageObject != null)
            currentPageObject.LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);
    }
	
    void OnDisable()
    {
        // Disabling the component stops the shared audio player and lets the current page clean
        // up.
        CleanupCurrentPage();
    }

}
