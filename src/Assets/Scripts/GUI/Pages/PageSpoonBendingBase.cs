/*
 * Runs a timed spoon-bending test. An intro dialog waits for OK, then RunTest starts a server
 * session when connected, marks the user as recording, shows and plays the scene's spoon
 * animation, and starts a timer of 60 or 90 seconds over the time scale. Each PassUpdate sets the
 * animation speed from a ranged server value and publishes the remaining time. It ends the test
 * when the timer finishes or the animation stops, and calls the overridable OnTestComplete. The
 * spoon lookup and its state are static, so they are shared with any caller of
 * StaticActivateSpoon.
 */
using System;
using UnityEngine;

public class PageSpoonBendingBase : PageBase
{
    public PageSpoonBendingBase(FeedbackTypes.Feedback feedback)
        : base(feedback)
    {
    }

    public PageSpoonBendingBase()
    {
    }

    /// <summary>
    /// Static and shared by every spoon page. It is true only when the last StaticActivateSpoon
    /// found a Spoon object with an Animation component, and PassUpdate drives the animation only
    /// then.
    /// </summary>
    public static bool foundSpoon = false;

    /// <summary>
    /// Default test length; InitPage resets it to 90 or 60 seconds over the time scale, depending
    /// on coherence mode.
    /// </summary>
    protected float spoonTestTime = 60.0f / SVClient.TIME_SCALE;

    private GraphLayoutImpl layout;

    private GameObject go;
    protected Timer timer;

    protected DialogWindow initDlg;

    /// <summary>
    /// Selects the server value that drives the spoon's animation speed. A subclass can pick
    /// another one and reverse it.
    /// </summary>
    protected ServerData.LinkProperty animationSpeedModifier = ServerData.LinkProperty.HRV;
    protected bool isAnimationSpeedModifierReversed = false;

    private static GameObject spoonObject;
    private static Animation spoonAnimation;


    protected bool spoonTestExecuting = false;
    /// <summary>
    /// Set at the end of InitPage. CleanupPage skips its own steps without it, since layout is only
    /// assigned in InitPage.
    /// </summary>
    protected bool initialized = false;

    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        graphLayout.LayoutAll();

        if (ActiveUser.instance.IsUsingCoherence())
            spoonTestTime = 90.0f / SVClient.TIME_SCALE;
        else
            spoonTestTime = 60.0f / SVClient.TIME_SCALE;

        layout = graphLayout;
        go = new GameObject("Timer");
        go.AddComponent("Timer");
        timer = (Timer)go.GetComponent("Timer");

        textBoxText = "Smooth your heart rate changes to bend the spoon.\n\nRelax into your chair and think of something positive, or that you appreciate, to smoothe your heart rate.\n\nGenerate as many positive feelings as you can.\n\nBreathe gently and try to combine a natural, relaxed breathing with pursed lip, abdominal and paced breathing.\n\nBend the spoon by smoothing your heart rate above 50%.\n\nRemember to relax and enjoy yourself while bending the spoon.";

        layout.DrawMainBackground = false;

        initDlg = new DialogWindow();
        initialized = true;
    }

    public override void LayoutPage()
    {
        titleText = "Spoon bending test";
        mainText = string.Empty;

        // While initDlg exists, the intro text is shown in a modal OK dialog that covers the
        // screen less a 20-pixel margin.
        if (initDlg != null)
        {
            initDlg.Init(new Rect(20, 20, Screen.width - 40, Screen.height - 40), "Spoon bending test", textBoxText, true, DialogWindow.Type.OK);
            initDlg.Build();
            initDlg.ShowWindow(true);
        }
    }

    protected void RunTest()
    {
        // initDlg is nulled first, so LayoutPage and PassOnGUIPage stop showing it.
        initDlg = null;
        spoonTestExecuting = true;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSetSessionType(SVClient.SessionType.SpoonBending, string.Empty);
            SVClient.instance.SVSessionStart(SVClient.instance.mProductId);
        }

        ActiveUser.instance.SetRecordingSpoonBending(spoonTestExecuting);

        StaticActivateSpoon(true);
        timer.Init(spoonTestTime);
        timer.Go();
    }    

    public static void StaticActivateSpoon(bool activate)
    {
        Debug.Log("StaticActivateSpoon");
        // The "Spoon Folder" tree is activated before the other lookups, because GameObject.Find
        // returns only active objects.
        GameObject spoonWindFolder = GameObject.Find("Spoon Folder");
        if (spoonWindFolder != null)
        {
            spoonWindFolder.SetActiveRecursively(true);
            GameObject spoonWind = GameObject.Find("SpoonVisibility");

            foundSpoon = false;
            spoonObject = GameObject.Find("Spoon");
            if (spoonObject != null)
            {
                spoonAnimation = (Animation)spoonObject.GetComponent("Animation");
                if (spoonAnimation != null)
                {
                    foundSpoon = true;
                }
            }

            if (foundSpoon)
            {
                if (activate)
                {
                    Debug.Log("Showing and Playing Spoon Animation");
                    spoonWind.SetActiveRecursively(activate);
                    spoonAnimation.Rewind();
                    spoonAnimation.Play();
                }
                else
                {
                    Debug.Log("Hiding Spoon");
                    spoonAnimation.Stop();
                    spoonWind.SetActiveRecursively(activate);
                }
            }
            else
            {
                spoonWind.SetActiveRecursively(activate);
            }
        }
    }

    public override void PassOnGUIPage()
    {
        if (initDlg != null)
        {
            if (initDlg.GUIWindow() == DialogWindow.ButtonType.OK)
            {
                RunTest();
            }
        }
    }

    protected virtual void OnTestComplete()
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVAwardBonus("Spoon Bending", 100);
        }
    }

    public override void PassUpdate()
    {
        if (foundSpoon)
        {
            if (Enabled)
            {
                float speedModifier = ServerData.GetRangedProp(animationSpeedModifier);
                if (isAnimationSpeedModifierReversed)
                {
                    speedModifier = Mathf.Clamp01(1 - speedModifier);
                }
                // Maps the value so that anything at or below 0.15 stops the spoon and 1 plays it
                // at full speed. For example, 0.575 gives (0.575 - 0.15) / 0.85 = 0.5.
                speedModifier = Mathf.Clamp01((speedModifier - 0.15f) / 0.85f);

                foreach (AnimationState state in spoonAnimation)
                {
                    state.speed = speedModifier;
                }
            }
            else
            {
                // While the page is disabled, a speed of 0 freezes the animation at its current
                // frame.
                foreach (AnimationState state in spoonAnimation)
                {
                    state.speed = 0f;
                }
            }
        }

        // The test ends either when the timer runs out or when the spoon animation stops playing
        // first. spoonTestExecuting drops to false in both branches, so OnTestComplete is called
        // once per run.
        if (spoonTestExecuting)
        {
            if (GraphLayoutImpl.instance != null)
            {
                GraphLayoutImpl.instance.SetSessionTimeRemain(timer.GetSecondsRemain());
            }
            if (timer.IsFinished())
            {
                spoonTestExecuting = false;
                StaticActivateSpoon(false);
                ActiveUser.instance.SetRecordingSpoonBending(false);

                OnTestComplete();
            }

            // Checked again because the timer branch may have ended the test in this same pass.
            if (spoonTestExecuting)
            {
                if (!spoonAnimation.isPlaying)
                {
                    if (GraphLayoutImpl.instance != null)
                    {
                        GraphLayoutImpl.instance.SetSessionTimeRemain(0);
                    }
                    spoonTestExecuting = false;
                    ActiveUser.instance.SetRecordingSpoonBending(false);

                    OnTestComplete();
                }
            }
        }
    }

    public override void CleanupPage()
    {
        base.CleanupPage();
        // If the test is still running, the server session is stopped. The main background is then
        // restored and the spoon hidden.
        if (initialized)
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                if (spoonTestExecuting)
                {
                    SVClient.instance.SVSessionStop();
                }
            }

            layout.DrawMainBackground = true;

            StaticActivateSpoon(false);
        }
    }

    public override bool Enabled
    {
        set
        {
            bool old_value = Enabled;
            base.Enabled = value;
            // The timer is paused or resumed only on a real change of the enabled state while an
            // unfinished test is running.
            if (base.Enabled != old_value && spoonTestExecuting && !timer.IsFinished())
            {
                if (!base.Enabled)
                {
                    timer.Pause();
                }
                else
                {
                    timer.Resume();
                }
            }
        }
        get
        {
            return base.Enabled;
        }
    }
}
