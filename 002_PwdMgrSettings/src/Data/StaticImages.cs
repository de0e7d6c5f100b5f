/*
 * Loads icon images from the application's own resources on first request and keeps them in static
 * fields, so every caller shares one BitmapImage per icon. UserListItem and the two comparers
 * build on this. The list item always shows the shared user icon. The comparers reduce SSO list
 * items to the user name read through UserListItem's static helpers, so collections treat items
 * with the same user name as duplicates.
 */
using System;
using System.Windows;

namespace PwdMgrSettings.Data
{
    internal static class
        StaticImages
    {
        /// <summary>
        /// A null field means the image is either not loaded yet or failed on its last attempt.
        /// Either way, the next call tries again.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage? webIcon;
        private static System.Windows.Media.Imaging.BitmapImage? winAppIcon;
        private static System.Windows.Media.Imaging.BitmapImage? mobileAppIcon;
        private static System.Windows.Media.Imaging.BitmapImage? desktopIcon;
        private static System.Windows.Media.Imaging.BitmapImage? authDeviceIcon;
        private static System.Windows.Media.Imaging.BitmapImage? userIcon;
        private static System.Windows.Media.Imaging.BitmapImage? warningIcon;
        private static System.Windows.Media.Imaging.BitmapImage? errorIcon;
        private static System.Windows.Media.Imaging.BitmapImage? infoIcon;
        private static System.Windows.Media.Imaging.BitmapImage? questionIcon;

        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultWebIcon()
        {
            if (webIcon != null)
            {
                return webIcon;
            }

            try
            {
                // The relative URI uses WPF's "/Assembly;component/path" resource form, so the
                // image comes from the PwdMgrSettings assembly and not from the file system.
                webIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PwdMgrSettings;component/Resources/icon_web_c@2x.png", UriKind.Relative));
            }
            catch { }

            // Any exception during construction is swallowed and leaves the field null, so callers
            // must handle a null image.
            return webIcon;
        }

        /// <summary>
        /// Same lazy pattern as GetDefaultWebIcon, with its own cache field. The other default-icon
        /// getters below repeat it.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultWinAppIcon()
        {
            if (winAppIcon != null)
            {
                return winAppIcon;
            }

            try
            {
                winAppIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PwdMgrSettings;component/Resources/icon_app_c@2x.png", UriKind.Relative));
            }
            catch { }

            return winAppIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultMobileAppIcon()
        {
            if (mobileAppIcon != null)
            {
                return mobileAppIcon;
            }

            try
            {
                mobileAppIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PwdMgrSettings;component/Resources/icon_sp_c@2x.png", UriKind.Relative));
            }
            catch { }

            return mobileAppIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultDesktopIcon()
        {
            if (desktopIcon != null)
            {
                return desktopIcon;
            }

            try
            {
                desktopIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PwdMgrSettings;component/Resources/icon_os_c@2x.png", UriKind.Relative));
            }
            catch { }

            return desktopIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultAuthDeviceIcon()
        {
            if (authDeviceIcon != null)
            {
                return authDeviceIcon;
            }

            try
            {
                authDeviceIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PwdMgrSettings;component/Resources/icon_device_c@2x.png", UriKind.Relative));
            }
            catch { }

            return authDeviceIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultUserIcon()
        {
            if (userIcon != null)
            {
                return userIcon;
            }

            try
            {
                userIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PwdMgrSettings;component/Resources/icon_account@2x.png", UriKind.Relative));
            }
            catch { }

            return userIcon;
        }

        /// <summary>
        /// Compact form of the same pattern. The URI comes from the public WarningIconSource field
        /// at first load, so changing that field after the image is cached has no effect.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage? GetWarningIcon()
        {
            if (warningIcon != null) { return warningIcon; }
            try { warningIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(WarningIconSource, UriKind.Relative)); }
            catch { }
            return warningIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetErrorIcon()
        {
            if (errorIcon != null) { return errorIcon; }
            try { errorIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(ErrorIconSource, UriKind.Relative)); }
            catch { }
            return errorIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetInfoIcon()
        {
            if (infoIcon != null) { return infoIcon; }
            try { infoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(InformationIconSource, UriKind.Relative)); }
            catch { }
            return infoIcon;
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetQuestionIcon()
        {
            if (questionIcon != null) { return questionIcon; }
            try { questionIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(QuestionIconSource, UriKind.Relative)); }
            catch { }
            return questionIcon;
        }

        /// <summary>
        /// Only Warning, Error and Question get their own icons; every other value, including None
        /// and Information, gets the info icon. MessageBoxImage gives Exclamation the same value as
        /// Warning, and Hand and Stop the same value as Error, so those map the same way.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage? GetIcon(MessageBoxImage icon)
        {
            if (icon == MessageBoxImage.Warning) { return GetWarningIcon(); }
            if (icon == MessageBoxImage.Error) { return GetErrorIcon(); }
            if (icon == MessageBoxImage.Question) { return GetQuestionIcon(); }
            return GetInfoIcon();
        }

        /// <summary>
        /// These source strings are public and writable. The status getters above read theirs only
        /// while their cache field is still empty.
        /// </summary>
        public static string OkIconSource = "/PwdMgrSettings;component/Resources/icon_status_ok.png";
        public static string WarningIconSource = "/PwdMgrSettings;component/Resources/icon_status_warn.png";
        public static string ErrorIconSource = "/PwdMgrSettings;component/Resources/icon_status_stop.png";
        public static string InformationIconSource = "/PwdMgrSettings;component/Resources/icon_info_b.png";
        public static string QuestionIconSource = "/PwdMgrSettings;component/Resources/icon_help_b.png";

    }

    /// <summary>
    /// Row model for a user entry. Its static helpers read the user name and password out of SSO
    /// app and web list items.
    /// </summary>
    public class UserListItem
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Password { get; set; }
        public string? Comments { get; }

        /// <summary>
        /// Computed on every read, yet it always returns the one cached user icon, or null if that
        /// icon could not be loaded.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage? IconSource
        {
            get { return GetDefaultIconImage(); }
        }

        public static System.Windows.Media.Imaging.BitmapImage? GetDefaultIconImage()
        {
            return StaticImages.GetDefaultUserIcon();
        }

        public static string? SsoDataUserName(PwdMgrSettings.Pages.SsoApp.SsoAppListItem item)
        {
            // Each step is null-conditional, so a missing item, ssoData, found parameter or value
            // yields null instead of throwing.
            return item?.ssoData?.FindFirstParamUserName()?.value?.GetText();
        }

        public static string? SsoDataUserName(PwdMgrSettings.Pages.SsoWeb.SsoWebListItem item)
        {
            return item?.ssoData?.FindFirstParamUserName()?.value?.GetText();
        }

        public static string? SsoDataPassword(PwdMgrSettings.Pages.SsoApp.SsoAppListItem item)
        {
            // Same chain as the user name overloads, but for the password parameter.
            return item?.ssoData?.FindFirstParamUserPassword()?.value?.GetText();
        }

        public static string? SsoDataPassword(PwdMgrSettings.Pages.SsoWeb.SsoWebListItem item)
        {
            return item?.ssoData?.FindFirstParamUserPassword()?.value?.GetText();
        }
    }

    /// <summary>
    /// Treats two SSO app items as equal when their user names match, so Distinct with this
    /// comparer keeps only the first item for each user name.
    /// </summary>
    internal class SsoAppListItemComparer : System.Collections.Generic.IEqualityComparer<Pages.SsoApp.SsoAppListItem>
    {
        public bool Equals(Pages.SsoApp.SsoAppListItem? x, Pages.SsoApp.SsoAppListItem? y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            // After the reference check, one null item means unequal. Two items whose user names
            // are both null compare equal.
            if (x is null || y is null) return false;
            return UserListItem.SsoDataUserName(x) == UserListItem.SsoDataUserName(y);
        }

        public int GetHashCode(Pages.SsoApp.SsoAppListItem? item)
        {
            if (item is null) return 0;
            // Null and empty user names both hash to 0, and equal names give equal hashes, so
            // items that Equals matches always share a hash.
            var userNameHash = string.IsNullOrEmpty(UserListItem.SsoDataUserName(item)) ? 0 : UserListItem.SsoDataUserName(item).GetHashCode();
            var idHash = item.Id.GetHashCode();
            return userNameHash;
        }
    }

    /// <summary>
    /// Follows the same rules as SsoAppListItemComparer, for web items: equality and hash both come
    /// from the user name alone.
    /// </summary>
    internal class SsoWebListItemComparer : System.Collections.Generic.IEqualityComparer<Pages.SsoWeb.SsoWebListItem>
    {
        public bool Equals(Pages.SsoWeb.SsoWebListItem? x, Pages.SsoWeb.SsoWebListItem? y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            return UserListItem.SsoDataUserName(x) == UserListItem.SsoDataUserName(y);
        }

        public int GetHashCode(Pages.SsoWeb.SsoWebListItem? item)
        {
            if (item is null) return 0;
            var userNameHash = string.IsNullOrEmpty(UserListItem.SsoDataUserName(item)) ? 0 : UserListItem.SsoDataUserName(item).GetHashCode();
            var idHash = item.Id.GetHashCode();
            return userNameHash;
        }
    }
}
