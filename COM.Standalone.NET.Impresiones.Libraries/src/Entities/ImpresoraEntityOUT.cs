/*
 * Holds the Impresora and Id strings; PreviewRequestEntity carries a list of these.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class ImpresoraEntityOUT 
    {   
        public string Impresora { get; set; }
        public string Id { get; set; }    
    }
}
