/*
 * Short page about heart rate changes. InitPage does nothing, so this page leaves the graph layout
 * as it found it, and LayoutPage sets only the title, the body and a click-next prompt.
 */
using UnityEngine;

public class PageMeaningHRV : PageBase
{	
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		
	}
	public override void LayoutPage()
	{
		titleText = "Your Heart Rate Changes";
		textBoxText = "When your heart rate changes are smooth, your nervous system is in balance.\n\nThis leads to increased mental performance and lower stress levels.";
		mainText = @"Click next to continue";
	}
	public override void PassOnGUIPage()
	{
	}
}
