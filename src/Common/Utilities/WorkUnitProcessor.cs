/*
 * Runs queued work units on a fixed set of background threads that all take from one
 * BlockingCollection. Each unit goes to whichever thread takes it first, so with several threads
 * the units may run at the same time and finish out of order. Units can be added from any thread.
 * Dispose cancels the shared token, which ends each thread's wait, and then joins every thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// A queue of work units worked by a fixed number of threads. A unit that throws is logged and
    /// the queue goes on; disposing stops the threads and waits for them.
    /// </summary>
    public sealed class WorkUnitProcessor : IWorkUnitProcessor
    {
        private readonly ILog _log;
        private readonly string _name;
        private readonly BlockingCollection<IWorkUnit> _queue = new BlockingCollection<IWorkUnit>();
        private readonly CancellationTokenSource _stopSource = new CancellationTokenSource();
        private readonly List<Thread> _threads = new List<Thread>();

        public WorkUnitProcessor(ILog log, string name, uint threads)
        {
            _log = log;
            _name = name;
            // With threads at 0, no thread starts and added units are never run.
            for (uint i = 0; i < threads; i++)
            {
                // Background threads do not keep the process alive if Dispose is never called.
                var thread = new Thread(ProcessQueue) { Name = $"{name} #{i}", IsBackground = true };
                _threads.Add(thread);
                thread.Start();
            }
        }

        public void AddWorkUnitToQueue(IWorkUnit workUnit)
        {
            _queue.Add(workUnit);
        }

        private void ProcessQueue()
        {
            try
            {
                // This blocks while the queue is empty. Once the token is cancelled, the wait ends
                // with OperationCanceledException, and units still queued may be left unrun.
                foreach (IWorkUnit workUnit in _queue.GetConsumingEnumerable(_stopSource.Token))
                {
                    try
                    {
                        workUnit.PerformProcessing();
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"[{_name}] {nameof(ProcessQueue)} - work unit failed: {ex.Message}");
                        _log.Trace(ex.ToString());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Disposed: the thread ends.
            }
            _log.Trace($"[{_name}] {nameof(ProcessQueue)} - work unit thread {Thread.CurrentThread.Name} ended.");
        }

        public void Dispose()
        {
            _stopSource.Cancel();
            foreach (Thread thread in _threads)
            {
                // Join waits for a unit that is in progress, since cancellation is seen only
                // between units. Calling Dispose from a unit on this processor would wait on its
                // own thread forever.
                thread.Join();
            }
            // The source is disposed only after every thread has ended, because the threads read
            // its token until then.
            _stopSource.Dispose();
        }
    }
}
