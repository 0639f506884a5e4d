// Stand-in for the GenericParsing library (GenericParserAdapter, a CSV parser; no package is served
// here). It has only the members MainWindow.GetDataTableFromCsv calls, written from that caller.
// It really parses: column delimiter, text qualifier (a doubled qualifier inside a quoted field is
// one qualifier character; a quoted field may span lines), optional header row, and the encoding
// given (a byte order mark in the file takes precedence). Blank lines are skipped.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace GenericParsing
{
    public class GenericParserAdapter : IDisposable
    {
        private string sciezka;
        private Encoding kodowanie = Encoding.UTF8;

        public GenericParserAdapter(string sciezka)
        {
            this.sciezka = sciezka;
        }

        /// <summary>
        /// Accepted for the caller's sake; this parser reads the whole file and has no buffer limit.
        /// </summary>
        public int MaxBufferSize { get; set; }

        /// <summary>
        /// The most data rows to read; 0 means all of them.
        /// </summary>
        public int MaxRows { get; set; }

        public char ColumnDelimiter { get; set; } = ',';

        public char TextQualifier { get; set; } = '"';

        public bool FirstRowHasHeader { get; set; }

        public void SetDataSource(string sciezka, Encoding kodowanie)
        {
            this.sciezka = sciezka;
            this.kodowanie = kodowanie ?? Encoding.UTF8;
        }

        public DataTable GetDataTable()
        {
            string tekst;
            using (var reader = new StreamReader(sciezka, kodowanie, true))
            {
                tekst = reader.ReadToEnd();
            }

            var tabela = new DataTable();
            bool naglowekWczytany = !FirstRowHasHeader;
            foreach (List<string> wiersz in PodzielNaWiersze(tekst))
            {
                if (!naglowekWczytany)
                {
                    foreach (string nazwa in wiersz)
                    {
                        DodajKolumne(tabela, nazwa);
                    }
                    naglowekWczytany = true;
                    continue;
                }

                if (MaxRows > 0 && tabela.Rows.Count >= MaxRows)
                {
                    break;
                }

                // A row longer than the header gets extra columns; a shorter one leaves DBNull.
                while (tabela.Columns.Count < wiersz.Count)
                {
                    DodajKolumne(tabela, null);
                }
                DataRow dataRow = tabela.NewRow();
                for (int i = 0; i < wiersz.Count; i++)
                {
                    dataRow[i] = wiersz[i];
                }
                tabela.Rows.Add(dataRow);
            }
            return tabela;
        }

        private static void DodajKolumne(DataTable tabela, string nazwa)
        {
            // Empty names become ColumnN (1-based position); a repeated name gets " (2)", " (3)"...
            if (string.IsNullOrWhiteSpace(nazwa))
            {
                nazwa = "Column" + (tabela.Columns.Count + 1);
            }
            string unikalna = nazwa;
            for (int n = 2; tabela.Columns.Contains(unikalna); n++)
            {
                unikalna = nazwa + " (" + n + ")";
            }
            tabela.Columns.Add(unikalna, typeof(string));
        }

        private IEnumerable<List<string>> PodzielNaWiersze(string tekst)
        {
            var wiersz = new List<string>();
            var pole = new StringBuilder();
            bool wCudzyslowie = false;
            bool poleMaZnaki = false;
            bool liniaPusta = true;

            for (int i = 0; i < tekst.Length; i++)
            {
                char c = tekst[i];
                if (wCudzyslowie || (c != '\r' && c != '\n'))
                {
                    liniaPusta = false;
                }

                if (wCudzyslowie)
                {
                    if (c == TextQualifier)
                    {
                        if (i + 1 < tekst.Length && tekst[i + 1] == TextQualifier)
                        {
                            pole.Append(c);
                            i++;
                        }
                        else
                        {
                            wCudzyslowie = false;
                        }
                    }
                    else
                    {
                        pole.Append(c);
                    }
                }
                else if (c == TextQualifier && !poleMaZnaki)
                {
                    wCudzyslowie = true;
                    poleMaZnaki = true;
                }
                else if (c == ColumnDelimiter)
                {
                    wiersz.Add(pole.ToString());
                    pole.Clear();
                    poleMaZnaki = false;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < tekst.Length && tekst[i + 1] == '\n')
                    {
                        i++;
                    }
                    wiersz.Add(pole.ToString());
                    pole.Clear();
                    poleMaZnaki = false;
                    if (!liniaPusta)
                    {
                        yield return wiersz;
                    }
                    wiersz = new List<string>();
                    liniaPusta = true;
                }
                else
                {
                    pole.Append(c);
                    poleMaZnaki = true;
                }
            }

            // The last line may have no line break after it.
            if (!liniaPusta)
            {
                wiersz.Add(pole.ToString());
                yield return wiersz;
            }
        }

        public void Dispose()
        {
        }
    }
}
