/*
 * Defines a Caret subclass whose only change is setting caretPercentY to 0.04.
 */
using UnityEngine;

public class LargeCaret : Caret
{
	/// <summary>
	/// Protected, so only LargeCaret or its subclasses can call this constructor.
	/// </summary>
	protected LargeCaret()
	{
		caretPercentY = 0.04f;
	}
}
