/*
 * Declares the four entry points of WebSsoConfigNative.dll that start and end an element pick and
 * a browser pick. Each start call takes a StdCall callback that receives a UTF-16 JSON string.
 */
using PwdMgrCsCore.Data;
using System.Runtime.InteropServices;

namespace PwdMgrSettings.Pages.SsoWeb
{
	class SsoWebNativeAPI
	{
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void Callback([MarshalAs(UnmanagedType.LPWStr)] string json);

		[DllImport("WebSsoConfigNative.dll")]
		public static extern void SpuitStart(
			WebSsoData.ACTION_TYPE type,
			Callback callback
		);

		[DllImport("WebSsoConfigNative.dll")]
		public static extern void SpuitEnd();

		[DllImport("WebSsoConfigNative.dll")]
		public static extern void SpuitBodyStart(
			Callback callback
		);

		[DllImport("WebSsoConfigNative.dll")]
		public static extern void SpuitBodyEnd();
	}
}
