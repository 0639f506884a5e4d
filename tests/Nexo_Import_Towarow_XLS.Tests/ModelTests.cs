/*
 * Tests model and variant rows. ModelZWariantami seeds a stored model M1 and imports products,
 * linking those whose symbol starts with W to it. Model runs one row in Import or Aktualizacja
 * mode and returns a pair of results, which the tests read for status, errors and the delete flag.
 * Model symbols and product symbols are matched regardless of case. Some errors arrive in Bledy,
 * while others are thrown as exceptions.
 */
using System;
using System.Linq;
using InsERT.Moria.ModelDanych;
using Xunit;
using static Nexo_Import_Towarow_XLS.Tests.Silnik;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>Model and variant rows, as every worker runs them when Model-Symbol is mapped.</summary>
    public class ModelTests
    {
        private const ERodzajOperacji Import = ERodzajOperacji.Import, Aktualizacja = ERodzajOperacji.Aktualizacja;

        /// <summary>A stored model "M1" with the given products (imported first) as its variants.</summary>
        private static Model ModelZWariantami(params string[] warianty)
        {
            // The model is added straight to the store rather than imported, so each test starts
            // from an existing model.
            var model = Start().Baza.Dodaj(new Model { Sygnatura = new Sygnatura { PelnaSygnatura = "M1" }, Nazwa = "Koszulka" });
            foreach (string symbol in warianty)
            {
                var (a, _) = Importuj(("Symbol", symbol), ("Nazwa", symbol));
                // Only W symbols are linked, on both sides of the relation (Model and
                // Asortymenty). Others such as KOSZ-L stay free for UstawWariant to link.
                if (symbol.StartsWith("W"))
                {
                    a.Dane.Model = model;
                    model.Asortymenty.Add(a.Dane);
                }
            }
            return model;
        }

        [Fact]
        public void Model_TworzonyZNazwaIZdjeciem()
        {
            Start();
            // A fresh import with a name, a description and a photo file. The stored photo is
            // expected to hold 7 bytes.
            var (m, w) = Model(Import, ("Model-Symbol", "M1"), ("Model-Nazwa", "Koszulka"), ("Model-Opis", "bawełna"), ("Model-Zdjęcie", Plik(".jpg")));

            Assert.Null(m.Bledy);
            Assert.Null(w);
            var model = Jest<Model>(x => x.Sygnatura.PelnaSygnatura == "M1");
            Assert.Equal(("Koszulka", "bawełna", 7), (model.Nazwa, model.Opis, model.Zdjecia.Single().Dane.Length));
        }

        [Fact]
        public void Model_TenSamSymbolWKolejnychWierszach_BladWierszaBezBledowPoprzednich()
        {
            Start();
            // The same row is run three times: the first creates the model and the next two fail.
            var bledy = Enumerable.Range(0, 3).Select(_ => Model(Import, ("Model-Symbol", "MOD-KOS"), ("Model-Nazwa", "Koszulka")).Item1.Bledy).ToList();

            Assert.Null(bledy[0]);
            Assert.Equal(bledy[1], bledy[2]);
            // The second and third error texts are equal and each contains the duplicate message
            // only once, so errors do not pile up from earlier rows.
            Assert.Single(bledy[2].Split('\n'), l => l.Contains("Model o symbolu MOD-KOS już istnieje."));
        }

        [Fact]
        public void Model_DodajWlasciwosc()
        {
            var model = ModelZWariantami();
            // "Rozmiar:L:tak:nie:M" is name:feature:unique:required:default, and the default M is
            // added as a feature after L.
            var (_, w) = Model(Aktualizacja, ("Model-Symbol", "m1"), ("Model-DodajWłaściwość", "Rozmiar:L:tak:nie:M"));

            Assert.Equal(EStatusOperacji.Zaktualizowano, w.Status);
            var wm = model.WlasciwosciModelu.Single();
            Assert.Equal(("Rozmiar", true, false, "M"), (wm.Wlasciwosc.Nazwa, wm.Unikalna, wm.Wymagana, wm.DomyslnaCechaAsortymentu?.Nazwa));
            Assert.Equal(new[] { "L", "M" }, wm.Wlasciwosc.CechyAsortymentu.Select(c => c.Nazwa));
        }

        [Fact]
        public void Model_UstawWariantZCecha()
        {
            var model = ModelZWariantami("KOSZ-L");
            // "kosz-l" finds KOSZ-L and "Rozmiar:L" gives it the property and feature. The
            // variant's name becomes the model name plus the feature, "Koszulka L".
            var (_, w) = Model(Aktualizacja, ("Model-Symbol", "M1"), ("Model-UstawWariant", "kosz-l"), ("Model-CechaWariantu", "Rozmiar:L"));

            Assert.Null(w.Bledy);
            var a = Jest<Asortyment>(x => x.Symbol == "KOSZ-L");
            Assert.Same(model, a.Model);
            Assert.Same(a, model.Asortymenty.Single());
            var wa = a.WlasciwosciAsortymentu.Single();
            Assert.Equal(("Rozmiar", "L", "Koszulka L"), (wa.Wlasciwosc.Nazwa, wa.CechyAsortymentu.Single().Nazwa, a.Nazwa));
        }

        [Fact]
        public void Model_UsunWariant()
        {
            var model = ModelZWariantami("W1", "W2");
            // Unlinking W1 clears its Model and drops it from the model's list, leaving W2, while
            // the product itself stays.
            var (_, w) = Model(Aktualizacja, ("Model-Symbol", "M1"), ("Model-UsuńWariant", "w1"));

            Assert.Equal(EStatusOperacji.Usunieto, w.Status);
            Assert.Null(Jest<Asortyment>(x => x.Symbol == "W1").Model);
            Assert.Equal("W2", model.Asortymenty.Single().Symbol);
        }

        [Fact]
        public void Model_UsunWariantyModelu_OdpinaWszystkie()
        {
            var model = ModelZWariantami("W1", "W2", "W3", "W4");
            // With this static setting, updating the model row unlinks all of its variants.
            WyszukiwaczUstawienia.UsunWariantyModelu = true;
            var (m, _) = Model(Aktualizacja, ("Model-Symbol", "M1"), ("Model-Nazwa", "Koszulka"));

            Assert.Null(m.Bledy);
            Assert.Empty(model.Asortymenty);
            Assert.All(U.Baza.Zbior<Asortyment>(), a => Assert.Null(a.Model));
        }

        [Fact]
        public void Model_Usun_WAktualizacji()
        {
            ModelZWariantami("W1", "W2");
            // Model-Usuń deletes the model, sets CzyUsunac and unlinks every variant. The variant
            // column in the same row then produces no second result.
            var (m, w) = Model(Aktualizacja, ("Model-Symbol", "M1"), ("Model-Usuń", "tak"), ("Model-UstawWariant", "W1"));

            Assert.Equal((EStatusOperacji.Usunieto, true), (m.Status, m.CzyUsunac));
            Assert.Null(w);
            Assert.Empty(U.Baza.Zbior<Model>());
            Assert.All(U.Baza.Zbior<Asortyment>(), a => Assert.Null(a.Model));

            Start();
            // After Start, Model-Usuń during an import is skipped with a message.
            Assert.Contains("pomijana przy imporcie", Model(Import, ("Model-Symbol", "M1"), ("Model-Nazwa", "Nowy"), ("Model-Usuń", "tak")).Item1.Bledy);
        }

        [Fact]
        public void Model_Bledy_PustySymbolNieznanyModelZlaCecha()
        {
            ModelZWariantami("KOSZ-L");
            // An empty symbol throws instead of returning an error text.
            Assert.Contains("Podano pusty symbol modelu", Assert.ThrowsAny<Exception>(() => Model(Aktualizacja, ("Model-Symbol", ""), ("Model-UstawWariant", "KOSZ-L"))).Message);
            // An unknown model is one that Dodaj_Model would create, and it has no name to do so.
            Assert.Contains("Pole Model-Nazwa jest puste", Assert.ThrowsAny<Exception>(() => Model(Aktualizacja, ("Model-Symbol", "M9"), ("Model-UstawWariant", "KOSZ-L"))).Message);
            // Neither refused row created a model or linked KOSZ-L.
            Assert.Single(U.Baza.Zbior<Model>());
            Assert.Null(Jest<Asortyment>(x => x.Symbol == "KOSZ-L").Model);

            // "Właściwość:Cecha" without the property's name is refused with its message.
            var (_, w) = Model(Aktualizacja, ("Model-Symbol", "M1"), ("Model-UstawWariant", "KOSZ-L"), ("Model-CechaWariantu", ":Czerwony"));
            // The property part before the colon is empty, so the assignment fails and the error
            // names the whole value.
            Assert.Contains("Błąd podczas przypisywania właściwości :Czerwony", w.Bledy);
        }
    }
}
