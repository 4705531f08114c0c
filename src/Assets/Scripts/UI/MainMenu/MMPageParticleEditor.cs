/*
 * Builds the main menu's Particle Editor page: a vertically scrolling container of thumbnail
 * groups, one group per preset pack, plus a hover tooltip. InitPage picks pack names from the
 * running device and the user's feedback type, looks each name up in the static pack table, and
 * turns every entry into a MediaThumbnail. It then wires the hover and selection callbacks and
 * creates a ToolTip component on a new GameObject. LayoutPage gives the container its frame and
 * sets the left bar text, and PassOnGUIPage forwards each GUI pass to the container. The container
 * and tooltip are fields shared by all these calls, so InitPage has to run before the others.
 */
using System.Security.Permissions;
// STL

using UnityEngine;

// Unity

using System;
// System

using System.Xml.Schema;
// XML


/// <summary>
/// MMPageParticleEditor describes the behavior and appearance of the Particle Editor page
/// in the MainMenu page-system.
/// </summary>
///
public class MMPageParticleEditor : MMPageBase
{
    const int numPacks = 4;

    /// <summary>
    /// One preset entry. name is the thumbnail title, setting the relative backslash-separated path
    /// of the .par preset, tex the forward-slash thumbnail texture path, and toolTipText the hover
    /// text. InitPage passes all four into a MediaThumbnail.
    /// </summary>
    public struct ThumbData
    {
        public string name;
        public string setting;
        public string tex;
        public string toolTipText;

        /// <summary>
        /// The parameter order is name, setting, texture, tooltip. The two path arguments are both
        /// strings, so swapping them still compiles and quietly hands the preset path over as the
        /// texture.
        /// </summary>
        public ThumbData(string _name, string _setting, string _tex, string tt)
        {
            name = _name;
            setting = _setting;
            tex = _tex;
            toolTipText = tt;
        }
    }

    /// <summary>
    /// A named group of presets. name is the key that GetThumbPack matches against, description
    /// becomes the group title in the container, and thumbs holds the entries in display order.
    /// </summary>
    public struct ThumbPack
    {
        public string name;
        public string description;
        /// <summary>
        /// This is null only in the empty pack that GetThumbPack returns when no name matches.
        /// InitPage skips any pack whose array is null or empty.
        /// </summary>
        public ThumbData[] thumbs;

        public ThumbPack(string _name, string _desc, ThumbData[] _thumbs)
        {
            name = _name;
            thumbs = _thumbs;
            description = _desc;
        }
    }

    /// <summary>
    /// A static table of five packs keyed "HRV", "SCL", "HRVSCL", "ER" and "HM". Lookup uses the
    /// exact, case-sensitive name and the first match wins, so a new pack needs a unique key and
    /// must also be named by InitPage's selection logic before it can appear. Packs reuse the same
    /// texture paths while pointing at their own preset folders, and entries show in the order
    /// listed.
    /// </summary>
    private static readonly ThumbPack[] thumbPacks = new ThumbPack[]
	{
		new ThumbPack("HRV", "HR Smoothness", new ThumbData[]
		{
			new ThumbData("Andromeda", "presets\\heart_coherence\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda", "Increate heart coherence to make a large, colorful spinning spiral shape appear and increase the music volume." ),
			new ThumbData("Lotus", "presets\\heart_coherence\\Lotus_Set\\Lotus.par", "thumbs/Lotus", "Increase heart coherence to make the light flow."),
			new ThumbData("Flying", "presets\\heart_coherence\\Flying_Set\\Flying.par", "thumbs/Flying", "Increate heart coherence to make the characters flt across the screenand increase the music volume."),
			new ThumbData("Lava Lamp", "presets\\heart_coherence\\LavaLamp_Set\\LavaLamp.par", "thumbs/LavaLamp", "Increase heart coherence to make the lava bubbles appear and rise up."),
			new ThumbData("Trainer", "presets\\heart_coherence\\_Trainer.par", "thumbs/Trainer", "The blue are red colors show your heart beating."),
			new ThumbData("Candle Holder", "presets\\heart_coherence\\CandleHolder.par", "thumbs/CandleHolder", "Increase heart coherence to make the flame and music appear."),
			new ThumbData("Complex Circles", "presets\\heart_coherence\\ComplexCircles.par", "thumbs/ComplexCircles", "The circles grow large as your heart beats."),
			new ThumbData("Complex Morphing", "presets\\heart_coherence\\ComplexMorphing.par", "thumbs/ComplexMorphing", "The shape moves as your heart beats."),
			new ThumbData("Complex Tornado", "presets\\heart_coherence\\ComplexTornado.par", "thumbs/ComplexTornado", "The tornado pulses as your heart beats."),
			new ThumbData("Fire Rising", "presets\\heart_coherence\\FireRising.par", "thumbs/FireRising", "Increase heart coherence to make the fire appear and rise up the screen."),
			new ThumbData("Fish", "presets\\heart_coherence\\Fish.par", "thumbs/Fish", "Increase heart coherence to make fish appear and swim left and make music appear."),
			new ThumbData("Flowers", "presets\\heart_coherence\\Flowers.par", "thumbs/Flowers", "Increase heart coherence to make the flowers grow larger and to make music appear."),
			new ThumbData("Hearts", "presets\\heart_coherence\\Hearts.par", "thumbs/Hearts", "Increase heart coherence to make hearts appear and grow large and to make music appear."),
			new ThumbData("Piano", "presets\\heart_coherence\\Piano.par", "thumbs/Piano", "Increase heart coherence to make rainbow music notes appear."),
			new ThumbData("Purple Hearts", "presets\\heart_coherence\\PurpleHearts.par", "thumbs/PurpleHearts", "Increase heart coherence to make purple hearts flow and increase the music volume."),
			new ThumbData("Rainbow Hills", "presets\\heart_coherence\\RainbowHills.par", "thumbs/RainbowHills", "Increase heart coherence to make large rainbow waves and make music appear."),
			new ThumbData("Snow Fall", "presets\\heart_coherence\\SnowFall.par", "thumbs/SnowFall", "Increase heart coherence to melt the snow and remove the music."),
			new ThumbData("Superhero To Saturn", "presets\\heart_coherence\\SuperheroToSaturn.par", "thumbs/SuperheroToSaturn", "Increase heart coherence to make the superheros fly all the way to Seturn."),
			new ThumbData("Warp 1", "presets\\heart_coherence\\Warp1.par", "thumbs/Warp1", "Increase heart coherence to make the stars appear, then flty though the stars."),
			new ThumbData("Waterfall", "presets\\heart_coherence\\Waterfall.par", "thumbs/Waterfall", "Increase heart coherence to make the water fall and the music appear."),
		}),

		new ThumbPack("SCL", "Skin Conductance Level", new ThumbData[]
		{
			new ThumbData("Andromeda", "presets\\sweat_relaxation\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda", "Relax your mind, calm your body and watch a large, colorful spinning shape emerge and make music louder."),
			new ThumbData("Lotus", "presets\\sweat_relaxation\\Lotus_Set\\Lotus.par", "thumbs/Lotus", "Calm your mind and body, stabilizing your sweat changes."),
			new ThumbData("Flying", "presets\\sweat_relaxation\\Flying_Set\\Flying.par", "thumbs/Flying", "Relax and quiet your mind and body to stabilize you skin sweat."),
			new ThumbData("Lava Lamp", "presets\\sweat_relaxation\\LavaLamp_Set\\LavaLamp.par", "thumbs/LavaLamp", "Relax your mind and body (reduce skin sweat) to make lava bubbles rise up and increase music."),
			new ThumbData("Trainer", "presets\\sweat_relaxation\\_Trainer.par", "thumbs/Trainer", "During a startle response or moment of stress or excitement your fingers become sweaty."),
			new ThumbData("Complex Blobs", "presets\\sweat_relaxation\\ComplexBlobs.par", "thumbs/ComplexBlobs", "During a startle response or stress your fingers become sweatier and the blob shoots down."),
			new ThumbData("Complex Horizontal", "presets\\sweat_relaxation\\ComplexHorizontal.par", "thumbs/ComplexHorizontal", "Keep your mind clear to keep your sweat activity stable, increase the music and increase the trails and size of object."),
			new ThumbData("Fish", "presets\\sweat_relaxation\\Fish.par", "thumbs/Fish", "Relax (reduce finger sweat) to make fish appear and swim left and to make the music appear."),
			new ThumbData("Midpoint", "presets\\sweat_relaxation\\Midpoint.par", "thumbs/Midpoint", "Move this object at or above the middle of the screen by staying calm and relaxed."),
			new ThumbData("Mountain Flare", "presets\\sweat_relaxation\\MountainFlare.par", "thumbs/MountainFlare", "Focus on the center light of the mountain and allow all other thoughts to disappear. As your attention focues let your body relaxed and very still."),
			new ThumbData("Night Sky", "presets\\sweat_relaxation\\NightSky.par", "thumbs/NightSky", "Imagine you are getting so relaxed you are falling asleep."),
			new ThumbData("Snow Fall", "presets\\sweat_relaxation\\SnowFall.par", "thumbs/SnowFall", "Deeply relax (reduce finger sweat) to make the snow disappear."),
			new ThumbData("Warp 5", "presets\\sweat_relaxation\\Warp5.par", "thumbs/Warp5", "Clear your mind."),
			new ThumbData("Wake Up", "presets\\sweat_relaxation\\WakeUp.par", "thumbs/WakeUp", "Try to get exited and awake to make the fireworks turn yellow and shoot out."),
		}),

		new ThumbPack("HRVSCL", "HR + SCL", new ThumbData[]
		{
			new ThumbData("Andromeda", "presets\\heart_and_sweat\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda", "Keep sweat activity stable by maintaining a clear mind and relaxed, still body." ),
			new ThumbData("Lotus", "presets\\heart_and_sweat\\Lotus_Set\\Lotus.par", "thumbs/Lotus", "Keep sweat activity stable by maintaining a clear mind and relaxed, still body."),
			new ThumbData("Shapes", "presets\\heart_and_sweat\\Shapes_Set\\Shapes.par", "thumbs/Shapes", "Keep sweat activity stable by maintaining a clear mind and relaxed, still body."),
			new ThumbData("Trainer", "presets\\heart_and_sweat\\_Trainer.par", "thumbs/Trainer", "Excitement or tension will change sweat activity lowering the music and moving the line to left."),
			new ThumbData("Candle Flame", "presets\\heart_and_sweat\\CandleFlame.par", "thumbs/CandleFlame", "Increase heart coherence to make the flame rise and increase the music."),
			new ThumbData("Centering", "presets\\heart_and_sweat\\Centering.par", "thumbs/Centering", "Bring all the rings together to form a single dot and DECREASE the music volume."),
			new ThumbData("Complex Rave", "presets\\heart_and_sweat\\Complex_Rave.par", "thumbs/ComplexRave", "Play and enjoy the changes."),
			new ThumbData("Complex Sparkles", "presets\\heart_and_sweat\\Complex_Sparkles.par", "thumbs/ComplexSparkles", "Play and enjoy the changes."),
			new ThumbData("Complex Stars", "presets\\heart_and_sweat\\Complex_Stars.par", "thumbs/ComplexStars", "Play and enjoy the changes."),
			new ThumbData("Complex Tornado", "presets\\heart_and_sweat\\Complex_Tornado.par", "thumbs/ComplexTornado", "Play and enjoy the changes."),
			new ThumbData("Complex Trainer", "presets\\heart_and_sweat\\Complex_Trainer.par", "thumbs/ComplexTrainer", "Relax and maintain constant sweat activity to mae the line long and increase the music volume."),
			new ThumbData("Dancer", "presets\\heart_and_sweat\\Dancer.par", "thumbs/Dancer", "Relax to make the spiraling trail large and fast. Increase the music volume."),
			new ThumbData("Dancing Stars", "presets\\heart_and_sweat\\DancingStars.par", "thumbs/DancingStars", "Reduce sweat to make the stars appear."),
			new ThumbData("Galaxy", "presets\\heart_and_sweat\\Galaxy.par", "thumbs/Galaxy", "Bring the moving galaxy shape to the right side of the screen and make it large. Increase the music volume."),
			new ThumbData("Rainbow Hourglass", "presets\\heart_and_sweat\\RainbowHourglass.par", "thumbs/RainbowHourglass", "Bring the triangle together to form a hourglass and make hourglass large (music doesn't change volume)."),
			new ThumbData("Star Location", "presets\\heart_and_sweat\\StarLocation.par", "thumbs/StarLocation", "Reduce sweat to move the pattern to the right and increase the music."),
			new ThumbData("Star Wake", "presets\\heart_and_sweat\\StarWake.par", "thumbs/StarWake", "Make a large wake of stars that move up and down the screen. Make the music fade in and fade out."),
		}),

        new ThumbPack("ER", "", new ThumbData[]
        {
	        new ThumbData("Andromeda", "presets\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda", "Create a large, colorful spinning spiral shape. Inscrease the music volume."),
	        new ThumbData("Lotus", "presets\\Lotus_Set\\Lotus.par", "thumbs/Lotus", "Make rainbow light flow."),
	        new ThumbData("Flying", "presets\\Flying_Set\\Flying.par", "thumbs/Flying", "Make the characters fly across the screen. Increase the music volume."),
	        new ThumbData("Lava Lamp", "presets\\LavaLamp_Set\\LavaLamp.par", "thumbs/LavaLamp", "Make the lava lamp rise."),
	        new ThumbData("Shapes", "presets\\Shapes_Set\\Shapes.par", "thumbs/Shapes", "Create a fast moving shape from the random dots."),
	        new ThumbData("Butterfly", "presets\\Butterfly.par", "thumbs/Butterfly", "Make the butterflies large and moving. Increase the music volume."),
	        new ThumbData("Candle Flame", "presets\\CandleFlame.par", "thumbs/CandleFlame", "Create a large yellow candle flame. Increase music volume."),
	        new ThumbData("Dancer", "presets\\Dancer.par", "thumbs/Dancer", "Make the spiral large, fast and greenish. Increase music volume."),
	        new ThumbData("Default/Fountain", "presets\\Default.par", "thumbs/Fountain", "Make the fountain large. Increase music volume."),
	        new ThumbData("Cave", "presets\\Cave.par", "thumbs/Cave", "Make the water sparkle."),
	        new ThumbData("Fire Rising", "presets\\FireRising.par", "thumbs/FireRising", "Make the fire rise to the top of the screen. Increase music volume."),
	        new ThumbData("Fish", "presets\\Fish.par", "thumbs/Fish", "Get the fish to swim all the way to the left side of the screen before disappearing. Inscrease music volume."),
	        new ThumbData("Flowers", "presets\\Flowers.par", "thumbs/Flowers", "Make the flowers larger. Increase music volume."),
	        new ThumbData("Hearts", "presets\\Hearts.par", "thumbs/Hearts", "Make hearts appear and grow large. Increase music volume."),
	        new ThumbData("Mandala", "presets\\Mandala.par", "thumbs/Mandala", "Create a mandala shape. Increase the music volume."),
	        new ThumbData("Piano", "presets\\Piano.par", "thumbs/Piano", "Make musical notes appear and become large. Increase music volume."),
	        new ThumbData("Rings", "presets\\Rings.par", "thumbs/Rings", "Make the rings move quickly outwards. Increase the music volume."),
	        new ThumbData("Snow", "presets\\SnowFall.par", "thumbs/SnowFall", "Make snow appear. Increase music volume."),
	        new ThumbData("Spray Direction", "presets\\SprayDirection.par", "thumbs/SprayDirection", "Make the spray shoot up and to the right. Increase the music volume."),
	        new ThumbData("Star Mandala", "presets\\StarMandala.par", "thumbs/StarMandala", "Make a star mandala."),
	        new ThumbData("Super Hero to Saturn", "presets\\SuperheroToSaturn.par", "thumbs/SuperheroToSaturn", "Make the superhero fly to Saturn. Increase the music volume."),
	        new ThumbData("Waterfall", "presets\\Waterfall.par", "thumbs/Waterfall", "Make the waterfall move. Increase the music volume."),
        }),

		new ThumbPack("HM", "", new ThumbData[]
		{
			new ThumbData("Andromeda", "presets\\Other\\HeartMath\\Andromeda.par", "thumbs/Andromeda", "Create a large, colorful spinning spiral shape. Inscrease the music volume."),
			new ThumbData("Lotus", "presets\\Other\\HeartMath\\Lotus.par","thumbs/Lotus", "Make rainbow light flow."),
			new ThumbData("Lava Lamp", "presets\\Other\\HeartMath\\LavaLamp.par", "thumbs/LavaLamp", "Make the lava lamp rise."),
			new ThumbData("Butterfly", "presets\\Other\\HeartMath\\Butterfly.par", "thumbs/Butterfly", "Make the butterflies large and moving. Increase the music volume."),
			new ThumbData("Candle Flame", "presets\\Other\\HeartMath\\CandleFlame.par", "thumbs/CandleFlame", "Create a large yellow candle flame. Increase music volume."),
			new ThumbData("Dancer", "presets\\Other\\HeartMath\\Dancer.par", "thumbs/Dancer", "Make the spiral large, fast and greenish. Increase music volume."),
			new ThumbData("Default/Fountain", "presets\\Other\\HeartMath\\Fountain.par", "thumbs/Fountain", "Make the fountain large. Increase music volume."),
			new ThumbData("Fire Rising", "presets\\Other\\HeartMath\\FireRising.par", "thumbs/FireRising", "Make the fire rise to the top of the screen. Increase music volume."),
			new ThumbData("Fish", "presets\\Other\\HeartMath\\Fish.par", "thumbs/Fish", "Get the fish to swim all the way to the left side of the screen before disappearing. Inscrease music volume."),
			new ThumbData("Flowers", "presets\\Other\\HeartMath\\Flowers.par", "thumbs/Flowers", "Make the flowers larger. Increase music volume."),
			new ThumbData("Hearts", "presets\\Other\\HeartMath\\Hearts.par", "thumbs/Hearts", "Make hearts appear and grow large. Increase music volume."),
			new ThumbData("Galaxy", "presets\\Other\\HeartMath\\Galaxy.par", "thumbs/Galaxy", "Bring the moving galaxy shape to the right side of the screen and make it large. Increase the music volume."),
			new ThumbData("Mountain Flare", "presets\\Other\\HeartMath\\MountainFlare.par", "thumbs/MountainFlare", "Focus on the center light of the mountain and allow all other thoughts to disappear. As your attention focues let your body relaxed and very still."),
			new ThumbData("Piano", "presets\\Other\\HeartMath\\Piano.par", "thumbs/Piano", "Make musical notes appear and become large. Increase music volume."),
			new ThumbData("Snow", "presets\\Other\\HeartMath\\SnowFall.par", "thumbs/SnowFall", "Make snow appear. Increase music volume."),
			new ThumbData("Super Hero to Saturn", "presets\\Other\\HeartMath\\SuperheroToSaturn.par", "thumbs/SuperheroToSaturn", "Make the superhero fly to Saturn. Increase the music volume."),
			new ThumbData("Waterfall", "presets\\Other\\HeartMath\\Waterfall.par", "thumbs/Waterfall", "Make the waterfall move. Increase the music volume."),
		}),

	};

    static private string defaultTexture		= "thumbs/standard";
    static private string defaultToolTipText	= string.Empty;
    
    /// <summary>
    /// Created in InitPage on its own GameObject. PassOnGUIPage and OnThumbnailHover both
    /// dereference it without a null check, so neither may run before InitPage.
    /// </summary>
    protected ToolTip toolTip;

    // The 'SVGUIGroupContainerView' group has to be a 'field' (as opposed to a local variable) because
    // it maintains certain states (such as scrolling offset) across different calls of LayoutPage().
    protected SVGUIGroupContainerView	thumbnailContainer	= new SVGUIGroupContainerView();

    /// <summary>
    /// Method to call to initialize the page before displaying it.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
	{
		CustomSessionCategories sessionData = SVClient.instance.GetSessionCategories();

        // The default selection. It stays in place when the client isn't a clinical version or its
        // instance is null, when the USB workdesk runs with a feedback type other than "HRV" or
        // "SCL", and when none of the listed devices is running.
        string[] thumbPackNames = { "HRV" };

		// Session specific stuff
		if ( SVClient.instance != null && SVClient.instance.mClinicalVersion )
		{
			// The device checks are ordered. A running "WD" device wins over "HM" or "HMD", which
			// in turn win over "ER", even when several are running at once.
			if (SVClient.instance.IsDeviceRunning("WD"))
			{
                if (ActiveUser.instance.FeedbackType == "HRV")
                {
                    // HRV feedback shows the heart pack, then the combined pack. Groups are added
                    // in array order, so this is also their order on screen.
                    thumbPackNames = new string[] { "HRV", "HRVSCL" };
                }
                else if (ActiveUser.instance.FeedbackType == "SCL")
                {
                    // SCL feedback mirrors the HRV case, with the skin conductance pack first and
                    // the combined pack second.
                    thumbPackNames = new string[] { "SCL", "HRVSCL" };
                }
			}   // If USB workdesk running
			else if ( SVClient.instance.IsDeviceRunning("HM") || SVClient.instance.IsDeviceRunning("HMD"))
			{
				// The same single pack as the default, so an "HM" or "HMD" device sees the "HRV"
				// presets.
				thumbPackNames = new string[] { "HRV" };
			}
            else if (SVClient.instance.IsDeviceRunning("ER"))
            {
                // An "ER" device gets only the "ER" pack. That pack's description is an empty
                // string, so its group is added with an empty title.
                thumbPackNames = new string[] { "ER" };
            }
		}

        // load stuff
        foreach (string packName in thumbPackNames)
        {
            // An unknown name yields the empty fallback pack instead of an exception, and the
            // check below then skips it.
            ThumbPack pack = GetThumbPack(packName);

            // Packs with no entries create no group, so an empty pack leaves no blank heading in
            // the container.
            if (pack.thumbs != null && pack.thumbs.Length > 0)
            {
                // Creates an array of Thumbnails
                SVGUIElement[] thumbnails = new SVGUIElement[pack.thumbs.Length];
                // The write position in thumbnails. It advances once per entry, so the array,
                // sized to thumbs.Length, ends up exactly filled in the pack's order.
                int index = 0;
                // Each entry's four fields go into the thumbnail, together with the fixed strings
                // "Particle Editor" and "ParticleEditor" shared by every entry on this page.
                foreach (ThumbData data in pack.thumbs)
                {
                    // Create thumbnail with a dynamic text as title (this means that the SVGUIForm will be
                    // responsible for creating the texture for the title when the thumbnail is displayed)
                    thumbnails[index++] = new MediaThumbnail(
                        data.name,
                        "Particle Editor",
                        data.tex,
                        data.setting,
                        data.toolTipText, "ParticleEditor"
                    );
                }

                // Create group
                SVGUIElementGroup group = new SVGUIElementGroup(pack.description, thumbnails);

                // Adds this group to the Group container view
                thumbnailContainer.AddGroup(group);
            }
        }

		// Describe the inter-element spacing
		thumbnailContainer.InterElementSpacing = new Vector2(10f, 18f);
		
		// Set selection/hover callbacks
		thumbnailContainer.ElementHoverCallback		= OnThumbnailHover;
		// Hovering drives the tooltip through OnThumbnailHover. Selection is bound to
		// OnThumbnailSelected.
		thumbnailContainer.ElementSelectionCallback	= OnThumbnailSelected;

		// Other settings for the container
		thumbnailContainer.Title						= "Particle Editor";
		// Only vertical scrolling is allowed. The tooltip offset in OnThumbnailHover corrects for
		// the height a thumbnail loses when it is clipped, which matters once the list scrolls
		// vertically.
		thumbnailContainer.AllowHorizontalScrolling		= false;

		// Creates a game object to place our tooltip script on
		GameObject toolTipGO = new GameObject("ToolTip Object");
		// The string overloads find the script by its class name "ToolTip", and the cast assumes
		// the component returned is that type. Each call to InitPage creates another GameObject
		// for it.
		toolTipGO.AddComponent("ToolTip");
		toolTip = (ToolTip) toolTipGO.GetComponent("ToolTip");

		// The defaults
		toolTip.FadeInTime					= 0.5f;
		// Fades in and out over half a second, and waits 0.3 seconds of hovering before it
		// appears.
		toolTip.FadeOutTime					= 0.5f;
		toolTip.TimeToWaitBeforeDisplay		= 0.3f;
		// With false, the tooltip stays visible while the pointer rests over the tracked
		// thumbnail.
		toolTip.HidesIfHoveringOverTheTrackedArea	= false;
		// The tooltip stays anchored to the thumbnail instead of the cursor. Because of this,
		// OnThumbnailHover takes its branch that sets the width and the title offset.
		toolTip.FollowsMouseCursor			= false;
		// Since we are not using the recommended rect to track, the 'max' rect will not be recalculated
		// automatically when setting 'AreaToTrack' - so we need to tell the ToolTip script what the max
		// width of the tooltip should be
		toolTip.UseMaxWidthAsFixed			= true;
    }

    /// <summary>
    /// Method to call to layout the page and determine Rect for each
    /// elements.
    /// </summary>
    public override void LayoutPage()
	{
		string userName	= ActiveUser.instance.GetName();
		// A fixed instruction text, the same on every layout. The "\n\n" puts a blank line between
		// its two sentences.
		string text		= "Choose a Particle Editor game from the thumbnails to the right.\n\nScroll down for more effects and clips.";
		
		// The text goes to the shared main menu layout's left bar rather than into this page's
		// container.
		MainMenuLayout.instance.SetLeftBarLabel(text);
		
		// Reassigned on every layout, so the container follows any change to mainContentRect. Its
		// scroll offset survives because the container object itself is kept.
		thumbnailContainer.Frame = mainContentRect;
    }

    /// <summary>
    /// Method to call to pass on GUI events.
    /// </summary>
    public override void PassOnGUIPage()
	{
		// Enable the tooltip script only if GUI is enable
		toolTip.enabled = GUI.enabled;
		
		// The enabled flag is set before forwarding. If the container invokes the hover callback
		// during this pass, the callback's own switching of the tooltip on or off is what holds
		// for this frame.
		thumbnailContainer.PassOnGUI();
    }

	#region ThumbnailContainer Callback Methods

	    /// <summary>
	    /// Places the tooltip over the hovered thumbnail, or hides it when element is null because
	    /// nothing is hovered.
	    /// </summary>
	    protected void OnThumbnailHover(SVGUIElement element)
	{
		// A null element means no thumbnail is hovered. The else branch then turns the tooltip
		// off, but only if it is currently on.
		if ( element!=null )
		{
			// Switches the tooltip back on even if PassOnGUIPage just turned it off because
			// GUI.enabled was false.
			if ( !toolTip.enabled )
				toolTip.enabled = true;
			
            // Get visible rect
            Rect visibleRect = thumbnailContainer.GetVisibleScreenRect(element);

			// We are using the thumbnail's visible screen rect as the area to track for the ToolTip
			// situated on the thumbnail container
			toolTip.AreaToTrack = visibleRect;
			
			// Always true, since InitPage sets FollowsMouseCursor to false. The width cap works
			// only because InitPage set UseMaxWidthAsFixed. The vertical offset is the title's y
			// minus the part of the thumbnail cut off by clipping: a 120 px tall thumbnail showing
			// 80 px with its title at y 90 gets an offset of 90 − 40 = 50. The cast assumes every
			// element is a MediaThumbnail, which holds for everything InitPage adds; any other
			// element type would make the cast null and throw here.
			if ( !toolTip.FollowsMouseCursor )
			{
				// We don't want the tooltip to be wider than the element to track - since we are setting it manually here
				// we need to remember we have to set the tooltip's 'UseMaxWidthAsFixed' to true.
				toolTip.MaxWidth = element.Frame.width;

                // Get visible rect of the current element
                Rect elementRect = thumbnailContainer.GetVisibleRect(element);

				// Needed, so that the tooltip's position will be updated when scrolling vertically
				toolTip.OffsetRelativeToTheTrackedAreaOrigin = new Vector2(0, (element as MediaThumbnail).TitleRect.y - (element.Frame.height - elementRect.height));
			}
			
			// GUI.tooltip is Unity's tooltip string for the control under the mouse in the current
			// GUI pass. The text therefore comes from whatever tooltip the drawn control carried,
			// not from ThumbData directly.
			toolTip.Text = GUI.tooltip;
		}
		else if ( toolTip.enabled )
			toolTip.enabled = false;
	}
	
	protected void OnThumbnailSelected(SVGUIElement element)
	{
	}
	
	#endregion
	
	/// <summary>
	/// Method to call to find the thumbnail pack with the given name -
	/// returns an empty pack (without thumbs) if no pack is found
	/// </summary>
	protected ThumbPack GetThumbPack(string packName)
	{
        // The fallback returned when nothing matches: an empty name and description and null
        // thumbs. Callers test for this instead of catching an error.
        ThumbPack pack = new ThumbPack(string.Empty, string.Empty, null);

        // A linear scan of the static table. Because of the break, a duplicate name resolves to
        // its first entry.
        foreach (ThumbPack entry in thumbPacks)
        {
            // An exact, case-sensitive string comparison. A null packName matches nothing, since
            // every table name is non-null, so the fallback is returned.
            if (packName == entry.name)
            {
                pack = entry;
                break;
            }
        }

		// ThumbPack is a struct, so the caller gets a copy of its fields. The thumbs array inside
		// is still the one held by the static table, because arrays are reference types.
		return pack;
	}
}
