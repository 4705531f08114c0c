/*
 * Lets the user choose seconds per breath with a slider bounded by the active user's minimum and
 * maximum, showing the value above it and a breathing animation below. The breath time, its text
 * and two refresh flags are static, so SetSecondsPerBreath can be called from outside. Its effect
 * is picked up on the next PassOnGUIPage, which recomputes the label rect and restarts the
 * animation. Slider moves are rounded, stored on the user, and sent to the server when connected.
 * The buttons return to the main menu or open the coach's pacer page.
 */
using UnityEngine;

/// <summary>
/// MainMenu page for changing the optimal breath pace
/// </summary>
public class MMPageSetPacer : MMPageBase 
{
    public enum PacerButtonEnum 
    {
        Back,
        OptimizeBreathPacer,
        Count
	}

	/// <summary>
	/// Shared animation instance, fetched when the class is first used; InitPage turns off its
	/// background rendering.
	/// </summary>
	private static BreathingDemo breathingDemo = BreathingDemo.Instance();


    private HorizontalTaggedButtonStrip<PacerButtonEnum> pacerButtons;


	private float sliderWidth = 300f;
	private float sliderHeight = 25f;
	private Rect sliderRect = new Rect(0f, 0f, 0f, 0f);
	private float sliderMin = 7.5f;
	private float sliderMax = 15f;

	/// <summary>
	/// Static, so the value is shared across page instances and with SetSecondsPerBreath.
	/// </summary>
	private static float breathTime = 7.5f;

	private static string breathTimeText = "7.5";
	private Rect sliderLabelRect = new Rect(0f, 0f, 0f, 0f);
	private GUIStyle sliderLabelStyle = new GUIStyle();

	private string sliderLabelUnits = ActiveUser.instance.GetSecondsPerBreathLabel();
	private Rect sliderLabelUnitsRect = new Rect(0f, 0f, 0f, 0f);
	private GUIStyle sliderLabelUnitsStyle = new GUIStyle();

    private static bool refreshSliderLabel = false;
    private static bool refreshBreathingSpeed = false;

	/// <summary>
	/// Updates the shared time and its display text, then raises both flags; nothing is recomputed
	/// here, the next GUI pass does it.
	/// </summary>
	public static void SetSecondsPerBreath(float secondsPerBreath)
	{
		Debug.Log ("MMPageSetPacer.SetSecondsPerBreath(" + secondsPerBreath + ")");

		breathTime = secondsPerBreath;
		breathTimeText = ActiveUser.instance.GetBPMStringIfNeeded(breathTime);

        refreshSliderLabel = true;
        refreshBreathingSpeed = true;
	}

	/// <summary>
	/// Init the page
	/// </summary>
    public override void InitPage(MainMenuNav.MMPage page) 
	{
        // The slider range comes from the user and replaces the 7.5 to 15 field defaults.
        sliderMin = ActiveUser.instance.MinSecondsPerBreath;
        sliderMax = ActiveUser.instance.MaxSecondsPerBreath;

        pacerButtons = new HorizontalTaggedButtonStrip<PacerButtonEnum>();

        Texture icon = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretLeft");
        Texture iconHover = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretLeftOver");
        PushButton b = pacerButtons.AddButton("back", PacerButtonEnum.Back);
        b.Icon = icon;
        b.IconHover = iconHover;

        pacerButtons.AddButton("optimize breath pacer", PacerButtonEnum.OptimizeBreathPacer);

        sliderLabelStyle.font = (Font)Resources.Load("Fonts/DIN 24");
        sliderLabelUnitsStyle.font = (Font)Resources.Load("Fonts/DIN 12");
        
        breathingDemo.SetBackgroundRender(false);
        // Loads the user's current time, which also schedules the label and animation refresh.
        SetSecondsPerBreath(ActiveUser.instance.GetSecondsPerBreath());		
	}

	public override void LayoutPage()
    {
        string annotation = "Set the pacer to the breathing speed you would like to breathe at, then press \"back\" to return to the main menu.";
		MainMenuLayout.instance.SetLeftBarLabel(annotation);

		// The 300 x 25 slider is centred horizontally, a quarter of the way down the free height.
		// The units label sits 10 px above it, and the animation fills everything below it.
		float sliderX = mainBackgroundRect.x + (mainBackgroundRect.width - sliderWidth)/2f;
		float sliderY = mainBackgroundRect.y + ((mainBackgroundRect.height - sliderHeight) * 0.25f);

		sliderRect = new Rect(sliderX, sliderY, sliderWidth, sliderHeight);

		Vector2 sliderLabelUnitsSize = sliderLabelUnitsStyle.CalcSize(new GUIContent(sliderLabelUnits));
		float sliderLabelUnitsX = mainBackgroundRect.x + ((mainBackgroundRect.width - sliderLabelUnitsSize.x)/2f);
		float sliderLabelUnitsY = sliderRect.y - sliderLabelUnitsSize.y - 10f;

		sliderLabelUnitsRect = new Rect(sliderLabelUnitsX, sliderLabelUnitsY, sliderLabelUnitsSize.x, sliderLabelUnitsSize.y);

		float breathingDemoRectY = sliderRect.y + sliderRect.height;
		Rect breathingDemoRect = new Rect(mainBackgroundRect.x, breathingDemoRectY, mainBackgroundRect.width, (mainBackgroundRect.y + mainBackgroundRect.height) - breathingDemoRectY);
		breathingDemo.SizeInRect(breathingDemoRect, 1.0f, 1.0f);

        // The button strip starts at the bottom of the animation's own rect and runs to the bottom
        // of the background.
        Rect buttonStripRect = breathingDemo.AnimRect;
        buttonStripRect.y = buttonStripRect.y + (buttonStripRect.height);
        buttonStripRect.height = (mainBackgroundRect.y + mainBackgroundRect.height) - buttonStripRect.y;
 
        pacerButtons.Frame = buttonStripRect;
        
		// The value label's position depends on the sliderLabelUnitsRect just computed, so it is
		// rebuilt on the next GUI pass.
		refreshSliderLabel = true;
	}

    /// <summary>
    /// Draws the set pacer speed page and applies a new pacer speed when the slider is moved.
    /// </summary>
    public override void PassOnGUIPage()
    {
        SVGUIElement.State state;

        // click back or advanced options
        state = pacerButtons.OnGUI();
        if (state == SVGUIElement.State.Active && pacerButtons.LastClickedButton != null) {
            this.PacerButtonClicked(pacerButtons.LastClickedButtonTag);
        }

        // The slider is always given breathTime, so a drag that rounds back to the current value
        // leaves the handle where it was; only a rounded change is sent.
        float newSliderVal = GUI.HorizontalSlider(sliderRect, breathTime, sliderMin, sliderMax);
		if (newSliderVal != breathTime) {
			Debug.Log("newSliderVal: " + newSliderVal + ", breathTime: " + breathTime);

			float roundedValue = Calc.RoundTenthsToHalf(newSliderVal);

			if (roundedValue != breathTime)
				this.SendSecondsPerBreath(roundedValue);
		}

		// The value label is measured for the current text, centred, and placed directly above the
		// units label.
		if (refreshSliderLabel) {
			Vector2 sliderLabelSize = sliderLabelStyle.CalcSize(new GUIContent(breathTimeText));
			float sliderLabelX = mainBackgroundRect.x + ((mainBackgroundRect.width - sliderLabelSize.x)/2f);
			float sliderLabelY = sliderLabelUnitsRect.y - sliderLabelSize.y;
		
			sliderLabelRect = new Rect(sliderLabelX, sliderLabelY, sliderLabelSize.x, sliderLabelSize.y);

			refreshSliderLabel = false;
		}

        GUI.Label(sliderLabelUnitsRect, sliderLabelUnits, sliderLabelUnitsStyle);
        GUI.Label(sliderLabelRect, breathTimeText, sliderLabelStyle);
        
        // Restarts the animation at the new pace once per change, not every frame.
        if (refreshBreathingSpeed) {
            breathingDemo.Init(breathTime);
            refreshBreathingSpeed = false;
        }
		
        breathingDemo.Render();
    }

    /// <summary>
    /// Applies the value locally first, saves it as the user's optimal breath time, then sends it
    /// to the server only when the client exists and is connected.
    /// </summary>
    public void SendSecondsPerBreath(float secondsPerBreath)
    {
    		Debug.Log("SendSecondsPerBreath: " + secondsPerBreath);

			SetSecondsPerBreath(secondsPerBreath);
    		ActiveUser.instance.SetOptimalBreathTime(secondsPerBreath);

    		if (SVClient.instance != null && SVClient.instance.IsConnected())
				SVClient.instance.SVSetBreathTime(breathTime, 1);
    }

    private void PacerButtonClicked(PacerButtonEnum button)
    {
    		switch (button) {
			case PacerButtonEnum.Back:
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
					break;

			// Opens the coach section at its pacer page and marks that the user came from the main
			// menu.
			case PacerButtonEnum.OptimizeBreathPacer:
					ActiveUser.instance.SetCoachPage((int)PageNav.Page.Pacer);
					ActiveUser.instance.SetDirectedFromMMenu(true);
					Nav.instance.OpenSection(Nav.Section.Coach);
					break;
    		}
    }
}
