using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using System;
using System.Globalization;
using System.IO;
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using System.Collections.Generic;
using Newtonsoft.Json;
using Torritix.Remediation.SQLiteWrapper.Implementations;
using SQLite;
using Torritix.Remediation.Agent.Common;
using System.Threading;
using System.Linq;
using Torritix.Remediation.Agent.Plugin.Policy.RestDataModel;
using Torritix.Remediation.Agent.Common.Resources;
using Torritix.Remediation.Agent.Common.DataModels;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Torritix.Remediation.Agent.Plugin.Policy
{
    /// <summary>
    /// This plugin is the OS provider for all policy activity within the DCF agent.
    /// </summary>
    [Plugin("{F4F9AE2C-DF55-45AC-AB71-733B2F72C46F}", "Policy Plugin", Version = "1.0")]
    [PluginRequires(Id = "{96DF2605-E637-4478-9ABD-649C30D4447C}")]
    public sealed class PolicyPlugin : BaseAgentPlugin, IAwaitDeviceRegistration, IAwaitStartup, INotifyInstallKeyChange
    {
        /// <summary>
        /// Static initialization of <see cref="AgentPluginInfo"/>.
        /// </summary>
        private static readonly AgentPluginInfo AgentPluginInfo = new AgentPluginInfo
        {
            PluginGuid = new Guid("{F4F9AE2C-DF55-45AC-AB71-733B2F72C46F}"),
            PluginName = PluginName,
            PluginDescription = Resources.PolicyPluginDescription,
            PluginVersion = PluginVersion
        };
        /// <summary>
        /// Plugin Name.
        /// </summary>
        private const string PluginName = "Policy Plugin";
        /// <summary>
        /// Current version of this plugin.
        /// </summary>
        private const string PluginVersion = "1.0";
        /// <summary>
        /// Name of plugin used for logging.
        /// </summary>
        public const string PluginLogId = "POLICY";
        // Name of the default data store for the plugin.
        private const string PluginDataStoreName = "Policy";

        // Interface to the DCF framework agent.
        private readonly IAgent _agent;
        // Interface to the agent log.
        private readonly ILog _log;
        // Backup and Recovery Handler class
        private IBackupAndRecovery _backupAndRecovery;
        // Factory for timer class with wrapper
        readonly ISystemThreadingTimerFactory TimerFactory;
        // Periodically generates work units to download policy 
        readonly ISystemThreadingTimer PolicyDownloadWorkUnitGenerator;
        // Handles workunit processing(policy download)
        readonly IWorkUnitProcessor PolicyDownloadProcessor;
        // Request Payload to the server to get the policy
        readonly PolicyDownloadRequest PolicyRequestPayload;
        // New policies available
        private bool _policiesChanged;
        // Current policy
        private PolicyResponse _currentPolicies;
        // REST (OData v3) communication with remediation service
        private IRemediationRestAdapter _restAdapter;
        // Cancellation token source
        private readonly CancellationTokenSource _tokenSource;

        // Used for tracking policy stored in the file system.
        private readonly string _policyFilePrefix = Resources.PolicyFilePrefix;
        private readonly string _policyFileExtension = Resources.PolicyFileExtension;

        /// <summary>
        /// Created in BuildSqliteDb when the plugin starts and null until then, which
        /// LoadPoliciesFromCache and ReinitializeDatabase check for.
        /// </summary>
        private ISQLiteDbMgrFactory _dbMgrFactory;
        private ISQLiteDbMgr _policyCacheDbMgr;
        // Object to synchronize database access
        private readonly object _syncObj = new object();
        readonly IDirectoryWrapper DirectoryWrapper;
        readonly string PolicyCacheDbFolder;

        /// <summary>
        /// Default constructor (required by framework).
        /// </summary>
        /// 
        public PolicyPlugin(IAgent agent) : this(agent, new SystemThreadingTimerFactory()) { }

        /// <summary>        
        /// Actual constructor used for DI and unit testing
        /// </summary>
        public PolicyPlugin(IAgent agent, ISystemThreadingTimerFactory timerFactory) : base(agent, PluginLogId)
        {
            _agent = agent;
            _log = _agent.CreateLogger(PluginLogId, _agent.GetType());

            _tokenSource = new CancellationTokenSource();

            // Find required plugins and their version
            PolicyRequestPayload = new PolicyDownloadRequest()
            {
                Version = PluginVersion,
                PluginRequests = new List<PluginRequest>()
                {
                    new PluginRequest()
                    {
                        // Each request carries this plugin's version, not the target plugin's
                        // version. The braces are trimmed from the ids because
                        // CheckPolicySchemaInServerResponse matches these ids against the response
                        // ids by exact string equality.
                        Version = PluginVersion,
                        PluginId = "{96DF2605-E637-4478-9ABD-649C30D4447C}".Trim('{', '}')
                    },
                                        new PluginRequest()
                    {
                        Version = PluginVersion,
                        PluginId = "{9AB786EE-04FD-40C6-8E78-BC28F9D2F0E1}".Trim('{', '}')
                    },
                                        new PluginRequest()
                    {
                        Version = PluginVersion,
                        PluginId = "{41C55BEF-9451-4342-B2FB-1ECC36DE709E}".Trim('{', '}')
                    },
                }
            };

            // A single processor queue receives all download work units.
            PolicyDownloadProcessor = new WorkUnitProcessor(_log, "Policy Download", 1u);

            TimerFactory = timerFactory;
            PolicyDownloadWorkUnitGenerator = TimerFactory.Create();
            PolicyDownloadWorkUnitGenerator.FireHandler += GeneratePolicyDownloadWorkUnit;
            // The timer is created disabled and only starts once device registration completes.
            PolicyDownloadWorkUnitGenerator.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            DirectoryWrapper = new DirectoryWrapper();
            _dbMgrFactory = new SQLiteDbMgrFactory();
            PolicyCacheDbFolder = Path.Combine(_agent.AgentDataDirectory, PluginDataStoreName);

            // Uses the same folder and "policy_cache" name as the database manager, so recovery
            // acts on the same file.
            _backupAndRecovery = new BackupAndRecovery(PolicyCacheDbFolder, "policy_cache", "PolicyPlugin",
                _log, _dbMgrFactory, timerFactory);
        }

        /// <summary>
        /// Gets this plugin's constant static information.
        /// </summary>
        /// <returns>A structure that describes this plugin.</returns>
        public override AgentPluginInfo GetAgentPluginInfo()
        {
            return AgentPluginInfo;
        }

        /// <summary>
        /// Called when the plugin is starting.
        /// </summary>
        protected override void OnPluginStarting()
        {
            _log.Info("Starting...");

            // The database must exist before backup is initialised.
            BuildSqliteDb();
            _backupAndRecovery.InitBackup();
            _log.Info("Started.");
        }

        /// <summary>
        /// Called when the plugin is stopping.
        /// </summary>
        protected override void OnPluginStopping()
        {
            _log.Info("Stopping...");

            // Request cancellation of any work that is in progress
            if (this._tokenSource != null)
            {
                // Cancellation is requested first, so in-flight work sees the token before the
                // timer and processor are disposed.
                this._tokenSource.Cancel();
            }

            // Turn off the work unit generator to avoid queuing up new work while we're trying to shut down
            PolicyDownloadWorkUnitGenerator.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            // Dispose of the work unit generator
            PolicyDownloadWorkUnitGenerator.Dispose();

            // Dispose of the work unit processors
            PolicyDownloadProcessor.Dispose();

            // Still null if startup never reached BuildSqliteDb.
            if (_policyCacheDbMgr != null)
            {
                _policyCacheDbMgr.CloseDb();
            }

            // Release the cancellation token source
            if (this._tokenSource != null)
            {
                // Disposed last, after the processor whose work units hold its token.
                this._tokenSource.Dispose();
            }

            _log.Info("Stopped.");
        }

        /// <summary>        
        /// We begin by checking the existence of the database file. If it doesn't exist we create a
        /// new database file. 
        /// Next, the code calls IntegrityCheck(), which runs PRAGMA integrity_check. If integrity is ok then it does nothing
        /// But in case of a problem, the code initiates the recovery process. It first inform the database manager to close the database.
        /// This is to prevent any recover issues since integrity failure could mean locking issues.
        ///  Then we call RecoverDatabase. On successful recovery database file is corrected otherwise
        ///  the I delete the corrupted database file and create a new one.
        ///  We do not need to backup.dump() in this case since the database file is corrupted. 
        /// </summary>        
        private void BuildSqliteDb()
        {
            if (!DirectoryWrapper.Exists(PolicyCacheDbFolder))
            {
                _log.Trace("BuildSqliteDb - Creating policy database folder...");
                DirectoryWrapper.CreateDirectory(PolicyCacheDbFolder);
            }
            
            _log.Trace("BuildSqliteDb - Creating policy database...");
            // dbmanager instance factory for getting db manager instance
            _policyCacheDbMgr = _dbMgrFactory.CreateInstance(PolicyCacheDbFolder, "policy_cache");

            // On a failed check the connection is closed before recovery, so the file is not held
            // open.
            if (!_policyCacheDbMgr.IntegrityCheck())
            {
                _policyCacheDbMgr.CloseDb();
                _log.Info("BuildSqliteDb - Database file is corrupted starting recovery..");

                if (_backupAndRecovery.RecoverDatabase())
                {
                    _log.Trace("BuildSqliteDb - Database file successfully recovered.");
                }
                else
                {
                    _log.Trace("BuildSqliteDb - Database recovery failed, deleting existing file and will create new database.");
                    // This name must match the "policy_cache" name given to the factory plus the
                    // ".sqlite" extension.
                    File.Delete(Path.Combine(PolicyCacheDbFolder, "policy_cache.sqlite"));
                }

                // A new manager is needed because the previous one was closed.
                _policyCacheDbMgr = _dbMgrFactory.CreateInstance(PolicyCacheDbFolder, "policy_cache");
            }

            _log.Trace("BuildSqliteDb - Creating device registration database tables...");
            // Existing tables are kept. The column list is only logged.
            _policyCacheDbMgr.CreateTable<PolicyDBO>();
            List<SQLiteConnection.ColumnInfo> tableColumnInfo = _policyCacheDbMgr.GetTableInfo("PolicyDBO");
            foreach (SQLiteConnection.ColumnInfo columnInfo in tableColumnInfo)
            {
                _log.Trace("BuildSqliteDb Found existing table for Policy, Column Name: " + columnInfo.Name);
            }           
        }

        /// <summary>
        /// Device registration completion event handler. Starts the policy download timer
        /// </summary>
        /// <param name="sender">Information about the notification sender.</param>
        /// <param name="args">Arguments for this notification.</param>
        public void OnDeviceRegistrationComplete(object sender, DeviceRegistrationCompletedEventArgs args)
        {
            _log.Info("OnDeviceRegistrationComplete - Received device registration notification.");
            // A due time of zero starts a download at once, and the 86400-second period repeats it
            // once a day. Another registration notification restarts this schedule.
            if (!PolicyDownloadWorkUnitGenerator.Change(TimeSpan.Zero, TimeSpan.FromSeconds(86400)))
            {
                _log.Error("OnDeviceRegistrationComplete - Failed to change policy download timer!");
            }
            _log.Info("OnDeviceRegistrationComplete - Completed processing device registration notification.");
        }
       

        /// <summary>
        /// Distribute policies to other plugins
        /// </summary>
        private void DistributePoliciesToPlugins()
        {
            // Nothing is distributed until a policy set has been parsed or loaded from cache.
            if (_currentPolicies == null)
            {
                _log.Error("DistributePoliciesToPlugins - there is no policy from server.");
                return;
            }

            if (_currentPolicies.PluginPolicies == null ||
                !_currentPolicies.PluginPolicies.Any())
            {
                _log.Error("DistributePoliciesToPlugins - there weren't any policies to distribute.");
                return;
            }

            // distribute policies to other plugins
            foreach (var policy in _currentPolicies.PluginPolicies)
            {
                try
                {
                    // The plugin must implement IReceivesPolicy, or the cast throws. The exception
                    // is logged and the remaining plugins still receive their policies.
                    var plugin = _agent.FindPluginById(policy.PluginId);

                    if (plugin == null)
                    {
                        _log.Warning("DistributePoliciesToPlugins - failed to find plugin with ID " + policy.PluginId);
                        continue;
                    }

                    ((IReceivesPolicy)plugin).ApplyNewPolicy(policy, _policiesChanged, _tokenSource.Token);
                }
                catch (Exception ex)
                {
                    _log.Error($"{nameof(DistributePoliciesToPlugins)} - failed to set policies in plugin with ID {policy.PluginId}: {ex.Message}");
                    _log.Trace(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Performs the policy download schema check in the policy info received from server. If it is fails
        /// current policies are used if they are available, or the policy response is added with plugin set to disable 
        /// </summary>
        /// <param name="newPolicies">Policies received from server.</param>
        /// <param name="request">Request sent to the policy api.</param>
        /// <returns>policy download schema verified returned.</returns>
        private PolicyResponse CheckPolicySchemaInServerResponse(PolicyResponse newPolicies, PolicyDownloadRequest request)
        {
            try
            {
                // Validate the policy schema of plugins which has policy
                List<string> responsePluginIds = new List<string>();
                // Iterating over a ToList copy lets entries be removed from and added to the live
                // list. Replacements added here are not revisited, because the copy is fixed.
                foreach (var policy in newPolicies.PluginPolicies.ToList())
                {
                    if (!ValidatePolicySchema(policy))
                    {
                        newPolicies.PluginPolicies.Remove(policy);

                        // check cached policy list
                        if (_currentPolicies == null)
                        {
                            // The cache is loaded lazily, only when a policy fails validation, and
                            // loading it also sets _policiesChanged.
                            LoadPoliciesFromCache();
                        }

                        // If there is a cached policy, the cached policy is used.
                        PluginPolicy pluginPolicyCache = _currentPolicies?.PluginPolicies.FirstOrDefault(p => p.PluginId == policy.PluginId);
                        // The cached entry is matched by plugin id within the previously loaded
                        // policy set.
                        if (pluginPolicyCache != null)
                        {
                            _log.Error("CheckPolicySchemaInServerResponse - null or invalid policy received from the server for plugin id : " + policy.PluginId + ", using cached policy");
                            newPolicies.PluginPolicies.Add(pluginPolicyCache);
                        }
                        else
                        {
                            _log.Error("CheckPolicySchemaInServerResponse - null or invalid policy received from the server for plugin id : " + policy.PluginId + ", disabling plugin");
                            // With no cached policy to fall back on, the plugin receives a
                            // disabled policy at iteration 1.
                            newPolicies.PluginPolicies.Add(new PluginPolicy()
                            {
                                PluginId = policy.PluginId,
                                Iteration = 1,
                                Policy = "{\"Enabled\": false}",
                                Version = PluginVersion
                            });
                        }

                    }
                }

                // Add default policy if the plugin did not return the policy.
                for (int index = 0; index < newPolicies.PluginPolicies.Count; index++)
                {
                    responsePluginIds.Add(newPolicies.PluginPolicies[index].PluginId);
                }

                // Every requested plugin missing from the response gets a disabled policy, so each
                // requested plugin ends up with exactly one entry. For example, three plugins
                // requested and one returned adds two disabled entries.
                foreach (var pluginRequest in request.PluginRequests.Where(x => !responsePluginIds.Contains(x.PluginId)).ToList())
                {
                    _log.Error("CheckPolicySchemaInServerResponse - no policy received from the server for plugin id : " + pluginRequest.PluginId);
                    newPolicies.PluginPolicies.Add(new PluginPolicy()
                    {
                        PluginId = pluginRequest.PluginId,
                        Iteration = 1,
                        Policy = "{\"Enabled\": false}",
                        Version = PluginVersion
                    });
                }
            }
            catch
            {
                // Rethrown, so ParsePolicies logs the failure and rethrows it, failing the work
                // unit.
                _log.Error("CheckPolicySchemaInServerResponse - Exception occurred while validating the policy api response");
                throw;
            }

            return newPolicies;
        }

        /// <summary>
        /// Generates a policy download work unit and queues it for processing.
        /// </summary>
        /// <param name="eventArgs">Event args from the elapsing timer.</param>
        private void GeneratePolicyDownloadWorkUnit(object sender, SystemThreadingTimerEventArgs eventArgs)
        {
            // A new work unit is built on each timer tick. _restAdapter is only set in
            // OnStartupComplete.
            var policyDownloadWorkUnit = new PolicyDownloadWorkUnit(_log, _restAdapter, _tokenSource.Token, ProcessPolicyDownloadResponseContent, HandleWorkUnitProcessingFailure, PolicyRequestPayload);
            PolicyDownloadProcessor.AddWorkUnitToQueue(policyDownloadWorkUnit);
        }

        /// <summary>
        /// Processes policy download response.
        /// </summary>
        /// <param name="response">Response of the policy api.</param>
        public void ProcessPolicyDownloadResponseContent(IRestResponse response)
        {
            _log.Info("ProcessPolicyDownloadResponseContent - Policy download completed");

            // A response arriving while the plugin stops is dropped: nothing is parsed, saved or distributed.
            if (_tokenSource.Token.IsCancellationRequested)
            {
                _log.Warning("ProcessPolicyDownloadResponseContent - Cancellation of processing has been requested. Aborting work unit processing...");
                return;
            }

            // An empty or whitespace body leaves the current policies and caches untouched.
            if (!string.IsNullOrWhiteSpace(response.Content))
            {
                ParsePolicies(response.Content, PolicyRequestPayload);
                PostProcessPolicyLoad();
            }
            else
            {
                _log.Error("ProcessPolicyDownloadResponseContent - Invalid policy content");
            }
        }

        /// <summary>
        /// Handles failure to process work units. If policies have not been loaded already, pick up from cache
        /// </summary>
        public void HandleWorkUnitProcessingFailure()
        {
            _log.Trace("HandleWorkUnitProcessingFailure - begin");

            // Once policies are in memory, a failed download keeps them and nothing is
            // redistributed.
            if (_currentPolicies != null)
            {
                _log.Trace("HandleWorkUnitProcessingFailure - Policies have already been loaded. Skipping failure handling...");
                return;
            }

            LoadPoliciesFromCache();
            PostProcessPolicyLoad();

            _log.Trace("HandleWorkUnitProcessingFailure - end");
        }

        /// <summary>
        /// Tasks to run after loading policies
        /// </summary>
        private void PostProcessPolicyLoad()
        {
            _log.Trace("PostProcessPolicyLoad - begin");

            // Only a newly parsed or cache-loaded set is acted on. The flag is cleared afterwards
            // so the same set is not sent out again.
            if (_policiesChanged)
            {
                _log.Trace("PostProcessPolicyLoad - Scheduling download of execution tree");
                // The execution tree download is scheduled before policies are distributed.
                NotifyToDownloadExecutionTree();

                _log.Trace("PostProcessPolicyLoad - Distributing policies to other plugins");
                DistributePoliciesToPlugins();
                _log.Trace("PostProcessPolicyLoad - Completed policy distribution");
                _policiesChanged = false;
            }

            _log.Trace("PostProcessPolicyLoad - end");
        }

        /// <summary>
        /// For each plugin let it validate the policy schema
        /// </summary>
        /// <param name="policy">Policy of a plugin.</param>
        /// <returns>policy.</returns>
        private bool ValidatePolicySchema(PluginPolicy policy)
        {
            bool result = false;
            // A null policy counts as invalid, so its entry is replaced.
            if (policy == null)
            {
                _log.Error("ValidatePolicySchema - there is no policy for schema validate.");
                return result;
            }

            // apply policy to other plugins
            try
            {
                var plugin = _agent.FindPluginById(policy.PluginId);

                // An unknown plugin, or a validation exception, leaves the result false, so that
                // policy is replaced by the cached or disabled one.
                if (plugin == null)
                {
                    _log.Warning("ValidatePolicySchema - failed to find plugin with ID " + policy.PluginId);
                }
                else
                {
                    result = ((IReceivesPolicy)plugin).ValidatePolicySchema(policy);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(ValidatePolicySchema)} - failed to validate policy schema in plugin with ID {policy.PluginId}: {ex.Message}");
                _log.Trace(ex.ToString());
            }
            return result;

        }

        /// <summary>
        /// Process new downloaded policy
        /// </summary>
        /// <param name="policies"></param>
        private void ParsePolicies(string policies, PolicyDownloadRequest request)
        {
            try
            {
                if (!string.IsNullOrEmpty(policies))
                {
                    _log.Info("ParsePolicies - processing policy: " + policies);
                    // The policies are expected under the top-level "data" property of the
                    // response body.
                    PolicyResponse currentPolicy = JsonConvert.DeserializeObject<PolicyResponse>(JObject.Parse(policies)["data"].ToString());

                    if (currentPolicy != null)
                    {
                        // Check schema in server response
                        PolicyResponse checkedPolicy = CheckPolicySchemaInServerResponse(currentPolicy, request);

                        // The in-memory set is updated first, then the database, then the file.
                        // Save failures are only logged.
                        _currentPolicies = checkedPolicy;
                        _policiesChanged = true;

                        SavePoliciesToCache();
                        SavePoliciesToFile();

                        _log.Info("ParsePolicies - new policies are obtained");
                    }
                    else
                    {
                        _log.Error("ParsePolicies - problem in parsing new policies");
                    }
                }
            }
            catch
            {
                _log.Error("ParsePolicies - Exception occurred while parsing the policies");
                throw;
            }

        }

        /// <summary>
        /// Load the cached policy.
        /// </summary>
        private void LoadPoliciesFromCache()
        {
            _log.Info("LoadPoliciesFromCache - obtaining policies from local cache");
            PolicyResponse result = null;
            try
            {
                // Before startup there is no database, so nothing is loaded and _currentPolicies
                // stays as it was.
                if (_policyCacheDbMgr == null) return;

                var policies = _policyCacheDbMgr.Table<PolicyDBO>();
                if (policies != null)
                {
                    // Only the last row read is kept. Saves always use one fixed key, so there is
                    // normally a single row.
                    foreach (var cachedPolicy in policies.ToList())
                    {
                        result = JsonConvert.DeserializeObject<PolicyResponse>(cachedPolicy.CurrentPolicy);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("LoadPoliciesFromCache - failed to load cached policies: " + ex.Message);
                _log.Trace(ex.ToString());
            }

            if (result != null)
            {
                _currentPolicies = result;
                // Marked as changed so PostProcessPolicyLoad distributes the loaded set.
                _policiesChanged = true;
                _log.Info("LoadPoliciesFromCache - loaded cached policies");
            }
            else
            {
                _log.Info("LoadPoliciesFromCache - no cached policies");
            }
        }

        /// <summary>
        /// Handler function for handling database corruption reinitialize request
        /// Delete sqlitedb file and creates new db file
        /// </summary>
        public bool ReinitializeDatabase()
        {
            if (_policyCacheDbMgr == null)
            {
                return false;
            }

            // Clears the rows rather than deleting the file, so the table remains usable.
            lock (_syncObj)
            {
                var deletedRowCount = _policyCacheDbMgr.DeleteAll<PolicyDBO>();
                _log.Trace($"{nameof(ReinitializeDatabase)} Removed {deletedRowCount} items from the Policy Db");
            }
            return true;
        }

        /// <summary>
        /// Save the policies to local db cache.
        /// </summary>
        private void SavePoliciesToCache()
        {
            try
            {
                _log.Info("SavePoliciesToCache - saving current policies to local cache");
                // A single fixed key means each save overwrites the one cached row.
                var pluginIdentifier = "{F4F9AE2C-DF55-45AC-AB71-733B2F72C46F}" + Resources.PolicyDcfIdentifierSuffix;

                var policyDBO = new PolicyDBO()
                {
                    PluginIdentifier = pluginIdentifier,
                    CurrentPolicy = JsonConvert.SerializeObject(_currentPolicies)
                };

                if(_policyCacheDbMgr.UpdateOrInsert(policyDBO))
                {
                    _log.Trace("SavePoliciesToCache - policies saved to local cache.");
                }
                else
                {
                    _log.Warning("SavePoliciesToCache - Unable to update or insert policies in the database.");
                }
                
            }
            catch (Exception ex)
            {
                _log.Error("SavePoliciesToCache - " + ex.Message);
                _log.Trace(ex.ToString());
            }
        }

        /// <summary>
        /// Save the policies to local cache file.
        /// </summary>
        private void SavePoliciesToFile()
        {
            try
            {
                string targetPath = Path.Combine(_agent.AgentDataDirectory, Resources.PolicyDirectoryName);
                // Create policy folder if it does not exist.
                if (!DirectoryWrapper.Exists(targetPath))
                {
                    _log.Trace("SavePoliciesToFile - Creating " + Resources.PolicyDirectoryName + " folder...");
                    DirectoryWrapper.CreateDirectory(targetPath);
                }

                // Create a file name for the file you want to create.
                string fileName = _policyFilePrefix + DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss",
                    CultureInfo.InvariantCulture) + _policyFileExtension;

                // The file name is timestamped to the second. Two saves within the same second
                // target the same file, and the later one overwrites it.
                string fullPolicyFilePath = Path.Combine(_agent.AgentDataDirectory, Resources.PolicyDirectoryName, fileName);
                _log.Trace("SavePoliciesToFile - writing policy file " + fullPolicyFilePath);

                // Write file to disk, overwrite if it exists
                File.WriteAllText(fullPolicyFilePath, JsonConvert.SerializeObject(_currentPolicies, Newtonsoft.Json.Formatting.Indented));
                
            }
            catch (Exception ex)
            {
                _log.Error("SavePoliciesToFile - " + ex.Message);
                _log.Trace(ex.ToString());
            }
        }

        /// <summary>
        /// Notifies the executionmanagerplugin to download the execution tree.
        /// </summary>
        public void NotifyToDownloadExecutionTree()
        {
            // 1800 seconds is passed on as TotalMinutes, which is 30.
            var remediationTreeRefreshInterval = TimeSpan.FromSeconds(1800);
            var foundPlugin = _agent.FindPluginByType(typeof(IExecutionManager));
            if (foundPlugin != null)
            {
                // Notify the execution manager plugin there is a new remediation tree to download
                ((IExecutionManager)foundPlugin).ScheduleRemediationTreeDownload((uint)remediationTreeRefreshInterval.TotalMinutes);
            }
            else
            {
                _log.Error($"{nameof(NotifyToDownloadExecutionTree)} - DCF Agent could not find Execution Manager plugin");
            }
        }

        /// <summary>
        /// Startup complete event handler.
        /// </summary>
        /// <param name="sender">Information about the notification sender.</param>
        /// <param name="e">Arguments for this notification.</param>
        public void OnStartupComplete(object sender, StartupCompletedEventArgs e)
        {
            try
            {
                _log.Info("Received startup notification.");
                // If the adapter is not an IRemediationRestAdapter the cast throws. The error is
                // logged and _restAdapter stays unset.
                this._restAdapter = (IRemediationRestAdapter)e.RestAdapter;
            }
            catch (Exception ex)
            {
                _log.Fatal("OnStartupComplete: Failed to process startup notification: " + ex.Message);
                _log.Trace(ex, null);
            }
        }       
    }  
}
