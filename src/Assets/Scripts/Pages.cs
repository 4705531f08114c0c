// Coach pages that a single level opens (SVClient.TryOpenSingleLevel, Nav.Section.SingleLevelCoach):
// the spoon on the table and the breathing animation.
public static class Pages
{
	public const int SC_OnTable = (int)PageNav.Page.SpoonBending;
	public const int BT_BreatheIn = (int)PageNav.Page.Breathing;
}
