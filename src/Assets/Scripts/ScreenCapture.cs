/*
 * Captures the whole screen as a PNG, hands it to SVClient for saving, and shows a short centered
 * message when SVClient reports the save. One persistent instance runs everything from Update; it
 * is created on first access to Instance or adopted in Awake. Pressing P or calling Save starts
 * the TakeScreenShot coroutine, and takingScreenShot lets only one capture run at a time. The
 * saved message arrives through ScreenshotSavedEvent, which CheckSubscription attaches before each
 * capture. layoutFlags marks which boxes need new rectangles: Update runs Layout while any flag is
 * set and advances the message's Visible, FadingOut, Hidden timer, and OnGUI draws the message.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Places where screenshots are taken and saved:
///   - Session Review
///   - Coach
///   - Graph Training
/// </summary>
public class ScreenCapture : MonoBehaviour
{
    /// <summary>
    /// Bit flags for the pieces whose rectangles Layout must recompute; All is the union of both
    /// bits, so a screen-size change requests both.
    /// </summary>
    [Flags]
    private enum LayoutFlags
    {
        None                         = 0,
        FirstScreenshotMessageBox    = 1,
        ScreenshotSavedMessage       = 2,
        All                          = 3
    }

    /// <summary>
    /// Starts as All so the first Update runs Layout; Layout clears each bit once it has handled
    /// that bit.
    /// </summary>
    private LayoutFlags layoutFlags = LayoutFlags.All;

    /// <summary>
    /// Visible lasts messageVisibilityTime seconds, then FadingOut lasts messageFadeOutTime
    /// seconds, then Hidden; OnGUI draws only in the first two.
    /// </summary>
    private enum MessageState
    {
        Hidden,
        FadingOut,
        Visible
    }

    /// <summary>
    /// Times are in seconds and are summed from Time.deltaTime; the font size is part of the font
    /// resource name in OnGUI.
    /// </summary>
    private const float messageFadeOutTime = 0.25f;
    private const float messageVisibilityTime = 0.75f;
    private const int messageFontSize = 38;
    /// <summary>
    /// Message box width as a fraction of screen width, e.g. 0.17 * 1920 = 326.4 pixels.
    /// </summary>
    private const float maxMessageBoxWidthPercent = 0.17f;
    private const float defaultMessageBoxOpacity = 0.5f;

    /// <summary>
    /// Set before a capture coroutine starts and cleared after the capture, so P presses or Save
    /// calls during a pending capture are ignored.
    /// </summary>
    private bool takingScreenShot = false;
    /// <summary>
    /// Non-null while the first-screenshot dialog is open; Update polls it for a button result.
    /// </summary>
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> firstScreenshotMessageBox;

    /// <summary>
    /// Last seen screen size; a mismatch in Update triggers a full relayout, so setting both to
    /// zero forces one.
    /// </summary>
    private int lastScreenWidth;
    private int lastScreenHeight;

    /// <summary>
    /// Tracks whether OnScreenshotSaved is attached to ScreenshotSavedEvent, so it is added once
    /// and removed in OnDestroy or when support ends.
    /// </summary>
    private bool isSubscribed = false;

    private MessageState messageState = MessageState.Hidden;
    private string messageText = string.Empty;
    /// <summary>
    /// A height of zero means there is nothing to draw; OnScreenshotSaved sets it to zero until
    /// Layout sizes the box for the new text.
    /// </summary>
    private Rect messageRect = new Rect(0f, 0f, 0f, 0f);
    private float messageTimer = 0f;
    private static readonly Color messageBoxBackgroundColor = new Color(0f, 0.8f, 0.4f, 1f);
    private static readonly Color messageBoxTextColor = Color.white;
    GUIStyle messageBoxStyle = null;

    /// <summary>
    /// Singleton state shared by Instance and Awake; isActiveInstance marks the component that owns
    /// the singleton, so Awake keeps that component.
    /// </summary>
    static private ScreenCapture instance = null;
    private bool isActiveInstance = false;
    static private GameObject instanceObject = null;

    private ScreenCapture()
    {

    }

    /// <summary>
    /// Removes the handler only if CheckSubscription attached it.
    /// </summary>
    void OnDestroy()
    {
        if (isSubscribed)
        {
            SVClient.instance.ScreenshotSavedEvent -= OnScreenshotSaved;
            isSubscribed = false;
        }
    }

    /// <summary>
    /// True only when SVClient exists, is connected and has mClinicalVersion set; captures and the
    /// event subscription depend on it.
    /// </summary>
    static public bool IsSupported
    {
        get
        {
            return ((SVClient.instance != null) && SVClient.instance.IsConnected() && SVClient.instance.mClinicalVersion);
        }
    }

    /// <summary>
    /// Lazily creates a persistent GameObject holding the component; AddComponent runs Awake, which
    /// already registers the new component as the instance.
    /// </summary>
    public static ScreenCapture Instance
    {
        get
        {
            if (instanceObject == null)
            {
                instanceObject = new GameObject("ScreenCapture Instance");
                DontDestroyOnLoad(instanceObject);
                instance = instanceObject.AddComponent(typeof(ScreenCapture)) as ScreenCapture;
                instance.isActiveInstance = true;
            }

            return instance;
        }
    }

    /// <summary>
    /// Adopts the first instance seen and keeps it across scene loads; a later copy is destroyed
    /// together with its GameObject.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instanceObject = this.gameObject;
            DontDestroyOnLoad(instanceObject);
            instance = this;
            this.isActiveInstance = true;
        }
        else if (!this.isActiveInstance)
        {
            Debug.Log("Destroying the ScreenCapture object's duplicate");
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Brings the subscription in line with IsSupported: attaches when supported and not yet
    /// attached, and detaches when support is lost.
    /// </summary>
    private void CheckSubscription()
    {
        if ((!this.isSubscribed) && IsSupported)
        {
            SVClient.instance.ScreenshotSavedEvent += OnScreenshotSaved;
            this.isSubscribed = true;
        }
        else if ((this.isSubscribed) && (!IsSupported))
        {
            SVClient.instance.ScreenshotSavedEvent -= OnScreenshotSaved;
            this.isSubscribed = false;
        }
    }

    void Update()
    {
        // A resize invalidates every cached rectangle, so every layout bit is set again.
        if ((lastScreenWidth != Screen.width) || (lastScreenHeight != Screen.height))
        {
            layoutFlags = LayoutFlags.All;
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
        }

        // Update message transitions.
        if (messageState == MessageState.Visible)
        {
            // E.g. after 0.75 s in Visible the state turns to FadingOut with the timer reset, and
            // 0.25 s later it turns to Hidden.
            messageTimer += Time.deltaTime;
            if (messageTimer >= messageVisibilityTime)
            {
                messageState = MessageState.FadingOut;
                messageTimer = 0f;
            }
        }
        else if (messageState == MessageState.FadingOut)
        {
            messageTimer += Time.deltaTime;
            if (messageTimer >= messageFadeOutTime)
            {
                messageState = MessageState.Hidden;
                messageTimer = 0f;
            }
        }

        // Update runs before OnGUI in a frame, so the rectangles are current when the message is
        // drawn.
        if (layoutFlags != LayoutFlags.None)
        {
            Layout();
        }

        // The P key captures without the first-screenshot dialog; Save passes true instead.
        if (Input.GetKeyDown(KeyCode.P) && !takingScreenShot && IsSupported)
        {
            takingScreenShot = true;
            StartCoroutine(TakeScreenShot(false));
        }

        // While the result is Closed the dialog stays open; any other button closes it, and
        // DontShowAgain also sets the user flag that TakeScreenShot checks.
        if (firstScreenshotMessageBox != null)
        {
            var result = firstScreenshotMessageBox.Value;
            if (result != DialogWindow.ButtonType.Closed)
            {
                if (result == DialogWindow.ButtonType.DontShowAgain)
                {
                    ActiveUser.instance.SetUserFlag("FirstScreenshot", 1); // dont show again
                }

                firstScreenshotMessageBox.Close();
                firstScreenshotMessageBox = null;
            }
        }
    }

    /// <summary>
    /// Creates or overwrites fileName; errors are logged and not thrown, and the finally block
    /// disposes the stream even when Write fails.
    /// </summary>
    private void WriteAllBytes(string fileName, byte[] bytes)
    {
        FileStream fs = null;
        try
        {
            fs = new FileStream(fileName, FileMode.Create);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }
        catch (Exception exception)
        {
            Debug.LogError("ScreenCapture.WriteAllBytes failed: " + exception.Message);
        }
        finally
        {
            if (fs != null)
            {
                fs.Dispose();
                fs = null;
            }
        }
    }

    /// <summary>
    /// Captures the screenshot.
    /// </summary>
    private System.Collections.IEnumerator TakeScreenShot(bool canTriggerFirstScreenshotMessage)
    {
        // Subscribes before capturing so the handler is attached when SVSaveScreenshot reports
        // back.
        CheckSubscription();

        // ReadPixels must read a fully rendered frame, so the capture waits for the end of the
        // frame.
        yield return new WaitForEndOfFrame();

        // The texture matches the full screen size, in RGB24 without mipmaps.
        Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
        tex.Apply();

        // Connection is checked again because it may have dropped during the wait; if it did, the
        // image is not sent.
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSaveScreenshot(tex.EncodeToPNG(), "png");
        }

        // Destroyed right after encoding to release the texture.
        Destroy(tex);

        takingScreenShot = false;

        // The dialog appears only for Save calls, only when none is open, and only while the user
        // flag is 0 or less.
        if (canTriggerFirstScreenshotMessage && firstScreenshotMessageBox == null && ActiveUser.instance.GetUserFlag("FirstScreenshot") <= 0)
        {
            firstScreenshotMessageBox = GUIUtilities.Instance.MessageBox(
                string.Empty, 
                "This review screen has been saved to your 'Documents/Brightline Image Capture' for viewing or printing.\n" +
                "You can press 'p' on your keyboard during any session review, graph training, or coach screen to save " +
                "an image of your screen.", DialogWindow.Type.ShowAgainButtons,
                GUIUtilities.DialogWindowModalityClass.Low, false);

            // Zeroing the remembered size makes the next Update see a change and set every layout
            // flag.
            lastScreenWidth = 0;
            lastScreenHeight = 0;
            layoutFlags |= LayoutFlags.FirstScreenshotMessageBox;
        }
    }

    /// <summary>
    /// Saves the current screen to a file in the image capture folder.
    /// </summary>
    public void Save()
    {
        if (!takingScreenShot && IsSupported)
        {
            takingScreenShot = true;
            StartCoroutine(TakeScreenShot(true));
        }
    }

    /// <summary>
    /// Empty messages are ignored; otherwise the Visible phase restarts and the height is zeroed,
    /// so nothing is drawn in the old rectangle until Layout sizes the box for the new text.
    /// </summary>
    private void OnScreenshotSaved(object sender, SVClient.FileSavedEventArgs eventArgs)
    {
        if (!string.IsNullOrEmpty(eventArgs.Message))
        {
            messageText = eventArgs.Message;
            layoutFlags |= LayoutFlags.ScreenshotSavedMessage;
            messageState = MessageState.Visible;
            messageTimer = 0f;
            messageRect.height = 0f;
        }
    }

    void OnGUI()
    {
        // Builds the style once, after resources load and the background texture exists; until
        // then nothing is drawn and Layout skips the message. Setting the flag afterwards sizes a
        // message that arrived earlier.
        if (messageBoxStyle == null && ResourceLoader.Instance.IsLoaded())
        {
            var messageBoxBackground = (Texture2D)ResourceLoader.Instance.Get("gui/white_zone_mark");
            if (messageBoxBackground != null)
            {
                messageBoxStyle = new GUIStyle(GUI.skin.label);
                messageBoxStyle.font = (Font)Resources.Load("Fonts/DIN " + messageFontSize);
                messageBoxStyle.normal.textColor = messageBoxTextColor;
                messageBoxStyle.hover.textColor = messageBoxStyle.normal.textColor;
                messageBoxStyle.wordWrap = true;
                messageBoxStyle.normal.background = messageBoxBackground;
                messageBoxStyle.hover.background = messageBoxStyle.normal.background;
                messageBoxStyle.alignment = TextAnchor.MiddleCenter;
                // Border values keep the background texture's edges from stretching as the box
                // grows.
                messageBoxStyle.border.left = 15;
                messageBoxStyle.border.right = 15;
                messageBoxStyle.border.top = 13;
                messageBoxStyle.border.bottom = 13; 
                messageBoxStyle.padding.bottom = 15;

                layoutFlags |= LayoutFlags.ScreenshotSavedMessage;
            }
        }

        // Don't draw custom GUI if UI is disabled due to modal window.
        if (GUI.enabled && (messageRect.height > 0) && messageBoxStyle != null)
        {
            // Set this GUIStyle below any message boxes so that the
            // screenshot message doesn't appear in front of any message boxes.
            GUI.depth = -2000;

            if (messageState == MessageState.Visible)
            {
                GUI.backgroundColor = new Color(messageBoxBackgroundColor.r, messageBoxBackgroundColor.g,
                    messageBoxBackgroundColor.b, defaultMessageBoxOpacity);
                GUI.Label(messageRect, messageText, messageBoxStyle);
            }
            else if (messageState == MessageState.FadingOut)
            {
                // Alpha falls linearly from 1 to 0 over the fade; at 0.125 s it is 0.5, so the
                // background alpha is 0.25.
                float alpha = 1f - (messageTimer / messageFadeOutTime);
                GUI.backgroundColor = new Color(messageBoxBackgroundColor.r, messageBoxBackgroundColor.g,
                    messageBoxBackgroundColor.b, defaultMessageBoxOpacity * alpha);
                GUI.contentColor = new Color(1f, 1f, 1f, alpha);
                GUI.Label(messageRect, messageText, messageBoxStyle);
            }
        }
    }

    /// <summary>
    /// Clears each flagged bit even when its target isn't ready; the flag must be set again later
    /// for that piece to be sized.
    /// </summary>
    private void Layout()
    {
        if ((layoutFlags & LayoutFlags.FirstScreenshotMessageBox) == LayoutFlags.FirstScreenshotMessageBox)
        {
            layoutFlags &= ~LayoutFlags.FirstScreenshotMessageBox;
            if (firstScreenshotMessageBox != null)
            {
                // The dialog takes two thirds of the width and half the height, centered;
                // 1920x1080 gives 1280x540 at (320, 270).
                float width = Screen.width / 1.5f;
                float height = Screen.height / 2f;
                firstScreenshotMessageBox.ParentRect = new Rect((Screen.width - width) / 2, (Screen.height - height)/2, width, height);
            }
        }

        if ((layoutFlags & LayoutFlags.ScreenshotSavedMessage) == LayoutFlags.ScreenshotSavedMessage)
        {
            layoutFlags &= ~LayoutFlags.ScreenshotSavedMessage;
            if (messageBoxStyle != null && messageState != MessageState.Hidden)
            {
                // We need to subtract padding from max textWidth because
                // CalcSize doesn't take padding into account.
                float maxTextWidth = (maxMessageBoxWidthPercent * Screen.width) - messageBoxStyle.padding.left - messageBoxStyle.padding.right;
                int contentOffset;
                Vector2 textSize = Calc.CalcSize(messageText, messageBoxStyle, maxTextWidth, out contentOffset);
                // The width is fixed at 17% of the screen and only the height follows the wrapped
                // text plus vertical padding; on a 1920-wide screen x = (1920 - 326.4) / 2 =
                // 796.8.
                messageRect.width = (maxMessageBoxWidthPercent * Screen.width);
                messageRect.height = messageBoxStyle.padding.top + messageBoxStyle.padding.bottom + textSize.y;

                messageRect.x = (Screen.width - messageRect.width) / 2;
                messageRect.y = (Screen.height - messageRect.height) / 2;
            }
        }
    }
}
