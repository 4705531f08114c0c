/*
 * Runs a timed spoon-bending session. InitPage creates a Timer object and, when the SV client is
 * connected, starts a SpoonBending session; it also marks the user as recording, shows and plays
 * the spoon, and starts the timer. Each frame PassUpdate sets the animation speed from the ranged
 * HRV value. It ends the test when either the timer finishes or the animation stops playing. After
 * the test, a received summary's HRV average chooses between a retry dialog, handled in
 * PassOnGUIPage, and the coach video, and CleanupPage undoes the page's changes only if InitPage
 * ran.
 */
using System;
using UnityEngine;

public class PageSpoonBendingEase : PageBase
{
	private GraphLayoutImpl 	layout;
	/// <summary>
	/// Static, so it holds whatever spoon StaticActivateSpoon found last, shared by every instance
	/// of this page.
	/// </summary>
	private static GameObject 	spoonObject;
	private static Animation	spoonAnimation;
	private bool				spoonTestExecuting 	= false;
	/// <summary>
	/// Duration handed to timer.Init: 90 divided by SVClient.TIME_SCALE, so a scale of 2 gives 45.
	/// </summary>
	private float 				spoonTestTime		= 90 / SVClient.TIME_SCALE;
	private	bool				showInitDlg			= false;
	/// <summary>
	/// Set last in InitPage; CleanupPage checks it so a page that never initialised doesn't touch
	/// layout, which would still be unset.
	/// </summary>
	protected bool			    initialized         = false;
	/// <summary>
	/// Written by StaticActivateSpoon on every call; PassUpdate only drives the animation speed
	/// while it is true.
	/// </summary>
	public static bool foundSpoon = false;
	private DialogWindow dlg = new DialogWindow ();


	private GameObject go;
	protected Timer timer;
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		layout				= graphLayout;
		// The Timer component is added by name to a new GameObject and read back with
		// GetComponent, so PassUpdate can query remaining time and pause or resume it.
		go 					= new GameObject("Timer");
		go.AddComponent("Timer");
		timer = (Timer)go.GetComponent("Timer");
		textBoxText 		= "Smooth your heart rate changes to bend the spoon.";
		textBoxText		   += "\n\nRelax into your chair and think of something positive, or that you appreciate, to smoothe your heart rate.\n\nGenerate as many positive feelings as you can.\n\nBreathe gently and try to combine a natural, relaxed breathing with pursed lip, abdominal and paced breathing.\n\nBend the spoon by smoothing your heart rate above 50%.\n\nRemember to relax and enjoy yourself while bending the spoon.";
		// CleanupPage sets this back to true when the page is left.
		layout.DrawMainBackground		= false;
		spoonTestExecuting	= true;
		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSetSessionType (SVClient.SessionType.SpoonBending, string.Empty);
			SVClient.instance.SVSessionStart(SVClient.instance.mProductId);
		}
		ActiveUser.instance.SetRecordingSpoonBending (spoonTestExecuting);
		StaticActivateSpoon (true);
		timer.Init(spoonTestTime);
		timer.Go();
		initialized=true;
	}

	public static void StaticActivateSpoon (bool activate)
	{
		Debug.Log ("StaticActivateSpoon");
		// Nothing is shown or hidden when the folder isn't in the scene.
		GameObject spoonFolder = GameObject.Find("Spoon Folder");
		if (spoonFolder != null)
		{
			// GameObject.Find only returns active objects, so the folder is activated first, even
			// when hiding, to let SpoonVisibility and Spoon beneath it be found.
			spoonFolder.SetActiveRecursively(true);
			GameObject spoonVisibility = GameObject.Find("SpoonVisibility");

			// Reset on each call so a spoon that is gone or has lost its Animation is not reported
			// as found.
			foundSpoon = false;
			spoonObject = GameObject.Find("Spoon");			
			if (spoonObject != null)
			{
				spoonAnimation = (Animation)spoonObject.GetComponent(typeof(Animation));
				if (spoonAnimation != null)
					foundSpoon = true;
			}
		
			if (foundSpoon)
			{
				if (activate)
				{
					Debug.Log ("Showing and Playing Spoon Animation");
					spoonVisibility.SetActiveRecursively(activate);
					// Rewind puts the clip back at its start so each run plays from the beginning.
					spoonAnimation.Rewind();
					spoonAnimation.Play();
				}
				else
				{
					Debug.Log("Hiding Spoon");
					spoonAnimation.Stop();
					spoonVisibility.SetActiveRecursively(activate);
				}
			}
			else
			{
				// Without a usable Animation the visibility object is still shown or hidden.
				spoonVisibility.SetActiveRecursively(activate);
			}
		}
	}
	
	public override void LayoutPage ()
	{	
		// Replaces the instructions set in InitPage with a shorter line, so whichever of the two
		// runs last decides the text box.
		titleText			= string.Empty;
		textBoxText			= "If you maintain breath coherence long enough the spoon will bend... Let's see if you can do it.";
		mainText			= string.Empty;
	}	

	public override void PassOnGUIPage()
	{
		DialogWindow.ButtonType choice;
		// Draws the dialog each GUI pass; only a Yes or No answer acts, any other result leaves
		// the page as it is.
		choice = dlg.GUIWindow ();

		if (choice == DialogWindow.ButtonType.Yes) 
		{
			// Yes reopens this page in the coach section for another attempt.
			ActiveUser.instance.SetCoachPage((int)PageNav.Page.SpoonBending);
			ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Coach;
			Nav.instance.OpenSection(Nav.Section.Coach);
		}
		else if (choice == DialogWindow.ButtonType.No)
		{
			// No goes to the Video3 playlist item, the same place a passing score leads to in
			// PassUpdate.
			ActiveUser.instance.SetCoachPage((int)CoachVideoPlaylist.Item.Video3);
			ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
			Nav.instance.OpenSection(Nav.Section.Coach);
		}
	}
	
	public override void PassUpdate ()
	{
		if(foundSpoon)
		{
			float normalizedValue 	= ServerData.GetRangedProp(ServerData.LinkProperty.HRV);
			// Maps HRV so 0.15 or less freezes the spoon and 1 plays at full speed: 0.575 gives
			// (0.575 - 0.15) / 0.85 = 0.5, half speed.
			normalizedValue			= Mathf.Clamp01( (normalizedValue - 0.15f) / 0.85f );

			foreach(AnimationState state in spoonAnimation)
			{
				state.speed = normalizedValue;
			}			
		}
		if( spoonTestExecuting) 
		{
			if(GraphLayoutImpl.instance != null)
			{
				// Pushes the remaining time to the graph layout every frame while the test runs.
				GraphLayoutImpl.instance.SetSessionTimeRemain(timer.GetSecondsRemain()); 
			}

			if(timer.IsFinished() == false )
			{
				// A status of -1 pauses and 1 resumes; any other value leaves the timer as it was.
				if(StatusAlert.GetStatusAsPausing() == -1 )
				{
					timer.Pause();
				}
				else if(StatusAlert.GetStatusAsPausing() == 1 )
				{
					timer.Resume();
				}
			}
			else
			{
				// Timer path: hide the spoon, clear recording, stop the session with "Summary" and
				// request the last SpoonBending session, whose summary the else branch waits for.
				spoonTestExecuting	= false;
				StaticActivateSpoon (false);
				ActiveUser.instance.SetRecordingSpoonBending (spoonTestExecuting);

				if(SVClient.instance != null && SVClient.instance.IsConnected())
				{
					SVClient.instance.SVSessionStop("Summary");
					SVClient.instance.SVRequestLastSession(SVClient.SessionType.SpoonBending, string.Empty);
				}
			}

			// Animation ended before the timer: show zero time, clear recording and stop the
			// session; this path leaves the spoon shown and requests no last session.
			if(spoonTestExecuting && !spoonAnimation.isPlaying)
			{
				if(GraphLayoutImpl.instance != null)
				{
					GraphLayoutImpl.instance.SetSessionTimeRemain(0); 
				}
				spoonTestExecuting	= false;
				ActiveUser.instance.SetRecordingSpoonBending (spoonTestExecuting);


				if(SVClient.instance != null && SVClient.instance.IsConnected())
				{
					SVClient.instance.SVSessionStop("Summary");
				}
			}
		}
		else 
		{
			// Checked every frame after the test ends; nothing happens until the connected client
			// reports the summary as received.
			if(SVClient.instance != null && SVClient.instance.IsConnected() && SVClient.instance.IsSummaryReceived() == true)
			{
				float spoonSummaryScore = SessionTypeSummary.sessionSummary[(int)SessionTypeSummary.Statistic.HRVAverage];
				string dialogText;

				// An HRV average below 0.5, such as 0.4, opens the retry dialog inset 20 px from
				// each screen edge; 0.5 or more, such as 0.62, goes straight to Video3.
				if(spoonSummaryScore < .5f)
				{
					dialogText = "Your Heart Rate Coherence is lower then 50%. Would you like to try bending the spoon again?";
					dlg.Init( new Rect( 20, 20, Screen.width-40, Screen.height-40 ), "Spoon bending test", dialogText, true, DialogWindow.Type.YesNo );
					dlg.Build();
					dlg.ShowWindow( true );
				}
				else 
				{
					ActiveUser.instance.SetCoachPage((int)CoachVideoPlaylist.Item.Video3);
					ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
					Nav.instance.OpenSection(Nav.Section.Coach);
				}
			}
		}
	}

	public override bool NavPrev ()
	{
		// Turns off server-directed mode and zeroes the shown time before returning false.
		ActiveUser.instance.SetDirectedByServer (false);
		if(GraphLayoutImpl.instance != null)
		{
			Debug.Log ("NavPrev");
			GraphLayoutImpl.instance.SetSessionTimeRemain(0); 
		}
		return false;
	}

	public override void CleanupPage ()
	{
		base.CleanupPage();
		// The session is stopped here only if the test is still running, since a finished test
		// already stopped it in PassUpdate.
		if( initialized)
		{
			if(SVClient.instance != null && SVClient.instance.IsConnected() && spoonTestExecuting == true)
			{
				SVClient.instance.SVSessionStop();
			}

			layout.DrawMainBackground		= true;
			StaticActivateSpoon(false);
		}
	}
}
