/*
 * Builds the list of target field names that spreadsheet columns can be mapped to, and saves,
 * loads and applies named mapping profiles kept in an XML file. GenerujListy fills ComboboxLista
 * from the price lists, a fixed set of names and any advanced custom fields of Asortyment, then
 * sorts it. ZastosujSchematDoWierszy later checks saved mappings against that list, so the list
 * must be built before a profile is applied. Profiles live in ListaProfili, which is read from
 * profile.xml at start-up, bound to listBoxProfile, and written back whole by ZapiszProfileNaDysku
 * after the save button changes the list. A saved profile records the state of the form's controls
 * plus one chosen field per column in column order, and applying it needs the same column count.
 */
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the whole set of mapping targets from scratch on each call, so price lists or
        /// advanced fields added in the program since the last call appear and removed ones
        /// disappear. Entries are added in any order, because the final Sort decides what the user
        /// sees and which entry sits at index 0.
        /// </summary>
        private void GenerujListy()
        {
            //Generacja listy rodzajów
            ComboboxLista.Clear();

            //Wykrycie cennika asortymentu
            foreach (Cennik cennik in managerCenniki.Dane.Wszystkie())
            {
                // Each price list adds twelve entries to the combobox, but only three go into
                // ceny. The "Podstawa kalkulacji" entry is stored in ceny as "Cena Nabycia", so
                // the two lists do not hold the same strings, and ceny is not cleared here.
                // Lookups in ceny must use the ceny wording.
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Brutto");
                ceny.Add("Cennik " + cennik.Tytul + " Brutto");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Netto");
                ceny.Add("Cennik " + cennik.Tytul + " Netto");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Podstawa kalkulacji");
                ceny.Add("Cennik " + cennik.Tytul + " Cena Nabycia");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Próg cenowy");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Koszt");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Szacowany koszt");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Rabat domyślny");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Rabat dopuszczalny");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Blokada zmiany ceny");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Narzut");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Marża");
                ComboboxLista.Add("Cennik " + cennik.Tytul + " Zysk");
            }

            // Fixed target names follow. Each one is a plain string that a saved profile stores
            // verbatim, so renaming an entry here makes older profiles that used the old text fall
            // back to the default entry when applied.
            ComboboxLista.Add("Aktywny");
            ComboboxLista.Add("Symbol");
            ComboboxLista.Add("Nazwa");
            ComboboxLista.Add("Nazwa-DopiszPo");
            ComboboxLista.Add("Nazwa-DopiszPrzed");
            ComboboxLista.Add("Opis");
            ComboboxLista.Add("Opis-DopiszPo");
            ComboboxLista.Add("Opis-DopiszPrzed");
            ComboboxLista.Add("Stawka Vat Sprzedaży");
            ComboboxLista.Add("Stawka Vat Zakupu");
            ComboboxLista.Add("PKWiU");
            ComboboxLista.Add("Obrót Marża");
            ComboboxLista.Add("Odwrotne Obciążenie");
            ComboboxLista.Add("Podzielona Płatność");
            ComboboxLista.Add("Kod CN");
            ComboboxLista.Add("Grupa JPK");
            ComboboxLista.Add("Przy Zmianie Wartości Pozycji");
            ComboboxLista.Add("Minimalna marża");
            ComboboxLista.Add("JednostkaMiaryPodstawowa");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-KodKreskowy");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-KodKreskowyDodatkowy");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-OpakowanieZwrotne");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-WysyłajDoUF");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-NazwaDlaUF");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-KodPLU");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-MasaBrutto");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-MasaBruttoJm");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-MasaNetto");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-MasaNettoJm");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-Objętość");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-ObjętośćJm");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-RozmiarWys");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-RozmiarSzer");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-RozmiarDł");
            ComboboxLista.Add("JednostkaMiaryPodstawowa-RozmiarJm");
            ComboboxLista.Add("Jednostka Sprzedaży");
            ComboboxLista.Add("Jednostka Sprzedaży Ilość");
            ComboboxLista.Add("Jednostka Zakupu");
            ComboboxLista.Add("Jednostka Zakupu Ilość");
            ComboboxLista.Add("Jednostka Porównawcza");
            ComboboxLista.Add("OtwartaCenaNaKasieFiskalnej");
            ComboboxLista.Add("PrzeznaczonyDoWażeniaNaWadze");
            ComboboxLista.Add("Cena Ewidencyjna");
            ComboboxLista.Add("Cena Ewidencyjna Waluta");
            ComboboxLista.Add("Usługa Recyklingowa");
            ComboboxLista.Add("Asortyment Powiązany");
            ComboboxLista.Add("Dział Sprzedaży");
            ComboboxLista.Add("Dział Sprzedaży-Usuń");
            ComboboxLista.Add("Zamiennik");
            ComboboxLista.Add("Zamiennik-Usuń");
            ComboboxLista.Add("Strona WWW");
            ComboboxLista.Add("Uwagi");
            ComboboxLista.Add("Pełna Charakterystyka");
            ComboboxLista.Add("Pełna Charakterystyka-DopiszPo");
            ComboboxLista.Add("Pełna Charakterystyka-DopiszPrzed");
            ComboboxLista.Add("Pełna Charakterystyka-Plik");
            ComboboxLista.Add("Grupa");
            ComboboxLista.Add("Cecha");
            ComboboxLista.Add("Cecha-Usuń");
            ComboboxLista.Add("DoSklepuInternetowego");
            ComboboxLista.Add("DoSklepuInternetowego-Producent");
            ComboboxLista.Add("DoSklepuInternetowego-KodProducenta");
            ComboboxLista.Add("DoSklepuInternetowego-EAN");
            ComboboxLista.Add("DoSklepuInternetowego-ISBN");
            ComboboxLista.Add("DoSklepuInternetowego-BLOZ7");
            ComboboxLista.Add("DoSklepuInternetowego-BLOZ12");
            ComboboxLista.Add("DoSerwisuAukcyjnego");
            ComboboxLista.Add("DoSprzedażyMobilnej");
            ComboboxLista.Add("Domyślny średni czas dostawy dla dostawcy");
            ComboboxLista.Add("Domyślny średni czas dostawy dla odbiorcy");
            ComboboxLista.Add("Stosuj symbol asortymentu jako domyślny u kontrahenta");
            ComboboxLista.Add("Sposób rozbicia na partie");
            ComboboxLista.Add("Unikalność kodu dostawy");
            ComboboxLista.Add("Przy braku kodu dostaw");
            ComboboxLista.Add("Domyślny termin ważności");
            ComboboxLista.Add("Domyślny termin ważności (ilość dni)");
            ComboboxLista.Add("Przy braku terminu ważności");
            ComboboxLista.Add("Składnik-Dodaj");
            ComboboxLista.Add("Składnik-Usuń");
            // Exactly eight numbered plain custom fields are offered, whatever the database holds,
            // unlike the advanced fields below, which are read at run time.
            ComboboxLista.Add("Pole Własne 1");
            ComboboxLista.Add("Pole Własne 2");
            ComboboxLista.Add("Pole Własne 3");
            ComboboxLista.Add("Pole Własne 4");
            ComboboxLista.Add("Pole Własne 5");
            ComboboxLista.Add("Pole Własne 6");
            ComboboxLista.Add("Pole Własne 7");
            ComboboxLista.Add("Pole Własne 8");

            // A failure while reading the advanced custom fields only shows a warning. The method
            // then goes on adding the remaining fixed entries and still sorts, so the list is
            // usable without the advanced fields.
            try
            {
                // The out argument writes the fetched collection straight into
                // WyszukiwaczUstawienia.PolaAdv, so the same field definitions stay available to
                // other code that reads that member after this call.
                if (this.sfera.PodajObiektTypu<IZaawansowanePolaWlasne>().SprobujPobracZaawansowanePolaWlasne<Asortyment>(out WyszukiwaczUstawienia.PolaAdv))
                {
                    foreach (IZaawansowanePoleWlasne poleAdv in WyszukiwaczUstawienia.PolaAdv)
                    {
                        // Each advanced field becomes "Pole Adv - " followed by its name, for
                        // example a field named Kolor gives "Pole Adv - Kolor". Two fields with
                        // the same name would give two identical entries.
                        ComboboxLista.Add("Pole Adv - " + poleAdv.Nazwa);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd przy pobieraniu nazw pól własnych zaawansowanych:\n\n" + ex.Message, "Błąd pól własnych adv", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            ComboboxLista.Add("Zdjęcie");
            ComboboxLista.Add("Zdjęcie Główne");
            ComboboxLista.Add("Rodzaj");
            // Producent, DostawcaPodstawowy, Dostawca and Odbiorca each get the same twelve
            // suffixes, so a new suffix has to be added to all four groups to keep them matching.
            ComboboxLista.Add("Producent-SymbolPodmiotu");
            ComboboxLista.Add("Producent-SymbolUKontrahenta");
            ComboboxLista.Add("Producent-NazwaUKontrahenta");
            ComboboxLista.Add("Producent-TerminRealizacji");
            ComboboxLista.Add("Producent-Uwagi");
            ComboboxLista.Add("Producent-CenaDeklarowanaNetto");
            ComboboxLista.Add("Producent-CenaDeklarowanaBrutto");
            ComboboxLista.Add("Producent-CenaDeklarowanaWaluta");
            ComboboxLista.Add("Producent-RodzajRabatu");
            ComboboxLista.Add("Producent-Rabat");
            ComboboxLista.Add("Producent-Ocena");
            ComboboxLista.Add("Producent-Usuń");
            ComboboxLista.Add("DostawcaPodstawowy-SymbolPodmiotu");
            ComboboxLista.Add("DostawcaPodstawowy-SymbolUKontrahenta");
            ComboboxLista.Add("DostawcaPodstawowy-NazwaUKontrahenta");
            ComboboxLista.Add("DostawcaPodstawowy-TerminRealizacji");
            ComboboxLista.Add("DostawcaPodstawowy-Uwagi");
            ComboboxLista.Add("DostawcaPodstawowy-CenaDeklarowanaNetto");
            ComboboxLista.Add("DostawcaPodstawowy-CenaDeklarowanaBrutto");
            ComboboxLista.Add("DostawcaPodstawowy-CenaDeklarowanaWaluta");
            ComboboxLista.Add("DostawcaPodstawowy-RodzajRabatu");
            ComboboxLista.Add("DostawcaPodstawowy-Rabat");
            ComboboxLista.Add("DostawcaPodstawowy-Ocena");
            ComboboxLista.Add("DostawcaPodstawowy-Usuń");
            ComboboxLista.Add("Dostawca-SymbolPodmiotu");
            ComboboxLista.Add("Dostawca-SymbolUKontrahenta");
            ComboboxLista.Add("Dostawca-NazwaUKontrahenta");
            ComboboxLista.Add("Dostawca-TerminRealizacji");
            ComboboxLista.Add("Dostawca-Uwagi");
            ComboboxLista.Add("Dostawca-CenaDeklarowanaNetto");
            ComboboxLista.Add("Dostawca-CenaDeklarowanaBrutto");
            ComboboxLista.Add("Dostawca-CenaDeklarowanaWaluta");
            ComboboxLista.Add("Dostawca-RodzajRabatu");
            ComboboxLista.Add("Dostawca-Rabat");
            ComboboxLista.Add("Dostawca-Ocena");
            ComboboxLista.Add("Dostawca-Usuń");
            ComboboxLista.Add("Odbiorca-SymbolPodmiotu");
            ComboboxLista.Add("Odbiorca-SymbolUKontrahenta");
            ComboboxLista.Add("Odbiorca-NazwaUKontrahenta");
            ComboboxLista.Add("Odbiorca-TerminRealizacji");
            ComboboxLista.Add("Odbiorca-Uwagi");
            ComboboxLista.Add("Odbiorca-CenaDeklarowanaNetto");
            ComboboxLista.Add("Odbiorca-CenaDeklarowanaBrutto");
            ComboboxLista.Add("Odbiorca-CenaDeklarowanaWaluta");
            ComboboxLista.Add("Odbiorca-RodzajRabatu");
            ComboboxLista.Add("Odbiorca-Rabat");
            ComboboxLista.Add("Odbiorca-Ocena");
            ComboboxLista.Add("Odbiorca-Usuń");
            ComboboxLista.Add("DodatkowaJednostkaMiary");
            ComboboxLista.Add("DodatkowaJednostkaMiary-Przelicznik");
            ComboboxLista.Add("DodatkowaJednostkaMiary-DoJednostki");
            ComboboxLista.Add("DodatkowaJednostkaMiary-KodKreskowy");
            ComboboxLista.Add("DodatkowaJednostkaMiary-OpakowanieZwrotne");
            ComboboxLista.Add("DodatkowaJednostkaMiary-WysyłajDoUF");
            ComboboxLista.Add("DodatkowaJednostkaMiary-NazwaDlaUF");
            ComboboxLista.Add("DodatkowaJednostkaMiary-KodPLU");
            ComboboxLista.Add("DodatkowaJednostkaMiary-MasaBrutto");
            ComboboxLista.Add("DodatkowaJednostkaMiary-MasaBruttoJm");
            ComboboxLista.Add("DodatkowaJednostkaMiary-MasaNetto");
            ComboboxLista.Add("DodatkowaJednostkaMiary-MasaNettoJm");
            ComboboxLista.Add("DodatkowaJednostkaMiary-Objętość");
            ComboboxLista.Add("DodatkowaJednostkaMiary-Szerokość");
            ComboboxLista.Add("DodatkowaJednostkaMiary-Wysokość");
            ComboboxLista.Add("DodatkowaJednostkaMiary-Długość");
            ComboboxLista.Add("StanMagazynowy");
            ComboboxLista.Add("StanMinimalny");
            ComboboxLista.Add("StanOptymalny");
            ComboboxLista.Add("StanDlaMagazynu");
            ComboboxLista.Add("Załącznik-Link");
            ComboboxLista.Add("Załącznik-Nazwa");
            ComboboxLista.Add("Załącznik-Opis");
            ComboboxLista.Add("Załącznik-Kategoria");
            ComboboxLista.Add("Model-Symbol");
            ComboboxLista.Add("Model-Nazwa");
            ComboboxLista.Add("Model-Opis");
            ComboboxLista.Add("Model-ZdjęcieGłówne");
            ComboboxLista.Add("Model-Zdjęcie");
            ComboboxLista.Add("Model-DodajWłaściwość");
            ComboboxLista.Add("Model-UstawWariant");
            ComboboxLista.Add("Model-CechaWariantu");
            ComboboxLista.Add("Model-UsuńWariant");
            ComboboxLista.Add("Model-Usuń");
            ComboboxLista.Add("Flaga-Nadaj");
            ComboboxLista.Add("Flaga-NadajKomentarz");
            ComboboxLista.Add("Flaga-Usuń");
            ComboboxLista.Add("INTRASTAT-Uwzględniaj");
            ComboboxLista.Add("INTRASTAT-Domyślny kraj pochodzenia");
            ComboboxLista.Add("INTRASTAT-Jm uzupełniająca");
            ComboboxLista.Add("INTRASTAT-Wartość statystyczna");
            ComboboxLista.Add("INTRASTAT-Opis do deklaracji");
            ComboboxLista.Add("zKompletu");
            ComboboxLista.Add("zKompletu-Ilość");
            ComboboxLista.Add("zKompletu-Koszt");
            ComboboxLista.Add("zKompletu-Blokada Ilości");
            ComboboxLista.Add("zKompletu-Jm");
            ComboboxLista.Add("MateriałDo");
            ComboboxLista.Add("MateriałDo-Ilość");
            ComboboxLista.Add("MateriałDo-Koszt");
            ComboboxLista.Add("MateriałDo-Blokada Ilości");
            ComboboxLista.Add("MateriałDo-Jm");
            // This entry is the neutral choice for a column that should not be mapped.
            ComboboxLista.Add("---");

            // After sorting, ComboboxLista[0] is whatever entry the default string comparison puts
            // first. ZastosujSchematDoWierszy uses that entry as the fallback for unknown fields.
            ComboboxLista.Sort();
        }

        // ================================================================
        // SYSTEM ZARZĄDZANIA PROFILAMI
        // ================================================================

        private void InicjalizujMenadzerProfili()
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so this is harmless
                // on every start and ensures a later save has somewhere to write.
                Directory.CreateDirectory(UstawieniaGlobalne.SciezkaDoDanych);
                // The path must be set before loading, because WczytajProfileZDysku reads
                // sciezkaDoProfili, and saving reuses the same path.
                sciezkaDoProfili = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "profile.xml");

                // Loading may replace ListaProfili with a new collection instance, which is why
                // the list box is bound only after this call. Binding first would leave it showing
                // the old instance.
                WczytajProfileZDysku();
                listBoxProfile.ItemsSource = ListaProfili;
                // The list box displays each profile by its NazwaProfilu property rather than by
                // the object's ToString.
                listBoxProfile.DisplayMemberPath = "NazwaProfilu";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd inicjalizacji menedżera profili: {ex.Message}", "Błąd krytyczny", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void WczytajProfileZDysku()
        {
            // With no file yet, such as on first run, ListaProfili keeps whatever value it already
            // had and no message is shown.
            if (!File.Exists(sciezkaDoProfili)) return;
            try
            {
                // The serializer is built for List<ProfilUstawien>, the same type
                // ZapiszProfileNaDysku writes, so the file's root element and item layout match on
                // both sides.
                XmlSerializer serializer = new XmlSerializer(typeof(List<ProfilUstawien>));
                using (FileStream fs = new FileStream(sciezkaDoProfili, FileMode.Open, FileAccess.Read))
                {
                    var listaZDysku = (List<ProfilUstawien>)serializer.Deserialize(fs);
                    // The loaded list is wrapped in a new ObservableCollection so that later Add
                    // and Remove calls update the bound list box.
                    ListaProfili = new ObservableCollection<ProfilUstawien>(listaZDysku);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd odczytu profili: {ex.Message}", "Błąd profili", MessageBoxButton.OK, MessageBoxImage.Error);
                // If the profile file cannot be read, it is replaced by an empty list. The next
                // save overwrites the unreadable file, so a copy of it is kept beside it first.
                try { File.Copy(sciezkaDoProfili, sciezkaDoProfili + ".bak", true); } catch (Exception) { }
                // After a failed read, the user starts with no profiles. Saving a profile then
                // writes only the new list to profile.xml.
                ListaProfili = new ObservableCollection<ProfilUstawien>();
            }
        }

        private void ZapiszProfileNaDysku()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<ProfilUstawien>));
                // FileMode.Create empties an existing file before writing, so the file always ends
                // up holding exactly the current list and never leftover entries from a longer
                // earlier one.
                using (FileStream fs = new FileStream(sciezkaDoProfili, FileMode.Create, FileAccess.Write))
                {
                    // ToList turns the observable collection into the List<ProfilUstawien> type
                    // the serializer was created for and the loader expects to read back.
                    serializer.Serialize(fs, ListaProfili.ToList());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd zapisu profili: {ex.Message}", "Błąd profili", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnZapiszProfil_Click(object sender, RoutedEventArgs e)
        {
            // A name made only of spaces is refused, because profiles are identified and replaced
            // by name.
            if (string.IsNullOrWhiteSpace(txtNazwaProfilu.Text))
            {
                MessageBox.Show("Podaj nazwę dla profilu.", "Brak nazwy", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Without loaded rows there is no column mapping to store, and a profile with an empty
            // schema could never match a file when applied.
            if (wiersze == null || wiersze.Count == 0)
            {
                MessageBox.Show("Nie wczytano pliku lub schemat jest pusty. Nie można zapisać profilu.", "Brak danych", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Wypełnienie wszystkich pól modelu danymi z kontrolek
            var profil = new ProfilUstawien
            {
                NazwaProfilu = txtNazwaProfilu.Text,

                // Dane z podstawowej zakładki konwersji
                SciezkaPliku = sciezkaTextBox.Text,
                WybranyArkusz = arkuszeCombo.Text,
                RadioAdresWww = radioAdresWww.IsChecked ?? false,
                RodzajAsortymentu = rodzajeCombo.Text,
                Vat = vatTextBox.Text,
                Jm = jmTextBox.Text,
                UstawWszystkim = ustawWszystkimCheckBox.IsChecked ?? false,
                SkrocNazwy = skrocNazwyCheckBox.IsChecked ?? false,
                RozpoznajWg = rozpoznajCombo.Text,

                // Dane z zakładki usuwania danych
                UsunCechy = usunCechyCheckBox.IsChecked ?? false,
                UsunZdjecia = usunZdjeciaCheckBox.IsChecked ?? false,
                UsunDodatkoweJm = usunKodyCheckBox.IsChecked ?? false,
                UsunKodyKreskoweJm = usunDodakoweKodyPodstJmCheckBox.IsChecked ?? false,
                UsunSkladnikiKompletu = usunSkladnikiKompletuCheckBox.IsChecked ?? false,
                UsunMaterialy = usunMaterialyCheckBox.IsChecked ?? false,
                UsunDostawcow = usunDostawcowCheckBox.IsChecked ?? false,
                UsunKodyJpk = usunGrupyJpkCheckBox.IsChecked ?? false,
                UsunWariantyModelu = usunWariantyCheckBox.IsChecked ?? false,
                UsunProgiCenowe = usunProgiCenCheckBox.IsChecked ?? false,
                UsunZamienniki = usunZamiennikiCheckBox.IsChecked ?? false,
                UsunZalaczniki = usunZalcznikiCheckBox.IsChecked ?? false,
                UsunDzialySprzedazy = usunDzialySprzedazyCheckBox.IsChecked ?? false,
                NieAktualizujSymbolu = nieZmieniajSymboluCheckBox.IsChecked ?? false,
                NieAktualizujNazwy = nieZmieniajNazwCheckBox.IsChecked ?? false,
                NieImportujJesliIstnieje = nieImportujJesliIstniejeCheckBox.IsChecked ?? false,

                // Format CSV (zapisywanie w formacie logicznym)
                CsvSeparatorKolumn = CsvUstawieniaPotwierdzone ? CsvZnakNaNazwe(CsvKolumna) : null,
                CsvOgranicznikTekstu = CsvUstawieniaPotwierdzone ? CsvZnakNaNazwe(CsvOgranicznik) : null,
                CsvKodowanie = CsvUstawieniaPotwierdzone ? CsvKodowanie : null,

                // Schemat Insert
                SchematMapowania = wiersze.Select(w => w.schemat.WybranePole).ToList()
            };

            // Names are matched ignoring case, so saving "Hurt" when "HURT" exists replaces the
            // old profile. The stored name takes the casing just typed.
            var profilIstniejacy = ListaProfili.FirstOrDefault(p => p.NazwaProfilu.Equals(profil.NazwaProfilu, StringComparison.OrdinalIgnoreCase));
            if (profilIstniejacy != null)
                ListaProfili.Remove(profilIstniejacy);

            // The new or replacing profile is appended, so a replaced profile moves to the end of
            // the list box rather than keeping its old position.
            ListaProfili.Add(profil);
            // The whole list is written after every save, so the file on disk matches what the
            // list box shows.
            ZapiszProfileNaDysku();

            MessageBox.Show("Profil został zapisany.", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Applies a profile's column mapping to the currently loaded rows by position: entry i of
        /// SchematMapowania goes to row i. Only the mapping is applied here.
        /// </summary>
        private void ZastosujSchematDoWierszy(ProfilUstawien wybranyProfil)
        {
            // In batch mode there is no one to see a dialog, so the problem is logged and an
            // exception is thrown to stop the run. Interactively, a message box is shown and the
            // method returns.
            if (wiersze == null)
            {
                string msg = "Wystąpił błąd: próbowano zastosować schemat, zanim wczytano kolumny (wiersze == null).";
                if (_isBatchMode) { LogManager.Zaloguj($"BŁĄD KRYTYCZNY (ZastosujSchematDoWierszy): {msg}", false, null); throw new Exception(msg); }
                else { MessageBox.Show(msg, "Błąd ładowania profilu", MessageBoxButton.OK, MessageBoxImage.Error); }
                return;
            }

            if (wybranyProfil.SchematMapowania == null)
            {
                string msg = "Zapisany profil nie zawiera informacji o schemacie mapowania.";
                // A profile without a schema only logs a warning in batch mode and returns without
                // throwing, unlike the null-rows and count-mismatch cases, so a batch run
                // continues with the rows unchanged.
                if (_isBatchMode) { LogManager.Zaloguj($"OSTRZEŻENIE (ZastosujSchematDoWierszy): {msg}", false, null); return; }
                else { MessageBox.Show(msg, "Brak schematu", MessageBoxButton.OK, MessageBoxImage.Warning); }
                return;
            }

            // Mapping is purely positional, so the counts must be equal. A file with 5 columns and
            // a profile saved from a 6-column file would otherwise put fields against the wrong
            // columns.
            if (wiersze.Count == wybranyProfil.SchematMapowania.Count)
            {
                for (int i = 0; i < wiersze.Count; i++)
                {
                    // Sprawdzamy, czy pole z profilu istnieje na liście Comboboxa. Jeśli nie, wstawiamy domyślne ("---" jest pierwsze po Sort())
                    if (ComboboxLista.Contains(wybranyProfil.SchematMapowania[i]))
                        wiersze[i].schemat.WybranePole = wybranyProfil.SchematMapowania[i];
                    else
                        wiersze[i].schemat.WybranePole = ComboboxLista[0];
                }
                // Assigning the same collection again would not refresh the grid, because the
                // property value would not change. Clearing it first forces the grid to re-read
                // every row and show the new WybranePole values.
                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = wiersze;
            }
            else
            {
                // On a mismatch no row is changed. For example, wiersze.Count 5 against 6 saved
                // fields gives the message with both numbers, and in batch mode the run is aborted
                // by the exception.
                string msg = $"Liczba kolumn pliku ({wiersze.Count}) nie zgadza się z liczbą kolumn w profilu ({wybranyProfil.SchematMapowania.Count}). Operacja przerwana.";
                if (_isBatchMode) { LogManager.Zaloguj($"BŁĄD KRYTYCZNY (ZastosujSchematDoWierszy): {msg}", false, null); throw new Exception(msg); }
                else { MessageBox.Show(msg, "Błąd schematu", MessageBoxButton.OK, MessageBoxImage.Error); }
            }
        }

        private void listBoxProfile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listBoxProfile.SelectedItem != null)
            {
                // Double-clicking a profile does the same as the load button. The null sender and
                // event arguments mean that handler must not depend on them.
                btnZaladujProfil_Click(null, null);
            }
        }
    }
}
