/*
 * Window whose constructor only loads its XAML content.
 */
using System.Windows;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// WaitView.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitView : Window
    {
        public WaitView()
        {
            InitializeComponent();
        }
    }
}
