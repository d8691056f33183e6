/*
 * Describes the permissions JSON: machine-wide grants plus grants listed per provider.
 */
namespace COM.Standalone.NET.Common.Libraries.Installer.Entities
{
    using System.Collections.Generic;

    public class GrantsConfiguration
    {
        public MachineGrants LocalMachine { get; set; }

        public List<ProviderGrants> Providers { get; set; }
    }
}
