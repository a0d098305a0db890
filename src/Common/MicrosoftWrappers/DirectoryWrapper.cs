/*
 * Passes directory checks and directory creation straight to System.IO.Directory, so code that
 * uses IDirectoryWrapper can be handed a substitute.
 */
using System.IO;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// <see cref="IDirectoryWrapper"/> over <see cref="Directory"/>.
    /// </summary>
    public class DirectoryWrapper : IDirectoryWrapper
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
