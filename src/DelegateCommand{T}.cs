/*
 * Command that passes a typed parameter to an action, converting convertible parameters to T
 * before checking the predicate and running the action. CanExecuteChanged is tied to
 * CommandManager.RequerySuggested, so WPF requeries all commands together, and
 * RaiseCanExecuteChanged only asks for such a requery.
 */
using System;
using System.Windows.Input;

namespace ZalmeFen.Controls.Components
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> action;
        private readonly Predicate<T> canExecutePredicate;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public DelegateCommand(Action<T> action) : this(action, null) { }

        public DelegateCommand(Action<T> action, Predicate<T> canExecutePredicate)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            this.action = action;
            this.canExecutePredicate = canExecutePredicate;
        }

        public bool CanExecute(object parameter)
        {
            // A null parameter reaches the predicate as default(T), for example 0 for int; a
            // convertible value of another type is changed to T as in Execute.
            if (canExecutePredicate != null)
            {
                if (parameter != null && parameter.GetType() != typeof(T) && parameter is IConvertible)
                    parameter = Convert.ChangeType(parameter, typeof(T), null);

                return canExecutePredicate(parameter == null ? default(T) : (T)parameter);
            }
            
            return true;
        }

        public void Execute(object parameter)
        {
            object arg = parameter;

            // A value of another type that implements IConvertible is changed to T first, so the
            // string "5" becomes 5 for an int command. The converted value is what both the
            // predicate and the action receive.
            if (parameter != null && parameter.GetType() != typeof(T) && parameter is IConvertible)
                arg = Convert.ChangeType(parameter, typeof(T), null);

            if (!CanExecute(arg))
                return;

            if (arg == null)
            {
                if (typeof(T).IsValueType)
                    action(default(T));
                else //- when the object was allready an object I do not understand why it works with this cast but it does
                    action((T)arg);
            }
            else
                action((T)arg);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
