/*
 * Holds folder rules as a hand-built typed DataSet, reads and writes them as one XML file, and
 * filters them per plan. ProcessingRulesManager keeps a single ProcessingRules loaded from the
 * static PathToRules, which has to be set before LoadRules or SaveRules. ProcessingRulesHelper
 * copies the rows of one plan into a new set and caches that copy by plan id until
 * ClearFilteredRuleCache is called. Changing or reloading the shared rules does not clear that
 * cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Galvilix.DataClad
{
    /// <summary>
    /// The processing rules: one row per folder of a plan (ID = which side, ProviderID = the plan,
    /// Path = the folder).
    /// </summary>
    public class ProcessingRules : DataSet
    {
        private ProcessingRuleDataTable mProcessingRule;

        public ProcessingRules()
        {
            DataSetName = "ProcessingRules";
            // The table is added to Tables so that ReadXml and WriteXml map its rows to elements
            // named ProcessingRule.
            mProcessingRule = new ProcessingRuleDataTable();
            Tables.Add(mProcessingRule);
        }

        public ProcessingRuleDataTable ProcessingRule
        {
            get { return mProcessingRule; }
        }

        /// <summary>
        /// DataTable itself is not IEnumerable. Enumerating Rows here lets foreach walk the table
        /// directly, with each item cast to ProcessingRuleRow.
        /// </summary>
        public class ProcessingRuleDataTable : DataTable, IEnumerable
        {
            public ProcessingRuleDataTable() : base("ProcessingRule")
            {
                Columns.Add("ID", typeof(string));
                Columns.Add("ProviderID", typeof(string));
                Columns.Add("Path", typeof(string));
            }

            public ProcessingRuleRow AddProcessingRuleRow(string id, string providerId, string path)
            {
                // NewRow goes through NewRowFromBuilder below, so this cast holds. The values are
                // set before Rows.Add attaches the row.
                ProcessingRuleRow row = (ProcessingRuleRow)NewRow();
                row.ID = id;
                row.ProviderID = providerId;
                row.Path = path;
                Rows.Add(row);
                return row;
            }

            /// <summary>
            /// Together with NewRowFromBuilder, this makes the table create ProcessingRuleRow both
            /// for NewRow and for rows loaded by ReadXml. Without both overrides, the casts here
            /// and in foreach loops over the table would throw InvalidCastException.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(ProcessingRuleRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ProcessingRuleRow(builder);
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }
        }

        public class ProcessingRuleRow : DataRow
        {
            internal ProcessingRuleRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string ID
            {
                // The "as string" turns a DBNull from an unset column into null; the other two
                // properties do the same.
                get { return this["ID"] as string; }
                set { this["ID"] = value; }
            }

            public string ProviderID
            {
                get { return this["ProviderID"] as string; }
                set { this["ProviderID"] = value; }
            }

            public string Path
            {
                get { return this["Path"] as string; }
                set { this["Path"] = value; }
            }
        }
    }

    /// <summary>
    /// The rules file shared by the engine and the client (PathToRules).
    /// </summary>
    public class ProcessingRulesManager
    {
        private static ProcessingRulesManager mInstance;
        /// <summary>
        /// Static and shared by every user of the manager.
        /// </summary>
        private static string mPathToRules;
        /// <summary>
        /// Starts as an empty set, so Rules can be used before LoadRules.
        /// </summary>
        private ProcessingRules mRules = new ProcessingRules();

        public static string PathToRules
        {
            get { return mPathToRules; }
            set { mPathToRules = value; }
        }

        public static ProcessingRulesManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ProcessingRulesManager();
                }
                return mInstance;
            }
        }

        public ProcessingRules Rules
        {
            get { return mRules; }
        }

        /// <summary>Reads the rules file; a missing file gives no rules.</summary>
        public void LoadRules()
        {
            // Reads into a fresh set and swaps it in only afterwards, so a failing ReadXml keeps
            // the old rules. References taken from Rules earlier still point at the old set. A
            // null or missing path fails File.Exists and yields an empty set.
            ProcessingRules rules = new ProcessingRules();
            if (File.Exists(mPathToRules))
            {
                rules.ReadXml(mPathToRules);
            }
            mRules = rules;
        }

        public void SaveRules()
        {
            // A null PathToRules throws here because GetDirectoryName returns null; a bare file
            // name gives an empty folder name, which CreateDirectory also rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(mPathToRules));
            // WriteXml writes the rows without a schema, and LoadRules reads them back into the
            // typed table by element name.
            mRules.WriteXml(mPathToRules);
        }
    }

    public static class ProcessingRulesHelper
    {
        /// <summary>
        /// Keyed by the plan id string exactly as passed and shared across threads, so every access
        /// takes the lock on the dictionary.
        /// </summary>
        private static Dictionary<string, ProcessingRules> mFilteredRuleCache = new Dictionary<string, ProcessingRules>();

        public static void ClearFilteredRuleCache()
        {
            lock (mFilteredRuleCache)
            {
                mFilteredRuleCache.Clear();
            }
        }

        /// <summary>
        /// The rows of one plan, kept until ClearFilteredRuleCache; ignoreCase compares the plan
        /// ids without case.
        /// </summary>
        public static ProcessingRules FilterByProviderID(ProcessingRules rules, string providerId, bool ignoreCase)
        {
            lock (mFilteredRuleCache)
            {
                ProcessingRules filtered;
                // The key ignores both ignoreCase and which rules set was passed. Once "ABC" is
                // cached, it returns that first result even for another set, while "abc" gets an
                // entry of its own. A null providerId throws ArgumentNullException.
                if (!mFilteredRuleCache.TryGetValue(providerId, out filtered))
                {
                    filtered = new ProcessingRules();
                    foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
                    {
                        // String.Compare ranks null below any string, so a row without a
                        // ProviderID never matches a non-null id.
                        if (String.Compare(row.ProviderID, providerId, ignoreCase) == 0)
                        {
                            // Values are copied into new rows, so edits to the filtered set never
                            // reach the source rules.
                            filtered.ProcessingRule.AddProcessingRuleRow(row.ID, row.ProviderID, row.Path);
                        }
                    }
                    mFilteredRuleCache[providerId] = filtered;
                }
                return filtered;
            }
        }

        /// <summary>The row's folder with environment variables expanded.</summary>
        public static string GetLiteralPathForRow(ProcessingRules.ProcessingRuleRow row)
        {
            // A null Path becomes an empty string. Variables that are not defined stay as written,
            // so "%NOPE%\x" comes back unchanged.
            return Environment.ExpandEnvironmentVariables((row.Path != null) ? row.Path : string.Empty);
        }
    }
}
