using System.Collections.Generic;
using SQLite;

namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    /// <summary>
    /// One open SQLite database.
    /// </summary>
    public interface ISQLiteDbMgr
    {
        /// <summary>
        /// True when PRAGMA integrity_check answers "ok"; false too for a file that is not a database.
        /// </summary>
        bool IntegrityCheck();

        void CloseDb();

        void CreateTable<T>();

        List<SQLiteConnection.ColumnInfo> GetTableInfo(string tableName);

        TableQuery<T> Table<T>() where T : new();

        int DeleteAll<T>();

        /// <summary>
        /// Inserts the row, or replaces the row with its primary key.
        /// </summary>
        bool UpdateOrInsert(object item);
    }
}
