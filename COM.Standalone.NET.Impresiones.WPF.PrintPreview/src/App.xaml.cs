using System.Windows;

namespace COM.Standalone.NET.Impresiones.WPF.PrintPreview
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
