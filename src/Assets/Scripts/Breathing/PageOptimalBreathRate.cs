/*
 * Runs the optimal breathing rate page, which asks the active user for per-session breathing
 * results, picks a seconds-per-breath pace and shows the results as bar graphs. PassUpdate polls
 * every frame: it sends one request, waits until the reply is flagged as received, and then does
 * all the work in a single pass. That pass gathers the values, chooses the pace and builds the
 * message text, then calls InitBarGraph, fills the bars and ends with LayoutPage. Clinical builds
 * add three more graphs and their own choice rules, and CleanupPage destroys every graph object it
 * created.
 */
using UnityEngine;
using System;

public class PageOptimalBreathRate : PageBase {

	/// <summary>
	/// When set, the clinical message only says the pacer can be adjusted to the chosen rate;
	/// otherwise it says the pacer will now use it.
	/// </summary>
	public static bool isReview = false;
	
	UnityEngine.GameObject performanceGraph;
	UnityEngine.GameObject performanceGraph2;
	UnityEngine.GameObject performanceGraph3;
	UnityEngine.GameObject performanceGraph4;

	LineGraphComplex lineGraph;
	Rect graphRect;
	BarGraph barGraph;
	Rect graphRect2;
	BarGraph barGraph2;
	Rect graphRect3;
	BarGraph barGraph3;
	Rect graphRect4;
	BarGraph barGraph4;

	/// <summary>
	/// Starts as the stored rate if the user already has one, or -1; non-clinical runs overwrite it
	/// with the highest smoothness pace when none is stored, and clinical runs overwrite it with
	/// the rule-based choice.
	/// </summary>
	float optimalSecondsPerBreath;

	/// <summary>
	/// These three flags drive PassUpdate: requested, then received, and once received is true no
	/// later frame processes the data again.
	/// </summary>
	bool breathInfoRequested = false;
	bool breathInfoReceived = false;
	bool optimalBreathRateFound = false;

	bool isClinical = false;
	bool usingCoherence = false;

	/// <summary>
	/// Runs before any polling, so isClinical and usingCoherence are fixed before PassUpdate and
	/// InitBarGraph read them.
	/// </summary>
	public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// Marks the user as having reached this page as soon as it opens, before any result is
		// known.
		ActiveUser.instance.SetUserFlag("OptimalRateFound", 1);

		isClinical = false;

		if(SVClient.instance != null )
		{
			isClinical = SVClient.instance.mClinicalVersion;
		}

		usingCoherence = ActiveUser.instance.IsUsingCoherence();
	}
	
	void InitBarGraph()
	{
		// Each graph gets its own camera with clear flags set to Nothing, so it draws over the
		// page instead of wiping the screen first.
		performanceGraph = new UnityEngine.GameObject("ECGGraph");
		performanceGraph.AddComponent("Camera");
		Camera cam = (Camera) performanceGraph.GetComponent("Camera");
		cam.clearFlags = CameraClearFlags.Nothing;
		performanceGraph.AddComponent("BarGraph");
		barGraph = (BarGraph) performanceGraph.GetComponent("BarGraph");
		barGraph.visible = true;
		barGraph.titleText = "Your heart rate " + ProjectSettings.Instance.SmoothnessWord + " at different breathing speeds.";
		barGraph.titleRect = new Rect (40, 0, 400, 20);
		barGraph.showTitle = true;
		
		// barGraph axis
		string[] labelsY = new string[5] {"0%", "25%", "50%", "75%", "100%"};


		// Clinical mode drops the legends and blanks the 25% and 75% labels so that only 0%, 50%
		// and 100% show on the smaller stacked graph.
		if (isClinical)
		{
			barGraph.titleText = "Your heart rate " + ProjectSettings.Instance.SmoothnessWord + " at different breathing speeds.";
			barGraph.legendX = string.Empty;
			barGraph.legendY = string.Empty;
			barGraph.showLegend = false;
			labelsY[1] = string.Empty;
			labelsY[3] = string.Empty;
		}
		else
		{
			barGraph.legendX = ActiveUser.instance.GetSecondsPerBreathLabel();
			barGraph.legendY = "heart rate " + ProjectSettings.Instance.SmoothnessWord  + string.Empty;

			barGraph.showLegend = true;
		}

		barGraph.setAxisLabelsY(labelsY, 5);
		barGraph.showAxisXLabels = true;
		barGraph.showAxisYLabels = true;
					
		// barGraph grid
		barGraph.showGrid = true;
		barGraph.gridColor = new Color(1,1,1,0.6f);
		barGraph.barColor = new UnityEngine.Color(1.0f, 0.1f, 0.1f, 1.0f);
		barGraph.visible = true;
		
		// Clinical exclusive graphs
		if(isClinical)
		{
			// The three extra graphs show LF / Other, HR Max-Min and the peak (or raw coherence)
			// series; their Y labels are set later in PassUpdate from the data range.
			performanceGraph2 = new UnityEngine.GameObject("ECGGraph2");
			performanceGraph2.AddComponent("Camera");
			Camera cam2 = (Camera) performanceGraph2.GetComponent("Camera");
			cam2.clearFlags = CameraClearFlags.Nothing;
			performanceGraph2.AddComponent("BarGraph");
			barGraph2 = (BarGraph) performanceGraph2.GetComponent("BarGraph");
			barGraph2.visible = true;
			barGraph2.titleText = "Your LF / Other at different breathing speeds.";
			barGraph2.titleRect = new Rect (40, 0, 400, 20);
			barGraph2.showTitle = true;
		
			barGraph2.showAxisXLabels = true;
			barGraph2.showAxisYLabels = true;
						
			// barGraph grid
			barGraph2.showGrid = true;
			barGraph2.gridColor = new Color(1,1,1,0.6f);
			barGraph2.barColor = new UnityEngine.Color(1.0f, 0.1f, 0.1f, 1.0f);


			performanceGraph3 = new UnityEngine.GameObject("ECGGraph3");
			performanceGraph3.AddComponent("Camera");
			Camera cam3 = (Camera) performanceGraph3.GetComponent("Camera");
			cam3.clearFlags = CameraClearFlags.Nothing;
			performanceGraph3.AddComponent("BarGraph");
			barGraph3 = (BarGraph) performanceGraph3.GetComponent("BarGraph");
			barGraph3.visible = true;
			barGraph3.titleText = "Your HR Max-Min at different breathing speeds.";
			barGraph3.titleRect = new Rect (40, 0, 400, 20);
			barGraph3.showTitle = true;
		
			barGraph3.showAxisXLabels = true;
			barGraph3.showAxisYLabels = true;
						
			// barGraph grid
			barGraph3.showGrid = true;
			barGraph3.gridColor = new Color(1,1,1,0.6f);
			barGraph3.barColor = new UnityEngine.Color(1.0f, 0.1f, 0.1f, 1.0f);


			performanceGraph4 = new UnityEngine.GameObject("ECGGraph4");
			performanceGraph4.AddComponent("Camera");
			Camera cam4 = (Camera) performanceGraph4.GetComponent("Camera");
			cam4.clearFlags = CameraClearFlags.Nothing;
			performanceGraph4.AddComponent("BarGraph");
			barGraph4 = (BarGraph) performanceGraph4.GetComponent("BarGraph");
			barGraph4.visible = true;
			// The fourth graph shows raw coherence or highest LF peak power, matching the scaling
			// branch chosen in PassUpdate.
			if(usingCoherence)
				barGraph4.titleText = "Your Raw Coherence Value at different breathing speeds.";
			else
				barGraph4.titleText = "Your Highest LF Peak Power at different breathing speeds.";

			barGraph4.titleRect = new Rect (40, 0, 400, 20);
			barGraph4.showTitle = true;
		
			barGraph4.showAxisXLabels = true;
			barGraph4.showAxisYLabels = true;
						
			// barGraph grid
			barGraph4.showGrid = true;
			barGraph4.gridColor = new Color(1,1,1,0.6f);
			barGraph4.barColor = new UnityEngine.Color(1.0f, 0.1f, 0.1f, 1.0f);
		}
	
		// By this point breathInfoReceived is already set, so this nested PassUpdate returns
		// without doing any work.
		PassUpdate ();
	}
	
	/// <summary>
	/// Sizes the graph areas and sets the message text; graph rects are only pushed to the graphs
	/// once data has arrived, because the graphs do not exist before InitBarGraph.
	/// </summary>
	public override void LayoutPage()
	{
		if(isClinical)
		{
			GraphLayoutImpl.instance.PageNav.LayoutAll(textBoxRect, mainContentRect, titleRect, textMargin);
	
			graphRect = Calc.RectToGUI( Calc.SizeRectInRect( mainContentRect, 1f, 0.9f, Calc.Align.TopCenter, new Vector2(0f,0f), 0f ) );
	
			textBoxRect.height = mainContentRect.height;
			textBoxRect.y = mainContentRect.y;
	
			// The content area is cut into four equal rows, stacked top to bottom as HR Max-Min,
			// the main graph, LF / Other and then the peak graph.
			graphRect.height = graphRect.height / 4f;

			graphRect3 = graphRect;
			
			// graphRect3 keeps the top row and graphRect moves down one row for the main graph.
			graphRect = graphRect3;
			graphRect.y += graphRect.height;
	
			graphRect2 = graphRect;
			graphRect2.y += graphRect.height;

			// With coherence the LF / Other graph is hidden, so the fourth graph starts from the
			// main row and lands in the third row instead of the fourth.
			if(usingCoherence)
				graphRect4 = graphRect;
			else
				graphRect4 = graphRect2;
			
			graphRect4.y += graphRect.height;
	
			// Lower the size of the textbox text:
			textBoxTextStyle.font = (Font) Resources.Load("Fonts/DIN 20");
		}
		else
		{
			// Outside clinical mode there is one graph, sized at 40% of the content width so it
			// keeps its shape; a width of 800 gives a height of 320 before the margin is removed.
			float heightOfGraph = mainContentRect.width * 0.4f;
			graphRect = new Rect (mainContentRect.x, 
			                      mainContentRect.y, 
			                      mainContentRect.width, 
			                      heightOfGraph);
			graphRect = Calc.ShrinkRect(graphRect, textMargin);
		}

		titleText = "Your optimal breathing speed";

		if(!ActiveUser.instance.IsDirectedFromMMenu())
		{
			mainText = "Click next to continue";
		}

		// PassUpdate always leaves optimalBreathRateFound false after it processes the data, so a
		// layout run after data arrives takes the breathInfoReceived branch.
		if (optimalBreathRateFound)
		{
			if(!isClinical)
				textBoxText = string.Format("Your optimal breath rate is most smooth, is {0} {1}.\n\nThe pacer will now display at this pace.", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
			// The chosen pace is sent to the server only when a client exists and reports a
			// connection.
			if( SVClient.instance != null && SVClient.instance.IsConnected() )
			{
				SVClient.instance.SVSetBreathTime(optimalSecondsPerBreath, 1);	
			}
		}
		else if (breathInfoReceived)
		{
			// Graph rects are set here and not in InitBarGraph, so a later layout pass can resize
			// existing graphs.
			barGraph.graphRect = Calc.RectToGUI( graphRect );
			barGraph.LayoutAll();

			if(isClinical)
			{
				barGraph2.graphRect = Calc.RectToGUI( graphRect2 );
				barGraph2.LayoutAll();
				
				barGraph3.graphRect = Calc.RectToGUI( graphRect3 );
				barGraph3.LayoutAll();
				
				barGraph4.graphRect = Calc.RectToGUI( graphRect4 );
				barGraph4.LayoutAll();
			}

			if( !isClinical )
				textBoxText = string.Format("Your personal optimal breath rate, the rate at which your heart rate is most smooth, is {0} {1}.\n\nThe breath pacer will now use this rate, helping you achieve the breathing rate at which your body is the most relaxed.", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
		}
		else
		{
			textBoxText = "We are determining your optimal breathing speed. \n\n Please wait...";
		}
	}
	
	public override void PassOnGUIPage()
	{
		// nothing happens
	}


	public override void CleanupPage() {
		base.CleanupPage ();

		// The three clinical graphs exist only when isClinical was true while InitBarGraph ran, so
		// they are destroyed only under that flag.
		if(performanceGraph != null && performanceGraph != null )
		{
			UnityEngine.Object.Destroy(performanceGraph);

			if(isClinical)
			{
				UnityEngine.Object.Destroy(performanceGraph2);
				UnityEngine.Object.Destroy(performanceGraph3);
				UnityEngine.Object.Destroy(performanceGraph4);
			}
		}
	}

	/// <summary>
	/// The first call with a user present sends the request; later calls check
	/// IsBreathRateInfoReceived, and the first one that sees true does everything below exactly
	/// once.
	/// </summary>
	public override void PassUpdate()
	{
		if( ActiveUser.instance != null )
		{
			if(!optimalBreathRateFound && !breathInfoReceived)
			{
				if(!breathInfoRequested)
				{
					Debug.Log ("info requested.");
					ActiveUser.instance.RequestBreathRateInfo();
					breathInfoRequested = true;
				}
				else if( ActiveUser.instance.IsBreathRateInfoReceived() )
				{
					Debug.Log("info received.");

					// Set before the data is checked, so an empty or null result still ends the
					// polling; in that case nothing is plotted and no layout call is made from
					// here.
					breathInfoReceived = true;
					
					if(ActiveUser.instance.breathSessionInfoArray != null && ActiveUser.instance.breathSessionInfoArray.Count > 0)
					{
						float[] coherence = new float[ActiveUser.instance.breathSessionInfoArray.Count];
						float[] plotLF = new float[ActiveUser.instance.breathSessionInfoArray.Count];
						float[] plotRng = new float[ActiveUser.instance.breathSessionInfoArray.Count];
						float[] plotPk = new float[ActiveUser.instance.breathSessionInfoArray.Count];
						
						string[] labelsX = new string[ActiveUser.instance.breathSessionInfoArray.Count];
					
						int i = 0;
						
						float highestCoherence = 0f;
						optimalBreathRateFound = ActiveUser.instance.IsOptimalBreathRateFound();
						// If a rate is already stored it is kept for the non-clinical result, and
						// the loop's best-smoothness search is switched off.
						optimalSecondsPerBreath = (optimalBreathRateFound) ? ActiveUser.instance.GetSecondsPerBreath() : -1f;

						// Minimums start at 100 and maximums at 0; each pace value, below the
						// matching max, is the session where that maximum was first reached.
						float plotLFMin = 100;
						float plotLFMax = 0;
						float plotRngMin = 100;
						float plotPkMin = 100;

						float spbHRRange = -1;

						float spbLFMax = -1;

						float maxHRRange = 0;

						float spbPeak = -1;

						float maxPeak = 0;

						float spbCoherence = -1;
						float maxCoherence = 0;
						
						// One pass fills a bar value and an X label per session and tracks every
						// maximum and minimum; i ends as the session count.
						foreach(ActiveUser.BreathSessionInfo info in ActiveUser.instance.breathSessionInfoArray)
						{
							coherence[i] = info.hrv;

							// Comparisons use strict >, so on a tie the earlier session keeps the
							// maximum.
							if(isClinical)
							{
								plotLF[i] = info.hrlfpabs;
								plotRng[i] = info.hrrange;
								plotPk[i] = info.hrhighestpeak;
								
								if(info.hrv > maxCoherence)
								{
									maxCoherence = info.hrv;
									spbCoherence = info.secondsPerBreath;
								}
								
								if(info.hrlfpabs > plotLFMax)
								{
									plotLFMax = info.hrlfpabs;
									spbLFMax = info.secondsPerBreath;
								}
								
								if(info.hrlfpabs > plotLFMax)
								{
									plotLFMax = info.hrlfpabs;
									spbLFMax = info.secondsPerBreath;
								}
								
								if(info.hrlfpabs < plotLFMin)
								{
									plotLFMin = info.hrlfpabs;
								}
								
								if(info.hrrange > maxHRRange)
								{
									maxHRRange= info.hrrange;
									spbHRRange = info.secondsPerBreath;
								}
								
								if(info.hrrange < plotRngMin)
								{
									plotRngMin = info.hrrange;
								}
								
								if(info.hrhighestpeak > maxPeak)
								{
									maxPeak= info.hrhighestpeak;
									spbPeak = info.secondsPerBreath;
								}
								
								if(info.hrhighestpeak < plotPkMin)
								{
									plotPkMin = info.hrhighestpeak;
								}
							}

							// assign label
							if(ActiveUser.instance.IsBreathsPerMinute)
								labelsX[i] = string.Format("{0} breaths", ActiveUser.instance.GetBPMStringIfNeeded(info.secondsPerBreath));
							else
								labelsX[i] = string.Format("{0} seconds", info.secondsPerBreath);
							
							// Uses >=, so on a tie the later session wins; smoothness values 0.4,
							// 0.7, 0.7 at 4, 5 and 6 seconds pick 6. If every value is below zero
							// the pace stays -1.
							if( info.hrv >= highestCoherence && !optimalBreathRateFound)
							{
								highestCoherence = info.hrv;
								optimalSecondsPerBreath = info.secondsPerBreath;
							}
						
							++i;
						}

						// Second pass finds the largest HR range and smoothness values that differ
						// from the maxima, as runners-up; sessions exactly equal to a maximum are
						// skipped.
						float nearestMaxPeak = 0;
						float nearestMaxPeakSPB = -1;
						float nearestMaxRng = 0;
						float nearestMaxRngSPB = -1;

						if(isClinical)
						{
							foreach(ActiveUser.BreathSessionInfo info in ActiveUser.instance.breathSessionInfoArray)
							{
								// Ranges 20, 14 and 20 give a runner-up of 14, because both
								// sessions at 20 are excluded.
								if(info.hrrange > nearestMaxRng && info.hrrange != maxHRRange)
								{
									nearestMaxRng= info.hrrange;
									nearestMaxRngSPB = info.secondsPerBreath;
								}

								if(info.hrv > nearestMaxPeak && info.hrv != maxCoherence)
								{
									nearestMaxPeak = info.hrv;
									nearestMaxPeakSPB = info.secondsPerBreath;
								}
							}

							// True when the top HR range beats the runner-up by more than 25%: a
							// max of 20 against 14 gives 15 > 14.
							bool mostSmoothAndAlligned = (maxHRRange * 0.75f > nearestMaxRng);
							// True when smoothness and HR range peak at the same pace.
							bool miscAligned = (spbCoherence == spbHRRange);
							// True when top smoothness beats its runner-up by more than 15%: a max
							// of 10 against 8 gives 8.5 > 8.
							bool away = (maxCoherence * 0.85f > nearestMaxPeak);

							// The checks run in order (clear HR range lead, then shared peak, then
							// clear smoothness lead, then the rest), and the first that holds sets
							// the clinical pace.
							textBoxText = "Your personal optimal breath rate is ";

							if(mostSmoothAndAlligned)
							{
								optimalSecondsPerBreath = spbHRRange;
								textBoxText += string.Format("{0} {1}.\n\nYour HR Max-Min is much greater at this pace than any other. ", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
								
								if(miscAligned)
								{
									textBoxText += string.Format("Your " + ProjectSettings.Instance.SmoothnessWord + " is also greatest at this pace.");
								}
								else
								{
									textBoxText += string.Format("\n\nYour " + ProjectSettings.Instance.SmoothnessWord + " is greatest at {0} {1}, so you can also try breathing at this rate.", ActiveUser.instance.GetBPMStringIfNeeded(spbCoherence), ActiveUser.instance.GetSecondsPerBreathLabel());
								}
							}
							else if(miscAligned)
							{
								optimalSecondsPerBreath = spbHRRange;
								textBoxText += string.Format("{0} {1}.\n\nYour HR Max-Min and " + ProjectSettings.Instance.SmoothnessWord + " are both greatest at this pace than any other. ", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
							}
							else if(away)
							{
								// When the smoothness peak falls on the runner-up HR range pace,
								// that pace is suggested instead of the top HR range pace.
								if(spbCoherence == nearestMaxRngSPB)
								{
									optimalSecondsPerBreath = nearestMaxRngSPB;
									textBoxText += string.Format("{0} {1}.\n\nYour HR Max-Min are about the same for both {0} {1} and {2} {1} but your " + ProjectSettings.Instance.SmoothnessWord + " is much greater at {0} {1} so we suggest breathing at {0} {1} even though your HR Max-Min is slightly greater at {2} {1}.", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel(), ActiveUser.instance.GetBPMStringIfNeeded(spbHRRange));
								}
								else
								{
									optimalSecondsPerBreath = spbHRRange;
									textBoxText += string.Format("{0} {1}. Your HR Max-Min is greater at this pace than any other. ", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
									
									textBoxText += string.Format("\n\nYour " + ProjectSettings.Instance.SmoothnessWord + " is much greater at {0} {1}, so you can also try breathing at this rate.", ActiveUser.instance.GetBPMStringIfNeeded(spbCoherence), ActiveUser.instance.GetSecondsPerBreathLabel());
								}
							}
							else
							{
								optimalSecondsPerBreath = spbHRRange;
								textBoxText += string.Format("{0} {1}. Your HR Max-Min is greater at this pace than any other. ", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
								
								textBoxText += string.Format("\n\nYour " + ProjectSettings.Instance.SmoothnessWord + " is greatest at {0} {1}, so you can also try breathing at this rate.", ActiveUser.instance.GetBPMStringIfNeeded(spbCoherence), ActiveUser.instance.GetSecondsPerBreathLabel());
							}

							// The review wording leaves the pacer alone; otherwise the message
							// says the pacer now uses the chosen pace.
							if(PageOptimalBreathRate.isReview)
							{
								textBoxText += string.Format("\n\nThe breath pacer can be adjusted to this rate using the +/- buttons on the pacer.", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
							}
							else
							{
								textBoxText += string.Format("\n\nThe breath pacer will now use {0} {1}. You can adjust this rate at any time using the +/- buttons on the pacer.", ActiveUser.instance.GetBPMStringIfNeeded(optimalSecondsPerBreath), ActiveUser.instance.GetSecondsPerBreathLabel());
							}

							if(usingCoherence)
								textBoxText += "\n\nThe emWave coherence score is derived from the wider ranged Raw Coherence Value, also known as the Entrainment Parameter.  The higher the Entrainment Parameter is, the higher the coherence (coherence is similar to smoothness).";
							else
								textBoxText += "\n\nLF / Other and Highest LF Peak are also displayed for clinicians determining optimal breathing using these methods.";

							Debug.Log("spbsmooth:" + spbCoherence + " spbhrrange:" + spbHRRange + " spbhrrange2:" + nearestMaxRngSPB + " maxhrrange:" + maxHRRange + " maxhrrange2:" + nearestMaxRng + " maxsmooth:" + maxCoherence + " maxsmooth2:" + nearestMaxPeak);
						}

						// Only a first-time result is sent to the server and saved to the user; an
						// existing stored rate is not overwritten.
						if(!optimalBreathRateFound)
						{
							SVClient.instance.SVSetBreathTime(optimalSecondsPerBreath, 1);
							ActiveUser.instance.SetOptimalBreathTime(optimalSecondsPerBreath);
						}
						else
						{
							// Cleared so that LayoutPage shows the graphs and does not take its
							// stored-rate branch.
							optimalBreathRateFound = false;	
						}

						// Graphs are built only now, because the clinical graphs and their titles
						// depend on isClinical and usingCoherence, and the bars need the finished
						// arrays.
						InitBarGraph();
						
						barGraph.setAxisLabelsX(labelsX, i);
						barGraph.setBars(coherence, i, 0.7f);
						barGraph.visible = true;

						if(isClinical)
						{
							string[] labelsY2 = new string[5];
							
							float tempMax;
							float tempMin;
							
							tempMax = plotLFMax;
							tempMin = plotLFMin;
							
							// The axis floor sits 10% of the span below the minimum, clamped at 0,
							// so the smallest bar stays visible; LF from 2 to 12 gives a floor of
							// 1, a span of 11 and labels 1.00, 6.50 and 12.00.
							float range = tempMax - tempMin;
							tempMin -= range * 0.1f;
							if(tempMin < 0) tempMin = 0;
							
							range = tempMax - tempMin;
							
							labelsY2[0] = string.Format ("{0:0.00}", tempMin);
							labelsY2[1] = string.Empty;
							labelsY2[2] = string.Format ("{0:0.00}", tempMin + range * 0.5f);
							labelsY2[3] = string.Empty;
							labelsY2[4] = string.Format ("{0:0.00}", tempMax);
							
							i = 0;
							foreach(ActiveUser.BreathSessionInfo info in ActiveUser.instance.breathSessionInfoArray)
							{
								// Maps each value onto 0..1 between the floor and the max: 12
								// becomes 1.0 and 2 becomes about 0.09.
								plotLF[i] = (plotLF[i] - tempMin) / (range);
								++i;
							}
							
							barGraph2.setAxisLabelsY(labelsY2, 5);
							
							
							tempMax = maxHRRange;
							tempMin = plotRngMin;
							
							range = tempMax - tempMin;
							tempMin -= range * 0.1f;
							if(tempMin < 0) tempMin = 0;
							
							range = tempMax - tempMin;
							
							labelsY2[0] = string.Format ("{0:0.0}", tempMin);
							labelsY2[1] = string.Empty;
							labelsY2[2] = string.Format ("{0:0.0}", tempMin + range * 0.5f);
							labelsY2[3] = string.Empty;
							labelsY2[4] = string.Format ("{0:0.0}", tempMax);
							
							i = 0;
							foreach(ActiveUser.BreathSessionInfo info in ActiveUser.instance.breathSessionInfoArray)
							{
								plotRng[i] = (plotRng[i] - tempMin) / (range);
								++i;
							}
							
							barGraph3.setAxisLabelsY(labelsY2, 5);
							
							
							if(usingCoherence)
							{
								tempMax = maxPeak;
								tempMin = plotPkMin;
								
								range = tempMax - tempMin;
								tempMin -= range * 0.1f;
								if(tempMin < 0) tempMin = 0;
								
								range = tempMax - tempMin;
								
								labelsY2[0] = string.Format ("{0:0.0}", tempMin);
								labelsY2[1] = string.Empty;
								labelsY2[2] = string.Format ("{0:0.0}", tempMin + range * 0.5f);
								labelsY2[3] = string.Empty;
								labelsY2[4] = string.Format ("{0:0.0}", tempMax);
							}
							else
							{
								// Without coherence the peak values are scaled by 100 and shown as
								// percentages; the bars get the same scaling below so they match
								// the labels.
								tempMax = maxPeak * 100f;
								tempMin = plotPkMin * 100f;
								
								range = tempMax - tempMin;
								tempMin -= range * 0.1f;
								if(tempMin < 0) tempMin = 0;
								
								range = tempMax - tempMin;
								
								labelsY2[0] = string.Format ("{0:0.0}%", tempMin);
								labelsY2[1] = string.Empty;
								labelsY2[2] = string.Format ("{0:0.0}%", tempMin + range * 0.5f);
								labelsY2[3] = string.Empty;
								labelsY2[4] = string.Format ("{0:0.0}%", tempMax);
							}
							
							i = 0;
							foreach(ActiveUser.BreathSessionInfo info in ActiveUser.instance.breathSessionInfoArray)
							{
								if(usingCoherence)
									plotPk[i] = (plotPk[i] - tempMin) / (range);
								else
									plotPk[i] = (plotPk[i] * 100f - tempMin) / (range);
								
								++i;
							}
							
							barGraph4.setAxisLabelsY(labelsY2, 5);
							
							// i again equals the session count after the last normalising loop, so
							// it serves as the bar and label count.
							barGraph2.setAxisLabelsX(labelsX, i);
							barGraph2.setBars(plotLF, i, 0.7f);
							barGraph2.visible = true;
							
							barGraph3.setAxisLabelsX(labelsX, i);
							barGraph3.setBars(plotRng, i, 0.7f);
							barGraph3.visible = true;
							
							barGraph4.setAxisLabelsX(labelsX, i);
							barGraph4.setBars(plotPk, i, 0.7f);
							barGraph4.visible = true;

							// With coherence the LF / Other graph is hidden, and its row is used
							// by the fourth graph in LayoutPage.
							if(usingCoherence)
							{
								barGraph2.visible = false;
							}
						}
						
						// Lays out again now that the graphs exist, so their rects are set and the
						// final text is shown.
						LayoutPage();
					}
				}
			}
		}
	}
}
