/*
 * Shows one web SSO entry read-only and passes edit and delete clicks on to its owner through
 * events. The entry comes either from InitPage before the page loads or from the navigation's
 * ExtraData when LoadCompleted fires for this page, and the fields are filled from it on each
 * load. Unloading clears the entry, so it has to be supplied again each time the page is shown.
 * Toggling the enabled state writes into the entry, stamps its update time and hands it on through
 * OnUpdateItemEvent.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace PwdMgrSettings.Pages.SsoWeb
{
	/// <summary>
	/// アイテム表示ページ
	/// </summary>
	public partial class SsoWebPageShow : PageFunction<string>
	{
		/// <summary>
		/// Null means no entry is shown; the enable toggle then does nothing.
		/// </summary>
		private SsoWebListItem? selectedItem;

		public delegate void DeleteEventHandler(object sender, RoutedEventArgs e);
		public event DeleteEventHandler? OnDeleteEvent;

		public delegate void EditEventHandler(object sender, RoutedEventArgs e);
		public event EditEventHandler? OnEditEvent;

		public delegate void UpdateItemEventHandler(object sender, RoutedEventArgs e);
		public event UpdateItemEventHandler? OnUpdateItemEvent;

		public SsoWebPageShow()
		{
			InitializeComponent();
			Loaded += Page_Loaded;
			Unloaded += Page_Unloaded;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Removed first so that a page loaded again registers the handler only once.
			NavigationService.LoadCompleted -= NavigationService_LoadCompleted;
			NavigationService.LoadCompleted += NavigationService_LoadCompleted;
			InitParameters(selectedItem);
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			selectedItem = null;
		}

		private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// LoadCompleted fires for every navigation of the shared service, including those to
			// other pages, so only loads of this page are handled.
			if (e.Content != this)
			{
				return;
			}
			// ExtraData that is not an SsoWebListItem gives null, and InitParameters then leaves
			// the fields as they were.
			selectedItem = e.ExtraData as SsoWebListItem;
			InitParameters(selectedItem);
		}

		/// <summary>
		/// Only stores the entry; it is displayed on the next Loaded, not at once.
		/// </summary>
		public void InitPage(SsoWebListItem item)
		{
			selectedItem = item;
		}

		/// <summary>
		/// 選択されたアイテムを表示する
		/// </summary>
		private void InitParameters(SsoWebListItem? item)
		{
			// オフライン時は編集エリアを非表示
			if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
			{
				// Checked before the null test, so the edit area is hidden offline even when no
				// entry is shown.
				EditButtonArea.Visibility = Visibility.Hidden;
			}
			if (item == null)
			{
				return;
			}

			SsoIconImage.Source = item.IconSource;
			SsoName.Text = item.Name;
			SsoName.ToolTip = item.Name;
			SsoStatusIcon.Source = item.StatusIcon;
			SsoEnableSetting.IsChecked = item.ssoData.IsEnabled();
			SsoURL.Text = item.ssoData.url;
			SsoComment.Text = item.ssoData.description;

			// User name and password are shown only when the entry has them.
			var userName = item.ssoData.FindFirstParamUserName();
			SsoParamUserName.Visibility = (userName == null) ? Visibility.Collapsed : Visibility.Visible;
			SsoParamUserName.ParamLabel = userName?.DisplayName() ?? string.Empty;
			SsoParamUserName.Text = userName?.value.GetText() ?? string.Empty;
			var userPassword = item.ssoData.FindFirstParamUserPassword();
			// Masked again for each entry shown, so a password revealed for one entry is not shown
			// for the next.
			SsoParamUserPassword.IsPasswordVisible = false;
			SsoParamUserPassword.Visibility = (userPassword == null) ? Visibility.Collapsed : Visibility.Visible;
			SsoParamUserPassword.ParamLabel = userPassword?.DisplayName() ?? string.Empty;
			SsoParamUserPassword.Text = userPassword?.value.GetText() ?? string.Empty;

			LastUpdated.Text = Util.GetLastUpdateString(item.ssoData.last_update);
		}

		private void OnClickEditButton(object sender, RoutedEventArgs e)
		{
			OnEditEvent?.Invoke(sender, e);
		}

		private void OnClickDeleteButton(object sender, RoutedEventArgs e)
		{
			OnDeleteEvent?.Invoke(sender, e);
		}

		/// <summary>
		/// 有効/無効切り替えボタンをクリック時の処理
		/// </summary>
		private void OnClickSsoEnableSetting(object sender, RoutedEventArgs e)
		{
			// Without a handler the entry is left unchanged, since nothing would take the update.
			if (selectedItem == null || OnUpdateItemEvent == null)
			{
				return;
			}

			selectedItem.ssoData.SetEnabled(SsoEnableSetting.IsChecked);
			// Stored as Unix seconds, the form GetLastUpdateString reads back for display.
			selectedItem.ssoData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
			selectedItem.UpdateData();

			// The entry travels to the handler in e.Source.
			e.Source = selectedItem;
			OnUpdateItemEvent.Invoke(sender, e);
		}

		/// <summary>
		/// 有効/無効切り替えボタン押下のハンドラ
		/// </summary>
		public void ToggleSsoEnableSetting(object sender, RoutedEventArgs e)
		{
			// Flips the check box and then runs the same path as a direct click, so true becomes
			// false and the entry is updated to match.
			SsoEnableSetting.IsChecked = !SsoEnableSetting.IsChecked;
			OnClickSsoEnableSetting(sender, e);
		}
	}
}
