/*
 * Drives a BreathingDemo from the GUI. It starts at 10 seconds per breath, and each Change Speed
 * click adds 2 seconds, wrapping from above 12 back to 8, and then reinitialises.
 */
using UnityEngine;

public class FilmStripTest : MonoBehaviour
{
	BreathingDemo breathingDemo = BreathingDemo.Instance();
	private float secondsPerBreath = 10;
	private float maxSecondsPerBreath = 12;
	private float minSecondsPerBreath = 8;

	// Use this for initialization
	void Start()
	{
		breathingDemo.Init( 10.0f );
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	void OnGUI()
	{
		if( GUI.Button( new Rect(0,0,100,10), "Change Speed" ))
		{
			secondsPerBreath += 2.0f;
			
			if( secondsPerBreath > maxSecondsPerBreath )
			{
				secondsPerBreath = minSecondsPerBreath;
			}
			
			breathingDemo.Init( secondsPerBreath );
		}

		breathingDemo.Render();
	}
}
