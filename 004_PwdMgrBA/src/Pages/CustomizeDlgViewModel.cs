/*
 * Keeps the authentication check box state. On each real change it writes 1 or 0 to the main
 * window's InstallAuth and raises a change notification.
 */
namespace PwdMgrBA.Pages
{
	public class CustomizeDlgViewModel : PropertyNotifyBase
	{
        bool installAuth;

        /// <summary>
		/// Default constructor
		/// </summary>
		public CustomizeDlgViewModel()
		{
		}

		/// <summary>
		/// チェックボックスの状態(Property)
		/// </summary>
		public bool InstallAuth
		{
			get
			{
				return installAuth;
			}
            set
			{
				if (installAuth != value)
				{
					installAuth = value;
                    PwdMgrBA.mainWindow.InstallAuth = value?1:0;
					OnPropertyChanged("InstallAuth");
				}
			}
		}
    }
}
