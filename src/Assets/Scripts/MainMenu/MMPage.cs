/*
 * Abstract base for main menu pages. LayoutAll stores the content and background rectangles and
 * marks layout as pending, and the next PassOnGUI lays the page out once before drawing it.
 * Subclasses supply LayoutPage and PassOnGUIPage; the other hooks are empty virtuals they may
 * override.
 */
using UnityEngine;

public abstract class MMPageBase
{
	protected bool guiNeedsLayout = false;
	protected bool enabled = false;
	
	protected Rect mainContentRect = new Rect(0, 0, 0, 0);
	protected Rect mainBackgroundRect = new Rect(0, 0, 0, 0);
	
	protected MMPageBase()
	{
	}
	
	public virtual void InitPage(MainMenuNav.MMPage page)
	{
	}
	
	public virtual void CleanupPage()
	{
	}
	
	public virtual void PassUpdate()
	{
	}
	public virtual void Refresh()
	{
	}
	
	public void LayoutAll(Rect _mainContentRect, Rect _mainBackgroundRect)
	{
		mainContentRect = _mainContentRect;
		mainBackgroundRect = _mainBackgroundRect;
		
		guiNeedsLayout = true;
	}
	private void LayoutGUIAll()
	{
	}
	
	public abstract void LayoutPage();

	public void LayoutGUIPostPage()
	{
	}
	
	public void LayoutGUI()
	{
		//---Lay out base things
		LayoutGUIAll();
		
		//---Call implemenation.
		LayoutPage();

		LayoutGUIPostPage();
	}
	
	public void PassOnGUI()
	{
		// Layout runs at most once per LayoutAll call, before that pass draws; later passes only
		// draw.
		if(guiNeedsLayout)
		{
			LayoutGUI();
			guiNeedsLayout = false;
		}
		
		PassOnGUIPage();
	}
	
	public abstract void PassOnGUIPage();
	
	public virtual bool Enabled
	{
		get { return enabled; }
		set
		{
			enabled = value;
		}
	}
	
	public virtual bool Ready
	{
		get { return true; }
	}

	// Pages are no components; they free the objects they made through the engine.
	protected static void Destroy(Object obj)
	{
		Object.Destroy(obj);
	}
}
