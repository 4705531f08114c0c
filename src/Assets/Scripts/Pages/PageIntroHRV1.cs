/*
 * Explains uneven heart rate under stress. It shows the HRV and HR line elements next to the
 * uneven-trace image. LayoutPage inserts the product name from ProjectSettings into the closing
 * sentence.
 */
using System;
using UnityEngine;

public class PageIntroHRV1 : PageBase
{
   public PageIntroHRV1()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      // Hiding all elements first and then showing these two leaves only the HRV and HR line
      // elements turned on.
      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRV, true );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRLine, true );

      mainImage = ResourceLoader.Instance.Get( "images/UNEVEN" ) as Texture;
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Stress causes uneven changes in your heart rate";

      textBoxText = "When you are in a state of stress, your breathing is irregular, " +
         "and your heart rate rises at times even when you are breathing out.\n\n" +
         "Even small amounts of stress are signaled by sharp spikes in " +
         "a real-time heart rate graph.\n\n" +
         "Most people's heart rate changes look like this all of the time.\n\n" +
         ProjectSettings.Instance.ProductName +
         " will teach you how to smooth your heart rate changes and be " +
         "more at ease in daily life.";

      // Clearing mainText leaves the text box as the page's only body text.
      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
   }
}
