/*
 * Builds the main menu's mini-games page. InitPage reads the mini-games category, wraps each item
 * in a MediaThumbnail with a fixed texture and description, and places all of them in one
 * container group that does not scroll horizontally. InitPage also creates a ToolTip component,
 * which the hover callback places over the hovered thumbnail. LayoutPage gives the container the
 * content rect, and PassOnGUIPage draws it on each GUI pass. InitPage must run before the other
 * two methods, because they use the tooltip and the filled container.
 */
using System;

using UnityEngine;

public class MMPageMiniGames : MMPageBase
{
	/// <summary>
	/// Created in InitPage. Its enabled state follows GUI.enabled and whether any thumbnail is
	/// hovered.
	/// </summary>
	protected ToolTip	toolTip;
	protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();
	
	/// <summary>
	/// Texture paths are matched by position to the mini-game items and to toolTipText, so the two
	/// arrays must keep the same order and length.
	/// </summary>
	private static readonly string[] thumbsTextures = {"thumbs/HyacinthFlower",
													   "thumbs/Sunrise",
													   "thumbs/CityAtNight",
													   "thumbs/HomeBuilding",
													   "thumbs/TreeSeasons",
													   "thumbs/SpaceShuttle"};
	private static readonly string[] toolTipText = {
		"Increase coherence to make a gorgeous hyacinth bloom and wow you with its showy ultramarine flowers. Once your hyacinth has bloomed, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through.",
		"Increase coherence - use the breath pacer if you wish - to power the sunrise, raising the sun from the horizon into the sky. When you're successful, the game will repeat from the beginning and you will see an increased Play Count at the top right every time you play this game through.",
		"Increase coherence to enjoy navigating through a twinkling and busy cityscape. Once you have completed the tour, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through.",
		"Use your breath to increase coherence and build a dream house from the ground up. Begin from scratch in the morning, and by maintaining coherence, you'll be able to park in your own garage at nightfall. Once you have built your house, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through and park your car.",
		"It's spring! To move through the year, increase coherence using breathing and other techniques. You'll enjoying spring showers, lush summer foliage, fall thunderstorms and the bare beauty of winter - if you relax enough! Once you have moved through all the seasons, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen for every \"year\" you experience.",
		"Use your breath to complete your alien mission by maintaining coherence: The higher your coherence, the more quickly you'll find your way to the docking station in the mothership. Once your shuttle has docked successfully, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through."
		};
	
	public MMPageMiniGames()
	{
	}
	
	#region Base Class Overrides

	public override void InitPage(MainMenuNav.MMPage page)
	{
		Debug.Log("InitPage MainMenu");
		CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
		SessionCategories.Category miniGames = categories.GetMiniGames();
		Debug.Log(miniGames.GetItemCount());

		SVGUIElement[]	thumbnailsArray;
		
		thumbnailsArray = new SVGUIElement[miniGames.GetItemCount()];
		// The loop stops at whichever is shorter, the category's item count or the six texture
		// paths. Item i is paired with texture i and description i.
		for (int i = 0; i < miniGames.GetItemCount() && i < thumbsTextures.Length; ++i)
		{
			thumbnailsArray[i] = new MediaThumbnail(miniGames.GetItem(i).UserFriendlyName, miniGames.DefaultSessionType, thumbsTextures[i], miniGames.GetItem(i).SessionSubType, toolTipText[i]);
		}
		// All thumbnails go into a single group with an empty name.
		thumbnailContainer.AddGroup(new SVGUIElementGroup(string.Empty, thumbnailsArray));
		
		thumbnailContainer.InterElementSpacing = new Vector2(10f, 18f);
		thumbnailContainer.ElementHoverCallback	   = OnThumbnailHover;
		thumbnailContainer.ElementSelectionCallback = OnThumbnailSelected;
		
		thumbnailContainer.Title = "Mini Games. Select an Effect or Video Clip";
		thumbnailContainer.AllowHorizontalScrolling = false;
		// The tooltip gets its own GameObject. The component is added by type name and then
		// fetched back so its timings can be set. It stays anchored to the tracked area instead of
		// following the cursor, and it uses MaxWidth as a fixed width.
		GameObject	t_tooltip = new GameObject("ToolTip Object");
		t_tooltip.AddComponent("ToolTip");
		toolTip = (ToolTip)t_tooltip.GetComponent("ToolTip");
		toolTip.FadeInTime = 0.5f;
		toolTip.FadeOutTime = 0.5f;
		toolTip.TimeToWaitBeforeDisplay = 0.3f;
		toolTip.HidesIfHoveringOverTheTrackedArea = false;
		toolTip.FollowsMouseCursor = false;
		toolTip.UseMaxWidthAsFixed = true;
	}
	
	public override void LayoutPage()
	{
		string username = ActiveUser.instance.GetName();
		var description = ("Choose an effect or video clip from the the thumbnails to the right.\n\nScroll down for more effects and clips.");

		MainMenuLayout.instance.SetLeftBarLabel(description);
		
		thumbnailContainer.Frame = mainContentRect;
	}

	public override void PassOnGUIPage()
	{
		// Reset from GUI.enabled on every pass, before the container draws, so the tooltip is off
		// while the GUI is disabled. A hover callback fired inside PassOnGUI can turn it back on.
		toolTip.enabled = GUI.enabled;
		thumbnailContainer.PassOnGUI();
	}
	
	#endregion
	
	#region Thumbnail Callbacks

	protected void OnThumbnailHover(SVGUIElement element)
	{
		if (element != null)
		{
			if (!toolTip.enabled)
			{
				toolTip.enabled = true;
			}

			// The tracked area is only the part of the thumbnail that is visible on screen within
			// the container.
			Rect visibleRect = thumbnailContainer.GetVisibleScreenRect(element);
			toolTip.AreaToTrack = visibleRect;
			if (toolTip.FollowsMouseCursor == false)
			{
				toolTip.MaxWidth = element.Frame.width;
				// Moves the tooltip down to the title, minus the clipped part of the thumbnail.
				// For example, with a frame 200 high, 150 visible and TitleRect.y of 160, the
				// offset is 160 - (200 - 150) = 110.
				visibleRect = thumbnailContainer.GetVisibleRect(element);
				toolTip.OffsetRelativeToTheTrackedAreaOrigin = new Vector2(0, (element as MediaThumbnail).TitleRect.y - (element.Frame.height - visibleRect.height));
			}
			// GUI.tooltip is the tooltip text that Unity's immediate-mode GUI recorded for the
			// control under the pointer during this pass.
			toolTip.Text = GUI.tooltip;
		}
		else if (toolTip.enabled)
		{
			// When no thumbnail is hovered, the tooltip is switched off.
			toolTip.enabled = false;
		}
	}

	protected void OnThumbnailSelected(SVGUIElement element)
	{
	}
	
	#endregion
}
