/*
 * Shows a guided visualisation page with a fixed image, a long script in the text box and a coach
 * audio track. While a connected SVClient exists, the time on the page is recorded as a techniques
 * session named "Safe Place". InitPage opens that session and flags the user as recording, and
 * CleanupPage closes it and clears the flag, so the two form a pair. When there is no client
 * instance or it is not connected, the page still shows and plays its audio, but nothing is
 * recorded.
 */
using UnityEngine;

public class PageSafePlace : PageBase
{
    public PageSafePlace()
    {
    }

    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        mainImage = (Texture)ResourceLoader.Instance.Get("images/Fotolia_6331885_X");

        // The connection test guards all three calls. Session type and name are set before
        // SVSessionStart is called, the same order PageSlowBreathing.NavNext uses.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSetSessionType(SVClient.SessionType.Techniques, "Safe Place");
            SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
            ActiveUser.instance.SetRecordingSession(true);
        }

        // play the audio file
        playAudio = true;
        // Nothing in this class starts playback itself; it only raises the flag and picks the
        // SafePlace playlist item.
        audioPlaylistItem = CoachAudioPlaylist.Item.SafePlace;
    }

    public override void LayoutPage()
    {
        titleText = "Safe Place";
        // The font is loaded from Resources on every layout pass and assigned to the text box
        // style before the script is set.
        textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 22");
        // The script is one concatenated string in which each \n\n pair makes a paragraph break,
        // and its heading repeats titleText in capitals.
        textBoxText = "SAFE PLACE\n\n" + 
        "Take a moment to picture a scene that symbolizes comfort, relaxation, safety, " +
        "warmth, and the absence of outside pressures. Choose a scene that could create a " +
        "feeling of peacefulness and serenity for you. It can be somewhere you have been...or " + 
        "it could be a place you now imagine. Feel free to use whatever environment works for you...some people choose" +
        " their bedroom, a beach, or a scenic view...being sure the place feels peaceful " +
        "and safe to you.\n\nTake a moment to close your eyes and picture yourself in your peaceful spot." + 
        
        "\n\nNow imagine you are a movie director. Take a few moments to create the scene for your safe place." + 
        " Develop all your senses within this scene, adding as many details as you like to make this image as" + 
        " vivid as possible.\n\nVisualize: Visualize your entire Safe Place. As you gaze around you," + 
        " can you notice any colors or shapes in your peaceful spot.\n\nListen. Use your imagination to begin listening" + 
        " to the sounds in your special place. Can you sense the quality of the sounds that are here? Are they loud or" + 
        " soft? Enjoy the vibrations that these sounds make!" +

        "\n\nTaste and smell:  Now imagine your world has various scents. Are any of these fragrances pleasantly" + 
        " familiar to you?\n\nFeel the aromas around you moving through your mouth and nose, developing depth and comforting you." +

        "\n\nFeel: Now get in touch with the feelings this world produces in you. What satisfying sensations are you" + 
        " experiencing within your body when you are in your serene place? Feel the temperature and quality of the air" + 
        " on your skin as you relax into your comfortable spot. Enjoy any feelings of contentment that you may now feel." +
        " While being in this wonderful place, what pleasurable emotions have been arising? Enjoy the feeling of relaxing" +
        " into your special world." +

        "\n\nRelax and enjoy." +

        "\n\nIf you notice any unwanted thoughts or feelings, acknowledge them. Then simply let them go. " +
        "Attach them to a leaf floating away, downstream, or to a bird flying off, over the horizon... and then " +
        "return to experiencing the wonders of your world." +

        "\n\nRelax and enjoy." +

        "\n\nThis is your own safe place." +

        "\n\nStaying with the special feelings you have created, perhaps calm and relaxed feelings, keep your eyes" +
        " closed while returning to this room. Begin to realize that you can stay connected to these feelings; they are yours." +
        " Perhaps you can even sense the essence of that serene place, wherever you are. When you are ready, preserving the " +
        "feelings and state that you created within you, slowly open your eyes." +

        "\n\nThis safe place, this peaceful feeling, is always a part of you. Remember, you can always call it forth, " +
        "create it again, and feel it anytime during the day, wherever you are. Enjoy creating relaxation in your life!";
        // mainText is emptied so only the text box carries the script on this page.
        mainText = string.Empty;
    }

    /// <summary>
    /// Left empty because this page adds nothing to the GUI pass.
    /// </summary>
    public override void PassOnGUIPage()
    {
    }

    public override void CleanupPage()
    {
        // The base cleanup runs first, before the session is stopped.
        base.CleanupPage();

        // The connection is checked again rather than remembered from InitPage. If the client
        // dropped in between, no stop is sent and the recording flag is left as it was.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSessionStop();
            ActiveUser.instance.SetRecordingSession(false);
        }
    }
}
