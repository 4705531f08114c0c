/*
 * Shows a push button that opens a dropdown list of text items on hover, and reports the chosen
 * item from Render, which is called on every GUI pass. Render runs Layout first whenever
 * needsLayout is set. Layout places the list's tip just under the button and flips it above when
 * the list doesn't fit the screen. Setters that change the button's or list's size copy that
 * child's NeedsLayout flag into needsLayout, so the next Render lays out again.
 */
using UnityEngine;


public class DropdownListButton
{
	/// <summary>
	/// Hidden until the button is hovered.
	/// </summary>
	protected DropdownList dropdownList 		= new DropdownList();
	protected PushButton button 				= new PushButton();
	protected bool needsLayout 					= true;
	
	
	public DropdownListButton()
	{
		// hide our list initially
		dropdownList.Visible 					= false;
	}
	
	
	public void AddItem( string text )
	{
		dropdownList.Add( text );
		needsLayout 	= true;
	}
	
	
	/// <summary>
	/// Returns -1 unless an item was picked during this pass; a pick closes the list.
	/// </summary>
	public int Render()
	{
		// invalid index
		int selectedItemIndex = -1;

		if( button.Visible )
		{
			if( needsLayout )
			{
				Layout();
			
				needsLayout = false;
			}
			
			// temporarily store this flag
			EventType eventType = Event.current.type;

			// The event type is saved before this call so it can be put back below.
			SVGUIElement.State state 	= button.OnGUI( );

			// we are going to respond to all hover events, not just the current layout window's
			if( ( button.AcceptsUserInput == false ) && ( Event.current.type == EventType.Used ) )
			{
				Event.current.type 		= eventType;
			}
			
			if( state == SVGUIElement.State.Hover )
			{
				dropdownList.Visible 	= true;
			}
			
			// The list is drawn and gets input only when the button takes input; otherwise its
			// state counts as None.
			SVGUIElement.State dropdownListState = button.AcceptsUserInput ? dropdownList.OnGUI() : SVGUIElement.State.None;
			if( dropdownList.Visible && ( dropdownList.LastSelectedItemIndex >= 0 ) )
			{
				dropdownList.Visible 	= false;

				selectedItemIndex 		= dropdownList.LastSelectedItemIndex;
			}
			else 
			{
				if( button.AcceptsUserInput )
				{
					// The list stays open while the pointer is over the button or the list, or
					// while the list is active.
					dropdownList.Visible 	= ( dropdownListState == SVGUIElement.State.Hover) || ( dropdownListState == SVGUIElement.State.Active )
												|| ( state == SVGUIElement.State.Hover );
				}
			}
		}
		
		return selectedItemIndex;
	}
	
	
	protected void Layout()
	{
		// initialize our dropdown list
		Rect 	containerRect 	= new Rect( 0.0f, 0.0f, 
											Screen.width, Screen.height );
		Vector2 	initialOffset 	= new Vector2( 0.0f, 0.0f );
		Rect 	buttonRect 		= button.Frame;
		buttonRect.width 		= button.Bounds.width; // remove shadows in size calculations
		buttonRect.height 		= button.Bounds.height;
		
		dropdownList.Frame 		= containerRect;
		// TipRect is read after the offset is reset to zero and the tip is set to the top, so it
		// is measured from a known start.
		dropdownList.Offset	 	= initialOffset;
		dropdownList.TipIsAtBottom 
								= false;
		
		Rect 	tipRect 		= dropdownList.TipRect;
		// With the button at x=100 and a tip at x=10 that is 20 wide, the list's x offset is
		// 100+10+10=120; y puts the tip over the button's bottom edge.
		Vector2 	offset 			= new Vector2( buttonRect.x + tipRect.x + tipRect.width / 2.0f,
													buttonRect.y + buttonRect.height - tipRect.height );
		dropdownList.Offset		= offset;

		if( !dropdownList.FitsIntoFrame )
		{
			dropdownList.TipIsAtBottom = true;

			// Flipped case: the tip sits at the list's bottom, and y moves to the button's top
			// plus the tip height.
			offset.y = buttonRect.y + tipRect.height;
			dropdownList.Offset = offset;
		}
		
		// A 90-wide button gives the list a minimum width of 30.
		dropdownList.MinWidth 	= buttonRect.width / 3.0f;
	}


	public Texture Icon
	{
		set 
		{
			button.Icon =  value;
			needsLayout = button.NeedsLayout;
		}

		get 
		{
			return button.Icon;
		}
	}
	
	
	public Texture IconHover
	{
		set 
		{
			button.IconHover =  value;
			needsLayout = button.NeedsLayout;
		}

		get 
		{
			return button.IconHover;
		}
	}
	
	
	public Vector2 GetSizeThatFits( Vector2 size )
	{
		return button.GetSizeThatFits( size );
	}
	
	
	public string Title
	{
		set 
		{
			button.Title = value;
			needsLayout = button.NeedsLayout;
		}

		get 
		{
			return button.Title;
		}
	}
	
	
	public int ButtonFontSize
	{
		set 
		{
			button.FontSize = value;
			needsLayout = button.NeedsLayout;
		}

		get 
		{
			return button.FontSize;
		}
	}
	
	
	public int DropdownListFontSize
	{
		set 
		{
			dropdownList.FontSize = value;
			needsLayout = dropdownList.NeedsLayout;
		}

		get 
		{
			return dropdownList.FontSize;
		}
	}

	
	public Vector2 Position
	{
		get 
		{ 
			return button.Position;
		}

		set 
		{
			button.Position = value;
			// A move always forces relayout, because the list hangs from the button's frame.
			needsLayout = true;
		}
	}
	
	
	public PushButton.BackgroundType Background
	{
		get 
		{
			return button.Background;
		}
		
		set 
		{
			// Doesn't set needsLayout, unlike the size-related setters.
			button.Background = value;
		}		
	}
	
	
	public Rect Bounds
	{
		get { return button.Bounds; }
		private set {}
	}
	
	
	public Rect Frame
	{
		set 
		{
			button.Frame = value;
			needsLayout = button.NeedsLayout;
		}
		
		get 
		{
			return button.Frame;
		}
	}
	
	
	public bool Visible
	{
		set 
		{
			button.Visible = value;
			needsLayout = button.NeedsLayout;
		}
		
		get 
		{
			return button.Visible;
		}
	}


	public bool Enabled
	{
		get { return button.Enabled; }
		set 
		{
			button.Enabled 			= value;
			// Enabling or disabling covers both the button and its list.
			dropdownList.Enabled 	= value;
		}
	}	
	
	
	public bool DropdownListVisible
	{
		get 
		{
			return dropdownList.Visible;
		}
		
		private set {} // should not be changed by external code
	}	


	public bool AcceptsUserInput
	{
		set 
		{
			button.AcceptsUserInput = value;
		}
		
		get 
		{
			return button.AcceptsUserInput;
		}
	}
	
	
	public bool AutoFitsByHeight
	{
		set 
		{
			button.AutoFitsByHeight = value;
			needsLayout = button.NeedsLayout;
		}

		get 
		{
			return button.AutoFitsByHeight;
		}
	}
	
	
	public bool AutoFitsByWidth
	{
		set 
		{
			button.AutoFitsByWidth 			= value;
			needsLayout = button.NeedsLayout;
		}

		get 
		{
			return button.AutoFitsByWidth;
		}
	}
}
