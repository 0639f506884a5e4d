/*
 * Finds one existing assortment record in the InsERT Moria data model for a single imported table
 * row, using a lookup key chosen by the caller. For each key it walks the columns of dTable and
 * checks SchematImportu at the same index to see which target field that column was mapped to. It
 * then reads the row's cell from the first column mapped to the key's field. That value is matched
 * against the records reached through managerAsor, and a single hit is turned into an IAsortyment
 * with Znajdz. A blank cell, no hit or several hits raise SystemException with a Polish message
 * naming the value, while the Dowolne key chains the other keys and swallows their errors.
 */
using System;
using ApiNexoDodatki;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static System.Net.WebRequestMethods;
using System.Windows.Forms;
using DataGrid = System.Windows.Controls.DataGrid;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGridCell = System.Windows.Controls.DataGridCell;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Returns the matching item, or null when no column of dTable is mapped to the key's
        /// field, and for Dowolne when every fallback fails. It assumes SchematImportu has an entry
        /// for each column index of dTable and that dTableRow has the same column order. It also
        /// assumes managerAsor implements the IObiektyBiznesowe interface it is cast to; otherwise
        /// the cast throws InvalidCastException. A blank key cell, zero hits or several hits throw
        /// SystemException rather than returning null, and an unhandled key value throws
        /// System.Exception.
        /// </summary>
        private IAsortyment WyszukajTowar(System.Data.DataRow dTableRow, EKluczWyszukiwania kluczWyszukiwania)
        {
            // Stays null unless a lookup succeeds. Every single-key case either assigns it,
            // throws, or leaves it null because no column carries the key's field mapping. That
            // last path is the only way those cases return null.
            IAsortyment iasortyment = null;
            // Every case scans the columns the same way and reads only the first column mapped to
            // the key's field. A non-empty value ends the loop with break or a throw, and a blank
            // value throws at once, so later columns mapped to the same field are never consulted.
            switch (kluczWyszukiwania)
            {
                case EKluczWyszukiwania.Symbol:
                    // The same idx indexes SchematImportu and dTableRow.ItemArray, so both must
                    // line up position by position with the columns of dTable.
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        // Exact, case-sensitive match on the mapped field name.
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Symbol"))
                        {
                            // A DBNull cell's ToString gives an empty string, so a missing value
                            // takes the blank-field branch below. Text of only spaces is not
                            // treated as blank.
                            string symbol = dTableRow.ItemArray[idx].ToString();
                            if (symbol != "")
                            {
                                // The symbol is compared with == and no ToLower, unlike the other
                                // text keys in this method. FirstOrDefault takes the first record
                                // if several share the symbol, so this key never reports an
                                // ambiguity.
                                InsERT.Moria.ModelDanych.Asortyment asortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().FirstOrDefault(x => x.Symbol == symbol);
                                // If Wszystkie holds no record with this symbol, Nieaktywne is
                                // searched too. No other key in this method looks at Nieaktywne.
                                if (asortyment == null)
                                {
                                    asortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Nieaktywne().FirstOrDefault(x => x.Symbol == symbol);
                                }

                                // Neither set holds the symbol; for example, a cell "ABC-1" with
                                // no record whose Symbol is exactly "ABC-1" ends here.
                                if (asortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim symbolu ({symbol}); ");

                                // Znajdz maps the data-model record to the IAsortyment business
                                // object that this method returns.
                                iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(asortyment);

                                // A null from Znajdz is reported the same way as a symbol that was
                                // not found.
                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim symbolu ({symbol}); ");

                                // This break leaves only the for loop, so later columns are
                                // skipped. Control then reaches the switch's break.
                                break;
                            }
                            else throw new SystemException($"Puste pole symbol; ");
                        }

                    }
                    // Also reached when no column is mapped to "Symbol", in which case the method
                    // returns null without throwing.
                    break;
                // Barcode lookup accepts a column mapped to any of three barcode fields.
                case EKluczWyszukiwania.KodKreskowy:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        // The first such column in column order supplies the code, even if a later
                        // barcode column holds a different code.
                        if (SchematImportu[idx].schemat.WybranePole == "JednostkaMiaryPodstawowa-KodKreskowy" ||
                            SchematImportu[idx].schemat.WybranePole == "JednostkaMiaryPodstawowa-KodKreskowyDodatkowy" ||
                            SchematImportu[idx].schemat.WybranePole == "DodatkowaJednostkaMiary-KodKreskowy")
                        {
                            // Same DBNull-to-empty rule as the Symbol case; a blank first barcode
                            // column throws even if another barcode column is filled.
                            string kodKreskowy = dTableRow.ItemArray[idx].ToString();
                            if (kodKreskowy != "")
                            {
                                // A record matches if the code equals its base unit's main
                                // barcode, any extra barcode of the base unit, the main barcode of
                                // any unit in JednostkiMiar, or any extra barcode of those units.
                                // The tests are OR-ed, so a record matching in several ways still
                                // counts once.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == kodKreskowy ||
                                    a.PodstawowaJednostkaMiaryAsortymentu.KodyKreskowe.Any(pjk => pjk.Kod == kodKreskowy) ||
                                    a.JednostkiMiar.Any(djm => djm.PodstawowyKodKreskowy.Kod == kodKreskowy) ||
                                    a.JednostkiMiar.Any(djm => djm.KodyKreskowe.Any(djmk => djmk.Kod == kodKreskowy)));
                                // Exactly one hit is required. towary is a deferred query, so each
                                // Count() call and the ElementAt(0) call run the filter again over
                                // Wszystkie().
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    // Example: if one record has the code as its main barcode and
                                    // another has it as an extra barcode, the count is 2 and this
                                    // throws "Istnieje 2 pozycji…". The lookup does not pick one
                                    // of them.
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takim kodzie kreskowym ({kodKreskowy}).\n");
                                }

                                // Two or more hits have already thrown above, so only zero hits
                                // or a null from Znajdz get here.
                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim kodzie kreskowym ({kodKreskowy}); ");

                                // Reached only with a non-null result, since a null result has
                                // already thrown.
                                break;
                            }
                            else throw new SystemException($"Puste pole JednostkaMiaryPodstawowa-KodKreskowy; ");

                        }

                    }
                    // Reached with iasortyment still null when no barcode field is mapped.
                    break;
                // Name lookup lowers both sides with ToLower, so a cell "kabel" matches a record
                // named "KABEL".
                case EKluczWyszukiwania.Nazwa:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        // Only a column mapped exactly to "Nazwa" is used.
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Nazwa"))
                        {
                            string nazwa = dTableRow.ItemArray[idx].ToString();
                            if (nazwa != "")
                            {
                                // Compares the whole name, not a substring, so stray leading or
                                // trailing spaces in the cell make it miss.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.Nazwa.ToLower() == nazwa.ToLower());
                                // Zero hits leaves iasortyment null and falls through to the
                                // not-found throw; two or more hits throw with their count.
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    // Example: records named "Kabel" and "KABEL" both match the
                                    // cell "kabel", giving "Istnieje 2 pozycji o takiej nazwie
                                    // (kabel)."
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej nazwie ({nazwa}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej nazwie ({nazwa}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Nazwa; ");
                        }

                    }
                    // Returns null from here when no column is mapped to "Nazwa".
                    break;
                // Reads the column mapped to "Producent-SymbolUKontrahenta" and searches the
                // DaneAsortymentuDlaPodmiotow entries of each record.
                case EKluczWyszukiwania.SymbolProducenta:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Producent-SymbolUKontrahenta"))
                        {
                            string symbol = dTableRow.ItemArray[idx].ToString();
                            if (symbol != "")
                            {
                                // A record matches if any of its entries has this Symbol, ignoring
                                // case, and Rola 1 or 3. Entries with Rola 2 are left to the
                                // SymbolDostawcy case. A record counts once even if several of its
                                // entries match.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.DaneAsortymentuDlaPodmiotow.Any(pr => pr.Symbol.ToLower() == symbol.ToLower() && (pr.Rola == 1 || pr.Rola == 3)));
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    // Two records each carrying a matching Rola 1 or 3 entry give
                                    // a count of 2 and throw here.
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takim Symbolu Producenta ({symbol}).\n");
                                }

                                // Zero hits, or a null from Znajdz, end in the not-found message.
                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim Symbolu Producenta ({symbol}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Producent-SymbolUKontrahenta; ");

                        }

                    }
                    // Returns null from here when "Producent-SymbolUKontrahenta" is not mapped to
                    // any column.
                    break;
                // Same search as SymbolProducenta, but on the entry's Nazwa, taken from the column
                // mapped to "Producent-NazwaUKontrahenta".
                case EKluczWyszukiwania.NazwaUProducenta:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Producent-NazwaUKontrahenta"))
                        {
                            string nazwa = dTableRow.ItemArray[idx].ToString();
                            if (nazwa != "")
                            {
                                // Name equality is whole-string and ignores case, and Rola must be
                                // 1 or 3.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.DaneAsortymentuDlaPodmiotow.Any(pr => pr.Nazwa.ToLower() == nazwa.ToLower() && (pr.Rola == 1 || pr.Rola == 3)));
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    // Reports the number of matching records, not the number of
                                    // matching entries.
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej Nazwie u Producenta ({nazwa}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej Nazwie u Producenta ({nazwa}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Producent-NazwaUKontrahenta; ");

                        }

                    }
                    break;
                // Accepts a column mapped to either of the two supplier symbol fields; whichever
                // comes first in column order is used.
                case EKluczWyszukiwania.SymbolDostawcy:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("DostawcaPodstawowy-SymbolUKontrahenta") ||
                            SchematImportu[idx].schemat.WybranePole.Equals("Dostawca-SymbolUKontrahenta"))
                        {
                            string symbol = dTableRow.ItemArray[idx].ToString();
                            if (symbol != "")
                            {
                                // Only entries with Rola 2 count, so a value from either of the
                                // two mapped columns is matched against the same Rola 2 entries.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.DaneAsortymentuDlaPodmiotow.Any(pr => pr.Symbol.ToLower() == symbol.ToLower() && pr.Rola == 2));
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    // Several records with a matching Rola 2 entry throw with
                                    // their count.
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takim Symbolu Dostawcy ({symbol}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim Symbolu Dostawcy ({symbol}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole DostawcaPodstawowy-SymbolUKontrahenta lub Dostawca-SymbolUKontrahenta; ");

                        }

                    }
                    break;
                // Name counterpart of SymbolDostawcy: either of the two supplier name fields,
                // matched against the Nazwa of Rola 2 entries.
                case EKluczWyszukiwania.NazwaUDostawcy:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("DostawcaPodstawowy-NazwaUKontrahenta") ||
                            SchematImportu[idx].schemat.WybranePole.Equals("Dostawca-NazwaUKontrahenta"))
                        {
                            string nazwa = dTableRow.ItemArray[idx].ToString();
                            if (nazwa != "")
                            {
                                // Whole-string, case-insensitive comparison, restricted to Rola 2.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.DaneAsortymentuDlaPodmiotow.Any(pr => pr.Nazwa.ToLower() == nazwa.ToLower() && pr.Rola == 2));
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej Nazwie u Dostawcy ({nazwa}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej Nazwie u Dostawcy ({nazwa}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole DostawcaPodstawowy-NazwaUKontrahenta lub Dostawca-NazwaUKontrahenta; ");

                        }

                    }
                    break;
                // Combined lookup: the first column mapped to any of the three symbol fields used
                // by the producer and supplier cases supplies the value.
                case EKluczWyszukiwania.SymbolUProdDost:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Producent-SymbolUKontrahenta") ||
                            SchematImportu[idx].schemat.WybranePole.Equals("DostawcaPodstawowy-SymbolUKontrahenta") ||
                            SchematImportu[idx].schemat.WybranePole.Equals("Dostawca-SymbolUKontrahenta"))
                        {
                            string symbol = dTableRow.ItemArray[idx].ToString();
                            if (symbol != "")
                            {
                                // Rola <= 3 admits roles 1, 2 and 3, the values the separate cases
                                // use, as well as any lower value. Example: if item A has the
                                // symbol on a Rola 1 entry and item B on a Rola 2 entry, the
                                // separate cases would each find one item. Here the count is 2 and
                                // the lookup throws.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.DaneAsortymentuDlaPodmiotow.Any(pr => pr.Symbol.ToLower() == symbol.ToLower() && pr.Rola <= 3));
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    // The message names both roles because the hit count spans
                                    // both kinds of entry.
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takim Symbolu u Producenta lub Dostawcy ({symbol}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim Symbolu u Producenta lub Dostawcy ({symbol}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Producent-SymbolUKontrahenta lub DostawcaPodstawowy-SymbolUKontrahenta lub Dostawca-SymbolUKontrahenta; ");

                        }

                    }
                    break;
                // Name counterpart of SymbolUProdDost, matching Nazwa with the same Rola <= 3
                // filter over the three name fields.
                case EKluczWyszukiwania.NazwaUProdDost:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Producent-NazwaUKontrahenta") ||
                            SchematImportu[idx].schemat.WybranePole.Equals("DostawcaPodstawowy-NazwaUKontrahenta") ||
                            SchematImportu[idx].schemat.WybranePole.Equals("Dostawca-NazwaUKontrahenta"))
                        {
                            string nazwa = dTableRow.ItemArray[idx].ToString();
                            if (nazwa != "")
                            {
                                // A record counts once even if its Rola 1 and Rola 2 entries both
                                // carry the name.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.DaneAsortymentuDlaPodmiotow.Any(pr => pr.Nazwa.ToLower() == nazwa.ToLower() && pr.Rola <= 3));
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej Nazwie u Producenta lub Dostawcy ({nazwa}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej Nazwie u Producenta lub Dostawcy ({nazwa}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Producent-NazwaUKontrahenta lub DostawcaPodstawowy-NazwaUKontrahenta lub Dostawca-NazwaUKontrahenta; ");

                        }

                    }
                    break;
                // The whole Opis text must equal the cell apart from case, so long descriptions
                // must match character for character.
                case EKluczWyszukiwania.Opis:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Opis"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                // An Opis that differs only by extra spaces or line breaks does
                                // not match.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.Opis.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji z takim opisem ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji z takim opisem ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Opis; ");

                        }

                    }
                    break;
                // Same pattern as Opis, applied to the Uwagi field and the column mapped to
                // "Uwagi".
                case EKluczWyszukiwania.Uwagi:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.Equals("Uwagi"))
                        {
                            string uwagi = dTableRow.ItemArray[idx].ToString();
                            if (uwagi != "")
                            {
                                // Whole-value equality ignoring case; exactly one record must hold
                                // it.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.Uwagi.ToLower() == uwagi.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji z takimi uwagami ({uwagi}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji z takimi uwagami ({uwagi}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Uwagi; ");

                        }

                    }
                    break;
                // Reads only the column mapped to "JednostkaMiaryPodstawowa-KodPLU". It compares
                // against KodPLUTekst of PodstawowaJednostkaMiaryAsortymentu, so PLU values of the
                // units in JednostkiMiar are not searched.
                case EKluczWyszukiwania.PLU:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole == "JednostkaMiaryPodstawowa-KodPLU")
                        {
                            // The cell is turned into text with ToString, so a numeric cell is
                            // compared in its default string form.
                            string kodPLU = dTableRow.ItemArray[idx].ToString();
                            if (kodPLU != "")
                            {
                                // Text comparison with both sides lowered.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PodstawowaJednostkaMiaryAsortymentu.KodPLUTekst.ToLower() == kodPLU.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takim kodzie PLU ({kodPLU}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takim kodzie PLU ({kodPLU}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole JednostkaMiaryPodstawowa-KodPLU; ");

                        }

                    }
                    break;
                // Uses StartsWith, so any mapped field name beginning with "Pole Własne 1" selects
                // the column. The value is compared with PolaWlasne.PoleWlasne1 only.
                case EKluczWyszukiwania.PW1:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 1"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                // Whole-value, case-insensitive equality; exactly one record must
                                // hold the value in this field.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne1.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW1 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW1 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 1; ");

                        }

                    }
                    break;
                // Same as PW1, for columns whose mapped name starts with "Pole Własne 2", compared
                // with PoleWlasne2.
                case EKluczWyszukiwania.PW2:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 2"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne2.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW2 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW2 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 2; ");

                        }

                    }
                    break;
                // Same as PW1, for "Pole Własne 3" and PoleWlasne3.
                case EKluczWyszukiwania.PW3:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 3"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne3.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW3 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW3 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 3; ");

                        }

                    }
                    break;
                // Same as PW1, for "Pole Własne 4" and PoleWlasne4.
                case EKluczWyszukiwania.PW4:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 4"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne4.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW4 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW4 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 4; ");
                        }
                    }
                    break;
                // Same as PW1, for "Pole Własne 5" and PoleWlasne5.
                case EKluczWyszukiwania.PW5:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 5"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne5.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW5 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW5 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 5; ");
                        }
                    }
                    break;
                // Same as PW1, for "Pole Własne 6" and PoleWlasne6.
                case EKluczWyszukiwania.PW6:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 6"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne6.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW6 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW6 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 6; ");
                        }
                    }
                    break;
                // Same as PW1, for "Pole Własne 7" and PoleWlasne7.
                case EKluczWyszukiwania.PW7:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 7"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne7.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW7 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW7 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 7; ");
                        }
                    }
                    break;
                // Same as PW1, for "Pole Własne 8" and PoleWlasne8.
                case EKluczWyszukiwania.PW8:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne 8"))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne8.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW8 ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW8 ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne 8; ");
                        }
                    }
                    break;
                // Generic custom-field lookup: the first column whose mapped field starts with
                // "Pole Własne " supplies the value, which is then sought in all eight custom
                // fields of every record.
                case EKluczWyszukiwania.PW:
                    for (int idx = 0; idx < dTable.Columns.Count; idx++)
                    {
                        // Only the first such column is read. Example: with columns mapped to
                        // "Pole Własne 2" and "Pole Własne 5" in that order, only the "Pole Własne
                        // 2" cell is used, and it is searched across all eight fields.
                        if (SchematImportu[idx].schemat.WybranePole.StartsWith("Pole Własne "))
                        {
                            string opis = dTableRow.ItemArray[idx].ToString();
                            if (opis != "")
                            {
                                // A record matches if any of its eight fields equals the value,
                                // ignoring case. A record holding the value in two fields counts
                                // once, but two records each holding it anywhere throw as
                                // ambiguous.
                                var towary = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Dane.Wszystkie().Where(a => a.PolaWlasne.PoleWlasne1.ToLower() == opis.ToLower() ||
                                    a.PolaWlasne.PoleWlasne2.ToLower() == opis.ToLower() || a.PolaWlasne.PoleWlasne3.ToLower() == opis.ToLower() || a.PolaWlasne.PoleWlasne4.ToLower() == opis.ToLower() ||
                                    a.PolaWlasne.PoleWlasne5.ToLower() == opis.ToLower() || a.PolaWlasne.PoleWlasne6.ToLower() == opis.ToLower() || a.PolaWlasne.PoleWlasne7.ToLower() == opis.ToLower() ||
                                    a.PolaWlasne.PoleWlasne8.ToLower() == opis.ToLower());
                                if (towary.Count() == 1)
                                {
                                    iasortyment = ((IObiektyBiznesowe<IAsortyment, InsERT.Moria.ModelDanych.Asortyment, IAsortymentyDane>)managerAsor).Znajdz(towary.ElementAt(0));
                                }
                                else if (towary.Count() > 1)
                                {
                                    throw new SystemException($"Istnieje {towary.Count().ToString()} pozycji o takiej wartości w PW ({opis}).\n");
                                }

                                if (iasortyment == null)
                                    throw new SystemException($"Nie znaleziono pozycji o takiej wartości w PW ({opis}); ");

                                break;
                            }
                            else throw new SystemException($"Puste pole Pole Własne; ");

                        }

                    }
                    break;
                // Tries the other keys in a fixed order until one yields an item, swallowing every
                // exception on the way. A blank cell, an ambiguous hit or a missing record under
                // one key just moves on to the next key. None of the calls passes Dowolne, so this
                // recursion goes only one level deep.
                case EKluczWyszukiwania.Dowolne:
                    // Symbol goes first. It never fails on duplicates because it uses
                    // FirstOrDefault, and it also searches Nieaktywne.
                    try
                    {
                        iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.Symbol);
                    }
                    catch (System.Exception) { }
                    // Each later step runs only while nothing has been found, so an ambiguous
                    // barcode, for instance, is passed over rather than reported.
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.KodKreskowy);
                        }
                        catch (System.Exception) { }
                    // Example: with the Symbol cell blank and the barcode shared by two items,
                    // both earlier steps throw and are swallowed, and this step runs next. A step
                    // whose field is not mapped returns null and the chain continues.
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.SymbolProducenta);
                        }
                        catch (System.Exception) { }
                    // Supplier symbol comes after the producer symbol, so an item found by
                    // producer symbol wins even if a different item has the same supplier symbol.
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.SymbolDostawcy);
                        }
                        catch (System.Exception) { }
                    // Name keys tied to parties follow the symbol keys.
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.NazwaUProducenta);
                        }
                        catch (System.Exception) { }
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.NazwaUDostawcy);
                        }
                        catch (System.Exception) { }
                    // PLU is tried after all the symbol and party name keys.
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.PLU);
                        }
                        catch (System.Exception) { }
                    // The free-text keys Nazwa, Opis and Uwagi come after the code-like keys
                    // above.
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.Nazwa);
                        }
                        catch (System.Exception) { }
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.Opis);
                        }
                        catch (System.Exception) { }
                    if (iasortyment == null) try
                        {
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.Uwagi);
                        }
                        catch (System.Exception) { }
                    if (iasortyment == null) try
                        {
                            // The generic PW key is last. PW1 to PW8, SymbolUProdDost and
                            // NazwaUProdDost are not part of this chain.
                            iasortyment = WyszukajTowar(dTableRow, EKluczWyszukiwania.PW);
                        }
                        catch (System.Exception) { }

                    // If every step failed, iasortyment is still null. So for Dowolne a null
                    // result, not an exception, means no match.
                    break;
                // Any key value without a case of its own ends here with a plain System.Exception
                // rather than SystemException.
                default: throw new System.Exception("Nie znaleziono klucza według, którego ma być wyszukiwany towar; ");

            }
            // Holds the found item, null from a key whose field is not mapped, or the result of
            // the Dowolne chain.
            return iasortyment;
        }
    }
}
