/*
 * For one product and one spreadsheet row, goes through every price list, picks the row cells
 * whose mapped target field names that price list, and parses them into prices, costs, discounts,
 * markup, margin, profit, a price lock flag and a quantity threshold. It then updates the price
 * list entry with the same product and minimum quantity, or creates one if none exists. Column x
 * of the row is matched to item x of dataGridView1, whose schemat.WybranePole holds the chosen
 * field name, and managerCenniki and managerPozCen are the shared data managers used to read and
 * save. Parse and save problems are collected as text and returned rather than thrown.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Threading;
using System.Threading.Tasks.Dataflow;
using System.Runtime.InteropServices.ComTypes;


namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Returns the collected error text, where an empty string means nothing went wrong; saves
        /// made for earlier price lists stay in place even when a later one fails.
        /// </summary>
        private string DodajCeny(InsERT.Moria.ModelDanych.Asortyment asor, List<InsERT.Moria.ModelDanych.PozycjaCennika> pozycjeCennika, DataRow dTableRow)
        {
            // Boundary for percentage-like values: anything above 1 is taken as a whole percent
            // and divided by 100, so "15" becomes 0.15 while "0.15" stays 0.15; a value of exactly
            // 1 stays 1, and "1.5" becomes 0.015.
            int granicaUlamka = 1;

            string errors = "";
            try
            {
                // The price lists are loaded into a list first and the loop then runs over that
                // list, so each price list gets its own pass over the row's columns.
                foreach (InsERT.Moria.ModelDanych.Cennik cennik in managerCenniki.Dane.Wszystkie().ToList())
                {
                    // Extract the list names

                    string cenaNetto = "Cennik " + cennik.Tytul + " Netto";
                    string cenaBrutto = "Cennik " + cennik.Tytul + " Brutto";

                    string cenaKalkulacyjna = "Cennik " + cennik.Tytul + " Podstawa kalkulacji";

                    string progCenowy = "Cennik " + cennik.Tytul + " Próg cenowy";

                    string koszt = "Cennik " + cennik.Tytul + " Koszt";

                    string szacowanyKoszt = "Cennik " + cennik.Tytul + " Szacowany koszt";

                    string rabatDomyslny = "Cennik " + cennik.Tytul + " Rabat domyślny";

                    string rabatDopuszczalny = "Cennik " + cennik.Tytul + " Rabat dopuszczalny";

                    string blokadaZmianyCeny = "Cennik " + cennik.Tytul + " Blokada zmiany ceny";

                    string narzut = "Cennik " + cennik.Tytul + " Narzut";
                    string marza = "Cennik " + cennik.Tytul + " Marża";
                    string zysk = "Cennik " + cennik.Tytul + " Zysk";

                    // Null means "not given in this row"; only values that are set are written
                    // later, so existing values in the entry stay as they are.
                    decimal? dCenaNetto = null;
                    decimal? dCenaBrutto = null;
                    decimal? dCenaKalkulacyjna = null;

                    decimal? dCenaSzacKoszt = null;

                    decimal? dKoszt = null;
                    decimal? dRabatDomyslny = null;
                    decimal? dRabatDopuszczalny = null;

                    bool? dCenaSztywna = null;
                    decimal? dNarzut = null;
                    decimal? dMarza = null;
                    decimal? dZysk = null;

                    decimal? dProg = null;

                    // The currency's price precision is used to round money amounts, while
                    // discounts, markup and margin are rounded to 4 decimal places instead.
                    byte precyzjaCeny = cennik.Waluta.PrecyzjaCeny;

                    // Walks the row's columns by index; the same index is used for ItemArray and
                    // dataGridView1.Items, so the grid items must be in the same order as the
                    // table columns.
                    for (int x = 0; x < dTable.Columns.Count; x++)
                    {
                        string text = dTableRow.ItemArray[x].ToString();
                        // Normalises the cell to comma-decimal text for parsing, e.g. "1 234.50
                        // PLN" becomes "1234,50"; the same normalisation is applied to every
                        // column, the lock flag column included.
                        text = text.Replace(".", ",").Replace("PLN", "").Replace(" ", "");

                        if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(cenaNetto))
                        {
                            // Blank cells are skipped silently, so an empty column leaves the
                            // value null and does not count as an error.
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal cn))
                                {
                                    // Rounding away from zero: with a precision of 2, "10,005"
                                    // gives 10.01 and "-10,005" gives -10.01.
                                    dCenaNetto = decimal.Round(cn, precyzjaCeny, MidpointRounding.AwayFromZero);
                                }
                                else {
                                    // A value that cannot be parsed only adds an error line; the
                                    // loop goes on with the other columns and this value stays
                                    // null.
                                    errors += "Błąd przy odczycie ceny " + cenaNetto + "\n"; 
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(cenaBrutto))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal cb))
                                {
                                    dCenaBrutto = decimal.Round(cb, precyzjaCeny, MidpointRounding.AwayFromZero);
                                }
                                else { 
                                    errors += "Błąd przy odczycie ceny " + cenaBrutto + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(cenaKalkulacyjna))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal cb))
                                {
                                    dCenaKalkulacyjna = decimal.Round(cb, precyzjaCeny, MidpointRounding.AwayFromZero);
                                }
                                else {
                                    errors += "Błąd przy odczycie ceny " + cenaKalkulacyjna + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(progCenowy))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal pc))
                                {
                                    // The threshold is not rounded, because it is used as the
                                    // exact minimum quantity when looking up the entry.
                                    dProg = pc ;
                                }
                                else {
                                    errors += "Błąd przy odczycie " + progCenowy + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(koszt))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal ko))
                                {
                                    dKoszt = decimal.Round(ko, precyzjaCeny, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + koszt + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(szacowanyKoszt))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal sk))
                                {
                                    dCenaSzacKoszt = decimal.Round(sk, precyzjaCeny, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + szacowanyKoszt + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(rabatDomyslny))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal rab))
                                {
                                    // Example: "20" rounds to 20.0000 and, being above 1, is
                                    // divided down to 0.2; "0,2" stays 0.2.
                                    dRabatDomyslny = decimal.Round(rab, 4, MidpointRounding.AwayFromZero);
                                    if (dRabatDomyslny > granicaUlamka) dRabatDomyslny /= 100;
                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + rabatDomyslny + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(rabatDopuszczalny))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal rab))
                                {
                                    dRabatDopuszczalny = decimal.Round(rab, 4, MidpointRounding.AwayFromZero);
                                    if (dRabatDopuszczalny > granicaUlamka) dRabatDopuszczalny /= 100;
                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + rabatDopuszczalny + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(blokadaZmianyCeny))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                try
                                {
                                    // Any exception from parsing the flag is turned into an error
                                    // line with its message, so one bad flag does not stop the
                                    // other columns.
                                    dCenaSztywna = Wyszukiwacz.GetBoolValue(text, true);
                                }
                                catch (Exception e)
                                {
                                    errors += "Błąd przy odczycie " + blokadaZmianyCeny + ": " + e.Message + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(narzut))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal nar))
                                {
                                    // Markup follows the same percent rule as the discounts, so
                                    // "25" becomes 0.25.
                                    dNarzut = decimal.Round(nar, 4, MidpointRounding.AwayFromZero);
                                    if (dNarzut > granicaUlamka) dNarzut /= 100;
                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + narzut + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(marza))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal mar))
                                {
                                    dMarza = decimal.Round(mar, 4, MidpointRounding.AwayFromZero);
                                    if (dMarza > granicaUlamka) dMarza /= 100;

                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + marza + "\n";
                                }
                            }
                        }
                        else if ((dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals(zysk))
                        {
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (decimal.TryParse(text, out decimal zys))
                                {
                                    // Profit is rounded to the currency precision and is not
                                    // divided by 100, so it is handled as an amount rather than a
                                    // percentage.
                                    dZysk = decimal.Round(zys, precyzjaCeny, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    errors += "Błąd przy odczycie " + zysk + "\n";
                                }
                            }
                        }
                    }
                    // An entry is written only if at least one price, cost, discount, markup,
                    // margin or profit value is present; the lock flag and the threshold are not
                    // in this check, so a row carrying only those changes nothing for this price
                    // list.
                    if (dCenaNetto.HasValue || dCenaBrutto.HasValue || dCenaKalkulacyjna.HasValue || dCenaSzacKoszt.HasValue || dKoszt.HasValue || dRabatDopuszczalny.HasValue || dRabatDomyslny.HasValue || dNarzut.HasValue || dMarza.HasValue || dZysk.HasValue)
                    {

                        try
                        {
                            // With no threshold given, 0 is used both to look up the entry and as
                            // the minimum quantity of a new one.
                            if (!dProg.HasValue) dProg = 0; //Gdy brak podanego progu cenowego poba domyślnie wartość zero z XLS.

                            // Looks for an existing entry by price list, product and exact minimum
                            // quantity; if there are several matches, the first one is used.
                            InsERT.Moria.ModelDanych.PozycjaCennika pozycjaCennika = managerPozCen.Dane.Wszystkie().Where(x => x.Cennik.Id == cennik.Id && x.Asortyment.Id == asor.Id && x.IloscMinAsortymentu == dProg).FirstOrDefault();
                            if (pozycjaCennika != null)
                            {
                                // The existing entry is opened for editing, and the using block
                                // disposes the editor whether or not saving works.
                                using (InsERT.Moria.CennikiICeny.IPozycjaCennika pozycja = managerPozCen.Znajdz(pozycjaCennika))
                                {
                                    if (dCenaKalkulacyjna.HasValue) pozycja.Dane.CenaKalkulacyjna = dCenaKalkulacyjna.Value;
                                    // Both the cost and the estimated cost columns write
                                    // SzacowanyKoszt; when both are present, the estimated cost
                                    // assignment two lines below runs last and wins.
                                    if (dKoszt.HasValue) pozycja.Dane.SzacowanyKoszt = dKoszt.Value;
                                    if (dCenaNetto.HasValue) pozycja.Dane.CenaNetto = dCenaNetto.Value;
                                    if (dCenaBrutto.HasValue) pozycja.Dane.CenaBrutto = dCenaBrutto.Value;
                                    if (dCenaSzacKoszt.HasValue) pozycja.Dane.SzacowanyKoszt = dCenaSzacKoszt.Value;
                                    // The allowed discount is set before the default discount, so
                                    // a row that raises both at once passes the check that
                                    // follows.
                                    if (dRabatDopuszczalny.HasValue) pozycja.Dane.RabatDopuszczalny = dRabatDopuszczalny.Value;
                                    if (dRabatDomyslny.HasValue)
                                    {
                                        pozycja.Dane.RabatDomyslny = dRabatDomyslny.Value;
                                        // The check uses whatever allowed discount the entry now
                                        // holds, either from this row or the stored value. E.g. a
                                        // default of 0.2 with a stored allowed discount of 0.1
                                        // throws here before anything is saved, and the rethrow
                                        // below stops processing of the remaining price lists.
                                        if (pozycja.Dane.RabatDomyslny > pozycja.Dane.RabatDopuszczalny) throw new Exception("Podawany rabat domyślny (" + pozycja.Dane.RabatDomyslny + ") jest wyższy niż dopuszczalny (" + pozycja.Dane.RabatDopuszczalny + "). Zwiększ najpierw rabat dopuszczalny.");
                                    }
                                    if (dCenaSztywna.HasValue) pozycja.Dane.CenaSztywnaNaDokumencie = dCenaSztywna.Value;
                                    // Markup, margin and profit are set on the editing object
                                    // itself rather than on its Dane, after the direct price
                                    // fields.
                                    if (dNarzut.HasValue) pozycja.Narzut = dNarzut.Value;
                                    if (dMarza.HasValue) pozycja.Marza = dMarza.Value;
                                    if (dZysk.HasValue) pozycja.Zysk = dZysk.Value;

                                    // A failed save does not throw; the error details are appended
                                    // and the loop goes on to the next price list.
                                    if (!pozycja.Zapisz())
                                    {
                                        pozycja.WypiszBledy();
                                        errors += "Błąd zapisu ceny " + cennik.Tytul + ": " + Rozszerzenia.getBledy();
                                    }
                                }
                            }
                            else
                            {
                                // No entry exists at this threshold, so a new one is created and
                                // tied to this price list and product before any values are set.
                                using (InsERT.Moria.CennikiICeny.IPozycjaCennika pozycja = managerPozCen.Utworz())
                                {
                                    pozycja.DodajDoCennika(cennik, asor);
                                    if (dCenaKalkulacyjna.HasValue) pozycja.Dane.CenaKalkulacyjna = dCenaKalkulacyjna.Value;
                                    if (dKoszt.HasValue) pozycja.Dane.SzacowanyKoszt = dKoszt.Value;
                                    if (dCenaNetto.HasValue) pozycja.Dane.CenaNetto = dCenaNetto.Value;
                                    if (dCenaBrutto.HasValue) pozycja.Dane.CenaBrutto = dCenaBrutto.Value;
                                    if (dCenaSzacKoszt.HasValue) pozycja.Dane.SzacowanyKoszt = dCenaSzacKoszt.Value;
                                    if (dRabatDopuszczalny.HasValue) pozycja.Dane.RabatDopuszczalny = dRabatDopuszczalny.Value;
                                    if (dRabatDomyslny.HasValue)
                                    {
                                        pozycja.Dane.RabatDomyslny = dRabatDomyslny.Value;
                                        // This is the same discount check as for an existing
                                        // entry; here the allowed discount can come only from this
                                        // row or from whatever the new entry starts with.
                                        if (pozycja.Dane.RabatDomyslny > pozycja.Dane.RabatDopuszczalny) throw new Exception("Podawany rabat domyślny (" + pozycja.Dane.RabatDomyslny + ") jest wyższy niż dopuszczalny (" + pozycja.Dane.RabatDopuszczalny + "). Zwiększ najpierw rabat dopuszczalny.");
                                    }
                                    if (dCenaSztywna.HasValue) pozycja.Dane.CenaSztywnaNaDokumencie = dCenaSztywna.Value;
                                    if (dNarzut.HasValue) pozycja.Narzut = dNarzut.Value;
                                    if (dMarza.HasValue) pozycja.Marza = dMarza.Value;
                                    if (dZysk.HasValue) pozycja.Zysk = dZysk.Value;

                                    // Storing the threshold lets a later import of the same
                                    // product and threshold find this entry at the lookup above
                                    // and update it instead of creating another one.
                                    pozycja.Dane.IloscMinAsortymentu = dProg.Value;

                                    if (!pozycja.Zapisz())
                                    {
                                        pozycja.WypiszBledy();
                                        // The new-entry save failure is reported in the same way,
                                        // and the loop continues with the next price list.
                                        errors += "Błąd zapisu cen dla cennika " + cennik.Tytul + ": " + Rozszerzenia.getBledy();
                                    }
                                }
                                
                            }
                        }
                        catch (Exception ex)
                        {
                            // Wraps any failure in the write step with the price list title;
                            // rethrowing leaves the loop, so later price lists are not processed
                            // for this row.
                            throw new Exception("Błąd podczas ustawiania cen dla cennika" + cennik.Tytul + ": " + ex.Message);
                        }

                    }


                }

            }
            catch (Exception ex)
            {
                // Every exception from the loop ends up here as text, including the wrapped ones,
                // so the caller only ever receives the error string.
                errors += "Błąd podczas dodawania cen: " + ex.Message;
            }

            // The returned string joins the parse errors, save errors and at most one exception
            // message, in the order they occurred.
            return errors;
        }
    }
}
