/*
 * Parameterless command that wraps an action and an optional bool predicate. The ICommand members
 * ignore their parameter and forward to the public CanExecute and Execute. Change notifications
 * come from RaiseCanExecuteChanged, and from CommandManager.RequerySuggested unless automatic
 * requery is disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ZalmeFen.Controls.Components
{
    public class DelegateCommand : ICommand
    {
        private List<WeakReference> _canExecuteChangedHandlers = new List<WeakReference>();
        private readonly Action _executeMethod = null;
        private readonly Func<bool> _canExecuteMethod = null;
        /// <summary>
        /// When true, handlers added to CanExecuteChanged are not subscribed to
        /// CommandManager.RequerySuggested, so only RaiseCanExecuteChanged notifies them.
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
        /// Calls the OnCanExecuteChanged hook, which notifies every CanExecuteChanged handler that
        /// is still alive.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged()
        {
            // Handlers are held weakly, so a collected subscriber is dropped here instead of kept.
            foreach (WeakReference reference in _canExecuteChangedHandlers.ToArray())
            {
                EventHandler handler = reference.Target as EventHandler;
                if (handler == null)
                    _canExecuteChangedHandlers.Remove(reference);
                else
                    handler(this, EventArgs.Empty);
            }
        }

        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!_isAutomaticRequeryDisabled) CommandManager.RequerySuggested += value;
                _canExecuteChangedHandlers.Add(new WeakReference(value));
            }
            remove
            {
                if (!_isAutomaticRequeryDisabled) CommandManager.RequerySuggested -= value;
                int index = _canExecuteChangedHandlers.FindLastIndex(reference => reference.Target as EventHandler == value);
                if (index >= 0)
                    _canExecuteChangedHandlers.RemoveAt(index);
            }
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
