/*
 * Init has to run before anything is played. Until it adds the AudioSource, Play only stores the
 * clip and PassOnGUI draws nothing. PlayList and PlayFile both begin with Stop(true), so a new
 * request replaces any pending playlist. A playlist waits in the field until Update sees its
 * current entry Ready, and then it becomes the clip. The paused flag is shared by the GUI button
 * and Play, so it decides whether a newly assigned clip starts at once.
 */
using UnityEngine;

// Narration player of the coach: plays the selected entry of a playlist (the workshop narrations) or a clip on an
// AudioSource it adds to its GameObject, and draws a small bar with a play/pause button, a seek slider and the time.
public class AudioPlayer : MonoBehaviour
{
	private AudioSource audioSource = null;
	private Playlist<AudioClip> playlist = null;	// waiting for its current entry to be ready
	private AudioClip clip = null;
	private bool paused = false;

	private Rect playerRect = new Rect(0, 0, 0, 0);
	private Rect buttonRect = new Rect(0, 0, 0, 0);
	private Rect sliderRect = new Rect(0, 0, 0, 0);
	private Rect timeRect = new Rect(0, 0, 0, 0);
	private GUIStyle buttonStyle;
	private GUIStyle timeStyle;

	public void Init()
	{
		if (audioSource == null)
		{
			audioSource = (AudioSource)gameObject.AddComponent("AudioSource");	// its own, beside the heartbeat's
			audioSource.playOnAwake = false;
			audioSource.volume = 1.0f;
		}

		// The styles are rebuilt on every call, even when the AudioSource already exists.
		buttonStyle = new GUIStyle();
		buttonStyle.font = (Font)Resources.Load("Fonts/DIN 16");
		buttonStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
		buttonStyle.normal.background = ResourceLoader.Instance.Get("gui/BlueBackground") as Texture2D;
		buttonStyle.alignment = TextAnchor.MiddleCenter;

		timeStyle = new GUIStyle();
		timeStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		timeStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		timeStyle.clipping = TextClipping.Overflow;
		timeStyle.alignment = TextAnchor.MiddleRight;
	}

	public void PlayList(Playlist<AudioClip> _playlist)
	{
		// Clearing the old clip here matters: Update only takes the playlist's entry while clip is
		// null.
		Stop(true);
		playlist = _playlist;
		paused = false;
	}

	public void PlayFile(AudioClip _clip)
	{
		Stop(true);
		paused = false;
		Play(_clip);
	}

	private void Play(AudioClip _clip)
	{
		clip = _clip;
		if (clip != null && audioSource != null)
		{
			audioSource.clip = clip;
			// Each new clip starts from the beginning. When paused it is loaded but not started.
			audioSource.time = 0f;
			if (!paused)
			{
				audioSource.Play();
			}
		}
	}

	public void Seek(float seconds)
	{
		if (clip != null && audioSource != null)
		{
			// For example, a request for 130 seconds on a 120-second clip becomes 120.
			audioSource.time = Mathf.Clamp(seconds, 0f, clip.length);
		}
	}

	// unload: forget the clip and the playlist too
	public void Stop(bool unload)
	{
		if (audioSource != null)
		{
			audioSource.Stop();
			if (unload)
			{
				audioSource.clip = null;
			}
		}
		if (unload)
		{
			clip = null;
			playlist = null;
		}
	}

	public void Build(Rect rect)
	{
		playerRect = rect;
		// For a rect 640 wide and 30 high: the button is 75 wide and the time is 105. The slider
		// is 12 high, centred, with 10-pixel gaps, so it is 640 - 105 - 75 - 20 = 440 wide.
		float buttonWidth = Mathf.Floor(rect.height * 2.5f);
		float timeWidth = Mathf.Floor(rect.height * 3.5f);
		buttonRect = new Rect(rect.x, rect.y, buttonWidth, rect.height);
		timeRect = new Rect(rect.x + rect.width - timeWidth, rect.y, timeWidth, rect.height);
		sliderRect = new Rect(buttonRect.x + buttonWidth + 10f, rect.y + rect.height / 2f - 6f, timeRect.x - buttonRect.x - buttonWidth - 20f, 12f);
	}

	void Update()
	{
		// The playlist is taken once: it is dropped right after its clip starts, and "Loading..."
		// shows while the entry is not Ready.
		if (playlist != null && clip == null && playlist.CurrentEntry.Ready)
		{
			Play(playlist.CurrentEntry.Clip);
			playlist = null;
		}
	}

	public void PassOnGUI()
	{
		// Falls back to a default bar in the lower right when Build was never called.
		if (playerRect.width <= 0f)
		{
			Build(new Rect(Screen.width * 0.45f, Screen.height * 0.7f, Screen.width * 0.5f, 30f));
		}
		if (clip == null || audioSource == null)
		{
			if (playlist != null)
			{
				GUI.Label(timeRect, "Loading...", timeStyle);
			}
			return;
		}

		bool playing = audioSource.isPlaying;
		if (GUI.Button(buttonRect, (playing ? "Pause" : "Play"), buttonStyle))
		{
			if (playing)
			{
				audioSource.Pause();
				paused = true;
			}
			else
			{
				audioSource.Play();
				paused = false;
			}
		}

		// Min keeps the slider and label within the clip even if the source's time runs past its
		// length.
		float position = Mathf.Min(audioSource.time, clip.length);
		float newPosition = GUI.HorizontalSlider(sliderRect, position, 0f, clip.length);
		// Seek only when the slider actually moved, so playback is not reset to the same position
		// every frame.
		if (newPosition != position)
		{
			Seek(newPosition);
		}

		GUI.Label(timeRect, Calc.GetAudioTimeLabel((int)position) + " / " + Calc.GetAudioTimeLabel((int)clip.length), timeStyle);
	}
}
