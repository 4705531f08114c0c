/*
 * Opens the breathing techniques with a relaxation prompt. InitPage loads the shared calming image
 * and shows only the HRV and HR line elements, which the text invites the user to smooth.
 * LayoutPage sets the font, title and instructions.
 */
using System;
using UnityEngine;

public class PageIntroRelax : PageBase
{
   public PageIntroRelax()
      : base()
   {
   }

   public override void InitPage( GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_6331885_X" ) as Texture;

      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRV, true );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRLine, true );
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Breathing techniques begin with effortlessness";

      textBoxText = "Let's take a minute to see if you can smooth your heart rate.\n\n" +
         "Get comfortable. " +
         "Lean back into your chair. " +
         "Allow your shoulders to drop down and relax.\n\n" +
         "Start to pay attention to your breathing while thinking of an " +
         "unusually relaxing and restful experience you have had or would " +
         "like to have: like watching a sunset, listening to music, or " +
         "being deeply appreciated.";

      // Clearing mainText leaves the text box as the page's only instruction text.
      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
   }
}
