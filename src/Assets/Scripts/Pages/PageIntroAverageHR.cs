/*
 * Introduces average heart rate. InitPage loads the image and shows only the HR number element,
 * which the text points to near the bottom of the screen. LayoutPage sets the font, title and
 * explanation.
 */
using System;
using UnityEngine;

public class PageIntroAverageHR : PageBase
{
   public PageIntroAverageHR()
      : base()
   {
   }

   public static int renderCount = 0;

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_660618_X" ) as Texture;

      // After everything else is hidden, only the heart-rate number stays visible.
      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRNumber, true );
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Your heart beat";

      textBoxText = "Your heart rate is how quickly your heart is beating, " +
         "measured in beats per minute (bpm).\n\n" +
         "An average heart rate at rest is between 50 and 90 bpm.\n\n" +
         "Your heart beats faster when you are stressed, but the true sign " +
         "of stress is the subtle changes in your heart rate from beat to beat.\n\n" +
         "You can see your current average heart rate near the bottom of the screen.";

      // Clearing mainText leaves the text box as the page's only body text.
      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
   }
}
