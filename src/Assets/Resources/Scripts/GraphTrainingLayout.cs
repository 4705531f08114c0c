using UnityEngine;

// Host of the graph-training scene, used by the sections GraphTraining, SCLSettings and EmotionDetection.
// It sits on the scene's camera object ("/GUI Layout", whose child "Line Graphs" receives the graphs),
// creates the GraphTrainingPage that the user's graphing screen names ("Page" + X -> GraphTrainingPage + X),
// drives it every frame and records the training session on the server.
[RequireComponent(typeof(Camera))]
public class GraphTrainingLayout : MonoBehaviour
{
	public static GraphTrainingLayout instance; // singleton-style access

	protected GraphTrainingPageBase page;
	protected Nav.Section section = Nav.Section.GraphTraining;
	protected bool recording = false;
	protected bool userPaused = false;
	protected bool statusPaused = false;
	protected int lastStatus = 0;
	protected string lastStatusDescription = string.Empty;
	protected GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> statusAlertWnd = null;
	protected string sessionTime = string.Empty;
	protected string hrvAverage = string.Empty;
	protected int screenWidth;
	protected int screenHeight;
	protected float barHeight;
	protected GUIStyle labelStyle;
	protected int framesToStart = 2;

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Debug.Log("Destroying duplicate GraphTrainingLayout");
			Destroy(this);
			return;
		}
		instance = this;
	}

	private void Start()
	{
		if (Nav.instance != null)
			section = Nav.instance.GetCurrentSection();
		page = CreatePage(GetScreenName());
		if (page == null)
			page = CreatePage(GetDefaultScreenName());
		page.CameraDepth = gameObject.GetComponent<Camera>().depth + 1f;
		Layout();
	}

	// The graphing screen the server set for the user, or the one the section implies.
	protected string GetScreenName()
	{
		string screen = ActiveUser.instance.GetGraphingScreen();
		if (section == Nav.Section.SCLSettings)
			return "PageSkinConductance";
		if (section == Nav.Section.EmotionDetection && (screen == null || !screen.StartsWith("PageEmotion")))
			return "PageEmotion";
		if (string.IsNullOrEmpty(screen))
			return GetDefaultScreenName();
		return screen;
	}

	protected string GetDefaultScreenName()
	{
		return ActiveUser.instance.FeedbackType == "SCL" ? "PageSkinConductance" : "PageAccumulatedScore";
	}

	protected GraphTrainingPageBase CreatePage(string screen)
	{
		System.Type type = System.Type.GetType("GraphTraining" + screen);
		if (type == typeof(GraphTrainingPageSkinConductance))
			return new GraphTrainingPageSkinConductance(section != Nav.Section.SCLSettings);
		if (type != null && !type.IsAbstract && type.IsSubclassOf(typeof(GraphTrainingPageBase)))
			return (GraphTrainingPageBase)System.Activator.CreateInstance(type);
		Debug.Log("Unknown graphing screen: " + screen);
		return null;
	}

	protected void Layout()
	{
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		barHeight = Mathf.Max(32f, Mathf.Round(Screen.height * 0.06f));
		// pages lay out in screen coordinates (origin bottom-left); the bar takes the top of the screen
		page.Layout(new Rect(0f, 0f, Screen.width, Screen.height - barHeight));
	}

	// Graph training and emotion detection are recorded as sessions; the SCL settings screen and the
	// secondary graph screen (whose primary screen records) are not.
	protected void StartRecording()
	{
		if (section == Nav.Section.SCLSettings || SVClient.instance == null || !SVClient.instance.IsConnected() || SVClient.instance.mAdvancedGraphing)
			return;
		SessionCategories.Category.Item item = SVClient.instance.GetSessionCategories().GetGraphTrainings().GetItem("GraphTraining");
		if (item.SessionType != string.Empty && section != Nav.Section.EmotionDetection)
			SVClient.instance.SVSetSessionType(item.SessionType, item.SessionSubType);
		else
			SVClient.instance.SVSetSessionType(SVClient.SessionType.Alive, section == Nav.Section.EmotionDetection ? "Emotion Detection" : "Graph Training");
		SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
		recording = true;
	}

	protected void StopRecording()
	{
		if (recording && SVClient.instance != null && SVClient.instance.IsConnected())
			SVClient.instance.SVSessionStop();
		recording = false;
		userPaused = false;
	}

	private void Update()
	{
		if (screenWidth != Screen.width || screenHeight != Screen.height)
			Layout();
		// the graphs reset themselves in their own Start, so the page starts once they have started
		if (framesToStart > 0 && --framesToStart == 0)
		{
			page.Start();
			StartRecording();
		}
		CheckStatus();
		page.Enabled = !GUIUtilities.Instance.IsModal;
		page.PassUpdate();
		GlobalKeyCheck.OnUpdateCheckKeys();
	}

	// Device and session status pause the graphs and show the status alert, as on the coach's dashboard.
	protected void CheckStatus()
	{
		if (StatusAlert.GetStatusAsPausing() != lastStatus || StatusAlert.GetStatusString() != lastStatusDescription)
		{
			if (statusAlertWnd != null)
			{
				statusAlertWnd.Close();
				statusAlertWnd = null;
			}
			statusPaused = (StatusAlert.GetStatusAsPausing() == -1);
			// a pause the user asked for is shown by the Resume button, not by an alert that would lock it
			if (statusPaused && !(userPaused && StatusAlert.IsSessionStatus()))
			{
				statusAlertWnd = GUIUtilities.Instance.MessageBox(
					StatusAlert.GetDeviceString(),
					StatusAlert.GetStatusString(),
					DialogWindow.Type.NoButtons,
					StatusAlert.IsSessionStatus() ? GUIUtilities.DialogWindowModalityClass.ModalToWindowAll : GUIUtilities.DialogWindowModalityClass.NonModal,
					false);
			}
			lastStatus = StatusAlert.GetStatusAsPausing();
			lastStatusDescription = StatusAlert.GetStatusString();
		}

		if (statusPaused || userPaused)
			page.Pause();
		else
			page.Resume();
	}

	private void OnGUI()
	{
		page.PassOnGUI();

		if (labelStyle == null)
		{
			labelStyle = new GUIStyle();
			labelStyle.font = (Font)Resources.Load("Fonts/DIN 16");
			labelStyle.normal.textColor = Color.white;
			labelStyle.alignment = TextAnchor.MiddleRight;
		}

		GUI.enabled = !GUIUtilities.Instance.IsModal;
		float margin = Mathf.Round(barHeight * 0.15f);
		Rect buttonRect = new Rect(margin, margin, 120f, barHeight - 2f * margin);
		if (SVClient.instance == null || !SVClient.instance.mAdvancedGraphing)
		{
			if (GUI.Button(buttonRect, "Main Menu"))
				Leave();
			buttonRect.x += buttonRect.width + margin;
		}
		if (section == Nav.Section.SCLSettings)
		{
			if (GUI.Button(buttonRect, "Continue"))
				Continue();
		}
		else
		{
			if (GUI.Button(buttonRect, userPaused ? "Resume" : "Pause"))
				TogglePause();
			buttonRect.x += buttonRect.width + margin;
			if (GUI.Button(buttonRect, "Reset"))
				ResetTraining();
		}
		buttonRect.x += buttonRect.width + margin;

		string title = section == Nav.Section.SCLSettings ? "Set the starting and target SCL, then press Continue" : hrvAverage;
		float right = Screen.width - Mathf.Max(margin, page.RightPadding);
		GUI.Label(new Rect(buttonRect.x, 0f, right - buttonRect.x, barHeight), (sessionTime + "   " + title).Trim(), labelStyle);
		GUI.enabled = true;

		GlobalKeyCheck.OnGuiCheckKeys();
	}

	private void OnPostRender()
	{
		page.PassOnPostRenderPage();
	}

	protected void TogglePause()
	{
		userPaused = !userPaused;
		if (recording && SVClient.instance != null && SVClient.instance.IsConnected())
		{
			if (userPaused)
				SVClient.instance.SVSessionPause();
			else
				SVClient.instance.SVSessionResume();
		}
	}

	// Starts the training over: clears the graphs and records a new session.
	protected void ResetTraining()
	{
		bool wasRecording = recording;
		StopRecording();
		page.Reset();
		if (wasRecording)
			StartRecording();
	}

	protected void Leave()
	{
		ActiveUser.instance.NavigateNextContext = new Util.Pair<ActiveUser.NavigateNextDelegate, object>(null, null);
		ActiveUser.instance.NextGameCategory = string.Empty;
		ActiveUser.instance.NextGameCategoryItemIndex = -1;
		Nav.instance.OpenSection(Nav.Section.MainMenu);
	}

	// SCL settings done: go on to what asked for the calibration (a main menu entry, or the server's custom session).
	protected void Continue()
	{
		Util.Pair<ActiveUser.NavigateNextDelegate, object> next = ActiveUser.instance.NavigateNextContext;
		string category = ActiveUser.instance.NextGameCategory;
		int itemIndex = ActiveUser.instance.NextGameCategoryItemIndex;
		ActiveUser.instance.NavigateNextContext = new Util.Pair<ActiveUser.NavigateNextDelegate, object>(null, null);
		ActiveUser.instance.NextGameCategory = string.Empty;
		ActiveUser.instance.NextGameCategoryItemIndex = -1;

		if (next.First != null)
		{
			next.First(next.Second);
		}
		else if (category != string.Empty && SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SessionCategories.Category.Item item = SVClient.instance.GetSessionCategories().Get(category).GetItem(itemIndex);
			SVClient.instance.SVSwitchDisplay(item.Display, item.SettingsFileName);
		}

		if (Nav.instance.GetCurrentSection() == Nav.Section.SCLSettings)
			Nav.instance.OpenSection(Nav.Section.MainMenu);
	}

	private void OnDestroy()
	{
		if (instance != this)
			return;
		if (statusAlertWnd != null)
		{
			statusAlertWnd.Close();
			statusAlertWnd = null;
		}
		StopRecording();
		if (page != null)
		{
			page.Stop();
			page.Destroy();
			page = null;
		}
		instance = null;
	}

	public void AddComment(string text)
	{
		if (page != null)
			page.AddComment(text);
	}

	public string SessionTime
	{
		get { return sessionTime; }
		set { sessionTime = value; }
	}

	public string HRVAverage
	{
		get { return hrvAverage; }
		set { hrvAverage = value; }
	}
}
