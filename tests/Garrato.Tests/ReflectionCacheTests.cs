/*
 * Checks that ReflectionCache reads, writes and calls private members of an object by name, and
 * how it answers a name the type does not have: GetFieldValue and SetFieldValue throw, while
 * TryGetFieldValue and InvokeMethod return null.
 */
using System;
using Garrato.Reflection;
using Xunit;

namespace Garrato.Tests
{
    public class ReflectionCacheTests
    {
        private class Target
        {
            private int count = 1;
            /// <summary>
            /// Returns the count after the addition, so the call's result and the field agree.
            /// </summary>
            private int Add(int value) => count += value;
        }

        [Fact]
        public void GetsAndSetsFieldsAndInvokesMethods()
        {
            Target target = new Target();
            Assert.Equal(1, ReflectionCache.GetFieldValue("count", target));
            ReflectionCache.SetFieldValue("count", target, 5);
            // 5 set above plus 3 gives 8. The next line reads the same 8 back from the field.
            Assert.Equal(8, ReflectionCache.InvokeMethod("Add", target, 3));
            Assert.Equal(8, ReflectionCache.TryGetFieldValue("count", target));
        }

        [Fact]
        public void UnknownFieldThrowsOrAnswersNull()
        {
            Target target = new Target();
            // The thrown message has to name the missing member.
            Exception error = Assert.Throws<Exception>(() => ReflectionCache.GetFieldValue("missing", target));
            Assert.Contains("missing", error.Message);
            Assert.Throws<Exception>(() => ReflectionCache.SetFieldValue("missing", target, 1));
            Assert.Null(ReflectionCache.TryGetFieldValue("missing", target));
            Assert.Null(ReflectionCache.InvokeMethod("Missing", target));
        }
    }
}
