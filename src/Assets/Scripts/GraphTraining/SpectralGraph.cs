/*
 * Draws a live bar graph of spectral data read from `SVClient`. Each update interval,
 * `OnGraphUpdate` copies the `Measurement` chosen by `measurementID` into `originalData` and sets
 * a calc flag. `RebuildData` then maps Y values into 0–1 in `rangedYData`, may widen the axes, and
 * sets a layout flag. During GUI, `BuildTransformedData` turns those values into pixel rectangles
 * and colours, which `OnGraphPostRender` draws with `GL`. The two bit-flag fields `calcFlags` and
 * `layoutFlags` carry work between these stages, so the data pass always runs in update and the
 * rectangle pass in GUI.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

public class SpectralGraph : GraphBase
{
	#region Protected types
	/// <summary>
	/// Orders boxed `Vector2` values by their x component alone, returning -1, 0 or 1.
	/// </summary>
	protected struct Vector2Comparer : System.Collections.IComparer
	{
		int System.Collections.IComparer.Compare(object x, object y)
		{
			float diff = ((Vector2)x).x - ((Vector2)y).x;

			return diff > 0f ? 1 : diff < 0f ? -1 : 0;
		}
	}

	/// <summary>
	/// Pending data work. `RangedData` asks for `rangedYData` to be recomputed; `ResetYAxisRange`
	/// also asks for the Y axis range to be found again from scratch.
	/// </summary>
	[System.FlagsAttribute]
	protected enum CalcFlags
	{
		None,
		RangedData = 1 << 0,
		ResetYAxisRange = 1 << 1,

		All = RangedData | ResetYAxisRange,
	}

	/// <summary>
	/// Pending layout work. `Bars` asks for the bar rectangles to be rebuilt; `NoDataMessage` asks
	/// for the message rectangle to be placed again.
	/// </summary>
	[System.FlagsAttribute]
	protected enum LayoutFlags
	{
		None,
		Bars = 1 << 0,
		NoDataMessage = 1 << 1,

		All = Bars | NoDataMessage,
	}
	#endregion

	#region Protected fields
	protected const int originalNoDataMessageFontSize = 20;
	/// <summary>
	/// Share of the graph's GUI width given to the no-data label; with a width of 200 the label is
	/// 140 wide.
	/// </summary>
	protected const float noDataMessagePercentWidth = 0.7f;

	protected Color barColor = new Color(1.0f, 0.5f, 0.0f, 1.0f);
	protected Color barBorderColor = Color.clear;
	protected bool showBarBorders = true;
	protected float barSpacing;
	/// <summary>
	/// Fraction of the graph height used by bars, centred vertically. At 0.8 a normalised 0 maps to
	/// 0.1 and a 1 maps to 0.9.
	/// </summary>
	protected float vertScale = 1.0f;
	/// <summary>
	/// Raw (x, y) samples from the last spectral measurement. They are reused when the sample count
	/// is unchanged, and are null when no data is present.
	/// </summary>
	protected Vector2[] originalData;
	/// <summary>
	/// Y values normalised into 0–1 against the current Y axis, one per `originalData` entry.
	/// </summary>
	protected float[] rangedYData;
	/// <summary>
	/// Bar rectangles relative to `graphRect`, in pixels. Each has its own pair of bottom and top
	/// gradient colours.
	/// </summary>
	protected Rect[] transformedData;
	protected Color[] gradientFromColors;
	protected Color[] gradientToColors;
	protected CalcFlags calcFlags = CalcFlags.None;
	protected LayoutFlags layoutFlags = LayoutFlags.All;
	protected bool preRangedY = true;
	protected string measurementID = string.Empty;
	protected int fixedBarCount = 0;
	protected bool isNoDataMessageVisible = true;
	protected string noDataMessage = string.Empty;
	protected Font originalNoDataMessageFont = null;
	protected GUIStyle noDataMessageStyle = new GUIStyle();
	protected int noDataMessageFontSize = originalNoDataMessageFontSize;
	protected Rect noDataMessageRect = new Rect(0f, 0f, 0f, 0f);
	protected float measurementMax = 1.0f;
	protected float measurementMin = 0.0f;
	#endregion

	#region Public interface
	/// <summary>
	/// Starts the X axis at 0..0 so that `RebuildData` sets it from the data. Clearing the
	/// initial-axis flags stops the base from treating these values as user-set limits.
	/// </summary>
	public SpectralGraph() : base()
	{
		Vector2 min = base.AxisMin;
		min.x = 0.0f;
		base.AxisMin = min;

		Vector2 max = base.AxisMax;
		max.x = 0.0f;
		base.AxisMax = max;

		hasInitialAxisMax = false;
		hasInitialAxisMin = false;
		noDataMessageStyle.normal.textColor = Color.white;
	}

	public override bool AutoAdjustsYAxisRange
	{
		get
		{
			return base.AutoAdjustsYAxisRange;
		}
		// Turning auto-adjust on sets both calc flags, so the next rebuild finds the Y range again
		// from the data. Turning it off restores the initial Y range; the `AxisMin` and `AxisMax`
		// setters then mark the data for re-normalising.
		set
		{
			if (base.AutoAdjustsYAxisRange != value)
			{
				base.AutoAdjustsYAxisRange = value;

				if (base.AutoAdjustsYAxisRange == true)
				{
					calcFlags |= CalcFlags.All;
				}
				else
				{
					// Clear the range out and reset it.
					ClearCalcFlag(CalcFlags.ResetYAxisRange);
					Vector2 min = AxisMin;
					min.y = initialAxisMin.y;
					AxisMin = min;

					Vector2 max = AxisMax;
					max.y = initialAxisMax.y;
					AxisMax = max;
				}
			}
		}
	}

	/// <summary>
	/// Every axis change marks the data dirty, because `rangedYData` is normalised against the axis
	/// limits.
	/// </summary>
	public override Vector2 AxisMin
	{
		get
		{
			return base.AxisMin;
		}
		set
		{
			base.AxisMin = value;

			calcFlags |= CalcFlags.RangedData;
		}
	}

	public override Vector2 AxisMax
	{
		get
		{
			return base.AxisMax;
		}
		set
		{
			base.AxisMax = value;

			calcFlags |= CalcFlags.RangedData;
		}
	}

	/// <summary>
	/// Only matters when `PreRangedY` is true. A change then marks the data dirty, since samples
	/// are scaled between `MeasurementMin` and `MeasurementMax`.
	/// </summary>
	public float MeasurementMax
	{
		get
		{
			return measurementMax;
		}
		set
		{
			if (!Mathf.Approximately(measurementMax, value))
			{
				measurementMax = value;
				if (preRangedY == true)
				{
					calcFlags |= CalcFlags.RangedData;
				}
			}
		}
	}

	public float MeasurementMin
	{
		get
		{
			return measurementMin;
		}
		set
		{
			if (!Mathf.Approximately(measurementMin, value))
			{
				measurementMin = value;
				if (preRangedY == true)
				{
					calcFlags |= CalcFlags.RangedData;
				}
			}
		}
	}

	public string NoDataMessage
	{
		get
		{
			return noDataMessage;
		}
		// A changed message only re-places the label at the next GUI pass; visibility is still set
		// by whether data has arrived.
		set
		{
			if (noDataMessage != value)
			{
				noDataMessage = value;
				layoutFlags |= LayoutFlags.NoDataMessage;
			}
		}
	}

	public Color NoDataMessageTextColor
	{
		get
		{
			return noDataMessageStyle.normal.textColor;
		}
		set
		{
			noDataMessageStyle.normal.textColor = value;
		}
	}

	/// <summary>
	/// When true, incoming Y values are treated as 0–1 fractions of the measurement range. When
	/// false, they are used as they are.
	/// </summary>
	public bool PreRangedY
	{
		get
		{
			return preRangedY;
		}
		set
		{
			if (preRangedY != value)
			{
				calcFlags |= CalcFlags.RangedData;
				preRangedY = value;
			}
		}
	}

	public string MeasurementID
	{
		get
		{
			return measurementID;
		}
		set
		{
			measurementID = value;
		}
	}

	public Color BarColor
	{
		get
		{
			return barColor;
		}
		set
		{
			barColor = value;
		}
	}

	public Color BarBorderColor
	{
		get
		{
			return barBorderColor;
		}
		set
		{
			barBorderColor = value;
		}
	}

	public bool ShowBarBorders
	{
		get
		{
			return showBarBorders;
		}
		set
		{
			showBarBorders = value;
		}
	}

	public float BarSpacing
	{
		get
		{
			return barSpacing;
		}
		set
		{
			barSpacing = value;
		}
	}

	public int FixedBarCount
	{
		get
		{
			return fixedBarCount;
		}
		// Negative values are stored as 0, and 0 means one bar per sample. Any change forces the
		// bars to be rebuilt.
		set
		{
			if (fixedBarCount != value)
			{
				fixedBarCount = value;
				if (fixedBarCount < 0)
				{
					fixedBarCount = 0;
				}
				layoutFlags |= LayoutFlags.Bars;
			}
		}
	}
	#endregion

	#region Protected members
	/// <summary>
	/// Runs every frame. The timer only advances while recording, and new data is only fetched when
	/// the timer passes `updateInterval` and the graph is not paused. A missing `measurementID` or
	/// a non-spectral measurement leaves the previous data in place.
	/// </summary>
	protected override void OnGraphUpdate()
	{
		base.OnGraphUpdate();

		// Update our timer.
		// I don't use invokerepeating because it uses unity time,
		// and that stops when paused.
		if (recording == true)
		{
			updateTimer += Time.deltaTime;
		}

		// If enough time has passed, update.
		if ((updateTimer > updateInterval) && (paused == false) && (recording == true))
		{
			bool isConnected = (SVClient.instance != null) && SVClient.instance.IsConnected();

			if (isConnected == true)
			{
				Dictionary<string, Measurement> measurements = SVClient.instance.GetMeasurements();
				Measurement vector = null;
				if (measurements.TryGetValue(measurementID, out vector))
				{
					if (vector.isSpectral == true)
					{
						if (vector.spectral.Count > 0)
						{
							// Yay, we have data.
							isNoDataMessageVisible = false;
							// The arrays are only reallocated when the sample count changes, so
							// steady data reuses the same buffers.
							if ((originalData == null) || (originalData.Length != vector.spectral.Count))
							{
								originalData = new Vector2[vector.spectral.Count];
								rangedYData = new float[originalData.Length];
							}

							for (int i = 0; i < vector.spectral.Count; i++)
							{
								originalData[i] = (Vector2)vector.spectral[i];
							}

							calcFlags |= CalcFlags.RangedData;
						}
						else
						{
							// There is no data.
							originalData = null;
							rangedYData = null;
						}
					}
				}
			}

			// The timer is reset after each interval even when the client is disconnected, so the
			// next attempt waits a full interval.
			updateTimer = 0.0f;
		}

		// Pending data work runs here in the update step, before the GUI pass lays out the bars
		// from its results.
		if (calcFlags != CalcFlags.None)
		{
			ProcessCalcFlags();
		}
	}

	/// <summary>
	/// A new rectangle changes every pixel size, so both the bars and the message are laid out
	/// again.
	/// </summary>
	public override void Layout(Rect rect)
	{
		base.Layout(rect);
		layoutFlags |= LayoutFlags.All;
	}

	/// <summary>
	/// Each bar is drawn as a quad. The top two vertices take the "to" colour and the bottom two
	/// the "from" colour, which gives a vertical gradient. When the GUI is disabled, colours are
	/// multiplied by the disabled tint.
	/// </summary>
	protected override void OnGraphPostRender()
	{			
		base.OnGraphPostRender();

		if ((visible == true) && (transformedData != null))
		{
			// Save the current matrix, create an identity matrix,
			// draw the bars, and restore the matrix.
			GL.PushMatrix();
			GL.LoadPixelMatrix();

			// Draw the bars.
			for (int i = 0; i < transformedData.Length; i++)
			{
				Rect rect = transformedData[i];

				// Fill the bar.
				GL.Begin(GL.QUADS);

				GL.Color(guiEnabled == true ? gradientToColors[i] : disabledGUITintColor * gradientToColors[i]);
				GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y + rect.height, 0);
				GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y + rect.height, 0);

				GL.Color(guiEnabled == true ? gradientFromColors[i] : disabledGUITintColor * gradientFromColors[i]);
				GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y, 0);
				GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y, 0);

				GL.End();

				// The border as well.
				if (showBarBorders == true)
				{
					// An optional outline is drawn as four separate line segments around the same
					// rectangle.
					GL.Begin(GL.LINES);
					GL.Color(guiEnabled == true ? barBorderColor : disabledGUITintColor * barBorderColor);
					GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y + rect.height, 0);
					GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y, 0);

					GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y, 0);
					GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y, 0);

					GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y, 0);
					GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y + rect.height, 0);

					GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y + rect.height, 0);
					GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y + rect.height, 0);
					GL.End();
				}
			}

			GL.PopMatrix();
		}
	}

	/// <summary>
	/// Layout runs here instead of in `Layout`, so the rectangles use the axis limits that
	/// `RebuildData` left during the update step.
	/// </summary>
	protected override void OnGraphGUI()
	{
		base.OnGraphGUI();

		// Do we need to do layout? If so, do it now.
		// This will solve the issue of the ranges changing and
		// ordering being out of whack.
		if (layoutFlags != LayoutFlags.None)
		{
			ProcessLayoutFlags();
		}

		// Save off the enabled state.
		bool enabled = GUI.enabled;
		// `GUI.enabled` is only switched off when it was on and this graph is disabled, and it is
		// switched back on under the same condition.
		if ((enabled == true) && (guiEnabled == false))
		{
			GUI.enabled = false;
		}

		// Draw the NoDataMessage if needed.
		if ((visible == true) && (recording == true) && (isNoDataMessageVisible == true) && (noDataMessageRect.height > 0f))
		{
			GUI.Label(noDataMessageRect, noDataMessage, noDataMessageStyle);
		}

		base.OnPostGUI();

		// Restore the GUI state if we've changed it.
		if ((enabled == true) && (guiEnabled == false))
		{
			GUI.enabled = true;
		}
	}

	/// <summary>
	/// Normalises each sample's Y into `rangedYData` and grows the axes to fit the data. X is
	/// always found again from scratch; Y is only found again when `ResetYAxisRange` is set.
	/// Example: with `preRangedY` on, a measurement range of 0..100 and a Y axis of 0..50, a raw y
	/// of 0.25 becomes 25, then 0.5, then 0.5 after `vertScale` 1.
	/// </summary>
	private void RebuildData()
	{
		// Don't bother if we have no data, or if we haven't found new or durty data.
		if ((originalData == null) || (rangedYData == null) || (IsCalcFlagSet(CalcFlags.RangedData) == false))
		{
			return;
		}
		ClearCalcFlag(CalcFlags.RangedData);

		Vector2 min = AxisMin;
		Vector2 max = AxisMax;
		// X limits start inverted, so the first sample sets both of them.
		min.x = float.MaxValue;
		max.x = float.MinValue;

		if (IsCalcFlagSet(CalcFlags.ResetYAxisRange) == true)
		{
			min.y = float.MaxValue;
			max.y = float.MinValue;
			ClearCalcFlag(CalcFlags.ResetYAxisRange);
		}

		for (int i = 0; i < originalData.Length; i++)
		{
			Vector2 pos = originalData[i];
			float rangedY = pos.y;

			if (preRangedY == true)
			{
				// If the data is pre-ranged to be between 0 - 1, we map
				// that to our measurement max/min.
				rangedY = measurementMin + (measurementMax - measurementMin) * pos.y;
			}

			// A sample outside the current Y axis widens the range and raises `RangedData` again.
			// From then on this pass stores no values, and the recursive call at the end runs the
			// pass again with the widened axis.
			if (autoAdjustsYAxisRange == true)
			{
				if (rangedY < min.y)
				{
					min.y = rangedY;
					calcFlags |= CalcFlags.RangedData;
				}
				if (rangedY > max.y)
				{
					max.y = rangedY;
					calcFlags |= CalcFlags.RangedData;
				}
			}

			if (pos.x < min.x)
			{
				min.x = pos.x;
			}
			if (pos.x > max.x)
			{
				max.x = pos.x;
			}
				
			// We can stop if we have to start over.
			if (IsCalcFlagSet(CalcFlags.RangedData) == false)
			{
				// Normalising against the stored axis gives 0 at `axisMin.y` and 1 at `axisMax.y`.
				// Values outside are clamped, then squeezed by `vertScale` around the middle.
				rangedY = (rangedY - axisMin.y) / (axisMax.y - axisMin.y);
				rangedY = Mathf.Clamp01(rangedY);
				rangedY = rangedY * vertScale + (1f - vertScale) / 2f;
				rangedYData[i] = rangedY;
			}
		}

		// Force a destinct last tick.
		max.x += axisLabelInterval.x;

		// Only reset the min/max if they've changed to avoid invoking
		// the call to Layout().
		if ((Mathf.Approximately(axisMax.x, max.x) == false) || ((Mathf.Approximately(axisMax.y, max.y) == false)))
		{
			// The setters raise `RangedData` again, so changing an axis here also causes the
			// recursive pass below. In that pass the same limits compare equal and are not set
			// again.
			AxisMax = max;
		}
		if ((Mathf.Approximately(axisMin.x, min.x) == false) || ((Mathf.Approximately(axisMin.y, min.y) == false)))
		{
			AxisMin = min;
		}

		// The rectangles depend on the new normalised values, so they must be rebuilt at the next
		// GUI pass.
		layoutFlags |= LayoutFlags.Bars;

		if (IsCalcFlagSet(CalcFlags.RangedData) == true)
		{
			// Somebody set the range while we were doing the calcs. Recalc.
			RebuildData();
		}
	}

	/// <summary>
	/// Drops all data and bar arrays and shows the no-data message again until a spectrum arrives.
	/// </summary>
	public override void ResetAll()
	{
		base.ResetAll();

		isNoDataMessageVisible = true;
		originalData = null;
		rangedYData = null;
		transformedData = null;
		gradientFromColors = null;
		gradientToColors = null;
	}

	/// <summary>
	/// Supplies the bottom ("from") and top ("to") colours for one bar, given its X in data space
	/// and its normalised height. Here both are `barColor`, so bars are solid unless a subclass
	/// overrides this.
	/// </summary>
	protected virtual void GetColorsForBar(float x, float rangedY, out Color fromColor, out Color toColor)
	{
		fromColor = barColor;
		toColor = barColor;
	}

	/// <summary>
	/// Converts normalised data into pixel rectangles inside `graphRect`. With a fixed bar count,
	/// the graph is split into equal slots that are filled by averaging or interpolating samples.
	/// Otherwise there is one bar per sample, placed at that sample's X. The rectangle and colour
	/// arrays are reallocated whenever their length no longer matches the bar count.
	/// </summary>
	private void BuildTransformedData()
	{
		if (originalData != null)
		{
			if (transformedData == null)
			{
				if (fixedBarCount > 0)
				{
					transformedData = new Rect[fixedBarCount];
					gradientFromColors = new Color[fixedBarCount];
					gradientToColors = new Color[fixedBarCount];
				}
				else
				{
					transformedData = new Rect[originalData.Length];
					gradientFromColors = new Color[originalData.Length];
					gradientToColors = new Color[originalData.Length];
				}
			}
			else if ((fixedBarCount > 0) && (transformedData.Length != fixedBarCount))
			{
				transformedData = new Rect[fixedBarCount];
				gradientFromColors = new Color[fixedBarCount];
				gradientToColors = new Color[fixedBarCount];
			}
			else if ((fixedBarCount == 0) && (transformedData.Length != originalData.Length))
			{
				transformedData = new Rect[originalData.Length];
				gradientFromColors = new Color[originalData.Length];
				gradientToColors = new Color[originalData.Length];
			}

			if (fixedBarCount > 0)
			{
				// Here's where we handle fixedBarCount.

				// Get the range from the axes.
				float axisRangeX = axisMax.x - axisMin.x;
				// Get the number of pixels we have available
				// to us for the data.
				float width = (graphRect.width - barSpacing * 2 - (fixedBarCount - 1) * barSpacing) / fixedBarCount;
				// Convert width to graph space.
				float graphSpaceWidth = width / graphRect.width * axisRangeX;
				// Get the equivalent of our spacing in graph space.
				float graphSpaceSpacing = barSpacing / graphRect.width * axisRangeX;

				// Now, for every pixel we have available, calculate
				// a value for that space.
				float XValue = axisMin.x + graphSpaceSpacing;
				for (int i = 0; i < fixedBarCount; i++)
				{
					// Create the bar in pixel space.
					Rect rect = new Rect(barSpacing + (width + barSpacing) * i, 0f, width, 0f);

					// Find the first value that falls within this pixel space.
					// Capture some endpoints to use to interpolate through
					// the space as well, for those spaces with no transitions
					// between them.
					int leftIndex = -1;
					int rightIndex = -1;
					int internalIndex = -1;
					float leftX = float.MinValue;
					float closestX = float.MaxValue;
					float avgRangedY = 0f;
					int avgRangedYCount = 0;

					// One pass over all samples. It averages the samples inside the slot and
					// tracks the nearest sample to the left and to the right, for use when the
					// slot holds none.
					for (int j = 0; j < originalData.Length; j++)
					{
						Vector2 pos = originalData[j];

						if ((pos.x >= XValue) && (pos.x <= XValue + graphSpaceWidth))
						{
							avgRangedY += rangedYData[j];
							avgRangedYCount++;
						}

						if ((pos.x > leftX) && (pos.x < XValue))
						{
							leftX = pos.x;
							leftIndex = j;
						}

						if ((pos.x < closestX) && (pos.x > XValue + graphSpaceWidth))
						{
							closestX = pos.x;
							rightIndex = j;
						}
					}

					float rangedY;
					// An empty slot interpolates between its neighbours at its midpoint. A missing
					// side uses the axis limit with a value of 0, and with no neighbours at all
					// the bar height is 0.
					if ((internalIndex < 0) && (avgRangedYCount == 0))
					{
						if ((leftIndex >= 0) || (rightIndex >= 0))
						{
							float leftValue = 0f;
							float rightValue = 0f;

							if (leftIndex < 0)
							{
								leftX = axisMin.x;
								rightValue = rangedYData[rightIndex];
							}
							else if (rightIndex < 0)
							{
								leftValue = rangedYData[leftIndex];
								closestX = axisMax.x;
							}
							else
							{
								leftValue = rangedYData[leftIndex];
								rightValue = rangedYData[rightIndex];
							}

							// `t` places the slot midpoint between the left and right X. For
							// example, a left sample at 10, a right one at 20 and a midpoint of
							// 12.5 give t = 0.25.
							float t = (XValue + graphSpaceWidth / 2f - leftX) / (closestX - leftX);
							rangedY = (1 - t) * leftValue + t * rightValue;
						}
						else
						{
							rangedY = 0f;
						}
					}
					else if (internalIndex >= 0)
					{
						rangedY = rangedYData[internalIndex];
					}
					else
					{
						rangedY = avgRangedY / avgRangedYCount;
					}
					rect.height = graphRect.height * rangedY;

					// Save the entry.
					transformedData[i] = rect;

					GetColorsForBar(XValue + graphSpaceWidth / 2f, rangedY, out gradientFromColors[i],
						out gradientToColors[i]);

					// Step to the next pixel space.
					XValue += graphSpaceSpacing + graphSpaceWidth;
				}
			}
			else
			{
				// Calculate the range for the graph space.
				float axisRangeX = axisMax.x - axisMin.x;

				// Find the smallest distance between data points.
				float width = float.MaxValue;
				// The bar width is the smallest gap between neighbouring samples in pixels, minus
				// the spacing. The samples are taken in array order. With a single sample this
				// loop does not run and the width stays `float.MaxValue`.
				for (int i = 0; i < originalData.Length - 1; i++)
				{
					Vector2 pos1 = originalData[i];
					Vector2 pos2 = originalData[i + 1];

					// Convert to data space and subtract out the spacing.
					float spacedWidth = (pos2.x - pos1.x) / axisRangeX * graphRect.width - barSpacing;
					if (spacedWidth < width)
					{
						width = spacedWidth;
					}
				}

				for (int i = 0; i < originalData.Length; i++)
				{
					// Calculate the position in the range.
					Vector2 pos = originalData[i];

					// X is mapped linearly from the axis range onto the graph width, and the
					// height is the normalised Y times the graph height.
					Rect rect = new Rect((pos.x - axisMin.x) / axisRangeX * graphRect.width, 0f, width,
						rangedYData[i] * graphRect.height);

					GetColorsForBar(pos.x, rangedYData[i], out gradientFromColors[i], out gradientToColors[i]);

					transformedData[i] = rect;
				}
			}
		}
	}

	/// <summary>
	/// True only when every bit in `flag` is set, so `CalcFlags.All` needs both flags.
	/// </summary>
	protected bool IsCalcFlagSet(CalcFlags flag)
	{
		return (calcFlags & flag) == flag;
	}

	protected void ClearCalcFlag(CalcFlags flag)
	{
		calcFlags &= ~flag;
	}

	protected bool IsLayoutFlagSet(LayoutFlags flag)
	{
		return (layoutFlags & flag) == flag;
	}

	protected void ClearLayoutFlag(LayoutFlags flag)
	{
		layoutFlags &= ~flag;
	}

	protected void ProcessCalcFlags()
	{
		RebuildData();
	}

	/// <summary>
	/// Rebuilds the bars before placing the message, and clears each flag only after its own work
	/// has run.
	/// </summary>
	protected void ProcessLayoutFlags()
	{
		// Check to see if we need to recalculate the bar sizes.
		if (IsLayoutFlagSet(LayoutFlags.Bars) == true)
		{
			BuildTransformedData();
			ClearLayoutFlag(LayoutFlags.Bars);
		}

		if (IsLayoutFlagSet(LayoutFlags.NoDataMessage) == true)
		{
			LayoutNoDataMessage();
			ClearLayoutFlag(LayoutFlags.NoDataMessage);
		}
	}

	/// <summary>
	/// Loads the message font by size from `Resources`; a missing asset leaves the font null. That
	/// font is kept so the layout can start again from it each time.
	/// </summary>
	protected override void OnGraphStart()
	{
		base.OnGraphStart();

		noDataMessageFontSize = originalNoDataMessageFontSize;
		noDataMessageStyle.font =
			Resources.Load("Fonts/DIN " + noDataMessageFontSize.ToString()) as Font;
		originalNoDataMessageFont = noDataMessageStyle.font;

		noDataMessageStyle.wordWrap = true;
		noDataMessageStyle.alignment = TextAnchor.MiddleCenter;
	}

	/// <summary>
	/// Places the no-data label centred in the GUI rect, at 70% of the width. Its height comes from
	/// `Calc.CalcSize` fitted to that width, which also writes a size into `noDataMessageFontSize`.
	/// Once data has arrived, layout leaves the rectangle unchanged.
	/// </summary>
	protected void LayoutNoDataMessage()
	{
		// Set up the location of the NoDataMessage, but only if we need
		// to display it.
		if (isNoDataMessageVisible == true)
		{
			if (string.IsNullOrEmpty(noDataMessage) == true)
			{
				noDataMessageRect.height = 0;
			}
			else
			{
				noDataMessageRect = guiGraphRect;
				noDataMessageRect.width *= noDataMessagePercentWidth;

				noDataMessageStyle.font = originalNoDataMessageFont;
				noDataMessageRect.height =
					Calc.CalcSize(noDataMessageStyle, noDataMessage,
						new Vector2(noDataMessageRect.width, noDataMessageRect.height), originalNoDataMessageFontSize, out noDataMessageFontSize).y;
					
				noDataMessageRect.x = guiGraphRect.x + guiGraphRect.width / 2 - noDataMessageRect.width / 2;
				noDataMessageRect.y = guiGraphRect.y + guiGraphRect.height / 2 - noDataMessageRect.height / 2;
			}
		}
	}

	/// <summary>
	/// When auto-adjust is on, starting a run requests a fresh Y range, so stale limits from an
	/// earlier run are not kept.
	/// </summary>
	public override bool Run()
	{
		bool retVal = base.Run();

		if (AutoAdjustsYAxisRange == true)
		{
			calcFlags |= CalcFlags.All;
		}

		return retVal;
	}
	#endregion
}
