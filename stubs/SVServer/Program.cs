// Stand-in for the measurement server: the console program. Options: --data DIR (its data folder, default
// ./svserver-data), --edition EmotionDetection, --run-mode Normal|EnvironmentsChooser|MiniGamesChooser|Review|
// SingleLevel, --level SpoonBending|Breathing (the level of the SingleLevel run mode).
// Standard input takes lines that act on the simulated sensor: "status N [text]" (1 valid, -1 no signal,
// -2 no device, -4 heart-rate error, 10 a message to the user), "suggest" (a coach suggestion), "comment TEXT"
// (a comment on the session being recorded, shown on the client's graphs) and "quit".
using System;
using System.Collections.Generic;
using System.Threading;

namespace SVServer
{
	public static class Program
	{
		static readonly string[] RunModes = { "Normal", "EnvironmentsChooser", "MiniGamesChooser", "Review", "SingleLevel" };
		// What the device's state says when no text is typed with a status.
		static readonly Dictionary<int, string> StatusDescriptions = new Dictionary<int, string>
		{
			{ 1, "Connected" }, { -1, "No signal" }, { -2, "No device connected" }, { -4, "Heart rate error" }, { 10, "A message from the measurement server" }
		};

		public static int Main(string[] args)
		{
			string data = "svserver-data", edition = null, runMode = "Normal", level = string.Empty;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--data": data = args[i + 1]; break;
					case "--edition": edition = args[i + 1]; break;
					case "--run-mode": runMode = args[i + 1]; break;
					case "--level": level = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			if (args.Length % 2 != 0 || Array.IndexOf(RunModes, runMode) < 0)
			{
				Console.Error.WriteLine("usage: SVServer [--data DIR] [--edition EmotionDetection] [--run-mode " + string.Join("|", RunModes) + "] [--level SpoonBending|Breathing]");
				return 2;
			}

			using (Server server = new Server(data, edition))
			{
				server.RunMode = Array.IndexOf(RunModes, runMode);
				server.SingleLevel = level;
				server.Start();
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					string[] words = line.Trim().Split(new[] { ' ' }, 3);
					int status;
					if (words[0] == "quit")
					{
						return 0;
					}
					if (words[0] == "suggest")
					{
						server.Suggest();
					}
					if (words[0] == "comment" && line.Trim().Length > 8)
					{
						server.AddComment(line.Trim().Substring(8));
					}
					if (words[0] == "status" && words.Length > 1 && int.TryParse(words[1], out status))
					{
						server.SetDeviceStatus(status, words.Length > 2 ? words[2] : StatusDescriptions.GetValueOrDefault(status, string.Empty));
					}
				}
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
