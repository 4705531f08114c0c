/*
 * Shows a loading message, then on a later GUI pass creates the BreathingDemo instance and reopens
 * the previous coach section.
 */
using UnityEngine;

public class PageBreathingLoading : PageBase {
   	int i;
	
	public PageBreathingLoading () {
	}

    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy) {
    }

	public override void LayoutPage() {
		textBoxTextStyle.font = (Font) Resources.Load ("Fonts/DIN 18");
        titleText = "Loading Coach";
		textBoxText = "";
		mainText = "Loading, please wait...";
	}
	
	public override void PassOnGUIPage() {
		// The post-increment compares the old value, so this fires once, on the 61st call; after
		// that i only grows past 60.
		if(i++ == 60){
			BreathingDemo.Instance();
			GraphLayoutImpl.instance.PageNav.Open(Nav.instance.GetPrevCoachSection(), PageNav.InitBy.Unknown);
		}
	}

}
