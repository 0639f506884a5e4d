/*
 * Loads and deletes saved import profiles, and starts two operations on goods from the loaded
 * spreadsheet: update only, and update with import. Loading a profile first checks the 'All In'
 * licence. It then copies the profile into the controls while isProgrammaticChange is set,
 * restores the CSV settings, reloads the file through wczytajButton_Click and applies the saved
 * field schema to the matching sheet. Both start handlers check the recognition key and the schema
 * on the UI thread, choose full or demo mode from the licence, and then start a BackgroundWorker.
 * updateWorker_DoWork walks dTable row by row and reports one result per row. A null sender marks
 * a call made from code rather than a click. In that case errors are logged or thrown instead of
 * shown, and a failed check restarts the timer.
 */
using InsERT.Moria.API;
using InsERT.Moria.Sfera;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Asortymenty;
using System.Windows;
using Application = System.Windows.Application;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        #region Metody
        /// <summary>
        /// Runs from the button and also from LoadProfileByName with null arguments. In batch mode
        /// every failure is logged and rethrown so the calling run stops. Interactively a failure
        /// shows a message and returns, and a failure while loading also clears the table, the row
        /// list, the grid and the sheet list.
        /// </summary>
        private void btnZaladujProfil_Click(object sender, RoutedEventArgs e)
        {
            bool licencjaAktywna = false;
            // An exception from the licence check is handled apart from a plain inactive licence:
            // it is reported as critical, and rethrown only in batch mode.
            try
            {
                licencjaAktywna = SprawdzLicencjeAllIn(_isBatchMode, _isBatchMode == false);
            }
            catch (Exception ex)
            {
                string msg = "Krytyczny błąd podczas weryfikacji licencji 'All In': " + ex.Message;
                if (_isBatchMode)
                {
                    LogManager.Zaloguj(msg, false);
                    throw; // W trybie wsadowym chcemy przerwać cały proces
                }
                else
                {
                    System.Windows.MessageBox.Show(msg, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                    return; // Zatrzymaj dalsze wykonywanie
                }
            }

            // With an inactive licence this method returns without a message of its own in
            // interactive mode. In batch mode it logs and throws, because the run cannot go on
            // without a loaded profile.
            if (!licencjaAktywna)
            {
                if (_isBatchMode)
                {
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY: Ładowanie profili (i tryb wsadowy) wymaga aktywnej licencji 'All In'.");
                    throw new Exception("BŁĄD KRYTYCZNY: Ładowanie profili (i tryb wsadowy) wymaga aktywnej licencji 'All In'.");
                }
                return;
            }

            if (listBoxProfile.SelectedItem is ProfilUstawien wybranyProfil)
            {
                // The flag lets change handlers that test it tell these assignments from user
                // edits. The finally block clears it again even when loading throws.
                isProgrammaticChange = true;
                try
                {
                    // 1. Wczytanie źródła i ustawień
                    radioDysk.IsChecked = !wybranyProfil.RadioAdresWww;
                    radioAdresWww.IsChecked = wybranyProfil.RadioAdresWww;
                    sciezkaTextBox.Text = wybranyProfil.SciezkaPliku;

                    // 2. Ustawienia domyślnego asortymentu
                    rodzajeCombo.Text = wybranyProfil.RodzajAsortymentu;
                    vatTextBox.Text = wybranyProfil.Vat;
                    jmTextBox.Text = wybranyProfil.Jm;
                    ustawWszystkimCheckBox.IsChecked = wybranyProfil.UstawWszystkim;
                    skrocNazwyCheckBox.IsChecked = wybranyProfil.SkrocNazwy;

                    // 3. Wygląd (Checkboxy) - używamy odpowiednich zmiennych z klasy
                    rozpoznajCombo.Text = wybranyProfil.RozpoznajWg;
                    usunCechyCheckBox.IsChecked = wybranyProfil.UsunCechy;
                    usunZdjeciaCheckBox.IsChecked = wybranyProfil.UsunZdjecia;
                    usunKodyCheckBox.IsChecked = wybranyProfil.UsunDodatkoweJm;
                    usunDodakoweKodyPodstJmCheckBox.IsChecked = wybranyProfil.UsunKodyKreskoweJm;

                    usunSkladnikiKompletuCheckBox.IsChecked = wybranyProfil.UsunSkladnikiKompletu;
                    usunMaterialyCheckBox.IsChecked = wybranyProfil.UsunMaterialy;
                    usunDostawcowCheckBox.IsChecked = wybranyProfil.UsunDostawcow;
                    usunGrupyJpkCheckBox.IsChecked = wybranyProfil.UsunKodyJpk;
                    usunWariantyCheckBox.IsChecked = wybranyProfil.UsunWariantyModelu;
                    usunProgiCenCheckBox.IsChecked = wybranyProfil.UsunProgiCenowe;
                    usunZamiennikiCheckBox.IsChecked = wybranyProfil.UsunZamienniki;
                    usunZalcznikiCheckBox.IsChecked = wybranyProfil.UsunZalaczniki;
                    usunDzialySprzedazyCheckBox.IsChecked = wybranyProfil.UsunDzialySprzedazy;
                    nieZmieniajSymboluCheckBox.IsChecked = wybranyProfil.NieAktualizujSymbolu;
                    nieZmieniajNazwCheckBox.IsChecked = wybranyProfil.NieAktualizujNazwy;
                    nieImportujJesliIstniejeCheckBox.IsChecked = wybranyProfil.NieImportujJesliIstnieje;

                    // The flag is cleared first, so a profile without a saved separator leaves it
                    // false. It is set to true only after the separator, the text qualifier and
                    // the encoding have all been restored. CsvNazwaNaZnak throws for an unknown or
                    // missing name, including an empty qualifier, and that exception ends up in
                    // the catch below.
                    CsvUstawieniaPotwierdzone = false;
                    if (!string.IsNullOrEmpty(wybranyProfil.CsvSeparatorKolumn))
                    {
                        // A separator saved without an encoding counts as an incomplete profile,
                        // and loading stops here rather than guessing the encoding.
                        if (string.IsNullOrWhiteSpace(wybranyProfil.CsvKodowanie))
                            throw new Exception("Profil ma niepełne ustawienia pliku CSV (brak kodowania). Wczytaj plik, potwierdź ustawienia CSV i zapisz profil ponownie.");

                        CsvKolumna        = CsvNazwaNaZnak(wybranyProfil.CsvSeparatorKolumn);
                        CsvOgranicznik    = CsvNazwaNaZnak(wybranyProfil.CsvOgranicznikTekstu);
                        CsvKodowanie      = wybranyProfil.CsvKodowanie.Trim();
                        CsvUstawieniaPotwierdzone = true;
                    }

                    // Only disk paths are checked for existence; a web address goes straight to
                    // loading.
                    if (wybranyProfil.RadioAdresWww == false && !System.IO.File.Exists(wybranyProfil.SciezkaPliku))
                    {
                        throw new System.IO.FileNotFoundException("Plik zapisany w profilu nie istnieje pod ścieżką: " + wybranyProfil.SciezkaPliku);
                    }

                    // 4. Logika arkusza i schematu
                    arkuszeCombo.Items.Clear();
                    wczytajButton_Click(null, null);

                    string zapisanyArkusz = wybranyProfil.WybranyArkusz;
                    string aktualnyWybranyArkusz = arkuszeCombo.SelectedItem?.ToString();

                    // There are three cases. If the saved sheet exists in the file, it is selected
                    // (with a reload when needed) and the schema is applied. If it is missing, a
                    // warning is given and the schema is applied to the current sheet. If the
                    // profile has no saved sheet, the schema is simply applied to the current
                    // sheet. Example: the profile saved "Arkusz2" and the load selected "Arkusz1",
                    // so the selection switches and the file is read again.
                    if (!string.IsNullOrEmpty(zapisanyArkusz) && arkuszeCombo.Items.Contains(zapisanyArkusz))
                    {
                        if (aktualnyWybranyArkusz != zapisanyArkusz)
                        {
                            arkuszeCombo.SelectedItem = zapisanyArkusz;
                            // The second load is needed because the rows and columns come from
                            // whichever sheet was selected when loading. Applying the schema
                            // without it would map the columns of the wrong sheet.
                            wczytajButton_Click(null, null);
                            ZastosujSchematDoWierszy(wybranyProfil);
                        }
                        else
                        {
                            ZastosujSchematDoWierszy(wybranyProfil);
                        }
                    }
                    else if (!string.IsNullOrEmpty(zapisanyArkusz))
                    {
                        // aktualnyWybranyArkusz is null when no sheet was selected after loading,
                        // and the message then shows empty quotes.
                        string ostrzezenie = $"Nie można odnaleźć zapisanego arkusza '{zapisanyArkusz}'. Zastosowano schemat do domyślnego arkusza '{aktualnyWybranyArkusz}'.";

                        if (_isBatchMode)
                            LogManager.Zaloguj("OSTRZEŻENIE (btnZaladujProfil_Click): " + ostrzezenie);
                        else
                            System.Windows.MessageBox.Show(ostrzezenie, "Ostrzeżenie", MessageBoxButton.OK, MessageBoxImage.Warning);

                        ZastosujSchematDoWierszy(wybranyProfil);
                    }
                    else
                    {
                        // Brak zapisanego arkusza — stosuj schemat na bieżącym/pierwszym wczytanym arkuszu.
                        ZastosujSchematDoWierszy(wybranyProfil);
                    }

                    txtNazwaProfilu.Text = wybranyProfil.NazwaProfilu;

                    // The block above ran only for a non-empty separator, so when the saved
                    // separator is null a true flag here can only have come from the file load
                    // itself. The user is therefore asked to save the profile again so the CSV
                    // settings get stored.
                    if (!_isBatchMode && wybranyProfil.CsvSeparatorKolumn == null && CsvUstawieniaPotwierdzone)
                        System.Windows.MessageBox.Show(
                            "Ten profil nie ma zapisanych ustawień pliku CSV. Sprawdź dane i kliknij „Zapisz profil”, aby zapamiętać wybrane ustawienia (wymagane dla trybu wsadowego i timera).",
                            "Zapisz profil ponownie", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    // The message keeps only ex.Message; the stack trace goes to the log in batch
                    // mode only.
                    string msg = "Błąd podczas ładowania profilu: " + ex.Message;

                    if (_isBatchMode)
                    {
                        LogManager.Zaloguj($"BŁĄD KRYTYCZNY (btnZaladujProfil_Click): {msg}\nStackTrace: {ex.StackTrace}");
                        // W trybie wsadowym nie czyścimy DataGridView ani nie pokazujemy komunikatów
                        throw; // Ponownie rzucamy wyjątek, aby hostujący program go wykrył
                    }
                    else
                    {
                        // W trybie interaktywnym pokazujemy komunikat i czyścimy wczytane dane
                        System.Windows.MessageBox.Show(msg, "Błąd ładowania", MessageBoxButton.OK, MessageBoxImage.Error);
                        // These null checks are needed because loading may fail before the table
                        // or the row list has been created.
                        if (this.dTable != null) this.dTable.Rows.Clear();
                        if (this.dTable != null) this.dTable.Columns.Clear();
                        if (this.wiersze != null) this.wiersze.Clear();
                        dataGridView1.ItemsSource = null;
                        arkuszeCombo.Items.Clear();
                    }
                }
                finally
                {
                    isProgrammaticChange = false;
                }
            }
            else
            {
                // In batch mode a missing selection is fatal and is thrown like the other errors.
                // Interactively it is only a warning.
                string msg = "Nie wybrano profilu do wczytania.";
                if (_isBatchMode)
                {
                    LogManager.Zaloguj($"BŁĄD KRYTYCZNY (btnZaladujProfil_Click): {msg}");
                    throw new Exception(msg);
                }
                else
                {
                    System.Windows.MessageBox.Show("Wybierz profil z listy, który chcesz wczytać.", "Brak zaznaczenia", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and then removes the selected profile. ZapiszProfileNaDysku is
        /// called right away, so the deletion is written as soon as it is confirmed.
        /// </summary>
        private void btnUsunProfil_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxProfile.SelectedItem is ProfilUstawien wybranyProfil)
            {
                var result = System.Windows.MessageBox.Show($"Czy na pewno chcesz usunąć profil '{wybranyProfil.NazwaProfilu}'?", "Potwierdzenie", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    ListaProfili.Remove(wybranyProfil);
                    ZapiszProfileNaDysku();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Wybierz profil z listy, który chcesz usunąć.", "Brak zaznaczenia", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Turns six known separator or quote characters into the names stored in a profile, the
        /// reverse of CsvNazwaNaZnak. Any other character is stored as itself, for example '|'
        /// becomes "|". CsvNazwaNaZnak knows only the six names, so such a value makes a later
        /// profile load throw.
        /// </summary>
        private static string CsvZnakNaNazwe(char znak) => znak switch
        {
            ';'  => "srednik",
            ','  => "przecinek",
            '\t' => "tabulator",
            ' '  => "spacja",
            '"'  => "cudzyslow",
            '\'' => "apostrof",
            _    => znak.ToString()
        };

        /// <summary>
        /// Zwraca znak CSV na podstawie nazwy zapisanej w profilu.
        /// </summary>
        private static char CsvNazwaNaZnak(string nazwa) => (nazwa ?? "").Trim() switch
        {
            "srednik"    => ';',
            "przecinek"  => ',',
            "tabulator"  => '\t',
            "spacja"     => ' ',
            "cudzyslow"  => '"',
            "apostrof"   => '\'',
            _ => throw new Exception($"Nieznana wartość ustawienia CSV w profilu: \"{nazwa}\". Wczytaj plik, potwierdź ustawienia CSV i zapisz profil ponownie.")
        };

        /// <summary>
        /// Zaznacza profil o podanej nazwie i ładuje go (ustawienia z JSON + odtworzenie wyboru arkusza i schematu pól jak przy ręcznym kliknięciu „Wczytaj profil”).
        /// </summary>
        private void LoadProfileByName(string profileName)
        {
            // Names are matched without regard to case. If two profiles differ only by case, the
            // first one in the list wins.
            ProfilUstawien wybrany = ListaProfili.FirstOrDefault(p =>
                p.NazwaProfilu.Equals(profileName, StringComparison.OrdinalIgnoreCase));

            if (wybrany == null)
                throw new Exception($"Nie można odnaleźć profilu importu o nazwie: '{profileName}'.");

            // The selection has to be set first, because btnZaladujProfil_Click reads the profile
            // from listBoxProfile.SelectedItem rather than taking a parameter.
            listBoxProfile.SelectedItem = wybrany;
            btnZaladujProfil_Click(null, null);

            // Outside batch mode btnZaladujProfil_Click catches its own errors and clears the
            // table. That is why an empty column set after the call is used here to detect a
            // failed load.
            if (dTable == null || dTable.Columns.Count == 0)
                throw new Exception(
                    $"Profil '{profileName}' został wczytany, ale nie udało się wczytać pliku: {sciezkaTextBox.Text}. Sprawdź, czy plik istnieje i jest dostępny.");
        }

        /// <summary>
        /// Opens the shortcut creator as a modal dialog owned by this window and passes it the
        /// current profile list.
        /// </summary>
        private void btnKreatorSkrotu_Click(object sender, RoutedEventArgs e)
        {
            KreatorSkrotuWindow kreatorWindow = new KreatorSkrotuWindow(this.ListaProfili);
            kreatorWindow.Owner = this;
            kreatorWindow.ShowDialog();
        }

        /// <summary>
        /// Starts the update-only operation. It saves the UI settings, checks the recognition key
        /// and the schema, sets demo or full mode, and starts updateWorker.
        /// </summary>
        private void updateButton_Click(object sender, RoutedEventArgs e)
        {
            bool isManualClick = (sender != null);

            // Takes effect only for timer-driven runs, that is calls from code outside batch mode.
            // It clears _isTimerRun and re-enables the timer when auto operations are checked, so
            // a failed check does not leave the timer stopped.
            Action resetujTimer = () => {
                if (!isManualClick && !this._isBatchMode)
                {
                    this._isTimerRun = false;

                    if (checkBoxAutoOperacje.IsChecked.Value && !timerAutoOperacji.Enabled)
                    {
                        timerAutoOperacji.Enabled = true;
                        LogManager.Zaloguj($"TIMER: Walidacja nie powiodła się (Update). Ponowne uruchamianie timera.");
                    }
                }
            };

            try
            {
                UI_ZapiszUstawienia();

                // When this returns false the method only resets the timer and returns; no message
                // is produced here.
                if (AktywneUstawienieDlaWszystkich(isManualClick))
                {
                    if (rozpoznajCombo.SelectedItem == null)
                    {
                        string msg = "Musisz wybrać według jakiego pola rozpoznawane będą towary, aby móc je zaktualizować (np. Symbol, Nazwa Towaru, Kod Kreskowy). \n\n(Opcja \"Rozpoznaj towary według:\")";
                        // In an automatic run the throw goes to the catch below, which logs,
                        // resets the timer and shuts down in batch mode. So the following two
                        // lines run only after a manual click.
                        if (isManualClick)
                            System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            throw new Exception(msg);

                        resetujTimer();
                        return;
                    }

                    // Checks that the field chosen in "Rozpoznaj towary według" is also mapped to
                    // a column in the schema.
                    if (SprawdzCzyWybranoKluczRozpoznawaniaNaSchemacie())
                    {
                        PobierzUstawieniaZGUI();
                        PobierzKluczRozpoznawania();
                        WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Aktualizacja;

                        // The worker starts only when the schema check passes and the worker is
                        // idle; otherwise only the timer is reset, without a message here.
                        if (SprawdzPolaSchematu(isManualClick) && updateWorker.IsBusy == false)
                        {
                            // The report window is created again only in interactive mode; the
                            // previous one is disposed first.
                            if (IsInteractiveMode)
                            {
                                raportWindow?.Dispose();
                                raportWindow = new RaportWindow();
                            }

                            pomyslnieLabel.Content = "0";
                            blednieLabel.Content = "0";
                            // Disables the UI for the run. The catch below enables it again when
                            // starting fails.
                            ZmienStanUI(false);

                            // The licence is checked again on every run. A failure switches to
                            // demo, and in demo mode updateWorker_DoWork stops after five rows.
                            // For example, with 20 rows only rows 0 to 4 are processed, which are
                            // reported as rows 2 to 6.
                            if (UstawieniaGlobalne.CzyWaznaLicencja(nip))
                            {
                                demo = false;
                                kupLabel.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                demo = true;
                                kupLabel.Visibility = Visibility.Visible;
                                string msgLicencja = "Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.";
                                if (isManualClick)
                                    System.Windows.MessageBox.Show(msgLicencja, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                                else
                                {
                                    // Blank lines are collapsed so the warning fits on one log
                                    // line.
                                    string pojedynczaLinia = msgLicencja.Replace("\n\n", " ");
                                    LogManager.Zaloguj("OSTRZEZENIE_LICENCJI: " + pojedynczaLinia, true);
                                }
                            }

                            if (!updateWorker.IsBusy)
                            {
                                // PobierzSchematImportu fills SchematImportu, which the worker
                                // reads on its own thread, so it must run before RunWorkerAsync.
                                PobierzSchematImportu();
                                if (!isManualClick) LogManager.Zaloguj("OPERACJA: Rozpoczęto TYLKO AKTUALIZACJĘ.");
                                updateWorker.RunWorkerAsync();
                            }

                        }
                        else
                        {
                            resetujTimer();
                        }
                    }
                    else
                    {
                        string msg = "Na schemacie nie wybrano pola, które zaznaczono w opcji \"Rozpoznaj towary według:\".";
                        if (isManualClick)
                            System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            throw new Exception(msg);
                        resetujTimer();
                    }
                }
                else
                {
                    resetujTimer();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches both the validation messages thrown above for automatic runs and any
                // other error while starting.
                ZmienStanUI(true);

                if (isManualClick)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                else
                {
                    LogManager.Zaloguj($"BŁĄD KRYTYCZNY (updateButton_Click): {ex.Message}", true);
                }

                resetujTimer();

                // In batch mode a validation error closes the whole application instead of waiting
                // for the timer.
                if (_isBatchMode)
                {
                    LogManager.Zaloguj($"Zamykanie aplikacji z powodu błędu walidacji (Update) w trybie wsadowym.");
                    Application.Current.Shutdown(); // Zamykanie aplikacji w razie błędu walidacji!
                }
                return;
            }
        }

        /// <summary>
        /// Runs on the worker thread and handles one dTable row per pass. A row is either a model
        /// row (when a Model-Symbol column is mapped) or a plain good that is found by the
        /// recognition key, updated and saved. Each row ends with a ReportProgress call carrying
        /// its WynikOperacji.
        /// </summary>
        private void updateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Wyszukiwacz is bound to the sfera connection once, before the loop.
            Wyszukiwacz.Ustaw(sfera);

            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Aktualizacja;

            for (int i = 0; i < dTable.Rows.Count; i++)
            {
                // The loop stops early when the run is cancelled, or at the sixth row in demo
                // mode.
                if (updateWorker.CancellationPending || (demo && i >= 5))
                {
                    break;
                }
                WynikOperacji wynik = new WynikOperacji();
                // The zero-based index is shifted by two, so the first data row is reported as row
                // 2.
                wynik.WierszExcela = i + 2;
                IAsortyment towar = null;

                try
                {
                    //EdycjaModeli

                    if (SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-Symbol")))
                    {
                        WynikOperacji wynikModelu = Wyszukiwacz.Dodaj_Model(dTable.Rows[i], SchematImportu);

                        if (wynikModelu != null)
                        {
                            wynikModelu.WierszExcela = i + 2;
                            updateWorker.ReportProgress(i * 100 / dTable.Rows.Count, wynikModelu);
                        }
                        WynikOperacji wynikPozycji = null;

                        // The position is added only when there is no model result or the model is
                        // not marked for deletion.
                        if (wynikModelu == null || wynikModelu.CzyUsunac == false)
                        {
                            wynikPozycji = Wyszukiwacz.Dodaj_DoModelu(dTable.Rows[i], SchematImportu);
                        }

                        if (wynikPozycji != null)
                        {
                            wynikPozycji.WierszExcela = i + 2;
                            updateWorker.ReportProgress(i * 100 / dTable.Rows.Count, wynikPozycji);
                        }
                        wynik = null;
                    }
                    else if (SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-")))
                    {
                        if (!SchematImportu.Any(s => s.schemat.WybranePole.Contains("Model-Symbol")))
                            throw new Exception($"Jeżeli wybrano pole dotyczące modelu, należy przy tym użyć pola \"Model-Symbol\"\n");
                    }
                    else
                    {
                        try
                        {
                            // The search error is rethrown with its message only, which is all the
                            // catch below records.
                            towar = WyszukajTowar(dTable.Rows[i], WyszukiwaczUstawienia.KluczWyszukiwania);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }

                        if (towar != null)
                        {
                            // The row's values are applied to the good. If the result marks the
                            // good for deletion, the pending changes are rolled back before Usun.
                            var wynikTwr = AktualizujTowar(ref towar, dTable.Rows[i]);
                            wynik.Symbol = towar.Dane.Symbol;
                            wynik.Nazwa = towar.Dane.Nazwa;

                            if (wynikTwr.CzyUsunac)
                            {
                                towar.WycofajZmiany();
                                towar.Usun();
                                towar.Dispose();
                                wynik.Status = EStatusOperacji.Usunieto;
                            }
                            else
                            {
                                // Errors from the update, from adding to a kit and from adding as
                                // a material all pile up in wynik.Bledy. The row still counts as
                                // updated if Zapisz succeeds.
                                wynik.DodajBledyPodOperacji(wynikTwr);

                                wynik.Bledy += DodajDoKompletu(ref towar, dTable.Rows[i]);
                                wynik.Bledy += DodajJakoMaterial(ref towar, dTable.Rows[i]);

                                if (towar.Zapisz())
                                {
                                    wynik.Status = EStatusOperacji.Zaktualizowano;

                                    var pozycje = towar.Dane.PozycjeCennika.ToList(); //pobiera pozycje cennika towaru, na wypadek, gdyby trzeba było je usunąć 
                                    // Prices are written only after a successful save. Their
                                    // errors are appended without changing the Zaktualizowano
                                    // status.
                                    wynik.Bledy += DodajCeny(towar.Dane, pozycje, dTable.Rows[i]);

                                    if (towar != null)
                                    {
                                        towar.Dispose();
                                    }
                                }
                                else
                                {
                                    // When the save fails, the entity errors are collected and
                                    // thrown. towar is set to null so the catch does not read its
                                    // errors or dispose it a second time.
                                    Rozszerzenia.WypiszBledy(towar);
                                    wynik.Bledy += Rozszerzenia.getBledy();
                                    if (towar != null)
                                    {
                                        towar.Dispose();
                                        towar = null;
                                    }
                                    throw new Exception(wynik.Bledy);
                                }
                            }
                        }
                        else
                        {
                            throw new Exception($"Nie znaleziono towaru do aktualizacji");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rows that failed before a good was found get a placeholder name in the
                    // report.
                    if (wynik.Nazwa == null || (wynik.Nazwa != null && wynik.Nazwa == ""))
                    {
                        wynik.Nazwa = "(---)";
                    }
                    // When a good is still loaded, its entity errors are added after the exception
                    // message. Rozszerzenia.bledy is then reset so the next row starts without old
                    // errors.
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
                    {
                        towar.Dispose();
                    }
                    Rozszerzenia.bledy = null; // Czyści błędy
                }
                finally
                {
                    // Temporary images are removed after every row, whether it succeeded or
                    // failed.
                    Wyszukiwacz.UsunZdjeciaTemp();
                }

                if(wynik != null)
                {
                    wynik.WierszExcela = i + 2;
                }

                // The percentage uses integer division: with 10 rows, row 3 gives 30 and the last
                // row gives 90, so 100 is never sent from here. With zero rows the loop never
                // runs, so there is no division by zero.
                updateWorker.ReportProgress((i * 100 / dTable.Rows.Count), wynik);
            }

            // A full garbage collection runs once after the loop, whether it ended normally, was
            // cancelled or hit the demo limit.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Starts the update-and-import operation. It follows the same steps as updateButton_Click,
        /// but also requires a name column and starts updImpWorker with AktualizacjaIImport.
        /// </summary>
        private void updImpButton_Click(object sender, RoutedEventArgs e)
        {
            bool isManualClick = (sender != null);

            Action resetujTimer = () => {
                if (!isManualClick && !this._isBatchMode)
                {
                    this._isTimerRun = false;
                    if (checkBoxAutoOperacje.IsChecked.Value && !timerAutoOperacji.Enabled)
                    {
                        timerAutoOperacji.Enabled = true;
                        LogManager.Zaloguj($"TIMER: Walidacja nie powiodła się (UpdImp). Ponowne uruchamianie timera.");
                    }
                }
            };

            try
            {
                UI_ZapiszUstawienia();

                if (AktywneUstawienieDlaWszystkich(isManualClick))
                {
                    // czySymbol starts true, so the "Symbol" branch does not change anything;
                    // import is allowed once "Nazwa" or "Model-Nazwa" is mapped.
                    bool czySymbol = true;
                    bool czyNazwa = false;

                    if (rozpoznajCombo.SelectedItem == null)
                    {
                        string msg = "Musisz wybrać według jakiego pola rozpoznawane będą towary, aby móc je zaktualizować (np. Symbol, Nazwa Towaru, Kod Kreskowy). \n\n(Opcja \"Rozpoznaj towary według:\")";
                        if (isManualClick)
                            System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            throw new Exception(msg);

                        resetujTimer();
                        return;
                    }

                    // Copies each column's chosen field into schemat, reading one grid row per
                    // table column. The loop stops at the first Nazwa or Model-Nazwa, so entries
                    // after that column are not refreshed here.
                    for (int i = 0; i < dTable.Columns.Count; i++)
                    {
                        schemat[i] = (dataGridView1.Items[i] as DGVRow).schemat.WybranePole;

                        if (schemat[i] == "Symbol")
                        {
                            czySymbol = true;
                        }
                        else if (schemat[i] == "Nazwa")
                        {
                            czyNazwa = true;
                        } else if (schemat[i] == "Model-Nazwa")
                        {
                            czyNazwa = true;
                        }
                        if (czySymbol && czyNazwa)
                        {
                            break;
                        }
                    }

                    // The key check runs before the name test, but its result is used only when a
                    // name column was found.
                    var czyWybranoKlucz = SprawdzCzyWybranoKluczRozpoznawaniaNaSchemacie();

                    if (czySymbol && czyNazwa)
                    {
                        if (czyWybranoKlucz)
                        {
                            PobierzUstawieniaZGUI();
                            PobierzKluczRozpoznawania();
                            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.AktualizacjaIImport;

                            // As in the update path, when this check fails or the worker is busy
                            // only the timer is reset.
                            if (SprawdzPolaSchematu(isManualClick) && updImpWorker.IsBusy == false)
                            {
                                if (IsInteractiveMode)
                                {
                                    raportWindow?.Dispose();
                                    raportWindow = new RaportWindow();
                                }

                                pomyslnieLabel.Content = "0";
                                blednieLabel.Content = "0";
                                ZmienStanUI(false);

                                if (UstawieniaGlobalne.CzyWaznaLicencja(nip))
                                {
                                    demo = false;
                                    kupLabel.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    demo = true;
                                    kupLabel.Visibility = Visibility.Visible;
                                    string msgLicencja = "Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.";
                                    if (isManualClick)
                                        System.Windows.MessageBox.Show(msgLicencja, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                                    else
                                    {
                                        string pojedynczaLinia = msgLicencja.Replace("\n\n", " ");
                                        LogManager.Zaloguj("OSTRZEZENIE_LICENCJI: " + pojedynczaLinia, true);
                                    }
                                }

                                if (!updImpWorker.IsBusy)
                                {
                                    // SchematImportu is rebuilt just before the worker starts, so
                                    // the import sees the current mapping.
                                    PobierzSchematImportu();
                                    if (!isManualClick) LogManager.Zaloguj("OPERACJA: Rozpoczęto AKTUALIZACJĘ I IMPORT.");
                                    updImpWorker.RunWorkerAsync();
                                }
                            }
                            else
                            {
                                resetujTimer();
                            }
                        }
                        else
                        {
                            string msg = "Na schemacie nie wybrano pola, które zaznaczono w opcji \"Rozpoznaj towary według:\".";
                            if (isManualClick)
                                System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                            else
                                throw new Exception(msg);
                            resetujTimer();
                        }
                    }
                    else
                    {
                        // Reached when no column is mapped to Nazwa or Model-Nazwa, which adding
                        // new goods needs.
                        string msg = "Nie wybrałeś wszystkich obowiązkowych pól, które mogą być potrzebne podczas dodawania towaru: Nazwa Towaru.";
                        if (isManualClick)
                            System.Windows.MessageBox.Show(msg, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            throw new Exception(msg);

                        resetujTimer();
                    }
                }
                else
                {
                    resetujTimer();
                    return;
                }
            }
            catch (Exception ex)
            {
                ZmienStanUI(true);

                if (isManualClick)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                else
                {
                    LogManager.Zaloguj($"BŁĄD KRYTYCZNY (updImpButton_Click): {ex.Message}", true);
                }

                resetujTimer();

                // A validation error in batch mode ends the application, just as in the update
                // path.
                if (_isBatchMode)
                {
                    LogManager.Zaloguj($"Zamykanie aplikacji z powodu błędu walidacji (UpdImp) w trybie wsadowym.");
                    Application.Current.Shutdown(); // Zamykanie aplikacji w razie błędu walidacji!
                }
                return;
            }
        }
        #endregion
    }
}
