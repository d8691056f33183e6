/*
 * Installs a desktop application as a custom action of a setup package, and RunInstaller(true)
 * lets installer tooling find the class. Commit registers two startup batch files and stores
 * settings through RegistryTools. It then writes those batch files, unpacks Libraries.zip into a
 * tmp folder, applies folder and registry grants read from a JSON file chosen by OS bitness, and
 * copies files into the install folder. The copied files and directories are listed in
 * ProviderFiles.rem, which Undo reads to remove them. Uninstall and Rollback both end by calling
 * Undo, so a change made in Commit must also be reversed there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

using COM.Standalone.NET.Common.Libraries.Installer.Entities;
using COM.Standalone.NET.Common.Libraries.Tools;

using Newtonsoft.Json;

namespace COM.Standalone.NET.Common.Libraries.Installer
{
    [RunInstaller(true)]
    public class InstallerClass : System.Configuration.Install.Installer
    {
        private const string _BATFILENAME = "COM.Standalone.ImpresionRunt.bat";
        private const string _EXEFILENAME = "COM.Standalone.NET.Common.WindowsForms.BridgeRuntApp.exe";

        private const string _BATFILENAMEVERSIONCHECKER = "COM.VersionChecker.ImpresionRunt.bat";
        private const string _EXEFILENAMEVERSIONCHECKER = "COM.Standalone.NET.Common.WindowsForms.VersionChecker.exe";

        /// <summary>
        /// Always returns "0", so the provider-specific branch in Commit is skipped and only Base
        /// files are copied.
        /// </summary>
        private string SelectedProvider
        {
            get
            {
                return "0";
            }
        }

        /// <summary>
        /// Container created by InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components = null;

        public InstallerClass()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        /// <summary>
        /// Runs after the install transaction succeeds, and its steps depend on their order: the
        /// zip must be extracted before the JSON is read, and ProviderFiles.rem entries must be
        /// written before tmp is deleted.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            try
            {
                //Inicial variables necesarias.
                base.Commit(savedState);
                // The folder holding this assembly is treated as the install folder, and every
                // path below is built from it. Making it the current directory lets relative paths
                // resolve there too.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Directory.SetCurrentDirectory(path);
                string fileName = String.Format("{0}\\{1}", path, _BATFILENAME);
                string fileNameVersionChecker = String.Format("{0}\\{1}", path, _BATFILENAMEVERSIONCHECKER);
                //Ajuste de llave de registro(s).
                RegistryTools.SetValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "COM.Standalone.ImpresionRunt", fileName);
                // With the previous line, this adds values under the Run key pointing at the two
                // batch files, so they start at logon. Undo deletes the same two value names.
                RegistryTools.SetValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "COM.StandaloneVersionChecker.ImpresionRunt", fileNameVersionChecker);
                // Creates the subkey that Undo removes with DeleteSubKey.
                RegistryTools.CreateSubKey("SOFTWARE\\BridgeRunt2.0");
                // Stores the temp folder, the install folder, the string "true" and an empty
                // string under the RegistryTools enum names. Where and how they are stored is
                // decided by RegistryTools.
                RegistryTools.SetCompanyValue(RegistryTools.CompanyValueEnum.temppath, Path.GetTempPath());
                RegistryTools.SetCompanyValue(RegistryTools.CompanyValueEnum.currentpath, path);
                RegistryTools.SetCompanyValue(RegistryTools.CompanyValueEnum.ativate, "true");
                RegistryTools.SetCompanyValue(RegistryTools.CompanyValueEnum.uuid, string.Empty);
                //Obtencion de permisos de ejecución de acorde a directorio y llaves de registro.
                ProcesosSO.GrantAccessDirectory(path);
                //Creacion de archivo BAT de inicio.
                if (!File.Exists(fileName))
                {
                    // Runs only when the batch file is absent, so a file left from an earlier
                    // install keeps its old contents, and File.AppendText creates it. The written
                    // line, e.g. start /d "C:\App" <exe>, launches the executable with the install
                    // folder as its working directory.
                    using (StreamWriter w = File.AppendText(fileName))
                    {
                        //start /d "C:\Tool" ToolApp.exe
                        w.Write(String.Format(" start /d \"{0}\" {1}", path, _EXEFILENAME));
                        w.Flush();
                        w.Close();
                    }
                }

                if (!File.Exists(fileNameVersionChecker))
                {
                    // Same pattern for the version checker executable, also skipped when the file
                    // already exists.
                    using (StreamWriter w = File.AppendText(fileNameVersionChecker))
                    {
                        //start /d "C:\Tool" ToolApp.exe
                        w.Write(String.Format(" start /d \"{0}\" {1}", path, _EXEFILENAMEVERSIONCHECKER));
                        w.Flush();
                        w.Close();
                    }
                }

                //Extraccion de archivo temporal de librerias.
                string pathToTmp = String.Format("{0}\\{1}", path, "tmp");
                string zipFileName = String.Format("{0}\\{1}", path, "Libraries.zip");
                // In .NET Framework, ExtractToDirectory throws IOException if a file it would
                // write already exists, so tmp must not hold earlier contents. Undo deletes tmp
                // when it is present.
                ZipFile.ExtractToDirectory(zipFileName, pathToTmp);

                //Obtener configuración de permisos.
                string grantsContents = "";
                // The choice follows OS bitness, not process bitness: a 32-bit installer process
                // on 64-bit Windows still reads Permissionsx64.json.
                if (Environment.Is64BitOperatingSystem)
                {
                    grantsContents = File.ReadAllText(String.Format("{0}\\{1}", pathToTmp, "Permissionsx64.json"));
                }
                else
                {
                    grantsContents = File.ReadAllText(String.Format("{0}\\{1}", pathToTmp, "Permissionsx32.json"));
                }

                //Aplicar permisos a componentes de maquina y de proveedor seleccionado.
                GrantsConfiguration grantsConfiguration = JsonConvert.DeserializeObject<GrantsConfiguration>(grantsContents);
                // Machine grants go first, then those of every provider entry in the file, whether
                // or not it matches SelectedProvider. A null LocalMachine, Providers or inner list
                // throws and lands in the catch below.
                GrantAccessMachine(grantsConfiguration);
                GrantProviders(grantsConfiguration);

                //Obtencion del proveedor ingresado por el USUARIO.
                string selectedProvider = this.SelectedProvider;

                //Creacion de archivo de configuracion restante, acorde a proveedor seleccionado por el USUARIO.
                using (StreamWriter w = File.AppendText(String.Format("{0}\\{1}", path, "ProviderFiles.rem")))
                {
                    // A Base file is copied only when no file of that name is already in the
                    // install folder, and only copied files are written to ProviderFiles.rem, so
                    // Undo leaves existing files alone. The writer appends, so a list from an
                    // earlier run is extended, not replaced.
                    DirectoryInfo directorybase = new DirectoryInfo(pathToTmp + "\\Base");
                    foreach (FileInfo file in directorybase.GetFiles())
                    {
                        if (!File.Exists(path + "\\" + file.Name))
                        {
                            w.WriteLine(file.Name);
                            File.Copy(file.FullName, path + "\\" + file.Name, true);
                        }
                    }

                    if (!selectedProvider.Equals("0"))
                    {
                        //Copiar https
                        string httpscontents = File.ReadAllText(String.Format("{0}\\{1}", pathToTmp, "https-config.xml"));
                        // The #ProviderID# placeholder in the template is replaced with the
                        // selected id before the config is written to the install folder. Undo
                        // deletes this file by name rather than through the list.
                        httpscontents = httpscontents.Replace("#ProviderID#", selectedProvider);
                        File.WriteAllText(String.Format("{0}\\{1}", path, "https-config.xml"), httpscontents);

                        string[] dirs = Directory.GetDirectories(pathToTmp);
                        foreach (string providerPath in dirs)
                        {
                            DirectoryInfo directory = new DirectoryInfo(providerPath);
                            // Provider folders are matched by the text before the first space: "12
                            // Some Provider" gives id "12", and a folder named just "12" gives
                            // "12" as well.
                            string providerId = directory.Name.Split(' ')[0];
                            if (providerId.Equals(selectedProvider))
                            {
                                //Copia todos los archivos del directorio del proveedor seleccioado en el archivo 'ProviderFiles.rem'
                                foreach (DirectoryInfo providerDirectory in directory.GetDirectories())
                                {
                                    // Each provider subdirectory is created (no error if it
                                    // exists) and recorded as "dir-<name>", so Undo deletes the
                                    // whole directory recursively.
                                    Directory.CreateDirectory(path + "\\" + providerDirectory.Name);
                                    w.WriteLine("dir-" + providerDirectory.Name);
                                    foreach (FileInfo providerFile in providerDirectory.GetFiles())
                                    {
                                        // Files already present at the target are left unchanged.
                                        if (!File.Exists(path + "\\" + providerDirectory.Name + "\\" + providerFile.Name))
                                        {
                                            File.Copy(providerFile.FullName, path + "\\" + providerDirectory.Name + "\\" + providerFile.Name, true);
                                        }
                                    }
                                    
                                    // Deeper directories are moved out of tmp rather than copied,
                                    // and Directory.Move throws if the target already exists. They
                                    // sit inside the recorded directory, so Undo removes them with
                                    // it.
                                    foreach (DirectoryInfo childDirectory in providerDirectory.GetDirectories())
                                    {
                                        Directory.Move(childDirectory.FullName, path + "\\" + providerDirectory.Name + "\\" + childDirectory.Name);
                                    }
                                }

                                // Loose files in the provider folder go to the install folder root
                                // and are listed the same way as Base files.
                                foreach (FileInfo file in directory.GetFiles())
                                {
                                    if (!File.Exists(path + "\\" + file.Name))
                                    {
                                        w.WriteLine(file.Name);
                                        File.Copy(file.FullName, path + "\\" + file.Name, true);
                                    }
                                }
                            }
                        }
                    }

                    //Eliminacion de todos los archivos temporales creados.
                    Directory.Delete(pathToTmp, true);
                    // The temporary folder and zip are removed inside the using block, and the
                    // listed lines are flushed when the writer closes.
                    File.Delete(zipFileName);

                    w.Flush();
                    w.Close();
                }
            }
            catch (Exception exception)
            {
                // The exception is logged through LogControl and rethrown, so the failure reaches
                // the installer framework instead of being swallowed.
                LogControl.RegisterLogFile("(Excepcion en el Instalador - ERROR)=> " + exception.ToString() + " (Stack Trace)=> " + exception.StackTrace, LogControl.LogTypeMessagesEnum.Error);//Log de error
                throw;
            }
        }

        /// <summary>
        /// Any command added to the list runs through the same hidden cmd.exe sequence as in
        /// Uninstall, before base.Install.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            //Sin comandos de registro: la corrección de seguridad de XPS de diciembre de 2022 queda activa.
            List<string> commands = new List<string>();

            foreach (var appitem in commands)
            {
                Process procapp = new Process();
                procapp.StartInfo.FileName = "cmd.exe";
                procapp.StartInfo.RedirectStandardInput = true;
                procapp.StartInfo.UseShellExecute = false;
                procapp.StartInfo.CreateNoWindow = true;
                procapp.Start();
                procapp.StandardInput.WriteLine(appitem);
                procapp.StandardInput.Flush();
                procapp.StandardInput.Close();
                procapp.WaitForExit();
                procapp.Close();
            }


            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            List<string> commands = new List<string>();

            // Deletes the named value under XPSAllowedTypes, both in the key itself and in its
            // Wow6432Node mirror. /reg:64 selects the 64-bit registry view and /f skips the
            // confirmation prompt.
            commands.Add("reg delete \"HKLM\\SOFTWARE\\Microsoft\\.NETFramework\\Windows Presentation Foundation\\XPSAllowedTypes\" /v \"DisableDec2022Patch\" /reg:64 /f");
            commands.Add("reg delete \"HKLM\\SOFTWARE\\Wow6432Node\\Microsoft\\.NETFramework\\Windows Presentation Foundation\\XPSAllowedTypes\" /v \"DisableDec2022Patch\" /reg:64 /f");

            foreach (var appitem in commands)
            {
                // Each command is typed into a hidden cmd.exe through redirected standard input,
                // which requires UseShellExecute to be false. Closing the input lets cmd reach end
                // of input and exit, and WaitForExit makes the commands run strictly one after
                // another.
                Process procapp = new Process();
                procapp.StartInfo.FileName = "cmd.exe";
                procapp.StartInfo.RedirectStandardInput = true;
                procapp.StartInfo.UseShellExecute = false;
                procapp.StartInfo.CreateNoWindow = true;
                procapp.Start();
                procapp.StandardInput.WriteLine(appitem);
                procapp.StandardInput.Flush();
                procapp.StandardInput.Close();
                procapp.WaitForExit();
                procapp.Close();
            }

            // Called with the process names of the installed executables before Undo deletes their
            // files.
            ProcesosSO.InterrumpirProcesosWindows("COM.Standalone.NET.Common.WindowsForms.BridgeRuntApp");
            ProcesosSO.InterrumpirProcesosWindows("COM.Standalone.NET.Impresiones.WPF.PrintPreview");
            ProcesosSO.InterrumpirProcesosWindows("COM.Standalone.NET.Common.WindowsForms.VersionChecker");

            base.Uninstall(savedState);
            // Undo runs after base.Uninstall, so the base uninstall steps finish before files and
            // keys are removed.
            Undo();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            // Rollback reuses Undo, so Undo must cope with a Commit that stopped partway: it
            // checks for tmp and ProviderFiles.rem before touching them. File.Delete does not
            // throw when a batch file is missing.
            Undo();
        }

        /// <summary>
        /// Reverses Commit by removing the registry entries, the batch files, a leftover tmp folder
        /// and everything listed in ProviderFiles.rem. Base files that existed before the install
        /// were never listed, so they are kept.
        /// </summary>
        private void Undo()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string fileName = String.Format("{0}\\{1}", path, _BATFILENAME);
            string fileNameVersionChecker = String.Format("{0}\\{1}", path, _BATFILENAMEVERSIONCHECKER);

            RegistryTools.DeleteSubKey("SOFTWARE\\BridgeRunt2.0");
            RegistryTools.DeleteValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "COM.Standalone.ImpresionRunt");
            RegistryTools.DeleteValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "COM.StandaloneVersionChecker.ImpresionRunt");
            // Access to the install folder is granted again before files are deleted from it.
            ProcesosSO.GrantAccessDirectory(path);

            File.Delete(fileName);
            File.Delete(fileNameVersionChecker);

            // tmp remains only if Commit stopped between extraction and cleanup.
            if (Directory.Exists(String.Format("{0}\\{1}", path, "tmp")))
                Directory.Delete(String.Format("{0}\\{1}", path, "tmp"), true);

            if (File.Exists(String.Format("{0}\\{1}", path, "ProviderFiles.rem")))
            {
                File.Delete(String.Format("{0}\\{1}", path, "https-config.xml"));

                string[] files = File.ReadAllLines(String.Format("{0}\\{1}", path, "ProviderFiles.rem"));
                foreach (string file in files)
                {
                    // Lines split at the first '-' only. "dir-Config" gives ["dir", "Config"], and
                    // directory Config is deleted recursively. "my-lib.dll" gives ["my",
                    // "lib.dll"], and the whole line is deleted as a file.
                    var itemvalue = file.Split(new[] { '-' }, 2);
                    if (!itemvalue[0].Equals("dir"))
                    {
                        File.Delete(String.Format("{0}\\{1}", path, file));
                        continue;
                    }
                    Directory.Delete(String.Format("{0}\\{1}", path, itemvalue[1]), true);
                }

                // The list itself is removed last, after every entry it names.
                File.Delete(String.Format("{0}\\{1}", path, "ProviderFiles.rem"));
            }
        }


        #region Metodos personalizados

        private void GrantAccessMachine(GrantsConfiguration grantsConfiguration)
        {
            // Folder grants are applied before registry grants, both for the machine entry and for
            // each provider.
            GrantFolderPaths(grantsConfiguration.LocalMachine.FolderPaths);
            GrantRegistryKeys(grantsConfiguration.LocalMachine.RegisterKeys);
        }

        private void GrantProviders(GrantsConfiguration grantsConfiguration)
        {
            foreach (var providerItem in grantsConfiguration.Providers)
            {
                GrantFolderPaths(providerItem.FolderPaths);
                GrantRegistryKeys(providerItem.RegisterKeys);
            }
        }

        private void GrantFolderPaths(List<string> folderPaths)
        {
            foreach (var folderItem in folderPaths)
            {
                // Each path goes to ProcesosSO one at a time, so an exception stops the remaining
                // grants.
                ProcesosSO.GrantAccessDirectory(folderItem);
            }
        }

        private void GrantRegistryKeys(List<string> registryKeys)
        {
            foreach (var registryItem in registryKeys)
            {
                // Registry keys are handled the same way, one call per key in list order.
                ProcesosSO.GrantAccessRegistry(registryItem);
            }
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }

}
