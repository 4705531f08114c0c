using UnityEngine;

// Keeps the title of the program's main window and the prefix that tells its windows apart
// (the secondary graph screen runs as a second copy of the program).
public class MainWindowMonitor
{
	public static readonly MainWindowMonitor Instance = new MainWindowMonitor();

	private string windowTitle = string.Empty;
	private string prefix = string.Empty;

	private MainWindowMonitor()
	{
	}

	public string WindowTitle
	{
		get { return windowTitle; }
		set
		{
			windowTitle = value;
			Debug.Log("Main window title: " + windowTitle);
		}
	}

	public string Prefix
	{
		get { return prefix; }
		set { prefix = value; }
	}
}
