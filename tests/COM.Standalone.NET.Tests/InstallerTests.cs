/*
 * Extracts Libraries.zip from the test output folder into a fresh temporary folder. It then checks
 * that both permission files give non-null registry key and folder path lists, for the local
 * machine and for each provider, and that the Base folder holds the app executable. The temporary
 * folder is deleted afterwards, whatever the outcome.
 */
using System;
using System.IO;
using System.IO.Compression;
using COM.Standalone.NET.Common.Libraries.Installer.Entities;
using Newtonsoft.Json;
using Xunit;

namespace COM.Standalone.NET.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void LibrariesZipTraeLoQueCommitNecesita()
        {
            // La carpeta de salida de las pruebas, donde está la dll del instalador (xunit carga una copia)
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // The GUID suffix gives each run its own folder, so ExtractToDirectory does not fail
            // on files left by an earlier run.
            string pathToTmp = Path.Combine(Path.GetTempPath(), "Libraries-" + Guid.NewGuid().ToString("N"));
            ZipFile.ExtractToDirectory(Path.Combine(path, "Libraries.zip"), pathToTmp);
            try
            {
                foreach (string permisos in new[] { "Permissionsx64.json", "Permissionsx32.json" })
                {
                    GrantsConfiguration grantsConfiguration = JsonConvert.DeserializeObject<GrantsConfiguration>(File.ReadAllText(Path.Combine(pathToTmp, permisos)));
                    Assert.NotNull(grantsConfiguration.LocalMachine.RegisterKeys);
                    Assert.NotNull(grantsConfiguration.LocalMachine.FolderPaths);
                    // An empty Providers list passes this check.
                    Assert.All(grantsConfiguration.Providers, p => Assert.True(p.RegisterKeys != null && p.FolderPaths != null));
                }

                // El archivo .bat que deja Commit inicia este programa desde la carpeta de instalación
                Assert.Contains(new DirectoryInfo(Path.Combine(pathToTmp, "Base")).GetFiles(), f => f.Name == "COM.Standalone.NET.Common.WindowsForms.BridgeRuntApp.exe");
            }
            finally
            {
                // The recursive delete also runs when an assertion throws, so no extracted tree is
                // left in the temp folder.
                Directory.Delete(pathToTmp, true);
            }
        }
    }
}
