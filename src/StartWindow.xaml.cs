using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The login window and the start of the program. Uruchom reads the command line: none shows
    /// the form; the one KreatorSkrotuWindow writes runs the same steps without the form (batch
    /// mode); "dostosuj &lt;PID&gt;", from UstawieniaGlobalne.ElevateApp, copies the picked SDK
    /// folder into the program's folder and then shows the form.
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// Keeps the SDK folder picked for "Dostosuj" for the elevated copy, which is given only the
        /// PID.
        /// </summary>
        private static readonly string PlikFolderuSdk = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "folder_sdk.txt");

        public StartWindow()
        {
            InitializeComponent();
            txtNip.Text = Properties.Settings.Default.nip;
            txtKlucz.Text = Properties.Settings.Default.klucz;
        }

        public void Uruchom(string[] args)
        {
            if (args.Length == 2 && args[0] == "dostosuj")
            {
                try
                {
                    // The process that started this one may hold SDK files that the copy
                    // overwrites, so the copy begins once it has ended.
                    Process.GetProcessById(int.Parse(args[1])).WaitForExit();
                }
                catch (ArgumentException)
                {
                    // That process has already ended.
                }
                Show();
                Dostosuj();
            }
            else if (args.Length > 0)
            {
                LogManager.InicjalizujLogowanieDoPliku("Wsadowy");
                try
                {
                    string nip, klucz, profil, akcja;
                    DanePolaczeniaZeStartu.WczytajLiniePolecen(args, out nip, out klucz, out profil, out akcja);
                    OtworzProgram(nip, klucz, profil, akcja);
                }
                catch (Exception ex)
                {
                    LogManager.Zaloguj("Nie udało się uruchomić programu z linii poleceń: " + ex.Message, true, ex);
                    LogManager.ZakonczLogowanieDoPliku();
                    Application.Current.Shutdown();
                }
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// The steps shared by the form and the command line once DanePolaczeniaZeStartu is filled.
        /// MainWindow logs in to nexo itself and throws on a failed login; with an action it loads
        /// the profile and starts the action in its constructor, and shuts the program down when
        /// the action ends.
        /// </summary>
        private static void OtworzProgram(string nip, string klucz, string profil, string akcja)
        {
            Properties.Settings.Default.nip = nip;
            Properties.Settings.Default.klucz = klucz;
            Properties.Settings.Default.Save();
            UstawieniaGlobalne.PodanyKlucz = klucz;
            bool demo = !UstawieniaGlobalne.CzyWaznaLicencja(nip);
            // Only the database name is known here, not the version of nexo.
            MainWindow okno = new MainWindow(demo, nip, DanePolaczeniaZeStartu.Baza, "", profil, akcja);
            // Closing StartWindow then leaves the program running (ShutdownMode OnMainWindowClose).
            Application.Current.MainWindow = okno;
            okno.Show();
        }

        private void btnZaloguj_Click(object sender, RoutedEventArgs e)
        {
            DanePolaczeniaZeStartu.Serwer = txtSerwer.Text;
            DanePolaczeniaZeStartu.Baza = txtBaza.Text;
            DanePolaczeniaZeStartu.LoginNexo = txtLoginNexo.Text;
            DanePolaczeniaZeStartu.HasloNexo = passNexo.Password;
            DanePolaczeniaZeStartu.Autentykacja = checkAutentykacja.IsChecked == true;
            DanePolaczeniaZeStartu.BazaUser = txtSqlUser.Text;
            DanePolaczeniaZeStartu.BazaPassword = passSql.Password;
            try
            {
                OtworzProgram(txtNip.Text, txtKlucz.Text, null, null);
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Błąd logowania", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnDostosuj_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog dialog = new OpenFolderDialog { Title = "Wybierz folder z plikami SDK nexo wybranego podmiotu" };
            if (dialog.ShowDialog() != true)
                return;
            Directory.CreateDirectory(UstawieniaGlobalne.SciezkaDoDanych);
            File.WriteAllText(PlikFolderuSdk, dialog.FolderName);
            // The program's folder needs administrator rights. ElevateApp starts an elevated copy
            // with "dostosuj <PID>" and shuts this one down.
            if (UstawieniaGlobalne.IsAdministrator())
                Dostosuj();
            else
                UstawieniaGlobalne.ElevateApp();
        }

        private void Dostosuj()
        {
            // A missing file gives an empty source, and LoadingWindow reports the failed copy.
            string zrodlo = File.Exists(PlikFolderuSdk) ? File.ReadAllText(PlikFolderuSdk) : "";
            LoadingWindow okno = new LoadingWindow { oknoStartowe = this, Owner = this };
            // Started before ShowDialog, which returns when the window closes itself after the copy.
            okno.Dzialaj(zrodlo, AppContext.BaseDirectory);
            okno.ShowDialog();
        }
    }
}
