/*
 * Plays the spoon animation as one untimed level. InitPage starts a SpoonBending session when
 * connected, marks the user as recording and shows the spoon. PassUpdate sets the animation speed
 * from the ranged HRV while Enabled and sets it to zero otherwise. When the animation stops
 * playing, the spoon is hidden, recording is cleared and the client is told the level is complete.
 * CleanupPage restores the background and hides the spoon only if InitPage ran.
 */
using UnityEngine;

public class PageSpoonBendingStandalone : PageBase 
{
	/// <summary>
	/// Static and protected, shared by all instances and subclasses and refreshed by every
	/// StaticActivateSpoon call.
	/// </summary>
	protected static Animation	spoonAnimation;
	protected bool				spoonTestExecuting 	= false;
	protected bool			    initialized         = false;
	protected GraphLayoutImpl	graphLayout;
	protected static bool foundSpoon = false; 

	public override void InitPage (GraphLayoutImpl _graphLayout, PageNav.InitBy initBy)
	{
		graphLayout					= _graphLayout;
		graphLayout.DrawMainBackground			= false;
		spoonTestExecuting			= true;
		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSetSessionType (SVClient.SessionType.SpoonBending, string.Empty);
			SVClient.instance.SVSessionStart(SVClient.instance.mProductId);
		}
		ActiveUser.instance.SetRecordingSpoonBending (spoonTestExecuting);
		StaticActivateSpoon (true);
		initialized					= true;

	}

	public static void StaticActivateSpoon (bool activate)
	{
		Debug.Log ("StaticActivateSpoon");
		GameObject spoonFolder = GameObject.Find("Spoon Folder");
		if (spoonFolder != null)
		{
			// Activated first, even when hiding, because GameObject.Find only returns active
			// objects beneath it.
			spoonFolder.SetActiveRecursively(true);
			GameObject spoonVisibility = GameObject.Find("SpoonVisibility");

			foundSpoon = false;
			GameObject spoon	= GameObject.Find("Spoon");			
			if (spoon != null)
			{
				spoonAnimation = (Animation)spoon.GetComponent(typeof(Animation));
				if (spoonAnimation != null)
					foundSpoon = true;
			}
		
			if (foundSpoon)
			{
				if (activate)
				{
					Debug.Log ("Showing and Playing Spoon Animation");
					spoonVisibility.SetActiveRecursively(activate);
					spoonAnimation.Rewind();
					spoonAnimation.Play();
				}
				else
				{
					Debug.Log("Hiding Spoon");
					spoonAnimation.Stop();
					spoonVisibility.SetActiveRecursively(activate);
				}
			}
			else
			{
				spoonVisibility.SetActiveRecursively(activate);
			}
		}
	}
	
	public override void PassUpdate ()
	{
		if(foundSpoon)
		{
			if(Enabled)
			{
				float normalizedValue = ServerData.GetRangedProp(ServerData.LinkProperty.HRV);
				// Clamped (v - 0.15) / 0.85: 0.15 or less gives 0, 0.575 gives 0.5, 1 gives 1.
				normalizedValue			= Mathf.Clamp01( (normalizedValue - 0.15f) / 0.85f );
				foreach(AnimationState state in spoonAnimation)
				{
					state.speed = normalizedValue;
				}
			}
			else
			{
				// Speed 0 holds the clip at its current frame rather than calling Stop.
				foreach(AnimationState state in spoonAnimation)
				{
					state.speed = 0;
				}
			}
		}
		// The animation running out is the only end condition here; clearing spoonTestExecuting
		// keeps this block from running twice.
		if(spoonTestExecuting && !spoonAnimation.isPlaying)
		{
			spoonTestExecuting	= false;
			StaticActivateSpoon (false);
			ActiveUser.instance.SetRecordingSpoonBending (false);

			if(SVClient.instance != null && SVClient.instance.IsConnected())
			{
				SVClient.instance.SVCompleteSingleLevel();
			}
		}
	}

	public override bool NavPrev ()
	{
		ActiveUser.instance.SetDirectedByServer (false);
		return false;
	}
	
	public override void CleanupPage()
	{
		base.CleanupPage();
		if( initialized)
		{
			graphLayout.DrawMainBackground			= true;
			StaticActivateSpoon(false);
			// Recording is cleared even if PassUpdate already did so.
			ActiveUser.instance.SetRecordingSpoonBending (false);
		}
	}

	public override void PassOnGUIPage()
	{
	}
	
	public override void LayoutPage()
	{		
	}
}
