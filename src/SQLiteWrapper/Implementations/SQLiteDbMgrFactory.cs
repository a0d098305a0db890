/*
 * Gives each caller a new SQLiteDbMgr, and with it a new open connection, which the caller ends
 * with CloseDb.
 */
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    /// <summary>
    /// Creates <see cref="SQLiteDbMgr"/> instances.
    /// </summary>
    public class SQLiteDbMgrFactory : ISQLiteDbMgrFactory
    {
        public ISQLiteDbMgr CreateInstance(string folder, string name)
        {
            return new SQLiteDbMgr(folder, name);
        }
    }
}
