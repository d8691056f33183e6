using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace COM.Standalone.NET.Common.Libraries.Tools
{
    /// <summary>
    /// Cliente de servicios REST con JSON
    /// </summary>
    /// <typeparam name="TResponse">Tipo de la respuesta</typeparam>
    /// <typeparam name="TRequest">Tipo de la petición</typeparam>
    public static class Proxy<TResponse, TRequest>
    {
        /// <summary>
        /// Envía la petición por POST como JSON con el token Bearer y retorna la respuesta.
        /// Un estado HTTP de error llega como WebException con su HttpWebResponse.
        /// </summary>
        /// <param name="url">Dirección del servicio</param>
        /// <param name="request">Petición</param>
        /// <param name="token">Token Bearer</param>
        /// <returns>La respuesta del servicio</returns>
        public static TResponse GetByParam(string url, TRequest request, string token)
        {
            HttpWebRequest peticion = (HttpWebRequest)WebRequest.Create(url);
            peticion.Method = "POST";
            peticion.ContentType = "application/json";
            peticion.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

            byte[] cuerpo = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
            using (Stream flujo = peticion.GetRequestStream())
            {
                flujo.Write(cuerpo, 0, cuerpo.Length);
            }

            using (WebResponse respuesta = peticion.GetResponse())
            using (StreamReader lector = new StreamReader(respuesta.GetResponseStream()))
            {
                return JsonConvert.DeserializeObject<TResponse>(lector.ReadToEnd());
            }
        }
    }
}
