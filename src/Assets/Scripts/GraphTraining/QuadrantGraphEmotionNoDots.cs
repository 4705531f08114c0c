
/// <summary>
/// Keeps the emotion graph's dots positioned but fully transparent, so area highlighting still
/// follows them. It also hides the axis labels and the quadrant background.
/// </summary>
public class QuadrantGraphEmotionNoDots : QuadrantGraphEmotion
{
    public QuadrantGraphEmotionNoDots() : base()
    {
        dotColor = new UnityEngine.Color(1.0f, 0.5f, 0.0f, 0.0f);
        dotSize = new UnityEngine.Rect(0, 0, 0.1f, 0.1f);
        blackDotColor = new UnityEngine.Color(0.15f, 0, 0, 0.0f);
        whiteDotColor = new UnityEngine.Color(0, 0, 0.15f, 0.0f);
        smallDotSize = new UnityEngine.Rect(0, 0, 0.04f, 0.04f);
        showAxes = false;
    }
}
