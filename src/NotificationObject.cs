/*
 * Base for objects that report property changes. It raises PropertyChanged for one name, for
 * several names in turn, or for a name taken from a property lambda through
 * ViewModelBase.GetPropertyName.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ZalmeFen.Controls.Components
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// The field attribute keeps subscribed handlers out of binary serialization of derived
        /// objects.
        /// </summary>
        [field:NonSerialized] 
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            // An empty array raises nothing; null is rejected.
            if (propertyNames == null) throw new ArgumentNullException("propertyNames");

            foreach (string name in propertyNames)
                RaisePropertyChanged(name);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            string name = ViewModelBase.GetPropertyName(propertyExpression);
            RaisePropertyChanged(name);
        }
    }
}
