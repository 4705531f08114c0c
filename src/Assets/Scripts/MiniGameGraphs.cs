using UnityEngine;

public class MiniGameGraphs : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// The mini game needs to have all of their elements showing, so don't assume that the defaults will be correct.
		GraphLayoutBase.instance.ShowAllElements(true);
				
	}
}
