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
		AddToolScenes();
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
		new GameObject("Server Simulator").AddComponent<ServerSimulator>();	// feeds the dashboard when opened with no connection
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

	// The tool and test scenes the code holds (and the mini game's), opened by name with --scene NAME.
	static void AddToolScenes()
	{
		Player.AddScene("TestSWindow", () => { new GameObject("Test Window").AddComponent<TestSWindow>(); MainCamera(); });
		Player.AddScene("AudioBundlesTest", () => MainCamera().AddComponent<AudioBundlesTest>());
		Player.AddScene("TestGuiScript", () =>
		{
			GameObject test = new GameObject("Test GUI");
			test.AddComponent<SVClient>().sServer = server;
			test.AddComponent<TestGuiScript>();
			MainCamera();
		});
		Player.AddScene("UserSelect", () =>
		{
			GameObject users = new GameObject("User Select");
			users.AddComponent<UserSelect>();
			users.AddComponent<UserManagement>();
			ServerConnection();
			MainCamera();
		});
		Player.AddScene("MiniGame", MiniGame);
		Player.AddScene("FilmStripTest", () =>
		{
			ServerConnection();	// the frames come from the server's resource bundle
			new GameObject("Film Strip Test").AddComponent<FilmStripTest>();
			BreathingDemo.Instance().SetRect(new Rect(0f, 10f, 252f, 200f));
			MainCamera();
		});
	}

	// The connection a scene opened by name needs (a duplicate destroys itself when it comes from "Connect").
	static void ServerConnection()
	{
		GameObject connection = new GameObject("ServerConnection");
		connection.AddComponent<SVClient>().sServer = server;
		connection.AddComponent<ServerConnect>();
	}

	// The coin collector mini game (the main menu's "Coin Collector", which the server runs as its display
	// MiniGames): a display of its own, so it connects by itself and stays on its scene when the server runs it in
	// the single-level run mode (in the normal one the client's flow goes on to the user's section). The HR/pacer
	// graphs and HRV slider (GraphLayoutBase) it shows in full, the collector (moved by the heart rate, sized by
	// HRV, lit by heartbeats), the thrower of coins along the breath pacer, and the coin (under an inactive
	// folder, as a prefab is not in the scene).
	static void MiniGame()
	{
		ServerConnection();
		GameObject camera = MainCamera();
		camera.transform.position = new Vector3(2.5f, 2f, -14f);
		camera.AddComponent<MiniGameCamera>();

		Texture cover = (Texture)Resources.Load("gui/white");
		GameObject graphs = new GameObject("Graphs");
		graphs.SetActive(false);	// the layout's inspector values go in before it wakes
		GraphLayoutBase layout = graphs.AddComponent<GraphLayoutBase>();
		layout.graphBackground = Child<GUITexture>("Graph Background", graphs);
		layout.numbersBackground = Child<GUITexture>("Numbers Background", graphs);
		layout.numbersHRUnitsText = Child<GUIText>("HR Units", graphs);
		layout.numbersPacerUnitsText = Child<GUIText>("Pacer Units", graphs);
		layout.graphGrid = Child<LineGraphGrid>("Line Graph Grid", graphs);
		layout.graphHR = Child<LineGraph>("HR Line Graph", graphs);
		layout.graphHR.linkProp = ServerData.LinkProperty.HEART_RATE;
		layout.graphPacer = Child<LineGraph>("Pacer Line Graph", graphs);
		layout.graphPacer.linkProp = ServerData.LinkProperty.BREATH_PACER;
		layout.hrvSlider = Slider("HRV Slider", ServerData.LinkProperty.HRV, cover);
		layout.opacityCover = layout.graphGrid.opacityCover = layout.graphHR.opacityCover = layout.graphPacer.opacityCover = cover;
		graphs.SetActive(true);

		GameObject game = new GameObject("Mini Game");
		game.AddComponent<MiniGame>();
		game.AddComponent<MiniGamePoints>();
		game.AddComponent<MiniGameGraphs>();
		game.AddComponent<MiniGameAudio>().pacerAudioSource = game.AddComponent<AudioSource>();

		GameObject collector = new GameObject("Object Collector");
		collector.transform.position = new Vector3(2.5f, 0f, 0f);
		collector.AddComponent<Renderer>();
		collector.AddComponent<Collider>().isTrigger = true;
		collector.AddComponent<ObjectCollector>();

		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		Transform coin = Child<Transform>("Coin", prefabs);
		coin.gameObject.tag = "Coin";
		coin.localScale = new Vector3(0.5f, 0.05f, 0.5f);
		coin.gameObject.AddComponent<Renderer>();
		coin.gameObject.AddComponent<Collider>();
		coin.gameObject.AddComponent<CoinPickupScript>();

		ObjectThrower thrower = new GameObject("Object Thrower").AddComponent<ObjectThrower>();
		thrower.objectThrow = coin;
		thrower.objectCollector = collector.transform;
	}
}
