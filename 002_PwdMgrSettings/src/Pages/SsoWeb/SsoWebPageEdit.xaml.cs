/*
 * Edits one web SSO entry. InitPage copies a list item's WebSsoData into the controls and a shared
 * view model, choosing basic-auth, simple form or advanced form display. ChangeSettingMode and
 * ChangeAutoSubmitButton then keep field visibility and the auto-submit option in step with the
 * checkboxes and the view model's parameters. The OK handler validates, fills a clone of the data
 * from the controls, writes it into the selected item and raises OnEditEvent; Cancel only raises
 * OnCancelEvent. The advanced-parameter dialog and browser selection both edit the view model and
 * then refresh the mode, and unloading clears all of this state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PwdMgrCsCore;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Utilities;
using static PwdMgrCsCore.Data.WebSsoData;
using CoreParam = PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param;
using System.Diagnostics;

namespace PwdMgrSettings.Pages.SsoWeb;

public partial class SsoWebPageEdit : System.Windows.Navigation.PageFunction<string>
{
	/// <summary>
	/// Item under edit, set by InitPage and cleared on unload; while it is null the OK button does
	/// nothing.
	/// </summary>
	private SsoWebListItem? selectedItem;
	/// <summary>
	/// Icon to save with the entry; null makes ChangeIconImage show the default icon, and null is
	/// what OK then stores.
	/// </summary>
	private BitmapImage? iconImage;

	/// <summary>
	/// Raised by OK only after validation passes, with e.Source set to the updated item.
	/// </summary>
	public event EditEventHandler? OnEditEvent;
	public event CancelEventHandler? OnCancelEvent;

	/// <summary>
	/// Holds the advanced parameter list, the always flag and the option flags; the same instance
	/// is handed to SsoWebAdvancedView and filled by browser selection.
	/// </summary>
	private SsoWebViewModel viewModel = new();

	public SsoWebPageEdit()
	{
		InitializeComponent();

		this.Loaded += Page_Loaded;
		this.Unloaded += Page_Unloaded;

		// change of name
		viewModel.name.PropertyChanged += (_, e) => {
			SsoName.Text = viewModel.name.Value;
		};
		viewModel.url.PropertyChanged += (_, e) => {
			SsoURL.Text = viewModel.url.Value;
		};
		viewModel.icon_image_binary.PropertyChanged += (_, e) => {
			ChangeIconImage(viewModel.icon_image_binary.Value);
		};

		// The first button of the user-name field opens the user list, and that of the password
		// field opens the password generator.
		SsoParamUserName.OnClickButton1Event += OnClickParamUserNameSelectionButton;
		SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;
	}


	private void Page_Loaded(object sender, RoutedEventArgs e)
	{
	}

	private void Page_Unloaded(object sender, RoutedEventArgs e)
	{
        // Reset everything so a later InitPage starts from an empty page.
        selectedItem = null;
		iconImage = null;
		SsoIconImage.Source = null;
		SsoName.Text = string.Empty;
		SsoURL.Text = string.Empty;
		SsoParamUserName.Text = string.Empty;
		SsoParamUserPassword.Text = string.Empty;
		SsoComment.Text = string.Empty;
        viewModel.Clear();
	}


	/// <summary>
	/// リストアイテムからページに読み込む
	/// </summary>
	/// <param name="item"></param>
	/// <param name="notFocus">true keeps the focus where it is</param>
	public void InitPage(SsoWebListItem item, bool notFocus = false)
	{
        // Clears the view model first so nothing from the item shown before remains.
        viewModel.Clear();
        selectedItem = item;
		SsoName.Text = item.ssoData.name;
		SsoURL.Text = item.ssoData.url;
		SsoComment.Text = item.ssoData.description;
		iconImage = item.ssoData.icon_image;
		// Emptied first because only a found parameter refills them, and ChangeSettingMode in
		// advanced mode fills only empty fields, so old text would otherwise stick.
		SsoParamUserName.Text = string.Empty;
		SsoParamUserPassword.Text = string.Empty;

		// Drop error styling left from an earlier failed save.
		SsoName.IsErrorStyle = false;
		SsoURL.IsErrorStyle = false;
		SsoComment.IsErrorStyle = false;
		SsoParamUserName.IsErrorStyle = false;
		SsoParamUserPassword.IsErrorStyle = false;
		WarnValidationError.Visibility = Visibility.Collapsed;

		// The checkbox is shown only for items that already carry the flag, so here it can be
		// cleared but not newly set.
		DoNotSaveWithBrowserExtension.IsChecked = item.ssoData.personal_settings.never_saved_sso_params;
		if(item.ssoData.personal_settings.never_saved_sso_params)
		{
			DoNotSaveWithBrowserExtension.Visibility = Visibility.Visible;
		}
		else
		{
			DoNotSaveWithBrowserExtension.Visibility = Visibility.Collapsed;
		}

		ChangeIconImage(iconImage);

		// Only the advanced branch refills the list, so HasParams is false after loading a basic
		// or simple entry.
		viewModel.ClearParams();

        // Enable Basic Authentication settings or Form authentication
		if(item.ssoData.basic_settings.enabled)
        {
			Trace.WriteLine($"SsoWebPageEdit: Basic authentication");

            BasicSsoEnableSetting.IsChecked = true;
			// Basic mode keeps the default labels that ShowDefaultUserNameAndPasswordField sets.
			CoreParam? userName = item.ssoData.basic_settings.FindFirstParamUserName();
			if(userName != null)
			{
				SsoParamUserName.Text = userName.value.GetText();
			}
			CoreParam? userPassword = item.ssoData.basic_settings.FindFirstParamUserPassword();
			if(userPassword != null)
			{
				SsoParamUserPassword.Text = userPassword.value.GetText();
			}
			ChangeSettingMode(SSO_TYPE.BasicAuth);
		}
		else
        {
            BasicSsoEnableSetting.IsChecked = false;
			if(item.ssoData.form_settings.type == SSO_TYPE.InputSimpleForm)
			{
				Trace.WriteLine($"SsoWebPageEdit: Simple form authentication");

				if(!item.ssoData.form_settings.IsEmpty())
				{
					CoreParam? userName = item.ssoData.form_settings.FindFirstParamUserName();
					if(userName != null)
					{
						SsoParamUserName.ParamLabel = userName.DisplayName();
						SsoParamUserName.Text = userName.value.GetText();
					}
					CoreParam? userPassword = item.ssoData.form_settings.FindFirstParamUserPassword();
					if(userPassword != null)
					{
						SsoParamUserPassword.ParamLabel = userPassword.DisplayName();
						SsoParamUserPassword.Text = userPassword.value.GetText();
					}
				}
				ChangeSettingMode(SSO_TYPE.InputSimpleForm);
			}
			else
			{
				Trace.WriteLine($"SsoWebPageEdit: Advanced form authentication");

				// Every stored parameter goes into the view model; ChangeSettingMode(InputForm)
				// then fills the two fields from the first matching ones.
				foreach(CoreParam param in item.ssoData.form_settings.param)
				{
					viewModel.AddCoreParam(param);
				}
                ChangeSettingMode(SSO_TYPE.InputForm);
			}
		}

		// Both values are read from the form settings even for a basic-auth entry.
		viewModel.sso_always.Value = item.ssoData.form_settings.always;
		viewModel.option_flags.Value = item.ssoData.form_settings.option_flags;
		// Run after option_flags is loaded so the auto-submit checkbox shows the stored flag.
		ChangeAutoSubmitButton();

		if(!notFocus)
		{
			SsoName.SetFocus();
		}
	}

	/// <summary>
	/// URLアイコン選択ボタンイベント
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnClickIconImage(object sender, RoutedEventArgs e)
	{
		Microsoft.Win32.OpenFileDialog openFileDialog = new()
		{
			Title = Properties.Resources.RcStrImageSelectionDlgTitle,
			DefaultExt = ".png",
			Filter = Properties.Resources.RcStrImageSelectionDlgExt,
		};

		var result = openFileDialog.ShowDialog();
		if(result != true) return;

		try
		{
			// The frozen copy can be shared freely; if loading throws, the catch below leaves the
			// previous icon and iconImage unchanged.
			iconImage = (BitmapImage)new BitmapImage(new Uri(openFileDialog.FileName)).GetAsFrozen();
			ChangeIconImage(iconImage);
		}
		catch {}
	}

	/// <summary>
	/// URLアイコン画像を変更
	/// </summary>
	/// <param name="image"></param>
	private void ChangeIconImage(BitmapImage? image)
	{
		if (image == null)
		{
			// Shows the default picture only; iconImage stays null.
			SsoIconImage.Source = SsoWebListItem.GetDefaultIconImage();
			return;
		}
		SsoIconImage.Source = image;
	}

	private void OnClickDoNotSaveWithBrowserExtension(object sender, RoutedEventArgs e)
	{
		// Toggling the checkbox re-runs mode selection, which hides or shows the parameter area.
		ChangeSettingMode();
	}

	/// <summary>
	/// OKボタンイベント
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnClickOkButton(object sender, RoutedEventArgs e)
	{
		// With no listener or no loaded item, the click is ignored without validation.
		if (OnEditEvent == null || selectedItem == null) return;

		// 呼出し側に返す
		SsoWebListItem item = selectedItem;
		// Changes go to a clone, so a failed validation below returns with the item untouched;
		// item.Set applies the clone only at the end.
		WebSsoData new_data = item.ssoData.Clone();
		new_data.name = SsoName.Text;
        new_data.SetUrl(SsoURL.Text);
		new_data.description = SsoComment.Text;
		new_data.icon_image = iconImage;
		new_data.personal_settings.never_saved_sso_params = DoNotSaveWithBrowserExtension.IsChecked!.Value;

		if(BasicSsoEnableSetting.IsChecked!.Value) //Basic authentication setting
		{
			if(!IsBasicSettingValid())
			{
				return;
			}
			// Basic auth clears the form settings and stores exactly two basic parameters built
			// from the fields.
			new_data.form_settings.Clear();

			if(new_data.basic_settings.IsEmpty())
			{
				new_data.basic_settings = SsoSettings.CreateDefaultFormSettings();
			}
            new_data.basic_settings.param.Clear();
			new_data.basic_settings.type = SSO_TYPE.BasicAuth;

			CoreParam userName = CoreParam.CreateBasicParamUserName(SsoParamUserName.Text);
            CoreParam userPassword = CoreParam.CreateBasicParamUserPassword(SsoParamUserPassword.Text);
			new_data.basic_settings.param.Add(userName);
			new_data.basic_settings.param.Add(userPassword);

            // The parameter set is named after the SSO name.
            new_data.basic_settings.param_set_name = SsoName.Text;
		}
		else
    	{
			new_data.basic_settings.Clear();
			if(new_data.form_settings.IsEmpty())
			{
				new_data.form_settings = SsoSettings.CreateDefaultFormSettings();
			}
            new_data.form_settings.param.Clear();

			// Simple or advanced is read from AdvancedStatusIcon, which
			// ChangeSettingMode(InputForm) shows and ShowDefaultUserNameAndPasswordField hides.
			if(AdvancedStatusIcon.Visibility == Visibility.Collapsed)
			{
				if(!IsSimpleSettingValid())
				{
					return;
				}
				new_data.form_settings.type = SSO_TYPE.InputSimpleForm;

				CoreParam userName = CoreParam.CreateParamUserName(SsoParamUserName.Text);
				CoreParam userPassword = CoreParam.CreateParamUserPassword(SsoParamUserPassword.Text);
				new_data.form_settings.param.Add(userName);
				new_data.form_settings.param.Add(userPassword);
			}
			else // Advance mode
			{
				if(!IsAdvancedSettingValid())
				{
					return;
				}
                // The flags come from field visibility. ChangeSettingMode shows a field in
                // advanced mode only when a matching parameter exists.
                bool set_username_flag = SsoParamUserName.Visibility == Visibility.Visible;
                bool set_password_flag = SsoParamUserPassword.Visibility == Visibility.Visible;

				// advanced mode
				new_data.form_settings.type = SSO_TYPE.InputForm;
				// Only the first user-name and the first password parameter take the field text;
				// later ones keep their own values. Example: with parameters user A, password P,
				// user B and field text X, A becomes X and B stays B. A hidden field starts its
				// flag false, so nothing is overwritten.
				foreach(SsoWebViewModel.Param param in viewModel.parameters)
				{
					CoreParam core_param = param.ToCoreParam();

					if(core_param.IsParamUserName() && set_username_flag)
					{
						set_username_flag = false;
						if(core_param.value.GetText() != SsoParamUserName.Text)
						{
							core_param.value.SetText(SsoParamUserName.Text);
						}
					}
					else if(core_param.IsParamUserPassword() && set_password_flag)
					{
						set_password_flag = false;
						if(core_param.value.GetText() != SsoParamUserPassword.Text)
						{
							core_param.value.SetText(SsoParamUserPassword.Text);
						}
					}

					new_data.form_settings.param.Add(core_param);
                }
			}
			new_data.form_settings.param_set_name = SsoName.Text;
        }

		// Exactly one of the two settings ends up enabled, following the basic-auth checkbox.
		new_data.form_settings.enabled = !BasicSsoEnableSetting.IsChecked!.Value;
		new_data.basic_settings.enabled = BasicSsoEnableSetting.IsChecked!.Value;

		// Always and option flags are stored on the form settings in every mode.
		new_data.form_settings.always = viewModel.sso_always.Value;
		new_data.form_settings.option_flags = viewModel.option_flags.Value;
		// Update time is saved as Unix seconds.
		new_data.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
		item.Set(new_data);

		// Listeners receive the updated item through e.Source.
		e.Source = item;
		OnEditEvent(sender, e);
	}

	private void OnClickCancelButton(object sender, RoutedEventArgs e)
	{
		if (OnCancelEvent == null) return;
		OnCancelEvent(sender, e);
	}

	private void OnClickParamUserNameSelectionButton(object sender, RoutedEventArgs e)
	{
		//
		// UserList 選択ダイアログ
		//
		UserListWindow win = new UserListWindow(UserListWindow.Type.SSoWeb);
		win.Owner = Application.Current.MainWindow;
		// The dialog is shown only when the list has entries; Close runs either way.
		if (win.Count > 0)
		{
			if (win.ShowDialog() == true)
			{
				// Picking a user fills both the name and the password field.
				SsoParamUserName.Text = win.SelectedUserName;
				SsoParamUserPassword.Text = win.SelectedPassword;
			}
		}
		win.Close();
	}

	private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
	{
		//
		// 暗号化パスワード生成ウィンドウを表示
		//
		RandPwdGeneratorWindow win = new RandPwdGeneratorWindow();
		win.Owner = Application.Current.MainWindow;
		// Cancelling leaves the password field as it was.
		if (win.ShowDialog() == false) return;

		SsoParamUserPassword.Text = win.GetPassword();
	}

	/// <summary>
	/// SsoOptionAutoSubmitを押したとき
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnClickSsoOptionAutoSubmit(object sender, RoutedEventArgs e)
    {
		// The flag is changed in the view model first, then the checkbox is redrawn from it.
		viewModel.SetOptionFlags(OPTION_FLAG.AutoSubmit, SsoOptionAutoSubmit.IsChecked.GetValueOrDefault());
        ChangeAutoSubmitButton();
    }

	private void ChangeAutoSubmitButton()
	{
        // The panel is shown only when the basic-auth checkbox is unchecked and the advanced icon
        // is collapsed, that is, in simple form mode.
        bool isBasicAuthentication = !BasicSsoEnableSetting.IsChecked!.Value;
        bool isSimple = AdvancedStatusIcon.Visibility == Visibility.Collapsed;

		if(!isBasicAuthentication || !isSimple)
		{
			// Hiding unchecks and disables the checkbox but does not change the flag held in the
			// view model.
			SsoOptionAutoSubmitPanel.Visibility = Visibility.Collapsed;
			SsoOptionAutoSubmit.IsChecked = false;
			SsoOptionAutoSubmit.IsEnabled = false;
			return;
		}

        SsoOptionAutoSubmitPanel.Visibility = Visibility.Visible;
		SsoOptionAutoSubmit.IsEnabled = true;
        SsoOptionAutoSubmit.IsChecked = viewModel.IsEnableOptionFlags(OPTION_FLAG.AutoSubmit);
	}

	/// <summary>
	/// Basic auth wins when checked; otherwise advanced mode is chosen exactly when the view model
	/// has parameters.
	/// </summary>
	private void ChangeSettingMode()
	{
		if(BasicSsoEnableSetting.IsChecked!.Value) //simple
		{
			ChangeSettingMode(SSO_TYPE.BasicAuth);
        }
		else if(viewModel.HasParams()) //advanced
		{
			ChangeSettingMode(SSO_TYPE.InputForm);
		}
		else //simple
        {
			ChangeSettingMode(SSO_TYPE.InputSimpleForm);
		}

		ChangeAutoSubmitButton();
	}

	private void ChangeSettingMode(SSO_TYPE type)
	{
		// With the do-not-save box checked, the parameter area, browser button and both fields are
		// hidden whatever the type.
		if(! DoNotSaveWithBrowserExtension.IsChecked!.Value) 
		{
			AdvancedSettingsArea.Visibility = Visibility.Visible;
			BrowserSelectionButton.Visibility = Visibility.Visible;
		
			if(type == SSO_TYPE.BasicAuth)
			{
				AdvancedParameterEditButton.Visibility = Visibility.Collapsed;
				ShowDefaultUserNameAndPasswordField();
			}
			else if(type == SSO_TYPE.InputSimpleForm)
			{
				AdvancedParameterEditButton.Visibility = Visibility.Visible;
				ShowDefaultUserNameAndPasswordField();
			}
			else if(type == SSO_TYPE.InputForm)
			{
				AdvancedParameterEditButton.Visibility = Visibility.Visible;
				AdvancedStatusIcon.Visibility = Visibility.Visible;
				// Each field stays hidden unless some parameter matches it.
				Visibility username_visibility = Visibility.Collapsed;
				Visibility password_visibility = Visibility.Collapsed;
				// An advanced-mode field is shown when a matching parameter exists. Only an empty
				// field is filled from it; a field that already holds text keeps it.
				foreach(SsoWebViewModel.Param param in viewModel.parameters)
				{
					if(param.IsUsername())
					{
						if(SsoParamUserName.Text == string.Empty)
						{
							SsoParamUserName.Text = param.value.Value;
						}
						username_visibility = Visibility.Visible;
					}
					if(param.IsPassword())
					{
						if(SsoParamUserPassword.Text == string.Empty)
						{
							SsoParamUserPassword.Text = param.value.Value;
						}
						password_visibility = Visibility.Visible;
					}
				}
				SsoParamUserName.Visibility = username_visibility;
				SsoParamUserPassword.Visibility = password_visibility;
			}
		}
		else
		{
			AdvancedSettingsArea.Visibility = Visibility.Collapsed;
			BrowserSelectionButton.Visibility = Visibility.Collapsed;
			SsoParamUserName.Visibility = Visibility.Collapsed;
			SsoParamUserPassword.Visibility = Visibility.Collapsed;
		}
		ChangeAutoSubmitButton();
	}


	/// <summary>
	/// BasicAuthEnableSettingを押したとき
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnClickBasicAuthEnableSetting(object sender, RoutedEventArgs e)
	{
		ChangeSettingMode();
    }

	/// <summary>
	/// AdvancedParameterEditButton
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnClickOpenAdvancedViewButton(object sender, RoutedEventArgs e)
	{
		//from simple mode to advanced mode
		if(AdvancedStatusIcon.Visibility == Visibility.Collapsed)
		{
			// Switching from simple to advanced replaces the parameter list with two parameters
			// built from the fields.
			viewModel.ClearParams();

			CoreParam userName = CoreParam.CreateParamUserName(SsoParamUserName.Text);
			viewModel.AddCoreParam(userName);
			CoreParam userPassword = CoreParam.CreateParamUserPassword(SsoParamUserPassword.Text);
			viewModel.AddCoreParam(userPassword);
		}
		else //save advanced to parameters
		{
			// Already advanced: field edits are copied into the first matching user-name and
			// password parameters, and the loop stops once both are done or both fields are
			// hidden.
			bool isUpdatedUserName = (SsoParamUserName.Visibility == Visibility.Visible);
			bool isUpdatedPassword = (SsoParamUserPassword.Visibility == Visibility.Visible);

			foreach(SsoWebViewModel.Param param in viewModel.parameters)
			{
				if((param.action_type.Value == SsoWebConstants.ACTION_TYPE.Username) && isUpdatedUserName)
                {
					isUpdatedUserName = false;
					if(param.value.Value != SsoParamUserName.Text)
					{
						param.value.Value = SsoParamUserName.Text;
					}
				}
                else if((param.action_type.Value == SsoWebConstants.ACTION_TYPE.Password) && isUpdatedPassword)
                {
                    isUpdatedPassword = false;
                    if(param.value.Value != SsoParamUserPassword.Text)
                    {
                        param.value.Value = SsoParamUserPassword.Text;
                    }
                }

				if(!isUpdatedUserName && !isUpdatedPassword)
				{
					break;
				}
			}
		}

		// The dialog edits the view model in place; on cancel the fields are not refreshed, but
		// the copying above stays in the view model.
		SsoWebAdvancedView wnd = new SsoWebAdvancedView(viewModel);
		wnd.Owner = MainWindow.GetWindow();
		if(wnd.ShowDialog() == false) return;

		// Emptied so ChangeSettingMode(InputForm) refills them from the edited parameters; if none
		// remain, simple mode shows both fields empty.
		SsoParamUserName.Text = string.Empty;
		SsoParamUserPassword.Text = string.Empty;

		if(viewModel.HasParams())
		{
			ChangeSettingMode(SSO_TYPE.InputForm);
			return;
		}
		else
		{
			ChangeSettingMode(SSO_TYPE.InputSimpleForm);
			return;
		}
	}

	/// <summary>
	/// Jsonメッセージをデコードしてパラメータに反映させる
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnPreviewMouseLeftUpBrowserSelectionButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		// Acts only when the release happens over the still-pressed button.
		Button? button = e.Source as Button;

        if(button?.IsPressed != true)
			return;

		// Reset mouse pos
		MouseCtrl.DownLeftButton();

		// Stays empty if selection throws, and is still passed to ApplyFromJsonMessage below.
		string json_message = string.Empty;
		var state = MainWindow.GetWindowState();
		// The window is minimized during browser selection; the finally block restores the saved
		// state, releases the left button and reactivates the window whether or not selection
		// throws.
		MainWindow.SetWindowState(WindowState.Minimized);

		try
		{
			SpuitCtrl spuit = new SpuitCtrl(this);
			json_message = spuit.DoBrowserSelection(sender);
		}
		catch(Exception ex)
		{
			// Selection errors are only traced.
			Trace.WriteLine(ex.Message, "DoBrowserSelection");
		}
		finally
		{
			MouseCtrl.UpLeftButton();
			// Mouse up event don't occur if window state is minimize
			MainWindow.SetWindowState(state);
			MainWindow.ActivateWindow();
		}

		// The display mode is refreshed only when ApplyFromJsonMessage applied a message. It then
		// follows HasParams: advanced when parameters exist, simple when they do not.
		if(viewModel.ApplyFromJsonMessage(json_message) == true)
		{
			if(viewModel.HasParams())
			{
				ChangeSettingMode(SSO_TYPE.InputForm);
				return;
			}
			else
			{
				ChangeSettingMode(SSO_TYPE.InputSimpleForm);
				return;
			}
		}
	}

	/// <summary>
	/// Collapsing the advanced icon is what makes OK and ChangeAutoSubmitButton treat the page as
	/// simple mode.
	/// </summary>
	private void ShowDefaultUserNameAndPasswordField()
	{
		AdvancedStatusIcon.Visibility = Visibility.Collapsed;
		SsoParamUserName.Visibility = Visibility.Visible;
		SsoParamUserName.ParamLabel = PwdMgrCsCore.Data.SsoDef.SSO_PARAM_LABEL_USERNAME;
		SsoParamUserPassword.Visibility = Visibility.Visible;
		SsoParamUserPassword.ParamLabel = PwdMgrCsCore.Data.SsoDef.SSO_PARAM_LABEL_USERPASSWORD;
	}

	/// <summary>
	/// All three checks run without stopping early, so every invalid field gets its error style in
	/// one pass.
	/// </summary>
	private bool IsSsoValid()
	{
        bool valid = true;

        if(WebSsoData.IsUrlValid(SsoURL.Text))
        {
            SsoURL.IsErrorStyle = false;
        }
        else
        {
            SsoURL.IsErrorStyle = true;
            valid = false;
        }

        if(WebSsoData.IsNameValid(SsoName.Text))
        {
            SsoName.IsErrorStyle = false;
        }
        else
        {
            SsoName.IsErrorStyle = true;
            valid = false;
        }

        if(WebSsoData.IsDescriptionValid(SsoComment.Text))
        {
            SsoComment.IsErrorStyle = false;
        }
        else
        {
            SsoComment.IsErrorStyle = true;
            valid = false;
        }

        return valid;
	}

	private bool IsBasicSettingValid()
	{
		// Basic auth uses the same rules as simple form mode.
		return IsSimpleSettingValid();

	}

	private bool IsSimpleSettingValid()
	{
        bool valid = true;

		// Both parameter checks run even after a failure so each field's error style is updated.
		if(IsSsoValid() == false) valid = false;
		if(IsSimpleSettingParamValid(SsoParamUserName) == false) valid = false;
		if(IsSimpleSettingParamValid(SsoParamUserPassword) == false) valid = false;

		SwitchShowValidationErrorMessage(valid);

 		return valid;
	}

	private bool IsSimpleSettingParamValid(ParamTextBox ctl)
	{
        string value = ctl.Text;
        // An empty value is accepted and clears the error style.
        if(string.IsNullOrEmpty(value))
		{
            ctl.IsErrorStyle = false;
            return true;
		}

        if(WebSsoData.SsoSettings.Param.IsValueValid(value))
        {
            ctl.IsErrorStyle = false;
            return true;
        }

        ctl.IsErrorStyle = true;
		return false;
	}

	private bool IsAdvancedSettingValid()
	{
		// Advanced mode checks only URL, name and description; the parameter fields are not
		// validated.
		bool valid = IsSsoValid();
		SwitchShowValidationErrorMessage(valid);
		return valid;
	}

	private void SwitchShowValidationErrorMessage(bool is_valid)
	{
		// Shows the warning when any check failed and hides it otherwise.
		if(is_valid)
		{
			WarnValidationError.Visibility = Visibility.Collapsed;
        }
		else
		{
			WarnValidationError.Visibility = Visibility.Visible;
        }
	}

	/// <summary>
	/// Both handler types share the routed-event signature the button handlers pass through.
	/// </summary>
	public delegate void CancelEventHandler(object sender, RoutedEventArgs e);
	public delegate void EditEventHandler(object sender, RoutedEventArgs e);

}
