// Stand-in for the measurement server: the listener on 127.0.0.1:20204 and the state its clients share
// (users, sessions, running displays, audio, settings), kept in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SVServer
{
	public sealed class Server : IDisposable
	{
		public const string Address = "127.0.0.1";
		public const int Port = 20204;

		readonly List<Connection> connections = new List<Connection>();
		readonly object logGate = new object();
		TcpListener listener;
		Thread acceptThread;
		volatile bool running;

		internal UserStore Users;
		internal readonly SessionStore Sessions = new SessionStore();
		internal readonly SortedSet<string> Displays = new SortedSet<string> { "Limbus" };
		internal readonly Dictionary<string, string> Audio = new Dictionary<string, string>();
		internal bool CoachSuggestionsEnabled = true;
		internal bool AlwaysUnlockMainMenu = false;
		internal int DeviceStatus = 1;
		internal string DeviceStatusText = "Connected";

		public Server(string dataDir, string edition = null)
		{
			DataDirectory = Path.GetFullPath(string.IsNullOrEmpty(dataDir) ? "svserver-data" : dataDir);
			Edition = edition ?? string.Empty;
			RunMode = 0;
			SingleLevel = string.Empty;
		}

		public string DataDirectory { get; private set; }
		public string Edition { get; private set; }
		// SVClient.RunMode: 0 Normal, 1 EnvironmentsChooser, 2 MiniGamesChooser, 3 Review, 4 SingleLevel.
		public int RunMode { get; set; }
		// In SingleLevel run mode, the level the client is told to load (SpoonBending or Breathing).
		public string SingleLevel { get; set; }

		public void Start()
		{
			Directory.CreateDirectory(DataDirectory);
			Users = new UserStore(DataDirectory);
			WritePackages();
			WriteAudioFiles();
			listener = new TcpListener(IPAddress.Parse(Address), Port);
			listener.Start();
			running = true;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "SVServer accept" };
			acceptThread.Start();
			Console.WriteLine("SVServer listening on " + Address + ":" + Port);
		}

		public void Dispose()
		{
			running = false;
			if (listener != null)
			{
				listener.Stop();
			}
			foreach (Connection c in ConnectionsCopy())
			{
				c.Close();
			}
			if (acceptThread != null)
			{
				acceptThread.Join(2000);
			}
		}

		void AcceptLoop()
		{
			while (running)
			{
				Socket socket;
				try
				{
					socket = listener.AcceptSocket();
				}
				catch (Exception)
				{
					break;
				}
				Connection connection = new Connection(this, socket);
				lock (connections)
				{
					connections.Add(connection);
				}
				connection.Start();
			}
		}

		internal void Closed(Connection connection)
		{
			lock (connections)
			{
				connections.Remove(connection);
			}
		}

		internal int ConnectionCount
		{
			get { lock (connections) { return connections.Count; } }
		}

		List<Connection> ConnectionsCopy()
		{
			lock (connections)
			{
				return connections.ToList();
			}
		}

		internal void Log(string line)
		{
			lock (logGate)
			{
				Console.WriteLine(line);
			}
		}

		// What the server is asked to do outside itself (displays, links, help) is logged and kept in Events.log.
		internal void Record(string line)
		{
			lock (logGate)
			{
				Console.WriteLine(line);
				File.AppendAllText(Path.Combine(DataDirectory, "Events.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
			}
		}

		// The simulated sensor's status (1 valid, -1 no signal, -2 no device, -4 heart-rate error, 10 a message
		// to the user), sent to every client.
		public void SetDeviceStatus(int status, string description)
		{
			DeviceStatus = status;
			DeviceStatusText = description ?? string.Empty;
			foreach (Connection c in ConnectionsCopy())
			{
				c.SendStatus();
			}
		}

		// The clinician pushes a coach suggestion to every client.
		public void Suggest()
		{
			foreach (Connection c in ConnectionsCopy())
			{
				c.Suggestion();
			}
		}

		// A comment added at the server to the sessions being recorded; the number of sessions it went to.
		public int AddComment(string text)
		{
			return ConnectionsCopy().Count(c => c.SendComment(text));
		}

		public string CurrentUser
		{
			get { return Users.CurrentName; }
		}

		public string UserSetting(string user, string key)
		{
			User u = Users.Find(user);
			return u == null ? null : u.Get(key, null);
		}

		public int UserFlag(string user, string flag)
		{
			User u = Users.Find(user);
			int value;
			return u != null && u.Flags.TryGetValue(flag, out value) ? value : 0;
		}

		public IList<string> SessionFiles(string user)
		{
			return Sessions.Of(Users.Find(user)).Select(s => s.Path).ToList();
		}

		public IList<string> Tests(string user)
		{
			User u = Users.Find(user);
			return u == null ? new List<string>() : u.Tests.Select(t => t.ToString()).ToList();
		}

		// The bundles of the engine stand-in (plain text lists of asset paths) under <data>/Packages.
		void WritePackages()
		{
			string folder = Path.Combine(DataDirectory, "Packages");
			Directory.CreateDirectory(folder);
			Assembly assembly = typeof(Server).Assembly;
			foreach (string name in new[] { "Default", "Ease", "PPZ" })
			{
				using (Stream stream = assembly.GetManifestResourceStream("Packages." + name))
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					File.WriteAllText(Path.Combine(folder, name + ".unity3d"), reader.ReadToEnd(), new UTF8Encoding(false));
				}
			}
		}

		// The music the audio options offer: <data>/Audio, given three short tones when empty.
		void WriteAudioFiles()
		{
			string folder = Path.Combine(DataDirectory, "Audio");
			Directory.CreateDirectory(folder);
			if (Directory.GetFiles(folder).Length > 0)
			{
				return;
			}
			string[] names = { "Calm Waters", "Morning Light", "Slow Tide" };
			double[] tones = { 220, 261.63, 196 };
			for (int i = 0; i < names.Length; i++)
			{
				File.WriteAllBytes(Path.Combine(folder, names[i] + ".wav"), Tone(tones[i], 2.0, 22050));
			}
		}

		static byte[] Tone(double frequency, double seconds, int rate)
		{
			int samples = (int)(seconds * rate);
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
				w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples * 2);
				for (int i = 0; i < samples; i++)
				{
					double envelope = Math.Min(1, Math.Min(i, samples - i) / (0.1 * rate));
					w.Write((short)(8000 * envelope * Math.Sin(2 * Math.PI * frequency * i / rate)));
				}
				w.Flush();
				return ms.ToArray();
			}
		}
	}
}
