using UnityEngine;

// A titled thumbnail that launches a display when it is clicked: an environment or mini game
// (the category item of its session type and sub type), or a pack of a program such as
// Inner Tube or the Particle Editor (its display and settings given).
public class MediaThumbnail : TitledThumbnail
{
	protected string sessionType;
	protected string setting;
	protected string display;

	public MediaThumbnail(string _title, string _sessionType, string pathToThumbnail, string _setting, string _toolTip)
		: this(_title, _sessionType, pathToThumbnail, _setting, _toolTip, string.Empty)
	{
	}

	public MediaThumbnail(string _title, string _sessionType, string pathToThumbnail, string _setting, string _toolTip, string _display)
		: base(_title, pathToThumbnail, _toolTip)
	{
		sessionType = _sessionType;
		setting = _setting;
		display = _display;
	}

	protected override void PassOnGUI()
	{
		base.PassOnGUI();
		if (GUI.enabled && state == State.Active)
		{
			Launch();
		}
	}

	protected void Launch()
	{
		if (SVClient.instance == null || !SVClient.instance.IsConnected())
		{
			return;
		}
		string launchDisplay = display;
		string launchSetting = setting;
		if (launchDisplay == string.Empty)
		{
			SessionCategories.Category.Item item = SVClient.instance.GetSessionCategories().FindItem(sessionType, setting);
			launchDisplay = item.Display != string.Empty ? item.Display : sessionType;
			launchSetting = item.Display != string.Empty ? item.SettingsFileName : setting;
		}
		Debug.Log("Launching " + title + " on " + launchDisplay);
		SVClient.instance.SVSwitchDisplay(launchDisplay, launchSetting);
	}
}
