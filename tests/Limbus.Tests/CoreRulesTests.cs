/*
 * Checks two rules by calling them directly: Measurement scales its value into its low–high range,
 * and StatusAlert reports pausing, session-pause overrides and device strings from its static
 * state. The StatusAlert test resets the pause and the status at its start and end because other
 * tests in its collection share that state.
 */
using Xunit;

// The range rule of a live measurement.
public class CoreRulesTests
{
	[Fact]
	public void MeasurementRangesItsValueBetweenLowAndHigh()
	{
		// (15 − 10) / (30 − 10) = 0.25; 50 lies above high and gives 1, 0 lies below low and gives
		// 0.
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
		// Clears a pause that another test in the collection may have left.
		StatusAlert.SetSessionPaused(false);
		StatusAlert.SetStatus(-2);
		Assert.Equal(-1, StatusAlert.GetStatusAsPausing());
		StatusAlert.SetStatus(-4);
		StatusAlert.SetStatusString("Heart rate error");
		Assert.Equal(1, StatusAlert.GetStatusAsPausing());
		// While the session is paused, GetStatus reports -1 and "Session Paused", but
		// GetStatusIgnoreSession still returns the device's -4.
		StatusAlert.SetSessionPaused(true);
		Assert.Equal(-1, StatusAlert.GetStatus());
		Assert.Equal("Session Paused", StatusAlert.GetStatusString());
		Assert.Equal(-4, StatusAlert.GetStatusIgnoreSession(true));
		StatusAlert.SetStatus(-1);
		// Under status -1, the device string set here reads back as "Finger Sensor Error".
		StatusAlert.SetDeviceString("Wild Divine");
		Assert.Equal("Finger Sensor Error", StatusAlert.GetDeviceString());
		Assert.True(StatusAlert.IsFromFingerSensors());
		// Leaves the static state unpaused at status 1 for the tests that follow.
		StatusAlert.SetSessionPaused(false);
		StatusAlert.SetStatus(1);
	}
}
