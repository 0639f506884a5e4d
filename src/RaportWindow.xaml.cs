/*
 * Lists import results in a grid and can export them to an .xlsx file. DodajInfo turns each
 * WynikOperacji into a row whose colour code comes from its status and error text. Closing the
 * window only hides it, so the rows stay until Dispose clears them. The export builds an EPPlus
 * workbook with a header row and one row per grid item, then saves it where the user chooses.
 */
using System;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using OfficeOpenXml;
using System.IO;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for RaportWindow.xaml
    /// </summary>
    public partial class RaportWindow : Window, IDisposable
    {
        public RaportWindow()
        {
            InitializeComponent();
            // A NaN row height lets WPF size each row to its content, so multi-line messages show
            // in full.
            dataGridView1.RowHeight = double.NaN;
        }

        #region Zmienne, deklaracje

        public class DGVRow
        {
            public string wiersz { get; set; }
            public string symbol { get; set; }
            public string nazwa { get; set; }
            public string status { get; set; }
            public string wiadomosc { get; set; }
            /// <summary>
            /// Colour code: 1 for no errors, 2 for a non-Blad status that still has messages, 3 for
            /// status Blad.
            /// </summary>
            public int kolor { get; set; }
        }

        #endregion

        public void DodajInfo(WynikOperacji wynikOperacji)
        {
            var pozycja = new DGVRow();
            // WierszExcela is 0 when the result's constructor did not set it, and such rows show
            // "0".
            pozycja.wiersz = wynikOperacji.WierszExcela.ToString();
            pozycja.symbol = wynikOperacji.Symbol;
            pozycja.nazwa = wynikOperacji.Nazwa;
            pozycja.wiadomosc = wynikOperacji.Bledy;
            // Branch order matters: a non-Blad status with Bledy "x" gives 2, Blad gives 3
            // whatever Bledy holds, and anything else gives 1.
            if (wynikOperacji.Status != EStatusOperacji.Blad && wynikOperacji.Bledy != null && wynikOperacji.Bledy != "")
            {
                pozycja.kolor = 2;
            } else if (wynikOperacji.Status == EStatusOperacji.Blad) {
                pozycja.kolor = 3;
            }
            else
            {
                pozycja.kolor = 1;
            }

			pozycja.status = wynikOperacji.Status.ToString();
            dataGridView1.Items.Add(pozycja);
        }
        /// <summary>
        /// Empties the grid and forces a full collection, waiting for finalizers; it does not close
        /// or hide the window.
        /// </summary>
        public void Dispose()
        {
            this.dataGridView1.Items.Clear();
            this.dataGridView1.Items.Refresh();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this instance and its rows alive, so a later Show
            // displays the same results.
            e.Cancel = true;
            this.Hide();
        }

        private void labelEksportuj_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (ExcelPackage p = new ExcelPackage())
                {
                    p.Workbook.Worksheets.Add("Raport");
                    ExcelWorksheet arkusz = p.Workbook.Worksheets[0];
                    arkusz.Cells[1, 1].Value = "Lp.";
                    arkusz.Cells[1, 2].Value = "Symbol";
                    arkusz.Cells[1, 3].Value = "Nazwa";
                    arkusz.Cells[1, 4].Value = "Status";
                    arkusz.Cells[1, 5].Value = "Opis";
                    // Cells are 1-based and row 1 holds headers, so item i goes to row i + 2 with
                    // Lp. i + 1; the first item lands in row 2, numbered "1".
                    for (int i = 0; i < dataGridView1.Items.Count; i++)
                    {
                        arkusz.Cells[i + 2, 1].Value = (i + 1).ToString();
                        arkusz.Cells[i + 2, 2].Value = ((DGVRow)dataGridView1.Items[i]).symbol;
                        arkusz.Cells[i + 2, 3].Value = ((DGVRow)dataGridView1.Items[i]).nazwa;
                        arkusz.Cells[i + 2, 4].Value = ((DGVRow)dataGridView1.Items[i]).status;
                        // Newlines are removed rather than replaced, so lines joined by
                        // DodajBledyPodOperacji follow each other directly in one cell; a null
                        // message leaves the cell empty.
                        arkusz.Cells[i + 2, 5].Value = ((DGVRow)dataGridView1.Items[i]).wiadomosc?.Replace("\n", "");
                    }

                    // The workbook is built before the dialog opens; if the user cancels, it is
                    // discarded unsaved when the using block ends.
                    using (SaveFileDialog sfd = new SaveFileDialog())
                    {
                        sfd.Filter = "Excel|*.xlsx";
                        sfd.Title = "Zapisz raport Importu";
                        sfd.FileName = "Raport Importu";

                        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            p.SaveAs(new FileInfo(sfd.FileName));

                            System.Windows.Forms.MessageBox.Show("Zapisano", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, whether building the sheet or writing the file, is shown in a
                // message box and not rethrown.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
    }
}
