using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Impresiones.Libraries.Entities;
using Newtonsoft.Json;

namespace COM.Standalone.NET.Impresiones.Libraries.Business
{
    /// <summary>
    /// Utilidades de la previsualización: el archivo temporal que comparte con quien la lanza y
    /// la búsqueda en el árbol visual
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Ruta del archivo temporal cuyo nombre llega como primer argumento; null sin argumento
        /// </summary>
        private static string RutaArchivoTemporal()
        {
            string[] argumentos = Environment.GetCommandLineArgs();
            return argumentos.Length > 1 ? Path.Combine(Path.GetTempPath(), argumentos[1]) : null;
        }

        /// <summary>
        /// Lee y descifra la petición de previsualización del archivo temporal
        /// </summary>
        /// <returns>La petición, o null si no hay argumento</returns>
        public static PreviewRequestEntity GetPreviewFromCommandLineArgs()
        {
            string ruta = RutaArchivoTemporal();
            if (ruta == null)
                return null;

            return JsonConvert.DeserializeObject<PreviewRequestEntity>(Seguridad.DesEncriptar(File.ReadAllText(ruta)));
        }

        /// <summary>
        /// Sobrescribe el archivo temporal con la respuesta en JSON plano
        /// </summary>
        /// <param name="respuesta">Respuesta de la previsualización</param>
        public static void WriteAppResponse(PreviewResponseEntity respuesta)
        {
            string ruta = RutaArchivoTemporal();
            if (ruta != null)
                File.WriteAllText(ruta, JsonConvert.SerializeObject(respuesta));
        }

        /// <summary>
        /// Busca en el árbol visual el descendiente de ese tipo y nombre
        /// </summary>
        /// <typeparam name="T">Tipo del descendiente</typeparam>
        /// <param name="parent">Elemento desde el que se busca</param>
        /// <param name="name">Nombre del descendiente</param>
        /// <returns>El descendiente, o null si no existe</returns>
        public static T FindChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject hijo = VisualTreeHelper.GetChild(parent, i);
                if (hijo is T encontrado && encontrado.Name == name)
                    return encontrado;

                T descendiente = FindChild<T>(hijo, name);
                if (descendiente != null)
                    return descendiente;
            }
            return null;
        }
    }
}
