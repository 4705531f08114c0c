/*
 * Base for immediate-mode GUI items that lay themselves out lazily and report an interaction state
 * on each GUI call to whoever draws them. Setting Frame, Visible or the auto-fit flags raises
 * needsLayout. OnGUI then runs the subclass Layout once, hit-tests the mouse against frame offset
 * by the bounds origin and picks a State. It then draws the subclass content inside a GUI group
 * placed at the frame. Subclasses supply GetSizeThatFits, Layout and PassOnGUI.
 */
using System.Xml.Serialization;
using UnityEngine;

public abstract class SVGUIElement
{
    /// <summary>
    /// None is returned only by OnGUI for a hidden element; Leave lasts for a single call after a
    /// Hover, and the next miss after it gives Normal.
    /// </summary>
    public enum State { None = 0, Normal, Hover, Leave, Active };

    protected Rect frame          = new Rect(0,0,0,0);
    protected Rect bounds         = new Rect(0,0,0,0);
    protected bool autoFitsByHeight;
    protected bool autoFitsByWidth;
    protected State state         = State.Normal;
    /// <summary>
    /// Pointer position relative to the frame plus the bounds origin, updated only while the
    /// pointer is inside the hit area.
    /// </summary>
    protected Vector2 mousePos    = new Vector2(0,0);    
    protected bool needsLayout    = true;
    protected bool visible        = true;
    protected object tag;
    protected bool enabled        = true;
    /// <summary>
    /// When set, reading Bounds first runs a pending Layout, for subclasses whose Layout changes
    /// bounds.
    /// </summary>
    protected bool layoutChangesBounds;
    protected bool acceptsUserInput = true;

    public Rect  Bounds { get {
        if (layoutChangesBounds && needsLayout) { Layout(); needsLayout = false; }
        return bounds;
    } private set {} }
    /// <summary>
    /// Setting Frame copies only the size into bounds and keeps the bounds origin, so the hit area
    /// stays offset by bounds.x and bounds.y.
    /// </summary>
    public Rect  Frame { get { return frame; } set {
        frame = value;
        bounds.width    = frame.width;
        bounds.height   = frame.height;
        needsLayout     = true;
    } }
    public virtual bool AutoFitsByHeight { get { return autoFitsByHeight; }
        set { if (autoFitsByHeight != value) { autoFitsByHeight = value; needsLayout = true; } } }
    public virtual bool AutoFitsByWidth { get { return autoFitsByWidth; }
        set { if (autoFitsByWidth != value) { autoFitsByWidth = value; needsLayout = true; } } }
    /// <summary>
    /// Only a hidden-to-visible change requests a layout; hiding leaves needsLayout as it was.
    /// </summary>
    public virtual bool Visible { get { return visible; } set { if (!visible && value) needsLayout = true; visible = value; } }
    public object       Tag     { get { return tag; } set { tag = value; } }
    public bool         Enabled { get { return enabled; } set { enabled = value; } }
    public bool         NeedsLayout { get { return needsLayout; } private set {} }
    public virtual bool AcceptsUserInput { get { return acceptsUserInput; } set { acceptsUserInput = value; } }
    protected SVGUIElement()
    {
    }
    
    public abstract Vector2 GetSizeThatFits(Vector2 size);
    protected abstract void Layout();
    protected abstract void PassOnGUI();
    protected virtual void PassOnPostRender()
    {
    }
    
    public State OnGUI()
    {        
        if (!visible) return State.None;
        if (needsLayout) { Layout(); needsLayout = false; }                                           
        // The group is placed at the frame; a frame with zero or negative height borrows the
        // bounds height, e.g. frame (10,20,100,0) with bounds height 40 gives a 100x40 group.
        Rect boundsCopy = frame;
        if (boundsCopy.height <= 0.0) { boundsCopy.height = bounds.height; }
        Vector2 mouseInputCorrectedForEvents = Event.current.mousePosition;
        
        // The hit test uses inclusive edges; GUI.enabled being false or acceptsUserInput being
        // false counts as a miss.
        if (GUI.enabled && acceptsUserInput &&
            mouseInputCorrectedForEvents.x >= frame.x+bounds.x && mouseInputCorrectedForEvents.x <= frame.x+bounds.x+bounds.width &&
            mouseInputCorrectedForEvents.y >= frame.y+bounds.y && mouseInputCorrectedForEvents.y <= frame.y+bounds.y+bounds.height
            ) {           
            mousePos.x = mouseInputCorrectedForEvents.x-frame.x-bounds.x;
            mousePos.y = mouseInputCorrectedForEvents.y-frame.y-bounds.y;
            // Only a left-button mouse-down makes the element Active for this call; any other
            // event over it, including repaints, yields Hover.
            if (Event.current.isMouse &&
            Event.current.button == 0 &&
            Event.current.type == EventType.mouseDown)
                state = State.Active;
            else
                state = State.Hover;
        } else if (state == State.Hover) {
            state = State.Leave;            
        } else {
            state = State.Normal;
        }
        
        GUI.BeginGroup(boundsCopy);
        // Read again because BeginGroup moves Event.current.mousePosition into group coordinates.
        mouseInputCorrectedForEvents = Event.current.mousePosition;
        // For elements that take no input, the pointer is moved far outside while the subclass
        // draws, so its controls see no hover or click; it is restored right after for later
        // controls.
        if (!acceptsUserInput) Event.current.mousePosition = new Vector2(float.MaxValue,float.MaxValue);
        PassOnGUI();
        if (!acceptsUserInput) Event.current.mousePosition = mouseInputCorrectedForEvents;
        GUI.EndGroup();
        
        return state;
    }
}
