/*
 * Handles the main window's startup, file loading and the combined update-or-import run. The
 * constructor opens the Sfera connection through UruchomSfere and wires three BackgroundWorkers to
 * shared progress and completion handlers. In batch mode it loads a profile and starts one worker
 * through TriggerBatchAction, which shuts the application down when that worker completes. After
 * the first render, kreatorWindow_ContentRendered checks demo, NIP and licence, then loads the UI
 * settings. Loading goes from przegladajButton_Click to wczytajButton_Click, which may download
 * the file first and then picks the CSV, XLS or XLSX reader by extension; updImpWorker_DoWork
 * walks dTable row by row.
 */
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.Product;
using Microsoft.Data.SqlClient;
using OfficeOpenXml;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GenericParsing;
using Nexo_Import_Towarow_XLS.Models;
using System.Windows.Documents;

#nullable disable
namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs on the worker thread and reports one WynikOperacji per dTable row through
        /// ReportProgress; the percentage is the zero-based index times 100 over the row count, so
        /// row index 3 of 10 reports 30. A row takes the model path when the schema uses
        /// Model-Symbol. Otherwise the item is looked up by the search key, then updated or added,
        /// saved, and only after a successful save given its prices.
        /// </summary>
        private void updImpWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The searcher gets the connection and the update-and-import mode once, before the
            // loop, and every row below relies on both.
            Wyszukiwacz.Ustaw(sfera);
            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.AktualizacjaIImport;
            for (int i = 0; i < dTable.Rows.Count; i++)
            {
                // Cancellation is checked only between rows, so the current row always finishes.
                // In demo mode indexes 0 to 4 are processed, which is at most five rows.
                if (updImpWorker.CancellationPending || (demo && i >= 5))
                    break;

                WynikOperacji wynik = new WynikOperacji();
                // The index is zero-based and the sheet's first row holds headers, so index 0 is
                // reported as spreadsheet row 2.
                wynik.WierszExcela = i + 2;
                IAsortyment towar = null;
                try
                {
                    // One schema field containing Model-Symbol sends the whole row through the
                    // model path instead of the plain item path.
                    if (SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-Symbol")))
                    {
                        // The model result is reported as its own progress entry, separate from
                        // the position result below.
                        WynikOperacji wynikModelu = Wyszukiwacz.Dodaj_Model(dTable.Rows[i], SchematImportu);
                        if (wynikModelu != null)
                        {
                            wynikModelu.WierszExcela = i + 2;
                            updImpWorker.ReportProgress(i * 100 / dTable.Rows.Count, wynikModelu);
                        }

                        WynikOperacji wynikPozycji = null;
                        // The position is added to the model only when there is no model result or
                        // that result does not ask for deletion.
                        if (wynikModelu == null || !wynikModelu.CzyUsunac)
                            wynikPozycji = Wyszukiwacz.Dodaj_DoModelu(dTable.Rows[i], SchematImportu);

                        if (wynikPozycji != null)
                        {
                            wynikPozycji.WierszExcela = i + 2;
                            updImpWorker.ReportProgress(i * 100 / dTable.Rows.Count, wynikPozycji);
                        }
                        // The model path has already reported its own results, so the final report
                        // for this row carries null and the row-number assignment below is
                        // skipped.
                        wynik = null;
                    }
                    else if (SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-")))
                    {
                        // Model fields without Model-Symbol are refused. The catch below turns
                        // this into an error entry for the row, and the loop goes on.
                        throw new Exception("Jeżeli wybrano pole dotyczące modelu, należy przy tym użyć pola \"Model-Symbol\"\n");
                    }
                    else
                    {
                        // Lookup exceptions are swallowed, so a failed lookup leaves towar null
                        // and the row goes down the add branch.
                        try
                        {
                            towar = WyszukajTowar(dTable.Rows[i], WyszukiwaczUstawienia.KluczWyszukiwania);
                        }
                        catch (Exception)
                        {
                        }

                        if (towar != null)
                        {
                            // AktualizujTowar receives the item by ref and returns a result whose
                            // CzyUsunac flag decides between deleting and saving.
                            WynikOperacji wynikAktualizacji = AktualizujTowar(ref towar, dTable.Rows[i]);
                            wynik.Symbol = towar.Dane.Symbol;
                            wynik.Nazwa = towar.Dane.Nazwa;
                            // When deletion is requested, pending changes are dropped first, then
                            // the item is deleted and disposed. Kit, material and price steps are
                            // skipped for it.
                            if (wynikAktualizacji.CzyUsunac)
                            {
                                towar.WycofajZmiany();
                                towar.Usun();
                                towar.Dispose();
                                wynik.Status = EStatusOperacji.Usunieto;
                            }
                            else
                            {
                                // Sub-operation errors, then kit and material errors, are appended
                                // as text. Kit and material run before Zapisz because they change
                                // the object that gets saved.
                                wynik.DodajBledyPodOperacji(wynikAktualizacji);
                                wynik.Bledy += DodajDoKompletu(ref towar, dTable.Rows[i]);
                                wynik.Bledy += DodajJakoMaterial(ref towar, dTable.Rows[i]);
                                // Zapisz returns false on a failed save; the item's own error list
                                // is then read in the else branch.
                                if (towar.Zapisz())
                                {
                                    wynik.Status = EStatusOperacji.Zaktualizowano;
                                    // Prices are written only after the save succeeds, using the
                                    // item's price positions materialised into a list.
                                    List<PozycjaCennika> pozycje = towar.Dane.PozycjeCennika.ToList();
                                    wynik.Bledy += DodajCeny(towar.Dane, pozycje, dTable.Rows[i]);
                                    towar.Dispose();
                                }
                                else
                                {
                                    // The item's errors are appended to the text gathered so far.
                                    // towar is disposed and set to null before the throw, so the
                                    // catch below neither reads its errors again nor disposes it
                                    // twice.
                                    Rozszerzenia.WypiszBledy(towar);
                                    wynik.Bledy += Rozszerzenia.getBledy();
                                    towar.Dispose();
                                    towar = null;
                                    throw new Exception(wynik.Bledy);
                                }
                            }
                        }
                        else
                        {
                            // DodajTowar fills towar through ref; its symbol and name are read
                            // right after, so the result row is named even when the save later
                            // fails.
                            wynik.DodajBledyPodOperacji(DodajTowar(ref towar, dTable.Rows[i]));
                            wynik.Symbol = towar.Dane.Symbol;
                            wynik.Nazwa = towar.Dane.Nazwa;
                            wynik.Bledy += DodajDoKompletu(ref towar, dTable.Rows[i]);
                            wynik.Bledy += DodajJakoMaterial(ref towar, dTable.Rows[i]);
                            if (towar.Zapisz())
                            {
                                // Prices for a new item follow the same rule as in the update
                                // path: only after a successful save.
                                wynik.Status = EStatusOperacji.Dodano;
                                List<PozycjaCennika> pozycje = towar.Dane.PozycjeCennika.ToList();
                                wynik.Bledy += DodajCeny(towar.Dane, pozycje, dTable.Rows[i]);
                                towar.Dispose();
                            }
                            else
                            {
                                Rozszerzenia.WypiszBledy(towar);
                                // Here the errors are appended to text from DodajTowar and the kit
                                // and material steps, as in the update path.
                                wynik.Bledy += Rozszerzenia.getBledy();
                                towar.Dispose();
                                towar = null;
                                // The exception carries all text gathered for the row. The catch
                                // replaces Bledy with that message, and the row is marked as an
                                // error.
                                throw new Exception(wynik.Bledy);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rows that fail before a name is known get a placeholder, so the result list
                    // still shows an entry for them.
                    if (string.IsNullOrEmpty(wynik.Nazwa))
                        wynik.Nazwa = "(---)";

                    // If the item object is still alive, its validation errors are added after the
                    // exception message; otherwise only the message is kept.
                    if (towar != null)
                    {
                        Rozszerzenia.WypiszBledy(towar);
                        wynik.Bledy = ex.Message + "\n" + Rozszerzenia.getBledy();
                    }
                    else
                    {
                        wynik.Bledy = ex.Message;
                    }
                    wynik.Status = EStatusOperacji.Blad;
                    if (towar != null)
                        towar.Dispose();
                    // The shared Rozszerzenia.bledy field is reset after every failed row.
                    Rozszerzenia.bledy = null;
                }
                finally
                {
                    // Temporary images are removed after every row, whether it succeeded or
                    // failed.
                    Wyszukiwacz.UsunZdjeciaTemp();
                }

                if (wynik != null)
                    wynik.WierszExcela = i + 2;
                // This is the per-row report for the plain item path; in the model path wynik is
                // null here.
                updImpWorker.ReportProgress(i * 100 / dTable.Rows.Count, wynik);
            }
            // A full collection runs after the loop, once all per-row objects have been disposed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Tabela z załadowanymi danymi z Excela.
        /// </summary>
        private DataTable dTable = new DataTable();

        /// <summary>
        /// Lista nazw pól do wyboru w schemacie (pozycje list rozwijanych w siatce).
        /// </summary>
        private List<string> ComboboxLista = new List<string>();
        /// <summary>
        /// Fixed array of 350 schema slots.
        /// </summary>
        private string[] schemat = new string[350];
        private List<string> ceny = new List<string>();
        private string nazwaWczytanegoPliku = "";
        /// <summary>
        /// Overwritten by the constructor argument; it is later used for the NIP check and the
        /// usage log.
        /// </summary>
        private string nip = "demo";
        /// <summary>
        /// Each of the three workers runs one action: import, update, or update-and-import.
        /// </summary>
        private BackgroundWorker importWorker = new BackgroundWorker();
        private BackgroundWorker updateWorker = new BackgroundWorker();
        private BackgroundWorker updImpWorker = new BackgroundWorker();
        private SmtpSettingsManager smtpSettingsManager = new SmtpSettingsManager();
        public List<DGVRow> wiersze { get; set; }
        /// <summary>
        /// Interactive only when the window runs neither a batch action nor a timer-triggered run;
        /// message boxes and similar prompts depend on this.
        /// </summary>
        private bool IsInteractiveMode
        {
            get { return !_isBatchMode && !_isTimerRun; }
        }
        private ObservableCollection<ProfilUstawien> ListaProfili = new ObservableCollection<ProfilUstawien>();

        /// <summary>
        /// Order matters here: sfera must exist before anything that uses it, such as the usage
        /// log, the NIP check after rendering, and the batch action at the end.
        /// </summary>
        public MainWindow(bool demo, string nip, string nazwaPodmiotu = "", string wersjaNexo = "", string batchProfileName = null, string batchAction = null)
        {
            InitializeComponent();
            labelWersja.Text = "Wersja: " + UstawieniaGlobalne.Wersja;
            // UruchomSfere throws on connection or login failure, so the window is never built
            // without a working connection.
            sfera = UruchomSfere(DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.LoginNexo, DanePolaczeniaZeStartu.HasloNexo, DanePolaczeniaZeStartu.Autentykacja, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword);
            this.demo = demo;
            this.nip = nip;

            // Inicjalizacja importWorkera - dodawanie towarów
            this.importWorker.DoWork += new DoWorkEventHandler(importWorker_DoWork);
            // All three workers share the same completion and progress handlers; batch mode adds
            // an extra completion handler per action.
            this.importWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GenericWorker_RunWorkerCompleted);
            this.importWorker.ProgressChanged += new ProgressChangedEventHandler(this.GenericWorker_ProgressChanged);
            this.importWorker.WorkerReportsProgress = true;
            this.importWorker.WorkerSupportsCancellation = true;

            // Inicjalizacja updateWorker - aktualizacja towarów
            this.updateWorker.DoWork += new DoWorkEventHandler(this.updateWorker_DoWork);
            this.updateWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GenericWorker_RunWorkerCompleted);
            this.updateWorker.ProgressChanged += new ProgressChangedEventHandler(this.GenericWorker_ProgressChanged);
            this.updateWorker.WorkerReportsProgress = true;
            this.updateWorker.WorkerSupportsCancellation = true;

            // Inicjalizacja updImpWorker - aktualizacja i import towarów
            this.updImpWorker.DoWork += new DoWorkEventHandler(this.updImpWorker_DoWork);
            this.updImpWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GenericWorker_RunWorkerCompleted);
            this.updImpWorker.ProgressChanged += new ProgressChangedEventHandler(this.GenericWorker_ProgressChanged);
            this.updImpWorker.WorkerReportsProgress = true;
            this.updImpWorker.WorkerSupportsCancellation = true;

            // The auto-operation timer's handler is attached once, here.
            timerAutoOperacji.Elapsed += timerAutoOperacji_Elapsed;

            //Sprawdzenie czy nowsza wersja
            if (UstawieniaGlobalne.InfoOWersji != null && UstawieniaGlobalne.InfoOWersji[0] != null)
            {
                try
                {
                    // Versions are compared part by part, so "1.3.0" is newer than "1.2.10".
                    Version tenVer = Version.Parse(UstawieniaGlobalne.Wersja);
                    Version newVer = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);
                    // Equal versions turn the label green; an older local version turns it red and
                    // names the newer one. A local version newer than the reported one leaves the
                    // label unchanged, and parse failures are ignored.
                    if (newVer == tenVer)
                    {
                        labelWersja.Foreground = Brushes.DarkGreen;
                    }
                    else if (tenVer < newVer)
                    {
                        labelWersja.Foreground = Brushes.DarkRed;
                        labelWersja.Text += " (jest już " + UstawieniaGlobalne.InfoOWersji[0] + ")";
                        czyJestNowszaWersja = true;
                    }
                }
                catch
                {
                }
            }

            // info o binarce nexo
            try
            {
                // Appends the company name and product version from the start parameters to the
                // window title.
                this.Title += " (" + nazwaPodmiotu + ", wersja: " + wersjaNexo + ")";
            }
            catch (Exception exception)
            {
            }

            // Zapisujemy parametry wsadowe
            _batchProfileName = batchProfileName;
            _batchAction = batchAction;
            // Batch mode depends only on the action. A profile name without an action opens the
            // window normally.
            _isBatchMode = !string.IsNullOrEmpty(_batchAction);

            if (_isBatchMode)
            {
                // Dostosuj okno do trybu wsadowego - zminimalizowane, ale widoczne w pasku zadań
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = true;
            }

            // The usage log is sent on the thread pool without waiting, and WyslijLog swallows its
            // own failures.
            Task.Run(async () => await WyslijLog());
            if (_isBatchMode)
            {
                try
                {
                    // In batch mode the profile manager is set up here, before the profile is
                    // loaded. Interactive runs set it up after the first render.
                    InicjalizujMenadzerProfili();

                    if (!string.IsNullOrEmpty(_batchProfileName))
                    {
                        LoadProfileByName(_batchProfileName);
                    }
                    else
                    {
                        // Jeśli nie podano profilu, wczytaj domyślne ustawienia z UI
                        wczytajButton_Click(null, null);
                    }
                    // The action starts from inside the constructor, before the window is shown;
                    // exceptions above propagate to whoever creates the window.
                    TriggerBatchAction(_batchAction);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Runs after the first render. It applies links, handles demo mode or the NIP and licence
        /// checks, and then loads the saved UI settings.
        /// </summary>
        private void kreatorWindow_ContentRendered(object sender, EventArgs e)
        {
            // Przypisanie linków z UstawieniaGlobalne
            try
            {
                if (hyperlinkPobierz != null)
                    hyperlinkPobierz.NavigateUri = new Uri(UstawieniaGlobalne.LinkPobierz);
            }
            catch { /* ignoruj jeśli Hyperlink nie jest jeszcze zainicjalizowany */ }

            // Sprawdzenie licencji / demo
            if (demo)
            {
                if (!_isBatchMode)
                    MessageBox.Show("Program działa w wersji demo. \n\nTo znaczy, że można importować / aktualizować do 5 towarów. \nJeśli chcesz skorzystać z pełnej funkcjonalności musisz zakupić licencję.", "Wersja demo", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    LogManager.Zaloguj("Program działa w wersji demo.", false, null);

                kupLabel.Visibility = Visibility.Visible;
                try
                {
                    if (hyperlinkKup != null)
                        hyperlinkKup.NavigateUri = new Uri(UstawieniaGlobalne.LinkKup);
                    if (runKupText != null)
                        runKupText.Text = "Kup pełną wersję";
                }
                catch { }
            }
            else
            {
                // Dashes are stripped here, and czyNipPoprawny also strips spaces before
                // comparing.
                nip = nip.Replace("-", "");
                if (!czyNipPoprawny(nip))
                {
                    if (!_isBatchMode)
                        MessageBox.Show("Podany NIP nie odpowiada numerowi NIP wybranego podmiotu w Subiekcie nexo. Sprawdź poprawność numeru NIP. \n\nAby skorzystaj z wersji demonstracyjnej wpisz \"demo\" w pola NIP i Klucz.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                    else
                        throw new Exception("Podany NIP przy uruchomieniu nie odpowiada numerowi NIP wybranego podmiotu w Subiekta nexo PRO. Sprawdź poprawność numeru NIP.");
                    // After a NIP mismatch, an interactive run shows the message and then ends the
                    // process. A batch run throws before reaching this line.
                    Environment.Exit(0);
                }

                // A failed licence check only switches the purchase link to the other offer; it
                // does not stop the program.
                if (!SprawdzLicencjeAllIn(false, false))
                {
                    kupLabel.Visibility = Visibility.Visible;
                    try
                    {
                        if (hyperlinkKup != null)
                            hyperlinkKup.NavigateUri = new Uri(UstawieniaGlobalne.LinkAllInclusive);
                        if (runKupText != null)
                            runKupText.Text = "Sprawdź All Inclusive";
                    }
                    catch { }
                }
            }

            // UI_Zaladowano is set only after the settings are loaded into the controls. Handlers
            // that check it are then not triggered by the loading itself, so the web-address mode
            // read from the settings is applied to the path box and button here.
            UI_WczytajUstawienia();
            UI_Zaladowano = true;
            if (radioAdresWww.IsChecked == true) radioAdresWww_Checked(null, null);
            // Called again for interactive runs; batch runs already called it in the constructor.
            InicjalizujMenadzerProfili();
        }

        /// <summary>
        /// Uruchamia akcję wsadową (import / update / updimp) na podstawie nazwy przekazanej z trybu wsadowego.
        /// Po zakończeniu wątku roboczego wywołuje System.Windows.Application.Current.Shutdown()
        /// podłączając się do RunWorkerCompleted przed wystartowaniem wątku.
        /// </summary>
        private void TriggerBatchAction(string action)
        {
            if (string.IsNullOrEmpty(action))
                return;

            // Refuses to start if any of the three workers is busy, so only one action runs at a
            // time.
            if (importWorker.IsBusy || updateWorker.IsBusy || updImpWorker.IsBusy)
            {
                throw new Exception("Nie można uruchomić akcji wsadowej, ponieważ inny proces jest już uruchomiony.");
               
            }

            // Handler który:
            // 1) odczyta ewentualny błąd z RunnerCompletedEventArgs
            // 2) wywoła System.Windows.Application.Current.Shutdown() aby zamknąć aplikację wsadowo
            RunWorkerCompletedEventHandler shutdownHandler = null;
            // Runs on completion of the chosen worker: it logs the outcome, closes the file log,
            // and then shuts the application down.
            shutdownHandler = (s, e) =>
            {
                if (e.Error != null)
                {
                    var msg = $"Błąd krytyczny podczas wykonywania akcji '{action}'.\n\n" +
                              $"Błąd: {e.Error.Message}\n\n" +
                              $"StackTrace:\n{e.Error.StackTrace}";

                    // Errors are also written to batch_worker_error.log in the data folder, with
                    // message and stack trace, before logging.
                    File.WriteAllText(Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_worker_error.log"), msg);
                    LogManager.Zaloguj("Błąd w wątku roboczym: " + e.Error.Message, true, e.Error);
                }
                else if (e.Cancelled)
                {
                    LogManager.Zaloguj("Operacja wsadowa została anulowana.", false, null);
                }
                else
                {
                    LogManager.Zaloguj("Operacja wsadowa zakończyła się pomyślnie.", false, null);
                }
                // The file log is closed before Shutdown, so the final outcome line is written.
                LogManager.ZakonczLogowanieDoPliku();
                if (System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Shutdown();
            };

            // The action is matched case-insensitively, so "UpdImp" selects the update-and-import
            // worker.
            switch (action.ToLower())
            {
                case "import":
                    // The shutdown handler is attached before the button handler starts the
                    // worker, so a fast completion cannot be missed.
                    importWorker.RunWorkerCompleted += shutdownHandler;
                    importButton_Click(null, null);
                    break;

                case "update":
                    updateWorker.RunWorkerCompleted += shutdownHandler;
                    updateButton_Click(null, null);
                    break;

                case "updimp":
                    updImpWorker.RunWorkerCompleted += shutdownHandler;
                    updImpButton_Click(null, null);
                    break;

                default:
                    throw new Exception("Nierozpoznana akcja wsadowa: '" + action + "'. Dozwolone wartości: import, update, updimp.");
            }
        }

       

        /// <summary>
        /// Gets the public IP from the API, falling back to the first local IPv4 address. It then
        /// sends the add-on symbol, NIP, version, IP, host name and database name; any failure in
        /// the second part is ignored.
        /// </summary>
        private async Task WyslijLog()
        {
            string ipAdress = "nie pobrano";
            try
            {
                ipAdress = UstawieniaGlobalne.ApiZenrilor.GetPublicIP();
            }
            catch
            {
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipAdress = ip.ToString();
                        break;
                    }
                }
            }
            try
            {
                string nazwaKomputera;
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                nazwaKomputera = host.HostName;
                string nazwaFirmy = sfera.PodajPolaczenie().Database;
                try
                {
                    string NIP_podmiotu = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>()
                       .ZnajdzMojaFirme().Dane.NIPSformatowany;
                    // When the company's formatted NIP differs from the NIP given at start, it is
                    // appended to the database name in parentheses.
                    if (NIP_podmiotu != nip)
                        nazwaFirmy = nazwaFirmy + "(" + NIP_podmiotu + ")";
                }
                catch
                {

                }


                UstawieniaGlobalne.ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, this.nip, UstawieniaGlobalne.Wersja, ipAdress, nazwaKomputera, nazwaFirmy);
            }
            catch { }
        }

        /// <summary>
        /// Closes and disposes the connection and the Excel connection, then ends the process with
        /// Environment.Exit, which also stops any running worker.
        /// </summary>
        private void kreatorWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (sfera != null)
                {
                    sfera.PodajPolaczenie().Close();
                    sfera.Dispose();
                }
            }
            catch
            {
            }
            if (excelConn != null)
                excelConn.Dispose();
            Environment.Exit(0);
        }

        /// <summary>
        /// After spaces and dashes are removed, the given value only has to occur inside the
        /// company's NIP or EU NIP. For example, 1234567890 matches an EU NIP of PL1234567890.
        /// </summary>
        bool czyNipPoprawny(string nip)
        {
            InsERT.Moria.Klienci.IPodmioty podmiotManager = this.sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            nip = nip.Replace(" ", "").Replace("-", "").ToString();

            InsERT.Moria.Klienci.IMojaFirma mojaFirma = podmiotManager.ZnajdzMojaFirme();
            if (mojaFirma.Dane.NIP.Contains(nip) || mojaFirma.Dane.NIPUE.Contains(nip))
                return true;
            return false;
        }

        /// <summary>
        /// Static, so each call overwrites the shared manager fields set at the end. With
        /// autentykacja true the connection uses integrated authentication; otherwise it uses the
        /// given SQL login. The password check and operator login each throw their own exception.
        /// </summary>
        public static Uchwyt UruchomSfere(string serwer, string baza, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
        {
            DanePolaczenia dp;
            Uchwyt uchwytSfery;
            try
            {
                if (autentykacja == true)
                {
                    dp = DanePolaczenia.Jawne(serwer, baza);
                }
                else
                {
                    dp = DanePolaczenia.Jawne(serwer, baza, false, user, pass);
                }
                MenedzerPolaczen menedzer_polaczen = new MenedzerPolaczen();
                uchwytSfery = menedzer_polaczen.Polacz(dp, ProductId.Subiekt); // ustawienie daych połączenia z bazą danych
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd uruchamiania nexo:" + ex.Message);
            }

            // The password is checked first, so a wrong password is told apart from a login that
            // fails for another reason, such as the operator limit.
            bool pass_ok = uchwytSfery.SprawdzHaslo(login, loginPass);
            if (!pass_ok) // sprawdza czy dane zostały wpisane poprawnie, jeśli nie - zgłasza wyjątek.
                throw new ArgumentException("Nieprawidłowa nazwa lub hasło użytkownika do nexo.");

            bool loggedIn = uchwytSfery.ZalogujOperatora(login, loginPass); // próba zalogowania z tymi samymi danymi co do sfery.
            if (!loggedIn)
                throw new ArgumentException("Nie udało się zalogować mimo poprawnego hasła.\n\nByć może przekroczono liczbę stanowisk.");

            // These managers are taken from the new connection and shared with the rest of the
            // window; they are valid only while this connection stays open.
            managerAsor = uchwytSfery.PodajObiektTypu<IAsortymenty>();
            managerRodzajuAsortymentu = uchwytSfery.PodajObiektTypu<IRodzajeAsortymentu>();
            managerCenniki = uchwytSfery.PodajObiektTypu<ICenniki>();
            managerPozCen = uchwytSfery.PodajObiektTypu<IPozycjeCennika>();
            prostePolaWlasne = uchwytSfery.PodajObiektTypu<InsERT.Moria.PolaWlasne2.IProstePolaWlasne>();
            szablony = uchwytSfery.PodajObiektTypu<ISzablonyAsortymentu>();
            return uchwytSfery;
        }
    
        /// <summary>
        /// In disk mode a file dialog picks the path and loading starts at once. In web mode the
        /// text box already holds the address and loading starts directly.
        /// </summary>
        private void przegladajButton_Click(object sender, RoutedEventArgs e)
        {
            Stream myStream = null;
            try
            {
                if (radioDysk.IsChecked == true)
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = "Wszystkie dostępne |*.xlsx;*.xls;*.csv; | Skoroszyt Excel (*.xlsx)|*.xlsx| Skoroszyt Excel 97-2003 (*.xls)|*.xls| Pliki CSV (*.csv)|*.csv";
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.RestoreDirectory = true;
                    if (openFileDialog.ShowDialog() == true)
                    {
                        try
                        {
                            sciezkaTextBox.Text = openFileDialog.FileName;
                            // SafeFileName holds only the file name, without its folder.
                            nazwaWczytanegoPliku = openFileDialog.SafeFileName;
                            wczytajButton.IsEnabled = true;

                            // The stream only confirms that the file can be opened, and is closed
                            // at once. Loading rereads the file by path from sciezkaTextBox.
                            if ((myStream = openFileDialog.OpenFile()) != null)
                            {
                                myStream.Close();
                                arkuszeCombo.Items.Clear();
                                // The real sender is passed on, so wczytajButton_Click treats this
                                // as interactive and shows message boxes.
                                wczytajButton_Click(sender, e);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    arkuszeCombo.Items.Clear();
                    wczytajButton_Click(sender, e);
                }
            }
            catch (Exception ep)
            {
                // Cleanup after an outer failure; myStream may still be null here, and that case
                // is caught and ignored.
                try
                {
                    myStream.Close();
                    myStream.Dispose();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// A null sender marks a programmatic call, as in batch mode. Errors are then rethrown with
        /// context instead of shown in a message box.
        /// </summary>
        private void wczytajButton_Click(object sender, RoutedEventArgs e)
        {
            bool wyswietlajMessageBox = sender != null;
            try
            {
                string koncowa_sciezka = sciezkaTextBox.Text;

                // The field lists are regenerated before every load.
                GenerujListy();

                if (radioAdresWww.IsChecked == true)
                {
                    try
                    {
                        // In web mode the address is replaced by the path of the downloaded
                        // temporary file, and loading continues from that file.
                        koncowa_sciezka = PobierzPlikZAdresuWww(koncowa_sciezka);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas pobierania pliku:\n\n" + ex.Message);
                    }
                }

                // The checks look at how the path ends. A name ending in xlsx does not end in xls,
                // so the XLS and XLSX branches never overlap.
                bool isCsv = koncowa_sciezka.ToLower().EndsWith("csv") || koncowa_sciezka.ToLower().EndsWith("txt");
                // Jeśli plik nie jest CSV/TXT, a flaga jest true, zresetuj ją — przy następnym pliku dialog się otworzy ponownie
                if (!isCsv)
                    CsvUstawieniaPotwierdzone = false;

                if (isCsv)
                {

                    wczytajCSV(koncowa_sciezka, wyswietlajMessageBox);
                }
                else if (koncowa_sciezka.ToLower().EndsWith("xls"))
                {

                    wczytajXLS(koncowa_sciezka, wyswietlajMessageBox);
                }
                else if (koncowa_sciezka.ToLower().EndsWith("xlsx"))
                {

                    wczytajXLSX(koncowa_sciezka, wyswietlajMessageBox);
                }
                else
                {
                    throw new Exception("Nierozpoznany typ pliku. Obsługiwane są pliki XLSX, XLS, CSV i TXT.");
                }

                // Plik załadowany — można zapisywać schemat
                zapiszSchematButton.IsEnabled = true;
       
                // The schema buttons are enabled only after a load succeeds; any exception above
                // skips them.
                otworzSchematButton.IsEnabled = true;
            }
            catch (Exception ep)
            {
                if (sender != null)
                    MessageBox.Show(ep.Message);
                else
                    throw new Exception("Błąd ładowania pliku: " + ep.Message, ep);
            }
        }

        /// <summary>
        /// Pobiera plik z podanego adresu WWW i zwraca ścieżkę do zapisanego pliku tymczasowego.
        /// Obsługuje bezpośrednie linki do plików (np. https://*.blob.core.windows.net/.../file.xlsx, https://drive.google.com/uc?export=download&id=... lub odpowiedników OneDrive).
        /// Rozszerzenie pliku jest ustalane kolejno z adresu URL, z nagłówka Content-Disposition, lub na podstawie nagłówka Content-Type.
        /// </summary>
        private string PobierzPlikZAdresuWww(string adres)
        {
            // An invalid or relative address throws here, and wczytajButton_Click wraps the
            // message.
            Uri uri = new Uri(adres);

            // 1. Rozszerzenie z adresu URL (ostatni segment ścieżki)
            string rozszerzenie = Path.GetExtension(uri.AbsolutePath);

            // 2. Parametry typu pliku w query string (np. ?format=csv, ?output=csv, ?exportFormat=xlsx)
            //    Arkusze Google lubią nie mieć rozszerzenia w ścieżce, oddając wszystko w parametrze format.
            if (string.IsNullOrEmpty(rozszerzenie))
            {
                // A query such as ?output=CSV gives the extension .csv; the value is lowercased.
                Match fmt = Regex.Match(uri.Query, @"[?&](?:format|output|exportFormat)=([A-Za-z0-9]+)", RegexOptions.IgnoreCase);
                if (fmt.Success)
                    rozszerzenie = "." + fmt.Groups[1].Value.ToLower();
            }

            // Plik tymczasowy o znanej nazwie — żeby parametry nie trafiły do rozszerzenia
            string tempPath = Path.Combine(Path.GetTempPath(), "imp_temp_file" + (string.IsNullOrEmpty(rozszerzenie) ? ".tmp" : rozszerzenie));

            // Stays empty when the server sends no Content-Type, so none of the checks below
            // match.
            string contentType = "";
            using (WebClient wc = new WebClient())
            {
                // The download always overwrites the same temporary file name, so each load
                // replaces the previous download.
                wc.DownloadFile(uri, tempPath);

                if (wc.ResponseHeaders != null)
                {
                    contentType = (wc.ResponseHeaders["Content-Type"] ?? "").ToLower();

                    if (string.IsNullOrEmpty(rozszerzenie))
                    {
                        // 3. Rozszerzenie z nagłówka Content-Disposition (działa też dla downloadu z Dysku Google)
                        Match m = Regex.Match(wc.ResponseHeaders["Content-Disposition"] ?? "", @"filename\*?=(?:UTF-8'')?""?([^"";]+)", RegexOptions.IgnoreCase);
                        // A header such as attachment; filename="data.xlsx" gives .xlsx;
                        // percent-encoded names are unescaped first.
                        if (m.Success)
                            rozszerzenie = Path.GetExtension(Uri.UnescapeDataString(m.Groups[1].Value.Trim()));
                    }
                }
            }

            // 4. Rozszerzenie wywnioskowane z Content-Type (gdy serwer zwraca plik bez rozszerzenia w nazwie)
            if (string.IsNullOrEmpty(rozszerzenie))
            {
                // text/csv is checked before text/plain; spreadsheetml matches the XLSX content
                // type.
                if (contentType.Contains("text/csv"))
                    rozszerzenie = ".csv";
                else if (contentType.Contains("text/plain"))
                    rozszerzenie = ".txt";
                else if (contentType.Contains("spreadsheetml"))
                    rozszerzenie = ".xlsx";
                else if (contentType.Contains("application/vnd.ms-excel"))
                    rozszerzenie = ".xls";
            }

            // Pobrany plik to strona HTML zamiast danych (np. logowanie, 404, zwykły link Arkuszy bez /export?format=csv)
            if (contentType.Contains("text/html"))
                throw new Exception("Pod podanym adresem znajduje się strona WWW, a nie plik z danymi.\n\nArkusze Google: użyj Plik → Udostępnij → Opublikuj w internecie i wybierz format CSV.\nDysk Google: plik musi być udostępniony dla każdego z linkiem, a adres w postaci\nhttps://drive.google.com/uc?export=download&id=IDENTYFIKATOR_PLIKU");

            // Fails when none of the four sources gave an extension, even though the file has
            // already been downloaded.
            if (string.IsNullOrEmpty(rozszerzenie))
                throw new Exception("Nie udało się rozpoznać typu pliku pod podanym adresem. Obsługiwane są pliki XLSX, XLS, CSV i TXT.");

            rozszerzenie = rozszerzenie.ToLower();
            // If the extension was found only after download, the file is copied to a name with
            // that extension and the old one is deleted. For example, imp_temp_file.tmp becomes
            // imp_temp_file.csv. A URL extension such as .XLSX gives a path equal to tempPath
            // ignoring case, so no copy happens.
            string sciezka = Path.Combine(Path.GetTempPath(), "imp_temp_file" + rozszerzenie);
            if (!string.Equals(sciezka, tempPath, StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(tempPath, sciezka, true);
                try { File.Delete(tempPath); } catch { }
            }
            return sciezka;
        }

        /// <summary>
        /// Konwersja widoku XLSX na tabelę danych DataTable
        /// </summary>
        private DataTable WorksheetToDataTable(ExcelWorksheet oSheet)
        {
            // Dimension covers the used range of the sheet. Row 1 becomes the column names, and
            // every later row becomes a data row of strings.
            int rowCount = oSheet.Dimension.End.Row;
            int colCount = oSheet.Dimension.End.Column;
            // The suffix counter is shared by all columns. Headers Cena, Cena, Cena, Ilosc, Ilosc
            // become Cena, Cena_2, Cena_3, Ilosc, Ilosc_4.
            int naglowki_dubel = 1;
            DataTable dt = new DataTable(oSheet.Name);
            DataRow dr = null;

            for (int i = 1; i <= rowCount; i++)
            {
                // The data row is created before the column loop, and cells are stored at
                // zero-based index j - 1.
                if (i > 1)
                    dr = dt.Rows.Add();

                for (int j = 1; j <= colCount; j++)
                {
                    if (i == 1)
                    {
                        if (oSheet.Cells[i, j].Value != null)
                        {
                            string nazwa_kolumny = oSheet.Cells[i, j].Value.ToString();
                            while (dt.Columns.Contains(nazwa_kolumny))
                            {
                                nazwa_kolumny = nazwa_kolumny.Replace("_" + naglowki_dubel, "") + "_" + ++naglowki_dubel;
                            }
                            dt.Columns.Add(nazwa_kolumny);
                        }
                        else
                        {
                            // An empty header cell still adds a column, so data cells keep their
                            // positions. DataTable gives a column added with an empty name a
                            // default name.
                            dt.Columns.Add("");
                        }
                    }
                    else //reszta wierszy jako "pozostałe" wartości
                    {
                        if (oSheet.Cells[i, j].Value != null)
                        {
                            dr[j - 1] = oSheet.Cells[i, j].Value.ToString();
                        }
                        else
                        {
                            // Empty cells are stored as empty strings rather than DBNull.
                            dr[j - 1] = "";
                        }
                    }
                }

                // Sheet row 120001 is still read before the break, so at most 120000 data rows are
                // loaded.
                if (i > 120000)
                    break;
            }
            return dt;
        }
    }
}
