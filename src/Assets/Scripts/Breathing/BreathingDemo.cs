using UnityEngine;

// The paced breathing figure: a person breathing in and out, drawn from two film strips of frames of the resource
// bundle ("images/BreathingDemo/breathe001" .. "breathe030" breathing in, "breathe031" .. "breathe060" breathing
// out), one breath stretched to the user's seconds per breath. Loading the frames takes a while, so the one
// instance is made once (PageBreathingLoading) and kept; Init sets the pace and starts it from the beginning.
public class BreathingDemo
{
	public static BreathingDemo instance = null;

	private const string frameFolder = "images/BreathingDemo";
	private const string frameBaseName = "breathe";
	private const int frameDigits = 3;
	private const int inFirstFrame = 1;
	private const int inLastFrame = 30;
	private const int outFirstFrame = 31;
	private const int outLastFrame = 60;
	private const float frameRate = 30f;
	private const float inPercent = 0.4f;		// breathing in takes 40% of a breath, out 60%
	private const float originalProportions = 1.26f;	// width / height of the frames
	private const float defaultSecondsPerBreath = 10f;

	private FilmStripMultiple filmStrip = new FilmStripMultiple();
	private bool isInit = false;
	private bool loaded = false;	// the frames come from the resource bundle: they are loaded once it is there
	private float secondsPerBreath = defaultSecondsPerBreath;
	private bool backgroundRender = false;
	private Rect animRect = new Rect(0, 0, 0, 0);

	public static BreathingDemo Instance()
	{
		if (instance == null)
		{
			instance = new BreathingDemo();
		}
		return instance;
	}

	private BreathingDemo()
	{
		Load(defaultSecondsPerBreath);
	}

	private void Load(float secondsPerBreath)
	{
		if (secondsPerBreath <= 0f)
		{
			secondsPerBreath = defaultSecondsPerBreath;
		}
		this.secondsPerBreath = secondsPerBreath;
		loaded = ResourceLoader.Instance.IsLoaded();
		if (!loaded)
		{
			return;
		}
		filmStrip.Init(2, true);
		filmStrip.SetFilmStrip(0, frameFolder, frameBaseName, frameDigits, inFirstFrame, inLastFrame, frameRate, secondsPerBreath * inPercent);
		filmStrip.SetFilmStrip(1, frameFolder, frameBaseName, frameDigits, outFirstFrame, outLastFrame, frameRate, secondsPerBreath * (1f - inPercent));
		filmStrip.SetRect(animRect);
		filmStrip.SetBackgroundRender(backgroundRender);
	}

	public void Init(float secondsPerBreath)
	{
		Load(secondsPerBreath);
		filmStrip.Stop();
		filmStrip.Play();
		isInit = true;
	}

	public bool IsInit()
	{
		return isInit;
	}

	public void Play()
	{
		filmStrip.Play();
	}

	public void Pause()
	{
		filmStrip.Pause();
	}

	public void Render()
	{
		if (!loaded && ResourceLoader.Instance.IsLoaded())
		{
			Init(secondsPerBreath);
		}
		filmStrip.Render();
	}

	// GUI rect of the figure
	public void SetRect(Rect rect)
	{
		animRect = rect;
		filmStrip.SetRect(rect);
	}

	// fit the figure in a part of a GUI rect, at its top, keeping its proportions
	public void SizeInRect(Rect rect, float percentWidth, float percentHeight)
	{
		SetRect(Calc.SizeRectInRect(rect, percentWidth, percentHeight, Calc.Align.TopCenter, new Vector2(0f, 0f), originalProportions, true));
	}

	public Rect AnimRect
	{
		get { return animRect; }
	}

	// true: keep playing (and loading) without showing it
	public void SetBackgroundRender(bool background)
	{
		backgroundRender = background;
		filmStrip.SetBackgroundRender(background);
	}

	public float GetOriginalProportions()
	{
		return originalProportions;
	}
}
