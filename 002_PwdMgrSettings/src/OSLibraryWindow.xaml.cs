/*
 * Shows a window that, once loaded, fills LicensesArea with text decompressed from the embedded
 * gzip resource licenses_txt. The user can drag the window by a single left press, minimize it, or
 * close it with a false dialog result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using PwdMgrSettings.Data;
using PwdMgrSettings.Themes;
using PwdMgrSettings.Properties;

namespace PwdMgrSettings
{
    /// <summary>
    /// OSLibraryWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OSLibraryWindow : Window
    {
        /// <summary>
        /// Kept in a field so the frame object built for this window stays referenced for the
        /// window's lifetime.
        /// </summary>
        private ShadowFrame shadowFrame;

        public OSLibraryWindow()
        {
            InitializeComponent();
            shadowFrame = new ShadowFrame(this);

            // Loading the text waits for the Loaded event, after InitializeComponent has created
            // LicensesArea.
            Loaded += Window_OnLoaded;
        }

        private void Window_OnLoaded(object sender, EventArgs e)
        {
            Trace.WriteLine(MethodBase.GetCurrentMethod().Name, this.GetType().Name);

            try
            {
                // The nested usings dispose the reader, then the gzip stream, then the memory
                // stream, in reverse order of creation.
                using (var base64Stream = new MemoryStream(Properties.Resources.licenses_txt))
                {
                    using (var gzs = new GZipStream(base64Stream, CompressionMode.Decompress))
                    {
                        using (var gzsr = new StreamReader(gzs))
                        {
                            LicensesArea.Text = gzsr.ReadToEnd();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, such as data that is not valid gzip, is only traced; the window
                // still shows, with LicensesArea left unchanged.
                Trace.WriteLine(ex.Message);
            }
        }

        private void Mouse_OnDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts DragMove; a double click is ignored here.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                DragMove();
            }
        }

        private void Button_OnClose(object sender, RoutedEventArgs e)
        {
            // False tells a ShowDialog caller that the window was dismissed.
            DialogResult = false;
            Close();
        }

        private void Button_OnMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
