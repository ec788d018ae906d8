/*
 * Checks the string helpers with no window: marker extraction giving an empty string when a marker
 * is missing, phone formatting by a pattern and allowed leading digits, and an RSA round trip of
 * non-ASCII text.
 */
using Xunit;

namespace Obsalin.Tests
{
    public class HelperTests
    {
        [Fact]
        public void MarkersFindTheirTextAndGiveEmptyWhenMissing()
        {
            Assert.Equal("416", StringHelper.GetBetween("tel:(416) 555", "(", ")"));
            // An opening marker with no closing one, or the reverse, gives an empty string, not
            // the rest of the text.
            Assert.Equal("", StringHelper.GetBetween("tel:(416 555", "(", ")"));
            Assert.Equal("", StringHelper.GetBetween("tel:416) 555", "(", ")"));
            Assert.Equal(" 555", "(416) 555".GetAfter(")"));
            Assert.Equal("", "416 555".GetAfter(")"));
            Assert.Equal("(416", "(416) 555".GetBefore(")"));
            Assert.Equal("", "416 555".GetBefore(")"));
        }

        [Fact]
        public void FormatPhoneFillsTheFormatAndKeepsOnlyTheFilteredInitials()
        {
            Assert.Equal("(416) 555-0101", "+1 416.555.0101".FormatPhone("(XXX) XXX-XXXX", ""));
            Assert.Equal("+1 416.555.0101", "+1 416.555.0101".FormatPhone("", ""));
            // With fewer digits than X slots the input comes back unchanged.
            Assert.Equal("555-01", "555-01".FormatPhone("XXX-XXX-XXXX", ""));
            Assert.Equal("416-555-0101", "4165550101".FormatPhone("XXX-XXX-XXXX", "905, 416"));
            // 416 is not among the allowed initials, so the number becomes empty.
            Assert.Equal("", "4165550101".FormatPhone("XXX-XXX-XXXX", "905"));
        }

        [Fact]
        public void RsaRoundTripsExactly()
        {
            var secret = "pässword ✓";
            var encrypted = secret.EncryptRSA("");
            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, encrypted.DecryptRSA(""));
            Assert.Equal("", "".EncryptRSA("").DecryptRSA(""));
        }
    }
}
