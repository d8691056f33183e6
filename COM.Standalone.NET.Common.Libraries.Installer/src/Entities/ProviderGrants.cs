/*
 * Holds the registry keys and folder paths to grant for one provider, identified by ProviderId.
 */
namespace COM.Standalone.NET.Common.Libraries.Installer.Entities
{
    using System.Collections.Generic;

    public class ProviderGrants
    {
        public int ProviderId { get; set; }

        public List<string> RegisterKeys { get; set; }

        public List<string> FolderPaths { get; set; }
    }
}
