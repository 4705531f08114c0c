using UnityEngine;

/// <summary>
/// A push button that can switch texts (label), whole image or just parts of the icon using two
/// state images, as well as its background appearance.
/// </summary>
public class ToggleButton : PushButton
{
    public ToggleButton(bool isOn)
    {
        this.kind = Kind.UpDown;
        this.ButtonKind = Kind.Default;
        this.toggleState = (isOn) ? ToggleStateType.On : ToggleStateType.Off;
        
        normalStyleState = new GUIStyleState();
        normalStyleState.background = style.normal.background;
        normalStyleState.textColor = style.normal.textColor;
        
        hoverStyleState = new GUIStyleState();
        hoverStyleState.background = style.hover.background;
        hoverStyleState.textColor = style.hover.textColor;
    }
    
    /// <summary>
    /// Kinds of ToggleButton.
    /// </summary>
    public enum Kind
    {
        /// <summary>
        /// The Default icon ToggleButton kind.
        /// </summary>
        Default,
        /// <summary>
        /// A light bulb ToggleButton.
        /// </summary>
        Bulb,
        /// <summary>
        /// An up/down arrow ToggleButton.
        /// </summary>
        UpDown,
        /// <summary>
        /// A left/right arrow ToggleButton.
        /// </summary>
        LeftRight
    }
    
    /// <summary>
    /// Toggle State types.
    /// </summary>
    public enum ToggleStateType
    {
        None        =0,
        FromOnToOff =1,
        FromOffToOn =2,
        On          =3,
        Off         =4
    }
    
    /// <summary>
    /// Sets the titles.
    /// </summary>
    /// <param name="on">ON title.</param>
    /// <param name="off">OFF title.</param>
    public void SetTitles(string on, string off)
    {
        this.usingTitles = true;
        this.titleOn = on;
        this.titleOff = off;
        
        SetCurrentImage();
    }
    
    /// <summary>
    /// Sets the icons.
    /// </summary>
    /// <param name="iconOnImageName">ON icon image name.</param>
    /// <param name="iconOffImageName">OFF icon image name.</param>
    public void SetIcons(string iconOnImageName, string iconOffImageName)
    {
        this.iconOn = ResourceLoader.Instance.Get(iconOnImageName) as Texture;
        this.iconOff = ResourceLoader.Instance.Get(iconOffImageName) as Texture;
        
        SetCurrentImage();
    }
    
    /// <summary>
    /// Gets or sets the kind of the button.
    /// </summary>
    /// <value>The kind.</value>
    public Kind ButtonKind 
    {
        set 
        {
            if (value != this.kind)
            {
                this.kind = value;
			
                if (this.kind == Kind.Bulb) 
                {
                    this.iconOn = ResourceLoader.Instance.Get("gui/bulb_on") as Texture;
                    this.iconOff = ResourceLoader.Instance.Get("gui/bulb_off") as Texture;
                }
                else if (this.kind == Kind.UpDown) 
                {
                    this.iconOn = ResourceLoader.Instance.Get("gui/arrow_up") as Texture;
                    this.iconOff = ResourceLoader.Instance.Get("gui/arrow_down") as Texture;
                }           
                else if(this.kind == Kind.LeftRight)
                {
                    this.iconOn = ResourceLoader.Instance.Get("gui/MainMenu/MMCaret") as Texture;
                    this.iconOff = ResourceLoader.Instance.Get("gui/MainMenu/MMCaretLeft") as Texture;
                }
                else 
                {
                    this.iconOn = null;
                    this.iconOff = null;
                }
			
                SetCurrentImage();
            }
        }
        get {return this.kind;}
    }
    
    protected Kind kind;
    
    protected Texture iconOn;
    protected Texture iconOff;
    
    protected bool usingTitles;
    
    /// <summary>
    /// The current toggle state.
    /// </summary>
    protected ToggleStateType toggleState  = ToggleStateType.Off;
    
    /// <summary>
    /// Sets a change background when being ON (true) or OFF (false).
    /// </summary>
    protected bool toggleChangesBackground;
    protected GUIStyleState normalStyleState;
    protected GUIStyleState hoverStyleState;
    
    /// <summary>
    /// The title or label text when ON.
    /// </summary>
    protected string titleOn = string.Empty;
    
    /// <summary>
    /// The title or label text when OFF.
    /// </summary>
    protected string titleOff = string.Empty;
    
    /// <summary>
    /// ON (true)- or OFF (false)- toggle changes background.
    /// </summary>
    /// <value><c>true</c> if ON changes background; otherwise, <c>false</c>.</value>
    public bool ToggleChangesBackground 
    {
        set 
        {
            if (this.toggleState == ToggleStateType.On ||
                this.toggleState == ToggleStateType.FromOffToOn) 
            {
                if (this.toggleChangesBackground == true && value == false) 
                {
                    this.style.normal = this.normalStyleState;
				
                }
                else if (this.toggleChangesBackground == false && value == true) 
                {
                    this.style.normal = this.hoverStyleState;
                }
            }
            this.toggleChangesBackground = value;
        }
        get {return this.toggleChangesBackground;}
    }
    
    protected void SetCurrentImage()
    {
        if (this.toggleState == ToggleStateType.On || 
            this.toggleState == ToggleStateType.FromOffToOn)
        {
            ShowAsOn(true);
        }
        else if (this.toggleState == ToggleStateType.Off || 
                   this.toggleState == ToggleStateType.FromOnToOff)
        {
            ShowAsOn(false);
        }
    }
    
	/// <summary>
	/// Do it when rendered.
	/// </summary>
    protected override void PassOnGUI()
    {
        base.PassOnGUI();
        
        if (this.state == State.Active) 
        {
            if (this.toggleState == ToggleStateType.Off) 
            {
                this.toggleState = ToggleStateType.FromOffToOn;
                
                ShowAsOn(true);
                
                if (this.toggleChangesBackground == true) 
                {
                    this.style.normal = this.hoverStyleState;
                }
            }
            else if (this.toggleState == ToggleStateType.On)
            {
                this.toggleState = ToggleStateType.FromOnToOff;
                
                ShowAsOn(false);
                
                if (this.toggleChangesBackground == true) 
                {
                    this.style.normal = this.normalStyleState;
                }
            }
        }
        else if (this.toggleState == ToggleStateType.FromOffToOn) 
        {
            this.toggleState = ToggleStateType.On;
        }
        else if (this.toggleState == ToggleStateType.FromOnToOff) 
        {
            this.toggleState = ToggleStateType.Off;
        }
    }
    
    /// <summary>
    /// Shows as on.
    /// </summary>
    /// <param name="on">If set to <c>true</c> its a ON state.</param>
    protected void ShowAsOn(bool on)
    {
        if (on == true)
        {
            this.currentIcon = this.iconOn;
            if (this.usingTitles == true)
            {
                this.Title = this.titleOn;
            }
        }
        else
        {
            this.currentIcon = this.iconOff;
            if (this.usingTitles == true)
            {
                this.Title = this.titleOff;
            }
        }
        this.needsLayout = true;
    }
    
    /// <summary>
    /// Toggle this instance.
    /// </summary>
    public void Toggle()
    {
        if (this.toggleState == ToggleStateType.Off ||
            this.toggleState == ToggleStateType.FromOnToOff)
        {
            this.toggleState = ToggleStateType.On;
            ShowAsOn(true);
            
            if (this.toggleChangesBackground == true)
            {
                this.style.normal = this.hoverStyleState;
            }
            
        }
        else if (this.toggleState == ToggleStateType.On ||
                   this.toggleState == ToggleStateType.FromOffToOn)
        {
            this.toggleState = ToggleStateType.Off;
            ShowAsOn(false);
            
            if (this.toggleChangesBackground == true)
            {
                this.style.normal = this.normalStyleState;
            }
        }

    }
    
    /// <summary>
    /// Gets or sets the state of the toggle.
    /// </summary>
    /// <value>The state of the toggle.</value>
    public ToggleStateType ToggleState 
    {
        set 
        {
            if (value != this.toggleState) 
            {
                this.Toggle();
            }
        }
        
        get { return this.toggleState;}
    }
}
