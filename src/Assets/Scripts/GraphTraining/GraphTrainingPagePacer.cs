/*
 * Pairs a pacer line graph with a BreathingDemo animation timed from the active user's seconds per
 * breath. LayoutPage gives the graph the first 40% of the content height and fits the animation
 * into the rest. A toggle button hides the animation: it switches the demo to background
 * rendering, lets the graph take nearly the full height, and redoes the layout. Start, Stop, Pause
 * and Resume drive both the graph and the demo once the base class accepts the transition.
 */
using UnityEngine;

/// <summary>
/// Pacer.
/// </summary>
public class GraphTrainingPagePacer : GraphTrainingPageBase {
	
	#region Components...
	
	// HR graph.
	protected PacerGraph mainGraph = null;	
	
	#endregion
	
	private BreathingDemo breathingDemo;
	private bool playing;	
	
	private ToggleButton toggleVisibilityButton = null;
	private bool showBreathingAnimation = true;
	
	public GraphTrainingPagePacer() : base("HRV") {		
		
		// The demo starts with foreground rendering, matching the animation being visible by
		// default.
		breathingDemo = BreathingDemo.Instance();
		breathingDemo.Init(ActiveUser.instance.GetSecondsPerBreath());
		breathingDemo.SetBackgroundRender(false);
		breathingDemo.Pause(); // to reset
		playing = false;
		
		toggleVisibilityButton = new ToggleButton(true);
		toggleVisibilityButton.Title = "Hide";
		toggleVisibilityButton.ButtonKind = ToggleButton.Kind.UpDown;
		
		// Create subobject 1.
		GameObject obj = new GameObject("Main HR Line Graph");
		GameObject graphsRoot = GameObject.Find("/GUI Layout/Line Graphs");
		obj.transform.parent = graphsRoot.transform;
		
		CreateCameraForTheGraph(obj);
		obj.AddComponent("PacerGraph");
		mainGraph = (PacerGraph)obj.GetComponent("PacerGraph");
		mainGraph.AxisMin = new Vector2(0.0f, -0.4f);
		mainGraph.AxisMax = new Vector2(60.0f, 1.25f);
		mainGraph.LabelText = "Pacer";
		mainGraph.DrawBorder = false;
		mainGraph.ShowYAxisLabelsOnTheRight = true;
		mainGraph.CommentsMinimalInterval = 1.0f;
		mainGraph.CommentsMinimalIntervalIsAbsolute = false;
		mainGraph.CommentLineColor = new Color(231.0f/255.0f, 206.0f/255.0f, 73.0f/255.0f, 1.0f);
		mainGraph.NewPageResetsYAxisRange = false;
	}	
	
	protected static readonly float toggleVisibilityButtonPercentHeight = 0.04f;

	protected override void LayoutPage() {
		
		Rect drawingRect = contentRect;
		// The graph's height is the content height divided by 2.5: for example, 500 gives 200, and
		// the animation area gets the remaining 300, starting where the graph ends.
		drawingRect.height = contentRect.height/2.5f;
		Rect breathingRect = drawingRect;
		breathingRect.height = contentRect.height - drawingRect.height;
		breathingRect.y += drawingRect.height;

		// Fits the animation into 75% by 95% of its area, centred and kept to the demo's own
		// proportions, then converts the rect for GUI drawing.
		breathingRect = Calc.RectToGUI(
			Calc.SizeRectInRect(breathingRect, 0.75f, 0.95f, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f),
				breathingDemo.GetOriginalProportions(), false)
		);
		
		Rect buttonRect = new Rect(0.0f, 0.0f, 200.0f, 50.0f);
		buttonRect.x = drawingRect.x;
		// Shown, the graph's y-range is -0.15..1.35 and the button sits at the animation's far
		// edge less the button's height. Hidden, the graph spans the content height less 45 (50 -
		// 5) with range -0.4..1.25, and the button moves to where the animation area began.
		if (showBreathingAnimation) {
			mainGraph.AxisMin = new Vector2(0.0f, -0.15f);
			mainGraph.AxisMax = new Vector2(60.0f, 1.35f);
			breathingDemo.SetRect(breathingRect);
			buttonRect.y = breathingRect.y + breathingRect.height - toggleVisibilityButton.Bounds.height;
		}
		else {
			drawingRect = contentRect;
			mainGraph.AxisMin = new Vector2(0.0f, -0.4f);
            mainGraph.AxisMax = new Vector2(60.0f, 1.25f);
			drawingRect.height -= buttonRect.height - 5.0f;
			buttonRect.y = breathingRect.y;
		}
		toggleVisibilityButton.Frame = buttonRect;
		Debug.Log(toggleVisibilityButton.Frame);
		Debug.Log(toggleVisibilityButton.Bounds);
        mainGraph.Layout(drawingRect);
	}
	
	/// <summary>
	/// A toggle transition in this frame flips visibility, swaps the button title and redoes the
	/// layout; the demo is rendered only on frames without a transition.
	/// </summary>
	protected override void PassOnGUIPage() {
		toggleVisibilityButton.OnGUI();
		if (toggleVisibilityButton.ToggleState == ToggleButton.ToggleStateType.FromOnToOff) {
			showBreathingAnimation = false;
			breathingDemo.SetBackgroundRender(true);
			toggleVisibilityButton.Title = "Show";
			LayoutPage();
		}
		else if (toggleVisibilityButton.ToggleState == ToggleButton.ToggleStateType.FromOffToOn) {
			showBreathingAnimation = true;
			breathingDemo.SetBackgroundRender(false);
			toggleVisibilityButton.Title = "Hide";
			LayoutPage();
		}
		else {
			breathingDemo.Render();
		}
	}
	
	public override void PassUpdate() {		
	}	

	/// <summary>
	/// The demo plays only when the base start succeeds, which keeps it in step with the graph.
	/// </summary>
	public override bool Start() {
		bool res = base.Start();
		if (res) {
            mainGraph.Run();
			
			breathingDemo.Play();
			playing = true;
		}		
		return res;
	}
	
	public override bool Stop() {
		bool res = base.Stop();
		if (res) {
            mainGraph.ResetAll();
			
			breathingDemo.Pause();
			playing = false;
		}
		
		return res;
	}
	
	/// <summary>
	/// Restarts only if Stop succeeded, so graph and demo stay paused together otherwise.
	/// </summary>
	public override void Reset() {
		if (Stop()) {
			Start();
		}
	}
	
	public override bool Pause() {
		bool res = base.Pause();
		if (res) {
            mainGraph.Pause();
			
            breathingDemo.Pause();
			playing = false;
		}
		return res;
	}	
	
	public override bool Resume() {
		bool res = base.Resume();
		if (res) {
            mainGraph.Resume();
			breathingDemo.Play();
			playing = true;
		}
		return res;
	}	
	
	public override void AddComment(string commentText) {
		mainGraph.AddComment(commentText, -1.0f);
	}	
	
	public override void PassOnPostRenderPage() {
	}	
	
	public override void Destroy() {
		base.Destroy();
		
		Object.Destroy(mainGraph.gameObject);		
	}
	
	// properties
	public override bool Enabled {
		set {
			if (Enabled != value) {				
				mainGraph.GUIEnabled = value;
            }
            base.Enabled = value;
		}
	}    	
}
