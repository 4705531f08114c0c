using UnityEngine;

// A page of the Ease coach sequence (EaseSequenceNav): a picture filling the main area and one text in the
// text box; the sequence itself shows the graphs the text talks about.
public class PageCoachEase : PageBase
{
	private Texture mainTexture = null;

	public PageCoachEase() : base()
	{
	}

	public Texture MainTexture
	{
		get { return mainTexture; }
		set { mainTexture = value; }
	}

	public void SetTextBoxText(string text)
	{
		textBoxText = text;
	}

	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
	}

	public override void LayoutPage()
	{
		textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 22");
		titleText = string.Empty;
		mainText = string.Empty;
	}

	public override void PassOnGUIPage()
	{
		if (mainTexture != null)
		{
			GUI.DrawTexture(Calc.RectToGUI(mainContentRect), mainTexture, ScaleMode.ScaleAndCrop);
		}
	}
}
