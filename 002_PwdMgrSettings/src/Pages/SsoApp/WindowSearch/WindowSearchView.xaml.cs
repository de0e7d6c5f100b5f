/*
 * Lets the user pick a window on screen by pointing at it with the mouse. A hidden, zero-sized
 * dialog passes its handle to SSOPMouseHook.dll and starts the hook once loaded. Mouse positions
 * then arrive as custom messages in WndProc, which stores them in TargetX and TargetY. A timer on
 * a thread-pool thread outlines the area under the pointer through drawWindow and shows or hides
 * spuitMessageView. A mouse-down message sets DialogResult to true and a cancel message sets it to
 * false, so the view must be shown with ShowDialog; the caller then reads TargetX, TargetY and
 * TargetHwnd.
 */
using PwdMgrCsCore.Data;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// WindowSearchView.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowSearchView : Window
    {
        /// <summary>
        /// Private message numbers above WM_USER (1024): mouse down is 1124, move is 1125 and
        /// cancel is 1126; WndProc compares each incoming message against these three.
        /// </summary>
        private const int WM_HOOKMDOWN = 1024 + 100;
        private const int WM_HOOKMMOVE = WM_HOOKMDOWN + 1;
        private const int WM_HOOKCANCEL = WM_HOOKMDOWN + 2;

        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SetHWND(IntPtr hWnd);
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool StartHook();
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EndHook();
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsMouseOverOnMediumPlusProcess();
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsCurrentProcessMediumIntegrity();

        public int TargetX { get; set; }
        public int TargetY { get; set; }
        public IntPtr TargetHwnd { get; set; }
        private DrawWindow drawWindow = new DrawWindow();

        /// <summary>
        /// Created in Window_Loaded with due time 0 and a 500 ms period, so drawing starts at once.
        /// Its callback runs on a thread-pool thread. It is set back to null on unload.
        /// </summary>
        private Timer? redrawTimer;
        private bool isIndiv;
        /// <summary>
        /// Evaluated once, when the instance is created and before the constructor body runs; when
        /// false, the tick never checks the pointer against other processes and never shows
        /// spuitMessageView.
        /// </summary>
        private bool mediumProcess = IsCurrentProcessMediumIntegrity();

        private SpuitMessageView spuitMessageView = new SpuitMessageView();
        private AppSsoData.SETTING_TYPE settingType;

        /// <summary>
        /// is_indiv chooses between outlining the main window under the pointer (false) and the
        /// rectangle GetWindowRectFromPoint returns for type (true); type is used only in the
        /// latter case.
        /// </summary>
        public WindowSearchView(bool is_indiv = false, AppSsoData.SETTING_TYPE type = AppSsoData.SETTING_TYPE.ADDRESS)
        {
            this.InitializeComponent();
            this.Title = "SSOPMouseHook HiddenForm";
            // No frame, zero size and no taskbar entry keep the window out of sight; it exists for
            // its handle, which receives the hook's messages.
            this.WindowStyle = WindowStyle.None;
            this.Width = 0;
            this.Height = 0;
            this.ShowInTaskbar = false;

            isIndiv = is_indiv;
            settingType = type;

            // Lifecycle event handlers
            this.Loaded += Window_Loaded;
            this.Unloaded += Window_Unloaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hook DLL WndProc
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // The window handle only exists once the window is loaded, so this setup runs here
            // rather than in the constructor. WndProc is attached and the handle is passed before
            // StartHook is called.
            source.AddHook(WndProc);
            SetHWND(new WindowInteropHelper(this).Handle);
            StartHook();
            // Timer setup
            redrawTimer = new Timer(new TimerCallback(redrawTimer_Tick), null, 0, 500);
        }

        private void Window_Unloaded(object? sender, EventArgs e)
        {
            // cleanup
            spuitMessageView.Close();
            // Waits for a running tick, so none draws after the refresh below.
            InnerUtil.DisposeAndWait(redrawTimer);
            // A null timer tells any show action still queued by a tick to return without showing
            // the message.
            redrawTimer = null;
            EndHook();
            drawWindow.Refresh();
        }

        /// <summary>
        /// Repeats the lookup WndProc does on mouse down: the window at (TargetX, TargetY) goes
        /// through GetTargetMainWindow, and the result is stored in TargetHwnd and returned.
        /// </summary>
        public IntPtr GetCurrentPointHwnd()
        {
            NativesUser32.POINT p;
            p.x = this.TargetX;
            p.y = this.TargetY;
            this.TargetHwnd = Natives.GetTargetMainWindow(NativesUser32.WindowFromPoint(p));
            return this.TargetHwnd;
        }

        /// <summary>
        /// SSOPMouseHook.dllで発生させたウィンドウメッセージを処理する
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For these messages wParam carries x and lParam carries y as screen coordinates, each
            // read with ToInt32.
            if (msg == WM_HOOKMDOWN)
            {
                // mouse up.
                EndHook();
                Debug.WriteLine("x:" + wParam.ToInt32().ToString() + " y:" + lParam.ToInt32().ToString());
                this.TargetX = wParam.ToInt32();
                this.TargetY = lParam.ToInt32();
                drawWindow.Refresh();
                // When isIndiv is set, TargetHwnd keeps its previous value and only the point is
                // reported.
                if (isIndiv == false)
                {
                    //ターゲットウィンドウのハンドルを取得
                    NativesUser32.POINT p;
                    p.x = this.TargetX;
                    p.y = this.TargetY;
                    this.TargetHwnd = Natives.GetTargetMainWindow(NativesUser32.WindowFromPoint(p));
                }
                // Setting DialogResult ends the ShowDialog call with true; the cancel branch below
                // ends it with false.
                DialogResult = true;
            }
            if (msg == WM_HOOKMMOVE)
            {
                // mouse move.
                Debug.WriteLine("x:" + wParam.ToInt32().ToString() + " y:" + lParam.ToInt32().ToString());
                this.TargetX = wParam.ToInt32();
                this.TargetY = lParam.ToInt32();
            }
            if (msg == WM_HOOKCANCEL)
            {
                // mouse up(Cancel).
                DialogResult = false;
            }
            // Zero is returned and handled stays false for every message, so WPF still processes
            // these and all other messages as usual.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Timer event. The window need to redraw by Aero effects.
        /// </summary>
        /// <param name="sender"></param>
        private void redrawTimer_Tick(object? sender)
        {
            IntPtr targetHwnd;

            // Each tick reads the latest TargetX and TargetY written by WndProc on the UI thread,
            // so the outline can lag the pointer by up to 500 ms.
            if (isIndiv == false)
            {
                //ターゲットウィンドウのハンドルを取得
                NativesUser32.POINT p;
                p.x = this.TargetX;
                p.y = this.TargetY;
                targetHwnd = NativesUser32.WindowFromPoint(p);
                drawWindow.Draw(Natives.GetTargetMainWindow(targetHwnd));
            }
            else
            {
                // The rectangle starts at zero; Draw receives whatever GetWindowRectFromPoint
                // writes through the ref parameters.
                int left = 0, top = 0, width = 0, height = 0;
                Natives.GetWindowRectFromPoint((int)settingType, this.TargetX, this.TargetY, ref left, ref top, ref width, ref height);
                drawWindow.Draw(left, top, width, height);
            }
            if (mediumProcess) //中整合性レベル以上のプロセスが稼働しているかチェック
            {
                // 通知の表示位置調整
                // BeginInvoke, since the unload waits for this tick on the UI thread; the message
                // is not shown once the unload has closed it.
                if (IsMouseOverOnMediumPlusProcess())
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (redrawTimer == null)
                        {
                            return;
                        }
                        // Places the message 20 pixels right of and below the cursor; for example,
                        // a cursor at (300, 200) puts it at (320, 220).
                        spuitMessageView.Left = System.Windows.Forms.Cursor.Position.X + 20;
                        spuitMessageView.Top = System.Windows.Forms.Cursor.Position.Y + 20;

                        spuitMessageView.Show();
                    }));
                }
                else
                {
                    // Hide is queued the same way as Show, so both run on the UI thread in the
                    // order the ticks produced them.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        spuitMessageView.Hide();
                    }));
                }
            }
        }
    }
}
