/*
 * Carries the inputs for one print-preview launch as settable properties: the document bytes, how
 * printing is offered, the candidate printers, a wait-before-exit flag, a name, the orientation
 * and the page size.
 */
using COM.Standalone.NET.Impresiones.Libraries.Entities;
using System.Collections.Generic;

namespace COM.Standalone.NET.Impresiones.WPF.PrintPreview
{
    public class LaunchAppRequestEntity
    {
        public byte[] File { get; set; }
        public TipoImpresionEnum TipoImpresion { get; set; }
        public List<ImpresoraEntityOUT> Impresoras { get; set; }
        public bool EsperarParaSalir { get; set; }
        public string Name { get; set; }
        public OrientationEnum Orientation { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
    }
}
