/*
 * Imports a spreadsheet of goods into the ERP database from the main window. importButton_Click
 * checks the column mapping, the recognition key and the licence, then starts importWorker. It is
 * called with a real sender for a manual click, or with a null sender from code, which logs
 * instead of showing dialogs. importWorker_DoWork walks the rows of dTable, builds a WynikOperacji
 * for each, and passes it to the UI through ReportProgress. The handler and the worker share the
 * demo flag and the SchematImportu column mapping, and the handler sets both before RunWorkerAsync
 * starts.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Linq;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Net.Mail;
using System.Net.Security;
using System.Drawing;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;
using System.Windows.Forms.VisualStyles;
using InsERT.Moria.Sfera;
using System.Windows.Forms;
using InsERT.Moria.Asortymenty;
using System.Windows.Documents;
using System.Drawing.Drawing2D;
using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices.ComTypes;
using Color = System.Windows.Media.Color;
using static System.Net.Mime.MediaTypeNames;
using InsERT.Moria.DaneDomyslne;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        private bool isProgrammaticChange = false;
        string sciezkaDoProfili;
        OleDbConnection excelConn;
        /// <summary>
        /// Session handle given to Wyszukiwacz.Ustaw at the start of every import run.
        /// </summary>
        Uchwyt sfera;
        /// <summary>
        /// Set by the licence check in importButton_Click; while true, the worker processes at most
        /// the first five rows.
        /// </summary>
        bool demo;
        public bool bladSubiekta = false;
        /// <summary>
        /// In interactive mode it is disposed and replaced at the start of each import, so each run
        /// gets a fresh report.
        /// </summary>
        public RaportWindow raportWindow;
        bool czyJestNowszaWersja;
        bool userKliknalComboBoxDgv = false;

        private readonly string _batchProfileName;
        private readonly string _batchAction;
        /// <summary>
        /// In batch mode a failed start shuts the application down, and the auto-operation timer is
        /// never re-armed.
        /// </summary>
        private bool _isBatchMode = false;
        /// <summary>
        /// Cleared when an automatic import fails validation, before the timer is re-armed.
        /// </summary>
        private bool _isTimerRun = false;

        /// <summary>
        /// Checks that a name column is mapped, the recognition key and the licence before starting
        /// importWorker. Each failed check ends by calling rozpocznijTimerPonownie, so an automatic
        /// run gives control back to the timer.
        /// </summary>
        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            // A null sender means a timer or batch call: errors go to LogManager instead of
            // message boxes.
            bool isManualClick = sender != null;
            // Only acts for automatic, non-batch runs, and only turns the timer back on when auto
            // operations are checked and the timer is currently off.
            Action rozpocznijTimerPonownie = () =>
            {
                if (!isManualClick && !_isBatchMode)
                {
                    _isTimerRun = false;
                    if (checkBoxAutoOperacje.IsChecked.Value && !timerAutoOperacji.Enabled)
                    {
                        timerAutoOperacji.Enabled = true;
                        LogManager.Zaloguj("TIMER: Walidacja nie powiodła się (Import). Ponowne uruchamianie timera.");
                    }
                }
            };

            try
            {
                UI_ZapiszUstawienia();

                // A result other than true skips the import and only re-arms the timer.
                if (AktywneUstawienieDlaWszystkich(isManualClick) == true)
                {
                    // symbolIstnieje starts true, so only a column mapped to "Nazwa" or
                    // "Model-Nazwa" decides whether the import may start.
                    bool symbolIstnieje = true, nazwaIstnieje = false;
                    for (int i = 0; i < dTable.Columns.Count; i++)
                    {
                        // Copies each grid row's chosen field into schemat, so column i of dTable
                        // gets grid row i's mapping.
                        schemat[i] = (dataGridView1.Items[i] as DGVRow).schemat.WybranePole;
                        if (schemat[i] == "Symbol") symbolIstnieje = true;
                        else if (schemat[i] == "Nazwa") nazwaIstnieje = true;
                        else if (schemat[i] == "Model-Nazwa") nazwaIstnieje = true;

                        // Because symbolIstnieje is already true, the loop stops at the first
                        // column mapped to a name field.
                        if (symbolIstnieje && nazwaIstnieje) break; // Wychodzimy wcześnie jak mamy oba
                    }
                    bool kluczObecny = SprawdzCzyWybranoKluczRozpoznawaniaNaSchemacie();

                    if (symbolIstnieje && nazwaIstnieje)
                    {
                        PobierzUstawieniaZGUI(); // Odczytanie ustawień z GUI do obiektu Ustawienia
                        PobierzKluczRozpoznawania(); // Odczytanie klucza rozpoznawania z GUI

                        WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Import;

                        // Skipping existing goods needs the key column to find them. An automatic
                        // run throws here, so the catch block logs the error and handles the timer
                        // or batch shutdown.
                        if (WyszukiwaczUstawienia.NieImportujJesliIstnieje && !kluczObecny)
                        {
                            string msg = "Na schemacie nie wybrano pola, które zaznaczono w opcji \"Rozpoznaj towary według:\".";
                            if (isManualClick) { System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error); }
                            else { throw new Exception(msg); }
                            rozpocznijTimerPonownie();
                            return;
                        }

                        // The worker is started only if the schema passes SprawdzPolaSchematu and
                        // no import is already running.
                        if (SprawdzPolaSchematu(isManualClick) && !importWorker.IsBusy)
                        {
                            if (IsInteractiveMode)
                            {
                                raportWindow?.Dispose();
                                raportWindow = new RaportWindow();
                            }

                            pomyslnieLabel.Content = "0";
                            blednieLabel.Content = "0";

                            // The catch block calls ZmienStanUI(true), so the UI state set here is
                            // reversed if anything below throws.
                            ZmienStanUI(false);

                            // A failed licence check does not stop the import; it switches to demo
                            // mode, which the worker enforces by stopping after five rows.
                            if (UstawieniaGlobalne.CzyWaznaLicencja(nip) == true)
                            {
                                this.demo = false;
                                kupLabel.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                this.demo = true;
                                kupLabel.Visibility = Visibility.Visible;
                                string msg = "Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.";
                                if (isManualClick) { System.Windows.MessageBox.Show(msg, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error); }
                                else { LogManager.Zaloguj("OSTRZEZENIE_LICENCJI: " + msg.Replace("\n\n", " "), true); }
                            }

                            // Checked again because the licence query above can take time before
                            // the worker is started.
                            if (!importWorker.IsBusy)
                            {
                                // SchematImportu must be filled before RunWorkerAsync, because the
                                // worker reads it for every row.
                                PobierzSchematImportu();
                                if (!isManualClick) LogManager.Zaloguj("OPERACJA: Rozpoczęto TYLKO IMPORT.");
                                importWorker.RunWorkerAsync();
                            }
                        }
                        else
                        {
                            rozpocznijTimerPonownie();
                        }
                    }
                    else
                    {
                        string msg = "Nie wybrano wszystkich obowiązkowych pól: Nazwa Towaru.";
                        if (isManualClick) { System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error); }
                        else { LogManager.Zaloguj("BŁĄD_SCHEMATU: " + msg); }
                        rozpocznijTimerPonownie();
                    }
                }
                else
                {
                    rozpocznijTimerPonownie();
                }
            }
            catch (Exception ex)
            {
                // Restores the UI, reports the error in the manner chosen by isManualClick, and
                // re-arms the timer when that applies.
                ZmienStanUI(true);
                if (isManualClick) { System.Windows.MessageBox.Show("Błąd podczas uruchamiania:\n\n" + ex.Message, "Błąd uruchamiania", MessageBoxButton.OK, MessageBoxImage.Error); }
                else { LogManager.Zaloguj("BŁĄD KRYTYCZNY (importButton_Click): " + ex.Message, true); }
                rozpocznijTimerPonownie();

                // A batch run has no user to react, so any start failure ends the application.
                if (_isBatchMode)
                {
                    LogManager.Zaloguj("Zamykanie aplikacji z powodu błędu walidacji (Import) w trybie wsadowym.");
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread and reports each row as a WynikOperacji through
        /// ReportProgress. Model rows go through Wyszukiwacz.Dodaj_Model and Dodaj_DoModelu, and
        /// all other rows go through DodajTowar and the related helpers.
        /// </summary>
        private void importWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Wyszukiwacz.Ustaw(sfera);
            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Import;
            for (int i = 0; i < dTable.Rows.Count; i++)
            {
                // With demo set, indexes 0 to 4 are processed and the loop stops at i = 5.
                if (importWorker.CancellationPending || (demo && i >= 5)) { break; }
                WynikOperacji wynik = new WynikOperacji();
                // Row index 0 is reported as spreadsheet row 2; the same offset is used for every
                // result below.
                wynik.WierszExcela = i + 2;
                IAsortyment towar = null;
                try
                {
                    // Any column mapped to a field containing "Model-Symbol" turns on model mode,
                    // where each row gives a parent result and a variant result.
                    if (SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-Symbol")))
                    {
                        WynikOperacji macierzysty = Wyszukiwacz.Dodaj_Model(dTable.Rows[i], SchematImportu);
                        if (macierzysty != null)
                        {
                            macierzysty.WierszExcela = i + 2;
                            // Progress uses integer division, for example 200 rows and i = 50
                            // gives 25, and the last row gives 99.
                            importWorker.ReportProgress(i * 100 / dTable.Rows.Count, macierzysty);
                        }

                        WynikOperacji wariant = null;
                        // The variant is not added when the parent result is flagged CzyUsunac.
                        if (macierzysty == null || !macierzysty.CzyUsunac)
                        {
                            wariant = Wyszukiwacz.Dodaj_DoModelu(dTable.Rows[i], SchematImportu);
                        }
                        if (wariant != null)
                        {
                            wariant.WierszExcela = i + 2;
                            importWorker.ReportProgress(i * 100 / dTable.Rows.Count, wariant);
                        }
                        // Both results were already reported, so the report after the try sends
                        // null for this row.
                        wynik = null;
                    }
                    else if (SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-")))
                    {
                        // Reached only for schemas with a "Model-" field but no "Model-Symbol"
                        // field, so this always throws and the row is recorded as an error.
                        if (!SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-Symbol")))
                        {
                            throw new Exception("Jeżeli wybrano pole dotyczące modelu, należy przy tym użyć pola \"Model-Symbol\"\n");
                        }
                    }
                    else
                    {
                        if (WyszukiwaczUstawienia.NieImportujJesliIstnieje)
                        {
                            try
                            {
                                try
                                {
                                    // Lookup failures are swallowed, so an error during the search
                                    // counts as "not found" and the row is imported.
                                    towar = WyszukajTowar(dTable.Rows[i], WyszukiwaczUstawienia.KluczWyszukiwania);
                                }
                                catch (Exception) { }

                                if (towar != null)
                                {
                                    string symbol = towar.Dane.Symbol;
                                    towar.Dispose();
                                    towar = null;
                                    // The existing item is disposed before throwing, so the catch
                                    // block sees towar as null and records only this message.
                                    throw new Exception("Pominięto - asortyment (" + symbol + ") już istnieje");
                                }
                            }
                            catch (Exception exc)
                            {
                                // Rethrows with the message only, so the outer catch reports the
                                // text without the original exception type.
                                throw new Exception(exc.Message);
                            }
                        }
                        // DodajTowar fills towar by reference; the kit and material steps after it
                        // add their error text to wynik.Bledy.
                        wynik.DodajBledyPodOperacji(DodajTowar(ref towar, dTable.Rows[i]));
                        wynik.Symbol = towar.Dane.Symbol;
                        wynik.Nazwa = towar.Dane.Nazwa;
                        wynik.Bledy += DodajDoKompletu(ref towar, dTable.Rows[i]);
                        wynik.Bledy += DodajJakoMaterial(ref towar, dTable.Rows[i]);
                        // Prices are added only after a successful save, starting from the price
                        // list entries the saved item already has.
                        if (towar.Zapisz())
                        {
                            wynik.Status = EStatusOperacji.Dodano;
                            List<PozycjaCennika> ceny = towar.Dane.PozycjeCennika.ToList();
                            wynik.Bledy += DodajCeny(towar.Dane, ceny, dTable.Rows[i]);

                            if (towar != null)
                                towar.Dispose();
                        }
                        else
                        {
                            // WypiszBledy fills the shared buffer read by Rozszerzenia.getBledy,
                            // so that call must come after it.
                            towar.WypiszBledy();
                            wynik.Bledy += Rozszerzenia.getBledy();

                            if (towar != null)
                            {
                                towar.Dispose();
                                towar = null;
                            }

                            // towar was set to null before this throw, so the catch block uses
                            // exc.Message, which already holds the collected errors.
                            throw new Exception(wynik.Bledy);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // An empty or missing name is shown as "(---)" so the report row is never
                    // blank.
                    if (wynik.Nazwa == null || (wynik.Nazwa != null && wynik.Nazwa == ""))
                        wynik.Nazwa = "(---)";
                    if (towar != null)
                    {
                        towar.WypiszBledy();
                        // When the item is still alive, its validation errors are added after the
                        // exception message.
                        wynik.Bledy = exc.Message + "\n" + Rozszerzenia.getBledy();
                    }
                    else wynik.Bledy = exc.Message;
                    wynik.Status = EStatusOperacji.Blad;
                    if (towar != null)
                        towar.Dispose();
                    // Clears the shared error buffer so the next row does not inherit this row's
                    // messages.
                    Rozszerzenia.bledy = null;
                }
                finally
                {
                    // Runs for every row, whether it succeeded or failed, so temporary image files
                    // never pile up across rows.
                    Wyszukiwacz.UsunZdjeciaTemp();
                }

                if (wynik != null)
                {
                    wynik.WierszExcela = i + 2;
                }
                // Sent once per row, even when wynik is null in model mode.
                importWorker.ReportProgress(i * 100 / dTable.Rows.Count, wynik);
            }
            // Runs once after the loop ends, whether all rows were done, the run was cancelled or
            // demo stopped it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
