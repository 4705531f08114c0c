/*
 * Runs a timed breathing exercise page. InitPage gets the shared breathing animation, sets it to
 * the user's seconds per breath and zeroes the timer. LayoutPage fits the animation into the
 * content area, and each GUI pass draws it. Each update advances the timer while the page is
 * enabled. Once the duration is reached, it sets the coach page and jumps to a breathing-page
 * target chosen by whether a hyperventilation attempt is recorded.
 */
using UnityEngine;

// Timed page, tests breathing
public class PageBreathingTest : PageBase
{
   private BreathingDemo breathingDemo;
   private float testTime;


   /// <summary>
   /// The duration shrinks as TIME_SCALE grows: a scale of 4 gives 120 / 4 = 30 seconds instead of
   /// 120.
   /// </summary>
   private static readonly float testDuration = 120f / SVClient.TIME_SCALE;
   private Rect animRect = new Rect( 10, 10, 10, 10 );



   public PageBreathingTest() : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      breathingDemo = BreathingDemo.Instance();
      breathingDemo.Init( ActiveUser.instance.GetSecondsPerBreath() );
      testTime = 0;
   }

   public override void LayoutPage()
   {
      titleText = "Breathing test";

      textBoxText = "There is a timer above the " +
                     ProjectSettings.Instance.SmoothnessWord +
                     " slider. Try to breathe in sync with the animation for two minutes.";

      animRect = Calc.SizeRectInRect( mainContentRect, 1f, 0.8f, Calc.Align.TopCenter,
                                      new Vector2( 0, 0 ),
                                      breathingDemo.GetOriginalProportions(), true );
      breathingDemo.SetRect( animRect );
   }

   override public void PassOnGUIPage()
   {
      breathingDemo.Render();
   }

   override public void PassUpdate()
   {
      // Time only accumulates while the page is enabled, so time spent disabled does not count
      // toward the test.
      if ( Enabled )
         testTime += Time.deltaTime;

      if ( testTime >= testDuration )
      {
         // Both branches set the same coach page and differ only in the jump target:
         // AbdominalCheck when no attempt is counted, HyperventilationCheck otherwise.
         if ( ActiveUser.instance.hyperventAttempt == 0 )
         {
            ActiveUser.instance.SetCoachPage( ActiveUser.CoachPage.PageHyper );
            GraphLayoutImpl.instance.PageNav.JumpTo( PageNav.Page.Breathing, "AbdominalCheck" );
         }
         else
         {
            ActiveUser.instance.SetCoachPage( ActiveUser.CoachPage.PageHyper );
            GraphLayoutImpl.instance.PageNav.JumpTo( PageNav.Page.Breathing, "HyperventilationCheck" );
         }
      }
   }
}
