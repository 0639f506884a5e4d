// Stand-in for the maker's add-on library ApiNexoDodatki (not to be had here).
// Its licence server can't be reached: both licence calls always refuse, at once. There is no
// outside service for the public address, so GetPublicIP fails and the caller's own fallback runs.
// What the usage log and the two report windows would send is kept in a local file
// ("wyslane.txt") in the data folder handed to ApiZenrilor; nothing goes to the network.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    public class DaneProgramu
    {
        public string Symbol { get; set; }
        public string Wersja { get; set; }
        public string Nazwa { get; set; }
    }

    public class Licencja
    {
        public string Klucz { get; set; }
        public DateTime WaznaDo { get; set; }
        public DateTime DataDzis { get; set; }
        public bool Zablokowana { get; set; }
    }

    public class ApiZenrilor
    {
        private static readonly object blokada = new object();
        private readonly string sciezkaDanych;
        internal static ApiZenrilor Ostatni;

        public ApiZenrilor(string sciezkaDanych)
        {
            this.sciezkaDanych = sciezkaDanych;
            Ostatni = this;
        }

        /// <summary>The licence server is not to be had: a licence without a key, expired and blocked.</summary>
        public Licencja PobierzLicencjeNexo(string nip, string symbol, string klucz, bool wymusPobranie)
        {
            return Odmowa();
        }

        public Licencja PobierzLicencjeAllInNexo(string nip, bool wymusPobranie)
        {
            return Odmowa();
        }

        public string GetPublicIP()
        {
            throw new InvalidOperationException("Brak usługi adresu publicznego.");
        }

        public void WyslijLog(string symbol, string nip, string wersja, string ip, string komputer, string firma)
        {
            Zapisz("LOG", string.Join(";", symbol, nip, wersja, ip, komputer, firma));
        }

        internal void Zapisz(string rodzaj, string tresc)
        {
            lock (blokada)
            {
                Directory.CreateDirectory(sciezkaDanych);
                File.AppendAllText(Path.Combine(sciezkaDanych, "wyslane.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + rodzaj + ": " + tresc + Environment.NewLine);
            }
        }

        private static Licencja Odmowa()
        {
            return new Licencja { Klucz = null, WaznaDo = DateTime.MinValue, DataDzis = DateTime.Today, Zablokowana = true };
        }
    }

    /// <summary>A text box and a send button; what is sent is kept in the local file.</summary>
    public class ZglosBladWindow : Window
    {
        public ZglosBladWindow(string nip, DaneProgramu dane, string tresc) : this("BŁĄD", nip, dane, tresc) { }

        protected ZglosBladWindow(string rodzaj, string nip, DaneProgramu dane, string tresc)
        {
            Title = rodzaj == "BŁĄD" ? "Zgłoś błąd" : "Wyślij sugestię";
            Width = 420;
            Height = 300;
            var pole = new TextBox { Text = tresc, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 200 };
            var wyslij = new Button { Content = "Wyślij" };
            wyslij.Click += (s, e) =>
            {
                ApiZenrilor.Ostatni?.Zapisz(rodzaj, string.Join(";", nip, dane?.Symbol, dane?.Wersja, pole.Text));
                Close();
            };
            var panel = new StackPanel();
            panel.Children.Add(pole);
            panel.Children.Add(wyslij);
            Content = panel;
        }
    }

    public class ZglosSugestieWindow : ZglosBladWindow
    {
        public ZglosSugestieWindow(string nip, DaneProgramu dane, string tresc) : base("SUGESTIA", nip, dane, tresc) { }
    }
}
