/*
 * Builds the standard screen layout: a left column holding, from top to bottom, a logo, a text box
 * and a row of nav buttons, with the main area to the right and everything above the numbers rect.
 * LayoutAll turns the percent settings into rects, LayoutGUI places the active left buttons and
 * the logo image, and OnDrawGUI draws them and passes button clicks to the virtual
 * LeftButtonClicked. Only one instance is kept as the shared GraphLayoutImpl and GraphLayoutBase
 * instance.
 */
using System;
using UnityEngine;

public class GraphLayoutImpl : GraphLayoutBase
{
#region Constructors

	public static GraphLayoutImpl instance = null;
	protected override void OnWake()
	{
	    // A second copy destroys only itself as a component and leaves the existing instance
	    // registered.
	    if(GraphLayoutImpl.instance != null)
	    {
	        Debug.Log("Destroying duplicate GraphLayoutImpl");
	        Destroy(this);
	        return;
	    }
		GraphLayoutImpl.instance = this;

		GraphLayoutBase.instance = this;


	}

	protected override void OnStart()
	{
		base.OnStart();

		// The button order must match LeftButtonEnum, because click and layout code index the
		// array by that enum.
		leftButton		 = new RollButton[ (int)LeftButtonEnum.Count ];
		leftButton[0]	 = new RollButton( RollButton.Type.MMLeft, "quit" );
		leftButton[1] 	 = new RollButton( RollButton.Type.MMLeft, "main menu" );
        leftButton[2] 	 = new RollButton( RollButton.Type.MMLeft, "change user" );

		mainBackground = (Texture)ResourceLoader.Instance.Get("gui/main_bg");
		
		navBarBackground = (Texture)ResourceLoader.Instance.Get("gui/nav_bar_bg");
		textBoxBackground = (Texture)ResourceLoader.Instance.Get("gui/text_box_bg");
		logoBackground = (Texture)ResourceLoader.Instance.Get("gui/logo_bg");

		// create a GameObject from GUITexture with the text box background
		
		GameObject obj = new GameObject("Text Box Texture");
		obj.AddComponent( "GUITexture" );
		this.textBoxTexture = (GUITexture) obj.GetComponent( "GUITexture" );

		// The text box background is shown only through this GUITexture; the texture field is
		// cleared after it has been handed over.
		this.textBoxTexture.texture = textBoxBackground;
		textBoxBackground = null;
	}

	protected override void LayoutGUI()
	{
		base.LayoutGUI();
		
		// left buttons
		
		float leftButtonCount = 0f;
		// Only active buttons share the nav bar width, so hiding one makes the rest wider.
		for( int i = 0; i < (int)LeftButtonEnum.Count; ++i )
		{
			if(leftButton[i].active)
				leftButtonCount += 1;
		}
		
		// For example, a 300 px bar with three active buttons and 0 spacing gives each button 100
		// px.
		float leftButtonWidth = ((navBarRect.width - (leftButtonSpacing*(leftButtonCount-1)))/leftButtonCount);
		float xPos = navBarRect.x;
		for( int i = 0; i < (int)LeftButtonEnum.Count; ++i )
		{
			if(leftButton[i].active)
			{
				leftButton[i].rect	= new Rect(xPos, navBarRect.y, leftButtonWidth, navBarRect.height);
				leftButton[i].Build();
				xPos += leftButtonWidth + leftButtonSpacing;
			}
		}

		//
        
		LayoutLogo();
	}

	protected virtual void LayoutLogo()
	{
		if(logo != null)
		{
	        float scale = 0.9f;
	        float imageAspect = (float)logo.width / (float)logo.height;
	
	        logoImageRect = Calc.SizeRectInRect(logoRect, .80f,.80f, Calc.Align.CenterCenter, new Vector2(0f, 0f), imageAspect, false);
		}
		else
		{
			logoImageRect = new Rect(0f, 0f, 0f, 0f);
		}
	}

    protected override void OnDrawGUI()
	{
		base.OnDrawGUI();

		if(drawMainBackground && mainBackground != null)
			GUI.DrawTexture(mainBackgroundRect, mainBackground, mainBackgroundScaleMode);

		GUI.DrawTexture(navBarRect, navBarBackground);

		for(int i = 0; i < (int) LeftButtonEnum.Count; i++)
		{
			// Button clicks are detected while drawing and passed on right away to the subclass's
			// LeftButtonClicked.
			if(leftButton[i].active && leftButton[i].GUIButton())
	        {
				LeftButtonClicked((LeftButtonEnum)i);
	        }
		}

		// logo background
		if(logoBackground != null)
			GUI.DrawTexture(logoRect, logoBackground);
		
		// logo
		if(logo != null)
			GUI.DrawTexture(logoImageRect, logo);
	}

	/// <summary>
	/// Does nothing here; subclasses override it to act on left button clicks.
	/// </summary>
	protected virtual void LeftButtonClicked(LeftButtonEnum button)
	{
	}

#endregion //Constructors


#region Methods

	public override void LayoutAll()
	{
        // The numbers rect gets whatever height is left. With the default settings that is 1 −
        // 0.133 − 0.63 − 0.055 = 0.182.
        numbersPercentY = 1f - logoPercentY - textBoxPercentY - navBarPercentY;

		base.LayoutAll();
		
		// nav bar rect (fixed size)
		
		float ypos;
		// The nav bar sits directly above the numbers rect, and its height and width are floored
		// to whole pixels of the standard size.
		float navBarHeight = Mathf.Floor(navBarPercentY * (float)standardHeight);
		ypos = (Screen.height - numbersRect.height) - navBarHeight;
		navBarRect = new Rect(0f, ypos, Mathf.Floor(leftBarPercentX * (float)standardWidth), navBarHeight);
		
		// the main rect (right of nav bar and above numbers)

		this.mainRect = new Rect(navBarRect.width, 0f, Screen.width - navBarRect.width, Screen.height - numbersRect.height);

		// text box rect
		float textBoxHeight = Mathf.Floor(this.textBoxPercentY * (float) standardHeight) + this.extraHeight;
		
		// The text box sits directly above the nav bar; extraHeight is added to its scaled height.
		this.textBoxRect = new Rect(0f, navBarRect.y - textBoxHeight, navBarRect.width, textBoxHeight);
		
		// set the text box texture properties
		
		this.textBoxTexture.transform.localScale = Vector3.zero;
		// With the transform scale set to zero, the GUITexture's size comes from pixelInset alone.
		this.textBoxTexture.pixelInset = Calc.GUIToRect(this.textBoxRect);

Debug.Log("textBoxTexture.pixelInset: " + textBoxTexture.pixelInset.ToString() + "textBoxRect: " + textBoxRect.ToString());

	    // logo rect
        
		logoRect = new Rect(0f, 0f, navBarRect.width, textBoxRect.y);

        // main background rect

        this.mainBackgroundRect = this.mainRect;

        // main content rect

        mainContentRect = mainRect;
        // The main content is the main rect with a strip the height of the logo removed from the
        // top.
        mainContentRect.height -= logoRect.height;
        mainContentRect.y += logoRect.height;
	}

    /// <summary>
    /// Lets other code turn the main background drawing off; OnDrawGUI checks it every frame.
    /// </summary>
    public virtual bool DrawMainBackground { get { return drawMainBackground; } set { drawMainBackground = value; } }

	public virtual PageNav PageNav { get { return null; } }

#endregion //Methods


#region Properties

	public enum LeftButtonEnum
	{
		Quit,
		MainMenu,
        NewUser,
            
		Count
	}

	protected Texture navBarBackground;
	protected Texture textBoxBackground;
	protected Texture logoBackground;
	protected Texture logo;

	// nav bar

	protected RollButton[]	leftButton;							// left buttons
	protected float			leftButtonSpacing			= 0;	// spacing between left buttons

	public 	float 			leftBarPercentX				= 0.386f;

	// logo 

	public float	logoPercentY	= 0.133f;

	// text box

	public 	float textBoxPercentY	= 0.63f;
	
	// nav bar

	public  float navBarPercentY	= 0.055f;
	
    // rects

	protected  Rect    navBarRect 	        = new Rect(0f, 0f, 0f, 0f);
	protected  Rect    textBoxRect	        = new Rect(0f, 0f, 0f, 0f);
	protected  Rect    logoRect 	        = new Rect(0f, 0f ,0f ,0f);
	protected  Rect    logoImageRect	    = new Rect(0f, 0f ,0f ,0f);

	// misc

	protected Texture mainBackground;
	protected ScaleMode mainBackgroundScaleMode;
    protected Rect    mainBackgroundRect 	            = new Rect(0f, 0f ,0f ,0f);
    protected bool    drawMainBackground                = true;

    protected GUITexture   textBoxTexture;

#endregion
}
