/*
 * Checks the row-wide parts of the import: supplier and customer entries, an extra unit of measure
 * with its conversion, the removal of extra units, attachments and the minimum stock. Each test
 * runs Start with the records it needs and imports a row with Importuj. It may then update the
 * same item with Aktualizuj, whose result is the error text. Finally it reads the stored item back
 * and compares several values at once as a tuple.
 */
using System.Linq;
using InsERT.Moria.ModelDanych;
using Xunit;
using static Nexo_Import_Towarow_XLS.Tests.Silnik;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>The row-wide calls: suppliers, customers, the extra unit, attachments and the stock.</summary>
    public class WierszTests
    {
        [Fact]
        public void Dostawca_ZeWszystkimiPolami()
        {
            Start(Partner("DOST"), new JakoscDostawy { Nazwa = "Dobra" }, new Waluta { Symbol = "EUR" });
            // Lookups ignore case and outer spaces: dost finds DOST, dobra finds Dobra, eur finds
            // EUR, and pc sets the discount kind. The price text 12.50 zł is read as 12.5.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Dostawca-SymbolPodmiotu", "dost"), ("Dostawca-SymbolUKontrahenta", "D-7"), ("Dostawca-NazwaUKontrahenta", "Kubek D"),
                ("Dostawca-Ocena", " dobra "), ("Dostawca-TerminRealizacji", "5"), ("Dostawca-CenaDeklarowanaNetto", "12.50 zł"), ("Dostawca-CenaDeklarowanaWaluta", "eur"),
                ("Dostawca-RodzajRabatu", " pc "), ("Dostawca-Rabat", "15"));

            Assert.Empty(bledy);
            var d = a.Dane.Dostawcy().Single();
            Assert.Equal(("DOST", "D-7", "Kubek D", "Dobra", 5), (d.Podmiot.Nazwa, d.Symbol, d.Nazwa, d.JakoscDostawy.Nazwa, d.SredniCzasDostawy.Value));
            // The Netto column stores a net price, so CenaBrutto is false. A discount of 15 is
            // stored as the fraction 0.15.
            Assert.Equal((12.5m, false, "EUR", (byte)2, 0.15m), (d.CenaDeklarowana.Value, d.CenaBrutto, d.WalutaCenyDeklarowanej.Symbol, d.RodzajDeklarowanegoRabatu.Value, d.RabatDeklarowany.Value));
        }

        [Fact]
        public void Odbiorca_OsobnyWpisObokDostawcy_RabatProcentowy()
        {
            Start(Partner("KLIENT"), new JakoscDostawy { Nazwa = "Dobra" });
            // Using the same partner as supplier and as customer gives two separate entries, each
            // with its own symbol.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Dostawca-SymbolPodmiotu", "KLIENT"), ("Dostawca-SymbolUKontrahenta", "D-1"), ("Odbiorca-SymbolPodmiotu", "KLIENT"),
                ("Odbiorca-SymbolUKontrahenta", "O-1"), ("Odbiorca-NazwaUKontrahenta", "Kubek O"), ("Odbiorca-Ocena", "Dobra"), ("Odbiorca-TerminRealizacji", "3"),
                ("Odbiorca-CenaDeklarowanaBrutto", "20"), ("Odbiorca-RodzajRabatu", "PC"), ("Odbiorca-Rabat", "15"));

            Assert.Empty(bledy);
            Assert.Equal("D-1", a.Dane.Dostawcy().Single().Symbol);
            var o = a.Dane.Odbiorcy().Single();
            Assert.Equal(("KLIENT", "O-1", "Kubek O", "Dobra", 3), (o.Podmiot.Nazwa, o.Symbol, o.Nazwa, o.JakoscDostawy.Nazwa, o.SredniCzasDostawy.Value));
            // The Brutto column sets CenaBrutto to true. With no currency column, the price
            // currency is PLN.
            Assert.Equal((20m, true, "PLN", (byte)2, 0.15m), (o.CenaDeklarowana.Value, o.CenaBrutto, o.WalutaCenyDeklarowanej.Symbol, o.RodzajDeklarowanegoRabatu.Value, o.RabatDeklarowany.Value));
        }

        [Fact]
        public void DostawcaIOdbiorca_BledneLiczby_ZostawiajaZapisane()
        {
            Start(Partner("HURT-01"));
            var (a, _) = Importuj(("Nazwa", "X"), ("Dostawca-SymbolPodmiotu", "HURT-01"), ("Dostawca-TerminRealizacji", "5"), ("Dostawca-Rabat", "10"),
                ("Odbiorca-SymbolPodmiotu", "HURT-01"), ("Odbiorca-CenaDeklarowanaNetto", "20"), ("Odbiorca-Rabat", "10"));
            // Each of the four bad numbers adds one error line and leaves the value stored by the
            // import: 5, 10 percent as 0.1, and 20.
            string bledy = Aktualizuj(a.Dane, ("Dostawca-SymbolPodmiotu", "HURT-01"), ("Dostawca-TerminRealizacji", "pięć"), ("Dostawca-Rabat", "dużo"),
                ("Odbiorca-SymbolPodmiotu", "HURT-01"), ("Odbiorca-CenaDeklarowanaNetto", "tanio"), ("Odbiorca-Rabat", "dużo"));

            Assert.Equal(4, bledy.Split('\n').Count(l => l.Contains("wymagana wartość liczbowa")));
            var (d, o) = (a.Dane.Dostawcy().Single(), a.Dane.Odbiorcy().Single());
            Assert.Equal((5, 0.1m, 20m, 0.1m), (d.SredniCzasDostawy.Value, d.RabatDeklarowany.Value, o.CenaDeklarowana.Value, o.RabatDeklarowany.Value));
        }

        [Fact]
        public void NieznanyPartner_KomunikatyIBezWpisow()
        {
            Start();
            // NIEMA matches no partner, so each of the four partner columns adds a line naming it.
            // The two bad terms still give their own messages, and no partner entry is created.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("DostawcaPodstawowy-SymbolPodmiotu", "NIEMA"), ("Producent-SymbolPodmiotu", "NIEMA"),
                ("Dostawca-SymbolPodmiotu", "NIEMA"), ("Odbiorca-SymbolPodmiotu", "NIEMA"), ("Dostawca-TerminRealizacji", "pięć"), ("Odbiorca-TerminRealizacji", "trzy"));

            Assert.Equal(4, bledy.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Count(l => l.Contains("NIEMA")));
            Assert.Equal(2, bledy.Split('\n').Count(l => l.Contains("TerminRealizacji, wymagana wartość liczbowa całkowita")));
            Assert.Empty(a.Dane.DaneAsortymentuDlaPodmiotow);
        }

        [Fact]
        public void DodatkowaJednostka_ZPrzelicznikiemKodemIWymiarami()
        {
            Start();
            // SZT in capitals matches the basic unit, and the decimal commas in 30,5 and 6,1 are
            // accepted.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("DodatkowaJednostkaMiary", "karton"), ("DodatkowaJednostkaMiary-DoJednostki", "SZT"), ("DodatkowaJednostkaMiary-Przelicznik", "12"),
                ("DodatkowaJednostkaMiary-KodKreskowy", "5900000000012"), ("DodatkowaJednostkaMiary-Szerokość", "30,5"), ("DodatkowaJednostkaMiary-Wysokość", "20"),
                ("DodatkowaJednostkaMiary-Długość", "40"), ("DodatkowaJednostkaMiary-MasaBrutto", "6,1"), ("DodatkowaJednostkaMiary-MasaBruttoJm", "kg"));

            Assert.Empty(bledy);
            var jm = a.Dane.JednostkiMiar.Single(j => j.JednostkaMiary.Symbol == "karton");
            var p = jm.PrzelicznikJednostkiPodrzednej.Single();
            // A factor of 12 is stored as 1 of the lower unit to 12 of the upper one, and the
            // upper one is the item's basic unit.
            Assert.Equal((a.Dane.PodstawowaJednostkaMiaryAsortymentu, 1m, 12m), (p.JednostkaNadrzedna, p.LiczbaJednostkiPodrzednej, p.LiczbaJednostkiNadrzednej));
            Assert.Equal(("5900000000012", 30.5m, 20m, 40m, 6.1m, "kg"), (jm.PodstawowyKodKreskowy.Kod, jm.RozmiarSzerokosc.Value, jm.RozmiarWysokosc.Value, jm.RozmiarDlugosc.Value, jm.Masa.Value, jm.JednostkaMiaryMasy.Symbol));
        }

        [Fact]
        public void DodatkowaJednostka_BezKolumnUFIPrzelicznikaZostawiaZapisane_BlednyPrzelicznikToJeden()
        {
            Start();
            var karton = new[] { ("DodatkowaJednostkaMiary", "karton"), ("DodatkowaJednostkaMiary-DoJednostki", "szt") };
            var (a, _) = Importuj(karton.Prepend(("Nazwa", "Kubek")).Append(("DodatkowaJednostkaMiary-Przelicznik", "24")).Append(("DodatkowaJednostkaMiary-WysyłajDoUF", "tak")).ToArray());
            var jm = a.Dane.JednostkiMiar.Single(j => j.JednostkaMiary.Symbol == "karton");

            // Updating without the factor and WysyłajDoUF columns returns no errors and keeps the
            // 24 and the sync flag set by the import.
            Assert.Empty(Aktualizuj(a.Dane, karton));
            Assert.Equal((true, 24m), (jm.SynchronizujZUrzadzeniem, jm.PrzelicznikJednostkiPodrzednej.Single().LiczbaJednostkiNadrzednej));

            // An unreadable factor is reported, and the conversion falls back to 1.
            var (b, bledy) = Importuj(karton.Prepend(("Nazwa", "Talerz")).Append(("DodatkowaJednostkaMiary-Przelicznik", "dużo")).ToArray());
            Assert.Contains("Błąd przy odczycie DodatkowaJmPrzelicznik", bledy);
            Assert.Equal(1m, b.Dane.JednostkiMiar.Single(j => j.JednostkaMiary.Symbol == "karton").PrzelicznikJednostkiPodrzednej.Single().LiczbaJednostkiNadrzednej);
        }

        [Fact]
        public void UsunDodatkoweJm_PodstawowaPoDwochDodatkowych_ZostajeSama()
        {
            Start();
            var (a, _) = Importuj(("Nazwa", "Kubek"), ("DodatkowaJednostkaMiary", "karton"), ("DodatkowaJednostkaMiary-DoJednostki", "szt"));
            Aktualizuj(a.Dane, ("DodatkowaJednostkaMiary", "paleta"), ("DodatkowaJednostkaMiary-DoJednostki", "szt"));
            // The cast relies on JednostkiMiar being a List here. Moving the basic unit from the
            // front to the end places it after karton and paleta.
            var jednostki = (System.Collections.Generic.List<JednostkaMiaryAsortymentu>)a.Dane.JednostkiMiar;
            jednostki.Add(jednostki[0]);
            jednostki.RemoveAt(0);
            WyszukiwaczUstawienia.UsunDodatkoweJm = true;

            Assert.Empty(Aktualizuj(a.Dane, ("Nazwa", "Kubek")));
            // With UsunDodatkoweJm on, any update drops both extra units and keeps only szt.
            Assert.Equal(new[] { "szt" }, a.Dane.JednostkiMiar.Select(j => j.JednostkaMiary.Symbol));
        }

        [Fact]
        public void Zalacznik_DlaZapisanegoTowaru_INieDlaNowego()
        {
            Start(new KategoriaElementuBibliotekiDokumentow { Nazwa = "Instrukcje" });
            string plik = Plik(".pdf");
            // On a new item the attachment is refused with a message, and nothing is stored.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Załącznik-Link", plik));
            Assert.Contains("Załączniki można dodać tylko podczas aktualizacji towaru", bledy);
            Assert.Empty(U.Baza.Zbior<ElementBibliotekiZalacznikow>());

            // On update, the category instrukcje matches Instrukcje regardless of case, and the
            // attachment is linked to this item.
            Assert.Empty(Aktualizuj(a.Dane, ("Załącznik-Link", plik), ("Załącznik-Nazwa", "Instrukcja"), ("Załącznik-Opis", "PL"), ("Załącznik-Kategoria", "instrukcje")));
            var z = Jest<ElementBibliotekiZalacznikow>(e => true);
            Assert.Equal(("Instrukcja", "PL", "Instrukcje", 7), (z.Nazwa, z.Opis, z.Kategoria.Nazwa, z.Zawartosc.Length));
            Assert.Same(a.Dane, z.Asortymenty.Single());
        }

        [Fact]
        public void StanMinimalny_DlaWskazanegoMagazynu()
        {
            Start(new Magazyn { Symbol = "MAG2", Nazwa = "Sklep" });
            // The warehouse is found by its name Sklep rather than its symbol, and 3,5 is read as
            // 3.5.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("StanMinimalny", "3,5"), ("StanDlaMagazynu", "Sklep"));

            Assert.Empty(bledy);
            var s = a.Dane.Stany.Single();
            Assert.Equal(("MAG2", 3.5m), (s.Magazyn.Symbol, s.StanMinimalny.Value));
            // An unknown warehouse name is reported in the errors.
            Assert.Contains("Nie znaleziono magazynu: Hurt", Aktualizuj(a.Dane, ("StanDlaMagazynu", "Hurt"), ("StanMinimalny", "1")));
        }
    }
}
