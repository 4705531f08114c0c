using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GraphPageEmotion.
/// </summary>
public class GraphTrainingPageEmotion : GraphTrainingPageBase
{
	#region Protected Members

	protected static readonly float absSCLGraphPercentWidth = 0.92f;
	protected static readonly float graphSpacingPercent = 0.02f;
	protected static readonly float updateInterval = 0.033f;
	protected static readonly float toggleVisibilityButtonPercentHeight = 0.04f;

	// Line graph containers
	protected AdvancedLineGraph[] lineGraphs;
    protected int numLineGraphs = 5; 

	// Text displays
	protected float updateTimer = 0f;
    protected float graphSpacing = 0;

	// Table container
	protected Rect tableRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect bounds = new Rect(0, 0, 0, 0);

    protected QuadrantGraphEmotion quadrantGraph;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="GraphTrainingPageEmotion"/> class.
	/// </summary>
	public GraphTrainingPageEmotion()
	{
		// ========================
		// ==== Create Objects ====
		// ========================
		
		// Create line graphs
		lineGraphs = new AdvancedLineGraph[numLineGraphs];
        
        int numLineTrainingObjects = 13;
        GraphLineBase[] lines = new GraphLineBase[numLineTrainingObjects];

        for (int i = 0; i < numLineGraphs; i++)
		{
			// Create game object, then create camera, then create component
			GameObject graphObject;
			
			graphObject = new GameObject("Advanced Line Graph " + i);
			GameObject parentObject = GameObject.Find("/GUI Layout/Line Graphs");
			graphObject.transform.parent = parentObject.transform;
            CreateCameraForTheGraph(graphObject);
			graphObject.AddComponent("AdvancedLineGraph");
			
			lineGraphs[i] = (AdvancedLineGraph)graphObject.GetComponent("AdvancedLineGraph");
		}

        // Create lines for ...
        lines[0] = LineGraphTraining.CreateLine("WDSCL");
        lines[0].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.5f, 0f, 1f), string.Empty, false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[0].AddLine(lines[0]);

        lines[1] = LineGraphTraining.CreateLine(Measurement.ID_AROUSAL);
        lines[1].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.5f, 0f, 1f), string.Empty, false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[1].AddLine(lines[1]);

        lines[2] = LineGraphTraining.CreateLine(Measurement.ID_SCLRANGED);
        lines[2].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.0f, 0f, 0.3f), "SC Ranged", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[1].AddLine(lines[2]);

        lines[3] = LineGraphTraining.CreateLine(Measurement.ID_ACTIVITY);
        lines[3].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.0f, 1f, 0.3f), "HR Direction", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[1].AddLine(lines[3]);

        lines[4] = LineGraphTraining.CreateLine("WDHRS");
        lines[4].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.5f, 0f, 1f), string.Empty, false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[2].AddLine(lines[4]);

        lines[5] = LineGraphTraining.CreateLine("WDHRA");
        lines[5].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0f, 0, 0.3f), "Average", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[2].AddLine(lines[5]);

        lines[6] = LineGraphTraining.CreateLine(Measurement.ID_AROUSAL);
        lines[6].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.5f, 0f, 1f), string.Empty, false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[3].AddLine(lines[6]);

        lines[7] = LineGraphTraining.CreateLine(Measurement.ID_SCLSTABILITYRANGED);
        lines[7].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.0f, 0f, 0.3f), "SC Stability", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[3].AddLine(lines[7]);

        lines[8] = LineGraphTraining.CreateLine(Measurement.ID_SCLABOVEAVERAGERANGED); 
        lines[8].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.0f, 1f, 0.3f), "SC Direction", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[3].AddLine(lines[8]);

        lines[9] = LineGraphTraining.CreateLine(Measurement.ID_VALENCE);
        lines[9].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.5f, 0f, 1f), string.Empty, false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[4].AddLine(lines[9]);

        lines[10] = LineGraphTraining.CreateLine(Measurement.ID_HRVRANGED); 
        lines[10].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.0f, 0f, 0.3f), "LF/HF", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[4].AddLine(lines[10]);

        lines[11] = LineGraphTraining.CreateLine(Measurement.ID_HRRANGERANGED);
        lines[11].SetProperties(GraphLineBase.LineConfig.Default, new Color(1f, 0.0f, 1f, 0.3f), "HR Range", false, lineGraphs[0].DisabledGUITintColor);
        lineGraphs[4].AddLine(lines[11]);

		// Configure graphs
        lineGraphs[0].SetProperties(AdvancedLineGraph.GraphConfig.Ranged, "WDSCL", "SCL", 2f, 4f, 1f, true);
        lineGraphs[1].SetProperties(AdvancedLineGraph.GraphConfig.Ranged, Measurement.ID_AROUSAL, "Arousal", -1f, 1f, 1f, false);
        lineGraphs[2].SetProperties(AdvancedLineGraph.GraphConfig.Ranged, "WDHRS", "HR", 60f, 90f, 10f, true);
        lineGraphs[3].SetProperties(AdvancedLineGraph.GraphConfig.Ranged, Measurement.ID_AROUSAL, "Arousal", -1.0f, 1.0f, 1.0f, true);
        lineGraphs[4].SetProperties(AdvancedLineGraph.GraphConfig.Ranged, Measurement.ID_VALENCE, "Valence", -1f, 1f, 1f, false);


		for (int i = 0; i < numLineGraphs; i++)
		{
			lineGraphs[i].EventCallback = new AdvancedLineGraph.AdvancedGraphEventDelegate(OnAdvancedGraphEvent);
            lineGraphs[i].GraphLineEventHandler = new LineGraphTraining.GraphLineEventDelegate(OnGraphLineEvent);
        }

        // Quadrant Graph
        quadrantGraph = new QuadrantGraphEmotion();
	}

	#endregion

	#region Positional and Draw Methods

	/// <summary>
	/// Layout the page.
	/// </summary>
	protected override void LayoutPage()
	{
        bounds = contentRect;

        // Reduce bounds to apply graph spacing
        graphSpacing = graphSpacingPercent * bounds.height;
        bounds.x += graphSpacing;
        bounds.width -= 2f * graphSpacing;

		// Disconnect button area from measurement area
        float measureHeight = bounds.height;

        // Calculate general rects based on bounds (these rects may be referenced in the GUI functions)
        float measureWidth = bounds.width;

		// Create areas for text output and graphs
		Rect subArea = bounds;

		// Figure out number of lineGraphs
        int numLineGraphColumns = 3;
		int numLineGraphRows = Mathf.CeilToInt((float)numLineGraphs / (float)numLineGraphColumns);

		subArea.width /= numLineGraphColumns;
        subArea.height /= numLineGraphRows;

		// Layout line graphs
		float maxY = subArea.y + subArea.height * (numLineGraphRows - 1);
		int graphCount = 0;
		for (int i = 0; i < numLineGraphColumns; i++)
		{
			subArea.y = maxY;
            for (int j = 0; j < numLineGraphRows; j++)
			{
				lineGraphs[graphCount].Layout(subArea);
                lineGraphs[graphCount].ToggleAutorangeButtonPercentHeight = 0f;
				graphCount++;
				subArea.y -= subArea.height;
				if (graphCount >= numLineGraphs)
				{
					break;
				}
			}
			if (graphCount >= numLineGraphs)
			{
				break;
			}
			subArea.x += subArea.width;
		}

        // Layout Quadrant Graph 
        Rect quadrantRect = Calc.RectToGUI(subArea);
        quadrantGraph.Layout(quadrantRect);
    }

	/// <summary>
	/// Pass GUI.
	/// </summary>
	protected override void PassOnGUIPage()
	{
        // Render quadrant graph output
        quadrantGraph.PassOnGUI();
    }

	/// <summary>
	/// Pass Update.
	/// </summary>
	public override void PassUpdate()
	{
        // Update output strings for display
        updateTimer += Time.deltaTime;

        // Update quadrant graph 
        quadrantGraph.PassUpdate();
    }

	#endregion

	#region Action Methods

	/// <summary>
	/// Run this graph page via timestep callback.
	/// </summary>
	/// <returns><c>true</c> if the start succeeded; otherwise, <c>false</c>.</returns>
	public override bool Start()
	{
		bool success = base.Start();
		if (success)
		{
			// Start chart updating
			for (int i = 0; i < numLineGraphs; i++)
			{
				lineGraphs[i].Run();
			}
            quadrantGraph.Start();

            // Reset absolute sc auto range 
            bool connected = SVClient.instance != null && SVClient.instance.IsConnected();
		    if (connected)
		    {
		      SVClient.instance.SVSetAutoCalibrate(false);
	          SVClient.instance.SVSCLRecalibrate();
		    }
		}
		return success;
	}

	/// <summary>
	/// Stop this graph page.
	/// </summary>
	/// <returns><c>true</c> if the stop succeeded; otherwise, <c>false</c>.</returns>
	public override bool Stop()
	{
		bool success = base.Stop();
		if (success)
		{
			// Stop chart updating
			for (int i = 0; i < numLineGraphs; i++)
			{
				lineGraphs[i].ResetAll();
                lineGraphs[i].YAxisSelectionVisible = false;    
                lineGraphs[i].BaseLineVisible = false;                
            }
            quadrantGraph.Stop();
        }
		return success;
	}

	/// <summary>
	/// Reset this graph page.
	/// </summary>
	public override void Reset()
	{
		// Reset page
		if (Stop())
		{
			Start();
		}
	}

	/// <summary>
	/// Pause the graph.
	/// </summary>
	/// <returns><c>true</c> if the pause succeeded; otherwise, <c>false</c>.</returns>
	public override bool Pause()
	{
		bool success = base.Pause();
		if (success)
		{
			for (int i = 0; i < numLineGraphs; i++)
			{
				lineGraphs[i].Pause();
			}
            quadrantGraph.Pause();
        }
		return success;
	}

	/// <summary>
	/// Resume the graph.
	/// </summary>
	/// <returns><c>true</c> if the resume succeeded; otherwise, <c>false</c>.</returns>
	public override bool Resume()
	{
		bool success = base.Resume();
		if (success)
		{
			for (int i = 0; i < numLineGraphs; i++)
			{
				lineGraphs[i].Resume();
			}
            quadrantGraph.Resume();
        }
		return success;
	}

	/// <summary>
	/// Adds a comment to the data for this graph page.
	/// </summary>
	/// <param name="commentText">Comment text.</param>
	public override void AddComment(string commentText)
	{
		for (int i = 0; i < numLineGraphs; i++)
		{
			lineGraphs[i].AddComment(commentText, -1.0f);
		}
	}

	/// <summary>
	/// Pass on post render page.
	/// </summary>
	public override void PassOnPostRenderPage()
	{
	}

    /// <summary>
    /// Destroy this graph page.
    /// </summary>
    public override void Destroy()
    {
        // Destroy line graphs' game objects, including child game objects (textboxes and linerenderers and labels)
        for (int i = 0; i < numLineGraphs; i++)
        {
            GameObject.Destroy(lineGraphs[i].gameObject);
        }
    }

	#endregion

	#region Callbacks

	/// <summary>
	/// Raises the advanced graph event.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="type">Type.</param>
	protected void OnAdvancedGraphEvent(AdvancedLineGraph sender, AdvancedLineGraph.GraphEventType type)
	{
	}

	/// <summary>
	/// Raises the graph line event.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="args">Arguments.</param>
	protected void OnGraphLineEvent(LineGraphTraining sender, LineGraphTraining.GraphLineEventArgs args)
	{
	}

	#endregion

	#region Helper Methods

	private float GetMeasurementValue(string measurementID)
	{
		float value = 0.0f;

		bool connected = SVClient.instance != null && SVClient.instance.IsConnected();
		if (connected)
		{
			Dictionary<string, Measurement> measurements = SVClient.instance.GetMeasurements();
			Measurement measurement;
			if (measurements.TryGetValue(measurementID, out measurement))
			{
				value = measurement.val;
			}
		}

		return value;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets the right padding.
	/// </summary>
	/// <value>The right padding.</value>
	public override float RightPadding
	{
		get
		{
			return (this.contentRect.x + this.contentRect.width) - (lineGraphs[0].GraphRect.x + lineGraphs[0].GraphRect.width);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="GraphTrainingPageEmotion"/> is enabled.
	/// </summary>
	/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
	public override bool Enabled 
	{
		set 
		{
			// Check for change
			if (base.Enabled != value)
			{
				// Enable / disable line graphs
				for (int i = 0; i < numLineGraphs; i++)
				{
					lineGraphs[i].GUIEnabled = value;
				}
			}

			// Call parent
			base.Enabled = value;
		}
	}

	/// <summary>
	/// Gets or sets the camera depth.
	/// </summary>
	/// <value>The camera depth.</value>
	public override float CameraDepth
	{
		get
		{
			return base.CameraDepth;
		}
		set
		{
			base.CameraDepth = value;
			for (int i = 0; i < numLineGraphs; i++)
			{
				Camera camera = (Camera)lineGraphs[i].gameObject.GetComponent("Camera");
				if(camera != null)
				{
					camera.depth = cameraDepth;
				}
			}
		}
	}

	/// <summary>
	/// Gets or sets the GUI depth.
	/// </summary>
	/// <value>The GUI depth.</value>
	public override int GUIDepth
	{
		get
		{
			return base.GUIDepth;
		}
		set
		{
			base.GUIDepth = value;
			for (int i = 0; i < numLineGraphs; i++)
			{
				lineGraphs[i].GUIDepth = guiDepth;
			}
		}
	}

	#endregion
}
