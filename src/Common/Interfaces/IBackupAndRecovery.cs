namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// Keeps a sound copy of a database and puts it back when the database is corrupted.
    /// </summary>
    public interface IBackupAndRecovery
    {
        void InitBackup();

        bool RecoverDatabase();
    }
}
