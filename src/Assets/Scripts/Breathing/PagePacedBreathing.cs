/*
 * Paced breathing page that uses the shared breathing page under its Paced section, sets its own
 * guidance text and title, shows every graph layout element, and refuses forward navigation.
 */
using UnityEngine;

public class PagePacedBreathing : PageBreathing {

	// initialize to "Paced" section
	public PagePacedBreathing() : base(PageBreathing.Section.Paced.ToString()) {
		sessionSubtype = "Paced Breathing";
	}

	public override void LayoutPage()
	{
		base.LayoutPage ();
		
		// base
		textBoxText = "Notice how slowly the person is breathing. " +
			"See if you can breathe at this pace." +
				"\n\nRemember to breathe in to your belly and out through pursed lips." +
				"\n\nBreathe gently, without breathing too deeply or trying too hard.";

		if(pGraphLayout)
		{
			pGraphLayout.ShowAllElements(true);
		}

		titleText = "Paced Breathing";
	}

	public override bool NavNext()
	{
		return false;
	}

}
