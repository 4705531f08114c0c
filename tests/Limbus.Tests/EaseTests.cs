using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// The Ease product (--product Ease): the coach's video sequence and the video-course main menu.
[Collection("server")]
public class EaseTests
{
	[Fact]
	public void E1_VideoSequencePlaysThroughTheCoachPagesAndTheSpoonTest()
	{
		using (App app = new App())
		{
			SVServer.User user = app.AddUser("Ann");
			App.Output run = App.Run(
				"until video/Intro 30\nscreen\n" +
				"until This heart rate number 15\nclick Next\nuntil variability graph 5\nclick Next\n" +
				"until slider shows 5\nclick Next\nuntil pacer can help 5\nclick Next\nuntil Next video 5\n" +
				"click Prev\nuntil pacer can help 5\nscreen\nclick Next\nuntil Next video 5\nclick Next video\n" +
				"until video/Video2 15\nuntil spoon will bend 15\nscreen\n" +
				// the test takes 9 s; below 50% coherence it asks to try again, and No goes on to the last video
				"wait 13\nclick No\nuntil Next Video 20\nscreen\nclick Next Video\nwait 0.5\nquit\n", "--product", "Ease");
			string[] screens = run.Screen.Split("--\n");
			Assert.Contains("video/Intro", screens[0]);
			// back from the last page, Next leads to that page again, not to the next video
			Assert.DoesNotContain("Next video", screens[1]);
			Assert.Contains("If you maintain breath coherence long enough the spoon will bend", screens[2]);
			Assert.Contains("video/Video3", screens[3]);
			Assert.Contains("Main Menu", screens[3]);
			Assert.Contains("Open EndSequence", run.Log);
			Assert.Equal(1, app.Server.UserFlag("Ann", "SequenceCompleted"));
			Assert.Contains(app.Server.SessionFiles("Ann"), f => XElement.Load(f).ToString().Contains("SpoonBending"));
			// the intro video lasts 3 s: its session ends with it, not when the spoon test starts
			Assert.True(app.Server.Sessions.Of(user).Single(s => s.SessionSubType == "Intro").Duration < 5);
			Assert.Contains("play video Techniques / Emotion Shift and Reset", File.ReadAllText(Path.Combine(app.Server.DataDirectory, "Events.log")));
		}
	}

	[Fact]
	public void E2_MenuItemsStartTheirVideosAndShowWhatWasWatched()
	{
		using (App app = new App())
		{
			SVServer.User user = app.AddUser("Ann");
			user.Set("CoachCompleted", 1);
			user.Set("DifficultyLevel", 2);
			user.Videos.Add(new XElement("Video", new XAttribute("SessionType", "Know How"), new XAttribute("SessionSubType", "Intro")));
			// every Techniques video watched and the coach sequence (Know Your Balance) done
			foreach (string video in new[] { "Breathing Video", "Relaxation Video", "Imagery Video", "Emotion Shift and Reset" })
				user.Videos.Add(new XElement("Video", new XAttribute("SessionType", "Techniques"), new XAttribute("SessionSubType", video)));
			user.Flags["SequenceCompleted"] = 1;
			App.Output run = App.Run(
				"until 1 of 3 completed 30\nscreen\nclick watch intro\nwait 0.3\nclick Know How\nwait 0.3\nclick Your Heart Rate\nwait 0.5\n" +
				"click Techniques\nwait 0.3\nclick Imagery\nwait 0.5\nclick Techniques\nwait 0.3\nclick Know Your Balance\n" +
				"until video/Intro 10\nscreen\nquit\n", "--product", "Ease");
			string[] screens = run.Screen.Split("--\n");
			Assert.Contains("5 of 5 completed", screens[0]);
			// the difficulty keeps the user's level while nothing is chosen
			Assert.Contains("Coherence Difficulty: Challenging", screens[0]);
			string events = File.ReadAllText(Path.Combine(app.Server.DataDirectory, "Events.log"));
			Assert.Contains("play video Know How / Introduction", events);
			Assert.Contains("play video Know How / Heart Rate", events);
			// Know Your Balance sits before Imagery: the items after it are shifted back by one
			Assert.Contains("play video Techniques / Imagery Video", events);
			Assert.Contains("video/Intro", screens[1]);
		}
	}
}
