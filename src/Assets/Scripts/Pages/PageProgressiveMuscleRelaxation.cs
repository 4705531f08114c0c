/*
 * Shows the Progressive Muscle Relaxation technique page and, while a session client is connected,
 * records it as a session. InitPage loads the header image, starts a "Techniques" session if the
 * client is connected, marks the user as recording and selects the PMR coach audio item.
 * LayoutPage sets the title and font, then builds the whole body by joining a warning and
 * introduction with three step texts. CleanupPage runs the base cleanup and, if still connected,
 * stops the session and clears the recording flag, so it closes what InitPage opened.
 */
using UnityEngine;

public class PageProgressiveMuscleRelaxation : PageBase 
{
    /// <summary>
    /// Both parameters are ignored, so the page does the same setup however it was reached.
    /// </summary>
    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        // The "as" cast gives null instead of throwing when the loaded object is not a Texture, so
        // mainImage may end up null.
        this.mainImage = ResourceLoader.Instance.Get ("images/Fotolia_6331885_X") as Texture;

		// The null check has to come first, because IsConnected is called on the instance. With no
		// client or no connection, no session is started and the page still works as plain
		// content.
		if (SVClient.instance != null && SVClient.instance.IsConnected ())
		{
			// The session type and its label are set before SVSessionStart, so the session starts
			// already tagged as this technique.
			SVClient.instance.SVSetSessionType (SVClient.SessionType.Techniques, "Progressive Muscle Relaxation");
			// The session is tied to the product ID from project settings, not to anything chosen
			// on this page.
			SVClient.instance.SVSessionStart (ProjectSettings.Instance.ProductID);
			// The recording flag is set only after the session start call. CleanupPage resets it
			// under the same connection check, so the two stay paired only while the connection
			// state does not change between init and cleanup.
			ActiveUser.instance.SetRecordingSession (true);
		}

        // Audio playback is requested together with the PMR playlist item, so the page's coach
        // audio is the PMR track.
        this.playAudio = true;
        this.audioPlaylistItem = CoachAudioPlaylist.Item.PMR;
    }

    public override void LayoutPage()
    {
        // The title is set here in layout, not in InitPage, so it is assigned again on every
        // layout pass.
        this.titleText = "Progressive Muscle Relaxation";
		// This loads the font through Unity's Resources.Load directly, unlike the image, which
		// goes through ResourceLoader. If the asset is missing or is not a Font, the cast leaves
		// the text box style with a null font.
		this.textBoxTextStyle.font = Resources.Load ("Fonts/DIN 22") as Font;
        // The first step is about tensing one muscle group, using the right hand for a ten-second
        // squeeze.
        string musclestep1 = @"Deliberately tensing muscle groups: The process of applying tension to a muscle is essentially the same, no matter which muscle group you are addressing. Let's begin with your right hand. First, focus your mind on that muscle group. Then inhale and simply squeeze your right hand, fully contracting but without straining yourself, for about 10 seconds. Avoid pressing tour nails too hard into the palms of your hands.";

        // The second step is about suddenly releasing the tension built in step one and noticing
        // the contrast.
        string musclestep2 = @"This is the best part because it is so pleasurable! Now focus on the muscles in your right hand you have been squeezing. When the 10 seconds are up, quickly and suddenly let go. Let all the tightness and pain flow out of the muscles as you exhale. Feel the muscles relax and become loose, tension flowing away like water from a faucet. Focus on and notice the difference between tension and relaxation.";

        // This verbatim string keeps its literal line breaks, so each blank line in the source
        // becomes a blank line in the displayed text. The doubled quotes ("") become single quote
        // characters, for example around one 1,000 and pump.
        string musclestep3 = @"Enjoy the feeling of letting go and focus on that feeling, here and now.

Now...Sit in a comfortable chair. Get as comfortable as possible, relaxing into the chair as deeply as you can. Loosen any tight clothing, take off your shoes if possible, and uncross your legs.

Think of a time when you were unusually relaxed and carefree. Take a deep breath; let it out slowly. Take another deep breath and let it out slowly...

What you'll be doing is alternately tensing and then relaxing specific groups of muscles. Once you have brought tension to a muscle group, and relaxed it, those muscles will feel more relaxed than before you performed this exercise. Concentrate on the feel of the muscles, specifically the contrast between tension and relaxation. In time, you will recognize tension in any specific muscle and be able to reduce that tension.

Let go of all muscles other than the specific group at each step. Remember to breathe effortlessly, without trying too hard. Breathe slowly and evenly and think only about the tension-relaxation contrast. Each tensing is for 10 seconds; tense a muscle group for 10 seconds, then relax that muscle group for 10 -15 seconds. Count ""one 1,000, two 1,000..."" until you have a feel for the time span.

You may spend about 10 minutes a day maintaining your proficiency by practicing the shortened form of the procedure, detailed at the end of this section.  Again, if you have problems with pulled muscles, broken bones, or any medical contraindication for physical activities, consult your doctor before engaging in Progressive Muscle Relaxation. 

Do the following sequence once a day if you can, until you feel you are able to control your muscle tensions.

Now let's begin with Progressive Muscle Relaxation:

Hands. Tense both hands into fists, making sure that all of your other muscles groups remain relaxed. 

Breathing slowly and evenly, count out the ten second time tension period: one 1000, two 1000, three 1000, four 1000, five 1000, six 1000, seven 1000, eight 1000, nine 1000, and ten 1000...

Now while exhaling relax both hands and let go. Notice the blood flow into your fingers...

Sense the pleasant heaviness and warming feeling of letting go.

Think about the relaxation tension contrast ...Extend your fingers...now relax, take a deep breath and while exhaling just let go.

Biceps and triceps. Locate your biceps, the muscle group found on the outer upper arms. Now tense your biceps (shake your hands to make sure you're not tensing them into a fist)...now relax...and let go.  Drop your arms to the chair. Really drop them.

Now locate your triceps - the muscle group under the upper arms. You can feel these muscles being used when you extend your arms behind you)...Tense your triceps and now relax and let go. Drop your arms and feel the ease in the muscles.

Shoulders. Pull your shoulders back (careful with this one)..now relax...and let go. Push the shoulders forward (hunch)...now exhale, relax and let go. Raise your shoulders as if to touch your ears. Relax and let go. Again, feel the pleasant feeling of letting go, of warmth and of heaviness.

Neck (side-to-side). With the shoulders straight and relaxed, turn your head gently and slowly to the right, as far as you can...now relax and let go. Turn to the left; relax and let go. Continue breathing slowly and evenly.

Neck (forward). Dig your chin into your chest...now relax, let go and slowly return your head to its original position. (Avoid bringing your head back, as you can risk damage to your neck.)

Mouth. Take two deep inhales and exhales...then open your mouth as wide as possible...now relax. Bring your lips together and purse them as tightly as possible...now relax. 

The next steps for tongue and eyes are optional:

Tongue (extended and retracted). With mouth open, extend the tongue as far as possible...now relax, letting your tongue sit in the bottom of your mouth. Bring your tongue back in your throat as far as possible...now relax.

Tongue (roof and floor). Dig your tongue into the roof of your mouth...now relax. Dig it into the bottom of your mouth...now relax.

Eyes. Open eyes wide as possible, furrowing your brow...now relax. Close your eyes tightly...now relax. Make sure you completely relax the eyes, forehead, and nose after each time you create tension.

And now...Breathing. Take a deep breath - and then take a little more...now let it out and breathe normally for 15 seconds. Let all the breath in your lungs out - and then a little more...now inhale and breathe normally for 15 seconds.

Back. With shoulders resting on the back of the chair, push your body forward so that your back is arched...now relax and let go. Be very careful with this one: Make sure not to try too hard and only arch your back as far as your flexibility permits.

Buttocks. Tense the buttocks tightly and raise pelvis slightly off chair...now relax and let go. Dig your pelvis into your chair...now relax and let go.

Thighs: Extend your legs and raise them about 6” off the floor or footrest, without tensing your stomach. Exhale...Relax and let go. Dig your heels into the floor or foot rest...now relax and let go.

Stomach. Pull in your stomach as far as possible...now relax completely. Push out the stomach. Tense your stomach as if you were preparing for a punch in the gut. Remember to keep breathing...now relax and let go.

Calves and feet. Point the toes (without raising the legs)...now relax and let go. Point the feet up as far as possible. Beware of cramps. If you get them or feel them coming on, shake them loose. Now exhale, relax and let go. Breathe slowly and evenly. Notice the contrast between when you are tensing and when you are relaxing.

Toes. With legs relaxed, dig your toes into the floor...now relax and let go. Bend the toes up as far as possible...now, while exhaling, relax and let go.

Now just relax for a while. Mentally scan your body for tension, beginning at the top of the head and slowly moving down to your toes. Notice any residual tension in each area you have just tensed and relaxed. If you find an area that remains tense, just tighten those muscles for a few seconds, and then on the exhale, again relax and let go.

Visualize a pleasant wave of relaxation flowing from your head to your forehead, to your eyebrows, your eyelids, your jaw, your chin, your neck, your hands, your arms, your torso, your legs, your feet, and your toes. Everywhere the wave of relaxation has flowed, relaxation is present instead of the tension that was there before...experience a pleasant feeling of letting go, peacefulness. Stay and enjoy this state for a few more moments.

As your days of practice progress, you may wish to work only with muscle groups that appear to be a problem for you. Once you have become able to recognize your own areas of tension, which can happen in just a few weeks, you need only focus on and work with those muscle groups that you find to be tense.

These exercises may not eliminate all your tension, but what they can do is increase your awareness of when your tension arises so that you that can then do something immediate to relieve it. When you notice an area of your body is tense, you can 'tense-relax' away the tension or just acknowledge it and let it go! 

To move into the day from this relaxation state, just ""pump"" your palms for a few times, take a deep breath, open your eyes, and stretch your arms. Sit for a moment and take this pleasant feeling with you for the rest of the day.";
        // The body is one string built in a fixed order: warning and introduction, step one
        // heading, musclestep1, step two heading, musclestep2, step three heading, musclestep3.
        // The pieces are separated by "\n\n". The introduction is a regular string, so it uses \n
        // escapes, while the step strings carry real line breaks, and both show up as paragraph
        // breaks.
        this.textBoxText = "PROGRESSIVE MUSCLE RELAXATION\n\nBefore practicing PMR you should consult your physician if you have a history of serious injuries, muscle spasms, neck or back problems. The deliberate muscle tensing of the PMR procedure could exacerbate any of these pre existing conditions. Progressive muscle relaxation is a wonderful, research-based way to get rid of tension accumulating in your body. It's been shown to have numerous health benefits.\n\nLet's explore this technique now.\n\nThere are three steps to the Progressive Muscle Relaxation procedure.\n\nLet's start with the first step:\n\n" + musclestep1 + "\n\nNow let's add the second step of Progressive Muscle Relaxation: Releasing the induced tension.\n\n" + musclestep2 + "\n\nAnd finally, we'll start the third step: Letting go of any residual tension.\n\n" + musclestep3;
        // mainText is cleared, so all of the page's reading content is in textBoxText alone.
        this.mainText = string.Empty;
    }

    /// <summary>
    /// Empty override: nothing extra is drawn per GUI pass, and since base is not called, any
    /// PageBase behaviour for this hook is skipped.
    /// </summary>
    public override void PassOnGUIPage()
    {
    }

    public override void CleanupPage()
    {
        // Base cleanup runs before the session is stopped, so the shared page teardown happens
        // whether or not a session was recording.
        base.CleanupPage();
        // Same guard as in InitPage: with no instance or no connection, nothing is stopped and the
        // recording flag is left as it was.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            // The session is stopped before the recording flag is cleared, the same order InitPage
            // uses when it starts the session and then sets the flag.
            SVClient.instance.SVSessionStop();
            ActiveUser.instance.SetRecordingSession(false);
        }
    }
}
