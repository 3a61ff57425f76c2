using System.Collections.Specialized;

namespace Galvilix.Utility
{
    /// <summary>
    /// Command-line switches: "--key", "-key" or "/key", with the value either joined by '=' or ':'
    /// ("--key=value") or in the next argument that is no switch.
    /// </summary>
    public partial class ArgumentsParser
    {
        /// <summary>
        /// Keys are the switch names without prefix; a switch with no value holds boxed true.
        /// </summary>
        public static HybridDictionary Parse(string[] args)
        {
            HybridDictionary result = new HybridDictionary(true);
            string pending = null;
            foreach (string arg in args)
            {
                string name = SwitchName(arg);
                if (name == null)
                {
                    if (pending != null)
                    {
                        result[pending] = arg;
                        pending = null;
                    }
                    continue;
                }
                int sep = name.IndexOfAny(new char[] { '=', ':' });
                if (sep > 0)
                {
                    result[name.Substring(0, sep)] = name.Substring(sep + 1);
                    pending = null;
                }
                else
                {
                    result[name] = true;
                    pending = name;
                }
            }
            return result;
        }

        /// <summary>
        /// The name of a switch without its prefix, or null for a value. A "/" starts a switch only
        /// when no further path separator follows, so that Unix paths stay values.
        /// </summary>
        private static string SwitchName(string arg)
        {
            if (arg.StartsWith("--"))
            {
                return arg.Length > 2 ? arg.Substring(2) : null;
            }
            if ((arg.StartsWith("-") || arg.StartsWith("/")) && arg.Length > 1 && arg.IndexOfAny(new char[] { '/', '\\' }, 1) < 0)
            {
                return arg.Substring(1);
            }
            return null;
        }
    }
}
