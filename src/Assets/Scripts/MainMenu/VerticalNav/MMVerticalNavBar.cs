/*
 * Draws a main-menu side panel with Unity's immediate-mode GUI: a logo at the top, a caption and
 * body text below it, and a column of buttons stacked up from the bottom. Layout works out and
 * caches every rect from the current bounds, and PassOnGUI only draws from those cached rects, so
 * Layout must run before drawing. Clicks on active buttons are passed to OnButtonClicked by their
 * list index, and subclasses override it to react.
 */
using UnityEngine;
using System.Collections.Generic;

public class MMVerticalNavBar : MMTextGUIElement
{
    // The Bounds and Rect any class that extends this class are
    // decendents of the MMVerticalNavBar bounds and rect.
	
	protected const float buttonHeightPercent = 0.081f;
	
	/// <summary>
	/// Starting point sizes; the constructor adds them to the font resource names, for example
	/// "Fonts/DIN 13".
	/// </summary>
	protected const int originalFontSize = 13;
	protected const int originalCaptionFontSize = 15;
	
	protected Texture background;
		
	// Data model
	protected Texture logo;
	protected Texture buttonBackground;
	protected List<RollButton> buttons = new List<RollButton>();
	
	protected GUIStyle textStyle = new GUIStyle();
	protected GUIStyle captionStyle = new GUIStyle();
	
	protected Font originalFont;
	protected Font originalCaptionFont;
	
	// Rect cache
	protected Rect textRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect logoRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect buttonBackgroundRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect captionRect = new Rect(0f, 0f, 0f, 0f);
	
	protected int fontSize = originalFontSize;
	protected int captionFontSize = originalCaptionFontSize;
		
	public MMVerticalNavBar(string[] buttonTitles)
	{
		// Buttons are kept in title order, so a button's list index matches its title's index and
		// is the index OnButtonClicked receives.
		for (int i=0; i<buttonTitles.Length; ++i)  {
			buttons.Add(new RollButton(RollButton.Type.MMLeft, buttonTitles[i]));
		}
		
		logo = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMSVLogo2");
		buttonBackground = (Texture)ResourceLoader.Instance.Get("gui/white");
		
		// Initialize the text style
		textStyle.font = (Font)Resources.Load("Fonts/DIN" + " " + fontSize);
		originalFont = textStyle.font;
		textStyle.normal.textColor = new Color(1, 1, 1, 1);
		textStyle.wordWrap = true;
		
		captionStyle.font = (Font)Resources.Load("Fonts/DIN" + " " + captionFontSize);
		originalCaptionFont = captionStyle.font;
		captionStyle.normal.textColor = new Color(1, 1, 1, 1);
		captionStyle.wordWrap = true;
 	}	
    
    /// <summary>
    /// Takes whatever size it is offered.
    /// </summary>
    public override Vector2 GetSizeThatFits(Vector2 size)
    {
        return size;
    }
	
	protected virtual void LayoutLogo()
	{
		if (logo!=null) {
			// We want the logo to take 80% of the width, but no more than 40% of the height
			float aspectRatio = ((float)logo.width/(float)logo.height);
			logoRect = Calc.SizeRectInRect(	bounds, 0.8f, 0.4f, Calc.Align.TopCenter, 
												new Vector2(0f, 10f), aspectRatio, true);
		}
		else {
			// A zero rect makes the text area below start measuring from y = 0.
			logoRect = new Rect(0f, 0f, 0f, 0f);
		}
	}
	
    protected override void Layout()
    {
		// Nav buttons
		int height = WindowLayout.GetStandardHeight();	
		// Each button is this share of the standard window height; with a height of 768 that is
		// about 62.2 pixels.
		float yPos = buttonHeightPercent * height;
		float yMax = bounds.height;
		for (int i=0; i<buttons.Count; ++i) {
			if (buttons[i].active) {
				// Active buttons stack upward from bounds.height; with a height of 600 and three
				// buttons, their tops fall at about 537.8, 475.6 and 413.4. Inactive buttons take
				// no space.
				buttons[i].rect = new Rect(bounds.x, yMax-yPos, bounds.width, yPos);
				buttons[i].Build();
				yMax -= yPos;
			}
		}
		
		// We havne't determined the "message area" yet so we 
		// need to calc back a bit here
		buttonBackgroundRect = bounds;
		buttonBackgroundRect.height -= yMax - buttonBackgroundRect.y - buttonBackgroundRect.height;
		// The button background begins at the top of the highest button.
		buttonBackgroundRect.y = yMax;
		
		LayoutLogo();
		
        
        // Leaves a gap one logo-height tall under the logo.
        float minY = logoRect.y + logoRect.height + logoRect.height;
			
		// Calc the text area
		float maxY = buttonBackgroundRect.y - minY;

		
		textRect = new Rect(logoRect.x, minY, bounds.width-logoRect.x-40f, maxY);
		textStyle.font = originalFont;
		if (text == string.Empty) {
			// A zero height makes PassOnGUI skip the label.
			textRect.height = 0f;
		}
		else {
			textRect.height = Calc.CalcSize(textStyle, text, new Vector2(textRect.width, textRect.height), originalFontSize, out fontSize).y;
		}
		
		if (textRect.height > 0f) {
			// Takes the text height off the space that remains for the caption.
			maxY -= textRect.height + textStyle.lineHeight; // Extra lineheight to provide a bit of padding at the bottom
		}
		
		captionRect = textRect;
		captionRect.height = maxY;
		captionStyle.font = originalCaptionFont;
		// The caption is dropped when it is empty or when the text has used all the space.
		if (caption == string.Empty || captionRect.height <= 0f) {
			captionRect.height = 0f;
		}
		else {
			captionRect.height = Calc.CalcSize(captionStyle, caption, new Vector2(captionRect.width, captionRect.height), originalCaptionFontSize, out captionFontSize).y;
		}
		
		if (captionRect.height > 0f) {
			// The caption sits above the text, so the text moves down by the caption height plus
			// one line.
			textRect.y += captionRect.height + textStyle.lineHeight;
		}
    }   
	
	protected void DrawButtons()
	{		
		GUI.DrawTexture(buttonBackgroundRect, buttonBackground);
		for (int i=0; i<buttons.Count; ++i) {
			// GUIButton returns true on the frame the button is clicked.
			if (buttons[i].active && buttons[i].GUIButton()) {
				OnButtonClicked(i);
			}
		}
	}
	
	protected void DrawInformationPanel()
	{
		if (background!=null) {
			GUI.DrawTexture(bounds, background);
		}
		
		if (logo!=null) {
			GUI.DrawTexture(logoRect, logo);
		}
	}
    
    protected override void PassOnGUI()
    {		
		bool enableStatus = GUI.enabled;
		// Forces the panel and labels to draw enabled, then restores the outer state so the
		// buttons follow it.
		GUI.enabled = true;
		DrawInformationPanel();
		
		if (textRect.height>0f) {
			GUI.Label(textRect, text, textStyle);
		}
		
		if (captionRect.height > 0f) {
			GUI.Label(captionRect, caption, captionStyle);
		}
		
		GUI.enabled = enableStatus;
		
		if (this.enabled) {
			DrawButtons();
		}
    }
	
	/// <summary>
	/// Does nothing by default; subclasses override it.
	/// </summary>
	protected virtual void OnButtonClicked(int buttonIndex)
	{
	}
        
    
}
