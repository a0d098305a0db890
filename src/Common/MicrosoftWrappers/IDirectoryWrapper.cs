namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Wraps the file system's directories.
    /// </summary>
    public interface IDirectoryWrapper
    {
        bool Exists(string path);

        void CreateDirectory(string path);
    }
}
