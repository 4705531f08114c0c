using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// The protocol rules, through the real SVClient (on a GameObject, as the start makes it) against the server
// stand-in on loopback. Only the packets a test names reach the client's Parse: the rest (users, coach
// sections) would open scenes, which need the player.
[Collection("server")]
public class ProtocolTests
{
	/// <summary>
	/// The same test name is used to store the questionnaire and to ask for its list.
	/// </summary>
	const string Test = "Stress and Performance: Self-Assessment";

	sealed class Client : IDisposable
	{
		public readonly SVClient SV;
		/// <summary>
		/// Every received packet is kept, parsed or not, so Count can see packets no test hands to
		/// Parse.
		/// </summary>
		public readonly List<string> Packets = new List<string>();
		readonly XMLPacketAssembler assembler = new XMLPacketAssembler();
		/// <summary>
		/// One receive buffer, reused on every call to Receive.
		/// </summary>
		readonly char[] chars = new char[1450];

		public Client(bool authenticate = true)
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", true);	// as ServerConnect sets it
			// Cleared so that a client left by an earlier test is not the one found through
			// instance.
			SVClient.instance = null;
			SV = new GameObject("ServerConnection").AddComponent<SVClient>();
			Assert.True(SV.Init());
			SV.ReceiveTimeout = 10;
			// as ServerConnect.Authenticate: the handshake, then the working directory
			Assert.True(!authenticate || Pump(() => SV.IsAuth() && SV.SVGetWorkingDirectory().IsComplete, "<A", "<Q", "<C Cmd=\"SetProperty\""));
		}

		// Receives until done, handing the packets that start with one of the prefixes to the client's Parse.
		public bool Pump(Func<bool> done, params string[] parse)
		{
			Stopwatch clock = Stopwatch.StartNew();
			// done is checked before each receive, so a condition already true returns at once
			// without reading.
			while (!done())
			{
				// Gives up, returning false, once the connection drops or 15 s have passed.
				if (!SV.IsConnected() || clock.Elapsed.TotalSeconds > 15)
					return false;
				// The assembler keeps a partial packet between calls until its terminator arrives.
				assembler.ProcessNullTerminated(chars, SV.Receive(chars), null);
				while (assembler.HasMorePackets)
				{
					string packet = assembler.NextPacket;
					Packets.Add(packet);
					// With no prefixes given, Any is false for every packet, so nothing is parsed
					// and the packets are only collected.
					if (parse.Any(packet.StartsWith))
						SV.Parse(packet);
				}
			}
			return true;
		}

		public int Count(string prefix)
		{
			return Packets.Count(p => p.StartsWith(prefix));
		}

		public void Dispose()
		{
			SV.Free();
		}
	}

	[Fact]
	public void TheClientClosesWhenTheServersAnswerToItsQueryIsWrong()
	{
		using (App app = new App())
		using (Client client = new Client(false))
		{
			// Only the server's first packets are parsed, and the query is only collected, so the
			// test itself can give a wrong answer next.
			Assert.True(client.Pump(() => client.Count("<Q") > 0, "<A"));
			client.SV.Parse("<Q AuthResponse='0'/>");
			Assert.False(client.SV.IsConnected() || client.SV.IsAuth());
		}
	}

	[Fact]
	public void DataPacketsOfTheServerFillTheLiveValues()
	{
		using (App app = new App())
		using (Client client = new Client())
		{
			Assert.True(client.Pump(() => client.Count("<D") > 0));
			string packet = client.Packets.First(p => p.StartsWith("<D"));
			client.SV.Parse(packet);
			// Maps each attribute letter of the packet to its value, read with the invariant
			// culture as the packet writes it.
			Dictionary<char, float> sent = Regex.Matches(packet, "(\\w)='([^']*)'").ToDictionary(m => m.Groups[1].Value[0], m => float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
			char[] keys = { SVXml.ATT_BVP, SVXml.ATT_ABS_HEART_RATE, SVXml.ATT_HEART_RATE, SVXml.ATT_HRV, SVXml.ATT_BREATH_PACER, SVXml.ATT_HEART_RATE_ERROR, SVXml.ATT_METER_1, SVXml.ATT_METER_2, SVXml.ATT_SCL };
			// The linkProperty index that each key above fills, pair by pair.
			int[] links = { 0, 1, 3, 4, 5, 9, 10, 11, 12 };
			for (int i = 0; i < keys.Length; i++)
				Assert.Equal(keys[i] == SVXml.ATT_ABS_HEART_RATE ? 300f * sent[keys[i]] : sent[keys[i]], ServerData.linkProperty[links[i]]);
			Assert.InRange(ServerData.linkProperty[1], 40f, 200f);
			// Seconds per breath are stored ×100 and rounded to one decimal: 0.0825 gives 8.3
			// (8.25 rounded).
			Assert.Equal(Math.Round(100 * sent[SVXml.ATT_SECONDS_PER_BREATH], 1), ServerData.linkProperty[6], 3);
			// values of different widths: a short one after a longer one
			client.SV.Parse("<D H='0.123456' V='0.5' Z='0.25' />");
			Assert.Equal(new[] { 0.123456f, 0.5f, 0.25f }, new[] { ServerData.linkProperty[3], ServerData.linkProperty[4], ServerData.linkProperty[5] });
		}
	}

	[Fact]
	public void ARecordedSessionGivesItsSummaryAndOneStatisticAnswer()
	{
		using (App app = new App())
		using (Client client = new Client())
		{
			app.AddUser("Ann");
			client.SV.SVSetSessionType("Techniques", "Breathing");
			client.SV.SVSessionStart("Limbus");
			Stopwatch clock = Stopwatch.StartNew();
			// Records for 1.5 s, parsing nothing, so the stored session has a duration above 0.5
			// s.
			Assert.True(client.Pump(() => clock.Elapsed.TotalSeconds > 1.5));
			client.SV.SVSessionStop("Summary");
			Assert.True(client.Pump(() => client.SV.IsSummaryReceived(), "<f", "<T"));
			SVServer.SessionData session = app.Server.Sessions.Of(app.Server.Users.Find("Ann")).Single();
			Assert.True(session.Duration > 0.5f);
			Assert.Equal(session.Duration, SessionTypeSummary.sessionSummary[(int)SessionTypeSummary.Statistic.Duration], 0.001);
			Assert.Equal(session.Statistic("WDHRS", "Average"), SessionTypeSummary.sessionSummary[(int)SessionTypeSummary.Statistic.HRAverage], 0.001);

			SessionTypeSummary.ReqStatistic[] asked = { new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRAverage, SessionTypeSummary.Combination.Average),
				new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVMax, SessionTypeSummary.Combination.Max),
				new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.Duration, SessionTypeSummary.Combination.Total) };
			// Cleared first so no answer of an earlier request counts as returned.
			client.SV.ClearSessionTypeStatistic();
			client.SV.SVRequestSessionTypeStatistic("Techniques", "Breathing", new ArrayList(asked));
			client.SV.SVRequestSummary(session.FileName);	// answered after every answer to the statistics
			// Nothing has been pumped yet, so no statistic has come back.
			Assert.False(client.SV.AllStatisticResponsesReturned());
			Assert.True(client.Pump(() => client.SV.IsSummaryReceived(), "<s", "<T"));
			Assert.True(client.SV.AllStatisticResponsesReturned());
			SessionTypeSummary stats = client.SV.GetSessionTypeStatistic();
			Assert.Equal(1, stats.GetSessionCount("Techniques", "Breathing"));
			// Expected values in the order of asked: heart rate average, HRV maximum, duration.
			float[] expected = { session.StatisticFor(SVXml.ATT_HEART_RATE, "Average"), session.StatisticFor(SVXml.ATT_HRV, "Max"), session.Duration };
			for (int i = 0; i < asked.Length; i++)
				Assert.Equal(expected[i], float.Parse(stats.GetStatisticValue("Techniques", "Breathing", asked[i]), CultureInfo.InvariantCulture), 0.001);
		}
	}

	[Fact]
	public void TheQuestionnaireIsStoredAndListed()
	{
		using (App app = new App())
		using (Client client = new Client())
		{
			app.AddUser("Ann");
			TestData.Questionnaire sent = new TestData.Questionnaire();
			sent.Init();
			sent.userName = "Ann";
			sent.testName = Test;
			sent.finishTime = "2024-05-01 10-00-00";
			sent.userAge = 41;
			sent.userSex = 'f';
			for (int i = 0; i < 12; i++)
				sent.data.Add(i % 4);
			sent.COG = 7;
			sent.SOM = 9;
			client.SV.SVSendTestResults(sent);
			client.SV.SVRequestTestList("Ann", Test);
			Assert.True(client.Pump(() => client.SV.IsTestListReturned(), "<l"));
			TestData.Questionnaire listed = (TestData.Questionnaire)Assert.Single(TestData.psychTests);
			// The list carries only the finish time and the two scores; the full answers need the
			// request below.
			Assert.Equal(new object[] { sent.finishTime, 7, 9 }, new object[] { listed.finishTime, listed.COG, listed.SOM });

			client.SV.SVRequestTest("Ann", Test, sent.finishTime, true);
			Assert.True(client.Pump(() => client.SV.IsTestReturned(), "<t"));
			TestData.Questionnaire back = TestData.psychTest;
			Assert.Equal(new object[] { "Ann", 41, 'f', 7, 9 }, new object[] { back.userName, back.userAge, back.userSex, back.COG, back.SOM });
			Assert.Equal(sent.data.Cast<int>(), back.data.Cast<int>());
		}
	}
}
