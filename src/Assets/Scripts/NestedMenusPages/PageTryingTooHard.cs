/*
 * Shows an illustrated text page on trying too hard to relax. While the SV client is connected,
 * the page is recorded as a Techniques session labelled "Trying Too Hard". InitPage starts the
 * session and recording, LayoutPage sets font, title and text, and CleanupPage stops both if a
 * connection is present at that time.
 */
using UnityEngine;

public class PageTryingTooHard : PageBase 
{	
	
	public override void InitPage (GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
	{
		// The loaded resource is cast to Texture and shown as the page's main image.
		mainImage				= (Texture)ResourceLoader.Instance.Get("images/iStock_000001466068XSmall");
		
		// With no client or no connection, nothing starts and the user isn't marked as recording.
		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSetSessionType (SVClient.SessionType.Techniques, "Trying Too Hard");
			// Uses the ProjectSettings product id, not SVClient.mProductId as the spoon pages do.
			SVClient.instance.SVSessionStart(ProjectSettings.Instance.ProductID);
			ActiveUser.instance.SetRecordingSession (true);
		}
	}
	
	public override void LayoutPage ()
	{			
		// The font is loaded again on every layout pass.
		textBoxTextStyle.font	= (Font)Resources.Load("Fonts/DIN 22");		
		titleText				= "Trying Too Hard to Relax";
		textBoxText				= "Trying Too Hard to Relax\n\nFrom the time of our youth, whether studying at school, playing sports or working professionally, we have been encouraged to try hard. We have learned to equate trying hard with succeeding and that trying harder leads to a greater chance of success in whatever we are pursuing. But sometimes trying too hard can prevent success.\n\nTrying too hard leads to strain, which causes stress. Stress signals to the body that it must fight or flee from the threat.\n\nIn the busy modern world there is usually no clear threat to fight or flee from, so the stress response is unresolved and continues to escalate.\n\nThe opposite of a stress response is a state called flow. In a state of flow, we lose our sense of time, strain, effort, or even a sense of trying.\n\nThink of something you enjoy so much that you often \"lose yourself\" while doing it. This might be cooking, gardening, bicycling, drawing, making music, appreciating nature, etc.\n\nIn those moments your joy in what you do carries you forward without strain, and you engage fully in the task at hand.";
	}	
	
	public override void PassOnGUIPage()
	{
	}
	
	public override void CleanupPage()
	{
		base.CleanupPage();
		// Connection is checked again at cleanup; if it dropped meanwhile, neither the session nor
		// the recording flag is touched here.
		if(SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSessionStop();
			ActiveUser.instance.SetRecordingSession (false);	
		}
	}
}
