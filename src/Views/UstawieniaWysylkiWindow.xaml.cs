/*
 * Copies the current settings from SmtpSettingsManager into the WPF controls when the window
 * opens. On save it builds a new UstawieniaSmtp from the controls and passes it to the manager.
 * The window closes with DialogResult true only when the port is valid and Zapisz returns without
 * throwing. Otherwise a message is shown and the window stays open, so the user can correct the
 * input and try again.
 */
using System;
using System.Windows;
using Nexo_Import_Towarow_XLS.Models;

namespace Nexo_Import_Towarow_XLS.Views
{
    /// <summary>
    /// Edits the SMTP settings kept by SmtpSettingsManager; "Zapisz" writes them, "Anuluj" drops the
    /// changes.
    /// </summary>
    public partial class UstawieniaWysylkiWindow : Window
    {
        private readonly SmtpSettingsManager manager;

        public UstawieniaWysylkiWindow(SmtpSettingsManager manager)
        {
            InitializeComponent();
            this.manager = manager;

            UstawieniaSmtp u = manager.Ustawienia;
            txtSerwer.Text = u.Serwer;
            txtPort.Text = u.Port.ToString();
            checkSsl.IsChecked = u.UzyjSsl;
            txtUzytkownik.Text = u.Uzytkownik;
            // PasswordBox.Password cannot be data-bound, so the password is copied in here and
            // read back by hand on save.
            passHaslo.Password = u.Haslo;
            txtNadawca.Text = u.Nadawca;
            txtOdbiorca.Text = u.Odbiorca;
        }

        private void btnZapisz_Click(object sender, RoutedEventArgs e)
        {
            // The port must parse as a whole number from 1 to 65535. For example "0", "70000" or
            // "abc" show the warning and return before anything is saved.
            if (!int.TryParse(txtPort.Text.Trim(), out int port) || port < 1 || port > 65535)
            {
                MessageBox.Show("Podaj numer portu od 1 do 65535.", "Błędny port", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Text fields are trimmed, but the password is taken as typed, so leading or trailing
            // spaces in it are kept.
            var ustawienia = new UstawieniaSmtp
            {
                Serwer = txtSerwer.Text.Trim(),
                Port = port,
                UzyjSsl = checkSsl.IsChecked == true,
                Uzytkownik = txtUzytkownik.Text.Trim(),
                Haslo = passHaslo.Password,
                Nadawca = txtNadawca.Text.Trim(),
                Odbiorca = txtOdbiorca.Text.Trim()
            };
            try
            {
                manager.Zapisz(ustawienia);
                // Reached only if Zapisz did not throw. It closes the window and makes ShowDialog
                // return true.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się zapisać ustawień: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
