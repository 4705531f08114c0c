/*
 * Arranges SVGUIElement items into an optional title above a scrollable grid of equal-sized cells,
 * and forwards their click and hover states to two callbacks. Mutators set guiNeedsLayout. The
 * next PassOnGUI or Bounds read then captures the skin scrollbar sizes and runs Layout. Layout
 * sizes every cell to the largest GetSizeThatFits result, picks a column count and assigns each
 * element's Frame. It then shrinks and centres the scroll view and title inside frame. PassOnGUI
 * draws the title, opens a scroll view over bounds and calls each element's OnGUI, while
 * GetVisibleRect and GetVisibleScreenRect map an element's frame through the scroll offset.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using UnityEngine;

public class SVGUIElementContainerView
{
    public delegate void ElementStateDelegate( SVGUIElement element );

    /// <summary>
    /// Called with the element whose OnGUI returned Active.
    /// </summary>
    protected ElementStateDelegate elementSelectionCallback;
    /// <summary>
    /// Called with each hovered element, and with null once per PassOnGUI when nothing is hovered.
    /// </summary>
    protected ElementStateDelegate elementHoverCallback;
    protected static readonly float contentSpacing                  = 15f;
    protected static readonly float titlePaddingPercent             = 0.015f;
    protected static readonly int originalTitleFontSize             = 22;

    /// <summary>
    /// frame is the area given by the owner; bounds is the cell grid's content size with origin
    /// zero, used as the scroll view's view rect; controlBounds spans from the title top to the
    /// scroll view bottom after centring.
    /// </summary>
    protected Rect frame                    = new Rect(0,0,0,0);
    protected Rect bounds                   = new Rect(0,0,0,0);
    protected Rect scrollViewRect           = new Rect(0,0,0,0);
    protected Rect titleRect                = new Rect(0,0,0,0);
    protected Rect controlBounds            = new Rect(0,0,0,0);
    protected Font originalTitleFont;
    /// <summary>
    /// Scrollbar thickness actually reserved; Layout starts from the skin sizes and zeroes a
    /// component when that scrollbar is not needed.
    /// </summary>
    protected Vector2 horizontalScrollBarSize = new Vector2(0,0);
    protected Vector2 verticalScrollBarSize = new Vector2(0,0);

    protected Vector2 interElementSpacing   = new Vector2(0,0);
    protected Vector2 scrollPosition        = new Vector2(0,0);
    /// <summary>
    /// Zero means no column limit.
    /// </summary>
    protected int maxColumnCount            = 0;

    protected ArrayList containedElements   = new ArrayList();
    protected string title                  = string.Empty;    
    protected GUIStyle titleStyle           = new GUIStyle();
    protected bool guiNeedsLayout           = true;
    protected bool allowHorizontalScrolling = true;
    /// <summary>
    /// Skin scrollbar sizes captured just before each layout and copied by Layout into the working
    /// sizes above.
    /// </summary>
    protected Vector2 GUISkinHorizontalScrollBarSize;
    protected Vector2 GUISkinVerticalScrollBarSize;

    public SVGUIElementContainerView()
    {        
        // Background
        titleStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");
        
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.MiddleLeft;
        
        // Font Loading
        originalTitleFont = (Font)Resources.Load("Fonts/DIN "+originalTitleFontSize);
        titleStyle.font = originalTitleFont;
        
        titleStyle.normal.textColor = Color.white;
        titleStyle.border.left = 1;
        titleStyle.border.right = 1;
    }
    
    public void AddElement( SVGUIElement element )
    {
        containedElements.Add(element);
        guiNeedsLayout = true;
    }
    
    public void AddElements( SVGUIElement[] elements )
    {
        containedElements.AddRange(elements);
        guiNeedsLayout = true;
    }
    
    public void RemoveAll()
    {
        containedElements.Clear();
        guiNeedsLayout = true;
    }
    
    public void PassOnGUI()
    {
        if (guiNeedsLayout) { 
            // Scrollbar sizes are read from the active skin only when a layout is pending, so a
            // skin change takes effect after the next change that requests layout.
            GUISkinHorizontalScrollBarSize = new Vector2(GUI.skin.horizontalScrollbar.fixedWidth, GUI.skin.horizontalScrollbar.fixedHeight);
            GUISkinVerticalScrollBarSize = new Vector2(GUI.skin.verticalScrollbar.fixedWidth, GUI.skin.verticalScrollbar.fixedHeight);
            Layout(); guiNeedsLayout = false; 
        }
        
        // titleRect height stays zero for an empty title, so no label is drawn.
        if (titleRect.height > 0)
        {
            GUI.Label(titleRect, title, titleStyle);
        }

        Vector2 origMousePos = Event.current.mousePosition;
        // Computed in container coordinates before BeginScrollView: true when the pointer is
        // outside the scroll view or over the strip reserved for its scrollbars.
        bool mousePosWithinScrollBarArea = origMousePos.x < scrollViewRect.x || origMousePos.x > scrollViewRect.x+scrollViewRect.width - verticalScrollBarSize.x ||
                            origMousePos.y < scrollViewRect.y || origMousePos.y > scrollViewRect.y+scrollViewRect.height - horizontalScrollBarSize.y;

        // bounds is the view rect, so the view scrolls on an axis only where bounds exceeds
        // scrollViewRect.
        scrollPosition = GUI.BeginScrollView(scrollViewRect,scrollPosition,bounds);                
        
        // Re-read inside the scroll view, where the position is in content coordinates.
        origMousePos = Event.current.mousePosition;
        SVGUIElement selectedElement = null;
        for (int i=0;i<containedElements.Count;i++)
        {
            SVGUIElement element = (SVGUIElement)containedElements[i];
            
            // Moves the pointer to (-1,-1) in content space, just outside every cell, so no
            // element registers hover or a click while the pointer is over a scrollbar or outside
            // the view.
            if (mousePosWithinScrollBarArea) Event.current.mousePosition = new Vector2(bounds.x-1,bounds.y-1);
            SVGUIElement.State state = element.OnGUI();
            if (state == SVGUIElement.State.Active) {
                if (elementSelectionCallback != null) elementSelectionCallback(element);
            } else if (state == SVGUIElement.State.Hover) {
                if (elementHoverCallback != null) elementHoverCallback(element);
                // The last hovered element in list order is kept; below, only whether one was
                // found matters.
                selectedElement = element;
            }            
        }
        
        // Reports a null hover on every GUI event in which no element was hovered, so listeners
        // can clear their hover state.
        if (selectedElement == null && elementHoverCallback != null) elementHoverCallback(selectedElement);
        if (mousePosWithinScrollBarArea) Event.current.mousePosition = origMousePos; // restore mouse position for scrollbar handling
        
        GUI.EndScrollView();
    }

    public Rect Frame { get { return frame; } set { frame = value; Calc.RoundRectParameters(ref frame); guiNeedsLayout = true; } }
    /// <summary>
    /// The getter reports the title's top-left, which after centring may differ from frame's
    /// origin; the setter shifts every cached rect by the difference from frame's origin without
    /// re-layout, e.g. frame at (100,50), title at (120,50), setting (200,50) moves all by 100 on
    /// x, putting the title at (220,50).
    /// </summary>
    public Vector2 Position { get {
        return new Vector2(titleRect.x,titleRect.y);
    } set {
        float deltaX = value.x - frame.x;
        float deltaY = value.y - frame.y;
        scrollViewRect.y += deltaY;
        scrollViewRect.x += deltaX;
        titleRect.y += deltaY;
        titleRect.x += deltaX;
        frame.y += deltaY;
        frame.x += deltaX;
        controlBounds.x += deltaX;
        controlBounds.y += deltaY;
    } }
    /// <summary>
    /// Returns the on-screen area actually used after centring, running a pending Layout first.
    /// </summary>
    public Rect Bounds {
        get {
            if (guiNeedsLayout) { 
                GUISkinHorizontalScrollBarSize = new Vector2(GUI.skin.horizontalScrollbar.fixedWidth, GUI.skin.horizontalScrollbar.fixedHeight);
                GUISkinVerticalScrollBarSize = new Vector2(GUI.skin.verticalScrollbar.fixedWidth, GUI.skin.verticalScrollbar.fixedHeight);
                Layout(); guiNeedsLayout = false; 
            }        
            return controlBounds;
        }
        private set {}
    }
    public ElementStateDelegate ElementSelectionCallback { get { return elementSelectionCallback; } set { elementSelectionCallback = value; } }
    public ElementStateDelegate ElementHoverCallback { get { return elementHoverCallback; } set { elementHoverCallback = value; } }
    public Vector2 InterElementSpacing { get { return interElementSpacing; } set { interElementSpacing = value; guiNeedsLayout = true; } }
    /// <summary>
    /// Negative values are stored as 0, meaning no limit.
    /// </summary>
    public int MaxColumnCount { get { return maxColumnCount; } set { if (maxColumnCount != value) { maxColumnCount = Mathf.Max(value,0); guiNeedsLayout = true; } } }
    
    /// <summary>
    /// Works in stages: measure a common cell size, place the title and scroll view in frame,
    /// choose columns and rows, assign element frames, decide which scrollbars are needed, then
    /// shrink and centre the view when the content is smaller.
    /// </summary>
    protected void Layout() {
        horizontalScrollBarSize = GUISkinHorizontalScrollBarSize;
        verticalScrollBarSize = GUISkinVerticalScrollBarSize;
        bounds.width    = 0;
        bounds.height   = 0;
        Vector2 sizeToFit;
        
        // With a column limit and no horizontal scrolling, elements are measured against one
        // column's width, e.g. frame width 500, spacing 10 and 3 columns give (500-20)/3 = 160;
        // otherwise they report their natural size.
        if (maxColumnCount > 0 && !allowHorizontalScrolling) {
            sizeToFit = GetOptimalElementSizeThatFits(new Vector2((frame.width-(interElementSpacing.x*(maxColumnCount-1)))/maxColumnCount, 0));                             
        } else {
            sizeToFit = GetOptimalElementSizeThatFits(new Vector2(0,0));                      
        }
        titleRect = frame;
        titleRect.height = 0;
        
        // Title padding is 1.5% of frame width on every side, e.g. 6 for a 400-wide frame.
        titleStyle.padding.left = (int)(titlePaddingPercent*frame.width);
        titleStyle.padding.right = titleStyle.padding.left;
        titleStyle.padding.top = titleStyle.padding.left;
        titleStyle.padding.bottom = titleStyle.padding.left;
        
        scrollViewRect = frame;
        AdjustTitleRect();
        if (titleRect.height > 0)
        {
            // Content starts contentSpacing (15) below the title.
            scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
        } else {
            scrollViewRect.y = titleRect.y;
        }       
        scrollViewRect.height = frame.y + frame.height - scrollViewRect.y;
        
        int columnCount = 0;
        float columnCountFloat = 0;
        // If every element reports zero width, columnCount stays 0, no element frame is assigned
        // and bounds stays empty.
        if (sizeToFit.x > 0) {            
                // Without horizontal scrolling, a cell wider than the frame is re-measured at the
                // frame width and placed in a single column.
                if (sizeToFit.x > frame.width && !allowHorizontalScrolling) {
                    //element bigger than container and bounds are within frame
                    columnCount = 1;
                    columnCountFloat = 1f;
                    sizeToFit = GetOptimalElementSizeThatFits(new Vector2(frame.width,0));
                } else {
                    // Columns are frame width over cell plus spacing, rounded up with horizontal
                    // scrolling and down without, e.g. width 500, cell 150, spacing 10 gives
                    // 3.125, so 4 or 3.
                    columnCountFloat = (frame.width/(sizeToFit.x+interElementSpacing.x));
                    columnCount = allowHorizontalScrolling ? (int)Mathf.CeilToInt(columnCountFloat) : (int)Mathf.FloorToInt(columnCountFloat);   
                    if (maxColumnCount > 0 && columnCount > maxColumnCount) columnCount = maxColumnCount;
                }
        }
        
        if (columnCount > 0) {
            bounds.width = columnCount*sizeToFit.x+(columnCount-1)*interElementSpacing.x;
            // Rows round up, e.g. 7 elements in 3 columns give 3 rows; height is rows times cell
            // height plus spacing between rows.
            int rowCount = containedElements.Count / columnCount + (containedElements.Count % columnCount > 0 ? 1 : 0);
            bounds.height = rowCount*sizeToFit.y + (rowCount-1)*interElementSpacing.y;
            
            // check that the vertical scrollbar fits and adjust it
            if (!allowHorizontalScrolling && bounds.height > scrollViewRect.height)
            {
                // the bounds won't be bigger than the frame width
                if (sizeToFit.x > scrollViewRect.width-verticalScrollBarSize.x-1)
                {
                    //element bigger than container and bounds are within frame
                    columnCount = 1;
                    columnCountFloat = 1f;
                    sizeToFit = GetOptimalElementSizeThatFits(new Vector2(scrollViewRect.width-verticalScrollBarSize.x-1,0));
                } else {
                    // The count is redone against the width left after the vertical scrollbar and
                    // a 1-pixel margin, always rounded down.
                    columnCountFloat = ((scrollViewRect.width-verticalScrollBarSize.x-1)/(sizeToFit.x+interElementSpacing.x));
                    columnCount = (int)Mathf.FloorToInt(columnCountFloat);          
                    if (maxColumnCount > 0 && columnCount > maxColumnCount) columnCount = maxColumnCount;
                }
                bounds.width = columnCount*sizeToFit.x+(columnCount-1)*interElementSpacing.x;
                rowCount = containedElements.Count / columnCount + (containedElements.Count % columnCount > 0 ? 1 : 0);
                bounds.height = rowCount*sizeToFit.y + (rowCount-1)*interElementSpacing.y;
            }
                        
            // Setting the frames for the elements
            Rect virtualBounds = new Rect(bounds.x,bounds.y,sizeToFit.x,sizeToFit.y);
            // Cells are filled row by row: after each element the cursor moves right by a cell
            // plus spacing and wraps to the next row when the next cell would pass the right edge
            // of bounds.
            for (int i=0;i<containedElements.Count;i++) {
                ((SVGUIElement)containedElements[i]).Frame = virtualBounds;
                virtualBounds.x += interElementSpacing.x+virtualBounds.width;
                if (virtualBounds.x+virtualBounds.width > bounds.x+bounds.width) {
                    virtualBounds.x = bounds.x;
                    virtualBounds.y += (interElementSpacing.y+virtualBounds.height);
                }
            }            
        }       
        
        // The horizontal bar is dropped when content fits the width; otherwise the vertical bar is
        // dropped if content fits the height even with the horizontal bar. The next block does the
        // same for the vertical bar.
        if (bounds.width <= scrollViewRect.width) {
            horizontalScrollBarSize.y = 0;
        } else if (bounds.height < scrollViewRect.height - horizontalScrollBarSize.y) {
            verticalScrollBarSize.x = 0;
        }
            
        if (bounds.height <= scrollViewRect.height) {
            verticalScrollBarSize.x = 0;
        } else if (bounds.width < scrollViewRect.width - verticalScrollBarSize.x) {
            horizontalScrollBarSize.y = 0;
        }
    
        // When content is narrower than the view, scroll view and title shrink to content width
        // plus the vertical bar plus 1 and are centred, e.g. frame x 0 width 500, content 300, bar
        // 15 gives width 316 at x = floor(250-158) = 92; the title is re-measured for the new
        // width.
        if (bounds.width < scrollViewRect.width - verticalScrollBarSize.x)
        {
            horizontalScrollBarSize.y = 0;
            float newWidth = bounds.width + verticalScrollBarSize.x + 1;
            float x = Mathf.Floor(frame.x + frame.width/2 - newWidth/2);
            titleRect.x = x;
            scrollViewRect.x = x;
            scrollViewRect.width = newWidth;
            titleRect.width = newWidth;
            
            AdjustTitleRect();
            if (titleRect.height > 0)
            {
                scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
            } else {
                scrollViewRect.y = titleRect.y;
            }       
            scrollViewRect.height = frame.y + frame.height - scrollViewRect.y;
        }
        
        // When content is shorter, title, spacing and scroll view are centred as one block, e.g.
        // frame y 0 height 600, content 200, no horizontal bar and title 40 give newHeight 201,
        // block 256, top y = floor(300-128) = 172.
        if (bounds.height < scrollViewRect.height - horizontalScrollBarSize.y)
        {
            float newHeight = bounds.height + horizontalScrollBarSize.y + 1;
            float contentHeight = newHeight + titleRect.height + contentSpacing;
            float y = Mathf.Floor(frame.y + frame.height/2 - contentHeight/2);
            titleRect.y = y;
            if (titleRect.height > 0)
            {
                scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
            } else {
                scrollViewRect.y = titleRect.y;
            }       
            scrollViewRect.height = newHeight;
        }
        
        // Set size bounds
        controlBounds = titleRect;
        // Keeps the title's x and width and reaches down to the scroll view bottom.
        controlBounds.height = scrollViewRect.y + scrollViewRect.height - controlBounds.y;
    }

    /// <summary>
    /// A new title is re-measured on the next layout, which can move the scroll view down.
    /// </summary>
    public String Title { get { return title; } set { title = value; guiNeedsLayout = true; } }
    public bool WordWrapTitle { get { return titleStyle.wordWrap; } set { titleStyle.wordWrap = value; guiNeedsLayout = true; } }

    /// <summary>
    /// Returns the visible part of an element's cell in container coordinates: each edge is shifted
    /// by the scroll offset and clamped to the scroll view minus the scrollbar strips, so a cell
    /// scrolled fully out gives zero width or height.
    /// </summary>
    public Rect GetVisibleScreenRect(SVGUIElement element) {
        Rect elementFrame = element.Frame;
        Rect elementVisibleFrame = new Rect(0,0,0,0);
        
        float x1 = scrollViewRect.x + elementFrame.x - scrollPosition.x;
        if (x1 < scrollViewRect.x) {
            x1 = scrollViewRect.x;
        } else if (x1 > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x) {
            x1 = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;
        }
        
        float x2 = scrollViewRect.x + elementFrame.x + elementFrame.width - scrollPosition.x;
        if (x2 > scrollViewRect.x + scrollViewRect.width-verticalScrollBarSize.x) {
            x2 = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;
        } else if (x2 < scrollViewRect.x) {
            x2 = scrollViewRect.x;
        }
        
        elementVisibleFrame.width = x2-x1;
        elementVisibleFrame.x = x1;
        
        float y1 = scrollViewRect.y + elementFrame.y - scrollPosition.y;
        if (y1 < scrollViewRect.y) {
            y1 = scrollViewRect.y;
        } else if (y1 > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y) {
            y1 = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
        }
        
        float y2 = scrollViewRect.y + elementFrame.y + elementFrame.height - scrollPosition.y;
        if (y2 > scrollViewRect.y + scrollViewRect.height-horizontalScrollBarSize.y) {
            y2 = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
        } else if (y2 < scrollViewRect.y) {
            y2 = scrollViewRect.y;
        }
        
        elementVisibleFrame.height = y2-y1;
        elementVisibleFrame.y = y1;
        
        return elementVisibleFrame;
    }
    
    /// <summary>
    /// Same clamping as GetVisibleScreenRect but relative to the scroll view's top-left, e.g. a
    /// cell at x 300 width 100, scroll x 250, view width 200 with a 15 bar gives x 50 to 150.
    /// </summary>
    public Rect GetVisibleRect(SVGUIElement element) {
        Rect elementFrame = element.Frame;
        Rect elementVisibleFrame = new Rect(0,0,0,0);
        
        float x1 = elementFrame.x - scrollPosition.x;
        if (x1 < 0) {
            x1 = 0;
        } else if (x1 > scrollViewRect.width - verticalScrollBarSize.x) {
            x1 = scrollViewRect.width - verticalScrollBarSize.x;
        }
        
        float x2 = elementFrame.x + elementFrame.width - scrollPosition.x;
        if (x2 > scrollViewRect.width-verticalScrollBarSize.x) {
            x2 = scrollViewRect.width - verticalScrollBarSize.x;
        } else if (x2 < 0) {
            x2 = 0;
        }
        
        elementVisibleFrame.width = x2-x1;
        elementVisibleFrame.x = x1;
        
        float y1 = elementFrame.y - scrollPosition.y;
        if (y1 < 0) {
            y1 = 0;
        } else if (y1 > scrollViewRect.height - horizontalScrollBarSize.y) {
            y1 = scrollViewRect.height - horizontalScrollBarSize.y;
        }
        
        float y2 = elementFrame.y + elementFrame.height - scrollPosition.y;
        if (y2 > scrollViewRect.height-horizontalScrollBarSize.y) {
            y2 = scrollViewRect.height - horizontalScrollBarSize.y;
        } else if (y2 < 0) {
            y2 = 0;
        }
        
        elementVisibleFrame.height = y2-y1;
        elementVisibleFrame.y = y1;
        
        return elementVisibleFrame;
    }
    
    public bool AllowHorizontalScrolling { get { return allowHorizontalScrolling; } set { allowHorizontalScrolling = value; guiNeedsLayout = true; } }
    
    /// <summary>
    /// Only a non-empty title changes the height; otherwise it stays at the 0 Layout set. With word
    /// wrap the height comes from wrapping at the padded width; without it, Calc.CalcSize gets the
    /// padded width, frame height and original font size.
    /// </summary>
    protected void AdjustTitleRect()
    {
        if (title != string.Empty) {
            Vector2 titleSize = new Vector2(0,0);
            titleStyle.font = originalTitleFont;            
            float titleWidth = titleRect.width-titleStyle.padding.left-titleStyle.padding.right;
            if (titleStyle.wordWrap) {
                int lineCount = 0; 
                titleSize = Calc.CalcSize(title,titleStyle,titleWidth,out lineCount);
            } else {
                float titleHeight = frame.height-titleStyle.padding.top-titleStyle.padding.bottom;
                int fontSize;
                titleSize = Calc.CalcSize(titleStyle,title,new Vector2(titleWidth,titleHeight),originalTitleFontSize, out fontSize);
            }
            titleRect.height = titleSize.y+titleStyle.padding.top+titleStyle.padding.bottom;
        }        
    }    

    /// <summary>
    /// Cell size is the per-axis maximum over all elements, so width and height may come from
    /// different elements; an empty list gives (0,0).
    /// </summary>
    protected Vector2 GetOptimalElementSizeThatFits(Vector2 sizeToFit)
    {
        Vector2 optimalSize = new Vector2(0,0);
        
        foreach( SVGUIElement element in containedElements )
        {
            Vector2 size = element.GetSizeThatFits(sizeToFit);
            if (size.x > optimalSize.x) optimalSize.x = size.x;
            if (size.y > optimalSize.y) optimalSize.y = size.y;
        }
        
        return optimalSize;
    }
    
    public int ElementCount { get { return containedElements.Count; } private set {} }
}
