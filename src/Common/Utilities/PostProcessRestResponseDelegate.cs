using RestSharp;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Handles the successful response of a REST work unit.
    /// </summary>
    public delegate void PostProcessRestResponseDelegate(IRestResponse response);
}
