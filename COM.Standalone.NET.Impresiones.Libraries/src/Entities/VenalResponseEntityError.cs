/*
 * Shares codigoResultado and descripcionRespuesta with VenalResponseEntity but has no error flag,
 * adding result and validaciones strings.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class VenalResponseEntityError
    {
        public string codigoResultado { get; set; }
        public string descripcionRespuesta { get; set; }
        public string result { get; set; }
        public string validaciones { get; set; }
    }
}
