using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using System;
using System.Windows.Media.Imaging;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// リストのアイテム (Windows, mobile and Mac app entries)
    /// </summary>
    public class SsoAppListItem
    {
        public string Id { get; set; }
        public string Name { get { return ssoData.name; } }
        public string Comments { get { return ssoData.description; } }
        public BitmapImage? IconSource
        {
            get
            {
                if (ssoData.icon_image == null)
                {
                    return GetDefaultIconImage(ssoData.settings.type == AppSsoData.SETTING_TYPE.MOBILE);
                }
                return ssoData.icon_image;
            }
        }
        public AppSsoData ssoData { get; private set; }

        public SsoAppListItem()
        {
            Set(null);
        }

        public SsoAppListItem(AppSsoData data)
        {
            Set(data);
        }

        /// <summary>
        /// Every Set issues a new Id; null data becomes an empty AppSsoData.
        /// </summary>
        public void Set(AppSsoData? data)
        {
            Id = Guid.NewGuid().ToString();
            ssoData = data ?? new AppSsoData();
            UpdateData();
        }

        /// <summary>
        /// Called after ssoData was changed in place; the row shows ssoData directly, so there is
        /// nothing derived to refresh.
        /// </summary>
        public void UpdateData()
        {
        }

        /// <summary>
        /// デフォルトのアイコン画像を取得 (true: mobile, false: Windows)
        /// </summary>
        public static BitmapImage? GetDefaultIconImage(bool isMobile)
        {
            return isMobile ? StaticImages.GetDefaultMobileAppIcon() : StaticImages.GetDefaultWinAppIcon();
        }
    }
}
