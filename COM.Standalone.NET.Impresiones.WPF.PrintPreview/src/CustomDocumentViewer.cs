using System.Windows;
using System.Windows.Controls;
using static COM.Standalone.NET.Impresiones.Libraries.Business.Util;

namespace COM.Standalone.NET.Impresiones.WPF.PrintPreview
{
    /// <summary>
    /// Document viewer whose own print button disables itself while its print dialog is open.
    /// </summary>
    public class CustomDocumentViewer : DocumentViewer
    {
        protected override void OnPrintCommand()
        {
            // Disabled before the base print call, so a second click during the print dialog
            // cannot start another job.
            Button printButton = FindChild<Button>(this, "PrintButton");
            printButton.IsEnabled = false;

            base.OnPrintCommand();

            // Enabled again once the dialog closes, so a cancelled or failed print can be retried;
            // while a job runs, the viewer's print command keeps the button disabled.
            printButton.IsEnabled = true;
        }
    }
}
