/*
 * Holds the main window's static state, together with the plain data classes used around it. That
 * state is a one-second timer with its counters, the CSV parsing defaults, the loaded mapping
 * table and the Nexo manager references. ProfilUstawien is an XML-serializable settings profile
 * whose mapping list and CSV fields mirror the window's static values. PozycjaRaportu pairs a
 * product with a message and a removal flag. WynikOperacji carries the outcome of one operation
 * and can append a sub-operation's error text to its own. Being static, the MainWindow fields have
 * one value for the whole process, shared by every window instance.
 */
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.PolaWlasne2;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Zmienne

        /// <summary>
        /// Starts false; as a static field it is not reset when another MainWindow instance is
        /// created.
        /// </summary>
        private static bool UI_Zaladowano = false;

		/// <summary>
		/// System.Timers.Timer with a 1000 ms interval, created disabled; its Elapsed handler runs
		/// on a thread-pool thread rather than the WPF dispatcher thread, so UI work from it has to
		/// be marshalled.
		/// </summary>
		private static System.Timers.Timer timerAutoOperacji = new System.Timers.Timer(1000); //1 sekunda
        /// <summary>
        /// The timer counters all start at zero and have no upper bound set here.
        /// </summary>
        private static int timerAutoOperacji_Sekund = 0;
        private static int ustawionoSekund = 0;
        private static int ileWyswietlonoRazyMsgBoxZTimera = 0;
        
        private static bool ZapisanoSchematLokalnie = false;

        /// <summary>
        /// Kept as char here, while ProfilUstawien stores the same settings as strings, so moving a
        /// value between them takes a conversion.
        /// </summary>
        private static char CsvKolumna = ';'; //domyslny: srednik
        private static char CsvOgranicznik = '"'; //domyslny: cudzyslow
        /// <summary>
        /// The encoding is kept by name, as in ProfilUstawien.CsvKodowanie; "UTF-8" is a name that
        /// Encoding.GetEncoding accepts.
        /// </summary>
        private static string CsvKodowanie = "UTF-8";
        private static bool CsvUstawieniaPotwierdzone = false;
        private static bool CsvPierwszyHeader = true;

        /// <summary>
        /// Starts null, so any code reading it must allow for there being no table yet.
        /// </summary>
        private static DataTable wczytanySchematDT = null;
        /// <summary>
        /// The trailing zeros are kept in the decimal's scale, so ToString gives
        /// "1.00000000000000", though the value compares equal to 1.
        /// </summary>
        public static decimal Precision = 1.00000000000000m;

        /// <summary>
        /// Starts as an empty list rather than null, so it can be iterated before anything is
        /// added.
        /// </summary>
        private static List<DGVRow> SchematImportu = new List<DGVRow>();
        /// <summary>
        /// All manager references start null; calls through one before it is assigned throw
        /// NullReferenceException.
        /// </summary>
        private static IRodzajeAsortymentu managerRodzajuAsortymentu = null;
        private static IAsortymenty managerAsor = null;
        private static ICenniki managerCenniki = null;
        private static IPozycjeCennika managerPozCen = null;
        private static IProstePolaWlasne prostePolaWlasne = null;
        private static ISzablonyAsortymentu szablony = null;
        /// <summary>Set when a column is mapped to an invoice field; nothing reads it.</summary>
        private bool RozpoznawanieFV = false;

        #endregion
	}

    ///<summary>
    ///Klasa uzytkownika
    ///</summary>
    class NexoUzytkownik
    {
        public string Login { get; set; }
        public string Nazwa { get; set; }

        /// <summary>
        /// Leaves Login and Nazwa null.
        /// </summary>
        public NexoUzytkownik()
        { }
        public NexoUzytkownik(string login, string nazwa)
        {
            this.Login = login;
            this.Nazwa = nazwa;
        }
    }

	///<summary>
	///Klasa profilu: ustawienia importu towarow
	///</summary>
	[XmlType("ProfilUstawien")]
    public class ProfilUstawien
    {
        /// <summary>
        /// XmlSerializer writes each public read/write property here as an element named after it,
        /// so renaming a property stops profiles saved under the old name from filling it.
        /// </summary>
        public string NazwaProfilu { get; set; }

        #region Ustawienia wyboru pliku
        public string SciezkaPliku { get; set; }
        /// <summary>
        /// Element z listy rozwijanej ustawiony przez użytkownika do wczytania (CSV - nazwa pliku z rozszerzeniem, Excel - nazwa arkusza)
        /// </summary>
        public string WybranyArkusz { get; set; }
        /// <summary>
        /// Never null after construction, because the constructor creates an empty list.
        /// </summary>
        public List<string> SchematMapowania { get; set; }
        public bool RadioAdresWww { get; set; }
        #endregion
        #region Ustawienia operacji

        public string RodzajAsortymentu { get; set; }
        public string Vat { get; set; }
        public string Jm { get; set; }

        public bool UstawWszystkim { get; set; }
        public bool SkrocNazwy { get; set; }
        /// <summary>
        /// "Symbol", "EAN", "PLU", "ISBN"
        /// </summary>
        public string RozpoznajWg { get; set; }

        public bool UsunCechy { get; set; }
        public bool UsunZdjecia { get; set; }
        public bool UsunDodatkoweJm { get; set; }
        public bool UsunKodyKreskoweJm { get; set; }
        public bool UsunSkladnikiKompletu { get; set; }
        public bool UsunMaterialy { get; set; }
        public bool UsunDostawcow { get; set; }
        public bool UsunKodyJpk { get; set; }
        public bool UsunWariantyModelu { get; set; }
        public bool UsunProgiCenowe { get; set; }
        public bool UsunZamienniki { get; set; }
        public bool UsunZalaczniki { get; set; }
        public bool UsunDzialySprzedazy { get; set; }

        public bool NieAktualizujSymbolu { get; set; }
        public bool NieAktualizujNazwy { get; set; }
        public bool NieImportujJesliIstnieje { get; set; }
        #endregion
        #region Ustawienia CSV
        /// <summary>
        /// Stored as strings for XML; an empty or multi-character value has to be dealt with when
        /// it is turned back into the char fields on MainWindow.
        /// </summary>
        public string CsvSeparatorKolumn { get; set; }
		public string CsvOgranicznikTekstu { get; set; } //domyslny: cudzyslow
		public string CsvKodowanie { get; set; } //domyslny: UTF-8
		#endregion

		/// <summary>
		/// Only the mapping list is initialised; the other strings stay null and the bools false,
		/// which is what a profile whose XML lacks those elements ends up with.
		/// </summary>
		public ProfilUstawien()
        {
            this.SchematMapowania = new List<string>();
        }
    }

    public class PozycjaRaportu
    {
        public IAsortyment towar { get; set; }
        public string wiadomosc { get; set; }
        public bool usun { get; set; } //pomocnicza wartosc do okreslenia czy usunac dany wpis raportu

        /// <summary>
        /// The three constructors differ only in defaults: wiadomosc is "" and usun is false unless
        /// passed in.
        /// </summary>
        public PozycjaRaportu(IAsortyment towar)
        {
            this.towar = towar;
            this.wiadomosc = "";
            this.usun = false;
        }

        public PozycjaRaportu(IAsortyment towar, string wiadomosc)
        {
            this.towar = towar;
            this.wiadomosc = wiadomosc;
            this.usun = false;
        }

        public PozycjaRaportu(IAsortyment towar, string wiadomosc, bool usun)
        {
            this.towar = towar;
            this.wiadomosc = wiadomosc;
            this.usun = usun;
        }
    }

    public class WynikOperacji
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public ERodzajOperacji RodzajOperacji { get; set; }
        public EStatusOperacji Status { get; set; }
        public string Bledy { get; set; }
        public bool CzyUsunac { get; set; }
        public int WierszExcela { get; set; }

        /// <summary>
        /// Only this constructor sets CzyUsunac explicitly; the others leave it at the bool
        /// default, also false, and all leave Bledy null.
        /// </summary>
        public WynikOperacji()
        {
            this.CzyUsunac = false;
        }

        /// <summary>
        /// Sets only the row number; Symbol, Nazwa and Bledy stay null, and RodzajOperacji and
        /// Status keep their enums' zero value.
        /// </summary>
        public WynikOperacji(int nrWierszExcela)
        {
            this.WierszExcela = nrWierszExcela;
        }

        public WynikOperacji(string symbol, string nazwa)
        {
            this.Symbol = symbol;
            this.Nazwa = nazwa;
        }

        public WynikOperacji(string symbol, string nazwa, ERodzajOperacji rodzajOperacji)
        {
            this.Symbol = symbol;
            this.Nazwa = nazwa;
            this.RodzajOperacji = rodzajOperacji;
        }

        public WynikOperacji(string symbol, string nazwa, ERodzajOperacji rodzajOperacji, EStatusOperacji status)
        {
            this.Symbol = symbol;
            this.Nazwa = nazwa;
            this.RodzajOperacji = rodzajOperacji;
            this.Status = status;
        }

        /// <summary>
        /// Appends the sub-operation's errors after a newline and skips null or empty ones; a null
        /// Bledy concatenates as empty, so null + "\n" + "X" gives "\nX", starting with a newline.
        /// </summary>
        public void DodajBledyPodOperacji(WynikOperacji wynikPodOperacji)
        {
            if (wynikPodOperacji != null && wynikPodOperacji.Bledy != null && wynikPodOperacji.Bledy != "")
            {
                this.Bledy = this.Bledy + "\n" + wynikPodOperacji.Bledy;
            }
        }
    }
}
