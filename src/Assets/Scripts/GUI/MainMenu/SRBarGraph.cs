/*
 * Draws a horizontally scrolling IMGUI bar chart with one bar per summary in SessionReview's
 * current set, each coloured by a quality band and sized against a Y-axis range. init builds
 * styles and textures, then CreateLabels sets up the Y axis and fills the bars array; layout then
 * turns mainRect into pixel geometry (bar width, grid texture, bar rects, label font size). Render
 * draws the background, grid, axis labels and visible bars inside a scroll view on every GUI pass,
 * and requests unloaded summaries for the visible range. OnSummaryBecomeAvailable swaps a
 * "loading..." bar for real data when it arrives. OnEnable subscribes to that event, rebuilds bar
 * textures and flags a relayout, while OnDisable unsubscribes and destroys the textures; init must
 * run before layout or Render.
 */
using UnityEngine;
using System;
using static Util;

/// <summary>
/// Unity adds a Camera to the GameObject if one is missing when this component is attached.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SRBarGraph : MonoBehaviour
{
	/// <summary>
	/// Per-bar state; rect is in scroll-view content coordinates. A non-empty text draws as one
	/// message inside the bar, while an empty text means the four label lines are laid out in
	/// textRect.
	/// </summary>
	private struct BarData
	{
		public string text;
		public TextAnchor alignment;
		public int fontSize;
		public Rect textRect;
		public Rect rect;
		public float heightPercent;
		public BarType type;
		public string dateTimeLabelText;
		public string lengthLabelText;
		public string gameLabelText;
		public string feedbackTypeLabelText;
		public Vector2 dateTimeLabelTextSize;
		public Vector2 lengthLabelTextSize;
		public Vector2 gameLabelTextSize;
		public Vector2 feedbackTypeLabelTextSize;

		/// <summary>
		/// Struct constructors must assign every field; type starts NotReady and heightPercent at 0
		/// until AssignBarType and AssignBarPercent run.
		/// </summary>
		public BarData(string _text, TextAnchor _alignment)
		{
			text = _text;
			alignment = _alignment;
			textRect = new Rect(0,0,0,0);
			fontSize = 0;
			rect = new Rect(0,0,0,0);
			dateTimeLabelText = string.Empty;
			lengthLabelText = string.Empty;
			gameLabelText = string.Empty;
			feedbackTypeLabelText = string.Empty;
			dateTimeLabelTextSize = new Vector2(0f, 0f);
			lengthLabelTextSize = new Vector2(0f, 0f);
			gameLabelTextSize = new Vector2(0f, 0f);
			feedbackTypeLabelTextSize = new Vector2(0f, 0f);
			heightPercent = 0f;
			type = BarType.NotReady;
		}

		/// <summary>
		/// Same as the other constructor but with the centre alignment used for "loading..." bars.
		/// </summary>
		public BarData(string _text)
		{
			text = _text;
			alignment = TextAnchor.MiddleCenter;
			textRect = new Rect(0,0,0,0);
			fontSize = 0;
			rect = new Rect(0,0,0,0);
			dateTimeLabelText = string.Empty;
			lengthLabelText = string.Empty;
			gameLabelText = string.Empty;
			feedbackTypeLabelText = string.Empty;
			dateTimeLabelTextSize = new Vector2(0f, 0f);
			lengthLabelTextSize = new Vector2(0f, 0f);
			gameLabelTextSize = new Vector2(0f, 0f);
			feedbackTypeLabelTextSize = new Vector2(0f, 0f);
			heightPercent = 0f;
			type = BarType.NotReady;
		}
	}

	/// <summary>
	/// Only Manual changes layout in GenerateAxisXLabel; the AutoSessionDate branch there reserves
	/// no height.
	/// </summary>
	public enum AxisXLabelType
	{
		Manual,
		AutoSessionDate
	};
	
	/// <summary>
	/// Values index barTexture and barTextureHover, so Count (4) is the array size rather than a
	/// bar state.
	/// </summary>
	enum BarType
	{
		Unsatisfactory,
		Satisfactory,
		Good,
		NotReady,
		Count
	};


	/// <summary>
	/// Band edges read by AssignBarType; each pair splits a metric into Unsatisfactory,
	/// Satisfactory and Good.
	/// </summary>
	private const float HRVTooLow = 0.3f;
	private const float HRVLow = 0.7f;
	private const float HRTooHigh = 90;
	private const float HRHigh = 60;
	private const float HRTooLow = 40;
	private const float TooLittleBreathTime = 7.5f;
	private const float LittleBreathTime = 9f;
	private const float SCLSTTooLow = 0.6f;
	private const float SCLSTLow = 0.85f;
	/// <summary>
	/// If the measured scroll speed is above this many bars per second, Render skips requesting
	/// summaries for the visible range.
	/// </summary>
	private const float maximalScrollingSpeedInBars = 3f;
	/// <summary>
	/// Fonts are loaded as "Fonts/DIN " plus a size, so a font resource must exist for every size
	/// the label fitting can shrink to.
	/// </summary>
	private const int originalBarLabelFontSize = 14;
	/// <summary>
	/// Source characters for the dateSuffixes table built in the static constructor.
	/// </summary>
	private const string abc = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

	#region Data
	/// <summary>
	/// The gap between stacked label lines is this fraction of the style's lineHeight.
	/// </summary>
	const float barLabelInterspacingPercent = 0.5f;

	/// <summary>
	/// Area set by the caller; layout floors it into graphRect and then narrows graphRect for the
	/// Y-label column.
	/// </summary>
	public Rect mainRect = new Rect(0f, 0f, 0f, 0f);
	private Rect graphRect = new Rect(0f, 0f, 0f, 0f);

	private GUIStyle textureStyle;

	public Vector2 axisLabelMargin = new Vector2(4f, 4f);

	private GUIStyle axisLabelStyleY;
	private GUIStyle axisLabelStyleX;
	private string[] labelsAxisY;
	private int numLabelsAxisY;
	private Rect[] labelAxisYRect;
	public bool axisYLabelsManual;
	public bool showAxisYLabels = true;

	private string[] labelsAxisX;
	private int numLabelsAxisX;
	private Rect[] labelAxisXRect;
	public bool showAxisXLabels = true;

	private Texture2D gridTexture;
	private int numGridLinesX = 1;
	private int numGridLinesY = 1;
	public float gridXProportionCoef = 1.5f;
	public Color gridColor = new Color(1f, 1f, 1f, 0.6f);

	/// <summary>
	/// Six bars plus five gaps exactly fill the graph width; any further bars make the content
	/// scroll.
	/// </summary>
	private int barsNumPerGraph = 6;

	private Texture2D[] barTexture = new Texture2D[(int)BarType.Count];
	private Texture2D[] barTextureHover = new Texture2D[(int)BarType.Count];

	/// <summary>
	/// Fraction of the graph width shared out among the gaps between the visible bars.
	/// </summary>
	private float barMarginSumPercentX = 0.05f;
	private GUIStyle barTextureStyle = new GUIStyle();

	/// <summary>
	/// PlaceBars overwrites this to just past the last bar, so the view opens scrolled to the right
	/// end.
	/// </summary>
	private Vector2 barScrollPos = new Vector2(90f, 0f);

	/// <summary>
	/// -1 means no bars; DrawBars draws nothing while the left index is negative.
	/// </summary>
	private int leftMostVisibleBarIndex = -1;
	private int rightMostVisibleBarIndex = -1;

	public AxisXLabelType typeAxisX;

	private int lastX;
	private int lastY;

	private float barWidth;
	private float barMarginX;
	private float scrollWidth;
	private float graphHeightScrollDelta;
	/// <summary>
	/// One size shared by all bar labels: layout resets it to 14, and it only shrinks as labels are
	/// fitted.
	/// </summary>
	private int barLabelFontSize = originalBarLabelFontSize;

	private float offsetY;
	private float offsetX;
	/// <summary>
	/// Y-axis range from SetupYAxis; AssignBarPercent maps values onto it.
	/// </summary>
	private float labelMax;
	private float labelMin;
	private BarData[] bars;
	private SessionReview.SummaryValue dataType;

	/// <summary>
	/// Tooltip text per bar (the value as a string), shown through GUI.Box in DrawBars.
	/// </summary>
	private string[] sessionNameCache;

	private bool disableBarBehaviour;

	/// <summary>
	/// Bars scrolled since the last one-second sample, and the resulting speed; scrollTimer is
	/// advanced in FixedUpdate.
	/// </summary>
	private float scrollingSpeedInBars = 0f;
	private float scrollAmountInBars = 0f;
	private float scrollTimer = 0f;

	/// <summary>
	/// Set by OnEnable so that the next Render runs layout first.
	/// </summary>
	bool needsLayout = false;

	private int repDateIndex;

	#endregion

	#region Init

	/// <summary>
	/// Styles must exist before CreateLabels and layout measure text. Textures are only filled here
	/// and are uploaded later by layout's Apply calls.
	/// </summary>
	public void init()
	{
		textureStyle = new GUIStyle();
		textureStyle.normal.background = (Texture2D)PlotGraph.BackgroundTexture;
		axisLabelStyleY = new GUIStyle();
		axisLabelStyleY.font = (Font)Resources.Load("Fonts/DIN 10");
		axisLabelStyleY.wordWrap = false;
		axisLabelStyleY.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		axisLabelStyleY.clipping = TextClipping.Overflow;
		axisLabelStyleY.alignment = TextAnchor.MiddleCenter;
		barTextureStyle.font = (Font)Resources.Load("Fonts/DIN " + barLabelFontSize.ToString());
		barTextureStyle.normal.textColor = new Color(0.96f, 0.96f, 0.96f, 1f);
		barTextureStyle.hover.textColor = new Color(1f, 1f, 1f, 1f);
		barTextureStyle.clipping = TextClipping.Overflow;
		barTextureStyle.alignment = TextAnchor.MiddleCenter;
		// GUIStyle is a class, so both names refer to one object, and the font set next applies to
		// the Y-axis labels too.
		axisLabelStyleX = axisLabelStyleY;
		axisLabelStyleX.font = (Font)Resources.Load("Fonts/DIN 14");

		for (int i = 0; i < (int)BarType.Count; i++)
		{
			barTexture[i] = null;
			barTextureHover[i] = null;
		}

		GenerateBarTextures();
		CreateLabels();
	}

	static readonly string[] dateSuffixes;

	/// <summary>
	/// Fills dateSuffixes with 52 single letters and then 52×52 two-letter pairs, 2756 entries in
	/// all: index 0 is "a", 51 is "Z", 52 is "aa" and 53 is "ab".
	/// </summary>
	static SRBarGraph()
	{
		dateSuffixes = new string[abc.Length + abc.Length * abc.Length];
		for (int i = 0; i < abc.Length; i++)
		{
			dateSuffixes[i] = abc[i].ToString();
		}
		int k = abc.Length;
		for (int i = 0; i < abc.Length; i++)
		{
			for (int j = 0; j < abc.Length; j++)
			{
				dateSuffixes[k++] = abc[i].ToString() + abc[j].ToString();
			}
		}
	}

	/// <summary>
	/// A summary with a Label becomes a single centred message. Without one, four label lines are
	/// built: date and time, length, game name and, under some conditions, feedback type.
	/// </summary>
	BarData CreateBar( SessionReview.Summary summary )
	{
		BarData bar = new BarData(summary.Label);

		if( bar.text == string.Empty )
		{
			DateTime date = summary.Date;
			// "M/d" and the "t" short-time pattern follow the current culture.
			string dtText = date.ToString("M/d");
			dtText += ' ';
			dtText += date.ToString("t"); // short time format
			bar.dateTimeLabelText = dtText;

			// Picks the largest whole unit: 7300 s becomes "2 hours", 150 s becomes "2 minutes"
			// and 59 s becomes "59 seconds".
			int durationInSeconds = Mathf.FloorToInt(summary.Duration);
			int durationInMinutes = durationInSeconds / 60;
			int durationInHours = durationInSeconds / 3600;
			string lengthText = string.Empty;
			if( durationInHours > 0 )
			{
				lengthText += durationInHours.ToString();
				lengthText += ( durationInHours > 1 ? " hours" : " hour" );
			}
			else if( durationInMinutes > 0 )
			{
				lengthText += durationInMinutes.ToString();
				lengthText += ( durationInMinutes > 1 ? " minutes" : " minute" );
			}
			else
			{
				lengthText += durationInSeconds.ToString();
				lengthText += ( durationInSeconds > 1 ? " seconds" : " second" );
			}
			bar.lengthLabelText = lengthText;
				
			bar.gameLabelText = summary.UserFriendlyName;

			// These defaults apply when no client is connected; in that case defaultFb stays
			// empty, so any summary with a non-empty FeedbackType gets a feedback label.
			SVClient.RunMode mode = SVClient.RunMode.Normal;
			bool isSimulation = false;
			bool isClinical = false;
			int feedbackTypeCount = 0;
			string defaultFb = string.Empty;
			if (SVClient.instance != null && SVClient.instance.IsConnected())
			{
				mode = SVClient.instance.GetRunMode();
				isSimulation = SVClient.instance.IsSimulation;
				isClinical = SVClient.instance.mClinicalVersion;
				FeedbackTypes feedbackTypes = SVClient.instance.GetFeedbackTypes();
				feedbackTypeCount = feedbackTypes.GetCount();
				defaultFb = feedbackTypes.DefaultFeedbackType;
			}

			string activeFeedbackTypeName = defaultFb;
			
			// The feedback line is shown in Review mode, in simulation, for clinical builds with
			// more than one feedback type, and otherwise only when the summary's type differs from
			// the default.
			if (mode == SVClient.RunMode.Review || isSimulation
				|| (isClinical && ((summary.FeedbackType != activeFeedbackTypeName && feedbackTypeCount < 2) || feedbackTypeCount > 1))
				|| (!isClinical && summary.FeedbackType != activeFeedbackTypeName))
			{
				// use the user friendly name if the summary data includes it. Otherwise, use the FB type.
				if (summary.FeedbackTypeUserFriendlyName != string.Empty)
				{
					bar.feedbackTypeLabelText = summary.FeedbackTypeUserFriendlyName;
				}
				else
				{
					bar.feedbackTypeLabelText = summary.FeedbackType;
				}
			}

			// Makes LayoutBarLabels align the label block to the bottom of the bar.
			bar.alignment = TextAnchor.LowerCenter;
		}

		return bar;
	}

	/// <summary>
	/// SetupYAxis must run before the bars are built, because AssignBarPercent divides by the range
	/// it sets. Any exception while filling the bars leaves bars null, which makes the graph Empty.
	/// </summary>
	void CreateLabels()
	{	
		int count = SessionReview.GetCurrentSummarySetSize();
						
		if( count > 0 )
		{
			SetupYAxis();
			// create bars
			bars = new BarData[count];

			sessionNameCache = new string[bars.Length];
								
			try // while populating info to bars
			{
				for(int i = 0; i < count; i++)
				{
					CreateLabel(i);
				}				
			}
			catch( System.Exception e ) // catch exception
			{
				Debug.Log(e.Message);
				bars = null;
			}
		}
		else // no data
		{
			bars = null;
		}  
	}

	/// <summary>
	/// For a state other than Ready, Requested or Pending, the slot keeps its default value before
	/// type and percent are assigned.
	/// </summary>
	void CreateLabel(int index)
	{
		SessionReview.Summary summary = SessionReview.GetSummaryFromCurrentSet(index);

		if( summary.CurrentState == SessionReview.Summary.State.Ready ) // information is available
		{				
			bars[index] = CreateBar( summary );
		}
		else if( summary.CurrentState == SessionReview.Summary.State.Requested ) // requested but not in memory
		{				
			bars[index] = new BarData("loading...");
		}
		else if( summary.CurrentState == SessionReview.Summary.State.Pending ) // pending
		{				
			bars[index] = new BarData("loading...");
		}
			
		// Both calls fetch the summary again by index and write into the slot just filled.
		AssignBarType(index);
		AssignBarPercent(index);
	}
	#endregion

	#region "Monobehaviour Functions"
	
	public void SetDataType(SessionReview.SummaryValue _dataType)
	{
		dataType = _dataType;
	}
	
	/// <summary>
	/// Order matters: the bar width comes from the full floored width before GenerateAxisYLabel
	/// carves out the label column, Y labels are placed after the scrollbar strip is known, and the
	/// font is reset before PlaceBars shrinks it again.
	/// </summary>
	public void layout()
	{
		needsLayout = false;

		graphRect = mainRect;
		
		graphRect.x = Mathf.Floor(graphRect.x);
		graphRect.y = Mathf.Floor(graphRect.y);
		graphRect.width = Mathf.Floor(graphRect.width);
		graphRect.height = Mathf.Floor(graphRect.height);

		CalcBarWidth();
		
		GenerateAxisYLabel();
	
		if (Empty == false)
	   {
			// Example: with barWidth 95 and barMarginX 6, ten bars give 950 + 54 = 1004 px; once
			// that reaches the graph width, 16 px at the bottom are kept for the horizontal
			// scrollbar.
			scrollWidth = (bars.Length * barWidth + (bars.Length - 1) * barMarginX);
			if (scrollWidth >= graphRect.width)
			   graphHeightScrollDelta = 16;
			else
				graphHeightScrollDelta = 0;
		}
		else
		{
			scrollWidth = barWidth;
			graphHeightScrollDelta = 0;
		}
		
		PlaceAxisYLabel();
		
		GenerateGridTexture();
		DrawGridLines(ref gridTexture);

		barLabelFontSize = originalBarLabelFontSize;
		barTextureStyle.font = (Font)Resources.Load("Fonts/DIN " + barLabelFontSize.ToString());

		PlaceBars();
		
		CalculateVisibleBarRange();

		// SetPixel changes only reach the GPU when Apply is called, which covers the grid and the
		// bar textures rebuilt since the last layout.
		gridTexture.Apply();

		for (int f = 0; f < (int)BarType.Count; f++)
		{
			barTexture[f].Apply();
			barTextureHover[f].Apply();
		}
	}
	
	/// <summary>
	/// Sizes the texture to the plot area minus the scrollbar strip and clears it to transparent. A
	/// texture of 1048576 or more pixels is left uncleared.
	/// </summary>
	private void GenerateGridTexture()
	{
		if (gridTexture != null) {
			gridTexture.Resize((int)graphRect.width, (int)(graphRect.height - graphHeightScrollDelta), TextureFormat.ARGB32, false);
		} else {
			gridTexture = new Texture2D((int)graphRect.width, (int)(graphRect.height - graphHeightScrollDelta), TextureFormat.ARGB32, false);
		}

		int texSize = gridTexture.GetPixels().Length;
		if (texSize > 0 && texSize < 1048576)
		{
			Color[] colors = new Color[texSize];
			for(int f = 0; f < texSize; f++)	
			{	
				colors[f].r = 0f;
				colors[f].g = 0f;
				colors[f].b = 0f;
				colors[f].a = 0f;
			}		
			gridTexture.SetPixels(colors);
		}
	}
		
	/// <summary>
	/// Destroys the previous textures, then fills one 12×12 texture per BarType: red, blue and
	/// green at alpha 0.5 (0.8 for hover), and magenta at 0.3 and 0.6 for NotReady. layout applies
	/// them.
	/// </summary>
	private void GenerateBarTextures()
	{
		// Destroy all 4 bar textures
		for (int i = 0; i < (int)BarType.Count; i++)
		{
			if (barTexture[i] != null)
				UnityEngine.Object.Destroy(barTexture[i]);
			if (barTextureHover[i] != null)
				UnityEngine.Object.Destroy(barTextureHover[i]);
		}
		
		Texture2D t = null;
		Texture2D t2 = null;
		Color treshold = new Color(0f, 0f, 0f, 0f);
		Color thresholdH = treshold;
		
		for (int i = 0; i < (int)BarType.Count; i++)
		{
			t = new Texture2D(12, 12, TextureFormat.ARGB32, false);
			t2 = new Texture2D(12, 12, TextureFormat.ARGB32, false);

			switch ((BarType)i)
			{
				case BarType.Unsatisfactory:
					treshold = new Color(1f, 0f, 0f, 0.5f);
					thresholdH = new Color(1f, 0f, 0f, 0.8f);
					break;
				case BarType.Satisfactory:
					treshold = new Color(0f, 0f, 1f, 0.5f);
					thresholdH = new Color(0f, 0f, 1f, 0.8f);
					break;
				case BarType.Good:
					treshold = new Color(0f, 1f, 0f, 0.5f);
					thresholdH = new Color(0f, 1f, 0f, 0.8f);
					break;
				case BarType.NotReady:
					treshold = Color.magenta;
					treshold.a = 0.3f;
					thresholdH = Color.magenta;
					thresholdH.a = 0.6f;
					break;
			}
		
			for (int y = 0; y < t.height; y++)
			{
				for (int x = 0; x < t.width; x++)
				{
					t.SetPixel(x, y, treshold);
				}
			}

			barTexture[i] = t;

			for (int y = 0; y < t2.height; y++)
			{
				for (int x = 0; x < t2.width; x++)
				{
					t2.SetPixel(x, y, thresholdH);
				}
			}

			barTextureHover[i] = t2;
		}
	}
	
	/// <summary>
	/// "Aypqj" spans both ascenders and descenders, giving a single row height for all labels. The
	/// graph then shifts right by the widest label plus 2×axisLabelMargin.y; a 40 px label with a
	/// margin of 4 takes 48 px.
	/// </summary>
	private void GenerateAxisYLabel()
	{
		if (showAxisYLabels)
		{
			float maxHeight = axisLabelStyleY.CalcSize(new GUIContent("Aypqj")).y;
			float labelWidth = 0f;
			float maxLabelWidth = 0f;
			for (int i = 0; i < numLabelsAxisY; i++)
			{
				labelWidth = axisLabelStyleY.CalcSize(new GUIContent(labelsAxisY[i])).x;
				labelAxisYRect[i].width = labelWidth;
				labelAxisYRect[i].height = maxHeight;
				if (labelWidth > maxLabelWidth)
				{
					maxLabelWidth = labelWidth;
				}
			}
			float width = maxLabelWidth + (axisLabelMargin.y * 2);
			graphRect.width -= width;
			graphRect.x += width;
		}
	}
	
	/// <summary>
	/// For Manual labels each one gets an equal slice of the width, and the graph loses one label
	/// height plus 2×axisLabelMargin.x. DrawGridLines later recomputes numGridLinesX.
	/// </summary>
	private void GenerateAxisXLabel()
	{
		if (showAxisXLabels)
		{
			float height = 0f;
			if (typeAxisX == AxisXLabelType.Manual && numLabelsAxisX > 0)
			{
				numGridLinesX = numLabelsAxisX;

				axisLabelStyleX.font = (Font)Resources.Load("Fonts/DIN 14");
				float maxHeight = axisLabelStyleX.CalcSize(new GUIContent("Aypqj")).y;
				float c = axisLabelStyleX.CalcSize(new GUIContent("Abqjig")).y;
				
				for (int i = 0; i < numLabelsAxisX; i++)
				{
					labelAxisXRect[i].width = graphRect.width/numLabelsAxisX;
					labelAxisXRect[i].height = c;
				}
				height = c + (axisLabelMargin.x * 2);
			}
			else if (typeAxisX == AxisXLabelType.AutoSessionDate)
			{
			}
			graphRect.height -= height;
		}
	}
	
	/// <summary>
	/// Labels sit right-aligned against the graph's left edge, with their centres spread evenly
	/// from top to bottom. With 5 labels over a 200 px plot area the centres are at 0, 50, 100, 150
	/// and 200, so label 0 (labelMax) is at the top.
	/// </summary>
	private void PlaceAxisYLabel()
	{
		if (showAxisYLabels && numLabelsAxisY > 0)
		{
			for (int i = 0; i < numLabelsAxisY; i++)
			{
				labelAxisYRect[i].x = graphRect.x - labelAxisYRect[i].width - axisLabelMargin.x;
				labelAxisYRect[i].y = graphRect.y - (labelAxisYRect[i].height / 2) + ((float)i / ((float)numLabelsAxisY-1)) * (graphRect.height - graphHeightScrollDelta);
			}
		}
	}

	/// <summary>
	/// The first pass may shrink barLabelFontSize partway through. The second pass redoes every bar
	/// measured at a different size so that all labels share the final one.
	/// </summary>
	private void PlaceBars()
	{
		if (bars != null)
		{
			for (int i = 0; i < bars.Length; i++)
			{
				PlaceBar(i);
			}

			for (int i = 0; i < bars.Length; i++) // do this again so bars are consistent (in size of text)
			{
				if (bars[i].fontSize != barLabelFontSize)
				{
					LayoutBarLabels(i);
				}
			}

			barScrollPos.x = bars[ bars.Length-1 ].rect.x + barWidth + barMarginX;
		}
	}
	
	/// <summary>
	/// Splits the width into n+1 segments: at 500 px with 4 labels each segment is 100 px and the
	/// labels start at 50, 150, 250 and 350.
	/// </summary>
	private void PlaceAxisXLabel()
	{
		if (showAxisXLabels && numLabelsAxisX > 0)
		{
			float y = graphRect.y + (graphRect.height - graphHeightScrollDelta) + axisLabelMargin.x;
			float seg = graphRect.width / ((float)numLabelsAxisX + 1);
			for (int i = 0; i < numLabelsAxisX; i++)
			{
				labelAxisXRect[i].width = seg;
				labelAxisXRect[i].x = graphRect.x + ((float)i / ((float)numLabelsAxisX + 1)) * graphRect.width + (seg/2);
				labelAxisXRect[i].y = y;
			}
		}
	}

	/// <summary>
	/// Every visible bar reconfigures the shared barTextureStyle before drawing, since the
	/// backgrounds and colours depend on the bar's type and hover state.
	/// </summary>
	private void DrawBars()
	{
		if( leftMostVisibleBarIndex >= 0 )
		{
			for (int i = leftMostVisibleBarIndex; i <= rightMostVisibleBarIndex; i++)
			{
				float offset = 0f;
				barTextureStyle.alignment = (bars[i].text != string.Empty) ? bars[i].alignment : TextAnchor.MiddleCenter;
				barTextureStyle.normal.textColor = new Color(0.96f, 0.96f, 0.96f, 1f);
				barTextureStyle.normal.background = barTexture[(int)bars[i].type];
				barTextureStyle.hover.background = barTextureHover[(int)bars[i].type];

				// A short bar with text gets its hit and tooltip areas extended upward by the text
				// height minus the bar height: 20 px of text on a 10 px bar adds 10 px.
				if (bars[i].rect.height <= 16 && bars[i].text != string.Empty)
				{
					barTextureStyle.alignment = TextAnchor.LowerCenter;
					offset = barTextureStyle.CalcSize( new GUIContent(bars[i].text) ).y - bars[i].rect.height;
				}
				else if( bars[i].text == string.Empty && bars[i].rect.y > bars[i].textRect.y )
				{
					offset = bars[i].rect.y - bars[i].textRect.y;
				}

				// Making hover identical to normal removes the highlight, and clicks are ignored
				// in this branch.
				if (disableBarBehaviour || bars[i].type == BarType.NotReady)
				{
					barTextureStyle.hover.background = barTextureStyle.normal.background;
					barTextureStyle.hover.textColor = barTextureStyle.normal.textColor;
					DrawBar(i);
				}
				else
				{
					#region Logic
					barTextureStyle.hover.textColor = new Color(1f, 1f, 1f, 1f);
					// r adds the graph origin and the caller's offsets and subtracts the scroll
					// position for the mouse test, while titleRect stays in content coordinates
					// for the tooltip box.
					Rect r = new Rect(bars[i].rect.x + graphRect.x - barScrollPos.x + offsetX, bars[i].rect.y + graphRect.y - offset + offsetY, bars[i].rect.width, bars[i].rect.height + offset);
					Rect titleRect = new Rect(bars[i].rect.x, bars[i].rect.y - offset, bars[i].rect.width, bars[i].rect.height + offset);

					if (!disableBarBehaviour && Event.current.type == EventType.MouseDown)
					{
						if (Event.current.button == 0 && Calc.MouseInRect(r))
						{
							// Selects this summary before opening the review page, which shows it.
							SessionReview.SetCurrentSummary(i);
							MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
						}
					}
					else if (!disableBarBehaviour && Calc.MouseInRect(r))
					{
						barTextureStyle.normal.background = barTextureStyle.hover.background;
						barTextureStyle.normal.textColor = barTextureStyle.hover.textColor;
					}
					#endregion
					DrawBar(i);
					GUI.Box(titleRect, new GUIContent(string.Empty, sessionNameCache[i]), "label");
				}
			}
		}
	}
	
	/// <summary>
	/// Example: a 200 px tall canvas with 3 lines gets rows at 50, 100 and 150. The vertical count
	/// keeps cells near square: a 600 px width gives 600/50 = 12 columns at 600×i/13.
	/// </summary>
	private void DrawGridLines(ref Texture2D canvas)
	{
		// horizontal grid lines
		for (int i = 0; i < numGridLinesY; i++)
		{
			int y = (canvas.height * (i + 1)) / (numGridLinesY + 1);
			for (int x = 0; x < gridTexture.width; x++)
			{
				canvas.SetPixel(x, y, gridColor);
                canvas.SetPixel(x, y, gridColor);
			}
		}
		// vertical grid lines
		if (numGridLinesY > 0)
		{
			numGridLinesX = canvas.width/(canvas.height/(numGridLinesY+1));
			
			for (int i = 1; i < numGridLinesX + 1; i++)
			{
				int x = (canvas.width * i) / (numGridLinesX + 1);
				
				for (int y = 0; y < canvas.height; y++)
				{
					canvas.SetPixel(x, y, gridColor);
                    canvas.SetPixel(x, y, gridColor);
                }
			}
		}
	}
	
	private void Update()
	{
	
	}
			
	/// <summary>
	/// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so this timer follows physics
	/// time.
	/// </summary>
	private void FixedUpdate()
	{
		scrollTimer += Time.deltaTime;
	}
	
	/// <summary>
	/// The offsets are only used to build the mouse hit rectangle in DrawBars.
	/// </summary>
	public void Render(Vector2 offset, ref Rect scrollRect)
	{
		offsetX = scrollRect.x;
		offsetY = scrollRect.y - offset.y;
		Render();
	}
	
	/// <summary>
	/// The flag applies only to this call and is cleared afterwards.
	/// </summary>
	public void Render(bool _disableBarBehaviour)
	{
		disableBarBehaviour = _disableBarBehaviour;
		Render();
		disableBarBehaviour = false;
	}
	
	/// <summary>
	/// Drawing order is background, grid, axis labels and then the scrolled bars. The scroll view's
	/// outer rect includes the scrollbar strip, while its content height excludes it.
	/// </summary>
	public void Render()
	{
		if (needsLayout)
		{
			layout();
			needsLayout = false;
		}

		textureStyle.normal.background = (Texture2D)PlotGraph.BackgroundTexture;

		// draw background
		GUI.Label(new Rect(graphRect.x, graphRect.y, graphRect.width, graphRect.height - graphHeightScrollDelta), string.Empty, textureStyle);
		textureStyle.normal.background = gridTexture;

		// draw grid lines
		GUI.Label
		(
			new Rect
			(
				graphRect.x, 
				graphRect.y,
				graphRect.width, 
				graphRect.height - graphHeightScrollDelta
			), 
			string.Empty, 
			textureStyle
		);

		if (showAxisXLabels)
		{
			for (int i = 0; i < numLabelsAxisX; i++)
			{
				GUI.Label(labelAxisXRect[i], labelsAxisX[i], axisLabelStyleX);
			}
		}

		if (showAxisYLabels)
		{
			for (int i = 0; i < numLabelsAxisY; i++)
			{
				GUI.Label(labelAxisYRect[i], labelsAxisY[i], axisLabelStyleY);
			}
		}

		if (bars != null)
		{
			Vector2 previousScrollPosition = barScrollPos;

			barScrollPos = GUI.BeginScrollView(
				new Rect(graphRect.x, graphRect.y, graphRect.width, graphRect.height)
				, barScrollPos
				, new Rect(0f, 0f, scrollWidth, graphRect.height - graphHeightScrollDelta)
				, false
				, false
				);
		
			CalculateVisibleBarRange();

			{	// Keep track of how fast the user is scrolling
				// Example: moving 250 px with a bar pitch of 100 adds 2.5 bars. Once a second has
				// passed, the total divided by the timer gives the speed and both counters reset.
				float scrollAmount = Mathf.Abs(barScrollPos.x - previousScrollPosition.x);
				float scrollDistanceInBars = scrollAmount / (barWidth + barMarginX);
				scrollAmountInBars += scrollDistanceInBars;
		
				if (scrollTimer >= 1f)
				{
					scrollingSpeedInBars = scrollAmountInBars / scrollTimer;
					scrollTimer = 0f;
					scrollAmountInBars = 0f;
				}
			}

			// only request new bars if user is scrolling slow enough
			if( scrollingSpeedInBars <= maximalScrollingSpeedInBars )
			{ 
				// Requests the visible slice; the indices returned are shown as "loading..." until
				// OnSummaryBecomeAvailable replaces them.
				ImmutableList<int> toBeLoaded = SessionReview.RequestSummariesFromCurrentSet( 
					leftMostVisibleBarIndex, rightMostVisibleBarIndex-leftMostVisibleBarIndex+1 );
				for( int i = 0; i < toBeLoaded.Count; i++ )
				{
					bars[toBeLoaded[i]] = new BarData("loading...");
				}
			}

		#region UI stuff


			DrawBars();


		GUI.EndScrollView();
		#endregion
		}
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// True when there are no bars or no Y-axis labels. The setter does nothing.
	/// </summary>
	public bool Empty
	{
		get{ return !(bars != null && numLabelsAxisY > 0); }
		private set{}
	}

	public Rect GetGraphRect()
	{
		return graphRect;
	}

	void CalculateVisibleBarRange()
	{
		if( bars != null )
		{
			// The right edge is clamped to the last bar; the left index comes straight from the
			// scroll position.
			int first = GetBarIndexAtPosition( barScrollPos.x );
			int last = GetBarIndexAtPosition( barScrollPos.x + graphRect.width );
			if( last >= bars.Length )
				last = bars.Length-1;

			if( !(leftMostVisibleBarIndex == first && rightMostVisibleBarIndex == last ) )
			{
				leftMostVisibleBarIndex = first;
				rightMostVisibleBarIndex = last;
			}
		}
		else
		{
			leftMostVisibleBarIndex = -1;
			rightMostVisibleBarIndex = -1;
		}
	}

	/// <summary>
	/// Maps a content x to a bar slot, and a position in the gap after bar k returns k+1. With
	/// pitch 101 and margin 6, x=150 gives m 1.485 and bar 1, while x=198 gives coef 0.960 ≥ 0.941
	/// and bar 2.
	/// </summary>
	int GetBarIndexAtPosition( float x )
	{
		float m = x / (barWidth + barMarginX);
		float floor = Mathf.Floor(m);
		float marginPart =  barMarginX / (barWidth + barMarginX);
		float coef = m - floor;
		int retVal = 0;
		if( coef < 1f - marginPart )  
			retVal = Mathf.FloorToInt(m);
		else
			retVal = Mathf.CeilToInt(m);
		
		return retVal;
	}

	/// <summary>
	/// Copies the first _count entries, so _labels must hold at least that many. SetupYAxis keeps
	/// these strings only when axisYLabelsManual is set.
	/// </summary>
	public void setYAxisLabels(string[] _labels, int _count)
	{
		numLabelsAxisY = _count;
		labelsAxisY = new string[numLabelsAxisY];
		labelAxisYRect = new Rect[numLabelsAxisY];
		for (int i = 0; i < numLabelsAxisY; i++)
		{
			labelsAxisY[i] = _labels[i];
		}
	}
	
	public void setXAxisLabels(string[] _labels, int _count)
	{
		numLabelsAxisX = _count;
		labelsAxisX = new string[numLabelsAxisX];
		labelAxisXRect = new Rect[numLabelsAxisX];
		for (int i = 0; i < numLabelsAxisX; i++)
		{
			labelsAxisX[i] = _labels[i];
		}
	}

	/// <summary>
	/// Rebuilds the bars and Y axis from the current set but does not set needsLayout, so bar rects
	/// change only when layout runs.
	/// </summary>
	public void ResetReview()
	{
	    CreateLabels();
	}

	#endregion

	#region Private Functions

	/// <summary>
	/// Width 600: B=30, b=6, bar 95, so 6×95 + 5×6 = 600 exactly.
	/// </summary>
	private void CalcBarWidth()
	{
		float totalBarMarginX = graphRect.width * barMarginSumPercentX; // B
		barMarginX = totalBarMarginX / (float)(barsNumPerGraph-1); // b = B/(N-1)
		barWidth = (graphRect.width - totalBarMarginX)  / (float)barsNumPerGraph;
	}
		
	/// <summary>
	/// Bars grow up from the plot bottom: with a 200 px area and 0.5, h=100 and y=100. A height of
	/// zero or below becomes 1 px, and values above 1 are not clamped.
	/// </summary>
	private void PlaceBar(int index)
	{
		float h = (graphRect.height - graphHeightScrollDelta) * bars[index].heightPercent;
		h = h > 0 ? h : 1;
		bars[index].rect = new Rect((barWidth + barMarginX) * index, (graphRect.height - graphHeightScrollDelta) - h, barWidth, h);
		LayoutBarLabels(index);
	}
	
	/// <summary>
	/// Rebuilds and places one bar. Fitting its label may shrink the shared font, so the others are
	/// re-measured at the new size.
	/// </summary>
	void OnSummaryBecomeAvailable(int summaryIndex, SessionReview.Summary summary)
	{
		bars[summaryIndex] = CreateBar(summary);
		AssignBarType(summaryIndex);
		AssignBarPercent(summaryIndex);
		PlaceBar(summaryIndex);
		for (int i = 0; i < bars.Length; i++)
		{
			if (bars[i].fontSize != barLabelFontSize)
			{
				LayoutBarLabels(i);
			}
		}
	}
	
	/// <summary>
	/// Unsubscribing and destroying textures here pairs with OnEnable, which recreates them and
	/// forces a relayout.
	/// </summary>
	private void OnDisable()
	{
		SessionReview.OnSummaryBecomeAvailable -= OnSummaryBecomeAvailable;
		if (gridTexture != null) {UnityEngine.Object.Destroy(gridTexture); gridTexture = null;}
		for (int i = 0; i < (int)BarType.Count; i++)
		{
			if (barTexture[i] != null) 
			{
				UnityEngine.Object.Destroy(barTexture[i]);
				barTexture[i] = null;
			}
			if (barTextureHover[i] != null)
			{
				UnityEngine.Object.Destroy(barTextureHover[i]);
				barTextureHover[i] = null;
			}
		}
	}
	
	private void OnEnable()
	{
		SessionReview.OnSummaryBecomeAvailable += OnSummaryBecomeAvailable;
		needsLayout = true;
		GenerateBarTextures();
	}
			
	/// <summary>
	/// Calc.CalcSize may report a smaller font that fits barWidth. The shared size then shrinks and
	/// the font reloads, and the bar records the size it was measured at.
	/// </summary>
	void LayoutBarLabels(int index)
	{
		int newFontSize;
		Vector2 area = new Vector2(barWidth, 0);
		if (bars[index].text != string.Empty)
		{
			Vector2 size = Calc.CalcSize(barTextureStyle, bars[index].text, area, barLabelFontSize, out newFontSize);
			if (newFontSize < barLabelFontSize)
			{
				barLabelFontSize = newFontSize;
				barTextureStyle.font = (Font)Resources.Load("Fonts/DIN " + barLabelFontSize.ToString());
			}
			
			bars[index].fontSize = barLabelFontSize;
		}
		else
		{
			// Example: lineHeight 16 gives 8 px gaps, so lines of 16, 16 and 32 px with an empty
			// feedback line give a block of 16+8+16+8+32 = 80 px.
			float interspacingUnit = barLabelInterspacingPercent * (float)barTextureStyle.lineHeight;
			float maxWidth = 0f;

			// SET BAR LABEL STRINGS ARRAY AND RECT - DATE
			bars[index].dateTimeLabelTextSize = Calc.CalcSize(barTextureStyle, bars[index].dateTimeLabelText, area, barLabelFontSize, out newFontSize);
			if (bars[index].dateTimeLabelTextSize.x > maxWidth)
			{
				maxWidth = bars[index].dateTimeLabelTextSize.x;
            }

			if (newFontSize < barLabelFontSize)
			{
				barLabelFontSize = newFontSize;
				barTextureStyle.font = (Font)Resources.Load("Fonts/DIN " + barLabelFontSize.ToString());
			}
			
			// SET BAR LABEL STRINGS ARRAY AND RECT - LENGTH
			bars[index].lengthLabelTextSize = Calc.CalcSize(barTextureStyle, bars[index].lengthLabelText, area, barLabelFontSize, out newFontSize);
			if (bars[index].lengthLabelTextSize.x > maxWidth)
			{
				maxWidth = bars[index].lengthLabelTextSize.x;
			}

			if (newFontSize < barLabelFontSize)
			{
				barLabelFontSize = newFontSize;
				barTextureStyle.font = (Font)Resources.Load("Fonts/DIN " + barLabelFontSize.ToString());
			}
			
			// SET BAR LABEL STRINGS ARRAY AND RECT - GAME NAME
			Vector2 size = area;

			// The game and feedback lines wrap at barWidth, so their recorded width is barWidth
			// and maxWidth is at least that.
			barTextureStyle.wordWrap = true;
			size.y = (bars[index].gameLabelText != string.Empty) ? barTextureStyle.CalcHeight( new GUIContent( bars[index].gameLabelText ), barWidth ) : 0;
			bars[index].gameLabelTextSize = size;
				
			// SET BAR LABEL STRINGS ARRAY AND RECT - FEEDBACK TYPE
			size.y = (bars[index].feedbackTypeLabelText != string.Empty) ? barTextureStyle.CalcHeight( new GUIContent( bars[index].feedbackTypeLabelText ), barWidth ) : 0;
			bars[index].feedbackTypeLabelTextSize = size;
				
			barTextureStyle.wordWrap = false;

			bars[index].fontSize = barLabelFontSize;

			if (size.x > maxWidth)
			{
				maxWidth = size.x; 
			}

			Rect textRect = new Rect(bars[index].rect.x, 0, maxWidth, 0);
			textRect.height += bars[index].dateTimeLabelTextSize.y;
			if (bars[index].lengthLabelTextSize.y > 0)
			{
				if (textRect.height > 0)
					textRect.height += interspacingUnit;
				textRect.height += bars[index].lengthLabelTextSize.y;
			}
			if (bars[index].gameLabelTextSize.y > 0)
			{
				if (textRect.height > 0)
					textRect.height += interspacingUnit;
				textRect.height += bars[index].gameLabelTextSize.y;
			}
			if (bars[index].feedbackTypeLabelTextSize.y > 0)
			{
				if (textRect.height > 0)
					textRect.height += interspacingUnit;
				textRect.height += bars[index].feedbackTypeLabelTextSize.y;
			}

			// With LowerCenter the block's bottom meets the bar bottom: a bar at y 100 that is 100
			// px tall holding an 80 px block starts it at 120. A block taller than the bar rises
			// above its top.
			if (bars[index].alignment == TextAnchor.MiddleCenter) // middle alignment
			{
				textRect.y = (bars[index].rect.y + bars[index].rect.height) / 2f - textRect.height / 2f;
			}
			else if (bars[index].alignment == TextAnchor.LowerCenter) // bottom alignment
			{
				textRect.y = bars[index].rect.y + bars[index].rect.height - textRect.height;
			}

			bars[index].textRect = textRect;
		}
	}
	

	/// <summary>
	/// For label-less bars the backgrounds are removed while the lines are drawn, so the text
	/// doesn't repaint the bar texture, then restored because the style is shared.
	/// </summary>
	void DrawBar(int index)
	{
		GUI.Box(bars[index].rect, bars[index].text, barTextureStyle);
		
		if (bars[index].text == string.Empty)
		{
			barTextureStyle.wordWrap = true;

			float interspacingUnit = barLabelInterspacingPercent * (float)barTextureStyle.lineHeight;

			Texture2D nt = barTextureStyle.normal.background;
			Texture2D ht = barTextureStyle.hover.background;
			barTextureStyle.normal.background = null;
			barTextureStyle.hover.background = null;
			
			Rect r = bars[index].textRect;

			r.height = bars[index].dateTimeLabelTextSize.y;
			if (r.height > 0)
			{
				GUI.Label(r, bars[index].dateTimeLabelText, barTextureStyle);
				r.y += r.height + interspacingUnit;
			}

			r.height = bars[index].lengthLabelTextSize.y;
			if (r.height > 0)
			{
				GUI.Label(r, bars[index].lengthLabelText, barTextureStyle);
				r.y += r.height + interspacingUnit;
			}

			r.height = bars[index].gameLabelTextSize.y;
			if (r.height > 0)
			{
				GUI.Label(r, bars[index].gameLabelText, barTextureStyle);
				r.y += r.height + interspacingUnit;
			}

			r.height = bars[index].feedbackTypeLabelTextSize.y;
			if (r.height > 0)
			{
				GUI.Label(r, bars[index].feedbackTypeLabelText, barTextureStyle);
			}

			barTextureStyle.wordWrap = false;
			barTextureStyle.normal.background = nt;
			barTextureStyle.hover.background = ht;
		}
		
	}
		
	/// <summary>
	/// Picks the colour band for the current dataType. If TryGetValue fails, the type keeps its
	/// previous value.
	/// </summary>
	void AssignBarType( int index )
	{
		SessionReview.Summary summary = SessionReview.GetSummaryFromCurrentSet(index);
		
		if( summary.CurrentState != SessionReview.Summary.State.Ready ) // is not available
		{
			// it was not ready, so use NOT READY
			bars[index].type = BarType.NotReady;
		}
		else // summary is available
		{
			// assign type according to current cube metric (this type will decide the bar color)
			float val;
			if( summary.TryGetValue(dataType, out val) ) // this should always succeed since this sum is complete
			{
				switch (dataType)
				{

					case SessionReview.SummaryValue.HRVAvg:
					case SessionReview.SummaryValue.HRVMin:
					case SessionReview.SummaryValue.HRVMax:
					case SessionReview.SummaryValue.startHRV:
					case SessionReview.SummaryValue.endHRV:
					case SessionReview.SummaryValue.HRVFirst:
					case SessionReview.SummaryValue.HRVMiddle:
					case SessionReview.SummaryValue.HRVLast:

						float hrv = val;
								
						if (hrv < HRVTooLow)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (hrv >= HRVTooLow && hrv < HRVLow)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else if (hrv >= HRVLow)
						{
							bars[index].type = BarType.Good;
						}
					break;
						
					case SessionReview.SummaryValue.HRVChange:

						float hrvChg = val;
				
						if (hrvChg < 0f)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (hrvChg < 0.1f)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else 
						{
							bars[index].type = BarType.Good;
						}

					break;
						
					case SessionReview.SummaryValue.SCLSTAvg:
							
						float scl = val;
																
						if (scl < SCLSTTooLow)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (scl >= SCLSTTooLow && scl < SCLSTLow)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else if (scl >= SCLSTLow)
						{
							bars[index].type = BarType.Good;
						}
					break;
						
					// Example: 95 or 35 is Unsatisfactory, 75 is Satisfactory and 50 is Good.
					case SessionReview.SummaryValue.HRAvg:
					case SessionReview.SummaryValue.HRAvgMin:
					case SessionReview.SummaryValue.HRAvgMax:
						
						float hr = val;

						if (hr >= HRTooHigh || hr < HRTooLow)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (hr < HRTooHigh && hr >= HRHigh)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else if (hr < HRHigh)
						{
							bars[index].type = BarType.Good;
						}

					break;
						
					case SessionReview.SummaryValue.HRAverageChange:
				
						float hrc = val;

						if (hrc >= 3f)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (hrc > -3f)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else
						{
							bars[index].type = BarType.Good;
						}

					break;
						
					case SessionReview.SummaryValue.HRAveragePercentChange:
				
						float hrpc = val;
									
						if (hrpc >= 0.01)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (hrpc > -0.01)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else
						{
							bars[index].type = BarType.Good;
						}

					break;
						
					// Falling values are Good, zero is Satisfactory and rising values are
					// Unsatisfactory.
					case SessionReview.SummaryValue.SCLChange:
					case SessionReview.SummaryValue.BVPAmplitudeChange:

						float sclc = val;

						if (sclc < 0f)
						{
							bars[index].type = BarType.Good;
						}
						else if (sclc == 0f)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else
						{	
							bars[index].type = BarType.Unsatisfactory;
						}

					break;

					case SessionReview.SummaryValue.SCLPercentChange:

						float sclp = val;

						if (sclp <= -0.2)
						{
							bars[index].type = BarType.Good;
						}
						else if (sclp < 0f)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else
						{	
							bars[index].type = BarType.Unsatisfactory;
						}

					break;
						
					case SessionReview.SummaryValue.SecondsPerBreath:
						
						float secPerBr = val;
					
						if (secPerBr < TooLittleBreathTime)
						{
							bars[index].type = BarType.Unsatisfactory;
						}
						else if (secPerBr < LittleBreathTime && secPerBr >= TooLittleBreathTime)
						{
							bars[index].type = BarType.Satisfactory;
						}
						else if (secPerBr >= LittleBreathTime)
						{
							bars[index].type = BarType.Good;
						}
					break;
					
					// Metrics without bands, including the other summary values, are drawn as
					// Satisfactory.
					default:
						bars[index].type = BarType.Satisfactory;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Summaries that aren't ready get full height, so they show as tall magenta placeholders. If
	/// TryGetValue fails the percent stays 0 (1 px after PlaceBar) and the tooltip text is
	/// unchanged.
	/// </summary>
	void AssignBarPercent(int index)
	{
		SessionReview.Summary summary = SessionReview.GetSummaryFromCurrentSet(index);
		
		bars[index].heightPercent = 0f;

		// it is still loading or pending
		if( !( summary.CurrentState == SessionReview.Summary.State.Ready ) )
		{
			bars[index].heightPercent = 1f;
		}
		else // is available
		{
			// assign percent according to current cube metric
			float val;
			if( summary.TryGetValue(dataType, out val) )
			{
				switch (dataType)
				{
				    case SessionReview.SummaryValue.HRAvg:
	                case SessionReview.SummaryValue.HRAvgMin:
	                case SessionReview.SummaryValue.HRAvgMax:
				    case SessionReview.SummaryValue.HRAverageChange:
					case SessionReview.SummaryValue.SecondsPerBreath:
					case SessionReview.SummaryValue.SCLChange:
					case SessionReview.SummaryValue.BVPAmplitudeChange:
						// Linear map onto the axis: with labelMin 40 and labelMax 100, a value of
						// 70 gives 0.5.
						bars[index].heightPercent = ( val - labelMin ) / ( labelMax - labelMin );
						sessionNameCache[index] = val.ToString();
					break;
					
					case SessionReview.SummaryValue.HRVChange:
					case SessionReview.SummaryValue.HRAveragePercentChange:
					case SessionReview.SummaryValue.SCLPercentChange:
						// Fractions are scaled by 100 to match a percent axis: 0.05 on a −10..20
						// axis gives 0.5. The tooltip clamps, so negative changes show 0%.
						bars[index].heightPercent = (val*100f - labelMin) / ( labelMax - labelMin );
						sessionNameCache[index] = Mathf.FloorToInt(Mathf.Clamp01(val) * 100f).ToString() + "%";
					break;
						
					default:
						
						// The value is used directly as the fraction, matching the fixed 0–100%
						// default axis.
						bars[index].heightPercent = val;
						sessionNameCache[index] = Mathf.FloorToInt(Mathf.Clamp01(val) * 100f).ToString() + "%";
					break;
				}
			}
		}
	}

	/// <summary>
	/// The manual path only derives grid lines and the interval from labels already set. The
	/// automatic path sets range, label count and unit per dataType, and the top and bottom labels
	/// fall on the graph edges, so there are count−2 interior grid lines.
	/// </summary>
	private void SetupYAxis()
	{
		numGridLinesY = 0;
		float interval = 0f;
		if (axisYLabelsManual && numLabelsAxisY > 0)
		{
			numGridLinesY = Math.Max(numLabelsAxisY-2,0);
			interval = (float)(labelMax - labelMin)/(float) ( numLabelsAxisY - 1 );
		}
		else
		{
			string unit = string.Empty;
			
			switch (dataType)
			{
				case SessionReview.SummaryValue.HRAvg:
				case SessionReview.SummaryValue.HRAvgMin:
				case SessionReview.SummaryValue.HRAvgMax:
				case SessionReview.SummaryValue.HRAverageChange:

					numLabelsAxisY = 5;
					numGridLinesY = Math.Max(numLabelsAxisY-2,0);

					try
					{
						// Rounds outward and lowers the minimum by 5% before
						// Calc.GetGraphAxisParams picks the final range. For example, 78.4 and
						// 61.2 become 79 and 61, and 61 − 0.9 gives 60.1.
						labelMax = Mathf.Ceil(SessionReview.GetCurrentSummarySetMaxOf(dataType));
						labelMin = Mathf.Floor(SessionReview.GetCurrentSummarySetMinOf(dataType));
					
						float add = (labelMax - labelMin) * 0.05f;
						labelMin-=add;
						
						Calc.GraphAxis newGraphInfo = Calc.GetGraphAxisParams(labelMin, labelMax, numLabelsAxisY, 0f);
	
						labelMin = newGraphInfo.min;
						labelMax = newGraphInfo.max;
						numLabelsAxisY = newGraphInfo.numLabels;
						interval = newGraphInfo.increment;

						if (numLabelsAxisY > 0)
						{
							numGridLinesY = Math.Max(numLabelsAxisY-2,0);
						}

						unit = "bpm";
					}
					catch (System.Exception e)
					{
						Debug.Log(e.Message);
					}
				break;
					
				case SessionReview.SummaryValue.HRVChange:
				case SessionReview.SummaryValue.HRAveragePercentChange:
				case SessionReview.SummaryValue.SCLPercentChange:
			
					numLabelsAxisY = 5;
					numGridLinesY = Math.Max(numLabelsAxisY-2,0);

					try
					{
						labelMax = Mathf.Ceil(SessionReview.GetCurrentSummarySetMaxOf(dataType)*100f);
						labelMin = Mathf.Floor(SessionReview.GetCurrentSummarySetMinOf(dataType)*100f);
						
						float add = (labelMax - labelMin) * 0.05f;
						labelMin-=add;
						
						Calc.GraphAxis newGraphInfo = Calc.GetGraphAxisParams(labelMin, labelMax, numLabelsAxisY, 0f);

						labelMin = newGraphInfo.min;
						labelMax = newGraphInfo.max;
						numLabelsAxisY = newGraphInfo.numLabels;
						interval = newGraphInfo.increment;

						if (numLabelsAxisY > 0)
						{
							numGridLinesY = Math.Max(numLabelsAxisY-2,0);
						}

						unit = "%";
					}
					catch (System.Exception e)
					{
						Debug.Log(e.Message);
					}
				break;
					
				case SessionReview.SummaryValue.SCLChange:
				
					numLabelsAxisY = 5;
					numGridLinesY = Math.Max(numLabelsAxisY-2,0);
			
					try
					{
						labelMax = Mathf.Ceil(SessionReview.GetCurrentSummarySetMaxOf(dataType));
						labelMin = Mathf.Floor(SessionReview.GetCurrentSummarySetMinOf(dataType));
							
						float add = (labelMax - labelMin) * 0.05f;
						labelMin-=add;
						
						Calc.GraphAxis newGraphInfo = Calc.GetGraphAxisParams(labelMin, labelMax, numLabelsAxisY, 0f);

						labelMin = newGraphInfo.min;
						labelMax = newGraphInfo.max;
						numLabelsAxisY = newGraphInfo.numLabels;
						interval = newGraphInfo.increment;

						if (numLabelsAxisY > 0)
						{
							numGridLinesY = Math.Max(numLabelsAxisY-2,0);
						}

						unit = "uS";
					}
					catch (System.Exception e)
					{
						Debug.Log(e.Message);
					}
				break;
					
				case SessionReview.SummaryValue.SecondsPerBreath:
					
					numLabelsAxisY = 5;
					numGridLinesY = Math.Max(numLabelsAxisY-2,0);
						
					try
					{
						// Fixed axis regardless of data: 4..15 with the 5% drop gives a lower
						// bound of 3.45.
						labelMax = 15f;
						labelMin = 4f;
						
						float add = (labelMax - labelMin) * 0.05f;
						labelMin -=add;
						
						Calc.GraphAxis newGraphInfo = Calc.GetGraphAxisParams(labelMin, labelMax, numLabelsAxisY, 0f);

						labelMin = newGraphInfo.min;
						labelMax = newGraphInfo.max;
						numLabelsAxisY = newGraphInfo.numLabels;
						interval = newGraphInfo.increment;

						if (numLabelsAxisY > 0)
						{
							numGridLinesY = Math.Max(numLabelsAxisY-2,0);
						}

						unit = "sec/br";
					}
					catch (System.Exception e)
					{
						Debug.Log(e.Message);
					}
				break;
									
				// No unit is set here, so the labels end with a trailing space.
				case SessionReview.SummaryValue.BVPAmplitudeChange:
					numLabelsAxisY = 5;
					numGridLinesY = Math.Max(numLabelsAxisY-2,0);
			
					try
					{
						labelMax = Mathf.Ceil(SessionReview.GetCurrentSummarySetMaxOf(dataType));
						labelMin = Mathf.Floor(SessionReview.GetCurrentSummarySetMinOf(dataType));
						
						float add = (labelMax - labelMin) * 0.05f;
						labelMin -=add;
						
						Calc.GraphAxis newGraphInfo = Calc.GetGraphAxisParams(labelMin, labelMax, numLabelsAxisY, 0f);

						labelMin = newGraphInfo.min;
						labelMax = newGraphInfo.max;
						numLabelsAxisY = newGraphInfo.numLabels;
						interval = newGraphInfo.increment;

						if (numLabelsAxisY > 0)
						{
							numGridLinesY = Math.Max(numLabelsAxisY-2,0);
						}
					}
					catch (System.Exception e)
					{
						Debug.Log(e.Message);
					}
				break;

				// labelMin and labelMax are not set in this branch, so the fixed percent strings
				// are kept only while both are still zero.
				default:
					numLabelsAxisY = 5;
					numGridLinesY = Math.Max(numLabelsAxisY-2,0);
					labelsAxisY = new string[] {"100%", "75%", "50%", "25%", "0%"};
					unit = "%";
					interval = 25f;
				break;
			}
			
			// An existing labelsAxisY array is reused, so earlier strings stay in any slot the
			// loop doesn't write.
			labelAxisYRect = new Rect[numLabelsAxisY];
							
			if (labelsAxisY == null)
			{
				labelsAxisY = new string[numLabelsAxisY];
			}

			for (int i = 0; i < numLabelsAxisY; i++)
			{
				if (labelMax != 0f || labelMin != 0f)
				{
					// Top label first: with labelMax 100 and an interval of 10 the labels read
					// "100 bpm", "90 bpm" and so on.
					float val = labelMax - (interval * i);
					labelsAxisY[i] = val.ToString() + " " + unit;
				}
				// else leave string empty
			}
		}
	}
	#endregion
}
