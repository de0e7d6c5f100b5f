using System.Windows;
using System.Windows.Controls;

namespace PwdMgrAuthenticator.Pages
{
    /// <summary>
    /// ProgressPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ProgressPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);

            // Both lines start out empty, so no placeholder text from the designer is shown before
            // the first update.
            Clear();
        }

        /// <summary>
        /// シーケンス開始直前呼び出し処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //nothing to do.
        }

        /// <summary>
        /// シーケンス終了終了直前呼び出し処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            //nothing to do.
        }

        /// <summary>
        /// 大文字メッセージ表示更新.
        /// </summary>
        /// <param name="msg"></param>
        public void SetLargeMessage(string msg)
        {
            // Any text passed in replaces the previous message; the line is cleared only through
            // Clear or an empty string.
            MessageLarge.Text = msg;
        }

        /// <summary>
        /// 小文字メッセージ表示更新.
        /// </summary>
        /// <param name="msg"></param>
        public void SetSmallMessage(string msg)
        {
            MessageSmall.Text = msg;
        }

        /// <summary>
        /// メッセージクリア.
        /// </summary>
        public void Clear()
        {
            // Both lines are reset together, so a small message left over from the previous step
            // is never shown under a new large one.
            MessageLarge.Text = string.Empty;
            MessageSmall.Text = string.Empty;
        }
    }
}
