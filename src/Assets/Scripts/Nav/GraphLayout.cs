/*
 * Hosts a PageNav page navigator inside the shared graph layout, keeps one static instance, and
 * passes update, layout and GUI calls on to the navigator. Start sets up the navigator, the
 * username label style, the logo and the scene's background texture. Each frame, the navigator is
 * paused while a status alert is open, and the answer to the skip-orientation dialog is acted on.
 * Left-button clicks and application quit report the current coach page to a connected client
 * before navigating. CleanUp lets the navigator release its current page on the Quit button, on
 * disable and on quit.
 */
using System;
using System.Diagnostics;
using System.Text; // for StringBuilder
using UnityEngine;
using System.Runtime.InteropServices; //used for DllImport

public class GraphLayout : GraphLayoutImpl {
	protected GUITexture mainBackgroundTexture = null;
	protected PageNav pageNav = null;
	GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> unlockMainMenuDlg;
	protected Rect titleRect = new Rect(0, 0, 0, 0);
	protected Rect usernameRect = new Rect(0, 0, 0, 0);
	protected GUIStyle usernameStyle = new GUIStyle();


	/// <summary>
	/// Hides the base field; OnWake also assigns the base-class statics, so code reading
	/// GraphLayoutImpl.instance or GraphLayoutBase.instance gets this object too.
	/// </summary>
	public new static GraphLayout instance = null;

	/// <summary>
	/// The first component to wake becomes the instance; a later one destroys only itself, not its
	/// GameObject, and returns before it can overwrite the statics.
	/// </summary>
	protected override void OnWake() {
		if(instance != null) {
			UnityEngine.Debug.Log("Destroying duplicate GraphLayout");
			Destroy(this);
			return;
		}
		instance = this;
		GraphLayoutImpl.instance = this;
		GraphLayoutBase.instance = this;
	}

	protected override void OnStart() {
		base.OnStart();

		// Expects a PageNav component on the same GameObject; Init must run before FirstPage.
		pageNav = (PageNav)gameObject.GetComponent("PageNav");
		pageNav.Init(this);
		pageNav.FirstPage();

		usernameStyle.font = (Font)Resources.Load("Fonts/DIN 16");

		usernameStyle.normal.textColor = new Color(18.0f / 255.0f, 156.0f / 255.0f, 199.0f / 255.0f, 1.0f);
		usernameStyle.clipping = TextClipping.Overflow;
		usernameStyle.alignment = TextAnchor.UpperRight;

		logo = (Texture)ResourceLoader.Instance.Get("gui/sv_logo");

		GameObject mainBkg = GameObject.Find("/Texture Objects/Main Background");
		mainBackgroundTexture = (GUITexture)mainBkg.GetComponent("GUITexture");
		// The base class's mainBackground texture is moved onto the scene's GUITexture and the
		// field is cleared; from then on, visibility follows drawMainBackground here and in the
		// DrawMainBackground setter.
		mainBackgroundTexture.texture = mainBackground;
		mainBackground = null;
		mainBackgroundTexture.enabled = drawMainBackground;

		// In single-section mode, the first three left buttons are hidden.
		if(pageNav == null || pageNav.SingleSectionMode) {
			for(int i = 0; i < 3; ++i) {
				leftButton[i].active = false;
			}
		}
	}

	protected override void OnUpdate() {
		// The alert reference is taken before base.OnUpdate so that an alert opened or closed
		// during the base update is seen: opening pauses navigator behaviour, and closing resumes
		// it.
		GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> oldStatusAlertWnd = statusAlertWnd;
		base.OnUpdate();
		pageNav.PassUpdate();
		if(oldStatusAlertWnd == null && statusAlertWnd != null) {
			pageNav.BehaviourEnabled = false;
		} else if(oldStatusAlertWnd != null && statusAlertWnd == null) {
			pageNav.BehaviourEnabled = true;
		}

		if(unlockMainMenuDlg != null) {
			// Value stays None while the dialog is open. Once answered, the reference is dropped;
			// Yes marks the coach completed, tells the server if one exists and opens the main
			// menu, while any other answer leaves the user in the orientation.
			DialogWindow.ButtonType result = unlockMainMenuDlg.Value;
			if(result != DialogWindow.ButtonType.None) {
				unlockMainMenuDlg = null;
				if(result == DialogWindow.ButtonType.Yes) {
					ActiveUser.instance.SetCompletedCoach(true);
					if(SVClient.instance != null) {
						SVClient.instance.SVSendCoachCompleted();
					}
					Nav.instance.OpenSection(Nav.Section.MainMenu);
				}
			}
		}
	}

	protected override void LayoutGUI() {
		base.LayoutGUI();

		Rect mainArea = Calc.GUIToRect(mainContentRect);

		if(unlockMainMenuDlg != null) {
			// Keeps the dialog centred on the current content area after each relayout.
			unlockMainMenuDlg.ParentRect = mainArea;
		}

		if(pageNav != null) {
			pageNav.LayoutAll(Calc.GUIToRect(textBoxRect), mainArea, titleRect, textMargin);
		}

		// The username is anchored 10 pixels in from the main rect's right edge.
		usernameRect.x = mainRect.x + mainRect.width - 10; //10 is padding
		usernameRect.y = 10;
		mainBackgroundTexture.pixelInset = Calc.GUIToRect(mainBackgroundRect);
	}

	protected override void OnDrawGUI() {
		base.OnDrawGUI();
		if(pageNav != null) {
			pageNav.PassOnGUI();
			if(!pageNav.SingleSectionMode) { GUI.Label(usernameRect, ActiveUser.instance.GetUserStatus(), usernameStyle); }
		}
	}

	protected override void LeftButtonClicked(GraphLayoutImpl.LeftButtonEnum button) {
		if(SVClient.instance != null && SVClient.instance.IsConnected()) {
			PageNav.Page currentPage = Nav.instance.GetCurrentCoachSection();
			//even though actual sessions may be recorded at other parts in the coach, the coach page index should be saved instead for accuracy
			ActiveUser.instance.SetCoachPage((Int32)currentPage);
			if(!ActiveUser.instance.IsDirectedByServer()) { //only send the current page when it is not controlled by the server
				SVClient.instance.SVSendCoachPageIndex((Int32)currentPage);
			} else {
				SVClient.instance.SVSendCoachPageIndex(23); //setting coach page index to directed widget (same as directed session)
			}

			// Relies on enum order: only pages before Q1AfterBaseline, and not the MainMenu
			// button, cancel a baseline recording.
			if(currentPage < PageNav.Page.Q1AfterBaseline && button != GraphLayoutImpl.LeftButtonEnum.MainMenu) {
				if(ActiveUser.instance.IsRecordingBaseline()) {//if recording baseline, pressing next/back stops baseline and disregards it
					SVClient.instance.SVSessionStop();
					ActiveUser.instance.SetRecordingBaseline(false);
				}
			}

			if(ActiveUser.instance.IsRecordingSpoonBending()) { //if recording SpoonBending, pressing next/back stops session and disregards it
				SVClient.instance.SVSessionStop();
				ActiveUser.instance.SetRecordingSpoonBending(false);
			}

			if(ActiveUser.instance.IsSessionRecording()) { //if an EPET session is recording, pressing any button stops session and disregards it
				SVClient.instance.SVSessionStop();
				ActiveUser.instance.SetRecordingSession(false);
			}
		}
		// Directed flags are cleared on every click, whether or not a client is connected.
		ActiveUser.instance.SetDirectedByServer(false);
		ActiveUser.instance.SetDirectedFromMMenu(false);
		switch(button) {
			case GraphLayoutImpl.LeftButtonEnum.Quit:
				CleanUp();
				if(SVClient.instance != null && SVClient.instance.IsConnected()) {
					SVClient.instance.SVCloseDisplayAndServer(ProjectSettings.Instance.ProductID);
				}
				break;
			case GraphLayoutImpl.LeftButtonEnum.MainMenu:
				if(ActiveUser.instance.IsCompletedCoach()) {
					Nav.instance.OpenSection(Nav.Section.MainMenu);
				} else {
					// Creates the confirmation dialog only once, so repeated clicks while it is
					// open do not stack dialogs; the answer is handled in OnUpdate.
					if(unlockMainMenuDlg == null) {
						unlockMainMenuDlg = GUIUtilities.Instance.MessageBox(string.Empty, "This orientation teaches you how to breathe and smooth your heart rate. The main menu lets you play a variety of games and enjoy relaxing environments that respond to your stress levels. You can return to this orientation from the main menu by pressing repeat orientation. Would you like to skip the orientation and open the main menu?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.High, true);
						unlockMainMenuDlg.ParentRect = Calc.GUIToRect(mainContentRect);
					}
				}
				break;
			case GraphLayoutImpl.LeftButtonEnum.NewUser:
				Nav.instance.OpenSection(Nav.Section.ChooseUser);
				break;
		}
	}
	public override void LayoutAll() {
		if(pageNav != null && !pageNav.SingleSectionMode) {
			// Button 1 is re-enabled on each layout, then hidden on the five listed exercise pages
			// while the server directs the session.
			leftButton[1].active = true;
			PageNav.Page curSection = Nav.instance.GetCurrentCoachSection();
			switch(curSection) {
				case PageNav.Page.ProgressiveMuscleRelaxation:
				case PageNav.Page.TryingTooHard:
				case PageNav.Page.Grounding:
				case PageNav.Page.MuscleRelaxation:
				case PageNav.Page.Breathing:
					leftButton[1].active = !ActiveUser.instance.IsDirectedByServer();
					break;
				default:
					break;
			}
		}
		base.LayoutAll();
		// The title strip spans the content width at logo height; LayoutGUI hands it to the
		// navigator.
		titleRect.x = mainContentRect.x;
		titleRect.y = 0;
		titleRect.width = mainContentRect.width;
		titleRect.height = logoRect.height;
	}

	protected override void OnAppQuit() {
		base.OnAppQuit();
		// Reports the page the same way as LeftButtonClicked, but only outside single-section mode
		// and without stopping recordings.
		if(pageNav != null && !pageNav.SingleSectionMode) {
			PageNav.Page currentPage = Nav.instance.GetCurrentCoachSection();
			if(SVClient.instance != null && SVClient.instance.IsConnected()) {
				if(!ActiveUser.instance.IsDirectedByServer()) { //only send the current page when it is not controlled by the server
					SVClient.instance.SVSendCoachPageIndex((Int32)currentPage);
				} else {
					SVClient.instance.SVSendCoachPageIndex(23); //setting coach page index to directed widget (same as directed session)
				}
			}
		}
		CleanUp();
	}

	public override bool DrawMainBackground {
		get { return base.DrawMainBackground; }
		set {
			base.DrawMainBackground = value;
			// Before Start has found the GUITexture, only the flag is stored; Start applies it
			// later.
			if(mainBackgroundTexture != null) { mainBackgroundTexture.enabled = drawMainBackground; }
		}
	}
	public override PageNav PageNav {
		get { return pageNav; }
	}
	protected override void OnDisableBehaviour() {
		CleanUp();
	}
	protected void CleanUp() {
		if(pageNav != null) {
			pageNav.CleanupCurrentPage();
		}
	}
}
