using System.Text;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Starts StartWindow with the command line. The program ends when its main window closes:
    /// StartWindow at first, MainWindow once StartWindow has opened it.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The CSV reader's encoding names (e.g. windows-1250) are code pages that .NET has
            // only through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            new StartWindow().Uruchom(e.Args);
        }
    }
}
