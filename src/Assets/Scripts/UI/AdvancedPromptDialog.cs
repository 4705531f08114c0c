using System;
using UnityEngine;

/// <summary>
/// Prompt dialog to show modal dialog box with customizable title and message body, and up to 8 buttons.
/// Returned id of pressed button.
/// It also remembers selected item from last combobox and give it on next invokation.
/// 
/// REMEMBER: behaviour of modal dialog is tweaked, so if you want to customize it's behaviour, simplify or fix it, use it CAREFULLY!!!
/// </summary>
public class AdvancedPromptDialog : PromptDialog
{
    protected struct ButtonData
    {
    	public string[] 	additionalOptions;
    	public DropdownList	dropdownList;

		public void Reset() 
		{ 
			additionalOptions = null;
			dropdownList = null;	
		}
	}

	protected bool 					ignoreCurrentEvent = false;
	protected ButtonData[]			buttonsData = new ButtonData[8]; // Stores additional data for buttons (options).
	protected Util.Pair<int, int>	lastSelection = new Util.Pair<int, int>(-1, -1); // First - index of a button, the second - selected option index (within this button)
	protected Vector2				mousePosition = new Vector2(-1, -1);	// temporary remembers position of the mouse cursor
    	
	/// <summary>
	/// Constructor.
	/// Attention: call it CAREFULLY !!! Because it don't clear window's parameters and assumes that window is in original non-processed state.
	/// Value of each parameter can be changed EITHER on construction, OR before call to "Render()"
	/// </summary>
	public AdvancedPromptDialog() : base()
	{
	}

	/// <summary>
	/// The only proper way to add new button (with additional options).
	/// </summary>
	public void AddButton<T>(string title, string[] options, T id)
	{ // Attention: if you want add button with option, you MUST call this method and specify array of options.
		// This conditional block resizes the buttonsData array
		if (actualButtonCount == buttons.Length) {
			Array.Resize(ref buttonsData, buttonsData.Length * 2);
		}

		buttonsData[actualButtonCount].Reset();
		if (options != null && options.Length > 0) {
			buttonsData[actualButtonCount].additionalOptions = options;
			// build corresponding dropdown list
			buttonsData[actualButtonCount].dropdownList = new DropdownList();
			for (int i = 0; i < options.Length; i++) {
				buttonsData[actualButtonCount].dropdownList.Add(options[i]);
			}
		}

		base.AddButton<T>(title, id);
	}

	/// <summary>
	/// Native call. Processes button with additional options.
	/// Returns object with id of prssed button, if no button pressed returns null.
	/// Note: if some additional option is selected, writes its index to "SelectedOptionIndex" property, otherwise sets it to -1.
	/// 
	/// REMEMBER: behaviour of modal dialog is tweaked, so if you want to customize it's behaviour, simplify or fix it, use it CAREFULLY!!!
	/// </summary>
	public override object Render()
	{
		object rv = base.Render();
		if (rv != null) {
			if (buttonsData[lastPressedButtonIndex].dropdownList != null) {
				lastResult = null;
				rv = null;
			} else {
				lastSelection.First = -1;
				lastSelection.Second = -1;
			}
		} else if (lastSelection.First >= 0) {
			rv = buttonsIDs[lastSelection.First];
		}

		return rv;
	}

	protected override void OnPostButtonDraw(int buttonIndex)  {}

	/// <summary>
	/// Prohibits processing mouse positions for all items below dropdown lists.
	/// I daresay, this is original, simple, very robust and reliable solution.
	/// </summary>
	protected override void OnWindowPreRender()
	{
		ignoreCurrentEvent = false;
		for (int i = 0; i < actualButtonCount; i++) {
			if (buttonsData[i].dropdownList != null && buttonsData[i].dropdownList.Visible) {
				mousePosition = Event.current.mousePosition;
				ignoreCurrentEvent = true;
				Event.current.mousePosition = new Vector2(-1f, -1f);
				break;
			}
		}
	}
	protected override void OnWindowPostRender()
	{
		if (ignoreCurrentEvent) {
			Event.current.mousePosition = mousePosition;
			ignoreCurrentEvent = false;
		}

		// temporary and quite ugly solution: 
		// if some button with dropdown list is hovered - open it's dropdown list
		// otherwise close it
		for (int i = 0; i < actualButtonCount; i++) {
			if (buttonsData[i].dropdownList != null) {
				if (hoveredButtonIndex == i) {
					buttonsData[i].dropdownList.Visible = true;
				}
				SVGUIElement.State state = buttonsData[i].dropdownList.OnGUI();

				// memorize option
				if (buttonsData[i].dropdownList.Visible && buttonsData[i].dropdownList.LastSelectedItemIndex >= 0) {
					lastSelection.First = i;
					lastSelection.Second = buttonsData[i].dropdownList.LastSelectedItemIndex;
					buttonsData[i].dropdownList.Visible = false;
				} else {
					buttonsData[i].dropdownList.Visible = (state == SVGUIElement.State.Hover) || (state == SVGUIElement.State.Active);
				}
			}
		}
	}

	/// <summary>
	/// Additionally to all other operations, calculates coordinates of every additonal combobox, if any
	/// </summary>
	protected override void Layout()
	{
		base.Layout();

		// prepare window frame
		Rect windowFrame = windowRect;
		windowFrame.y = windowTitleHeight;
		windowFrame.x = 0;
		windowFrame.height -= windowTitleHeight;
		Vector2 offset = new Vector2(0f, 0f);

		// stretch comboboxes
		for (int i = 0; i < actualButtonCount; i++) {
			if (buttonsData[i].dropdownList != null) {
				// caclulate frame for combobox
				Rect btnRect = buttons[i].rect;

				// place it right below corresponding button
				buttonsData[i].dropdownList.Frame = windowFrame;
				buttonsData[i].dropdownList.Offset = offset;
				buttonsData[i].dropdownList.TipIsAtBottom = false;
				Rect tipRect = buttonsData[i].dropdownList.TipRect;

				// calculate position of the combobox relatively to button
				Vector2 pos = new Vector2(btnRect.x + tipRect.x + tipRect.width / 2, btnRect.y + btnRect.height - tipRect.height - windowTitleHeight);

				buttonsData[i].dropdownList.Offset = pos;
				// switch screens if needed
				if (!buttonsData[i].dropdownList.FitsIntoFrame) {
					buttonsData[i].dropdownList.TipIsAtBottom = true;
					pos.y = btnRect.y + (tipRect.height - windowTitleHeight);
					buttonsData[i].dropdownList.Offset = pos;
				}
				buttonsData[i].dropdownList.MinWidth = btnRect.width / 3;
			}
		}
	}

	// property of the dialog: is it visible
	public override bool Visible
	{
		set
		{
			bool oldValue = Visible;
			base.Visible = value;
			if (!oldValue && visible) {
				lastSelection.First = -1;
				lastSelection.Second = -1;
			}
		}
		get
		{
			return base.Visible;
		}
	}

	/// <summary>
	/// API to alter underlying button's title.
	/// </summary>
	public void SetButtonTitle(int index, string title)
	{ 
		if (index >= 0 && index < buttons.Length) {
			buttons[index].text = title;

			// Correct size of the buttons (if necessary)

			float textWidth = buttons[index].Style.CalcSize(new GUIContent(title)).x;
			float estBtnWidth = textWidth + Caret.instance.GetTextLeft(textWidth) + buttonRightOffset;
			if (estBtnWidth > buttonSize.x) {
				buttonSize.x = estBtnWidth;
				buttonSize.y = estBtnWidth / buttonRatio;
			}
			needsLayout = true;
		}
	}

	/// <summary>
	/// Property only: returns index of selected option (from last selected combobox), if any
	/// </summary>
	public int SelectedOptionIndex
	{
		get { return lastSelection.Second; }
		private set { }
	}
}
