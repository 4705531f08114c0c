/*
 * A text page with empty InitPage and PassOnGUIPage; LayoutPage assigns the title, the text box
 * body and the next-button prompt.
 */
using UnityEngine;

public class PagePsychPerformance : PageBase 
{
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
    }

    public override void LayoutPage()
    {
		titleText = "Stress and Peak Performance";
		textBoxText = "Learn about stress and performance anxiety here.";
        this.mainText = "Click next to continue";
    }

    public override void PassOnGUIPage()
    {
    }
}
