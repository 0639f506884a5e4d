using System;
using System.IO;
using System.Text;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Appends timestamped lines to a log file in SciezkaDoLogow. Between InicjalizujLogowanieDoPliku
    /// and ZakonczLogowanieDoPliku the lines go to that run's file; otherwise to a daily file.
    /// Safe to call from any thread; a failed write is ignored so logging never stops the caller.
    /// </summary>
    public static class LogManager
    {
        private static readonly object blokada = new object();
        private static string plikBiezacy = null;

        public static string SciezkaDoLogow
        {
            get { return Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "Logi"); }
        }

        public static void InicjalizujLogowanieDoPliku(string tryb)
        {
            string nazwa = string.Join("_", (tryb ?? "").Split(Path.GetInvalidFileNameChars()));
            lock (blokada)
            {
                plikBiezacy = Path.Combine(SciezkaDoLogow, nazwa + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");
            }
        }

        public static void ZakonczLogowanieDoPliku()
        {
            lock (blokada)
            {
                plikBiezacy = null;
            }
        }

        /// <param name="flaga">true marks an error or an important message ("[!]" in the line).</param>
        public static void Zaloguj(string wiadomosc, bool flaga = false, Exception wyjatek = null)
        {
            string linia = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + (flaga ? " [!] " : " ") + wiadomosc;
            if (wyjatek != null)
            {
                linia += Environment.NewLine + wyjatek;
            }
            lock (blokada)
            {
                try
                {
                    Directory.CreateDirectory(SciezkaDoLogow);
                    string plik = plikBiezacy ?? Path.Combine(SciezkaDoLogow, "log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                    File.AppendAllText(plik, linia + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
