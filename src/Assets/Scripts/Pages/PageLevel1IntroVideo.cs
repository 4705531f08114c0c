/*
 * A video intro page for section one. The constructor picks the default intro clip and a small
 * image margin, and the overrides add hidden graph elements and a title around the base video page
 * behaviour.
 */
using UnityEngine;

public class PageLevel1IntroVideo : VideoPageBase
{	
	public PageLevel1IntroVideo() : base()
	{
		playListItem = CoachVideoPlaylist.Item.DefaultIntro;
		mainImageMarginYPercent = 0.025f;
	}
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		base.InitPage(graphLayout, initBy);
		
		graphLayout.ShowAllElements(false);
	}
	public override void LayoutPage()
	{
		// The title is set before base.LayoutPage, so it is already in place when the base layout
		// runs.
		titleText = "Welcome to " + ProjectSettings.Instance.ProductName + " Section 1: The " + ProjectSettings.Instance.ProductName + " Orientation";
		base.LayoutPage();
	}
}
