using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

// Placeholders for the WPF names that the program's KreatorSkrotuWindow.xaml.cs uses: plain
// properties, no events. The save dialog answers with the path a test gives it, and the message
// box keeps the last text shown.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs { }
    public enum Visibility { Visible, Hidden, Collapsed }
    public enum MessageBoxButton { OK }
    public enum MessageBoxImage { Information, Error }
    public static class MessageBox
    {
        public static string Ostatni;
        public static void Show(string tekst, string tytul, MessageBoxButton przyciski, MessageBoxImage ikona) => Ostatni = tekst;
    }
    public static class Clipboard { public static void SetText(string tekst) { } }
}

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public class TextChangedEventArgs : RoutedEventArgs { }
    public class Kontrolka { public Visibility Visibility { get; set; } }
    public class TextBox : Kontrolka { public string Text { get; set; } = ""; }
    public class PasswordBox : Kontrolka { public string Password { get; set; } = ""; }
    public class CheckBox : Kontrolka { public bool? IsChecked { get; set; } = false; }
    public class Label : Kontrolka { }
    public class ComboBoxItem { public object Tag { get; set; } }
    public class ComboBox
    {
        public List<object> Items { get; } = new List<object>();
        public IEnumerable ItemsSource { set { Items.Clear(); Items.AddRange(value.Cast<object>()); } }
        public int SelectedIndex { set => SelectedItem = Items[value]; }
        public object SelectedItem { get; set; }
    }
}

namespace Microsoft.Win32
{
    public class SaveFileDialog
    {
        public static string Wybrany;
        public string Filter { get; set; }
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }
        public bool? ShowDialog() { FileName = Wybrany; return true; }
    }
}

namespace Nexo_Import_Towarow_XLS.Properties
{
    /// <summary>The saved NIP and key, empty as on a first start.</summary>
    internal class Settings
    {
        public static Settings Default { get; } = new Settings();
        public string nip { get; set; } = "";
        public string klucz { get; set; } = "";
    }
}

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>The wizard's controls as KreatorSkrotuWindow.xaml declares them.</summary>
    public partial class KreatorSkrotuWindow
    {
        internal TextBox txtSerwer = new TextBox(), txtBaza = new TextBox(), txtLoginNexo = new TextBox(), txtSqlUser = new TextBox(), txtNip = new TextBox(),
            txtKlucz = new TextBox(), txtNazwaPliku = new TextBox(), txtPolecenie = new TextBox();
        internal PasswordBox passNexo = new PasswordBox(), passSql = new PasswordBox();
        internal CheckBox checkAutentykacja = new CheckBox(), checkSzyfrujHasla = new CheckBox();
        internal Label lblSqlUser = new Label(), lblSqlPass = new Label();
        internal ComboBox comboProfilImportu = new ComboBox(), comboAkcja = new ComboBox();

        private void InitializeComponent()
        {
            comboAkcja.Items.AddRange(new[] { "import", "update", "updimp" }.Select(t => new ComboBoxItem { Tag = t }));
        }

        /// <summary>A change in the window, then the command rebuilt as the change handlers do.</summary>
        internal void Zmien(Action<KreatorSkrotuWindow> zmiana)
        {
            zmiana(this);
            UpdateCommand();
        }

        /// <summary>"Utwórz plik .bat" with the given path chosen; the message shown.</summary>
        internal string UtworzBat(string sciezka)
        {
            Microsoft.Win32.SaveFileDialog.Wybrany = sciezka;
            btnUtworzBat_Click(null, null);
            return MessageBox.Ostatni;
        }
    }
}
