/*
 * Hidden zero-size dialog that lets the user pick a point on screen through a native mouse hook.
 * The hook posts custom messages carrying cursor coordinates to this window's handle. Every 500 ms
 * a thread-pool timer frames what lies under the last position. When this process runs at medium
 * integrity and the cursor is over a higher-integrity process, the timer shows a popup near the
 * cursor. A click reads the text at the point into searchText and closes the dialog with true;
 * cancel closes it with false. It must be opened with ShowDialog, because setting DialogResult
 * otherwise throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// TextSearchView.xaml の相互作用ロジック
    /// </summary>
    public partial class TextSearchView : Window
    {
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SetHWND(IntPtr hWnd);
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool StartHook();
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool EndHook();
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool IsMouseOverOnMediumPlusProcess();
        [DllImport("SSOPMouseHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool IsCurrentProcessMediumIntegrity();
        public string? searchText { get; set; }

        private int type;
        /// <summary>
        /// wParam and lParam of these messages carry the cursor x and y, as WndProc reads them.
        /// </summary>
        private int WM_HOOKMDOWN = 0x464;
        private int WM_HOOKMMOVE = 0x465;
        private int WM_HOOKCANCEL = 0x466;
        /// <summary>
        /// Evaluated once, when the window is constructed.
        /// </summary>
        private bool mediumProcess = IsCurrentProcessMediumIntegrity();
        /// <summary>
        /// A single popup instance is reused for the window's lifetime and closed on unload.
        /// </summary>
        private SpuitMessageView spuitMessageView = new SpuitMessageView();
        System.Threading.Timer redrawTimer;
        DrawPanel drawPanel;
        /// <summary>
        /// Written by WndProc on the UI thread and read by the timer thread, so each tick uses the
        /// latest position received.
        /// </summary>
        int TargetX;
        int TargetY;

        public TextSearchView(int type) {
            InitializeComponent();
            this.type = type;
            drawPanel = new DrawPanel(type);

            Name = "TextSearchForm";
            Title = "SSOPMouseHook HiddenForm";
            WindowStyle = WindowStyle.None;
            // Zero size, no border and no taskbar entry keep the window invisible; it exists to
            // own a handle for the hook.
            Width = 0;
            Height = 0;
            ShowInTaskbar = false;
            Loaded += Window_Loaded;
            Unloaded += Window_Unloaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // HwndSource exists only once the window has a handle, which is why hooking happens in
            // Loaded rather than in the constructor.
            var helper = PresentationSource.FromVisual(this) as HwndSource;
            helper.AddHook(WndProc);

            var windowHelper = new WindowInteropHelper(this);
            // The handle is registered before StartHook, so the hook's messages have a destination
            // from the first one.
            SetHWND(windowHelper.Handle);

            StartHook();

            TimerCallback callback = new TimerCallback(redrawTimer_Tick);
            // A due time of 0 makes the first tick run at once, then every 500 ms.
            redrawTimer = new System.Threading.Timer(callback, null, 0, 500);
        }
        private void Window_Unloaded(object sender, EventArgs e)
        {
            spuitMessageView.Close();
            // Stop the timer, and wait for a running tick, before the hook ends so no tick draws
            // again after the frame has been cleared.
            InnerUtil.DisposeAndWait(redrawTimer);
            redrawTimer = null;
            EndHook();
            drawPanel.Refresh();
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOOKMDOWN)
            {
                // The hook is ended at once so no further moves or clicks arrive while the dialog
                // closes.
                EndHook();
                TargetX = ((int)wParam);
                TargetY = ((int)lParam);
                drawPanel.Refresh();
                int l = 0, t = 0, r = 0, b = 0;
                string? value;

                if (Natives.GetInfoFromPoint(type, TargetX, TargetY, ref l, ref t, ref r, ref b, out value))
                {
                    searchText = value;
                }
                else
                {
                    // A failed lookup yields an empty string rather than null.
                    searchText = "";
                }

                // Setting DialogResult closes the dialog, which triggers Window_Unloaded's
                // cleanup.
                DialogResult = true;
            }
            if (msg == WM_HOOKMMOVE)
            {
                TargetX = ((int)wParam);
                TargetY = ((int)lParam);
            }
            if (msg == WM_HOOKCANCEL)
            {
                DialogResult = false;
            }
            // handled is left false, so all messages still get default processing.
            return IntPtr.Zero;
        }
        private void redrawTimer_Tick(object? sender)
        {
            // Drawing runs directly on the timer thread and is not dispatched.
            drawPanel.Draw(TargetX, TargetY);
            if (mediumProcess)
            {
                if (IsMouseOverOnMediumPlusProcess())
                {
                    // Window calls must run on the UI thread, hence BeginInvoke from the timer
                    // thread, which the unload waits for; the popup sits 20 pixels right of and
                    // below the cursor, and is not shown once the unload has closed it.
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        if (redrawTimer == null)
                        {
                            return;
                        }
                        spuitMessageView.Left = System.Windows.Forms.Cursor.Position.X + 20;
                        spuitMessageView.Top = System.Windows.Forms.Cursor.Position.Y + 20;
                        spuitMessageView.Show();
                    }));
                }
                else
                {
                    // Hiding is also queued to the UI thread, since the window can only be touched
                    // there.
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        spuitMessageView.Hide();
                    }));
                }
            }
        }
    }
}
