/*
 * Unit checks for several shared helpers: topic wildcard matching, a locking dictionary under
 * parallel writes, JSON round-tripping, and two stack-trace simplifiers that must give identical
 * output. OnOtherThread runs an action on a separate thread and returns whatever it threw. This
 * lets the dictionary test see whether an open enumerator blocks a writer on another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlveNia.Net;
using EvbeLia.JsonSupport;
using PriteLio;
using Xunit;

namespace Tests.Support
{
    public class UtilityTests
    {
        [Theory]
        [InlineData("a/*", "a/*", ETopicMatchType.FullyMatched)]
        [InlineData("a/*/c", "a/b/c", ETopicMatchType.Include)]
        [InlineData("a/b/c", "a/>", ETopicMatchType.Include)]
        [InlineData("a/>", "a", ETopicMatchType.NoMatch)]
        [InlineData("a/*", "a/b/c", ETopicMatchType.NoMatch)]
        [InlineData("a/b", "a/c", ETopicMatchType.NoMatch)]
        public void SolaceTopicMatchesByItsWildcards(string topic, string target, ETopicMatchType expected)
        {
            Assert.Equal(expected, new SolaceTopic(topic).IsMatch(target));
        }

        [Fact]
        public void GARRERIADictionaryKeepsConcurrentWritesAndHoldsItsLockThroughForeach()
        {
            var dict = new GARRERIADictionary<int, int>(200);
            // Eight workers each write 500 disjoint keys, giving 4000 keys 0 to 3999; the sorted
            // key check shows that no write was lost.
            Parallel.For(0, 8, t => { for (int i = 0; i < 500; i++) dict[t * 500 + i] = i; });
            Assert.Equal(Enumerable.Range(0, 4000), dict.Keys.OrderBy(k => k));

            // While the enumerator is undisposed, an Add from another thread fails with
            // TimeoutException; after disposal the same Add succeeds, so disposing releases the
            // lock.
            using (var e = dict.GetEnumerator())
                Assert.IsType<TimeoutException>(OnOtherThread(() => dict.Add(-1, 0)));
            Assert.Null(OnOtherThread(() => dict.Add(-1, 0)));
            Assert.Equal(0, dict[-1]);
        }

        static Exception OnOtherThread(Action action)
        {
            Exception error = null;
            // Record.Exception captures the throw so it is returned to the test thread instead of
            // going unhandled on the worker.
            var thread = new Thread(() => error = Record.Exception(action));
            thread.Start();
            // Bounding the join keeps a blocked action from hanging the test.
            Assert.True(thread.Join(5000));
            return error;
        }

        public class Item { public string Name { get; set; } public List<int> Values { get; set; } }

        [Fact]
        public void JsonHelperRoundTrips()
        {
            string json = JsonHelper.Serialize(new Item { Name = "x", Values = new List<int> { 1, 2 } });
            var back = JsonHelper.Deserialize<Item>(json);
            Assert.Equal("x", back.Name);
            Assert.Equal(new[] { 1, 2 }, back.Values);
        }

        /// <summary>
        /// Overriding StackTrace gives the simplifiers a fixed trace without throwing anything.
        /// </summary>
        class TracedException : Exception
        {
            readonly string _trace;
            public TracedException(string trace) { _trace = trace; }
            public override string StackTrace => _trace;
        }

        [Fact]
        public void GetSimplifiedStackTraceKeepsFileAndLineOnly()
        {
            string nl = Environment.NewLine;
            var ex = new TracedException(@"   at A.B() in C:\src\File.cs:line 12" + nl + "   at X.Y()");
            // The first frame's text up to and including "C:\src\" is cut, leaving file and line;
            // the frame without " in " is kept as it is; every line ends with a newline, including
            // the last.
            string expected = "File.cs:line 12" + nl + "   at X.Y()" + nl;
            Assert.Equal(expected, DalraNix.ExceptionExtensions.GetSimplifiedStackTrace(ex));
            Assert.Equal(expected, AlveNia.Net.ExceptionLib.ExceptionExtensions.GetSimplifiedStackTrace(ex));
            // An exception that was never thrown has no stack trace, and both simplifiers return
            // null for it.
            Assert.Null(DalraNix.ExceptionExtensions.GetSimplifiedStackTrace(new Exception()));
            Assert.Null(AlveNia.Net.ExceptionLib.ExceptionExtensions.GetSimplifiedStackTrace(new Exception()));
        }
    }
}
