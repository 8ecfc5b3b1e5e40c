/* Stand-in for the Windows desktop's User32.dll, built as libUser32.so for Mono: the six calls
   that the add-in imports, in the signatures of its DllImports. It keeps the foreground window
   and the cursor's display counter, and prints each call to standard error. */
#include <stdint.h>
#include <stdio.h>

static intptr_t foregroundWindow = 0;
static int cursorDisplayCount = 0;

void keybd_event(unsigned char bVk, unsigned char bScan, int dwFlags, int dwExtraInfo)
{
    fprintf(stderr, "keybd_event(0x%x, 0x%x)\n", bVk, dwFlags);
}

int SetForegroundWindow(intptr_t hWnd)
{
    fprintf(stderr, "SetForegroundWindow(0x%lx)\n", (long)hWnd);
    foregroundWindow = hWnd;
    return 1;
}

intptr_t GetForegroundWindow(void)
{
    fprintf(stderr, "GetForegroundWindow() = 0x%lx\n", (long)foregroundWindow);
    return foregroundWindow;
}

intptr_t SendMessage(intptr_t hWnd, int Msg, int wParam, int lParam)
{
    fprintf(stderr, "SendMessage(0x%lx, 0x%x, 0x%x, 0x%x)\n", (long)hWnd, Msg, wParam, lParam);
    return 0;
}

int64_t SetCursorPos(int x, int y)
{
    fprintf(stderr, "SetCursorPos(%d, %d)\n", x, y);
    return 1;
}

int ShowCursor(int bShow)
{
    cursorDisplayCount += bShow ? 1 : -1;
    fprintf(stderr, "ShowCursor(%d) = %d\n", bShow, cursorDisplayCount);
    return cursorDisplayCount;
}
