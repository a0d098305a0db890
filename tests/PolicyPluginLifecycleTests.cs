/*
 * Each test starts the agent against a free loopback URL, so no policy download can succeed, and
 * then reads the SQLite cache at CachePath directly. The tests seed a row, overwrite the cache
 * with 4096 bytes of 'x' so it is no longer a database, and check whether the row comes back from
 * the backup made at an earlier start or the table is left empty. Another test calls the install
 * key change before and after Start. The last one captures the console to check that the download
 * work unit ends without ERROR or FATAL lines.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using SQLite;
using Torritix.Client.Framework.Host;
using Torritix.Remediation.Agent.Plugin.Policy.RestDataModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plugin's start, cache recovery, install key change and stop, hosted by the agent.
    /// </summary>
    public class PolicyPluginLifecycleTests : DataDirectoryTest
    {
        private Agent StartAgent()
        {
            Agent agent = Program.CreateAgent(FreeLoopbackUrl(), DataDirectory);
            agent.Start();
            return agent;
        }

        private void SeedCache(string policy)
        {
            // The fresh data directory has no Policy folder before any start, and SQLite does not
            // create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath));
            using (var cache = new SQLiteConnection(CachePath))
            {
                cache.CreateTable<PolicyDBO>();
                cache.Insert(new PolicyDBO { PluginIdentifier = "seed", CurrentPolicy = policy });
            }
        }

        private PolicyDBO[] ReadCache()
        {
            using (var cache = new SQLiteConnection(CachePath))
            {
                return cache.Table<PolicyDBO>().ToArray();
            }
        }

        [Fact]
        public void Start_MakesTheCacheWithItsPolicyTable()
        {
            StartAgent().Stop();

            using (var cache = new SQLiteConnection(CachePath))
            {
                Assert.Equal(new[] { "PluginIdentifier", "CurrentPolicy" }, cache.GetTableInfo("PolicyDBO").Select(c => c.Name));
            }
        }

        [Fact]
        public void CorruptCache_IsPutBackFromTheBackupTakenAtStart()
        {
            SeedCache("kept");
            // The first start backs up the sound seeded cache, and it must be stopped before the
            // file is overwritten.
            StartAgent().Stop();
            File.WriteAllText(CachePath, new string('x', 4096));

            StartAgent().Stop();

            Assert.Equal("kept", ReadCache().Single().CurrentPolicy);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CorruptCache_WithoutSoundBackup_IsMadeAnew(bool corruptBackup)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath));
            File.WriteAllText(CachePath, new string('x', 4096));
            if (corruptBackup)
            {
                // This puts a backup beside the cache, named policy_cache_backup.sqlite and also
                // filled with junk, so the agent finds one but it cannot be used.
                File.WriteAllText(CachePath.Replace("policy_cache", "policy_cache_backup"), new string('y', 4096));
            }

            StartAgent().Stop();

            // Both cases end with the table made anew and no rows in it.
            Assert.Empty(ReadCache());
        }

        [Fact]
        public void InstallKeyChange_EmptiesTheCachedRows_OnlyOnceStarted()
        {
            SeedCache("old install key");
            Agent agent = Program.CreateAgent(FreeLoopbackUrl(), DataDirectory);
            // Before Start the call returns false. The seeded row is checked only at the end,
            // after the started agent has handled the second call.
            Assert.False(agent.NotifyInstallKeyChange());

            agent.Start();
            Assert.True(agent.NotifyInstallKeyChange());
            agent.Stop();

            Assert.Empty(ReadCache());
        }

        [Fact]
        public void Stop_EndsTheWorkUnitThreadWithoutError()
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is swapped for a buffer and restored in finally so later tests write
            // to the real console. TestSupport turns off test parallelization so no other test
            // writes to it meanwhile.
            Console.SetOut(log);
            try
            {
                StartAgent().Stop();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("work unit thread Policy Download #0 ended", log.ToString());
            // The level must stand between spaces, so words like "errors" inside a message do not
            // match.
            Assert.DoesNotMatch(" (ERROR|FATAL) ", log.ToString());
        }
    }
}
