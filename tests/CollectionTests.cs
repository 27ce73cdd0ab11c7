/*
 * Tests of CollectionExtensions and IEnumerableExtensions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NUnit.Framework;

namespace ZalmeFen.Controls.Components.Tests
{
    public class CollectionTests
    {
        [Test]
        public void AddRangeAppendsInOrderAndRemoveIfExistsRemovesTheFirstMatchOnly()
        {
            var collection = new Collection<int> { 1 };
            // AddRange appends after the existing 1 and keeps the repeated 1 from the source, so
            // the collection becomes 1, 2, 1, 3.
            collection.AddRange(new[] { 2, 1, 3 });
            Assert.That(collection, Is.EqualTo(new[] { 1, 2, 1, 3 }));

            // Removing 1 takes out only the first of its two copies, giving 2, 1, 3. Removing 9,
            // which is absent, must leave the collection unchanged and must not throw.
            collection.RemoveIfExists(1);
            collection.RemoveIfExists(9);
            Assert.That(collection, Is.EqualTo(new[] { 2, 1, 3 }));
        }

        [Test]
        public void SequenceHelpersAnswerFromTheItems()
        {
            IEnumerable<string> words = new[] { "ab", "Cd", "ef" };
            var seen = new List<string>();
            words.ForEach(seen.Add);

            Assert.That(seen, Is.EqualTo(words));
            // All three words have length 2, so AreAllSame holds even though the words differ.
            Assert.That(words.AreAllSame(w => w.Length), Is.True);
            // The boolean argument chooses case-insensitive matching: with true, "cd" matches
            // "Cd", and with false it does not.
            Assert.That(words.Contains("cd", true), Is.True);
            Assert.That(words.Contains("cd", false), Is.False);
            // The call names IEnumerableExtensions explicitly, so its one-argument overload is the
            // one tested rather than Enumerable.Contains from System.Linq.
            Assert.That(IEnumerableExtensions.Contains(words, "ef"), Is.True);
            Assert.That(words.Convert(w => w.Length).ToList(), Is.EqualTo(new[] { 2, 2, 2 }));
            Assert.That(words.ToCollection(), Is.EqualTo(words));
            Assert.That(words.Combine(", "), Is.EqualTo("ab, Cd, ef"));
            // SetEqual ignores order. The second call passes the same items through Select, so the
            // other side is a lazy sequence rather than an array.
            Assert.That(words.SetEqual(new[] { "ef", "ab", "Cd" }), Is.True);
            Assert.That(words.SetEqual(new[] { "ef", "ab", "Cd" }.Select(w => w)), Is.True);
        }

        [Test]
        public void AreAllSameIsFalseForAnEmptySequenceOrADifferentValue()
        {
            // An empty sequence gives false, unlike the vacuous true that Enumerable.All would
            // give.
            Assert.That(new string[0].AreAllSame(w => w.Length), Is.False);
            Assert.That(new[] { "ab", "c" }.AreAllSame(w => w.Length), Is.False);
        }

        [Test]
        public void SetEqualRejectsNullOtherCountsAndMissingItems()
        {
            Assert.That(new[] { 1 }.SetEqual(null), Is.False);
            Assert.That(new[] { 1, 2 }.SetEqual(new[] { 1 }), Is.False);
            Assert.That(new[] { 1, 2 }.SetEqual(new[] { 1, 3 }), Is.False);
            // Equal counts are not enough: {1, 1} against {1, 2} is false, so a repeated item
            // cannot stand in for a missing one.
            Assert.That(new[] { 1, 1 }.SetEqual(new[] { 1, 2 }), Is.False);
        }

        [Test]
        public void SetEqualDisposesEveryEnumeratorOfTheSecondSequence()
        {
            int open = 0;
            // Each enumeration of Items raises open when it starts and lowers it in the finally
            // block, which runs when the enumerator finishes or is disposed. A nonzero count at
            // the end therefore means some enumerator was never disposed.
            IEnumerable<int> Items()
            {
                open++;
                try
                {
                    yield return 2;
                    yield return 1;
                }
                finally
                {
                    open--;
                }
            }

            Assert.That(new[] { 2, 1 }.SetEqual(Items()), Is.True);
            // The match fails at 3, so the comparison may stop before Items is read to its end.
            // Open still returns to 0 only if that enumerator is disposed.
            Assert.That(new[] { 1, 3 }.SetEqual(Items()), Is.False);
            Assert.That(open, Is.EqualTo(0));
        }

        [Test]
        public void ConvertIsLazyAndStartsAFreshPassForEachEnumeration()
        {
            int calls = 0;
            IEnumerable<int> lengths = new[] { "a", "bb" }.Convert(w => { calls++; return w.Length; });
            // No item has been converted yet, because Convert does no work until its result is
            // enumerated.
            Assert.That(calls, Is.EqualTo(0));

            Assert.That(lengths.ToList(), Is.EqualTo(new[] { 1, 2 }));
            Assert.That(lengths.ToList(), Is.EqualTo(new[] { 1, 2 }));
            // Two enumerations of two items each give four calls, so nothing is cached between
            // passes.
            Assert.That(calls, Is.EqualTo(4));
        }

        [Test]
        public void CombineOfNoItemsOrOneItemHasNoSeparator()
        {
            // No items give the empty string, and a single item is returned as it is, with no
            // separator added.
            Assert.That(new string[0].Combine(", "), Is.EqualTo(string.Empty));
            Assert.That(new[] { "a" }.Combine(", "), Is.EqualTo("a"));
        }
    }
}
