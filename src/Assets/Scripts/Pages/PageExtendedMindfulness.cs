/*
 * Presents a combined mindfulness practice and, when the client is connected, records it as a
 * session. InitPage starts a Techniques session and flags the user as recording. LayoutPage builds
 * the text by joining the body-scan, breath and thoughts pages' texts. CleanupPage stops the
 * session and clears the flag.
 */
using System;
using UnityEngine;

public class PageExtendedMindfulness : PageBase
{
   public PageExtendedMindfulness()
      : base()
   {
   }

   public override void InitPage( GraphLayoutImpl graphLayout,
                                  PageNav.InitBy initBy)
   {
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_6331885_X" ) as Texture;

      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         SVClient.instance.SVSetSessionType( SVClient.SessionType.Techniques, "Extended Mindfulness" );
         SVClient.instance.SVSessionStart( ProjectSettings.Instance.ProductID );
         ActiveUser.instance.SetRecordingSession( true );
      }
   }

   public override void LayoutPage()
   {
      titleText = "Exteneded Mindfulness";
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      textBoxText = "EXTENDED MINDFULNESS\n\nExtended mindfulness includes a body scan, mindfulness of the breath and mindfulness of thoughts.\n\n";

      // Reuses the static text of each individual technique page, so edits there change this
      // page's text as well.
      textBoxText += PageBodyScan.GetTextBoxText();

      textBoxText += "When you are ready, gently bring this practice to a close.\n\n";

      textBoxText += PageMindfulnessOfBreath.GetTextBoxText();

      textBoxText += "\n\n";

      textBoxText += PageMindfulnessOfThoughts.GetTextBoxText();

      mainText = String.Empty;
   }

   public override void PassOnGUIPage()
   {
   }

   public override void CleanupPage()
   {
      base.CleanupPage();

      // The stop runs only if the client is still connected at cleanup, matching the start
      // condition in InitPage.
      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         SVClient.instance.SVSessionStop();
         ActiveUser.instance.SetRecordingSession( false );
      }
   }
}
