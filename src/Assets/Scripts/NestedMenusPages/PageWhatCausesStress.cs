/*
 * Static information page listing causes of stress beside an image. InitPage loads the image and
 * hides every graph element; LayoutPage sets font, title and text and clears the main text.
 */
using UnityEngine;

public class PageWhatCausesStress : PageBase 
{
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		mainImage				= (Texture)ResourceLoader.Instance.Get("images/Fotolia_2983595_X");
		// Hides all graph elements so only the image and text remain.
		graphLayout.ShowAllElements(false);
	}
	
	public override void LayoutPage ()
	{			
		textBoxTextStyle.font	= (Font)Resources.Load("Fonts/DIN 22");		
		titleText				= "The causes of stress";
		textBoxText				= "What causes stress? Stress can be caused by many things.\n\n   -  Having too little time to complete tasks\n\n   -  Major life changes, even positive ones\n\n   -  Danger, threat or loss of control\n\n   -  Expecting to fail\n\n   -  Long, boring tasks\n\n   -  Situations similar to prior stressors";
		mainText				= string.Empty;
	}
	
	public override void PassOnGUIPage()
	{
	}
}
