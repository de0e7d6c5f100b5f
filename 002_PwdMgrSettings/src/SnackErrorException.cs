using System;
using System.Windows;

namespace PwdMgrSettings
{
    /// <summary>
    /// An error whose message is meant for the user and is shown in the snackbar, with a warning
    /// icon, instead of an error dialog.
    /// </summary>
    public class SnackErrorException : Exception
    {
        public SnackErrorException(string message) : base(message)
        {
        }

        public MessageBoxImage icon => MessageBoxImage.Warning;
    }
}
