/*
 * Shows the heart-rate line graph with an explanation whose last paragraph depends on the sensor
 * in use. InitPage hides all graph elements, shows only the HR line graph and loads the
 * explanatory image. LayoutPage builds the fixed text and appends one of two signal-quality tips.
 */
using System;
using UnityEngine;

public class PageHRLineGraph : PageBase
{
   public PageHRLineGraph()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      // Hiding everything first means only the element shown afterwards stays visible, whatever
      // the previous page turned on.
      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRLine, true );

      mainImage = ResourceLoader.Instance.Get( "images/Heart Rate Changes2" ) as Texture;
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Seeing your heart rate changes";

      textBoxText = "When you breathe in, your heart rate speeds up. " +
         "When you breathe out, it slows. This is healthy!\n\n" +
         "Look at the changes in your heart rate in the line graph below.\n\n" +
         "In this graph the line rises when your heart beats faster and " +
         "lowers when your heart beats slower.\n\n" +
         "The time between beats is variable.\n\n" +
         "This graph shows the changes in your heart rate over time.\n\n";

      // An empty section means no device-specific tip has been chosen yet.
      string section = String.Empty;

      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         // If either the HMD or the HM device reports running, the tip about keeping the ear or
         // finger sensor still is used.
         if ( SVClient.instance.IsDeviceRunning( "HMD" ) ||
              SVClient.instance.IsDeviceRunning( "HM" ) )
            section = "If you see red segments in the heart rate graph this means you need to keep the sensor more still, or try to warm your body to improve your heart rate signal. " +
                       "You can also try moving the sensor from your ear to your finger to see if you get a better signal.";
      }

      // Falls back to the hand-sensor tip when there is no client, no connection, or neither
      // device is running.
      if ( section == String.Empty )
         section = "If you see red segments in the heart rate graph this means you need to keep your hand more still, " +
                    "or try to warm your hand or body to improve your heart rate signal.\n\n" +
                    "As you learn to relax you will also naturally reduce errors as your hands will move less and become warmer due to relaxation.";

      textBoxText += section;

      mainText = String.Empty;
   }

   public override void PassOnGUIPage()
   {
   }
}
