using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;

namespace Galvilix.Utility
{
    /// <summary>
    /// The trial period, kept in HKCU\Software\Gartelix\&lt;ProductName setting&gt;\TimeBomb as the
    /// time it was set and the time it expires. A missing or unreadable bomb, or a clock set back
    /// before the bomb was set, counts as expired.
    /// </summary>
    public static class TimeBomb
    {
        internal static string KeyPath
        {
            get
            {
                string product = ConfigurationManager.AppSettings["ProductName"];
                if (string.IsNullOrEmpty(product))
                {
                    Assembly a = Assembly.GetEntryAssembly();
                    if (a == null)
                    {
                        a = typeof(TimeBomb).Assembly;
                    }
                    product = a.GetName().Name;
                }
                return @"Software\Gartelix\" + product + @"\TimeBomb";
            }
        }

        public static bool TimeBombExists()
        {
            return Read("Expires") != null;
        }

        /// <summary>
        /// Sets the trial to end in the given number of days (0 = now). A registered copy keeps
        /// a bomb that ends later than the new one.
        /// </summary>
        public static void CreateRegistryTimeBomb(int days)
        {
            DateTime now = DateTime.UtcNow;
            DateTime expires = now.AddDays(days);
            if (Read("Registered") == bool.TrueString && TimeBombExists() && now + RemainingTime() > expires)
            {
                DBG.INFO("TimeBomb::CreateRegistryTimeBomb() - registered, keeping the later bomb");
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("Set", now.Ticks.ToString(CultureInfo.InvariantCulture));
                key.SetValue("Expires", expires.Ticks.ToString(CultureInfo.InvariantCulture));
            }
            DBG.INFO("TimeBomb::CreateRegistryTimeBomb() - expires in " + days + " days");
        }

        public static bool Expired()
        {
            return RemainingTime() <= TimeSpan.Zero;
        }

        /// <summary>
        /// Time left in the trial; zero when expired, missing or the clock is behind the bomb.
        /// </summary>
        public static TimeSpan RemainingTime()
        {
            long set, expires;
            if (!long.TryParse(Read("Set"), NumberStyles.Integer, CultureInfo.InvariantCulture, out set)
                || !long.TryParse(Read("Expires"), NumberStyles.Integer, CultureInfo.InvariantCulture, out expires))
            {
                return TimeSpan.Zero;
            }
            long now = DateTime.UtcNow.Ticks;
            if (now < set || now >= expires)
            {
                return TimeSpan.Zero;
            }
            return new TimeSpan(expires - now);
        }

        /// <summary>
        /// Set after a valid registration: later trial bombs no longer shorten the current one.
        /// </summary>
        public static bool AlreadyRegistered
        {
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    key.SetValue("Registered", value.ToString());
                }
            }
        }

        private static string Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }
    }
}
