/*
 * View model that keeps property values in a dictionary keyed by property name instead of in
 * fields. Reading an absent key yields default(T) without storing anything. Writes compare against
 * that current value and raise PropertyChanged only on an actual change, while SetToStoreDirect
 * stores silently. The expression overloads get the name from ViewModelBase.GetPropertyName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;

namespace ZalmeFen.Controls.Components
{
    public class PropertyStoreViewModelBase : ViewModelBase
    {
        private Dictionary<string, object> propertyStore;

        public PropertyStoreViewModelBase()
        {
            this.propertyStore = new Dictionary<string, object>();
        }

        [DebuggerStepThrough]
        protected T GetFromStore<T>(string propertyName)
        {
            //- if the key does not exist do not create it with default value
            //- because the object standard should be an empty list or something like that, this would trigger a update
            //- when the object is requested for the first time
            if (!this.propertyStore.ContainsKey(propertyName))
                return default(T);

            // A stored value of an incompatible type throws InvalidCastException here, so each
            // name must always be read and written with one type.
            return (T)propertyStore[propertyName];
        }

        [DebuggerStepThrough]
        protected T GetFromStore<T>(Expression<Func<T>> propertyExpression)
        {
            string propertyName = ViewModelBase.GetPropertyName(propertyExpression);
            return this.GetFromStore<T>(propertyName);
        }

        //- returns true if the property has changed otherwise false (will call the RaisePropertyChanged method)
        [DebuggerStepThrough]
        protected bool SetToStore<T>(string propertyName, T value)
        {
            T oldValue = this.GetFromStore<T>(propertyName);

            // An absent key compares as default(T): on a fresh store, SetToStore("Count", 0)
            // returns false, stores nothing and raises no event.
            if (EqualityComparer<T>.Default.Equals(oldValue, value))
                return false;

            this.propertyStore[propertyName] = value;
            RaisePropertyChanged(propertyName);

            return true;
        }

        [DebuggerStepThrough]
        protected void SetToStoreDirect<T>(string propertyName, T value)
        {
            this.propertyStore[propertyName] = value;
        }

        [DebuggerStepThrough]
        protected bool SetToStore<T>(Expression<Func<T>> propertyExpression, T value)
        {
            string propertyName = ViewModelBase.GetPropertyName(propertyExpression);
            return this.SetToStore<T>(propertyName, value);
        }
    }
}
