/*
 * Shows a PDF in a document viewer after converting it to XPS, and lets the user send it to a
 * printer chosen in a combo box, reporting each outcome through WriteAppResponse. The constructor
 * reads the request, writes a default not-printed response and sets the GemBox license, and it
 * builds the XAML controls only when a request exists. Window_Loaded sets up the combo and the
 * viewer buttons according to TipoImpresion, then wires btnAccion to btnAccion_Click. That handler
 * prints through PrintGemBox, notifies the Service-RUNT endpoint, writes a success or failure
 * response and closes the main window on every path. _previewEntity is shared state: the
 * ESPECIES_VENALES flow replaces it with the service's document before printing, and PrintGemBox
 * reads Name and Orientation from whichever entity is current.
 */
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Impresiones.Libraries.Entities;
using GemBox.Pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using static COM.Standalone.NET.Common.Libraries.Tools.LogControl;
using static COM.Standalone.NET.Impresiones.Libraries.Business.Util;
using static System.Convert;

namespace COM.Standalone.NET.Impresiones.WPF.PrintPreview
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Propiedades
        /// <summary>
        /// Request taken from the command line; null means there is no request. In the
        /// ESPECIES_VENALES flow it is replaced by an entity that sets only File, the page size and
        /// Orientation, so a later Name read gets that entity's default.
        /// </summary>
        PreviewRequestEntity _previewEntity;
        /// <summary>
        /// XPS package built from the PDF; the viewer's document is the fixed document sequence
        /// taken from it.
        /// </summary>
        XpsDocument _xpsDocument;
        private const string MENSAJE_FLUJO_SIN_IMPRIMIR = "No se ejecutó ninguna acción de impresión";
        private const string MENSAJE_FLUJO_CON_EXCEPCION = "Ocurrió el siguiente error no controlado: {0}";
        /// <summary>
        /// {0} is the printer name and {1} is either empty or a " - Error: ..." suffix.
        /// </summary>
        private const string MENSAJE_FLUJO_IMPRESION_ENVIADA = "Se envió proceso a impresora: [{0}]{1}";
        #endregion

        #region Constructor
        public MainWindow()
        {
            // A null result leaves InitializeComponent uncalled, so none of the XAML controls are
            // created.
            _previewEntity = GetPreviewFromCommandLineArgs();

            // Written before anything else, so a not-printed outcome is recorded up front; the
            // click, cancel and error paths write their own outcome afterwards.
            WriteAppResponse(new PreviewResponseEntity()
            {
                EjecucionExitosa = false,
                Mensaje = MENSAJE_FLUJO_SIN_IMPRIMIR
            });

            // The key comes from the "GemBox" app setting and is set before any PdfDocument is
            // loaded in LoadDocumentViewer or PrintGemBox.
            ComponentInfo.SetLicense(ConfigurationManager.AppSettings["GemBox"]);

            if (_previewEntity != null)
                InitializeComponent();
        }
        #endregion

        #region Métodos comunes
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_previewEntity != null)
                {
                    // Logs the whole document as Base64, or an empty string when no file was sent.
                    RegisterLogFile("_previewEntity.File Window_Loaded => " + (_previewEntity.File != null ? ToBase64String(_previewEntity.File) : string.Empty));

                    var printButton = FindChild<Button>(this.dvwPDFViewer, "PrintButton");
                    var copyButton = FindChild<Button>(this.dvwPDFViewer, "CopyButton");

                    // Both paths default to "Impresora", so SelectedValue is the printer name;
                    // only ESPECIES_VENALES switches the value path to "Id".
                    cbImpresoras.DisplayMemberPath = "Impresora";
                    cbImpresoras.SelectedValuePath = "Impresora";
                    switch (_previewEntity.TipoImpresion)
                    {
                        // Suggested printers come from the request, and the first one is
                        // preselected. The viewer's own print and copy buttons are hidden so
                        // printing goes through btnAccion.
                        case TipoImpresionEnum.IMPRESORAS_SUGERIDAS:
                            cbImpresoras.ItemsSource = _previewEntity.Impresoras;
                            cbImpresoras.SelectedIndex = 0;

                            printButton.Visibility = Visibility.Collapsed;
                            copyButton.Visibility = Visibility.Collapsed;

                            LoadDocumentViewer(_previewEntity.File);
                            break;
                        // Hides the action button and the printer combo; only the viewer's own
                        // print button is left for printing.
                        case TipoImpresionEnum.TODOS_LOS_PERMISOS:
                            btnAccion.Visibility = Visibility.Hidden;
                            lblImpresoras.Visibility = Visibility.Hidden;
                            cbImpresoras.Visibility = Visibility.Hidden;

                            LoadDocumentViewer(_previewEntity.File);
                            break;
                        // Fills Items with the installed printers instead of setting ItemsSource,
                        // then preselects the first printer.
                        case TipoImpresionEnum.IMPRESORAS_LOCALES:
                            PopulateInstalledPrintersCombo();
                            cbImpresoras.SelectedIndex = 0;

                            printButton.Visibility = Visibility.Collapsed;
                            copyButton.Visibility = Visibility.Collapsed;

                            LoadDocumentViewer(_previewEntity.File);
                            break;
                        case TipoImpresionEnum.ESPECIES_VENALES:
                            printButton.Visibility = Visibility.Collapsed;
                            copyButton.Visibility = Visibility.Collapsed;

                            // ESPECIES_VENALES selects by Id, because the print handler parses the Id for
                            // solicitudId and docuImpre.
                            cbImpresoras.SelectedValuePath = "Id";
                            cbImpresoras.ItemsSource = _previewEntity.Impresoras;
                            cbImpresoras.SelectedIndex = 0;

                            // With no file the viewer is hidden and its height is taken off the
                            // window, leaving only the printer choice. The document arrives later
                            // from the service in btnAccion_Click.
                            if (_previewEntity.File == null)
                            {
                                this.dvwPDFViewer.Visibility = Visibility.Hidden;
                                this.frmVistaPreliminar.Height -= this.dvwPDFViewer.Height;
                            }
                            else
                                LoadDocumentViewer(_previewEntity.File);
                            break;
                    }

                    // The lambda reads _previewEntity when the button is clicked, not when it is
                    // wired, so it sees any replacement of the field.
                    btnAccion.Click += (s, re) =>
                    {
                        btnAccion_Click(_previewEntity.TipoImpresion);
                    };
                }
                else
                {
                    this.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception loadedEx)
            {
                // Records the failure and logs it before rethrowing, so the response carries the
                // message even though the exception leaves the Loaded handler.
                WriteAppResponse(new PreviewResponseEntity()
                {
                    EjecucionExitosa = false,
                    Mensaje = string.Format(MENSAJE_FLUJO_CON_EXCEPCION, loadedEx.Message)
                });

                RegisterLogFile("Window_Loaded MainWindow => " + loadedEx.ToString() + " (Stack Trace)=> " + loadedEx.StackTrace, LogTypeMessagesEnum.Error);

                throw loadedEx;
            }
        }
        /// <summary>
        /// Prints by TipoImpresion. ESPECIES_VENALES first asks the service for the document and
        /// then prints it; every other type prints the loaded file and then notifies the service.
        /// Any failure is shown, written and logged, and the finally block always restores the
        /// cursor and closes the main window.
        /// </summary>
        private void btnAccion_Click(TipoImpresionEnum tipoImpresion)
        {
            RegisterLogFile("btnAccion_Click MainWindow => Inicio de impresión");
            string impresora;
            string ex = string.Empty;

            try
            {
                switch (tipoImpresion)
                {
                    case TipoImpresionEnum.ESPECIES_VENALES:
                        this.Cursor = System.Windows.Input.Cursors.Wait;
                        impresora = cbImpresoras.Text;

                        // The Id is parsed as key=value pairs. For example "{solicitudId=15,
                        // docuImpre=2}" loses its braces and splits into "solicitudId", "15", "
                        // docuImpre", "2", which are trimmed and read two at a time.
                        var idSeleccionado = cbImpresoras.SelectedValue.ToString();
                        var solImpParams = idSeleccionado.Replace("{", "").Replace("}", "").Split(new[] { ',', '=' });

                        int docuImpre = 0, idSolicitud = 0;
                        // Unknown keys are skipped, and an unparsable value leaves its variable at
                        // 0 because TryParse outputs 0 on failure. An odd token count makes i + 1
                        // run past the array, and the outer catch handles that.
                        for (int i = 0; i < solImpParams.Length; i += 2)
                        {
                            string key = solImpParams[i].Trim();
                            string value = solImpParams[i + 1].Trim();
                            if (key == "solicitudId")
                            {
                                int.TryParse(value, out idSolicitud);
                            }
                            else if (key == "docuImpre")
                            {
                                int.TryParse(value, out docuImpre);
                            }
                        }

                        try
                        {
                            RegisterLogFile("Parametros de impresión => " + idSeleccionado + " impresora: " + impresora);

                            // Sends the raw Id, the printer text and both parsed numbers with a
                            // bearer token. The reply's cadenaImpresion is decrypted and
                            // deserialized into the document to print.
                            var imprimirSolicitudRespuesta = Proxy<VenalResponseEntity, ImpresoraEntityIN>.GetByParam(ConfigurationManager.AppSettings["Service-RUNT"], new ImpresoraEntityIN()
                            {
                                id = idSeleccionado,
                                impresora = cbImpresoras.Text,
                                idDocuImpre = docuImpre,
                                idSolicitud = idSolicitud
                            }, Seguridad.GetBearerToken());
                            CadenaImpresion cadenaResponse = JsonConvert.DeserializeObject<CadenaImpresion>(Seguridad.DesEncriptar(imprimirSolicitudRespuesta.cadenaImpresion));

                            // Replaces the shared request so that PrintGemBox uses the service's
                            // orientation rather than the launch request's.
                            _previewEntity = new PreviewRequestEntity()
                            {
                                File = cadenaResponse.File,
                                PageWidth = cadenaResponse.PageWidth,
                                PageHeight = cadenaResponse.PageHeight,
                                Orientation = cadenaResponse.Orientation
                            };

                            using (PdfDocument pdfDocument = PdfDocument.Load(new MemoryStream(cadenaResponse.File)))
                                PrintGemBox(pdfDocument, impresora, true);
                        }
                        catch (WebException webEx)
                        {
                            // An HTTP error body is read as VenalResponseEntityError, and its
                            // descripcionRespuesta is logged, shown and written as the failure.
                            // The return still runs the finally block, so the window closes
                            // without writing a success response.
                            if (webEx.Response is HttpWebResponse response)
                            {
                                using (var reader = new StreamReader(response.GetResponseStream()))
                                {
                                    var responseResult = reader.ReadToEnd();
                                    var errorResponse = JsonConvert.DeserializeObject<VenalResponseEntityError>(responseResult);
                                    RegisterLogFile("Consumiendo API Service-RUNT => " + errorResponse.descripcionRespuesta, LogTypeMessagesEnum.Error);
                                    MessageBox.Show(errorResponse.descripcionRespuesta, "Atención");
                                    WriteAppResponse(new PreviewResponseEntity()
                                    {
                                        EjecucionExitosa = false,
                                        Mensaje = string.Format(MENSAJE_FLUJO_CON_EXCEPCION, errorResponse.descripcionRespuesta)
                                    });

                                    return;
                                }
                            }
                            else
                            {
                                // A WebException without an HTTP response, such as a connection
                                // failure, is reported with its own message. Other exception types
                                // fall through to the outer catch.
                                RegisterLogFile("Consumiendo API Service-RUNT => " + webEx.ToString() + " (Stack Trace)=> " + webEx.StackTrace, LogTypeMessagesEnum.Error);
                                MessageBox.Show(webEx.Message, "Atención");
                                WriteAppResponse(new PreviewResponseEntity()
                                {
                                    EjecucionExitosa = false,
                                    Mensaje = string.Format(MENSAJE_FLUJO_CON_EXCEPCION, webEx.Message)
                                });

                                return;
                            }
                        }
                        break;
                    default:
                        using (PdfDocument pdfDocument = PdfDocument.Load(new MemoryStream(_previewEntity.File)))
                        {
                            // IMPRESORAS_SUGERIDAS and IMPRESORAS_LOCALES both have Impresora as their
                            // SelectedValuePath, so this is the printer name.
                            impresora = cbImpresoras.SelectedValue.ToString();
                            PrintGemBox(pdfDocument, impresora);
                        }

                        // Runs only after PrintGemBox returns, so a failed print skips the service
                        // notification and goes to the outer catch.
                        switch (tipoImpresion)
                        {
                            case TipoImpresionEnum.IMPRESORAS_SUGERIDAS:
                                // Sends the selected entry's value and text to the service as an
                                // ImpresoraEntityOUT.
                                impresora = cbImpresoras.Text;
                                Proxy<string, ImpresoraEntityOUT>.GetByParam(ConfigurationManager.AppSettings["Service-RUNT"], new ImpresoraEntityOUT()
                                {
                                    Id = cbImpresoras.SelectedValue.ToString(),
                                    Impresora = impresora
                                }, Seguridad.GetBearerToken());
                                break;
                            default:
                                // For TODOS_LOS_PERMISOS and IMPRESORAS_LOCALES the first printer passed in at
                                // launch is sent. If that list is null this throws after printing.
                                Proxy<string, ImpresoraEntityOUT>.GetByParam(ConfigurationManager.AppSettings["Service-RUNT"], _previewEntity.Impresoras.FirstOrDefault(), Seguridad.GetBearerToken());
                                break;
                        }
                        break;
                }

                // Reached only when printing and the service call finish without an exception or
                // an early return.
                WriteAppResponse(new PreviewResponseEntity()
                {
                    EjecucionExitosa = true,
                    Mensaje = string.Format(MENSAJE_FLUJO_IMPRESION_ENVIADA, impresora, (!ex.Equals(string.Empty) ? string.Format(" - Error: {0}", ex) : ex))
                });
            }
            catch (Exception btnAccionEx)
            {
                // Failures from any branch, including parsing, loading, printing or the service
                // calls, are shown, written as the outcome and logged.
                MessageBox.Show(btnAccionEx.Message, "Atención");
                WriteAppResponse(new PreviewResponseEntity()
                {
                    EjecucionExitosa = false,
                    Mensaje = string.Format(MENSAJE_FLUJO_CON_EXCEPCION, btnAccionEx.Message)
                });

                RegisterLogFile("btnAccion_Click MainWindow => " + btnAccionEx.ToString() + " (Stack Trace)=> " + btnAccionEx.StackTrace, LogTypeMessagesEnum.Error);
            }
            finally
            {
                // Runs on success, on failure and after the early returns, so each click on
                // btnAccion ends by closing the main window.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                Application.Current.MainWindow.Close();
            }
        }
        /// <summary>
        /// Converts the PDF to XPS and shows it. Failures are only logged, which leaves the viewer
        /// empty while the window stays usable.
        /// </summary>
        private void LoadDocumentViewer(byte[] array)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            try
            {
                using (PdfDocument pdfDocument = PdfDocument.Load(new MemoryStream(array)))
                {
                    _xpsDocument = pdfDocument.ConvertToXpsDocument(SaveOptions.Xps);

                    dvwPDFViewer.Document = _xpsDocument.GetFixedDocumentSequence();
                }
            }
            catch (Exception viewerEx)
            {
                RegisterLogFile("LoadDocumentViewer MainWindow => " + viewerEx.ToString() + " (Stack Trace)=> " + viewerEx.StackTrace, LogTypeMessagesEnum.Error);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Wraps each installed printer name in an ImpresoraEntityOUT with only Impresora set,
        /// matching the combo's display and value paths.
        /// </summary>
        private void PopulateInstalledPrintersCombo()
        {
            //Retrieve the installed printer names from the PrinterSettings object
            //and add them to the combo box.
            for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
            {
                cbImpresoras.Items.Add(new ImpresoraEntityOUT()
                {
                    Impresora = System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]
                });
            }
        }
        /// <summary>
        /// Builds a borderless PrintTicket and passes its XML to GemBox's PrintOptions along with
        /// the current request's Name, then prints to the named printer.
        /// </summary>
        private void PrintGemBox(PdfDocument pdfDocument, string impresora, bool esVenal = false)
        {
            PrintTicket pt = new PrintTicket
            {
                PageBorderless = PageBorderless.Borderless
            };

            var opciones = new PrintOptions(pt.GetXmlStream());
            opciones.DocumentName = _previewEntity.Name;

            // For a landscape request every page gets Rotate = 270. For portrait the pages keep
            // their rotation from the PDF.
            foreach (var page in pdfDocument.Pages)
            {
                if (_previewEntity.Orientation.Equals(OrientationEnum.Landscape))
                {
                    page.Rotate = 270;
                }
            }

            //Impresiones cuya alineación esta configurada como landscape, imprime rotada 270°
            pdfDocument.Print(impresora, opciones);
        }
        #endregion

        #region Events

        /// <summary>
        /// Writes the not-printed outcome and closes the main window without printing.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            WriteAppResponse(new PreviewResponseEntity()
            {
                EjecucionExitosa = false,
                Mensaje = MENSAJE_FLUJO_SIN_IMPRIMIR
            });

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            Application.Current.MainWindow.Close();
        }

        #endregion
    }
}
