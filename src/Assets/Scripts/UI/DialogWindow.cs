/*
 * Draws one Unity IMGUI dialog with a title, a message and zero to three buttons, and reports
 * which button was pressed. Init stores and checks the content. Build measures the message and
 * lays out the window, message and button rects inside mainRect. ShowWindow turns the dialog on,
 * and GUIWindow, called on each GUI pass, draws it and returns the answer. The window skin is
 * loaded lazily on the first draw. The expected order is Init (or the full constructor), then
 * SetButtonsText for CustomButtons, then Build, ShowWindow(true) and GUIWindow every frame.
 */
using UnityEngine;

/*
  The DialogWindow manages various dialog window variants, which
  share some design characteristics like a title, message text and
  buttons to confirm or to close the dialog.
  You can define modal dialogs to disable  all underlying GUI components
  and avoid non-modal behavior.
*/
public class DialogWindow
{
    /// <summary>
    /// Message and ServerQuestion share the values of OK and YesNo, so Build's cases for OK and
    /// YesNo also handle them.
    /// </summary>
    public enum Type
    {
        Unknown,
        OK,
        YesNo,
        CustomButtons,
        ShowAgainButtons,
        NoButtons,
        Message = OK, ServerQuestion = YesNo
    }

    /// <summary>
    /// None, Invalid and Closed all equal Unknown, which GUIWindow returns both when the dialog is
    /// hidden and when nothing was pressed in this pass.
    /// </summary>
    public enum ButtonType
    {
        Unknown,
        Yes,
        No,
        OK,
        First,
        Second,
        Third,
        DontShowAgain,
        None = Unknown, Invalid = Unknown, Closed = Unknown
    }

    /// <summary>
    /// Center lays all buttons out in one centred row; Sides pins button 0 to the left edge and
    /// button 1 to the right edge, and Build chooses it only for ShowAgainButtons.
    /// </summary>
    public enum ButtonArrangement
    {
        Center,
        Sides
    }

    /// <summary>
    /// Used to load the "Fonts/DIN 16" resource and passed to Calc.CalcSize when a long message has
    /// to be wrapped.
    /// </summary>
    protected const int originalFontSize = 16;

    protected bool isModal;
    private DialogWindow.Type dialogType;
    private DialogWindow.ButtonArrangement buttonArrangement;
    /// <summary>
    /// Set by Init when the content changed and is valid; Build skips its work only when this is
    /// false and the dialog is already shown.
    /// </summary>
    private bool toBuild;
    protected int windowID;
    private float[] buttonWidths;
    private RollButton[] buttons;
    private Rect[] buttonRects;
    protected GUIStyle windowStyle;
    protected Texture2D windowTexture;
    private int buttonCount;
    private float buttonSectionWidth;
    private float buttonSectionHeight;
    protected bool show;
    private bool isInit;
    protected DialogWindow.ButtonType pressedButton = DialogWindow.ButtonType.Unknown;
    private int instanceID;
    protected bool alwaysOnTop = false;
    protected bool isStatusAlert;

    protected string title = string.Empty;
    protected string message = string.Empty;
    private Rect mainRect = new Rect(0, 0, 0, 0);
    private Rect oldRect = new Rect(0, 0, 0, 0);
    protected Rect windowRect = new Rect(0, 0, 0, 0);
    private Rect messageAreaRect = new Rect(0, 0, 0, 0);
    private Rect messageRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Three slots for button captions; CustomButtons needs all three to be non-empty before Build
    /// accepts it.
    /// </summary>
    private string[] buttonText = new string[3];
    /// <summary>
    /// Fraction of the free space placed left of and above the window; with mainRect 1000 wide and
    /// a window 400 wide, 0.5 gives x = mainRect.x + 300.
    /// </summary>
    public Vector2 offset = new Vector2(0.5f, 0.5f); // Position offset within mainRect

    protected Font originalFont;
    private GUIStyle messageTextStyle = new GUIStyle();
    /// <summary>
    /// The message area is the message size divided by these percentages, so the text fills 80% of
    /// the area's width and 90% of its height.
    /// </summary>
    private float messageAreaRectMinHeight = 100; // Does not include buttons
    private float maxWindowWidthPercent = 0.75f;
    private float messageWidthPercent = 0.8f;
    private float messageHeightPercent = 0.9f;
    private float windowTitleHeight = 20;
    /// <summary>
    /// The standard button is 15% of mainRect's width, and its height is that width divided by
    /// buttonRatio.
    /// </summary>
    private float buttonPercentX = 0.15f;
    private float buttonRatio = 2.5f;
    protected float buttonsHeight;
    private float buttonSpacing = 10;
    private float buttonMarginBottom = 15;
    private float buttonMarginTop = 5;
    private float edgeButtonLRMargin = 50;
    protected float stdButtonWidth;
    protected bool needsLayout = true;
    protected bool bringToFront = true;
    protected int fontSize = originalFontSize;

    public DialogWindow()
    {
        isInit = false;
        show = false;
        pressedButton = DialogWindow.ButtonType.Unknown;
        // Each instance advances the shared counter by two and takes the even result, so
        // instanceID + 1 stays free as the window ID of a NoButtons dialog.
        instanceCount += 2;
        instanceID = instanceCount; // +1 reserved for NoButtons windows
    }

    public DialogWindow(
      Rect _mainRect,
      string _title,
      string _message,
      bool _isModal,
      DialogWindow.Type _dialogType)
    {
        isInit = false;
        show = false;
        pressedButton = DialogWindow.ButtonType.Unknown;
        instanceCount += 2;
        instanceID = instanceCount; // +1 reserved for NoButtons windows
        Init(_mainRect, _title, _message, _isModal, _dialogType);
    }

    private static int instanceCount = 0;

    /// <summary>
    /// Lowers the shared counter by two when the garbage collector collects the instance.
    /// </summary>
    ~DialogWindow()
    {
        instanceCount -= 2;
    }

    public bool IsStatusAlert
    {
        get { return this.isStatusAlert; }
        set { this.isStatusAlert = value; }
    }

    /// <summary>
    /// The private setters of these properties are empty, so the values can change only through
    /// Init.
    /// </summary>
    public string Title
    {
        get
        {
            return this.title;
        }
        private set
        {
        }
    }

    public string Message
    {
        get
        {
            return this.message;
        }
        private set
        {
        }
    }

    public bool IsModal
    {
        get
        {
            return this.isModal;
        }
        private set
        {
        }
    }

    public DialogWindow.Type DialogType
    {
        get
        {
            return this.dialogType;
        }
        private set
        {
        }
    }

    /// <summary>
    /// Init rebuilds state only when one of the five inputs differs from the stored ones. A zero
    /// mainRect, an empty message or Type.Unknown leaves isInit false, so ShowWindow will refuse
    /// the dialog. It also resets fontSize and reloads the message font, keeping it in originalFont
    /// so Build can restore it before measuring.
    /// </summary>
    public void Init(
      Rect _mainRect,
      string _title,
      string _message,
      bool _isModal,
      DialogWindow.Type _dialogType)
    {
        if (this.mainRect == _mainRect && this.title == _title &&
          (this.message == _message && this.isModal == _isModal) &&
          this.dialogType == _dialogType)
        {
            // Unchanged input leaves isInit as it was and only clears toBuild.
            this.toBuild = false;
        }
        else
        {
            Debug.Log("Dialog text set " + _message);
            this.mainRect = _mainRect;
            this.title = _title;
            this.message = _message;
            this.isModal = _isModal;
            this.dialogType = _dialogType;
            this.isInit = true;
            if (this.mainRect == new Rect(0.0f, 0.0f, 0.0f, 0.0f))
                this.isInit = false;
            if (this.message == string.Empty || this.dialogType == DialogWindow.Type.Unknown)
                this.isInit = false;
            this.toBuild = this.isInit;
            fontSize = originalFontSize;
            this.messageTextStyle.font = (Font)Resources.Load("Fonts/DIN " + fontSize.ToString());
            this.messageTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
            this.messageTextStyle.clipping = TextClipping.Overflow;
            this.originalFont = messageTextStyle.font;
        }
    }

    /// <summary>
    /// GUIWindow calls this once, before the first draw. It copies the skin's "window" style, puts
    /// the window texture behind every state and sets white title text in DIN 12.
    /// </summary>
    public void Layout()
    {
        this.windowTexture = (Texture2D)ResourceLoader.Instance.Get("gui/ModifiedSkin/window");
        this.windowStyle = new GUIStyle(GUI.skin.GetStyle("window"));
        this.windowStyle.normal.background = this.windowTexture;
        this.windowStyle.normal.background = this.windowTexture;
        this.windowStyle.onNormal.background = this.windowTexture;
        this.windowStyle.onHover.background = this.windowTexture;
        this.windowStyle.font = (Font)Resources.Load("Fonts/DIN 12");
        this.windowStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
        this.windowStyle.onNormal.textColor = new Color(1f, 1f, 1f, 1f);
        this.windowStyle.onHover.textColor = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// Returns early only when the content is unchanged and the dialog is already visible; a hidden
    /// dialog is always rebuilt.
    /// </summary>
    public void Build()
    {
        if (!this.toBuild && this.show)
            return;
        // For Type.Unknown no case matches, so buttonCount stays 0 and windowID keeps its previous
        // value.
        this.buttonCount = 0;
        switch (this.dialogType)
        {
            case DialogWindow.Type.OK:
                this.buttonCount = 1;
                this.SetButtonsText("OK", string.Empty, string.Empty);
                this.windowID = instanceID;
                break;
            case DialogWindow.Type.YesNo:
                this.buttonCount = 2;
                this.SetButtonsText("Yes", "No", string.Empty);
                this.windowID = instanceID;
                break;
            case DialogWindow.Type.ShowAgainButtons:
                this.buttonCount = 2;
                this.SetButtonsText("Don't Show Next Time", "Show Next Time", string.Empty);
                // These two changes stay on the instance, so a later rebuild with another type
                // keeps the wider ratio and the Sides arrangement.
                this.buttonRatio = 3.3f;
                this.buttonArrangement = DialogWindow.ButtonArrangement.Sides;
                this.windowID = instanceID;
                break;
            case DialogWindow.Type.CustomButtons:
                this.buttonCount = 3;
                for (int index = 0; index < 3; ++index)
                {
                    if (this.buttonText[index] == string.Empty)
                    {
                        // Clearing isInit makes ShowWindow fail until SetButtonsText fills all
                        // three captions and Init succeeds again.
                        this.isInit = false;
                        Debug.Log("Use DialogWindow.SetButtonsText(string,string,string) to define custom buttons");
                        return;
                    }
                }
                this.windowID = instanceID;
                break;
            case DialogWindow.Type.NoButtons:
                this.buttonCount = 0;
                this.windowID = instanceID + 1;
                break;
        }

        // With mainRect 800 x 600, stdButtonWidth is 800 * 0.15 = 120 and buttonsHeight is 120 /
        // 2.5 = 48.
        this.stdButtonWidth = this.mainRect.width * this.buttonPercentX;
        this.buttonsHeight = this.stdButtonWidth / this.buttonRatio;
        this.messageTextStyle.font = this.originalFont;
        this.messageTextStyle.alignment = TextAnchor.MiddleCenter;
        this.messageTextStyle.wordWrap = false;
        Vector2 messageSize = this.messageTextStyle.CalcSize(new GUIContent(this.message));
        float maxWindowWidth = mainRect.width * this.maxWindowWidthPercent;
        float maxMessageWidth = maxWindowWidth * this.messageWidthPercent;
        // Continuing the example, a row of buttons needs 48 + 5 + 15 = 68; without buttons only
        // the bottom margin of 15 is kept.
        float buttonAreaHeight = this.buttonCount > 0 ? this.buttonsHeight + this.buttonMarginTop + this.buttonMarginBottom : this.buttonMarginBottom;
        // The message is first measured on one line. If it is wider than 800 * 0.75 * 0.8 = 480,
        // it is wrapped, left-aligned and fitted by Calc.CalcSize within 480 by (600 - 20 - 68) *
        // 0.9 = 460.8, which also writes the chosen size to fontSize.
        if (messageSize.x > maxMessageWidth)
        {
            this.messageTextStyle.alignment = TextAnchor.MiddleLeft;
            this.messageTextStyle.wordWrap = true;
            float maxMessageHeight = (mainRect.height - this.windowTitleHeight - buttonAreaHeight) * this.messageHeightPercent;
            messageSize = Calc.CalcSize(this.messageTextStyle, this.message, new Vector2(maxMessageWidth, maxMessageHeight), originalFontSize, out fontSize);
        }
        // A 200 x 30 message gives an area of 250 by about 33.3. The height is then raised to the
        // 100 minimum and capped so that title, area and buttons fit in mainRect's height.
        this.messageAreaRect.width = messageSize.x / this.messageWidthPercent;
        this.messageRect.width = messageSize.x;
        this.messageRect.height = messageSize.y;
        this.messageAreaRect.height = this.messageRect.height / this.messageHeightPercent;
        if (this.messageAreaRect.height < this.messageAreaRectMinHeight)
            this.messageAreaRect.height = this.messageAreaRectMinHeight;
        if (this.mainRect.height < this.windowTitleHeight + this.messageAreaRect.height + buttonAreaHeight)
            this.messageAreaRect.height = this.mainRect.height - this.windowTitleHeight - buttonAreaHeight;
        if (this.buttonCount > 0)
        {
            this.buttons = new RollButton[this.buttonCount];
            this.buttonRects = new Rect[this.buttonCount];
            this.CalcButtonWidths();
            // The row width is both 50-pixel margins plus each button width plus 10 between
            // neighbours; two 120-wide buttons give 100 + 120 + 10 + 120 = 350, and the window
            // takes the larger of that and the area width.
            this.buttonSectionWidth = this.edgeButtonLRMargin * 2f;
            for (int index = 0; index < this.buttonCount; ++index)
            {
                this.buttonSectionWidth += this.buttonRects[index].width;
                if (index != this.buttonCount - 1)
                    this.buttonSectionWidth += this.buttonSpacing;
            }
            float buttonRowHeight = this.buttonRects[0].height + this.buttonMarginTop + this.buttonMarginBottom;
            this.windowRect.width = this.buttonSectionWidth > this.messageAreaRect.width ? this.buttonSectionWidth : this.messageAreaRect.width;
            this.windowRect.height = this.windowTitleHeight + this.messageAreaRect.height + buttonRowHeight;
            // The position from AlignRectInRect is overwritten on the next two lines, so offset
            // alone decides where the window sits.
            this.windowRect = Calc.AlignRectInRect(this.windowRect, this.mainRect, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), false);
            this.windowRect.x = this.mainRect.x + (this.mainRect.width - this.windowRect.width) * this.offset.x;
            this.windowRect.y = this.mainRect.y + (this.mainRect.height - this.windowRect.height) * this.offset.y;
            // Rects from here on are local to the window, as GUI.Window draws its contents. The
            // message area starts below the title and spans the full window width.
            this.messageAreaRect.x = 0.0f;
            this.messageAreaRect.width = this.windowRect.width;
            this.messageAreaRect.y = this.windowTitleHeight;
            this.messageRect = Calc.AlignRectInRect(this.messageRect, this.messageAreaRect, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), false);
            // In the example the buttons start at y = 20 + 100 + 5 = 125 and x = (350 - 350) / 2 +
            // 50 = 50, which centres the whole row.
            float buttonY = this.windowTitleHeight + this.messageAreaRect.height + this.buttonMarginTop;
            float buttonX = (this.windowRect.width - this.buttonSectionWidth) / 2f + this.edgeButtonLRMargin;
            if (this.buttonArrangement == DialogWindow.ButtonArrangement.Center)
            {
                for (int index = 0; index < this.buttonCount; ++index)
                {
                    this.buttonRects[index].x = buttonX;
                    this.buttonRects[index].y = buttonY;
                    buttonX += this.buttonRects[index].width + this.buttonSpacing;
                    this.buttons[index] = new RollButton(RollButton.Type.Default, this.buttonText[index]);
                    this.buttons[index].rect = this.buttonRects[index];
                    this.buttons[index].Build();
                }
            }
            else
            {
                // This branch sets only indices 0 and 1, so the Sides arrangement relies on
                // exactly two buttons.
                this.buttonRects[0].x = this.messageAreaRect.x + edgeButtonLRMargin;
                this.buttonRects[0].y = buttonY;
                this.buttons[0] = new RollButton(RollButton.Type.Default, this.buttonText[0]);
                this.buttons[0].rect = this.buttonRects[0];
                this.buttons[0].Build();
                this.buttonRects[1].x = this.messageAreaRect.x + this.messageAreaRect.width - this.buttonRects[1].width - edgeButtonLRMargin;
                this.buttonRects[1].y = buttonY;
                this.buttons[1] = new RollButton(RollButton.Type.Default, this.buttonText[1]);
                this.buttons[1].rect = this.buttonRects[1];
                this.buttons[1].Build();
            }
        }
        else
        {
            // Without buttons the window is as wide as the message area and keeps only the bottom
            // margin below it.
            this.windowRect.width = this.messageAreaRect.width;
            this.windowRect.height = this.windowTitleHeight + this.messageAreaRect.height + this.buttonMarginBottom;
            this.windowRect = Calc.AlignRectInRect(this.windowRect, this.mainRect, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), false);
            this.windowRect.x = mainRect.x + (mainRect.width - windowRect.width) * offset.x;
            this.windowRect.y = mainRect.y + (mainRect.height - windowRect.height) * offset.y;
            this.messageAreaRect.x = 0.0f;
            this.messageAreaRect.width = this.windowRect.width;
            this.messageAreaRect.y = this.windowTitleHeight;
            this.messageRect = Calc.AlignRectInRect(this.messageRect, this.messageAreaRect, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), false);
        }
    }

    /// <summary>
    /// For CustomButtons this must be called before Build, because Build overwrites all three
    /// captions for OK, YesNo and ShowAgainButtons.
    /// </summary>
    public void SetButtonsText(string firstButtonText, string secondButtonText, string thirdButtonText)
    {
        this.buttonText[0] = firstButtonText;
        this.buttonText[1] = secondButtonText;
        this.buttonText[2] = thirdButtonText;
    }

    /// <summary>
    /// Fills buttonRects, which Build has already allocated. Three-button and ShowAgainButtons
    /// dialogs size each button to its caption as measured in the message font, plus
    /// Caret.instance.GetTextLeft of that width and 24 pixels; every other dialog uses
    /// stdButtonWidth. All buttons take buttonsHeight as their height.
    /// </summary>
    private void CalcButtonWidths()
    {
        if (this.buttonCount != 3 && this.dialogType != DialogWindow.Type.ShowAgainButtons)
        {
            for (int index = 0; index < this.buttonCount; ++index)
                this.buttonRects[index] = new Rect(0.0f, 0.0f, this.stdButtonWidth, this.buttonsHeight);
        }
        else
        {
            GUIStyle guiStyle = new GUIStyle();
            guiStyle.font = this.messageTextStyle.font;
            for (int index = 0; index < this.buttonCount; ++index)
            {
                Vector2 textSize = guiStyle.CalcSize(new GUIContent(this.buttonText[index]));
                this.buttonRects[index] = new Rect(0.0f, 0.0f, textSize.x + Caret.instance.GetTextLeft(textSize.x) + 24f, this.buttonsHeight);   // Extra text-width to allow for 2D font overhang
            }
        }
    }

    /// <summary>
    /// Also clears pressedButton, so an answer from an earlier showing is not returned again;
    /// returns false and changes nothing if Init did not validate the dialog.
    /// </summary>
    public bool ShowWindow(bool _show)
    {
        if (this.isInit)
        {
            this.show = _show;
            this.pressedButton = DialogWindow.ButtonType.Unknown;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Meant to be called on every GUI pass. A NoButtons window is drawn whenever it is shown; any
    /// other window is drawn only while StatusAlert.GetStatusAsPausing() is not -1 or isStatusAlert
    /// is set.
    /// </summary>
    public virtual DialogWindow.ButtonType GUIWindow()
    {
        if (!this.show)
            return DialogWindow.ButtonType.Unknown;
        if (needsLayout)
        {
            Layout();
            needsLayout = false;
        }
        if (this.windowID == instanceID + 1)
        {
            windowRect = GUI.Window(this.windowID, this.windowRect, new GUI.WindowFunction(this.WindowFunc), this.title, this.windowStyle);
            // A one-time BringToFront request is cleared after use, while AlwaysOnTop repeats the
            // call on every pass.
            if ((bringToFront || alwaysOnTop))
            {
                GUI.BringWindowToFront(windowID);
                bringToFront = false;
            }
            // While shown, a modal dialog turns GUI.enabled off, so controls drawn after it in the
            // same pass are disabled.
            if (this.isModal)
                GUI.enabled = !this.show;
        }
        else if (StatusAlert.GetStatusAsPausing() != -1 || this.isStatusAlert)
        {
            // An always-on-top window re-enables the GUI just for its own drawing when the GUI is
            // disabled, then turns it back off.
            bool enabled = GUI.enabled;
            if (!enabled && alwaysOnTop)
                GUI.enabled = true;
            this.windowRect = GUI.Window(this.windowID, this.windowRect, new GUI.WindowFunction(this.WindowFunc), this.title, this.windowStyle);
            if (bringToFront || alwaysOnTop)
            {
                GUI.BringWindowToFront(windowID);
                bringToFront = false;
            }
            if (!enabled && alwaysOnTop)
                GUI.enabled = false;
            if (this.isModal)
                GUI.enabled = !this.show;
        }
        // Once a button is pressed the dialog hides itself; this call returns the answer, and
        // later calls return Unknown until ShowWindow is called again.
        if (this.pressedButton != DialogWindow.ButtonType.Unknown)
            this.show = false;
        return this.pressedButton;
    }

    public void BringToFront() 
    {
        bringToFront = true;
    }

    public bool AlwaysOnTop
    {
        get { return alwaysOnTop; }
        set { alwaysOnTop = value; }
    }

    /// <summary>
    /// Runs inside GUI.Window in window-local coordinates; the drag strip is 20 high, matching
    /// windowTitleHeight, and 10000 wide so it spans any window.
    /// </summary>
    protected virtual void WindowFunc(int id)
    {
        GUI.Label(this.messageRect, this.message, this.messageTextStyle);
        for (int buttonIndex = 0; buttonIndex < this.buttonCount; ++buttonIndex)
        {
            if (this.buttons[buttonIndex].GUIButton())
                this.ButtonPressed(buttonIndex);
        }
        GUI.DragWindow(new Rect(0, 0, 10000.0f, 20.0f));
    }

    /// <summary>
    /// Maps a button index to the answer for the current type. YesNo gives Yes or No, CustomButtons
    /// gives First to Third, and ShowAgainButtons gives DontShowAgain for index 0 and OK for index
    /// 1. Other types leave pressedButton unchanged.
    /// </summary>
    private void ButtonPressed(int buttonIndex)
    {
        if (this.dialogType == DialogWindow.Type.OK)
        {
            this.pressedButton = DialogWindow.ButtonType.OK;
        }
        else if (this.dialogType == DialogWindow.Type.YesNo)
        {
            if (buttonIndex == 0)
                this.pressedButton = DialogWindow.ButtonType.Yes;
            if (buttonIndex != 1)
                return;
            this.pressedButton = DialogWindow.ButtonType.No;
        }
        else if (this.dialogType == DialogWindow.Type.CustomButtons)
        {
            if (buttonIndex == 0)
                this.pressedButton = DialogWindow.ButtonType.First;
            if (buttonIndex == 1)
                this.pressedButton = DialogWindow.ButtonType.Second;
            if (buttonIndex != 2)
                return;
            this.pressedButton = DialogWindow.ButtonType.Third;
        }
        else
        {
            if (this.dialogType != DialogWindow.Type.ShowAgainButtons)
                return;
            if (buttonIndex == 0)
                this.pressedButton = DialogWindow.ButtonType.DontShowAgain;
            if (buttonIndex != 1)
                return;
            this.pressedButton = DialogWindow.ButtonType.OK;
        }
    }

    /// <summary>
    /// Returns false again as soon as GUIWindow has seen a pressed button.
    /// </summary>
    public bool IsShown()
    {
        return this.show;
    }
}
