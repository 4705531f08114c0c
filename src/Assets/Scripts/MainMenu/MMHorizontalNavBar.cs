/*
 * Lays out a row of PushButtons, one per title, each given a black background and the same caret
 * and hover icons. Layout measures every visible button, gives all of them the largest measured
 * size, and places them left to right, either pinned to the frame's bottom-right or centred;
 * hidden buttons take no space. Each GUI pass calls OnGUI on every button, and a button reporting
 * State.Active records its index and calls the virtual OnButtonClicked. The Position,
 * AcceptsUserInput and Visible setters keep the buttons and the click index in step with the bar.
 */
using System.Collections.Generic;

using UnityEngine;

public class MMHorizontalNavBar : SVGUIElement
{
	protected Texture buttonIcon;
	protected Texture buttonIconHover;
	protected List<PushButton> buttons = new List<PushButton>();
	protected int lastClickedButtonIndex = -1;
	protected float buttonSpacing = 1f;
	protected bool fillFrame = true;
	
	public MMHorizontalNavBar()
	{
		//---Caret
		buttonIcon = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaret");
		
		buttonIconHover = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMCaretOver");
	}
	
	/// <summary>
	/// Chains to this() so the caret textures are loaded before SetButtonUp assigns them to each
	/// button.
	/// </summary>
	public MMHorizontalNavBar(string[] buttonTitles) : this()
	{
		//---
		for(int ii = 0; ii < buttonTitles.Length; ++ii)
		{
			PushButton newButton = new PushButton();
			newButton.Title = buttonTitles[ii];
			SetButtonUp(newButton);
			buttons.Add(newButton);
		}
	}
	
	protected void SetButtonUp(PushButton button)
	{
		button.Background = PushButton.BackgroundType.Black;
		button.Icon = buttonIcon;
		button.IconHover = buttonIconHover;
	}
	
	/// <summary>
	/// Returns the offered size unchanged, so the bar takes whatever space its parent gives it.
	/// </summary>
	public override Vector2 GetSizeThatFits(Vector2 size)
	{
		return size;
	}
	
	protected override void Layout()
	{
		//---
		bounds = frame;
		// Layout works in local space: the frame size is kept and the origin is set to zero.
		bounds.x = 0;
		bounds.y = 0;
		
		// This counts hidden buttons too: with a width of 700, seven buttons and spacing 1,
		// fitButtonWidth is floor(694/7) = 99.
		float buttonCount = buttons.Count;
		
		float visibleButtonCount = 0;
		for(int j = 0; j < buttons.Count; ++j)
		{
			if(buttons[j].Visible)
				visibleButtonCount += 1;
		}
		
		// With no visible buttons, no frames are assigned.
		if(visibleButtonCount > 0)
		{
			//--- Figure out max button we want to fit
			float fitButtonWidth = Mathf.Floor((bounds.width - (buttonSpacing * (buttonCount - 1))) / buttonCount);
			Vector2 maxButtonSize = new Vector2(0, 0);
			Vector2 imgButtonSize = new Vector2(fitButtonWidth, bounds.height);
			for(int j = 0; j < buttons.Count; ++j)
			{
				if(buttons[j].Visible)
				{
					buttons[j].AutoFitsByWidth = fillFrame;
					buttons[j].AutoFitsByHeight = fillFrame;
					Vector2 origSize = buttons[j].GetSizeThatFits(imgButtonSize);
					if(origSize.x > maxButtonSize.x)
					{
						maxButtonSize.x = origSize.x;
					}
					if(origSize.y > maxButtonSize.y)
					{
						maxButtonSize.y = origSize.y;
					}
				}
			}
			// The width is floored so that button positions stay on whole pixels.
			maxButtonSize.x = Mathf.Floor(maxButtonSize.x);
			
			//--- Fit them
			float actualWidth = (visibleButtonCount * maxButtonSize.x) + ((visibleButtonCount - 1) * buttonSpacing);
			
			float nextX = 0;
			float nextY = 0;
			if(fillFrame)
			{
				// When filling, the row is right- and bottom-aligned: 700 − 299 places the first
				// button at x 401.
				nextX = Mathf.Floor(bounds.x + bounds.width - actualWidth);
				nextY = bounds.y + bounds.height - maxButtonSize.y;
			}
			else
			{
				// When not filling, the row is centred and bounds shrinks to the row's exact size.
				nextX = Mathf.Floor(bounds.x + (bounds.width / 2) - (actualWidth / 2));
				nextY = bounds.y + (bounds.height / 2) - (maxButtonSize.y / 2);
				bounds.width = actualWidth;
				bounds.height = maxButtonSize.y;
			}
			for(int j = 0; j < buttons.Count; ++j)
			{
				if(buttons[j].Visible)
				{
 					if(!fillFrame)
					{
						buttons[j].AutoFitsByWidth = true;
						buttons[j].AutoFitsByHeight = true;
					}
					buttons[j].Frame = new Rect(nextX, nextY, maxButtonSize.x, maxButtonSize.y);
					nextX += maxButtonSize.x + buttonSpacing;
				}
			}
		}
	}
	
	protected override void PassOnGUI()
	{
		for(int i = 0; i < buttons.Count; ++i)
		{
			State btnState = buttons[i].OnGUI();
			// The index is stored before the handler runs, so an override can already read
			// LastClickedButtonIndex.
			if(btnState == State.Active)
			{
				lastClickedButtonIndex = i;
				OnButtonClicked(i);
			}
			
		}
	}
	
	protected virtual void OnButtonClicked(int buttonIndex)
	{
		//---Override and implement this in subclasses
	}
	
	public int LastClickedButtonIndex
	{
		get { return lastClickedButtonIndex; }
		// The empty private setter leaves the property read-only from outside; only the field
		// changes.
		private set { }
	}
	
	public override bool Visible
	{
		get { return base.Visible; }
		set
		{
			bool prevValue = base.Visible;
			base.Visible = value;
			
			// The index resets only on a hidden-to-visible change, so a click from an earlier
			// showing is not reported again.
			if(!prevValue && visible)
			{
				lastClickedButtonIndex = -1;
			}
		}
	}
	
	public float ButtonSpacing
	{
		get { return buttonSpacing; }
		set
		{
			// Approximately skips a relayout for changes too small to matter.
			if(!Mathf.Approximately(buttonSpacing, value))
			{
				buttonSpacing = value;
				
				needsLayout = true;
			}
		}
	}
	
	public Vector2 Position
	{
		get { return new Vector2(frame.x, frame.y); }
		set
		{
			// The frame and every button move by the same delta, without running Layout again.
			float deltaX = value.x - frame.x;
			float deltaY = value.y - frame.y;
			frame.y = frame.y + deltaY;
			frame.x = frame.x + deltaX;
			Vector2 buttonPos = new Vector2(0, 0);
			for(int ii = 0; ii < buttons.Count; ++ii)
			{
				buttonPos = buttons[ii].Position;
				buttonPos.x += deltaX;
				buttonPos.y += deltaY;
				buttons[ii].Position = buttonPos;
			}
		}
	}
	public override bool AcceptsUserInput
	{
		get { return base.AcceptsUserInput; }
		set
		{
			bool prevValue = base.AcceptsUserInput;
			base.AcceptsUserInput = value;
			
			// The new value is pushed to the buttons only when it actually changed.
			if(base.AcceptsUserInput != prevValue)
			{
				for(int j = 0; j < buttons.Count; ++j)
				{
					buttons[j].AcceptsUserInput = base.AcceptsUserInput;
				}
			}
		}
	}
}
