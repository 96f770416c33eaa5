/*
 * Wraps a delegate as a WPF ICommand whose enabled state is re-queried through CommandManager and
 * whose parameter is converted to T before the delegate runs; it also carries a Hint text that
 * notifies bindings when it changes.
 */
using System;
using System.Windows.Input;

namespace VersionConverter.Common
{
    public class RelayCommand<T> : BaseViewModel, ICommand
    {
        private readonly Action<T> _execute;
        private string _hint;
        private readonly Func<RelayCommand<T>, T, bool> _canExecute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = (cmd, p) => canExecute(p);
        }

        public RelayCommand(Action<T> execute, Func<RelayCommand<T>, T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers attach to CommandManager.RequerySuggested only when a predicate exists; without
        /// one CanExecute always returns true, so there is nothing to re-query.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            // A null parameter is tested as default(T); any other value that is not a T disables
            // the command.
            if (parameter == null)
                return _canExecute(this, default(T));

            return parameter is T o && _canExecute(this, o);
        }

        public virtual void Execute(object parameter)
        {
            var o = parameter;

            // An IConvertible of another type is converted first, e.g. the string "5" for
            // RelayCommand<int> becomes 5; no format provider is passed, so current-culture rules
            // apply.
            if (parameter != null
                && parameter.GetType() != typeof(T)
                && parameter is IConvertible)
                o = Convert.ChangeType(parameter, typeof(T), null);

            if (!CanExecute(o)) return;

            if (o != null)
                _execute((T)o);
            else
                _execute(default(T));
        }

        public string Hint
        {
            get { return _hint; }
            set
            {
                // The comparison is ordinal, so a change of case alone is stored and notified.
                if (string.Equals(_hint, value, StringComparison.Ordinal))
                    return;

                _hint = value;
                OnPropertyChanged(nameof(Hint));
            }
        }
    }
}
