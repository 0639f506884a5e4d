/*
 * Builds a command line that reruns this program with connection, company, profile and action
 * arguments, and lets the user copy it or save it as a .lnk shortcut or a .bat file. The
 * constructor fills the fields from the startup connection data and saved settings, then selects
 * the first profile and action. Only after that does it set _isWindowInitialized, so the change
 * handlers rebuild the command only from then on. Every later edit goes through UpdateCommand,
 * which rewrites txtPolecenie. The three buttons read that text and the password fields, and warn
 * when passwords end up in the output.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for KreatorSkrotuWindow.xaml
    /// </summary>
    public partial class KreatorSkrotuWindow : Window
    {
        /// <summary>
        /// The caller's collection is bound directly as the profile combo's ItemsSource, so changes
        /// to it show up in the list.
        /// </summary>
        private readonly ObservableCollection<ProfilUstawien> _profileImportu;
        /// <summary>
        /// Stays false while the constructor sets defaults and first selections, so the events
        /// those assignments raise do not rebuild the command. It becomes true just before the
        /// single UpdateCommand call that ends construction.
        /// </summary>
        private bool _isWindowInitialized = false;

        public KreatorSkrotuWindow(ObservableCollection<ProfilUstawien> profileImportu)
        {
            InitializeComponent();
            _profileImportu = profileImportu;
            comboProfilImportu.ItemsSource = _profileImportu;

            WypelnijDomyslnePolaczenie();
            AktualizujWidocznoscSqlAuth();

            if (comboProfilImportu.Items.Count > 0)
            {
                comboProfilImportu.SelectedIndex = 0;
            }
            if (comboAkcja.Items.Count > 0)
            {
                comboAkcja.SelectedIndex = 0;
            }

            _isWindowInitialized = true;
            UpdateCommand();
        }

        /// <summary>
        /// Copies the connection values captured at startup and the saved NIP and key into the
        /// form. If any assignment throws, a message box is shown and the fields after it keep
        /// their XAML values.
        /// </summary>
        private void WypelnijDomyslnePolaczenie()
        {
            try
            {
                txtSerwer.Text = DanePolaczeniaZeStartu.Serwer;
                txtBaza.Text = DanePolaczeniaZeStartu.Baza;
                txtLoginNexo.Text = DanePolaczeniaZeStartu.LoginNexo;
                passNexo.Password = DanePolaczeniaZeStartu.HasloNexo;
                checkAutentykacja.IsChecked = DanePolaczeniaZeStartu.Autentykacja;
                txtSqlUser.Text = DanePolaczeniaZeStartu.BazaUser;
                passSql.Password = DanePolaczeniaZeStartu.BazaPassword;
                txtNip.Text = Properties.Settings.Default.nip;
                txtKlucz.Text = Properties.Settings.Default.klucz;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas ładowania domyślnych ustawień: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the SQL user and password controls only when the authentication checkbox is not
        /// checked. It returns early while any of these four controls is still null, so an early
        /// call does nothing.
        /// </summary>
        private void AktualizujWidocznoscSqlAuth()
        {
            if (lblSqlUser == null || txtSqlUser == null || lblSqlPass == null || passSql == null)
                return;

            var visibility = (checkAutentykacja.IsChecked == true) ? Visibility.Collapsed : Visibility.Visible;
            lblSqlUser.Visibility = visibility;
            txtSqlUser.Visibility = visibility;
            lblSqlPass.Visibility = visibility;
            passSql.Visibility = visibility;
        }

        /// <summary>
        /// The visibility update runs even before initialization, so the SQL fields match the
        /// checkbox from the start. Rebuilding the command waits for _isWindowInitialized.
        /// </summary>
        private void checkAutentykacja_Changed(object sender, RoutedEventArgs e)
        {
            AktualizujWidocznoscSqlAuth();
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        /// <summary>
        /// "-enc" only encodes the passwords in Base64, which anyone can decode, so the user is
        /// warned about them as about plain text.
        /// </summary>
        private const string OstrzezenieBase64 = "\n\nOSTRZEŻENIE: Hasła są tylko zakodowane w Base64, a nie zaszyfrowane – każdy, kto zobaczy polecenie, może je odczytać!";

        /// <summary>
        /// Returns an empty string for null or empty input. For example, "abc" becomes "YWJj",
        /// which is what "-enc" puts after "-haslo" and "-sqlpass".
        /// </summary>
        private string ZakodujBase64(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return "";
            try { return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText)); }
            catch { return "BŁĄD SZYFROWANIA"; }
        }

        /// <summary>
        /// Escapes a value for use inside double quotes under the usual Windows argument-parsing
        /// rules. Each run of backslashes before a quote is doubled and the quote becomes \". For
        /// example, a"b becomes a\"b and x\"y becomes x\\\"y. Trailing backslashes are also
        /// doubled, so C:\dir\ becomes C:\dir\\ and does not escape the closing quote that
        /// UpdateCommand adds. Null or empty input comes back unchanged, which yields "" in the
        /// command.
        /// </summary>
        private static string EscapeArg(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }

        /// <summary>
        /// Runs on every control change after initialization. It reads all fields fresh, so the
        /// command always reflects the current form, and it only writes txtPolecenie.
        /// </summary>
        private void UpdateCommand()
        {
            if (!_isWindowInitialized) return;

            // Without a profile or an action, the command box holds this hint text instead of a
            // command, and the buttons below then refuse to save it.
            if (comboProfilImportu.SelectedItem == null || comboAkcja.SelectedItem == null)
            {
                txtPolecenie.Text = "Wybierz profil importu oraz akcję, aby wygenerować polecenie.";
                return;
            }

            string serwer = txtSerwer.Text;
            string baza = txtBaza.Text;
            string login = txtLoginNexo.Text;
            string hasloNexo = passNexo.Password;
            bool autentykacja = checkAutentykacja.IsChecked == true;
            string sqlUser = txtSqlUser.Text;
            string sqlPass = passSql.Password;
            string nip = txtNip.Text;
            string klucz = txtKlucz.Text;
            string nazwaProfilu = (comboProfilImportu.SelectedItem as ProfilUstawien)?.NazwaProfilu;
            string akcja = ((ComboBoxItem)comboAkcja.SelectedItem)?.Tag?.ToString();
            bool szyfruj = checkSzyfrujHasla.IsChecked == true;

            // The file name follows the profile only while it is empty or still has one of the
            // default prefixes, so a name the user typed is kept. Invalid file-name characters and
            // spaces become "_". For example, "Moje: Towary" becomes
            // "ImportTowarow_nexo_Moje__Towary".
            if (nazwaProfilu != null && txtNazwaPliku != null)
            {
                string safeName = string.Join("_", nazwaProfilu.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_");
                if (string.IsNullOrEmpty(txtNazwaPliku.Text) || txtNazwaPliku.Text.StartsWith("ImportTowarow_nexo_") || txtNazwaPliku.Text.StartsWith("Import_"))
                {
                    txtNazwaPliku.Text = "ImportTowarow_nexo_" + safeName;
                }
            }

            // The command starts the current executable itself, so the saved shortcut or batch
            // file reruns this same program in argument mode.
            var appExe = Environment.ProcessPath;
            var sb = new StringBuilder();

            sb.Append($"\"{appExe}\" ");
            sb.Append($"-serwer \"{EscapeArg(serwer)}\" ");
            sb.Append($"-baza \"{EscapeArg(baza)}\" ");
            sb.Append($"-login \"{EscapeArg(login)}\" ");

            // With the checkbox ticked, "-enc" is written before the passwords, and both the Nexo
            // and SQL passwords are Base64-encoded instead of escaped.
            if (szyfruj)
            {
                sb.Append("-enc ");
                sb.Append($"-haslo \"{ZakodujBase64(hasloNexo)}\" ");
            }
            else
            {
                sb.Append($"-haslo \"{EscapeArg(hasloNexo)}\" ");
            }

            // Windows authentication sends only the flag. Otherwise the SQL user and password
            // follow, with the password encoded or escaped the same way as the Nexo one.
            if (autentykacja)
            {
                sb.Append("-autentykacja ");
            }
            else
            {
                sb.Append($"-sqluser \"{EscapeArg(sqlUser)}\" ");
                if (szyfruj)
                {
                    sb.Append($"-sqlpass \"{ZakodujBase64(sqlPass)}\" ");
                }
                else
                {
                    sb.Append($"-sqlpass \"{EscapeArg(sqlPass)}\" ");
                }
            }

            sb.Append($"-nip \"{EscapeArg(nip)}\" ");
            sb.Append($"-klucz \"{EscapeArg(klucz)}\" ");
            sb.Append($"-profil \"{EscapeArg(nazwaProfilu)}\" ");
            // The action value comes from the selected ComboBoxItem's Tag, not its displayed text.
            sb.Append($"-akcja \"{EscapeArg(akcja)}\"");

            if (txtPolecenie != null)
                txtPolecenie.Text = sb.ToString();
        }

        /// <summary>
        /// Copies the command text as it stands, which may be the hint text if nothing is selected.
        /// The warning appears when a Nexo password is set, or when an SQL password is set and SQL
        /// authentication is in use.
        /// </summary>
        private void btnKopiuj_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtPolecenie.Text);

            string message = "Polecenie skopiowano do schowka.";
            if (!string.IsNullOrEmpty(passNexo.Password) || (!string.IsNullOrEmpty(passSql.Password) && checkAutentykacja.IsChecked == false))
            {
                message += checkSzyfrujHasla.IsChecked == true ? OstrzezenieBase64 : "\n\nOSTRZEŻENIE: Hasła zostały skopiowane jako czysty tekst!";
            }

            MessageBox.Show(message, "Skopiowano", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnUtworzSkrot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var appExe = Environment.ProcessPath;
                // A blank name falls back to "Import". Invalid file-name characters become "_"
                // before ".lnk" is added.
                string shortcutName = string.IsNullOrWhiteSpace(txtNazwaPliku.Text) ? "Import" : txtNazwaPliku.Text;
                string defaultFileName = string.Join("_", shortcutName.Split(Path.GetInvalidFileNameChars()));

                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Skrót (*.lnk)|*.lnk",
                    FileName = defaultFileName + ".lnk",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    string shortcutPath = saveFileDialog.FileName;

                    // Uses the Windows Script Host COM object. CreateShortcut only prepares the
                    // link in memory, and nothing is written until Save.
                    var shell = new IWshRuntimeLibrary.WshShell();
                    var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);

                    string profileName = (comboProfilImportu.SelectedItem as ProfilUstawien)?.NazwaProfilu ?? "Importer towarów";
                    shortcut.Description = "Skrót wsadowy do importera towarów: " + profileName;
                    shortcut.TargetPath = appExe;
                    // ",0" selects the executable's first icon.
                    shortcut.IconLocation = appExe + ",0";

                    string fullCmd = txtPolecenie.Text;
                    string quotedExe = "\"" + appExe + "\" ";
                    // Assumes the command text starts with the quoted exe path and a space, as
                    // UpdateCommand builds it. Without a profile and an action the text is the
                    // "choose a profile" hint, and the catch below shows it instead.
                    if (comboProfilImportu.SelectedItem == null || comboAkcja.SelectedItem == null)
                        throw new InvalidOperationException(fullCmd);
                    // Cuts off the quoted exe path and the space after it. For example,
                    // "\"C:\\a.exe\" -serwer \"x\"" with a prefix length of 11 leaves -serwer "x"
                    // as the shortcut arguments.
                    string arguments = fullCmd.Substring(quotedExe.Length);
                    shortcut.Arguments = arguments;

                    shortcut.Save();

                    string msg = "Skrót został pomyślnie utworzony.\n\nZapisano w: " + shortcutPath;
                    // Same password-warning rule as the copy button, with wording for a shortcut.
                    if (!string.IsNullOrEmpty(passNexo.Password) || (!string.IsNullOrEmpty(passSql.Password) && checkAutentykacja.IsChecked == false))
                    {
                        msg += checkSzyfrujHasla.IsChecked == true ? OstrzezenieBase64 : "\n\nOSTRZEŻENIE: Hasła w skrócie są zapisane jako czysty tekst!";
                    }

                    MessageBox.Show(msg, "Utworzono skrót", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się utworzyć skrótu: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the whole command, exe path included, as one line of a batch file surrounded by
        /// echo lines. The default name is built the same way as for the shortcut.
        /// </summary>
        private void btnUtworzBat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string shortcutName = string.IsNullOrWhiteSpace(txtNazwaPliku.Text) ? "Import" : txtNazwaPliku.Text;
                string defaultFileName = string.Join("_", shortcutName.Split(Path.GetInvalidFileNameChars()));

                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Plik wsadowy (*.bat)|*.bat",
                    FileName = defaultFileName + ".bat",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    string batchFilePath = saveFileDialog.FileName;
                    string batchFileContent = txtPolecenie.Text;
                    // Refuses to write the hint text as a command. The exception message shown by
                    // the catch is the hint itself.
                    if (comboProfilImportu.SelectedItem == null || comboAkcja.SelectedItem == null)
                        throw new InvalidOperationException(batchFileContent);

                    var sb = new StringBuilder();
                    sb.AppendLine("@echo off");
                    // Switches the console to UTF-8 so non-ASCII characters in the arguments are
                    // read as the file's UTF-8 text.
                    sb.AppendLine("chcp 65001 >nul");
                    sb.AppendLine("echo Uruchamiam proces importu...");
                    // cmd expands %...% in a batch file, and "%%" stands for one "%".
                    sb.AppendLine(batchFileContent.Replace("%", "%%"));
                    sb.AppendLine("echo.");
                    sb.AppendLine("echo Operacja zakonczona.");

                    // UTF-8 is written without a BOM, because cmd would otherwise read the BOM
                    // bytes as part of the first line.
                    File.WriteAllText(batchFilePath, sb.ToString(), new UTF8Encoding(false));

                    string msg = "Plik wsadowy .bat został pomyślnie utworzony.\n\nZapisano w: " + batchFilePath +
                                 "\n\nTen plik jest zalecany do użycia w Harmonogramie Zadań Windows (Task Scheduler), ponieważ poprawnie przekazuje wszystkie argumenty.";
                    if (!string.IsNullOrEmpty(passNexo.Password) || (!string.IsNullOrEmpty(passSql.Password) && checkAutentykacja.IsChecked == false))
                    {
                        msg += checkSzyfrujHasla.IsChecked == true ? OstrzezenieBase64 : "\n\nOSTRZEŻENIE: Hasła w pliku .bat są zapisane jako czysty tekst!";
                    }

                    MessageBox.Show(msg, "Utworzono plik wsadowy", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się utworzyć pliku .bat: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
