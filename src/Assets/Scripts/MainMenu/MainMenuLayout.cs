using UnityEngine;

// The MainMenu scene's layout. It divides the screen into the left bar (the factory's vertical nav
// bar: logo, caption, message and buttons), the bottom bar (the factory's horizontal nav bar) and the
// page area, draws the factory's backgrounds and bars and the user's status top right, and runs
// MainMenuNav: Init on start, PassUpdate each frame, PassOnGUI and LayoutAll when the layout changes.
// The clinical pages (MainMenuNav.moreInfoReviewPage) take the whole screen without bars.
public class MainMenuLayout : MonoBehaviour
{
	public static MainMenuLayout instance = null;

	public float leftBarPercentX = 0.25f;		// of the standard width
	public float bottomBarPercentY = 0.055f;	// of the standard height
	public float topMarginPercentY = 0.05f;		// above the page content, for the user's status

	protected Rect leftBarRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect bottomBarRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect mainBgRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect mainContentRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect userStatusRect = new Rect(0f, 0f, 0f, 0f);
	protected GUIStyle userStatusStyle = new GUIStyle();

	protected bool needsLayout = true;
	protected bool fullScreenPage = false;
	protected int lastScreenWidth = 0;
	protected int lastScreenHeight = 0;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		userStatusStyle.font = (Font)Resources.Load("Fonts/DIN 16");
		userStatusStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
		userStatusStyle.clipping = TextClipping.Overflow;
		userStatusStyle.alignment = TextAnchor.UpperRight;

		LayoutAll();
		MainMenuNav.instance.Enabled = true;
		MainMenuNav.instance.Init();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight || fullScreenPage != MainMenuNav.instance.moreInfoReviewPage)
		{
			needsLayout = true;
		}
		MainMenuNav.instance.PassUpdate();
	}

	void OnGUI()
	{
		if (needsLayout)
		{
			LayoutAll();
		}

		MMComponentFactory factory = MMComponentFactory.Instance;
		factory.Background.OnGUI();
		if (!fullScreenPage)
		{
			factory.PageBackground.OnGUI();
			factory.NavigationBar.Enabled = MainMenuNav.instance.Enabled;
			factory.NavigationBar.OnGUI();
			factory.ExternalNavigationBar.OnGUI();

			string status = ActiveUser.instance.GetUserStatus();
			if (!ActiveUser.instance.GetUserDataLoaded() || !MainMenuNav.instance.Ready)
			{
				status += "  " + "|/-\\"[(int)(Time.realtimeSinceStartup * 4f) % 4];
			}
			GUI.Label(userStatusRect, status, userStatusStyle);
		}

		MainMenuNav.instance.PassOnGUI();
	}

	public void SetNeedsLayout()
	{
		needsLayout = true;
	}

	public void LayoutAll()
	{
		needsLayout = false;
		lastScreenWidth = Screen.width;
		lastScreenHeight = Screen.height;
		fullScreenPage = MainMenuNav.instance.moreInfoReviewPage;
		WindowLayout.OnWindowResize();

		Rect screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
		if (fullScreenPage)
		{
			mainBgRect = screenRect;
			mainContentRect = screenRect;
		}
		else
		{
			float leftBarWidth = Mathf.Floor(leftBarPercentX * WindowLayout.GetStandardWidth());
			float bottomBarHeight = Mathf.Floor(bottomBarPercentY * WindowLayout.GetStandardHeight());
			float topMargin = Mathf.Floor(topMarginPercentY * WindowLayout.GetStandardHeight());

			leftBarRect = new Rect(0f, 0f, leftBarWidth, Screen.height);
			bottomBarRect = new Rect(leftBarWidth, Screen.height - bottomBarHeight, Screen.width - leftBarWidth, bottomBarHeight);
			mainBgRect = new Rect(leftBarWidth, 0f, Screen.width - leftBarWidth, Screen.height - bottomBarHeight);
			mainContentRect = new Rect(mainBgRect.x, mainBgRect.y + topMargin, mainBgRect.width, mainBgRect.height - topMargin);
			userStatusRect = new Rect(mainBgRect.x, mainBgRect.y + topMargin * 0.25f, mainBgRect.width - topMargin * 0.5f, topMargin * 0.75f);

			MMComponentFactory factory = MMComponentFactory.Instance;
			factory.PageBackground.Frame = mainBgRect;
			factory.NavigationBar.Frame = leftBarRect;
			factory.ExternalNavigationBar.Frame = bottomBarRect;
		}
		MMComponentFactory.Instance.Background.Frame = screenRect;

		MainMenuNav.instance.LayoutAll(mainContentRect, mainBgRect);
	}

	public void SetLeftBarLabel(string label)
	{
		MMComponentFactory.Instance.NavigationBar.Text = label;
	}

	public void SetLeftBarCaption(string caption)
	{
		MMComponentFactory.Instance.NavigationBar.Caption = caption;
	}
}
