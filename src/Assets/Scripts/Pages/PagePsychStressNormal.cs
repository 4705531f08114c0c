/*
 * A text page that draws nothing itself; LayoutPage sets the title, text box and prompt strings
 * and the other overrides are empty.
 */
using UnityEngine;

public class PagePsychStressNormal : PageBase 
{
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
    }

    public override void LayoutPage()
    {
		titleText = "Stress and Peak Performance";
        this.textBoxText = "Learn about how stress is a normal part of life here.";
        this.mainText = "Click next to continue";
    }

    public override void PassOnGUIPage()
    {
    }
}
