/*
 * Shows a static grounding and relaxation page. InitPage loads the shared calming image, and
 * LayoutPage sets the font, title and seated-posture instructions. The GUI and update passes add
 * nothing.
 */
using UnityEngine;

public class PageGrounding : PageBase
{
   public PageGrounding()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_6331885_X" ) as Texture;
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Grounding and Melting";

      // The escaped quotes keep the word melt in quotation marks in the displayed text.
      textBoxText = "Establish yourself in a sitting posture, allowing your head and neck to be balanced.\n\nMake sure your legs are not crossed, then rest your hands gently on your knees or on your lap, allowing your shoulders to be relaxed and dropped.\n\nNow sitting comfortably, stable and grounded, be aware of the sensations of contact with the chair.\n\nNow relax and let go of any still tense, tight muscles. Feel all tension dissolving and draining away. Just let yourself \"melt\" into the chair...";
   }

   override public void PassOnGUIPage()
   {
   }

   override public void PassUpdate()
   {
   }
}
