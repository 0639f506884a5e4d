using System.Windows;

namespace Nexo_Import_Towarow_XLS.Views
{
    /// <summary>
    /// Explains how stock levels are imported; shown when "StanMagazynowy" is picked in the mapping
    /// grid.
    /// </summary>
    public partial class StanyInfoWindow : Window
    {
        public StanyInfoWindow()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
