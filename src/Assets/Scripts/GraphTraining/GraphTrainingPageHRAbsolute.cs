/*
 * Shows one heart-rate graph that fills the page's content rect. The constructor builds it with
 * its own camera under "/GUI Layout/Line Graphs", and the lifecycle overrides forward run, reset,
 * pause, resume and comments to it only after the base class accepts each transition.
 */
using UnityEngine;

/// <summary>
/// Absolute HR.
/// </summary>
public class GraphTrainingPageHRAbsolute : GraphTrainingPageBase {
	
	#region Components...
	
	// HR graph.
	protected HeartRateGraph mainGraph = null;
	
	#endregion
	
	public GraphTrainingPageHRAbsolute() : base("HRV") {
		
		// Create subobject 1.
		GameObject obj = new GameObject("Main HR Line Graph");
		GameObject graphsRoot = GameObject.Find("/GUI Layout/Line Graphs");
		obj.transform.parent = graphsRoot.transform;
		
		CreateCameraForTheGraph(obj);
		obj.AddComponent("HeartRateGraph");
		mainGraph = (HeartRateGraph)obj.GetComponent("HeartRateGraph");
		mainGraph.AxisMin = new Vector2(0.0f, 50.0f);
		mainGraph.AxisMax = new Vector2(120.0f, 90.0f);
		mainGraph.LabelText = "Heart Rate";
		mainGraph.DrawBorder = false;
		mainGraph.AxisLabelInterval = new Vector2(15.0f, 10.0f);
		mainGraph.AxisLabelPrecision = new Vector2(2.0f, 0.0f);
		mainGraph.ShowYAxisLabelsOnTheRight = true;
		mainGraph.CommentsMinimalInterval = 1.0f;
		mainGraph.CommentsMinimalIntervalIsAbsolute = false;
		mainGraph.CommentLineColor = new Color(231.0f/255.0f, 206.0f/255.0f, 73.0f/255.0f, 1.0f);
		mainGraph.NewPageResetsYAxisRange = true;
    }
    	
	protected override void LayoutPage() {
		mainGraph.Layout(contentRect);
	}

	protected override void PassOnGUIPage() {	

    }
    public override void PassUpdate() {
    }
	
	public override bool Start() {
		bool res = base.Start();
		if (res) {			
			mainGraph.Run();
		}		
		return res;
	}

	public override bool Stop() {
		bool res = base.Stop();
		if (res) {			
			mainGraph.ResetAll();
		}
		
		return res;
	}
	
	/// <summary>
	/// Restarts only if Stop succeeded; a refused stop also skips the start.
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
		}
		return res;
	}	
	
	public override bool Resume() {
		bool res = base.Resume();
		if (res) {			
			mainGraph.Resume();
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
		
		// Destroys the graph's whole GameObject, not only the component.
		Object.Destroy(mainGraph.gameObject);
	}
	
	// properties
	public override bool Enabled {
		set {
			// The graph is toggled only on a change, and before base.Enabled is set, so the getter
			// still returns the old value.
			if (Enabled != value) {				
				mainGraph.GUIEnabled = value;
            }
            base.Enabled = value;
		}
	}
    
}
