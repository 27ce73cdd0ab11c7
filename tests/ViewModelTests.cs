/*
 * Tests of NotificationObject, ViewModelBase, PropertyStoreViewModelBase and DataErrorContainer.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;

namespace ZalmeFen.Controls.Components.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// Notifier exposes the protected RaisePropertyChanged overloads so the tests can call them
        /// directly.
        /// </summary>
        private class Notifier : NotificationObject
        {
            public string Name { get; set; }

            public void Raise(params string[] names) { RaisePropertyChanged(names); }

            /// <summary>
            /// The lambda form takes the event name from the property that the expression names,
            /// here Name.
            /// </summary>
            public void RaiseName() { RaisePropertyChanged(() => Name); }
        }

        /// <summary>
        /// Person logs every OnPropertyChanged call together with the field value at that moment.
        /// This shows whether the hook runs after the field has been assigned.
        /// </summary>
        private class Person : ViewModelBase
        {
            private string name;
            private int age;
            public readonly List<string> Hooked = new List<string>();

            public string Name
            {
                get { return name; }
                // ViewModelBase offers two setter forms. This one takes a lambda and a ref to the
                // field. The one in Age takes a name, an assigning delegate, the old value and the
                // new value.
                set { Set(() => Name, ref name, value); }
            }

            public int Age
            {
                get { return age; }
                set { Set("Age", v => age = v, age, value); }
            }

            /// <summary>
            /// Field is a public field, not a property, so the tests can check that GetPropertyName
            /// refuses a field access.
            /// </summary>
            public int Field = 7;

            public string NameOf<T>(System.Linq.Expressions.Expression<Func<T>> expression)
            {
                return GetPropertyName(expression);
            }

            protected override void OnPropertyChanged(string propertyName)
            {
                // Each entry has the form name=value, so the test sees both which property was
                // reported and what its field held at that moment.
                Hooked.Add(propertyName + "=" + (propertyName == "Name" ? name : age.ToString()));
            }
        }

        private class Store : PropertyStoreViewModelBase
        {
            public int Count
            {
                get { return GetFromStore(() => Count); }
                set { SetToStore(() => Count, value); }
            }

            /// <summary>
            /// SetToStore by name returns false when the new value equals the stored one.
            /// </summary>
            public bool SetCount(int value) { return SetToStore("Count", value); }

            /// <summary>
            /// SetToStoreDirect stores the value without raising PropertyChanged, as the names list
            /// in the test shows.
            /// </summary>
            public void SetCountSilently(int value) { SetToStoreDirect("Count", value); }

            /// <summary>
            /// Label reads the int stored under "Count" as a string. The test expects this mismatch
            /// to throw InvalidCastException.
            /// </summary>
            public string Label { get { return GetFromStore<string>("Count"); } }
        }

        private static List<string> Listen(System.ComponentModel.INotifyPropertyChanged source)
        {
            var names = new List<string>();
            // Names are collected in the order they are raised. The handler stays attached for as
            // long as the source lives.
            source.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            return names;
        }

        [Test]
        public void NotificationObjectRaisesEachNameAndTheNameOfALambda()
        {
            var notifier = new Notifier();
            List<string> names = Listen(notifier);

            notifier.Raise("A", "B");
            // An empty name list raises nothing, while a null array throws ArgumentNullException.
            notifier.Raise();
            notifier.RaiseName();

            Assert.That(names, Is.EqualTo(new[] { "A", "B", "Name" }));
            Assert.Throws<ArgumentNullException>(() => notifier.Raise(null));
        }

        [Test]
        public void ViewModelBaseSetsNotifiesAndCallsTheHookOnlyOnAChange()
        {
            var person = new Person();
            person.Name = "Ann";
            person.Age = 5;
            // The hook runs on these first sets even though no handler is attached yet.
            Assert.That(person.Hooked, Is.EqualTo(new[] { "Name=Ann", "Age=5" }));

            List<string> names = Listen(person);
            // Setting the same Name again raises no event and makes no hook call. Only the Age
            // change from 5 to 6 is reported.
            person.Name = "Ann";
            person.Age = 6;
            Assert.That(names, Is.EqualTo(new[] { "Age" }));
            Assert.That(person.Hooked, Is.EqualTo(new[] { "Name=Ann", "Age=5", "Age=6" }));
        }

        [Test]
        public void GetPropertyNameRejectsNullFieldsAndMethodCalls()
        {
            var person = new Person();
            // Only the last member of the chain counts, so person.Name.Length gives "Length".
            Assert.That(person.NameOf(() => person.Name.Length), Is.EqualTo("Length"));
            Assert.Throws<ArgumentNullException>(() => person.NameOf<int>(null));
            // A field access and a method call are both rejected with ArgumentException. A null
            // expression is rejected with ArgumentNullException.
            Assert.Throws<ArgumentException>(() => person.NameOf(() => person.Field));
            Assert.Throws<ArgumentException>(() => person.NameOf(() => person.ToString()));
        }

        [Test]
        public void PropertyStoreKeepsValuesByNameAndNotifiesOnlyOnAChange()
        {
            var store = new Store();
            List<string> names = Listen(store);

            // An unset key reads as default(int), which is 0, so storing 0 counts as no change and
            // returns false.
            Assert.That(store.Count, Is.EqualTo(0));
            Assert.That(store.SetCount(0), Is.False);
            store.Count = 3;
            Assert.That(store.SetCount(3), Is.False);
            // Only setting 3 through the property raises an event. Repeating 3 changes nothing,
            // and the silent set to 4 raises nothing, so one Count event is recorded.
            store.SetCountSilently(4);

            Assert.That(store.Count, Is.EqualTo(4));
            Assert.That(names, Is.EqualTo(new[] { "Count" }));
            Assert.Throws<InvalidCastException>(() => store.Label.ToString());
        }

        [Test]
        public void DataErrorContainerKeepsTheErrorsOfEachControlAndTellsWhenHasErrorsTurns()
        {
            var container = new DataErrorContainer();
            List<string> names = Listen(container);
            object first = new object(), second = new object();

            // Two controls hold errors. Clearing the first with an empty string still leaves the
            // second, so HasErrors stays true.
            container.SetError(first, "Value cannot be zero");
            container.SetError(second, "Value should be provided");
            container.SetError(first, "");
            Assert.That(container.HasErrors, Is.True);

            // Removing the last error turns HasErrors false. Clearing controls that hold no error
            // afterwards raises nothing, so there are two events in all: one when the first error
            // arrived and one here.
            container.ClearError(second);
            Assert.That(container.HasErrors, Is.False);
            container.SetError(second, null);
            container.ClearError(first);
            Assert.That(names, Is.EqualTo(new[] { "HasErrors", "HasErrors" }));
        }
    }
}
