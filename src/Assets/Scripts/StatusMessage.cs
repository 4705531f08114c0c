/*
 * Keeps shared device and session status in a static store, StatusAlert. Its getters report
 * session values in place of the raw status while the raw status is 1 or -4 and the session is
 * paused. StatusMessage is a singleton MonoBehaviour that persists across scene loads. While a
 * session is started, it watches the raw status each frame. The first time it changes to -4 under
 * the listed user, feature and screen conditions, it pauses the session and opens a one-time
 * message box. When the box is answered, it records a user flag and resumes the session. OnGUI
 * tracks screen size and re-lays out the dialog's parent rectangle.
 */
using UnityEngine;
using System;

public static class StatusAlert
{
	static string deviceString = string.Empty;

	static string statusString = string.Empty;
	/// <summary>
	/// GetStatusAsPausing folds -2 into -1, so a finished status reads as paused.
	/// </summary>
	static int status = -2; //-2 is done, NEEDS TO BE IN THIS STATE WHEN SESSION IS NOT STARTED

	static string sessionStatusString = string.Empty;
	/// <summary>
	/// Set to -1 when the session pauses and 1 when it resumes. It is reported only while
	/// sessionPaused is true, so callers see -1 there.
	/// </summary>
	static int sessionStatus = -1;

	static bool isFromFingerSensors = false;

	static bool sessionPaused = false;
	static bool sessionStarted = false;

	public static void SetStatus(int _status)
	{
		status = _status;
	}

	public static void SetStatusToCurrent()
	{
		SetStatus(status);
	}

	public static void SetSessionStarted(bool started)
	{
		Debug.Log("SessionStarted: " + started);
		sessionStarted = started;
	}

	public static bool GetSessionStarted()
	{
		return sessionStarted;
	}

	public static void SetSessionPaused(bool paused)
	{
		Debug.Log("SessionPaused: " + paused);
		sessionPaused = paused;
		if (sessionPaused)
		{
			sessionStatus = -1;
			sessionStatusString = "Session Paused";
		}
		else
		{
			sessionStatus = 1;
			sessionStatusString = string.Empty;
		}
	}

	public static bool GetSessionPaused()
	{
		return sessionPaused;
	}

	public static string GetSessionStatusString()
	{
		return sessionStatusString;
	}

	//ignore == true returns the raw status without the session override
	public static int GetStatusIgnoreSession(bool ignore)
	{
		if (ignore)
		{
			return status;
		}

		return GetStatus();
	}

	public static int GetStatus()
	{
		// Substitution rule: a raw status of 1 or -4 with the session paused yields sessionStatus.
		// Example: status -4 while paused returns -1; status -4 while running returns -4.
		if (status == 1 || status == -4)
		{
			if (sessionPaused)
			{
				return sessionStatus;
			}
		}
		return status;
	}

	/// <summary>
	/// Collapses any status to two values: -2 and -1 become -1, and every other value (1, -4, 0,
	/// ...) becomes 1. Passing false applies the session substitution first.
	/// </summary>
	public static int GetStatusAsPausing(bool ignoreSession)
	{
		int returnStatus = GetStatusIgnoreSession(ignoreSession);

		if (returnStatus == -2)
		{
			returnStatus = -1;
		}
		else if (returnStatus != -1)
		{
			returnStatus = 1;
		}

		return returnStatus;
	}

	/// <summary>
	/// Same as GetStatusAsPausing(false).
	/// </summary>
	public static int GetStatusAsPausing()
	{
		int returnStatus = GetStatus();

		if (returnStatus == -2)
		{
			returnStatus = -1;
		}
		else if (returnStatus != -1)
		{
			returnStatus = 1;
		}

		return returnStatus;
	}

	/// <summary>
	/// True exactly when GetStatus, GetDeviceString and GetStatusString are substituting session
	/// values.
	/// </summary>
	public static bool IsSessionStatus()
	{
		bool isSessionStatus = false;

		if (status == 1 || status == -4)
		{
			if (sessionPaused)
			{
				isSessionStatus = true;
			}
		}

		return isSessionStatus;
	}

	public static void SetDeviceString(string _deviceString)
	{
		deviceString = _deviceString;

		// One particular incoming device name is replaced with a generic finger-sensor error label
		// and marks the status as coming from finger sensors. Any other name clears that mark.
		if (deviceString == "Wild Divine")
		{
			deviceString = "Finger Sensor Error";
			isFromFingerSensors = true;
		}
		else
		{
			isFromFingerSensors = false;
		}
	}

	public static string GetDeviceString()
	{
		if (status == 1 || status == -4)
		{
			if (sessionPaused)
			{
				return "Session Status";
			}
		}

		return deviceString;
	}

	public static void SetStatusString(string _statusString)
	{
		statusString = _statusString;
	}

	public static string GetStatusStringIgnoreSession(bool ignore)
	{
		if (ignore)
		{
			return statusString;
		}

		return GetStatusString();
	}

	public static string GetStatusString()
	{
		if (status == 1 || status == -4)
		{
			if (sessionPaused)
			{
				return sessionStatusString;
			}
		}

		return statusString;
	}

	public static bool IsFromFingerSensors()
	{
		return isFromFingerSensors;
	}
}

public class StatusMessage : MonoBehaviour
{
	protected enum MessageState
	{
		Normal = 0,
		Disappearing = 1,
		Appearing = 2,
		Hidden = 3,
	}

	protected enum HeartRateErrorMessageMode
	{
		NonBlockingShownMultipleTimes,
		BlockingShownOnce,
	}

	protected const float messageSlidingAccelerationPercent = 1.1f;
	protected const float messageWidthPercent = 0.35f;
	protected const bool animated = false;
	protected GUIStyle messageStyle;
	protected Rect messageRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	protected MessageState messageState = MessageState.Hidden;
	protected float messageSlidingSpeedPercent;
	protected float messageVisibilityPercent;
	protected bool needsLayout = true;
	protected int lastScreenWidth;
	protected int lastScreenHeight;
	protected int lastStatus = 1;
	protected string lastStatusDescription = string.Empty;
	/// <summary>
	/// The enum constants and message animation fields are not read by the code shown here; the
	/// alert logic below is driven by statusAlert.
	/// </summary>
	protected const HeartRateErrorMessageMode heartRateErrorMessageMode = HeartRateErrorMessageMode.BlockingShownOnce;
	/// <summary>
	/// Handle to the open heart-rate error dialog. Non-null means a dialog is showing; Update polls
	/// its Value to detect an answer.
	/// </summary>
	protected GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> statusAlert = null;

	protected MessageState CurrentMessageState
	{
		get
		{
			return messageState;
		}

		set
		{
			messageState = value;
		}
	}

	private static GameObject instanceObject;
	private static StatusMessage instance = null;

	protected StatusMessage()
	{
	}

	private void OnGUI()
	{
		// A lower depth draws over GUI from scripts with higher depth, so the dialog sits above
		// other GUI.
		GUI.depth = -5;

		if (messageStyle == null)
		{
			messageStyle = new GUIStyle(GUI.skin.box);
			messageStyle.wordWrap = true;
			messageStyle.normal.textColor = Color.white;
			messageStyle.alignment = TextAnchor.MiddleCenter;
			messageStyle.font = (Font)Resources.Load("Fonts/DIN 16");
		}

		// A screen resize forces Layout, so the dialog's parent rectangle tracks the new screen
		// size.
		if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			needsLayout = true;
		}

		if (needsLayout)
		{
			Layout();
			needsLayout = false;
		}
	}

	void Update()
	{
		if (StatusAlert.GetSessionStarted())
		{
			// Reads the raw status and text, bypassing StatusAlert's paused-session substitution.
			// That substitution would turn -4 into -1 once the session pauses.
			int currentStatus = StatusAlert.GetStatusIgnoreSession(true);
			string currentStatusDescription = StatusAlert.GetStatusStringIgnoreSession(true);

			// Acts only on transitions, so a status that stays -4 triggers at most one attempt to
			// show the alert.
			if (currentStatus != lastStatus || currentStatusDescription != lastStatusDescription)
			{
				if (currentStatus == -4)
				{
					lastStatusDescription = currentStatusDescription;

					needsLayout = true; //required to re-layout the alert

					// The alert is shown only when all of these hold: HRV feedback, a client with
					// coach suggestions enabled, advanced graphing off, the
					// FirstHeartRateErrorAlert flag not yet set, and a suitable screen. A suitable
					// screen is any section other than Coach, or the SpoonBending page within
					// Coach.
					if (ActiveUser.instance.FeedbackType == "HRV" && SVClient.instance != null && SVClient.instance.CoachSuggestionsEnabled)
					{
						if (SVClient.instance.mAdvancedGraphing != true)
						{
							if (ActiveUser.instance.GetUserFlag("FirstHeartRateErrorAlert") <= 0)
							{
								bool isValidScreenToShowMessage = true;

								if (Nav.instance.GetCurrentSection() == Nav.Section.Coach)
								{
									if (Nav.instance.GetCurrentCoachSection() != PageNav.Page.SpoonBending)
									{
										isValidScreenToShowMessage = false;
									}
								}

								if (isValidScreenToShowMessage)
								{
									// Only one dialog at a time; a further -4 transition while it
									// is open does nothing.
									if (statusAlert == null)
									{
										string extendedDescription = string.Empty;

										//pause the running session while the alert is shown
										if (SVClient.instance != null && SVClient.instance.IsConnected() == true)
										{
											SVClient.instance.SVSessionPause();

											// Ear-sensor devices ("HMD" or "HM") get ear-specific
											// advice. Otherwise, including when no client is
											// connected, the finger advice below is used.
											if (SVClient.instance.IsDeviceRunning("HMD") || SVClient.instance.IsDeviceRunning("HM"))
											{
												extendedDescription = "Make sure you are not wearing any jewlery or earphones that touch the emWave Adapter, and are not moving your head too much. If this does not help, close and re-open this program. If you continue to have errors place the sensor on your finger instead of your ear.";
											}
										}

										if (extendedDescription == string.Empty)
										{
											extendedDescription = "Rest your hand on your lap or a table and keep your fingers relaxed and still to avoid heart rate errors. If you get this error while your fingers are not moving you may need to warm your hands.";
										}

										statusAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Error measuring heart rate." + " " + "Heart rate errors are shown in the heart rate line graph when the line graph turns red." + " " + extendedDescription, DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Normal, false);
									}
								}
							}
						}
					}
				}
				lastStatus = currentStatus;
			}
		}
		else
		{
			// Reset while no session runs, so a -4 already present when the next session starts
			// still counts as a change.
			lastStatus = 1;
			lastStatusDescription = string.Empty;
			messageState = MessageState.Hidden;
			messageVisibilityPercent = 0.0f;
		}

		if (statusAlert != null)
		{
			// An answer is any button value other than the enum default. Setting the flag to 1
			// makes the <= 0 check above fail from now on, so the alert appears once per user.
			if (statusAlert.Value != default(DialogWindow.ButtonType))
			{
				statusAlert = null;
				ActiveUser.instance.SetUserFlag("FirstHeartRateErrorAlert", 1); //don't show it again.
				if (SVClient.instance != null && SVClient.instance.IsConnected() == true)
				{
					SVClient.instance.SVSessionResume();
				}
			}
		}
	}

	protected void Layout()
	{
		if (statusAlert != null)
		{
			// Makes the whole screen the dialog's parent, using the size captured in OnGUI.
			statusAlert.ParentRect = new Rect(0, 0, (float)lastScreenWidth, (float)lastScreenHeight);
		}
	}

	protected void MoveMessageDown()
	{
		messageVisibilityPercent = 1.0f;
		CurrentMessageState = MessageState.Appearing;
	}

	protected void MoveMessageUp()
	{
		CurrentMessageState = MessageState.Disappearing;
		messageVisibilityPercent = 0.0f;
	}

	/// <summary>
	/// Lazily creates a persistent GameObject carrying the component. AddComponent runs Awake
	/// immediately while instanceObject is still null, so Awake registers the same object and
	/// instance. The two assignments after it repeat that.
	/// </summary>
	public static StatusMessage Instance
	{
		get
		{
			if (instanceObject == null)
			{
				GameObject o = new GameObject("StatusMessage Instance");
				DontDestroyOnLoad(o);
				instance = o.AddComponent(typeof(StatusMessage)) as StatusMessage;
				instanceObject = o;
			}
			return instance;
		}
	}

	private void Awake()
	{
		if (instanceObject == null)
		{
			instanceObject = gameObject;
			DontDestroyOnLoad(instanceObject);
			instance = this;
		}
		else
		{
			Debug.Log("Destroying duplicated StatusMessage object");
			// Destroys only this extra component, not its GameObject, keeping the first registered
			// instance as the singleton.
			GameObject.Destroy(this);
		}
	}
}
