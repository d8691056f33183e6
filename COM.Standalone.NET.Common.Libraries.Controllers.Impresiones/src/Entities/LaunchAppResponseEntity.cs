namespace COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Entities
{
    /// <summary>
    /// Entidad para manejar la respuesta de LaunchApp
    /// </summary>
    public class LaunchAppResponseEntity
    {
        /// <summary>
        /// Indica si la ejecución del Lanzar Aplicación es exitosa
        /// </summary>
        public bool EjecucionExitosa { get; set; }
        /// <summary>
        /// Mensaje de respuesta del proceso
        /// </summary>
        public string Mensaje { get; set; }
    }
}
