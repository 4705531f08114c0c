/*
 * Shows the smooth-versus-uneven comparison image next to the HRV and HR line elements. The
 * accompanying text on the benefits of practice is built around the product name from
 * ProjectSettings.
 */
using System;
using UnityEngine;

public class PageIntroHRV2 : PageBase
{
   public PageIntroHRV2()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout, 
                                 PageNav.InitBy initBy)
   {
      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRV, true );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRLine, true );

      mainImage = ResourceLoader.Instance.Get( "images/SMOOTH-UNEVEN" ) as Texture;
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Creating positive change";

      // The sentence is split into string pieces that display as one unbroken paragraph, since
      // none of them contains a line break.
      textBoxText = "Although your heart rate changes may never be as " + 
         "perfectly smooth as shown in the smooth graph, using " +
         ProjectSettings.Instance.ProductName +
         " and following the 8 week program in the User Guide or the Stress " +
         "Management Training will produce dramatic results in your heart rate " +
         "graph and in the way you feel. You will increase the amount of time " +
         "spent in positive states and will have a more balanced nervous " +
         "system. Balancing your nervous system can help you feel and perform " +
         "better throughout all of your daily activities.";

      // Clearing mainText leaves the text box as the page's only body text.
      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
   }
}
