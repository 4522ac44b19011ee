using System;
using System.Windows.Input;

namespace MCLiveCapture
{
    /// <summary>
    /// A command that runs an action and is enabled while its predicate answers true; WPF asks the
    /// predicate again whenever it re-queries commands.
    /// </summary>
    public class ModelCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public ModelCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
