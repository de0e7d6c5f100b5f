using System;

namespace PwdMgrCsCore.Data
{
    /// <summary>
    /// Base64 decoding that reads both the URL-safe alphabet ('-', '_') and the standard one
    /// ('+', '/'), with or without '=' padding.
    /// </summary>
    public static class Base64url
    {
        public static byte[] Decode(string data)
        {
            string text = data.Trim().TrimEnd('=').Replace('-', '+').Replace('_', '/');
            switch (text.Length % 4)
            {
                case 2:
                    text += "==";
                    break;
                case 3:
                    text += "=";
                    break;
            }
            return Convert.FromBase64String(text);
        }
    }
}
