/*
 * Builds a page for registering a Windows-application single sign-on entry: a name, comment and
 * icon, the rules for matching the target window (type, title, subtitle, process name and match
 * condition), and a list of input parameters. The user points at a running window with
 * WindowSearchView, and the native InspectApplication call returns JSON whose AppSso result
 * ReadInspectAppSso loads into the fields and into ssoParams. The first user-name and first
 * password parameters in that list are mirrored in two edit fields, and MergeUserNameOrPwdParam
 * copies edits back into them before the list is cloned for the OK result, handed to the advanced
 * dialog or serialized for inspection. OK validates every field and raises OnCreateEvent with a
 * new SsoAppListItem in e.Source. A 500 ms thread-pool timer highlights the current parameter's
 * target in the external window; it is stopped during window picking and when the page unloads.
 * InitPage must be called to reset the page before each reuse.
 */
using Microsoft.Win32;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoApp.WindowSearch;
using PwdMgrSettings.Properties;
using PwdMgrSettings.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static PwdMgrSettings.Pages.SsoApp.WindowSearch.NativesUser32;

namespace PwdMgrSettings.Pages.SsoApp
{
   /// <summary>
   /// SsoWinAppPageNew.xaml の相互作用ロジック
   /// </summary>
   public partial class SsoWinAppPageNew : System.Windows.Navigation.PageFunction<string>
   {
      /// <summary>
      /// Raised by OK with the new SsoAppListItem placed in e.Source; while no handler is attached,
      /// OK does nothing at all.
      /// </summary>
      public event CreateEventHandler? OnCreateEvent;
      public delegate void CreateEventHandler(object sender, RoutedEventArgs e);

      /// <summary>
      /// Raised by Cancel with the click's own arguments; while no handler is attached, Cancel does
      /// nothing.
      /// </summary>
      public event CancelEventHandler? OnCancelEvent;
      public delegate void CancelEventHandler(object sender, RoutedEventArgs e);

      /// <summary>
      /// Image loaded from the file dialog and stored as icon_image on OK; it stays null while the
      /// default icon is shown.
      /// </summary>
      private BitmapImage? iconImage = null;
      /// <summary>
      /// Captured from the XAML image in the constructor so that InitPage can put the default icon
      /// back.
      /// </summary>
      private ImageSource? defaultIcon = null;
      /// <summary>
      /// Set by text, radio, type, icon and advanced-dialog changes, and cleared only by InitPage;
      /// it is public so the page's owner can read it.
      /// </summary>
      public bool IsEdited = false;
      /// <summary>
      /// Handle of the window the settings were taken from; zero means none has been picked. A type
      /// change looks it up again when IsWindow reports that it is gone.
      /// </summary>
      private nint _selectedWindow = IntPtr.Zero;
      /// <summary>
      /// Working parameter list: usernameParam and passwordParam point at its elements, so the
      /// identity checks in MergeUserNameOrPwdParam depend on those references staying in this
      /// list.
      /// </summary>
      private ObservableCollection<AppSsoData.Param> ssoParams = new ObservableCollection<AppSsoData.Param>();
      private object lockobj = new object();
      /// <summary>
      /// Target window handle cached by the draw timer; it is looked up again from the serialized
      /// inspection data whenever IsWindow rejects it.
      /// </summary>
      private nint currentHWnd = IntPtr.Zero;
      /// <summary>
      /// Null while stopped; StopDrawTimer disposes it and clears any drawn rectangles.
      /// </summary>
      private System.Threading.Timer? drawTimer = null;
      /// <summary>
      /// Last successful inspection result; once it is set, CreateInspectData returns it as is
      /// instead of building new data from the fields.
      /// </summary>
      private AppSso? inspectAppSso = null;
      /// <summary>
      /// Parameter whose target the timer highlights; previousParam remembers the last one drawn so
      /// old rectangles are cleared when the highlighted parameter changes.
      /// </summary>
      private AppSsoData.Param? currentParam = null;
      private AppSsoData.Param? previousParam = null;
      /// <summary>
      /// First parameter in ssoParams that IsParamUserName accepts; its text is what
      /// SsoParamUserName shows and edits. passwordParam plays the same role for the password
      /// field.
      /// </summary>
      private AppSsoData.Param? usernameParam = null;
      private AppSsoData.Param? passwordParam = null;

      /// <summary>
      /// Integer type of the last inspection, or -1 when none has run; used to skip repeated
      /// inspections and to restore the combo box when no window is found.
      /// </summary>
      private int _previousType = -1;

      /// <summary>
      /// Wires the load, unload and field-button handlers, fills the type list and checks the
      /// prefix condition by default.
      /// </summary>
      public SsoWinAppPageNew()
      {
         InitializeComponent();
         this.Loaded += Page_Loaded;
         this.Unloaded += Page_Unloaded;

         this.defaultIcon = SsoIconImage.Source;
         this.SsoParamUserName.OnClickButton1Event += this.OnClickParamUserNameSelectionButton;
         this.SsoParamUserPassword.OnClickButton1Event += this.OnClickParamUserPasswordSettingsButton;

         this.SsoParamType.ItemsSource = SsoAppConstants.TypeList;
         this.SsoParamConditionPrefix.IsChecked = true;
      }

      /// <summary>
      /// Hides the whole page while logged in offline; nothing else is set up here.
      /// </summary>
      private void Page_Loaded(object sender, RoutedEventArgs e)
      {
         //オフラインでは未サポートなので隠す。
         if( SettingsCtrl.GetInstance().IsOfflineLoggedIn)
         {
            this.Visibility= Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Stops the timer, which also clears the rectangles drawn on the external window, so
      /// highlighting ends when the page leaves.
      /// </summary>
      private void Page_Unloaded(object sender, RoutedEventArgs e)
      {
         this.StopDrawTimer();
      }

      /// <summary>
      /// Resets the page to a blank new entry; enableCancel shows or hides Cancel, and notFocus
      /// skips focusing the name field.
      /// </summary>
      public void InitPage(bool enableCancel, bool notFocus = false)
      {
         this.usernameParam = null;
         this.passwordParam = null;

         this.CancelButton.IsEnabled = enableCancel;
         this.CancelButton.Visibility = enableCancel ? Visibility.Visible : Visibility.Collapsed;

         this.SsoIconImage.Source = this.defaultIcon;
         this.SsoName.Text = string.Empty;
         this.SsoComment.Text = string.Empty;
         this.iconImage = null;
         this.SsoParamTitle.Text = string.Empty;
         this.SsoParamSubTitle.Text = string.Empty;
         this.SsoParamProcName.Text = string.Empty;
         this.ssoParams.Clear();
         // Both references were just nulled, so these calls empty and collapse the user-name and
         // password fields.
         this.SetUserNameParam(usernameParam);
         this.SetUserPasswordParam(passwordParam);
         this.SsoName.IsErrorStyle = false;
         this.SsoParamTitle.IsErrorStyle = false;
         this.SsoParamSubTitle.IsErrorStyle = false;
         this.SsoParamProcName.IsErrorStyle = false;
         this.SsoComment.IsErrorStyle = false;
         this.WarnValidationError.Visibility = Visibility.Collapsed;

         this._selectedWindow = IntPtr.Zero;
         this._previousType = -1;
         this.inspectAppSso = null;

         // With SelectedValue null, the type-change handler returns before doing any work, so
         // clearing the selection starts no inspection.
         this.SsoParamType.SelectedIndex = -1;
         this.AdvancedParameterEditButton.IsEnabled = false;
         this.SsoParamSubTitleSpuitButton.IsEnabled = false;
         // Back to the default condition; its Checked handler sets the labels again.
         this.SsoParamConditionPrefix.IsChecked = true;

         // IsEdited is reset last so that handlers fired by the resets above, such as the
         // condition radio handler that marks the page edited, do not leave a blank page flagged
         // as changed.
         this.IsEdited = false;
         if (!notFocus)
         {
            this.SsoName.SetFocus();
         }
      }

      private void OnChangedTextBox(object sender, RoutedEventArgs e)
      {
         this.IsEdited = true;
      }

      /// <summary>
      /// /アイコン画像設定ボタン押下
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickIconImage(object sender, RoutedEventArgs e)
      {
         // Cancelling the dialog keeps the current icon; if the file cannot be loaded as an image,
         // the exception is swallowed and the previous icon stays.
         var dialog = new OpenFileDialog();
         dialog.Title = Properties.Resources.RcStrImageSelectionDlgTitle;
         dialog.DefaultExt = ".png";
         dialog.Filter = Properties.Resources.RcStrImageSelectionDlgExt;

         if (dialog.ShowDialog() != true)
         {
            return;
         }
         try
         {
            this.iconImage = new BitmapImage(new Uri(dialog.FileName));
            this.ChangeIconImage(this.iconImage);
         }
         catch
         {
         }
      }

      /// <summary>
      /// Shows the chosen image at full opacity and marks the page edited; a null image is ignored.
      /// </summary>
      private void ChangeIconImage(BitmapImage image)
      {
         if (image != null)
         {
            this.SsoIconImage.Source = image;
            this.SsoIconImage.Opacity = 1.0;
            this.IsEdited = true;
         }
      }

      /// <summary>
      /// 進捗表示なしの検査用データを作成する。
      /// 主に、外部ウィンドウレベルの検査用。
      /// </summary>
      /// <returns></returns>
      private AppSso? CreateInspectData()
      {
         // A cached inspection result wins over the fields; otherwise a throwaway AppSsoData is
         // built from the current fields, converted with AppSso.FromAppSsoData, and on any
         // exception the error is traced and null is returned.
         if (this.inspectAppSso != null)
         {
            return this.inspectAppSso;
         }

         try
         {
            var item = new AppSsoData();
            item.name = this.SsoName.Text;
            var type = this.SsoParamType.SelectedValue;
            // With no type selected yet, EXTERNAL_APP is assumed so the data can still be built.
            if (type == null)
            {
               type = AppSsoData.SETTING_TYPE.EXTERNAL_APP;
            }
            item.settings.type = (AppSsoData.SETTING_TYPE)type;
            item.settings.title = this.SsoParamTitle.Text;
            // The subtitle is carried only for types other than EXTERNAL_APP, matching when its
            // input area is visible.
            if (IsSubtitleEnabled())
            {
               item.settings.subtitle = this.SsoParamSubTitle.Text;
            }
            item.settings.proc_name = this.SsoParamProcName.Text;

            // Maps the radio buttons to a condition: include gives CONTAIN, prefix gives PREFIX,
            // and anything else gives SAME.
            if (this.SsoParamConditionInclude.IsChecked == true)
            {
               item.settings.condition = AppSsoData.SETTIONG_CONDITION.CONTAIN;
            }
            else if (this.SsoParamConditionPrefix.IsChecked == true)
            {
               item.settings.condition = AppSsoData.SETTIONG_CONDITION.PREFIX;
            }
            else
            {
               item.settings.condition = AppSsoData.SETTIONG_CONDITION.SAME;
            }

            // Edits in the two mirrored fields are written back before each parameter is cloned,
            // so the clones carry the current user name and password.
            foreach (var param in this.ssoParams)
            {
               MergeUserNameOrPwdParam(param);
               item.param.Add(param.Clone());
            }

            return AppSso.FromAppSsoData(item);
         }
         catch(Exception e)
         {
            System.Diagnostics.Trace.WriteLine(e.Message,nameof(CreateInspectData));
            return null;
         }
      }

      /// <summary>
      /// Builds the final entry from the fields. The cast of the selected type is safe only because
      /// IsValid fails while no type is selected.
      /// </summary>
      private void OnClickOkButton(object sender, RoutedEventArgs e)
      {
         //選択中に呼び出される場合があるので、この場合何もしない
         if (this.OnCreateEvent == null)
         {
            return;
         }
         // IsValid also sets the error styles and the warning banner, so an invalid form shows
         // what to fix and raises no event.
         if (!this.IsValid())
         {
            return;
         }

         var item = new AppSsoData();
         item.enabled = true;
         item.name = this.SsoName.Text;
         item.description = this.SsoComment.Text;
         item.icon_image = this.iconImage;
         item.settings.type = (AppSsoData.SETTING_TYPE)this.SsoParamType.SelectedValue;
         if (this.SsoParamConditionInclude.IsChecked == true)
         {
            item.settings.condition = AppSsoData.SETTIONG_CONDITION.CONTAIN;
         }
         else if (this.SsoParamConditionPrefix.IsChecked == true)
         {
            item.settings.condition = AppSsoData.SETTIONG_CONDITION.PREFIX;
         }
         else
         {
            item.settings.condition = AppSsoData.SETTIONG_CONDITION.SAME;
         }
         item.settings.title = this.SsoParamTitle.Text;
         if (IsSubtitleEnabled())
         {
            item.settings.subtitle = this.SsoParamSubTitle.Text;
         }
         item.settings.proc_name = this.SsoParamProcName.Text;

         foreach (var param in this.ssoParams)
         {
            MergeUserNameOrPwdParam(param);
            item.param.Add(param.Clone());
         }
         // Update time is stored as Unix seconds.
         item.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
         var newitem = new SsoAppListItem(item);
         // The routed arguments are reused to carry the new list item to the OnCreateEvent
         // handler.
         e.Source = newitem;
         this.OnCreateEvent(sender, e);
      }

      private void OnClickCancelButton(object sender, RoutedEventArgs e)
      {
         //選択中に呼び出される場合があるので、この場合何もしない
         if (this.OnCancelEvent == null)
         {
            return;
         }

         this.OnCancelEvent(sender, e);
      }

      /// <summary>
      /// 詳細条件設定用ラジオボタンの押下
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickConditionRadio(object sender, RoutedEventArgs e)
      {
         // Any condition click marks the page edited and relabels both match fields with the
         // condition's name, e.g. the window title label followed by the prefix text in
         // parentheses when prefix is checked.
         IsEdited = true;

         if (this.SsoParamConditionInclude.IsChecked == true)
         {
            this.SsoParamTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowTitle +
              " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
            this.SsoParamSubTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowSubTitle +
              " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
         }
         else if (this.SsoParamConditionPrefix.IsChecked == true)
         {
            this.SsoParamTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowTitle +
              " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
            this.SsoParamSubTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowSubTitle +
              " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
         }
         else
         {
            this.SsoParamTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowTitle +
              " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionSame + " )";
            this.SsoParamSubTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowSubTitle +
              " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionSame + " )";
         }
      }

      /// <summary>
      /// 高度なパラメータ設定ボタン押下
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickOpenAdvancedViewButton(object sender, RoutedEventArgs e)
      {
         // The advanced view needs a type, so it is unavailable until one is selected.
         if (this.SsoParamType.SelectedValue == null)
         {
            return;
         }

         //バックアップ
         foreach (var param in this.ssoParams)
         {
            MergeUserNameOrPwdParam(param);
         }

         var type = (AppSsoData.SETTING_TYPE)this.SsoParamType.SelectedValue;
         var dlg = new SsoAppAdvancedView();
         // The dialog receives the live ssoParams collection, along with cached or freshly built
         // inspection data and the picked window handle.
         dlg.Init(this.ssoParams, type, this.CreateInspectData(), this._selectedWindow);
         dlg.Owner = MainWindow.GetWindow();
         var result = dlg.ShowDialog();
         // Only an explicit false result discards the dialog; any other result is treated as
         // accepted.
         if (result == false)
         {
            return;
         }

         this.IsEdited = true;
         //利用者名とパスワードで拾ったものを登録しなおす。
         this.usernameParam = null;
         this.passwordParam = null;
         // The cached inspection's Params are rebuilt from the edited list, so the highlight timer
         // and later inspections use the new parameters.
         if (this.inspectAppSso != null)
         {
            this.inspectAppSso.Params.Clear();
         }
         foreach (var param in this.ssoParams)
         {
            if (this.usernameParam == null && param.IsParamUserName())
            {
               this.usernameParam = param;
            }
            else if (this.passwordParam == null
                && param.IsParamUserPassword())
            {
               this.passwordParam = param;
            }

            if (this.inspectAppSso != null)
            {
               this.inspectAppSso.Params.Add(AppSso.Param.FromAppSsoData(param, (AppSsoData.SETTING_TYPE)type));
            }
         }

         SetUserNameParam(this.usernameParam);
         SetUserPasswordParam(this.passwordParam);
      }

      /// <summary>
      /// 利用者名編集フィールドの選択ボタン押下
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickParamUserNameSelectionButton(object sender, RoutedEventArgs e)
      {
         // The picker is shown only when it has entries; a confirmed choice fills both the user
         // name and the password, and the window is closed either way.
         var userListWindow = new UserListWindow(UserListWindow.Type.SsoApp);
         userListWindow.Owner = App.Current.MainWindow;
         if (userListWindow.Count > 0)
         {
            if (userListWindow.ShowDialog() == true)
            {
               this.SsoParamUserName.Text = userListWindow.SelectedUserName;
               this.SsoParamUserPassword.Text = userListWindow.SelectedPassword;
            }
         }
         userListWindow.Close();
      }

      /// <summary>
      /// パスワード編集フィールドのランダムパスワードジェネレートボタン押下
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
      {
         // A generated password replaces the password field only when the generator dialog is not
         // cancelled.
         var randPwdGeneratorWindow = new RandPwdGeneratorWindow();
         randPwdGeneratorWindow.Owner = App.Current.MainWindow;
         if (randPwdGeneratorWindow.ShowDialog() == false)
         {
            return;
         }
         this.SsoParamUserPassword.Text = randPwdGeneratorWindow.GetPassword();
      }

      /// <summary>
      /// アプリケーション種別変更。
      /// Inspect動作を行うので、処理がモーダレス。
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnChangedSsoParamType(object sender, SelectionChangedEventArgs e)
      {
         // Runs again each time code sets SelectedValue, including the revert below and
         // ReadInspectAppSso; the early returns keep those calls from starting another inspection.
         System.Diagnostics.Trace.WriteLine(nameof(OnChangedSsoParamType), nameof(SsoWinAppPageNew));
         if (this.SsoParamType.SelectedValue == null)
         {
            return;
         }
         this.IsEdited = true;

         this.AdvancedParameterEditButton.IsEnabled = true;
         this.SsoParamSubTitleSpuitButton.IsEnabled = true;

         WaitView waitView = new WaitView();
         waitView.Owner = MainWindow.GetWindow();

         // SelectedValue is an enum; it is converted to int here so it can be compared with
         // _previousType and passed to the native call.
         int type = (int)this.SsoParamType.SelectedValue;

         if (this.IsSubtitleEnabled())
         {
            SsoParamSubTitleArea.Visibility = Visibility.Visible;
         }
         else
         {
            SsoParamSubTitleArea.Visibility = Visibility.Collapsed;
         }

         // Before any window has been picked and inspected, a type choice only updates the buttons
         // and the subtitle area.
         if (this._selectedWindow == IntPtr.Zero && this._previousType == -1)
         {
            //新規登録時の最初の動作の場合はリターン。
            return;
         }

         // ReadInspectAppSso sets _previousType before setting the combo box, so when the two
         // values agree its own change stops here.
         if (this._previousType == type)
         {
            //同じ場合は何もしない。
            return;
         }

         try
         {
            //少し待たないと 画面表示が止まる
            waitView.Show();

            //このタイミングでもう一度最新化する。
            if (IsWindow(this._selectedWindow) == false)
            {
               try
               {
                  string jsonstr = JsonHelper.Serialize(this.CreateInspectData());
                  this._selectedWindow = Natives.FindAutoInputTargetWindow(jsonstr);
               }
               catch(Exception e2)
               {
                  System.Diagnostics.Trace.WriteLine(e2.Message, "SelectedWindow");
                  this._selectedWindow = IntPtr.Zero;
               }
            }
            // Without a target window, the previous type is put back (which re-enters this handler
            // and stops at the equality check) and an error is shown.
            if (this._selectedWindow == IntPtr.Zero)
            {
               waitView.Close();
               //元に戻す処理
               this.SsoParamType.SelectedValue = (AppSsoData.SETTING_TYPE)this._previousType;
               MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RsStrErrorMsgWindowNotFound);
               return;
            }

            // If the native inspection finishes in under 500 ms, a fixed 500 ms sleep follows,
            // e.g. a 120 ms call keeps the wait view up for about 620 ms.
            var startt = DateTime.Now;
            var reststr = Natives.InspectApplicationByType(this._selectedWindow, Setting.GetSettingJson(), type);
            var endt = DateTime.Now;
            var diffms = (endt - startt).TotalMilliseconds;
            if (diffms < 500)
            {
               //インジケータが消えないとおかしいので
               System.Threading.Thread.Sleep(500);
            }

            // An empty reply ends quietly; the finally block still closes the wait view.
            if (string.IsNullOrEmpty(reststr))
            {
               return;
            }
            // A reply carrying an Sso object becomes the cached inspection and is loaded into the
            // page; otherwise its Error text is shown.
            var retdata = JsonHelper.Deserialize<InepectData>(reststr);

            //読み直し
            if (retdata.Sso != null)
            {
               this.inspectAppSso = retdata.Sso;
               this.ReadInspectAppSso(retdata.Sso);
            }
            else
            {
               MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RsStrErrorMsgFailedToGetAppInfo, retdata.Error);
            }
         }
         catch (Exception e2)
         {
            System.Diagnostics.Trace.WriteLine(e2.Message);
            return;
         }
         finally
         {
            // Closing the wait view may fail and is ignored; the main window is then raised to the
            // foreground in every case.
            try
            {
               waitView.Close();
            }
            catch
            {
            }
            this.MoveTop();
         }
      }

      /// <summary>
      /// 画面指定ボタン動作
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickSelectionButton(object sender, RoutedEventArgs e)
      {
         // Picking a window minimizes the main window so the user can point at the target,
         // inspects the chosen window, and reloads the page from the result.
         System.Diagnostics.Trace.WriteLine(nameof(OnClickSelectionButton), nameof(SsoWinAppPageNew));
         WindowState prevStatus = MainWindow.GetWindowState();
         WaitView waitView = new WaitView();
         waitView.Owner = MainWindow.GetWindow();

         //描画タイマー止める。
         this.StopDrawTimer();

         try
         {
            // The timer is already stopped, so no rectangles are drawn while the user points.
            MainWindow.SetWindowState(WindowState.Minimized);

            var appsearchdlg = new WindowSearchView(false);
            var result = appsearchdlg.ShowDialog();
            if (result == false)
            {
               return;
            }

            //メッセージリピート抑止
            waitView.Show();
            System.Threading.Thread.Sleep(500);

            // The handle under the pointer when the search dialog closed becomes the inspection
            // target.
            this._selectedWindow = appsearchdlg.GetCurrentPointHwnd();

            // The window state is restored before inspection and again in finally, which also
            // covers the cancel and error paths.
            MainWindow.SetWindowState(prevStatus);

            //InspectAppをCreateViewから呼び出して、設定データを問い合わせする
            var startt = DateTime.Now;
            // Unlike the type-change path, no type is given here; the returned settings decide the
            // type.
            var reststr = Natives.InspectApplication(this._selectedWindow, Setting.GetSettingJson());
            var endt = DateTime.Now;
            var diffms = (endt - startt).TotalMilliseconds;
            // Same 500 ms minimum wait-view time as the type-change path.
            if (diffms < 500)
            {
               //インジケータが消えないとおかしいので
               System.Threading.Thread.Sleep(500);
            }

            if (string.IsNullOrEmpty(reststr))
            {
               return;
            }
            var retdata = JsonHelper.Deserialize<InepectData>(reststr);
            //読み直し
            if (retdata.Sso != null)
            {
               this.inspectAppSso = retdata.Sso;
               this.ReadInspectAppSso(retdata.Sso);
            }
            else
            {
               MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RsStrErrorMsgFailedToGetAppInfo, retdata.Error);
            }
         }
         catch (Exception e2)
         {
            System.Diagnostics.Trace.WriteLine(e2.Message, nameof(OnClickSelectionButton));
            return;
         }
         finally
         {
            // This runs on every exit, including cancel, so the draw timer is always started again
            // afterwards.
            MainWindow.SetWindowState(prevStatus);
            MainWindow.ActivateWindow();
            try
            {
               waitView.Close();
            }
            catch
            {
            }

            //描画タイマー再開
            this.StartDrawTimer();
         }
      }

      /// <summary>
      /// 描画タイマー開始
      /// </summary>
      private void StartDrawTimer()
      {
         // Creates a new timer that fires at once and then every 500 ms; the callback runs on a
         // thread-pool thread, not the UI thread.
         System.Threading.TimerCallback tmCallback = new System.Threading.TimerCallback(this.drawTimer_Tick);
         //描画タイマー開始
         this.drawTimer = new System.Threading.Timer(tmCallback, null, 0, 500);
      }
      /// <summary>
      /// 描画タイマー止める
      /// </summary>
      private void StopDrawTimer()
      {
         // Rectangles are cleared only when a timer existed, so a repeated stop does nothing.
         if (this.drawTimer != null)
         {
            this.drawTimer.Dispose();
            this.drawTimer = null;
            Natives.ClearRectangles();
         }

      }
      /// <summary>
      /// Each tick re-serializes inspectAppSso so any edits to its parameters are used, checks the
      /// cached window handle, and draws the rectangle for currentParam at its position in
      /// ssoParams; with no current parameter, it clears the rectangles once.
      /// </summary>
      private void drawTimer_Tick(object? sender)
      {
         var param = this.currentParam;
         if (param != null)
         {
            if (this.previousParam != param)
            {
               // A change of highlighted parameter wipes the old rectangle before the new one is
               // drawn.
               Natives.ClearRectangles();
            }
            this.previousParam = param;
            //都度、configの設定を書き換える
            string jsonstr = JsonHelper.Serialize(this.inspectAppSso);
            if (IsWindow(this.currentHWnd) == false)//ハンドルが無効になっていないかチェック
            {
               this.currentHWnd = Natives.FindAutoInputTargetWindow(jsonstr);
            }

            if (this.currentHWnd != IntPtr.Zero)
            {
               // IndexOf gives -1 when the parameter is not in the list, and that value is passed
               // to the draw call as is.
               int index = this.ssoParams.IndexOf(param);
               Natives.DrawTargetRectangle(jsonstr, this.currentHWnd, index);
            }
         }
         else
         {
            if (this.previousParam != null)
            {
               Natives.ClearRectangles();
               this.previousParam = null;
            }
         }
      }

      /// <summary>
      /// メインウィンドウのZ値を最前面へ(もどす)
      /// </summary>
      private void MoveTop()
      {
         // Gets the native handle of the main window through its HwndSource; if the window has no
         // HwndSource, nothing is moved.
         var presentationSource = PresentationSource.FromVisual(MainWindow.GetWindow());
         var wnd = presentationSource as System.Windows.Interop.HwndSource;
         if (wnd != null)
         {
            var h = wnd.Handle;
            Natives.MoveToForeground(h);
         }
      }

      /// <summary>
      /// 進捗表示無し検査から検査結果受け取った場合の処理
      /// </summary>
      /// <param name="inspectData"></param>
      private void ReadInspectAppSso(AppSso? inspectData)
      {
         // Loads an inspection result into the fields and rebuilds ssoParams; a null result
         // changes nothing.
         if (inspectData == null)
         {
            return;
         }
         this.usernameParam = null;
         this.passwordParam = null;
         // Set before SelectedValue so the type-change handler sees the same type and does not
         // inspect again.
         this._previousType = inspectData.Settings.Type;
         var settings = inspectData.Settings.ParseToAppSsoData();
         this.SsoParamType.SelectedValue = settings.type;
         this.SsoParamProcName.Text = settings.proc_name;
         this.SsoParamTitle.Text = settings.title;
         // Condition to radio mapping: CONTAIN checks include, PREFIX checks prefix, and any other
         // value checks same.
         if (settings.condition == AppSsoData.SETTIONG_CONDITION.CONTAIN)
         {
            this.SsoParamConditionInclude.IsChecked = true;
         }
         else if (settings.condition == AppSsoData.SETTIONG_CONDITION.PREFIX)
         {
            this.SsoParamConditionPrefix.IsChecked = true;
         }
         else
         {
            this.SsoParamConditionSame.IsChecked = true;
         }

         // The old parameter list is discarded; each parameter is converted using the type just
         // selected above and is flagged encrypted.
         this.ssoParams.Clear();
         foreach (var p in inspectData.Params)
         {
            var param = p.ParseToAppSsoData((AppSsoData.SETTING_TYPE)this.SsoParamType.SelectedValue);
            param.encrypted = true;
            //暗号化します
            {
               param.value = param.value.Clone();
            }
            this.ssoParams.Add(param);
            // As in the advanced-dialog path, the first user-name match and the first password
            // match become the mirrored fields, and a parameter taken as user name is not tested
            // as password.
            if (this.usernameParam == null
                && param.IsParamUserName())
            {
               this.usernameParam = param;
            }
            else if (this.passwordParam == null
                && param.IsParamUserPassword())
            {
               this.passwordParam = param;
            }
         }

         SetUserNameParam(this.usernameParam);
         SetUserPasswordParam(this.passwordParam);
      }

      /// <summary>
      /// Compares by reference, so only the exact mirrored objects are updated, and their text is
      /// rewritten only when string.Compare reports that it differs from the edit field.
      /// </summary>
      private void MergeUserNameOrPwdParam(AppSsoData.Param param)
      {
         if (this.usernameParam != null
            && this.usernameParam == param)
         {
            //利用者名と同一インスタンスの場合。
            if (string.Compare(this.SsoParamUserName.Text, param.value.GetText()) != 0)
            {
               param.value.SetText(this.SsoParamUserName.Text);
            }
         }
         else if (this.passwordParam != null
            && this.passwordParam == param)
         {
            if (string.Compare(this.SsoParamUserPassword.Text, param.value.GetText()) != 0)
            {
               param.value.SetText(this.SsoParamUserPassword.Text);
            }
         }
      }
      /// <summary>
      /// A null parameter empties and collapses the field; otherwise the field shows the
      /// parameter's current text. SetUserPasswordParam below does the same for the password field.
      /// </summary>
      private void SetUserNameParam(AppSsoData.Param? p)
      {
         if (p == null)
         {
            this.SsoParamUserName.Text = string.Empty;
            this.SsoParamUserName.Visibility = Visibility.Collapsed;
         }
         else
         {
            this.SsoParamUserName.Text = p.value.GetText();
            this.SsoParamUserName.Visibility = Visibility.Visible;
         }
      }
      private void SetUserPasswordParam(AppSsoData.Param? p)
      {
         if (p == null)
         {
            this.SsoParamUserPassword.Text = string.Empty;
            this.SsoParamUserPassword.Visibility = Visibility.Collapsed;
         }
         else
         {
            this.SsoParamUserPassword.Text = p.value.GetText();
            this.SsoParamUserPassword.Visibility = Visibility.Visible;
         }
      }

      /// <summary>
      /// False when no type is selected or the type is EXTERNAL_APP, and true for every other type.
      /// </summary>
      private bool IsSubtitleEnabled()
      {
         if (this.SsoParamType.SelectedValue == null)
         {
            return false;
         }

         var apptype_settings = (AppSsoData.SETTING_TYPE)this.SsoParamType.SelectedValue;
         if (apptype_settings == AppSsoData.SETTING_TYPE.EXTERNAL_APP)
         {
            return false;
         }
         return true;
      }
      /// <summary>
      /// Checks every field without stopping at the first failure, so each invalid field gets its
      /// error style in one pass; the warning banner shows whenever any check fails.
      /// </summary>
      private bool IsValid()
      {
         bool ret = true;
         if (AppSsoData.IsNameValid(this.SsoName.Text))
         {
            this.SsoName.IsErrorStyle = false;
         }
         else
         {
            this.SsoName.IsErrorStyle = true;
            ret = false;
         }

         // Whether the title is valid depends on whether a process name has been entered.
         if (AppSsoData.SsoSettings.IsTitleValid(this.SsoParamTitle.Text,!string.IsNullOrEmpty(this.SsoParamProcName.Text)))
         {
            this.SsoParamTitle.IsErrorStyle = false;
         }
         else
         {
            this.SsoParamTitle.IsErrorStyle = true;
            ret = false;
         }

         if (this.SsoParamType.SelectedValue != null)
         {
            // The combo box shows its error state by swapping between two styles from the page
            // resources, not through IsErrorStyle.
            this.SsoParamType.Style = (Style)this.Resources["StyleParamComboBox"];
         }
         else
         {
            this.SsoParamType.Style = (Style)this.Resources["StyleParamComboBoxError"];
            ret = false;
         }

         // The subtitle is checked only when its area is enabled for the selected type.
         if (this.IsSubtitleEnabled())
         {
            if (AppSsoData.SsoSettings.IsSubTitleValid(this.SsoParamSubTitle.Text))
            {
               this.SsoParamSubTitle.IsErrorStyle = false;
            }
            else
            {
               this.SsoParamSubTitle.IsErrorStyle = true;
               ret = false;
            }
         }

         if (AppSsoData.SsoSettings.IsProcNameValid(this.SsoParamProcName.Text, forceCheck: true))
         {
            this.SsoParamProcName.IsErrorStyle = false;
         }
         else
         {
            this.SsoParamProcName.IsErrorStyle = true;
            ret = false;
         }

         if (AppSsoData.IsDescriptionValid(SsoComment.Text))
         {
            this.SsoComment.IsErrorStyle = false;
         }
         else
         {
            this.SsoComment.IsErrorStyle = true;
            ret = false;
         }
         
         if (ret)
         {
            this.WarnValidationError.Visibility = Visibility.Collapsed;
         }
         else
         {
            this.WarnValidationError.Visibility = Visibility.Visible;
         }
         return ret;
      }

      /// <summary>
      /// サブタイトル取得ボタン
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnClickGetSubTitleButton(object sender, RoutedEventArgs e)
      {
         // Minimizes the main window while TextSearchView, given the selected type as an int,
         // picks a subtitle; any result other than false fills the subtitle. There is no catch
         // here: finally restores the window and restarts the timer, and any exception then
         // propagates.
         if (this.SsoParamType.SelectedValue == null)
         {
            return;
         }


         WindowState prevStatus = MainWindow.GetWindowState();
         //描画タイマー止める。
         this.StopDrawTimer();

         try
         {
            MainWindow.SetWindowState(WindowState.Minimized);

            var searchdlg = new TextSearchView((int)(AppSsoData.SETTING_TYPE)this.SsoParamType.SelectedValue);
            var result = searchdlg.ShowDialog();
            if (result == false)
            {
               return;
            }
            this.SsoParamSubTitle.Text = searchdlg.searchText;
         }
         finally
         {
            MainWindow.SetWindowState(prevStatus);
            MainWindow.ActivateWindow();
            //描画タイマー再開
            this.StartDrawTimer();
         }
      }

      /// <summary>
      /// Marks Tab as handled on combo box items so pressing Tab does not select the item.
      /// </summary>
      private void ComboBoxItem_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         //Tabキーで選択された場合の処理防止
         if(e.Key == Key.Tab)
         {
           e.Handled = true;
         }
      }
   }
}
