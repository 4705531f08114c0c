using System;
using System.Collections.Generic;
using UnityEngine;


public class DropdownList : SVGUIElement
{
	public class Item
	{
		protected string 			text 	= string.Empty;
		protected bool 				active 	= true;
		protected bool 				visible = true;
		protected Rect 				rect 	= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );

		// should only be changed by the AdvancedItem class
		protected int 			index 	= -1;


		public Item() 
		{ }


		public virtual string Text
		{
			get { return text; }
			set { text = value; }
		}


		public virtual bool Active
		{
			get { return active; }
			set { active = value; }
		}


		public virtual bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}


		public int Index
		{
			get { return index; }
			private set {} // should not be set by external code
		}
		
		
		public Rect Rect
		{
			get { return rect; }

			private set {} // should not be set by external code
		}
	}


	protected class AdvancedItem : Item
	{
		public enum ChangeType
		{
			Text,
			Visible,
			Active
		}
		

		public delegate void OnAdvancedItemChange(AdvancedItem sender, ChangeType changeType);
		public event OnAdvancedItemChange AdvancedItemChangeHandler;


		protected DropdownList owner;
		

		public AdvancedItem( string _text, int _index, DropdownList _owner )
		{
			text 	= _text;
			index 	= _index;
			owner 	= _owner;
		}

		
		public override string Text
		{
			get { return base.Text; }
			set 
			{ 
				string oldText = base.Text;
				base.Text = value; 
				if( ( oldText != text ) && ( AdvancedItemChangeHandler != null ) )
				{
					AdvancedItemChangeHandler( this, ChangeType.Text );
				}
			}
		}


		public override bool Active
		{
			get { return base.Active; }
			set 
			{ 
				bool oldState = base.Active;
				base.Active = value; 			
				if( ( oldState != active ) && ( AdvancedItemChangeHandler != null ) )
				{
					AdvancedItemChangeHandler( this, ChangeType.Active );
				}		
			}
		}


		public override bool Visible
		{
			get { return base.Visible; }
			set 
			{ 
				bool oldState = base.Visible;
				base.Visible = value; 			
				if( ( oldState != visible ) && ( AdvancedItemChangeHandler != null ) )
				{
					AdvancedItemChangeHandler( this, ChangeType.Visible );
				}					
			}
		}


		public int Index
		{
			get { return index; }
			set { index = value; }
		}


		public DropdownList Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		
		public Rect Rect
		{
			get { return rect; }
			set { rect = value; }
		}
	}


	public delegate void OnItemSelect(DropdownList sender, Item item);
	public delegate void OnItemHover(DropdownList sender, Item item);
	public event OnItemHover 	ItemHoverHandler;
	public event OnItemSelect 	ItemSelectionHandler;
	
	
	protected enum ScrollingState
	{
		None,
		ScrollingUp,
		ScrollingDown
	}
	
	
	protected const float 				paddingPercent 						= 0.08f;
	protected const float 				timeToWaitPriorToScrolling 				= 0.3f; // seconds
	protected const float 				secondsPerScrolling 				= 0.12f; // seconds
	protected const float 				scrollWheelSpeedMultiplier 			= 4.0f;
	protected Vector2 					offset 								= new Vector2( 0.0f, 0.0f );
	protected List<AdvancedItem> 		items 								= new List<AdvancedItem>();
	protected Rect 						itemsRect 							= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	protected Rect 						itemsTopRect 						= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	protected Texture 					itemsBackground;
	protected Texture 					itemsBackgroundTop;
	protected Texture 					itemsBackgroundBottom;
	protected int 						itemFontSize 						= 14;
	protected float 					padding;
	protected bool						tipIsAtBottom;
	protected float 					minWidth;
	protected bool 						fitsIntoFrame;
	protected int						totalItemCountToDraw;
	protected int 						lastSelectedItemIndex 				= -1; // 0-based index; -1 = nothing was selected
	protected int 						firstItemIndexToDraw 				= -1; // 0-based index; -1 = nothing is visible
	protected int 						lastItemIndexToDraw 				= -1; // 0-bases index; -1 = nothing is visible
	protected float						waitingEndTime;
	protected GUIStyle 					arrowItemStyle;
	protected GUIContent				arrowUpGUIContent;
	protected GUIContent				arrowDownGUIContent;
	protected GUIStyle 					itemStyle 							= new GUIStyle();
	protected GUIStyle 					inactiveItemStyle 					= new GUIStyle();
	protected bool 						isScrollable;
	protected float 					maxItemHeight;
	protected List<AdvancedItem> 		visibleItems 						= new List<AdvancedItem>();
	protected AdvancedItem 				arrowUp;
	protected AdvancedItem 				arrowDown;
	protected ScrollingState			scrollingState;
	protected float						scrollWheelAmount;


	public DropdownList()
	{
		itemStyle.font 						= Resources.Load( "Fonts/DIN " + itemFontSize.ToString() ) as Font;
		itemStyle.normal.textColor 			= ProjectSettings.Instance.DropDownColorNormal;
		itemStyle.hover.textColor 			= ProjectSettings.Instance.DropDownColorHover;
		itemStyle.hover.background 			= ResourceLoader.Instance.Get( "gui/MainMenu/MMLeftButtonOver" ) as Texture2D;
		itemStyle.alignment 				= TextAnchor.MiddleRight;

		inactiveItemStyle					= new GUIStyle( itemStyle );
		inactiveItemStyle.hover.background 	= null;
		inactiveItemStyle.normal.textColor 	= new Color( 0.447f, 0.447f, 0.447f, 1.0f );
		inactiveItemStyle.hover.textColor 	= inactiveItemStyle.normal.textColor;

		itemsBackground 					= ResourceLoader.Instance.Get( "gui/MainMenu/MMOverSection" ) as Texture;
		itemsBackgroundTop 					= ResourceLoader.Instance.Get( "gui/MainMenu/MMOverSectionTop" ) as Texture;
		itemsBackgroundBottom 				= ResourceLoader.Instance.Get( "gui/MainMenu/MMOverSectionBottom" ) as Texture;

		float shiftModifier 				= 0.5f;
		itemsTopRect.width 					= itemsBackgroundTop.width * shiftModifier;
		itemsTopRect.height 				= itemsBackgroundTop.height * shiftModifier;

		layoutChangesBounds 				= true;
		
		arrowUp 							= new AdvancedItem( string.Empty, 0, this );
		arrowUp.Visible 					= false; // this element should be initially invisible
		
		arrowDown 							= new AdvancedItem( string.Empty, 0, this );
		arrowDown.Visible 					= false; // this element should be initially invisible
		
		arrowItemStyle 						= new GUIStyle( itemStyle );
		arrowItemStyle.imagePosition 		= ImagePosition.ImageOnly;
		arrowItemStyle.alignment 			= TextAnchor.MiddleCenter;
		
		arrowUpGUIContent 					= new GUIContent( ResourceLoader.Instance.Get( "gui/arrow_up" ) as Texture );
		arrowDownGUIContent 				= new GUIContent( ResourceLoader.Instance.Get( "gui/arrow_down" ) as Texture );
	}
	
	
	public override Vector2 GetSizeThatFits(Vector2 size)
	{
		return size;
	}
	
	
	protected override void Layout()
	{
		scrollingState 						= ScrollingState.None;
		scrollWheelAmount 					= 0.0f;

		bounds 								= frame;
		bounds.x 							= 0.0f;
		bounds.y 							= 0.0f;

		itemsRect.height 					= 0.0f;
		itemsRect.width 					= 0.0f;

		// temporary variables
		Rect 				rect 			= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
		Vector2 			textRect 		= new Vector2( 0.0f, 0.0f );

		// we calculate padding only after we have calculated the contents height
		itemStyle.padding.left 				= 0;
		itemStyle.padding.right 			= 0;
		inactiveItemStyle.padding.left 		= 0;
		inactiveItemStyle.padding.right 	= 0;

		arrowItemStyle.padding.left 		= 0;
		arrowItemStyle.padding.right 		= 0;

		maxItemHeight 						= 0;
		visibleItems.Clear();
		for( int i = 0; i < items.Count; ++i )
		{
			if( items[i].Visible )
			{
				textRect 			= itemStyle.CalcSize( new GUIContent( items[i].Text ) );
				if( itemsRect.width < textRect.x )
				{
					itemsRect.width = textRect.x;
				}

				rect.height 		= textRect.y * 1.5f;
				if( rect.height > maxItemHeight )
				{
					maxItemHeight 	= rect.height;
				}

				items[i].Rect 		= rect;

				itemsRect.height 	+= rect.height;

				// let us save our visible items into a separate list that we can then iterate over
				visibleItems.Add( items[i] );
			}
		}
		
		if( isScrollable )
		{
			textRect 			= arrowItemStyle.CalcSize( arrowUpGUIContent );
			if( itemsRect.width < textRect.x )
			{
				itemsRect.width = textRect.x;
			}
			rect.height 		= textRect.y * 1.5f;
			arrowUp.Rect 		= rect;
			if( rect.height > maxItemHeight )
			{
				maxItemHeight 	= rect.height;
			}
			
			textRect 			= arrowItemStyle.CalcSize( arrowDownGUIContent );
			if( itemsRect.width < textRect.x )
			{
				itemsRect.width = textRect.x;
			}
			rect.height 		= textRect.y * 1.5f;
			arrowDown.Rect 		= rect;
			if( rect.height > maxItemHeight )
			{
				maxItemHeight 	= rect.height;
			}
			
			itemsRect.height 	= visibleItems.Count * maxItemHeight;
		}
		
		padding 			= paddingPercent * itemsRect.width;
		float heightBasedPadding = paddingPercent * itemsRect.height;
		if( padding > heightBasedPadding )
		{
			padding = heightBasedPadding;
		}

		if( itemsRect.width < minWidth )
		{
			itemsRect.width = minWidth;
		}

		itemsRect.width 	+= padding * 2.0f;
		
		// lets set the item rectangles
		// here we are not taking into account our scroll positions just yet
		// we are simply calculating the most ideal state
		rect.width 			= itemsRect.width;
		rect.y 				= padding;
		for( int i = 0; i < visibleItems.Count; ++i )
		{
			// let us take arrows into account
			rect.height 		= isScrollable ? maxItemHeight : visibleItems[i].Rect.height;
			
			visibleItems[i].Rect = rect;

			rect.y 				+= rect.height;
		}
		
		// align arrows
		if( isScrollable )
		{
			rect.y 				= padding;
			rect.height 		= maxItemHeight;
			arrowUp.Rect 		= rect;
			arrowDown.Rect 		= rect;
		}

		itemsRect.height 	+= padding * 2.0f;


		CalculateRectangles();


		// restore our padding
		itemStyle.padding.left 				= (int)padding;
		itemStyle.padding.right 			= (int)padding;
		inactiveItemStyle.padding.left 		= (int)padding;
		inactiveItemStyle.padding.right 	= (int)padding;

		arrowItemStyle.padding.left 		= (int)padding;
		arrowItemStyle.padding.right 		= (int)padding;
	}
	
	
	protected void CalculateRectangles()
	{
		// calculate width/height based on scrolling
		if( isScrollable )
		{
			itemsRect.height = visibleItems.Count * maxItemHeight + padding * 2.0f;
		}

		// this is the correct position now
		bounds 				= frame;
		bounds.x 			= 0.0f;
		bounds.y 			= 0.0f;

		// lets we calculate everything like the control starts at [0,0] and 
		// then just translate everything to the desired position
		itemsRect.x 		= bounds.x + offset.x - itemsTopRect.width / 2.0f - padding; // to better integrate with the items background
		itemsRect.y 		= bounds.y + offset.y + itemsTopRect.height;
	
		itemsTopRect.x 		= itemsRect.x + padding; // to better integrate with the items background
		itemsTopRect.y 		= bounds.y + offset.y;

		// lets make sure the panel appears on the screen
		if( itemsRect.x + itemsRect.width > bounds.x + bounds.width ) // right side
		{
			itemsRect.x 	= bounds.x + bounds.width - itemsRect.width;
			if( itemsTopRect.x + itemsTopRect.width > itemsRect.x + itemsRect.width - padding )
			{
				itemsTopRect.x 
				= itemsRect.x + itemsRect.width - padding - itemsTopRect.width;
			}
		}
		else if( itemsRect.x < bounds.x ) // left side
		{
			itemsRect.x 	= bounds.x;
			itemsTopRect.x 
			= itemsRect.x + padding;
		}
			
		// should the tip be at bottom?
		if( tipIsAtBottom )
		{
			itemsRect.y 	= bounds.y + offset.y - itemsRect.height - itemsTopRect.height;
			itemsTopRect.y 	= bounds.y + offset.y - itemsTopRect.height;

			fitsIntoFrame 	= itemsRect.y >= bounds.y;
		}
		else // tip is on top
		{
			fitsIntoFrame 	= ( itemsRect.y + itemsRect.height <= bounds.y + bounds.height );
		}


		if( ( fitsIntoFrame == false ) && isScrollable )
		{
			// calculate our scrolling state
			if( tipIsAtBottom )
			{
				firstItemIndexToDraw 	= 0;
			    lastItemIndexToDraw 	= 0;
				
				// see how many items fit onto our screen
				float 	unavailableHeight 	= bounds.y - itemsRect.y;
				totalItemCountToDraw 		= visibleItems.Count - Mathf.CeilToInt( unavailableHeight / maxItemHeight );
				itemsRect.height 			= padding * 2.0f + totalItemCountToDraw * maxItemHeight;
				itemsRect.y 				= bounds.y + offset.y - itemsRect.height - itemsTopRect.height;

				// start scrolled to the bottom, next to the tip
				ScrollList( visibleItems.Count );
			}
			else
			{
				firstItemIndexToDraw 	= 0;
			    lastItemIndexToDraw 	= 0;
				
				// see how many items fit onto our screen
				float 	unavailableHeight 	= itemsRect.y + itemsRect.height - ( bounds.y + bounds.height );
				totalItemCountToDraw 		= visibleItems.Count - Mathf.CeilToInt( unavailableHeight / maxItemHeight );
				itemsRect.height 			= padding * 2.0f + totalItemCountToDraw * maxItemHeight;

				// set all the rectangles based on our scroll state
				ScrollList( 0 );
			}

			// since we have set up our list rectangles to be scrolled,
			// our frame should fit into our container
			fitsIntoFrame = true;
		}
		else
		{
			firstItemIndexToDraw 	= 0;
		    lastItemIndexToDraw 	= visibleItems.Count - 1;
			totalItemCountToDraw 	= visibleItems.Count;

			// hide arrows
			arrowUp.Visible 		= false;
			arrowDown.Visible 		= false;
		}

		// calculate our final bounds
		if( tipIsAtBottom )
		{
			bounds 				= itemsRect;
			bounds.height 		+= itemsTopRect.height;
		}
		else
		{
			bounds 				= itemsRect;
			bounds.height 		+= itemsTopRect.height;
			bounds.y 			-= itemsTopRect.height;
		}
	}
	
	
	protected override void PassOnGUI()
	{
		// draw the tip
		GUI.DrawTexture( itemsTopRect, tipIsAtBottom ? itemsBackgroundBottom : itemsBackgroundTop );

		// draw our background
		GUI.DrawTexture( itemsRect, itemsBackground );

		// our items will be spit into a group, that we can later scroll
		GUI.BeginGroup( itemsRect );


		Vector2 mousePos = Event.current.mousePosition;

		if( arrowUp.Visible )
		{
			if( GUI.Button( arrowUp.Rect, arrowUpGUIContent, arrowItemStyle ) )
			{
				ScrollList(-1);
				state	= State.Hover; 
			}
			else if( arrowUp.Rect.Contains( mousePos ) )
			{
				// check that no other mousebutton is being pressed
				if( scrollingState == ScrollingState.None )
				{
					// only allow scrolling after we have waited for a certain amount of time
					waitingEndTime		= Time.time + timeToWaitPriorToScrolling;
					scrollingState		= ScrollingState.ScrollingUp;
				}
				else if( scrollingState == ScrollingState.ScrollingUp )
				{
					if( waitingEndTime <= Time.time )
					{
						ScrollList(-1);
						waitingEndTime	= Time.time + secondsPerScrolling;
					}
				}
			}
			else
			{
				if( scrollingState == ScrollingState.ScrollingUp )
				{
					scrollingState	= ScrollingState.None;
				}

				// next lets check for scroll wheel state
				if( scrollingState == ScrollingState.None && Event.current.type == EventType.ScrollWheel )
				{
					if( Event.current.delta.y < 0.0f )
					{
						if( scrollWheelAmount > 0.0f )
						{
							// this will only happen when the user scrolls the wheel in a different direction before the scroll matrix was reached
							scrollWheelAmount = 0.0f;
						}

						scrollWheelAmount += Event.current.delta.y * scrollWheelSpeedMultiplier;
						if( scrollWheelAmount <= -maxItemHeight )
						{
							// whatever gets returned by the scroll wheel is our delta's in height
							// we need to convert those deltas into item counts
							int itemCountToScroll = Mathf.CeilToInt( scrollWheelAmount / maxItemHeight );
							ScrollList( itemCountToScroll );

							// subtract used scrolling amount
							scrollWheelAmount -= itemCountToScroll * maxItemHeight;
						}
					}
				}
			}
		}
		else
		{
			if( scrollingState == ScrollingState.ScrollingUp )
			{
				scrollingState = ScrollingState.None;
			}
			
			// prevent scrolling till we reach the top/bottom
			if( scrollWheelAmount < 0.0f )
			{
				scrollWheelAmount = 0.0f;
			}
		}

		if( arrowDown.Visible )
		{
			if( GUI.Button( arrowDown.Rect, arrowDownGUIContent, arrowItemStyle ) )
			{
				ScrollList(1);
				state	= State.Hover; 
			}
			else if( arrowDown.Rect.Contains( mousePos ) )
			{
				// check that no other mousebutton is being pressed
				if( scrollingState == ScrollingState.None )
				{
					// only allow scrolling after we have waited for a certain amount of time
					waitingEndTime		= Time.time + timeToWaitPriorToScrolling;
					scrollingState		= ScrollingState.ScrollingDown;
				}
				else if( scrollingState == ScrollingState.ScrollingDown )
				{
					if( waitingEndTime <= Time.time )
					{
						ScrollList(1);
						waitingEndTime	= Time.time + secondsPerScrolling;
					}
				}
			}
			else
			{
				if( scrollingState == ScrollingState.ScrollingDown )
				{
					scrollingState = ScrollingState.None;
				}
				
				// next lets check for scroll wheel state
				if( scrollingState == ScrollingState.None && Event.current.type == EventType.ScrollWheel )
				{
					if( Event.current.delta.y > 0.0f )
					{
						if( scrollWheelAmount < 0.0f )
						{
							// this will only happen when the user scrolls the wheel in a different direction before the scroll matrix was reached
							scrollWheelAmount = 0.0f;
						}
						
						// down is positive
						scrollWheelAmount += Event.current.delta.y * scrollWheelSpeedMultiplier;
						if( scrollWheelAmount >= maxItemHeight )
						{
							// whatever gets returned by the scroll wheel is our delta's in height
							// we need to convert those deltas into item counts
							int itemCountToScroll = Mathf.FloorToInt( scrollWheelAmount / maxItemHeight );
							ScrollList( itemCountToScroll );
							
							// subtract used scrolling amount
							scrollWheelAmount -= itemCountToScroll * maxItemHeight;
						}
					}
				}
			}
		}
		else
		{
			if( scrollingState == ScrollingState.ScrollingDown )
			{
				scrollingState = ScrollingState.None;
			}
			
			// prevent scrolling till we reach the top/bottom
			if( scrollWheelAmount > 0.0f )
			{
				scrollWheelAmount = 0.0f;
			}			
		}

		// lets draw each element in the visible area
		for( int i = firstItemIndexToDraw; i <= lastItemIndexToDraw; ++i )
		{
			if( GUI.Button( visibleItems[i].Rect, visibleItems[i].Text, visibleItems[i].Active ? itemStyle : inactiveItemStyle ) && visibleItems[i].Active )
			{
				if( ItemSelectionHandler != null )
				{
					ItemSelectionHandler( this, visibleItems[i] );
				}

				lastSelectedItemIndex = visibleItems[i].Index;
			}
			else if( ( state == State.Hover ) && ( ItemHoverHandler != null ) )
			{
				ItemHoverHandler( this, visibleItems[i] );
			}
		}

		GUI.EndGroup();
	}
	

	public Item Add( string text )
	{
		AdvancedItem item 			= new AdvancedItem( text, items.Count, this );
		item.AdvancedItemChangeHandler += OnAdvancedItemChange;

		items.Add( item );
		needsLayout 				= true;

		return item;
	}
	
	
	protected void OnAdvancedItemChange( AdvancedItem sender, AdvancedItem.ChangeType changeType )
	{
		if( changeType != AdvancedItem.ChangeType.Active ) // activating does not change the layout
		{
			needsLayout = true;
		}
	}


	public int FontSize
	{
		get { return itemFontSize; }

		set 
		{
			if( ( value > 0 ) && ( value != itemFontSize ) )
			{
				needsLayout 					= true;
				itemFontSize 					= value;

				itemStyle.font 					= Resources.Load( "Fonts/DIN " + itemFontSize.ToString() ) as Font;
				inactiveItemStyle.font 			= itemStyle.font;
			}
		}
	}
	
	
	public Vector2 Offset
	{
		get 
		{ 
			return offset;
		}

		set 
		{ 
			offset = value;

			if( needsLayout )
			{
				Layout();

				needsLayout = false;
			}
			else
			{
				CalculateRectangles();
			}
		}
	}


	public int LastSelectedItemIndex
	{
		get { return lastSelectedItemIndex; }

		private set {} // should not be set by external code
	}


	public override bool Visible
	{
		get { return base.Visible; }

		set 
		{
			bool oldState = base.Visible;

			base.Visible = value;

			if( ( oldState == false ) && ( visible == true ) )
			{
				lastSelectedItemIndex = -1;
			}
		}
	}


	public Rect TipRect
	{
		get 
		{ 
			if( needsLayout )
			{
				Layout();

				needsLayout = false;
			}

			return itemsTopRect;
		}

		private set {}
	}


	public bool TipIsAtBottom
	{
		get 
		{ 
			return tipIsAtBottom;
		}

		set 
		{ 
			if( tipIsAtBottom != value )
			{
				tipIsAtBottom 	= value;
				needsLayout 	= true;
			}
		}
	}


	public float MinWidth
	{
		get { return minWidth; }
		set 
		{
			float trueMinWidth = value;
			if( trueMinWidth < 0.0f )
			{
				trueMinWidth = 0.0f;
			}

			if( !Mathf.Approximately( minWidth, trueMinWidth ) )
			{
				minWidth 		= trueMinWidth;
				needsLayout 	= true;
			}
		}
	}


	// this flag should be set if the dropdown list, when spawned in a spefic offset, can be drawn in full
	public bool FitsIntoFrame
	{
		get 
		{ 
			if( needsLayout )
			{
				Layout();

				needsLayout = false;
			}

			return fitsIntoFrame;
		}

		private set {}
	}
	
	
	public bool IsScrollable
	{
		get { return isScrollable; }
		set {
				if( isScrollable != value )
				{
					isScrollable 		= value;
					needsLayout = true;
				}
		 	}
	}
	
	
	// Positive number = scroll down
	// Negative number = scroll up
	protected void ScrollList( int itemCountToScroll )
	{
		int itemsThatCanFitCountWithoutArrows = totalItemCountToDraw;

		firstItemIndexToDraw += itemCountToScroll;

		// three cases to take care off
		// 1) [first] = 1; scroll up
		// 2) [first] = 1; scroll down
		// 3) cases that are in between
		if( firstItemIndexToDraw == 1 )
		{
			if( itemCountToScroll > 0 )
			{
				firstItemIndexToDraw = 2;
			}
			else if( itemCountToScroll < 0 )
			{
				firstItemIndexToDraw = 0;
			}
		}
		
		// artificial limitations
		if( firstItemIndexToDraw + totalItemCountToDraw 
		- ( ( firstItemIndexToDraw > 0 ) ? 2 : 1 ) >= visibleItems.Count - 1 )
		{
			firstItemIndexToDraw = Math.Max( visibleItems.Count - 1 
											- ( totalItemCountToDraw - ( ( firstItemIndexToDraw > 0 ) ? 2 : 1 ) ), 
											0 );
		}
		else if( firstItemIndexToDraw < 0 )
		{
			firstItemIndexToDraw = 0;
		}


		// toggle arrows visibility based on scroll shift
		if( firstItemIndexToDraw > 0 )
		{
			arrowUp.Visible		= true;
			
			// we've just added an arrow, meaning that we need to subtract one 
			--itemsThatCanFitCountWithoutArrows; 
		}
		else
		{
			arrowUp.Visible		= false;
		}

		// calculate our last visible index
		lastItemIndexToDraw 	= firstItemIndexToDraw + itemsThatCanFitCountWithoutArrows - 1;
		if( lastItemIndexToDraw < visibleItems.Count - 1 )
		{
			// we have at least one arrow
			--lastItemIndexToDraw;
			
			if( lastItemIndexToDraw == visibleItems.Count - 2 )
			{
				// in this case it does not matter where we are scrolling, we need to show the down arrow,
				// because we need to fit one last element on the bottom edge of the screen
				if( itemCountToScroll > 0 ) // scroll down
				{
					lastItemIndexToDraw		= visibleItems.Count - 1;
					arrowDown.Visible 		= false;
				}
				else if( itemCountToScroll < 0 ) // scroll up
				{
					lastItemIndexToDraw 	= visibleItems.Count - 3;
					arrowDown.Visible 		= true;
				}				
			}
			else
			{
				arrowDown.Visible 			= true;
			}
		}
		else
		{
			arrowDown.Visible = false;
			
			// just to be safe
			lastItemIndexToDraw 	= visibleItems.Count - 1;
		}

		// we need to move all visible elements in a bit to make room for arrows
		Rect rect = new Rect( 0.0f, 0.0f, 0.0f, 0.0f );

		// we are relative to the item group now
		float currentHeight = padding;

		// the arrow always appears on top of all visible elements
		if( arrowUp.Visible )
		{
			rect		= arrowUp.Rect;
			rect.y 		= currentHeight;
			arrowUp.Rect = rect;
			currentHeight += rect.height;
		}

		for( int i = firstItemIndexToDraw; i <= lastItemIndexToDraw; ++i )
		{
			rect = visibleItems[i].Rect;
			rect.y = currentHeight;
			visibleItems[i].Rect = rect;
			
			currentHeight += rect.height;
		}

		// the down arrow appears below all visible elements
		if( arrowDown.Visible )
		{
			rect		= arrowDown.Rect;
			rect.y 		= currentHeight;
			arrowDown.Rect = rect;
			currentHeight += rect.height;
		}
	}
}
