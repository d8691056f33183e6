// Stand-in for the GemBox.Pdf component, which is not served here: only the members that the
// preview window calls. It reads a PDF's pages and rotation; it renders and prints nothing, since
// a PDF renderer and printer is not rebuilt: those calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Xps.Packaging;

namespace GemBox.Pdf
{
    /// <summary>
    /// Licencia del componente
    /// </summary>
    public static class ComponentInfo
    {
        /// <summary>
        /// El sustituto no valida ni guarda la clave: no hay componente que licenciar
        /// </summary>
        public static void SetLicense(string serialKey)
        {
        }
    }

    /// <summary>
    /// Documento PDF cargado; una página por cada objeto /Type /Page
    /// </summary>
    public sealed class PdfDocument : IDisposable
    {
        public IList<PdfPage> Pages { get; } = new List<PdfPage>();

        public static PdfDocument Load(Stream stream)
        {
            MemoryStream copia = new MemoryStream();
            stream.CopyTo(copia);
            string texto = Encoding.ASCII.GetString(copia.ToArray());
            if (!texto.StartsWith("%PDF-"))
                throw new InvalidDataException("El archivo no es un PDF.");

            PdfDocument documento = new PdfDocument();
            foreach (Match _ in Regex.Matches(texto, @"/Type\s*/Page\b"))
                documento.Pages.Add(new PdfPage());
            return documento;
        }

        public XpsDocument ConvertToXpsDocument(XpsSaveOptions options)
        {
            throw new NotSupportedException("Sustituto de GemBox.Pdf: no convierte a XPS.");
        }

        public void Print(string printerName, PrintOptions options)
        {
            throw new NotSupportedException("Sustituto de GemBox.Pdf: no imprime en " + printerName + ".");
        }

        public void Dispose()
        {
        }
    }

    public sealed class PdfPage
    {
        /// <summary>
        /// Rotación de la página en grados
        /// </summary>
        public int Rotate { get; set; }
    }

    public class SaveOptions
    {
        public static XpsSaveOptions Xps { get; } = new XpsSaveOptions();
    }

    public sealed class XpsSaveOptions : SaveOptions
    {
    }

    /// <summary>
    /// Opciones de impresión a partir de un PrintTicket en XML
    /// </summary>
    public sealed class PrintOptions
    {
        public PrintOptions(Stream printTicket)
        {
            PrintTicket = printTicket;
        }

        public Stream PrintTicket { get; }

        public string DocumentName { get; set; }
    }
}
