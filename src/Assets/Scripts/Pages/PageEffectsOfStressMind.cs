/*
 * Shows a static text page on how stress affects thinking. InitPage loads the page image and hides
 * every graph element, and LayoutPage sets the font, title and bulleted list.
 */
using System;
using UnityEngine;

public class PageEffectsOfStressMind : PageBase
{
   public PageEffectsOfStressMind()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_407042_X" ) as Texture;

      // Hide all graphical elements
      graphLayout.ShowAllElements( false );
   }

   public override void LayoutPage()
   {
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "The mind under stress";

      textBoxText = "What happens to your mind when you are stressed?\n\n" +
         "The areas of your brain involving complex thought shut down, " +
         "and your more primitive brainstem becomes increasingly active. This leads to:\n\n" +
         "   -  Poor planning and decision making\n" +
         "   -  Reduced attention and comprehension\n" +
         "   -  Difficulty remembering information\n" +
         "   -  Difficulty performing demanding mental tasks";

      // Clearing mainText leaves the text box as the page's only body text.
      mainText = String.Empty;
   }

   public override void PassOnGUIPage()
   {
   }
}
