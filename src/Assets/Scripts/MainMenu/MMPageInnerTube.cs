/*
 * Builds a grid of selectable thumbnails from a fixed table of inner tube packs and shows a
 * tooltip over whichever thumbnail the pointer hovers. InitPage must run first: it fills the
 * container and creates the tooltip that the other methods use. LayoutPage sizes the container to
 * the page's content area and sets the left bar text. Each GUI pass, PassOnGUIPage draws the
 * container, and the container's hover callback moves, sizes and fills the tooltip.
 */
using UnityEngine;

public class MMPageInnerTube : MMPageBase
{
	protected ToolTip toolTip;

	/// <summary>
	/// One row of the pack table, holding the display name, settings string, texture path and
	/// tooltip text handed to one MediaThumbnail.
	/// </summary>
	public struct ThumbData{
		public string name;
		public string setting;
		public string tex;
		public string toolTipText;
		public ThumbData(string _name ,string _setting,string _tex, string tt){
			name = _name;
			setting = _setting;
			tex =_tex;
			toolTipText = tt;
		}
	}
	
	/// <summary>
	/// Each entry becomes exactly one thumbnail, built in this order by InitPage.
	/// </summary>
	protected readonly ThumbData[] thumbData = new ThumbData[] {
		new ThumbData("Standard - Original Inner Tube", " ","thumbs/standard","Standard - Original Inner Tube"),
		new ThumbData("Pack 1 - Space Station", "/mesh:meshes\\ship_pack1.x /settings:settings\\tld_pack1.txt","thumbs/pack1","Pack 1 - Space Station"),
		new ThumbData("Pack 2 - Alien World", "/mesh:meshes\\ship_pack2.x /settings:settings\\tld_pack2.txt","thumbs/pack2","Pack 2 - Alien World"),
		new ThumbData("Pack 3 - Futuristic Dungeon", "/mesh:meshes\\ship_pack3.x /settings:settings\\tld_pack3.txt","thumbs/pack3","Pack 3 - Futuristic Dungeon")
	};
	
	protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();
	
///////////////////////////////////////////////////////////////////////////////////////////////

	public override void InitPage(MainMenuNav.MMPage page)
	{
		// The array is sized to the table, and i advances once per entry, so every slot is filled.
		SVGUIElement[] thumbnails = new SVGUIElement[thumbData.Length];
		int i = 0;
		foreach (ThumbData thumb in thumbData){
			thumbnails[i++] = new MediaThumbnail(thumb.name, "Inner Tube",thumb.tex, thumb.setting, thumb.toolTipText, "InnerTube" );	
		}
		
		// All thumbnails go into a single group with an empty title.
		SVGUIElementGroup vertialItems = new SVGUIElementGroup(string.Empty, thumbnails);
		thumbnailContainer.AddGroup(vertialItems);
		thumbnailContainer.InterElementSpacing = new Vector2(10, 18);
		thumbnailContainer.ElementHoverCallback = OnThumbnailHover;
		thumbnailContainer.ElementSelectionCallback = OnThumbnailSelected;
		thumbnailContainer.Title = "Inner Tube - Select a Pack";
		thumbnailContainer.AllowHorizontalScrolling = false;

		// The tooltip lives on its own GameObject and is set to stay put and use a fixed width,
		// not follow the cursor.
		GameObject go = new GameObject("ToolTip Object");
		go.AddComponent("ToolTip");
		toolTip = go.GetComponent("ToolTip") as ToolTip;
		toolTip.FadeInTime = 0.5f;
		toolTip.FadeOutTime = 0.5f;
		toolTip.TimeToWaitBeforeDisplay = 0.3f;
		toolTip.HidesIfHoveringOverTheTrackedArea = false;
		toolTip.FollowsMouseCursor = false;
		toolTip.UseMaxWidthAsFixed = true;
	}

///////////////////////////////////////////////////////////////////////////////////////////////

	public override void LayoutPage()
	{
		string nickname = ActiveUser.instance.GetName();
		string htmlText =
			"Choose a Inner Tube Pack from the thumbnails to the right.\n\nScroll down for more effects and clips.";
		MainMenuLayout.instance.SetLeftBarLabel(htmlText);

		// Reassigned on every layout, so the container tracks any change to mainContentRect.
		thumbnailContainer.Frame = mainContentRect;
	}

///////////////////////////////////////////////////////////////////////////////////////////////

	public override void PassOnGUIPage()
	{
		// Copies GUI.enabled, so the tooltip is switched off whenever the GUI is disabled.
		toolTip.enabled = GUI.enabled;

		thumbnailContainer.PassOnGUI();
	}
	
///////////////////////////////////////////////////////////////////////////////////////////////

	protected void OnThumbnailHover(SVGUIElement element)
	{
		// A null element means no thumbnail is hovered, so the tooltip is switched off.
		if (element != null)
		{
			
			if (!toolTip.enabled)
			{
				toolTip.enabled = true;
			}

			Rect visibleRect = thumbnailContainer.GetVisibleScreenRect(element);
			toolTip.AreaToTrack = visibleRect;
	
			if (!toolTip.FollowsMouseCursor)
			{
				toolTip.MaxWidth = element.Frame.width;
				// Example: with a TitleRect.y of 100, a frame height of 150 and a visible height
				// of 120, the offset is 100 - 30 = 70. Subtracting the hidden height keeps the
				// tooltip on the title when the thumbnail is partly scrolled out.
				Rect rect = thumbnailContainer.GetVisibleRect(element);
				toolTip.OffsetRelativeToTheTrackedAreaOrigin =
					new Vector2(0, (element as MediaThumbnail).TitleRect.y - (element.Frame.height - rect.height));
			}

			// Reads the text from Unity's GUI.tooltip for the current pass rather than from the
			// ThumbData entry.
			toolTip.Text = GUI.tooltip;
		}
		else if (toolTip.enabled)
		{
			toolTip.enabled = false;
		}
	}
	
	protected void OnThumbnailSelected(SVGUIElement element)
	{
	}
	
}
