/*
 * Supplies the program's built-in icons as BitmapImages loaded from relative resource paths inside
 * the PwdMgrAuthenticator assembly. Each getter loads its image on first use, keeps it in a static
 * field and returns that same object afterwards. GetIcon maps a MessageBoxImage value to one of
 * the status getters. The status icon paths are also public strings for code that needs the path
 * rather than the image.
 */
using Newtonsoft.Json.Linq;
using PwdMgrCsCore.Data;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

using System.Windows.Media.Imaging;

namespace PwdMgrAuthenticator.Data
{
    static class StaticImages
    {
        /// <summary>
        /// Relative component paths. The warning, error, information and question getters build
        /// their Uris from these, while OkIconSource is only available as a string here.
        /// </summary>
        static public string OkIconSource = "/PwdMgrAuthenticator;component/Resources/icon_status_ok.png";
        static public string WarningIconSource = "/PwdMgrAuthenticator;component/Resources/icon_status_warn.png";
        static public string ErrorIconSource = "/PwdMgrAuthenticator;component/Resources/icon_status_stop.png";
        static public string InformationIconSource = "/PwdMgrAuthenticator;component/Resources/icon_info_w.png";
        static public string QuestionIconSource = "/PwdMgrAuthenticator;component/Resources/icon_help_w.png";

        /// <summary>
        /// Each field stays null until its getter loads the image, and then acts as the cache that
        /// the getter returns on later calls.
        /// </summary>
        static private BitmapImage webIcon = null;
        static private BitmapImage winAppIcon = null;
        static private BitmapImage mobileAppIcon = null;
        static private BitmapImage desktopIcon = null;
        static private BitmapImage authDeviceIcon = null;
        static private BitmapImage userIcon = null;
        static private BitmapImage warningIcon = null;
        static private BitmapImage errorIcon = null;
        static private BitmapImage infoIcon = null;
        static private BitmapImage questionIcon = null;

        static public BitmapImage GetDefaultWebIcon()
        {
            // A cached image is returned as is, so callers share one BitmapImage per icon.
            if (webIcon != null)
            {
                return webIcon;
            }

            // If creating the image throws, the exception is swallowed, null is returned and the
            // field stays null, so the next call tries to load it again.
            try
            {
                // The default icons keep their paths inline rather than in the public path
                // strings.
                webIcon = new BitmapImage(new Uri("/PwdMgrAuthenticator;component/Resources/icon_web_c@2x.png", UriKind.Relative));
            }
            catch
            {

            }

            return webIcon;
        }

        static public BitmapImage GetDefaultWinAppIcon()
        {
            if (winAppIcon != null)
            {
                return winAppIcon;
            }

            try
            {
                winAppIcon = new BitmapImage(new Uri("/PwdMgrAuthenticator;component/Resources/icon_app_c@2x.png", UriKind.Relative));
            }
            catch
            {

            }

            return winAppIcon;
        }

        static public BitmapImage GetDefaultMobileAppIcon()
        {
            if (mobileAppIcon != null)
            {
                return mobileAppIcon;
            }

            try
            {
                mobileAppIcon = new BitmapImage(new Uri("/PwdMgrAuthenticator;component/Resources/icon_sp_c@2x.png", UriKind.Relative));
            }
            catch
            {

            }

            return mobileAppIcon;
        }

        static public BitmapImage GetDefaultDesktopIcon()
        {
            if (desktopIcon != null)
            {
                return desktopIcon;
            }

            try
            {
                desktopIcon = new BitmapImage(new Uri("/PwdMgrAuthenticator;component/Resources/icon_os_c@2x.png", UriKind.Relative));
            }
            catch
            {

            }

            return desktopIcon;
        }

        static public BitmapImage GetDefaultAuthDeviceIcon()
        {
            if (authDeviceIcon != null)
            {
                return authDeviceIcon;
            }

            try
            {
                authDeviceIcon = new BitmapImage(new Uri("/PwdMgrAuthenticator;component/Resources/icon_device_c@2x.png", UriKind.Relative));
            }
            catch
            {

            }

            return authDeviceIcon;
        }

        static public BitmapImage GetDefaultUserIcon()
        {
            if (userIcon != null)
            {
                return userIcon;
            }

            try
            {
                userIcon = new BitmapImage(new Uri("/PwdMgrAuthenticator;component/Resources/icon_account@2x.png", UriKind.Relative));
            }
            catch
            {

            }

            return userIcon;
        }

        static public BitmapImage GetWarningIcon()
        {
            if (warningIcon != null)
            {
                return warningIcon;
            }

            try
            {
                // Unlike the default icons above, the status icons take their paths from the
                // public IconSource strings, so changing one of those strings changes both the
                // path and the loaded image.
                warningIcon = new BitmapImage(new Uri(WarningIconSource, UriKind.Relative));
            }
            catch
            {

            }

            return warningIcon;
        }

        static public BitmapImage GetErrorIcon()
        {
            if (errorIcon != null)
            {
                return errorIcon;
            }

            try
            {
                errorIcon = new BitmapImage(new Uri(ErrorIconSource, UriKind.Relative));
            }
            catch
            {

            }

            return errorIcon;
        }

        static public BitmapImage GetInfoIcon()
        {
            if( infoIcon != null)
            {
                return infoIcon;
            }

            try
            {
                infoIcon = new BitmapImage(new Uri(InformationIconSource, UriKind.Relative));
            }
            catch
            {

            }

            return infoIcon;
        }

        static public BitmapImage GetQuestionIcon()
        {
            if (questionIcon != null)
            {
                return questionIcon;
            }

            try
            {
                questionIcon = new BitmapImage(new Uri(QuestionIconSource, UriKind.Relative));
            }
            catch
            {

            }

            return questionIcon;
        }

        /// <summary>
        /// Only Warning, Stop and Question get their own icons. Because MessageBoxImage gives
        /// Exclamation the same value as Warning, and Error and Hand the same value as Stop, those
        /// values map to the same icons. Information, Asterisk, None and any other value fall back
        /// to the information icon.
        /// </summary>
        static public BitmapImage GetIcon(MessageBoxImage icon)
        {
            if(icon == MessageBoxImage.Warning )
            {
                return GetWarningIcon();
            }
            else if (icon == MessageBoxImage.Stop )
            {
                return GetErrorIcon();
            }
            else if (icon == MessageBoxImage.Question )
            {
                return GetQuestionIcon();
            }

            return GetInfoIcon();
        }
    }
}
