using System.Collections.Generic;
using System.IO;
using SQLite;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    /// <summary>
    /// <see cref="ISQLiteDbMgr"/> over sqlite-net, on the file &lt;folder&gt;/&lt;name&gt;.sqlite.
    /// </summary>
    public class SQLiteDbMgr : ISQLiteDbMgr
    {
        private readonly SQLiteConnection _connection;

        public SQLiteDbMgr(string folder, string name)
        {
            // The file is created if missing, since sqlite-net opens with create by default.
            _connection = new SQLiteConnection(Path.Combine(folder, name + ".sqlite"));
        }

        public bool IntegrityCheck()
        {
            try
            {
                return _connection.ExecuteScalar<string>("PRAGMA integrity_check") == "ok";
            }
            catch (SQLiteException)
            {
                return false;
            }
        }

        public void CloseDb()
        {
            _connection.Close();
        }

        public void CreateTable<T>()
        {
            _connection.CreateTable<T>();
        }

        public List<SQLiteConnection.ColumnInfo> GetTableInfo(string tableName)
        {
            return _connection.GetTableInfo(tableName);
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            return _connection.Table<T>();
        }

        public int DeleteAll<T>()
        {
            return _connection.DeleteAll<T>();
        }

        public bool UpdateOrInsert(object item)
        {
            // InsertOrReplace returns the number of rows affected, so true means a row was
            // written.
            return _connection.InsertOrReplace(item) > 0;
        }
    }
}
