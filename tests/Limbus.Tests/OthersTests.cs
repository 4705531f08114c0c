using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The other parts: the mini game, the tool and test scenes opened by name, the dialog toolkit through its callers.
[Collection("server")]
public class OthersTests
{
	// The audio options of the skin conductance training page (the user's graphing screen, set on the server),
	// opened from the main menu's Graph Training: the server's music list, a piece chosen, the volume at target
	// set with its slider, the dialog closed.
	[Fact]
	public void AudioOptionsChooseTheServersMusicAndVolume()
	{
		using (App app = new App())
		{
			SVServer.User user = app.AddUser("Ann");
			user.Set("CoachCompleted", 1);
			user.Set("GraphingScreen", "PageSkinConductance");
			user.Flags["FirstMainMenu"] = 1;
			user.Save();
			App.Output run = App.Run("until Limbus Workshops 30\nclick 590 427\nwait 0.5\nclick Graph Training\nuntil Audio Options 10\nclick Audio Options\nwait 1\nscreen\n" +
				"click Morning Light\nclick 466 476\nwait 1\nclick Close\nwait 0.5\nscreen\nquit\n");
			string[] screens = run.Screen.Split("--\n");
			Assert.Contains("Window 398 276 485 248 Audio Options", screens[0]);
			Assert.Contains("Slow Tide", screens[0]);
			Assert.Contains("Slider 410 470 224 12 0.75", screens[0]);
			Assert.DoesNotContain("Window", screens[1]);
			lock (app.Server.Audio)
			{
				Assert.Equal("Morning Light.wav", app.Server.Audio["CurrentAudioFile"]);
				Assert.Equal("WDSCLR", app.Server.Audio["LinkedMeasurement"]);
				Assert.Equal(0.25, double.Parse(app.Server.Audio["MaximalVolume"], System.Globalization.CultureInfo.InvariantCulture), 2);
			}
		}
	}

	// The mini game as a display of its own (the server's single-level run mode): coins thrown along the breath
	// pacer fall onto the collector that the heart rate moves; its +/- buttons set the user's breath time.
	[Fact]
	public void MiniGameCollectsCoinsAndSetsTheBreathTime()
	{
		using (App app = new App())
		{
			app.Server.RunMode = 4;
			app.AddUser("Ann");
			App.Output run = App.Run("until 00 25\nscreen\nclick 40 70\nwait 2\nscreen\nquit\n", "--scene", "MiniGame");
			Assert.Contains("Label 10 10 100 20 Points ", run.Screen);
			Assert.DoesNotContain("Points 0\n", run.Screen);
			Assert.Contains("SessionStarted: True", run.Log);
			Assert.DoesNotContain("Change HRV", run.Screen);	// the simulator leaves when connected
			Assert.Contains("8 sec", run.Screen);
			Assert.Equal("8", app.Server.UserSetting("Ann", "SecondsPerBreath"));
		}
	}

	// The coach's scene opened with no server: the simulator feeds the dashboard, its slider sets the HRV.
	[Fact]
	public void SimulatorFeedsTheDashboardWithNoServer()
	{
		App.Output run = App.Run("wait 1\nscreen\nclick 1185 10\nwait 0.5\nscreen\nquit\n", "--scene", "Coach");
		string[] screens = run.Screen.Split("--\n");
		Assert.Contains("Slider 1180 0 100 20 1\n", screens[0]);
		Assert.Contains("Slider 1180 0 100 20 0.05\n", screens[1]);
		int hr = int.Parse(System.Text.RegularExpressions.Regex.Match(screens[1], "Label 111 702 0 0 (\\d+)").Groups[1].Value);
		Assert.InRange(hr, 50, 80);
	}

	// The tool scenes: a bundle's audio clip played, a user added and set; then, on connections of their own that the
	// single-level run mode keeps, the breathing film strip shown with its pace changed, a session recorded from the test harness
	// (for the user it selects once the last user of its list, selected, is removed), the last session and the next deleted.
	[Fact]
	public void ToolScenesRunByName()
	{
		using (App app = new App())
		{
			string bundle = "file://" + Path.Combine(app.Server.DataDirectory, "Packages", "Default.unity3d");
			App.Output run = App.Run("wait 1\nclick 300 200\ntype " + bundle + "\nclick Next\nwait 1.5\nscreen\nclick audio/BodyScan\nclick Next\nwait 1.5\nscreen\nquit\n", "--scene", "AudioBundlesTest");
			Assert.Contains("This bundle contains 236 assets.", run.Screen);
			Assert.Contains("/ 15:00", run.Screen);

			run = App.Run("wait 3\nclick 500 360\ntype Ann\nclick Add\nwait 1\nclick Ann\nclick Set\nwait 2\nquit\n", "--scene", "UserSelect");
			Assert.Equal("Ann", app.Server.CurrentUser);
			Assert.Contains("Nav: opening Coach", run.Log);

			app.Server.RunMode = 4;
			run = App.Run("until images/BreathingDemo/breathe 10\nclick Change Speed\nwait 0.5\nclick Change Speed\nwait 0.5\nscreen\nquit\n", "--scene", "FilmStripTest");
			Assert.Contains("Texture 0 10 252 200 images/BreathingDemo/breathe", run.Screen);
			Assert.Contains("frameRate to: 6.2", run.Log);	// 12 s a breath, 40% of it breathing in
			Assert.Contains("frameRate to: 9.3", run.Log);	// then 8 s

			int sessions = app.Server.SessionFiles("Ann").Count;
			run = App.Run("wait 2\nclick 500 360\ntype Bob\nclick Add\nwait 1\nclick Bob\nclick Remove\nwait 1\nclick Set\nwait 1\nclick Start\nwait 1.5\nclick Stop\nwait 1\nscreen\nclick 500 " + (165 + 20 * sessions) +
				"\nclick Delete\nwait 1\nclick Delete\nwait 1\nclick Disconnect\nwait 1\nscreen\nquit\n", "--scene", "TestGuiScript");
			Assert.Contains("Label 20 70 140 20 Connected", run.Screen);
			Assert.Contains("Box 440 100 210 280 Sessions", run.Screen);
			Assert.Single(run.Screen.Split("--\n", System.StringSplitOptions.RemoveEmptyEntries));	// Disconnect ends the app
			Assert.Equal(sessions - 1, app.Server.SessionFiles("Ann").Count);	// one recorded, then the last and the first deleted
		}
	}

	// The prompt's answer is polled from Render and sticks until it is shown again; the plain DialogWindow draws
	// only once the device status is known.
	[Fact]
	public void PromptAnswersByPolling()
	{
		App.Output run = App.Run("wait 0.5\nclick Open it!\nwait 0.5\nscreen\nclick Eat me!\nwait 0.5\nscreen\nquit\n", "--scene", "TestSWindow");
		string[] screens = run.Screen.Split("--\n");
		Assert.Contains("Window", screens[0]);
		Assert.Contains("Button 410 434 461 77 Eat me!", screens[0]);
		Assert.DoesNotContain("Window", screens[1]);
		Assert.Contains("Open it Again!", screens[1]);
		Assert.DoesNotContain("MainMenu", run.Screen);	// the OK window waits for a device status
	}

	// GUIUtilities' message box through the graph layout's device alert: drawn with the server's text, closed by
	// its caller when the status is good again; an alert with no text is queued but never drawn. The device alert
	// is modeless: the game's "+" still works under it, and each click (a new breath time on the server) tells the
	// test to change the status.
	[Fact]
	public void DeviceAlertBoxOpensAndClosesWithTheStatus()
	{
		using (App app = new App())
		{
			app.Server.RunMode = 4;
			app.AddUser("Ann");
			app.Server.SetDeviceStatus(-1, "Check the finger sensor");
			Task<App.Output> running = Task.Run(() => App.Run("until Check the finger 20\nwait 1\nscreen\nclick 40 70\nwait 3\nscreen\nclick 40 70\nwait 3\nscreen\nquit\n", "--scene", "MiniGame"));
			string time = WaitForNewBreathTime(app, "7.5", "7.50");
			app.Server.SetDeviceStatus(1, "Connected");
			WaitForNewBreathTime(app, time, "7.5", "7.50");
			app.Server.SetDeviceStatus(-1, string.Empty);
			string[] screens = running.Result.Screen.Split("--\n");
			Assert.Contains("Window 513 332 254 135 Simulated Measurements", screens[0]);
			Assert.Contains("Check the finger sensor", screens[0]);
			Assert.DoesNotContain("Window", screens[1]);
			Assert.DoesNotContain("Window", screens[2]);
		}
	}

	// The user's breath time once it is none of the old values (the one the user's data brings is not a click).
	static string WaitForNewBreathTime(App app, params string[] old)
	{
		string time = null;
		for (int i = 0; i < 300 && (time == null || System.Array.IndexOf(old, time) >= 0); i++, Thread.Sleep(100))
			time = app.Server.UserSetting("Ann", "SecondsPerBreath");
		return time;
	}
}
