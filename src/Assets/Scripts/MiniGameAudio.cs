/*
 * Restarts the pacer sound each time the breath pacer rises from zero, but only while a breath
 * lasts 10 seconds; at any other period the sound is stopped.
 */
using UnityEngine;

public class MiniGameAudio : MonoBehaviour {

	static float lastBreath = -1;
	public AudioSource pacerAudioSource;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		float b = ServerData.GetRangedProp(ServerData.LinkProperty.BREATH_PACER);		
		float t = ServerData.GetNonRangedProp(ServerData.LinkProperty.SECONDS_PER_BREATH);
		
		if(t == 10)
		{
			// lastBreath holds the previous frame's value, so this detects the frame the pacer
			// leaves zero.
			if(b > 0 && lastBreath == 0.0f)
			{
				pacerAudioSource.Stop();			
				pacerAudioSource.Play();			
			}
		}
		else 
		{
			pacerAudioSource.Stop();	
		}
		
		lastBreath = b;
		
	}
}
