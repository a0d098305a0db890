/*
 * Sends the stored policy request as one JSON POST through the base REST work unit and reports
 * whether it succeeded. PerformProcessing serializes the payload, calls PerformRestProcessing on
 * the base class and returns the success flag from the tuple it gets back. The response-processing
 * delegate is only handed to the base constructor. If the call throws or the flag is false,
 * InternalPerformFailureHandling runs the optional failure callback, and any exception from that
 * callback is logged and swallowed.
 */
using Torritix.Remediation.Agent.Common.Utilities;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.Resources;
using RestSharp;
using System;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.DataModels;

namespace Torritix.Remediation.Agent.Plugin.Policy
{
    /// <summary>
    /// The work unit that performs the policy download.
    /// </summary>
    public sealed class PolicyDownloadWorkUnit : BaseRestWorkUnit
    {
        /// <summary>
        /// The payload is serialized on each PerformProcessing call, so its current contents are
        /// sent at that moment.
        /// </summary>
        private readonly PolicyDownloadRequest QueryPayload;
        public delegate void FailureHandlingDelegate();
        /// <summary>
        /// May be null, in which case failure handling does nothing.
        /// </summary>
        private readonly FailureHandlingDelegate PerformFailureHandling; 

        public PolicyDownloadWorkUnit(ILog log, IRemediationRestAdapter restAdapter, CancellationToken cancelProcessingToken, PostProcessRestResponseDelegate processingDelegate,FailureHandlingDelegate failureHandlingDelegate, PolicyDownloadRequest policyRequestQueryPayload) : base (nameof(PolicyDownloadWorkUnit), log, restAdapter, cancelProcessingToken, processingDelegate)
        {
            // Only the payload is required; a null failure delegate is accepted.
            ValidationUtils.ThrowIfArgumentNull(policyRequestQueryPayload, nameof(policyRequestQueryPayload));           
            PerformFailureHandling = failureHandlingDelegate;
            QueryPayload = policyRequestQueryPayload;
        }

        /// <summary>
        /// Performs the policy downloading.
        /// </summary>
        public override bool PerformProcessing()
        {
            Log.Debug(String.Format("[{0}] {1} - Begin", InstanceName, nameof(PerformProcessing)));

            // Item1 is the success flag returned by this method; Item2, the response, is not read
            // here.
            Tuple<bool, IRestResponse> processResult;

            try
            {
                // Perform rest request
                processResult = base.PerformRestProcessing(Resources.DownloadPolicyPath, Method.POST, null,
                    JsonConvert.SerializeObject(QueryPayload));
            }
            catch (Exception ex)
            {
                // The failure callback runs before the bare throw, which rethrows with the
                // original stack trace.
                Log.Trace(String.Format("[{0}] {1} - Exception occurred while performing rest processing", InstanceName, nameof(PerformProcessing)));
                Log.Debug(ex, null);

                // Perform failure handling
                InternalPerformFailureHandling();

                // Rethrow the exception so that it is caught by the upstream exception handler
                throw;
            }

            // A false flag without an exception also runs failure handling, but the method then
            // returns false instead of throwing.
            if (!processResult.Item1)
            {
                Log.Trace(String.Format("[{0}] {1} - REST processing failed", InstanceName, nameof(PerformProcessing)));

                // Perform failure handling
                InternalPerformFailureHandling();
            }

            Log.Debug(String.Format("[{0}] {1} - End", InstanceName, nameof(PerformProcessing)));
            return processResult.Item1;
        }


        private void InternalPerformFailureHandling()
        {
            if (PerformFailureHandling != null)
            {
                try
                {
                    Log.Debug(String.Format("[{0}] {1} - Performing failure handling...", InstanceName, nameof(InternalPerformFailureHandling)));
                    PerformFailureHandling();
                    Log.Debug(String.Format("[{0}] {1} - Failure handling completed.", InstanceName, nameof(InternalPerformFailureHandling)));
                }
                catch (Exception ex)
                {
                    // Swallowing here stops a failing callback from replacing the REST exception
                    // being rethrown or from turning a false result into an exception.
                    Log.Error(String.Format("[{0}] {1} - {2}", InstanceName, nameof(InternalPerformFailureHandling), ex.Message));
                    Log.Trace(ex.ToString());
                }
            }
        }
    }    
}
