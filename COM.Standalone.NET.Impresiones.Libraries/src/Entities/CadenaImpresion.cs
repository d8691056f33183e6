/*
 * Holds a file as bytes with its orientation and integer page width and height.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class CadenaImpresion
    {
        public byte[] File { get; set; }
        public OrientationEnum Orientation { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
    }
}
