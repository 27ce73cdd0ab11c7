/*
 * Base for view models that raise PropertyChanged and then always call the OnPropertyChanged hook,
 * even when nobody is subscribed. Each Set overload compares the old and new values with the
 * default equality comparer. On a change it stores the new value, either into a ref field or
 * through a callback, notifies, and returns true. Every overload takes the property name either as
 * a string or as a lambda such as () => Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

namespace ZalmeFen.Controls.Components
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DebuggerStepThrough]
        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            this.OnPropertyChanged(propertyName);
        }

        [DebuggerStepThrough]
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The handler is copied once, so the null check and the call use the same snapshot
            // even if subscribers change in between.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            string propertyName = ViewModelBase.GetPropertyName<T>(propertyExpression);
            if (propertyChanged == null)
            {
                this.OnPropertyChanged(propertyName);
            }
            else
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                this.OnPropertyChanged(propertyName);
            }
        }

        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // Only the outermost member is named: () => Name gives "Name", while () => Name.Length
            // gives "Length". A lambda over a field passes this check but fails the property
            // check; a method call or a boxing conversion fails here.
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("Invalid argument", "propertyExpression");
            }

            PropertyInfo member = memberExpression.Member as PropertyInfo;
            if (member == null)
            {
                throw new ArgumentException("Argument is not a property", "propertyExpression");
            }

            return member.Name;
        }
        
        [DebuggerStepThrough]
        protected bool Set<T>(string propertyName, ref T field, T newValue)
        {
            // Example: field 5 with newValue 5 returns false and raises nothing; newValue 6 stores
            // 6, raises for propertyName and returns true.
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }
            field = newValue;
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        [DebuggerStepThrough]
        protected bool Set<T>(Expression<Func<T>> propertyExpression, ref T field, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }
            field = newValue;
            this.RaisePropertyChanged<T>(propertyExpression);
            return true;
        }

        [DebuggerStepThrough]
        protected bool Set<T>(string propertyName, Action<T> assignAction, T oldValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                return false;
            }
            // The callback assigns before notification, so handlers that read the property see the
            // new value.
            assignAction(newValue);
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        [DebuggerStepThrough]
        protected bool Set<T>(Expression<Func<T>> propertyExpression, Action<T> assignAction, T oldValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                return false;
            }
            assignAction(newValue);
            this.RaisePropertyChanged<T>(propertyExpression);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }
    }
}
