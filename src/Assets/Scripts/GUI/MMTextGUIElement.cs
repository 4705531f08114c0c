/*
 * Holds a text and a caption string, each starting empty; setting either to a different value sets
 * needsLayout.
 */
using UnityEngine;


#region MMTextGUIElement

public abstract class MMTextGUIElement : SVGUIElement
{
	/*fields*/
	protected string text = string.Empty;
	protected string caption = string.Empty;

	/*properties*/
	public virtual string Text
	{
		get { return  text; }

		set 
		{
			// The != compares string contents, so assigning equal text leaves needsLayout as it
			// was.
			if (text != value) 
			{
				text = value;
				needsLayout = true;
			}
		}
	}

    public virtual string Caption
	{
		get { return  caption; }

		set 
		{
			if (caption != value) 
			{
				caption = value;
				needsLayout = true;
			}
		}
    }
}


#endregion
