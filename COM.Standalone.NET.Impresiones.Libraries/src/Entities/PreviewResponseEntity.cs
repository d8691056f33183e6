/*
 * Pairs the EjecucionExitosa flag, which reads false when unset, with a Mensaje string.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class PreviewResponseEntity
    {
        public bool EjecucionExitosa { get; set; }
        public string Mensaje { get; set; }
    }
}
