/*
 * Shows a 450x600 dialog centred on the primary screen that lists the given field names, each
 * marked "Tak" or "Nie" according to the parent window's CzyPoleJestZnormalizowane. It appends a
 * value from MainWindow.WczytajWartoscAplikacji to the title; cancel just closes it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for PolaWindow.xaml
    /// </summary>
    public partial class PolaWindow : Window
    {
        MainWindow parent = null;


        public PolaWindow(List<string> pola, MainWindow _parent)
        {
            InitializeComponent();
            this.Width = 450;
            this.Height = 600;
            // For example, on a 1920x1080 screen, Top = (1080 - 600) / 2 = 240 and Left = (1920 -
            // 450) / 2 = 735.
            this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
            this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            parent = _parent;

			// parent is assigned above because this line calls it; the items are anonymous
			// objects, so list columns must bind to nazwa and czyZnormalizowana.
			pola.ForEach(p => listaKolumn.Items.Add(new { nazwa = p, czyZnormalizowana = parent.CzyPoleJestZnormalizowane(p) ? "Tak" : "Nie" }));
            this.Title += " (\"" + MainWindow.WczytajWartoscAplikacji("rdoArkusz") + "\")";
        }

        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
