using System;
using System.IO;

namespace COM.Standalone.NET.Common.Libraries.Tools
{
    /// <summary>
    /// Registro de mensajes de los componentes en un archivo de log de la carpeta temporal
    /// </summary>
    public static class LogControl
    {
        private const string _LOGFILENAME = "COM.Standalone.NET.log";
        private static readonly object _bloqueo = new object();

        /// <summary>
        /// Tipos de mensaje del log
        /// </summary>
        public enum LogTypeMessagesEnum
        {
            Informacion,
            Error
        }

        /// <summary>
        /// Agrega al log una línea con la fecha, el tipo y el mensaje
        /// </summary>
        /// <param name="mensaje">Mensaje a registrar</param>
        /// <param name="tipo">Tipo del mensaje</param>
        public static void RegisterLogFile(string mensaje, LogTypeMessagesEnum tipo = LogTypeMessagesEnum.Informacion)
        {
            lock (_bloqueo)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), _LOGFILENAME),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, tipo, mensaje, Environment.NewLine));
            }
        }
    }
}
