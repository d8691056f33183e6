using Microsoft.Win32;

namespace COM.Standalone.NET.Common.Libraries.Tools
{
    /// <summary>
    /// Operaciones sobre el registro de la máquina local (HKLM)
    /// </summary>
    public static class RegistryTools
    {
        private const string _COMPANYKEY = "SOFTWARE\\BridgeRunt2.0";

        /// <summary>
        /// Valores de la compañía guardados bajo SOFTWARE\BridgeRunt2.0
        /// </summary>
        public enum CompanyValueEnum
        {
            temppath,
            currentpath,
            ativate,
            uuid
        }

        /// <summary>
        /// Escribe un valor de texto en la llave, creándola si no existe
        /// </summary>
        public static void SetValue(string key, string name, string value)
        {
            using (RegistryKey llave = Registry.LocalMachine.CreateSubKey(key))
            {
                llave.SetValue(name, value);
            }
        }

        /// <summary>
        /// Crea la llave si no existe
        /// </summary>
        public static void CreateSubKey(string key)
        {
            Registry.LocalMachine.CreateSubKey(key).Close();
        }

        /// <summary>
        /// Elimina la llave con sus subllaves; no falla si no existe
        /// </summary>
        public static void DeleteSubKey(string key)
        {
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        /// <summary>
        /// Elimina el valor de la llave; no falla si la llave o el valor no existen
        /// </summary>
        public static void DeleteValue(string key, string name)
        {
            using (RegistryKey llave = Registry.LocalMachine.OpenSubKey(key, true))
            {
                llave?.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// Escribe un valor de la compañía
        /// </summary>
        public static void SetCompanyValue(CompanyValueEnum name, string value)
        {
            SetValue(_COMPANYKEY, name.ToString(), value);
        }

        /// <summary>
        /// Lee un valor de la compañía; null si no existe
        /// </summary>
        public static string GetCompanyValue(CompanyValueEnum name)
        {
            using (RegistryKey llave = Registry.LocalMachine.OpenSubKey(_COMPANYKEY))
            {
                return llave?.GetValue(name.ToString()) as string;
            }
        }
    }
}
