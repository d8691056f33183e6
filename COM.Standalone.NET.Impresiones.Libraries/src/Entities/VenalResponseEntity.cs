/*
 * Carries an error flag, codigoResultado and descripcionRespuesta, plus cadenaImpresion and
 * documentobase64 as strings; error reads false when unset.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class VenalResponseEntity
    {
        public bool error { get; set; }
        public string codigoResultado { get; set; }
        public string descripcionRespuesta { get; set; }
        public string cadenaImpresion { get; set; }
        public string documentobase64 { get; set; }
    }
}
