/*
 * Places the camera for one of two views and draws buttons to switch views and toggle the pacer
 * bar. ObjectCollector and ObjectThrower read the static orientation to mirror their positions,
 * and every view change clears all coins.
 */
using UnityEngine;

public class MiniGameCamera : MonoBehaviour {

	public static int cameraOrientation = 1;
	void Start () {
		
		UpdateCamera();
		
	}

	// Update is called once per frame
	void Update () {
		
	}
	
	void UpdateCamera() {
		// Orientation 0 rolls the camera 90 degrees at z = -14.8; any other value gives the
		// upright view at z = -14.
		if(cameraOrientation == 0) {
			transform.position = new Vector3(transform.position.x, transform.position.y, -14.8f);
			transform.localEulerAngles = new Vector3(0,0,90);
		} else {
			transform.position = new Vector3(transform.position.x, transform.position.y, -14);
			transform.localEulerAngles = new Vector3(0,0,0);
		}
		ObjectThrower.RemoveAllCoins();
	}

	void OnGUI() {

		if(GUI.Button(new Rect(Screen.width-110, 10, 100, 20), "Change View")) {
			if(cameraOrientation == 0) {
				cameraOrientation = 1;
			} else {
				cameraOrientation = 0;
			}
			UpdateCamera();
		}
		
		if( MiniGamePoints.showPacer == true)
		{
			if(GUI.Button(new Rect(Screen.width-110, 60, 100, 20), "Hide Pacer")) {
				MiniGamePoints.showPacer = false;
			}
		}
		else 
		{
			if(GUI.Button(new Rect(Screen.width-110, 60, 100, 20), "Show Pacer")) {
				MiniGamePoints.showPacer = true;
			}
		}

	}
}
