/* Stand-in for the two calls of Windows' user32.dll that CWin makes. There is no taskbar here:
   the window "Shell_TrayWnd" is not found, and no message is sent. */
void *FindWindow(const char *cls, const char *title)
{
    return 0;
}

long SendMessage(void *hwnd, unsigned msg, long wprm, long lprm)
{
    return 0;
}
