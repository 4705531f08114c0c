/*
 * Spoon-bending test page on PageSpoonBendingBase: for SCL feedback, InitPage drives the animation
 * from SCL, swaps the HR graphs for SCL and starts the test at once. After completion, IsComplete
 * waits a short delay.
 */
using System;
using UnityEngine;

public class PageSpoonBendingGame : PageSpoonBendingBase 
{
	public const float timeToWaitBeforeLeaving = 2.0f;

	protected float 	leavingTimer	= 0.0f;
	protected bool		isTestComplete					= false;
	
	/// <summary>
	/// Feedback is static so it can be passed in the base constructor call, where instance members
	/// aren't available.
	/// </summary>
	public PageSpoonBendingGame() : base(Feedback) 
	{
	}	
	
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		base.InitPage(graphLayout, initBy);
		// Other feedback types keep the base setup unchanged.
		if(Feedback.Type == "SCL")
		{
			textBoxText = string.Empty;
			
			animationSpeedModifier	= ServerData.LinkProperty.SCL;
			graphLayout.ShowElement(GraphLayoutBase.Graph.SCL, true);
			graphLayout.ShowElement(GraphLayoutBase.Graph.HRNumber, false);
			graphLayout.ShowElement(GraphLayoutBase.Graph.HRLine, false);
			RunTest();
		}
	}
	
	protected override void OnTestComplete ()
	{
		base.OnTestComplete();
		isTestComplete			= true;
	}

	public override void PassUpdate ()
	{
		base.PassUpdate ();
		if(isTestComplete == true)
		{
			leavingTimer += Time.deltaTime;
		}
	}
	
	public override bool IsComplete 
	{
		get 
		{
			// leavingTimer grows by Time.deltaTime after completion, so 60 frames of 1/30 s reach
			// the 2.0 limit.
			return isTestComplete && leavingTimer >= timeToWaitBeforeLeaving;
		}		
	}	
	protected static new FeedbackTypes.Feedback Feedback
	{
		get
		{
			// NullFeedback is returned when there is no active user.
			FeedbackTypes.Feedback feedback	= FeedbackTypes.NullFeedback;
			if(ActiveUser.instance != null )
			{
				feedback					= PageBase.FindFeedback(ActiveUser.instance.FeedbackType);
			}
			return feedback;
		}
		private set
		{
		}
	}
}
