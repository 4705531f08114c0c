/*
 * Explains smooth heart rate changes. InitPage hides all graph elements except the HRV and HR line
 * elements and loads the smooth-trace image. LayoutPage sets the title and text, inserting the
 * project's smoothness word from ProjectSettings.
 */
using System;
using UnityEngine;

public class PageIntroHRV : PageBase
{
   public PageIntroHRV()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRV, true );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRLine, true );

      mainImage = ResourceLoader.Instance.Get( "images/SMOOTH" ) as Texture;
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Smooth heart rate changes are healthy";

      // The smoothness word is read from ProjectSettings on each layout, so changing the setting
      // changes this text.
      textBoxText = "Each time you breathe out, your heart rate lowers. " +
         "It rises again when you breathe in.\n\n" +
         "Your heart rate rises and falls more smoothly with slow and " +
         "steady breathing.\n\n" +
         "The " + ProjectSettings.Instance.SmoothnessWord +
         " slider in the bottom right of the screen shows " +
         "how smooth your current heart rate changes are.\n\n" +
         "Smooth heart changes are healthy, allow for optimal mental function, " +
         "and are associated with positive emotions such as appreciation or love.";

      // Clearing mainText leaves the text box as the page's only body text.
      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
   }
}
