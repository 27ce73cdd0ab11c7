/*
 * Parameterless command that wraps an action and an optional bool predicate. The ICommand members
 * ignore their parameter and forward to the public CanExecute and Execute. Change notifications
 * come from CommandManager.RequerySuggested unless automatic requery is disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ZalmeFen.Controls.Components
{
    public class DelegateCommand : ICommand
    {
        private List<WeakReference> _canExecuteChangedHandlers;
        private readonly Action _executeMethod = null;
        private readonly Func<bool> _canExecuteMethod = null;
        /// <summary>
        /// When true, handlers added to CanExecuteChanged are not subscribed anywhere, so the
        /// command never notifies bound controls by itself.
        /// </summary>
        private bool _isAutomaticRequeryDisabled = false;

        public DelegateCommand(Action executeMethod) : this(executeMethod, null, false) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) : this(executeMethod, canExecuteMethod, false) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool isAutomaticRequeryDisabled)
        {
            if (executeMethod == null)
                throw new ArgumentNullException("executeMethod");

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
            _isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        public bool CanExecute()
        {
            // Without a predicate the command is always executable.
            if (_canExecuteMethod != null)
                return _canExecuteMethod();

            return true;
        }

        public void Execute()
        {
            if (_executeMethod != null)
                _executeMethod();
        }

        /// <summary>
        /// Only calls the OnCanExecuteChanged hook, which does nothing here; a derived class must
        /// override it for this call to have any effect.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged()
        {
        }

        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            add { if (!_isAutomaticRequeryDisabled) CommandManager.RequerySuggested += value; }
            remove { if (!_isAutomaticRequeryDisabled) CommandManager.RequerySuggested -= value; }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }

        #endregion
    }
}
