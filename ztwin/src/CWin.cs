/*
 * Finds the taskbar window by its class name Shell_TrayWnd and sends it a WM_COMMAND carrying
 * MIN_ALL as the command; when FindWindow returns zero, nothing is sent.
 */
using System; 
using System.Runtime.InteropServices; 

public class CWin
{ 
    private const int WM_COMMAND = 0x0111; 
    private const int MIN_ALL    = 419; 

    [DllImport("user32.dll")] 
    private static extern IntPtr FindWindow(string cls, string win); 
    [DllImport("user32.dll")] 
    private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wprm, IntPtr lprm); 
    public void mini_all() 
    { 
        IntPtr hwnd = FindWindow("Shell_TrayWnd", null); 
        if (hwnd != IntPtr.Zero) 
            SendMessage(hwnd, WM_COMMAND, (IntPtr)MIN_ALL, IntPtr.Zero); 
    } 
} 
