/*
 * Bundles file bytes with a name, print type, orientation, page size and a list of
 * ImpresoraEntityOUT.
 */
using System.Collections.Generic;

namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public class PreviewRequestEntity
    {
        public byte[] File { get; set; }

        public TipoImpresionEnum TipoImpresion { get; set; }

        /// <summary>
        /// Null unless assigned, since no initializer creates the list.
        /// </summary>
        public List<ImpresoraEntityOUT> Impresoras { get; set; }
        public string Name { get; set; }
        public OrientationEnum Orientation { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
    }   
}
