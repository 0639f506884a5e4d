using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Nexo_Import_Towarow_XLS;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Tests
{
    public class LiniaPolecenTests
    {
        // Encrypt, EscapeArg and the appends below are KreatorSkrotuWindow's (Encrypt,
        // EscapeArg, UpdateCommand), with the form's fields as parameters.
        private static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return "";
            try { return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText)); }
            catch { return "BŁĄD SZYFROWANIA"; }
        }

        private static string EscapeArg(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }

        private static string Polecenie(string serwer, string baza, string login, string hasloNexo, bool autentykacja, string sqlUser, string sqlPass, string nip, string klucz, string nazwaProfilu, string akcja, bool szyfruj)
        {
            var appExe = @"C:\Program Files\Import\Nexo_Import_Towarow_XLS.exe";
            var sb = new StringBuilder();
            sb.Append($"\"{appExe}\" ");
            sb.Append($"-serwer \"{EscapeArg(serwer)}\" ");
            sb.Append($"-baza \"{EscapeArg(baza)}\" ");
            sb.Append($"-login \"{EscapeArg(login)}\" ");
            if (szyfruj)
            {
                sb.Append("-enc ");
                sb.Append($"-haslo \"{Encrypt(hasloNexo)}\" ");
            }
            else
            {
                sb.Append($"-haslo \"{EscapeArg(hasloNexo)}\" ");
            }
            if (autentykacja)
            {
                sb.Append("-autentykacja ");
            }
            else
            {
                sb.Append($"-sqluser \"{EscapeArg(sqlUser)}\" ");
                if (szyfruj)
                {
                    sb.Append($"-sqlpass \"{Encrypt(sqlPass)}\" ");
                }
                else
                {
                    sb.Append($"-sqlpass \"{EscapeArg(sqlPass)}\" ");
                }
            }
            sb.Append($"-nip \"{EscapeArg(nip)}\" ");
            sb.Append($"-klucz \"{EscapeArg(klucz)}\" ");
            sb.Append($"-profil \"{EscapeArg(nazwaProfilu)}\" ");
            sb.Append($"-akcja \"{EscapeArg(akcja)}\"");
            return sb.ToString();
        }

        /// <summary>
        /// Splits as Windows does for these values (no quote or backslash before a quote in
        /// them): quotes group and are dropped, "" is an empty argument. The program's path is
        /// left out, as in StartupEventArgs.Args.
        /// </summary>
        private static string[] Podziel(string linia)
        {
            var args = new List<string>();
            var sb = new StringBuilder();
            bool wCudzyslowie = false, jest = false;
            foreach (char c in linia)
            {
                if (c == '"')
                {
                    wCudzyslowie = !wCudzyslowie;
                    jest = true;
                }
                else if (c == ' ' && !wCudzyslowie)
                {
                    if (jest) args.Add(sb.ToString());
                    sb.Clear();
                    jest = false;
                }
                else
                {
                    sb.Append(c);
                    jest = true;
                }
            }
            if (jest) args.Add(sb.ToString());
            args.RemoveAt(0);
            return args.ToArray();
        }

        [Fact]
        public void Enc_UzytkownikSql()
        {
            string[] args = Podziel(Polecenie(@"(local)\INSERTNEXO", "Nexo_Firma Demo", "Szef", "Hasło żółć", false, "sa", "Sql#Pass1", "5250001009", "ABCD-1234", "Cennik hurtowy", "update", true));
            Assert.Contains("-enc", args);

            DanePolaczeniaZeStartu.WczytajLiniePolecen(args, out string nip, out string klucz, out string profil, out string akcja);

            Assert.Equal(@"(local)\INSERTNEXO", DanePolaczeniaZeStartu.Serwer);
            Assert.Equal("Nexo_Firma Demo", DanePolaczeniaZeStartu.Baza);
            Assert.Equal("Szef", DanePolaczeniaZeStartu.LoginNexo);
            Assert.Equal("Hasło żółć", DanePolaczeniaZeStartu.HasloNexo);
            Assert.False(DanePolaczeniaZeStartu.Autentykacja);
            Assert.Equal("sa", DanePolaczeniaZeStartu.BazaUser);
            Assert.Equal("Sql#Pass1", DanePolaczeniaZeStartu.BazaPassword);
            Assert.Equal("5250001009", nip);
            Assert.Equal("ABCD-1234", klucz);
            Assert.Equal("Cennik hurtowy", profil);
            Assert.Equal("update", akcja);
        }

        [Fact]
        public void Autentykacja_BezHasla()
        {
            string[] args = Podziel(Polecenie(@"(local)\INSERTNEXO", "Nexo_Firma", "Szef", "", true, "sa", "nieuzywane", "demo", "demo", "Domyślny", "import", false));
            Assert.Contains("-autentykacja", args);
            Assert.DoesNotContain("-sqluser", args);

            DanePolaczeniaZeStartu.WczytajLiniePolecen(args, out string nip, out string klucz, out string profil, out string akcja);

            Assert.Equal(@"(local)\INSERTNEXO", DanePolaczeniaZeStartu.Serwer);
            Assert.Equal("Nexo_Firma", DanePolaczeniaZeStartu.Baza);
            Assert.Equal("Szef", DanePolaczeniaZeStartu.LoginNexo);
            Assert.Equal("", DanePolaczeniaZeStartu.HasloNexo);
            Assert.True(DanePolaczeniaZeStartu.Autentykacja);
            Assert.Equal("", DanePolaczeniaZeStartu.BazaUser);
            Assert.Equal("", DanePolaczeniaZeStartu.BazaPassword);
            Assert.Equal("demo", nip);
            Assert.Equal("demo", klucz);
            Assert.Equal("Domyślny", profil);
            Assert.Equal("import", akcja);
        }
    }
}
