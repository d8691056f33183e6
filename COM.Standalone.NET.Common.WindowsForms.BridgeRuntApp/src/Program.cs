using System;
using System.Configuration;
using System.Windows.Forms;
using COM.Standalone.NET.Common.Libraries.OwinServices;

namespace COM.Standalone.NET.Common.WindowsForms.BridgeRuntApp
{
    /// <summary>
    /// Inicio del servicio local de impresión
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Escucha en el puerto configurado mientras el programa esté abierto
        /// </summary>
        [STAThread]
        public static void Main()
        {
            using (new Listener(int.Parse(ConfigurationManager.AppSettings["Puerto"])))
            {
                Application.Run();
            }
        }
    }
}
