using System;
using Galvilix.Utility;
using Microsoft.Win32;
using Xunit;

namespace Gartelix.Tests.Utility
{
    public class TrialTests : IDisposable
    {
        public TrialTests() { Registry.CurrentUser.DeleteSubKeyTree(TimeBomb.KeyPath, false); }
        public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(TimeBomb.KeyPath, false); }

        [Fact]
        public void NoBombCountsAsExpired()
        {
            Assert.False(TimeBomb.TimeBombExists());
            Assert.True(TimeBomb.Expired());
        }

        [Fact]
        public void TrialCountsDownTheDaysGiven()
        {
            TimeBomb.CreateRegistryTimeBomb(31);
            Assert.True(TimeBomb.TimeBombExists());
            Assert.False(TimeBomb.Expired());
            Assert.InRange(TimeBomb.RemainingTime().TotalDays, 30.99, 31);
        }

        [Fact]
        public void ZeroDayBombExpiresNow()
        {
            TimeBomb.CreateRegistryTimeBomb(0);
            Assert.True(TimeBomb.Expired());
            Assert.Equal(TimeSpan.Zero, TimeBomb.RemainingTime());
        }

        [Fact]
        public void ClockSetBackBeforeTheBombExpires()
        {
            TimeBomb.CreateRegistryTimeBomb(31);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TimeBomb.KeyPath))
            {
                key.SetValue("Set", DateTime.UtcNow.AddDays(1).Ticks.ToString());
            }
            Assert.True(TimeBomb.Expired());
        }

        [Fact]
        public void RegistrationKeepsTheLongBomb()
        {
            TimeBomb.CreateRegistryTimeBomb(100 * 365);
            TimeBomb.AlreadyRegistered = true;
            TimeBomb.CreateRegistryTimeBomb(31);
            Assert.True(TimeBomb.RemainingTime().TotalDays > 36000);
            TimeBomb.AlreadyRegistered = false;
            TimeBomb.CreateRegistryTimeBomb(0);
            Assert.True(TimeBomb.Expired());
        }
    }
}
