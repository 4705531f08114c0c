// The start: what Unity's player and the scene files did for these scripts. It reads the settings, registers
// a builder for each scene (the GameObjects, components and inspector values the scripts expect) and runs the
// player with the launch scene "Connect".
//   dotnet run --project src [-- [--product Default|Ease|PPZ] [--server ADDRESS] [--scene NAME] [SCRIPT]]
// SCRIPT is a file of console commands; without it they are read from standard input.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	static string server = "127.0.0.1";

	public static int Main(string[] args)
	{
		TextReader commands = Console.In;
		string firstScene = "Connect";
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--product")
				ProjectSettings.StartVersion = (ProjectSettings.Version)Enum.Parse(typeof(ProjectSettings.Version), args[++i], true);
			else if (args[i] == "--server")
				server = args[++i];
			else if (args[i] == "--scene")
				firstScene = args[++i];
			else
				commands = new StreamReader(args[i]);
		}
		Player.AddScene("Connect", Connect);
		Player.AddScene("MainMenu", MainMenu);
		Player.AddScene("Coach", Coach);
		Player.AddScene("GraphTraining", GraphTraining);
		return Player.Run(firstScene, commands, Console.Out);
	}

	static GameObject MainCamera()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		return camera;
	}

	static void Connect()
	{
		GameObject connection = new GameObject("ServerConnection");
		connection.AddComponent<SVClient>().sServer = server;
		connection.AddComponent<ServerConnect>();
		new GameObject("ConnectGUI").AddComponent<ConnectGUI>();
		MainCamera();
	}

	static void MainMenu()
	{
		new GameObject("Main Menu Layout").AddComponent<MainMenuLayout>();
		MainCamera();
	}

	// The Coach scene: "GUI Layout" with the coach's layout (GraphLayout, or GraphLayoutEase with EaseSequenceNav for
	// Ease), PageNav, PulseAudio and AudioPlayer; the dashboard objects GraphLayoutBase's inspector points at; the main
	// background; the spoon the spoon pages show; the status message and screenshot objects. SingleLevelCoach opens
	// the same scene in single-section mode.
	static void Coach()
	{
		MainCamera();
		new GameObject("Texture Objects");
		Child<GUITexture>("Main Background", GameObject.Find("Texture Objects"));

		GameObject spoonFolder = new GameObject("Spoon Folder");
		GameObject spoonVisibility = Child<Transform>("SpoonVisibility", spoonFolder).gameObject;
		Child<Animation>("Spoon", spoonVisibility).AddClip(new AnimationClip { length = 5f }, "Bend");
		new GameObject("Status Message").AddComponent<StatusMessage>();
		new GameObject("Screen Capture").AddComponent<ScreenCapture>();

		Texture cover = (Texture)Resources.Load("gui/white");
		GameObject graphs = new GameObject("Graphs");
		LineGraphGrid grid = Child<LineGraphGrid>("Line Graph Grid", graphs);
		grid.gameObject.AddComponent<Camera>();
		grid.opacityCover = cover;
		LineGraph hr = Child<LineGraph>("HR Line Graph", graphs);
		hr.linkProp = ServerData.LinkProperty.HEART_RATE;
		hr.errorLinkProp = ServerData.LinkProperty.HEART_RATE_ERROR;
		hr.opacityCover = cover;
		LineGraph pacer = Child<LineGraph>("Pacer Line Graph", graphs);
		pacer.linkProp = ServerData.LinkProperty.BREATH_PACER;
		pacer.lineColor = new Color(0.07f, 0.61f, 0.78f, 0.8f);
		pacer.opacityCover = cover;

		GameObject layoutObject = new GameObject("GUI Layout");
		layoutObject.SetActive(false);	// its scripts wake once the inspector values are in
		GraphLayoutBase layout = ProjectSettings.Instance.ProjectVersion == ProjectSettings.Version.Ease
			? (GraphLayoutBase)layoutObject.AddComponent<GraphLayoutEase>() : layoutObject.AddComponent<GraphLayout>();
		PageNav pageNav = layoutObject.AddComponent<PageNav>();
		pageNav.SingleSectionMode = Nav.instance.GetCurrentSection() == Nav.Section.SingleLevelCoach;
		if (layout is GraphLayoutEase)
			layoutObject.AddComponent<EaseSequenceNav>();
		layoutObject.AddComponent<PulseAudio>();
		layoutObject.AddComponent<AudioPlayer>();
		layout.graphBackground = Child<GUITexture>("Graph Background", graphs);
		layout.numbersBackground = Child<GUITexture>("Numbers Background", graphs);
		layout.numbersHRUnitsText = Child<GUIText>("HR Units", graphs);
		layout.numbersHRUnitsText.text = "BPM";
		layout.numbersPacerUnitsText = Child<GUIText>("Pacer Units", graphs);
		layout.graphGrid = grid;
		layout.graphHR = hr;
		layout.graphPacer = pacer;
		layout.hrvSlider = Slider("HRV Slider", ServerData.LinkProperty.HRV, cover);
		layout.sclSlider = Slider("SCL Slider", ServerData.LinkProperty.SCL, cover);
		layout.opacityCover = cover;
		layoutObject.SetActive(true);
	}

	static SliderGraph Slider(string name, ServerData.LinkProperty linkProp, Texture cover)
	{
		SliderGraph slider = new GameObject(name).AddComponent<SliderGraph>();
		GameObject go = slider.gameObject;
		slider.linkProp = linkProp;
		slider.opacityCover = cover;
		slider.hrvBackground = Child<GUITexture>("Background", go);
		slider.hrvBar = Child<GUITexture>("Bar", go);
		slider.hrvBar.texture = new Texture2D(400, 40);
		slider.hrvDot = Child<GUITexture>("Dot", go);
		slider.hrvDot.texture = new Texture2D(40, 40);
		slider.hrvMin = Child<GUIText>("Min", go);
		slider.hrvMin.text = "low";
		slider.hrvMax = Child<GUIText>("Max", go);
		slider.hrvMax.text = "high";
		slider.hrvAverage = Child<GUIText>("Average", go);
		slider.hrvSessionTime = Child<GUIText>("Session Time", go);
		slider.sessionTimeRemain = Child<GUIText>("Session Time Remain", go);
		return slider;
	}

	static T Child<T>(string name, GameObject parent) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
	}

	// The GraphTraining scene (also SCLSettings and EmotionDetection): "GUI Layout", the main camera carrying
	// GraphTrainingLayout, with the child "Line Graphs" under which the pages put their graphs.
	static void GraphTraining()
	{
		GameObject layout = MainCamera();
		layout.name = "GUI Layout";
		new GameObject("Line Graphs").transform.parent = layout.transform;
		layout.AddComponent<GraphTrainingLayout>();
	}
}
