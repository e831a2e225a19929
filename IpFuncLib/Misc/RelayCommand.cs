using System;
using System.Windows.Input;

namespace IpFuncLib.Misc
{
    /// <summary>
    /// Command that runs an action; CanExecute asks the optional predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Without a predicate the command can always execute.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised only by <see cref="NotifyCanExecuteChanged"/>.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// True when there is no predicate or the predicate returns true.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Runs the action; the parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute();
        }

        /// <summary>
        /// Tells bound controls to ask <see cref="CanExecute"/> again.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Command that runs an action with the command parameter as <typeparamref name="T"/>.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised; the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action with the parameter cast to <typeparamref name="T"/>.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
