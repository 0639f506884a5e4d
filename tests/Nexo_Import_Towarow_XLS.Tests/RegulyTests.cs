/*
 * Checks, through the shared helpers, the per-field rules behind ZnajdzCeche: which words mean yes
 * and no, which word clears a text field, the length limits and their shortening switch, the
 * messages for an unknown VAT rate or mass unit, and that empty cells on update leave fields as
 * stored. Each test calls Start before anything else.
 */
using System;
using System.Linq;
using InsERT.Moria.ModelDanych;
using Xunit;
using static Nexo_Import_Towarow_XLS.Tests.Silnik;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>The rules that every field of ZnajdzCeche rests on.</summary>
    public class RegulyTests
    {
        [Fact]
        public void SlowaTakNie()
        {
            Start();
            var (a, _) = Importuj(("Nazwa", "X"));
            // Spaces inside a word are ignored, so " t a k " must read as yes and "No" as no. Each
            // pass first sets the opposite value, so the assert proves that the call changed it.
            foreach (var (slowo, tak) in new[] { (" t a k ", true), ("No", false) })
            {
                a.Dane.Aktywny = !tak;
                Assert.Null(Wyszukiwacz.ZnajdzCeche("Aktywny", slowo, ref a).Bledy);
                Assert.True(a.Dane.Aktywny == tak, slowo);
            }
            // An unknown word returns an error and leaves the field as the last loop pass set it,
            // which is false.
            Assert.Contains("Błędna wartość pola Aktywny", Wyszukiwacz.ZnajdzCeche("Aktywny", "może", ref a).Bledy);
            Assert.False(a.Dane.Aktywny);
        }

        [Fact]
        public void SlowaCzyszczace()
        {
            Start();
            var (a, _) = Importuj(("Nazwa", "X"));
            a.Dane.PolaWlasne.PoleWlasne1 = "x";
            // The clearing word, even with spaces inside, sets the text field to null. Any other
            // word is stored unchanged.
            Wyszukiwacz.ZnajdzCeche("Pole Własne 1", " c z y ś ć ", ref a);
            Assert.Null(a.Dane.PolaWlasne.PoleWlasne1);
            Wyszukiwacz.ZnajdzCeche("Pole Własne 1", "nic", ref a);
            Assert.Equal("nic", a.Dane.PolaWlasne.PoleWlasne1);
        }

        [Fact]
        public void LimityDlugosci()
        {
            Start();
            // 65 characters: 60 S plus five digits, one more than the 64 that a shortened Symbol
            // keeps.
            string symbol = new string('S', 60) + "12345";
            Assert.Contains("Za długi Symbol", Importuj(("Symbol", symbol), ("Nazwa", "X")).Item2);
            Assert.Contains("Za długa Nazwa", Importuj(("Nazwa", new string('N', 256))).Item2);
            Assert.Empty(U.Baza.Zbior<Asortyment>());

            // With shortening on, the same over-long values are cut to 64 and 255 characters
            // instead of being rejected.
            WyszukiwaczUstawienia.SkracajNazwy = true;
            var (a, _) = Importuj(("Symbol", symbol), ("Nazwa", new string('N', 256)));
            Assert.Equal((symbol[..64], 255), (a.Dane.Symbol, a.Dane.Nazwa.Length));
        }

        [Fact]
        public void NieznanaStawkaVatIJednostka_KomunikatWBledach()
        {
            Start();
            // The message drops the percent sign from the rate. Both unknown values leave their
            // fields as before: the rate stays 23 and the mass unit stays null.
            var (a, bledy) = Importuj(("Nazwa", "X"), ("Stawka Vat Sprzedaży", "17%"), ("JednostkaMiaryPodstawowa-MasaBruttoJm", "funt"));

            Assert.Contains("Nie znaleziono stawki VAT \"17\"", bledy);
            Assert.Contains("nie istnieje jednostka masy o symbolu funt", bledy);
            Assert.Equal("23", a.Dane.StawkaVatSprzedaz.Symbol);
            Assert.Null(a.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryMasy);
        }

        [Fact]
        public void PustaKomorka_ZostawiaPoleJakBylo()
        {
            Start(new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = "P" }, Nazwa = "P" }, new FlagaWlasna { Nazwa = "F" });
            var kolumny = new[] { ("Nazwa", "X"), ("Stawka Vat Sprzedaży", "8"), ("Grupa", "G"), ("Pole Własne 1", "p"), ("JednostkaMiaryPodstawowa-KodKreskowy", "123"),
                ("JednostkaMiaryPodstawowa-MasaBrutto", "2"), ("Producent-SymbolPodmiotu", "P"), ("Flaga-Nadaj", "F"), ("INTRASTAT-Opis do deklaracji", "o"),
                ("Cena Ewidencyjna", "9.99"), ("Dostawca-SymbolPodmiotu", "P"), ("Odbiorca-SymbolPodmiotu", "P"), ("DodatkowaJednostkaMiary", "kg") };
            static string Stan(Asortyment d) => string.Join("|", d.StawkaVatSprzedaz.Symbol, d.Grupa?.Nazwa, d.PolaWlasne.PoleWlasne1,
                d.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy?.Kod, d.PodstawowaJednostkaMiaryAsortymentu.Masa, d.Producent()?.Podmiot.Nazwa,
                d.FlagaWlasna?.Nazwa, d.OpisDoIntrastatu, d.CenaEwidencyjna, d.Dostawcy().Count(), d.Odbiorcy().Count(), d.JednostkiMiar.Count);
            var (a, bledy) = Importuj(kolumny);
            Assert.Empty(bledy);
            // Twelve values are joined with |. The price is expected with a decimal comma, and the
            // unit count of 2 is the basic unit plus kg.
            Assert.Equal("8|G|p|123|2|P|F|o|9,99|1|1|2", Stan(a.Dane));

            // Every column except Nazwa is sent with an empty cell. The state must not change, and
            // the returned errors must be an empty string.
            bledy = Aktualizuj(a.Dane, kolumny.Skip(1).Select(k => (k.Item1, "")).ToArray());
            Assert.Equal("8|G|p|123|2|P|F|o|9,99|1|1|2", Stan(a.Dane));
            Assert.True(bledy == "", bledy);
        }
    }
}
