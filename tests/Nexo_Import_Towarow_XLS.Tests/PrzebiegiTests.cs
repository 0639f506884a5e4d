/*
 * Tests whole-sheet runs. Arkusz builds a sheet from a header row and data rows, and Uruchom runs
 * it in the given mode and returns one result per row with a status and error text. Products are
 * often imported first with Importuj so that update rows have something to find. The search key
 * (symbol, name or supplier symbol) is chosen through the static
 * WyszukiwaczUstawienia.KluczWyszukiwania before the run.
 */
using System.Linq;
using InsERT.Moria.ModelDanych;
using Xunit;
using static Nexo_Import_Towarow_XLS.Tests.Silnik;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>Whole sheets through the main window's row steps: recognition, prices, kits and materials, update and import.</summary>
    public class PrzebiegiTests
    {
        [Fact]
        public void AktualizacjaIImport_ZapisanyAktualizowany_NowyDodany()
        {
            Start();
            Importuj(("Symbol", "KUB-01"), ("Nazwa", "Kubek"));
            // In AktualizacjaIImport a known symbol is updated and an unknown one is added.
            // Results come in row order.
            var wyniki = Arkusz(new[] { "Symbol", "Nazwa" }, new[] { "KUB-01", "Kubek duży" }, new[] { "TAL-01", "Talerz" }).Uruchom(ERodzajOperacji.AktualizacjaIImport);

            Assert.Equal(new[] { EStatusOperacji.Zaktualizowano, EStatusOperacji.Dodano }, wyniki.Select(w => w.Status));
            Assert.Equal(new[] { ("KUB-01", "Kubek duży"), ("TAL-01", "Talerz") }, U.Baza.Zbior<Asortyment>().Select(a => (a.Symbol, a.Nazwa)));
        }

        [Fact]
        public void KluczNazwa_ZnalezionyAktualizowany_NieznalezionyBledem()
        {
            Start();
            Importuj(("Symbol", "KUB-01"), ("Nazwa", "Kubek"));
            // With the name as the key, "KUBEK" finds "Kubek". In update mode an unknown name is
            // an error, with a message ending in "; ".
            WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.Nazwa;
            var wyniki = Arkusz(new[] { "Opis", "Nazwa" }, new[] { "biały", "KUBEK" }, new[] { "płaski", "Talerz" }).Uruchom(ERodzajOperacji.Aktualizacja);

            Assert.Equal((EStatusOperacji.Zaktualizowano, "biały"), (wyniki[0].Status, Jest<Asortyment>(a => a.Symbol == "KUB-01").Opis));
            Assert.Equal((EStatusOperacji.Blad, "Nie znaleziono pozycji o takiej nazwie (Talerz); "), (wyniki[1].Status, wyniki[1].Bledy));
        }

        [Fact]
        public void Ceny_WDwochCennikach_ZProgiem_IBlednaWartoscia()
        {
            Start();
            // A second price list is added, and its columns are named "Cennik <Tytul> <field>".
            U.Baza.Dodaj(new Cennik { Tytul = "Hurtowy", Waluta = Jest<Waluta>(w => w.Symbol == "PLN") });
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Cennik Podstawowy Netto", "12.345"), ("Cennik Hurtowy Netto", "10 PLN"), ("Cennik Hurtowy Próg cenowy", "5"),
                ("Cennik Hurtowy Marża", "dużo"));

            Assert.Equal("Błąd przy odczycie Cennik Hurtowy Marża\n", bledy);
            // "12.345" is rounded to 12.35 and "10 PLN" is read without its currency text. Próg
            // cenowy 5 becomes the minimum quantity. "dużo" as the margin is the only error, and
            // both prices are still saved.
            Assert.Equal(new[] { ("Podstawowy", 0m, 12.35m), ("Hurtowy", 5m, 10m) }, a.Dane.PozycjeCennika.Select(p => (p.Cennik.Tytul, p.IloscMinAsortymentu, p.CenaNetto)));
        }

        [Fact]
        public void DoKompletuIJakoMaterial_ZIlosciaKosztemIJednostka()
        {
            Start();
            Importuj(("Symbol", "ZESTAW"), ("Nazwa", "Zestaw"), ("Rodzaj", "komplet"));
            Importuj(("Symbol", "MONTAZ"), ("Nazwa", "Montaż"), ("Rodzaj", "usługa"));
            // zKompletu adds this product to the kit ZESTAW with a quantity and cost. MateriałDo
            // adds it as a material to the service MONTAZ, and "SZT" resolves to the product's
            // base unit.
            var (a, bledy) = Importuj(("Symbol", "SRUBA"), ("Nazwa", "Śruba"), ("zKompletu", "zestaw"), ("zKompletu-Ilość", "4"), ("zKompletu-Koszt", "0.5"),
                ("MateriałDo", "montaz"), ("MateriałDo-Ilość", "2.5"), ("MateriałDo-Jm", "SZT"));

            Assert.Empty(bledy);
            var s = Jest<Asortyment>(x => x.Symbol == "ZESTAW").SkladnikiKompletu.Single();
            Assert.Equal((a.Dane, 4m, 0.5m), (s.Skladnik, s.Ilosc, s.Cena));
            var m = Jest<Asortyment>(x => x.Symbol == "MONTAZ").Materialy.Single();
            Assert.Equal((a.Dane, 2.5m, a.Dane.PodstawowaJednostkaMiaryAsortymentu), (m.AsortymentMaterialu, m.Ilosc, m.JednostkaMiaryAsortymentu));

            (_, bledy) = Importuj(("Symbol", "KLUCZ"), ("Nazwa", "Klucz"), ("zKompletu", "MONTAZ"), ("MateriałDo", "ZESTAW"));
            // Each wrong target gives one error, and the messages are joined without separators:
            // MONTAZ is not a kit and ZESTAW is not a service.
            Assert.Equal("Błąd podczas próby dodawania do kompletu: Asortyment \"MONTAZ\" nie jest kompletemBłąd podczas próby dodawania materiału do usługi: Asortyment \"ZESTAW\" nie jest usługą", bledy);
        }

        [Fact]
        public void UsunTowar_WAktualizacji_UsuwaZapisany()
        {
            Start();
            Importuj(("Symbol", "TAL-01"), ("Nazwa", "Talerz"));
            // "tak" in Usuń Towar deletes the product that the row finds.
            var w = Arkusz(new[] { "Symbol", "Usuń Towar" }, new[] { "TAL-01", "tak" }).Uruchom(ERodzajOperacji.Aktualizacja).Single();

            Assert.Equal(EStatusOperacji.Usunieto, w.Status);
            Assert.Empty(U.Baza.Zbior<Asortyment>());
        }

        [Fact]
        public void KluczSymbolDostawcy_NowyDostajeSymbole_DrugiPrzebiegGoZnajduje()
        {
            // Partner seeds contractors with these symbols, which the supplier and customer
            // columns refer to.
            Start(Partner("HURT-01"), Partner("HURT-02"));
            WyszukiwaczUstawienia.KluczWyszukiwania = EKluczWyszukiwania.SymbolDostawcy;
            string[] pola = { "Symbol", "Nazwa", "DostawcaPodstawowy-SymbolPodmiotu", "DostawcaPodstawowy-SymbolUKontrahenta", "Dostawca-SymbolPodmiotu",
                "Dostawca-SymbolUKontrahenta", "Odbiorca-SymbolPodmiotu", "Odbiorca-SymbolUKontrahenta" };
            string[] wiersz = { "TAC-01", "Taca", "HURT-01", "H-TAC", "HURT-02", "H2-TAC", "HURT-01", "O-TAC" };

            // The first run finds nothing, adds the product and writes the symbols for the main
            // supplier, the supplier and the customer. The second run finds the product by those
            // symbols and updates it with no error.
            Assert.Equal(EStatusOperacji.Dodano, Arkusz(pola, wiersz).Uruchom(ERodzajOperacji.AktualizacjaIImport).Single().Status);
            Assert.Equal(new[] { "H-TAC", "H2-TAC", "O-TAC" }, Jest<Asortyment>(a => a.Symbol == "TAC-01").DaneAsortymentuDlaPodmiotow.Select(d => d.Symbol));
            var w = Arkusz(pola, wiersz).Uruchom(ERodzajOperacji.AktualizacjaIImport).Single();
            Assert.Equal((EStatusOperacji.Zaktualizowano, ""), (w.Status, w.Bledy));
        }

        [Fact]
        public void JakoMaterial_PusteKomorki_BezBledu_IloscJeden()
        {
            Start();
            Importuj(("Symbol", "MONTAZ"), ("Nazwa", "Montaż"), ("Rodzaj", "usługa"));
            // Empty Ilość and Koszt cells are not errors, and the quantity defaults to 1. The row
            // with an empty MateriałDo adds no material.
            var wyniki = Arkusz(new[] { "Nazwa", "MateriałDo", "MateriałDo-Ilość", "MateriałDo-Koszt" }, new[] { "Śruba", "MONTAZ", "", "" }, new[] { "Nakrętka", "", "", "" })
                .Uruchom(ERodzajOperacji.Import);

            Assert.Equal(new[] { "", "" }, wyniki.Select(w => w.Bledy));
            Assert.Equal(1m, Jest<Asortyment>(x => x.Symbol == "MONTAZ").Materialy.Single().Ilosc);
        }

        [Fact]
        public void JakoMaterial_KropkaPoAngielsku_BlednyKosztZostawiaZapisany()
        {
            Start();
            Importuj(("Symbol", "MONTAZ"), ("Nazwa", "Montaż"), ("Rodzaj", "usługa"));
            Importuj(("Symbol", "SRUBA"), ("Nazwa", "Śruba"), ("MateriałDo", "MONTAZ"), ("MateriałDo-Koszt", "7"));
            // Under en-US, "2.5" must still be read as 2.5, while "tanio" is not a number in any
            // culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var w = Arkusz(new[] { "Symbol", "MateriałDo", "MateriałDo-Ilość", "MateriałDo-Koszt" }, new[] { "SRUBA", "MONTAZ", "2.5", "tanio" })
                .Uruchom(ERodzajOperacji.Aktualizacja).Single();

            Assert.Contains("MateriałDo-Koszt - wartość nie jest liczbą", w.Bledy);
            var m = Jest<Asortyment>(x => x.Symbol == "MONTAZ").Materialy.Single();
            // The bad cost is reported, but the quantity update still applies and the cost keeps
            // its earlier 7.
            Assert.Equal((2.5m, 7m), (m.Ilosc, m.Cena));
        }
    }
}
