/*
 * Spawns coins above the collector at a steady pace and clears them on request. Coin x follows the
 * breath pacer. Start height is set so that a coin falling at the shared move speed reaches the
 * collector after about one breath period.
 */
using UnityEngine;

public class ObjectThrower : MonoBehaviour {

	public Transform objectThrow;
	public Transform objectCollector;
	float lastTime;
	float cycleStartTime;
	float rate = 0.2f;
	static public float tempValue = 0;
	void Start () {
		lastTime = Time.time;
	}

	void Update () {

		// The interval is rate divided by move speed, so at the default speed it is 0.2/0.5 = 0.4
		// s, which spaces successive coins 0.2 units apart vertically.
		if( Time.time-lastTime  > rate / CoinPickupScript.GetMoveSpeed())
		{
			CreateObject();
			lastTime = Time.time;
		}
	
	}
	
	void CreateObject()
	{
		float breath = ServerData.GetRangedProp(ServerData.LinkProperty.BREATH_PACER);		
		float breathSecs = ServerData.GetNonRangedProp(ServerData.LinkProperty.SECONDS_PER_BREATH);		
		float hr = ServerData.GetRangedProp(ServerData.LinkProperty.HEART_RATE);
		float hrv = ServerData.GetRangedProp(ServerData.LinkProperty.HRV);
		
		float breathHigh = 0.8f;
		float breathLow = 0.2f;
		// Maps pacer values from 0.2–0.8 onto 0–1; a value of 0.5 gives 0.5, which is an x offset
		// of 2.5.
		breath = (breath - breathLow)/( breathHigh-breathLow);
		breath = Mathf.Clamp01(breath);
		
		if( MiniGameCamera.cameraOrientation == 0) {
			breath = 1.0f-breath;
		}

		

		
		// The target level is 0.6 of the collector's world height above its centre.
		float startYLevel = ( objectCollector.position.y + ( objectCollector.lossyScale.y * 0.6f));
		float startYPos = startYLevel + ( breathSecs * CoinPickupScript.GetMoveSpeed() );
		// Below y = 1 the fall distance doubles, so the coin takes two breath periods to arrive.
		if( startYPos < 1 )
		{
			startYPos = startYLevel + ( breathSecs * CoinPickupScript.GetMoveSpeed() * 2 );
		}
		
		Instantiate(objectThrow, new Vector3(this.transform.position.x + (breath*5),
		                                             startYPos,
		                                             this.transform.position.z), 
		                    this.transform.rotation);
	
	}
static public void RemoveAllCoins()
{
	// Removes at most 200 tagged coins, one per lookup; the immediate destroy keeps FindWithTag
	// from returning the same coin again.
	for(int i=0;i<200;i++)
	{
		GameObject g = GameObject.FindWithTag("Coin");
		if(g == null)
		{
			break;
		}
		else {
			Object.DestroyImmediate(g);
		}
	}
}
}
