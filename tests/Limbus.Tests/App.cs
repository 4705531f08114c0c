// Runs the program as a user runs it: the real start (Limbus.dll) with a console script, against the server
// stand-in on this machine's loopback with a data folder of its own. Tests that use port 20204 are in the
// collection "server", which runs one test at a time.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[CollectionDefinition("server", DisableParallelization = true)]
public class ServerCollection
{
}

public sealed class App : IDisposable
{
	public readonly SVServer.Server Server;
	static App current;
	readonly string dataDir = Path.Combine(Path.GetTempPath(), "limbus-test-" + Guid.NewGuid().ToString("N"));

	public App(string edition = null)
	{
		Server = new SVServer.Server(dataDir, edition);
		Server.Start();
		current = this;
	}

	// A user the server holds; the current one opens at the start.
	internal SVServer.User AddUser(string name, bool current = true)
	{
		SVServer.User user = Server.Users.Add(name, string.Empty);
		if (current)
			Server.Users.CurrentName = name;
		return user;
	}

	public void Dispose()
	{
		current = null;
		Server.Dispose();
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}

	public sealed class Output
	{
		public string Screen, Log;
		public int ExitCode;
		public bool TimedOut;
	}

	// Starts the program with the console commands of script (one a line) and the start's options.
	public static Output Run(string script, params string[] options)
	{
		string file = Path.GetTempFileName();
		File.WriteAllText(file, script);
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, UseShellExecute = false };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Limbus.dll"));
		foreach (string option in options)
			start.ArgumentList.Add(option);
		start.ArgumentList.Add(file);
		using (Process process = Process.Start(start))
		{
			Task<string> screen = process.StandardOutput.ReadToEndAsync();
			Task<string> log = process.StandardError.ReadToEndAsync();
			Output output = new Output { TimedOut = !process.WaitForExit(300000) };
			if (output.TimedOut)
				process.Kill(true);
			process.WaitForExit();
			// the server has read all the program sent once it has seen the connection close
			for (int i = 0; i < 100 && current != null && current.Server.ConnectionCount > 0; i++)
				System.Threading.Thread.Sleep(50);
			output.Screen = screen.Result;
			output.Log = log.Result;
			output.ExitCode = process.ExitCode;
			File.Delete(file);
			return output;
		}
	}
}
