/*
 * Shows the Body Scan guided-meditation script as a page with a title, an image, a font and
 * coaching audio. When a client instance exists and is connected, it also opens a "Body Scan"
 * techniques session for the page's lifetime. InitPage picks the image and the audio item and may
 * start the session and the user's recording flag. LayoutPage builds the displayed text from the
 * static script plus a closing sentence. CleanupPage runs the base cleanup and then, under the
 * same connection check, stops the session and clears the recording flag.
 */
using UnityEngine;

/// <summary>
/// Page subclass that fills the inherited page members (mainImage, titleText, textBoxText,
/// textBoxTextStyle, playAudio, audioPlaylistItem) through the PageBase override hooks; it declares
/// no fields of its own, so all state it touches lives in the base class or in the singletons it
/// calls.
/// </summary>
public class PageBodyScan : PageBase
{	
	/// <summary>
	/// Static, so the script can be read without a page instance; it takes no input and returns the
	/// same text on every call, which makes it safe to call from LayoutPage each time the page is
	/// laid out.
	/// </summary>
	public static string GetTextBoxText()
	{
		// Built only from literals, so no runtime value enters the text; each paragraph ends with
		// "\n" and is followed by a lone "\n", giving one blank line between paragraphs, and
		// embedded quotation marks are escaped as \" so they appear literally in the text box. The
		// last sentence ("...slowly.") has no newline of its own and is followed by "\n" + "\n",
		// so the string ends with exactly two newlines, which LayoutPage relies on to start its
		// appended sentence as a separate paragraph.
		string textBoxText = "" +
			"BODY SCAN\n" +
			"\n" +
			"The Body Scan exercise is more effective when done lying down, especially the first time it is practiced, although it can also be done seated if necessary.\n" +
			"\n" +
			"After working or going about the day in a thinking-intellectual mode, the Body Scan technique increases our ability to shift our attention, and return \"home\"  to our body; this empowers us to cultivate a quiet mind.\n" +
			"\n" +
			"At the end of a stressful day, doing a Body Scan is an excellent way to prepare yourself for a deeper, more refreshing sleep. A Body Scan is also very useful before going into longer Mindfulness practices.\n" +
			"\n" +
			"Set aside at least 30 minutes, and turn off your cell phone. If you can, lie down in a comfortable place, such as your bed or a cushy mat on the floor. Lie on your back with your legs uncrossed, your arms at your sides, your palms up, and your eyes open or closed, as you wish.\n" +
			"\n" +
			"Become aware of sounds in the distance...become aware of the most distant sound that you can hear.\n" +
			"\n" +
			"Use your sense of hearing like a radar beam...searching out distant sounds and following them for a few seconds.\n" +
			"\n" +
			"Move your attention from sound to sound...without trying to identify the source.\n" +
			"\n" +
			"Gradually bring your attention to closer sounds...to sounds nearby...and then to sounds closest to you.\n" +
			"\n" +
			"Become aware of the existence of your physical body.\n" +
			"\n" +
			"Feel yourself from within your body.\n" +
			"\n" +
			"Sense your relationship to the space surrounding you.\n" +
			"\n" +
			"Now focus your total awareness on your physical body.\n" +
			"\n" +
			"Keep your body as still as possible...if you need to make any movements to position yourself differently, please make them now. Give yourself the time to now tune into your body.\n" +
			"\n" +
			"Begin to notice the parts of your body that are holding tension, such as your jaw, neck and shoulders...even tense muscles in your calves.\n" +
			"\n" +
			"Feel or imagine that the tension in your body, and the feelings of fatigue associated with it, are flowing out on each exhale and that, on each inhale, you are breathing in energy, vitality, and relaxation. If you feel pressure or tension anywhere, imagine those areas softening...\n" +
			"\n" +
			"Allow yourself to let go of any thoughts and feelings about the past or the future.  Let everything fade into the background but your body. Agree to meet what you find in your body with friendliness.\n" +
			"\n" +
			"Now as you lie in your body, become aware of all the meeting points between your body and its surroundings.\n" +
			"\n" +
			"Notice those parts of your body that are in contact with your chair, bed or mat.\n" +
			"\n" +
			"Become aware of your breath. Become aware of your deep, natural, easy, spontaneous breath.\n" +
			"\n" +
			"As you continue to listen to my words, remain conscious of your breath. \n" +
			"\n" +
			"The practice of Body Scan begins now...say mentally to yourself: \"I am going to practice Body Scan. I will not sleep. I am going to practice Body Scan.\" \n" +
			"\n" +
			"This is the time to make a resolve. Consider the positive outcome you are hoping for by doing this program. A simple resolve. Say your resolve clearly with feeling and awareness...three times.\n" +
			"\n" +
			"Now, gently return your attention to your breathing, your natural breathing.\n" +
			"\n" +
			"As you begin to feel comfortable and relaxed, imagine you're taking a tour of your body, looking to see what's there today. Simply notice and experience your body parts one by one.\n" +
			"\n" +
			"Direct your attention to your right hand. Tune into any sensations in that part of your body while remaining aware of your breathing.\n" +
			"\n" +
			"Concentrate on: your right elbow\n" +
			"\n" +
			"your right upper arm\n" +
			"\n" +
			"your right shoulder\n" +
			"\n" +
			"your right armpit\n" +
			"\n" +
			"the right side of your waist\n" +
			"\n" +
			"your right hip\n" +
			"\n" +
			"your right thigh\n" +
			"\n" +
			"your right knee\n" +
			"\n" +
			"your right calf muscle\n" +
			"\n" +
			"your right ankle\n" +
			"\n" +
			"your right heel\n" +
			"\n" +
			"the sole of your right foot\n" +
			"\n" +
			"the top of your right foot\n" +
			"\n" +
			"your right big toe\n" +
			"\n" +
			"your second toe\n" +
			"\n" +
			"your third toe\n" +
			"\n" +
			"your fourth toe\n" +
			"\n" +
			"your pinky toe.\n" +
			"\n" +
			"Now put your attention on parts of the left side of your body, starting with:\n" +
			"\n" +
			"the thumb on your left hand\n" +
			"\n" +
			"your index finger\n" +
			"\n" +
			"your middle finger\n" +
			"\n" +
			"your ring finger\n" +
			"\n" +
			"your pinky\n" +
			"\n" +
			"the palm of your left hand\n" +
			"\n" +
			"the back of your hand\n" +
			"\n" +
			"your left wrist\n" +
			"\n" +
			"your left lower arm\n" +
			"\n" +
			"your left elbow\n" +
			"\n" +
			"your left upper arm\n" +
			"\n" +
			"your left shoulder\n" +
			"\n" +
			"your left armpit\n" +
			"\n" +
			"the left side of your waist\n" +
			"\n" +
			"your left hip\n" +
			"\n" +
			"your left thigh\n" +
			"\n" +
			"your left knee\n" +
			"\n" +
			"your left calf muscle\n" +
			"\n" +
			"your left ankle\n" +
			"\n" +
			"your left heel\n" +
			"\n" +
			"the sole of your left foot\n" +
			"\n" +
			"the top of your left foot\n" +
			"\n" +
			"your left big toe\n" +
			"\n" +
			"your second toe\n" +
			"\n" +
			"your third toe\n" +
			"\n" +
			"your fourth toe\n" +
			"\n" +
			"your pinky toe.\n" +
			"\n" +
			"Now focus on your right shoulder, your left shoulder, your right shoulder blade, your left shoulder blade, your pelvis from right to left, your spine...your whole back...\n" +
			"\n" +
			"Now concentrate on:\n" +
			"\n" +
			"the top of your head\n" +
			"\n" +
			"your forehead\n" +
			"\n" +
			"your right eyebrow\n" +
			"\n" +
			"your left eyebrow\n" +
			"\n" +
			"the center of your eyebrows\n" +
			"\n" +
			"your right eyelid\n" +
			"\n" +
			"your left eyelid\n" +
			"\n" +
			"your right eye\n" +
			"\n" +
			"your left eye\n" +
			"\n" +
			"your right ear\n" +
			"\n" +
			"your left ear\n" +
			"\n" +
			"your right cheek\n" +
			"\n" +
			"your left cheek\n" +
			"\n" +
			"your nose\n" +
			"\n" +
			"the tip of your nose\n" +
			"\n" +
			"your right nostril\n" +
			"\n" +
			"your left nostril\n" +
			"\n" +
			"your upper lip\n" +
			"\n" +
			"your lower lip\n" +
			"\n" +
			"your chin\n" +
			"\n" +
			"your jaw\n" +
			"\n" +
			"your throat\n" +
			"\n" +
			"your right collarbone\n" +
			"\n" +
			"your left collarbone\n" +
			"\n" +
			"the right side of your chest\n" +
			"\n" +
			"the left side of your chest\n" +
			"\n" +
			"the middle of your chest\n" +
			"\n" +
			"your navel\n" +
			"\n" +
			"your upper abdomen\n" +
			"\n" +
			"your lower abdomen.\n" +
			"\n" +
			"Your whole right leg\n" +
			"\n" +
			"your whole left leg\n" +
			"\n" +
			"both legs together\n" +
			"\n" +
			"your whole right arm\n" +
			"\n" +
			"your whole left arm\n" +
			"\n" +
			"both arms together\n" +
			"\n" +
			"your whole back\n" +
			"\n" +
			"your whole front\n" +
			"\n" +
			"your whole head, together\n" +
			"\n" +
			"legs, arms, back, front, head, together...\n" +
			"\n" +
			"your whole body together...\n" +
			"\n" +
			"your whole body together...\n" +
			"\n" +
			"your whole body together.\n" +
			"\n" +
			"Now remember your resolve, repeat the same one you made at the beginning of the practice, using the same words and with the same attitude. Repeat your resolve now three times with feeling and emphasis.\n" +
			"\n" +
			"If you wish, you may finish your Body Scan now.\n" +
			"\n" +
			"At the sound of the bell, gradually return to a wakeful state.\n" +
			"\n" +
			"Become aware of your breathing.\n" +
			"\n" +
			"Then lie quietly for a few moments, taking your time to slowly open your eyes.\n" +
			"\n" +
			"You can also choose to repeat one more complete round.\n" +
			"\n" +
			"This time, taking a slower tour of your body, focusing on the sensations you feel in each part of your body, heaviness and lightness, warmth and coldness...tension and relaxation.\n" +
			"\n" +
			"Now let's begin a slower Body Scan.\n" +
			"\n" +
			"Begin by focusing again on the right side of your body. This time feel the sensations of each body part starting with:\n" +
			"\n" +
			"the thumb on your right hand\n" +
			"\n" +
			"sense your right index finger\n" +
			"\n" +
			"your middle finger\n" +
			"\n" +
			"your ring finger\n" +
			"\n" +
			"your right pinky\n" +
			"\n" +
			"the palm of your right hand\n" +
			"\n" +
			"the back of your hand\n" +
			"\n" +
			"your whole right hand.\n" +
			"\n" +
			"As you experience other body parts, notice their sensations.\n" +
			"\n" +
			"Feel the sensations in your right wrist\n" +
			"\n" +
			"your right lower arm\n" +
			"\n" +
			"your right elbow\n" +
			"\n" +
			"your right upper arm\n" +
			"\n" +
			"your right shoulder\n" +
			"\n" +
			"your right underarm\n" +
			"\n" +
			"Do you feel these sensations as energy, tingling, vitality?\n" +
			"\n" +
			"Sense the right side of your waist\n" +
			"\n" +
			"your right hip\n" +
			"\n" +
			"your right thigh\n" +
			"\n" +
			"your right knee\n" +
			"\n" +
			"your right calf muscle\n" +
			"\n" +
			"Do you notice warmth or coldness as you feel these body parts? \n" +
			"\n" +
			"Sense your right ankle\n" +
			"\n" +
			"your right heel\n" +
			"\n" +
			"the sole of your right foot,\n" +
			"\n" +
			"the top of your right foot\n" +
			"\n" +
			"your right big toe\n" +
			"\n" +
			"your second toe\n" +
			"\n" +
			"your third toe\n" +
			"\n" +
			"your fourth toe\n" +
			"\n" +
			"your pinky toe...\n" +
			"\n" +
			"Now focus on the various sensations within the parts of the left side of your body, beginning with:\n" +
			"\n" +
			"the thumb on your left hand\n" +
			"\n" +
			"your left  index finger\n" +
			"\n" +
			"your middle finger\n" +
			"\n" +
			"your ring finger\n" +
			"\n" +
			"your left pinky\n" +
			"\n" +
			"Is there a heaviness or lightness in the...?\n" +
			"\n" +
			"palm of your left hand\n" +
			"\n" +
			"back of your left hand\n" +
			"\n" +
			"your  left wrist\n" +
			"\n" +
			"your left lower arm\n" +
			"\n" +
			"your left elbow\n" +
			"\n" +
			"your left upper arm\n" +
			"\n" +
			"Is there a sense of tension or relaxation in...?\n" +
			"\n" +
			"your left shoulder\n" +
			"\n" +
			"your left underarm\n" +
			"\n" +
			"the left side of your waist\n" +
			"\n" +
			"your left hip\n" +
			"\n" +
			"your left thigh\n" +
			"\n" +
			"Sensations can be felt as energy, tingling, or vitality.\n" +
			"\n" +
			"Do you notice any of these in...?\n" +
			"\n" +
			"your left knee \n" +
			"\n" +
			"your left calf muscle\n" +
			"\n" +
			"your left ankle\n" +
			"\n" +
			"your left heel\n" +
			"\n" +
			"Feel the sensations in the sole of your left foot\n" +
			"\n" +
			"the top of your left foot\n" +
			"\n" +
			"your left big toe\n" +
			"\n" +
			"your left second toe\n" +
			"\n" +
			"your left third toe,\n" +
			"\n" +
			"fourth toe\n" +
			"\n" +
			"your left pinky toe\n" +
			"\n" +
			"Be aware of the sensations you are now feeling in...\n" +
			"\n" +
			"your right shoulder\n" +
			"\n" +
			"your left shoulder\n" +
			"\n" +
			"your right shoulder blade\n" +
			"\n" +
			"your left shoulder blade\n" +
			"\n" +
			"your pelvis, from the right to the left side\n" +
			"\n" +
			"your spine\n" +
			"\n" +
			"the whole of your back together, sensing heaviness...warmth...\n" +
			"\n" +
			"Enjoy experiencing the sensations of these parts of your head:\n" +
			"\n" +
			"the top of your head\n" +
			"\n" +
			"your forehead\n" +
			"\n" +
			"your right eyebrow\n" +
			"\n" +
			"your left eyebrow\n" +
			"\n" +
			"the center of your brow\n" +
			"\n" +
			"your right eyelid\n" +
			"\n" +
			"your left eyelid\n" +
			"\n" +
			"your right eye\n" +
			"\n" +
			"your left eye\n" +
			"\n" +
			"your right ear\n" +
			"\n" +
			"your left ear\n" +
			"\n" +
			"your right cheek\n" +
			"\n" +
			"your left cheek\n" +
			"\n" +
			"your nose\n" +
			"\n" +
			"the tip of your nose\n" +
			"\n" +
			"your right nostril\n" +
			"\n" +
			"your left nostril\n" +
			"\n" +
			"your upper lip\n" +
			"\n" +
			"your lower lip\n" +
			"\n" +
			"...especially feeling a sense of well-being around your mouth and eyes.\n" +
			"\n" +
			"These are areas intrinsic to smiling, to promote health and happiness.\n" +
			"\n" +
			"And continue. Notice the different types of energy you feel, like tingling or aliveness, in:\n" +
			"\n" +
			"your chin\n" +
			"\n" +
			"your jaw\n" +
			"\n" +
			"your throat\n" +
			"\n" +
			"your right collarbone\n" +
			"\n" +
			"your left collarbone\n" +
			"\n" +
			"your right chest\n" +
			"\n" +
			"your left chest\n" +
			"\n" +
			"the middle of your chest\n" +
			"\n" +
			"your navel\n" +
			"\n" +
			"your upper abdomen\n" +
			"\n" +
			"your lower abdomen.\n" +
			"\n" +
			"Now feel the sensations throughout whole body parts:\n" +
			"\n" +
			"your whole right leg\n" +
			"\n" +
			"your whole left leg\n" +
			"\n" +
			"both legs together\n" +
			"\n" +
			"your whole right arm\n" +
			"\n" +
			"your whole left arm\n" +
			"\n" +
			"both arms together\n" +
			"\n" +
			"your whole back\n" +
			"\n" +
			"your whole front\n" +
			"\n" +
			"your whole head.\n" +
			"\n" +
			"Now feel the sensations of all of these parts together... your legs, arms, back, front, head. Feel all of the parts of your body at the same time. Sense the feelings of the parts of your entire body and how these sensations exist together with one another.\n" +
			"\n" +
			"Now feel the skin around the whole body. Notice the sensations on your skin: temperature, texture...\n" +
			"\n" +
			"Now feel your whole body at once and completely relaxed. \n" +
			"\n" +
			"Note the intense difference between the way your body felt before - tensed and stressed, and now - relaxed and refreshed. Noticing this difference will help you to become more aware of stress as it builds up. When practiced regularly this meditation exercise will change the way you feel from one day to the next.\n" +
			"\n" +
			"Again, remember your resolve.\n" +
			"\n" +
			"Repeat the resolve you made at the beginning of the practice, using the same words and with the same attitude. Say your resolve now three times, with feeling and emphasis.\n" +
			"\n" +
			"Gradually become aware of your external environment\n" +
			"\n" +
			"Return to your normal state of awareness\n" +
			"\n" +
			"Start making small movements and stretch yourself in preparation for sitting, taking your time to sit up, slowly." +
			"\n" + "\n";
		
		// Returns the assembled script unchanged; callers that need the closing bell sentence must
		// append it themselves, as LayoutPage does.
		return textBoxText;
	}

	/// <summary>
	/// Sets up page content and session state; the graphLayout and initBy arguments are accepted to
	/// match the override signature but are not read here, so this page initializes the same way
	/// however it was reached.
	/// </summary>
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// Fetches the page image through the shared ResourceLoader by its resource path; whatever
		// Get returns, including null, is stored as-is in the inherited mainImage.
		mainImage = ResourceLoader.Instance.Get("images/Fotolia_6331885_X");

		// The null test comes first so IsConnected is never called on a missing client; when there
		// is no client or it is not connected, no session is started and the user's recording flag
		// is left untouched, so the page still works offline.
		if (SVClient.instance != null && SVClient.instance.IsConnected())
		{
			// The session type and the "Body Scan" label are set before SVSessionStart, so they
			// are in place when the session begins.
			SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, "Body Scan");
			// Starts the session tagged with the product ID taken from the ProjectSettings
			// singleton.
			SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
			// Marks the active user as recording for as long as this page's session runs;
			// CleanupPage sets it back to false under the same connection check.
			// ActiveUser.instance is used without a null check, so it must exist whenever the
			// client is connected.
			ActiveUser.instance.SetRecordingSession(true);
		}

		// Audio is requested whether or not a client is connected, so the spoken Body Scan plays
		// even when no session is recorded.
		playAudio = true;
		// Selects the Body Scan entry of the coach playlist as the track this page plays.
		audioPlaylistItem = CoachAudioPlaylist.Item.BodyScan;
	}

	/// <summary>
	/// Fills the visible text fields; it rebuilds the full script on each call rather than caching
	/// it.
	/// </summary>
	public override void LayoutPage()
	{
		// Resources.Load looks the font up by path under a Resources folder; if no asset exists
		// there, it returns null and the style gets a null font. If an asset of another type
		// exists at that path, the explicit cast to Font throws an InvalidCastException.
		textBoxTextStyle.font = (Font)Resources.Load ("Fonts/DIN 22");

		titleText = "Body Scan";
		// The closing bell sentence is appended here instead of living in GetTextBoxText, so other
		// callers of the static method get the script without it. Because the script ends in
		// "\n\n", the sentence lands after a blank line as its own paragraph.
		textBoxText = GetTextBoxText() + "Soon you will hear the sound of a bell to signal the end of the Body Scan workshop. Please use the sound of the bell to gently bring this practice to a close, opening your eyes, taking with you a relaxed and refreshed feeling.";
	}

	/// <summary>
	/// An empty override, so this page adds no drawing or input handling in this hook. Because base
	/// is not called, whatever PageBase's own version would do is not run for this page either.
	/// </summary>
	public override void PassOnGUIPage()
	{
	}

	/// <summary>
	/// Tears down the page, first the shared base cleanup and then the session opened in InitPage.
	/// </summary>
	public override void CleanupPage()
	{
		// Base cleanup runs before the session is stopped, so anything the base releases is gone
		// by the time SVSessionStop is called.
		base.CleanupPage();

		// Uses the same null-then-connected guard as InitPage. The stop depends on the connection
		// state at cleanup time, not on whether InitPage actually started a session.
		if (SVClient.instance != null && SVClient.instance.IsConnected())
		{
			// Ends the techniques session that InitPage started with SVSessionStart.
			SVClient.instance.SVSessionStop();
			// Clears the recording flag set in InitPage, so the active user is no longer marked as
			// recording once the page is gone.
			ActiveUser.instance.SetRecordingSession(false);
		}
	}
}
