/*
 * Checks that a dictionary composed into one string decomposes back to the same pairs, and that
 * malformed text throws FormatException.
 */
using System;
using System.Collections.Generic;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class StringDataUtilTests
    {
        [Fact]
        public void ComposedDataDecomposesToTheSamePairs()
        {
            // The values hold ;, =, ? and backslashes, and one is empty; all must survive the
            // round trip.
            var data = new Dictionary<string, string> { { "url", "http://h/a?b=c;d" }, { "path\\key", "x\\y" }, { "empty", "" } };
            Assert.Equal(data, data.ComposeData().DecomposeData());
        }

        [Theory]
        [InlineData("host=a;port")]
        [InlineData("host=a\\")]
        public void MalformedDataThrows(string text)
        {
            // A key without "=" and a trailing lone backslash are both rejected.
            Assert.Throws<FormatException>(() => text.DecomposeData());
        }
    }
}
