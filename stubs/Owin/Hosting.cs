// Stand-in for Owin, Microsoft.Owin, Microsoft.Owin.Hosting and Microsoft.Owin.Host.HttpListener:
// WebApp.Start listens with HttpListener and serves every request through the middleware that the
// startup class registers on IAppBuilder.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Owin
{
    /// <summary>
    /// Registro de los componentes intermedios (middleware) de la aplicación, en orden
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>
        /// Agrega un componente que recibe el contexto y el siguiente paso de la cadena
        /// </summary>
        IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware);
    }
}

namespace Microsoft.Owin
{
    /// <summary>
    /// Contexto de una petición
    /// </summary>
    public class OwinContext
    {
        public OwinContext(HttpListenerContext contexto)
        {
            Request = contexto.Request;
            Response = contexto.Response;
        }

        public HttpListenerRequest Request { get; }

        public HttpListenerResponse Response { get; }

        /// <summary>
        /// Valores que un componente deja a los siguientes durante la petición
        /// </summary>
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();
    }
}

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Arranque de una aplicación OWIN autohospedada
    /// </summary>
    public static class WebApp
    {
        /// <summary>
        /// Escucha en la dirección y atiende cada petición con la cadena que arma
        /// TStartup.Configuration(IAppBuilder), hasta que se libera el objeto retornado
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            AppBuilder builder = new AppBuilder();
            object startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });
            return new Servidor(url, builder.Build());
        }

        private sealed class AppBuilder : IAppBuilder
        {
            private readonly List<Func<OwinContext, Func<Task>, Task>> _componentes = new List<Func<OwinContext, Func<Task>, Task>>();

            public IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware)
            {
                _componentes.Add(middleware);
                return this;
            }

            /// <summary>
            /// Encadena los componentes; al final de la cadena se responde 404
            /// </summary>
            public Func<OwinContext, Task> Build()
            {
                Func<OwinContext, Task> aplicacion = contexto =>
                {
                    contexto.Response.StatusCode = 404;
                    return Task.CompletedTask;
                };
                for (int i = _componentes.Count - 1; i >= 0; i--)
                {
                    Func<OwinContext, Func<Task>, Task> componente = _componentes[i];
                    Func<OwinContext, Task> siguiente = aplicacion;
                    aplicacion = contexto => componente(contexto, () => siguiente(contexto));
                }
                return aplicacion;
            }
        }

        private sealed class Servidor : IDisposable
        {
            private readonly HttpListener _escucha = new HttpListener();
            private readonly Func<OwinContext, Task> _aplicacion;

            public Servidor(string url, Func<OwinContext, Task> aplicacion)
            {
                _aplicacion = aplicacion;
                _escucha.Prefixes.Add(url);
                _escucha.Start();
                Task.Run(Escuchar);
            }

            private async Task Escuchar()
            {
                while (_escucha.IsListening)
                {
                    HttpListenerContext contexto;
                    try
                    {
                        contexto = await _escucha.GetContextAsync();
                    }
                    catch (Exception) when (!_escucha.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Atender(contexto));
                }
            }

            private async Task Atender(HttpListenerContext contexto)
            {
                try
                {
                    await _aplicacion(new OwinContext(contexto));
                }
                catch (Exception)
                {
                    contexto.Response.StatusCode = 500;
                }
                finally
                {
                    contexto.Response.Close();
                }
            }

            public void Dispose()
            {
                _escucha.Close();
            }
        }
    }
}
