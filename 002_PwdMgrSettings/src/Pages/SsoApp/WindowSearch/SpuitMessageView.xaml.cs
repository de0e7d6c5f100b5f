/*
 * Popup window that only loads its XAML content; TextSearchView shows, moves and hides it.
 */
using System.Windows;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// SpuitMessageView.xaml の相互作用ロジック
    /// </summary>
    public partial class SpuitMessageView : Window
    {
        public SpuitMessageView()
        {
            InitializeComponent();
        }
    }
}
