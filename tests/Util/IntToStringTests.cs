/*
 * Checks ordinal suffixes: the last digit picks st, nd or rd, except when the last two digits are
 * 11 to 13, which take th; zero gets no suffix.
 */
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Util
{
    public class IntToStringTests
    {
        [Fact]
        public void OrdinalSuffixesFollowLastDigitsWithTeensAsTh()
        {
            Assert.Equal("1st", IntToString.IntToStringOrdinal(1));
            Assert.Equal("22nd", IntToString.IntToStringOrdinal(22));
            Assert.Equal("103rd", IntToString.IntToStringOrdinal(103));
            Assert.Equal("112th", IntToString.IntToStringOrdinal(112));
            Assert.Equal("0", IntToString.IntToStringOrdinal(0));
        }
    }
}
