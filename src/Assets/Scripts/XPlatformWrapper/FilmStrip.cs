/*
 * Loads a numbered run of image files through ResourceLoader and plays them as a timed animation
 * drawn with GUI.DrawTexture. Init fits the frames to the requested duration, either by lowering
 * the frame rate or by skipping files, and then fills the frames array. Time moves only inside
 * Render or BackgroundRender, which add the Time.time elapsed since the previous call while
 * playing, so one of them must run every GUI pass. Play, Pause, Stop and SetTime only set that
 * shared clock state, while RenderPercent and RenderLastFrame draw without touching it.
 */
using UnityEngine;

public class FilmStrip
{
	private int currentFrame;
	private int numFrames;
	private Texture[] frames;
	private float frameRate;
	private float duration;
	private Rect drawRect = new Rect( 0, 0, 100, 100 );
	private bool loop;

	private float lastTime;
	private float currentTime;
	private bool playing;

	public FilmStrip()
	{
	}

	public void Init( string textureFolder, string baseFileName, int numberOfDigits, int startFrame, int endFrame,
	                  float _frameRate, float _duration, bool _loop )
	{
		Free();

		frameRate = _frameRate;
		duration = _duration;
		loop = _loop;

		// Example: frames 1 to 60 at 30 fps give 60 frames, or 2 seconds. A 4 second duration
		// drops frameRate to 15. A 1 second duration sets frameStep to 2, so files 1, 3, ..., 59
		// are loaded, which is 30 frames.
		int numberFramesToPlay = endFrame - startFrame + 1;
		float playbackNumSeconds = numberFramesToPlay / frameRate;
		float frameStep = 1.0f;
		if( duration > playbackNumSeconds )
		{
			//texture folder doesn't have enough frames for that many frames per second.
			//reset framerate to files per second to match duration
			frameRate = numberFramesToPlay / duration;
			
			Debug.Log("Filmstrip adjusting frameRate to: " + frameRate);
		}
		else if( duration < playbackNumSeconds )
		{
			//texture folder has too many frames for the duration.  adjust by skipping frames
			frameStep = playbackNumSeconds / duration;
		}

		numFrames = 0;
		// This first pass only counts, using the same float stepping as the load loop, so the
		// array has exactly one slot per loaded frame.
		for( float i=startFrame; i<=endFrame; i += frameStep )
		{
			numFrames++;
		}

		frames = new Texture[numFrames];
		int frameCount = 0;
		string fullImageFileNameBase = textureFolder + "/" + baseFileName;

		string fullImageFileNameToLoad;
		// This builds a zero-padded format string; for example, 3 digits gives "{0:000}", so frame
		// 7 becomes "007".
		string formatString = "{0:";
		for( int i=0; i<numberOfDigits; i++ )
		{
			formatString += "0";
		}
		formatString += "}";

		int frameToLoadInt;
		for( float i=startFrame; i<=endFrame; i += frameStep )
		{
			// Adding 0.5 before flooring rounds the fractional frame position to the nearest file
			// number.
			frameToLoadInt = Mathf.FloorToInt( i + 0.5f );
			fullImageFileNameToLoad = fullImageFileNameBase + string.Format(formatString, frameToLoadInt);
			frames[frameCount] = ResourceLoader.Instance.Get( fullImageFileNameToLoad ) as Texture;		
			if( frames[frameCount] == null )
			{
				Debug.LogError("Filmstrip missing file: " + fullImageFileNameToLoad);
				numFrames = frameCount - 1;
				return;
			}

			frameCount++;
			// Stopping once the array is full keeps the load loop from writing past numFrames.
			if( frameCount >= numFrames )
			{
				break;
			}
		}

		lastTime = 0.0f;
		currentTime = 0.0f;
		currentFrame = 0;
	}
	
	public void Free()
	{
		currentFrame = 0;
		currentTime = 0.0f;
		playing = false;
		numFrames = 0;
		frames = null;
	}

	public void Play()
	{
		// A lastTime of 0 means "no previous sample", so the first Render after a fresh start adds
		// nothing. When resuming, lastTime is set to now, so the paused interval is not counted.
		if( currentTime == 0.0f )
		{
			lastTime = 0.0f;
		}
		else
		{	
			lastTime = Time.time;
		}
		
		playing = true;
	}
	
	public void PlayFromStart()
	{
		Stop();
		Play();
	}
	
	public void Pause()
	{
		playing = false;
	}

	public void Stop()
	{
		playing = false;
		currentTime = 0.0f;
		currentFrame = 0;
	}

	public void SetTime( float theTime )
	{
		currentTime = theTime;
	}

	public void Update()
	{

	}
	
	public void SetRect( Rect theRect )
	{
		drawRect = theRect;
	}

	public void Render()
	{
		if( numFrames > 0 )
		{
			if( lastTime != 0.0f )
			{
				if( playing )
				{
					currentTime += ( Time.time - lastTime );
				}
			}
			
			// This is refreshed even while paused, so elapsed time never includes a pause.
			lastTime = Time.time;
			
			// Without loop, currentTime keeps growing past duration. The clamp below then holds
			// the last frame, and GetFinished reports true.
			if( currentTime > duration )
			{
				if( loop )
				{
					currentTime = 0;
				}
			}

			// Example: at 15 fps, 4.1 s gives frame 61, which is clamped to the last index.
			currentFrame = Mathf.FloorToInt( currentTime * frameRate );
			
			if( currentFrame > numFrames-1 )
			{
				currentFrame = numFrames-1;
			}
			
			GUI.DrawTexture( drawRect, frames[currentFrame] );
		}
	}


	// render to a zero rect, effectively preloading if done in the background when not visible
	public void BackgroundRender()
	{
		if( numFrames > 0 )
		{
			if( lastTime != 0.0f )
			{
				if( playing )
				{
					currentTime += ( Time.time - lastTime );
				}
			}

			lastTime = Time.time;

			if( currentTime > duration )
			{
				if( loop )
				{
					currentTime = 0;
				}
			}

			currentFrame = Mathf.FloorToInt( currentTime * frameRate );

			if( currentFrame > numFrames-1 )
			{
				currentFrame = numFrames-1;
			}

			// This is the same clock logic as Render, but the texture is drawn into an empty rect.
			GUI.DrawTexture( new Rect(0,0,0,0), frames[currentFrame] );
		}
	}

	public void RenderPercent( float percent )
	{
		// Percent is clamped to 0 to 1 and mapped onto frame indices. For example, 0.5 with 30
		// frames gives frame 14.
		currentFrame = Mathf.FloorToInt( (numFrames-1) * Mathf.Clamp01(percent) );
		GUI.DrawTexture( drawRect, frames[currentFrame] );
	}

	public void RenderLastFrame()
	{
		GUI.DrawTexture( drawRect, frames[numFrames-1] );
	}

	public bool GetFinished()
	{
		// This compares only the clock against duration. A strip that was never played reports
		// false unless duration is 0 or less.
		if( currentTime >= duration )
		{
			return true;
		}
		
		return false;
	}

	public float GetCurrentTime()
	{
		return currentTime;
	}
	
}
