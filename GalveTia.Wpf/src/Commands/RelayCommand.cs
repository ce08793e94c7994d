/*
 * Wraps a parameterless action, and optionally a predicate, as a WPF ICommand; Execute and
 * CanExecute both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace GalveTia.Wpf.Commands
{
    /// <summary>
    /// A command that runs an action. WPF asks CanExecute again whenever it re-evaluates its
    /// commands (CommandManager.RequerySuggested).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A null action is rejected here, so Execute can always call it.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to the static CommandManager event, so this class never raises the event
            // itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
