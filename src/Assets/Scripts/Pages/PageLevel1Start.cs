/*
 * Opening page of the section-one orientation. InitPage loads its image and hides all graph
 * elements. LayoutPage sets the font, a title built from the short product name, a welcome body
 * built from both the detailed and the short product name, and a click-next prompt.
 */
using UnityEngine;

public class PageLevel1Start : PageBase
{	
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// The as cast leaves mainImage null if the lookup fails or returns something that is not a
		// Texture.
		mainImage = ResourceLoader.Instance.Get("images/Fotolia_6481571_X") as Texture;
		
		graphLayout.ShowAllElements(false);
	}
	public override void LayoutPage()
	{
        textBoxTextStyle.font = Resources.Load("Fonts/DIN 22") as Font;
		// The title text is identical to the one on the section-one intro video page.
		titleText = "Welcome to " + ProjectSettings.Instance.ProductName + " Section 1: The " + ProjectSettings.Instance.ProductName + " Orientation";
		// DetailedProductName appears once and ProductName twice; the paragraphs are split with
		// \n\n escapes rather than verbatim line breaks.
		textBoxText = "Welcome to the " + ProjectSettings.Instance.DetailedProductName + " where you'll have fun enhancing your mental agility, building better control over your stress and achieving optimal performance.\n\nMany people from all walks of life use " + ProjectSettings.Instance.ProductName + " to learn about the negative effects of stress and gain effective control of stress reactions.\n\nOnce you use the beginner tools to gain basic control over your stress levels, a world of fun games and beautiful training environments will be available for your exploration. They will all respond to your stress levels and build your performance.\n\nThe following orientation will teach you about stress, and stress control.\n\nFeel free to take breaks as you go along with this orientation sequence.  We recommend, however, spending at least 15 minutes at a time with " + ProjectSettings.Instance.ProductName + ".";
		mainText = @"Click next to continue";
	}
	public override void PassOnGUIPage()
	{
	}
}
