/*
 * Keeps the import window's saved user settings, column-to-field schemas and automatic repeat
 * timer in step with the grid rows. A schema is the list of selected fields, one per row in
 * schemat.WybranePole. It is written as one line of quoted, semicolon-separated names and read
 * back through GetDataTableFromCsv into wczytanySchematDT, which WczytajSchematNaDGV copies onto
 * wiersze by position. The timer counts ticks against ustawionoSekund; when the count is reached
 * it disables itself, saves the current schema, reloads the source file, reapplies the schema and
 * dispatches the chosen operation. The workers' shared progress and completion handlers update the
 * counters and then shut down, re-arm the timer or show the report.
 */
using ApiNexoDodatki;
using GenericParsing;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns true when at least one column's selected field satisfies the recognition key
        /// chosen in rozpoznajCombo, and refreshes schemat[] from the grid while scanning. The loop
        /// never breaks on a match, so every schemat entry is refreshed. One key can accept several
        /// fields: for example "Symbol u Dostawcy" accepts either the primary-supplier or the
        /// supplier symbol field.
        /// </summary>
        private bool SprawdzCzyWybranoKluczRozpoznawaniaNaSchemacie()
        {
            bool sprawdzenie = false;
            // The bound comes from dTable, so the grid must hold at least dTable.Columns.Count
            // items and schemat must be at least that long, or indexing throws.
            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                schemat[i] = ((dataGridView1.Items[i] as DGVRow).schemat).WybranePole; //wczytuje schemat na bieżąco
                // An exact match between the combo text and the field name counts by itself,
                // whichever mapped case below also applies.
                if (schemat[i].Equals(rozpoznajCombo.SelectedValue.ToString())) //sprawdzam czy wybrano pole rozpoznawania na schemacie
                    sprawdzenie = true;

                if (schemat[i].Equals(rozpoznajCombo.SelectedValue.ToString())) //sprawdzam czy wybrano pole rozpoznawania na schemacie
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Symbol u Producenta"
                && schemat[i] == "Producent-SymbolUKontrahenta")
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Symbol u Dostawcy"
                    && (schemat[i] == "DostawcaPodstawowy-SymbolUKontrahenta" || schemat[i] == "Dostawca-SymbolUKontrahenta"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Nazwa u Producenta"
                && schemat[i] == "Producent-NazwaUKontrahenta")
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Nazwa u Dostawcy"
                    && (schemat[i] == "DostawcaPodstawowy-NazwaUKontrahenta"
                    || schemat[i] == "Dostawca-NazwaUKontrahenta"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Symbol u Dostawcy/Producenta"
                    && (schemat[i] == "Producent-SymbolUKontrahenta"
                    || schemat[i] == "DostawcaPodstawowy-SymbolUKontrahenta" || schemat[i] == "Dostawca-SymbolUKontrahenta"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Nazwa u Dostawcy/Producenta"
                    && (schemat[i] == "Producent-NazwaUKontrahenta"
                    || schemat[i] == "DostawcaPodstawowy-NazwaUKontrahenta" || schemat[i] == "Dostawca-NazwaUKontrahenta"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Kod kreskowy"
                    && (schemat[i] == "JednostkaMiaryPodstawowa-KodKreskowy" || schemat[i] == "DodatkowaJednostkaMiary-KodKreskowy" || schemat[i] == "JednostkaMiaryPodstawowa-KodKreskowyDodatkowy"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PLU" && schemat[i] == "JednostkaMiaryPodstawowa-KodPLU")
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Symbol" && schemat[i] == "Model-Symbol")
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW1" && schemat[i].StartsWith("Pole Własne 1"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW2" && schemat[i].StartsWith("Pole Własne 2"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW3" && schemat[i].StartsWith("Pole Własne 3"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW4" && schemat[i].StartsWith("Pole Własne 4"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW5" && schemat[i].StartsWith("Pole Własne 5"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW6" && schemat[i].StartsWith("Pole Własne 6"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW7" && schemat[i].StartsWith("Pole Własne 7"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW8" && schemat[i].StartsWith("Pole Własne 8"))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "PW dowolne" && schemat[i].StartsWith("Pole Własne "))
                {
                    sprawdzenie = true;
                }
                else if (rozpoznajCombo.SelectedValue.ToString() == "Dowolne" && (
                    schemat[i] == "Symbol"
                    || schemat[i] == "Nazwa"
                    || schemat[i] == "JednostkaMiaryPodstawowa-KodKreskowy" || schemat[i] == "DodatkowaJednostkaMiary-KodKreskowy" || schemat[i] == "JednostkaMiaryPodstawowa-KodKreskowyDodatkowy"
                    || schemat[i] == "Producent-SymbolUKontrahenta"
                    || schemat[i] == "DostawcaPodstawowy-SymbolUKontrahenta"
                    || schemat[i] == "Opis" || schemat[i] == "Uwagi" || schemat[i] == "JednostkaMiaryPodstawowa-KodPLU"
                    || schemat[i].StartsWith("Pole Własne ")))
                {
                    sprawdzenie = true;
                }
            }

            return sprawdzenie;
        }
        /// <summary>
        /// Fetches the licence for nip through the shared API object and passes wymusPobranie on to
        /// it. The licence is valid only when it exists, has a key, is not blocked and WaznaDo is
        /// not earlier than DataDzis. A WaznaDo equal to DataDzis still passes, and both dates come
        /// from the licence object rather than the local clock. Any exception yields false with an
        /// error box, and an invalid licence yields false with a warning box. Pass pokazMessageBox
        /// false for a silent check.
        /// </summary>
        private bool SprawdzLicencjeAllIn(bool wymusPobranie = false, bool pokazMessageBox = true)
        {
            try
            {
                var licencja = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(nip, wymusPobranie);

                if (licencja != null && licencja.Klucz != null && licencja.WaznaDo >= licencja.DataDzis && !licencja.Zablokowana)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (pokazMessageBox)
                {
                    System.Windows.MessageBox.Show($"Błąd podczas sprawdzania licencji 'All In': {ex.Message}", "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }

            if (pokazMessageBox)
            {
                System.Windows.MessageBox.Show("Ta funkcja jest dostępna tylko dla posiadaczy aktywnej licencji 'All Inclusive'.", "Brak licencji 'All Inclusive'", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }
        /// <summary>
        /// Restores the controls from application settings. Any exception is swallowed, so a
        /// failure part-way leaves the remaining controls at their current values.
        /// </summary>
        private void UI_WczytajUstawienia()
        {
            try
            {
                // The address is restored only when web-address mode was saved, so a local path in
                // the text box is left untouched.
                if (Properties.Settings.Default.UI_TypAdresWww)
                {
                    radioAdresWww.IsChecked = true;

                    sciezkaTextBox.Text = Properties.Settings.Default.UI_AdresWww;
                }
                skrocNazwyCheckBox.IsChecked = Properties.Settings.Default.UI_AutomatycznieSkracaj;
                string rozpoznajWgNazwaPola = Properties.Settings.Default.UI_RozpoznajWgNazwaPola;
                // Items are matched by their ToString text. If several match, the last one wins,
                // and if none matches, the current selection is kept.
                foreach (var aItem in rozpoznajCombo.Items)
                {
                    if (aItem.ToString() == rozpoznajWgNazwaPola)
                    {
                        rozpoznajCombo.SelectedItem = aItem;
                    }
                }
                // Stored values 1 to 3 map to combo indexes 0 to 2. Any other stored value leaves
                // the combo selection as it is.
                int rodzajOperacjiAutomatycznych = Properties.Settings.Default.UI_TimerRodzajOperacji;
                if (rodzajOperacjiAutomatycznych == 1)
                {
                    comboBoxRodzajAutoOperacji.SelectedIndex = 0;
                }
                else if (rodzajOperacjiAutomatycznych == 2)
                {
                    comboBoxRodzajAutoOperacji.SelectedIndex = 1;
                }
                else if (rodzajOperacjiAutomatycznych == 3)
                {
                    comboBoxRodzajAutoOperacji.SelectedIndex = 2;
                }
                textBoxPowtarzajAutoCo.Text = Properties.Settings.Default.UI_TimerCo.ToString();

            }
            catch (Exception)
            {
                //ignoruję, żeby nie sypało błędami
            }


        }
        /// <summary>
        /// Does nothing until UI_Zaladowano is true, so control events raised before then write no
        /// settings. All failures are swallowed and the settings are then not saved.
        /// </summary>
        private void UI_ZapiszUstawienia()
        {
            if (UI_Zaladowano == true)
            {
                try
                {
                    Properties.Settings.Default.UI_TypAdresWww = (bool)radioAdresWww.IsChecked;
                    if (radioAdresWww.IsChecked == true)
                    {
                        // The address is stored only in web mode, so a local file path never
                        // overwrites the saved address.
                        Properties.Settings.Default.UI_AdresWww = sciezkaTextBox.Text;
                    }
                    Properties.Settings.Default.UI_AutomatycznieSkracaj = (bool)skrocNazwyCheckBox.IsChecked;
                    Properties.Settings.Default.UI_RozpoznajWgNazwaPola = rozpoznajCombo.SelectedItem.ToString();
                    // Reverse of the load mapping: index 0 to 2 is stored as 1 to 3. With no
                    // selection (index -1) the stored value stays unchanged.
                    if (comboBoxRodzajAutoOperacji.SelectedIndex == 0)
                    {
                        Properties.Settings.Default.UI_TimerRodzajOperacji = 1;
                    }
                    else if (comboBoxRodzajAutoOperacji.SelectedIndex == 1)
                    {
                        Properties.Settings.Default.UI_TimerRodzajOperacji = 2;

                    }
                    else if (comboBoxRodzajAutoOperacji.SelectedIndex == 2)
                    {
                        Properties.Settings.Default.UI_TimerRodzajOperacji = 3;

                    }
                    // A non-numeric interval keeps the previously stored value, and the other
                    // settings are still saved below.
                    try
                    {
                        Properties.Settings.Default.UI_TimerCo = int.Parse(textBoxPowtarzajAutoCo.Text);
                    }
                    catch
                    {

                    }
                    // Persists everything assigned above in one call. Until this runs, the
                    // assignments exist only in memory.
                    Properties.Settings.Default.Save();
                }
                catch (Exception)
                {

                }

            }

        }

        /// <summary>
        /// Shared progress handler for the background workers. The bar is clamped, so a reported
        /// 130 shows as 100. When UserState is not a WynikOperacji only the bar moves; otherwise
        /// the result goes to the report window in interactive mode, or to the log as a single
        /// line. Newlines in errors become " | " so each result stays on one log line.
        /// </summary>
        private void GenericWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var status = e.UserState as WynikOperacji;
            progressBar.Value = e.ProgressPercentage >= 100 ? 100 : e.ProgressPercentage;

            if (status != null)
            {
                if (IsInteractiveMode)
                {
                    raportWindow.DodajInfo(status);
                }
                else
                {
                    LogManager.Zaloguj($"RAPORT_POSTEP: Wiersz={status.WierszExcela}, " +
                        $"Symbol={(string.IsNullOrEmpty(status.Symbol) ? "(brak)" : status.Symbol)}, " +
                        $"Nazwa={(string.IsNullOrEmpty(status.Nazwa) ? "(brak)" : status.Nazwa)}, " +
                        $"Status={status.Status}, " +
                        $"Info={(string.IsNullOrEmpty(status.Bledy) ? "" : "BŁĄD: " + status.Bledy.Replace("\n", " | ").Replace("\r", ""))}");
                }

                // Every status other than Blad counts as a success.
                if (status.Status != EStatusOperacji.Blad)
                {
                    // The counters live only as text in the label Content and are re-parsed on
                    // each update, so the labels must hold integer text when a run starts.
                    int aktualnieIle = int.Parse((pomyslnieLabel.Content).ToString());
                    pomyslnieLabel.Content = (aktualnieIle + 1).ToString();
                }
                else
                {
                    int aktualnieIle = int.Parse((blednieLabel.Content).ToString());
                    blednieLabel.Content = (aktualnieIle + 1).ToString();

                }
            }
        }
        /// <summary>
        /// Shared completion handler. It identifies the worker by reference comparison for the log,
        /// logs any worker exception, and then takes exactly one of three endings: batch shutdown,
        /// a timer-run reset, or the interactive ending.
        /// </summary>
        private void GenericWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;
            ZmienStanUI(true);

            string workerName = "Unknown";
            if (sender == importWorker) workerName = "Import";
            else if (sender == updateWorker) workerName = "Update";
            else if (sender == updImpWorker) workerName = "UpdateImport";

            if (e.Error != null)
            {
                LogManager.Zaloguj($"BŁĄD KRYTYCZNY WORKERA ({workerName}): {e.Error.Message}\nStackTrace: {e.Error.StackTrace}", true, e.Error);
            }

            if (!IsInteractiveMode)
            {
                LogManager.Zaloguj($"OPERACJA_ZAKONCZONA ({workerName}): Pomyślnie={pomyslnieLabel.Content}, Błędnie={blednieLabel.Content}.");
            }

            // Batch mode closes the log file and ends the application once the single operation is
            // done.
            if (_isBatchMode)
            {
                LogManager.Zaloguj("--- Zamykanie aplikacji (tryb wsadowy) ---");
                LogManager.ZakonczLogowanieDoPliku();
                System.Windows.Application.Current.Shutdown();
            }
            else if (_isTimerRun)
            {
                LogManager.Zaloguj("--- Zakończono operację timera, resetowanie flagi ---");
                LogManager.ZakonczLogowanieDoPliku();
                _isTimerRun = false;
                if ((bool)checkBoxAutoOperacje.IsChecked && !timerAutoOperacji.Enabled)
                    timerAutoOperacji.Enabled = true;
            }
            else
            {
                // A manual run with automatic operations checked re-arms a stopped timer and
                // returns without opening the report window.
                if ((bool)checkBoxAutoOperacje.IsChecked && !timerAutoOperacji.Enabled)
                {
                    timerAutoOperacji.Enabled = true;
                    return;
                }

                if (raportWindow != null)
                {
                    raportWindow.Owner = this;
                    raportWindow.Show();
                }
            }
        }
        /// <summary>
        /// Ignores the link's own Uri and always opens the fixed vendor page. UseShellExecute hands
        /// the address to the system's default handler.
        /// </summary>
        private void Strona_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://www.vendor.example") { UseShellExecute = true }); e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the default mail client through the shell with a prefilled recipient and subject.
        /// </summary>
        private void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("mailto:info@vendor.example?subject=W sprawie programu Importer towarów do Subiekt nexo PRO") { UseShellExecute = true });
                e.Handled = true;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts from the link's own Uri, but the two named hyperlinks are redirected to
        /// configured links. The buy link chooses between two targets based on its current run
        /// text. When no address results, the method returns without marking the event handled.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                string uri = e.Uri != null ? e.Uri.AbsoluteUri : null;

                if (sender is System.Windows.Documents.Hyperlink hyperlink)
                {
                    if (hyperlink.Name == "hyperlinkPobierz")
                        uri = UstawieniaGlobalne.LinkPobierz;
                    else if (hyperlink.Name == "hyperlinkKup")
                    {
                        if (runKupText != null && runKupText.Text == "Sprawdź All Inclusive")
                            uri = UstawieniaGlobalne.LinkAllInclusive;
                        else
                            uri = UstawieniaGlobalne.LinkKup;
                    }
                }

                if (string.IsNullOrEmpty(uri))
                    return;

                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Serialises the schema as each row's field in quotes followed by a semicolon. For
        /// example, rows Symbol and Nazwa give "Symbol";"Nazwa" once the trailing semicolon is
        /// removed. The default file name is built from the loaded file's name.
        /// </summary>
        private void zapiszSchematButton_Click(object sender, RoutedEventArgs e)
        {
            string tekstSchematu = "";
            for (int i = 0; i < wiersze.Count(); i++)
            {
                tekstSchematu += "\"" + wiersze.ElementAt(i).schemat.WybranePole + "\";";
            }

            if (tekstSchematu.Length > 0)
                tekstSchematu = tekstSchematu.Remove(tekstSchematu.Length - 1);
            var saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = "Pliki schematów|*.impsch";
            saveFileDialog1.Title = "Zapisz schemat importu";
            saveFileDialog1.FileName = "Schemat importu " + nazwaWczytanegoPliku + ".impsch";
            Nullable<bool> result = saveFileDialog1.ShowDialog();
            if (result == true)
            {
                try
                {
                    System.IO.File.WriteAllText(saveFileDialog1.FileName, tekstSchematu);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Serialises the schema the same way as the save button does, writes it to a temporary
        /// file and parses it back into wczytanySchematDT, so the timer can reapply it after
        /// reloading the source. ZapisanoSchematLokalnie is false while this runs and set true at
        /// the end, even when writing or parsing failed.
        /// </summary>
        private void ZapiszSchematLokalnie()
        {
            ZapisanoSchematLokalnie = false;
            string tekstSchematu = "";
            for (int i = 0; i < wiersze.Count(); i++)
            {
                tekstSchematu += "\"" + wiersze.ElementAt(i).schemat.WybranePole + "\";";
            }

            tekstSchematu = tekstSchematu.Remove(tekstSchematu.Length - 1);

            try
            {
                System.IO.File.WriteAllText(Path.GetTempPath() + "//schematTEMP.txt", tekstSchematu);
                // Parsed with the same separator, quote and encoding as .impsch files, so
                // WczytajSchematNaDGV finds the field names in the first data row.
                wczytanySchematDT = GetDataTableFromCsv(Path.GetTempPath() + "//schematTEMP.txt", ';', '\"', "utf-8", false);

            }
            catch (Exception)
            {

            }
            ZapisanoSchematLokalnie = true;

        }

        /// <summary>
        /// Requires a loaded import file, because the schema is applied onto wiersze. Any read or
        /// parse error is shown in a message box.
        /// </summary>
        private void otworzSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze != null)
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Plik schematu importu |*.impsch",
                    FilterIndex = 1,
                    RestoreDirectory = true
                };

                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        if (openFileDialog.FileName != null)
                        {
                            wczytanySchematDT = GetDataTableFromCsv(openFileDialog.FileName, ';', '\"', "utf-8", false);
                            WczytajSchematNaDGV();
                        }

                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Musisz wczytać plik, który chcesz importować");
            }
        }

        /// <summary>
        /// Applies wczytanySchematDT onto the grid rows by column position. When the column count
        /// differs from the row count, the user is asked whether to continue, but only if
        /// wyswietlajBledy is true; the timer passes false and the schema is applied without
        /// asking. Extra schema columns are ignored, and rows without a schema column keep their
        /// field. For example, a 5-column schema on 3 rows sets only the first three.
        /// </summary>
        private void WczytajSchematNaDGV(bool wyswietlajBledy = true)
        {
            if (wczytanySchematDT != null)
            {

                int iloscKolumnSchematu = wczytanySchematDT.Columns.Count;
                bool doSchematu = true;
                if (wyswietlajBledy == true && iloscKolumnSchematu != wiersze.Count)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show($"Ilość kolumn w pliku importu i w pliku schematu się nie zgadza. Czy chcesz otworzyć ten schemat mimo to?", "Czy na pewno chcesz otworzyć?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        doSchematu = false;
                    }
                }
                if (doSchematu == true)
                {
                    for (int i = 0; i < iloscKolumnSchematu; i++)
                    {
                        if ((wiersze.Count > i) && (wczytanySchematDT.Columns.Count > i))
                        {
                            // Reads row 0, so the schema file must contain at least one line.
                            wiersze[i].schemat.WybranePole = wczytanySchematDT.Rows[0][i].ToString();
                        }

                    }
                    // Clearing and reassigning ItemsSource makes the grid rebuild its rows from
                    // wiersze, so the changed fields show.
                    dataGridView1.ItemsSource = null;
                    dataGridView1.ItemsSource = wiersze;
                }

            }
        }
        /// <summary>
        /// Resets every row to the first entry of ComboboxLista, or to null if the list is empty.
        /// </summary>
        private void wyczyscSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze != null)
            {
                for (int i = 0; i < wiersze.Count; i++)
                {
                    wiersze[i].schemat.WybranePole = ComboboxLista.FirstOrDefault();
                }
                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = wiersze;
            }
        }
        /// <summary>
        /// Opens the suggestion dialog modally and passes it nip and the add-on data.
        /// </summary>
        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            new ApiNexoDodatki.ZglosSugestieWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku(), "").ShowDialog();
        }

        /// <summary>
        /// Bug reports are refused while czyJestNowszaWersja is set, and the user is asked to
        /// update first.
        /// </summary>
        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (czyJestNowszaWersja)
            {
                System.Windows.MessageBox.Show("Przed zgłoszeniem błędu zaktualizuj program do najnowszej wersji", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                try
                {
                    new ApiNexoDodatki.ZglosBladWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku(), "").ShowDialog();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }
        }

        /// <summary>
        /// Rejects typed text containing any non-digit. Setting Handled to true stops the input
        /// from reaching the text box.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Starts automatic operations. It requires a loaded table with grid rows; otherwise it
        /// warns and unchecks the box. It saves the settings and converts the interval from minutes
        /// to seconds, so 15 gives 900. In web mode it downloads the file first and unchecks the
        /// box if that fails. CSV and TXT sources also need confirmed parse settings. TextChanged
        /// calls this handler with null arguments to restart the countdown.
        /// </summary>
        private void checkBoxAutoOperacje_Checked(object sender, RoutedEventArgs e)
        {
            if (dTable != null && dataGridView1.Items.Count > 0)
            {

                if (UI_Zaladowano == true)
                {
                    UI_ZapiszUstawienia();
                    ustawionoSekund = Convert.ToInt32(textBoxPowtarzajAutoCo.Text) * 60;
                    string sciezka = sciezkaTextBox.Text;
                    if (radioAdresWww.IsChecked == true)
                    {
                        try
                        {
                            sciezka = PobierzPlikZAdresuWww(sciezka);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Błąd podczas pobierania pliku:\n\n" + ex.Message, "Timer", MessageBoxButton.OK, MessageBoxImage.Error);
                            checkBoxAutoOperacje.IsChecked = false;
                            return;
                        }
                    }
                    if (File.Exists(sciezka))
                    {

                        if ((sciezka.ToLower().EndsWith("csv") || sciezka.ToLower().EndsWith("txt")) && !CsvUstawieniaPotwierdzone)
                        {
                            System.Windows.MessageBox.Show("Przed uruchomieniem timera wczytaj plik CSV i potwierdź jego ustawienia (separator, kodowanie).", "Wczytaj plik", MessageBoxButton.OK, MessageBoxImage.Warning);
                            checkBoxAutoOperacje.IsChecked = false;
                            return;
                        }
                        // Starts the timer only if it is stopped, and resets the elapsed count to
                        // zero with AutoReset on, so ticks repeat until it is disabled.
                        if (timerAutoOperacji.Enabled == false)
                        {
                            timerAutoOperacji.Enabled = true;
                            timerAutoOperacji_Sekund = 0;
                            timerAutoOperacji.AutoReset = true;
                        }
                    }
                    else
                    {
                        ileWyswietlonoRazyMsgBoxZTimera += 1;
                        if (ileWyswietlonoRazyMsgBoxZTimera < 2)
                        {
                            System.Windows.MessageBox.Show("Plik z podanej ścieżki nie istnieje. Wczytaj poprawny plik i zaznacz ponownie to pole.");
                            ileWyswietlonoRazyMsgBoxZTimera = 0;
                        }
                    }
                }

            }
            else
            {
                System.Windows.MessageBox.Show("Przed uruchomieniem timera należy wczytać plik i ustawić schemat wedle potrzeb.", "Wczytaj plik", MessageBoxButton.OK, MessageBoxImage.Warning);
                checkBoxAutoOperacje.IsChecked = false;
            }
        }

        /// <summary>
        /// Stops the countdown and saves the unchecked state, but only once loading has finished.
        /// </summary>
        private void checkBoxAutoOperacje_Unchecked(object sender, RoutedEventArgs e)
        {
            if (UI_Zaladowano == true)
            {
                UI_ZapiszUstawienia();
                timerAutoOperacji.Enabled = false;
            }
        }

        /// <summary>
        /// A "0" entry is replaced by "1", so the interval is at least one minute, and that
        /// assignment raises this handler again. While automatic operations are on, the timer is
        /// stopped and the Checked handler re-run, which restarts the count from zero with the new
        /// interval.
        /// </summary>
        private void textBoxPowtarzajAutoCo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBoxPowtarzajAutoCo.Text == "0")
            {
                textBoxPowtarzajAutoCo.Text = "1";
            }
            if (!string.IsNullOrWhiteSpace(textBoxPowtarzajAutoCo.Text))
            {
                if ((bool)checkBoxAutoOperacje.IsChecked)
                {
                    timerAutoOperacji.Enabled = false;
                    checkBoxAutoOperacje_Checked(null, null);
                }
                ustawionoSekund = Convert.ToInt32(textBoxPowtarzajAutoCo.Text) * 60;
            }
        }
        /// <summary>
        /// Runs on the System.Timers thread, so the selected operation is read from the UI through
        /// Dispatcher.Invoke. Each tick adds one to timerAutoOperacji_Sekund, which is compared
        /// with ustawionoSekund.
        /// </summary>
        private void timerAutoOperacji_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                string wybranyRodzajOperacji = "";
                Dispatcher.Invoke(new Action(() =>
                {
                    wybranyRodzajOperacji = comboBoxRodzajAutoOperacji.Text.ToString();
                }));

                timerAutoOperacji_Sekund++;

                if (ustawionoSekund <= timerAutoOperacji_Sekund)
                {
                    timerAutoOperacji_Sekund = 0;
                    // The timer is disabled before the run starts, so further ticks cannot start a
                    // second run. RunWorkerCompleted or the catch block below re-enables it.
                    timerAutoOperacji.Enabled = false;
                    _isTimerRun = true;

                    LogManager.InicjalizujLogowanieDoPliku("Timer");
                    LogManager.Zaloguj("--- timerAutoOperacji_Elapsed: Rozpoczęto tryb TIMERA ---");
                    // The current mapping is saved before the reload, so
                    // WczytajSchematNaDGV(false) can put it back after wczytajButton_Click.
                    ZapiszSchematLokalnie();

                    while (!ZapisanoSchematLokalnie)
                    {
                    }

                    // Work queued with BeginInvoke at the same priority runs in order, so the
                    // reload and schema restore run before the operation queued below.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        wczytajButton_Click(null, null);
                        WczytajSchematNaDGV(false);
                    }));

                    // The operation is chosen by the combo's displayed text. Text matching no case
                    // queues nothing.
                    switch (wybranyRodzajOperacji)
                    {
                        case "TYLKO IMPORT":
                            Dispatcher.BeginInvoke(new Action(() => importButton_Click(null, null)));
                            break;
                        case "TYLKO AKTUALIZACJA":
                            Dispatcher.BeginInvoke(new Action(() => updateButton_Click(null, null)));
                            break;
                        case "AKTUALIZACJA I IMPORT":
                            Dispatcher.BeginInvoke(new Action(() => updImpButton_Click(null, null)));
                            break;
                    }
                }

                // Shows the time remaining. For example, 900 set seconds and a count of 125 give
                // 775 seconds, displayed as "0d 00g 12m 55s". Right after a run starts the count
                // is 0, so the full interval is shown.
                TimeSpan pozostalyCzas = TimeSpan.FromSeconds(ustawionoSekund - timerAutoOperacji_Sekund);
                string czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s", pozostalyCzas.Days, pozostalyCzas.Hours, pozostalyCzas.Minutes, pozostalyCzas.Seconds);
                Dispatcher.BeginInvoke(new Action(() => labelPozostaloMinut.Content = czas));
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the run flag is cleared. The timer resumes if
                // the checkbox, read on the UI thread, is still checked.
                LogManager.Zaloguj($"BŁĄD KRYTYCZNY (timerAutoOperacji_Elapsed): {ex.Message}{Environment.NewLine}StackTrace: {ex.StackTrace}", true, ex);
                _isTimerRun = false;
                if (Dispatcher.Invoke(() => checkBoxAutoOperacje.IsChecked.Value))
                {
                    timerAutoOperacji.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Reloads the file when the user picks another sheet. Programmatic changes and pure
        /// deselections are ignored, so filling the combo does not trigger a reload.
        /// </summary>
        private void arkuszeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isProgrammaticChange || e.AddedItems.Count == 0)
            {
                return;
            }

            wczytajButton_Click(null, null);
        }

        /// <summary>
        /// Cancels every new-window request from the embedded browser and takes the browser's
        /// StatusText as the target. Only absolute http, https and mailto addresses are passed to
        /// the system's default handler.
        /// </summary>
        private void webBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            if (sender is System.Windows.Forms.WebBrowser wb)
            {
                e.Cancel = true;
                if (Uri.TryCreate(wb.StatusText, UriKind.Absolute, out Uri adres)
                    && (adres.Scheme == Uri.UriSchemeHttp || adres.Scheme == Uri.UriSchemeHttps || adres.Scheme == Uri.UriSchemeMailto))
                {
                    Process.Start(new ProcessStartInfo(adres.AbsoluteUri) { UseShellExecute = true });
                }
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
