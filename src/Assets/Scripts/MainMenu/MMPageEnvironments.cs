/*
 * Shows the environment sessions as a grid of thumbnails with hover tooltips on a main-menu page.
 * InitPage reads the environments category, pairs each item with a thumbnail path and tooltip text
 * by index, then configures the container and a ToolTip component on a new GameObject. LayoutPage
 * sets the left bar text and fits the container to mainContentRect, and PassOnGUIPage draws the
 * container on each GUI pass. The hover callback places and fills the tooltip. InitPage must run
 * before the other methods, because toolTip is only assigned there.
 */
using UnityEngine;

public class MMPageEnvironments : MMPageBase
{
	protected ToolTip toolTip;
	protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();
	
	/// <summary>
	/// Thumbnail resource paths, matched to category items by position.
	/// </summary>
	private static readonly string[] thumbsTextures = {
		"thumbs/breath_spirals",
		"thumbs/shape_shifter",
		"thumbs/StreamingWater",
		"thumbs/FloralPattern",
		"thumbs/RowboatSunset",
		"thumbs/RedPlasma",
		"thumbs/DNAMetal",
		"thumbs/CloudsVideo",
		"thumbs/TropicalOcean",
		"thumbs/audio",
		"thumbs/audio",
		"thumbs/audio",
		"thumbs/audio",
		"thumbs/audio"
	};
	
		/// <summary>
		/// Tooltip strings, matched to category items by position; the comments name the item each
		/// entry is meant for.
		/// </summary>
		private static readonly string[] toolTipText = {
		// spirals
			"The particles move up as you breathe in and your heart rate increases, " +
			"and move down as you exhale and your heart rate slows. High coherence will " +
			"expand the disc you see into spiraling waves.",

		// shape shifter
			"Increase coherence to brighten the shape. Maintain coherence to see the shape shift into a new form.",

		// water
			"Increase coherence to make the stream appear. Exhale, lowering your heart rate, to bring a rich blue color to the stream. Breathe regularly and watch the colors change with your breathing.",

		// floral
			"Keep an artistic vine growing and moving through colorful textures and spaces - all you need to do is breathe easily (use the pacer if you'd like) to increase coherence, moving the slider at the bottom right through the blue and toward the green.",

		// tropical
			"Bring in the tide with your mind! The ocean waves will roll in and lap the shore as you increase coherence and move the slider at the bottom right of the screen through the blue and toward the green region.",

		// plasma
			"Make undulating red plasma appear by maintaining coherence. Slow the plasma by dropping your heart rate.",

		// dna
			"Increase coherence to make the waves turn blue in color.",

		// clouds
			"Increase coherence to make the clouds move.",

		// tropical2
			"Increase coherence to make the wind blow and to hear the waves.",

		// audio
			"Close your eyes and relax into your chair. Increase coherence to increase the volume.",
			"Close your eyes and relax into your chair. Increase coherence to increase the volume.",
			"Close your eyes and relax into your chair. Increase coherence to increase the volume.",
			"Close your eyes and relax into your chair. Increase coherence to increase the volume.",
			"Increase coherence to slow the clicks. Fast clicks are a warning sign! Leave this running in the background while you listen to some music or watch a movie. Keep the clicks slow. If the clicks speed up remember to relax."
	};

	
///////////////////////////////////////////////////////////////////////////////////////////////

	public override void InitPage(MainMenuNav.MMPage page)
	{
		Debug.Log("InitPage MainMenu");

		// this initialize the media thumbnail list depending on what is in the current SessionCategory
		
		CustomSessionCategories  sessionCategories = SVClient.instance.GetSessionCategories();
		SessionCategories.Category cat = sessionCategories.GetEnvironments();
		
		SVGUIElement[] thumbnails = new SVGUIElement[cat.GetItemCount()];
		for (int i = 0; i < cat.GetItemCount(); i++)
		{
			// Items past the end of thumbsTextures reuse its last path: with 14 paths and 16
			// items, items 14 and 15 both use index 13.
			int ttd = i;
			if (ttd >= thumbsTextures.Length)
				ttd = thumbsTextures.Length - 1;
			
			// Items past the end of toolTipText get an empty tooltip instead of throwing.
			string tooltip = string.Empty;
			if (i < toolTipText.Length)
				tooltip = toolTipText[i];
			
			// Session type comes from the category for every item, while name and subtype come
			// from each item.
			thumbnails[i] = new MediaThumbnail(
				cat.GetItem(i).UserFriendlyName,
				cat.DefaultSessionType,
				thumbsTextures[ttd],
				cat.GetItem(i).SessionSubType,
				tooltip);
		}
		// All thumbnails go into a single group with an empty title.
		thumbnailContainer.AddGroup(new SVGUIElementGroup(string.Empty, thumbnails));
		thumbnailContainer.InterElementSpacing = new Vector2(10, 18);
		thumbnailContainer.ElementHoverCallback = OnThumbnailHover;
		thumbnailContainer.ElementSelectionCallback = OnThumbnailSelected;
		thumbnailContainer.Title = "Environments. Select an Effect or Video Clip";
		thumbnailContainer.AllowHorizontalScrolling = false;

		// The ToolTip component lives on its own GameObject, created anew on each InitPage call.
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
			"Choose an effect or video clip from the the thumbnails to the right.\n\nScroll down for more effects and clips.";
		// The left bar label is replaced each time the page is laid out.
		MainMenuLayout.instance.SetLeftBarLabel(htmlText);

		// The container frame is reset on each layout, so it follows changes to mainContentRect.
		thumbnailContainer.Frame = mainContentRect;
	}

///////////////////////////////////////////////////////////////////////////////////////////////

	public override void PassOnGUIPage()
	{
		// Keeps the tooltip disabled whenever the GUI is disabled.
		toolTip.enabled = GUI.enabled;

		thumbnailContainer.PassOnGUI();
	}
	
///////////////////////////////////////////////////////////////////////////////////////////////

	protected void OnThumbnailHover(SVGUIElement element)
	{
		if (element != null)
		{
			
			if (!toolTip.enabled)
			{
				toolTip.enabled = true;
			}

			// The tracked area is only the on-screen part of the thumbnail, so scrolling clips it.
			Rect visibleRect = thumbnailContainer.GetVisibleScreenRect(element);
			toolTip.AreaToTrack = visibleRect;
	
			if (!toolTip.FollowsMouseCursor)
			{
				toolTip.MaxWidth = element.Frame.width;
				Rect rect = thumbnailContainer.GetVisibleRect(element);
				// Offsets by the title's y minus the hidden height of the thumbnail: frame height
				// 120, visible height 80 and title y 100 give an offset of 60. The cast assumes
				// every element is a MediaThumbnail.
				toolTip.OffsetRelativeToTheTrackedAreaOrigin =
					new Vector2(0, (element as MediaThumbnail).TitleRect.y - (element.Frame.height - rect.height));
			}

			// The text comes from GUI.tooltip at callback time, not straight from toolTipText.
			toolTip.Text = GUI.tooltip;
		}
		else if (toolTip.enabled)
		{
			toolTip.enabled = false;
		}
	}
	
	/// <summary>
	/// Selection has no effect on this page.
	/// </summary>
	protected void OnThumbnailSelected(SVGUIElement element)
	{
	}
	
}
