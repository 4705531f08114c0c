/*
 * Holds the shared score and pacer toggle, and draws the score, an optional pacer bar, and buttons
 * that shift the breath period by half a second.
 */
using UnityEngine;

public class MiniGamePoints : MonoBehaviour {

	public static int points = 0;

	
	static public bool showPacer = false;
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {

	}
	
	void OnGUI() {
		
		GUI.Label(new Rect(10, 10, 100, 20), "Points " + points);
		
		if(showPacer == true)
		{
			float breath = ServerData.GetRangedProp(ServerData.LinkProperty.BREATH_PACER);
			Mathf.Clamp01 (breath);
			// On a 600-pixel-high screen, a pacer value of 1 gives 600*0.35+20 = 230 pixels and a
			// value of 0 gives the 20-pixel minimum; the bar is then centred vertically.
			float boxHeight = (Screen.height * 0.35f)*breath + 20;

			GUI.Box(new Rect(10,(Screen.height-boxHeight)/2, 20, boxHeight), string.Empty);
		}
		
		float breathSecs = ServerData.GetNonRangedProp(ServerData.LinkProperty.SECONDS_PER_BREATH);		

		if(GUI.Button(new Rect(10, 60, 20, 20), "-")) {
			SVClient.instance.SVSetBreathTime(breathSecs-0.5f, 0);
			
			// Coin spawn heights depend on the breath period, so coins made for the old period are
			// cleared.
			ObjectThrower.RemoveAllCoins();
		}
		
		if(GUI.Button(new Rect(30, 60, 20, 20), "+")) {
			SVClient.instance.SVSetBreathTime(breathSecs+0.5f, 0);
			
			ObjectThrower.RemoveAllCoins();
		}			
	
		GUI.Label(new Rect(10, 90, 100, 20), breathSecs.ToString() + " sec");

	}
}
