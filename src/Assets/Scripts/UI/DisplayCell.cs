/*
 * Draws one immediate-mode GUI cell: a background, a value shown as a label or an editable text
 * field, an optional caption under it and an optional button in the bottom-right corner, and
 * reports the frame's button press or value edit to the caller. Setters record changes and set
 * needsLayout; LayoutCell runs later, from OnGUI or from a font-size getter, and splits the padded
 * rect among the parts that are present. OnGUI must run inside Unity's GUI pass, because it copies
 * GUI.skin and reads Event.current. Flag changes go through ProcessFlags, which decides whether
 * the style or the layout must be redone.
 */
using System;
using UnityEngine;

public class DisplayCell
{
    /// <summary>
    /// Bit flags that combine: EditableNumericOnly is Editable plus NumericOnly, ReserveSpaceForAll
    /// is the three reserve bits 0x4, 0x8 and 0x10, and All is all five bits.
    /// </summary>
    [Flags]
    public enum Flags
    {
        None = 0,
        Editable = 1,
        NumericOnly = 2,
        EditableNumericOnly = 0x3,
        ReserveSpaceForButton = 0x4,
        ReserveSpaceForLabel = 0x8,
        ReserveSpaceForValue = 0x10,
        ReserveSpaceForAll = 0x1c,
        All = 0x1f
    }

    /// <summary>
    /// Bits returned by OnGUI; a click and an edit in the same frame set both.
    /// </summary>
    [Flags]
    public enum ActionResult
    {
        None = 0,
        ButtonPressed = 0x1,
        ValueChanged = 0x2,
        All = 0x3
    }

    /// <summary>
    /// Default and Custom are cast to indices 0 and 1 of the two-element editableStyle array built
    /// in OnGUI.
    /// </summary>
    public enum EditableStyleType
    {
        Default,
        Custom,
        Count
    }

    /// <summary>
    /// Field initializers run before this body, so the fonts load with the initial sizes 36, 11 and
    /// 15 from "Fonts/DIN &lt;size&gt;". The editable styles are not built here because they copy
    /// GUI.skin, which Unity only allows inside OnGUI.
    /// </summary>
    public DisplayCell()
    {
        this.readonlyStyle.font = (Font)Resources.Load("Fonts/DIN " + this.valueFontSize);
        this.readonlyStyle.normal.textColor = Color.white;
        this.readonlyStyle.clipping = TextClipping.Overflow;
        this.readonlyStyle.alignment = TextAnchor.LowerRight;
        this.usedStyle = this.readonlyStyle;
        // The original fonts are the unscaled ones; LayoutCell puts them back on each style before
        // measuring, so fitting always starts from the requested size.
        this.originalValueFont = this.readonlyStyle.font;
        this.labelStyle.font = (Font)Resources.Load("Fonts/DIN " + this.labelFontSize);
        this.labelStyle.normal.textColor = Color.black;
        this.labelStyle.clipping = TextClipping.Clip;
        this.labelStyle.alignment = TextAnchor.UpperRight;
        this.originalLabelFont = this.labelStyle.font;
        this.buttonStyle.clipping = TextClipping.Overflow;
        this.buttonStyle.alignment = TextAnchor.MiddleCenter;
        this.buttonStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/MainMenu/MMBottomButton");
        this.buttonStyle.font = (Font)Resources.Load("Fonts/DIN " + this.buttonFontSize);
        this.buttonStyle.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
        this.buttonStyle.hover.background = (Texture2D)ResourceLoader.Instance.Get("gui/MainMenu/MMBottomButtonOver");
        this.buttonStyle.hover.textColor = Color.white;
        this.originalButtonFont = this.buttonStyle.font;
        this.background = (Texture)ResourceLoader.Instance.Get("gui/single_number_bg");
    }

    /// <summary>
    /// Chains to the parameterless constructor first so styles exist; the flags pass through
    /// ProcessFlags, which marks the style for reselection when Editable is added to the default
    /// NumericOnly.
    /// </summary>
    public DisplayCell(string _labelText, string _buttonTitle, DisplayCell.Flags _flags) : this()
    {
        this.labelText = _labelText;
        this.buttonTitle = _buttonTitle;
        this.CellFlags = _flags;
    }

    /// <summary>
    /// A change only forces layout when the cell is editable. The style actually drawn is
    /// reselected only after ProcessFlags sets checkUsedStyle.
    /// </summary>
    public DisplayCell.EditableStyleType EditableStyle
    {
        get
        {
            return this.editableStyleType;
        }
        set
        {
            if (this.editableStyleType != value)
            {
                this.editableStyleType = value;
                if (this.IsFlagSet(DisplayCell.Flags.Editable))
                {
                    this.needsLayout = true;
                }
            }
        }
    }

    /// <summary>
    /// An inactive cell is still drawn, but with GUI.enabled turned off during OnGUI; no relayout
    /// is needed.
    /// </summary>
    public bool Active
    {
        get
        {
            return this.active;
        }
        set
        {
            this.active = value;
        }
    }

    /// <summary>
    /// The setter compares old and new bits in ProcessFlags before storing them.
    /// </summary>
    public DisplayCell.Flags CellFlags
    {
        get
        {
            return this.flags;
        }
        set
        {
            this.ProcessFlags(value);
        }
    }

    /// <summary>
    /// Replacing the rect forces a full relayout, unlike Position, which only shifts the computed
    /// rects.
    /// </summary>
    public Rect Rect
    {
        get
        {
            return this.rect;
        }
        set
        {
            this.rect = value;
            this.needsLayout = true;
        }
    }

    /// <summary>
    /// The getter returns the fitted size, running a pending LayoutCell first, so reading it can
    /// move the sub-rects. The setter only stores the requested size and loads its font; the fitted
    /// size is known after the next layout.
    /// </summary>
    public int ValueFontSize
    {
        get
        {
            if (this.needsLayout)
            {
                this.LayoutCell();
                this.needsLayout = false;
            }
            return this.valueFontSize;
        }
        set
        {
            if (this.originalValueFontSize != value)
            {
                this.originalValueFontSize = value;
                this.originalValueFont = (Font)Resources.Load("Fonts/DIN " + this.originalValueFontSize);
                this.needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Same lazy pattern as ValueFontSize: requested size in the setter, fitted size from the
    /// getter.
    /// </summary>
    public int LabelFontSize
    {
        get
        {
            if (this.needsLayout)
            {
                this.LayoutCell();
                this.needsLayout = false;
            }
            return this.labelFontSize;
        }
        set
        {
            if (this.originalLabelFontSize != value)
            {
                this.originalLabelFontSize = value;
                this.originalLabelFont = (Font)Resources.Load("Fonts/DIN " + this.originalLabelFontSize);
                this.needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Relayouts only when the text changes. numericValue is not updated here, so NumericValue
    /// keeps its last parsed or assigned number.
    /// </summary>
    public string Value
    {
        get
        {
            return this.value;
        }
        set
        {
            if (this.value != value)
            {
                this.value = value;
                this.needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Formats the number by fixedFractionDigitCount and stores it only when the resulting text
    /// differs from the current text. With 2 digits, setting 3.14159 stores "3.14" but keeps
    /// 3.14159; a later 3.141 also yields "3.14", so numericValue stays 3.14159.
    /// </summary>
    public float NumericValue
    {
        get
        {
            return this.numericValue;
        }
        set
        {
            // Negative count: plain float.ToString in the current culture.
            if (this.fixedFractionDigitCount < 0)
            {
                string text = value.ToString();
                if (this.value != text)
                {
                    this.numericValue = value;
                    this.value = text;
                    this.needsLayout = true;
                }
            }
            else
            {
                if (this.fixedFractionDigitCount == 0)
                {
                    int wholeValue;
                    // Zero digits truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2, and
                    // the whole number replaces numericValue.
                    if (value >= 0f)
                    {
                        wholeValue = Mathf.FloorToInt(value);
                    }
                    else
                    {
                        wholeValue = Mathf.CeilToInt(value);
                    }
                    string text = wholeValue.ToString();
                    if (this.value != text)
                    {
                        this.value = text;
                        this.numericValue = wholeValue;
                        this.needsLayout = true;
                    }
                }
                else
                {
                    if (this.fixedFractionDigitCount > 0)
                    {
                        // "F" plus the count rounds only the text, for example 2 digits turns 1.5
                        // into "1.50"; numericValue keeps the unrounded input.
                        string text = value.ToString("F" + this.fixedFractionDigitCount);
                        if (this.value != text)
                        {
                            this.numericValue = value;
                            this.value = text;
                            this.needsLayout = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// An empty title hides the button and lets LayoutCell hand its height to the other parts
    /// unless ReserveSpaceForButton is set.
    /// </summary>
    public string ButtonTitle
    {
        get
        {
            return this.buttonTitle;
        }
        set
        {
            if (this.buttonTitle != value)
            {
                this.buttonTitle = value;
                this.needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Same lazy pattern as ValueFontSize, for the button text.
    /// </summary>
    public int ButtonFontSize
    {
        get
        {
            if (this.needsLayout)
            {
                this.LayoutCell();
                this.needsLayout = false;
            }
            return this.buttonFontSize;
        }
        set
        {
            if (this.originalButtonFontSize != value)
            {
                this.originalButtonFontSize = value;
                this.originalButtonFont = (Font)Resources.Load("Fonts/DIN " + this.originalButtonFontSize);
                this.needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Called once per GUI event. Order: build editable styles once, reselect the style, lay out,
    /// draw background, disable GUI if inactive, then value, label and button, then restore
    /// GUI.enabled.
    /// </summary>
    public DisplayCell.ActionResult OnGUI()
    {
        DisplayCell.ActionResult actionResult = DisplayCell.ActionResult.None;
        // Built on first call because they copy GUI.skin.textField, which is only available during
        // GUI calls.
        if (this.editableStyle == null)
        {
            this.editableStyle = new GUIStyle[2];
            GUIStyle defaultStyle = new GUIStyle(GUI.skin.textField);
            defaultStyle.alignment = TextAnchor.MiddleRight;
            defaultStyle.clipping = TextClipping.Clip;
            defaultStyle.font = this.originalValueFont;
            this.editableStyle[0] = defaultStyle;
            // Copies the default style, then gives every state one texture and black text so focus
            // or hover looks the same; padding equal to the 20/10 border keeps the text inside the
            // texture's unscaled edges.
            GUIStyle customStyle = new GUIStyle(defaultStyle);
            customStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/GraphTraining/textfield");
            customStyle.focused.background = customStyle.normal.background;
            customStyle.active.background = customStyle.normal.background;
            customStyle.onActive.background = customStyle.normal.background;
            customStyle.onFocused.background = customStyle.normal.background;
            customStyle.onHover.background = customStyle.normal.background;
            customStyle.hover.background = customStyle.normal.background;
            customStyle.normal.textColor = Color.black;
            customStyle.hover.textColor = customStyle.normal.textColor;
            customStyle.onHover.textColor = customStyle.normal.textColor;
            customStyle.onFocused.textColor = customStyle.normal.textColor;
            customStyle.onActive.textColor = customStyle.normal.textColor;
            customStyle.active.textColor = customStyle.normal.textColor;
            customStyle.focused.textColor = customStyle.normal.textColor;
            customStyle.border.left = 20;
            customStyle.border.top = 10;
            customStyle.border.right = 20;
            customStyle.border.bottom = 10;
            customStyle.padding.left = customStyle.border.left;
            customStyle.padding.top = customStyle.border.top;
            customStyle.padding.right = customStyle.border.right;
            customStyle.padding.bottom = customStyle.border.bottom;
            this.editableStyle[1] = customStyle;
        }
        // checkUsedStyle is set by ProcessFlags when Editable toggles.
        if (this.checkUsedStyle)
        {
            if (this.IsFlagSet(DisplayCell.Flags.Editable))
            {
                this.usedStyle = this.editableStyle[(int)this.editableStyleType];
            }
            else
            {
                this.usedStyle = this.readonlyStyle;
            }
            this.checkUsedStyle = false;
        }
        // Layout runs after the style choice because LayoutCell sets the font on usedStyle.
        if (this.needsLayout)
        {
            this.LayoutCell();
            this.needsLayout = false;
        }
        GUI.DrawTexture(this.rect, this.background);
        // GUI.enabled is only changed when it was on and the cell is inactive, and restored under
        // the same condition, so an outer disabled state is left alone.
        bool enabled = GUI.enabled;
        if (enabled && !this.active)
        {
            GUI.enabled = false;
        }
        if (this.IsFlagSet(DisplayCell.Flags.Editable))
        {
            // The key state is read before TextField because the field consumes the event and
            // changes its type to Used; ValueChanged thus reflects a consumed key press, not a
            // comparison of old and new text.
            bool keyDown = Event.current.isKey && Event.current.type == EventType.KeyDown;
            string text = GUI.TextField(this.valueRect, this.value, this.usedStyle);
            if (keyDown && Event.current.type == EventType.Used)
            {
                actionResult |= DisplayCell.ActionResult.ValueChanged;
                if (this.IsFlagSet(DisplayCell.Flags.NumericOnly))
                {
                    bool rejected = false;
                    bool reformatted = false;
                    // Empty text is accepted as is and numericValue keeps its previous number.
                    if (string.IsNullOrEmpty(text))
                    {
                        this.value = text;
                    }
                    else if (this.fixedFractionDigitCount < 0)
                    {
                        // TryParse writes its out value into numericValue even on failure, where
                        // it is zero; on failure value keeps the previous text.
                        rejected = !float.TryParse(text, out this.numericValue);
                        if (!rejected)
                        {
                            this.value = text;
                        }
                    }
                    else if (this.fixedFractionDigitCount == 0)
                    {
                        // Whole-number mode truncates toward zero: "12.9" becomes 12 and "-3.5"
                        // becomes -3, and the text is replaced with the integer.
                        rejected = !float.TryParse(text, out this.numericValue);
                        if (!rejected)
                        {
                            int wholeValue;
                            if (this.numericValue >= 0f)
                            {
                                wholeValue = Mathf.FloorToInt(this.numericValue);
                            }
                            else
                            {
                                wholeValue = Mathf.CeilToInt(this.numericValue);
                            }
                            this.value = wholeValue.ToString();
                            this.numericValue = wholeValue;
                            reformatted = true;
                        }
                    }
                    else if (this.fixedFractionDigitCount > 0)
                    {
                        // Fixed-digit mode rewrites the text, so with 2 digits "1.5" becomes
                        // "1.50".
                        rejected = !float.TryParse(text, out this.numericValue);
                        if (!rejected)
                        {
                            this.value = this.numericValue.ToString("F" + this.fixedFractionDigitCount);
                            reformatted = true;
                        }
                    }
                    // Rejected text clears ValueChanged; reformatted text keeps it. The event is
                    // consumed and the field drawn again with the stored value so the shown text
                    // matches value in this same frame.
                    if (rejected || reformatted)
                    {
                        if (rejected)
                        {
                            DisplayCell.ClearActionFlag(ref actionResult, DisplayCell.ActionResult.ValueChanged);
                        }
                        Event.current.Use();
                        GUI.TextField(this.valueRect, this.value, this.usedStyle);
                    }
                }
                else
                {
                    // Without NumericOnly any typed text is taken as is.
                    this.value = text;
                }
            }
        }
        else if (this.value != string.Empty)
        {
            GUI.Label(this.valueRect, this.value, this.usedStyle);
        }
        if (this.labelText != string.Empty)
        {
            GUI.Label(this.labelRect, this.labelText, this.labelStyle);
        }
        // The button is drawn only with a non-empty title; GUI.Button is true in the frame it is
        // clicked.
        if (this.buttonTitle != string.Empty && GUI.Button(this.buttonRect, this.buttonTitle, this.buttonStyle))
        {
            actionResult |= DisplayCell.ActionResult.ButtonPressed;
        }
        if (enabled && !this.active)
        {
            GUI.enabled = true;
        }
        return actionResult;
    }

    /// <summary>
    /// Pads 7% of width on each side and 5% of height top and bottom, then shares the rest among
    /// value, label and button at 0.52, 0.15 and 0.33. A missing part with no reserve flag gives
    /// its share away keeping the others' ratio: with no button, 0.15/0.52 makes value about 0.776
    /// and label about 0.224. For a 200x100 rect with all three parts, content is 172 wide and 90
    /// high, minus 8 spacing leaves 82: value 42.64, label 12.3, button 27.06.
    /// </summary>
    protected void LayoutCell()
    {
        float contentHeight = this.rect.height - DisplayCell.verticalPaddingPercent * this.rect.height * 2f;
        float contentWidth = this.rect.width - DisplayCell.horizontalPaddingPercent * this.rect.width * 2f;
        Rect contentRect = new Rect(this.rect.x + DisplayCell.horizontalPaddingPercent * this.rect.width, this.rect.y + DisplayCell.verticalPaddingPercent * this.rect.height, contentWidth, contentHeight);
        float valuePercent = DisplayCell.valueHeightPercent;
        float labelPercent = DisplayCell.labelHeightPercent;
        float buttonPercent = DisplayCell.buttonHeightPercent;
        int partCount = 0;
        if (this.buttonTitle != string.Empty || this.IsFlagSet(DisplayCell.Flags.ReserveSpaceForButton))
        {
            partCount++;
        }
        else
        {
            float ratio = labelPercent / valuePercent;
            valuePercent = 1f / (1f + ratio);
            labelPercent = 1f - valuePercent;
            buttonPercent = 0f;
        }
        if (this.labelText != string.Empty || this.IsFlagSet(DisplayCell.Flags.ReserveSpaceForLabel))
        {
            partCount++;
        }
        else
        {
            // If the button was already removed, buttonPercent is 0 here, so the ratio is 0 and
            // the value takes the whole height.
            float ratio = buttonPercent / valuePercent;
            valuePercent = 1f / (1f + ratio);
            buttonPercent = 1f - valuePercent;
            labelPercent = 0f;
        }
        // Editable counts as a present value so an empty text field still gets space.
        if (this.value != string.Empty || this.IsFlagSet(DisplayCell.Flags.ReserveSpaceForValue) || this.IsFlagSet(DisplayCell.Flags.Editable))
        {
            partCount++;
        }
        else
        {
            // With no value, what remains goes to label and button by their ratio, or all to the
            // only one left.
            if (labelPercent > 0f && buttonPercent > 0f)
            {
                float ratio = buttonPercent / labelPercent;
                labelPercent = 1f / (1f + ratio);
                buttonPercent = 1f - labelPercent;
                valuePercent = 0f;
            }
            else
            {
                if (labelPercent > 0f)
                {
                    labelPercent = 1f;
                }
                else
                {
                    if (buttonPercent > 0f)
                    {
                        buttonPercent = 1f;
                    }
                }
            }
        }
        // One spacing of 4 between each pair of present parts.
        if (partCount > 1)
        {
            contentHeight -= (partCount - 1) * DisplayCell.spacing;
        }
        // Measured against the full width and half its share of height; then the height is kept
        // between one and two measured heights and the width between the measured width and that
        // plus one height, and the button is pinned to the bottom-right of the content rect.
        if (this.buttonTitle != string.Empty)
        {
            this.buttonRect.height = contentHeight * buttonPercent;
            this.buttonRect.width = contentWidth;
            this.buttonStyle.font = this.originalButtonFont;
            Vector2 maxSize = new Vector2(this.buttonRect.width, this.buttonRect.height / 2f);
            Vector2 buttonSize = Calc.CalcSize(this.buttonStyle, this.buttonTitle, maxSize, this.originalButtonFontSize, out this.buttonFontSize);
            this.buttonRect.height = Mathf.Max(buttonSize.y, Mathf.Min(this.buttonRect.height, buttonSize.y * 2f));
            this.buttonRect.width = Mathf.Max(buttonSize.x, Mathf.Min(this.buttonRect.width, buttonSize.x + buttonSize.y));
            this.buttonRect.x = contentRect.x + contentRect.width - this.buttonRect.width;
            this.buttonRect.y = contentRect.y + contentRect.height - this.buttonRect.height;
        }
        if (this.value != string.Empty || this.IsFlagSet(DisplayCell.Flags.Editable))
        {
            this.valueRect.height = contentHeight * valuePercent;
            this.valueRect.width = contentWidth;
            this.usedStyle.font = this.originalValueFont;
            // An editable value is measured with unlimited width so only the height limits its
            // font; a read-only value is bounded by both. The rect keeps the full width, takes the
            // measured height, and pushes contentRect down so the label stacks below.
            Vector2 valueSize = Calc.CalcSize(this.usedStyle, this.value, new Vector2(this.IsFlagSet(DisplayCell.Flags.Editable) ? float.MaxValue : this.valueRect.width, this.valueRect.height), this.originalValueFontSize, out this.valueFontSize);
            this.valueRect.x = contentRect.x;
            this.valueRect.y = contentRect.y;
            this.valueRect.height = valueSize.y;
            contentRect.y += this.valueRect.height + DisplayCell.spacing;
        }
        // The label sits below the value, or at the top when there is none, with its measured
        // height.
        if (this.labelText != string.Empty)
        {
            this.labelRect.height = contentHeight * labelPercent;
            this.labelRect.width = contentWidth;
            this.labelStyle.font = this.originalLabelFont;
            Vector2 labelSize = Calc.CalcSize(this.labelStyle, this.labelText, new Vector2(this.labelRect.width, this.labelRect.height), this.originalLabelFontSize, out this.labelFontSize);
            // With clipping on, right alignment would cut off the start of overlong text;
            // switching to left keeps the start visible.
            if (labelSize.x > this.labelRect.width)
            {
                this.labelStyle.alignment = TextAnchor.UpperLeft;
            }
            else
            {
                this.labelStyle.alignment = TextAnchor.UpperRight;
            }
            this.labelRect.x = contentRect.x;
            this.labelRect.y = contentRect.y;
            this.labelRect.height = labelSize.y;
            contentRect.y += this.labelRect.height + DisplayCell.spacing;
        }
    }

    /// <summary>
    /// True only if every bit of flag is set, so EditableNumericOnly needs both bits and None is
    /// always true.
    /// </summary>
    public bool IsFlagSet(DisplayCell.Flags flag)
    {
        return DisplayCell.IsFlagSet(this.flags, flag);
    }

    /// <summary>
    /// Goes through ProcessFlags so removing Editable or a reserve bit triggers the same restyle or
    /// relayout as setting CellFlags.
    /// </summary>
    public void ClearFlag(DisplayCell.Flags flag)
    {
        this.ProcessFlags(this.flags & ~flag);
    }

    public static bool IsFlagSet(DisplayCell.Flags inFlags, DisplayCell.Flags flag)
    {
        return (inFlags & flag) == flag;
    }

    public static bool IsActionFlagSet(DisplayCell.ActionResult result, DisplayCell.ActionResult actionFlag)
    {
        return (result & actionFlag) == actionFlag;
    }

    public static void ClearActionFlag(ref DisplayCell.ActionResult result, DisplayCell.ActionResult actionFlag)
    {
        result &= ~actionFlag;
    }

    /// <summary>
    /// True when the flag is fully set in exactly one of the two values, which is an exclusive-or
    /// of the two IsFlagSet results.
    /// </summary>
    public static bool FlagDiffers(DisplayCell.Flags flag, DisplayCell.Flags inOldFlags, DisplayCell.Flags inNewFlags)
    {
        return (DisplayCell.IsFlagSet(inOldFlags, flag) && !DisplayCell.IsFlagSet(inNewFlags, flag)) || (!DisplayCell.IsFlagSet(inOldFlags, flag) && DisplayCell.IsFlagSet(inNewFlags, flag));
    }

    /// <summary>
    /// Only Editable and the three reserve bits cause work; a NumericOnly change is stored alone
    /// since it affects parsing, not layout. Editable also forces style reselection because it
    /// switches between label and text field.
    /// </summary>
    protected void ProcessFlags(DisplayCell.Flags newFlags)
    {
        if (DisplayCell.FlagDiffers(DisplayCell.Flags.Editable, this.flags, newFlags))
        {
            this.checkUsedStyle = true;
            this.needsLayout = true;
        }
        if (DisplayCell.FlagDiffers(DisplayCell.Flags.ReserveSpaceForButton, this.flags, newFlags))
        {
            this.needsLayout = true;
        }
        if (DisplayCell.FlagDiffers(DisplayCell.Flags.ReserveSpaceForLabel, this.flags, newFlags))
        {
            this.needsLayout = true;
        }
        if (DisplayCell.FlagDiffers(DisplayCell.Flags.ReserveSpaceForValue, this.flags, newFlags))
        {
            this.needsLayout = true;
        }
        this.flags = newFlags;
    }

    public Vector2 Position
    {
        get
        {
            return new Vector2(this.rect.x, this.rect.y);
        }
        // Each sub-rect keeps its offset from the old corner, so this must run before rect moves;
        // no relayout happens. Example: rect at (10,10), button x at 150, moved to (20,30): button
        // x becomes 160.
        set
        {
            this.buttonRect.x = value.x + (this.buttonRect.x - this.rect.x);
            this.buttonRect.y = value.y + (this.buttonRect.y - this.rect.y);
            this.labelRect.x = value.x + (this.labelRect.x - this.rect.x);
            this.labelRect.y = value.y + (this.labelRect.y - this.rect.y);
            this.valueRect.x = value.x + (this.valueRect.x - this.rect.x);
            this.valueRect.y = value.y + (this.valueRect.y - this.rect.y);
            this.rect.x = value.x;
            this.rect.y = value.y;
        }
    }

    /// <summary>
    /// Negative means free formatting, zero whole numbers, positive the digit count. Changing it
    /// does not reformat the current text; it applies at the next NumericValue set or edit.
    /// </summary>
    public int FixedFractionDigitCount
    {
        get
        {
            return this.fixedFractionDigitCount;
        }
        set
        {
            this.fixedFractionDigitCount = value;
        }
    }

    /// <summary>
    /// Padding is per side; the three height shares sum to 1.
    /// </summary>
    protected static readonly float horizontalPaddingPercent = 0.07f;
    protected static readonly float verticalPaddingPercent = 0.05f;
    protected static readonly float valueHeightPercent = 0.52f;
    protected static readonly float labelHeightPercent = 0.15f;
    protected static readonly float buttonHeightPercent = 0.33f;
    protected static readonly float spacing = 4f;
    /// <summary>
    /// These start both the requested and the fitted font sizes.
    /// </summary>
    protected static readonly int initialButtonFontSize = 15;
    protected static readonly int initialValueFontSize = 36;
    protected static readonly int initialLabelFontSize = 11;
    protected Rect rect = new Rect(0f, 0f, 0f, 0f);
    /// <summary>
    /// Fitted sizes written by LayoutCell through Calc.CalcSize; the original sizes further down
    /// are the requested ones.
    /// </summary>
    protected int valueFontSize = DisplayCell.initialValueFontSize;
    protected int labelFontSize = DisplayCell.initialLabelFontSize;
    protected int buttonFontSize = DisplayCell.initialButtonFontSize;
    protected string value = string.Empty;
    protected string labelText = string.Empty;
    protected GUIStyle readonlyStyle = new GUIStyle();
    protected float numericValue;
    protected GUIStyle labelStyle = new GUIStyle();
    protected GUIStyle[] editableStyle;
    protected GUIStyle usedStyle;
    protected GUIStyle buttonStyle = new GUIStyle();
    protected Texture background;
    protected bool needsLayout = true;
    protected string buttonTitle = string.Empty;
    protected Rect buttonRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect labelRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect valueRect = new Rect(0f, 0f, 0f, 0f);
    /// <summary>
    /// Default cells are NumericOnly but not editable, so parsing applies only once Editable is
    /// added.
    /// </summary>
    protected DisplayCell.Flags flags = DisplayCell.Flags.NumericOnly;
    protected bool active = true;
    /// <summary>
    /// Minus one selects free float formatting.
    /// </summary>
    protected int fixedFractionDigitCount = -1;
    protected Font originalButtonFont;
    protected Font originalValueFont;
    protected Font originalLabelFont;
    protected int originalButtonFontSize = DisplayCell.initialButtonFontSize;
    protected int originalValueFontSize = DisplayCell.initialValueFontSize;
    protected int originalLabelFontSize = DisplayCell.initialLabelFontSize;
    protected DisplayCell.EditableStyleType editableStyleType;
    /// <summary>
    /// Starts false because the constructor already picks readonlyStyle, which matches the default
    /// flags.
    /// </summary>
    protected bool checkUsedStyle;
}
