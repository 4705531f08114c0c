/*
 * Base for training pages, holding the content rect, the run and pause flags and the user's
 * earlier feedback type. The feedback-type constructor switches the type for the page's lifetime
 * and Destroy restores it. Start, Stop, Pause and Resume each return true only when they change
 * state, and derived pages use that result to decide whether to drive their graphs.
 */
using UnityEngine;

public abstract class GraphTrainingPageBase
{
	protected Rect contentRect = new Rect(0,0,0,0);
	protected bool enabled = true;
	protected bool modal = false;
	
	/// <summary>
	/// Read from Camera.main when the page is constructed, so a main camera must exist at that
	/// point.
	/// </summary>
	protected float cameraDepth = Camera.main.depth;
	protected int guiDepth = 0;
	
	protected string lastFeedbackType = string.Empty;

	public GraphTrainingPageBase()
	{
		lastFeedbackType = ActiveUser.instance.FeedbackType;
	}
	
	public GraphTrainingPageBase( string feedbackType )
	{
		lastFeedbackType = ActiveUser.instance.FeedbackType;
		
		// In advanced graphing mode the user's feedback type is left unchanged here and in
		// Destroy.
		if ( null != SVClient.instance && !SVClient.instance.mAdvancedGraphing ) {
			ActiveUser.instance.FeedbackType = feedbackType;
			if ( SVClient.instance.IsConnected() ) {
				SVClient.instance.SVSetFeedbackType( feedbackType );
			}
		}
	}
	
	/// <summary>
	/// Virtual function to allow a derived class to update its page.
	/// </summary>
	public virtual void PassUpdate()
	{
	}

	public void PassOnGUI()
	{
		// A layout pass runs before drawing only when guiNeedsLayout is set; otherwise the rects
		// from the last Layout call are reused.
		if( guiNeedsLayout )
		{
			LayoutPage();
		}
		PassOnGUIPage();
	}

	public void Layout( Rect _contentRect )
	{
		contentRect = new Rect (_contentRect);
		LayoutPage ();
	}

	public virtual bool Start()
	{
		bool started = false;
		if( !isRunning )
		{
			isRunning = true;
			started = true;
		}
		return started;
	}
	
	public virtual bool Stop()
	{ 
		bool stopped = false;
		if( isRunning )
		{
			isRunning = false;
			// Stop also clears the pause flag, so the next Start begins unpaused.
			isPaused = false;
			stopped = true;
		}
		return stopped;
	}
	
	public virtual void Reset()
	{

	}

	// don't collect data while paused
	public virtual bool Pause()
	{
		bool paused = false;
		// Pausing only succeeds while running, and Resume only succeeds while paused.
		if( !isPaused && isRunning )
		{
			isPaused = true;
			paused = true;
		}
		return paused;
	}

	public virtual bool Resume()
	{
		bool resumed = false;
		if( isPaused && isRunning )
		{
			isPaused = false;
			resumed = true;
		}
		return resumed;
	}

	public virtual void Destroy()
	{
		if ( null != SVClient.instance && !SVClient.instance.mAdvancedGraphing ) {
			ActiveUser.instance.FeedbackType = lastFeedbackType;
			if ( SVClient.instance.IsConnected() ) {
				SVClient.instance.SVSetFeedbackType( lastFeedbackType );
			}
		}
	}
	
	
	public virtual float RightPadding
	{
		get { return 0f; }
	}
	
	public virtual bool Enabled
	{
		get { return enabled; }
		set { enabled = value; }
	}
	
	public virtual bool Modal
	{
		get { return modal; }
		set { modal = value; }
	}

	
	protected static void CreateCameraForTheGraph( GameObject go )
	{
		go.AddComponent( "Camera" );
		Camera camera = (Camera)go.GetComponent( "Camera" );
		if( null != camera )
		{
			// The camera clears nothing and renders no layers, so it draws none of the scene
			// itself.
			camera.clearFlags = CameraClearFlags.Nothing;
			camera.cullingMask = 0;
		}		
	}
	
	protected bool guiNeedsLayout = false;
	
	protected abstract void LayoutPage();
	protected abstract void PassOnGUIPage();
	
	public virtual void AddComment( string commentText )
	{}
	
	public abstract void PassOnPostRenderPage();
	
	public virtual float CameraDepth
	{
		get { return cameraDepth; }
		set { cameraDepth = value; }
	}
	
	public virtual int GUIDepth
	{
		get { return guiDepth; }
		set { guiDepth = value; }
	}
	
	protected bool isRunning;
	protected bool isPaused;
	
	public bool Animated
	{
		get { return animated; }
		set { animated = value; }
	}
	
	protected bool animated = false;
}
