/*
 * Draws a Unity IMGUI test panel for the SVClient component on the same GameObject. Start connects
 * and authenticates; authentication then starts a worker thread that receives and parses server
 * messages for as long as the client stays connected. Each OnGUI call checks the connection,
 * offers connect or disconnect, toggles measurement streaming, and shows breath pacer, heart rate
 * and non-spectral measurement values. The right-hand panel lists users until one is set and then
 * switches to that user's sessions with start, pause, resume, stop and delete controls. The
 * svClient instance is used both from the GUI thread and from the receive thread.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public class TestGuiScript : MonoBehaviour
{
	public SVClient         svClient;
	/// <summary>
	/// Entries 0 to 2 are shown through statIdx; entries 3 and 4 are used directly for the
	/// measurement-data On and Off label.
	/// </summary>
	string[]                statusMessage = {"Disconnected", "Connected", "Authenticated", "On", "Off"};
	short                   statIdx = 0;
	Vector2                 scrollPos = Vector2.zero; 		//scroll position
	Vector2                 sesScrollPos = Vector2.zero;
	
	Thread                  rcvDataThread;
	
	string                  userName = string.Empty;
	ArrayList               userList = new ArrayList();
	int                     userNum,sessionNum;
	ArrayList               sessionList = new ArrayList();
	
	bool                    setUser = false;
	string                  loggedUser;
	
	bool                    started = false;
	bool	                paused = false;

	void Start ()
	{
		// The component is found by its type name; if none is attached, the cast gives null and
		// every later svClient call throws.
		svClient = (SVClient)gameObject.GetComponent("SVClient");
		
		ConnectServer();
		
		Debug.Log("===================================");
		
	}
	
	void Awake()
	{
		// Awake runs before Start, so this thread object exists, unstarted, when Authenticate
		// calls ReceiveData(true); an unstarted thread reports IsAlive false, so that call
		// replaces it with a fresh thread and starts it.
		rcvDataThread = new Thread(ReceiveDataRoutine);
	}
	
	void ReceiveDataRoutine()
	{
		// Runs on the worker thread; the loop ends when IsConnected turns false, and each received
		// string is passed whole to ParseMultipleNullTerminated.
		while(svClient.IsConnected())
		{
			string recvStr = svClient.Recv();
			svClient.ParseMultipleNullTerminated(recvStr);
		}
	}
	// Stopping needs no Thread.Abort (which .NET does not support): the receive loop ends once the connection is
	// freed, which the callers do next.
	void ReceiveData(bool recv)
	{
		// A finished Thread cannot be restarted, so a new one is created; while one is alive,
		// further calls do nothing.
		if(recv == true && rcvDataThread.IsAlive == false)
		{
			rcvDataThread = new Thread(ReceiveDataRoutine);
			rcvDataThread.Start();
		}
	}
	void Update()
	{
	}
	void OnGUI ()
	{
		// Checked on every GUI event; while disconnected, the else branch frees the client and
		// returns to the user panel on each call.
		if(svClient.IsConnected() == true)
		{
			statIdx = 1;
		}else
		{
			setUser = false;
			ReceiveData(false);
			svClient.Free();
			statIdx = 0;
		}
		if(statIdx == 1)		//Connected
		{
			if(GUI.Button(new Rect(20, 40, 80, 20), "Disconnect"))
			{
				svClient.RequestMeasurementData(false);
				ReceiveData(false);
				setUser = false;
				svClient.Free();
				statIdx = 0;
				
				Application.Quit();
			}
			if(GUI.Button(new Rect(280,40,130,20), "Measurement Data"))
			{
				// Toggles streaming to the opposite of the client's current receiving flag.
				svClient.RequestMeasurementData(!svClient.GetReceivingMeasurementData());
			}
			if(svClient.GetReceivingMeasurementData())
			{
				GUI.Label(new Rect(430, 40, 50, 20), statusMessage[3]);
			}else
			{
				GUI.Label(new Rect(430, 40, 50, 20), statusMessage[4]);
			}
		}else
		{
			if(GUI.Button(new Rect(20, 40, 80, 20), "Connect"))
			{
				ConnectServer();
			}
		}
		GUI.Label(new Rect(20, 70, 140, 20), statusMessage[statIdx]);
		
		ViewData();
		
		if(setUser == true)
		{
			ViewSessionPanel();
		}else
		{
			ViewUserPanel();
		}
	}
	void ConnectServer()
	{
		// Starts at 1 so a successful Init goes straight to Authenticate; after a failed Init,
		// only a ReInit result of 1 leads to Authenticate.
		int retVal = 1;
		if(!svClient.Init())
		{
			svClient.Free();
			retVal = svClient.ReInit();
		}
		if(retVal == 1)
		{
			Authenticate();
		}
		// The status after the attempt is 2 if authenticated, 1 if only connected, otherwise 0.
		if(svClient.IsAuth() == true)
		{
			statIdx = 2;		//Authenticated
		}else if(svClient.IsConnected() == true)
		{
			statIdx = 1;		//Connected
		}else
		{
			statIdx = 0;		//Disconnected;
			return;
		}
	}	
	void ViewData()
	{
		GUI.BeginGroup (new Rect(20, 100, 400, 280));
		GUI.Box (new Rect (0, 0, 400, 280), "Measurements");
		GUILayout.BeginArea( new Rect(20, 20, 400, 200));
		
		// Four columns side by side: fixed labels, their values from ServerData.linkProperty, then
		// names and values of the non-spectral measurements.
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		GUILayout.Label("BREATH_PACER: ");
		GUILayout.Label("HEART_RATE: ");
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		GUILayout.Label(ServerData.linkProperty[(short)ServerData.LinkProperty.BREATHING_PACER_BPM].ToString());
		GUILayout.Label(ServerData.linkProperty[(short)ServerData.LinkProperty.HEART_RATE_BPM].ToString());
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		Dictionary <string, Measurement> measurements;
		measurements = svClient.GetMeasurements();
		foreach(KeyValuePair<string, Measurement> meas in measurements)
		{
			if(!meas.Value.isSpectral)
			{
				GUILayout.Label(meas.Value.GetName());
			}
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		// Walks the same dictionary with the same filter as the names column, so the nth value
		// sits beside the nth name.
		foreach(KeyValuePair<string, Measurement> meas in measurements)
		{
			if(!meas.Value.isSpectral)
			{
				GUILayout.Label(meas.Value.val.ToString());
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		
		GUILayout.EndArea();
		GUI.EndGroup ();
	}
	void ViewUserPanel()
	{
		GUI.BeginGroup (new Rect(440, 100, 210, 280));
		GUI.Box (new Rect (0, 0, 210, 280), "Users");
		
		// user selection
		int             listLen;
		userList.Clear();
		userList.AddRange(svClient.GUIGetUserList());
		listLen = userList.Count;
		// The 180-pixel viewport fits nine 20-pixel rows; with 12 users the content height is 180
		// + 3 × 20 = 240, matching the SelectionGrid height of 20 × 12.
		int height = 180;
		bool userExist;
		if(listLen > 9)height += (listLen - 9) * 20;
		scrollPos = GUI.BeginScrollView (new Rect(10, 25, 185 , 180 ), scrollPos, new Rect(0, 0, 165, height), false, true);
		if(listLen>0)
		{
			userNum = GUI.SelectionGrid(new Rect(0,0, 165, 20 * listLen), userNum, (string[])userList.ToArray(typeof(string)), 1);
			userExist = true;
		}else
		{
			userExist = false;
		}
		GUI.EndScrollView ();
		// Disables Remove and Set when the list is empty, since both read userList[userNum].
		GUI.enabled = userExist;
		if(GUI.Button(new Rect(10, 220, 80, 20), "Remove"))
		{
			// delete selected user
			svClient.SVRemoveUser((string)userList[userNum]);
			// Only requests a new list; the panel rebuilds userList from GUIGetUserList on every
			// call, so the change shows once the client's list has been updated.
			svClient.SVGetUserList();
			userNum = 0;	// the removed user's index may lie past the end of the new list
		}
		if(GUI.Button(new Rect(130, 220, 60, 20), "Set"))
		{
			// set selected user
			svClient.SVSetUser((string)userList[userNum]);
			// Kept for the session panel, whose Delete needs the user's name.
			loggedUser = (string)userList[userNum];
			svClient.SVGetSessionList(string.Empty);
			setUser = true;
		}
		GUI.enabled = true;
		userName = GUI.TextField(new Rect(10, 250, 110, 20), userName);
		if(GUI.Button(new Rect(130, 250, 60, 20), "Add"))
		{
			// add new user
			svClient.SVAddUser(userName, string.Empty);
			svClient.SVGetUserList();
			userName = string.Empty;
		}
		
		GUI.EndGroup ();
	}
	void ViewSessionPanel()
	{
		// Rebuilt from the client on every GUI call, so its contents follow whatever the receive
		// side has parsed.
		sessionList.Clear();
		sessionList.AddRange(svClient.GetSessions());
		
		bool sessionExist;
		GUI.BeginGroup (new Rect(440, 100, 210, 280));
		GUI.Box (new Rect (0, 0, 210, 280), "Sessions");
		int listLen = sessionList.Count;
		
		int height = 180;
		if(listLen > 9)height += (listLen - 9) * 20;
		sesScrollPos = GUI.BeginScrollView (new Rect(10, 55, 185 , 180), sesScrollPos, new Rect(0, 0, 165, height), false, true);
		if(listLen>0)
		{
			sessionNum = GUI.SelectionGrid(new Rect(0,0, 165, 20 * listLen), sessionNum, (string[])sessionList.ToArray(typeof(string)), 1);
			sessionExist = true;
		}else
		{
			sessionExist = false;
		}
		GUI.EndScrollView ();		
		GUI.enabled = sessionExist;
		if(GUI.Button(new Rect(10, 25, 80, 20), "Delete"))
		{
			// delete selected session
			svClient.SVDeleteSession(loggedUser, (string)sessionList[sessionNum]);
			sessionNum = 0;	// the deleted session's index may lie past the end of the new list
		}
		GUI.enabled = true;		
		// started and paused are local flags only; the button at (10, 250) shows Start, Pause or
		// Resume according to them.
		if(started == true)
		{
			if(paused == false)
			{
				if(GUI.Button(new Rect(10, 250, 60, 20), "Pause"))
				{
					// pause session
					paused = true;
					svClient.SVSessionPause();
				}
			}else
			{
				if(GUI.Button(new Rect(10, 250, 60, 20), "Resume"))
				{
					// resume session
					paused = false;
					svClient.SVSessionResume();
				}
			}
		}else
		{
			if(GUI.Button(new Rect(10, 250, 60, 20), "Start"))
			{
				// start session
				started = true;
				paused = false;
				svClient.SVSessionStart(ProjectSettings.Instance.ProductID);
			}
		}
		// Stop is clickable only after Start; stopping clears both flags and asks for a fresh
		// session list.
		GUI.enabled = started;
		if(GUI.Button(new Rect(80, 250, 60, 20), "Stop"))
		{
			// stop session
			started = false;
			paused = false;
			svClient.SVSessionStop();
			svClient.SVGetSessionList(string.Empty);
		}
		GUI.enabled = true;
		GUI.EndGroup ();
	}
	void Authenticate()
	{ 
		// Reads and parses exactly two packets on the calling thread before the receive thread is
		// started, so these reads do not compete with that thread's Recv loop.
		string recvPacket;
		recvPacket = svClient.Recv();
		Debug.Log("Message received: " + recvPacket);
		svClient.Parse(recvPacket);
		recvPacket = svClient.Recv();
		Debug.Log("Message received: " + recvPacket);
		svClient.Parse(recvPacket);
		ReceiveData(true);
	}
}
