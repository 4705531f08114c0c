/*
 * Sets the first smoothness goal and, when connected, runs a session for the page's lifetime.
 * InitPage starts the session with an empty argument, shows only the HRV and HR line elements and
 * loads the smooth image. LayoutPage builds the title and text around the project's smoothness
 * word. CleanupPage stops the session after base cleanup.
 */
using System;
using UnityEngine;

public class PageIntroHRV3 : PageBase
{
   public PageIntroHRV3()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      // Unlike the technique pages, no session type is set here and the recording flag is left
      // unchanged.
      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         SVClient.instance.SVSessionStart( "" );
      }

      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRV, true );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRLine, true );

      mainImage = ResourceLoader.Instance.Get( "images/SMOOTH" ) as Texture;
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Your first goal: average heart rate " +
                  ProjectSettings.Instance.SmoothnessWord + " above 50%";

      // The blank lines between the pieces only separate paragraphs in the source. The \n\n inside
      // the strings produces the on-screen breaks.
      textBoxText = "The number below the slider is the current average " +
         ProjectSettings.Instance.SmoothnessWord + " of your heart rate. " +
         "This program will teach you how to gradually boost this " +
         "to above 50%.\n\n" +

         "When the slider moves to the right and your heart rate is smoother, " +
         "this number increases. " +
         "When the slider moves to the left and your heart rate is more uneven, " +
         "this number decreases.\n\n" +

         "Take a moment to notice how the average " + ProjectSettings.Instance.SmoothnessWord +
         " percentage rises and lowers based on the " + ProjectSettings.Instance.SmoothnessWord + 
         " shown in the slider.\n\n" +

         "The average " + ProjectSettings.Instance.SmoothnessWord + " percentage reflects " +
         "the entire session, so this percentage will change more slowly in " +
         "longer sessions.";

      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
   }

   public override void CleanupPage()
   {
      base.CleanupPage();

      // Stop the session
      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         // The stop runs only if the client is still connected, matching the start condition in
         // InitPage.
         SVClient.instance.SVSessionStop();
      }
   }
}
