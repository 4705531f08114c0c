using System;
using System.Runtime.InteropServices;

// The Windows calls the client makes. On Windows they go to user32/kernel32; elsewhere no window
// manager keeps a process from bringing its window to the front, so allowing it always succeeds.
public static class Win32
{
	[DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow", SetLastError = true)]
	private static extern int NativeAllowSetForegroundWindow(uint processID);

	public static int AllowSetForegroundWindow(uint processID)
	{
		if (OperatingSystem.IsWindows())
		{
			return NativeAllowSetForegroundWindow(processID);
		}
		return 1;
	}

	public static int GetLastError()
	{
		return OperatingSystem.IsWindows() ? Marshal.GetLastPInvokeError() : 0;
	}
}
