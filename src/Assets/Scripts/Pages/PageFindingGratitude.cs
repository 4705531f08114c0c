/*
 * Presents the gratitude and trust guided practice with coach audio and, when the client is
 * connected, records it as a Techniques session. InitPage picks the image, starts the session and
 * flags the user as recording, then turns on audio and selects the matching playlist item.
 * LayoutPage assembles the long script text. CleanupPage runs base cleanup first, then stops the
 * session and clears the recording flag. The start in InitPage and the stop in CleanupPage bracket
 * the page's lifetime.
 */
using UnityEngine;

public class PageFindingGratitude : PageBase
{
   public PageFindingGratitude()
      : base()
   {
   }

   public override void InitPage( GraphLayoutImpl graphLayout,
                                  PageNav.InitBy initBy)
   {
      // This is the same image asset used by the grounding, relaxation and extended mindfulness
      // pages.
      mainImage = ResourceLoader.Instance.Get( "images/Fotolia_6331885_X" ) as Texture;

      // Without a client instance or a connection, the page still shows its text and plays audio,
      // but nothing is recorded.
      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         // The session type is set before SVSessionStart is called, so the label is in place ahead
         // of the start.
         SVClient.instance.SVSetSessionType( SVClient.SessionType.Techniques, "Finding Gratitude" );
         SVClient.instance.SVSessionStart( ProjectSettings.Instance.ProductID );
         // This flag stays set until CleanupPage clears it.
         ActiveUser.instance.SetRecordingSession( true );
      }

      // Turns on page audio and selects the FindingGratitudeAndTrust playlist entry, which matches
      // the practice shown in the text box.
      playAudio = true;
      audioPlaylistItem = CoachAudioPlaylist.Item.FindingGratitudeAndTrust;
   }

   public override void LayoutPage()
   {
      // The font is loaded again on every layout pass rather than kept between passes.
      textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

      titleText = "Finding Gratitude and Trust";

      // The script is built in four parts. This assignment starts it, and three appends follow,
      // each adding more paragraphs separated by blank lines.
      textBoxText = "FINDING GRATITUDE AND TRUST\n\nEmotions are quite interesting. You know that they can vary tremendously: you can feel happy, peaceful, sad, angry, etc.\n\nBut you also know how powerful your emotions are. They can actually direct your body and put it into different states. For instance, when a situation in your life is challenging, it may trigger you to feel stressed-out. That emotion will then direct your body into a stressful state. And if you feel at ease, your body will then be directed into a state of ease.\n\n";

      // This part ends without a trailing break, so the next part begins with its own blank line.
      textBoxText += "With training, you can intentionally shift your emotions so that your body can be brought into a state of ease. This will get you through your day with more energy, fewer errors, and more productivity...even if you are experiencing external circumstances that are difficult for you.\n\nChanging your emotional state is really about shifting your attention from a negative viewpoint to a positive viewpoint, and then noticing the feelings you begin to experience after deciding to shift your attention to a positive viewpoint.\n\nA wonderful positive viewpoint you can shift your attention to is gratitude. It is often associated with being thankful for the goodness in your life. You can even feel grateful for the challenging lessons that life sometimes brings.\n\nReflect on what gratitude means to you. Does it include appreciation? Thankfulness? Do you see gratitude as being a mental, emotional, physical or spiritual experience?\n\nGratitude has been recognized for centuries, by every culture, as one of the most powerful human emotions. Gratitude is also an attitude that can be used to change emotional states.\n\nTo shift to a state of gratitude, think of a time, a place, a person, a pet...something or someone that brings you comfort. Sense the comfort that it brings you and then feel the emotion of gratitude or love for that person or thing.";

      // Contains the counted heart-breathing cycles from 5 down to 1. Like the previous part, it
      // ends without a line break, and the next append supplies one.
      textBoxText += "\n\nGently allow the thought of the person, place or object to fade out as you enjoy maintaining your attention on this positive feeling.\n\nWhere in your body are you feeling this gratitude? Is it soft or exhilarating? Is it accompanied by a feeling of love or happiness? Does it make you want to smile?\n\nNow think of other things or people in your life that you are grateful for. Each time you realize one, start to focus on the many positive feelings gratitude produces in you. \n\nThe more you practice shifting your attention to a positive emotion and thought of gratitude, the easier and more gratifying it will become. So practice finding gratitude often.\n\nAnother powerful way to change your emotional state is to observe when you are feeling either doubt or trust in any given moment. Consider what doubt and trust mean to you.\n\nDoubt leads us to fear, panic, suspicion, and bitterness. Trust, however, leads us towards possibility, creative thinking and joy in our living. Learning how to hold a deep sense of trust, even in doubtful situations, can help you cope more effectively with stress.\n\nSo, now let's re-experience a state of gratitude for whatever you realized brings you comfort. Stop and let go of daily hassles and worries. Gently allow the thought of what brings you comfort to fade out and maintain that feeling of gratitude and any other positive emotions, like love and happiness, it is producing in you.\n\nMake a decision to take mini breaks throughout the day so that you can cultivate the state of gratitude in your daily life.\n\nBringing your attention back to your heart, while consciously breathing into it, may help you to cultivate gratitude. Let's practice this.\n\nShift your attention to your heart. We'll count a few breath cycles backward, while you focus on the feelings in your heart. Imagine exhaling and inhaling through your heart...\n\n5, breathing in... 5, breathing out... 4, breathing in... 4, breathing out... 3, breathing in... 3, breathing out... 2, breathing in... 2, breathing out... 1, breathing in... 1, breathing out\n\nNow experience a feeling of openness and acceptance for loved ones in your life in general.";

      // Closing part of the script, which carries the feeling back into daily activities.
      textBoxText += "\n\nThink of a special someone that you love unconditionally and concentrate on the feeling that focusing on that person gives you...it can be a child or your pet...feel the love and openness towards this being.\n\nVisualize a special encounter and maintain your attention on the positive feeling and joy of being in that moment. Can you feel gratitude for this encounter?\n\nTake a moment or two to let these feelings settle in and feel them permeating through your entire body. Realize that you can create these feeling and this state at will. Imagine sharing this feeling of gratitude with people you appreciate.\n\nAs you now gradually begin to return to your daily activities, carry this feeling of gratitude, love and trust with you and find moments when you can enjoy gently radiating them out to others.";
   }

   public override void PassOnGUIPage()
   {
   }

   public override void CleanupPage()
   {
      // Base cleanup runs before the session is stopped.
      base.CleanupPage();

      // The connection is checked again here rather than remembered from InitPage. If the
      // connection is lost between the two, neither the stop call nor the flag reset happens.
      if ( SVClient.instance != null && SVClient.instance.IsConnected() )
      {
         SVClient.instance.SVSessionStop();
         ActiveUser.instance.SetRecordingSession( false );
      }
   }
}
