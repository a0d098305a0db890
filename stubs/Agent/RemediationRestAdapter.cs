// Stand-in for the agent's REST adapter; not the real agent. A RestSharp client on the remediation
// service's base URL, which is a setting.
using RestSharp;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;

namespace Torritix.Client.Framework.Host
{
    /// <summary>
    /// Sends requests to the remediation service at a base URL.
    /// </summary>
    public sealed class RemediationRestAdapter : IRemediationRestAdapter
    {
        private readonly RestClient _client;

        public RemediationRestAdapter(string baseUrl)
        {
            _client = new RestClient(baseUrl);
        }

        public IRestResponse Execute(IRestRequest request)
        {
            return _client.Execute(request);
        }
    }
}
