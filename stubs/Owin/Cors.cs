// Stand-in for Microsoft.Owin.Cors and Microsoft.AspNet.Cors (System.Web.Cors): the CORS
// middleware resolves the policy of each request that has an Origin header, echoes an allowed
// origin and answers preflight requests itself.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin.Cors;
using System.Web.Cors;

namespace System.Web.Cors
{
    /// <summary>
    /// Política CORS: orígenes permitidos, métodos, encabezados y credenciales
    /// </summary>
    public class CorsPolicy
    {
        public bool AllowAnyHeader { get; set; }

        public bool AllowAnyMethod { get; set; }

        public bool SupportsCredentials { get; set; }

        public IList<string> Origins { get; } = new List<string>();
    }
}

namespace Microsoft.Owin.Cors
{
    /// <summary>
    /// Opciones del componente CORS
    /// </summary>
    public class CorsOptions
    {
        public CorsPolicyProvider PolicyProvider { get; set; }
    }

    /// <summary>
    /// Obtiene la política de cada petición
    /// </summary>
    public class CorsPolicyProvider
    {
        public Func<HttpListenerRequest, Task<CorsPolicy>> PolicyResolver { get; set; }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        /// <summary>
        /// Agrega el componente CORS: un origen que la política permite se devuelve en
        /// Access-Control-Allow-Origin; una petición de verificación previa (OPTIONS con
        /// Access-Control-Request-Method) se responde aquí sin seguir la cadena
        /// </summary>
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(async (contexto, siguiente) =>
            {
                HttpListenerRequest peticion = contexto.Request;
                HttpListenerResponse respuesta = contexto.Response;
                string origen = peticion.Headers.Get("Origin");
                if (origen == null)
                {
                    await siguiente();
                    return;
                }

                CorsPolicy politica = await options.PolicyProvider.PolicyResolver(peticion);
                bool permitido = politica.Origins.Contains(origen);
                if (permitido)
                {
                    respuesta.AddHeader("Access-Control-Allow-Origin", origen);
                    if (politica.SupportsCredentials)
                        respuesta.AddHeader("Access-Control-Allow-Credentials", "true");
                }

                string metodo = peticion.Headers.Get("Access-Control-Request-Method");
                if (peticion.HttpMethod != "OPTIONS" || metodo == null)
                {
                    await siguiente();
                    return;
                }

                string encabezados = peticion.Headers.Get("Access-Control-Request-Headers");
                if (permitido && politica.AllowAnyMethod)
                    respuesta.AddHeader("Access-Control-Allow-Methods", metodo);
                if (permitido && politica.AllowAnyHeader && encabezados != null)
                    respuesta.AddHeader("Access-Control-Allow-Headers", encabezados);
            });
        }
    }
}
