// Stand-in for the measurement server: one client connection. It runs the handshake, answers the client's
// messages from the server's state and streams the simulated device's data.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SVServer
{
	sealed partial class Connection
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static int seedCounter;

		readonly Server server;
		readonly Socket socket;
		readonly object sendGate = new object();
		readonly object gate = new object();
		readonly Random random = new Random(Environment.TickCount ^ Interlocked.Increment(ref seedCounter));
		readonly Device device;
		volatile bool open = true;
		bool authenticated;
		long serverQuery;
		bool streamMeasurements = true;
		readonly HashSet<string> urgent = new HashSet<string>();
		Recording recording;
		float recordInterval = 0.5f;
		string feedback = "HRV";
		string lastSuggestion = string.Empty;

		public Connection(Server server, Socket socket)
		{
			this.server = server;
			this.socket = socket;
			device = new Device(random.Next());
		}

		public void Start()
		{
			new Thread(ReadLoop) { IsBackground = true, Name = "SVServer client" }.Start();
		}

		public void Close()
		{
			if (!open)
			{
				return;
			}
			open = false;
			lock (gate)
			{
				StopRecording(null);
			}
			try
			{
				socket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			socket.Close();
			server.Closed(this);
			server.Log("client disconnected");
		}

		User CurrentUser
		{
			get { return server.Users.Find(server.Users.CurrentName); }
		}

		#region Sending

		void Send(XElement message)
		{
			string text = Protocol.ToText(message);
			server.Log("-> " + (text.Length > 160 ? text.Substring(0, 160) + "..." : text));
			SendRaw(text);
		}

		void SendRaw(string text)
		{
			if (!open)
			{
				return;
			}
			try
			{
				lock (sendGate)
				{
					foreach (string packet in Protocol.Frame(text))
					{
						byte[] bytes = Encoding.UTF8.GetBytes(packet);
						socket.Send(bytes);
					}
				}
			}
			catch (Exception)
			{
				Close();
			}
		}

		static XElement Cmd(string cmd, params object[] content)
		{
			return Protocol.X(SVXml.TYPE_CMD, Protocol.A(SVXml.ATT_CMD, cmd), content);
		}

		static XAttribute A(object name, object value)
		{
			return Protocol.A(name, value);
		}

		static string At(XElement e, object name)
		{
			XAttribute a = e.Attribute(name.ToString());
			return a == null ? string.Empty : a.Value;
		}

		static float AtFloat(XElement e, object name, float fallback)
		{
			float value;
			return float.TryParse(At(e, name), NumberStyles.Float, Inv, out value) ? value : fallback;
		}

		public void SendStatus()
		{
			if (authenticated)
			{
				Send(Protocol.X(SVXml.TYPE_STATUS, A(SVXml.ATT_STATUS, server.DeviceStatus), A(SVXml.ATT_DEVICE, "Simulated Measurements"), A(SVXml.ATT_DESCRIPTION, server.DeviceStatusText)));
			}
		}

		// A comment the server's operator adds to the session being recorded: kept with it and shown on the client's graphs.
		public bool SendComment(string text)
		{
			XElement comment = Protocol.X(SVXml.TYPE_SESSION_COMMENT, A(SVXml.ATT_TEXT, text));
			lock (gate)
			{
				if (recording == null)
				{
					return false;
				}
				SessionComment(comment);
			}
			Send(comment);
			return true;
		}

		#endregion

		#region Receiving

		void ReadLoop()
		{
			server.Log("client connected");
			long Query()
			{
				long a = random.Next(10, 99), b = random.Next(10, 99), c = random.Next(10, 99);
				return a * 10000 + b * 100 + c;
			}
			serverQuery = Query();
			// the server opens the handshake; it never sends a seed
			XElement request = Protocol.X(SVXml.TYPE_AUTH_REQ_CLIENT, A(SVXml.ATT_AUTH_QUERY, serverQuery));
			if (server.RunMode == 3)
			{
				request.Add(A(SVXml.ATT_TEXT, "IDLE"));
			}
			Send(request);

			ElementSplitter splitter = new ElementSplitter();
			Decoder decoder = Encoding.UTF8.GetDecoder();
			byte[] bytes = new byte[65536];
			char[] chars = new char[65537];
			while (open)
			{
				int count;
				try
				{
					count = socket.Receive(bytes);
				}
				catch (Exception)
				{
					break;
				}
				if (count <= 0)
				{
					break;
				}
				int charCount = decoder.GetChars(bytes, 0, count, chars, 0);
				splitter.Append(chars, charCount);
				string element;
				while (open && (element = splitter.Next()) != null)
				{
					Handle(element);
				}
			}
			Close();
		}

		void Handle(string text)
		{
			server.Log("<- " + (text.Length > 160 ? text.Substring(0, 160) + "..." : text));
			XElement e;
			try
			{
				e = XElement.Parse(text);
			}
			catch (Exception ex)
			{
				server.Log("   not XML: " + ex.Message);
				return;
			}
			if (e.Name.LocalName == "policy-file-request")
			{
				SendRaw("<cross-domain-policy><allow-access-from domain=\"*\" to-ports=\"" + Server.Port + "\"/></cross-domain-policy>");
				return;
			}
			char type = e.Name.LocalName[0];
			if (!authenticated)
			{
				if (type == SVXml.TYPE_AUTH_RESP_CLIENT)
				{
					Authenticate(e);
				}
				else
				{
					server.Log("   ignored before the handshake");
				}
				return;
			}
			try
			{
				lock (gate)
				{
					Dispatch(type, e);
				}
			}
			catch (Exception ex)
			{
				server.Log("   failed: " + ex.Message);
			}
		}

		// The client's answer must be (c+1)(b+2)(a+3) for the query a,b,c (two decimal digits each, c first).
		public static long AuthenticationResponse(long query)
		{
			long c = query / 10000, b = query % 10000 / 100, a = query % 100;
			return (c + 1) * (b + 2) * (a + 3);
		}

		void Authenticate(XElement e)
		{
			long response, clientQuery;
			if (!long.TryParse(At(e, SVXml.ATT_AUTH_RESPONSE), out response) || response != AuthenticationResponse(serverQuery) ||
				!long.TryParse(At(e, SVXml.ATT_AUTH_QUERY), out clientQuery))
			{
				server.Log("   wrong answer to the handshake: refused");
				Close();
				return;
			}
			authenticated = true;
			server.Log("   client " + At(e, SVXml.ATT_TYPE) + " authenticated");
			Send(Protocol.X(SVXml.TYPE_AUTH_RESP_SERVER, A(SVXml.ATT_AUTH_RESPONSE, AuthenticationResponse(clientQuery))));
			lock (gate)
			{
				Welcome();
			}
			new Thread(StreamLoop) { IsBackground = true, Name = "SVServer stream" }.Start();
		}

		// What the client waits for after the handshake.
		void Welcome()
		{
			Send(Cmd("SetProperty", A(SVXml.ATT_TYPE, "RunMode"), A(SVXml.ATT_VALUE, server.RunMode)));
			Send(Cmd("SetProperty", A(SVXml.ATT_TYPE, "BVPAvailable"), A(SVXml.ATT_VALUE, 1)));
			Send(Cmd("SetProperty", A(SVXml.ATT_TYPE, "SCLAvailable"), A(SVXml.ATT_VALUE, 1)));
			Send(Protocol.X(SVXml.TYPE_DATABASE_DIRECTORY, A(SVXml.ATT_DIRECTORY, server.DataDirectory)));
			Send(Protocol.X(SVXml.TYPE_ROOT_DATA_DIRECTORY, A(SVXml.ATT_DIRECTORY, server.Users.UsersFolder)));
			SendStatus();
			Send(Catalog.FeedbackList());
			Send(Catalog.DifficultyList());
			Send(Catalog.CategoryList());
			Send(Catalog.DeviceList());
			SendDisplayList();
			Send(Catalog.MeasurementList());
			Send(Cmd("SetCoachSuggestionsEnabled", A(SVXml.ATT_VALUE, server.CoachSuggestionsEnabled ? 1 : 0)));
			Send(Cmd("SetAlwaysUnlockMainMenu", A(SVXml.ATT_VALUE, server.AlwaysUnlockMainMenu ? 1 : 0)));
			if (server.Edition == "EmotionDetection")
			{
				Send(Cmd("EmotionDetection"));
			}
			if (server.RunMode == 4 && server.SingleLevel != string.Empty)
			{
				Send(Cmd("LoadLevel", A(SVXml.ATT_VALUE, server.SingleLevel)));
			}
			ApplyUser(CurrentUser);
		}

		void SendDisplayList()
		{
			XElement list = Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_DISPLAY));
			lock (server.Displays)
			{
				foreach (string display in server.Displays)
				{
					list.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_DISPLAY, display)));
				}
			}
			Send(list);
		}

		void Dispatch(char type, XElement e)
		{
			switch (type)
			{
				case SVXml.TYPE_REQ: Request(e); break;
				case SVXml.TYPE_CMD: Command(e); break;
				case SVXml.TYPE_STATUS: ClientStatus(e); break;
				case SVXml.TYPE_COACH_PAGE: SetCoachPage(e); break;
				case SVXml.TYPE_COACH_END: SetCoachCompleted(); break;
				case SVXml.TYPE_DIFFICULTY_LEVEL: SetDifficulty(e); break;
				case SVXml.TYPE_FEEDBACK_MEASUREMENT: SetFeedback(e); break;
				case SVXml.TYPE_SESSION_START: SessionStart(e); break;
				case SVXml.TYPE_SESSION_PAUSE: SessionPause(); break;
				case SVXml.TYPE_SESSION_STOP: StopRecording(At(e, SVXml.ATT_TYPE)); break;
				case SVXml.TYPE_SESSION_COMMENT: SessionComment(e); break;
				case SVXml.TYPE_SESSION_OPEN: SessionOpen(e); break;
				case SVXml.TYPE_REQ_STAT: Statistics(e); break;
				case SVXml.TYPE_TEST: StoreTest(e); break;
				case SVXml.TYPE_ADVANCED_CONFIG: server.Record("advanced configuration asked for " + At(e, "Type")); break;
				default: server.Log("   unknown message"); break;
			}
		}

		#endregion

		#region Streaming

		void StreamLoop()
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0, measurementClock = 0, guiClock = 0;
			while (open)
			{
				Thread.Sleep(20);
				double now = clock.Elapsed.TotalSeconds;
				double dt = Math.Min(0.5, now - last);
				last = now;
				List<string> messages = new List<string>();
				lock (gate)
				{
					for (double left = dt; left > 1e-9; left -= 0.02)
					{
						device.Step(Math.Min(0.02, left));
					}
					if (recording != null)
					{
						recording.Advance((float)dt, device);
					}
					foreach (double ibi in device.Beats)
					{
						messages.Add(Protocol.ToText(Cmd("HeartBeat", A(SVXml.ATT_VALUE, Protocol.F(ibi, 3)), A(SVXml.ATT_TIME, Protocol.F(device.Time, 3)))));
					}
					device.Beats.Clear();
					if (server.DeviceStatus != -1 && server.DeviceStatus != -2)
					{
						messages.Add(device.DataPacket(server.DeviceStatus == -4));
					}
					measurementClock += dt;
					if (measurementClock >= 0.2)
					{
						measurementClock = 0;
						if (streamMeasurements || urgent.Count > 0)
						{
							messages.Add(Protocol.ToText(MeasurementData()));
						}
					}
					guiClock += dt;
					if (guiClock >= 1)
					{
						guiClock = 0;
						if (recording != null)
						{
							messages.Add(Protocol.ToText(GuiSettings()));
						}
					}
				}
				foreach (string message in messages)
				{
					SendRaw(message);
				}
			}
		}

		XElement MeasurementData()
		{
			XElement data = Protocol.X(SVXml.TYPE_MEASUREMENT_DATA, A(SVXml.ATT_TIME, Protocol.F(device.Time, 3)));
			foreach (MeasurementInfo m in MeasurementInfo.All)
			{
				if (!streamMeasurements && !urgent.Contains(m.ID))
				{
					continue;
				}
				data.Add(A(m.Attribute, m.Spectral ? device.SpectralValue(m.ID) : Protocol.F(device.Value(m.ID), 4)));
			}
			return data;
		}

		XElement GuiSettings()
		{
			int seconds = (int)recording.ActiveTime;
			List<float> smoothness = recording.Data.Values("WDHRVLFP");
			int average = (int)Math.Round(100 * SessionData.Avg(smoothness));
			return Protocol.X(SVXml.TYPE_GUI_SETTING,
				Protocol.X("a", A("I", "SessionTime"), A("E", string.Format(Inv, "{0:00}:{1:00}", seconds / 60, seconds % 60))),
				Protocol.X("a", A("I", "AverageHRV"), A("E", average + "%")));
		}

		#endregion
	}
}
