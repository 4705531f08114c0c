//*****************************************************************************
// VideoPageBase.cs
//
// Base class for pages containing videos, with internal playback of the
// video and its audio track.
//*****************************************************************************


using System;
using UnityEngine;


/// <summary>
/// Plays the current playlist video on a page, with its audio track on a separate AudioSource.
/// InitPage creates the audio GameObject and selects playListItem in CoachVideoPlaylist, so it must
/// run before PassUpdate, which writes to audioSource. PassUpdate polls each frame until the
/// selected entry is ready, takes a private copy of its clip, and calls CheckPlayback to start
/// video and audio together. The Enabled setter pauses or resumes playback, IsFinished turns true
/// once a started video stops, and CleanupPage destroys the audio object and the copy and clears
/// the playlist selection.
/// </summary>
public abstract class VideoPageBase : PageBase
{
    private const float EditorModeMaxPlaybackDuration = 15.0f;

    protected MovieTexture movieTexture = null;
    protected GameObject audioObject = null;
    protected AudioSource audioSource = null;
    protected ScaleMode movieTextureScaleMode;

    protected bool isPlayingVideo = false;
    protected float timer = 0.0f;
    /// <summary>
    /// Entry handed to CoachVideoPlaylist.Select in InitPage; Count is only the starting value.
    /// </summary>
    protected CoachVideoPlaylist.Item playListItem = CoachVideoPlaylist.Item.Count;


	//*************************************************************************
	// PageBase Overrides
	//*************************************************************************

    public override void PassOnGUIPage()
    {
    }

    public override void PassUpdate()
    {
        // Time counts only in the editor while the page is enabled, and CleanupPage sets it back
        // to zero.
        if ( Application.isEditor && enabled )
        {
		    timer += Time.deltaTime;
        }

        // Runs every frame until a clip is taken; if the ready entry has a null Clip, it is
        // checked again on the next frame.
        if ( movieTexture == null && CoachVideoPlaylist.Instance.CurrentEntry.Ready )
        {
            movieTexture = CoachVideoPlaylist.Instance.CurrentEntry.Clip;

            // Use an instance of the MovieTexture so that the movieTexture's
            // clip isn't paused, etc when we stop playback.
            if ( movieTexture != null )
            {
                movieTexture = ( MovieTexture )UnityEngine.Object.Instantiate( movieTexture );
                movieTexture.loop = false;
                // The page needs a new layout so LayoutPage replaces the loading text once the
                // clip is present.
                audioSource.clip = movieTexture.audioClip;
                mainImage = movieTexture;
                guiNeedsLayout = true;
            }
        }

        CheckPlayback();
    }

    protected void CheckPlayback()
    {
        if ( enabled )
        {
            if ( movieTexture != null && movieTexture.isReadyToPlay && !movieTexture.isPlaying )
            {
                // When the video has audio, both must be ready before either starts, so they begin
                // in the same frame.
                if ( ( audioSource.clip == null ) ||
                     ( ( audioSource.clip.isReadyToPlay ) && ( !audioSource.isPlaying ) ) )
                {
                    movieTexture.Play();

                    if ( audioSource.clip != null )
                    {
                        audioSource.Play();
                    }

                    // Marks that playback has started, so IsFinished can tell a video that has not
                    // yet begun from one that has ended.
                    isPlayingVideo = true;
                }
            }
        }
        else if ( movieTexture != null )
        {
            // Pausing rather than stopping lets CheckPlayback resume from the same point when the
            // page is enabled again.
            movieTexture.Pause();
            if ( audioSource.clip != null )
            {
                audioSource.Pause();
            }
        }
    }

    protected void StopPlayback()
    {
        if ( movieTexture != null )
        {
            movieTexture.Stop();
        }

        // audioSource is null after CleanupPage, so it is checked here as well.
        if ( audioSource != null && audioSource.clip != null )
        {
            audioSource.Stop();
        }
    }

    public override void InitPage( GraphLayoutImpl graphLayout, PageNav.InitBy initBy )
    {
        // Spawn the audio object.
        audioObject = new GameObject( "Audio Track" );
        audioSource = ( AudioSource )audioObject.AddComponent( "AudioSource" );
        audioSource.volume = 1.0f;
        audioSource.playOnAwake = false;
        audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

        CoachVideoPlaylist.Instance.Select( playListItem );
    }

    public override void CleanupPage()
    {
        base.CleanupPage();

        CoachVideoPlaylist.Instance.ResetSelection();

        if ( audioObject != null )
        {
            UnityEngine.Object.Destroy( audioObject );
            audioObject = null;
            audioSource = null;
        }

        if ( movieTexture != null )
        {
            // Destroys the instantiated copy; the playlist's own clip is left as it is.
            UnityEngine.Object.Destroy( movieTexture );
            movieTexture = null;
            mainImage = null;
        }

        timer = 0.0f;
    }

    protected bool IsFinished
    {
        get
        {
            bool isFinished = false;

            // Gives false while no clip is loaded, before playback starts, and while disabled,
            // when a paused video would otherwise read as finished.
            if ( movieTexture != null && isPlayingVideo && enabled )
            {
                isFinished = !movieTexture.isPlaying;
            }

            return isFinished;
        }

        // Assignments through this setter have no effect.
        private set { }
    }

    public override bool IsComplete
    {
        get
        {
            return IsFinished;
        }
    }

    public override void LayoutPage()
    {
        textBoxTextStyle.font = (Font)Resources.Load( "Fonts/DIN 22" );

        if ( movieTexture == null )
        {
            mainText = "Loading video, please wait...";
        }
        else
        {
            mainText = "Click next to continue";
        }
    }

    public override bool Enabled
    {
        get
        {
            return base.Enabled;
        }

        set
        {
            bool wasEnabled = enabled;
            base.Enabled = value;

            // CheckPlayback runs only on a real change, so setting the same value twice does not
            // start or pause anything.
            if ( wasEnabled != enabled )
            {
                CheckPlayback();
            }
        }
    }
}
