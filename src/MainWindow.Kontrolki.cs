/*
 * Event handlers and checks for the main window's controls: the radio buttons that choose between
 * a file on disk and a web address, the mapping grid where each row's combo box assigns a target
 * field to a sheet column, window resizing, the logs-folder and mail-settings menu items, and the
 * sheet-columns dialog. A field choice is first checked on its own in ComboBox_SelectionChanged,
 * which rejects duplicates and unsupported fields as they are picked. SprawdzPolaSchematu checks
 * the whole mapping against the search settings. Both checks rely on JestPolemMulti to know which
 * fields may repeat. They share the wiersze row list, the ComboboxLista field names and the
 * UI_Zaladowano flag, which silences handlers while the UI loads or while code changes a selection
 * itself.
 */
using ApiNexoDodatki;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Nexo_Import_Towarow_XLS.Views;
using OfficeOpenXml;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Puts a grid row's field choice back to a default. The row number travels in the button's
        /// tooltip text, so a tooltip that is missing or not numeric does nothing.
        /// </summary>
        private void dgvButtonReset_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && !string.IsNullOrWhiteSpace(button.ToolTip?.ToString()))
            {
                if (int.TryParse(button.ToolTip.ToString(), out int row))
                {
                    if (row > -1 && row <= wiersze.Count)
                    {
                        // Resets the row to the first list entry that is not an add-row,
                        // add-column or custom-field action and not "StanMagazynowy".
                        string pole = ComboboxLista.FirstOrDefault(x => x != "Dodaj pusty wiersz" && x != "Dodaj wiersz" && x != "Dodaj kolumnę" && x != "Dodaj własne pole" && x != "StanMagazynowy");
                        // When every list entry is excluded, no field is found and the row is left
                        // unchanged.
                        if (pole != null)
                        {
                            wiersze[row].schemat.WybranePole = pole;
                            // Setting ItemsSource to null and then back to the same list makes the
                            // grid rebuild its rows, so the changed WybranePole is shown.
                            dataGridView1.ItemsSource = null;
                            dataGridView1.ItemsSource = wiersze;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caps the options expander to the window height minus a fixed 580 for the rest of the
        /// layout. For example, a 900-high window gives a cap of 320.
        /// </summary>
        private void kreatorWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cap is left unchanged while the window is maximized.
            if (this.WindowState == WindowState.Maximized)
                return;

            expanderDodatkoweOpcje.MaxHeight = Height - 580;
        }

        /// <summary>
        /// Switches the source to a file on disk. The path box is read-only, so the path comes only
        /// from the browse button.
        /// </summary>
        private void radioDysk_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked events also fire while the window is still loading, so settings are
                // saved and labels changed only after the UI is marked as loaded. Any exception
                // here is swallowed.
                if (UI_Zaladowano)
                {
                    UI_ZapiszUstawienia();
                    this.przegladajButton.Content = "Przeglądaj";
                    this.sciezkaTextBox.IsReadOnly = true;
                    this.labelPodRadioButtons.Content = "Wczytaj plik importu:";
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Switches the source to a web address. The path box becomes editable for typing a URL,
        /// and the button changes to download.
        /// </summary>
        private void radioAdresWww_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (UI_Zaladowano)
                {
                    UI_ZapiszUstawienia();
                    this.przegladajButton.Content = "Pobierz";
                    this.sciezkaTextBox.IsReadOnly = false;
                    this.labelPodRadioButtons.Content = "Wpisz adres www:";
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Pressing Enter in the path box runs the same code as the browse/download button. It
        /// passes the string "enter" as sender and no event args.
        /// </summary>
        private void sciezkaTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                przegladajButton_Click("enter", null);
            }
        }



        /// <summary>
        /// Checks a field the user picked in a grid row and puts the previous field back when the
        /// choice is rejected. It runs only when the UI is loaded, the change came after a mouse
        /// press on a combo box, and there was an earlier selection to return to.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UI_Zaladowano && userKliknalComboBoxDgv && e.RemovedItems.Count > 0)
            {
                // The earlier field name is kept so any rejection below can restore it.
                string staraNazwaPola = e.RemovedItems[0].ToString();

                if (sender is ComboBox comboBox)
                {
                    try
                    {
                        string nazwaPola = comboBox.SelectedItem.ToString();
                        int nrWiersza;
                        // The flag is cleared first, so the SelectedIndex and SelectedItem changes
                        // made below raise SelectionChanged again but are ignored by the guard
                        // above.
                        userKliknalComboBoxDgv = false;

                        // StanMagazynowy is never kept: the box jumps to its first entry and an
                        // info dialog opens. The checks below still run with the name that was
                        // picked.
                        if (nazwaPola == "StanMagazynowy")
                        {
                            comboBox.SelectedIndex = 0;

                            StanyInfoWindow window = new StanyInfoWindow();
                            window.Owner = this;
                            window.ShowDialog();

                        }

                        // Only single-use fields are checked for duplicates. UI_Zaladowano is
                        // turned off during the check so that putting back the old item cannot
                        // start any handler that tests this flag.
                        if (!JestPolemMulti(nazwaPola))
                        {
                            UI_Zaladowano = false;
                            if (!string.IsNullOrWhiteSpace(comboBox?.ToolTip?.ToString()) && int.TryParse(comboBox.ToolTip.ToString(), out nrWiersza))
                            {
                                // The search runs after the grid value has already changed, so the
                                // row being edited (tooltip row number nrWiersza) is left out.
                                var indexWiersza = wiersze.FindIndex(x => x.Index != nrWiersza && !JestPolemMulti(x.schemat.WybranePole) && x.schemat.WybranePole == nazwaPola);
                                if (indexWiersza > -1)
                                {
                                    // The row number shown is one-based, so a clash found at list
                                    // index 2 is reported as position 3.
                                    MessageBox.Show("To pole jest już zaznaczone na pozycji " + (indexWiersza + 1), "Pole już wybrane", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    comboBox.SelectedItem = staraNazwaPola;
                                }
                            }
                            UI_Zaladowano = true;
                        }

                        // Multi-use fields need no further checks.
                        if (JestPolemMulti(nazwaPola))
                        {
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(comboBox?.ToolTip?.ToString()) && int.TryParse(comboBox.ToolTip.ToString(), out nrWiersza))
                        {
                            // Picking "Sygnatura FV" turns on FV recognition. The listed fields
                            // are accepted as they are, and "Aktualizowana zmienna" is always
                            // refused and reverted.
                            switch (nazwaPola)
                            {
                                case "Sygnatura FV":
                                    RozpoznawanieFV = true;
                                    break;
                                case "Ilość/Liczba":
                                case "Cena za jednostkę":
                                case "Uzupełniana zmienna":
                                case "Priorytet":
                                case "Nazwa asortymentu":
                                case "Symbol asortymentu":
                                case "Kod kreskowy":
                                case "Jaki czas dostawy":
                                case "Opis sprzedaży":
                                case "Kody CN":
                                case "Uwagi":
                                    break;
                                default:
                                    // Any other name past the third entry that is not in
                                    // ComboboxLista is refused as having no effect. Names at index
                                    // 0 to 2, or names present in the list, are accepted.
                                    if (comboBox.SelectedIndex > 2 && !ComboboxLista.Contains(nazwaPola))
                                    {
                                        MessageBox.Show("Użycie pola " + nazwaPola + " nie będzie miało żadnego efektu.", "Nie zaimplementowano", MessageBoxButton.OK, MessageBoxImage.Stop);
                                        comboBox.SelectedItem = staraNazwaPola;
                                    }
                                    break;
                                case "Aktualizowana zmienna":
                                    MessageBox.Show("Wybrana funkcjonalność nie jest jeszcze wspierana.", "Nie zaimplementowano", MessageBoxButton.OK, MessageBoxImage.Stop);
                                    comboBox.SelectedItem = staraNazwaPola;
                                    break;
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// Runs before the selection changes. It marks the next SelectionChanged as the user's own,
        /// so selection changes made by code are not checked. Keyboard changes without a mouse
        /// press are not checked either.
        /// </summary>
        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            userKliknalComboBoxDgv = true;
        }

        /// <summary>
        /// Checks the whole column mapping before it is used. It returns false at the first
        /// blocking problem, so at most one message is shown per call. When isInteractive is false
        /// the same checks run without any message boxes.
        /// </summary>
        private bool SprawdzPolaSchematu(bool isInteractive)
        {
            #region ---------------------------------------------------Producent

            // The Producent and DostawcaPodstawowy sections only warn and never return false. A
            // missing SymbolPodmiotu field there does not block the mapping.
            var producentWiersze = wiersze.Where(x => x.schemat.WybranePole.StartsWith("Producent-"));
            var isUProdMode = wiersze.Any(x => x.schemat.WybranePole == "Producent-SymbolUKontrahenta");
            // A single Producent-* field needs no SymbolPodmiotu warning when it is
            // Producent-SymbolUKontrahenta and the search key is SymbolProducenta or
            // SymbolUProdDost, because then it serves as the lookup key. Two or more Producent-*
            // fields always need Producent-SymbolPodmiotu.
            if ((producentWiersze.Count() == 1 && (!isUProdMode || (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolProducenta && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolUProdDost)))
                ||
                producentWiersze.Count() > 1)
            {
                var podmiotPodstawowyProducentaPosition = wiersze.FindIndex(x => x.schemat.WybranePole == "Producent-SymbolPodmiotu");
                if (podmiotPodstawowyProducentaPosition < 0)
                {
                    if (isInteractive)
                    {
                        MessageBox.Show("Pamiętaj, aby wybrać również pole Producent-SymbolPodmiotu.\n\nJeżeli kartoteka nie ma wybranego podmiotu, który ma być producentem, to reszta wybranych pól odnośnie producenta (Producent-*) nie zadziała.", "Nie wybrano Producent-SymbolPodmiotu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }

            #endregion

            #region ---------------------------------------------------DostawcaPodstawowy

            var dostawcaPodstawowyWiersze = wiersze.Where(x => x.schemat.WybranePole.StartsWith("DostawcaPodstawowy-"));
            var isUDostPodstMode = wiersze.Any(x => x.schemat.WybranePole == "DostawcaPodstawowy-SymbolUKontrahenta");
            // Same rule as for the producer, but the SymbolUKontrahenta exception applies with the
            // SymbolDostawcy or SymbolUProdDost search key.
            if ((dostawcaPodstawowyWiersze.Count() == 1 && (!isUDostPodstMode || (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolUProdDost)))
                ||
                dostawcaPodstawowyWiersze.Count() > 1)
            {
                var podmiotPodstawowyDostawcyPosition = wiersze.FindIndex(x => x.schemat.WybranePole == "DostawcaPodstawowy-SymbolPodmiotu");
                if (podmiotPodstawowyDostawcyPosition < 0)
                {
                    if (isInteractive)
                    {
                        MessageBox.Show("Pamiętaj, aby wybrać również pole DostawcaPodstawowy-SymbolPodmiotu.\n\nJeżeli kartoteka nie ma wybranego podmiotu, który ma być podstawowym dostawcą, to reszta wybranych pól DostawcaPodstawowy-* nie zadziała.", "Nie wybrano DostawcaPodstawowy-SymbolPodmiotu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }

            #endregion

            #region ---------------------------------------------------Dostawca

            var dostawcaWiersze = wiersze.Where(x => x.schemat.WybranePole.StartsWith("Dostawca-"));
            var isUDostMode = wiersze.Any(x => x.schemat.WybranePole == "Dostawca-SymbolUKontrahenta");
            // Unlike the two sections above, a missing Dostawca-SymbolPodmiotu blocks the mapping.
            // The same lone-SymbolUKontrahenta exception applies.
            if ((dostawcaWiersze.Count() == 1 && (!isUDostMode || (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolUProdDost)))
                ||
                dostawcaWiersze.Count() > 1)
            {
                var podmiotDostawcyPosition = wiersze.FindIndex(x => x.schemat.WybranePole == "Dostawca-SymbolPodmiotu");
                if (podmiotDostawcyPosition < 0)
                {
                    if (isInteractive)
                    {
                        MessageBox.Show("Wybierz pole Dostawca-SymbolPodmiotu.\n\nJeśli chcesz przypisać dane do dostawcy przy użyciu jakiegokolwiek pola zaczynającego się na Dostawca-*, to musisz jeszcze wybrać pole \"Dostawca-SymbolPodmiotu\", aby wskazać do którego dostawcy chcesz przypisać wybrane wartości.", "Nie wybrano Dostawca-SymbolPodmiotu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    return false;
                }
            }

            #endregion

            #region ---------------------------------------------------Odbiorca

            // Any Odbiorca-* field needs Odbiorca-SymbolPodmiotu. If that field is the only one
            // chosen, it is found itself and the check passes.
            if (wiersze.Any(x => x.schemat.WybranePole.StartsWith("Odbiorca-")))
            {
                var odbiorcaPodmiotPosition = wiersze.FindIndex(x => x.schemat.WybranePole == "Odbiorca-SymbolPodmiotu");
                if (odbiorcaPodmiotPosition < 0)
                {
                    if (isInteractive)
                    {
                        MessageBox.Show("Wybierz pole Odbiorca-SymbolPodmiotu.\n\nJeśli chcesz przypisać dane do odbiorcy przy użyciu jakiegokolwiek pola zaczynającego się na Odbiorca-*, to musisz jeszcze wybrać pole \"Odbiorca-SymbolPodmiotu\", aby wskazać do którego odbiorcy chcesz przypisać wybrane wartości.", "Nie wybrano Odbiorca-SymbolPodmiotu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    return false;
                }
            }

            #endregion

            #region ---------------------------------------------------DodatkowaJednostkaMiary

            // The prefix test also matches the bare "DodatkowaJednostkaMiary" field, which is the
            // one that must be present for the other unit-of-measure fields.
            if (wiersze.Any(x => x.schemat.WybranePole.StartsWith("DodatkowaJednostkaMiary")))
            {
                var jednostkaMiarySymbolPosition = wiersze.FindIndex(x => x.schemat.WybranePole == "DodatkowaJednostkaMiary");
                if (jednostkaMiarySymbolPosition < 0)
                {
                    if (isInteractive)
                    {
                        MessageBox.Show("Wybierz pole DodatkowaJednostkaMiary.\n\nNa schemacie wskazano pola od dodatkowej jednostki miary, ale nie wskazano do której dodatkowej jednostki miary mają one zostać przypisane.", "Nie wybrano DodatkowaJednostkaMiary", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    return false;
                }
            }

            #endregion

            #region ---------------------------------------------------Kompletowanie

            // Only "zKompletu-" with a hyphen counts here. The bare "zKompletu" field is the one
            // required when any of them is chosen.
            if (wiersze.Any(x => x.schemat.WybranePole.StartsWith("zKompletu-")))
            {
                var kompletujSymbolPosition = wiersze.FindIndex(x => x.schemat.WybranePole == "zKompletu");
                if (kompletujSymbolPosition < 0)
                {
                    if (isInteractive)
                    {
                        MessageBox.Show("Wybierz pole zKompletu.\n\nJeśli wybrano informacje dotyczące jak do kompletu ma zostać przypisany asortyment, to należy jeszcze wskazać przy użyciu pola \"zKompletu\" do którego z kompletów ma być przypisany.", "Nie wybrano zKompletu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    return false;
                }
            }

            #endregion

            #region ---------------------------------------------------Rozpoznawanie po kodzie kreskowym
            // When updating by barcode, at most one barcode-holding field may be mapped. Any two
            // of the three fields fail the check.
            if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.KodKreskowy)
            {
                if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja || WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.AktualizacjaIImport)
                {
                    var czyKodKreskowyJmPodst = wiersze.Any(x => x.schemat.WybranePole.Equals("JednostkaMiaryPodstawowa-KodKreskowy"));
                    var czyKodKreskowyDodJm = wiersze.Any(x => x.schemat.WybranePole.Equals("DodatkowaJednostkaMiary-KodKreskowy"));
                    var czyKodKreskowyDodatkowyJmPodst = wiersze.Any(x => x.schemat.WybranePole.Equals("JednostkaMiaryPodstawowa-KodKreskowyDodatkowy"));

                    if ((czyKodKreskowyJmPodst && czyKodKreskowyDodJm)
                        || 
                        (czyKodKreskowyJmPodst && czyKodKreskowyDodatkowyJmPodst)
                        ||
                        (czyKodKreskowyDodJm && czyKodKreskowyDodatkowyJmPodst))
                    {
                        if (isInteractive)
                        {
                            MessageBox.Show("Wybrano kilka pól, które przechowują kody kreskowe.\n\nJeśli wybrano rozpoznawanie po \"Kod kreskowy\", to nie można wybrać kilku pól, które przechowują kody kreskowe.\n\nNależy zostawić tylko jedno pole - JednostkaMiaryPodstawowa-KodKreskowy lub DodatkowaJednostkaMiary-KodKreskowy lub JednostkaMiaryPodstawowa-KodKreskowyDodatkowy.\n\nJeżeli jednak chcesz dodać wartości do tych pól jednocześnie, to należy skorzystać z rozpoznawania po innym polu niż \"Kod kreskowy\".",
                                                     "Nie można wybrać kilku kodów kreskowych podczas rozpoznawaniu po kodzie kreskowym", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        return false;
                    }
                }
            }
            #endregion

            #region ---------------------------------------------------Model schematu

            // Rows set to "---" are ignored. For example, the rows "Model-Nazwa", "---" and "Nazwa
            // asortymentu" fail, because one Model field is mixed with a plain field.
            var wszystkieModele = wiersze.Where(x => x.schemat.WybranePole != "---").All(x => x.schemat.WybranePole.StartsWith("Model"));
            if (wiersze.Any(x => x.schemat.WybranePole.StartsWith("Model")) && wszystkieModele == false)
            {
                if (isInteractive)
                {
                    MessageBox.Show("Jeśli na schemato wybrano jakieś pole od modeli, czy rozpoczynające się Model-*, to nie można stosować pól od zwykłych asortymentów.", "Wybierz tylko pola modelu", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return false;
            }

            #endregion




            // Rows are grouped by field, and the groups are taken in order of decreasing count.
            // The first field chosen more than once, other than a multi-use one, is reported.
            foreach (var item in wiersze.GroupBy(x => x.schemat.WybranePole).Select(x => new { ile = x.Count(), pole = x.Key }).OrderByDescending(x => x.ile))
            {
                if (item.ile > 1 && !JestPolemMulti(item.pole))
                {
                    if (isInteractive)
                    {
                        MessageBox.Show($"Pole \"{item.pole}\" wybrano kilkukrotnie na schemacie.\n\nPopraw schemat i przypisz to pole tylko do jednej kolumny.", "Błędny schemat", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    return false;
                }
            }

            // Reached only when every check above passed. The producer and primary-supplier
            // warnings may still have been shown.
            return true;
        }

        /// <summary>
        /// Field names that may be mapped to more than one column. It includes "---", so any number
        /// of rows can share it. The match is exact and case-sensitive.
        /// </summary>
        private bool JestPolemMulti(string nazwa)
        {
            if (nazwa == "---")
                return true;
            if (nazwa == "Cecha")
                return true;
            if (nazwa == "Cecha-Usuń")
                return true;
            if (nazwa == "Składnik-Dodaj")
                return true;
            if (nazwa == "Składnik-Usuń")
                return true;
            if (nazwa == "Zdjęcie")
                return true;
            if (nazwa == "Zamiennik")
                return true;
            if (nazwa == "Zamiennik-Usuń")
                return true;
            if (nazwa == "Dział Sprzedaży")
                return true;
            if (nazwa == "Dział Sprzedaży-Usuń")
                return true;
            if (nazwa == "Asortyment Powiązany")
                return true;
            if (nazwa == "Model-CechaWariantu")
                return true;
            if (nazwa == "Model-DodajWłaściwość")
                return true;
            if (nazwa == "Model-Zdjęcie")
                return true;
            if (nazwa == "JednostkaMiaryPodstawowa-KodKreskowyDodatkowy")
                return true;
             
            return false;
        }


        private void menuLogi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pobranie ścieżki do folderu logów
                string logPath = LogManager.SciezkaDoLogow;

                // Sprawdzenie czy folder istnieje
                if (!Directory.Exists(logPath))
                {
                    // Creating a missing folder lets Explorer open an empty folder instead of
                    // failing on a path that does not exist.
                    Directory.CreateDirectory(logPath);
                }

                // Otwarcie folderu w Eksploratorze
                Process.Start("explorer.exe", logPath);
            }
            catch (Exception ex)
            {
                // Any error while creating the folder or starting Explorer is shown to the user
                // instead of being raised.
                MessageBox.Show($"Nie można otworzyć folderu logów: {ex.Message}", "Błąd",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void menuUstawieniaWysylki_Click(object sender, RoutedEventArgs e)
        {
            // The window does not open when the licence check returns false.
            if (!SprawdzLicencjeAllIn(false, true))
                return;
            try
            {
                // Otworzenie okna ustawień SMTP
                var settingsWindow = new UstawieniaWysylkiWindow(this.smtpSettingsManager)
                {
                    Owner = this
                };
                // The settings window is modal and gets the window's own smtpSettingsManager
                // instance.
                settingsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Nie można otworzyć okna ustawień: {ex.Message}",
                    "Błąd krytyczny", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the list of the loaded sheet's columns, each marked whether it is one of the
        /// program's field names.
        /// </summary>
        private void btnPolaWindow_Click(object sender, RoutedEventArgs e)
        {
            // The chosen sheet name is stored in the application properties under "rdoArkusz"
            // before the dialog opens. WczytajWartoscAplikacji reads it back by that key.
            Application.Current.Properties["rdoArkusz"] = arkuszeCombo.Text;
            // The dialog gets the loaded table's column names in column order, along with this
            // window.
            new PolaWindow(dTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToList(), this) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// True when the column's header is one of the program's field names (ignoring case), so
        /// it is mapped without the user's help.
        /// </summary>
        public bool CzyPoleJestZnormalizowane(string nazwaPola)
        {
            // A header that differs from a ComboboxLista entry only in letter case still counts as
            // a match.
            return ComboboxLista.Any(p => p.Equals(nazwaPola, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A value kept for the whole program under the given key (the application's properties).
        /// </summary>
        public static string WczytajWartoscAplikacji(string klucz)
        {
            // Gives null when the key was never stored or the stored value is not a string.
            return Application.Current.Properties[klucz] as string;
        }
    }
}
