/*
 * Encrypts strings with Windows DPAPI under the current user's scope and carries the ciphertext as
 * Base64 text. Only the same Windows user, passing the same entropy bytes, can turn it back, and
 * both methods report any failure as false instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace WrapForCS
{
    /// <summary>
    /// Protects secrets for the current Windows user before they are stored.
    /// </summary>
    public class DataCtrlWrap
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ConvertStringToEncryptedBase64(byte[] entropy, string text, StringBuilder encrypted)
        {
            try
            {
                // Null text is treated as empty, so it still yields a valid Base64 ciphertext.
                var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? string.Empty), entropy, DataProtectionScope.CurrentUser);
                encrypted.Clear().Append(Convert.ToBase64String(data));
                return true;
            }
            catch
            {
                return false;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ConvertEncryptedBase64ToString(byte[] entropy, string encrypted, StringBuilder text)
        {
            try
            {
                // Bad Base64, a different user or different entropy all throw here, before Clear
                // runs, so the output builder keeps its old contents and false is returned.
                var data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted ?? string.Empty), entropy, DataProtectionScope.CurrentUser);
                text.Clear().Append(Encoding.UTF8.GetString(data));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
