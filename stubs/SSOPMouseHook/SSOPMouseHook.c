/*
 * Stand-in for SSOPMouseHook.dll, the product's native mouse hook used by the settings program's
 * window search (002 Pages/SsoApp/WindowSearch/WindowSearchView and TextSearchView).
 *
 * While the hook runs, a low-level mouse hook posts to the window given to SetHWND:
 *   WM_HOOKMMOVE  (WM_USER + 101) on every move,
 *   WM_HOOKMDOWN  (WM_USER + 100) when the left button is released (the pick),
 *   WM_HOOKCANCEL (WM_USER + 102) when the right button is released (cancel),
 * each with the screen X in wParam and Y in lParam. The button presses are swallowed so the
 * picked application does not react to the click.
 * The integrity checks tell whether this process runs at medium integrity and whether the window
 * under the cursor belongs to a process above it, whose windows this one may not read.
 *
 * Built by .ci/run: x86_64-w64-mingw32-gcc -shared -o SSOPMouseHook.dll SSOPMouseHook.c -ladvapi32
 */
#include <windows.h>

#define WM_HOOKMDOWN (WM_USER + 100)
#define WM_HOOKMMOVE (WM_HOOKMDOWN + 1)
#define WM_HOOKCANCEL (WM_HOOKMDOWN + 2)
#ifndef SECURITY_MANDATORY_MEDIUM_PLUS_RID
#define SECURITY_MANDATORY_MEDIUM_PLUS_RID (SECURITY_MANDATORY_MEDIUM_RID + 0x100)
#endif

static HINSTANCE g_instance;
static HWND g_target;
static HHOOK g_hook;

BOOL WINAPI DllMain(HINSTANCE instance, DWORD reason, LPVOID reserved)
{
    if (reason == DLL_PROCESS_ATTACH) {
        g_instance = instance;
    }
    return TRUE;
}

static LRESULT CALLBACK MouseProc(int code, WPARAM wParam, LPARAM lParam)
{
    if (code == HC_ACTION && g_target != NULL) {
        const MSLLHOOKSTRUCT *info = (const MSLLHOOKSTRUCT *)lParam;
        WPARAM x = (WPARAM)(LONG_PTR)info->pt.x;
        LPARAM y = (LPARAM)info->pt.y;
        switch (wParam) {
        case WM_MOUSEMOVE:
            PostMessageW(g_target, WM_HOOKMMOVE, x, y);
            break;
        case WM_LBUTTONDOWN:
        case WM_RBUTTONDOWN:
            return 1;
        case WM_LBUTTONUP:
            PostMessageW(g_target, WM_HOOKMDOWN, x, y);
            return 1;
        case WM_RBUTTONUP:
            PostMessageW(g_target, WM_HOOKCANCEL, x, y);
            return 1;
        }
    }
    return CallNextHookEx(g_hook, code, wParam, lParam);
}

__declspec(dllexport) void __cdecl SetHWND(HWND hWnd)
{
    g_target = hWnd;
}

__declspec(dllexport) BOOL __cdecl StartHook(void)
{
    if (g_hook != NULL) {
        return TRUE;
    }
    g_hook = SetWindowsHookExW(WH_MOUSE_LL, MouseProc, g_instance, 0);
    return g_hook != NULL;
}

__declspec(dllexport) BOOL __cdecl EndHook(void)
{
    BOOL ok = TRUE;
    if (g_hook != NULL) {
        ok = UnhookWindowsHookEx(g_hook);
        g_hook = NULL;
    }
    return ok;
}

/* The integrity level (a SECURITY_MANDATORY_*_RID) of a process token; FALSE when unreadable. */
static BOOL GetTokenIntegrity(HANDLE token, DWORD *level)
{
    BYTE buffer[64];
    DWORD size = 0;
    TOKEN_MANDATORY_LABEL *label = (TOKEN_MANDATORY_LABEL *)buffer;
    if (!GetTokenInformation(token, TokenIntegrityLevel, buffer, sizeof(buffer), &size)) {
        return FALSE;
    }
    *level = *GetSidSubAuthority(label->Label.Sid, *GetSidSubAuthorityCount(label->Label.Sid) - 1);
    return TRUE;
}

static BOOL GetProcessIntegrity(HANDLE process, DWORD *level)
{
    HANDLE token;
    BOOL ok;
    if (!OpenProcessToken(process, TOKEN_QUERY, &token)) {
        return FALSE;
    }
    ok = GetTokenIntegrity(token, level);
    CloseHandle(token);
    return ok;
}

__declspec(dllexport) BOOL __cdecl IsCurrentProcessMediumIntegrity(void)
{
    DWORD level;
    if (!GetProcessIntegrity(GetCurrentProcess(), &level)) {
        return FALSE;
    }
    return level >= SECURITY_MANDATORY_MEDIUM_RID && level < SECURITY_MANDATORY_HIGH_RID;
}

/* A process whose token cannot be read from here counts as above medium (it is elevated). */
__declspec(dllexport) BOOL __cdecl IsMouseOverOnMediumPlusProcess(void)
{
    POINT pt;
    HWND hWnd;
    DWORD pid = 0;
    DWORD level;
    HANDLE process;
    BOOL readable;

    if (!GetCursorPos(&pt) || (hWnd = WindowFromPoint(pt)) == NULL) {
        return FALSE;
    }
    GetWindowThreadProcessId(hWnd, &pid);
    if (pid == 0 || pid == GetCurrentProcessId()) {
        return FALSE;
    }
    process = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, FALSE, pid);
    if (process == NULL) {
        return TRUE;
    }
    readable = GetProcessIntegrity(process, &level);
    CloseHandle(process);
    return !readable || level >= SECURITY_MANDATORY_MEDIUM_PLUS_RID;
}
