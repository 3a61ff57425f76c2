/*
 * Groups processing results by result code and keeps at most one entry per file path, compared
 * case-insensitively. The constructor uses reflection to create an empty list for the ResultCode
 * values. UpdateStats then adds entries or moves them between lists, and the public indexers read
 * whole lists or single entries back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;

namespace Gartelix.Client.AutoSync
{
    public class SuplementarySyncStats
    {
        /// <summary>
        /// Maps each result code to the entries currently filed under it; through UpdateStats a
        /// path sits in at most one list.
        /// </summary>
        Dictionary<ResultCode, List<ProcessingEventArgs>> stats;

        #region Constructors
        public SuplementarySyncStats()
        {
            FieldInfo[] resultCodeFields = typeof(ResultCode).GetFields();

            if (stats == null)
                stats = new Dictionary<ResultCode, List<ProcessingEventArgs>>(resultCodeFields.Length - 1);

            // Starts at 1 and skips field 0, so capacity and key count are both Length - 1; any
            // code not added here makes later lookups for it throw.
            for (int i = 1; i < resultCodeFields.Length; i++)
            {
                ResultCode rc = (ResultCode)resultCodeFields[i].GetValue(default(ResultCode));
                stats.Add(rc, new List<ProcessingEventArgs>());
            }
        }
        #endregion

        #region Indexers
        public List<ProcessingEventArgs> this[ResultCode key]
        {
            get
            {
                return stats[key];
            }
        }

        public ProcessingEventArgs this[ResultCode key, int index]
        {
            get
            {
                return stats[key][index];
            }
        }

        /// <summary>
        /// Scans every list in turn, ignoring case, and returns the first entry whose path matches,
        /// or null if none does.
        /// </summary>
        private ProcessingEventArgs this[string filePath]
        {
            get
            {
                foreach (ResultCode key in stats.Keys)
                {
                    foreach (ProcessingEventArgs pea in stats[key])
                    {
                        if (string.Compare(pea.File, filePath, true) == 0)
                            return pea;
                    }
                }
                return null;
            }
        }
        #endregion

        #region Methods
        public void UpdateStats(ProcessingEventArgs item)
        {
            try
            {
                if (string.IsNullOrEmpty(item.File)) return;

                ProcessingEventArgs tmp = this[item.File];

                // A repeat path with the same result keeps the earlier entry and drops item; a
                // path first filed under one code and then reported with another is removed from
                // the first list and appended to the second.
                if (tmp == null)
                {
                    AddArgument(item);
                }
                else if (tmp.Result != item.Result)
                {
                    stats[tmp.Result].Remove(tmp);
                    AddArgument(item);
                }

            }
            catch (Exception e) { throw e; }
        }

        private void AddArgument(ProcessingEventArgs arg)
        {
            stats[arg.Result].Add(arg);
        }
        #endregion
    }
}
