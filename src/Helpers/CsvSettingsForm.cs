/*
 * Builds a small fixed-size WinForms dialog with three drop-down lists (column delimiter, text
 * qualifier and encoding), each preselected on its first entry. Each list's items come from a name
 * array that lines up by position with a value array, so the selected index picks the value
 * directly. On OK the chosen values are copied into the public fields before the dialog closes. On
 * Cancel the fields are left as they are, so they keep their defaults. The file path is used only
 * in the window title.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Nexo_Import_Towarow_XLS.Helpers
{
    /// <summary>
    /// Asks for the CSV column delimiter, text qualifier and encoding before a file is read. After
    /// DialogResult.OK the choices are in column, text and encode.
    /// </summary>
    public class CsvSettingsForm : Form
    {
        /// <summary>
        /// These defaults equal the first entry of each list, so after Cancel the fields hold the
        /// same values as accepting the dialog untouched.
        /// </summary>
        public char column = ';';
        public char text = '"';
        public string encode = "UTF-8";

        /// <summary>
        /// Paired by position with separatory: index 2, "Tabulator", gives '\t'. Both arrays must
        /// keep the same length and order, or buttonOk_Click picks the wrong character or throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] nazwySeparatorow = { "Średnik ( ; )", "Przecinek ( , )", "Tabulator", "Spacja" };
        private static readonly char[] separatory = { ';', ',', '\t', ' ' };
        /// <summary>
        /// Paired by position with ograniczniki, under the same rule as nazwySeparatorow.
        /// </summary>
        private static readonly string[] nazwyOgranicznikow = { "Cudzysłów ( \" )", "Apostrof ( ' )" };
        private static readonly char[] ograniczniki = { '"', '\'' };
        /// <summary>
        /// Used both as the list items and as the value copied into encode, so each entry is shown
        /// exactly as it is stored.
        /// </summary>
        private static readonly string[] kodowania = { "UTF-8", "windows-1250", "iso-8859-2" };

        private readonly ComboBox comboSeparator;
        private readonly ComboBox comboOgranicznik;
        private readonly ComboBox comboKodowanie;

        public CsvSettingsForm(MainWindow owner, string sciezkaPliku)
        {
            Text = "Ustawienia pliku CSV - " + Path.GetFileName(sciezkaPliku);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(340, 160);

            // Rows sit 35 pixels apart (y = 15, 50, 85), which leaves room for the buttons at y =
            // 122 inside the 160-pixel client area.
            comboSeparator = DodajPole("Separator kolumn:", 15, nazwySeparatorow);
            comboOgranicznik = DodajPole("Ogranicznik tekstu:", 50, nazwyOgranicznikow);
            comboKodowanie = DodajPole("Kodowanie znaków:", 85, kodowania);

            var buttonOk = new Button { Text = "OK", Location = new Point(160, 122), Size = new Size(80, 26) };
            buttonOk.Click += buttonOk_Click;
            // Only Cancel has a fixed DialogResult. OK sets its result in its handler after
            // copying the choices, so the fields are filled before ShowDialog returns.
            var buttonAnuluj = new Button { Text = "Anuluj", Location = new Point(248, 122), Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            Controls.Add(buttonOk);
            Controls.Add(buttonAnuluj);
            // Enter clicks OK and Escape clicks Cancel.
            AcceptButton = buttonOk;
            CancelButton = buttonAnuluj;
        }

        /// <summary>
        /// Adds a label and a DropDownList combo at height y, with the label 3 pixels lower to line
        /// up with the combo's text. DropDownList allows no typed text, and SelectedIndex 0 ensures
        /// there is always a selection, so buttonOk_Click never reads index -1.
        /// </summary>
        private ComboBox DodajPole(string etykieta, int y, string[] pozycje)
        {
            Controls.Add(new Label { Text = etykieta, Location = new Point(12, y + 3), AutoSize = true });
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(140, y), Width = 188 };
            combo.Items.AddRange(pozycje);
            combo.SelectedIndex = 0;
            Controls.Add(combo);
            return combo;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            column = separatory[comboSeparator.SelectedIndex];
            text = ograniczniki[comboOgranicznik.SelectedIndex];
            encode = kodowania[comboKodowanie.SelectedIndex];
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
