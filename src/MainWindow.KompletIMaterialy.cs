/*
 * Links an imported assortment item to a parent record named in its spreadsheet row:
 * DodajDoKompletu adds or updates it as a component of a bundle, and DodajJakoMaterial adds or
 * updates it as a material of a service. Both read the row by walking dTable's columns and, for
 * each column index, reading the field chosen in the matching dataGridView1 mapping row. From that
 * they collect a parent symbol, quantity, cost, quantity-lock flag and unit. The parent is then
 * found by symbol in managerAsor, checked against the expected kind from
 * managerRodzajuAsortymentu, opened, edited and saved. Neither method throws to its caller; errors
 * come back as a message string.
 */
#pragma warning disable CA1416

using System;
using System.Globalization;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Returns an empty string when the row names no bundle or when the update saves. Any
        /// failure along the way is caught at the end and returned as text instead of thrown. asor
        /// is only read here, and its Dane is what gets attached to the bundle.
        /// </summary>
        private string DodajDoKompletu(ref InsERT.Moria.Asortymenty.IAsortyment asor, System.Data.DataRow dTableRow)
        {
            string message = "";

            try
            {
                string zKompletu = "";
                // Defaults: quantity is 1 when the column is absent or empty. A cost of -1 marks
                // "not given", so the bundle's stored cost is left alone. A null lock flag and a
                // null unit likewise leave those settings untouched.
                decimal kompletSkladnikIlosc = decimal.One;
                decimal kompletSkladnikCena = -1M;
                bool? kompletSkladnikBlokowanieIlosci = null;
                string zKompletuJm = null;
                CultureInfo cultureFormatyLiczb = CultureInfo.GetCultureInfo("pl-PL");

                // Column i of the table is paired with mapping row i of the grid, so the grid must
                // list one mapping per column in the same order. Field names are matched exactly,
                // and if two columns map to the same field, the later one wins.
                for (int i = 0; i < dTable.Columns.Count; i++)
                {
                    if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("zKompletu"))
                    {
                        zKompletu = dTableRow[i].ToString().Trim();
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("zKompletu-Ilość"))
                    {
                        try
                        {
                            // Dots become commas so that "2.5" and "2,5" both parse as 2.5 under
                            // pl-PL. An empty cell keeps the default of 1, and any other
                            // unparsable text stops this row's bundle update.
                            var wartoscTekst = dTableRow[i].ToString().Trim().Replace(".", ",");
                            if (!String.IsNullOrEmpty(wartoscTekst) && !Decimal.TryParse(wartoscTekst, NumberStyles.Number, cultureFormatyLiczb, out kompletSkladnikIlosc))
                                throw new Exception("- wartość \"" + wartoscTekst + "\" nie jest liczbą");
                        }
                        catch (Exception ex)
                        {
                            // The inner exception is rewrapped so the message names the column,
                            // e.g. "Błąd podczas odczytu wartości pola zKompletu-Ilość - wartość
                            // "abc" nie jest liczbą".
                            throw new Exception("Błąd podczas odczytu wartości pola zKompletu-Ilość " + ex.Message);
                        }
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("zKompletu-Koszt"))
                    {
                        try
                        {
                            var wartoscTekst = dTableRow[i].ToString().Trim().Replace(".", ",");
                            // Parsed the same way as the quantity. A parsed negative value such as
                            // "-5" is later treated like a missing cost, since only values of 0 or
                            // more are applied.
                            if (!String.IsNullOrEmpty(wartoscTekst) && !Decimal.TryParse(wartoscTekst, NumberStyles.Number, cultureFormatyLiczb, out kompletSkladnikCena))
                                throw new Exception("- wartość \"" + wartoscTekst + "\" nie jest liczbą");
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas odczytu wartości pola zKompletu-Koszt " + ex.Message);
                        }
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("zKompletu-Blokada Ilości"))
                    {
                        try
                        {
                            // The cell is trimmed and lower-cased before conversion. The flag gets
                            // a value only when this column is mapped; otherwise it stays null.
                            kompletSkladnikBlokowanieIlosci = Wyszukiwacz.GetBoolValue(dTableRow[i].ToString().Trim().Replace(".", ",").ToLower(), true);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas odczytu wartości pola zKompletu-Blokada Ilości " + ex.Message);
                        }
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("zKompletu-Jm"))
                    {
                        zKompletuJm = dTableRow[i].ToString().Trim();
                    }
                }

                if (!String.IsNullOrEmpty(zKompletu))
                {
                    var kompletRodzajAsortymentu = managerRodzajuAsortymentu.DaneDomyslne.Komplet;
                    // The symbol comparison ignores case, so "KPL-1" in the sheet finds "kpl-1" in
                    // the database, and the first match is taken.
                    var _asortymentKomplet = managerAsor.Dane.Wszystkie().Where(x => x.Symbol.ToLower() == zKompletu.ToLower()).FirstOrDefault();

                    if (_asortymentKomplet == null)
                        throw new Exception("Komplet o symbolu \"" + zKompletu + "\" nie istnieje w bazie nexo");

                    // Only an item whose kind has the same Id as the default bundle kind is
                    // accepted; an item of any other kind with that symbol is rejected.
                    if (_asortymentKomplet.Rodzaj.Id != kompletRodzajAsortymentu.Id)
                        throw new Exception("Asortyment \"" + zKompletu + "\" nie jest kompletem");

                    // The opened bundle is disposed when the block ends, whether or not the save
                    // succeeds.
                    using (var komplet = managerAsor.Znajdz(_asortymentKomplet))
                    {
                        string symbolSkladnika = asor.Dane.Symbol;
                        // An existing component is matched by its exact symbol, so importing the
                        // same item again updates its line instead of adding a second one.
                        var skladnikKompletu = komplet.Dane.SkladnikiKompletu.Where(x => x.Skladnik.Symbol == symbolSkladnika).FirstOrDefault();
                        if (skladnikKompletu == null)
                        {
                            // The new entry is added to the collection before its Skladnik is set.
                            // The fields below are then filled the same way for new and existing
                            // entries.
                            skladnikKompletu = new SkladnikKompletu();
                            komplet.Dane.SkladnikiKompletu.Add(skladnikKompletu);
                            skladnikKompletu.Skladnik = asor.Dane;
                        }

                        // Quantity is always written, so a later import without a quantity column
                        // resets it to 1.
                        skladnikKompletu.Ilosc = kompletSkladnikIlosc;

                        if (kompletSkladnikCena >= 0)
                            skladnikKompletu.Cena = kompletSkladnikCena;

                        if (kompletSkladnikBlokowanieIlosci != null)
                            skladnikKompletu.BlokujIlosc = (bool)kompletSkladnikBlokowanieIlosci;

                        if (!String.IsNullOrEmpty(zKompletuJm))
                        {
                            string zKompletuJmLower = zKompletuJm.ToLower();
                            // The unit must already be one of the imported item's own units. The
                            // text may match either the unit's symbol or its name, ignoring case,
                            // and the first hit is used.
                            var jm = asor.Dane.JednostkiMiar.Where(x => x.JednostkaMiary.Symbol.ToLower() == zKompletuJmLower || x.JednostkaMiary.Nazwa.ToLower() == zKompletuJmLower).FirstOrDefault();
                            if (jm == null)
                            {
                                throw new Exception("Asortyment \"" + asor.Dane.Symbol + "\" nie posiada jednostki miary: \"" + zKompletuJm + "\"");
                            }
                            skladnikKompletu.JednostkaMiaryAsortymentu = jm;
                        }

                        // When the save reports failure, the object is passed to Rozszerzenia and
                        // the text from getBledy is thrown, to be folded into the returned message
                        // by the outer catch.
                        if (!komplet.Zapisz())
                        {
                            Rozszerzenia.WypiszBledy(komplet);
                            throw new Exception(Rozszerzenia.getBledy());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Prefixing here means every failure, from parsing to saving, reaches the caller
                // as one line of text.
                message += "Błąd podczas próby dodawania do kompletu: " + ex.Message;
            }

            return message;
        }

        /// <summary>
        /// Mirrors DodajDoKompletu for a service's materials list, with one difference in parsing.
        /// A bad quantity or cost is reported in the returned text and replaced by its default
        /// instead of stopping the row, so the message can be non-empty even when the save
        /// succeeds.
        /// </summary>
        private string DodajJakoMaterial(ref InsERT.Moria.Asortymenty.IAsortyment asor, System.Data.DataRow dTableRow)
        {
            string message = "";
            try
            {
                string materialDo = "";
                decimal materialSkladnikIlosc = decimal.One;
                decimal materialSkladnikCena = -1M;
                bool? materialSkladnikBlokowanieIlosci = null;
                string materialDoJm = null;

                for (int i = 0; i < dTable.Columns.Count; i++)
                {
                    if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("MateriałDo"))
                    {
                        materialDo = dTableRow[i].ToString().Trim();
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("MateriałDo-Ilość"))
                    {
                        try
                        {
                            // Parsed under pl-PL, as in the bundle routine. An empty cell skips
                            // parsing, so the default stays; an invalid cell keeps the default too.
                            // Only a note is appended, and the import goes on.
                            if (dTableRow[i].ToString().Trim() != "" && !Decimal.TryParse(dTableRow[i].ToString().Trim().Replace(".", ","), NumberStyles.Number, CultureInfo.GetCultureInfo("pl-PL"), out materialSkladnikIlosc))
                            {
                                // TryParse leaves zero in the output on failure, so the default of
                                // 1 is restored here.
                                materialSkladnikIlosc = decimal.One;
                                // No separator is added, so several notes run together in the
                                // returned string.
                                message += "Błądna wartość pola MateriałDo-Ilość - wartość nie jest liczbą";
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas odczytu wartości pola MateriałDo-Ilość " + ex.Message);
                        }
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("MateriałDo-Koszt"))
                    {
                        try
                        {
                            // An empty cell is skipped. After a failed parse the cost goes back to
                            // -1, so the material's existing cost is kept.
                            if (dTableRow[i].ToString().Trim() != "" && !Decimal.TryParse(dTableRow[i].ToString().Trim().Replace(".", ","), NumberStyles.Number, CultureInfo.GetCultureInfo("pl-PL"), out materialSkladnikCena))
                            {
                                materialSkladnikCena = -1M;
                                message += "Błądna wartość pola MateriałDo-Koszt - wartość nie jest liczbą";
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas odczytu wartości pola MateriałDo-Koszt " + ex.Message);
                        }
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("MateriałDo-Blokada Ilości"))
                    {
                        try
                        {
                            // As with the bundle flag, an unmapped column leaves the service's
                            // stored setting unchanged.
                            materialSkladnikBlokowanieIlosci = Wyszukiwacz.GetBoolValue(dTableRow[i].ToString().Trim().Replace(".", ",").ToLower(), true);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas odczytu wartości pola MateriałDo-Blokada Ilości " + ex.Message);
                        }
                    }
                    else if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("MateriałDo-Jm"))
                    {
                        materialDoJm = dTableRow[i].ToString().Trim();
                    }
                }

                if (!String.IsNullOrEmpty(materialDo))
                {
                    var uslugaRodzajAsortymentu = managerRodzajuAsortymentu.DaneDomyslne.Usluga;
                    // The parent must be a service. Its symbol is matched ignoring case, and its
                    // kind Id is compared with the default service kind.
                    var _asortymentUsluga = managerAsor.Dane.Wszystkie().Where(x => x.Symbol.ToLower() == materialDo.ToLower()).FirstOrDefault();

                    if (_asortymentUsluga == null)
                        throw new Exception("Usługa o symbolu \"" + materialDo + "\" nie istnieje w bazie nexo");

                    if (_asortymentUsluga.Rodzaj.Id != uslugaRodzajAsortymentu.Id)
                        throw new Exception("Asortyment \"" + materialDo + "\" nie jest usługą");

                    using (var usluga = managerAsor.Znajdz(_asortymentUsluga))
                    {
                        string symbolMaterialu = asor.Dane.Symbol;
                        // Materials are matched by the exact symbol of AsortymentMaterialu, so an
                        // item already on the service is updated in place.
                        Material material = usluga.Dane.Materialy.Where(x => x.AsortymentMaterialu.Symbol == symbolMaterialu).FirstOrDefault();
                        if (material == null)
                        {
                            material = new Material();
                            usluga.Dane.Materialy.Add(material);
                            material.AsortymentMaterialu = asor.Dane;
                        }

                        material.Ilosc = materialSkladnikIlosc;

                        // Cost is written only when it is 0 or more; the -1 default and a failed
                        // parse both keep the stored cost.
                        if (materialSkladnikCena >= 0)
                            material.Cena = materialSkladnikCena;

                        if (materialSkladnikBlokowanieIlosci != null)
                            material.BlokujIlosc = (bool)materialSkladnikBlokowanieIlosci;

                        if (!String.IsNullOrEmpty(materialDoJm))
                        {
                            string materialDoJmLower = materialDoJm.ToLower();
                            var jm = asor.Dane.JednostkiMiar.Where(x => x.JednostkaMiary.Symbol.ToLower() == materialDoJmLower || x.JednostkaMiary.Nazwa.ToLower() == materialDoJmLower).FirstOrDefault();
                            if (jm == null)
                            {
                                throw new Exception("Asortyment \"" + asor.Dane.Symbol + "\" nie posiada jednostki miary: \"" + materialDoJm + "\"");
                            }
                            material.JednostkaMiaryAsortymentu = jm;
                        }

                        // A failed save is reported the same way as for bundles, and any parsing
                        // notes collected above stay in front of the error text.
                        if (!usluga.Zapisz())
                        {
                            Rozszerzenia.WypiszBledy(usluga);
                            throw new Exception(Rozszerzenia.getBledy());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message += "Błąd podczas próby dodawania materiału do usługi: " + ex.Message;
            }
            // Empty only when nothing went wrong; parsing notes alone also make it non-empty.
            return message;
        }
    }
}
