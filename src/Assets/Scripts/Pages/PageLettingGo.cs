/*
 * Shows the guided "Letting Go in Daily Life" relaxation script as a page with a background image
 * and a coach audio item, and records a technique session for as long as the page is up. InitPage
 * sets the image and audio fields. When the SVClient singleton exists and reports a connection,
 * InitPage also opens a session labelled "Letting Go" and marks the active user as recording.
 * LayoutPage fills in the title, font and body text. CleanupPage runs the base cleanup and then,
 * under the same connection check, stops the session and clears the recording flag.
 */
using UnityEngine;

public class PageLettingGo : PageBase
{	
	/// <summary>
	/// Sets page state only and draws nothing; the graphLayout and initBy arguments are not read by
	/// this page.
	/// </summary>
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// The as cast leaves mainImage null if the loader returns nothing or an object that is not
		// a Texture. The other technique pages in this folder load the same image path.
		mainImage = ResourceLoader.Instance.Get("images/Fotolia_6331885_X") as Texture;
		
		// Both tests are needed: the null test guards the static instance, and the connection test
		// keeps a session from being opened while offline. When the check fails, the audio fields
		// below are still set.
		if((SVClient.instance != null) && (SVClient.instance.IsConnected()))
		{
			// Every technique page uses the same session type, so this label is what tells a
			// Letting Go session apart from the others.
			SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, "Letting Go");
			// The type and label are set before the start call, and the product ID comes from the
			// shared project settings.
			SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
			// The recording flag is raised only after the session is started; CleanupPage lowers
			// it in the reverse order.
			ActiveUser.instance.SetRecordingSession(true);
		}
		
		// playAudio is switched on and paired with the Letting Go item of the coach audio
		// playlist; this class sets both fields but reads neither.
		playAudio = true;
		audioPlaylistItem = CoachAudioPlaylist.Item.LettingGo;
	}
	/// <summary>
	/// Only assigns the text fields and the font. The product name is read from ProjectSettings on
	/// every call, so the body follows the current setting.
	/// </summary>
	public override void LayoutPage()
	{
		titleText = "Letting Go in Daily Life";
        // Resources.Load looks up the asset by path under a Resources folder, without an
        // extension; the cast yields null if the asset is missing or is not a Font.
        textBoxTextStyle.font = Resources.Load("Fonts/DIN 22") as Font;
        // The body is one concatenation: the heading, then verbatim pieces that each begin with
        // two line breaks, so paragraphs are separated by a blank line. Inside the verbatim
        // pieces, a doubled quote mark prints as one quote mark, and line breaks are kept exactly
        // as stored in the source file.
        textBoxText = "LETTING GO IN DAILY LIFE" +
	
@"

Get comfortable in a sitting position. Allow your eyes to close, and let your body relax and let go... melt into your chair." +
	
@"

For the next few minutes, recreate the relaxing sensations your have experienced in your " + ProjectSettings.Instance.ProductName + @" training. Relax all over. Sigh... and allow yourself to breathe effortlessly. Allow a pleasant heaviness to develop. Feel free to sigh. Allow comfortable sensations of warmth to flow through your entire body." +
               
@"

Take a few moments to scan your body for places where tension is held. Gently release the tension from those areas." +

@"

Imagine and sense your muscles, and relax all over. Allow areas you find are feeling stiff to loosen. Let your breathing flow freely and easily, without any effort." +
	
@"

Imagine your blood vessels widening as you relax so that circulation increases without strain or effort. Feel the pleasant pulsing sensations in your fingers." +
	
@"

Enjoy the safety and serenity of being enveloped in this state, this letting-go state. Enjoy the heaviness and the warmth." +
	
@"

If you notice any disturbing thought, recognize its presence, acknowledge it, and then allow it to gently drift away." +
	
@"

Feel an inner restfulness deepening and know that as you relax and enjoy these sensations, you will gain a sense of strength and confidence from the inner peacefulness." +
	
@"

With each exhalation, think, ""I am relaxed"". Concentrate on the feelings of calm that accompany that relaxation." +
	

@"

Giving in feels freeing... Give in to the good feeling. Surrender to feeling good all over.

 Now give yourself a cue word or phrase that will help you enter this relaxed state whenever you want to. Maybe your word is ""home"". Or the name of a pet, a smell you love, such as "
+@"""vanilla."" Find your word or phrase." +
	
@"

Think about the words and their meaning to you and feel them more and more. Let the words echo and reverberate inside you. Notice the pleasant feelings you associate with them. Experience the feelings as you relax more and more." +
	
@"

Imagining color can be soothing and relaxing. Think of a color you are fond of; experience its soothing sensations. Imagine this color flowing outward, carrying away any tension or strain.

Now imagine a fragrance you are fond of, an aroma that brings memories of enjoyment or safety." +
	
@"

Let's try more imagining. Imagine yourself sitting in your chair at work. Notice any area of lingering tension and let it go. Now picture yourself doing a daily activity, like driving, while you stay quite relaxed. What sensations can you imagine feeling in your arms?" +
	
@"

Next time you're driving, remind yourself to let go of any extra tension you have in any muscles that don't need to be tensed.

Get used to differentiating between muscles that require tension and those that don't." +
	
@"

When lifting heavy things, or when concentrating deeply, we tend to hold our breath. Imagine yourself lifting a heavy rock while breathing smoothly and effortlessly. Concentrate on a thought you have, breathing smoothly and effortlessly as your thoughts gather and deepen." +

@"

Now, visualize yourself standing up in a very relaxed way and walking slowly.

Notice which muscles tend to tighten even when you simply imagine this movement.

Notice which muscles are meant to be contracted and which are uncomfortably tense. Allow the tension to ease.

Notice how your breathing changed as you imagined yourself moving. Breathe, letting go of any tension." +

@"

Now visualize yourself working in front of your computer. Imagine which muscles are tight, and feel the sensation. Relax these muscles now." +

@"

Choose any other activity in your daily routine, like walking or cooking, and do the same:  noticing which muscles tighten, relaxing these muscles, gently tensing them for 10 seconds, and then letting go of any tension.

Open your eyes and maintain the relaxed feelings. Let your eyes move lazily around the room, adjusting to the light.

When you are ready, stand up slowly while exhaling easily and stand with your feet planted firmly on the floor, a comfortable distance apart.

Come back to your breathing, relaxing as much as you can. Drop your shoulders; loosen your stomach and knees; let your arms hang loosely.

Relax and stand still for a few minutes. Sense any areas of your body that may need to relax a bit more and enjoy relaxing those areas one at a time.

Begin to walk slowly. Let your arms swing gently as you walk. Let go as much as you can while walking. Scan your body for any contracted muscles. Notice which muscles are meant to be contracted and which are uncomfortably tense. Allow the tension to ease. Be aware of your breathing as you walk." +

@"

Now stand still and relax all the parts of your body that you are not conscious of using: your face, your scalp, your eyes, your jaw...

Let your tongue rest loosely in your mouth. Breathe easily with your neck, throat, shoulders, fully relaxed  - and your stomach relaxed.

Feel the relaxation in your legs, even though you are standing.

Remind yourself of your cue word or phrase. Feel each word and let each word enhance your overall relaxation";
        // Set to an empty string rather than left at whatever value the inherited field held.
        mainText = string.Empty;
	}
	/// <summary>
	/// Left empty: this page adds nothing during the per-GUI pass.
	/// </summary>
	public override void PassOnGUIPage()
	{
		
	}
	public override void CleanupPage()
	{
		// Base cleanup runs first, and the session is stopped after it.
		base.CleanupPage();
		
		// The connection is checked again here rather than remembered from InitPage, so the stop
		// call depends on the client's state at cleanup time.
		if((SVClient.instance != null) && (SVClient.instance.IsConnected()))
		{
			// The session stops before the recording flag is cleared, the mirror of the order in
			// InitPage.
			SVClient.instance.SVSessionStop();	
			ActiveUser.instance.SetRecordingSession(false);
		}
	}
}
