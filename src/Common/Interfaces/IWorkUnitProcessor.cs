using System;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A queue of work units worked by its own threads until it is disposed.
    /// </summary>
    public interface IWorkUnitProcessor : IDisposable
    {
        void AddWorkUnitToQueue(IWorkUnit workUnit);
    }
}
