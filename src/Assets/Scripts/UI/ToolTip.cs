using UnityEngine;

/// <summary>
/// Tool tip.
/// </summary>
public class ToolTip : MonoBehaviour 
{
   protected static readonly Vector2 tipOffset = new Vector2(34.0f, 9.0f);
    
    protected enum State 
    {
        Hidden,
        FadingIn,
        FadingOut,
        Visible
    }
    
    #region DEVEL_NOTES
    // Tool tips have four styles, depending on where do they are put on the screen 
    // related to the cursor position:
    // - BOTTOM LEFT: the base style, where tip rightest corner is at the lowest,
    // so the Cursor arrow (pointer) takes care of the covering of 51.
    // - BOTTOM RIGHT: the complementary style, where tip rightest corner is 26 points
    // higher than the lowest corner, so it does not overlap the Cursor hand.
    // - TOP LEFT: vertical complementary style, located above(vertically) the mouse pointer, 
    // which is on the highest corner of the pointer, so the rightest lower corner is above
    // both so no part of the cursor graphics overlaps.
    // - TOP RIGHT: same as the bottom right style, but vertical, so the rightest corner is
    // higher.
    // CONCLUSION: set of four styles depending on the position.
    #endregion
    
    // four possible styles depending on where it is located (which corner will touch the
    // mouse pointer).
    protected GUIStyle bottomLeftToolTipStyle = new GUIStyle();
    protected GUIStyle bottomRightToolTipStyle = null;
    protected GUIStyle topLeftToolTipStyle = null;
    protected GUIStyle topRightToolTipStyle = null;
    
    protected GUIStyle verticalLeftBottomToolTipStyle = null;
    protected GUIStyle verticalRightBottomToolTipStyle = null;
    protected GUIStyle verticalLeftTopToolTipStyle = null;
    protected GUIStyle verticalRightTopToolTipStyle = null;
    
    protected string text = string.Empty;
    
    /// <summary>
    /// Area to track to display the tool tip.
    /// </summary>
    protected Rect areaToTrack = new Rect(0,0,0,0);
    
    /// <summary>
    /// Current rect.
    /// </summary>
    protected Rect rect = new Rect(0,0,0,0);
    /// <summary>
    /// Last rect.
    /// </summary>
    protected Rect lastRect = new Rect(0,0,0,0);
    
    protected Vector2 lastMousePos = new Vector2(0,0);
    /// <summary>
    /// Mouse position.
    /// </summary>
    protected Vector2 mousePos = new Vector2(0,0);
    
    protected float fadeInTime;
    protected float fadeOutTime;
    
    /// <summary>
    /// Maximum width.
    /// </summary>
    protected float maxWidth = 200.0f;
    
    /// <summary>
    /// Time to wait before display.
    /// </summary>
    protected float timeToWaitBeforeDisplay;
    /// <summary>
    /// Display timer.
    /// </summary>
    protected float displayTimer;
    /// <summary>
    /// Fade timer.
    /// </summary>
    protected float fadeTimer;
    
    /// <summary>
    /// Current state.
    /// </summary>
    protected State state;
    
    /// <summary>
    /// Current style.
    /// </summary>
    protected GUIStyle usedStyle;
    
    /// <summary>
    /// Hides the if hovering over track area.
    /// </summary>
    protected bool hidesIfHoveringOverTheTrackedArea = true;
    
    /// <summary>
    /// Follows the mouse cursor.
    /// </summary>
    protected bool followsMouseCursor = true;
    
    protected bool useMaxWidthAsFixed;
    protected Vector2 offsetRelativeToTheTrackedAreaOrigin = new Vector2(0.0f, 0.0f);
    
    protected bool needsLayout;
    
    public ToolTip()
    {
        bottomLeftToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/rollover_top_left");
        
        bottomLeftToolTipStyle.border.top = 12;
        bottomLeftToolTipStyle.border.left = 42;
        bottomLeftToolTipStyle.border.right = 4;
        bottomLeftToolTipStyle.border.bottom = 4;
        
        // Add padding
        bottomLeftToolTipStyle.padding.left = 9;
        bottomLeftToolTipStyle.padding.right = 9;
        bottomLeftToolTipStyle.padding.top = bottomLeftToolTipStyle.border.top + 5;
        bottomLeftToolTipStyle.padding.bottom = bottomLeftToolTipStyle.border.bottom + 5;
        
        // No clipping allowed
        bottomLeftToolTipStyle.clipping = TextClipping.Overflow;
        bottomLeftToolTipStyle.alignment = TextAnchor.MiddleLeft;
        
        bottomLeftToolTipStyle.font = (Font)Resources.Load("Fonts/DIN 18");
        bottomLeftToolTipStyle.normal.textColor = Color.white;
        bottomLeftToolTipStyle.wordWrap = true;
        
        // gen bottomRight
        this.bottomRightToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.bottomRightToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/rollover_top_right");
        this.bottomRightToolTipStyle.border.right = 42;
        this.bottomRightToolTipStyle.border.left = 4;
        this.bottomRightToolTipStyle.border.top = 12;
        this.bottomRightToolTipStyle.border.bottom = 4;
        this.bottomRightToolTipStyle.padding.left = 9;
        this.bottomRightToolTipStyle.padding.right = 9;
        this.bottomRightToolTipStyle.padding.top = this.bottomRightToolTipStyle.border.top + 5;
        this.bottomRightToolTipStyle.padding.bottom = this.bottomRightToolTipStyle.border.bottom + 5;

        
        // gen topLeft
        this.topLeftToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.topLeftToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/rollover_bottom_left");
        this.topLeftToolTipStyle.border.right = 4;
        this.topLeftToolTipStyle.border.left = 42;
        this.topLeftToolTipStyle.border.top = 4;
        this.topLeftToolTipStyle.border.bottom = 12;
        this.topLeftToolTipStyle.padding.left = 9;
        this.topLeftToolTipStyle.padding.right = 9;
        this.topLeftToolTipStyle.padding.top = this.topLeftToolTipStyle.border.top + 5;
        this.topLeftToolTipStyle.padding.bottom = this.topLeftToolTipStyle.border.bottom + 5;
        
        // gen topRight
        this.topRightToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.topRightToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/rollover_bottom_right");
        this.topRightToolTipStyle.border.right = 42;
        this.topRightToolTipStyle.border.left = 4;
        this.topRightToolTipStyle.border.top = 4;
        this.topRightToolTipStyle.border.bottom = 12;
        this.topRightToolTipStyle.padding.left = 9;
        this.topRightToolTipStyle.padding.right = 9;
        this.topRightToolTipStyle.padding.top = this.topRightToolTipStyle.border.top + 5;
        this.topRightToolTipStyle.padding.bottom = this.topRightToolTipStyle.border.bottom + 5;
        
        #region VERTICAL_STYLES_INIT
        
        // gen verticalLeftBottom
        this.verticalLeftBottomToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.verticalLeftBottomToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/vrollover_left_bottom");
        this.verticalLeftBottomToolTipStyle.border.right = 12;
        this.verticalLeftBottomToolTipStyle.border.left = 4;
        this.verticalLeftBottomToolTipStyle.border.top = 4;
        this.verticalLeftBottomToolTipStyle.border.bottom = 42;
        this.verticalLeftBottomToolTipStyle.padding.left = 9;
        this.verticalLeftBottomToolTipStyle.padding.right = this.verticalLeftBottomToolTipStyle.border.right + 5;
        this.verticalLeftBottomToolTipStyle.padding.top = 9;
        this.verticalLeftBottomToolTipStyle.padding.bottom = 9;
        
        // gen verticalLeftTop
        this.verticalLeftTopToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.verticalLeftTopToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/vrollover_left_top");
        this.verticalLeftTopToolTipStyle.border.right = 12;
        this.verticalLeftTopToolTipStyle.border.left = 4;
        this.verticalLeftTopToolTipStyle.border.bottom = 4;
        this.verticalLeftTopToolTipStyle.border.top = 42;
        this.verticalLeftTopToolTipStyle.padding.left = 9;
        this.verticalLeftTopToolTipStyle.padding.right = this.verticalLeftTopToolTipStyle.border.right + 5;
        this.verticalLeftTopToolTipStyle.padding.top = 9;
        this.verticalLeftTopToolTipStyle.padding.bottom = 9;
        
        // gen verticalRightTop
        this.verticalRightTopToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.verticalRightTopToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/vrollover_right_top");
        this.verticalRightTopToolTipStyle.border.right = 4;
        this.verticalRightTopToolTipStyle.border.left = 12;
        this.verticalRightTopToolTipStyle.border.bottom = 4;
        this.verticalRightTopToolTipStyle.border.top = 42;
        this.verticalRightTopToolTipStyle.padding.left = this.verticalRightTopToolTipStyle.border.left + 5;
        this.verticalRightTopToolTipStyle.padding.right = 9;
        this.verticalRightTopToolTipStyle.padding.top = 9;
        this.verticalRightTopToolTipStyle.padding.bottom = 9;
        
        // gen verticalRightBottom
        this.verticalRightBottomToolTipStyle = new GUIStyle(this.bottomLeftToolTipStyle);
        this.verticalRightBottomToolTipStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/vrollover_right_bottom");
        this.verticalRightBottomToolTipStyle.border.right = 4;
        this.verticalRightBottomToolTipStyle.border.left = 12;
        this.verticalRightBottomToolTipStyle.border.bottom = 42;
        this.verticalRightBottomToolTipStyle.border.top = 4;
        this.verticalRightBottomToolTipStyle.padding.left = this.verticalRightBottomToolTipStyle.border.left + 5;
        this.verticalRightBottomToolTipStyle.padding.right = 9;
        this.verticalRightBottomToolTipStyle.padding.top = 9;
        this.verticalRightBottomToolTipStyle.padding.bottom = 9;
        #endregion VERTICAL_STYLES_INIT
    }
    
    void Start()
    {
    }
    
    void Update()
    {
        mousePos = new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y);
        
        if (mousePos.x >= areaToTrack.x && mousePos.x < areaToTrack.x + areaToTrack.width
            && mousePos.y >= areaToTrack.y && mousePos.y < areaToTrack.y + areaToTrack.height)
        {
            if (state==State.FadingIn)
            {
                // Check if mouse cursor has been moved
                if (!hidesIfHoveringOverTheTrackedArea || Mathf.Abs(mousePos.x-lastMousePos.x)<1.0f && Mathf.Abs(mousePos.y-lastMousePos.y)<1.0f)
                {
                    if (!hidesIfHoveringOverTheTrackedArea && followsMouseCursor)
                    {
                        needsLayout = true;
                    }
                    // Update timer
                    fadeTimer += Time.deltaTime;
                    if (fadeTimer>=fadeInTime)
                    {
                        state = State.Visible;
                    }
                }
                // Moved the cursor so hide it
                else
                {
                    state = State.FadingOut;
                    fadeTimer = 0;
                }
            }
            else if (state==State.Hidden)
            {
                // Check if mouse cursor has been moved
                if (Mathf.Abs(mousePos.x-lastMousePos.x)<1.0f && Mathf.Abs(mousePos.y-lastMousePos.y)<1.0f)
                {
                    // Update timer
                    displayTimer += Time.deltaTime;
                    if (displayTimer>=timeToWaitBeforeDisplay)
                    {
                        state = State.FadingIn;
                        fadeTimer = 0;
                        needsLayout = true;
                    }
                }
                // Moved the cursor so reset timer
                else
                {
                    displayTimer = 0.0f;
                }
            }
            else if (state==State.FadingOut)
            {
                // Update timer
                fadeTimer += Time.deltaTime;
                if (fadeTimer>=fadeOutTime)
                {
                    state = State.Hidden;
                    displayTimer = 0.0f;
                }
            }
            else if (state==State.Visible)
            {
                if (Mathf.Abs(mousePos.x-lastMousePos.x)>=1.0f || Mathf.Abs(mousePos.y-lastMousePos.y)>=1.0f)
                {
                    if (followsMouseCursor)
                    {
                        if (!hidesIfHoveringOverTheTrackedArea)
                        {
                            needsLayout = true;
                        }
                        else
                        {
                            // Moved cursor so start fading out
                            state = State.FadingOut;
                            fadeTimer = 0.0f;
                        }
                    }
                }
                
            }
        }
        // Not over area so hide tip
        else
        {
            state = State.Hidden;
            displayTimer = 0.0f;
        }
        
        lastMousePos = mousePos;
        
    }
    
    void OnGUI()
    {
        if (GUI.enabled)
        {
            GUI.depth = -2000;
            
            // Check for layout
            if (needsLayout)
            {
                Layout();
                needsLayout = false;
            }
            
            if (state==State.Visible)
            {
                GUI.Label(rect, text, usedStyle);
            }
            else if (state==State.FadingIn)
            {
                float alpha = fadeTimer/fadeInTime;
                GUI.backgroundColor = new Color(1,1,1,alpha);
                GUI.contentColor = new Color(1,1,1,alpha);
                GUI.Label(rect, text, usedStyle);
            }
            else if (state==State.FadingOut)
            {
                float alpha = 1.0f-fadeTimer/fadeOutTime;
                GUI.backgroundColor = new Color(1,1,1,alpha);
                GUI.contentColor = new Color(1,1,1,alpha);
                GUI.Label(rect, text, usedStyle);
            }
        }
    }

    /// <summary>
    /// Gets or sets the fade in time.
    /// </summary>
    /// <value>Fade in time.</value>
    public float FadeInTime
    {
        get{return fadeInTime;}
        set{fadeInTime = value;}
    }
    
    /// <summary>
    /// Gets or sets the fade out time.
    /// </summary>
    /// <value>Fade out time.</value>
    public float FadeOutTime
    {
        get{return fadeOutTime;}
        set{fadeOutTime = value;}
    }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
        get{return text;}
        set 
        {
            if (text!=value)
            {
                text = value;
                needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Gets or sets the area to track.
    /// </summary>
    /// <value>The area to track.</value>
    public Rect AreaToTrack
    {
        get{return areaToTrack;}
        set
        {
            if (!Mathf.Approximately(areaToTrack.x, value.x) || !Mathf.Approximately(areaToTrack.y, value.y) ||
                !Mathf.Approximately(areaToTrack.width, value.width) || !Mathf.Approximately(areaToTrack.height, value.height))
            {
                areaToTrack = value;
                needsLayout = true;
            }
        }
    }

    /// <summary>
    /// Gets or sets the time to wait before display.
    /// </summary>
    /// <value>Time before displayed.</value>
    public float TimeToWaitBeforeDisplay
    {
        get{return timeToWaitBeforeDisplay;}
        set{timeToWaitBeforeDisplay = value;}
    }

    /// <summary>
    /// Gets or sets the max width for the ToolTip.
    /// </summary>
    /// <value>The max width.</value>
    public float MaxWidth
    {
        get{return maxWidth;}
        set{maxWidth = value;}
    }
    
    protected void Layout()
    {
        // Positioning
        if (mousePos.x<=areaToTrack.x+areaToTrack.width/2.0f)
        {
            usedStyle = bottomLeftToolTipStyle;
        }
        else
        {
            usedStyle = bottomRightToolTipStyle;
        }
        
        // Calculate size to fit
        float textWidth = maxWidth-usedStyle.padding.left-usedStyle.padding.right;
        int numLines;
        
        Vector2 stringSize = Calc.CalcSize(text, usedStyle, textWidth, out numLines);
        
        rect.width = useMaxWidthAsFixed ? maxWidth : usedStyle.padding.left+usedStyle.padding.right + stringSize.x;
        rect.height = usedStyle.padding.top+usedStyle.padding.bottom + stringSize.y;
        
        // Positioning
        if (followsMouseCursor)
        {
            rect.y = mousePos.y+Cursor.Instance.Size.y-Cursor.Instance.ActivePointOffset.y;
            rect.x = mousePos.x-(usedStyle == bottomRightToolTipStyle ? rect.width-tipOffset.x : tipOffset.x);
        }
        else
        {
            rect.y = areaToTrack.y+offsetRelativeToTheTrackedAreaOrigin.y-tipOffset.y;
            rect.x = areaToTrack.x+offsetRelativeToTheTrackedAreaOrigin.x;
        }

        // Verify vertical plane boundary
        if (rect.y+rect.height>Screen.height)
        {
            if (usedStyle == bottomLeftToolTipStyle) 
            {
                usedStyle = topLeftToolTipStyle;
            }
            else
            {
                usedStyle = topRightToolTipStyle;
            }

            // Vertical placement depends on the follow flag.
            if (followsMouseCursor)
            {
                rect.y = mousePos.y+Cursor.Instance.ActivePointOffset.y-rect.height;
            }
            else
            {
                rect.y = areaToTrack.y+tipOffset.y-rect.height;
            }
        }
        
        lastRect = rect;
    }
    
    /// <summary>
    /// Hides the tool tip when the cursor moves over the tracked area (true) or doesn't (false).
    /// </summary>
    /// <value><c>true</c> hides tool tip behavior; otherwise, <c>false</c>.</value>
    public bool HidesIfHoveringOverTheTrackedArea
    {
        get{return hidesIfHoveringOverTheTrackedArea;}
        set{hidesIfHoveringOverTheTrackedArea = value;}
    }
    
    /// <summary>
    /// Shows up the tip under the mouse cursor position (true), or relative to the tracked area
    /// origin (false).
    /// </summary>
    /// <value><c>true</c> follows mouse cursor; otherwise, <c>false</c>.</value>
    public bool FollowsMouseCursor
    {
        get{return followsMouseCursor;}
        set{followsMouseCursor = value;}
    }
    
    public bool UseMaxWidthAsFixed
    {
        get{return useMaxWidthAsFixed;}
        set{useMaxWidthAsFixed = value;}
    }
    
    public Vector2 OffsetRelativeToTheTrackedAreaOrigin
    {
        get{return offsetRelativeToTheTrackedAreaOrigin;}
        set
        {
            offsetRelativeToTheTrackedAreaOrigin = value;
            
            if (offsetRelativeToTheTrackedAreaOrigin.x<0.0f)
            {
                offsetRelativeToTheTrackedAreaOrigin.x=0.0f;
            }
            if (offsetRelativeToTheTrackedAreaOrigin.y<0.0f)
            {
                offsetRelativeToTheTrackedAreaOrigin.y=0.0f;
            }
            
            if (offsetRelativeToTheTrackedAreaOrigin.x>=areaToTrack.width)
            {
                offsetRelativeToTheTrackedAreaOrigin.x=areaToTrack.width-1.0f;
            }
            
            if (offsetRelativeToTheTrackedAreaOrigin.y>=areaToTrack.height)
            {
                offsetRelativeToTheTrackedAreaOrigin.y=areaToTrack.height-1.0f;
            }
            
            if (followsMouseCursor)
            {
                needsLayout = true;
            }
            
        }
    }
}
