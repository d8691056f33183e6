using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace COM.Standalone.NET.Common.Libraries.Tools
{
    /// <summary>
    /// Operaciones del sistema operativo: procesos y permisos
    /// </summary>
    public static class ProcesosSO
    {
        /// <summary>
        /// Ejecuta un programa de la carpeta de trabajo con los argumentos dados
        /// </summary>
        /// <param name="exe">Nombre del programa</param>
        /// <param name="argumentos">Argumentos de la línea de comandos</param>
        /// <param name="esperar">Indica si se espera a que el programa termine</param>
        public static void EjecutarEXE(string exe, string argumentos, bool esperar)
        {
            string carpeta = Directory.GetCurrentDirectory();
            ProcessStartInfo inicio = new ProcessStartInfo(Path.Combine(carpeta, exe), argumentos)
            {
                UseShellExecute = false,
                WorkingDirectory = carpeta
            };
            using (Process proceso = Process.Start(inicio))
            {
                if (esperar)
                    proceso.WaitForExit();
            }
        }

        /// <summary>
        /// Da control total, heredado, al grupo local de usuarios sobre la carpeta
        /// </summary>
        /// <param name="path">Ruta de la carpeta</param>
        public static void GrantAccessDirectory(string path)
        {
            DirectoryInfo carpeta = new DirectoryInfo(path);
            DirectorySecurity seguridad = carpeta.GetAccessControl();
            seguridad.AddAccessRule(new FileSystemAccessRule(Usuarios(), FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            carpeta.SetAccessControl(seguridad);
        }

        /// <summary>
        /// Da control total, heredado, al grupo local de usuarios sobre la llave de HKLM
        /// </summary>
        /// <param name="key">Llave bajo HKLM</param>
        public static void GrantAccessRegistry(string key)
        {
            using (RegistryKey llave = Registry.LocalMachine.CreateSubKey(key))
            {
                RegistrySecurity seguridad = llave.GetAccessControl();
                seguridad.AddAccessRule(new RegistryAccessRule(Usuarios(), RegistryRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                llave.SetAccessControl(seguridad);
            }
        }

        /// <summary>
        /// Termina los procesos en ejecución con ese nombre
        /// </summary>
        /// <param name="name">Nombre del proceso, sin .exe</param>
        public static void InterrumpirProcesosWindows(string name)
        {
            foreach (Process proceso in Process.GetProcessesByName(name))
            {
                proceso.Kill();
                proceso.Dispose();
            }
        }

        private static IdentityReference Usuarios()
        {
            return new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
        }
    }
}
