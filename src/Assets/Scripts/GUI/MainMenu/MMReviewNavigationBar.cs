/*
 * Navigation bar with save and back buttons, preceded by five invisible placeholder buttons; a
 * clicked index minus five gives the ButtonEnum, so index 6 is Back. The save button shows only
 * while screen capture is supported, and a click saves a screenshot.
 */
using UnityEngine;


/// <summary>
/// The navigation bar embedded in the new MainMenu
/// </summary>
public class MMReviewNavigationBar : MMHorizontalNavBar
{
    /* definitions */
	public enum ButtonEnum
    {
		SaveScreenshot,
		Back,

        /// <summary>
        /// This is the enumerator count for how many buttons there are
        /// </summary>
        Count
	}
    protected const int dummyButtonCount = 5;   // invisible placeholder buttons in front of the real ones

    /* fields */
    protected ButtonEnum lastClickedButton = ButtonEnum.Count;

    /* constructor */
    public MMReviewNavigationBar() 
        : base(GetButtonTitles()) 
	{
		// Placeholders are hidden, real buttons use font size 20, and the first real button gets
		// the save icon.
		for (int i = 0; i < buttons.Count; ++i) {
			if (i < dummyButtonCount) {
                buttons[i].Visible = false;
			} else {
				buttons[i].FontSize = 20;
			}
		}
        
        PushButton b = buttons[dummyButtonCount];
        b.Icon = (Texture)ResourceLoader.Instance.Get("gui/save_screenshot");
        b.IconHover = b.Icon;
	}

    /* methods */

    protected static readonly string[] buttonTitles = new string[] 
										{ 
            "save",
            "back"
	};

	protected static string[] GetButtonTitles()
	{
		// Five "dummy" titles come before the real ones, so indices line up with the base-class
		// buttons.
		string[] titles = new string[buttonTitles.Length + dummyButtonCount];
		
		for (int i = 0; i < titles.Length; ++i) {
			if (i < dummyButtonCount) {
				titles[i] = "dummy";
			} else {
                titles[i] = buttonTitles[i - dummyButtonCount];
			}
		}

		return titles;
	}

    public ButtonEnum LastClickedButton { get { return lastClickedButton; } }

    protected override void OnButtonClicked(int buttonIndex)
	{
        // Read through LastClickedButton, which stays Count until a click; Back only records the
        // click for the page to act on.
        lastClickedButton = (ButtonEnum)(buttonIndex - dummyButtonCount);

		switch(lastClickedButton) {
            case ButtonEnum.SaveScreenshot:
				if (ScreenCapture.IsSupported)
					ScreenCapture.Instance.Save();
				break;
				
			case ButtonEnum.Back:
				break;
		}
		
	}

	protected override void PassOnGUI() 
	{

		PushButton b = buttons[dummyButtonCount];
		// Save-button visibility follows ScreenCapture.IsSupported, and a change requests a new
		// layout.
		if (b.Visible != ScreenCapture.IsSupported) {
			b.Visible = ScreenCapture.IsSupported;
			needsLayout = true;
		}
		
		base.PassOnGUI();
	}
}
