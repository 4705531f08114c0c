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

	static void Coach()
	{
	}

	static void GraphTraining()
	{
	}
}
