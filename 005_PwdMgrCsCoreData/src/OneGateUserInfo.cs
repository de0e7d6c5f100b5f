/*
 * Holds one user's profile and SSO flags; Clear restores defaults, Clone copies them, and IsEmpty
 * treats a missing username as no user.
 */
using System.Windows;

namespace PwdMgrCsCore.Data
{
    public class OneGateUserInfo
    {
        public string username { get; set; }
        public string user_sn { get; set; }
        public string user_givenname { get; set; }
        public string employee_id { get; set; }
        public bool enable_autofill_sso { get; set; }
        public bool enable_desktop_sso { get; set; }
        public bool enable_personal_sso { get; set; }
        public int offline_login_expiration { get; set; }


        /// <summary>
        /// Starts from the defaults Clear sets, so a new instance reports IsEmpty as true.
        /// </summary>
        public OneGateUserInfo()
        {
            this.Clear();
        }

        public void Clear()
        {
            this.username = string.Empty;
            this.user_sn = string.Empty;
            this.user_givenname = string.Empty;
            this.employee_id = string.Empty;
            this.enable_autofill_sso = false;
            this.enable_desktop_sso = false;
            // Personal SSO defaults to on, while the other two flags default to off.
            this.enable_personal_sso = true;
            this.offline_login_expiration = 0;
        }

        public OneGateUserInfo Clone()
        {
            // MemberwiseClone makes a shallow copy, but every field is a string, bool or int, so
            // the copy shares nothing that can change.
            return (OneGateUserInfo)MemberwiseClone();
        }

        public bool IsEmpty()
        {
            // Only username is checked, so this returns true even when other fields hold values.
            return string.IsNullOrEmpty(this.username);
        }
    }
}
