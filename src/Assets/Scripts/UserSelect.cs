/*
 * Draws an immediate-mode GUI screen, built on SVClient, for choosing a user and then managing
 * that user's sessions. OnGUI draws the session panel when setUser is true and the user panel
 * otherwise. Both panels rebuild their list from SVClient on every OnGUI pass. Start must run
 * first: it leaves for the Coach scene when no SVClient instance exists. The user stored by Set is
 * later passed to Delete on the session panel.
 */
using UnityEngine;
using System.Collections;

public class UserSelect : MonoBehaviour {
    Vector2 scrollPos = Vector2.zero;
    Vector2 sesScrollPos = Vector2.zero;
    
    string userName = string.Empty;
    
    int userNum;
    bool setUser;
    
    ArrayList userList = new ArrayList();
    
    ArrayList sessionList = new ArrayList();
    int sessionNum;
    string loggedUser;
    
    bool started;
    bool paused;
    
	// Use this for initialization
	void Start () {
        Nav.instance.SetCurrentSection(Nav.Section.ChooseUser);

        // Leaving here prevents both panels from dereferencing a missing SVClient.instance.
        if (!SVClient.instance) 
        {
			Application.LoadLevel( "Coach");
			return;        	
        }
        
        if (!SVClient.instance.IsConnected())
        {
            setUser = false;
        }
	}

	// Update is called once per frame
	void Update () 
	{
	
	}

    void OnGUI()
    {
        if (setUser)
        {
            this.ViewSessionPanel();
        }
        else
        {
            this.ViewUserPanel();
        }
    }

    void ViewUserPanel()
    {
        // OnGUI can run several times per frame, so the list is cleared and refilled on every pass
        // and always shows the client's latest copy.
        userList.Clear();
        userList.AddRange(SVClient.instance.GUIGetUserList());
        int num = userList.Count;
        GUI.BeginGroup(new Rect(440, 100, 210, 280));
        GUI.Box(new Rect(0, 0, 210, 280), "Users");

        bool enabled;
        // 180 pixels fit nine rows of 20 pixels, and each extra row adds 20. For example, 12 users
        // give 180 + 3 * 20 = 240.
        int len = 180;
        if (num > 9)
        {
            len += (num - 9) * 20;
        }

        scrollPos = GUI.BeginScrollView(new Rect(10, 25, 185, 180), scrollPos,
            new Rect(0, 0, 165, len), false, true);

        if (num > 0)
        {
            // This is a one-column grid with rows 20 pixels high. The chosen index is kept in
            // userNum across passes. ToArray(typeof(string)) needs every entry to be a string.
            userNum = GUI.SelectionGrid(new Rect(0, 0, 165, 20 * num), userNum, (string[])userList.ToArray(typeof(string)), 1);
            enabled = true;
        }
        else
        {
            enabled = false;
        }
        GUI.EndScrollView();
        // With an empty list, Remove and Set are greyed out, so userList[userNum] is only read
        // when at least one entry exists.
        GUI.enabled = enabled;
        if (GUI.Button(new Rect(10, 220, 80, 20), "Remove"))
        {
            SVClient.instance.SVRemoveUser((string)userList[userNum]);
            SVClient.instance.SVGetUserList();
        }
        if (GUI.Button(new Rect(130, 220, 60, 20), "Set"))
        {
            SVClient.instance.SVSetUser((string)userList[userNum]);
            // The session panel passes loggedUser to SVDeleteSession.
            loggedUser = (string)userList[userNum];

            // The scene to load depends on the last section: MainMenu returns to MainMenu, and any
            // other section goes to Coach.
            if( Nav.instance.GetLastSection() == Nav.Section.MainMenu)
            {
            	Application.LoadLevel("MainMenu");
            }
            else
            {
            	Application.LoadLevel("Coach");
            }
            return;
        }
        // Re-enables the GUI so the name field and Add still work when there are no users.
        GUI.enabled = true;
        userName = GUI.TextField(new Rect(10, 250, 110, 20), userName);
        if (GUI.Button(new Rect(130, 250, 60, 20), "Add"))
        {
            SVClient.instance.SVAddUser(userName, string.Empty);
            SVClient.instance.SVGetUserList();
            userName = string.Empty;
        }
        GUI.EndGroup();

    }
    void ViewSessionPanel()
    {
        sessionList.Clear();
        sessionList.AddRange(SVClient.instance.GetSessions());
       
        bool enabled;
        int num = sessionList.Count;
        GUI.BeginGroup(new Rect(440, 100, 210, 280));
        GUI.Box(new Rect(0, 0, 210, 280), "Sessions");

        int len = 180;
        if (num > 9)
        {
            len += (num - 9) * 20;
        }

        // The scroll view starts at y 55, below the Delete button at y 25.
        sesScrollPos = GUI.BeginScrollView(new Rect(10, 55, 185, 180), sesScrollPos,
            new Rect(0, 0, 165, len), false, true);

        if (num > 0)
        {
            sessionNum = GUI.SelectionGrid(new Rect(0, 0, 165, 20 * num), sessionNum, (string[])sessionList.ToArray(typeof(string)), 1);
            enabled = true;
        }
        else
        {
            enabled = false;
        }
        GUI.EndScrollView();

        GUI.enabled = enabled;
        if (GUI.Button(new Rect(10, 25, 80, 20), "Delete"))
        {
            SVClient.instance.SVDeleteSession(loggedUser, (string)sessionList[sessionNum]);
        }

        GUI.enabled = true;

        // The local started and paused flags choose the buttons. Start shows before a session
        // begins, and Pause and Resume alternate while it runs.
        if (started)
        {
            if (!paused)
            {
                if (GUI.Button(new Rect(10, 250, 60, 20), "Pause"))
                {
                    paused = true;
                    Debug.Log("UserSelect Pausing Session");
                    SVClient.instance.SVSessionPause();
                }
            }
            else
            {
                if (GUI.Button(new Rect(10, 250, 60, 20), "Resume"))
                {
                    paused = false;
                    Debug.Log("UserSelect Resuming Session");
                    SVClient.instance.SVSessionResume();
                }
            }
        }
        else
        {
            if (GUI.Button(new Rect(10, 250, 60, 20), "Start"))
            {
                started = true;
                paused = false;
                Debug.Log("UserSelect Starting Session");
                SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
            }
        }

        // Stop is greyed out until Start is pressed. It clears both flags and then calls
        // SVGetSessionList with an empty string.
        GUI.enabled = started;
        if (GUI.Button(new Rect(80, 250, 60, 20), "Stop"))
        {
            started = false;
            paused = false;
            Debug.Log("UserSelect Stoping Session");
            SVClient.instance.SVSessionStop();
            SVClient.instance.SVGetSessionList(string.Empty);
        }

        GUI.enabled = true;

        GUI.EndGroup();

    }
}
