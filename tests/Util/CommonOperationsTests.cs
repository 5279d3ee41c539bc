/*
 * Exercises path and text helpers: wildcard patterns turned into regular expressions, path
 * validity with network prefixes, quote and extension handling, and normalizing and relativizing
 * paths by whole components.
 */
using System.IO;
using BRANELOR.Cyrarex.Util.IO;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Util
{
    public class CommonOperationsTests
    {
        [Fact]
        public void WildcardWithoutStarsIsAContainsSearch()
        {
            // With no star the pattern matches anywhere in the input, so "xxabcxx" matches.
            var regex = CommonOperations.WildcardToRegex("abc");
            Assert.Matches(regex, "xxabcxx");
            Assert.DoesNotMatch(regex, "zzz");

            // A bar separates alternatives; the matches below show case is ignored and each
            // alternative must reach the end, so "model.key.bak" fails.
            var either = CommonOperations.WildcardToRegex("*.key|*.fil");
            Assert.Matches(either, "MODEL.KEY");
            Assert.Matches(either, "model.fil");
            Assert.DoesNotMatch(either, "model.pst");
            Assert.DoesNotMatch(either, "model.key.bak");
            // "x*" must start the name, so "ax.txt" matches neither alternative.
            Assert.DoesNotMatch(CommonOperations.WildcardToRegex("*.key|x*"), "ax.txt");
        }

        [Fact]
        public void NetworkPrefixesAreStrippedByTheirOwnLength()
        {
            // "\\\a" lost its first name character (and then threw on an empty path).
            Assert.True(CommonOperations.IsValidPath(@"\\\a"));
            Assert.True(CommonOperations.IsValidPath(@"\\server\share"));
            Assert.False(CommonOperations.IsValidPath(" "));
        }

        [Fact]
        public void QuotesAndExtensions()
        {
            Assert.True(CommonOperations.IsQuotedLine("  \"a b\" "));
            Assert.Equal("a b", CommonOperations.StripQuotes("\" a b \""));
            Assert.Equal("model.key", CommonOperations.EnsureExtension("model", ".key"));
        }

        [Fact]
        public void PathsAreNormalizedAndMadeRelativeByWholeComponents()
        {
            // ".." drops the last component, not an earlier one of the same name.
            Assert.Equal(Path.Combine("a", "b"), CommonOperations.NormalizePath("a/b/a/.."));

            // "abc" is a sibling of "ab", not inside it.
            string temp = Path.GetTempPath();
            // The result climbs out of "ab" and back into "abc", because the two names differ as
            // whole components.
            Assert.Equal(Path.Combine("..", "abc", "d"), CommonOperations.GetRelativePath(Path.Combine(temp, "abc", "d"), Path.Combine(temp, "ab"), true));
        }
    }
}
