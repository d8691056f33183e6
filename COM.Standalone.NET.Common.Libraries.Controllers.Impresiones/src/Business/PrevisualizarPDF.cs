/*
 * Hands a request to a separate print-preview executable through a temporary file and returns the
 * reply left there. The request is serialized to JSON, encrypted and written to a GUID-named file
 * in the temp folder. The executable gets only that file name, and the same file is then read back
 * as a plain JSON response and deleted.
 */
using COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Entities;
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Impresiones.WPF.PrintPreview;
using Newtonsoft.Json;
using System;
using System.IO;
using static COM.Standalone.NET.Common.Libraries.Tools.LogControl;

namespace COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Business
{
    /// <summary>
    /// Operaciones disponibles para la aplicación
    /// </summary>
    public static class PrevisualizarPDF
    {
        /// <summary>
        /// Método del Manjeo del Lanzar Aplicación   
        /// </summary>
        /// <param name="param">Datos para cifrar</param>
        /// <returns>Configuración de Lanzar Aplicación</returns>
        public static LaunchAppResponseEntity LaunchApp(LaunchAppRequestEntity param)
        {
            RegisterLogFile("LaunchApp PrevisualizarPDF => Inicio de ejecución", LogTypeMessagesEnum.Informacion);

            // Starts as a failed result so the catch block can return it with just the error
            // message added.
            LaunchAppResponseEntity respuesta = new LaunchAppResponseEntity() { EjecucionExitosa = false };

            string dirname = Path.GetTempPath();
            string filename = Guid.NewGuid().ToString();
            // GetTempPath ends with a directory separator, so concatenation gives a full path, and
            // the GUID keeps concurrent calls apart.
            string filenamepath = dirname + filename;
            try
            {


                StreamWriter streamWriter = File.AppendText(filenamepath);

                streamWriter.Write(Seguridad.Encriptar(JsonConvert.SerializeObject(param)));
                streamWriter.Flush();
                streamWriter.Close();

                ProcesosSO.EjecutarEXE("COM.Standalone.NET.Impresiones.WPF.PrintPreview.exe", filename, true);

                // The same path is parsed as JSON without decryption, so the executable must have
                // rewritten the file's contents by now.
                respuesta = JsonConvert.DeserializeObject<LaunchAppResponseEntity>(File.ReadAllText(filenamepath));

                RegisterLogFile("LaunchApp PrevisualizarPDF => Fin de ejecución " + respuesta.ToString(), LogTypeMessagesEnum.Informacion);
            }
            catch (Exception e)
            {
                respuesta.Mensaje = e.Message;
                RegisterLogFile("LaunchApp PrevisualizarPDF => " + e.ToString() + " (Stack Trace)=> " + e.StackTrace, LogTypeMessagesEnum.Error);
            }

            // Runs after success or a caught failure, and File.Delete does not throw if the file
            // is already gone.
            File.Delete(filenamepath);

            return respuesta;
        }

    }
}
