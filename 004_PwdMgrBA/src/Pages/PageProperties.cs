/*
 * Per-page flags for which navigation buttons are available. Each page creates one as its
 * DataContext and sets only the flags it needs; every flag is false unless set. The flags are
 * dependency properties read through bindings, and each CLR property reads or writes its
 * registered value.
 */
using System.Windows.Controls;
using System.Windows;

namespace PwdMgrBA.Pages
{
    /// <summary>
    /// Page クラス の新規属性プロパティ
    /// </summary>
    /// <remarks>Pageの状態により使用/不使用になるボタンの制御を行う</remarks>
    public class PageProperties : DependencyObject
    {
        /// <summary>
        /// 「戻る」ボタンの表示／非表示を保持する属性プロパティ
        /// </summary>
        public static readonly DependencyProperty CanBackProperty = DependencyProperty.Register("CanBack", typeof(bool), typeof(Page), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 「次へ」ボタンの表示／非表示を保持する属性プロパティ
        /// </summary>
        public static readonly DependencyProperty CanNextProperty = DependencyProperty.Register("CanNext", typeof(bool), typeof(Page), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 「インストール」ボタンの表示／非表示を保持する属性プロパティ
        /// </summary>
        public static readonly DependencyProperty CanActionProperty = DependencyProperty.Register("CanAction", typeof(bool), typeof(Page), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 「完了」ボタンの表示／非表示を保持する属性プロパティ
        /// </summary>
        public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register("CanFinish", typeof(bool), typeof(Page), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 「キャンセル」ボタンの表示／非表示を保持する属性プロパティ
        /// </summary>
        public static readonly DependencyProperty CanCancelProperty = DependencyProperty.Register("CanCancel", typeof(bool), typeof(Page), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// The five properties are registered with Page as owner type, so their names must stay
        /// unique among properties registered on Page, or registration throws.
        /// </summary>
        public bool CanBack
        {
            get
            {
                return (bool)this.GetValue(CanBackProperty);
            }
            set
            {
                this.SetValue(CanBackProperty, value);
            }
        }
        public bool CanNext
        {
            get
            {
                return (bool)this.GetValue(CanNextProperty);
            }
            set
            {
                this.SetValue(CanNextProperty, value);
            }
        }
        public bool CanAction
        {
            get
            {
                return (bool)this.GetValue(CanActionProperty);
            }
            set
            {
                this.SetValue(CanActionProperty, value);
            }
        }
        /// <summary>
        /// The completion page sets only this flag, so Back, Next and Cancel stay false there.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                return (bool)this.GetValue(CanFinishProperty);
            }
            set
            {
                this.SetValue(CanFinishProperty, value);
            }
        }
        /// <summary>
        /// The customize and install-folder pages enable Cancel; the information page sets only
        /// CanNext.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                return (bool)this.GetValue(CanCancelProperty);
            }
            set
            {
                this.SetValue(CanCancelProperty, value);
            }
        }
    }
}
