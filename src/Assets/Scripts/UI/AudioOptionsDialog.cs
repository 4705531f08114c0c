/*
 * Shows a Unity immediate-mode dialog that lists the audio files reported by a connected SVClient
 * server as single-select toggle buttons, starts or stops playback of one of them, and sends two
 * volume limits to the server from sliders. The constructor asks the server for the file list and
 * pushes the initial volumes. Render fills the button list once that list is complete, lays the
 * window out again when the screen size changes, and draws it through WindowFunc. Update tracks
 * hover and drag state and polls the current-file request to restore a button's title after it
 * showed "Loading...". OnElementClicked, WindowFunc, Update and CleanUp share selectedButton,
 * selectedButtonTitle and requestResult, so that one button at most stays on and its real title is
 * never lost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dialog for choosing the music played by the server and for setting
/// the volume at the target and starting measurement levels.
/// </summary>
public class AudioOptionsDialog
{
    #region constructor

    /// <summary>
    /// Sets up the text and label styles and a single-column, vertically scrolling button list
    /// whose clicks go to OnElementClicked. Only when a client is connected does it request the
    /// file list and send the linked measurement and the slider defaults (0.75 and 0.05), so the
    /// server starts out matching the sliders.
    /// </summary>
    public AudioOptionsDialog()
    {
        textStyle.clipping = TextClipping.Overflow;
        textStyle.font = (Font)Resources.Load("Fonts/DIN " + textFontSize.ToString());
        textStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
        textStyle.alignment = TextAnchor.MiddleLeft;
        textStyle.wordWrap = true;

        labelStyle.clipping = TextClipping.Clip;
        // Kept apart from labelStyle because Layout reads labelStyle.font back after each fit
        // measurement and must reset it to this font before measuring the next label.
        originalLabelFont = (Font)Resources.Load("Fonts/DIN " + originalLabelFontSize.ToString());
        labelStyle.font = originalLabelFont;
        labelStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
        labelStyle.alignment = TextAnchor.LowerLeft;

        buttonContainer.InterElementSpacing = new Vector2(0f, 0f);
        buttonContainer.ElementSelectionCallback =
            new SVGUIElementContainerView.ElementStateDelegate(OnElementClicked);
        buttonContainer.AllowHorizontalScrolling = false;
        buttonContainer.MaxColumnCount = 1;

        closeButton.Title = "Close";
        stopMusicButton.Title = "Stop Music";

        if (IsClientConnected())
        {
            SVClient.instance.SVRequestAudioFileListFromServer();
            SVClient.instance.SVSetServerAudioVolumeLinkedMeasurement("WDSCLR");
            SVClient.instance.SVSetServerMaximalAudioVolume(volumeAtTarget);
            SVClient.instance.SVSetServerMinimalAudioVolume(volumeAtStarting);
        }
    }

    #endregion constructor

    #region types

    /// <summary>
    /// Pointer state relative to the window, kept up to date by Update and read through
    /// LastGUIResult.
    /// </summary>
    public enum GUIResult
    {
        None,
        Hovering,
        Dragging,
    }

    #endregion types

    #region fields

    /// <summary>
    /// Fractions of the screen size: with a 1920-pixel-wide screen the content area starts at 1920
    /// * 0.36 = 691.2 pixels before Layout narrows it.
    /// </summary>
    protected static readonly float textAreaPercentWidth = 0.36f;
    protected static readonly float vMargin = 5f;
    protected static readonly float hMargin = 12f;
    protected static readonly float windowTitleHeight = 20f;
    protected static readonly string text = "Choose music to play:";
    protected static readonly string title = "Audio Options";
    protected static readonly float buttonContainerPercentHeight = 0.4f;
    protected static readonly float closeButtonPercentHeight = 0.08f;
    protected static readonly string leftLabelText = "Volume at Target SCL";
    protected static readonly string rightLabelText = "Volume at Starting SCL";
    protected static readonly int originalLabelFontSize = 16;

    protected bool visible;
    protected bool modal;
    protected GUIStyle windowStyle;
    protected Texture2D windowTexture;
    protected GUIResult lastGUIResult;
    protected int lastScreenWidth;
    protected int lastScreenHeight;
    /// <summary>
    /// The toggle button whose file was last sent to the server; null when nothing is selected,
    /// which also disables Stop Music.
    /// </summary>
    protected ToggleButton selectedButton;
    protected Font originalLabelFont;
    protected SVGUIElementContainerView buttonContainer = new SVGUIElementContainerView();
    protected bool needsLayout = true;
    protected Rect windowRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect windowTitleRect = new Rect(0f, 0f, 0f, 0f);
    protected GUIStyle textStyle = new GUIStyle();
    protected int textFontSize = 16;
    protected int titleTextFontSize = 12;
    protected Rect textRect = new Rect(0f, 0f, 0f, 0f);
    protected Vector2 buttonSize = new Vector2(0f, 0f);
    /// <summary>
    /// Holds the real title of selectedButton while it shows "Loading...", and is empty otherwise.
    /// </summary>
    protected string selectedButtonTitle = string.Empty;
    protected PushButton closeButton = new PushButton();
    protected Rect leftLabelRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect rightLabelRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect leftSliderRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect rightSliderRect = new Rect(0f, 0f, 0f, 0f);
    protected float volumeAtTarget = 0.75f;
    protected float volumeAtStarting = 0.05f;
    protected GUIStyle labelStyle = new GUIStyle();
    protected PushButton stopMusicButton = new PushButton();
    /// <summary>
    /// Reset to default on each new selection; while it is incomplete the selected button still
    /// shows "Loading...", and Update keeps polling it.
    /// </summary>
    protected SVClient.RequestResult<string> requestResult = default(SVClient.RequestResult<string>);

    #endregion fields

    #region properties

    public Color TextColor
    {
        get { return textStyle.normal.textColor; }
        set { textStyle.normal.textColor = value; }
    }

    public Rect Rect
    {
        get { return windowRect; }
    }

    public bool Visible
    {
        get { return visible; }
        set
        {
            // Hiding clears any stale Hovering or Dragging state so callers do not see pointer
            // activity over a closed window.
            if (visible && !value)
            {
                lastGUIResult = GUIResult.None;
            }
            visible = value;
        }
    }

    public bool Modal
    {
        get { return modal; }
        set { modal = value; }
    }

    public GUIResult LastGUIResult
    {
        get { return lastGUIResult; }
        private set { }
    }

    #endregion properties

    #region methods

    private static bool IsClientConnected()
    {
        return SVClient.instance != null && SVClient.instance.IsConnected();
    }

    public void Update()
    {
        if (visible)
        {
            bool mouseDown = Input.GetMouseButton(0);
            Vector2 mousePosition = Input.mousePosition;
            Vector2 guiMousePosition = mousePosition;
            // Input.mousePosition counts y from the bottom of the screen while GUI rects count
            // from the top, so y is flipped: on a 1080-pixel screen a mouse y of 100 becomes 980.
            guiMousePosition.y = Screen.height - mousePosition.y;

            if (windowRect.Contains(guiMousePosition))
            {
                // Inside the window, pressing moves None or Hovering to Dragging, and releasing
                // moves None or Dragging to Hovering.
                if (mouseDown &&
                    (lastGUIResult == GUIResult.None || lastGUIResult == GUIResult.Hovering))
                {
                    lastGUIResult = GUIResult.Dragging;
                }
                else if (!mouseDown &&
                    (lastGUIResult == GUIResult.None || lastGUIResult == GUIResult.Dragging))
                {
                    lastGUIResult = GUIResult.Hovering;
                }
            }
            else if (!mouseDown && lastGUIResult == GUIResult.Dragging ||
                     lastGUIResult == GUIResult.Hovering)
            {
                lastGUIResult = GUIResult.None;
            }

            // Asks for the current audio file id each frame until the request completes; the first
            // complete answer puts the saved title back on the selected button.
            if (IsClientConnected() && !requestResult.IsComplete)
            {
                requestResult = SVClient.instance.SVGetCurrentAudioFileId();
                if (selectedButton != null && requestResult.IsComplete)
                {
                    selectedButton.Title = selectedButtonTitle;
                    selectedButtonTitle = string.Empty;
                }
            }
        }
    } // end Update()

    public void Render()
    {
        // Fills the list only while it is empty, so this runs once after the server list
        // completes; if the server reports no files, the container stays empty and the list is
        // asked for again on every call.
        if (IsClientConnected() && buttonContainer.ElementCount <= 0)
        {
            SVClient.RequestResult<string> listResult = SVClient.instance.SVGetAudioFileList();
            if (listResult.IsComplete)
            {
                Debug.Log("Populating the list with audio file names...");
                List<SVClient.AudioFileInfo> audioFiles = SVClient.instance.GetAudioFileList();
                for (int i = 0; i < audioFiles.Count; i++)
                {
                    ToggleButton button = new ToggleButton(false);
                    button.Title = audioFiles[i].UserFriendlyName;
                    button.AutoFitsByWidth = true;
                    button.AutoFitsByHeight = true;
                    button.ToggleChangesBackground = true;
                    // The tag carries the file id that OnElementClicked sends to the server when
                    // this button is turned on.
                    button.Tag = audioFiles[i].ID;
                    buttonContainer.AddElement(button);
                }
            }
        }

        if (visible)
        {
            // Lays the window out again on first display and whenever the resolution changes.
            if (needsLayout || Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
            {
                Layout();
                needsLayout = false;
                lastScreenWidth = Screen.width;
                lastScreenHeight = Screen.height;
            }

            // The returned rect is stored so a drag made inside WindowFunc persists across frames;
            // afterwards GUI.enabled turns off the controls drawn later in this pass while the
            // dialog is modal.
            windowRect = GUI.Window(2, windowRect, new GUI.WindowFunction(WindowFunc), title, windowStyle);
            GUI.enabled = !modal;
        }
    } // end Render()

    /// <summary>
    /// Places every element top to bottom by adding to y, then sizes the window to the final y and
    /// centers it on screen.
    /// </summary>
    protected void Layout()
    {
        float y = windowTitleHeight;
        float contentWidth = Screen.width * textAreaPercentWidth;
        float screenHeight = Screen.height;

        stopMusicButton.Frame = new Rect(0f, 0f, contentWidth, screenHeight * closeButtonPercentHeight);
        // The prompt text sits to the left of Stop Music, so it gets the content width minus the
        // button width and a margin.
        textRect.width = contentWidth - (stopMusicButton.Bounds.width + hMargin);

        int lineCount = 0;
        Vector2 textSize = Calc.CalcSize(text, textStyle, textRect.width, out lineCount);
        // A prompt that fits on one line takes its own width plus 300 pixels (never more than
        // before), and the content width shrinks with it.
        if (lineCount == 1)
        {
            textRect.width = Mathf.Min(textSize.x + 300f, textRect.width);
            contentWidth = textRect.width + (stopMusicButton.Bounds.width + hMargin);
        }

        y += vMargin;
        textRect.x = hMargin;
        textRect.y = y;
        // The row is as tall as the taller of the text and the button, and the next element starts
        // one margin below it plus one extra margin.
        textRect.height = Mathf.Max(textSize.y, stopMusicButton.Bounds.height);
        stopMusicButton.Position = new Vector2(textRect.x + textRect.width + hMargin, textRect.y);
        y += textRect.height + vMargin;
        y += vMargin;

        buttonContainer.Frame = new Rect(hMargin, y, contentWidth, screenHeight * buttonContainerPercentHeight);
        buttonContainer.Position = new Vector2(buttonContainer.Frame.x,
            buttonContainer.Frame.y - (buttonContainer.Bounds.y - buttonContainer.Frame.y));
        y += vMargin + buttonContainer.Bounds.height;

        // fit both volume labels into half of the container width each
        labelStyle.font = originalLabelFont;
        int leftFontSize = 0;
        int rightFontSize = 0;
        // Each label gets half of the list width less one margin, so the pair with the gap between
        // them spans the list exactly.
        Vector2 labelMaxSize = new Vector2((buttonContainer.Bounds.width - hMargin) / 2f, 0f);
        Vector2 labelSize = Calc.CalcSize(labelStyle, leftLabelText, labelMaxSize, originalLabelFontSize, out leftFontSize);
        leftLabelRect.x = buttonContainer.Position.x;
        leftLabelRect.y = y;
        leftLabelRect.width = labelMaxSize.x;
        leftLabelRect.height = labelSize.y;

        rightLabelRect = leftLabelRect;
        rightLabelRect.x += leftLabelRect.width + hMargin;

        // Remembers the font chosen for the left label, because the next line resets the style
        // before fitting the right label.
        Font leftLabelFont = labelStyle.font;
        labelStyle.font = originalLabelFont;
        labelSize = Calc.CalcSize(labelStyle, rightLabelText, labelMaxSize, originalLabelFontSize, out rightFontSize);
        rightLabelRect.height = labelSize.y;

        // Both labels are drawn with the same labelStyle, so the one that fitted a larger font is
        // measured again with the smaller font, which labelStyle keeps afterwards.
        if (rightFontSize > leftFontSize)
        {
            labelStyle.font = leftLabelFont;
            labelSize = labelStyle.CalcSize(new GUIContent(rightLabelText));
            rightLabelRect.height = labelSize.y;
        }
        else if (rightFontSize < leftFontSize)
        {
            labelSize = labelStyle.CalcSize(new GUIContent(leftLabelText));
            leftLabelRect.height = labelSize.y;
        }

        // Equal label heights keep both sliders on the same line.
        if (leftLabelRect.height > rightLabelRect.height)
        {
            rightLabelRect.height = leftLabelRect.height;
        }
        else if (rightLabelRect.height > leftLabelRect.height)
        {
            leftLabelRect.height = rightLabelRect.height;
        }
        y += leftLabelRect.height + vMargin;

        leftSliderRect = leftLabelRect;
        leftSliderRect.y = y;
        leftSliderRect.height = GUI.skin.horizontalSlider.fixedHeight;
        rightSliderRect = leftSliderRect;
        rightSliderRect.x = rightLabelRect.x;
        y += rightSliderRect.height + vMargin;

        // The Close button goes below the sliders, right-aligned with the list's right edge.
        closeButton.Frame = new Rect(buttonContainer.Position.x, y,
            buttonContainer.Bounds.width, screenHeight * closeButtonPercentHeight);
        closeButton.Position = new Vector2(
            buttonContainer.Position.x + buttonContainer.Bounds.width - closeButton.Bounds.width,
            closeButton.Frame.y);
        y += closeButton.Bounds.height + vMargin;

        // Adds a margin on each side of the content; for example, content of 500 and a height of
        // 400 on a 1920x1080 screen puts the window at x 698 and y 340.
        windowRect.width = hMargin * 2f + contentWidth;
        windowRect.height = y;
        windowRect.x = (Screen.width - windowRect.width) / 2f;
        windowRect.y = (Screen.height - windowRect.height) / 2f;
        windowTitleRect = windowRect;
        windowTitleRect.height = windowTitleHeight;

        // The window style is rebuilt on every layout from the skin's window style with a custom
        // background and white title text.
        windowTexture = (Texture2D)ResourceLoader.Instance.Get("gui/ModifiedSkin/window");
        windowStyle = new GUIStyle(GUI.skin.GetStyle("window"));
        windowStyle.normal.background = windowTexture;
        windowStyle.onNormal.background = windowTexture;
        windowStyle.onHover.background = windowTexture;
        windowStyle.font = (Font)Resources.Load("Fonts/DIN " + titleTextFontSize.ToString());
        windowStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
        windowStyle.onNormal.textColor = new Color(1f, 1f, 1f, 1f);
        windowStyle.onHover.textColor = new Color(1f, 1f, 1f, 1f);
    } // end Layout()

    protected void WindowFunc(int id)
    {
        GUI.Label(textRect, text, textStyle);
        buttonContainer.PassOnGUI();

        bool connected = IsClientConnected();

        GUI.Label(leftLabelRect, leftLabelText, labelStyle);
        GUI.Label(rightLabelRect, rightLabelText, labelStyle);

        // The server gets a new volume only when a slider really moves; Mathf.Approximately
        // ignores tiny float differences, and when disconnected only the local value changes.
        float newVolumeAtTarget = GUI.HorizontalSlider(leftSliderRect, volumeAtTarget, 0f, 1f);
        if (!Mathf.Approximately(volumeAtTarget, newVolumeAtTarget))
        {
            volumeAtTarget = newVolumeAtTarget;
            if (connected)
            {
                SVClient.instance.SVSetServerMaximalAudioVolume(volumeAtTarget);
            }
        }

        float newVolumeAtStarting = GUI.HorizontalSlider(rightSliderRect, volumeAtStarting, 0f, 1f);
        if (!Mathf.Approximately(volumeAtStarting, newVolumeAtStarting))
        {
            volumeAtStarting = newVolumeAtStarting;
            if (connected)
            {
                SVClient.instance.SVSetServerMinimalAudioVolume(volumeAtStarting);
            }
        }

        SVGUIElement.State state = closeButton.OnGUI();
        if (state == SVGUIElement.State.Active)
        {
            // Goes through the Visible property so the pointer state is cleared too.
            Visible = false;
        }

        state = stopMusicButton.OnGUI();
        // Stop Music works only while a file is selected: it clears the server's current file,
        // turns the button off, restores its title if still loading and clears the selection.
        if (state == SVGUIElement.State.Active && selectedButton != null)
        {
            if (connected)
            {
                SVClient.instance.SVSetServerCurrentAudioFile(string.Empty);
            }

            selectedButton.Toggle();
            if (!requestResult.IsComplete)
            {
                selectedButton.Title = selectedButtonTitle;
                selectedButtonTitle = string.Empty;
            }
            selectedButton = null;
        }

        // The drag area covers the top 20 pixels, the title bar height, and is wide enough for any
        // window width.
        GUI.DragWindow(new Rect(0f, 0f, 10000f, 20f));
    } // end WindowFunc()

    /// <summary>
    /// Keeps single selection. Turning a button off stops playback on the server; turning one on
    /// first turns the previous button off and restores its title, then sends the new file id,
    /// saves the title, shows "Loading..." and resets requestResult so that Update polls for the
    /// new file.
    /// </summary>
    protected void OnElementClicked(SVGUIElement element)
    {
        ToggleButton button = element as ToggleButton;
        if (button != null)
        {
            bool connected = IsClientConnected();
            ToggleButton.ToggleStateType toggleState = button.ToggleState;

            if (toggleState == ToggleButton.ToggleStateType.FromOnToOff)
            {
                if (connected)
                {
                    SVClient.instance.SVSetServerCurrentAudioFile(string.Empty);
                }

                if (!requestResult.IsComplete)
                {
                    button.Title = selectedButtonTitle;
                    selectedButtonTitle = string.Empty;
                }
                selectedButton = null;
            }
            else if (toggleState == ToggleButton.ToggleStateType.FromOffToOn)
            {
                if (selectedButton != null)
                {
                    selectedButton.Toggle();
                    if (!requestResult.IsComplete)
                    {
                        selectedButton.Title = selectedButtonTitle;
                        selectedButtonTitle = string.Empty;
                    }
                }

                if (connected)
                {
                    SVClient.instance.SVSetServerCurrentAudioFile(button.Tag);
                }

                selectedButton = button;
                selectedButtonTitle = selectedButton.Title;
                selectedButton.Title = "Loading...";
                requestResult = default(SVClient.RequestResult<string>);
            }
        }
    } // end OnElementClicked()

    /// <summary>
    /// Clears the server's current file if connected and puts back a title still showing
    /// "Loading..."; selectedButton itself is left as it is.
    /// </summary>
    public void CleanUp()
    {
        if (IsClientConnected())
        {
            SVClient.instance.SVSetServerCurrentAudioFile(string.Empty);
        }

        if (!requestResult.IsComplete && selectedButton != null)
        {
            selectedButton.Title = selectedButtonTitle;
            selectedButtonTitle = string.Empty;
        }
    } // end CleanUp()

    #endregion methods
} // end class AudioOptionsDialog
