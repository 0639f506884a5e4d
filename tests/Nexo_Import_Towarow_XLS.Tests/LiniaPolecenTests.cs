/*
 * Tests the command-line path. Podziel splits a full command line into the arguments the program
 * receives. WczytajLiniePolecen fills the static DanePolaczeniaZeStartu fields and returns the
 * NIP, key, profile and action through out parameters. The shortcut wizard's UtworzBat writes a
 * batch file and returns any warning text.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Nexo_Import_Towarow_XLS;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>
    /// The command lines as KreatorSkrotuWindow.UpdateCommand writes them, split as Windows hands
    /// them to the program (quotes group and are dropped; the program's path left out); and the
    /// wizard's own batch file.
    /// </summary>
    public class LiniaPolecenTests
    {
        private static string[] Podziel(string linia)
        {
            // The regex takes either a quoted run (group 1, quotes dropped, possibly empty as in
            // -haslo "") or a run of non-spaces (group 2). Skip(1) then drops the program path, so
            // the first argument is "-serwer".
            return Regex.Matches(linia, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Skip(1).ToArray();
        }

        [Fact]
        public void Enc_UzytkownikSql()
        {
            // "SGFzxYJvIMW8w7PFgsSH" and "U3FsI1Bhc3Mx" are Base64 of UTF-8 "Hasło żółć" and "Sql#Pass1".
            string[] args = Podziel("\"C:\\Import\\Nexo_Import_Towarow_XLS.exe\" -serwer \"(local)\\INSERTNEXO\" -baza \"Nexo_Firma Demo\" -login \"Szef\" -enc -haslo \"SGFzxYJvIMW8w7PFgsSH\" -sqluser \"sa\" -sqlpass \"U3FsI1Bhc3Mx\" -nip \"5250001009\" -klucz \"ABCD-1234\" -profil \"Cennik hurtowy\" -akcja \"update\"");

            // With -enc, the -haslo and -sqlpass values are read as Base64 and decoded. Giving
            // -sqluser without -autentykacja leaves Autentykacja false.
            DanePolaczeniaZeStartu.WczytajLiniePolecen(args, out string nip, out string klucz, out string profil, out string akcja);

            Assert.Equal((@"(local)\INSERTNEXO", "Nexo_Firma Demo", "Szef", "Hasło żółć", false, "sa", "Sql#Pass1"),
                (DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.LoginNexo, DanePolaczeniaZeStartu.HasloNexo,
                 DanePolaczeniaZeStartu.Autentykacja, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword));
            Assert.Equal(("5250001009", "ABCD-1234", "Cennik hurtowy", "update"), (nip, klucz, profil, akcja));
        }

        [Fact]
        public void Kreator_PlikBat_ProcentDlaCmd_HaslaBase64Ostrzegaja()
        {
            var okno = new KreatorSkrotuWindow(new ObservableCollection<ProfilUstawien> { new ProfilUstawien { NazwaProfilu = "Cennik" } });
            // The password holds % signs, which cmd would otherwise treat as variable markers, and
            // Windows authentication is switched on.
            okno.Zmien(o => { o.passNexo.Password = "50%rabat%"; o.checkAutentykacja.IsChecked = true; });
            string bat = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bat");

            okno.UtworzBat(bat);
            // cmd reads "%%" in a batch file as one "%".
            Assert.Contains(" -haslo \"50%%rabat%%\" ", File.ReadAllLines(bat)[3]);
            okno.Zmien(o => o.checkSzyfrujHasla.IsChecked = true);
            // With password encoding switched on, UtworzBat returns a warning that the passwords
            // are only Base64-encoded.
            Assert.Contains("tylko zakodowane w Base64", okno.UtworzBat(bat));
            File.Delete(bat);
        }

        [Fact]
        public void Autentykacja_BezHasla()
        {
            string[] args = Podziel("\"C:\\Import\\Nexo_Import_Towarow_XLS.exe\" -serwer \"(local)\\INSERTNEXO\" -baza \"Nexo_Firma\" -login \"Szef\" -haslo \"\" -autentykacja -nip \"demo\" -klucz \"demo\" -profil \"Domyślny\" -akcja \"import\"");

            DanePolaczeniaZeStartu.WczytajLiniePolecen(args, out string nip, out string klucz, out string profil, out string akcja);

            // An empty quoted password stays empty. -autentykacja sets Autentykacja true, while
            // the SQL user and password stay empty.
            Assert.Equal(("", true, "", ""), (DanePolaczeniaZeStartu.HasloNexo, DanePolaczeniaZeStartu.Autentykacja, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword));
            Assert.Equal(("demo", "demo", "Domyślny", "import"), (nip, klucz, profil, akcja));
        }
    }
}
