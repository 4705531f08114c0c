/*
 * Static information page explaining what stress is beside an image. InitPage loads the image and
 * hides all graph elements; LayoutPage sets font, title and text.
 */
using UnityEngine;

public class PageWhatIsStress : PageBase 
{
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		mainImage				= (Texture)ResourceLoader.Instance.Get("images/Fotolia_1485652_X");
		// Hides all graph elements so the page shows no live data.
		graphLayout.ShowAllElements(false);
	}

	public override void LayoutPage ()
	{			
		textBoxTextStyle.font	= (Font)Resources.Load("Fonts/DIN 22");		
		titleText				= "What is stress?";
		textBoxText				= "Before we go further, let's talk about what stress is.\n\nStress is your body's reaction to a difficult situation. It is the natural response to any situation you worry you might not be able to handle well.\n\nStress can result from any situation or thought that makes you feel scared, anxious, angry, or frustrated.";
		mainText				= string.Empty;
	}	

	public override void PassOnGUIPage()
	{
	}

}
