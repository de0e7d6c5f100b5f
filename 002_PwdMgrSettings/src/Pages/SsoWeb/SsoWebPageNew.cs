using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using System.Windows;

namespace PwdMgrSettings.Pages.SsoWeb;

/// <summary>
/// 新規作成用のページ。編集ページと同じ画面と処理を、空の項目で使う。
/// OK returns the new item through OnCreateEvent, with the item in e.Source.
/// </summary>
public class SsoWebPageNew : SsoWebPageEdit
{
	/// <summary>
	/// Becomes true on any text change, and InitPage resets it, so it shows unsaved input since
	/// the last reset.
	/// </summary>
	public bool IsEdited = false;

	public event EditEventHandler? OnCreateEvent
	{
		add => OnEditEvent += value;
		remove => OnEditEvent -= value;
	}

	public SsoWebPageNew()
	{
		Loaded += (_, _) => {
			// Creating entries is not offered while signed in offline, so the whole page is hidden.
			if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
			{
				Visibility = Visibility.Hidden;
			}
		};
		SsoName.OnChangedTextEvent += OnChangedTextBox;
		SsoURL.OnChangedTextEvent += OnChangedTextBox;
		SsoParamUserName.OnChangedTextEvent += OnChangedTextBox;
		SsoParamUserPassword.OnChangedTextEvent += OnChangedTextBox;
		SsoComment.OnChangedTextEvent += OnChangedTextBox;
	}

	/// <summary>
	/// コンテンツの初期化。新しい項目は簡易フォーム(ユーザー名とパスワード)で始まる。
	/// </summary>
	public void InitPage(bool enableCancel, bool notFocus = false)
	{
		var item = new SsoWebListItem();
		item.ssoData.form_settings = WebSsoData.SsoSettings.CreateDefaultFormSettings();
		InitPage(item, notFocus);
		// Cancel is both disabled and hidden, so there is no way back when the caller passes false.
		CancelButton.IsEnabled = enableCancel;
		CancelButton.Visibility = enableCancel ? Visibility.Visible : Visibility.Hidden;
		// Reset after the fields are filled, since filling them raises the change handler.
		IsEdited = false;
	}

	private void OnChangedTextBox(object sender, RoutedEventArgs e)
	{
		IsEdited = true;
	}
}
