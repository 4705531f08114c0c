/*
 * Spoon-bending step of the coach flow built on the base test, with coach text added. After the
 * test it waits for the server summary, then either opens the next coach page or asks for another
 * section. A repeat attempt starts the test straight away.
 */
using UnityEngine;

public class PageSpoonBending : PageSpoonBendingBase
{
    public PageSpoonBending()
    {
        suggestionDlgTitle = "Spoon bending test";
    }

    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
        base.InitPage(graphLayout, initBy);
        // The text for users who have not finished the coach names the product from
        // ProjectSettings. Both variants get the same breathing hints appended.
        textBoxText = ActiveUser.instance.IsCompletedCoach() ? "Smooth your heart rate changes to bend the spoon." : "This is the last step of the Coach introduction to stress relief.\n\nTo complete this series of workshops and unlock the " + ProjectSettings.Instance.ProductName + " Main Menu, use the skills you have learned to smooth your heart rate.";
        textBoxText += "\n\nRelax into your chair and think of something positive, or that you appreciate, to smoothe your heart rate.\n\nGenerate as many positive feelings as you can.\n\nBreathe gently and try to combine a natural, relaxed breathing with pursed lip, abdominal and paced breathing.\n\nBend the spoon by smoothing your heart rate above 50%.\n\nRemember to relax and enjoy yourself while bending the spoon.";

        // On a repeat try, RunTest sets initDlg to null, so the intro dialog is skipped.
        if (ActiveUser.instance.GetSpoonBendingTryCounter() > 0)
        {
            RunTest();
        }
    }

    /// <summary>
    /// Replaces the base bonus award: the session is stopped with "Summary", and the bonus is given
    /// only in PassUpdate once the average passes.
    /// </summary>
    protected override void OnTestComplete()
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            SVClient.instance.SVSessionStop("Summary");
        }
    }

    public override void PassUpdate()
    {
        base.PassUpdate();
        if ((SVClient.instance != null) && (SVClient.instance.IsConnected()) && (SVClient.instance.IsSummaryReceived()))
        {
            // An HRVAverage of 0.50 or more, say 0.62, passes and opens the next coach page. A
            // value such as 0.49 asks the server for the next section instead.
            if (SessionTypeSummary.sessionSummary[(int)SessionTypeSummary.Statistic.HRVAverage] >= 0.50f)
            {
                ActiveUser.instance.SetCoachPage((int)PageNav.Page.BaselineAndPostMiniGame);
                GraphLayoutImpl.instance.PageNav.Open(PageNav.Page.BaselineAndPostMiniGame,
                    PageNav.InitBy.Next);
                base.OnTestComplete();
            }
            else
            {
                SVClient.instance.SVRequestNextSection();
            }
        }
    }

    public override bool NavPrev()
    {
        ActiveUser.instance.SetDirectedByServer(false);
        if (GraphLayoutImpl.instance != null)
        {
            GraphLayoutImpl.instance.SetSessionTimeRemain(0);
        }
        return false;
    }
}
