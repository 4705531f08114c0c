/*
 * Runs a training page that shows an accumulated score, three time figures and a zone bar chart,
 * with a heart rate graph below them. The constructor builds the three graphs, registers a score
 * measurement with SVClient and sizes the number boxes; LayoutPage then places the graphs and
 * boxes, and PassOnGUIPage draws the boxes. Each frame PassUpdate reads a ranged HRV measurement
 * and grows or shrinks the score, which it writes into the score measurement. While the page is
 * running and not paused, PassUpdate also adds frame time to the zone and streak counters shown in
 * the bars and boxes. Start, Stop, Pause and Resume pass state changes from the base class on to
 * the graphs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphTrainingPageAccumulatedScore : GraphTrainingPageBase
{
	/// <summary>
	/// ID under which the score measurement is registered and looked up; the score line graph plots
	/// the line with this ID.
	/// </summary>
	private const string accumulatedScoreGraphMeasurement = "WDACSC";
	
	/// <summary>
	/// Passing "HRV" makes the base constructor switch the user's feedback type, which Destroy
	/// later restores.
	/// </summary>
	public GraphTrainingPageAccumulatedScore() : base( "HRV" )
	{
		timeZoneNumber1Descr = "Longest Time " + ProjectSettings.Instance.FeedbackCharactersticAsAdjective + ", sec";
		timeZoneNumber2Descr = "Total Time " + ProjectSettings.Instance.FeedbackCharactersticAsAdjective +", sec";
		timeZoneNumber3Descr = "Average Time "+ ProjectSettings.Instance.FeedbackCharactersticAsAdjective + ", sec";
		{
			// create and layout graph
			GameObject go = new GameObject( "Main HR Line Graph" );
			// All three graphs are parented under this object, so it must exist in the scene
			// before the page is built; each graph also gets its own camera.
			GameObject parentGO = GameObject.Find( "/GUI Layout/Line Graphs" );
			go.transform.parent = parentGO.transform;
			CreateCameraForTheGraph( go );
			go.AddComponent( "HeartRateGraph" );
			absHRGraph = (HeartRateGraph)go.GetComponent( "HeartRateGraph" );
						
			// These are only starting ranges: AutoAdjustsYAxisRange lets the Y range follow the
			// data, and NewPageResetsYAxisRange resets it on a new page.
			absHRGraph.AxisMin = new Vector2( 0, 50 );
			absHRGraph.AxisMax = new Vector2( 120, 90 );
			absHRGraph.LabelText = "Heart Rate";
			
			absHRGraph.DrawBorder = true;
			absHRGraph.AxisLabelInterval = new Vector2( 15, 10 );
			absHRGraph.AxisLabelPrecision = new Vector2( 2, 0 );
			
			absHRGraph.ShowYAxisLabelsOnTheRight = true;
						
			absHRGraph.AutoAdjustsYAxisRange = true;
			
			absHRGraph.CommentsMinimalInterval = 1f;
			absHRGraph.CommentsMinimalIntervalIsAbsolute = false;
			absHRGraph.CommentLineColor = new Color( (float)0xE7 / 255, (float)0xCE / 255, (float)0x49 / 255 ); 
			absHRGraph.NewPageResetsYAxisRange = true;
		}
		
		{
			// create and layout graph
			GameObject go = new GameObject( "Accumulated Score Line Graph" );
			GameObject parentGO = GameObject.Find( "/GUI Layout/Line Graphs" );
			go.transform.parent = parentGO.transform;
			CreateCameraForTheGraph( go );
			go.AddComponent( "LineGraphTraining" );
			accumulatedScoreGraph = (LineGraphTraining)go.GetComponent( "LineGraphTraining" );
			// The line is created for the score measurement ID, so its points come from the
			// measurement that PassUpdate writes each frame.
			GraphLineBase newGraphLine = LineGraphTraining.CreateLine( accumulatedScoreGraphMeasurement );
			newGraphLine.PreRangedY = false;			
			newGraphLine.LineWidth = 4;
			newGraphLine.LineRenderMode = GraphLineBase.RenderMode.GL;
			newGraphLine.DisabledLineTintColor = accumulatedScoreGraph.DisabledGUITintColor;
			
			accumulatedScoreGraph.AddLine( newGraphLine );
			accumulatedScoreGraph.AxisMin = new Vector2( 0, -5 );
			accumulatedScoreGraph.AxisMax = new Vector2( 180, 100 );
			accumulatedScoreGraph.LabelText = "Accumulated "+ProjectSettings.Instance.SmoothnessWordCapital;
			accumulatedScoreGraph.DrawBorder = true;
			accumulatedScoreGraph.AxisLabelInterval = new Vector2( 15, 25 );
			accumulatedScoreGraph.AxisLabelPrecision = new Vector2( 2, 0 );
			accumulatedScoreGraph.AutoAdjustsYAxisRange = true;
			accumulatedScoreGraph.ShowAxisLabelsX = true;
			accumulatedScoreGraph.ShowAxisLabelsY = false;			
			accumulatedScoreGraph.AutoAddsPauseMarkers = false;
			accumulatedScoreGraph.AutoAdjustsYAxisLabelInterval = true;
		}
		
		{	
			GameObject go = new GameObject( ProjectSettings.Instance.SmoothnessWordCapital+" Bar Graph" );
			GameObject parentGO = GameObject.Find( "/GUI Layout/Line Graphs" );
			go.transform.parent = parentGO.transform;
			CreateCameraForTheGraph( go );
			go.AddComponent( "BarGraphTraining" );
			smoothnessRatioBarGraph = (BarGraphTraining)go.GetComponent( "BarGraphTraining" );
			smoothnessRatioBarGraph.AxisMin = new Vector2( 0, 0 );
			smoothnessRatioBarGraph.AxisMax = new Vector2( 1, 100 );
			smoothnessRatioBarGraph.LabelText = "Your Time in Different Zones of "+ProjectSettings.Instance.SmoothnessWordCapital;
			smoothnessRatioBarGraph.DrawBorder = true;
			smoothnessRatioBarGraph.AxisLabelInterval = new Vector2( 1, 25 );
			smoothnessRatioBarGraph.AxisLabelPrecision = new Vector2( 0, 0 );
			smoothnessRatioBarGraph.YAxisUnits = "%";
			smoothnessRatioBarGraph.BarSpacingPercent = 0.183f;
			smoothnessRatioBarGraph.ShowXGrid = false;
			

			// AddBar returns an opaque handle per bar; PassUpdate passes these handles back to
			// SetBarValue.
			lowSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar( "Low", string.Empty,
				new Color( (float)0xFF / 255, (float)0xFF / 255, (float)0 ), new Color( (float)0xD8 / 255, (float)0x3D / 255, (float)0 ) );
			mediumSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar( "Medium", "Med.",
				new Color( (float)0x53 / 255, (float)0xE3 / 255, (float)0xF4 / 255 ), new Color( (float)0xA / 255, (float)0, (float)0xB2 / 255 ) );
			highSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar( "High", string.Empty,
				new Color( (float)0x9F / 255, (float)0xF4 / 255, (float)0x4C / 255 ), new Color( (float)0x1 / 255, (float)0x8E / 255, (float)0x2C / 255 ) );
		}
		
		//include simulated measurements to graph
		
		AddSimulatedMeasurement();
		
		
		numbersTextStyle.font = (Font)Resources.Load("Fonts/DIN 30");
		numbersTextStyle.normal.textColor = Color.white;
		numbersTextStyle.clipping = TextClipping.Overflow;
		numbersTextStyle.alignment = TextAnchor.LowerRight;
		
		numbersDescrTextStyle.font = (Font)Resources.Load("Fonts/DIN 10");
		numbersDescrTextStyle.normal.textColor = Color.black;
		numbersDescrTextStyle.clipping = TextClipping.Overflow;
		numbersDescrTextStyle.alignment = TextAnchor.UpperRight;
		
		// The box width is fitted to the widest of the three descriptions, so LayoutPage can give
		// all three boxes the same width.
		maxDescrWidth = Mathf.Max( numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber3Descr)).x,
			Mathf.Max( numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber1Descr)).x,
			numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber2Descr)).x) );

		// With every counter at zero this sets all three number strings to "0", so the first OnGUI
		// pass has text to draw before any data arrives.
		GetTimeZoneNumbers();
		numbersBackground = (Texture)ResourceLoader.Instance.Get( "gui/single_number_bg" );
	}
    
	// The percent (0..1) of the height of the content layout rect.
	static readonly float accumulatedScoreGraphPercentY = 0.49f;
	
	// The percent (0..1) of the width of the content layout rect.
	static readonly float accumulatedScoreGraphPercentX = 0.48f;
		
	static readonly float graphSpacingPercent = 0.02f;
	
	// percents of layout width
	static readonly float numbersLeftPaddingPercent = 0.01f;
	static readonly float numbersRightPaddingPercent = 0.01f;

	// In seconds
	private static readonly float updateInterval = 0.033f;
	
	/// <summary>
	/// Five colours spaced evenly over the smoothness range 0..1, from lowest to highest;
	/// GetColorForHRSmoothness blends the two colours that bracket a value.
	/// </summary>
	protected static readonly Color[] smoothnessColors = new Color[]{                                                       
		new Color( (float)0xFB / 255, (float)0x15 / 255, (float)0x11 / 255 ),
		new Color( (float)0xFF / 255, (float)0x8C / 255, (float)0 ),
		new Color( (float)0x1 / 255, (float)0x6E / 255, (float)0xFE / 255 ),
		new Color( (float)0x3F / 255, (float)0xCF / 255, (float)0x9E / 255 ),
		new Color( (float)0x15 / 255, (float)0xC2 / 255, (float)0x34 / 255 )
	};

	/// <summary>
	/// Splits the content rect into three regions: the score graph at the top left, three stacked
	/// number boxes and then the bar graph to its right, and the heart rate graph across the full
	/// width below.
	/// </summary>
	protected override void LayoutPage()
	{
		float spacing = graphSpacingPercent * this.contentRect.height;
		// add a margin
		
		contentRect.x += spacing;
		// The inset is applied to the contentRect field itself, not to a copy.
		contentRect.y += spacing;
		contentRect.width -= 2f * spacing;
		contentRect.height -= 2f * spacing;
		
		Rect accumulatedScoreLayoutRect = new Rect( contentRect );
		// For example, a 1000x600 inset content rect gives the score graph a layout rect of
		// 480x294.
		accumulatedScoreLayoutRect.height = accumulatedScoreGraphPercentY * contentRect.height;
		accumulatedScoreLayoutRect.width = contentRect.width * accumulatedScoreGraphPercentX;			
		accumulatedScoreGraph.Layout( accumulatedScoreLayoutRect );
		
		timeZoneNumber3BgTextureRect.x = accumulatedScoreGraph.Frame.x + accumulatedScoreGraph.Frame.width + spacing;
		timeZoneNumber3BgTextureRect.y = accumulatedScoreGraph.GraphRect.y;
		// Each box is a third of the plotted area's height, so the three boxes together span the
		// graph's plot area from its top.
		timeZoneNumber3BgTextureRect.height= accumulatedScoreGraph.GraphRect.height / 3f;
		
		float numbersBgAspect = (float)numbersBackground.width/(float)numbersBackground.height;
		
		numbersDescrTextStyle.padding.right = (int)(numbersRightPaddingPercent * contentRect.width);
		numbersTextStyle.padding.right = numbersDescrTextStyle.padding.right;
		
		numbersDescrTextStyle.padding.left = (int)(numbersLeftPaddingPercent * contentRect.width);
		numbersTextStyle.padding.left = numbersDescrTextStyle.padding.left;
		
		// All three boxes share this width, which is the widest description plus the left and
		// right text padding.
		timeZoneNumber3BgTextureRect.width = maxDescrWidth +
			numbersTextStyle.padding.left + numbersTextStyle.padding.right;
		
		
		// The other boxes are copies shifted down one box height at a time: the box for number 3
		// is on top, then number 1, then number 2.
		timeZoneNumber1BgTextureRect = timeZoneNumber3BgTextureRect;
		timeZoneNumber1BgTextureRect.y += timeZoneNumber1BgTextureRect.height;
		
		timeZoneNumber2BgTextureRect = timeZoneNumber1BgTextureRect	;
		timeZoneNumber2BgTextureRect.y += timeZoneNumber2BgTextureRect.height;
		
		
		
		timeZoneNumber3DescrRect = timeZoneNumber3BgTextureRect;
		
		// Centres the description line and the number line as a pair inside the box. For example,
		// with box y 0, height 90, a description line of 12 and a number line of 36, offset = 45 -
		// 24 + 12 = 33. The description then spans 0..33 and the number 33..90.
		float offset = timeZoneNumber3DescrRect.y + timeZoneNumber3DescrRect.height / 2f -
			(numbersDescrTextStyle.lineHeight + numbersTextStyle.lineHeight) / 2f + numbersDescrTextStyle.lineHeight;
		
		timeZoneNumber3DescrRect.height = offset - timeZoneNumber3DescrRect.y;
				
		timeZoneNumber3Rect = timeZoneNumber3BgTextureRect;
		timeZoneNumber3Rect.y = timeZoneNumber3DescrRect.y + timeZoneNumber3DescrRect.height;
		timeZoneNumber3Rect.height -= timeZoneNumber3DescrRect.height;
		
		 
		// The label rects for numbers 2 and 1 are the top box's rects shifted by one and two box
		// heights, so the labels read 3, 2, 1 from top to bottom.
		timeZoneNumber2DescrRect = timeZoneNumber3DescrRect;
		timeZoneNumber2DescrRect.y += timeZoneNumber3BgTextureRect.height;
		
		timeZoneNumber2Rect = timeZoneNumber3Rect;
		timeZoneNumber2Rect.y += timeZoneNumber3BgTextureRect.height;
		
		timeZoneNumber1DescrRect = timeZoneNumber2DescrRect;
		timeZoneNumber1DescrRect.y += timeZoneNumber3BgTextureRect.height;
	
		
		timeZoneNumber1Rect = timeZoneNumber2Rect;
		timeZoneNumber1Rect.y += timeZoneNumber3BgTextureRect.height;
		
		// All nine rects pass through Calc.RectToGUI once per layout, so PassOnGUIPage can draw
		// them with no further conversion.
		timeZoneNumber1Rect = Calc.RectToGUI( timeZoneNumber1Rect );
		timeZoneNumber2Rect = Calc.RectToGUI( timeZoneNumber2Rect );	
		timeZoneNumber1DescrRect = Calc.RectToGUI( timeZoneNumber1DescrRect );	
		timeZoneNumber2DescrRect = Calc.RectToGUI( timeZoneNumber2DescrRect );	
		timeZoneNumber3Rect = Calc.RectToGUI( timeZoneNumber3Rect );
		timeZoneNumber3DescrRect = Calc.RectToGUI( timeZoneNumber3DescrRect );
		
		timeZoneNumber1BgTextureRect = Calc.RectToGUI( timeZoneNumber1BgTextureRect );
		timeZoneNumber2BgTextureRect = Calc.RectToGUI( timeZoneNumber2BgTextureRect );
		timeZoneNumber3BgTextureRect = Calc.RectToGUI( timeZoneNumber3BgTextureRect );
		
		
		// The bar graph keeps the score graph's vertical extent and fills the width left to the
		// right of the number boxes.
		Rect bottomLayoutRect = accumulatedScoreGraph.Frame;
		bottomLayoutRect.x = timeZoneNumber3BgTextureRect.x + timeZoneNumber3BgTextureRect.width + spacing;
		bottomLayoutRect.width = contentRect.x + contentRect.width - bottomLayoutRect.x;
		
		smoothnessRatioBarGraph.Layout( bottomLayoutRect );
		
		Rect bottomMostLayoutRect = contentRect;
		// The heart rate graph takes everything below the score graph, less one spacing.
		bottomMostLayoutRect.y = accumulatedScoreGraph.Frame.y + accumulatedScoreGraph.Frame.height + spacing;
		bottomMostLayoutRect.height = contentRect.y + contentRect.height - bottomMostLayoutRect.y;

		absHRGraph.Layout( bottomMostLayoutRect );
	}
	
	protected override void PassOnGUIPage()
	{
		// Backgrounds are drawn before the labels so the text lies on top of them.
		GUI.DrawTexture( timeZoneNumber1BgTextureRect, numbersBackground );
		GUI.DrawTexture( timeZoneNumber2BgTextureRect, numbersBackground );
		GUI.DrawTexture( timeZoneNumber3BgTextureRect, numbersBackground );
		
		GUI.Label( timeZoneNumber1Rect, timeZoneFirstNumber, numbersTextStyle );
		GUI.Label( timeZoneNumber1DescrRect, timeZoneNumber1Descr, numbersDescrTextStyle );
		
		GUI.Label( timeZoneNumber2Rect, timeZoneSecondNumber, numbersTextStyle );
		GUI.Label( timeZoneNumber2DescrRect, timeZoneNumber2Descr, numbersDescrTextStyle );
		
		GUI.Label( timeZoneNumber3Rect, timeZoneThirdNumber, numbersTextStyle );
		GUI.Label( timeZoneNumber3DescrRect, timeZoneNumber3Descr, numbersDescrTextStyle );
	}
	
	// called every frame
	public override void PassUpdate()
	{
		// Without a connected client nothing changes, so the score and the counters keep their
		// values.
		if ( SVClient.instance != null && SVClient.instance.IsConnected() ) {
			
			Dictionary< string, Measurement > measurements = SVClient.instance.GetMeasurements();
			
			Measurement accumulatedScoreMeasurement = null;
			// If the score measurement is missing from the set, a new one is registered and used,
			// so the score has a measurement to be written into.
			if ( !measurements.TryGetValue( accumulatedScoreGraphMeasurement, out accumulatedScoreMeasurement ) ) {
				accumulatedScoreMeasurement = AddSimulatedMeasurement();
			}
			
			Measurement hrSmoothMeasurement;
			// The frame is skipped entirely unless the HRV smoothness measurement is present.
			if ( null != accumulatedScoreMeasurement && measurements.TryGetValue( "WDHRVLFP", out hrSmoothMeasurement ) ) {
				float hrSmooth = hrSmoothMeasurement.GetRangedValue();

				// The step is 1/300 of the score axis span per second, scaled by a factor that
				// runs from -1 to 1 as hrSmooth runs from 0 to 1. For example, with the initial
				// span of 105, hrSmooth 1 adds 0.35 per second and hrSmooth 0.25 removes 0.175 per
				// second.
				float dt = ( accumulatedScoreGraph.AxisMax.y - accumulatedScoreGraph.AxisMin.y ) / 300 * Time.deltaTime;
				dt *= (hrSmooth-0.5f)*2;
				
				if( this.isRunning && !this.isPaused )
				{
					accumulatedScore += dt;
				}
				// The score never goes below zero.
				if ( accumulatedScore < 0 ) {
					accumulatedScore = 0;
				}
				
				// The value and colour are written every frame, even while paused, so the
				// measurement always shows the current state.
				accumulatedScoreMeasurement.val = accumulatedScore;
				
				accumulatedScoreMeasurement.valueColor = GetColorForHRSmoothness( hrSmooth );

				if( this.isRunning && !this.isPaused )
				{
					totalTime += Time.deltaTime;
					// The buckets are below 0.5 (low), 0.5 up to 0.75 (medium), and 0.75 or more
					// (high); the three bucket times always add up to totalTime.
					if( hrSmooth < 0.5f )
					{
						lowSmoothnessTime += Time.deltaTime;
					}
					else if( hrSmooth < 0.75f )
					{
						middleSmoothnessTime += Time.deltaTime;
					}
					else
					{
						highSmoothnessTime += Time.deltaTime;
					}
					
					
					// Each bar shows its bucket's share of the running time, so the three values
					// sum to 1.
					smoothnessRatioBarGraph.SetBarValue( lowSmoothnessRatioBar, lowSmoothnessTime / totalTime );
					smoothnessRatioBarGraph.SetBarValue( mediumSmoothnessRatioBar, middleSmoothnessTime / totalTime );
					smoothnessRatioBarGraph.SetBarValue( highSmoothnessRatioBar, highSmoothnessTime / totalTime );
					
					// A streak needs hrSmooth strictly above 0.5, so a value of exactly 0.5 counts
					// toward the medium bar but ends a streak.
					if( hrSmooth > 0.5f )
					{
						totalTimeAbove50Percent += Time.deltaTime;
						// A new streak is counted on its first frame, while the current streak
						// length is still zero.
						if( currentTimePeriodAbove50Percent == 0 )
							highSmoothnessTimePeriodCount++;
						currentTimePeriodAbove50Percent += Time.deltaTime;
						
						if( currentTimePeriodAbove50Percent > longestTimePeriodAbove50Percent )
						{
							longestTimePeriodAbove50Percent = currentTimePeriodAbove50Percent;
						}
					}
					else
					{
						currentTimePeriodAbove50Percent = 0;							
					}
					GetTimeZoneNumbers();
				}
			}
		}		
	}

	public override bool Start()
	{
		bool began = base.Start();

		if( began )
		{
			// Only the two line graphs are run; the bar graph just receives values from
			// PassUpdate.
			absHRGraph.Run();
			accumulatedScoreGraph.Run();
		}
		
		return began;
	}
	
	public override bool Stop()
	{
		bool stopped = base.Stop();
		if( stopped )
		{
			absHRGraph.ResetAll();
			accumulatedScoreGraph.ResetAll();
			smoothnessRatioBarGraph.ResetAll();
		}
		
		// The counters and score are cleared even when Stop returns false.
		totalTime = 0;
		lowSmoothnessTime = 0;
		middleSmoothnessTime = 0;
		highSmoothnessTime = 0;
		accumulatedScore = 0;
		
		currentTimePeriodAbove50Percent = 0;
		longestTimePeriodAbove50Percent = 0;
		totalTimeAbove50Percent = 0;
		highSmoothnessTimePeriodCount = 0;
		
		// Refreshes the three displayed numbers to "0".
		GetTimeZoneNumbers();
		
		return stopped;
	}
	
	public override void Reset()
	{
		// Re-registers the score measurement and then restarts only if Stop succeeded, so a page
		// that was already stopped stays stopped.
		AddSimulatedMeasurement();
		if( Stop() )
		{
			Start();
		}
	}

	public override bool Pause()
	{
		bool paused = base.Pause();
		if( paused )
		{
			absHRGraph.Pause();
			accumulatedScoreGraph.Pause();
		}
		return paused;
	}
	
	public override bool Resume()
	{
		bool resumed = base.Resume();
		if( resumed )
		{
			absHRGraph.Resume();
			accumulatedScoreGraph.Resume();
		}
		return resumed;
	}	

	public override void AddComment( string commentText )
	{
		// Comments are added only to the heart rate graph.
		absHRGraph.AddComment( commentText, -1 );
	}
	
	public override void PassOnPostRenderPage()
	{
	}

	public override void Destroy()
	{
		// base.Destroy runs first and restores the feedback type saved at construction.
		base.Destroy();
		
		GameObject.Destroy( absHRGraph.gameObject );
		
		GameObject.Destroy( accumulatedScoreGraph );

		GameObject.Destroy( smoothnessRatioBarGraph );
	}
	
	static protected Color GetColorForHRSmoothness( float rangedValue )
	{
		rangedValue = Mathf.Clamp01( rangedValue );
		
		Color colorForSmoothness = Color.clear;
					
		// With five colours the range is 0.25. For example, a value of 0.6 gives index 2 and t =
		// (0.6 - 0.5) * 4 = 0.4, i.e. 40% of the way from colour 2 to colour 3.
		float range = 1f / (float)( smoothnessColors.Length - 1 );
		int index = Mathf.FloorToInt( rangedValue / range );

		// Only a value of exactly 1 gives index 4; stepping it back to 3 keeps index + 1 in bounds
		// and gives t = 1, which is the last colour.
		if( index >= smoothnessColors.Length - 1 )
		{
			index--;
		}
		
		colorForSmoothness = Color.Lerp( smoothnessColors[index], smoothnessColors[index + 1],
			( rangedValue - index * range ) * (float)(smoothnessColors.Length - 1) );
		
		return colorForSmoothness;
	}
	
	protected void GetTimeZoneNumbers()
	{
		timeZoneFirstNumber = Mathf.FloorToInt( longestTimePeriodAbove50Percent ).ToString();
		timeZoneSecondNumber = Mathf.FloorToInt( totalTimeAbove50Percent ).ToString();
		// Average streak length in whole seconds; when no streak has started yet, "0" is shown
		// instead of dividing by zero.
		timeZoneThirdNumber = ( 0 < highSmoothnessTimePeriodCount ) ? Mathf.FloorToInt( totalTimeAbove50Percent / (float)highSmoothnessTimePeriodCount ).ToString() : "0";
	}
	
	public override bool Enabled
	{
		set
		{
			// The graphs are only told when the value actually changes.
			if( base.Enabled != value )
			{
				absHRGraph.GUIEnabled = value;
				accumulatedScoreGraph.GUIEnabled = value;
				smoothnessRatioBarGraph.GUIEnabled = value;
			}
			base.Enabled = value;
		}
	}
	
	/// <summary>
	/// Returns null when there is no SVClient; PassUpdate checks for null before writing, and the
	/// constructor and Reset ignore the result.
	/// </summary>
	protected Measurement AddSimulatedMeasurement()
	{
		Measurement score = null;
		if( null != SVClient.instance ) {
			score = new Measurement();
			score.SetID( accumulatedScoreGraphMeasurement );
			score.SetName("Accumulated Score");
			score.SetUnit("points");
			score.SetShortUnit("pts");
			score.SetHigh( float.MaxValue );
			SVClient.instance.AddMeasurement( score );
		}
	
		return score;
	}	

	
	protected HeartRateGraph absHRGraph;
	
	protected LineGraphTraining accumulatedScoreGraph;
	
	protected BarGraphTraining smoothnessRatioBarGraph;
	
	/// <summary>
	/// The three bar handles are opaque values returned by AddBar and passed back to SetBarValue.
	/// </summary>
	protected object lowSmoothnessRatioBar; // opaque id of BarGraph Bar
	
	protected object mediumSmoothnessRatioBar;

	protected object highSmoothnessRatioBar;
	
	/// <summary>
	/// Score shown on the score graph; it is kept at zero or above and cleared by Stop.
	/// </summary>
	protected float accumulatedScore;
	
	protected string timeZoneFirstNumber;
	protected string timeZoneSecondNumber;
	protected string timeZoneThirdNumber;
	
	/// <summary>
	/// Running, unpaused time in seconds; the zone bars divide each bucket time by it.
	/// </summary>
	protected float totalTime;
	protected float totalTimeAbove50Percent;
	
	/// <summary>
	/// Length of the streak in progress, where zero means no streak; the longest streak and the
	/// streak count are derived from it.
	/// </summary>
	protected float currentTimePeriodAbove50Percent;
	protected float longestTimePeriodAbove50Percent;
	protected int highSmoothnessTimePeriodCount;
	
	protected float lowSmoothnessTime;
	protected float middleSmoothnessTime;
	protected float highSmoothnessTime;

	protected float updateTimer;

	protected Texture numbersBackground;
	
	/// <summary>
	/// Set once in the constructor from ProjectSettings and measured there for maxDescrWidth.
	/// </summary>
	private readonly string timeZoneNumber1Descr = string.Empty;
	private readonly string timeZoneNumber2Descr = string.Empty;
	private readonly string timeZoneNumber3Descr = string.Empty;

	protected Rect timeZoneNumber1Rect = new Rect(0,0,0,0);
	protected Rect timeZoneNumber2Rect = new Rect(0,0,0,0);	
	protected Rect timeZoneNumber3Rect = new Rect(0,0,0,0);
	
	protected Rect timeZoneNumber1BgTextureRect = new Rect(0,0,0,0);
	protected Rect timeZoneNumber2BgTextureRect = new Rect(0,0,0,0);	
	protected Rect timeZoneNumber3BgTextureRect = new Rect(0,0,0,0);
	
	protected Rect timeZoneNumber1DescrRect = new Rect(0,0,0,0);
	protected Rect timeZoneNumber2DescrRect = new Rect(0,0,0,0);	
	protected Rect timeZoneNumber3DescrRect = new Rect(0,0,0,0);
	
	protected GUIStyle numbersTextStyle = new GUIStyle();
	protected GUIStyle numbersDescrTextStyle = new GUIStyle();
	
	protected float maxDescrWidth;

}
