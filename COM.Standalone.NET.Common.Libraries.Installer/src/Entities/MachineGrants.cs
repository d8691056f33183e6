/*
 * Holds the registry keys and folder paths to grant access to machine-wide.
 */
namespace COM.Standalone.NET.Common.Libraries.Installer.Entities
{
    using System.Collections.Generic;

    public class MachineGrants
    {
        public List<string> RegisterKeys { get; set; }

        public List<string> FolderPaths { get; set; }
    }
}
