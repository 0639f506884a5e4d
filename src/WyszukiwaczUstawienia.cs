using System.Collections.Generic;
using InsERT.Moria.PolaWlasne2;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The options of the current run: written on the UI thread before a worker starts, read by the
    /// workers and the engine.
    /// </summary>
    public static class WyszukiwaczUstawienia
    {
        public static ERodzajOperacji RodzajOperacji { get; set; }
        public static ERodzajDokonywanejOperacji RealizowanaOperacja { get; set; }
        public static EKluczWyszukiwania KluczWyszukiwania { get; set; }

        public static string UstawJmWszystkim { get; set; }
        public static string UstawRodzajWszystkim { get; set; }
        public static string UstawStawkeVATWszystkim { get; set; }
        public static bool UstawWszystkimPozycjom { get; set; }
        public static bool SkracajNazwy { get; set; }

        public static bool UsunCechy { get; set; }
        public static bool UsunDodatkoweJm { get; set; }
        public static bool UsunSkladnikiKompletu { get; set; }
        public static bool UsunMaterialy { get; set; }
        public static bool UsunKodyKreskoweJm { get; set; }
        public static bool UsunZdjecia { get; set; }
        public static bool UsunDostawcow { get; set; }
        public static bool UsunKodyJpk { get; set; }
        public static bool UsunWariantyModelu { get; set; }
        public static bool UsunProgiCenowe { get; set; }
        public static bool UsunZalaczniki { get; set; }
        public static bool UsunZamienniki { get; set; }
        public static bool UsunDzialySprzedazy { get; set; }

        public static bool NieAktualizujSymbolu { get; set; }
        public static bool NieAktualizujNazwy { get; set; }
        public static bool NieImportujJesliIstnieje { get; set; }

        /// <summary>
        /// The advanced custom fields of products; a field, because it is filled as an out argument.
        /// </summary>
        public static IEnumerable<IZaawansowanePoleWlasne> PolaAdv;
    }
}
