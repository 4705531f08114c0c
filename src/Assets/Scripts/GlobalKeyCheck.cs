/*
 * Provides a global hotkey-driven clinical control panel and the background work its choices
 * start. OnUpdateCheckKeys runs each frame, opening the panel on the back-quote key or starting a
 * registration check first, and polling pending status dialogs. OnGuiCheckKeys reads the panel's
 * selection and applies it. The static fields are the only state linking these calls, so one
 * status dialog and one panel exist at a time. A multisession export subscribes to the client's
 * new-session event, and the handler only flags the unsubscribe so the next update detaches it
 * outside the event call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text; // for StringBuilder
using UnityEngine;
using System.Runtime.InteropServices; //used for DllImport

public class GlobalKeyCheck {
	/// <summary>
	/// Non-null while the loading box for the secondary graphing screen is shown; each update polls
	/// the client until the display query completes.
	/// </summary>
	static GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> secondaryGraphingScreenStatusDlg;
	/// <summary>
	/// Non-null while the registration check message is shown; polled each update until the feature
	/// info request completes.
	/// </summary>
	static GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> clinicalVersionRegistrationDlg;
	/// <summary>
	/// Stays true while the panel exists, so later updates re-enter the open branch, where the dlg
	/// null check keeps them from building a second panel.
	/// </summary>
	static bool visible = false;
	/// <summary>
	/// Set by OnNewSessionEvent instead of detaching the handler from inside the event itself; the
	/// next update does the removal.
	/// </summary>
	static bool unsubscribeFromNewSessionNotifications = false;
	static bool exportingMultisession = false;

	/// <summary>
	/// First is the raw index of the pressed button and Second the index picked in its popup list;
	/// OnGuiCheckKeys treats a negative First as no press.
	/// </summary>
	private static GUIUtilities.DialogWindowWithPopupsResult<Util.Pair<int, int>> dlg = null;
	public static void OnUpdateCheckKeys() {
		// Runs before the key check so a finished export's handler is gone before another export
		// can subscribe again.
		if(unsubscribeFromNewSessionNotifications) {
			unsubscribeFromNewSessionNotifications = false;
			if(SVClient.instance != null) {
				SVClient.instance.NewSessionEventHandler -= OnNewSessionEvent;
			}
		}
		// Key presses are ignored while either status dialog is up, so only one of the three flows
		// runs at a time.
		if(secondaryGraphingScreenStatusDlg == null && clinicalVersionRegistrationDlg == null) {
			if(Input.GetKeyDown(KeyCode.BackQuote) || visible) {
				// The panel is offered only with a live client outside the Review and SingleLevel
				// run modes.
				if(SVClient.instance != null && SVClient.instance.IsConnected() && SVClient.instance.GetRunMode() != SVClient.RunMode.Review && SVClient.instance.GetRunMode() != SVClient.RunMode.SingleLevel) {
					if(SVClient.instance.mClinicalVersion) {
						if(dlg == null) {
							String msg = "What would you like to do? ";
							if(ProjectSettings.Instance.LocksMainMenu) { msg += "Press Unlock Main Menu to let this user bypass the coach and unlock the Main Menu. "; }

							dlg = GUIUtilities.Instance.AdvancedPromptDialog("Clinical Control Panel", msg, GUIUtilities.DialogWindowModalityClass.High, true);
							bool alwaysUnlockMainMenu = false;
							if(SVClient.instance != null) { alwaysUnlockMainMenu = SVClient.instance.AlwaysUnlockMainMenu; }
							if(ProjectSettings.Instance.LocksMainMenu) {
								// Popup order sets the Second values OnGuiCheckKeys expects: 0
								// Always, 1 unlock now, 2 Manually.
								dlg.AddButton("Unlock Main Menu: " + (alwaysUnlockMainMenu ? "Always" : "Manually"), new String[] { "Always", "Unlock Now for This User", "Manually" });
							}
							dlg.AddButton("Export All Sessions to Excel CSV", null);

							dlg.AddButton("Launch secondary graphing screen", null);
							// One popup entry per level from 0 up to Count minus 1, so the picked
							// index casts straight back to a level.
							if(ActiveUser.DifficultyLevel.Count > 0) {
								String[] buttons = new String[(Int32)ActiveUser.DifficultyLevel.Count];
								for(int i = 0; i < buttons.Length; ++i) {
									buttons[i] = ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)i);
								}
								dlg.AddButton(ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString, buttons);
							}
							{
								bool coachSuggestionsEnabled = true;
								if(SVClient.instance != null) {
									coachSuggestionsEnabled = SVClient.instance.CoachSuggestionsEnabled;
								}
								dlg.AddButton("Coach suggestions: " + (coachSuggestionsEnabled ? "On" : "Off"), new String[]{ "On", "Off" });
							}
							dlg.AddButton("Pacer Units: " + (ActiveUser.instance.IsBreathsPerMinute ? "breaths per minute" : "seconds per breath"), new String[]{ "seconds per breath", "breaths per minute" });
							//visibility set to false in OnGuiCheckKeys() since visibility is used in OnUpdate() to stop the next dialog being created
							dlg.AddButton("Close", null);
							visible = true;
						}
					} else {
						// Shown without buttons; it closes only when the polling branch further
						// down sees the request complete.
						clinicalVersionRegistrationDlg = GUIUtilities.Instance.MessageBox(string.Empty, "Checking Registration of " + ProjectSettings.Instance.ProductName + " Clinical Version...\n\nIf you do not see a trial or registration window appear please minimize " + ProjectSettings.Instance.ProductName + " or check the task bar at the bottom of your computer screen for the trial or activation window.", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.High, true);
						SVClient.instance.RequestFeatureInfo("AdvancedGraphing", false); //async
					}
				}
			}
		} else if(secondaryGraphingScreenStatusDlg != null) {
			if(SVClient.instance != null && SVClient.instance.IsConnected()) {
				SVClient.RequestResult<bool> result = SVClient.instance.IsDisplayRunning("AdvancedGraphing");
				if(result.IsComplete) {
					secondaryGraphingScreenStatusDlg.Close();
					secondaryGraphingScreenStatusDlg = null;
				}
			}
		} else if(clinicalVersionRegistrationDlg != null) {
			if(SVClient.instance != null && SVClient.instance.IsConnected()) {
				// Trial and Registered mark the client as clinical and close the message;
				// NotRegistered closes it and clears visible; any other status leaves the message
				// up and keeps polling.
				SVClient.RequestResult<SVClient.FeatureInfo> result = SVClient.instance.GetFeatureInfo("AdvancedGraphing");
				if(result.IsComplete) {
					SVClient.FeatureInfo featureInfo = result;
					if(featureInfo.RegStatus == SVClient.FeatureInfo.RegistrationStatus.Trial || featureInfo.RegStatus == SVClient.FeatureInfo.RegistrationStatus.Registered) {
						SVClient.instance.mClinicalVersion = true;
						clinicalVersionRegistrationDlg.Close();
						clinicalVersionRegistrationDlg = null;
						//now display the clinical control panel
					} else if(featureInfo.RegStatus == SVClient.FeatureInfo.RegistrationStatus.NotRegistered) {
						clinicalVersionRegistrationDlg.Close();
						clinicalVersionRegistrationDlg = null;
						visible = false;//make sure the control panel isn't displayed. If the use closes the control panel by selecting the Close button, visible should already be set to false
					}
				}
			}
		}
	}


	public static void OnGuiCheckKeys() {
		if(dlg == null) { return; }
		// Buttons are fixed ids 0 unlock, 1 export, 2 launch, 3 difficulty, 4 coach, 5 pacer, 6
		// close, and optional buttons that were not added are skipped by shifting the raw index
		// up.
		Util.Pair<int, int> result = dlg.Value;
		if(result.First >= 0 && !ProjectSettings.Instance.LocksMainMenu) {
			++result.First; //if there's no button to unlock the main menu shift the id of the rest so the code for unlocking the main menu can be ignored
		}
		// Example with no unlock button and no levels: the coach button has raw index 2, becomes 3
		// after the first shift and 4 here, matching its fixed id.
		if(result.First >= 3 && ActiveUser.DifficultyLevel.Count == 0) {
			++result.First; //if there's no difficulty button shift the id of the rest so the code for the difficulty can be ignored
		}
		if(result.First == 0) { //stop coach and unlock main menu
			if(SVClient.instance != null && SVClient.instance.IsConnected()) {
				if(result.Second == 0) { //always unlock main menu even when switching users
					if(!SVClient.instance.AlwaysUnlockMainMenu) {
						SVClient.instance.AlwaysUnlockMainMenu = true;
						// dlg.Value.First is used rather than result.First because the title must
						// go on the raw button position, not the shifted id.
						dlg.SetButtonTitle(dlg.Value.First, "Unlock Main Menu: " + (SVClient.instance.AlwaysUnlockMainMenu ? "Always" : "Manually"));
					}
				} else if(result.Second == 2) { //stop always unlocking main menu
					if(SVClient.instance.AlwaysUnlockMainMenu) {
						SVClient.instance.AlwaysUnlockMainMenu = false;
						dlg.SetButtonTitle(dlg.Value.First, "Unlock Main Menu: " + (SVClient.instance.AlwaysUnlockMainMenu ? "Always" : "Manually"));
					}
				}

				// Both Always and unlock now finish the coach for the active user and open the
				// main menu; Manually only changes the setting.
				if(result.Second == 0 || result.Second == 1) {
					if(!ActiveUser.instance.IsCompletedCoach()) {
						ActiveUser.instance.SetCompletedCoach(true);
						SVClient.instance.SVSendCoachCompleted();
					}
					if(!ActiveUser.instance.IsCompletedCoach()) {
						ActiveUser.instance.SetCompletedCoach(true);
					}
					//Displaying the main menu is a standard page change, so just open the next section regardless of where the coach thinks that it is.
					Nav.instance.OpenSection(Nav.Section.MainMenu);
				}
			}
		} else if(result.First == 1) { //save csv to file
			ExportMultisession();
		} else if(result.First == 2) { //launch secondary graphing screen
			if(SVClient.instance != null && SVClient.instance.IsConnected()) {
				SVClient.RequestResult<bool> result2 = SVClient.instance.IsDisplayRunning("AdvancedGraphing");
				// The display is switched when the running check is still pending or reports
				// false; the loading box is then polled in OnUpdateCheckKeys.
				if(!result2.IsComplete || !result2) {
					SVClient.instance.SVSwitchDisplay("AdvancedGraphing", String.Empty);
					secondaryGraphingScreenStatusDlg = GUIUtilities.Instance.MessageBox("Loading", "Loading the secondary graphing screen. Please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.High, true);
				}
			}
		} else if(result.First == 3) {
			// Second is the popup index, which matches the level order the buttons were built in.
			ActiveUser.DifficultyLevel level = (ActiveUser.DifficultyLevel)result.Second;
			if(level != ActiveUser.instance.CurrentDifficultyLevel) {
				ActiveUser.instance.CurrentDifficultyLevel = level;
				if(SVClient.instance != null && SVClient.instance.IsConnected()) {
					SVClient.instance.SVSetDifficultyLevel((Int32)ActiveUser.instance.CurrentDifficultyLevel);
				}
				dlg.SetButtonTitle(dlg.Value.First, ProjectSettings.Instance.SmoothnessWordCapital + " Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString);
			}
		} else if(result.First == 4) {
			// Popup order is On then Off, so index 0 means enabled.
			bool coachSuggestionsEnabled = result.Second == 0;
			if(SVClient.instance != null && coachSuggestionsEnabled != SVClient.instance.CoachSuggestionsEnabled) {
				SVClient.instance.CoachSuggestionsEnabled = coachSuggestionsEnabled;
				dlg.SetButtonTitle(dlg.Value.First, "Coach suggestions: " + (SVClient.instance.CoachSuggestionsEnabled ? "On" : "Off"));
			}
		} else if(result.First == 5) {
			// Popup order is seconds per breath then breaths per minute, so index 1 selects
			// breaths per minute.
			bool breathsPerMinute = result.Second == 1;
			if(ActiveUser.instance.IsBreathsPerMinute != breathsPerMinute) {
				ActiveUser.instance.IsBreathsPerMinute = breathsPerMinute;
				dlg.SetButtonTitle(dlg.Value.First, "Pacer Units: " + (ActiveUser.instance.IsBreathsPerMinute ? "breaths per minute" : "seconds per breath"));
			}
		}
		// Difficulty, coach and pacer choices keep the panel open so more settings can be changed;
		// unlock, export, launch and Close all dismiss it.
		if(result.First >= 0 && result.First != 3 && result.First != 4 && result.First != 5) { //close if pressed
			dlg.Close();
			dlg = null;
			visible = false;
		}
	}

	public static bool Visible {
		get { return visible; }
		set {
			// Clearing the flag from outside also closes and drops an open panel; setting it true
			// only lets the next update build one.
			if(visible != value) {
				visible = value;
				if(!visible && dlg != null) {
					dlg.Close();
					dlg = null;
				}
			}
		}
	}

	/// <summary>
	/// Returns a folder label in First and the file name in Second. Example: root /logs/ and path
	/// /logs/xxx/user/host/file.csv give file.csv and logs/xxx/user/host.
	/// </summary>
	static Util.Pair<String, String> ParseMultisessionPath(String path) {
		Util.Pair<String, String> result = new Util.Pair<string, string>();
		String userRoot = SVClient.instance != null ? SVClient.instance.RootDataDirectoryPath : String.Empty;
		result.Second = Path.GetFileName(path);
		// continue when its also an invalid directory
		bool retry = true;
		if(userRoot.Length > 0) {
			// strip trailing separators if any, as it is not part of the root then
			if(userRoot[userRoot.Length - 1] == Path.DirectorySeparatorChar ||
				userRoot[userRoot.Length - 1] == Path.AltDirectorySeparatorChar) {
				userRoot = userRoot.Remove(userRoot.Length - 1);
			}

			// A changed length is the only test that the root text was found; Replace removes
			// every occurrence, not only a leading one.
			string relative = path.Replace(userRoot, null);
			if(relative.Length != path.Length) {
				// string changed. found root. eg. /logs/xxx/username/hostname
				// remaining after userRoot is eg xxx/username/hostname

				// strip filename
				relative = Path.GetDirectoryName(relative);
				if(relative.Length > 0) {
					string rootName = Path.GetFileName(userRoot);
					// strip leading separators if any
					if(relative[0] == Path.DirectorySeparatorChar ||
						relative[0] == Path.AltDirectorySeparatorChar) {
						relative = relative.Remove(0, 1);
					}
					result.First = Path.Combine(rootName, relative);
					retry = false;
				}
			}
		}
		// Used when there is no root, the root text is absent from the path, or nothing remains of
		// the directory part, giving the file's full directory.
		if(retry) {
			result.First = Path.GetDirectoryName(path);
		}
		return result;
	}

	public static void ExportMultisession() {
		// exportingMultisession blocks a second request until the event for the first has arrived.
		if(SVClient.instance != null && SVClient.instance.IsConnected() && !exportingMultisession) {
			exportingMultisession = true;
			// If the last event has fired but the next update has not yet removed the handler,
			// cancelling that removal keeps a single subscription instead of adding a duplicate.
			if(!unsubscribeFromNewSessionNotifications) {
				SVClient.instance.NewSessionEventHandler += OnNewSessionEvent;
			} else { // then there's at least two export multisession in a row and the event hasn't fired for the recent export (or the first) yet
				unsubscribeFromNewSessionNotifications = false;
			}
			SVClient.instance.SVExportMultisession();
		}
	}

	static void OnNewSessionEvent(SVClient.NewSessionEventType eventType, String path) {
		// Other event types are ignored and leave the export flag and subscription in place.
		if(eventType == SVClient.NewSessionEventType.Multisession) {
			unsubscribeFromNewSessionNotifications = true;
			exportingMultisession = false;
			// The message names the file and the folder label built from the reported path.
			Util.Pair<String, String> fileInfo = GlobalKeyCheck.ParseMultisessionPath(path);
			String msg = "A ";
			msg += fileInfo.Second;
			msg += " file has been exported to your ";
			msg += fileInfo.First;
			msg += " folder. There are also individual session .csv files stored in this folder. Excel can open .csv files to display the raw " + ProjectSettings.Instance.ProductName + " data.";
			if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.PPZ) {
				msg += " There are also special Excel templates designed for easy viewing and printing of Alive .csv files available at www.vendor-site.example/aliveexcel";
			}

			// The OK box is low modality and is not tracked in any field, so nothing polls or
			// closes it.
			GUIUtilities.Instance.MessageBox("Multisession", msg, DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false);
		}
	}
}
