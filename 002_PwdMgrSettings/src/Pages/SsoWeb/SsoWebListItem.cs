using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using System;
using System.Windows.Media.Imaging;

namespace PwdMgrSettings.Pages.SsoWeb
{
	/// <summary>
	/// リストのアイテム
	/// </summary>
	public class SsoWebListItem
	{
		private string hostname;

		public string Id { get; set; }
		public string Name
		{
			get
			{
				// Falls back to the host name from the URL when no name is set.
				if (!string.IsNullOrEmpty(ssoData.name))
				{
					return ssoData.name;
				}
				else
				{
					return hostname;
				}
			}
		}
		public string Comments { get { return ssoData.url; } }
		public BitmapImage? IconSource
		{
			get
			{
				if (ssoData.icon_image == null)
				{
					return GetDefaultIconImage();
				}
				return ssoData.icon_image;
			}
		}
		public BitmapImage? StatusIcon { get; private set; }
		public WebSsoData ssoData { get; private set; }

		public SsoWebListItem()
		{
			// Gives an empty WebSsoData so the getters do not read a null ssoData.
			Set(null);
		}

		public SsoWebListItem(WebSsoData data)
		{
			Set(data);
		}

		/// <summary>
		/// データ設定
		/// </summary>
		/// <param name="data">データ</param>
		public void Set(WebSsoData? data)
		{
			try
			{
				// Every Set issues a new Id, even when called again on the same item.
				Id = Guid.NewGuid().ToString();
				hostname = string.Empty;
				if (data == null)
				{
					ssoData = new WebSsoData();
				}
				else
				{
					ssoData = data;
				}
				UpdateData();
			}
			catch { }
		}

		/// <summary>
		/// ステータスを更新
		/// </summary>
		public void UpdateData()
		{
			if (ssoData == null)
			{
				return;
			}
			try
			{
				// If the host cannot be parsed, the raw URL is shown instead.
				hostname = WebURL.GetHostNameFromUrl(ssoData.url, false);
			}
			catch
			{
				hostname = ssoData.url;
			}
			StatusIcon = GetStatusIcon();
		}

		/// <summary>
		/// 状態アイコンを取得
		/// </summary>
		/// <returns>アイコン</returns>
		private BitmapImage? GetStatusIcon()
		{
			var status = ssoData.GetParamStatus(true);
			// A missing password, other missing input, or some settings working while others need
			// input shows a warning; Default shows no icon; any other status shows the error icon.
			if (status == WebSsoData.EDIT_PARAM_STATUS.NeedToChangePwd || status == WebSsoData.EDIT_PARAM_STATUS.NeedToUpdate || status == WebSsoData.EDIT_PARAM_STATUS.DefaultAtLeastOneWorks)
			{ // ステータス警告
				return StaticImages.GetWarningIcon();
			}
			else if (status == WebSsoData.EDIT_PARAM_STATUS.Default)
			{ // ステータス正常
				return null;
			}
			return StaticImages.GetErrorIcon(); // その他はステータスエラー
		}

		/// <summary>
		/// デフォルトのアイコン画像を取得
		/// </summary>
		/// <returns>アイコン画像データ</returns>
		public static BitmapImage? GetDefaultIconImage()
		{
			return StaticImages.GetDefaultWebIcon();
		}
	}
}
