/*
 * Shows a title, a one-line message in the text box and a continue prompt in mainText. InitPage
 * does nothing, so this page changes no graph elements.
 */
using UnityEngine;

public class PageIntroVideo : PageBase
{
   public PageIntroVideo()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
   }

   public override void LayoutPage()
   {
      titleText = "Stress and Peak Performance";

      textBoxText = "Learn about stress and anticipation here.";

      mainText = "Click next to continue";
   }

   override public void PassOnGUIPage()
   {
   }
}
