/*
 * Tests of DelegateCommand, DelegateCommand<T> and EnumHelper. CanExecuteChanged names WPF's
 * CommandManager, which Mono cannot load, so it is not reached here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NUnit.Framework;

namespace ZalmeFen.Controls.Components.Tests
{
    public class CommandTests
    {
        [Flags]
        private enum Access
        {
            Read = 1,
            Write = 2
        }

        [Test]
        public void DelegateCommandRunsItsActionAndAsksItsPredicate()
        {
            int runs = 0;
            bool allowed = false;
            // The predicate reads allowed on each call, so flipping the flag changes CanExecute
            // without building a new command.
            ICommand command = new DelegateCommand(() => runs++, () => allowed);

            Assert.That(command.CanExecute(null), Is.False);
            allowed = true;
            Assert.That(command.CanExecute(null), Is.True);
            command.Execute(null);
            Assert.That(runs, Is.EqualTo(1));
            // A command built without a predicate answers true from its parameterless CanExecute.
            Assert.That(new DelegateCommand(() => { }).CanExecute(), Is.True);
            Assert.Throws<ArgumentNullException>(() => new DelegateCommand(null));
        }

        [Test]
        public void TypedCommandConvertsItsParameterAndSkipsTheActionWhenItMayNotRun()
        {
            var received = new List<int>();
            // Only values under 10 may run, and received records every value the action gets.
            ICommand command = new DelegateCommand<int>(received.Add, value => value < 10);

            // Trace: "5" becomes 5 and passes. 12 fails the predicate and is dropped. Null reaches
            // the predicate and the action as default(int), which is 0 and passes. Received
            // therefore ends as 5, 0.
            command.Execute("5");
            command.Execute(12);
            command.Execute(null);

            Assert.That(received, Is.EqualTo(new[] { 5, 0 }));
            Assert.That(command.CanExecute(12), Is.False);
            // The string "12" is converted before the predicate sees it, so it is refused just
            // like the int 12.
            Assert.That(command.CanExecute("12"), Is.False);
            Assert.That(command.CanExecute(null), Is.True);
            Assert.Throws<ArgumentNullException>(() => new DelegateCommand<int>(null));
        }

        [Test]
        public void TypedCommandOfAReferenceTypeHandsOnNull()
        {
            var received = new List<string>();
            ICommand command = new DelegateCommand<string>(received.Add);

            // With a reference type, the action receives null itself.
            command.Execute(null);

            Assert.That(received, Is.EqualTo(new string[] { null }));
        }

        [Test]
        public void SetFlagSetsAndClearsOneBit()
        {
            // SetFlag with true turns Write on beside Read. With false, as in the next line, it
            // turns Write off and leaves Read as it was.
            Assert.That(Access.Read.SetFlag(Access.Write, true), Is.EqualTo(Access.Read | Access.Write));
            Assert.That((Access.Read | Access.Write).SetFlag(Access.Write, false), Is.EqualTo(Access.Read));
        }
    }
}
