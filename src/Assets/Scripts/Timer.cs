using UnityEngine;

// Countdown of a coach page (breathing practice, pacer rates, spoon bending test).
// Init sets the time, Go starts it; it can be paused and resumed, and Stop or JumpToEnd end it at once.
public class Timer : MonoBehaviour
{
	private float secondsRemain = 0f;
	private bool running = false;
	private bool finished = false;

	public void Init(float seconds)
	{
		secondsRemain = seconds;
		running = false;
		finished = false;
	}

	public void Go()
	{
		running = true;
		finished = false;
	}

	public void Pause()
	{
		running = false;
	}

	public void Resume()
	{
		if (!finished)
		{
			running = true;
		}
	}

	public void Stop()
	{
		End();
	}

	public void JumpToEnd()
	{
		End();
	}

	private void End()
	{
		secondsRemain = 0f;
		running = false;
		finished = true;
	}

	public float GetSecondsRemain()
	{
		return secondsRemain;
	}

	public bool IsFinished()
	{
		return finished;
	}

	void Update()
	{
		if (running)
		{
			secondsRemain -= Time.deltaTime;
			if (secondsRemain <= 0f)
			{
				End();
			}
		}
	}
}
