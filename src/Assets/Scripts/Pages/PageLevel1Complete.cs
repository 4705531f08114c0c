/*
 * Completion page for the first coach section. InitPage hides every graph element, and LayoutPage
 * sets the font, the title and a congratulation text that inserts the product name three times
 * from ProjectSettings, then empties the main text.
 */
using UnityEngine;

public class PageLevel1Complete : PageBase
{	
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// Called with false, so this page switches off all of the graph layout's elements.
		graphLayout.ShowAllElements(false);
	}
	public override void LayoutPage()
	{
        textBoxTextStyle.font = Resources.Load("Fonts/DIN 22") as Font;
		titleText = "You have completed the first Coach section on stress";
		// The 100 points appear only in this text; nothing in this class changes a score.
		textBoxText = "Great job!\n\nYou have learned what stress is and how it naturally affects the mind and body.\n\nYou've also explored the common causes of stress and thought about your natural reactions.\n\nJust learning about the causes of stress in your life can help you avoid or adapt to them. For this reason you have been awarded 100 stress control points.\n\nAs you continue to train with " + ProjectSettings.Instance.ProductName + " you will receive points for training while in a relaxed state. As you accumulate points your stress control level will increase, both in the " + ProjectSettings.Instance.ProductName + " scoring system and in your daily life when not using " + ProjectSettings.Instance.ProductName + ".";
		mainText = string.Empty;
	}
	public override void PassOnGUIPage()
	{
		
	}
}
