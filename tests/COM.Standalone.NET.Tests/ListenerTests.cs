/*
 * Tests for the local Listener. Each test instance starts one on a port from
 * ToolsTests.PuertoLibre and posts to api/Impresiones/LaunchApp with HttpClient. The tests check
 * the status code, the response entity, any Guid-named temp files left behind, and the CORS
 * headers. The last test instead reads the "Localhost" CORS policy that
 * Startup.ConfigurationServices registers, with no server involved.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Entities;
using COM.Standalone.NET.Common.Libraries.OwinServices;
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Impresiones.Libraries.Entities;
using COM.Standalone.NET.Impresiones.WPF.PrintPreview;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Xunit;

namespace COM.Standalone.NET.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own listener and client,
    /// and Dispose releases both.
    /// </summary>
    public class ListenerTests : IDisposable
    {
        private readonly int _puerto = ToolsTests.PuertoLibre();
        private readonly Listener _listener;
        private readonly HttpClient _cliente = new HttpClient();

        public ListenerTests()
        {
            _listener = new Listener(_puerto);
        }

        public void Dispose()
        {
            _cliente.Dispose();
            _listener.Dispose();
        }

        /// <summary>
        /// Lists the temp files whose names parse as a Guid; comparing the list before and after a
        /// request shows whether the request left one behind.
        /// </summary>
        private static string[] ArchivosTemporales()
        {
            return Directory.GetFiles(Path.GetTempPath()).Where(f => Guid.TryParse(Path.GetFileName(f), out _)).ToArray();
        }

        private HttpResponseMessage LaunchApp(string cuerpo, string origen = null, HttpMethod metodo = null)
        {
            // The body string is serialized again as JSON, so it travels as a JSON string literal;
            // for example, abc is sent as "abc" with the quotes.
            var peticion = new HttpRequestMessage(metodo ?? HttpMethod.Post, string.Format("http://localhost:{0}/api/Impresiones/LaunchApp", _puerto))
            {
                Content = new StringContent(JsonConvert.SerializeObject(cuerpo), Encoding.UTF8, "application/json")
            };
            if (origen != null)
                peticion.Headers.Add("Origin", origen);
            // An OPTIONS request that also carries Access-Control-Request-Method is what the CORS
            // component treats as a preflight.
            if (metodo == HttpMethod.Options)
                peticion.Headers.Add("Access-Control-Request-Method", "POST");
            return _cliente.SendAsync(peticion).Result;
        }

        [Fact]
        public void UnaPeticionCifradaVuelveComoRespuestaDeLaPrevisualizacion()
        {
            string[] antes = ArchivosTemporales();
            var peticion = new LaunchAppRequestEntity { File = new byte[] { 1 }, TipoImpresion = TipoImpresionEnum.IMPRESORAS_LOCALES, Name = "doc" };

            // The encrypted body is accepted with 200, yet the entity must report failure with a
            // non-empty message, and no new Guid-named temp file may remain.
            HttpResponseMessage respuesta = LaunchApp(Seguridad.Encriptar(JsonConvert.SerializeObject(peticion)));

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var entidad = JsonConvert.DeserializeObject<LaunchAppResponseEntity>(respuesta.Content.ReadAsStringAsync().Result);
            Assert.False(entidad.EjecucionExitosa);
            Assert.False(string.IsNullOrEmpty(entidad.Mensaje));
            Assert.Empty(ArchivosTemporales().Except(antes));
        }

        [Fact]
        public void UnCuerpoJsonSinCifrarSeRechaza()
        {
            // A body of plain, unencrypted JSON must end in a 500 rather than a normal response.
            Assert.Equal(HttpStatusCode.InternalServerError, LaunchApp("{\"Name\":\"doc\"}").StatusCode);
        }

        [Fact]
        public void CorsDevuelveElOrigenLocalhostYNoOtro()
        {
            HttpResponseMessage local = LaunchApp("x", "http://localhost:4321");
            Assert.Equal("http://localhost:4321", local.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("true", local.Headers.GetValues("Access-Control-Allow-Credentials").Single());

            // The preflight must be answered with 200 and must echo both the origin and the
            // requested method, POST.
            HttpResponseMessage previa = LaunchApp("x", "http://localhost:4321", HttpMethod.Options);
            Assert.Equal(HttpStatusCode.OK, previa.StatusCode);
            Assert.Equal("http://localhost:4321", previa.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("POST", previa.Headers.GetValues("Access-Control-Allow-Methods").Single());

            // An origin outside localhost must get no Access-Control-Allow-Origin header.
            Assert.False(LaunchApp("x", "http://ejemplo.com").Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void LaPoliticaLocalhostPermiteSoloOrigenesLocalhost()
        {
            var servicios = new ServiceCollection();
            new Startup().ConfigurationServices(servicios);
            CorsPolicy politica = servicios.BuildServiceProvider().GetRequiredService<IOptions<CorsOptions>>().Value.GetPolicy("Localhost");

            Assert.True(politica.IsOriginAllowed("http://localhost:8080"));
            Assert.False(politica.IsOriginAllowed("http://ejemplo.com"));
        }
    }
}
