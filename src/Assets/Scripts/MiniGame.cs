using UnityEngine;

public class MiniGame : MonoBehaviour {

	bool sessionStarted = false;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		if(sessionStarted == false && (SVClient.instance.IsAuth() == true) )
		{
			SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
			sessionStarted = true;
		}
	}
}
