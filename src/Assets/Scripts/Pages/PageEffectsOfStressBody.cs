/*
 * Shows a static text page on the bodily effects of stress. InitPage loads the page image and
 * hides every graph element, and LayoutPage sets the font, title and bulleted list of effects.
 */
using System;
using UnityEngine;

public class PageEffectsOfStressBody : PageBase
{
   public PageEffectsOfStressBody() : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_2279930_X" ) as Texture;

      // Hide all graphical elements
      graphLayout.ShowAllElements( false );
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "The effects of stress";

      textBoxText = "What happens to your body when you are stressed?\n\n" +
         "   -  Faster heart beat\n" +
         "   -  Rise in blood pressure\n" +
         "   -  Sweating\n" +
         "   -  Faster breathing\n\n" +
         "Repeated stress, called chronic stress, reduces immunity and makes " +
         "you more vulnerable to disease.\n\n" +
         "The Center for Disease Control and Prevention cites stress as a causal factor in up to 90% of illness and disease.";

      // Clearing mainText leaves the bulleted text box as the page's only body text.
      mainText = String.Empty;
   }

   public override void PassOnGUIPage()
   {
   }
}
