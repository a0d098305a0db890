namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    /// <summary>
    /// Creates database managers.
    /// </summary>
    public interface ISQLiteDbMgrFactory
    {
        /// <summary>
        /// Opens, or creates, the database &lt;folder&gt;/&lt;name&gt;.sqlite.
        /// </summary>
        ISQLiteDbMgr CreateInstance(string folder, string name);
    }
}
