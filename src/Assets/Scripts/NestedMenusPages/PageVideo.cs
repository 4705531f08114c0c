/*
 * Places a black texture in the upper part of the content area with text below it, and draws the
 * texture on every GUI pass.
 */
using UnityEngine;

public class PageVideo : PageBase 
{
	private Texture 		mov;
		
	public PageVideo()
	{
	}
	
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		mov = (Texture)ResourceLoader.Instance.Get("gui/black");
	}
	
	private Rect movRect;
	public override void LayoutPage ()
	{			
		movRect		= Calc.SizeRectInRect (mainContentRect, 0.90f, 0.6f, Calc.Align.TopCenter, new Vector2(0, textMargin), 0, false);		
		// movRect is converted to GUI coordinates only after the text rect is fitted below it,
		// because ShrinkRectToFitBelow takes it in the same coordinates as mainContentRect.
		mainTextRect		= Calc.RectToGUI(Calc.ShrinkRect(Calc.ShrinkRectToFitBelow(mainContentRect, movRect), textMargin));
		movRect				= Calc.RectToGUI(movRect);
		
		textBoxText			= "Smooth your heart rate changes to open the flower.";
		mainText			= "Click next to continue";
	}	

	public override void PassOnGUIPage()
	{
		GUI.DrawTexture(movRect, mov);
	}
	
}
