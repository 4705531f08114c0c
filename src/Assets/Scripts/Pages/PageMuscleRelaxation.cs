/*
 * Shows a short progressive muscle relaxation script with a background image and a coach audio
 * item. When the SVClient singleton is connected, it records a technique session labelled "Muscle
 * Relaxation" from InitPage until CleanupPage, which runs the base cleanup and then stops the
 * session under the same check.
 */
using UnityEngine;

public class PageMuscleRelaxation : PageBase
{	
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// The as cast leaves mainImage null on a failed lookup or a non-Texture asset.
		mainImage = ResourceLoader.Instance.Get("images/Fotolia_6331885_X") as Texture;
		
		if((SVClient.instance != null) && (SVClient.instance.IsConnected()))
		{
			// This label is shorter than the page title and is the text sent with the Techniques
			// type.
			SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, "Muscle Relaxation");
			SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
			ActiveUser.instance.SetRecordingSession(true);
		}
		
		// Pairs the audio switch with the short progressive muscle relaxation playlist item.
		playAudio = true;
		audioPlaylistItem = CoachAudioPlaylist.Item.ShortProgressiveMuscleRelaxation;
	}
	public override void LayoutPage()
	{
		titleText = "Short Progressive Muscle Relaxation";
        textBoxTextStyle.font = Resources.Load("Fonts/DIN 22") as Font;
        // A single verbatim string holds the whole script, heading included, so its line breaks
        // come from the file as stored.
        textBoxText = 
			@"SHORT PROGRESSIVE MUSCLE RELAXATION

As you are sitting comfortably, notice where you are holding tension in your body.

Notice whether it's in your neck, your jaw, your shoulders, your arms, your fists...

When you encounter tension, let it go.

Notice your back, your hips, and your legs.

Let the tension go wherever you find it.

Now tense your fists for 10 seconds. Don't hold your breath or try too hard while you are tensing. Then release your fists for 10 seconds.

Now raise your shoulders to your ears for 10 seconds.

Then relax and let your shoulders go for 10 seconds.

Now tense your arms for 10 seconds. Then release for 10 seconds.

Now raise your knees for 10 seconds. Then release and let go for 10 seconds.

Feel the ground under your feet.  Relax into your chair.";
		mainText = string.Empty;
	}
	public override void PassOnGUIPage()
	{
		
	}
	public override void CleanupPage()
	{
		// Base cleanup first, then the session teardown under a fresh connection check.
		base.CleanupPage();
		
		if((SVClient.instance != null) && (SVClient.instance.IsConnected()))
		{
			SVClient.instance.SVSessionStop();	
			ActiveUser.instance.SetRecordingSession(false);
		}
	}
}
