/*
 * A static text page whose only work is in LayoutPage, which fills the title, text box and
 * next-prompt strings; the other overrides are empty.
 */
using UnityEngine;

public class PagePsychBetweenDuty : PageBase 
{
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
    }

    public override void LayoutPage()
    {
		titleText = "Stress and Peak Performance";
        this.textBoxText = "Learn about staying relaxed when stationed at the base here.";
        this.mainText = "Click next to continue";
    }

    public override void PassOnGUIPage()
    {
    }
}
