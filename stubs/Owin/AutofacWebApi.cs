// Stand-in for Autofac.Owin, Autofac.WebApi2 and Microsoft.AspNet.WebApi.Owin: a lifetime scope of
// the container for each request, Web API resolving its services from the container, and Web API's
// own HttpServer serving the requests that reach it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Dependencies;
using Autofac;
using Owin;

namespace Autofac.Integration.Owin
{
    public static class AutofacAppBuilderExtensions
    {
        /// <summary>
        /// Clave del entorno donde queda el alcance de la petición
        /// </summary>
        public const string LifetimeScopeKey = "autofac:OwinLifetimeScope";

        /// <summary>
        /// Abre un alcance del contenedor por petición y lo libera cuando la petición termina
        /// </summary>
        public static IAppBuilder UseAutofacMiddleware(this IAppBuilder app, ILifetimeScope container)
        {
            return app.Use(async (contexto, siguiente) =>
            {
                using (ILifetimeScope alcance = container.BeginLifetimeScope())
                {
                    contexto.Environment[LifetimeScopeKey] = alcance;
                    await siguiente();
                }
            });
        }
    }
}

namespace Autofac.Integration.WebApi
{
    /// <summary>
    /// Resuelve los servicios de Web API desde un alcance del contenedor; cada petición abre uno propio
    /// </summary>
    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _alcance;

        public AutofacWebApiDependencyResolver(ILifetimeScope alcance)
        {
            _alcance = alcance;
        }

        /// <summary>
        /// Null cuando el tipo no está registrado, para que Web API use el suyo
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _alcance.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return (IEnumerable<object>)_alcance.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }

        public IDependencyScope BeginScope()
        {
            return new AutofacWebApiDependencyResolver(_alcance.BeginLifetimeScope());
        }

        public void Dispose()
        {
            _alcance.Dispose();
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>
        /// Entrega cada petición al HttpServer de Web API con esa configuración y escribe su
        /// estado, encabezados y cuerpo en la respuesta
        /// </summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            HttpMessageInvoker servidor = new HttpMessageInvoker(new HttpServer(configuration));
            return app.Use(async (contexto, siguiente) =>
            {
                HttpListenerRequest entrada = contexto.Request;
                HttpRequestMessage peticion = new HttpRequestMessage(new HttpMethod(entrada.HttpMethod), entrada.Url)
                {
                    Content = new StreamContent(entrada.InputStream)
                };
                foreach (string nombre in entrada.Headers.AllKeys)
                {
                    if (!peticion.Headers.TryAddWithoutValidation(nombre, entrada.Headers.GetValues(nombre)))
                        peticion.Content.Headers.TryAddWithoutValidation(nombre, entrada.Headers.GetValues(nombre));
                }

                HttpListenerResponse salida = contexto.Response;
                using (HttpResponseMessage respuesta = await servidor.SendAsync(peticion, CancellationToken.None))
                {
                    salida.StatusCode = (int)respuesta.StatusCode;
                    foreach (var encabezado in respuesta.Headers)
                        salida.AddHeader(encabezado.Key, string.Join(",", encabezado.Value));
                    if (respuesta.Content == null)
                        return;

                    salida.ContentType = respuesta.Content.Headers.ContentType?.ToString();
                    byte[] cuerpo = await respuesta.Content.ReadAsByteArrayAsync();
                    salida.ContentLength64 = cuerpo.Length;
                    await salida.OutputStream.WriteAsync(cuerpo, 0, cuerpo.Length);
                }
            });
        }
    }
}
