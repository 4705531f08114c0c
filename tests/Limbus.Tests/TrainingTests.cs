/*
 * Checks the graph-training pages in two ways. The six G tests run the program end to end: WithAnn
 * builds an App with a saved user, App.Run plays a script of waits, clicks and screen dumps, and
 * the assertions read the log, the dumps and the sessions the server saved, which Sessions polls
 * for after the run. The remaining tests call the program's own classes directly and use
 * reflection to reach private members. In every G test the user is saved before App.Run starts the
 * program, and the App is disposed after the assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The graph-training jobs (G1-G6), from the start through the main menu or the server's section, and the rules
// they rest on (accumulated score colour, time zones, graph axes, time labels, rects).
[Collection("server")]
public class TrainingTests
{
	// Ann, the current user, coach done, with her stored settings.
	static App WithAnn(string edition, params string[] settings)
	{
		App app = new App(edition);
		SVServer.User ann = app.AddUser("Ann");
		ann.Set("CoachCompleted", 1);
		// Settings come as flat key/value pairs, so ("SecondsPerBreath", "9.7", "DifficultyLevel",
		// "0") makes two Set calls. An odd count throws on settings[i + 1].
		for (int i = 0; i < settings.Length; i += 2)
			ann.Set(settings[i], settings[i + 1]);
		// Saved once, after every pair, so all the values are stored before the caller starts the
		// program.
		ann.Save();
		return app;
	}

	// The sessions the server recorded for Ann (saved once the program has gone).
	static List<SVServer.SessionData> Sessions(App app)
	{
		// Polls up to 50 times, 100 ms apart, which is about 5 s. It then returns the list even if
		// it is still empty, and the caller's Single() fails.
		for (int i = 0; i < 50 && app.Server.Sessions.Of(app.Server.Users.Find("Ann")).Count == 0; i++)
			Thread.Sleep(100);
		return app.Server.Sessions.Of(app.Server.Users.Find("Ann"));
	}

	// The Workshops list covers the middle of its button: the button is pressed where the list leaves it free.
	const string GraphTraining = "until Don't Show Next Time 30\nclick Don't Show Next Time\nwait 0.5\nclick 550 427\nwait 0.5\nclick Graph Training\n";

	/// <summary>
	/// Parses group 1 of the first match. If the pattern does not match, int.Parse throws and the
	/// test fails.
	/// </summary>
	static int Number(string screen, string pattern)
	{
		return int.Parse(Regex.Match(screen, pattern).Groups[1].Value);
	}

	[Fact]
	public void G1AccumulatedScoreCountsTheTimeInTheSmoothnessZones()
	{
		using (App app = WithAnn(null, "SecondsPerBreath", "9.7", "DifficultyLevel", "0"))
		{
			App.Output run = App.Run(GraphTraining + "until Accumulated Smoothness 10\nwait 8\nscreen\nquit\n");
			Assert.Contains("Nav: opening GraphTraining", run.Log);
			Assert.Contains("Your Time in Different Zones of Smoothness", run.Screen);
			// "Med(?:ium|\\.)" accepts either spelling of the middle zone. The 99–101 range allows
			// for each percentage being rounded.
			int low = Number(run.Screen, "Low - (\\d+)%"), medium = Number(run.Screen, "Med(?:ium|\\.) - (\\d+)%"), high = Number(run.Screen, "High - (\\d+)%");
			Assert.InRange(low + medium + high, 99, 101);
			// Each figure is the number on the "Label 630" line directly above its caption line.
			int longest = Number(run.Screen, "Label 630 \\d+ \\d+ \\d+ (\\d+)\nLabel .* Longest Time Smooth");
			int total = Number(run.Screen, "Label 630 \\d+ \\d+ \\d+ (\\d+)\nLabel .* Total Time Smooth");
			int average = Number(run.Screen, "Label 630 \\d+ \\d+ \\d+ (\\d+)\nLabel .* Average Time Smooth");
			// Smooth time has to be ordered, with average ≤ longest ≤ total. Any smooth time at
			// all means Low can't be 100%. Passing run.Screen shows the dump when the assertion
			// fails.
			Assert.True(longest <= total && average <= longest && total <= 10 && (total == 0 || low < 100), run.Screen);
			Assert.Equal("Graph Training", Sessions(app).Single().SessionSubType);
		}
	}

	[Fact]
	public void G2TheStoredGraphingScreenOpensThePacerPageWhoseFigureHidesWithOneClick()
	{
		using (WithAnn(null, "GraphingScreen", "PagePacer"))
		{
			App.Output run = App.Run(GraphTraining + "until Pause 10\nwait 3\nscreen\nclick Hide\nwait 0.5\nscreen\n" +
				"click Pause\nwait 2\nclick Resume\nwait 1\nscreen\nclick Reset\nwait 1\nscreen\nquit\n");
			// One dump per screen command, in order: the page as shown, after Hide, after Pause
			// and Resume, and after Reset.
			string[] screens = run.Screen.Split("--\n");
			Assert.Matches("Label \\d+ \\d+ \\d+ 25 Pacer\n", screens[0]);
			Assert.Matches("Label 388 0 \\d+ 48 00:0\\d   \\d+%", screens[0]);
			Assert.Contains("Button 0 456 78 32 Hide", screens[0]);
			const string figure = "Texture \\d+ \\d+ [1-9]\\d* [1-9]\\d* images/BreathingDemo/breathe";	// hidden, it plays on at 0x0
			// The figure pattern needs a non-zero size, so a figure shrunk to 0x0 no longer
			// matches.
			Assert.Matches(figure, screens[0]);
			// The Hide button turns into Show.
			Assert.Matches("Button \\d+ \\d+ \\d+ \\d+ Show\n", screens[1]);
			Assert.DoesNotMatch(figure, screens[1]);
			// Reset starts the graph over: the pause marker goes with the rest of its data
			Assert.Matches("Label \\d+ \\d+ \\d+ \\d+ Paused \\d+s\n", screens[2]);
			Assert.DoesNotContain("Paused", screens[3]);
		}
	}

	[Fact]
	public void G3TheServersCustomSCLSessionSetsTheTargetThenLaunchesItsDisplay()
	{
		using (App app = WithAnn(null, "CoachSection", "GraphTrainingSCL", "SessionCategory", "Environments", "SessionSubCategory", "Beach"))
		{
			App.Output run = App.Run("until Continue 20\nwait 2\nclick 946 667\ntype 5\nkey Return\nwait 1\nscreen\nclick Continue\nuntil Limbus Workshops 10\nquit\n");
			Assert.Contains("Nav: opening SCLSettings", run.Log);
			Assert.Contains("Set the starting and target SCL, then press Continue", run.Screen);
			Assert.Matches("Label .* Current SCL, uSiemens", run.Screen);
			// The pattern accepts any SetLow value whose decimals end in 5, such as 2.5 or 10.15.
			Assert.Matches("Sent: <C Type='SCL' Cmd='SetLow' Value='\\d+\\.\\d+5' />", run.Log);
			// The display switch is checked in the server's own Events.log, read after the run.
			Assert.Contains("switch to the display Alive (Beach.xml)", System.IO.File.ReadAllText(System.IO.Path.Combine(app.Server.DataDirectory, "Events.log")));
			Assert.Contains("Nav: opening MainMenu", run.Log);
		}
	}

	[Fact]
	public void G4TheServersBVPSectionShowsThePulseWithTheRateOfEachBeat()
	{
		using (WithAnn(null, "CoachSection", "GraphTrainingBVP"))
		{
			App.Output run = App.Run("until Blood Volume Pulse 20\nwait 5\nscreen\nquit\n");
			// Collects each label whose third and fourth numbers are 18 and 20 and whose text is a
			// whole number. Each one must be a plausible rate, and there must be at least four.
			int[] beats = Regex.Matches(run.Screen, "Label \\d+ \\d+ 18 20 (\\d+)\n").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			Assert.True(beats.Length >= 4, run.Screen);
			Assert.All(beats, bpm => Assert.InRange(bpm, 40, 160));
		}
	}

	[Fact]
	public void G5TheEmotionDetectionEditionOpensTheQuadrantsAndRecordsTheEmotionsAsComments()
	{
		using (App app = WithAnn("EmotionDetection", "GraphingScreen", "PageEmotionQuadrantsWithHistory"))
		{
			App.Output run = App.Run("until Ann 20\nclick Ann\nuntil Include Weak Emotions 10\nwait 6\nscreen\nquit\n");
			Assert.Contains("Nav: opening EmotionDetection", run.Log);
			// This edition goes straight from the user choice to the emotion page, without the
			// main menu.
			Assert.DoesNotContain("Nav: opening MainMenu", run.Log);
			foreach (string area in new[] { "Pleasant", "Calm", "Deeply Relaxed", "Anxious", "Very Excited" })
				Assert.Matches("Box .* " + area + "\n", run.Screen);
			// the most active emotion, each time it changes, is sent to the server, which keeps those sent once the
			// session has started; the graphs, reset as the session starts, show those
			string[] sent = Regex.Matches(run.Log, "Sent: <J Text='(.*)' />").Select(m => m.Groups[1].Value).ToArray();
			// Keeps only the sends after the first "SVSessionStart" in the log. If that text is
			// missing, IndexOf returns -1 and Substring throws.
			string[] recorded = Regex.Matches(run.Log.Substring(run.Log.IndexOf("SVSessionStart")), "Sent: <J Text='(.*)' />").Select(m => m.Groups[1].Value).ToArray();
			Assert.NotEmpty(sent);
			Assert.All(sent, area => Assert.Matches("Box .* " + area + "\n", run.Screen));
			Assert.All(recorded, area => Assert.Matches("Label \\d+ \\d+ \\d+ 20 " + area + "\n", run.Screen));
			// The server's markers must equal the recorded sends one for one, in order.
			Assert.Equal(recorded, Sessions(app).Single().Markers.Select(m => m.Value));
			Assert.Equal("Emotion Detection", Sessions(app).Single().SessionSubType);
		}
	}

	[Fact]
	public void G6AServerCommentShowsOnTheGraphWithTheSessionTimeAndHRVAverage()
	{
		using (App app = WithAnn(null, "CoachSection", "GraphTrainingBVP"))
		{
			// App.Run blocks, so the comment is pushed from another task. It retries every 100 ms,
			// for up to about 30 s, while AddComment returns 0.
			Task comment = Task.Run(() =>
			{
				for (int i = 0; i < 300 && app.Server.AddComment("Breathe out slowly") == 0; i++)
					Thread.Sleep(100);
			});
			App.Output run = App.Run("until Breathe out slowly 30\nwait 3\nscreen\nquit\n");
			// Waits for the task to end before asserting and before the App is disposed.
			comment.Wait();
			Assert.Matches("Label \\d+ \\d+ \\d+ 20 Breathe out slowly\n", run.Screen);
			Assert.Matches("Label 388 0 \\d+ 48 00:\\d\\d   \\d+%", run.Screen);
			// Exactly one marker, so the comment was stored once.
			Assert.Equal("Breathe out slowly", Sessions(app).Single().Markers.Single().Value);
		}
	}

	// A comment that comes while the y axis moves (the graph ranging itself to new data) before the graph is drawn
	// again is still laid out on the graph.
	[Fact]
	public void ACommentStaysWhenTheYAxisMovesBeforeTheGraphIsDrawn()
	{
		// The component is used bare, with no scene or server.
		LineGraphTraining graph = new GameObject("Graph").AddComponent<LineGraphTraining>();
		MethodInfo layout = typeof(LineGraphTraining).GetMethod("ProcessLayoutFlags", BindingFlags.NonPublic | BindingFlags.Instance);
		graph.Layout(new Rect(0f, 0f, 800f, 300f));
		// Applies the first layout so the graph is laid out before the comment arrives.
		layout.Invoke(graph, null);
		graph.AddComment("Breathe out slowly", -1f);
		// AxisMax is a Vector2 value, so moving the y maximum needs a new vector that keeps x.
		graph.AxisMax = new Vector2(graph.AxisMax.x, 2f);
		// The second pass handles the axis change and the comment together.
		layout.Invoke(graph, null);
		Assert.Equal(new[] { "Breathe out slowly" }, typeof(LineGraphTraining).GetField("displayedCommentsStrings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph));
	}

	[Fact]
	public void ScoreColourGoesFromRedToGreenThroughTheSmoothnessStops()
	{
		Type page = typeof(GraphTrainingPageAccumulatedScore);
		MethodInfo colour = page.GetMethod("GetColorForHRSmoothness", BindingFlags.NonPublic | BindingFlags.Static);
		Color[] stops = (Color[])page.GetField("smoothnessColors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		// Wraps the reflected static call: the float is boxed in and the Color is unboxed out.
		Func<float, Color> at = v => (Color)colour.Invoke(null, new object[] { v });
		Assert.Equal(5, stops.Length);
		// Five stops split 0..1 into steps of 0.25, and values outside the range clamp to the end
		// stops. So 0.5 lands on stops[2], and 0.125 lands halfway between stops[0] and stops[1].
		Assert.Equal(stops[0], at(0f));
		Assert.Equal(stops[0], at(-1f));
		Assert.Equal(stops[2], at(0.5f));
		Assert.Equal(stops[4], at(1f));
		Assert.Equal(stops[4], at(2f));
		Assert.Equal(Color.Lerp(stops[0], stops[1], 0.5f), at(0.125f));
	}

	[Fact]
	public void AxisParamsChooseNiceIncrementsAndLeaveAFlatRangeAlone()
	{
		Calc.GraphAxis a = Calc.GetGraphAxisParams(0f, 9.5f, 5);
		// 0..9.5 with up to 5 labels rounds out to 0..10 by 5, giving the labels 0, 5 and 10.
		Assert.Equal(new[] { 0f, 10f, 5f, 3f }, new[] { a.min, a.max, a.increment, a.numLabels });
		a = Calc.GetGraphAxisParams(-3f, 17f, 5);
		// -3..17 widens to -5..20 by 5, which gives six labels from -5 to 20.
		Assert.Equal(new[] { -5f, 20f, 5f, 6f }, new[] { a.min, a.max, a.increment, a.numLabels });
		a = Calc.GetGraphAxisParams(0f, 4000f, 5);
		Assert.Equal(new[] { 0f, 4000f, 1000f, 5f }, new[] { a.min, a.max, a.increment, a.numLabels });
		a = Calc.GetGraphAxisParams(0f, 9.5f, 5, 4f);
		// A given increment of 4 is used as is: the max becomes 12, with labels 0, 4, 8 and 12.
		Assert.Equal(new[] { 0f, 12f, 4f, 4f }, new[] { a.min, a.max, a.increment, a.numLabels });
		// A flat range, or a limit of one label, gives back the default GraphAxis.
		Assert.Equal(new Calc.GraphAxis(), Calc.GetGraphAxisParams(2f, 2f, 5));
		Assert.Equal(new Calc.GraphAxis(), Calc.GetGraphAxisParams(0f, 10f, 1));
	}

	[Fact]
	public void TimeLabelsAndRectHelpers()
	{
		// Under a minute shows as seconds, such as "5s". Longer times show as mm:ss, and an hour
		// or more as hh:mm:ss, so 4517 s is 1 h 15 min 17 s, or "01:15:17".
		Assert.Equal(new[] { "0s", "5s", "01:05", "01:00:00", "01:15:17" }, new[] { 0, 5, 65, 3600, 4517 }.Select(Calc.GetTimeLabel));

		Rect r = new Rect(10f, 100f, 50f, 20f);
		// RectToGUI flips y against the screen height: y becomes Screen.height - 100 - 20.
		// GUIToRect undoes it.
		Assert.Equal(new Rect(10f, Screen.height - 120f, 50f, 20f), Calc.RectToGUI(r));
		Assert.Equal(r, Calc.GUIToRect(Calc.RectToGUI(r)));
		// ShrinkRect moves each edge in by 5: x 10→15, y 100→105, 50 wide→40, 20 high→10.
		Assert.Equal(new Rect(15f, 105f, 40f, 10f), Calc.ShrinkRect(r, 5f));
		// The 50x50 result is centred in 200x100 at ((200-50)/2, (100-50)/2) = (75, 25).
		Assert.Equal(new Rect(75f, 25f, 50f, 50f), Calc.SizeRectInRect(new Rect(0f, 0f, 200f, 100f), 0.5f, 0.5f, Calc.Align.CenterCenter, Vector2.zero, 1f, false));
		// Top is at the high y: y = 100 - 20 - 3 = 77 and x = 0 + 2.
		Assert.Equal(new Rect(2f, 77f, 20f, 20f), Calc.AlignRectInRect(new Rect(0f, 0f, 20f, 20f), new Rect(0f, 0f, 200f, 100f), Calc.Align.TopLeft, new Vector2(2f, 3f), false));
		// At bottom right, x = 200 - 20 - 2 = 178 and y = 3.
		Assert.Equal(new Rect(178f, 3f, 20f, 20f), Calc.AlignRectInRect(new Rect(0f, 0f, 20f, 20f), new Rect(0f, 0f, 200f, 100f), Calc.Align.BottomRight, new Vector2(2f, 3f), false));

		// This rect starts at x 60, exactly where r ends, since 10 + 50 = 60.
		Rect touching = new Rect(60f, 100f, 10f, 10f);
		// RectsIntersectStrict counts a shared edge as intersecting, and RectsIntersect does not.
		// Overlapping by 1x1 at (59, 119) counts for both, while a 1-unit gap at x 61 fails even
		// the strict test.
		Assert.True(Calc.RectsIntersectStrict(r, touching));
		Assert.False(Calc.RectsIntersect(r, touching));
		Assert.True(Calc.RectsIntersect(r, new Rect(59f, 119f, 10f, 10f)));
		Assert.False(Calc.RectsIntersectStrict(r, new Rect(61f, 100f, 10f, 10f)));
	}
}
