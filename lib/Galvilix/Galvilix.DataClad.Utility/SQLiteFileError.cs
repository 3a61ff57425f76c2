/*
 * Keeps one plan's file errors in an SQLite file and turns them into list entries. SQLiteFileError
 * writes, reads and deletes rows keyed by file path. AutoBackupErrorItem carries one row and
 * renders it through the ErrorDefinitions table of error texts. ErrorLogColumnSorter orders
 * ListView rows that hold such items. Every public SQLiteFileError call opens its own connection,
 * which creates the table when missing, and disposes it before returning, so no connection
 * outlives a call. Time stamps are stored as the ticks of the local time when the row was written,
 * and are rebuilt into a DateTime on reading.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace Galvilix.DataClad.Utility
{
    /// <summary>
    /// One plan's file errors in its SQLite file: the latest error per file path.
    /// </summary>
    public class SQLiteFileError
    {
        /// <summary>
        /// Only stored here, so neither the database file nor its folder has to exist until Add
        /// runs.
        /// </summary>
        private string mPath;

        public SQLiteFileError(string dbPath)
        {
            mPath = dbPath;
        }

        /// <summary>
        /// Makes sure the FileErrors table exists, so each caller can query without a separate
        /// setup step. The caller owns the returned connection and must dispose it. FileName is the
        /// primary key, which is what lets INSERT OR REPLACE keep one row per file.
        /// </summary>
        private SqliteConnection Open()
        {
            SqliteConnection con = new SqliteConnection("Data Source=" + mPath + ";Version=3");
            con.Open();
            Execute(con, "CREATE TABLE IF NOT EXISTS FileErrors (FileName TEXT PRIMARY KEY, ErrorID INTEGER, FileTimeStamp INTEGER)", null, 0);
            return con;
        }

        private static void Execute(SqliteConnection con, string sql, string file, int errorId)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@file", file);
                cmd.Parameters.AddWithValue("@id", errorId);
                cmd.Parameters.AddWithValue("@time", DateTime.Now.Ticks);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Records (or replaces) the error of a file.</summary>
        public void Add(int errorId, string fileName)
        {
            // The folder is created first because SQLite can create a missing database file but
            // cannot open one whose folder is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(mPath));
            using (SqliteConnection con = Open())
            {
                // A path that is already listed gets its row replaced. Recording error 2 and then
                // error 1 for the same path leaves only error 1, with the newer time stamp.
                Execute(con, "INSERT OR REPLACE INTO FileErrors (FileName, ErrorID, FileTimeStamp) VALUES (@file, @id, @time)", fileName, errorId);
            }
        }

        /// <summary>The errors as AutoBackupErrorItem; none when the file does not exist.</summary>
        public ArrayList GetAll()
        {
            ArrayList list = new ArrayList();
            // Checked before Open because opening would create an empty database file; a plan that
            // never had an error therefore leaves no file behind.
            if (!File.Exists(mPath))
            {
                return list;
            }
            using (SqliteConnection con = Open())
            using (SqliteCommand cmd = new SqliteCommand("SELECT ErrorID, FileTimeStamp, FileName FROM FileErrors", con))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    // Columns are read by their position in the SELECT: ErrorID as int, ticks as
                    // long, FileName as string. There is no ORDER BY, so the order is up to
                    // SQLite, and sorting is left to ErrorLogColumnSorter.
                    list.Add(new AutoBackupErrorItem(r.GetInt32(0), new DateTime(r.GetInt64(1)), r.GetString(2)));
                }
            }
            return list;
        }

        public void Remove(string fileName)
        {
            // Nothing is done when the file was never created. Deleting a path that has no row
            // changes nothing.
            if (File.Exists(mPath))
            {
                using (SqliteConnection con = Open())
                {
                    Execute(con, "DELETE FROM FileErrors WHERE FileName = @file", fileName, 0);
                }
            }
        }
    }

    /// <summary>
    /// A snapshot of one FileErrors row, built by GetAll and never changed afterwards.
    /// </summary>
    public class AutoBackupErrorItem
    {
        private int mErrorID;
        private DateTime mFileTimeStamp;
        private string mFileName;

        public AutoBackupErrorItem(int errorId, DateTime timeStamp, string fileName)
        {
            mErrorID = errorId;
            mFileTimeStamp = timeStamp;
            mFileName = fileName;
        }

        public int ErrorID { get { return mErrorID; } }
        public DateTime FileTimeStamp { get { return mFileTimeStamp; } }
        public string FileName { get { return mFileName; } }

        public override string ToString()
        {
            // The id is looked up by its decimal text because the definition IDs are strings.
            DataRow row = ErrorDefinitions.Instance.Select(mErrorID.ToString());
            // Uses the Short column (index 2) of the definition. An id without a definition falls
            // back to the enum name, so 0 shows "Unknown", and an id outside the enum, such as 7,
            // shows as the digits "7".
            string text = row != null ? row[2].ToString() : ((ErrorDefinitions.FileErrorResultCode)mErrorID).ToString();
            // Gives the general local date and time, a colon and the error text, then the path on
            // a second line.
            return String.Format("{0}: {1}\r\n{2}", mFileTimeStamp.ToString("G"), text, mFileName);
        }
    }

    /// <summary>
    /// The file error ids with their image index, short text and long text ({0} = product).
    /// </summary>
    public class ErrorDefinitions
    {
        /// <summary>
        /// Values 1 to 3 match the ID strings of the table rows below. Unknown has no row.
        /// </summary>
        public enum FileErrorResultCode
        {
            Unknown = 0,
            CopyFailed = 1,
            AccessDenied = 2,
            LowDiskSpace = 3
        }

        private static ErrorDefinitions mInstance;
        private DataTable mTable;

        /// <summary>
        /// Built on first access and then shared by every caller.
        /// </summary>
        public static ErrorDefinitions Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ErrorDefinitions();
                }
                return mInstance;
            }
        }

        private ErrorDefinitions()
        {
            mTable = new DataTable("ErrorDefinitions");
            mTable.Columns.Add("ID", typeof(string));
            mTable.Columns.Add("Image", typeof(int));
            mTable.Columns.Add("Short", typeof(string));
            mTable.Columns.Add("Long", typeof(string));
            mTable.Rows.Add("1", 0, "Copy failed", "{0} could not copy this file. It will try again at the next change or verify.");
            mTable.Rows.Add("2", 0, "Access denied", "{0} may not read or write this file. Check the file's permissions.");
            mTable.Rows.Add("3", 1, "Low disk space", "The destination has less free space than {0} keeps free. Free some space, then click the plan's icon.");
        }

        /// <summary>The row of an error id, or null.</summary>
        public DataRow Select(string id)
        {
            // Quotes are doubled because the id is placed inside a quoted DataTable filter
            // expression; an id containing a quote would otherwise break the expression. Only the
            // first matching row is returned.
            DataRow[] rows = mTable.Select("ID = '" + id.Replace("'", "''") + "'");
            return rows.Length > 0 ? rows[0] : null;
        }
    }

    /// <summary>
    /// Sorts the error list by a column; the time column (1) by the item's time stamp.
    /// </summary>
    public class ErrorLogColumnSorter : IComparer
    {
        private int mSortColumn;
        /// <summary>
        /// Starts at None, under which Compare reports every pair as equal until a caller sets
        /// Order.
        /// </summary>
        private SortOrder mOrder = SortOrder.None;

        public int SortColumn
        {
            get { return mSortColumn; }
            set { mSortColumn = value; }
        }

        public SortOrder Order
        {
            get { return mOrder; }
            set { mOrder = value; }
        }

        public int Compare(object x, object y)
        {
            ListViewItem a = (ListViewItem)x;
            ListViewItem b = (ListViewItem)y;
            int result;
            // Column 1 holds formatted time text, whose text order need not follow time, so the
            // stored stamps are compared when both rows carry an AutoBackupErrorItem. Rows without
            // one fall back to comparing text.
            if (mSortColumn == 1 && a.Tag is AutoBackupErrorItem && b.Tag is AutoBackupErrorItem)
            {
                result = ((AutoBackupErrorItem)a.Tag).FileTimeStamp.CompareTo(((AutoBackupErrorItem)b.Tag).FileTimeStamp);
            }
            else
            {
                // Both arguments must be ListViewItems, or the casts above throw. A row with fewer
                // cells than SortColumn makes SubItems throw.
                result = String.Compare(a.SubItems[mSortColumn].Text, b.SubItems[mSortColumn].Text, StringComparison.CurrentCultureIgnoreCase);
            }
            // Descending negates the result, Ascending keeps it, and None returns 0 for every
            // pair.
            return mOrder == SortOrder.Descending ? -result : (mOrder == SortOrder.Ascending ? result : 0);
        }
    }
}
