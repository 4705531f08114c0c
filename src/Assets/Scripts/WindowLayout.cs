using System;
using UnityEngine;
using System.Runtime.InteropServices;
public class WindowLayout
{
	#region Private Variables
	
	static float buttonSpacing;

	static int[] windowRectC;
	static GCHandle windowRectCHandle;

	#endregion
	
	#region External Functions
	
	#if UNITY_ANDROID
	#elif UNITY_IPHONE
	#else
	[DllImport ("UnityWindowRect")]
	private static extern void GetUnityWindowRect(IntPtr rect);
	
	[DllImport ("UnityWindowRect")]
	private static extern void MaximizeUnityWindowRect(IntPtr rect);
	
	[DllImport ("UnityWindowRect")]
	private static extern void SaveUnityWindowRect(int x, int y, int width, int height);
	#endif

	#endregion

	#region Private Variables

	private static float standardRatio = 1.3333334f;
	private static int standardScreenWidth = 1024;
	private static int standardScreenHeight = 768;
	
	private static float fontScale = 1f;
	private static int extraWidth = 0;
	private static int extraHeight = 0;
	private static int standardWidth = standardScreenWidth;
	private static int standardHeight = standardScreenHeight;
	private static float ratio = 1f;

	private static float scrollBarWidth = 20;
	
	#endregion

	#region Public Functions

	public static void OnFontScale()
    {
        // Get scale factor(s) from the maximum available screen space, up to our specific blueprint size
		float fontScaleWidth = (float)Screen.width / (float)standardScreenWidth;
		float fontScaleHeight = (float)Screen.height / (float)standardScreenHeight;

        // Always pick the smallest scale amount
		if (fontScaleHeight < fontScaleWidth)
		{
			fontScale = fontScaleHeight;
		}
		else
		{
			fontScale = fontScaleWidth;
		}

        // Scale button spacing
		buttonSpacing = 8f * fontScale;
	}

	public static float GetButtonSpacing()
	{
		return buttonSpacing;
	}

    // DISABLED Value Return on FONT SIZE
    public static int GetFontSizeFloor(int fontSize)
    {
    	return 14;
    }
    
    public static float GetFontScale()
    {
    	return fontScale;
    }
    
    public static void OnWindowResize()
    {
		OnFontScale();

		extraWidth = 0;
		extraHeight = 0;
		standardWidth = Screen.width;
		standardHeight = Screen.height;
		
		ratio = (float)standardWidth / (float)standardHeight;
		
		if(ratio > standardRatio)
		{
			//Extra space on left and right
			
			standardWidth = Mathf.FloorToInt(Screen.height * standardRatio);
			extraWidth = Screen.width - standardWidth;
		}
		else if (ratio < standardRatio)
		{
			//Extra space on top and bottom
			
			standardHeight = Mathf.FloorToInt(Screen.width / standardRatio);
			extraHeight = Screen.height - standardHeight;
		}

        Caret.instance.LayoutAll();
	}
	
	public static int GetStandardWidth()
	{
		return standardWidth;
	}
	
	public static int GetStandardHeight()
	{
		return standardHeight;
	}
	
	public static int GetExtraWidth()
	{
		return extraWidth;
	}
	
	public static int GetExtraHeight()
	{
		return extraHeight;
	}
	
	public static float GetRatio()
	{
		return ratio;
	}
	
	#region Window Resizing
	
	public static void LoadWindowSize()
	{
		#if UNITY_ANDROID
		#elif UNITY_IPHONE
		#else
		Debug.Log("Version: 1");
		Debug.Log("Loading Window Size");
		
		windowRectC = new int[4];
		windowRectCHandle = GCHandle.Alloc(windowRectC, GCHandleType.Pinned);
		
		GetUnityWindowRect(windowRectCHandle.AddrOfPinnedObject());
		
		if (windowRectC[2] <= 0 || windowRectC[3] <= 0)
		{
			MaximizeToNearestMonitor(windowRectC[0], windowRectC[1], Screen.width, Screen.height);
		}
		else
		{
			Screen.SetResolution(windowRectC[2], windowRectC[3], true);
		}
		
		windowRectCHandle.Free();
		#endif
	}
	
	public static void MaximizeToNearestMonitor(int x, int y, int width, int height)
	{
		#if UNITY_ANDROID
		#elif UNITY_IPHONE
		#else
		windowRectC = new int[4];
		
		windowRectC[0] = x;
		windowRectC[1] = y;
		windowRectC[2] = width;
		windowRectC[3] = height;
		
		windowRectCHandle = GCHandle.Alloc(windowRectC, GCHandleType.Pinned);
		
		MaximizeUnityWindowRect(windowRectCHandle.AddrOfPinnedObject());
		
		Screen.SetResolution(windowRectC[2], windowRectC[3], true);
		
		windowRectCHandle.Free();
		#endif
	}
	
	public static void SaveWindowSize()
	{
		#if UNITY_ANDROID
		#elif UNITY_IPHONE
		#else
		Debug.Log("Saving Window Size");
		SaveUnityWindowRect(0, 0, Screen.width, Screen.height);
		#endif
	}
	
	public static void Maximize()
	{
		Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
	}
	
	#endregion

	public static float GetScrollbarWidth()
	{
		return scrollBarWidth;
	}
	
	#endregion
}
