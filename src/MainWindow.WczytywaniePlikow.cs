/*
 * Loads a product sheet from CSV (GenericParser), XLS (OLE DB) or XLSX (EPPlus) into the shared
 * dTable field. Each loader fills arkuszeCombo with sheet names when the combo is empty and then
 * calls WczytajNaglowkiDoDgv, which builds one DGVRow per column with a guessed target field from
 * ComboboxLista and binds the rows to dataGridView1. Every loader takes wyswietlajMessageBox: when
 * true, errors go to a message box; when false, they are rethrown wrapped, so unattended runs fail
 * instead of stalling. The remaining helpers copy GUI options into WyszukiwaczUstawienia, check
 * the "set for all" fields, lock or unlock controls while work runs, cancel the workers and turn
 * the recognition combo's text into an EKluczWyszukiwania value. A loader must run before
 * PobierzSchematImportu, which reads dTable's column count and the grid rows built from it.
 */
using GenericParsing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Nexo_Import_Towarow_XLS.Helpers;
using Nexo_Import_Towarow_XLS.Models;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {



        /// <summary>
        /// Parses a delimited text file into a DataTable. column is the field separator and text is
        /// the quote character. kodowanie is an encoding name passed to Encoding.GetEncoding, which
        /// throws for a name it does not know. With firstRowHeader true, the first row supplies the
        /// column names.
        /// </summary>
        public DataTable GetDataTableFromCsv(string path, char column, char text, string kodowanie = "utf-8", bool firstRowHeader = true)
        {
             

            DataTable dataTable;
            using (var genericParser = new GenericParserAdapter(path))
            {


                genericParser.MaxBufferSize = 198000;
                genericParser.MaxRows = 0;
                var enc = Encoding.GetEncoding(kodowanie);
                // Sets the data source again with the chosen encoding, so the file is read in that
                // encoding rather than through the source given to the constructor.
                genericParser.SetDataSource(path, enc);

                genericParser.ColumnDelimiter = column;
                genericParser.TextQualifier = text;
                genericParser.FirstRowHasHeader = firstRowHeader;

                // The adapter is disposed when the using block ends, but the returned DataTable
                // stays usable after that.
                dataTable = genericParser.GetDataTable();
            }

            return dataTable;
        }

        /// <summary>
        /// Reads a CSV into dTable using the separator, quote and encoding stored in the Csv*
        /// properties. The settings dialog is shown when the call is interactive, or when the
        /// settings were never confirmed and this is not a batch or timer run. A batch or timer run
        /// without confirmed settings throws instead, because no one is there to answer the dialog.
        /// </summary>
        private void wczytajCSV(string source,bool wyswietlajMessageBox = true)
        {
            // pokazOknoUstawien starts out equal to wyswietlajMessageBox and can only be switched
            // on below, never off.
            bool pokazOknoUstawien = wyswietlajMessageBox;
            if (!wyswietlajMessageBox && !CsvUstawieniaPotwierdzone)
            {
                if (_isBatchMode || _isTimerRun)
                {
                    throw new Exception("Profil nie zawiera ustawień pliku CSV (separator kolumn, kodowanie). Wczytaj profil w oknie programu, potwierdź ustawienia CSV i zapisz profil ponownie.");
                }

                // Pierwsze wczytanie pliku - okno jest potrzebne, aby użytkownik potwierdził lub zmienił separator/kodowanie.
                pokazOknoUstawien = true;
            }
            // When the dialog is skipped, these stored profile values are used unchanged.
            char kolumna = CsvKolumna;
            char ogranicznikTekstu = CsvOgranicznik;
            string kodowanie = CsvKodowanie;
            if (pokazOknoUstawien)
            {
                using (CsvSettingsForm csvSettingsForm = new CsvSettingsForm(this, source))
                {
                    if (csvSettingsForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        if (!wyswietlajMessageBox)
                        {
                            throw new Exception("Nie potwierdzono ustawień pliku CSV. Plik nie został wczytany.");
                        }
                        // anulowano - nie wczytuj pliku
                        return;
                    }
                    kolumna = csvSettingsForm.column;
                    ogranicznikTekstu = csvSettingsForm.text;
                    kodowanie = csvSettingsForm.encode;
                }
            }
            // The grid is unbound before parsing. If parsing fails, it stays empty rather than
            // showing rows from an earlier file.
            dataGridView1.ItemsSource = null;
            try
            {


                dTable = GetDataTableFromCsv(source, kolumna, ogranicznikTekstu, kodowanie);

                // The dialog's choices are saved and marked confirmed only after the file parsed
                // successfully, so a separator that failed to parse is never stored as confirmed.
                // CsvPierwszyHeader is set to true to match the default firstRowHeader used in the
                // call above.
                if (pokazOknoUstawien)
                {
                    CsvKolumna = kolumna;
                    CsvOgranicznik = ogranicznikTekstu;
                    CsvKodowanie = kodowanie;
                    CsvPierwszyHeader = true;
                    CsvUstawieniaPotwierdzone = true;
                }
                // A CSV holds a single table, so the combo gets one "CSV" entry. It is added only
                // when the combo is empty, so repeated loads do not add duplicates.
                if (arkuszeCombo.Items.Count == 0)
                {
                    arkuszeCombo.Items.Add("CSV");
                    arkuszeCombo.SelectedIndex = 0;
                }
                WczytajNaglowkiDoDgv();
            }
            catch (Exception ex)
            {
                // Interactive calls only show the message. Unattended calls rethrow with a "CSV"
                // prefix and keep the original as the inner exception.
                if (wyswietlajMessageBox)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                else
                {
                    throw new Exception("Błąd ładowania CSV: " + ex.Message, ex);
                }
            }

        }

        /// <summary>
        /// Reads one sheet of a legacy .xls through the ACE OLE DB provider into dTable. The sheet
        /// comes from arkuszeCombo, which is filled from the workbook's table list on the first
        /// load.
        /// </summary>
        private void wczytajXLS(string source, bool wyswietlajMessageBox = true)
        {
            if (wyswietlajMessageBox)
            {
                System.Windows.MessageBox.Show("Starszy format XLS jest niezalecany, ponieważ może powodować błędy w niektórych sytuacjach.\n\nZalecamy zapisanie pliku do nowszego formatu - XLSX.",
                            "Zalecany format XLSX", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            dataGridView1.ItemsSource = null;
            DataTable schemaTable = null;
            try
            {
                string con = null;

                var conBuilder = new OleDbConnectionStringBuilder();
                conBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
                conBuilder.DataSource = source;
                // HDR=YES makes the first row supply the column names. IMEX=1 tells the driver to
                // read mixed-type columns as text.
                conBuilder["Extended Properties"] = "Excel 8.0;HDR=YES;IMEX=1";
                con = conBuilder.ConnectionString;



                #region "excel connection"
                // excelConn is a field. It is opened here and closed either after the fill or in
                // the catch block, so a failed load does not leave it open.
                excelConn = new OleDbConnection(con);

                excelConn.Open();

                // Each row of the schema table describes one sheet or range, and TABLE_NAME holds
                // the name exactly as the provider reports it. That same text is later put into
                // the query.
                schemaTable = excelConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                string nazwaArkusza;
                // The combo is filled only on the first load. Later calls, such as a reload after
                // the user picks another sheet, keep the list and read the selection.
                if (arkuszeCombo.Items.Count == 0)
                {
                    for (int i = 0; i < schemaTable.Rows.Count; i++)
                    {

                        arkuszeCombo.Items.Add(schemaTable.Rows[i]["TABLE_NAME"].ToString());
                    }

                    arkuszeCombo.SelectedIndex = 0;
                }

                // SelectedItem, not Text: SelectionChanged (which reloads) comes before Text is updated.
                nazwaArkusza = arkuszeCombo.SelectedItem.ToString();

                #endregion




                #region "excel query"
                // The sheet name is wrapped in square brackets so names containing spaces or "$"
                // work as a table name.
                OleDbDataAdapter adapter = new OleDbDataAdapter("select * from [" + nazwaArkusza + "]", excelConn);

                DataSet ds = new DataSet();
                adapter.Fill(ds, "[" + nazwaArkusza + "]");

                // If Fill throws, the catch below closes excelConn.
                excelConn.Close();
                #endregion

                dTable = ds.Tables["[" + nazwaArkusza + "]"];
                WczytajNaglowkiDoDgv();

            }
            catch (System.Exception ex)
            {
                excelConn?.Close();
                if (wyswietlajMessageBox)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                else
                {
                    throw new Exception("Błąd ładowania XLS: " + ex.Message, ex);
                }
            }

        }

        /// <summary>
        /// Reads a .xlsx through EPPlus into dTable. The package is disposed at the end of the try
        /// block, and the conversion itself is done by WorksheetToDataTable.
        /// </summary>
        private void wczytajXLSX(string source,bool wyswietlajMessageBox = true)
        {
            dataGridView1.ItemsSource = null;
            try
            {
                using ExcelPackage excelPackage = new ExcelPackage(new FileInfo(source));

                //read file for sheets
                if (arkuszeCombo.Items.Count == 0)
                {
                    for (int i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                    {

                        arkuszeCombo.Items.Add(excelPackage.Workbook.Worksheets[i].Name);
                    }
                    arkuszeCombo.SelectedIndex = 0;
                }

                // The selected combo index picks the worksheet. This relies on the combo holding
                // this workbook's sheets in the order added above.
                dTable = WorksheetToDataTable(excelPackage.Workbook.Worksheets[arkuszeCombo.SelectedIndex]);
                WczytajNaglowkiDoDgv();
            }
            catch (System.Exception ex)
            {
                if (wyswietlajMessageBox)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                else
                {
                    throw new Exception("Błąd ładowania XLSX: " + ex.Message, ex);
                }
            }
            
           

        }

        /// <summary>
        /// Builds a new wiersze list with one DGVRow per dTable column. Each row gets the column's
        /// name, its position and a SchematRow whose selected field is guessed from the column
        /// name. Matching tries progressively looser rules, and each rule runs only if every
        /// earlier one found nothing.
        /// </summary>
        private void WczytajNaglowkiDoDgv()
        {
            wiersze = new List<DGVRow>() { };
            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                var sw = new SchematRow();
                sw.ListaPolTw = ComboboxLista;
                var columnNameLower = dTable.Columns[i].ColumnName.ToLower();
                var columnNameOrg = dTable.Columns[i].ColumnName;
                // Rule 1 is an exact match with the field name, ignoring case.
                var wybranePole = sw.ListaPolTw.Where(c => c.ToLower() == columnNameOrg.ToLower()).FirstOrDefault();
                if (wybranePole == null)
                {
                    // Rule 2 is a table of known aliases, compared after lowercasing and removing
                    // spaces. For example, "Kod Produktu" becomes "kodproduktu" and maps to
                    // "Symbol". If ComboboxLista lacks the target name, FirstOrDefault gives null
                    // and the later rules still run.
                    if (columnNameLower.Replace(" ", "") == "kod" || columnNameLower.Replace(" ", "") == "kodproduktu" || columnNameLower.Replace(" ", "") == "reference" || columnNameLower.Replace(" ", "") == "index" || columnNameLower.Replace(" ", "") == "indeks" || columnNameLower.Replace(" ", "") == "sku")
                        wybranePole = ComboboxLista.Where(x => x == "Symbol").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "cenazakupu" || columnNameLower.Replace(" ", "") == "cenakartotekowa")
                        wybranePole = ComboboxLista.Where(x => x == "Cena Ewidencyjna").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "ean" || columnNameLower.Replace(" ", "") == "kodkreskowy")
                        wybranePole = ComboboxLista.Where(x => x == "JednostkaMiaryPodstawowa-KodKreskowy").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "jm" || columnNameLower.Replace(" ", "") == "jednostkamiary" || columnNameLower.Replace(" ", "") == "unit")
                        wybranePole = ComboboxLista.Where(x => x == "JednostkaMiaryPodstawowa").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "").StartsWith("img") || columnNameLower.Replace(" ", "").StartsWith("image"))
                        wybranePole = ComboboxLista.Where(x => x == "Zdjęcie").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "vat" || columnNameLower.Replace(" ", "") == "tax")
                        wybranePole = ComboboxLista.Where(x => x == "Stawka Vat Sprzedaży").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "producent" || columnNameLower.Replace(" ", "") == "producer")
                        wybranePole = ComboboxLista.Where(x => x == "Producent-SymbolPodmiotu").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "dostawca" || columnNameLower.Replace(" ", "") == "supplier")
                        wybranePole = ComboboxLista.Where(x => x == "DostawcaPodstawowy-SymbolPodmiotu").FirstOrDefault();
                    else if (UsunPlZnaki(columnNameLower.Replace(" ", "")) == "dlugosc")
                        wybranePole = ComboboxLista.Where(x => x == "JednostkaMiaryPodstawowa-RozmiarDł").FirstOrDefault();
                    else if (UsunPlZnaki(columnNameLower.Replace(" ", "")) == "wysokosc")
                        wybranePole = ComboboxLista.Where(x => x == "JednostkaMiaryPodstawowa-RozmiarWys").FirstOrDefault();
                    else if (UsunPlZnaki(columnNameLower.Replace(" ", "")) == "szerokosc")
                        wybranePole = ComboboxLista.Where(x => x == "JednostkaMiaryPodstawowa-RozmiarSzer").FirstOrDefault();
                    else if (columnNameLower.Replace(" ", "") == "waga" || columnNameLower.Replace(" ", "") == "masa" || UsunPlZnaki(columnNameLower.Replace(" ", "")) == "ciezar")
                        wybranePole = ComboboxLista.Where(x => x == "JednostkaMiaryPodstawowa-Masa").FirstOrDefault();
                }

                // Rule 3 picks the shortest field containing the column name that also contains
                // "podst", which prefers base-unit fields over longer variants.
                if (wybranePole == null)
                    wybranePole = ComboboxLista.OrderBy(c => c.Length).Where(c => c.ToLower().Contains(columnNameOrg.ToLower()) && c.ToLower().Contains("podst")).FirstOrDefault();

                // Rule 4 is the same containment test with spaces and Polish diacritics removed on
                // both sides, again taking the shortest field.
                if (wybranePole == null)
                    wybranePole = ComboboxLista.OrderBy(c => c.Length).Where(c => UsunPlZnaki(c.Replace(" ", "").ToLower()).Contains(UsunPlZnaki(columnNameOrg.Replace(" ","").ToLower()))).FirstOrDefault();

                // Rule 5 is plain containment, ignoring case, shortest field first.
                if (wybranePole == null)
                    wybranePole = ComboboxLista.OrderBy(c => c.Length).Where(c => c.ToLower().Contains(columnNameOrg.ToLower())).FirstOrDefault();

                // Rule 6 reverses the direction: the column name contains the field name. The
                // longest field wins so the most specific one is chosen.
                if (wybranePole == null)
                    wybranePole = ComboboxLista.OrderByDescending(c => c.Length).Where(c => columnNameOrg.ToLower().Contains(c.ToLower())).FirstOrDefault();

                // Rule 7 is rule 6 with diacritics removed from both strings.
                if (wybranePole == null)
                    wybranePole = ComboboxLista.OrderByDescending(c => c.Length).Where(c => UsunPlZnaki(columnNameOrg.ToLower()).Contains(UsunPlZnaki(c.ToLower()))).FirstOrDefault();

                // IndexOf returns -1 when no field was found, which sends the row to the fallback
                // below.
                int wybraneIndex = sw.ListaPolTw.IndexOf(wybranePole);
 
                if (wybranePole != null&&wybraneIndex>=0)
                {
                    sw.WybranePole = sw.ListaPolTw[wybraneIndex];
                }
                else
                {
                    
                    // With no match, the first entry of the field list is used. This requires
                    // ComboboxLista to be non-empty, or the indexing throws.
                    sw.WybranePole = sw.ListaPolTw[0];
                }


                wiersze.Add(new DGVRow() { ColExcel = dTable.Columns[i].ColumnName, schemat = sw, Index = i });
                // Resetting here has no effect across iterations, because wybranePole is declared
                // anew inside each pass of the loop.
                wybranePole = null;
            }

            // The grid is unbound before the new list is assigned, so it always shows the freshly
            // built rows.
            dataGridView1.ItemsSource = null;
            dataGridView1.ItemsSource = wiersze;
        }
        /// <summary>
        /// Replaces lowercase Polish diacritics with plain ASCII letters. Uppercase letters are
        /// left as they are, and null passes through as null.
        /// </summary>
        private string UsunPlZnaki(string input)
        {
            if (input == null)
                return null;

            return input.Replace("ą", "a").Replace("ę", "e").Replace("ó", "o").Replace("ł", "l").Replace("ć", "c").Replace("ń", "n").Replace("ś", "s").Replace("ż", "z").Replace("ź", "z");
        }
        private void pokazButton_Click(object sender, RoutedEventArgs e)
        {
            // The report window is shown only if it has already been created. Owner is set to this
            // window before it is shown.
            if (raportWindow != null)
            {
                raportWindow.Owner = this;
                raportWindow.Show();

            }
        }

        /// <summary>
        /// Bezpieczne anulowanie operacji importu/aktualizacji
        /// </summary>
        private void zatrzymajButton_Click(object sender, RoutedEventArgs e)
        {
            updateWorker.CancelAsync();
            importWorker.CancelAsync();
            updImpWorker.CancelAsync();
        }

        /// <summary>
        /// Returns false when "set for all" is checked and either the VAT or the JM box is empty,
        /// otherwise true. Both problems are reported before returning, not just the first one.
        /// Interactive calls show a warning; other calls write the message to the log. An unchecked
        /// or null checkbox counts as off.
        /// </summary>
        private bool AktywneUstawienieDlaWszystkich(bool isInteractive)
        {
            if (ustawWszystkimCheckBox.IsChecked == true)
            {
                bool vatAktywny = !string.IsNullOrEmpty(vatTextBox.Text);
                bool jmAktywny = !string.IsNullOrEmpty(jmTextBox.Text);
                if (!vatAktywny)
                {
                    string komunikat = "Przy aktywnym ustawieniu \"Ustaw powyższe wartości dla wszystkich\" pole \"VAT\" nie może być puste";
                    if (isInteractive)
                    {
                        System.Windows.MessageBox.Show(komunikat, "Puste pole VAT", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        LogManager.Zaloguj("BŁĄD_WALIDACJI: " + komunikat);
                    }
                }
                if (!jmAktywny)
                {
                    string komunikat = "Przy aktywnym ustawieniu \"Ustaw powyższe wartości dla wszystkich\" pole \"JM\" nie może być puste";
                    if (isInteractive)
                    {
                        System.Windows.MessageBox.Show(komunikat, "Puste pole JM", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        LogManager.Zaloguj("BŁĄD_WALIDACJI: " + komunikat);
                    }
                }

                if (!vatAktywny || !jmAktywny)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the option controls into the static WyszukiwaczUstawienia settings.
        /// IsChecked.Value throws if any checkbox is in the indeterminate (null) state, so each one
        /// must be plainly checked or unchecked.
        /// </summary>
        private void PobierzUstawieniaZGUI()
        {
            WyszukiwaczUstawienia.UstawJmWszystkim = jmTextBox.Text;

            WyszukiwaczUstawienia.UstawRodzajWszystkim = rodzajeCombo.Text.ToString();

            WyszukiwaczUstawienia.UstawStawkeVATWszystkim = vatTextBox.Text;

            WyszukiwaczUstawienia.SkracajNazwy = skrocNazwyCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UstawWszystkimPozycjom = ustawWszystkimCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunCechy = usunCechyCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunDodatkoweJm = usunKodyCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunSkladnikiKompletu = usunSkladnikiKompletuCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunMaterialy = usunMaterialyCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunKodyKreskoweJm = usunDodakoweKodyPodstJmCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunZdjecia = usunZdjeciaCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunDostawcow = usunDostawcowCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunKodyJpk = usunGrupyJpkCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunWariantyModelu = usunWariantyCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.NieAktualizujSymbolu = nieZmieniajSymboluCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.NieAktualizujNazwy = nieZmieniajNazwCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunProgiCenowe = usunProgiCenCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunZalaczniki = usunZalcznikiCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunZamienniki = usunZamiennikiCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.UsunDzialySprzedazy = usunDzialySprzedazyCheckBox.IsChecked.Value;

            WyszukiwaczUstawienia.NieImportujJesliIstnieje = nieImportujJesliIstniejeCheckBox.IsChecked.Value;

        }

        /// <summary>
        /// Rebuilds the SchematImportu field from the grid rows, in column order, and returns that
        /// same list. This assumes the grid holds exactly one row per dTable column, which holds
        /// after WczytajNaglowkiDoDgv. An item that is not a DGVRow is added as null.
        /// </summary>
        private List<DGVRow> PobierzSchematImportu()
        {
            SchematImportu = new List<DGVRow>();

            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                SchematImportu.Add(dataGridView1.Items[i] as DGVRow);
            }
            return SchematImportu;
        }

        /// <summary>
        /// Passing false disables the inputs while an operation runs and passing true re-enables
        /// them. zatrzymajButton is not in this list, so it stays clickable, and it is shown in
        /// bold while the rest are locked.
        /// </summary>
        private void ZmienStanUI(bool stan)
        {
            expanderDodatkoweOpcje.IsEnabled = stan;
            radioAdresWww.IsEnabled = stan;
            radioDysk.IsEnabled = stan;
            sciezkaTextBox.IsEnabled = stan;
            importButton.IsEnabled = stan;
            updateButton.IsEnabled = stan;
            updImpButton.IsEnabled = stan;
            przegladajButton.IsEnabled = stan;
            wczytajButton.IsEnabled = stan;
            dataGridView1.IsEnabled = stan;
            ustawWszystkimCheckBox.IsEnabled = stan;
            skrocNazwyCheckBox.IsEnabled = stan;
            rozpoznajCombo.IsEnabled = stan;
            if (!stan)
                zatrzymajButton.FontWeight = System.Windows.FontWeights.Bold;
            else
                zatrzymajButton.FontWeight = System.Windows.FontWeights.Normal;

            pokazButton.IsEnabled = stan;
            rodzajeCombo.IsEnabled = stan;
            vatTextBox.IsEnabled = stan;
            jmTextBox.IsEnabled = stan;
            arkuszeCombo.IsEnabled = stan;
            usunCechyCheckBox.IsEnabled = stan;
            usunDodakoweKodyPodstJmCheckBox.IsEnabled = stan;
            usunKodyCheckBox.IsEnabled = stan;
            usunZdjeciaCheckBox.IsEnabled = stan;
            usunWariantyCheckBox.IsEnabled = stan;
            nieZmieniajSymboluCheckBox.IsEnabled = stan;
            nieZmieniajNazwCheckBox.IsEnabled = stan;
            usunDostawcowCheckBox.IsEnabled = stan;
            usunSkladnikiKompletuCheckBox.IsEnabled = stan;
            usunMaterialyCheckBox.IsEnabled = stan;
            usunGrupyJpkCheckBox.IsEnabled = stan;
            usunProgiCenCheckBox.IsEnabled = stan;
            usunDzialySprzedazyCheckBox.IsEnabled = stan;
        }

        /// <summary>
        /// Maps the recognition combo's text to a search key by exact, case-sensitive comparison,
        /// so "Kod kreskowy" gives KodKreskowy. If no label matches, KluczWyszukiwania keeps its
        /// previous value. A null SelectedValue throws at the first comparison.
        /// </summary>
        private void PobierzKluczRozpoznawania()
        {
            if (rozpoznajCombo.SelectedValue.ToString().Equals("Symbol"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.Symbol;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Nazwa"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.Nazwa;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Kod kreskowy"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.KodKreskowy;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Symbol u Producenta"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.SymbolProducenta;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Symbol u Dostawcy"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.SymbolDostawcy;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Nazwa u Producenta"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.NazwaUProducenta;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Nazwa u Dostawcy"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.NazwaUDostawcy;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Symbol u Dostawcy/Producenta"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.SymbolUProdDost;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Nazwa u Dostawcy/Producenta"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.NazwaUProdDost;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Opis"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.Opis;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Uwagi"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.Uwagi;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PLU"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PLU;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW1"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW1;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW2"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW2;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW3"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW3;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW4"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW4;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW5"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW5;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW6"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW6;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW7"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW7;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW8"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW8;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("PW dowolne"))
            {
                // "PW dowolne" maps to the general PW key, separate from the numbered PW1 to PW8
                // entries.
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.PW;
            }
            else if (rozpoznajCombo.SelectedValue.ToString().Equals("Dowolne"))
            {
                WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.Dowolne;
            }
        }
    }
}
