/*
 * A text-only page in the stress section: InitPage and PassOnGUIPage do nothing, and LayoutPage
 * only sets three display strings.
 */
using UnityEngine;

public class PagePsychAnticipation : PageBase 
{
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
    }

    public override void LayoutPage()
    {
		titleText = "Stress and Peak Performance";
        this.textBoxText = "Learn about stress and anticipation here.";
        this.mainText = "Click next to continue";
    }

    public override void PassOnGUIPage()
    {
    }
}
