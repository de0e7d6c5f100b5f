/*
 * Shows a QR code for signing a chosen user in and checks the six-digit PIN typed back against it.
 * Init stores the user name. Each load fetches that user's authenticators through QRAuthCtrl and
 * lists them in a combo box when there are two or more. CreateQRCode then draws a code built from
 * the device, a fresh random PIN and its Unix-seconds expiry, and a DispatcherTimer or a device
 * change redraws it with a new PIN. Once all six PIN boxes are filled, DoLogin compares the entry
 * with the stored PIN, raises OnOkEvent or (after too many failures) OnCancelEvent, and writes the
 * outcome to the Windows event log.
 */
using PwdMgrAuthenticator.Data;
using PwdMgrAuthenticator.Properties;

using PwdMgrCsCore.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.Windows.Compatibility;

namespace PwdMgrAuthenticator.Pages
{
    public partial class QRAuthPage : Page
    {
        // PIN有効期限
        private string nowPin;
        /// <summary>
        /// Unix time in seconds after which nowPin is no longer accepted; it is zero after a load
        /// until CreateQRCode sets it.
        /// </summary>
        private long nowExpiration;
        /// <summary>
        /// Wrong PINs entered against the current QR code; CreateQRCode resets it, so each new PIN
        /// gets its own MAX_PIN_TRY_COUNT attempts.
        /// </summary>
        private int errorCount;
        private readonly int MAX_PIN_TRY_COUNT = 5;
        /// <summary>
        /// Used both as the PIN lifetime and as the QR redraw interval, so a new code appears about
        /// when the old PIN expires.
        /// </summary>
        private readonly int MAX_PIN_EXPIRATION_SEC = 300;
        // 認証器
        private List<DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance> authenticators;
        // 認証に成功したユーメーザー
        private string selectedUsername;
        /// <summary>
        /// Response body from the authenticator lookup, kept only when the lookup succeeded; it is
        /// emptied on Init, on each load and on unload.
        /// </summary>
        private string selectedUserInfo;
        /// <summary>
        /// Items of the device combo box; filled only when the user has two or more authenticators.
        /// </summary>
        public List<DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance> DeviceList { get; set; }
        // 一定秒でQRコードを更新するタイマー
        private DispatcherTimer _timer;

        // QRコード
        private static BarcodeWriter qrcode = null;

        // イベント
        public delegate void OkEventHandler(object sender, RoutedEventArgs e);
        public delegate void CancelEventHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Raised with null sender and arguments once a correct, unexpired PIN is entered.
        /// </summary>
        public event OkEventHandler OnOkEvent;
        /// <summary>
        /// Raised after too many wrong PINs or when a QR code can't be built; the cancel button
        /// path passes on its own sender.
        /// </summary>
        public event CancelEventHandler OnCancelEvent;

        // ページ作成
        public QRAuthPage()
        {
            InitializeComponent();
            // Loaded can fire each time the page is shown, so per-session state is reset in
            // Page_Loaded rather than here.
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;

            // デバイスのリストを初期化
            DeviceList = new List<DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance>();
            // The combo box keeps this list instance, so it is cleared and refilled rather than
            // replaced; Page_Loaded refreshes its items after clearing, so it drops the previous
            // user's devices and selects from the refilled list.
            DeviceComboBox.ItemsSource = DeviceList;

            selectedUsername = string.Empty;
            selectedUserInfo = string.Empty;

            TextUserName.Text = string.Empty;
            TextStatusMessage.Text = string.Empty;
            TextErrorMessage.Text = string.Empty;
        }
        // ページ表示
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Page_Loaded", "QRAuthPage");

            // Resets PIN, expiry and failure count so a PIN from an earlier display can't be
            // accepted before the new code is drawn.
            DeviceList.Clear();
            nowPin = string.Empty;
            nowExpiration = 0;
            errorCount = 0;

            TextUserName.Text = selectedUsername;
            TextErrorMessage.Text = string.Empty;

            ClearPin();

            selectedUserInfo = string.Empty;

            // StartQRTimer below creates a new timer on every load; stopping the old one keeps two
            // timers from redrawing the code.
            if (_timer != null)
            {
                _timer.Stop();
            }
            if (authenticators != null)
            {
                authenticators.Clear();
            }
            // The emptied selection draws a QR code for no device; SetDeviceUI then selects anew.
            DeviceComboBox.Items.Refresh();

            // Init must have set a user name before the page is shown; otherwise only an error is
            // shown and no lookup is made.
            if (String.IsNullOrEmpty(selectedUsername))
            {
                this.ShowErrorMessage(Properties.Resources.RcStrMsgImputOneGateUsername);
                DeviceComboBox.Visibility = Visibility.Collapsed;
                PinPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // 認証器の情報を取得する
            StringBuilder responseBody;
            // On false the response body is not kept, but the page still draws a code from the
            // authenticators list as returned.
            bool bRet = QRAuthCtrl.GetAuthenticators(selectedUsername, out responseBody, out authenticators);
            System.Diagnostics.Trace.WriteLine(bRet, "Load authenticator information");

            if (bRet == true)
            {
                // 認証情報を保存
                selectedUserInfo = responseBody.ToString();
            }

            try
            {
                // Order matters: SetDeviceUI fills and selects the list that CreateQRCode reads
                // when there are two or more devices, and the timer starts after the first code
                // exists.
                SetDeviceUI();
                CreateQRCode();
                StartQRTimer();
            }
            catch (Exception ex)
            {
                // An exception here hides the device and PIN controls, leaving only the message
                // shown.
                System.Diagnostics.Trace.WriteLine(ex.Message, " Load error");
                this.ShowErrorMessage(Properties.Resources.RcStrMsgImputOneGateUsername);
                DeviceComboBox.Visibility = Visibility.Collapsed;
                PinPanel.Visibility = Visibility.Collapsed;
                return;
            }
        }
        // ページ非表示
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // 認証情報を消去
            selectedUserInfo = string.Empty;

            // Stopping the timer keeps it from redrawing codes and replacing the PIN while the
            // page is not shown.
            if (_timer != null)
            {
                _timer.Stop();
            }
            if (authenticators != null)
            {
                authenticators.Clear();
            }
        }
        // 認証用情報リクエスト
        public void Init(string userid)
        {
            // Only records the user; the authenticator lookup waits until the page loads.
            selectedUsername = userid;
            selectedUserInfo = string.Empty;
        }
        // 認証用情報回答
        public string GetAuthenticatedUserInfo()
        {
            // Empty unless the last load's lookup succeeded and the page has not unloaded since,
            // so the host must read it before unloading.
            return selectedUserInfo;
        }
        // UIの情報を表示
        private void SetDeviceUI()
        {
            // With zero or one authenticator there is nothing to choose, so the combo box stays
            // hidden and CreateQRCode picks the device by count.
            if ((authenticators == null) || (authenticators.Count < 2))
            {
                TextStatusMessage.Text = Properties.Resources.RcStrTitleScanQRCode;
                DeviceComboBox.Visibility = Visibility.Collapsed;
                return;
            }

            TextStatusMessage.Text = Properties.Resources.RcStrTitleSelectAndScanQRCode;
            DeviceComboBox.Visibility = Visibility.Visible;

            // デバイス名をinstance_id順にソートし、コンボボックスに名前を設定
            foreach (var device in authenticators)
            {
                DeviceList.Add(device);
            }
            // Order comes from the instances' own CompareTo, so index 0 below is the lowest by
            // that comparison.
            DeviceList.Sort((x,y) =>
            {
                return x.CompareTo(y);
            });

            // Selecting an item can raise the selection-changed event and draw a code; Page_Loaded
            // then calls CreateQRCode again, replacing that PIN.
            DeviceComboBox.SelectedIndex = 0;
        }

        // エラーメッセージを表示
        void ShowErrorMessage(string message)
        {
            TextErrorMessage.Visibility = Visibility.Visible;
            TextErrorMessage.Text = message;
        }
        // デバイスの選択が変わったらQRコードを作り直す
        private void OnChangeDeviceNameCombobox(object sender, SelectionChangedEventArgs e)
        {
            // Each redraw issues a new PIN and expiry and resets the failure count, so the PIN for
            // the previously chosen device stops working.
            CreateQRCode();
        }

        // PIN有効期限ごとにQRコードを生成し直す
        private void StartQRTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, MAX_PIN_EXPIRATION_SEC);
            _timer.Tick += OnChangeQRCode;
            _timer.Start();
        }
        // QRコードの変更
        private void OnChangeQRCode(object sender, EventArgs e)
        {
            CreateQRCode();
        }

        // PIN入力文字を制限（数字のみ）。
        // また、1文字が入力されると次の入力域に移動する
        private void OnInputTextHandler(object sender, TextCompositionEventArgs e)
        {
            // 制限（数字のみ）
            Regex regex = new Regex("[^0-9]");
            // Setting Handled rejects any input holding a non-digit, such as "a" or "1a"; the
            // focus move below still runs.
            e.Handled = regex.IsMatch(e.Text);

            var control = (TextBox)sender;
            if (control == null)
            {
                return;
            }

            // An empty box keeps focus; only a box that already holds text passes focus on.
            var length = control.Text.Length;
            if (length < 1)
            {
                return;
            }

            // 次の領域に移動
            if ((Object.ReferenceEquals(control, Pin1)) ||
                (Object.ReferenceEquals(control, Pin2)) ||
                (Object.ReferenceEquals(control, Pin3)) ||
                (Object.ReferenceEquals(control, Pin4)) ||
                (Object.ReferenceEquals(control, Pin5)))
            {
                // Pin6 is left out of the check above so focus stays on the last box.
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                control.MoveFocus(request);
            }
        }
        // 1文字が入力されると次の入力域に移動する。
        // 6桁すべて入力されるとログインする
        private void OnTextChangedHandler(object sender, TextChangedEventArgs e)
        {
            var control = (TextBox)sender;
            if (control == null)
            {
                return;
            }

            // Emptying a box, as ClearPin does, ends here without moving focus or trying a login.
            var length = control.Text.Length;
            if (length == 0)
            {
                return;
            }

            // 次の領域に移動
            if ((Object.ReferenceEquals(control, Pin1)) ||
                (Object.ReferenceEquals(control, Pin2)) ||
                (Object.ReferenceEquals(control, Pin3)) ||
                (Object.ReferenceEquals(control, Pin4)) ||
                (Object.ReferenceEquals(control, Pin5)))
            {
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                control.MoveFocus(request);
            }

            // Runs on every change while all six boxes hold text; boxes holding 1,2,3,4,5,6 send
            // "123456", and a box with two characters gives a seven-character string that can't
            // match.
            if ((Pin1.Text.Length > 0) && (Pin2.Text.Length > 0) &&
                (Pin3.Text.Length > 0) && (Pin4.Text.Length > 0) &&
                (Pin5.Text.Length > 0) && (Pin6.Text.Length > 0))
            {
                var pin = Pin1.Text;
                pin += Pin2.Text;
                pin += Pin3.Text;
                pin += Pin4.Text;
                pin += Pin5.Text;
                pin += Pin6.Text;

                DoLogin(pin);
            }
        }
        // 空の領域でBack、またはLeftで左領域に。
        // Rightで右領域に
        private void OnKeyUpHandler(object sender, KeyEventArgs e)
        {
            var control = (TextBox)sender;
            if (control == null)
            {
                return;
            }

            TraversalRequest tRequest = null;
            // Back moves left only from an empty box, so the first press deletes the digit and a
            // second press moves to the previous box.
            if ((e.Key == Key.Left) || ((e.Key == Key.Back) && (control.Text.Length == 0)))
            {
                // Pin1 is excluded so Left or Back can't take focus out of the PIN row; Pin6 is
                // excluded for Right below.
                if ((Object.ReferenceEquals(control, Pin2)) ||
                    (Object.ReferenceEquals(control, Pin3)) ||
                    (Object.ReferenceEquals(control, Pin4)) ||
                    (Object.ReferenceEquals(control, Pin5)) ||
                    (Object.ReferenceEquals(control, Pin6)))
                {
                    // 左に移動
                    tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                }
            }
            else if (e.Key == Key.Right)
            {
                if ((Object.ReferenceEquals(control, Pin1)) ||
                    (Object.ReferenceEquals(control, Pin2)) ||
                    (Object.ReferenceEquals(control, Pin3)) ||
                    (Object.ReferenceEquals(control, Pin4)) ||
                    (Object.ReferenceEquals(control, Pin5)))
                {
                    // 右に移動
                    tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                }
            }

            if (tRequest != null)
            {
                control.MoveFocus(tRequest);
            }
        }
        // PIN入力をクリアー
        void ClearPin()
        {
            Pin1.Text = string.Empty;
            Pin2.Text = string.Empty;
            Pin3.Text = string.Empty;
            Pin4.Text = string.Empty;
            Pin5.Text = string.Empty;
            Pin6.Text = string.Empty;
            // Focus returns to the first box so the next attempt starts from the left.
            Pin1.Focus();
        }

        // QRコードインスタンスの準備
        private void InitQRInstance()
        {
            // The writer is static, so it is built once and shared by every page instance.
            if (qrcode != null)
            {
                return;
            }

            // 180 by 180 pixels with no margin and medium error correction.
            var encodingOptions = new QrCodeEncodingOptions
            {
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.M,
                Height = 180,
                Width = 180,
                Margin = 0,
                CharacterSet = "UTF-8"
            };

            // QRを生成する
            qrcode = new BarcodeWriter();
            qrcode.Format = BarcodeFormat.QR_CODE;
            qrcode.Options = encodingOptions;
        }
        // QRコードを作成
        private void CreateQRCode()
        {
            InitQRInstance();

            try
            {
                // 選択中のデバイス
                var qrDevices = new List<DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance>();
                // An empty list still draws a code for a blank AuthenticatorInstance, but DoLogin
                // rejects every PIN while the count is zero; a null list throws here and ends in
                // the cancel path below.
                if (authenticators.Count == 0)
                {
                    // エラーの場合は空を描く
                    Trace.WriteLine(" Create a QR code for an empty device.");
                    var device = new DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance();
                    qrDevices.Add(device);
                }
                else if (authenticators.Count == 1)
                {
                    qrDevices.Add(authenticators[0]);
                    Trace.WriteLine(authenticators[0].nickname, " Create a QR code.");
                }
                else
                {
                    // Uses the combo box selection, which SetDeviceUI set to the first sorted
                    // device.
                    var device = (DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance)DeviceComboBox.SelectedItem;
                    qrDevices.Add(device);
                    Trace.WriteLine(device.nickname, " Create a QR code.");
                }

                // 乱数を生成、PINはクライアントが保存する
                nowPin = String.Format("{0:000000}", RandomNumberGenerator.GetInt32(0, 1000000));

                // 時刻に変換
                var expirationTime = System.DateTime.Now.AddSeconds(MAX_PIN_EXPIRATION_SEC);
                var timestamp = new DateTimeOffset(expirationTime);
                // Example: a code made at Unix time 1000 expires at 1300; a login at 1300 passes,
                // one at 1301 fails.
                nowExpiration = timestamp.ToUnixTimeSeconds();
                errorCount = 0;

                // The PIN is drawn from 0 to 999999 and zero-padded, so 42 becomes "000042" and it
                // always has six digits to match the six boxes.
                var createString = QRAuthCtrl.CreateQRString(qrDevices, nowPin, nowExpiration);
                this.QRCodeImage.Source = qrcode.WriteAsWriteableBitmap(createString);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, " Failed to create QR code.");
                // Any failure here, including a missing selection, ends the page through the
                // cancel event.
                OnClickCancelButton(null, null);
            }
        }

        // ログイン失敗またはキャンセルボタン
        private void OnClickCancelButton(object sender, RoutedEventArgs? e)
        {
            // With no subscriber a cancel does nothing and the page stays as it is.
            if (OnCancelEvent == null)
            {
                return;
            }
            OnCancelEvent(sender, e);
        }
        // ログイン処理
        private void DoLogin(string pin)
        {
            var timeOffset = new DateTimeOffset(System.DateTime.Now);
            // Expired only once the current second is past nowExpiration, so the expiry second
            // itself still counts.
            bool expired = nowExpiration < timeOffset.ToUnixTimeSeconds();
            EventLogCtrl.EventId eventId = EventLogCtrl.EventId.MSG_PASSWORDMANAGER_OFFLINE_QR_AUTH_SUCCEEDED;
            EventLogCtrl.EventType eventType = EventLogCtrl.EventType.Information;
            // No authenticators, a differing PIN or an expired PIN each fail the login with the
            // same invalid-PIN message.
            if ((authenticators.Count == 0) || 
                (String.Compare(nowPin, pin, false) != 0) || expired)
            {
                eventId = EventLogCtrl.EventId.MSG_PASSWORDMANAGER_OFFLINE_QR_AUTH_FAILED;
                eventType = EventLogCtrl.EventType.Warning;

                if (expired == true)
                {
                    Trace.WriteLine(expired, " PIN expired");
                }

                this.ShowErrorMessage(Properties.Resources.RcStrErrMsgInvalidPin);
                errorCount++;

                // On the fifth wrong PIN for one QR code the page cancels; earlier failures clear
                // the boxes for another try.
                if (errorCount >= MAX_PIN_TRY_COUNT)
                {
                    Trace.WriteLine(" Many PIN errors have occurred.");
                    OnClickCancelButton(null, null);
                }
                else
                {
                    ClearPin();
                }
            }
            else
            {
                // 認証完了
                Trace.WriteLine(" The correct PIN.");

                // Without an OK subscriber the method returns before the event log step, so only
                // failures reach the log in that case.
                if (OnOkEvent == null)
                {
                    return;
                }
                OnOkEvent(null, null);
            }

            try
            {
                // Records the Windows account and the entered user name for success and failure
                // alike.
                string[] aryMessage = {
                    "Windows account: " + SettingsCtrl.GetInstance().WinUserId,
                    "OneGate user: " + selectedUsername
                };
                EventLogCtrl.CreateEventSource("Talvora PasswordManager");
                EventLogCtrl.ReportEvent("Talvora PasswordManager", eventType, eventId, aryMessage);
            }
            catch (Exception ex)
            {
                // Event log errors are only traced, so they never change the login result.
                Trace.WriteLine("Failed to write event log. " + ex.Message);
            }
        }
    }
}
