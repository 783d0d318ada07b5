using System;
using System.Net;
using FileWatch;
using ScriptEngine;
using Seldevel.Utils;
using Xunit;

namespace PingPlotter.Tests
{
    public class UtilityRulesTests
    {
        [Fact]
        public void FloorToWholePeriodCutsToAMultipleOfThePeriod()
        {
            var time = new DateTime(2024, 3, 5, 10, 7, 33, DateTimeKind.Utc);

            Assert.Equal(new DateTime(2024, 3, 5, 10, 5, 0, DateTimeKind.Utc), time.FloorToWholePeriod(TimeSpan.FromMinutes(5).Ticks));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 7, 32, 500, DateTimeKind.Utc), time.FloorToWholePeriod(TimeSpan.FromSeconds(2.5).Ticks));
            Assert.Equal(DateTimeKind.Utc, time.FloorToWholePeriod(TimeSpan.TicksPerHour).Kind);
        }

        [Fact]
        public void TimeSpansAreReadAndWrittenAsPeopleWriteThem()
        {
            var helper = new JavascriptHelper();

            Assert.Equal(TimeSpan.FromMinutes(60), helper.TimeSpanFromString("60 minutes"));
            Assert.Equal(TimeSpan.FromSeconds(2.5), helper.TimeSpanFromString(" 2.5 Seconds"));
            Assert.Equal(TimeSpan.FromMinutes(90), helper.TimeSpanFromString("1h 30m"));
            Assert.Equal(TimeSpan.FromMilliseconds(500), helper.TimeSpanFromString("500ms"));
            Assert.Equal(TimeSpan.FromMinutes(10), helper.TimeSpanFromString("0:10:00"));
            Assert.Equal(TimeSpan.FromSeconds(5), helper.TimeSpanFromString("5"));
            Assert.Equal(TimeSpan.Zero, helper.TimeSpanFromString("Auto"));
            Assert.Equal(TimeSpan.Zero, helper.TimeSpanFromString("5 parsecs"));

            Assert.Equal("2.5 seconds", helper.TimeSpanToDisplay(TimeSpan.FromSeconds(2.5)));
            Assert.Equal("90 minutes", helper.TimeSpanToDisplay(TimeSpan.FromMinutes(90)));
            Assert.Equal("1 hour", helper.TimeSpanToDisplay(TimeSpan.FromHours(1)));
            Assert.Equal(TimeSpan.FromDays(2), helper.TimeSpanFromString(helper.TimeSpanToDisplay(TimeSpan.FromDays(2))));
        }

        [Fact]
        public void AddressesMatchMasksAndCompareAcrossForms()
        {
            Assert.True(new IPAddressMask("10.0.0.0/8").Matches(IPAddress.Parse("10.200.3.4")));
            Assert.False(new IPAddressMask("10.0.0.0/8").Matches(IPAddress.Parse("11.0.0.1")));
            Assert.True(new IPAddressMask("192.168.1.128/25").Matches(IPAddress.Parse("192.168.1.200")));
            Assert.False(new IPAddressMask("192.168.1.128/25").Matches(IPAddress.Parse("192.168.1.100")));
            Assert.True(new IPAddressMask("192.168.*.1").Matches(IPAddress.Parse("::ffff:192.168.77.1")));
            Assert.False(new IPAddressMask("192.168.*.1").Matches(IPAddress.Parse("192.168.77.2")));
            Assert.True(new IPAddressMask("fd00::/8").Matches(IPAddress.Parse("fd12::1")));
            Assert.False(new IPAddressMask("fd00::/8").Matches(IPAddress.Parse("10.0.0.1")));
            Assert.Throws<FormatException>(() => new IPAddressMask("10.0.0.0/33"));

            Assert.True(AddressComparer.AreSame(IPAddress.Parse("10.0.0.1"), IPAddress.Parse("::ffff:10.0.0.1")));
            Assert.False(AddressComparer.AreSame(IPAddress.Parse("10.0.0.1"), null));
            Assert.True(AddressComparer.IsEmpty(IPAddress.None));
            Assert.Equal(string.Empty, AddressComparer.ToText(IPAddress.Any));
            Assert.True(AddressComparer.ToNumber(IPAddress.Parse("10.0.0.2")) > AddressComparer.ToNumber(IPAddress.Parse("9.255.255.255")));
        }
    }
}
