/*
 * Runs a heart-rate-variability training page with four graphs: a heart-rate graph, an
 * accumulated-score line graph, a spectral graph and a three-bar zone graph. The constructor
 * builds them under "/GUI Layout/Line Graphs" and registers a locally computed accumulated-score
 * measurement with SVClient. While the client is connected, each PassUpdate reads the ranged
 * "WDHRVLFP" value and integrates it into the score, which it writes back into that measurement.
 * It also adds up time per zone and time above 0.5, which feed the bar graph and two number
 * panels. LayoutPage stores the panel rects that PassOnGUIPage draws, and Stop zeroes every
 * counter.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Training Graph page FFT.
/// </summary>
public class GraphTrainingPageFFT : GraphTrainingPageBase {

	#region Measurements...

	/// <summary>
	/// Measurement ID shared by the score graph's line, the simulated measurement registered with
	/// SVClient and the lookup in PassUpdate; the three uses must keep the same value.
	/// </summary>
	private const string accumulatedScoreGraphMeasurement = "WDACSC";

	#endregion

	#region Components...

	// HR graph.
	protected HeartRateGraph absHRGraph = null;

	// Line graph.
	protected LineGraphTraining accumulatedScoreGraph = null;
	
	// FFT graph.
	protected HRSpectralGraph FFTGraph = null;
	
	// Bar graph.
	protected BarGraphTraining smoothnessRatioBarGraph = null; 
	
	/// <summary>
	/// Handles returned by AddBar; SetBarValue takes them to choose which bar to update.
	/// </summary>
	protected object lowSmoothnessRatioBar = null;
	protected object mediumSmoothnessRatioBar = null;
	protected object highSmoothnessRatioBar = null;
	
	#endregion
	
	#region Others...
	
	// Measured scores.
	protected float accumulatedScore = 0.0f;
	/// <summary>
	/// Seconds of running, unpaused time while "WDHRVLFP" is present; it is the denominator for the
	/// three zone fractions.
	/// </summary>
	protected float totalTime = 0.0f;

	/// <summary>
	/// Time with smoothness strictly above 0.5, the current unbroken stretch of it, and the longest
	/// stretch. For example, 10 s above, 2 s at or below, then 5 s above gives total 15, current 5
	/// and longest 10.
	/// </summary>
	protected float totalTimeAbove50Percent = 0.0f;
	protected float currentTimePeriodAbove50Percent = 0.0f;
	protected float longestTimePeriodAbove50Percent = 0.0f;

	/// <summary>
	/// Seconds per zone: low is below 0.5, middle is from 0.5 up to 0.75, and high is 0.75 and up.
	/// </summary>
	protected float lowSmoothnessTime = 0.0f;
	protected float middleSmoothnessTime = 0.0f;
	protected float highSmoothnessTime = 0.0f;
	
	protected float updateTimer = 0.0f;
	
	/// <summary>
	/// Whole-second strings for the longest and the total time above 0.5, refreshed by
	/// GetTimeZoneNumbers.
	/// </summary>
	protected string timeZoneFirstNumber = null; 
	protected string timeZoneSecondNumber = null; 
	
	private readonly string timeZoneNumber1Descr = string.Empty;
	private readonly string timeZoneNumber2Descr = string.Empty;
	private readonly string LFHFRatioDescr = "LF / Other";

	protected Texture numbersBackground = null;
	
	/// <summary>
	/// Each of the three number panels has a background rect, a caption rect and a value rect;
	/// LayoutPage fills them and PassOnGUIPage only reads them.
	/// </summary>
	protected Rect timeZoneNumber1Rect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect timeZoneNumber2Rect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect timeZoneNumber1BgTextureRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect timeZoneNumber2BgTextureRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect timeZoneNumber1DescrRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect timeZoneNumber2DescrRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	
	protected Rect LFHFRatioRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect LFHFRatioDescrRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	protected Rect LFHFRatioBgTextureRect = new Rect(0.0f,0.0f,0.0f,0.0f);
	
	/// <summary>
	/// Ratio text stays "0.00" until a running update finds one of the ratio measurements, and Stop
	/// puts it back.
	/// </summary>
	protected string LFHFRatio = "0.00";
	
	protected GUIStyle numbersTextStyle = new GUIStyle();	
	protected GUIStyle numbersDescrTextStyle = new GUIStyle();	
	/// <summary>
	/// Width of the widest caption; it sets the width of all three number panels.
	/// </summary>
	protected float maxDescrWidth = 0.0f;
	
	/// <summary>
	/// Read once at construction; it picks the ratio caption and which measurement PassUpdate
	/// formats.
	/// </summary>
	protected bool usingCoherence = false;
	
	#endregion
	
	/// <summary>
	/// Order matters: the captions must be final before maxDescrWidth measures them, and
	/// GetTimeZoneNumbers runs so the labels show "0" rather than null before the first update.
	/// </summary>
	public GraphTrainingPageFFT() : base("HRV") {

		usingCoherence = ActiveUser.instance.IsUsingCoherence();
		if (usingCoherence) {
			LFHFRatioDescr = "Raw Coherence Value";
		}

		timeZoneNumber1Descr = "Longest Time " + ProjectSettings.Instance.FeedbackCharactersticAsAdjective + ", sec";
		timeZoneNumber2Descr = "Total Time " + ProjectSettings.Instance.FeedbackCharactersticAsAdjective + ", sec";

		// Create subobject 1.
		GameObject obj = new GameObject("Main HR Line Graph");
		// Each graph gets its own GameObject, parented under the root found by absolute path, and
		// its own camera, before the component is added.
		GameObject graphsRoot = GameObject.Find("/GUI Layout/Line Graphs");
		obj.transform.parent = graphsRoot.transform;
		
		CreateCameraForTheGraph(obj);
		obj.AddComponent("HeartRateGraph");
		absHRGraph = (HeartRateGraph)obj.GetComponent("HeartRateGraph");
		absHRGraph.AxisMin = new Vector2(0.0f, 50.0f);
		absHRGraph.AxisMax = new Vector2(120.0f, 90.0f);
		absHRGraph.LabelText = "Heart Rate";
		absHRGraph.DrawBorder = true;
		absHRGraph.AxisLabelInterval = new Vector2(15.0f, 10.0f);
		absHRGraph.AxisLabelPrecision = new Vector2(2.0f, 0.0f);
		absHRGraph.ShowYAxisLabelsOnTheRight = true;
		absHRGraph.AutoAdjustsYAxisRange = true;
		absHRGraph.CommentsMinimalInterval = 1.0f;
		absHRGraph.CommentsMinimalIntervalIsAbsolute = false;
		absHRGraph.CommentLineColor = new Color(231.0f/255.0f, 206.0f/255.0f, 73.0f/255.0f, 1.0f);
		absHRGraph.NewPageResetsYAxisRange = true;
		
		// Create subobject 2.
		obj = new GameObject("Accumulated Score Line Graph");
		graphsRoot = GameObject.Find("/GUI Layout/Line Graphs");
		obj.transform.parent = graphsRoot.transform;
		CreateCameraForTheGraph(obj);
		obj.AddComponent("LineGraphTraining");
		accumulatedScoreGraph = (LineGraphTraining)obj.GetComponent("LineGraphTraining");
		
		// The line is created with the same ID that AddSimulatedMeasurement registers and that
		// PassUpdate writes the score into.
		GraphLineBase accumulatedScoreGraphMapping = LineGraphTraining.CreateLine(accumulatedScoreGraphMeasurement);
		accumulatedScoreGraphMapping.PreRangedY = false;
		accumulatedScoreGraphMapping.LineWidth = 4;						
		accumulatedScoreGraphMapping.LineRenderMode = GraphLineBase.RenderMode.GL;
		accumulatedScoreGraphMapping.DisabledLineTintColor = accumulatedScoreGraph.DisabledGUITintColor;
		accumulatedScoreGraph.AddLine(accumulatedScoreGraphMapping);
		accumulatedScoreGraph.AxisMin = new Vector2(0.0f, -5.0f);
		accumulatedScoreGraph.AxisMax = new Vector2(180.0f, 100.0f);
		accumulatedScoreGraph.LabelText = "Accumulated " + ProjectSettings.Instance.SmoothnessWordCapital;
		accumulatedScoreGraph.DrawBorder = true;
		accumulatedScoreGraph.AxisLabelInterval = new Vector2(15.0f, 25.0f);
		accumulatedScoreGraph.AxisLabelPrecision = new Vector2(2.0f, 0.0f);
		accumulatedScoreGraph.AutoAdjustsYAxisRange = true;
		accumulatedScoreGraph.ShowAxisLabelsX = true;
		accumulatedScoreGraph.ShowAxisLabelsY = false;
		accumulatedScoreGraph.AutoAddsPauseMarkers = false;
		accumulatedScoreGraph.AutoAdjustsYAxisLabelInterval = true;

		// Create subobject 3.
		obj = new GameObject("FFT Spectral Graph");
		graphsRoot = GameObject.Find("/GUI Layout/Line Graphs");
		obj.transform.parent = graphsRoot.transform;
		CreateCameraForTheGraph(obj);
		obj.AddComponent("HRSpectralGraph");
		FFTGraph = (HRSpectralGraph)obj.GetComponent("HRSpectralGraph");
		FFTGraph.FixedBarCount = 30;
		FFTGraph.HasToggleAutoRangeButton = true; 		

		// Create subobject 4.
		obj = new GameObject(ProjectSettings.Instance.SmoothnessWordCapital + " Bar Graph");
		graphsRoot = GameObject.Find("/GUI Layout/Line Graphs");
		obj.transform.parent = graphsRoot.transform;
		CreateCameraForTheGraph(obj); 		
		obj.AddComponent("BarGraphTraining");
		smoothnessRatioBarGraph = (BarGraphTraining)obj.GetComponent("BarGraphTraining");
		smoothnessRatioBarGraph.AxisMin = new Vector2(0.0f, 0.0f);
		smoothnessRatioBarGraph.AxisMax = new Vector2(1.0f, 100.0f);
		smoothnessRatioBarGraph.LabelText = "Your Time in Different Zones of " + ProjectSettings.Instance.SmoothnessWordCapital;
		smoothnessRatioBarGraph.DrawBorder = true;
		smoothnessRatioBarGraph.AxisLabelInterval = new Vector2(1.0f, 25.0f);
		smoothnessRatioBarGraph.AxisLabelPrecision = new Vector2(0.0f, 0.0f);
		smoothnessRatioBarGraph.YAxisUnits = "%";
		smoothnessRatioBarGraph.BarSpacingPercent = 0.183f;
		smoothnessRatioBarGraph.ShowXGrid = false;
		// Each bar gets a label, a short label (empty unless an abbreviation is given) and two
		// colours; the returned handle is kept for SetBarValue.
		lowSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar("Low", string.Empty, new Color(255.0f/255.0f, 255.0f/255.0f, 0.0f/255.0f, 1.0f), new Color(216.0f/255.0f, 61.0f/255.0f, 0.0f/255.0f, 1.0f));
		mediumSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar("Medium", "Med.", new Color(83.0f/255.0f, 227.0f/255.0f, 244.0f/255.0f, 1.0f), new Color(10.0f/255.0f, 0.0f/255.0f, 178.0f/255.0f, 1.0f));
		highSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar("High", string.Empty, new Color(159.0f/255.0f, 244.0f/255.0f, 76.0f/255.0f, 1.0f), new Color(1.0f/255.0f, 142.0f/255.0f, 44.0f/255.0f, 1.0f));
				
		// Registers the score measurement now, so it exists before the first update.
		AddSimulatedMeasurement();
		
		// Layout...
		numbersTextStyle.font = (Font)Resources.Load("Fonts/DIN 30");
		numbersTextStyle.normal.textColor = Color.white; 
		numbersTextStyle.clipping = TextClipping.Overflow;
		numbersTextStyle.alignment = TextAnchor.LowerRight;
		
		numbersDescrTextStyle.font = (Font)Resources.Load("Fonts/DIN 10");
		numbersDescrTextStyle.normal.textColor = Color.black;
		numbersDescrTextStyle.clipping = TextClipping.Overflow;
		numbersDescrTextStyle.alignment = TextAnchor.UpperRight;
		
		// Takes the widest of the three captions in the caption font; for example, widths 60, 110
		// and 95 give 110.
		maxDescrWidth = Mathf.Max(numbersDescrTextStyle.CalcSize(new GUIContent(LFHFRatioDescr)).x, Mathf.Max(
		                                                numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber1Descr)).x, numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber2Descr)).x));
		
		GetTimeZoneNumbers();		
		
		numbersBackground = (Texture)ResourceLoader.Instance.Get("gui/single_number_bg");	
	}
	
	/// <summary>
	/// Fractions of the padded content rect: the score graph takes 49% of its height and 48% of its
	/// width, and the heart-rate graph 48% of its width.
	/// </summary>
	private static readonly float accumulatedScoreGraphPercentY = 0.49f;
	private static readonly float accumulatedScoreGraphPercentX = 0.48f;

	/// <summary>
	/// Gap between graphs and margin around the page, as a fraction of content height.
	/// </summary>
	private static readonly float graphSpacingPercent = 0.02f;
	
	private static readonly float absHRGraphPercentX = 0.48f;
	
	private static readonly float numbersLeftPaddingPercent = 0.01f;
	private static readonly float numbersRightPaddingPercent = 0.01f;
	
	private static readonly float updateInterval = 0.033f;
	
	/// <summary>
	/// Five evenly spaced colour stops over 0..1, so each section spans 0.25;
	/// GetColorForHRSmoothness interpolates between neighbouring stops.
	/// </summary>
	protected static readonly Color[] smoothnessColors = new Color[]{new Color(251.0f/255.0f, 21.0f/255.0f, 17.0f/255.0f, 1.0f), new Color(255.0f/255.0f, 140.0f/255.0f, 0.0f/255.0f, 1.0f), 
											 	  new Color(1.0f/255.0f, 110.0f/255.0f, 254.0f/255.0f, 1.0f), new Color(63.0f/255.0f, 207.0f/255.0f, 158.0f/255.0f, 1.0f), new Color(21.0f/255.0f, 194.0f/255.0f, 52.0f/255.0f, 1.0f)
											 	 };
	
	/// <summary>
	/// The top row holds the score graph, the three number panels and the bar graph, which reaches
	/// the right edge. The bottom row holds the heart-rate graph and the spectral graph. Later
	/// rects come from the Frame of earlier graphs, so the Layout calls must keep this order.
	/// </summary>
	protected override void LayoutPage() {
		
		// Shrinks contentRect in place by 2% of its height on every side; for example, height 500
		// gives a margin of 10, so width and height each lose 20.
		float grPadding = graphSpacingPercent*contentRect.height;
		contentRect.x += grPadding;
		contentRect.y += grPadding;
		contentRect.width -= 2.0f*grPadding;
		contentRect.height -= 2.0f*grPadding;
		
		Rect drawingRect = new Rect(contentRect);
		
		drawingRect.height = accumulatedScoreGraphPercentY*contentRect.height;
		drawingRect.width = contentRect.width*accumulatedScoreGraphPercentX;
		accumulatedScoreGraph.Layout(drawingRect);
		
		// The panels start one gap past the score graph's frame, line up with its plot area, and
		// are each a third of its plot height tall.
		LFHFRatioBgTextureRect.x = accumulatedScoreGraph.Frame.x + accumulatedScoreGraph.Frame.width + grPadding;
		LFHFRatioBgTextureRect.y = accumulatedScoreGraph.GraphRect.y;
		LFHFRatioBgTextureRect.height = accumulatedScoreGraph.GraphRect.height/3.0f;
		
		float numbersApsectRatio = (float)numbersBackground.width/(float)numbersBackground.height;
		
		// Horizontal padding is 1% of the padded content width and is shared by the caption and
		// number styles, so both right-align to the same edge.
		numbersDescrTextStyle.padding.right = (int) (numbersRightPaddingPercent*contentRect.width);
		numbersTextStyle.padding.right = numbersDescrTextStyle.padding.right;
		numbersDescrTextStyle.padding.left = (int) (numbersLeftPaddingPercent*contentRect.width);
		numbersTextStyle.padding.left = numbersDescrTextStyle.padding.left;
		LFHFRatioBgTextureRect.width = maxDescrWidth + numbersTextStyle.padding.left + numbersTextStyle.padding.right;

		// The two time panels' backgrounds are the ratio panel's rect offset by one and by two
		// panel heights.
		timeZoneNumber1BgTextureRect = LFHFRatioBgTextureRect;
		timeZoneNumber1BgTextureRect.y += timeZoneNumber1BgTextureRect.height;
		timeZoneNumber2BgTextureRect = timeZoneNumber1BgTextureRect;
		timeZoneNumber2BgTextureRect.y += timeZoneNumber2BgTextureRect.height;
		
		LFHFRatioDescrRect = LFHFRatioBgTextureRect;
		
		// align descr and numbers, both are vertically centered within a whole space
		float fullEmptySpace = LFHFRatioDescrRect.y + LFHFRatioDescrRect.height/2.0f
			- ((numbersDescrTextStyle.lineHeight) + numbersTextStyle.lineHeight)/2.0f;
		float alignedLine = fullEmptySpace + numbersDescrTextStyle.lineHeight;
		LFHFRatioDescrRect.height = alignedLine - LFHFRatioDescrRect.y;
		
		LFHFRatioRect = LFHFRatioBgTextureRect;
		LFHFRatioRect.y = LFHFRatioDescrRect.y + LFHFRatioDescrRect.height;
		LFHFRatioRect.height -= LFHFRatioDescrRect.height;
		
		// The second number's caption and value rects are offset one panel height from the
		// ratio's, and the first number's are offset two.
		timeZoneNumber2DescrRect = LFHFRatioDescrRect;
		timeZoneNumber2DescrRect.y += LFHFRatioBgTextureRect.height;
		timeZoneNumber2Rect = LFHFRatioRect;
		timeZoneNumber2Rect.y += LFHFRatioBgTextureRect.height;
		
		timeZoneNumber1DescrRect = timeZoneNumber2DescrRect;
		timeZoneNumber1DescrRect.y += LFHFRatioBgTextureRect.height;
		timeZoneNumber1Rect = timeZoneNumber2Rect;
		timeZoneNumber1Rect.y += LFHFRatioBgTextureRect.height;
		
		// Conversion with Calc.RectToGUI happens only after every offset is applied, so the
		// stacking arithmetic works in the same space as the graph frames.
		timeZoneNumber1Rect = Calc.RectToGUI(timeZoneNumber1Rect);
		timeZoneNumber2Rect = Calc.RectToGUI(timeZoneNumber2Rect);
		
		timeZoneNumber1DescrRect = Calc.RectToGUI(timeZoneNumber1DescrRect);
		timeZoneNumber2DescrRect = Calc.RectToGUI(timeZoneNumber2DescrRect);
		
		LFHFRatioRect = Calc.RectToGUI(LFHFRatioRect);
		LFHFRatioDescrRect = Calc.RectToGUI(LFHFRatioDescrRect);
		
		timeZoneNumber1BgTextureRect = Calc.RectToGUI(timeZoneNumber1BgTextureRect);
		timeZoneNumber2BgTextureRect = Calc.RectToGUI(timeZoneNumber2BgTextureRect);
		
		LFHFRatioBgTextureRect = Calc.RectToGUI(LFHFRatioBgTextureRect);		
		
		// bar graph
		drawingRect = accumulatedScoreGraph.Frame;
		drawingRect.x = LFHFRatioBgTextureRect.x + LFHFRatioBgTextureRect.width + grPadding;
		drawingRect.width = contentRect.x + contentRect.width - drawingRect.x;
		smoothnessRatioBarGraph.Layout(drawingRect);
		
		drawingRect = contentRect;
		drawingRect.width = absHRGraphPercentX*contentRect.width;
        // The bottom row starts one gap past the score graph's frame and runs to the end of
        // content.
        drawingRect.y = accumulatedScoreGraph.Frame.y + accumulatedScoreGraph.Frame.height + grPadding;
		drawingRect.height = contentRect.y + contentRect.height - drawingRect.y;
		absHRGraph.Layout(drawingRect);

        // The spectral graph takes what is left of the row after the heart-rate graph and one gap.
        drawingRect.x += drawingRect.width + grPadding;
        drawingRect.width = contentRect.x + contentRect.width - drawingRect.x;

		FFTGraph.Layout(drawingRect);

	}

	/// <summary>
	/// Backgrounds are drawn first so the captions and numbers render over them.
	/// </summary>
	protected override void PassOnGUIPage() {		
		// numbers
		GUI.DrawTexture(timeZoneNumber1BgTextureRect, numbersBackground);
		GUI.DrawTexture(timeZoneNumber2BgTextureRect, numbersBackground);	
		GUI.DrawTexture(LFHFRatioBgTextureRect, numbersBackground);	
				
		GUI.Label(timeZoneNumber1Rect, timeZoneFirstNumber, numbersTextStyle);
		GUI.Label(timeZoneNumber1DescrRect, timeZoneNumber1Descr, numbersDescrTextStyle);

		GUI.Label(timeZoneNumber2Rect, timeZoneSecondNumber, numbersTextStyle);
		GUI.Label(timeZoneNumber2DescrRect, timeZoneNumber2Descr, numbersDescrTextStyle);
		
		GUI.Label(LFHFRatioRect, LFHFRatio, numbersTextStyle);		
		GUI.Label(LFHFRatioDescrRect, LFHFRatioDescr, numbersDescrTextStyle);	

	}

	public override void PassUpdate() {	
		// Nothing is read or accumulated unless the client exists and is connected, so time spent
		// disconnected is never counted.
		bool isPlaying = SVClient.instance != null && SVClient.instance.IsConnected();
		
		if (isPlaying) {			
			Dictionary<string, Measurement> measurements = SVClient.instance.GetMeasurements();
			Measurement measurement = null;
			
			// Re-registers the score measurement if the dictionary lacks it, so the score always
			// has a measurement to write into.
			if (!measurements.TryGetValue(accumulatedScoreGraphMeasurement, out measurement)) {
				measurement = AddSimulatedMeasurement();								
			}
		
			Measurement smoothnessMeas;
			// Score, colour, zones and bars update only when "WDHRVLFP" is present; its ranged
			// value is read against the 0.5 and 0.75 thresholds below.
			if (measurement != null 
				&& measurements.TryGetValue("WDHRVLFP", out smoothnessMeas)) {
				float smoothness = smoothnessMeas.GetRangedValue();
				
				// The rate is the score axis span divided by 300, per second, scaled from -1 at
				// smoothness 0 to +1 at smoothness 1. With the constructor's axis of -5..100 the
				// span is 105, so smoothness 1.0 adds 0.35 per second, 0.75 adds 0.175, 0.5 adds
				// nothing and 0.0 subtracts 0.35. The span follows the graph's current axis, which
				// auto-adjusts.
				float adding = ((accumulatedScoreGraph.AxisMax.y - accumulatedScoreGraph.AxisMin.y)/300.0f)*Time.deltaTime;
				adding *= (smoothness-0.5f)*2.0f;
				
				if (isRunning && !isPaused) {
					accumulatedScore += adding;
				}
				
				if (accumulatedScore < 0.0f) {
					accumulatedScore = 0.0f;
				}
			
				// Value and colour are written on every connected frame, even while paused, so the
				// measurement keeps showing the held score.
				measurement.val = accumulatedScore;
				
				measurement.valueColor = GetColorForHRSmoothness(smoothness);				
												
				if (isRunning && !isPaused) {
					totalTime += Time.deltaTime;

					// Exactly 0.5 counts as middle and exactly 0.75 as high, while the above-0.5
					// counters below exclude exactly 0.5.
					if (smoothness < 0.5f) {
						lowSmoothnessTime += Time.deltaTime;
					}
					else if (smoothness < 0.75f) {
						middleSmoothnessTime += Time.deltaTime;
					}
					else {
						highSmoothnessTime += Time.deltaTime;
					}
					
					// Bars get fractions of running time; for example, 30 s low, 60 s middle and
					// 10 s high out of 100 s give 0.3, 0.6 and 0.1.
					smoothnessRatioBarGraph.SetBarValue(lowSmoothnessRatioBar, lowSmoothnessTime/totalTime);
					smoothnessRatioBarGraph.SetBarValue(mediumSmoothnessRatioBar, middleSmoothnessTime/totalTime);
					smoothnessRatioBarGraph.SetBarValue(highSmoothnessRatioBar, highSmoothnessTime/totalTime);
					
					if (smoothness > 0.5f) {
						totalTimeAbove50Percent += Time.deltaTime;
						currentTimePeriodAbove50Percent += Time.deltaTime;
						if (currentTimePeriodAbove50Percent > longestTimePeriodAbove50Percent) {
							longestTimePeriodAbove50Percent = currentTimePeriodAbove50Percent;
						}
					}
					else {
						// Any frame at or below 0.5 ends the current stretch, but the longest
						// stretch is kept.
						currentTimePeriodAbove50Percent = 0.0f;
					}
					
					GetTimeZoneNumbers();
				}
			}
			
			if (isRunning && !isPaused) {
				// In coherence mode "WDZ42" is shown; if it is missing, or coherence is off,
				// "WDHRVLFPABS" is used instead. If neither is present the last text stays. The
				// value is formatted with the fragment Calc.GetPrecisionString(2) returns, wrapped
				// into a "{0...}" format item.
				if (usingCoherence && measurements.ContainsKey("WDZ42")) {
					Measurement lfhfMeasurement = measurements["WDZ42"];
					string format = Calc.GetPrecisionString(2);
					format = "{0" + format + "}";
					LFHFRatio = string.Format(format, lfhfMeasurement.val);
				}
				else if (measurements.ContainsKey("WDHRVLFPABS")) {
					Measurement lfhfMeasurement = measurements["WDHRVLFPABS"];
					string format = Calc.GetPrecisionString(2);
					format = "{0" + format + "}";
					LFHFRatio = string.Format(format, lfhfMeasurement.val);
				}
			}			
		}
	}
	
	/// <summary>
	/// The three time-based graphs run only if the base accepted the start; the bar graph is not
	/// run here because PassUpdate sets its values directly.
	/// </summary>
	public override bool Start() {
		bool res = base.Start();
		if (res) {				
			absHRGraph.Run();
			accumulatedScoreGraph.Run();
			FFTGraph.Run();
		}		
		return res;
	}
	
	public override bool Stop() {
		bool res = base.Stop();
		if (res) {				
			absHRGraph.ResetAll();
			accumulatedScoreGraph.ResetAll();
			FFTGraph.ResetAll();
			smoothnessRatioBarGraph.ResetAll();
		}
		
		// The counters and ratio text reset even when base.Stop fails, while the graphs reset only
		// on success.
		totalTime = 0.0f;
		lowSmoothnessTime = 0.0f;
		middleSmoothnessTime = 0.0f;
		highSmoothnessTime = 0.0f;
		accumulatedScore = 0.0f;
		currentTimePeriodAbove50Percent = 0.0f;
		longestTimePeriodAbove50Percent = 0.0f;
		totalTimeAbove50Percent = 0.0f;
		LFHFRatio = "0.00";
		
		GetTimeZoneNumbers();
		
		return res;
	}

	public override void Reset() {
		// Registers the score measurement again, then restarts only if Stop succeeds.
		AddSimulatedMeasurement();
		if (Stop()) {
			Start();
		}
	}
	
	public override bool Pause() {
		bool res = base.Pause();
		if (res) {			
			absHRGraph.Pause();
			accumulatedScoreGraph.Pause();
			FFTGraph.Pause();
		}
		return res;
	}
	
	public override bool Resume() {
		bool res = base.Resume();
		if (res) {
			absHRGraph.Resume();
			accumulatedScoreGraph.Resume();
			FFTGraph.Resume();
		}
		return res;
	}
	
	public override void AddComment(string commentText) {
		// Comments are placed only on the heart-rate graph.
		absHRGraph.AddComment(commentText, -1.0f);		
	}	
	
	public override void PassOnPostRenderPage() {
	}	
	
	public override void Destroy() {
		base.Destroy();
		
		Object.Destroy(absHRGraph.gameObject);
		Object.Destroy(accumulatedScoreGraph);
		Object.Destroy(FFTGraph);
		Object.Destroy(smoothnessRatioBarGraph);
	}
	
	/// <summary>
	/// Maps a 0..1 value onto the colour stops: the section index is floor(value / 0.25), and the
	/// position within the section is scaled back to 0..1. For example, 0.6 gives index 2 and t =
	/// (0.6 - 0.5) * 4 = 0.4, which is 40% of the way from blue to teal. 1.0 gives index 4, which
	/// is stepped down to 3 so index + 1 stays in range, and t = 1 gives pure green.
	/// </summary>
	protected static Color GetColorForHRSmoothness(float rangedValue) {
		rangedValue = Mathf.Clamp01(rangedValue);
		
		// value 0.0 is red, 0.25 is orange, 0.5 is blue, 0.75 is teal, 1.0 is green
		Color resultColor = Color.clear;
		
		float SectionLength = 1.0f/(smoothnessColors.Length - 1);
		int colorIndex = Mathf.FloorToInt(rangedValue/SectionLength);
		if (colorIndex >= smoothnessColors.Length - 1) {
			colorIndex--;
		}
		resultColor = Color.Lerp(smoothnessColors[colorIndex], 
			smoothnessColors[colorIndex + 1], 
			(rangedValue - colorIndex*SectionLength)*(smoothnessColors.Length - 1)
		);
		
		return resultColor;
	}
	
	protected void GetTimeZoneNumbers() {		
		// Floors to whole seconds; for example, 12.9 s shows as "12".
		timeZoneFirstNumber = Mathf.FloorToInt(longestTimePeriodAbove50Percent).ToString(); 
		timeZoneSecondNumber = Mathf.FloorToInt(totalTimeAbove50Percent).ToString();		
	}
	
	// properties
	
	public override bool Enabled {
		set {
			// The graphs are toggled only on a real change, and before base.Enabled is set, so the
			// comparison still reads the previous state.
			if (Enabled != value) {							
				absHRGraph.GUIEnabled = value;
				accumulatedScoreGraph.GUIEnabled = value;
				FFTGraph.GUIEnabled = value;
				smoothnessRatioBarGraph.GUIEnabled = value;
			}
			base.Enabled = value;
		}
	}
	
	/// <summary>
	/// Creates and registers the score measurement with an unbounded high limit. It returns null
	/// when there is no client, and PassUpdate's null check then skips scoring.
	/// </summary>
	protected Measurement AddSimulatedMeasurement() {
		Measurement measurement = null;  
		if (SVClient.instance != null) {
			measurement = new Measurement();
			measurement.SetID(accumulatedScoreGraphMeasurement);
			measurement.SetName("Accumulated Score");
			measurement.SetUnit("points");
			measurement.SetShortUnit("pts");
			measurement.SetHigh(float.MaxValue);
			SVClient.instance.AddMeasurement(measurement);
		}
		return measurement;
	}

}
