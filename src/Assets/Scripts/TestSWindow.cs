/*
 * Sets up a hidden prompt dialog with five string-valued buttons and shows a button that reopens
 * it. On every GUI pass it also creates one 800x600 dialog window the first time through, then
 * draws both dialogs.
 */
using UnityEngine;

public class TestSWindow : MonoBehaviour {

    PromptDialog testSWindow = new PromptDialog();
    private bool guiNeedsLayout;
    string btnText = "Open it!";

	private DialogWindow dialogSuggestion;
	private bool init;

	// Use this for initialization
	void Start () {

	    testSWindow.Title = "Test Super Dialog";
	        testSWindow.Text = "Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. ";
        testSWindow.Visible = false;

       
        // The button values are strings so they match the type test applied to Render's result in
        // OnGUI.
        testSWindow.AddButton<string>("Click me!", "click");
        testSWindow.AddButton<string>("Take me!", "take");
        testSWindow.AddButton<string>("Eat me!", "eat");
        testSWindow.AddButton<string>("Drink me!", "drink");
        testSWindow.AddButton<string>("Are You the White Rabbit?", "4");
        
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnGUI()
    {
		// The init flag makes Init, Build and ShowWindow run only on the first OnGUI call;
		// GUIWindow at the end depends on dialogSuggestion having been created here.
		if( !init ) { 
			dialogSuggestion = new DialogWindow();
		
			dialogSuggestion.Init(new Rect(0, 0, 800, 600), "MainMenu", "Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. Lots of text. ", true, DialogWindow.Type.OK);
			dialogSuggestion.Build();
			dialogSuggestion.ShowWindow(true);
			
			init = true;
		}
		
        // Render runs on every GUI pass, and any non-null string result hides the prompt and
        // relabels the open button.
        object result = testSWindow.Render();

        if (result != null && result.GetType() == typeof(string))
        {
            testSWindow.Visible = false;
            btnText = "Open it Again!";
        }

        // Clicking the fixed 100x20 button sets Visible again, so the next Render call draws the
        // prompt.
        if (GUI.Button(new Rect(10, 20, 100, 20), btnText))
        {
            testSWindow.Visible = true;
        }
		
		dialogSuggestion.GUIWindow();
    }
}
