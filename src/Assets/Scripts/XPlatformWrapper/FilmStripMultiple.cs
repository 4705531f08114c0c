/*
 * Plays several FilmStrips back to back as one sequence, and each strip can be followed by a hold
 * on its last frame. Init allocates the strips. SetFilmStrip and SetFilmStripPauseAtEnd then fill
 * each slot and keep totalDuration equal to all durations plus all holds. Render drives playback:
 * the current strip runs its own clock, and after it finishes, this class's currentTime measures
 * only the hold before moving to the next strip. RenderPercent and GetPercent convert between a 0
 * to 1 fraction and that combined timeline.
 */
using UnityEngine;

public class FilmStripMultiple
{
	private int numFilmStrips;
	private FilmStrip[] filmStrips;
	private float[] filmStripDurations;
	private float[] filmStripPauseAtEnd;
	private int currentFilmStrip;
	private bool playing;
	private bool loop;

	private float lastTime;
	private float currentTime;
	private float totalDuration;

	private Rect drawRect = new Rect(10, 10, 10, 10);
	private bool backgroundRender;	// true to load but don't show

	public FilmStripMultiple()
	{
	}
	
	public void Free()
	{
		numFilmStrips = 0;
		filmStrips = null;
		filmStripPauseAtEnd = null;
	}
	
	public void Init( int _numFilmStrips, bool _loop )
	{
		Free();

		loop = _loop;

		numFilmStrips = _numFilmStrips;
		filmStrips = new FilmStrip[numFilmStrips];
		filmStripDurations = new float[numFilmStrips];
		filmStripPauseAtEnd = new float[numFilmStrips];

		for( int i=0; i<numFilmStrips; i++ )
		{
			filmStrips[i] = new FilmStrip();
		}

		// This pushes the current rect into the newly created strips.
		SetRect( drawRect );

		lastTime = 0.0f;
		currentTime = 0.0f;
		currentFilmStrip = 0;
	}


	public void SetRect( Rect theRect )
	{
		drawRect = theRect;
		for( int i=0; i<numFilmStrips; i++ )
		{
			filmStrips[i].SetRect( theRect );
		}
	}

	public void SetFilmStrip( int index, string textureFolder, string baseFileName, int numberOfDigits, int startFrame, int endFrame,
	                          float _frameRate, float _duration )
	{
		if( index < numFilmStrips )
		{
			// Strips are always non-looping, so each one finishes and rests on its last frame,
			// which the hold logic in Render relies on.
			filmStrips[index].Init( textureFolder, baseFileName, numberOfDigits, startFrame, endFrame, _frameRate, _duration, false );

			filmStripDurations[index] = _duration;

			RecalculateDuration();

		}
		else
		{
			Debug.LogError("FilmStripMultiple index " + index + " exceeds bounds of filmStrips array with size " + numFilmStrips);
		}
	}

	public void SetFilmStripPauseAtEnd( int index, float delay )
	{
		if( index < numFilmStrips )
		{
			filmStripPauseAtEnd[index] = delay;

			RecalculateDuration();
		}
		else
		{
			Debug.LogError("FilmStripMultiple index " + index + " exceeds bounds of filmStripPauseAtEnd array with size " + numFilmStrips);
		}
	}

	public void RecalculateDuration()
	{
		totalDuration = 0;
		for( int i=0; i<numFilmStrips; i++ )
		{
			totalDuration += filmStripDurations[i];
			totalDuration += filmStripPauseAtEnd[i];
		}
	}

	public void Pause()
	{
		playing = false;

		if( numFilmStrips > 0 && currentFilmStrip < numFilmStrips )
		{
			filmStrips[currentFilmStrip].Pause();
		}
	}

	public void Play()
	{
		if( currentTime == 0.0f )
		{
			lastTime = 0.0f;
		}
		else
		{	
			lastTime = Time.time;
		}
		
		playing = true;

		if( numFilmStrips > 0 && currentFilmStrip < numFilmStrips )
		{
			filmStrips[currentFilmStrip].Play();
		}
	}

	public void Stop()
	{
		playing = false;
		lastTime = 0.0f;
		currentTime = 0.0f;
		currentFilmStrip = 0;

		if( numFilmStrips > 0 )
		{
			for( int i=0; i<numFilmStrips; i++ )
			{
				filmStrips[i].Stop();
			}
		}
	}

	public void SetBackgroundRender( bool bg )
	{
		backgroundRender = bg;
	}

	// returns true when playback has passed the end of the last strip
	public bool Render()
	{
		bool playbackFinished = false;

		if( numFilmStrips > 0 )
		{
			// currentTime here counts only hold time, and it accumulates only after the current
			// strip reports finished.
			if( filmStrips[currentFilmStrip].GetFinished() )
			{
				if( lastTime != 0.0f )
				{
					if( playing )
					{
						currentTime += ( Time.time - lastTime );
					}
				}

				// Example: with a 2 s hold, about 2 s of Render calls pass after the strip ends
				// before the next one starts. With a hold of 0, it advances on the first Render
				// after the strip finishes.
				if( currentTime >= filmStripPauseAtEnd[currentFilmStrip] )
				{
					currentFilmStrip++;
					currentTime = 0.0f;
					bool playCurrentStrip = true;
					if( currentFilmStrip >= numFilmStrips )
					{
						if( loop )
						{
							currentFilmStrip = 0;
							// When looping, this returns true once for each full pass through the
							// sequence.
							playbackFinished = true;
						}
						else
						{
							//stay on final movie, no looping
							currentFilmStrip = numFilmStrips-1;
							playCurrentStrip = false;
							playbackFinished = true;
						}
					}

					if( playCurrentStrip )
					{
						filmStrips[currentFilmStrip].PlayFromStart();
					}
				}
			}

			// This is updated on every call, so the hold is measured from the first Render after
			// the strip finished.
			lastTime = Time.time;

			if( !backgroundRender )
			{
				filmStrips[currentFilmStrip].Render();
			}
			else
			{
				filmStrips[currentFilmStrip].BackgroundRender();
			}
		}

		return playbackFinished;
	}

	public bool GetFinished()
	{
		// This is true once the last strip's own clock reaches its duration, even if that strip's
		// hold has not elapsed.
		if( currentFilmStrip == numFilmStrips - 1 && filmStrips[currentFilmStrip].GetFinished() )
		{
			return true;
		}

		return false;
	}

	public void RenderPercent( float percent )
	{
		//get the percetptual time based on the checkpoints between the film strips

		float percetptualTime = totalDuration * percent;
	
		//render the appropraite film strip at that time
		float checkPointTime = 0;
		float priorCheckPointTime = 0;
		// Example: durations [2,3], pauses [1,0], total 6. A percent of 0.4 gives 2.4 s, inside
		// the first hold, so the last frame of strip 0 is drawn. A percent of 0.5 gives 3 s, so
		// strip 1 is drawn at 0. A percent of 1 or more matches no range and draws nothing.
		for( int i=0; i<numFilmStrips; i++ )
		{
			//render the filmstrip
			checkPointTime += filmStripDurations[i];
			if( percetptualTime < checkPointTime )
			{
				filmStrips[i].RenderPercent( (percetptualTime-priorCheckPointTime) / filmStripDurations[i] );
				return;
			}

			//render final frame
			checkPointTime += filmStripPauseAtEnd[i];
			if( percetptualTime < checkPointTime )
			{
				filmStrips[i].RenderLastFrame();
				return;
			}

			priorCheckPointTime = checkPointTime;
		}
	}

	public float GetPercent()
	{
		float accumTime = 0;

		//accum previous strips and pauses
		for( int i=0; i<currentFilmStrip; i++ )
		{
			accumTime += filmStripDurations[i];
			accumTime += filmStripPauseAtEnd[i];
		}

		// During the hold, the strip's full duration plus the elapsed hold is used. Example:
		// durations [2,3], pauses [1,0], strip 1 at 1.5 s gives (3+1.5)/6 = 0.75.
		if( filmStrips[currentFilmStrip].GetFinished() )
		{
			accumTime += filmStripDurations[currentFilmStrip];
			accumTime += currentTime;
		}
		else
		{
			accumTime += filmStrips[currentFilmStrip].GetCurrentTime();
		}

		Debug.Log("FilmStripMultiple accumTime: " + accumTime + ", totalDuration: " + totalDuration);

		// If no durations or pauses were set, totalDuration is 0 and this division gives NaN or
		// infinity.
		return accumTime / totalDuration;
	}

}
