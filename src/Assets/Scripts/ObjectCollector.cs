/*
 * Moves and styles the collector from biometric readings every frame. Heart rate sets its
 * horizontal position, HRV sets its size, and each heartbeat event flashes its colour, which then
 * fades. The heartbeat handler is attached once, on the first frame the client is authenticated.
 */
using UnityEngine;

public class ObjectCollector : MonoBehaviour {

		float lastHR = 0;
		float lastBreath = 0;
		float hrDirection = 0;
		float testCycle = 0;
		float minX = -0.1f;
		float maxX = 5.1f;
		float isHigh = 0.6f;
		float isLow = 0.4f;
		float isClose = 0.25f;


	// Use this for initialization
	void Start () {
	}
	
	bool requestedHeartBeat = false;
	float beatNotice = 0;
	/// <summary>
	/// Sets the flash to full; Update fades it back out.
	/// </summary>
	protected void OnHeartBeat(float interBeatInterval, float timeStamp)
	{
		beatNotice = 1.0f;
	
	}
	// Update is called once per frame
	void Update () {

		if( !requestedHeartBeat && SVClient.instance != null && SVClient.instance.IsAuth() == true )
		{
			SVClient.instance.HeartBeatEventHandler += OnHeartBeat;
			requestedHeartBeat = true;
		}
		

		float hr = ServerData.GetRangedProp(ServerData.LinkProperty.HEART_RATE);
		float hrv = ServerData.GetRangedProp(ServerData.LinkProperty.HRV);
		float breath = ServerData.GetRangedProp(ServerData.LinkProperty.BREATH_PACER);
		float absHR = ServerData.GetRangedProp(ServerData.LinkProperty.ABS_HEART_RATE);
		


		
		// At 3 per second, beatNotice falls from 1 to 0 in about 0.33 s.
		beatNotice -= Time.deltaTime*3;
		beatNotice = Mathf.Clamp01(beatNotice);
		
		// Brightness runs from 0.5 at rest to about 0.83 right after a beat.
		float colorBrightness = (beatNotice*1/3) + 0.5f;
		renderer.material.color = new Color(colorBrightness,colorBrightness,colorBrightness,1);
		        
		    if(lastHR != absHR){
		        hrDirection = (lastHR - absHR);
		        lastHR = absHR;
		    }
		    
		    float breathDirection = breath - lastBreath;
		    
		    lastBreath = breath;
		    
			float hrHigh = 0.6f;
			float hrLow = 0.225f;
			// Maps the 0.225–0.6 band onto 0–1, for example 0.4125 gives 0.5, which places the
			// collector midway at x = 2.5 between -0.1 and 5.1.
			hr = (hr - hrLow)/( hrHigh-hrLow);
			hr = Mathf.Clamp01(hr);
			
			// Mirrored in the rotated view, in the same way ObjectThrower mirrors breath.
			if( MiniGameCamera.cameraOrientation == 0) {
				hr = 1.0f-hr;
			}
			
			transform.position = new Vector3(Mathf.Lerp(minX,maxX,hr),transform.position.y,transform.position.z);
		    
			// At HRV 0 the collector is 0.15 on every axis; at HRV 1 it is 1.75 wide and deep and
			// 1.0 tall, and ObjectThrower's spawn height follows that height.
			float scaleFactor = hrv*1.6f + 0.15f;
			float scaleZ = (0.85f*hrv) + 0.15f;
			transform.localScale = new Vector3(scaleFactor,scaleZ,scaleFactor);
	}
}
