using System.Collections.Specialized;

namespace Galvilix.Utility
{
    /// <summary>
    /// The instance form: the switches of one command line by name (case-insensitive).
    /// </summary>
    public partial class ArgumentsParser
    {
        private HybridDictionary mArgs;

        public ArgumentsParser(string[] args)
        {
            mArgs = Parse(args);
        }

        /// <summary>The switch's value, "true" for a switch without a value, null when absent.</summary>
        public string this[string key]
        {
            get
            {
                object value = mArgs[key];
                return value is bool ? "true" : (string)value;
            }
        }
    }
}
