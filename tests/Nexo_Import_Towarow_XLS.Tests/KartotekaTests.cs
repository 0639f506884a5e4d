/*
 * Tests how product-card columns are imported. Each test calls Start, sometimes passing flags,
 * countries, custom fields or contractors that must already exist, then runs Importuj with
 * column-value pairs and reads back the created Asortyment or the collected error text. Updates go
 * through Aktualizuj on the same entity and return their own error string, which the tests expect
 * to be empty or search for a message. Values are written in loose forms to pin down how each
 * column is parsed and matched: words like tak/nie/yes/1, fraction and percent rates, comma
 * decimals, padded spaces and mixed case.
 */
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using Xunit;
using static Nexo_Import_Towarow_XLS.Tests.Silnik;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>The product-card fields through ZnajdzCeche and the save.</summary>
    public class KartotekaTests
    {
        [Fact]
        public void PolaOgolne()
        {
            Start();
            // DopiszPrzed and DopiszPo wrap the Nazwa and Opis values, so "Nowy " + "Kubek" + "
            // duży" gives "Nowy Kubek duży", and "przed " + "opis" + " po" gives "przed opis po".
            var (_, bledy) = Importuj(("Symbol", "KUB-1"), ("Nazwa", "Kubek"), ("Nazwa-DopiszPo", " duży"), ("Nazwa-DopiszPrzed", "Nowy "),
                ("Opis", "opis"), ("Opis-DopiszPo", " po"), ("Opis-DopiszPrzed", "przed "), ("Uwagi", "uwaga"), ("Aktywny", "nie"));

            Assert.Empty(bledy);
            var t = Jest<Asortyment>(x => x.Symbol == "KUB-1");
            // Aktywny "nie" makes the product inactive. The four fields are compared as one tuple,
            // so a failure shows every value at once.
            Assert.Equal(("Nowy Kubek duży", "przed opis po", "uwaga", false), (t.Nazwa, t.Opis, t.Uwagi, t.Aktywny));
        }

        [Fact]
        public void VatIPodatki()
        {
            Start();
            // The two rates come in different spellings, the fraction 0.05 and the percent text
            // 8%. Both must resolve to existing VAT rates with the symbols 5 and 8.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Stawka Vat Sprzedaży", "0.05"), ("Stawka Vat Zakupu", "8%"), ("PKWiU", "10.11"),
                ("Obrót Marża", "tak"), ("Odwrotne Obciążenie", "zastosuj"), ("Podzielona Płatność", "podlega"), ("Kod CN", "6912"), ("Grupa JPK", "gtu 05"));

            Assert.Empty(bledy);
            var d = a.Dane;
            Assert.Equal(("5", "8", "10.11", "6912"), (d.StawkaVatSprzedaz.Symbol, d.StawkaVatKupno.Symbol, d.PKWiU, d.KodCN));
            // "tak" sets the margin flag, "zastosuj" and "podlega" set the two byte flags to 1,
            // and "gtu 05" is expected to store 16 in the JPK group field.
            Assert.Equal((true, (byte)1, (byte)1, 16L), (d.PodlegaObrotowiVATMarza, d.PodlegaOdwrotnemuObciazeniu, d.PodlegaPodzielonejPlatnosci, d.GrupaAsortymentuJpkVat));
        }

        [Fact]
        public void JednostkaPodstawowa_NieznanaTworzona_ZPodpolami()
        {
            Start();
            // The unknown unit name "karton" is created as a new unit instead of being reported.
            // Its sub-columns fill the base unit: mass 1.5, the mass unit found by the name
            // "kilogram" (symbol kg), the padded " 20,5 " read with a comma decimal as 20.5, PLU
            // 77, the device flag from "T", and the device name.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("JednostkaMiaryPodstawowa", "karton"), ("JednostkaMiaryPodstawowa-MasaBrutto", "1.5"),
                ("JednostkaMiaryPodstawowa-MasaBruttoJm", "kilogram"), ("JednostkaMiaryPodstawowa-RozmiarWys", " 20,5 "), ("JednostkaMiaryPodstawowa-KodPLU", "77"),
                ("JednostkaMiaryPodstawowa-WysyłajDoUF", "T"), ("JednostkaMiaryPodstawowa-NazwaDlaUF", "KARTON X"));

            Assert.Empty(bledy);
            var jm = a.Dane.PodstawowaJednostkaMiaryAsortymentu;
            // Assert.Same requires the base unit to point at the very unit object that is stored,
            // not at an equal one.
            Assert.Same(Jest<JednostkaMiary>(j => j.Symbol == "karton"), jm.JednostkaMiary);
            Assert.Equal((1.5m, "kg", 20.5m, 77, true, "KARTON X"), (jm.Masa.Value, jm.JednostkaMiaryMasy.Symbol, jm.RozmiarWysokosc.Value, jm.KodPLU.Value, jm.SynchronizujZUrzadzeniem, jm.NazwaAsortymentuDlaUrzadzeniaFiskalnego));
        }

        [Fact]
        public void KodKreskowyGlowny_NaNowymTowarze_IDodatkowy()
        {
            Start();
            // The main barcode arrives as a spreadsheet number in scientific form with a comma
            // decimal. 5,90123412345E+12 is 5.90123412345 × 10^12 = 5901234123450, and it must be
            // stored as that full digit string.
            var (a, _) = Importuj(("Nazwa", "X"), ("JednostkaMiaryPodstawowa-KodKreskowy", "5,90123412345E+12"), ("JednostkaMiaryPodstawowa-KodKreskowyDodatkowy", "2000000000017"));

            var jm = a.Dane.PodstawowaJednostkaMiaryAsortymentu;
            Assert.Equal("5901234123450", jm.PodstawowyKodKreskowy?.Kod);
            // The main code is also the first entry of KodyKreskowe, and the extra code is
            // appended after it.
            Assert.Equal(new[] { "5901234123450", "2000000000017" }, jm.KodyKreskowe.Select(k => k.Kod));
        }

        [Fact]
        public void KodKreskowyGlownyZLiterami_CzyszczonyWAktualizacji()
        {
            Start();
            // A code with letters and a dash is accepted at import. The update value "czyść" then
            // clears both the main code and the whole code list.
            var (a, _) = Importuj(("Nazwa", "X"), ("JednostkaMiaryPodstawowa-KodKreskowy", "AbC-123"));

            Assert.Empty(Aktualizuj(a.Dane, ("JednostkaMiaryPodstawowa-KodKreskowy", "czyść")));
            var jm = a.Dane.PodstawowaJednostkaMiaryAsortymentu;
            Assert.Null(jm.PodstawowyKodKreskowy);
            Assert.Empty(jm.KodyKreskowe);
        }

        [Fact]
        public void SklepInternetowy()
        {
            Start();
            var (a, bledy) = Importuj(("Nazwa", "X"), ("DoSklepuInternetowego", "nie"), ("DoSklepuInternetowego-EAN", "590"), ("DoSklepuInternetowego-Producent", "ACME"),
                ("DoSerwisuAukcyjnego", "yes"), ("DoSprzedażyMobilnej", "1"));

            Assert.Empty(bledy);
            Assert.Equal((true, true, true), (a.Dane.SklepInternetowy, a.Dane.SerwisAukcyjny, a.Dane.SprzedazMobilna));
            // Comparison-site attributes are stored with a numeric type, 2 for the EAN column and
            // 0 for Producent, in that order.
            Assert.Equal(new[] { (2, "590"), (0, "ACME") }, a.Dane.AtrybutyPorownywarekInternetowych.Select(x => ((int)x.Typ, x.Wartosc)));

            // "NULL" in an update removes only the EAN attribute, and the type-0 producer
            // attribute stays.
            Assert.Empty(Aktualizuj(a.Dane, ("DoSklepuInternetowego-EAN", "NULL")));
            Assert.Equal(new byte[] { 0 }, a.Dane.AtrybutyPorownywarekInternetowych.Select(x => x.Typ));
        }

        [Fact]
        public void Flaga_NadanaZKomentarzem_UsuwanaWAktualizacji()
        {
            // The flag "Pilne" is seeded so that the lowercase "pilne" in the sheet can be matched
            // to it.
            Start(new FlagaWlasna { Nazwa = "Pilne" });
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Flaga-Nadaj", "pilne"), ("Flaga-NadajKomentarz", "sprawdzić"));

            Assert.Empty(bledy);
            // The comment column ends up in FlagHeader.Description, not on the flag itself.
            Assert.Equal(("Pilne", "sprawdzić"), (a.Dane.FlagaWlasna.Nazwa, a.Dane.FlagHeader.Description));

            // "tak" in Flaga-Usuń during an update clears the product's flag.
            Assert.Empty(Aktualizuj(a.Dane, ("Flaga-Usuń", "tak")));
            Assert.Null(a.Dane.FlagaWlasna);
        }

        [Fact]
        public void Intrastat()
        {
            // The country is seeded and then found by its name written in lowercase, so the test
            // expects its EU code DE.
            Start(new Panstwo { KodPanstwaUE = "DE", Nazwa = "Niemcy" });
            var (a, bledy) = Importuj(("Nazwa", "X"), ("INTRASTAT-Uwzględniaj", "tak"), ("INTRASTAT-Domyślny kraj pochodzenia", "niemcy"),
                ("INTRASTAT-Jm uzupełniająca", "sztuka"), ("INTRASTAT-Wartość statystyczna", "ewidencyjna"), ("INTRASTAT-Opis do deklaracji", "kubki"));

            Assert.Empty(bledy);
            var d = a.Dane;
            // The tuple expects the country-source byte to be 1 and the description-source byte to
            // stay 0 after the two columns are set.
            Assert.Equal((true, "DE", (byte)1, "kubki", (byte)0), (d.UwzglednianyWIntrastacie, d.DomyslnePanstwoPochodzenia.KodPanstwaUE, d.SposobPobieraniaPanstwaPochodzenia, d.OpisDoIntrastatu, d.SposobPobieraniaOpisuDoIntrastatu));
            // The supplementary unit given as "sztuka" is expected to be the very same object as
            // the product's base unit.
            Assert.Same(d.PodstawowaJednostkaMiaryAsortymentu, d.UzupelniajacaJednostkaMiaryAsortymentu);
            // "ewidencyjna" selects the built-in record-price function for the statistical value.
            Assert.Equal(InsERT.Moria.Intrastat.WbudowaneFunkcjeWyliczaniaCenyStatystycznej.CenaEwidencyjna, d.FunkcjaWyliczaniaCenyStatystycznej);
        }

        [Fact]
        public void PolaWlasne_ProsteIZaawansowane()
        {
            // A dictionary custom field with its own list, where key 7 is shown as "Mały". The
            // sheet gives the text and the key is what gets stored.
            var slownik = new ZaawansowanePoleWlasne { Nazwa = "Rozmiar", Slownik = RodzajSlownikowegoZrodlaDanych.Wlasny };
            slownik.WartosciInt.Add(new PozycjaSlownika<int> { Klucz = 7, Wartosc = "Mały" });
            Start(slownik, new ZaawansowanePoleWlasne { Nazwa = "Kolor", Typ = TypSkalarnyZaawansowanegoPolaWlasnego.Tekstowy },
                new ZaawansowanePoleWlasne { Nazwa = "Waga", Typ = TypSkalarnyZaawansowanegoPolaWlasnego.LiczbaRzeczywista });
            // "MAŁY" must match "Mały" regardless of case, and "2,5" is read as 2.5 for the
            // real-number field. "Pole Własne 3" goes to the simple field PoleWlasne3. "Brak"
            // names no seeded field, so it produces the only error.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Pole Własne 3", "abc"), ("Pole Adv - Kolor", "zielony"), ("Pole Adv - Waga", "2,5"), ("Pole Adv - Rozmiar", "MAŁY"),
                ("Pole Adv - Brak", "1"));

            Assert.Equal("abc", a.Dane.PolaWlasne.PoleWlasne3);
            Assert.Equal(new object[] { "zielony", 2.5m, 7 }, new[] { "Kolor", "Waga", "Rozmiar" }.Select(n => a.Dane.PolaWlasneAdv[n]));
            Assert.Equal("\n\nBłąd przy ustawianiu Pole Adv - Brak: Nie udało się wczytać pola zaawansowanego Brak\n", bledy);

            // A value missing from the dictionary is reported and leaves key 7 in place. In the
            // same update, "reset" removes the Kolor entry from PolaWlasneAdv altogether.
            Assert.Contains("Nie znaleziono w słowniku pola własnego wartości \"Duży\"", Aktualizuj(a.Dane, ("Pole Adv - Rozmiar", "Duży"), ("Pole Adv - Kolor", "reset")));
            Assert.Equal(7, a.Dane.PolaWlasneAdv["Rozmiar"]);
            Assert.False(a.Dane.PolaWlasneAdv.ContainsKey("Kolor"));
        }

        [Fact]
        public void Producent()
        {
            // The producer must be found by NIP even though the sheet writes it with dashes:
            // 123-456-78-90 matches the stored 1234567890.
            Start(new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = "PROD" }, NIP = "1234567890" });
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Producent-SymbolPodmiotu", "123-456-78-90"), ("Producent-SymbolUKontrahenta", "P-1"), ("Producent-Rabat", "10"));

            Assert.Empty(bledy);
            var p = a.Dane.Producent();
            // Rabat "10" is stored as 0.1 with discount kind 2.
            Assert.Equal(("PROD", "P-1", (byte?)2, 0.1m), (p.Podmiot.Sygnatura.PelnaSygnatura, p.Symbol, p.RodzajDeklarowanegoRabatu, p.RabatDeklarowany.Value));
        }

        [Fact]
        public void DostawcaPodstawowy_UstawianyIUsuwany_JedenRaz()
        {
            Start(new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = "A" } }, new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = "B" } });
            // "a" finds contractor A by its signature regardless of case. The main supplier keeps
            // the symbol A-1, while the plain supplier B gets none.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("DostawcaPodstawowy-SymbolPodmiotu", "a"), ("DostawcaPodstawowy-SymbolUKontrahenta", "A-1"), ("Dostawca-SymbolPodmiotu", "B"));

            Assert.Empty(bledy);
            // Dostawcy() lists the main supplier first, then the others.
            Assert.Equal(new[] { ("A", "A-1"), ("B", null) }, a.Dane.Dostawcy().Select(d => (d.Podmiot.Sygnatura.PelnaSygnatura, d.Symbol)));

            // Removing the main supplier drops only A, leaving B as the single supplier.
            Assert.Empty(Aktualizuj(a.Dane, ("DostawcaPodstawowy-Usuń", "tak")));
            Assert.Equal("B", a.Dane.Dostawcy().Single().Podmiot.Sygnatura.PelnaSygnatura);
        }

        [Fact]
        public void DostawcaPodstawowy_KtoryJestProducentem_ZostajeDostawca()
        {
            Start(new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = "P" } });
            // One contractor is both producer and main supplier. Both roles must share one entry
            // in DaneAsortymentuDlaPodmiotow, which carries the supplier symbol S-1.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Producent-SymbolPodmiotu", "P"), ("DostawcaPodstawowy-SymbolPodmiotu", "P"), ("DostawcaPodstawowy-SymbolUKontrahenta", "S-1"));

            // The error text is passed as the assertion message, so a failure prints it.
            Assert.True(bledy == "", bledy);
            var wpis = Assert.Single(a.Dane.DaneAsortymentuDlaPodmiotow);
            Assert.Equal("S-1", wpis.Symbol);
        }

        [Fact]
        public void Skladniki_JednostkaPrzezAlias_DodawaneIUsuwane()
        {
            // The store returned by Start is used to give the existing kg unit the alias "kilo"
            // before any import.
            var kg = Start().Baza.Zbior<JednostkaMiary>().Single(j => j.Symbol == "kg");
            kg.Aliasy.Add(new AliasJednostkiMiary { Alias = "kilo", JednostkaMiary = kg });
            var (s, _) = Importuj(("Symbol", "MAKA"), ("Nazwa", "Mąka"), ("JednostkaMiaryPodstawowa", "kg"));
            // Składnik-Dodaj takes symbol:quantity:unit:price. "maka" must match MAKA regardless
            // of case, "KILO" resolves through the alias to the component's base unit, and "3,50"
            // is read as 3.5.
            var (k, bledy) = Importuj(("Rodzaj", "komplet"), ("Nazwa", "Zestaw"), ("Składnik-Dodaj", "maka:2.5:KILO:3,50"));

            Assert.Empty(bledy);
            var sk = Assert.Single(k.Dane.SkladnikiKompletu);
            Assert.Equal((s.Dane, 2.5m, 3.5m), (sk.Skladnik, sk.Ilosc, sk.Cena));
            Assert.Same(s.Dane.PodstawowaJednostkaMiaryAsortymentu, sk.JednostkaMiaryAsortymentu);
            // Adding the same component again with only "maka:4" replaces the quantity instead of
            // adding a second entry.
            Assert.Empty(Aktualizuj(k.Dane, ("Składnik-Dodaj", "maka:4")));
            Assert.Equal(4m, Assert.Single(k.Dane.SkladnikiKompletu).Ilosc);

            Assert.Empty(Aktualizuj(k.Dane, ("Składnik-Usuń", "MAKA")));
            Assert.Empty(k.Dane.SkladnikiKompletu);
            // Adding a component to a product that is not a kit returns an error.
            Assert.Contains("Asortyment nie jest kompletem", Aktualizuj(s.Dane, ("Składnik-Dodaj", "MAKA")));
        }

        [Fact]
        public void Zdjecia_ZPlikuLokalnego()
        {
            Start();
            // Plik supplies a file path with the given extension, and the uppercase .PNG extension
            // is accepted as well.
            string p1 = Plik(".png"), p2 = Plik(".PNG");
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Zdjęcie", p1), ("Zdjęcie Główne", p2), ("Zdjęcie", "C:/brak.jpg"));

            Assert.Equal("\n\nBłąd importu Zdjęcia: Nie znaleziono takiego pliku.\n", bledy);
            // The missing file is reported, and the other two are stored in sheet order, each
            // expected to hold 7 bytes. Only the one from "Zdjęcie Główne" is marked as main.
            Assert.Equal(new[] { (7, false), (7, true) }, a.Dane.Zdjecia.Select(z => (z.Dane.Length, z.Podstawowe)));
        }

        [Fact]
        public void GrupaCechaDzial_TworzoneIPrzypisane_PotemUsuwane()
        {
            Start();
            // The group, the two features and the sales department are created when missing, and "
            // Kuchnia " is trimmed to the symbol "Kuchnia".
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Grupa", "Kubki"), ("Cecha", "Czerwony"), ("Cecha", "Nowość"), ("Dział Sprzedaży", " Kuchnia "));

            Assert.Empty(bledy);
            Assert.Same(Jest<GrupaAsortymentu>(g => g.Nazwa == "Kubki"), a.Dane.Grupa);
            Assert.Equal(new[] { "Czerwony", "Nowość" }, a.Dane.Cechy.Select(c => c.Nazwa));
            Assert.Same(Jest<DzialSprzedazy>(d => d.Symbol == "Kuchnia"), a.Dane.DzialySprzedazy.Single());

            // Removal values are matched regardless of case ("czerwony", "KUCHNIA"), and each
            // removes only the named entry.
            Assert.Empty(Aktualizuj(a.Dane, ("Cecha-Usuń", "czerwony"), ("Dział Sprzedaży-Usuń", "KUCHNIA"), ("Grupa", "kubki")));
            Assert.Equal("Nowość", a.Dane.Cechy.Single().Nazwa);
            Assert.Empty(a.Dane.DzialySprzedazy);
            // A feature name made only of a space is refused with an error and leaves the existing
            // features unchanged.
            Assert.Contains("Błąd przy tworzeniu Cechy ( )", Aktualizuj(a.Dane, ("Cecha", " ")));
            Assert.Equal("Nowość", a.Dane.Cechy.Single().Nazwa);
        }
    }
}
