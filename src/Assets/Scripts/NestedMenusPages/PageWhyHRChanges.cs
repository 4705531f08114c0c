/*
 * Information page on how breathing changes heart rate. It shows only the heart rate line, so the
 * reader can try the exhale exercise the text describes.
 */
using UnityEngine;

public class PageWhyHRChanges : PageBase 
{
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		mainImage				= (Texture)ResourceLoader.Instance.Get("images/iStock_000002311855Medium");
		graphLayout.ShowAllElements(false);
		// Must follow ShowAllElements(false), which would otherwise hide the line again.
		graphLayout.ShowElement(GraphLayoutBase.Graph.HRLine, true);
	}

	public override void LayoutPage ()
	{			
		textBoxTextStyle.font	= (Font)Resources.Load("Fonts/DIN 22");		
		titleText				= "Breathing affects heart rate changes";
		// The text refers to the line on screen, so it relies on HRLine being made visible in
		// InitPage.
		textBoxText				= "Your heart rate changes from exercise, stress and even breathing.\n\nTry taking a breath in, then see if you can make the line lower a bit by exhaling slowly.\n\nYour heart rate line will naturally start to rise back up again in a few seconds, which is a good time to breathe in.\n\nYour heart only beats about once per second so there will be around a one second delay from when your breathing changes to when the line responds.";
		mainText				= string.Empty;
	}	
	
	public override void PassOnGUIPage()
	{
	}
}
