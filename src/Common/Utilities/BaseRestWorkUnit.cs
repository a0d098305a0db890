/*
 * Sends one request to the remediation service and passes a successful response on. A derived work
 * unit implements PerformProcessing and calls PerformRestProcessing with a path, method, optional
 * parameters and an optional JSON body. That method checks cancellation, builds the RestSharp
 * request, executes it through the adapter and logs a failure. It invokes the processing delegate
 * only on success. The returned tuple pairs the success flag with the raw response, so callers can
 * still inspect a failed response.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RestSharp;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// A work unit that sends one request to the remediation service and hands a successful
    /// response to its processing delegate.
    /// </summary>
    public abstract class BaseRestWorkUnit : IWorkUnit
    {
        private readonly IRemediationRestAdapter _restAdapter;
        private readonly CancellationToken _cancelProcessingToken;
        private readonly PostProcessRestResponseDelegate _processingDelegate;

        protected BaseRestWorkUnit(string instanceName, ILog log, IRemediationRestAdapter restAdapter,
            CancellationToken cancelProcessingToken, PostProcessRestResponseDelegate processingDelegate)
        {
            InstanceName = instanceName;
            Log = log;
            _restAdapter = restAdapter;
            _cancelProcessingToken = cancelProcessingToken;
            _processingDelegate = processingDelegate;
        }

        protected ILog Log { get; }

        protected string InstanceName { get; }

        public abstract bool PerformProcessing();

        /// <summary>
        /// Sends the request with the given JSON body. A successful response goes to the processing
        /// delegate and gives true; a failed one gives false.
        /// </summary>
        protected Tuple<bool, IRestResponse> PerformRestProcessing(string path, Method method,
            IDictionary<string, string> parameters, string body)
        {
            // Cancellation is checked only before sending. A cancel during Execute does not stop
            // the request, and a cancelled token throws OperationCanceledException instead of
            // returning false.
            _cancelProcessingToken.ThrowIfCancellationRequested();

            var request = new RestRequest(path, method);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    request.AddParameter(parameter.Key, parameter.Value);
                }
            }
            if (body != null)
            {
                // With the RequestBody type, RestSharp uses the parameter name "application/json"
                // as the body's content type.
                request.AddParameter("application/json", body, ParameterType.RequestBody);
            }

            IRestResponse response = _restAdapter.Execute(request);
            // IsSuccessful needs a completed response with a 2xx status. A transport failure has
            // status 0, which is logged as 0 with the error message.
            if (!response.IsSuccessful)
            {
                Log.Error($"[{InstanceName}] {nameof(PerformRestProcessing)} - {method} {path} failed: {(int)response.StatusCode} {response.ErrorMessage}");
                return Tuple.Create(false, response);
            }

            // The delegate is optional; when it is null, a success still returns true.
            _processingDelegate?.Invoke(response);
            return Tuple.Create(true, response);
        }
    }
}
