// Stand-in for the remediation service; not the real service. A small HTTP server that answers a
// policy download with the policies kept in a folder: one <plugin id>.json file, a PluginPolicy, for
// each plugin that has one.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.Resources;

namespace Torritix.Remediation.Service
{
    /// <summary>
    /// Serves policy downloads from a folder until it is disposed.
    /// </summary>
    public sealed class RemediationService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _policyFolder;

        public RemediationService(string url, string policyFolder)
        {
            _policyFolder = policyFolder;
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Usage: RemediationService &lt;url&gt; &lt;policy folder&gt;; runs until it is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RemediationService <url> <policy folder>");
                return 2;
            }
            new RemediationService(args[0], args[1]);
            Console.WriteLine($"Remediation service stand-in on {args[0]}, policies from {Path.GetFullPath(args[1])}. Ctrl+C ends it.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    // The listener may have answered the request itself, e.g. 411 for a body without a length.
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> not answered: {ex.Message}");
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 404;
            string body = "";
            if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/" + Resources.DownloadPolicyPath)
            {
                PolicyDownloadRequest request = null;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    try
                    {
                        request = JsonConvert.DeserializeObject<PolicyDownloadRequest>(reader.ReadToEnd());
                    }
                    catch (JsonException)
                    {
                    }
                }

                status = request?.PluginRequests == null ? 400 : 200;
                if (status == 200)
                {
                    var policies = request.PluginRequests
                        .Select(pluginRequest => Path.Combine(_policyFolder, pluginRequest.PluginId + ".json"))
                        .Where(File.Exists)
                        .Select(file => JsonConvert.DeserializeObject<PluginPolicy>(File.ReadAllText(file)))
                        .ToList();
                    body = JsonConvert.SerializeObject(new { data = new PolicyResponse { PluginPolicies = policies } });
                }
            }
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");

            byte[] content = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }
    }
}
