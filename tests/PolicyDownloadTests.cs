/*
 * Each test runs the agent from Program.CreateAgent against a RemediationService on its own
 * loopback URL, registers the device and waits until every receiver listed in
 * Program.PolicyReceiverIds holds a policy. The tests then check the policy text each receiver
 * got, the execution manager's tree download minutes, the policy file under the data directory and
 * the single row in the SQLite cache. Served policies come either from the shipped folder or from
 * files a test writes, some of which the agent must reject. A second run in the same data
 * directory shows which cached policy the agent falls back on.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Newtonsoft.Json;
using SQLite;
using Torritix.Client.Framework.Host;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.Resources;
using Torritix.Remediation.Agent.Plugin.Policy.RestDataModel;
using Torritix.Remediation.Service;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Policy downloads after device registration, against the remediation service stand-in.
    /// </summary>
    public class PolicyDownloadTests : DataDirectoryTest
    {
        /// <summary>
        /// The "policies" folder beside the test binaries, served unchanged; the expected texts and
        /// minutes asserted below come from its files.
        /// </summary>
        private static readonly string ShippedPolicies = Path.Combine(AppContext.BaseDirectory, "policies");
        private static readonly string[] Ids = Program.PolicyReceiverIds;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own free port and
        /// no listener is left over from another test.
        /// </summary>
        private readonly string _serviceUrl = FreeLoopbackUrl();

        private static PolicyReceiverPlugin Receiver(Agent agent, string id)
        {
            return (PolicyReceiverPlugin)agent.FindPluginById(id);
        }

        private static string PolicyOf(Agent agent, string id)
        {
            return Receiver(agent, id).Policy.Policy;
        }

        private static uint ScheduledMinutes(Agent agent)
        {
            // The execution manager is found by its interface type and then cast, so this throws
            // if the plugin there is of another class.
            return ((ExecutionManagerPlugin)agent.FindPluginByType(typeof(IExecutionManager))).RemediationTreeDownloadMinutes;
        }

        /// <summary>
        /// Starts the agent, registers the device and stops once every plugin has a policy.
        /// </summary>
        private Agent RunAndRegister()
        {
            Agent agent = Program.CreateAgent(_serviceUrl, DataDirectory);
            agent.Start();
            agent.NotifyDeviceRegistration();
            try
            {
                // WaitFor polls every 50 ms for up to 20 s and then fails the test. Stop sits in
                // finally so a timeout does not leave the agent running, and callers only read
                // plugin state after the stop.
                WaitFor(() => Ids.All(id => Receiver(agent, id).Policy != null));
            }
            finally
            {
                agent.Stop();
            }
            return agent;
        }

        private static void ServePolicy(string folder, string id, string policy)
        {
            File.WriteAllText(Path.Combine(folder, id + ".json"),
                JsonConvert.SerializeObject(new PluginPolicy { PluginId = id, Iteration = 2, Policy = policy, Version = "1.0" }));
        }

        [Fact]
        public void Register_HandsOutTheServedPolicies_AndKeepsThem()
        {
            Agent agent;
            using (new RemediationService(_serviceUrl, ShippedPolicies))
            {
                agent = RunAndRegister();
            }

            Assert.Equal("{\"Enabled\": true, \"ScanIntervalMinutes\": 60}", PolicyOf(agent, Ids[0]));
            Assert.Equal("{\"Enabled\": true, \"MaxRetries\": 3}", PolicyOf(agent, Ids[1]));
            Assert.Equal("{\"Enabled\": false}", PolicyOf(agent, Ids[2]));
            // This passes only if the agent took the schedule from the served policies; the other
            // runs in this class check that it keeps it.
            Assert.Equal(30u, ScheduledMinutes(agent));

            // Single also asserts that the registration wrote exactly one file matching the prefix
            // and extension.
            string policyFile = Directory.GetFiles(Path.Combine(DataDirectory, Resources.PolicyDirectoryName),
                Resources.PolicyFilePrefix + "*" + Resources.PolicyFileExtension).Single();
            // Both the file and the cache are expected to list the plugins in the same order as
            // Program.PolicyReceiverIds.
            Assert.Equal(Ids, JsonConvert.DeserializeObject<PolicyResponse>(File.ReadAllText(policyFile)).PluginPolicies.Select(p => p.PluginId));
            using (var cache = new SQLiteConnection(CachePath))
            {
                // The cache holds one row whose CurrentPolicy is the whole PolicyResponse JSON,
                // not one row per plugin.
                Assert.Equal(Ids, JsonConvert.DeserializeObject<PolicyResponse>(cache.Table<PolicyDBO>().Single().CurrentPolicy).PluginPolicies.Select(p => p.PluginId));
            }
        }

        [Fact]
        public void RejectedPolicy_IsReplacedByTheCachedOne_ElseByTheDisabledOne()
        {
            string served = Directory.CreateDirectory(Path.Combine(DataDirectory, "served")).FullName;
            // "yes" is a string where a boolean is expected, so the agent rejects it. On this
            // first run the cache is empty, so the receiver must get {"Enabled": false}.
            ServePolicy(served, Ids[0], "{\"Enabled\": \"yes\"}");
            ServePolicy(served, Ids[1], "{\"Enabled\": true}");
            using (new RemediationService(_serviceUrl, served))
            {
                Agent first = RunAndRegister();
                Assert.Equal("{\"Enabled\": false}", PolicyOf(first, Ids[0]));
                Assert.Equal("{\"Enabled\": true}", PolicyOf(first, Ids[1]));

                // The second run reuses the data directory, so the cache still holds the accepted
                // {"Enabled": true} from the first run, and that must replace the unparsable text.
                ServePolicy(served, Ids[1], "not json");
                Agent second = RunAndRegister();
                Assert.Equal("{\"Enabled\": true}", PolicyOf(second, Ids[1]));
            }
        }

        [Fact]
        public void ServiceDown_HandsOutThePoliciesCachedByAnEarlierRun()
        {
            using (new RemediationService(_serviceUrl, ShippedPolicies))
            {
                RunAndRegister();
            }

            // The service was disposed, so nothing listens on _serviceUrl and the download fails.
            // Registration must still complete from the cache written by the first run.
            Agent agent = RunAndRegister();

            Assert.Equal("{\"Enabled\": true, \"ScanIntervalMinutes\": 60}", PolicyOf(agent, Ids[0]));
            Assert.Equal(30u, ScheduledMinutes(agent));
        }
    }
}
