using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using InsERT.Mox.Product;
using Nexo_Import_Towarow_XLS.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>
    /// The engine driven as the workers drive it (MainWindow.xaml.cs importWorker_DoWork with
    /// DodajTowar, MainWindow.6 updateWorker_DoWork with AktualizujTowar, and their model branch),
    /// over a fresh in-memory database per test.
    /// </summary>
    internal static class Silnik
    {
        public static Uchwyt U;

        /// <summary>A new database with the given entities, Ustaw, and every option at its default.</summary>
        public static Uchwyt Start(params Encja[] dane)
        {
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
            U = new MenedzerPolaczen().Polacz(DanePolaczenia.Jawne("test", Guid.NewGuid().ToString()), ProductId.Subiekt);
            foreach (Encja e in dane)
                U.Baza.Dodaj(e);
            foreach (PropertyInfo p in typeof(WyszukiwaczUstawienia).GetProperties(BindingFlags.Public | BindingFlags.Static))
                p.SetValue(null, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null);
            // As GenerujListy (MainWindow.5) does when the sheet is loaded.
            U.PodajObiektTypu<IZaawansowanePolaWlasne>().SprobujPobracZaawansowanePolaWlasne<Asortyment>(out WyszukiwaczUstawienia.PolaAdv);
            Rozszerzenia.bledy = null;
            Wyszukiwacz.Ustaw(U);
            return U;
        }

        public static T Jest<T>(Func<T, bool> warunek) where T : Encja => U.Baza.Zbior<T>().Single(warunek);

        public static string Plik(string rozszerzenie)
        {
            string sciezka = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + rozszerzenie);
            File.WriteAllBytes(sciezka, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            return sciezka;
        }

        /// <summary>One sheet row and the mapping grid: one DGVRow per column.</summary>
        public static (DataRow, List<DGVRow>) Wiersz(params (string pole, string wartosc)[] k)
        {
            var t = new DataTable();
            var schemat = new List<DGVRow>();
            for (int i = 0; i < k.Length; i++)
            {
                t.Columns.Add("K" + i);
                schemat.Add(new DGVRow { ColExcel = k[i].pole, Index = i, schemat = new SchematRow { ListaPolTw = new List<string>(), WybranePole = k[i].pole } });
            }
            return (t.Rows.Add(k.Select(x => (object)x.wartosc).ToArray()), schemat);
        }

        /// <summary>An import run's row: DodajTowar, then the worker's save. A failed save throws, as there.</summary>
        public static (IAsortyment, string) Importuj(params (string pole, string wartosc)[] k)
        {
            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Import;
            WyszukiwaczUstawienia.RealizowanaOperacja = ERodzajDokonywanejOperacji.Dodanie;
            var (row, schemat) = Wiersz(k);
            var wynik = new WynikOperacji();
            IAsortyment a = U.PodajObiektTypu<IAsortymenty>().Utworz();
            bool komplet = k.Any(x => x.pole == "Rodzaj" && x.wartosc == "komplet");
            var rodzaje = U.PodajObiektTypu<IRodzajeAsortymentu>().DaneDomyslne;
            var szablony = U.PodajObiektTypu<ISzablonyAsortymentu>().DaneDomyslne;
            a.Dane.Rodzaj = komplet ? rodzaje.Komplet : rodzaje.Towar;
            a.WypelnijNaPodstawieSzablonu(komplet ? szablony.Komplet : szablony.Towar);
            Wyszukiwacz.UstalWybranyMagazynStanow(row, schemat);
            foreach (var (pole, wartosc) in k)
                wynik.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche(pole, wartosc, ref a));
            Wiersze(ref a, row, schemat, wynik);
            if (a.Dane.Symbol == null)
                a.AutoSymbol();
            if (!a.Zapisz())
                throw new Exception(string.Join("\n", a.Bledy));
            wynik.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodatkowaJm(ref a, row, schemat));
            Assert.True(a.Zapisz());
            return (a, wynik.Bledy);
        }

        /// <summary>An update run's row for a stored product: AktualizujTowar, then the worker's save.</summary>
        public static string Aktualizuj(Asortyment towar, params (string pole, string wartosc)[] k)
        {
            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Aktualizacja;
            WyszukiwaczUstawienia.RealizowanaOperacja = ERodzajDokonywanejOperacji.Aktualizacja;
            var (row, schemat) = Wiersz(k);
            var wynik = new WynikOperacji();
            IAsortyment a = U.PodajObiektTypu<IAsortymenty>().Znajdz(towar);
            wynik.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodatkowaJm(ref a, row, schemat));
            Wyszukiwacz.UstalWybranyMagazynStanow(row, schemat);
            foreach (var (pole, wartosc) in k)
                wynik.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche(pole, wartosc, ref a));
            Wiersze(ref a, row, schemat, wynik);
            Assert.True(a.Zapisz(), string.Join("\n", a.Bledy));
            return wynik.Bledy;
        }

        private static void Wiersze(ref IAsortyment a, DataRow row, List<DGVRow> schemat, WynikOperacji wynik)
        {
            wynik.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajDostawce(ref a, row, schemat));
            wynik.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajOdbiorce(ref a, row, schemat));
            wynik.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajZalacznik(ref a, row, schemat));
        }

        /// <summary>A model row in a run of the given kind: Dodaj_Model, then Dodaj_DoModelu unless the model goes.</summary>
        public static (WynikOperacji, WynikOperacji) Model(ERodzajOperacji tryb, params (string pole, string wartosc)[] k)
        {
            WyszukiwaczUstawienia.RodzajOperacji = tryb;
            var (row, schemat) = Wiersz(k);
            WynikOperacji model = Wyszukiwacz.Dodaj_Model(row, schemat);
            WynikOperacji wariant = model == null || !model.CzyUsunac ? Wyszukiwacz.Dodaj_DoModelu(row, schemat) : null;
            return (model, wariant);
        }
    }
}
