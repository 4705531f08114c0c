using Xunit;

[Collection("server")]
public class StartTests
{
	[Fact]
	public void WithNoServerListeningTheProgramClosesByItself()
	{
		App.Output run = App.Run("wait 20\nscreen\n");
		Assert.False(run.TimedOut);
		Assert.Contains("Connection refused", run.Log);
		Assert.Contains("Closing the application", run.Log);
		Assert.Equal(string.Empty, run.Screen);
	}
}
