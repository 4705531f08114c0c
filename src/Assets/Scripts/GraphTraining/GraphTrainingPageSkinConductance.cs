using UnityEngine;
using System.Collections.Generic;

public class GraphTrainingPageSkinConductance : GraphTrainingPageBase {
	protected enum Cell {
		StartingSCL		= 0,
		MaxSCL			= 1,
		BaselineSCL		= 2,
		TargetSCL		= 3,
		MinSCL			= 4,
		CurrentSCL		= 5,
		PercentTarget	= 6,
		AverageSCL		= 7,
		AudioOptions	= 8,
		
		Count
	}
	
	protected enum  OptionalPagePart {
		BottomGraphs					= 0,
		SCLPercentToTargetBarGraph		= 1,
		
		Count
	}

	protected enum OptionalPagePartVisibilityState {
		Normal			= 0,
		Disappearing	= 1,
		Appearing		= 2,
		Hidden			= 3
	}

	protected struct OptionalPagePartState {
		public float		slidingSpeedPercent;
		public float		visibilityPercent;
		public OptionalPagePartVisibilityState	visibilityState;		
		public ToggleButton toggleVisibilityButton;
		
		public void Initialize() {
			visibilityPercent		= 1.0f;		// Start as visible. Only when animating, the percent can change.
			slidingSpeedPercent		= 0.0f;		
			visibilityState			= OptionalPagePartVisibilityState.Normal;
			toggleVisibilityButton	= new ToggleButton( false );		
		}
	}
			
	protected const float		lowResolutionScreenWidth				= 940.0f;

	// The lower ("not-bottom") the resolution is, the smaller this ratio should be.
	protected static readonly float 	bottomGraphsRatioHighRes		= 6.0f;
	protected static readonly float 	bottomGraphsRatioLowRes			= 5.4f;

	protected static readonly float	absSCLGraphPercentWidth			= 0.92f;
	protected static readonly float	sweatStabilityGraphPercentWidth	= 0.61f;
	protected static readonly float	tableOfCellsPercentWidth		= 0.31f;
	protected static readonly float	graphSpacingPercent				= 0.02f;
	
	protected static readonly float	updateInterval					= 0.033f; // in s, 0.033s (= 30Hz)
	
	protected static readonly int	    originalCellButtonFontSize		= 15;
	protected static readonly int	    originalCellValueFontSize		= 36;
	protected static readonly int	    originalCellLabelFontSize		= 11;

	protected static readonly float	optionalPagePartSlidingAccelerationPercent	= 1.1f;		// 110% of page width per sec^2.
	protected static readonly float	toggleVisibilityButtonPercentHeight			= 0.04f;
	
	protected const string	sweatStabilityGraphMeasurement			= "WDSCLST";
	protected const string	absSCLGraphMeasurement					= "WDSCL";	
	protected const string 	measurementOfInterest					= "WDSCL";

	protected float  	graphSpacing;
	
	// Start and target SCLs and graph.
	protected AdvancedLineGraph			absSCLGraph;
	// AKA Sweat Stability graph.
	protected LineGraphTraining			sweatStabilityGraph;

	// Graph labels and values under absSCLGraph and sweatStabilityGraph. 
	protected DisplayCell[]		cells = {                                                                                                                                                     
		new DisplayCell("Starting SCL, uSiemens", "Autorange", DisplayCell.Flags.EditableNumericOnly),
		new DisplayCell("Max SCL, uSiemens", string.Empty, DisplayCell.Flags.ReserveSpaceForButton),
		new DisplayCell("Baseline SCL, uSiemens", "Recalibrate", DisplayCell.Flags.None),
		new DisplayCell("Target SCL, uSiemens", "Autorange", DisplayCell.Flags.EditableNumericOnly),
		new DisplayCell("Min SCL, uSiemens", string.Empty, DisplayCell.Flags.ReserveSpaceForButton),
		new DisplayCell("Current SCL, uSiemens", string.Empty, DisplayCell.Flags.ReserveSpaceForButton),
		new DisplayCell("SCL % To Target, %", string.Empty, DisplayCell.Flags.ReserveSpaceForButton),
		new DisplayCell("Average SCL, uSiemens", string.Empty, DisplayCell.Flags.ReserveSpaceForButton),
		new DisplayCell(string.Empty, "Audio Options", DisplayCell.Flags.ReserveSpaceForLabel | DisplayCell.Flags.ReserveSpaceForValue)
	};		
		
	// The rectangle of the entire table of cells.
	protected Rect tableRect			= new Rect(0,0,0,0);
	
	// *** For percent-to-target bar graph. ***
	protected BarGraphTraining	SCLPercentToTargetBarGraph;
	// *** For sweat stability bar graph. ***
	protected BarGraphTraining	sweatStabilityBarGraph;
	protected object 			SCLPercentToTargetBar;
	protected object 			sweatStabilityBar;

	protected float			updateTimer					= 0.0f;
	protected AudioOptionsDialog 		audioOptionsDlg		= new AudioOptionsDialog();
	protected bool			audioOptionsDlgVisible;
	protected Rect			bounds						= new Rect(0,0,0,0);

	protected OptionalPagePartState[]		optionalPagePartsStates  = new OptionalPagePartState[(int)OptionalPagePart.Count];

	public GraphTrainingPageSkinConductance(bool audioOptionsEnabled): base("SCL")
	{
		if (!audioOptionsEnabled)
		{
			cells[(int)Cell.AudioOptions].ButtonTitle = string.Empty;
		}
		
		// Set precision for starting and target SCL cell values.
		cells[(int)Cell.StartingSCL].FixedFractionDigitCount=3;
		cells[(int)Cell.TargetSCL].FixedFractionDigitCount=3;

		
		// Absolute SCL graph.
	 	GameObject absSCLGraphObject = new GameObject("Main SCL Line Graph");
		GameObject parent = GameObject.Find("/GUI Layout/Line Graphs");
		absSCLGraphObject.transform.parent = parent.transform;
		CreateCameraForTheGraph(absSCLGraphObject);
				
		absSCLGraphObject.AddComponent("AdvancedLineGraph");
		absSCLGraph 					= (AdvancedLineGraph)absSCLGraphObject.GetComponent("AdvancedLineGraph");
		GraphLineBase line				= LineGraphTraining.CreateLine(absSCLGraphMeasurement);
		line.PreRangedY					= false;
		line.PreRangedX					= false;
		line.LineWidth					= 3;
		line.DisabledLineTintColor		= absSCLGraph.DisabledGUITintColor;
		Color lineColor					= line.LineColor;
		lineColor.a						= 0.5f;
		line.LegendColor				= lineColor;

		absSCLGraph.AddLine(line);

		// Measurement used for text under the data display button, which is never visible.
		absSCLGraph.MeasurementOfInterest = absSCLGraphMeasurement;

		// Axis.
		absSCLGraph.AxisMin				= new Vector2 (0.0f, 2.0f);
		absSCLGraph.AxisMax				= new Vector2 (180.0f, 4.0f);
		absSCLGraph.LabelText                   = "SCL"; 
		absSCLGraph.DrawBorder			= true;
		absSCLGraph.AxisLabelInterval	= new Vector2(15.0f, 0.5f);
		absSCLGraph.AxisLabelPrecision	= new Vector2(2.0f, 2.0f);
		absSCLGraph.ShowYAxisLabelsOnTheRight = true;

		// Disable autoscaling. We only use the line's auto ranging mechanism.
		absSCLGraph.AutoAdjustsYAxisRange = false;
		
		// These properties define the comments' behavior for this graph. The values define that a comment
		// line will be added to the graph every second. See GraphTrainingPage05 for an example of how
		// to turn this behavior off.
		absSCLGraph.CommentsMinimalInterval = 1.0f;
		absSCLGraph.CommentsMinimalIntervalIsAbsolute = false;
		absSCLGraph.CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1.0f); 

		// Y axis selection.
		absSCLGraph.YAxisSelectionFirstBorder 	= absSCLGraph.AxisMin.y;
		absSCLGraph.YAxisSelectionSecondBorder 	= absSCLGraph.AxisMin.y;
		absSCLGraph.YAxisSelectionBorderLineWidth	= 3;
		
		Color blue90                    = new Color(0.153f, 0.694f, 0.867f, 1.0f);
		absSCLGraph.YAxisSelectionBorderColor		= blue90;
		blue90.a						= 0.1f;
		absSCLGraph.YAxisSelectionFirstColor		= blue90;
		blue90.a						= 0.6f;
		absSCLGraph.YAxisSelectionSecondColor		= blue90;

		//Text labels
		Color white50                          		= Color.white;
		white50.a                              		= 0.5f;
		
		absSCLGraph.YAxisSelectionFirstBorderTitle	= "Starting SCL";
		absSCLGraph.YAxisSelectionSecondBorderTitle	= "Target SCL";
		absSCLGraph.YAxisSelectionBorderTitleTextColor= white50; 
		
		// Baseline line.
		absSCLGraph.BaseLine			             = absSCLGraph.AxisMin.y;
		absSCLGraph.BaseLineWidth		             = 3;
		absSCLGraph.BaseLineColor		             = white50;
		absSCLGraph.BaseLineTitle		             = "Baseline";
		absSCLGraph.BaseLineTitleTextColor	         = white50;

		// Buttons.
		absSCLGraph.HasToggleAutoRangeButton         = true;
 		absSCLGraph.AxisMaxLabelPixelInterval        = new Vector2( 120.0f, 120.0f );
		absSCLGraph.AxisMinLabelPixelInterval        = new Vector2( 60.0f, 60.0f );
		absSCLGraph.YAxisSelectionBorderTitleFontSize = 14;
		absSCLGraph.BaseLineTitleFontSize            = 14;
		
		// We want to duplicate the SCL's target, starting, and baseline values to the sidebar,
		// so set the event delegates.
		absSCLGraph.EventCallback					 = OnAdvancedGraphEvent;
		absSCLGraph.GraphLineEventHandler            = OnGraphLineEvent;

		// We have paddings that enforce monotinous SCL.
		absSCLGraph.YAxisMarginMin					 = 0.1f;			 
		absSCLGraph.YAxisMarginMinIsPercent			 = true;			 		
		absSCLGraph.YAxisMarginMax					 = 0.1f;			 
		absSCLGraph.YAxisMarginMaxIsPercent			 = true;
		
		absSCLGraph.InitialValueCentersGraphAlongYAxis = true;
		
		cells[(int)Cell.BaselineSCL].Value = absSCLGraph.BaseLine.ToString("F3");


		// Sweat stability line graph.
		// We have to set GameObject's name before the AddComponent() call. Couldn't find how to do an initialization afterwards.
	    	GameObject sweatStabilityGraphObject  = new GameObject("Sweat Stability Line Graph");		
		parent				  = GameObject.Find("/GUI Layout/Line Graphs");
		sweatStabilityGraphObject.transform.parent = parent.transform;
		CreateCameraForTheGraph(sweatStabilityGraphObject);
	
		sweatStabilityGraphObject.AddComponent("LineGraphTraining");
		sweatStabilityGraph = (LineGraphTraining)sweatStabilityGraphObject.GetComponent("LineGraphTraining");
	
		// NOTE: we can use single LineGraphTraining for all, but AddLine() will recognize that only one line
		//       is to be added and attach it directly to LineGraphTraining.
		line							= LineGraphTraining.CreateLine(sweatStabilityGraphMeasurement);
		line.PreRangedY					= true;
		line.LineWidth					= 3;
		line.LineColor					= new Color(0.541f, 0.819f, 0.933f, 1.0f); //semi pastel blue
		line.DisabledLineTintColor		= sweatStabilityGraph.DisabledGUITintColor;

		sweatStabilityGraph.AddLine(line);
	
		// Axis.
		sweatStabilityGraph.AxisMin				= new Vector2 (0.0f, 0.0f);
		sweatStabilityGraph.AxisMax				= new Vector2 (120.0f, 1.0f);
		sweatStabilityGraph.LabelText                           = "Sweat Stability"; 
		sweatStabilityGraph.DrawBorder			= true;
		sweatStabilityGraph.AxisLabelInterval	= new Vector2(15.0f, 0.25f);
		sweatStabilityGraph.AxisLabelPrecision	= new Vector2(2.0f, 0.0f);
		sweatStabilityGraph.ShowAxisLabelsX		= true;
		sweatStabilityGraph.ShowAxisLabelsY		= false;
		sweatStabilityGraph.AutoAddsPauseMarkers = false;


		// * Bar graph. *
		// We have to set GameObject's name before the AddComponent() call. Couldn't find how to do an initialization afterwards.
		GameObject SCLPercentToTargetBarGraphGameObject  = new GameObject("SCL Current To SCL Target Percent Bar Graph");
		parent							   = GameObject.Find("/GUI Layout/Line Graphs");
		SCLPercentToTargetBarGraphGameObject.transform.parent = parent.transform;
		CreateCameraForTheGraph(SCLPercentToTargetBarGraphGameObject);
	
		SCLPercentToTargetBarGraphGameObject.AddComponent("BarGraphTraining");
		SCLPercentToTargetBarGraph = (BarGraphTraining)SCLPercentToTargetBarGraphGameObject.GetComponent("BarGraphTraining");
	
		SCLPercentToTargetBarGraph.AxisMin				= new Vector2 (0.0f, 0.0f);
		SCLPercentToTargetBarGraph.AxisMax				= new Vector2 (1.0f, 100.0f);
		SCLPercentToTargetBarGraph.LabelText                             = "SCL % To Target"; 
		SCLPercentToTargetBarGraph.DrawBorder				= true;
		SCLPercentToTargetBarGraph.AxisLabelInterval		= new Vector2(1.0f, 25.0f);
		SCLPercentToTargetBarGraph.AxisLabelPrecision		= new Vector2(0.0f, 0.0f);
		SCLPercentToTargetBarGraph.YAxisUnits				= "%";
		SCLPercentToTargetBarGraph.BarSpacingPercent		= 0.183f;
		SCLPercentToTargetBarGraph.ShowXGrid				= false;
		SCLPercentToTargetBarGraph.ShowAxisLabelsX			= false;
		SCLPercentToTargetBarGraph.ShowAxisLabelsY			= false;
		
		SCLPercentToTargetBar = SCLPercentToTargetBarGraph.AddBar("self", string.Empty, new Color(0.325f, 0.890f, 0.957f, 1.0f), new Color(0.039f, 0.0f, 0.698f, 1.0f));
		
		
		// * Bar graph. *
		GameObject sweatStabilityBarGraphGameObject  = new GameObject("SCL Stability Bar Graph");
		parent							   = GameObject.Find("/GUI Layout/Line Graphs");
		sweatStabilityBarGraphGameObject.transform.parent = parent.transform;
		CreateCameraForTheGraph(sweatStabilityBarGraphGameObject);
	
		sweatStabilityBarGraphGameObject.AddComponent("BarGraphTraining");
		sweatStabilityBarGraph = (BarGraphTraining)sweatStabilityBarGraphGameObject.GetComponent("BarGraphTraining");
	
		sweatStabilityBarGraph.AxisMin				= new Vector2 (0.0f, 0.0f);
		sweatStabilityBarGraph.AxisMax				= new Vector2 (1.0f, 100.0f);
		sweatStabilityBarGraph.LabelText                             = "SCL Stability"; 
		sweatStabilityBarGraph.DrawBorder				= true;
		sweatStabilityBarGraph.AxisLabelInterval		= new Vector2(1.0f, 25.0f);
		sweatStabilityBarGraph.AxisLabelPrecision		= new Vector2(0.0f, 0.0f);
		sweatStabilityBarGraph.YAxisUnits				= "%";
		sweatStabilityBarGraph.BarSpacingPercent		= 0.183f;
		sweatStabilityBarGraph.ShowXGrid				= false;
		sweatStabilityBarGraph.ShowAxisLabelsX			= false;
		sweatStabilityBarGraph.ShowAxisLabelsY			= false;
		
		sweatStabilityBar = sweatStabilityBarGraph.AddBar("self", string.Empty, new Color(0.325f, 0.890f, 0.957f, 1.0f), new Color(0.039f, 0.0f, 0.698f, 1.0f));

	
		ActivateTableOfCells(false);
		
		// Toggle buttons.
		optionalPagePartsStates[(int)OptionalPagePart.SCLPercentToTargetBarGraph].Initialize();
		optionalPagePartsStates[(int)OptionalPagePart.SCLPercentToTargetBarGraph].toggleVisibilityButton.Title 			= "Hide";
		optionalPagePartsStates[(int)OptionalPagePart.SCLPercentToTargetBarGraph].toggleVisibilityButton.ButtonKind 	= ToggleButton.Kind.LeftRight;
		
		optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].Initialize();
		optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].toggleVisibilityButton.Title 			= "Hide";
		optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].toggleVisibilityButton.ButtonKind 		= ToggleButton.Kind.UpDown;
	}

	
	protected override void LayoutPage()
	{
		bounds = contentRect;		
		
		graphSpacing = graphSpacingPercent * bounds.height;
		
		bounds.x += graphSpacing;
		bounds.y += graphSpacing;
		bounds.width -= 2.0f * graphSpacing;
		bounds.height -= 2.0f * graphSpacing;

		// Determine if the sidebar page is (close to) low resolution.
		float bottomGraphsRatio = (Screen.width < lowResolutionScreenWidth) ? (Mathf.Lerp( 0.0f,
			bottomGraphsRatioLowRes, (float) Screen.width / (float) lowResolutionScreenWidth )) : bottomGraphsRatioHighRes;
	   
		float bottomGraphHeight = bounds.width / bottomGraphsRatio;
		float bottomGraphsWidth	= (bounds.width) - (graphSpacing * 2);
			
		// Bottom left graph (sweat stability) that is then divided into the two graphs below it (sweat stability and %-to-target).
		tableRect.width	   = tableOfCellsPercentWidth * bottomGraphsWidth;		
		tableRect.x        = bounds.x + bounds.width - tableRect.width;
		
		Rect rect = bounds;
		rect.width = sweatStabilityGraphPercentWidth * bottomGraphsWidth;
		rect.x     = tableRect.x - graphSpacing - rect.width;
		rect.height = bottomGraphHeight;
		
		sweatStabilityGraph.Layout(rect);
		
		// Clip the frame if it's animating.		
		float frameHeight = sweatStabilityGraph.GraphRect.y + sweatStabilityGraph.GraphRect.height -
		                      sweatStabilityGraph.Frame.y + graphSpacing; 		// Bottom-left origin coordinates.
		float animatedFrameOriginY = contentRect.y + optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].visibilityPercent * frameHeight - frameHeight; 
		
		Vector2 newFrameOrigin = sweatStabilityGraph.FrameOrigin;
		newFrameOrigin.y = animatedFrameOriginY + graphSpacing;
		sweatStabilityGraph.FrameOrigin = newFrameOrigin;
		
		tableRect.height = sweatStabilityGraph.GraphRect.height;
		tableRect.y        = sweatStabilityGraph.GraphRect.y;		
		tableRect = Calc.RectToGUI(tableRect);

		// Bar graph under the sweat stability line graph (shows current sweat stability).
		rect = sweatStabilityGraph.GraphRect; // We want to stay at the level of the graph, no matter if the graph is visible or not.
		rect.x = bounds.x;
		rect.width  = sweatStabilityGraph.Frame.x - graphSpacing - rect.x;
		
		sweatStabilityBarGraph.Layout(rect);

		LayoutOptionalPartVisibilityToggle(OptionalPagePart.BottomGraphs);

		
		// Top right graph (absolute SCL).
		bottomGraphsWidth	+= graphSpacing;
		
		rect			= bounds;

		
		float animateXEnd 				  = bounds.width - bottomGraphsWidth * absSCLGraphPercentWidth;
		float animatedAbsSCLGraphSpacer	  = contentRect.x + optionalPagePartsStates[(int)OptionalPagePart.SCLPercentToTargetBarGraph].visibilityPercent * animateXEnd - animateXEnd;
		
		
		bottomGraphHeight = bounds.height - 2.0f * graphSpacing; 
		rect.x     = animatedAbsSCLGraphSpacer + animateXEnd + graphSpacing;
		rect.y	   = bounds.y + bounds.height;
		rect.width = bounds.x + bounds.width - rect.x;
		// Make sure the height value is always above the button on the fra.e
		float animatedAbsSCLHeightEnd = Screen.height - optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].toggleVisibilityButton.Position.y + graphSpacing;
		rect.height = rect.y - animatedAbsSCLHeightEnd;
		rect.y = animatedAbsSCLHeightEnd;
		
		absSCLGraph.Layout(rect);
		absSCLGraph.ToggleAutorangeButtonPercentHeight = toggleVisibilityButtonPercentHeight * bounds.height / absSCLGraph.Frame.height;
		LayoutOptionalPartVisibilityToggle(OptionalPagePart.BottomGraphs);
		

		rect = absSCLGraph.GraphRect;
		tableRect.width		= (rect.x + rect.width) - tableRect.x;
		

		// Top right-right graph (percent to target).
		rect.width  = animateXEnd - graphSpacing;
		rect.x	    = animatedAbsSCLGraphSpacer + graphSpacing;
		
		SCLPercentToTargetBarGraph.Layout(rect);
		LayoutOptionalPartVisibilityToggle(OptionalPagePart.SCLPercentToTargetBarGraph);
		
		if (optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].visibilityState != OptionalPagePartVisibilityState.Hidden)
		{
			LayoutTableOfCells();
		}
	}

	protected override void PassOnGUIPage()
	{
		
		for (int i = 0; i < (int)OptionalPagePart.Count; ++i)
		{
			OptionalPagePart part = (OptionalPagePart)i;

			optionalPagePartsStates[i].toggleVisibilityButton.OnGUI();
			ToggleButton.ToggleStateType toggleState =  optionalPagePartsStates[i].toggleVisibilityButton.ToggleState;

			if (toggleState == ToggleButton.ToggleStateType.FromOnToOff)
			{
				RestoreOptionalPart(part);	
			}
			else if (toggleState == ToggleButton.ToggleStateType.FromOffToOn)
			{
				HideOptionalPart(part);	
			}
		}
		
		
		// Bottom table of text labels and values.
		if (optionalPagePartsStates[(int)OptionalPagePart.BottomGraphs].visibilityState != OptionalPagePartVisibilityState.Hidden)
		{
			DrawTableOfCells();	
		}
		
		
		// Render popup menus at the end to avoid a white background frame.
		audioOptionsDlg.Render();
	}

	public override void PassUpdate()
	{
		// Check if the popup menus are ready to be closed.
		audioOptionsDlg.Update();
		AudioOptionsDialog.GUIResult guiResult = audioOptionsDlg.LastGUIResult;		
			
		// Disable target SCL selection if the dialog is still visible.
		absSCLGraph.AllowYAxisSelectionAdjusting = (guiResult == AudioOptionsDialog.GUIResult.None);
		
		
		// Update all line graphs, including the duplicate data (high/target/low values), if SVManager has the values.
		bool connected = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
		updateTimer += Time.deltaTime;
				
		// Always grab the high/low, even when not running, to update the high, target boundaries. Then stop processing.
		if (connected)
		{
			SVClient.RequestResult<SVClient.HighLow> highLowData = SVClient.instance.GetSCLHighLow();
		
			if (isRunning && highLowData.IsComplete)
			{
				SVClient.HighLow highLow = (SVClient.HighLow)highLowData;
				Debug.Log("SCLHighLow has changed: " + highLow.ToString());
				cells[(int)Cell.StartingSCL].NumericValue = highLow.high;
				
				// Change layout. Note: higher values are closer to the top of the graph, which is the
				// lowest value (which in realy is the origin of the line graph's frame).
				absSCLGraph.YAxisSelectionFirstBorder = highLow.high;
				cells[(int)Cell.TargetSCL].NumericValue = highLow.low;				
				absSCLGraph.YAxisSelectionSecondBorder = highLow.low;
				
				if (!absSCLGraph.YAxisSelectionVisible)
				{
					absSCLGraph.YAxisSelectionVisible = true;
				}
				
				if (!absSCLGraph.BaseLineVisible)
				{
					absSCLGraph.BaseLine = absSCLGraph.YAxisSelectionFirstBorder;
					cells[(int)Cell.BaselineSCL].Value = absSCLGraph.BaseLine.ToString("F3");
					absSCLGraph.BaseLineVisible = true;
				}
			}
		}
		
		if (updateTimer >= updateInterval)
		{			
			if (connected && isRunning && !isPaused)
			{		
				Dictionary<string, Measurement> allMeasurements = SVClient.instance.GetMeasurements();
	
	
				// Set the height of the sweat stability bar graph, if available.
				if (allMeasurements.ContainsKey(sweatStabilityGraphMeasurement))
				{
					Measurement sweatStabilityData = allMeasurements[sweatStabilityGraphMeasurement];
					float val = sweatStabilityData.GetRangedValue();
					
					sweatStabilityBarGraph.SetBarValue(sweatStabilityBar, val);
				}


				// Set SCL current value text label, even if percent-to-target wasn't read.
				if (allMeasurements.ContainsKey(measurementOfInterest))
				{
					Measurement sweatSeverityWDSCLData = allMeasurements[measurementOfInterest];
					float val = sweatSeverityWDSCLData.val;
					cells[(int)Cell.CurrentSCL].Value = val.ToString("F3");
					
				}


				// Set percent-to-target only if it is available.
				if (allMeasurements.ContainsKey("WDSCLR"))
				{
					Measurement percentToTargetData									 = allMeasurements["WDSCLR"];
					cells[(int)Cell.PercentTarget].Value							 = ((int)(percentToTargetData.val * 100.0f)).ToString();

					SCLPercentToTargetBarGraph.SetBarValue(SCLPercentToTargetBar, percentToTargetData.val);
				}
			}
		
			updateTimer = 0.0f;
		}
		
		
		// Update animation state.
		for (int i = 0; i < (int)OptionalPagePart.Count; ++i)
		{
			OptionalPagePart part = (OptionalPagePart)i;
			UpdateOptionalPartState(part);
		}
	}

	public override bool Start()
	{
		bool retVal = base.Start();

		// Start calculations.
		if (retVal)
		{
			absSCLGraph.Run();
			sweatStabilityGraph.Run();
			
			ActivateTableOfCells(true);
			
			// Have to set this now. If we do it in the ctor it fails before connection.
			bool connected = (SVClient.instance != null) && (SVClient.instance.IsConnected());
			
			if (connected)
			{
				SVClient.instance.SVSetAutoCalibrate(false);
				SVClient.instance.SVSCLRecalibrate();
			}
		}
		
		return retVal;
	}

	public override bool Stop()
	{
		bool retVal = base.Stop();
		
		if (retVal)
		{
			absSCLGraph.ResetAll();
			sweatStabilityGraph.ResetAll();
			SCLPercentToTargetBarGraph.ResetAll();
			sweatStabilityBarGraph.ResetAll();
			
			ActivateTableOfCells(false);
			
			absSCLGraph.YAxisSelectionVisible	= false;	
			absSCLGraph.BaseLineVisible			= false;	
		}
		
		return retVal;
	}
	
	public override void Reset()
	{
		if (Stop())
		{
			Start();
		}
	}

	public override bool Pause()
	{
		bool retVal = base.Pause();
		
		if (retVal)
		{
			absSCLGraph.Pause();
			sweatStabilityGraph.Pause();
		}
		
		return retVal;
	}

	public override bool Resume()
	{
		bool retVal = base.Resume();
		
		if (retVal)
		{
			absSCLGraph.Resume();
			sweatStabilityGraph.Resume();
		}
		
		return retVal;
	}

	public override void AddComment(string commentText)
	{
		// -1 gets the x position from the data display
		absSCLGraph.AddComment(commentText, -1.0f);
	}
	
	public override void PassOnPostRenderPage()
	{
	}
					
	public override void Destroy()
	{
		base.Destroy();
		
		Object.Destroy(absSCLGraph.gameObject);
		Object.Destroy(sweatStabilityGraph);
		Object.Destroy(SCLPercentToTargetBarGraph);
		Object.Destroy(sweatStabilityBarGraph);
		
		audioOptionsDlg.CleanUp(); // Have to tie the loose ends with the dynamic lifespan of the popup menus.
	}
	
	
	// Table of cells below SCL/sweat stability line graphs.
	protected void LayoutTableOfCells()
	{
		Rect rect   = new  Rect(tableRect.x, tableRect.y, ((tableRect.width - 2.0f) / 3.0f), ((tableRect.height - 2.0f) / 3.0f));
		
		int minLabelFont = int.MaxValue, minValueFont = int.MaxValue, minButtonFont = int.MaxValue;
		
		rect.y -= rect.height; // move the 'bottom' so the '+1' works on the first iteration
		for (int i = 0; i < cells.Length; ++i)
		{
			if (i % 3 == 0)
			{
				rect.y += rect.height + 1.0f; // offsetting by one leaves a 1px wide line at the bottom of the screen
				rect.x = tableRect.x; // move the 'right' back to the begining of the row
			}
			cells[i].LabelFontSize = originalCellLabelFontSize;
			cells[i].ValueFontSize = originalCellValueFontSize;
			cells[i].ButtonFontSize = originalCellButtonFontSize;				
			cells[i].Rect = rect;
			
			if (cells[i].LabelFontSize < minLabelFont)
			{
				minLabelFont = cells[i].LabelFontSize;				
			}
			
			if (cells[i].ValueFontSize < minValueFont)
			{
				minValueFont = cells[i].ValueFontSize;				
			}
			
			if (cells[i].ButtonFontSize < minButtonFont)
			{
				minButtonFont = cells[i].ButtonFontSize;				
			}
			
			rect.x += rect.width + 1.0f; // offsetting by one leaves a 1px wide line between the columns
		}
		
		// Set all font sizes to the minimum so swapping labels doesn't cause resize.
		for (int i = 0; i < cells.Length; ++i)
		{		
			cells[i].LabelFontSize = minLabelFont;
			cells[i].ValueFontSize = minValueFont;				
			cells[i].ButtonFontSize = minButtonFont;				
		}
	}
	
	protected void DrawTableOfCells()
	{
		for (int i = 0; i < cells.Length; ++i)
		{
			DisplayCell.ActionResult result = cells[i].OnGUI();
			if (DisplayCell.IsActionFlagSet(result, DisplayCell.ActionResult.ButtonPressed))
			{
				OnCellButtonClicked((Cell)i);
			}
			
			if (DisplayCell.IsActionFlagSet(result, DisplayCell.ActionResult.ValueChanged))
			{
				OnCellValueChanged((Cell)i);
			}
		}
	}
	
	protected void OnCellValueChanged(Cell cell)
	{
		switch (cell)
		{
		// High and low values are set in SVManager. High and low in SVManager also set associated SCL values to some degree,
		// which seems to be buggy, since lags are reported by SVManager.
		
		case Cell.StartingSCL:

				float high = cells[(int)Cell.StartingSCL].NumericValue;
				absSCLGraph.YAxisSelectionFirstBorder = high;

				bool connected = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
				if (connected)
				{
					SVClient.instance.SVSCLSetHigh(high);
				}				
				break;
		
		case Cell.TargetSCL:				
				float low = cells[(int)Cell.TargetSCL].NumericValue;
				absSCLGraph.YAxisSelectionSecondBorder = low;

				bool connected1 = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
				if (connected1)
				{
					SVClient.instance.SVSCLSetLow(low);
				}				
				break;
		
		}			
	}
	
	protected void OnCellButtonClicked(Cell cell)
	{
		switch (cell)
		{
		case Cell.StartingSCL:
			
			bool connected = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
			if (connected)
			{
				SVClient.instance.SVSCLRecalibrateHigh();
			}
			
			break;
		
		case Cell.TargetSCL:
			
			bool connected1 = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
			if (connected1)
			{
				SVClient.instance.SVSCLRecalibrateLow();
			}
			
			break;
		
		case Cell.BaselineSCL:			
				float val = GetMeasurementValue(measurementOfInterest);                
				cells[(int)Cell.BaselineSCL].Value = val.ToString("F3");
				absSCLGraph.BaseLine = val;				
				break;
		
		
		case Cell.AudioOptions:
			
			audioOptionsDlg.Visible = true;				
			break;			
		}
	}
	
	// From UILibeSCL.cs.
	protected void ActivateTableOfCells(bool activate)
	{
		for (int i = 0; i < cells.Length; ++i)
		{
			// Don't touch audio options button.
			if (i == (int)Cell.AudioOptions) continue;
			
			cells[i].Active = activate;
			
			if (cells[i].IsFlagSet(DisplayCell.Flags.EditableNumericOnly))
			{
				cells[i].NumericValue = 0;
			}
			else if (i == (int)Cell.PercentTarget)
			{
				cells[i].Value = "0"; 
			}
			else
			{
				cells[i].Value = "0.000";					
			}
		}
	}

	protected void OnAdvancedGraphEvent(AdvancedLineGraph sender, AdvancedLineGraph.GraphEventType type)
	{
		switch (type)
		{
		case AdvancedLineGraph.GraphEventType.YAxisSelectionFirstBorderMove:
			
			cells[(int)Cell.StartingSCL].NumericValue = sender.YAxisSelectionFirstBorder;
			
			bool connected = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
			if (connected)
			{
				SVClient.instance.SVSCLSetHigh(sender.YAxisSelectionFirstBorder);
			}
			
			break;		

		case AdvancedLineGraph.GraphEventType.YAxisSelectionSecondBorderMove:
			
			cells[(int)Cell.TargetSCL].NumericValue = sender.YAxisSelectionSecondBorder;
			
			bool connected1 = (SVClient.instance != null) && (SVClient.instance.IsConnected());
				
			if (connected1)
			{
				SVClient.instance.SVSCLSetLow(sender.YAxisSelectionSecondBorder);
			}
			
			break;
		}
	}

	protected void OnGraphLineEvent(LineGraphTraining sender, LineGraphTraining.GraphLineEventArgs args)
	{
		if (args.MeasurementID == absSCLGraphMeasurement)
		{
			switch (args.TypeOfEvent)
			{                                                                     
			case LineGraphTraining.GraphLineEventArgs.EventType.MinValueChange:				
				cells[(int)Cell.MinSCL].Value = args.MinValue.ToString("F3");		
				break;
				
			case LineGraphTraining.GraphLineEventArgs.EventType.MaxValueChange:
				cells[(int)Cell.MaxSCL].Value = args.MaxValue.ToString("F3");		
				break;
			
			case LineGraphTraining.GraphLineEventArgs.EventType.AverageValueChange:
				cells[(int)Cell.AverageSCL].Value = args.AverageValue.ToString("F3");		
				break;
			}
		}
	}
	
	// From UILibeSCL.cs
	private float GetMeasurementValue(string measurementID)
	{
		// Otherwise return 0.0f as that's the standby value.
		float val = 0.0f;
		if ((SVClient.instance != null) && (SVClient.instance.IsConnected()))
		{
			Dictionary<string, Measurement> allMeasurements = SVClient.instance.GetMeasurements();
			
			Measurement measurement;
			if (allMeasurements.TryGetValue(measurementID, out measurement))
			{
				val = measurement.val;
			}
		}
		
		return val;
	}
	
	public override float RightPadding
	{
		get
		{				
			return contentRect.x + contentRect.width - (absSCLGraph.GraphRect.x  + absSCLGraph.GraphRect.width);
		}
	}

	public override bool Enabled
	{
		set
		{
			if (base.Enabled != value)
			{
				// Backup dialog visibility states when loosing control.
				bool saveDialogState = audioOptionsDlg.Visible;
				audioOptionsDlg.Visible = audioOptionsDlgVisible;
				audioOptionsDlgVisible = saveDialogState;
				
				absSCLGraph.GUIEnabled = value;
				sweatStabilityGraph.GUIEnabled = value;
				SCLPercentToTargetBarGraph.GUIEnabled = value;
				sweatStabilityBarGraph.GUIEnabled = value;
			}
			
			base.Enabled = value;
		}	
	}

	protected void HideOptionalPart(OptionalPagePart part)
	{
		int p = (int)part;
		
		// Toggle button.

		switch (part)
		{
		case OptionalPagePart.SCLPercentToTargetBarGraph:
				optionalPagePartsStates[p].toggleVisibilityButton.Title 	= "Show";
				break;
			
		case OptionalPagePart.BottomGraphs:
				optionalPagePartsStates[p].toggleVisibilityButton.Title 	= "Show";
				Vector2 newPosition = optionalPagePartsStates[p].toggleVisibilityButton.Position;		
				newPosition.x		= absSCLGraph.GraphRect.x + absSCLGraph.GraphRect.width - optionalPagePartsStates[p].toggleVisibilityButton.Bounds.width;
				optionalPagePartsStates[p].toggleVisibilityButton.Position  = newPosition;
				break;
		}
		
		
		// Panel hiding animation.
		optionalPagePartsStates[p].visibilityState = OptionalPagePartVisibilityState.Disappearing;
		
		if (animated)
		{
			optionalPagePartsStates[p].slidingSpeedPercent = optionalPagePartSlidingAccelerationPercent;
		}
		else
		{
			optionalPagePartsStates[p].visibilityPercent = 0.0f;
			UpdateOptionalPartState(part);
		}
	}
	
	protected void RestoreOptionalPart(OptionalPagePart part)
	{
		int p = (int)part;
		
		switch (part)
		{
		case OptionalPagePart.SCLPercentToTargetBarGraph:					
				optionalPagePartsStates[p].toggleVisibilityButton.Title = "Hide";
				SCLPercentToTargetBarGraph.Visible						= true;
				break;
			
		case OptionalPagePart.BottomGraphs:
				optionalPagePartsStates[p].toggleVisibilityButton.Title = "Hide";
				sweatStabilityBarGraph.Visible							= true;
				sweatStabilityGraph.Visible								= true;
			
				Vector2 newPosition = optionalPagePartsStates[p].toggleVisibilityButton.Position;		
				newPosition.x		= absSCLGraph.GraphRect.x + absSCLGraph.GraphRect.width - optionalPagePartsStates[p].toggleVisibilityButton.Bounds.width;
				optionalPagePartsStates[p].toggleVisibilityButton.Position  = newPosition;
			
				LayoutTableOfCells();
				break;
		}
		
		
		// Panel restoring animation.
		if (animated)
		{
			if (optionalPagePartsStates[p].visibilityState != OptionalPagePartVisibilityState.Disappearing)
			{
				// Don't let the speed interrupt when no longer disappearing.
				optionalPagePartsStates[p].slidingSpeedPercent = 
					optionalPagePartSlidingAccelerationPercent * Mathf.Sqrt(2.0f / optionalPagePartSlidingAccelerationPercent);
			}
			
			optionalPagePartsStates[p].visibilityState = OptionalPagePartVisibilityState.Appearing;		
		}
		else
		{
			optionalPagePartsStates[p].visibilityPercent        = 1.0f;
			optionalPagePartsStates[p].visibilityState = OptionalPagePartVisibilityState.Appearing;		
			
			UpdateOptionalPartState(part);
		}
	}
	
	protected void LayoutOptionalPartVisibilityToggle(OptionalPagePart part)
	{
		int p = (int)part;
		Rect rect = new Rect();
		
		switch (part)
		{
		case OptionalPagePart.SCLPercentToTargetBarGraph:
			rect			= Calc.RectToGUI(absSCLGraph.ToggleAutoRangeButtonFrame);

			// Put the button between the two top graphs (absolute SCL and % to target).
			rect.x		   	= Mathf.Lerp(absSCLGraph.GraphRect.x, SCLPercentToTargetBarGraph.Frame.x, optionalPagePartsStates[p].visibilityPercent);
			rect.width	  	= bounds.width;

			optionalPagePartsStates[p].toggleVisibilityButton.Frame	= rect;
			break;
		
		case OptionalPagePart.BottomGraphs:
			
			rect.width	  	= bounds.width;
			rect.height		= toggleVisibilityButtonPercentHeight * bounds.height;
			
			optionalPagePartsStates[p].toggleVisibilityButton.Frame	= rect;
			
			// Compensate for the difference between the frame and the graph's height.
			// The toggle button is close to, if not touching, the right edge of the frame.			
			optionalPagePartsStates[p].toggleVisibilityButton.Position  = new Vector2(
				absSCLGraph.GraphRect.x + absSCLGraph.GraphRect.width - optionalPagePartsStates[p].toggleVisibilityButton.Bounds.width,
				Screen.height - (sweatStabilityGraph.GraphRect.y + sweatStabilityGraph.GraphRect.height + graphSpacing) - optionalPagePartsStates[p].toggleVisibilityButton.Bounds.height );
			break;
		}
	}

	
	private void UpdateOptionalPartLayout(OptionalPagePart part)
	{
		int partIdx = (int)part;
		
		switch (part)
		{
		case OptionalPagePart.SCLPercentToTargetBarGraph:
			
			float x 					= SCLPercentToTargetBarGraph.Frame.x - graphSpacing;
			float width 				= SCLPercentToTargetBarGraph.Frame.width + graphSpacing;
			
			float newX					= contentRect.x + optionalPagePartsStates[partIdx].visibilityPercent * width - width; 
			float workingDelta 			= newX - x;	 // Save delta for rectangle comparisons.
			
			if (Mathf.Abs(workingDelta) >= 1.0f)
			{
				Vector2 newPosition		= SCLPercentToTargetBarGraph.FrameOrigin;
				newPosition.x			= newX + graphSpacing;
				SCLPercentToTargetBarGraph.FrameOrigin = newPosition;
			
			
				Rect rect           = absSCLGraph.Frame;
				float widthDelta    = x - newX;
				rect.width			+= widthDelta;
				rect.x				-= widthDelta;
				
				absSCLGraph.Layout(rect);

			
				// Center it again.
				newPosition			= optionalPagePartsStates[partIdx].toggleVisibilityButton.Position;
				newPosition.x		= Mathf.Lerp(absSCLGraph.GraphRect.x, SCLPercentToTargetBarGraph.Frame.x, optionalPagePartsStates[partIdx].visibilityPercent);
				optionalPagePartsStates[partIdx].toggleVisibilityButton.Position = newPosition;
			}

			break;
		
		case OptionalPagePart.BottomGraphs:

			float frameHeight	= sweatStabilityGraph.Frame.y - graphSpacing;
			float graphHeight	= sweatStabilityGraph.GraphRect.y + sweatStabilityGraph.GraphRect.height -
		                      sweatStabilityGraph.Frame.y + graphSpacing;					
			
			float animatedFrameOriginY = contentRect.y + optionalPagePartsStates[partIdx].visibilityPercent * graphHeight - graphHeight;
			workingDelta = graphHeight - frameHeight; // Save delta for rectangle comparisons.
			
			if (Mathf.Abs(workingDelta) >= 1.0f)
			{
				// Sweat stability graph.
				Vector2 newFrameOrigin = sweatStabilityGraph.FrameOrigin;
				newFrameOrigin.y = animatedFrameOriginY + graphSpacing;
				sweatStabilityGraph.FrameOrigin = newFrameOrigin;
				
				// Table of cells under the graphs.
				tableRect.y        = sweatStabilityGraph.GraphRect.y;		
				tableRect = Calc.RectToGUI(tableRect);

				// Sweat stability bar graph under the graph.
				newFrameOrigin = sweatStabilityBarGraph.FrameOrigin;
				newFrameOrigin.y = sweatStabilityGraph.GraphRect.y; // We want to stay at the level of the line graph, no matter if the graph is visible or not.
				sweatStabilityBarGraph.FrameOrigin = newFrameOrigin;
				
				// *** Positioning of top graphs. ***
				// Top relative SCL graph.
				// We want the graphs to move synchroneously.
				float frameOriginDelta		= frameHeight - animatedFrameOriginY; // Use the original, not the new/animated position.
				Rect topGraphRect			= absSCLGraph.Frame;
					
				topGraphRect.height		   += frameOriginDelta;
				topGraphRect.y			   -= frameOriginDelta;
				absSCLGraph.Layout(topGraphRect);

				// Top-left graph (%-to-target).
				topGraphRect					= SCLPercentToTargetBarGraph.Frame;
				topGraphRect.height		   		+= frameOriginDelta;
				topGraphRect.y			   		-= frameOriginDelta;
				SCLPercentToTargetBarGraph.Layout(topGraphRect);
				
				// Offset the table of cells with the moved frame.
				for (int i = 0; i < cells.Length; ++i)
				{
					Vector2 offsetOrigin	= cells[i].Position;
					offsetOrigin.y		+= frameOriginDelta;
					cells[i].Position			= offsetOrigin;
				}

				
				// The absSCLGraph's frame height changed, so update its toggle autorange button percentage value.
				absSCLGraph.ToggleAutorangeButtonPercentHeight = toggleVisibilityButtonPercentHeight * bounds.height / absSCLGraph.Frame.height;
				
				// Have to change the y value of the toggle buttons.
				newFrameOrigin				= optionalPagePartsStates[partIdx].toggleVisibilityButton.Position;
				newFrameOrigin.y			= Screen.height - (sweatStabilityGraph.GraphRect.y + sweatStabilityGraph.GraphRect.height + graphSpacing) -
											optionalPagePartsStates[partIdx].toggleVisibilityButton.Bounds.height;
				optionalPagePartsStates[partIdx].toggleVisibilityButton.Position = newFrameOrigin;
			}
			break;
		}
	}
	
	
	private void UpdateOptionalPartState(OptionalPagePart part)
	{
		int partIdx = (int)part;
		
		// Panel showing/hiding animation.
		if (optionalPagePartsStates[partIdx].visibilityState == OptionalPagePartVisibilityState.Appearing)
		{
			optionalPagePartsStates[partIdx].visibilityPercent += optionalPagePartsStates[partIdx].slidingSpeedPercent * Time.deltaTime;
			optionalPagePartsStates[partIdx].slidingSpeedPercent	-= optionalPagePartSlidingAccelerationPercent * Time.deltaTime;
			
			// Check for animation termination.
			if ((optionalPagePartsStates[partIdx].slidingSpeedPercent <= 0.0f) || (optionalPagePartsStates[partIdx].visibilityPercent  >= 1.0f ))
			{
				optionalPagePartsStates[partIdx].slidingSpeedPercent = 0.0f;
				optionalPagePartsStates[partIdx].visibilityState		= OptionalPagePartVisibilityState.Normal;
				optionalPagePartsStates[partIdx].visibilityPercent		= 1.0f;
				
				LayoutPage();
			}	
			else
			{
				UpdateOptionalPartLayout(part);
			}
		}
		
		if (optionalPagePartsStates[partIdx].visibilityState  == OptionalPagePartVisibilityState.Disappearing)
		{
			optionalPagePartsStates[partIdx].visibilityPercent -= optionalPagePartsStates[partIdx].slidingSpeedPercent * Time.deltaTime;
			optionalPagePartsStates[partIdx].slidingSpeedPercent += optionalPagePartSlidingAccelerationPercent * Time.deltaTime;
			
			if (optionalPagePartsStates[partIdx].visibilityPercent <= 0.0f)
			{
				optionalPagePartsStates[partIdx].slidingSpeedPercent		= 0.0f;
				optionalPagePartsStates[partIdx].visibilityState			= OptionalPagePartVisibilityState.Hidden;
				optionalPagePartsStates[partIdx].visibilityPercent			= 0.0f;
				
				// Disable stuff.
				switch (part)
				{
					case OptionalPagePart.SCLPercentToTargetBarGraph:
						SCLPercentToTargetBarGraph.Visible						= false;
						break;
						
					case OptionalPagePart.BottomGraphs:
						sweatStabilityBarGraph.Visible							= false;
						sweatStabilityGraph.Visible								= false;
						break;
				}
				
				
				LayoutPage();
			}
			else
			{
				UpdateOptionalPartLayout(part);
			}
		}
	}

	public override float CameraDepth
	{
		get
		{
			return base.CameraDepth;
		}
		
		set
		{
			base.CameraDepth = value;
			
			Camera camera = (Camera)absSCLGraph.gameObject.GetComponent("Camera");
			if (camera != null)
			{
				camera.depth = cameraDepth;
			}

			camera = (Camera)sweatStabilityGraph.gameObject.GetComponent("Camera");
			if (camera != null)
			{
				camera.depth = cameraDepth;
			}

			camera = (Camera)SCLPercentToTargetBarGraph.gameObject.GetComponent("Camera");
			if (camera != null)
			{
				camera.depth = cameraDepth;
			}
			
			camera = (Camera)sweatStabilityBarGraph.gameObject.GetComponent("Camera");
			if (camera != null)
			{
				camera.depth = cameraDepth;
			}
		}
	}
	
	public override int GUIDepth
	{
		get
		{
			return base.GUIDepth;
		}
		
		set
		{
			base.GUIDepth = value;
			absSCLGraph.GUIDepth					= guiDepth;
			sweatStabilityGraph.GUIDepth					= guiDepth;
			
			SCLPercentToTargetBarGraph.GUIDepth		= guiDepth;
			sweatStabilityBarGraph.GUIDepth			= guiDepth;
		}
	}
}
