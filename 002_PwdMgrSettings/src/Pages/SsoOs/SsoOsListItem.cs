/*
 * Wraps an OS account record as one list row. Set stores the given AccountInfo, or a new empty one
 * when it gets null, under a fresh GUID Id, then calls UpdateData to work out the status icon from
 * the record's parameter status. Name reads the account's username each time it is read, Comments
 * is always empty, and IconSource is always the default desktop image.
 */
using static PwdMgrCsCore.Data.OsAccountData;
using PwdMgrSettings.Data;
using System;

namespace PwdMgrSettings.Pages.SsoOs
{
    public class SsoOsListItem
    {
        // アイテム識別子
        public string? Id { get; set; }

        public string Name
        {
            get
            {
                return ssoData.username;
            }
        }

        public string Comments
        {
            get
            {
                return string.Empty;
            }
        }

        public System.Windows.Media.Imaging.BitmapImage IconSource
        {
            get
            {
                return GetDefaultIconImage();
            }
        }

        /// <summary>
        /// UpdateData is the only place this is set, so it stays as it was if ssoData is edited in
        /// place or replaced through its setter until UpdateData is called again.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage? StatusIcon { get; private set; }

        public AccountInfo ssoData { get; set; }

        /// <summary>
        /// Starts from an empty AccountInfo rather than null, so Name can be read at once.
        /// </summary>
        public SsoOsListItem()
        {
            Set(null);
        }

        public SsoOsListItem(AccountInfo? data)
        {
            Set(data);
        }

        public void Set(AccountInfo? data)
        {
            try
            {
                // Every call to Set makes a new Id, even when the same data is passed again, so
                // the Id names the row instance and not the account.
                Id = Guid.NewGuid().ToString();
                if (data == null)
                {
                    ssoData = new AccountInfo();
                }
                else
                {
                    ssoData = data;
                }
            }
            catch
            {

            }
            UpdateData();
        }

        public void UpdateData()
        {
            if (ssoData == null)
            {
                return;
            }
            StatusIcon = GetStatusIcon();
        }

        /// <summary>
        /// NeedToChangePwd gives the warning icon, Default gives no icon, and any other status gives
        /// the error icon.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage? GetStatusIcon()
        {
            var status = ssoData.GetParamStatus(true);
            if (status == EDIT_PARAM_STATUS.NeedToChangePwd)
            {
                return StaticImages.GetWarningIcon();
            }
            if (status == EDIT_PARAM_STATUS.Default)
            {
                return null;
            }

            return StaticImages.GetErrorIcon();
        }

        public static System.Windows.Media.Imaging.BitmapImage GetDefaultIconImage()
        {
            // デフォルトのアイコン画像を返す
            return StaticImages.GetDefaultDesktopIcon();
        }
    }
}
