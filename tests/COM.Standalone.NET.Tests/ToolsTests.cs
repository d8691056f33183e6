/*
 * Covers two helpers: a bearer token stored in the registry and read back by
 * Seguridad.GetBearerToken, and Proxy GetByParam called against a local HttpListener. The HTTP
 * test runs a background task that answers exactly two requests. Each reply echoes the
 * Authorization header and the printer name from the request body, the first with status 200 and
 * the second with 400.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Impresiones.Libraries.Entities;
using Newtonsoft.Json;
using Xunit;

namespace COM.Standalone.NET.Tests
{
    public class ToolsTests
    {
        internal static int PuertoLibre()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and released
            // so HttpListener can bind to it.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        [Fact]
        public void ElTokenSeLeeDelRegistroYBorrarLoAusenteNoFalla()
        {
            RegistryTools.SetCompanyValue(RegistryTools.CompanyValueEnum.uuid, "token-prueba");
            Assert.Equal("token-prueba", Seguridad.GetBearerToken());

            // The repeated DeleteSubKey and the DeleteValue act on a key that is already gone; the
            // test passes only if these calls do not throw.
            RegistryTools.DeleteSubKey("SOFTWARE\\BridgeRunt2.0");
            RegistryTools.DeleteSubKey("SOFTWARE\\BridgeRunt2.0");
            RegistryTools.DeleteValue("SOFTWARE\\BridgeRunt2.0", "uuid");
            Assert.Null(Seguridad.GetBearerToken());
        }

        [Fact]
        public void ProxyEnviaJsonConTokenYUnErrorHttpLlegaComoWebExceptionConSuCuerpo()
        {
            string url = string.Format("http://localhost:{0}/", PuertoLibre());
            using (HttpListener servicio = new HttpListener())
            {
                servicio.Prefixes.Add(url);
                servicio.Start();
                Task atencion = Task.Run(() =>
                {
                    // Two iterations, one for each GetByParam call below; a third call would find
                    // no one listening.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext contexto = servicio.GetContext();
                        string cuerpo = new StreamReader(contexto.Request.InputStream).ReadToEnd();
                        var impresora = JsonConvert.DeserializeObject<ImpresoraEntityIN>(cuerpo);
                        // The 400 on the second request is what makes the proxy throw.
                        contexto.Response.StatusCode = i == 0 ? 200 : 400;
                        byte[] respuesta = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new VenalResponseEntity
                        {
                            descripcionRespuesta = contexto.Request.Headers["Authorization"] + "|" + impresora.impresora
                        }));
                        contexto.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
                        contexto.Response.Close();
                    }
                });
                var peticion = new ImpresoraEntityIN { impresora = "PDF", id = "{solicitudId=1, docuImpre=2}" };

                // "Bearer abc|PDF" shows the token "abc" reached the Authorization header with a
                // Bearer prefix.
                Assert.Equal("Bearer abc|PDF", Proxy<VenalResponseEntity, ImpresoraEntityIN>.GetByParam(url, peticion, "abc").descripcionRespuesta);
                WebException error = Assert.Throws<WebException>(() => Proxy<VenalResponseEntity, ImpresoraEntityIN>.GetByParam(url, peticion, "abc"));
                // The error body is still readable through the exception's HttpWebResponse.
                using (StreamReader lector = new StreamReader(((HttpWebResponse)error.Response).GetResponseStream()))
                {
                    Assert.Equal("Bearer abc|PDF", JsonConvert.DeserializeObject<VenalResponseEntityError>(lector.ReadToEnd()).descripcionRespuesta);
                }
                // Rethrows any server-side failure and waits for it to finish before the listener
                // is disposed.
                atencion.Wait();
            }
        }
    }
}
