/*
 * Holds fixed SSO parameter names and labels, and wraps one SSO parameter value that may be kept
 * in converted form. SsoParamValue stores its text either as given or as the string produced by
 * DataCtrlWrap, depending on a flag that is set at construction or reset by CopyAsData and Clear.
 * SetText and GetText convert on the way in and out, while GetData and CopyAsData move the stored
 * form untouched.
 */
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PwdMgrCsCore.Properties;
using WrapForCS;

namespace PwdMgrCsCore.Data
{
    public static class SsoDef
    {
        /// <summary>
        /// The two label entries are read from Resources when the class is initialized; the others
        /// are literal strings.
        /// </summary>
        public static string SSO_PARAM_LABEL_USERNAME = Resources.ResStrSsoParamUserName;
        public static string SSO_PARAM_NAME_USERNAME = "username";
        public static string SSO_PARAM_VALUE_TYPE_USERNAME = "username";
        public static string SSO_PARAM_NAME_BASIC_USERNAME = "Basic-ID";
        public static string SSO_PARAM_LABEL_USERPASSWORD = Resources.ResStrSsoParamUserPassword;
        public static string SSO_PARAM_NAME_USERPASSWORD = "password";
        public static string SSO_PARAM_VALUE_TYPE_USERPASSWORD = "password";
        public static string SSO_PARAM_NAME_BASIC_USERPASSWORD = "Basic-Password";
        public static string SSO_PARAM_AUTOFILL_TYPE_WAIT = "wait";
    }

    public class SsoParamValue
    {
        /// <summary>
        /// When true, value holds the string produced by DataCtrlWrap rather than the plain text,
        /// and GetText and SetText consult this flag on every call.
        /// </summary>
        private bool encrypted;
        private string value;

        public SsoParamValue(bool encryption)
        {
            encrypted = encryption;
            value = string.Empty;
        }
        public SsoParamValue(string data, bool encryption)
        {
            encrypted = encryption;
            SetText(data);
        }
        public SsoParamValue(SsoParamValue rhs)
        {
            encrypted = rhs.encrypted;
            value = rhs.value;
        }
        /// <summary>
        /// Both fields are a bool and an immutable string, so this shallow copy is fully
        /// independent of the source, just like the copy constructor.
        /// </summary>
        public SsoParamValue Clone()
        {
            return (SsoParamValue)this.MemberwiseClone();
        }
        /// <summary>
        /// Returns the plain text. For an encrypted value the stored string goes through
        /// ConvertEncryptedBase64ToString; if that call returns false, the stored string itself is
        /// returned.
        /// </summary>
        public string GetText()
        {
            if (encrypted)
            {
                StringBuilder dec_text = new StringBuilder();
                if (DataCtrlWrap.ConvertEncryptedBase64ToString(null, value, dec_text))
                {
                    return dec_text.ToString();
                }
            }
            return value;
        }
        public void SetText(string data)
        {
            // Null or empty input is stored as an empty string without calling the wrapper, so for
            // either flag IsEmpty is true and GetText returns empty.
            if (string.IsNullOrEmpty(data))
            {
                value = string.Empty;
                return;
            }
            if (encrypted)
            {
                StringBuilder enc_text = new StringBuilder();
                if (DataCtrlWrap.ConvertStringToEncryptedBase64(null, data, enc_text))
                {
                    value = enc_text.ToString();
                    return;
                }
            }
            value = data;
        }
        /// <summary>
        /// Returns the stored form, which for an encrypted value is the converted string and not
        /// the text that SetText received.
        /// </summary>
        public string GetData()
        {
            return value;
        }
        /// <summary>
        /// Keeps an already stored form, such as another value's GetData result, exactly as given.
        /// The flag must match how that string was stored, or GetText will convert when it should
        /// not, or fail to convert when it should.
        /// </summary>
        public void CopyAsData(string data, bool encrypted)
        {
            this.encrypted = encrypted;
            value = data;
        }
        public void Clear(bool encryption)
        {
            encrypted = encryption;
            value = string.Empty;
        }
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
