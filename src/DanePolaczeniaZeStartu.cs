using System;
using System.Text;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The connection to nexo given at start, from the login window or the command line. MainWindow
    /// logs in with it and KreatorSkrotuWindow pre-fills its fields from it.
    /// </summary>
    public static class DanePolaczeniaZeStartu
    {
        public static string Serwer { get; set; }
        public static string Baza { get; set; }
        public static string LoginNexo { get; set; }
        public static string HasloNexo { get; set; }
        /// <summary>
        /// true: Windows authentication to SQL Server; false: BazaUser and BazaPassword.
        /// </summary>
        public static bool Autentykacja { get; set; }
        public static string BazaUser { get; set; }
        public static string BazaPassword { get; set; }

        /// <summary>
        /// Reads the command line that KreatorSkrotuWindow writes (already split into arguments,
        /// without the program's path), fills the properties above and gives back the rest.
        /// "-enc" and "-autentykacja" take no value; every other switch takes the next argument,
        /// even one that starts with "-". With "-enc" the two passwords are Base64 of UTF-8.
        /// </summary>
        public static void WczytajLiniePolecen(string[] args, out string nip, out string klucz, out string profil, out string akcja)
        {
            nip = klucz = profil = akcja = "";
            Serwer = Baza = LoginNexo = HasloNexo = BazaUser = BazaPassword = "";
            Autentykacja = false;
            bool enc = false;

            for (int i = 0; i < args.Length; i++)
            {
                string nazwa = args[i];
                if (nazwa == "-enc")
                {
                    enc = true;
                    continue;
                }
                if (nazwa == "-autentykacja")
                {
                    Autentykacja = true;
                    continue;
                }
                if (i + 1 >= args.Length)
                    throw new ArgumentException("Brak wartości parametru " + nazwa + ".");
                string wartosc = args[++i];
                switch (nazwa)
                {
                    case "-serwer": Serwer = wartosc; break;
                    case "-baza": Baza = wartosc; break;
                    case "-login": LoginNexo = wartosc; break;
                    case "-haslo": HasloNexo = wartosc; break;
                    case "-sqluser": BazaUser = wartosc; break;
                    case "-sqlpass": BazaPassword = wartosc; break;
                    case "-nip": nip = wartosc; break;
                    case "-klucz": klucz = wartosc; break;
                    case "-profil": profil = wartosc; break;
                    case "-akcja": akcja = wartosc; break;
                    default: throw new ArgumentException("Nieznany parametr: " + nazwa + ".");
                }
            }

            if (enc)
            {
                HasloNexo = Encoding.UTF8.GetString(Convert.FromBase64String(HasloNexo));
                BazaPassword = Encoding.UTF8.GetString(Convert.FromBase64String(BazaPassword));
            }
        }
    }
}
