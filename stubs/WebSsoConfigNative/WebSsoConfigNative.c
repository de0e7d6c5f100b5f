/*
 * Stand-in for WebSsoConfigNative.dll, the product's native bridge between the settings
 * program's element picker (002 Pages/SsoWeb/SpuitCtrl.cs through SsoWebNativeAPI.cs) and the
 * product's browser extension, which is not part of this repository.
 *
 * The real bridge asks the extension, while a picking session runs, which page (SpuitBodyStart)
 * or which element of the given action type (SpuitStart) is under the pointer, and calls back
 * with the extension's JSON message. No extension answers here, so this stand-in never calls
 * back: the picker then returns no selection and the page keeps what it holds.
 *
 * Built by .ci/run with mingw-w64:
 *   x86_64-w64-mingw32-gcc -shared -o WebSsoConfigNative.dll WebSsoConfigNative.c
 */
#include <windows.h>

/* SsoWebNativeAPI.Callback: stdcall, one UTF-16 JSON string. */
typedef void (__stdcall *SpuitCallback)(const wchar_t *json);

__declspec(dllexport) void SpuitStart(int action_type, SpuitCallback callback)
{
}

__declspec(dllexport) void SpuitEnd(void)
{
}

__declspec(dllexport) void SpuitBodyStart(SpuitCallback callback)
{
}

__declspec(dllexport) void SpuitBodyEnd(void)
{
}
