/*
 * Drives each falling coin: while its renderer is enabled it spins and sinks, it adds 100 points
 * once on trigger contact, and it is destroyed below y = -10. The static move speed is shared by
 * every coin.
 */
using UnityEngine;

public class CoinPickupScript : MonoBehaviour {

	private bool isPicked;
	private float startY;
	private float startTime;
	private float distanceToCollector = 4.3f;
    /// <summary>
    /// ObjectThrower divides its spawn interval by this value and scales spawn height by it, so
    /// changing it also changes coin spacing.
    /// </summary>
    private static float moveSpeed = 0.5f;
	static public float GetMoveSpeed(){
		return moveSpeed;
	}
	static public void SetMoveSpeed(float speed){
		moveSpeed = speed;
	}
	void Start () {
		startY = transform.position.y;
		startTime = Time.time;
	}
	
    void OnTriggerEnter ()
    {
        // Destroy is deferred to the end of the frame, so the flag stops a second trigger in the
        // same frame from scoring again.
        if (isPicked == false)
        {
            isPicked = true;
            gameObject.active = false;
            Destroy(gameObject);
			MiniGamePoints.points += 100;
        }

    }
	// Update is called once per frame
	void Update () {

        if (renderer.enabled == true)
        {
            transform.Rotate(0, 5, 0);
            transform.Translate(-Vector3.up * (Time.deltaTime * moveSpeed));
        }

        if (transform.position.y < -10)
        {
            Destroy(gameObject);
        }
		
	}
}
