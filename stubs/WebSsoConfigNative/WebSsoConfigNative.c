/*
 * Stand-in for WebSsoConfigNative.dll, the product's native bridge between the settings
 * program's element picker (002 Pages/SsoWeb/SpuitCtrl.cs through SsoWebNativeAPI.cs) and the
 * product's browser extension, which is not part of this repository.
 *
 * The real bridge asks the extension, while a picking session runs, which page (SpuitBodyStart)
 * or which element of the given action type (SpuitStart) is under the pointer, and calls back
 * with the extension's JSON message. No extension answers here, so this stand-in only keeps the
 * session that Start opens and End closes, and never calls back: the picker then returns no
 * selection and the page keeps what it holds.
 *
 * Built by .ci/run with mingw-w64:
 *   x86_64-w64-mingw32-gcc -shared -o WebSsoConfigNative.dll WebSsoConfigNative.c
 */
#include <windows.h>

/* SsoWebNativeAPI.Callback: stdcall, one UTF-16 JSON string. */
typedef void (__stdcall *SpuitCallback)(const wchar_t *json);

/* The open session: the caller's callback and the action type asked for (-1: a whole page). */
static SpuitCallback session_callback = NULL;
static int session_action_type = -1;

__declspec(dllexport) void SpuitStart(int action_type, SpuitCallback callback)
{
	session_action_type = action_type;
	session_callback = callback;
}

__declspec(dllexport) void SpuitEnd(void)
{
	session_callback = NULL;
	session_action_type = -1;
}

__declspec(dllexport) void SpuitBodyStart(SpuitCallback callback)
{
	session_action_type = -1;
	session_callback = callback;
}

__declspec(dllexport) void SpuitBodyEnd(void)
{
	session_callback = NULL;
}
