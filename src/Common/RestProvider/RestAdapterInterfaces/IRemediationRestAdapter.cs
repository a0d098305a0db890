using RestSharp;

namespace Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces
{
    /// <summary>
    /// REST communication with the remediation service.
    /// </summary>
    public interface IRemediationRestAdapter
    {
        /// <summary>
        /// Sends the request to the remediation service and returns its response.
        /// </summary>
        IRestResponse Execute(IRestRequest request);
    }
}
