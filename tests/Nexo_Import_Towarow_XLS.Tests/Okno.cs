using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Sfera;

// Empty placeholders for the WPF and Windows Forms names that the using lines and fields of the
// program's MainWindow pieces name (ComboBox is in Kreator.cs): the desktop
// runtime doesn't run here.
namespace System.Windows { public class Window { } }
namespace System.Windows.Forms { }
namespace System.Windows.Threading { }
namespace System.Windows.Controls
{
    /// <summary>The mapping grid: only its rows, one DGVRow per sheet column.</summary>
    public class DataGrid { public List<object> Items { get; } = new List<object>(); }
    public class DataGridCell { }
}

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The members of the main window that its row steps use, as plain fields: the loaded sheet, the
    /// mapping grid and the managers that UruchomSfere sets.
    /// </summary>
    public partial class MainWindow
    {
        private readonly Uchwyt sfera;
        private readonly DataTable dTable;
        private readonly System.Windows.Controls.DataGrid dataGridView1 = new System.Windows.Controls.DataGrid();
        private static List<DGVRow> SchematImportu;
        private static IRodzajeAsortymentu managerRodzajuAsortymentu;
        private static IAsortymenty managerAsor;
        private static ICenniki managerCenniki;
        private static IPozycjeCennika managerPozCen;
        private static ISzablonyAsortymentu szablony;

        /// <summary>A sheet loaded and mapped, over a logged-in handle.</summary>
        internal MainWindow(Uchwyt uchwytSfery, DataTable arkusz, List<DGVRow> mapowanie)
        {
            sfera = uchwytSfery;
            dTable = arkusz;
            SchematImportu = mapowanie;
            dataGridView1.Items.AddRange(mapowanie);
            // As UruchomSfere (MainWindow.Uruchomienie.cs) does after logging in.
            managerAsor = uchwytSfery.PodajObiektTypu<IAsortymenty>();
            managerRodzajuAsortymentu = uchwytSfery.PodajObiektTypu<IRodzajeAsortymentu>();
            managerCenniki = uchwytSfery.PodajObiektTypu<ICenniki>();
            managerPozCen = uchwytSfery.PodajObiektTypu<IPozycjeCennika>();
            szablony = uchwytSfery.PodajObiektTypu<ISzablonyAsortymentu>();
        }

        /// <summary>
        /// Every row of the sheet through the steps of the worker of the given kind, in their order and
        /// with their handling of a failed step: importWorker_DoWork (MainWindow.xaml.cs),
        /// updateWorker_DoWork (MainWindow.Aktualizacja.cs),
        /// updImpWorker_DoWork (MainWindow.Uruchomienie.cs). The
        /// workers themselves can't be loaded here; their model branch, demo limit, progress report and
        /// Dispose calls are left out. Gives each row's result.
        /// </summary>
        internal List<WynikOperacji> Uruchom(ERodzajOperacji rodzaj)
        {
            Wyszukiwacz.Ustaw(sfera);
            WyszukiwaczUstawienia.RodzajOperacji = rodzaj;
            var wyniki = new List<WynikOperacji>();
            foreach (DataRow wiersz in dTable.Rows)
            {
                var wynik = new WynikOperacji();
                IAsortyment towar = null;
                try
                {
                    // The lookup: only the update worker stops when it fails.
                    if (rodzaj != ERodzajOperacji.Import || WyszukiwaczUstawienia.NieImportujJesliIstnieje)
                    {
                        try { towar = WyszukajTowar(wiersz, WyszukiwaczUstawienia.KluczWyszukiwania); }
                        catch (Exception) when (rodzaj != ERodzajOperacji.Aktualizacja) { }
                    }
                    if (rodzaj == ERodzajOperacji.Import && towar != null)
                    {
                        string symbol = towar.Dane.Symbol;
                        towar = null;
                        throw new Exception("Pominięto - asortyment (" + symbol + ") już istnieje");
                    }
                    if (towar == null && rodzaj == ERodzajOperacji.Aktualizacja)
                        throw new Exception("Nie znaleziono towaru do aktualizacji");
                    bool nowy = towar == null;
                    if (nowy)
                        wynik.DodajBledyPodOperacji(DodajTowar(ref towar, wiersz));
                    else
                    {
                        WynikOperacji wynikTwr = AktualizujTowar(ref towar, wiersz);
                        if (wynikTwr.CzyUsunac)
                        {
                            towar.WycofajZmiany();
                            towar.Usun();
                            wynik.Status = EStatusOperacji.Usunieto;
                            wyniki.Add(wynik);
                            continue;
                        }
                        wynik.DodajBledyPodOperacji(wynikTwr);
                    }
                    wynik.Symbol = towar.Dane.Symbol;
                    wynik.Nazwa = towar.Dane.Nazwa;
                    wynik.Bledy += DodajDoKompletu(ref towar, wiersz);
                    wynik.Bledy += DodajJakoMaterial(ref towar, wiersz);
                    if (!towar.Zapisz())
                    {
                        Rozszerzenia.WypiszBledy(towar);
                        wynik.Bledy += Rozszerzenia.getBledy();
                        towar = null;
                        throw new Exception(wynik.Bledy);
                    }
                    wynik.Status = nowy ? EStatusOperacji.Dodano : EStatusOperacji.Zaktualizowano;
                    wynik.Bledy += DodajCeny(towar.Dane, towar.Dane.PozycjeCennika.ToList(), wiersz);
                }
                catch (Exception ex)
                {
                    if (towar != null)
                    {
                        Rozszerzenia.WypiszBledy(towar);
                        wynik.Bledy = ex.Message + "\n" + Rozszerzenia.getBledy();
                    }
                    else wynik.Bledy = ex.Message;
                    wynik.Status = EStatusOperacji.Blad;
                    Rozszerzenia.bledy = null;
                }
                wyniki.Add(wynik);
            }
            return wyniki;
        }
    }
}
