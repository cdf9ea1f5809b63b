/*
 * Tests IPAddressEx: stepping and comparing addresses in a range, Parse against TryParse on bad
 * text, equality of IPv6 addresses, and the IPv4 class flags, checked one address at a time.
 */
using System;
using System.Linq;
using Xunit;

namespace IonConfigTool.Tests
{
    public class IPAddressExTests
    {
        [Fact]
        public void WalkingARangeCarriesIntoTheNextByte()
        {
            IPAddressEx address = IPAddressEx.Parse("10.0.0.254");
            IPAddressEx end = IPAddressEx.Parse("10.0.1.0");
            int count = 0;
            for (; address <= end; address++)
                count++;

            Assert.Equal(3, count);
            Assert.Equal("10.0.1.1", address.ToString());
            Assert.True(address > end);
            Assert.True(end >= IPAddressEx.Parse("10.0.1.0"));
            Assert.True(IPAddressEx.Parse("9.255.255.255") < end);
        }

        [Fact]
        public void ParseThrowsAndTryParseGivesNullOnBadText()
        {
            Assert.Equal(new byte[] { 192, 168, 1, 20 }, IPAddressEx.TryParse("192.168.1.20").GetAddressBytes());
            // On bad text, TryParse gives null and Parse throws FormatException.
            Assert.Null(IPAddressEx.TryParse("192.168.1.x"));
            Assert.Throws<FormatException>(() => IPAddressEx.Parse("192.168.1.x"));
        }

        [Fact]
        public void IPv6AddressesAreEqualOnlyWhenAllTheirBytesAre()
        {
            Assert.True(IPAddressEx.Parse("2001:db8::1").Equals(IPAddressEx.Parse("2001:db8::1")));
            Assert.False(IPAddressEx.Parse("2001:db8::1").Equals(IPAddressEx.Parse("2001:db9::1")));
            Assert.False(IPAddressEx.Parse("::1.2.3.4").Equals(IPAddressEx.Parse("1.2.3.4")));
        }

        [Theory]
        [InlineData("0.0.0.0", "Wildcard")]
        [InlineData("127.0.0.1", "Loopback")]
        [InlineData("255.255.255.255", "GlobalBroadcast LocalBroadcast")]
        [InlineData("192.168.1.255", "LocalBroadcast")]
        [InlineData("10.255.0.1", "")]
        [InlineData("224.0.0.0", "Multicast")]
        [InlineData("239.255.255.255", "LocalBroadcast Multicast")]
        [InlineData("240.0.0.1", "")]
        [InlineData("169.254.10.1", "Linklocal")]
        [InlineData("169.254.255.255", "LocalBroadcast Linklocal")]
        public void ClassifiesIPv4Addresses(string text, string expected)
        {
            IPAddressEx address = IPAddressEx.Parse(text);
            // Flag names are joined in a fixed order and nulls are dropped, so an address with no
            // flag gives an empty string.
            string actual = string.Join(" ", new[]
            {
                address.IsIPv4Wildcard ? "Wildcard" : null,
                address.IsIPv4Loopback ? "Loopback" : null,
                address.IsIPv4GlobalBroadcast ? "GlobalBroadcast" : null,
                address.IsIPv4LocalBroadcast ? "LocalBroadcast" : null,
                address.IsIPv4Multicast ? "Multicast" : null,
                address.IsIPv4Linklocal ? "Linklocal" : null,
            }.Where(name => name != null));

            Assert.Equal(expected, actual);
        }
    }
}
