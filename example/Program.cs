using System;
using Torritix.Client.Framework.Host;
using Torritix.Remediation.Agent.Plugin.Policy;

namespace Example
{
    /// <summary>
    /// Does the agent's part for the Policy Plugin: hosts it beside the plugins it serves, starts
    /// them and sends the agent's notifications as the user types them.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The plugins whose policies the Policy Plugin requests, by id without braces.
        /// </summary>
        public static readonly string[] PolicyReceiverIds =
        {
            "96DF2605-E637-4478-9ABD-649C30D4447C",
            "9AB786EE-04FD-40C6-8E78-BC28F9D2F0E1",
            "41C55BEF-9451-4342-B2FB-1ECC36DE709E"
        };

        /// <summary>
        /// Builds the agent with the Policy Plugin, a plugin for each policy and the execution manager.
        /// </summary>
        public static Agent CreateAgent(string serviceUrl, string dataDirectory)
        {
            var agent = new Agent(dataDirectory, new RemediationRestAdapter(serviceUrl));
            agent.AddPlugin("F4F9AE2C-DF55-45AC-AB71-733B2F72C46F", new PolicyPlugin(agent));
            foreach (string id in PolicyReceiverIds)
            {
                agent.AddPlugin(id, new PolicyReceiverPlugin(agent, id));
            }
            agent.AddPlugin("ExecutionManager", new ExecutionManagerPlugin(agent));
            return agent;
        }

        /// <summary>
        /// Usage: Example &lt;service url&gt; &lt;data directory&gt;, then the lines register, installkey
        /// and stop on standard input.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example <service url> <data directory>");
                return 2;
            }

            Agent agent = CreateAgent(args[0], args[1]);
            agent.Start();
            Console.WriteLine("Agent started. Type register, installkey or stop.");

            string line;
            while ((line = Console.ReadLine()?.Trim()) != null && line != "stop")
            {
                if (line == "register")
                {
                    agent.NotifyDeviceRegistration();
                }
                else if (line == "installkey")
                {
                    Console.WriteLine("Install key change handled: " + agent.NotifyInstallKeyChange());
                }
            }

            agent.Stop();
            return 0;
        }
    }
}
