/*
 * Checks the trial timer that TimeBomb keeps in the registry: a missing timer counts as expired,
 * and so does a stored set time later than now. Once registered, a shorter new timer does not
 * replace the long one.
 */
using System;
using System.Configuration;
using Galvilix.Utility;
using Microsoft.Win32;
using Xunit;

namespace Gartelix.Tests.Utility
{
    public class TrialTests : IDisposable
    {
        // where the program keeps the trial: HKCU\Software\Gartelix\<ProductName setting>\TimeBomb
        private static readonly string KeyPath = @"Software\Gartelix\" + ConfigurationManager.AppSettings["ProductName"] + @"\TimeBomb";

        /// <summary>
        /// Both remove the whole key without throwing when it is absent, so each test starts and
        /// ends with no timer.
        /// </summary>
        public TrialTests() { Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false); }
        public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false); }

        [Fact]
        public void NoBombCountsAsExpired()
        {
            Assert.False(TimeBomb.TimeBombExists());
            Assert.True(TimeBomb.Expired());
        }

        [Fact]
        public void ClockSetBackBeforeTheBombExpires()
        {
            TimeBomb.CreateRegistryTimeBomb(31);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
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
            // 100 * 365 is 36500 days, so more than 36000 days left shows that the 31-day call
            // made while registered was ignored.
            Assert.True(TimeBomb.RemainingTime().TotalDays > 36000);
            TimeBomb.AlreadyRegistered = false;
            TimeBomb.CreateRegistryTimeBomb(0);
            Assert.True(TimeBomb.Expired());
        }
    }
}
