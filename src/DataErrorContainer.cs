/*
 * Keeps the current error text of each control that reports to it. A null or empty text forgets
 * the control, and HasErrors raises PropertyChanged when it turns, so that a form can bind to it.
 */
using System.Collections.Generic;

namespace ZalmeFen.Controls.Components
{
    public class DataErrorContainer : NotificationObject
    {
        private readonly Dictionary<object, string> errors = new Dictionary<object, string>();

        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }

        public void SetError(object control, string error)
        {
            bool hadErrors = HasErrors;
            if (string.IsNullOrEmpty(error))
                errors.Remove(control);
            else
                errors[control] = error;

            if (hadErrors != HasErrors)
                RaisePropertyChanged(() => HasErrors);
        }

        public void ClearError(object control)
        {
            SetError(control, null);
        }
    }
}
