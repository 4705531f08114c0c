using Xunit;

// The rules of the root navigator and of the parsed session recording.
public class CoreRulesTests
{
	[Fact]
	public void NavKeepsTheSectionAndCoachPageBefore()
	{
		Assert.True(Nav.Section.None == 0 && Nav.Section.NONE == 0 && Nav.Section.Null == 0);
		Assert.Equal((int)PageNav.Page.Pacer, (int)Nav.Page.Coach_OptimizeBreath);

		Nav nav = Nav.instance;
		nav.SetCurrentSection(Nav.Section.ChooseUser);
		nav.SetCurrentSection(Nav.Section.MainMenu);
		nav.SetCurrentSection(Nav.Section.MainMenu);
		Assert.Equal(Nav.Section.MainMenu, nav.GetCurrentSection());
		Assert.Equal(Nav.Section.ChooseUser, nav.GetLastSection());

		// The loading page reopens the page that opened it.
		nav.StoreCurrentCoachSection(PageNav.Page.MuscleRelaxation);
		nav.StoreCurrentCoachSection(PageNav.Page.Breathing);
		nav.StoreCurrentCoachSection(PageNav.Page.BreathingLoading);
		Assert.Equal(PageNav.Page.BreathingLoading, nav.GetCurrentCoachSection());
		Assert.Equal(PageNav.Page.Breathing, nav.GetPrevCoachSection());
		nav.StoreCurrentCoachSection(PageNav.Page.BreathingLoading);
		Assert.Equal(PageNav.Page.Breathing, nav.GetPrevCoachSection());
	}

	[Fact]
	public void SessionParsesSamplesTrendsAndComments()
	{
		SVSession session = new SVSession();
		Assert.True(session.ParseXML(
			"<E SessionType='Techniques' SessionSubType='Breathing' FileName='s1.xml' Feedback='HRV' Date='2015-06-18 12:22:04' " +
			"Duration='2.5' Level='0;1' ValueList='0;1;2'>" +
			"<L Type='Measurement' Text='WDHRVLFP' IsPercent='1' ValueList='0.25;0.5;0.75'><D Text='Avg' Value='0.5'/><D Text='Max' Value='0.75'/></L>" +
			"<L Type='Measurement' Text='WDHRS' ValueList='60;61;62'/>" +
			"<J T='1.5' Text='breathe in'/></E>\0"));
		Assert.Equal("Breathing", session.GetSessionSubType());
		Assert.Equal("2015-06-18 12:22:04", session.GetDate());
		Assert.Equal("2.5", session.GetDuration());
		Assert.Equal(3, session.GetTimeStamps().Count);
		Assert.Equal(2, session.GetMeasurements().Count);
		SVSession.SessionMeasurement hrv = (SVSession.SessionMeasurement)session.GetMeasurements()[0];
		Assert.True(hrv.IsPercent);
		Assert.Equal(0.75f, hrv.RawData[2].value);
		Assert.Equal(0.5f, session.GetTrendValue("WDHRVLFP", "Avg"));
		Assert.Equal(0f, session.GetTrendValue("WDHRS", "Avg"));
		SVSession.SessionMarker marker = (SVSession.SessionMarker)session.GetMarkers()[0];
		Assert.Equal("breathe in", marker.Name);
		Assert.Equal(1.5f, marker.TimeStamp);

		// The older short reply names the session only: it is left to SVClient.ParseSession.
		Assert.False(new SVSession().ParseXML("<E SessionType='Techniques' SessionSubType='Breathing' FileName='s1.xml'/>"));
	}

	[Fact]
	public void MeasurementRangesItsValueBetweenLowAndHigh()
	{
		Measurement m = new Measurement { low = 10f, high = 30f, val = 15f };
		Assert.Equal(0.25f, m.GetRangedValue());
		m.val = 50f;
		Assert.Equal(1f, m.GetRangedValue());
		m.val = 0f;
		Assert.Equal(0f, m.GetRangedValue());
	}
}

// StatusAlert is static and the protocol tests feed it statuses: it runs in their collection.
[Collection("server")]
public class StatusAlertTests
{
	[Fact]
	public void APausedSessionOverridesAValidStatusButNotADeviceFault()
	{
		StatusAlert.SetSessionPaused(false);
		StatusAlert.SetStatus(-2);
		Assert.Equal(-1, StatusAlert.GetStatusAsPausing());
		StatusAlert.SetStatus(-4);
		StatusAlert.SetStatusString("Heart rate error");
		Assert.Equal(1, StatusAlert.GetStatusAsPausing());
		StatusAlert.SetSessionPaused(true);
		Assert.Equal(-1, StatusAlert.GetStatus());
		Assert.Equal("Session Paused", StatusAlert.GetStatusString());
		Assert.Equal(-4, StatusAlert.GetStatusIgnoreSession(true));
		StatusAlert.SetStatus(-1);
		StatusAlert.SetDeviceString("Wild Divine");
		Assert.Equal("Finger Sensor Error", StatusAlert.GetDeviceString());
		Assert.True(StatusAlert.IsFromFingerSensors());
		StatusAlert.SetSessionPaused(false);
		StatusAlert.SetStatus(1);
	}
}
