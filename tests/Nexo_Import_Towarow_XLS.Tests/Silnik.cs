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
    /// Sheets run through the main window's row steps as the workers run them (MainWindow.Uruchom in
    /// Okno.cs), and model rows through the engine as the workers' model branch calls it, over a fresh
    /// in-memory database per test.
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
            // As GenerujListy (MainWindow.ListyIProfile.cs) does when the sheet is loaded.
            U.PodajObiektTypu<IZaawansowanePolaWlasne>().SprobujPobracZaawansowanePolaWlasne<Asortyment>(out WyszukiwaczUstawienia.PolaAdv);
            Rozszerzenia.bledy = null;
            Wyszukiwacz.Ustaw(U);
            return U;
        }

        public static Podmiot Partner(string symbol) => new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = symbol }, Nazwa = symbol };

        public static T Jest<T>(Func<T, bool> warunek) where T : Encja => U.Baza.Zbior<T>().Single(warunek);

        public static string Plik(string rozszerzenie)
        {
            string sciezka = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + rozszerzenie);
            File.WriteAllBytes(sciezka, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            return sciezka;
        }

        /// <summary>A sheet and its mapping grid: each column mapped to the field of its header, one DGVRow per column.</summary>
        public static (DataTable, List<DGVRow>) Tabela(string[] pola, params string[][] wiersze)
        {
            var t = new DataTable();
            var schemat = new List<DGVRow>();
            for (int i = 0; i < pola.Length; i++)
            {
                t.Columns.Add("K" + i);
                schemat.Add(new DGVRow { ColExcel = pola[i], Index = i, schemat = new SchematRow { ListaPolTw = new List<string>(), WybranePole = pola[i] } });
            }
            foreach (string[] w in wiersze)
                t.Rows.Add(w);
            return (t, schemat);
        }

        /// <summary>The sheet loaded and mapped in the main window.</summary>
        public static MainWindow Arkusz(string[] pola, params string[][] wiersze)
        {
            var (t, schemat) = Tabela(pola, wiersze);
            return new MainWindow(U, t, schemat);
        }

        /// <summary>A run of the given kind over a sheet of one row; its result.</summary>
        public static WynikOperacji Uruchom(ERodzajOperacji rodzaj, params (string pole, string wartosc)[] k)
        {
            return Arkusz(k.Select(x => x.pole).ToArray(), k.Select(x => x.wartosc).ToArray()).Uruchom(rodzaj).Single();
        }

        /// <summary>An import run's row: the product it stored (null if none) and the row's messages.</summary>
        public static (IAsortyment, string) Importuj(params (string pole, string wartosc)[] k)
        {
            WynikOperacji w = Uruchom(ERodzajOperacji.Import, k);
            Asortyment a = U.Baza.Zbior<Asortyment>().SingleOrDefault(x => w.Symbol != null && x.Symbol == w.Symbol);
            return (U.PodajObiektTypu<IAsortymenty>().Znajdz(a), w.Bledy);
        }

        /// <summary>An update run's row for a stored product, recognised by its symbol; the row's messages.</summary>
        public static string Aktualizuj(Asortyment towar, params (string pole, string wartosc)[] k)
        {
            return Uruchom(ERodzajOperacji.Aktualizacja, k.Prepend(("Symbol", towar.Symbol)).ToArray()).Bledy;
        }

        /// <summary>One sheet row and the mapping grid, for the engine's model calls.</summary>
        public static (DataRow, List<DGVRow>) Wiersz(params (string pole, string wartosc)[] k)
        {
            var (t, schemat) = Tabela(k.Select(x => x.pole).ToArray(), k.Select(x => x.wartosc).ToArray());
            return (t.Rows[0], schemat);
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
