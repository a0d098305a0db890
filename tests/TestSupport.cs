using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The stop test reads the console log, so no other test may write to it meanwhile.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A temporary agent data directory, deleted when disposed.
    /// </summary>
    public abstract class DataDirectoryTest : IDisposable
    {
        protected readonly string DataDirectory = Directory.CreateTempSubdirectory("policy-plugin-").FullName;

        protected string CachePath => Path.Combine(DataDirectory, "Policy", "policy_cache.sqlite");

        /// <summary>
        /// A loopback URL on a port nothing listens on.
        /// </summary>
        protected static string FreeLoopbackUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        protected static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), "timed out");
        }

        public void Dispose()
        {
            Directory.Delete(DataDirectory, true);
        }
    }
}
