/*
 * Guards one SQLite file, <folder>/<dbName>.sqlite, with a copy in the same folder. InitBackup
 * copies it at once and then daily from a timer, but only after the database passes the integrity
 * check, so a corrupted database never overwrites a good copy. RecoverDatabase checks the copy the
 * same way before writing it over the database. Each check opens and closes its own connection
 * through the factory.
 */
using System;
using System.IO;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Keeps a copy of the database &lt;folder&gt;/&lt;dbName&gt;.sqlite, taken only when it passes the
    /// integrity check, at once and then daily; recovery puts a sound copy back over the database.
    /// </summary>
    public sealed class BackupAndRecovery : IBackupAndRecovery
    {
        private const string BackupSuffix = "_backup";

        private readonly string _folder;
        private readonly string _dbName;
        private readonly string _backupName;
        private readonly string _owner;
        private readonly ILog _log;
        private readonly ISQLiteDbMgrFactory _dbMgrFactory;
        private readonly ISystemThreadingTimerFactory _timerFactory;
        private ISystemThreadingTimer _backupTimer;

        public BackupAndRecovery(string folder, string dbName, string owner, ILog log,
            ISQLiteDbMgrFactory dbMgrFactory, ISystemThreadingTimerFactory timerFactory)
        {
            _folder = folder;
            _dbName = dbName;
            // For example, dbName "agent" gives the backup name "agent_backup" and the file
            // <folder>/agent_backup.sqlite.
            _backupName = dbName + BackupSuffix;
            _owner = owner;
            _log = log;
            _dbMgrFactory = dbMgrFactory;
            _timerFactory = timerFactory;
        }

        /// <summary>
        /// Takes a backup now and schedules one daily.
        /// </summary>
        public void InitBackup()
        {
            TakeBackup();
            _backupTimer = _timerFactory.Create();
            _backupTimer.FireHandler += (sender, args) => TakeBackup();
            // The first timed backup comes one day after InitBackup, because the immediate one has
            // just been taken; later ones follow every day on a thread-pool thread.
            _backupTimer.Change(TimeSpan.FromDays(1), TimeSpan.FromDays(1));
        }

        /// <summary>
        /// Puts the backup over the database when the backup is sound.
        /// </summary>
        /// <returns>True when the database was put back.</returns>
        public bool RecoverDatabase()
        {
            // Existence is tested first because opening a missing file through the factory would
            // create an empty database under the backup name.
            if (!File.Exists(DbPath(_backupName)) || !IsSound(_backupName))
            {
                _log.Warning($"{_owner} {nameof(RecoverDatabase)} - no sound backup of {_dbName}.");
                return false;
            }

            // Overwriting is allowed. Unlike in TakeBackup, an exception from this copy is not
            // caught and reaches the caller.
            File.Copy(DbPath(_backupName), DbPath(_dbName), true);
            _log.Info($"{_owner} {nameof(RecoverDatabase)} - {_dbName} put back from its backup.");
            return true;
        }

        /// <summary>
        /// Runs both from InitBackup and from the timer thread. Every exception is caught and
        /// logged, because an unhandled exception on a thread-pool thread would end the process.
        /// </summary>
        private void TakeBackup()
        {
            try
            {
                if (!IsSound(_dbName))
                {
                    _log.Warning($"{_owner} {nameof(TakeBackup)} - {_dbName} failed its integrity check; the backup is kept as it was.");
                    return;
                }

                File.Copy(DbPath(_dbName), DbPath(_backupName), true);
                _log.Trace($"{_owner} {nameof(TakeBackup)} - {_dbName} backed up.");
            }
            catch (Exception ex)
            {
                _log.Error($"{_owner} {nameof(TakeBackup)} - {ex.Message}");
            }
        }

        private bool IsSound(string name)
        {
            // The connection is closed before returning, so the file is not held open during the
            // copy that follows the check.
            ISQLiteDbMgr dbMgr = _dbMgrFactory.CreateInstance(_folder, name);
            bool sound = dbMgr.IntegrityCheck();
            dbMgr.CloseDb();
            return sound;
        }

        private string DbPath(string name)
        {
            return Path.Combine(_folder, name + ".sqlite");
        }
    }
}
