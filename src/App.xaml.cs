using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    public partial class App : Application
    {
    }
}
