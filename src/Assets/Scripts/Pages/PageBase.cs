//*****************************************************************************
// PageBase.cs
//
// Base class of the coach pages that PageNav (and EaseSequenceNav) open.
// A page fills in its title, the text of the scrolling text box, the main
// image and the small main text; the base draws them and then lets the page
// draw its own content in PassOnGUIPage. LayoutAll only stores the layout:
// the page is laid out again on the next OnGUI (pages call PageNav.LayoutAll
// from their own LayoutPage).
//*****************************************************************************

using UnityEngine;

public abstract class PageBase
{
	// contents, filled in by the pages
	protected string titleText = string.Empty;
	protected string textBoxText = string.Empty;
	protected GUIStyle textBoxTextStyle = new GUIStyle();
	protected string mainText = string.Empty;
	protected Object mainImage = null;
	protected float mainImageMarginYPercent = 0.05f;
	protected bool calcMainImage = false;	// the page changes mainImage in LayoutPage: place it again afterwards
	protected string suggestionDlgTitle = string.Empty;

	// narration
	public bool playAudio = false;
	protected CoachAudioPlaylist.Item audioPlaylistItem = CoachAudioPlaylist.Item.Count;
	public AudioClip audioFile = null;

	protected bool guiNeedsLayout = false;
	protected bool enabled = true;

	// layout given by the navigator: textBoxRect and mainContentRect are screen rects (y up), titleRect is a GUI rect
	protected Rect textBoxRect = new Rect(0, 0, 0, 0);
	protected Rect mainContentRect = new Rect(0, 0, 0, 0);
	protected Rect titleRect = new Rect(0, 0, 0, 0);
	protected float textMargin = 0;

	// GUI rects computed by the base
	protected Rect mainTextRect = new Rect(0, 0, 0, 0);
	private Rect mainImageRect = new Rect(0, 0, 0, 0);
	private Rect titleGUIRect = new Rect(0, 0, 0, 0);
	private Rect textBoxGUIRect = new Rect(0, 0, 0, 0);
	private Rect textBoxViewRect = new Rect(0, 0, 0, 0);
	private string textBoxViewText = null;
	private Vector2 scrollPosition = new Vector2(0, 0);

	private GUIStyle titleStyle;
	private GUIStyle mainTextStyle;

	private FeedbackTypes.Feedback feedback = FeedbackTypes.NullFeedback;

	private const float mainImagePercentWidth = 0.9f;
	private const float mainImagePercentHeight = 0.6f;
	private const float audioItemPercentHeight = 0.06f;
	private const float scrollBarWidth = 20f;

	protected PageBase()
	{
		textBoxTextStyle.font = (Font)Resources.Load("Fonts/DIN 22");
		textBoxTextStyle.wordWrap = true;
		textBoxTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		textBoxTextStyle.clipping = TextClipping.Clip;
		textBoxTextStyle.alignment = TextAnchor.UpperLeft;

		titleStyle = new GUIStyle();
		titleStyle.font = (Font)Resources.Load("Fonts/DIN 30");
		titleStyle.wordWrap = true;
		titleStyle.normal.textColor = new Color(18.0f / 255.0f, 156.0f / 255.0f, 199.0f / 255.0f, 1.0f);
		titleStyle.clipping = TextClipping.Overflow;
		titleStyle.alignment = TextAnchor.MiddleLeft;

		mainTextStyle = new GUIStyle();
		mainTextStyle.font = (Font)Resources.Load("Fonts/DIN 18");
		mainTextStyle.wordWrap = true;
		mainTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		mainTextStyle.clipping = TextClipping.Overflow;
		mainTextStyle.alignment = TextAnchor.LowerCenter;
	}

	// a page run with a given feedback type (the spoon bending game)
	protected PageBase(FeedbackTypes.Feedback _feedback) : this()
	{
		if (_feedback != null)
		{
			feedback = _feedback;
		}
	}

	protected FeedbackTypes.Feedback Feedback
	{
		get { return feedback; }
	}

	public static FeedbackTypes.Feedback FindFeedback(string feedbackType)
	{
		FeedbackTypes.Feedback found = FeedbackTypes.NullFeedback;
		if (SVClient.instance != null && SVClient.instance.GetFeedbackTypes() != null && feedbackType != null)
		{
			found = SVClient.instance.GetFeedbackTypes().Get(feedbackType);
		}
		return found;
	}

	protected static void Destroy(Object obj)
	{
		if (obj != null)
		{
			Object.Destroy(obj);
		}
	}

	//*************************************************************************
	// What the navigator calls
	//*************************************************************************

	public abstract void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy);

	public virtual void CleanupPage()
	{
		mainImage = null;
	}

	public virtual void PassUpdate()
	{
	}

	public virtual void LayoutAll(Rect _textBoxRect, Rect _mainContentRect, Rect _titleRect, float _textMargin)
	{
		textBoxRect = _textBoxRect;
		mainContentRect = _mainContentRect;
		titleRect = _titleRect;
		textMargin = _textMargin;

		guiNeedsLayout = true;
	}

	public void ResetScroll()
	{
		scrollPosition = new Vector2(0, 0);
	}

	// true: the page took the click itself (moved to one of its own sections)
	public virtual bool NavNext()
	{
		return false;
	}

	public virtual bool NavPrev()
	{
		return false;
	}

	// true: the page is finished and the navigator moves on as if Next was clicked
	public virtual bool IsComplete
	{
		get { return false; }
	}

	public virtual bool Enabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	public string SuggestionDlgTitle
	{
		get { return suggestionDlgTitle; }
	}

	public CoachAudioPlaylist.Item AudioPlaylistItem
	{
		get { return audioPlaylistItem; }
	}

	//*************************************************************************
	// Layout and drawing
	//*************************************************************************

	public abstract void LayoutPage();

	public abstract void PassOnGUIPage();

	protected void LayoutGUI()
	{
		//---Lay out base things
		LayoutGUIAll();

		//---Call implementation.
		LayoutPage();

		//---the page may have changed its image
		if (calcMainImage)
		{
			LayoutMainImage();
		}
	}

	private void LayoutGUIAll()
	{
		titleGUIRect = new Rect(titleRect.x + textMargin, titleRect.y, titleRect.width - 2 * textMargin, titleRect.height);
		textBoxGUIRect = Calc.ShrinkRect(Calc.RectToGUI(textBoxRect), textMargin);
		textBoxViewText = null;

		LayoutMainImage();

		if (playAudio)
		{
			AudioPlayer player = (PageNav.audioPlayer != null) ? PageNav.audioPlayer : EaseSequenceNav.audioPlayer;
			if (player != null)
			{
				float audioHeight = Mathf.Max(24f, Mathf.Floor(audioItemPercentHeight * mainContentRect.height));
				player.Build(new Rect(mainTextRect.x, mainTextRect.y, mainTextRect.width, audioHeight));
			}
		}
	}

	// main image at the top of the main content, the main text below it
	private void LayoutMainImage()
	{
		Texture image = mainImage as Texture;
		if (image != null)
		{
			float ratio = (image.width > 0 && image.height > 0) ? (float)image.width / (float)image.height : 0f;
			Rect imageRect = Calc.SizeRectInRect(mainContentRect, mainImagePercentWidth, mainImagePercentHeight, Calc.Align.TopCenter,
			                                     new Vector2(0f, mainImageMarginYPercent * mainContentRect.height), ratio, false);
			mainImageRect = Calc.RectToGUI(imageRect);
			mainTextRect = Calc.RectToGUI(Calc.ShrinkRect(Calc.ShrinkRectToFitBelow(mainContentRect, imageRect), textMargin));
		}
		else
		{
			mainImageRect = new Rect(0, 0, 0, 0);
			mainTextRect = Calc.RectToGUI(Calc.ShrinkRect(mainContentRect, textMargin));
		}
	}

	public void PassOnGUI()
	{
		if (guiNeedsLayout)
		{
			LayoutGUI();
			guiNeedsLayout = false;
		}

		if (!string.IsNullOrEmpty(titleText))
		{
			GUI.Label(titleGUIRect, titleText, titleStyle);
		}

		if (!string.IsNullOrEmpty(textBoxText))
		{
			if (textBoxViewText != textBoxText)
			{
				float viewWidth = textBoxGUIRect.width - scrollBarWidth;
				textBoxViewRect = new Rect(0, 0, viewWidth, Mathf.Max(textBoxGUIRect.height, textBoxTextStyle.CalcHeight(new GUIContent(textBoxText), viewWidth)));
				textBoxViewText = textBoxText;
			}
			scrollPosition = GUI.BeginScrollView(textBoxGUIRect, scrollPosition, textBoxViewRect);
			GUI.Label(textBoxViewRect, textBoxText, textBoxTextStyle);
			GUI.EndScrollView();
		}

		Texture image = mainImage as Texture;
		if (image != null)
		{
			GUI.DrawTexture(mainImageRect, image, ScaleMode.ScaleToFit);
		}

		if (!string.IsNullOrEmpty(mainText))
		{
			GUI.Label(mainTextRect, mainText, mainTextStyle);
		}

		PassOnGUIPage();
	}
}
