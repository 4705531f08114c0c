/*
 * Shows a text page listing common emotional, cognitive, physical and behavioural signs of stress,
 * with a background image. It hides every graph element when it opens and does no drawing or
 * updating of its own afterwards.
 */
using UnityEngine;


/// <summary>
/// Page that asks if user is or isn't stressed
/// </summary>
public class PageAmIStressed : PageBase
{
    /// <summary>
    /// Chains to the base constructor and adds nothing; all fields are set in InitPage and
    /// LayoutPage.
    /// </summary>
    public PageAmIStressed() : base()
    {
    }

 

    /// <summary>
    /// Ignores initBy and only uses graphLayout to hide its elements after choosing the image.
    /// </summary>
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        mainImage = ResourceLoader.Instance.Get("images/Fotolia_407042_X");

        // No need to update vis during book pages as no active updates necessary at this time
        graphLayout.ShowAllElements(false);
       
    }

    /// <summary>
    /// Fills the title and the text-box content; mainText is left empty.
    /// </summary>
    public override void LayoutPage()
    {
        textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 22");

        titleText = "How do you know when you're stressed?";

        // The bullet list is built from "   -  " items. A blank line ("\n\n") before an item
        // starts a new group, which loosely follows the emotional, cognitive, physical and
        // behavioural split named in the text.
        textBoxText = 
            "How do you know when you're stressed?\n\n" +
            "You might not realize that everyone experiences stress differently.\n\n" +
            "The signs and symptoms of stress overload are numerous. Stress can make you feel angry or agitated, feel withdrawn or depressed, or make you \"freeze\" under pressure.\n\n" +
            "The signs of stress can be emotional, cognitive, physical, or behavioral.\n\n" +
            "Have you experienced any of these signs of stress in yourself?" + 
            "\n\n   -  Anxious or racing thoughts" +
            "\n   -  Agitation, inability to relax" +
            "\n   -  Memory problems" +
            "\n\n   -  Feeling overwhelmed" +
            "\n   -  Isolating yourself from others" +
            "\n\n   -  Aches and pains" +
            "\n   -  Diarrhea or constipation" +
            "\n   -  Nausea, dizziness" +
            "\n\n   -  Eating more or less" +
            "\n\n   -  Sleeping too much or too little" +
            "\n\n   -  Procrastinating or neglecting responsibilities" +
            "\n   -  Using alcohol, cigarettes, or drugs to relax" +
            "\n\n   -  Seeking distraction from discomfort with TV, Internet, or talking on the phone";

        mainText = string.Empty;
    }

    /// <summary>
    /// Empty: this page draws nothing beyond what its text fields supply.
    /// </summary>
    public override void PassOnGUIPage()
    {
    }
}
