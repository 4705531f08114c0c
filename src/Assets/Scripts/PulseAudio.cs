using UnityEngine;

// Heartbeat sound of the coach ("see and hear your heart rate", PageIntroECG): a beat clip played on an
// AudioSource it adds to its GameObject at each heart beat the server reports, or, while no beats come in, at the pace
// of the measured heart rate. PageNav pauses and unpauses it.
public class PulseAudio : MonoBehaviour
{
	public bool paused = true;
	public AudioClip beatClip;

	private AudioSource audioSource;
	private bool subscribed = false;
	private int pendingBeats = 0;
	private float sinceServerBeat = float.MaxValue;	// seconds since the server's last beat
	private float sinceBeat = 0f;					// seconds since the last beat played

	private const float serverBeatTimeout = 3f;

	void Start()
	{
		audioSource = (AudioSource)gameObject.AddComponent("AudioSource");	// its own, beside the narration's
		if (beatClip == null)
		{
			beatClip = ResourceLoader.Instance.Get("audio/HeartBeat") as AudioClip;
		}
		audioSource.playOnAwake = false;
	}

	protected void OnHeartBeat(float interBeatInterval, float timeStamp)
	{
		pendingBeats++;
	}

	void Update()
	{
		if (!subscribed && SVClient.instance != null && SVClient.instance.IsAuth())
		{
			SVClient.instance.HeartBeatEventHandler += OnHeartBeat;
			subscribed = true;
		}

		sinceBeat += Time.deltaTime;
		sinceServerBeat += Time.deltaTime;

		bool beat = false;
		if (pendingBeats > 0)
		{
			pendingBeats = 0;
			sinceServerBeat = 0f;
			beat = true;
		}
		else if (sinceServerBeat > serverBeatTimeout)
		{
			float heartRate = ServerData.GetNonRangedProp(ServerData.LinkProperty.ABS_HEART_RATE);
			beat = (heartRate > 0f && sinceBeat >= 60f / heartRate);
		}

		if (beat)
		{
			sinceBeat = 0f;
			if (!paused && beatClip != null)
			{
				audioSource.Stop();
				audioSource.clip = beatClip;
				audioSource.Play();
			}
		}
	}

	void OnDestroy()
	{
		if (subscribed && SVClient.instance != null)
		{
			SVClient.instance.HeartBeatEventHandler -= OnHeartBeat;
		}
	}
}
