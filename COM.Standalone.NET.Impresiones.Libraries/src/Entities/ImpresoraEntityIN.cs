/*
 * Pairs the impresora and id strings with two integers that read zero when never set.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class ImpresoraEntityIN
    {
        public string impresora { get; set; }
        public string id { get; set; }

        public int idDocuImpre { get; set; }
        public int idSolicitud { get; set; }
    }
}
