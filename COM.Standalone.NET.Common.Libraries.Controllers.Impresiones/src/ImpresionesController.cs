using System.Web.Http;
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Business;
using COM.Standalone.NET.Impresiones.WPF.PrintPreview;
using COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Entities;
using Newtonsoft.Json;
using static COM.Standalone.NET.Common.Libraries.Tools.LogControl;

namespace COM.Standalone.NET.Common.Libraries.Controllers.Impresiones
{
    /// <summary>
    /// Controlador para llamar al método web API desde una consola HTML para las impresiones
    /// </summary>
    [RoutePrefix("api/Impresiones")]
    public class ImpresionesController: ApiController
    {
        /// <summary>
        /// Construye un objeto nuevo <see cref="ImpresionesController"/>
        /// </summary>
        public ImpresionesController()
        {
        }
        /// <summary>
        /// Método web API que realiza la ejecución del resulatado de Lanzar La Aplicación
        /// </summary>
        /// <param name="param">Parametros para realizar la operación LaunchApp cifrado</param>
        /// <returns>Retorna LaunchAppResponseEntity</returns>
        [HttpPost]
        [Route("LaunchApp")]
        public LaunchAppResponseEntity LaunchApp([FromBody] string param)
        {
           
            // Logged before decryption, so this entry appears even when the request later fails to
            // decrypt or parse.
            RegisterLogFile("LaunchApp Impresiones => Inicio de ejecución", LogTypeMessagesEnum.Informacion);

            // The body arrives as one encrypted string; it is decrypted before being parsed as
            // JSON, so a plain JSON body will not deserialize here.
            LaunchAppRequestEntity parametros = JsonConvert.DeserializeObject<LaunchAppRequestEntity>(Seguridad.DesEncriptar(param));

            // No check is made on the parsed request; a null or incomplete request is passed on as
            // is.
            return PrevisualizarPDF.LaunchApp(parametros);
        }

    }
}
