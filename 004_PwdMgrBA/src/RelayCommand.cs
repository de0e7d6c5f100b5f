/*
 * Turns an action delegate and an optional predicate into WPF's ICommand, so a view model can
 * expose actions to bindings without one class per command.
 */
using System;
using System.Windows.Input;

namespace PwdMgrBA
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            // Handlers are passed on to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers, such as input and focus changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run.
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        #endregion ICommand Members
    }
}
