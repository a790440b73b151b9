/* Stand-in for the three USER32.DLL calls of the program (SetForegroundWindow, ShowWindow,
 * IsIconic), which FrmLoungeApp makes when the user opens an instrument window that is already
 * open. Mono finds it as libUSER32.DLL.so beside the program. It touches no window: it reports
 * success and a window that is not minimized, so the program goes on as on Windows. */
int SetForegroundWindow(void *hWnd)
{
    return hWnd != 0;
}

int ShowWindow(void *hWnd, int modus)
{
    return hWnd != 0;
}

int IsIconic(void *hWnd)
{
    return 0;
}
