using UnityEngine;

public class SpoonBending : MonoBehaviour 
{
	private Object spoon;

	// Use this for initialization
	void Start () {
	
	}
	// Update is called once per frame
	void Update () {
	
	}
}
