/*
 * Applies one spreadsheet row (a DataRow) to an assortment item through the Sfera business
 * objects, either updating an item the caller supplies or creating a new one. AktualizujTowar
 * first clears the kinds of related data whose flags are switched on in WyszukiwaczUstawienia,
 * then passes each cell to Wyszukiwacz.ZnajdzCeche under the field name chosen for its column.
 * DodajTowar creates the item, picks its kind and template, fills it the same way, saves it and
 * only then adds extra units of measure. Both methods assume column x of dTable is described by
 * item x of dataGridView1, and both merge every sub-operation's errors into one returned
 * WynikOperacji.
 */
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;



namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Works on the item passed by reference and contains no call to save it. Clearing runs
        /// before any field is applied, so values from the row are written onto an item already
        /// stripped of the selected data.
        /// </summary>
        private WynikOperacji AktualizujTowar(ref IAsortyment asor, DataRow dTableRow)
        {
            WynikOperacji wynikOperacji = new WynikOperacji();
            // Records in the shared settings that an update is in progress, before any Wyszukiwacz
            // call below reads those settings.
            WyszukiwaczUstawienia.RealizowanaOperacja = ERodzajDokonywanejOperacji.Aktualizacja;

            if (WyszukiwaczUstawienia.UsunCechy)
            {
                try
                {
                    int x = 0;
                    // x is never incremented, so each pass removes whatever is first and the loop
                    // ends once the collection is empty.
                    while (x < asor.Dane.Cechy.Count)
                    {
                        asor.Dane.Cechy.Remove(asor.Dane.Cechy.ElementAt(x));
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas usuwania cech: " + ex.Message);
                }
            }
            if (WyszukiwaczUstawienia.UsunZdjecia)
            {
                try
                {
                    var galeria = asor.PobierzGalerieZdjec();

                    foreach (var item in galeria.PobierzZdjecia())
                    {
                        galeria.OdlaczZdjecie(item);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas odłączania zdjęć: " + ex.Message);
                }
            }
            if (WyszukiwaczUstawienia.UsunDodatkoweJm)
            {
                try
                {
                    // The base unit is kept and every other unit is removed.
                    for (int x = 0; x < asor.Dane.JednostkiMiar.Count; x++)
                    {
                        if (asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary().JednostkaMiary != asor.Dane.JednostkiMiar.ElementAt(x).JednostkaMiary)
                        {
                            asor.JednostkiMiary.UsunJednostkeMiary(asor.Dane.JednostkiMiar.ElementAt(x).JednostkaMiary);
                            // Removing a unit shifts the collection, so the scan restarts: x
                            // becomes -1 and the loop's x++ brings it back to 0. With units [szt,
                            // kg, opak] and base szt, kg is removed, the scan restarts, then opak
                            // is removed, and the final pass finds only szt.
                            x = -1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas usuwania dodatkowych jm: " + ex.Message);
                }
            }
            // This block and the next two swallow any exception, so a failure to clear kit
            // components, materials or the JPK group does not stop the update.
            if (WyszukiwaczUstawienia.UsunSkladnikiKompletu)
            {
                try
                {
                    asor.Dane.SkladnikiKompletu.Clear();
                }
                catch (Exception)
                {
                }
            }
            if (WyszukiwaczUstawienia.UsunMaterialy)
            {
                try
                {
                    asor.Dane.Materialy.Clear();
                }
                catch (Exception)
                {
                }
            }
            if (WyszukiwaczUstawienia.UsunKodyJpk)
            {
                try
                {
                    asor.Dane.GrupaAsortymentuJpkVat = 0;
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // Any exception thrown inside this block, including the rethrown one below, is
                // caught by the outer catch, so clearing barcodes never stops the update.
                if (WyszukiwaczUstawienia.UsunKodyKreskoweJm)
                {
                    try
                    {
                        for (int x = 0; x < asor.Dane.JednostkiMiar.Count; x++)
                        {
                            asor.Dane.JednostkiMiar.ElementAt(x).KodyKreskowe.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas usuwania dodatkowych kodów kreksowych: " + ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
            if (WyszukiwaczUstawienia.UsunDostawcow)
            {
                asor.Dane.DaneAsortymentuDlaPodmiotow.Clear();
            }
            // usuwanie progów cenowych        
            if (WyszukiwaczUstawienia.UsunProgiCenowe)
            {
                // Only positions with a minimum quantity above zero are deleted, so the base price
                // position with IloscMinAsortymentu of 0 stays. Each position has its own try, so
                // one failure does not stop the others.
                foreach (PozycjaCennika pc in asor.Dane.PozycjeCennika)
                {
                    try
                    {
                        if (pc.IloscMinAsortymentu > 0)
                        {
                            // Looks up the business object for the position's data row through
                            // managerPozCen; Usun is called only when it is found.
                            IPozycjaCennika pozycja = managerPozCen.Znajdz(pc);
                            if (pozycja != null)
                            {
                                pozycja.Usun();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (WyszukiwaczUstawienia.UsunZalaczniki)
            {
                try
                {
                    // The outer try only reports a failure to get the library or to enumerate the
                    // links; a failure on a single attachment is swallowed inside the loop.
                    var bibliotekaZalacznikow = sfera.BibliotekaZalacznikow();
                    foreach (var zal in asor.Dane.BibliotekaZalacznikow)
                    {
                        try
                        {
                            // Each attachment object is disposed by using once its link to this
                            // item has been removed and saved.
                            using (var z = bibliotekaZalacznikow.Znajdz(zal.Zalacznik))
                            {
                                z.UsunPowiazanie(asor.Dane);
                                z.Zapisz();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas usuwania załączników: " + ex.Message);
                }
            }
            if (WyszukiwaczUstawienia.UsunZamienniki)
            {
                try
                {
                    asor.Zamienniki.OdlaczWszystkie();
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas odłączania zamienników: " + ex.Message);
                }
            }
            if (WyszukiwaczUstawienia.UsunDzialySprzedazy)
            {
                try
                {
                    asor.Dane.DzialySprzedazy.Clear();
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas usuwania działów sprzedaży: " + ex.Message);
                }
            }

            // The global base unit is set before the column loop, so a base-unit column in the row
            // can still overwrite it.
            if (WyszukiwaczUstawienia.UstawWszystkimPozycjom)
            {
                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche("JednostkaMiaryPodstawowa", WyszukiwaczUstawienia.UstawJmWszystkim, ref asor));
            }

            // On update, extra units are added before the fields are applied. DodajTowar instead
            // adds them only after the first save.
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodatkowaJm(ref asor, dTableRow, SchematImportu));

            // Called before the column loop that applies the fields.
            Wyszukiwacz.UstalWybranyMagazynStanow(dTableRow, SchematImportu);

            for (int x = 0; x < dTable.Columns.Count; x++)
            {
                // Column x's target field comes from item x of dataGridView1, so the grid must
                // hold one item per dTable column, in the same order.
                string nazwaPola = (dataGridView1.Items[x] as DGVRow).schemat.WybranePole;
                string wartosc = dTableRow.ItemArray[x].ToString();
                WynikOperacji wynikOp = Wyszukiwacz.ZnajdzCeche(nazwaPola, wartosc, ref asor);
                wynikOperacji.DodajBledyPodOperacji(wynikOp);

                // When a field asks for the item to be removed, the row's result carries the flag
                // and the remaining columns are skipped. Supplier, customer and attachment data are
                // still added.
                if (wynikOp.CzyUsunac) { wynikOperacji.CzyUsunac = true; break; }
            }

            // These run even after the loop has stopped early on a removal request.
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajDostawce(ref asor, dTableRow, SchematImportu));
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajOdbiorce(ref asor, dTableRow, SchematImportu));
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajZalacznik(ref asor, dTableRow, SchematImportu));


            // The global VAT rate is applied after the columns, so it overrides any VAT value read
            // from the row, for both the sales and the purchase rate.
            if (WyszukiwaczUstawienia.UstawWszystkimPozycjom)
            {
                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche("Stawka Vat Sprzedaży", WyszukiwaczUstawienia.UstawStawkeVATWszystkim, ref asor));

                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche("Stawka Vat Zakupu", WyszukiwaczUstawienia.UstawStawkeVATWszystkim, ref asor));
            }

            return wynikOperacji;
        }

        /// <summary>
        /// Replaces the caller's reference with a newly created item, so after a successful return
        /// the caller holds the saved item. Throws, instead of only collecting errors, when the
        /// kind is invalid, the save fails or extra units cannot be added.
        /// </summary>
        private WynikOperacji DodajTowar(ref IAsortyment asor, DataRow dTableRow)
        {
            WynikOperacji wynikOperacji = new WynikOperacji();
            WyszukiwaczUstawienia.RealizowanaOperacja = ERodzajDokonywanejOperacji.Dodanie;
            asor = managerAsor.Utworz();

            // Kind codes are 1 goods, 2 service, 4 packaging and 8 kit. Goods are used when no
            // kind is given.
            int wybranyRodzajTowaru = 1;

            if (WyszukiwaczUstawienia.UstawWszystkimPozycjom)
            {
                // The global kind is matched by exact text. Any other text falls back to goods.
                if (WyszukiwaczUstawienia.UstawRodzajWszystkim == "Towar")
                {
                    wybranyRodzajTowaru = 1;
                }
                else if (WyszukiwaczUstawienia.UstawRodzajWszystkim == "Usługa")
                {
                    wybranyRodzajTowaru = 2;
                }
                else if (WyszukiwaczUstawienia.UstawRodzajWszystkim == "Opakowanie")
                {
                    wybranyRodzajTowaru = 4;
                }
                else if (WyszukiwaczUstawienia.UstawRodzajWszystkim == "Komplet")
                {
                    wybranyRodzajTowaru = 8;
                }
                else
                {
                    wybranyRodzajTowaru = 1;
                }
            }
            else
            {
                // Only the first non-empty cell mapped to "Rodzaj" is read, and each valid value
                // breaks out of the loop. If no such cell exists, the kind stays 1.
                for (int x = 0; x < dTable.Columns.Count; x++)
                {
                    // The cell is lower-cased, so "Kpl." matches "kpl." and gives 8, and "Usługa"
                    // gives 2.
                    string rodzajTekst = dTableRow.ItemArray[x].ToString().ToLower();
                    if (!string.IsNullOrEmpty(rodzajTekst) && (dataGridView1.Items[x] as DGVRow).schemat.WybranePole.Equals("Rodzaj"))
                    {
                        int rodzajNumer = 1;
                        // Numeric text must be exactly 1, 2, 4 or 8. "3" parses, but it throws,
                        // and the whole row fails.
                        if (Int32.TryParse(rodzajTekst, out rodzajNumer))
                        {
                            if (rodzajNumer == 1 || rodzajNumer == 2 || rodzajNumer == 4 || rodzajNumer == 8) { wybranyRodzajTowaru = rodzajNumer; break; }
                            else throw new Exception("Nieprawidłowa wartość. Dopuszczalne wartości, to: 1, 2, 4 lub 8);");
                        }
                        else
                        {
                            if (rodzajTekst == "towar" || rodzajTekst == "tw") { wybranyRodzajTowaru = 1; break; }
                            else if (rodzajTekst == "usługa" || rodzajTekst == "usluga" || rodzajTekst == "us") { wybranyRodzajTowaru = 2; break; }
                            else if (rodzajTekst == "op" || rodzajTekst == "op." || rodzajTekst == "opakowanie") { wybranyRodzajTowaru = 4; break; }
                            else if (rodzajTekst == "kpl" || rodzajTekst == "kpl." || rodzajTekst == "kt" || rodzajTekst == "komplet") { wybranyRodzajTowaru = 8; break; }
                            else throw new Exception("Błąd przy odczycie Rodzaj pozycji (Dopuszczalne wartości: towar/usługa/opakowanie/komplet/1/2/4/8);");
                        }
                    }
                }

            }

            // The kind is set before the matching template is applied, so the template always
            // matches the chosen kind.
            if (wybranyRodzajTowaru == 1)
            {
                asor.Dane.Rodzaj = managerRodzajuAsortymentu.DaneDomyslne.Towar;
                asor.WypelnijNaPodstawieSzablonu(szablony.DaneDomyslne.Towar);
            }
            else if (wybranyRodzajTowaru == 2)
            {
                asor.Dane.Rodzaj = managerRodzajuAsortymentu.DaneDomyslne.Usluga;
                // For services only, SposobRozbiciaNaPartie is set to 0 before the service
                // template is applied.
                asor.Dane.SposobRozbiciaNaPartie = 0;
                asor.WypelnijNaPodstawieSzablonu(szablony.DaneDomyslne.Usluga);
            }
            else if (wybranyRodzajTowaru == 4)
            {
                asor.Dane.Rodzaj = managerRodzajuAsortymentu.DaneDomyslne.Opakowanie;
                asor.WypelnijNaPodstawieSzablonu(szablony.DaneDomyslne.Opakowanie);
            }
            else if (wybranyRodzajTowaru == 8)
            {
                asor.Dane.Rodzaj = managerRodzajuAsortymentu.DaneDomyslne.Komplet;
                asor.WypelnijNaPodstawieSzablonu(szablony.DaneDomyslne.Komplet);
            }
            else
            {
                asor.Dane.Rodzaj = managerRodzajuAsortymentu.DaneDomyslne.Towar;
                asor.WypelnijNaPodstawieSzablonu(szablony.DaneDomyslne.Towar);
            }

            // As in AktualizujTowar, the global base unit comes before the columns and the global
            // VAT rates come after them, so only the unit can be overridden by the row.
            if (WyszukiwaczUstawienia.UstawWszystkimPozycjom)
            {
                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche("JednostkaMiaryPodstawowa", WyszukiwaczUstawienia.UstawJmWszystkim, ref asor));
            }

            Wyszukiwacz.UstalWybranyMagazynStanow(dTableRow, SchematImportu);

            // Unlike the update path, this loop has no early exit on a removal request.
            for (int x = 0; x < dTable.Columns.Count; x++)
            {
                string nazwaPola = (dataGridView1.Items[x] as DGVRow).schemat.WybranePole;
                string wartosc = dTableRow.ItemArray[x].ToString();
                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche(nazwaPola, wartosc, ref asor));
            }

            if (WyszukiwaczUstawienia.UstawWszystkimPozycjom)
            {
                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche("Stawka Vat Sprzedaży", WyszukiwaczUstawienia.UstawStawkeVATWszystkim, ref asor));

                wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.ZnajdzCeche("Stawka Vat Zakupu", WyszukiwaczUstawienia.UstawStawkeVATWszystkim, ref asor));
            }
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajDostawce(ref asor, dTableRow, SchematImportu));
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajOdbiorce(ref asor, dTableRow, SchematImportu));
            wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodajZalacznik(ref asor, dTableRow, SchematImportu));


            // When no column supplied a symbol, AutoSymbol generates one before saving.
            if (asor.Dane.Symbol == null) { asor.AutoSymbol(); }
            // Symbol and name are read before saving, because on failure the item is disposed and
            // the caller's reference is set to null.
            string symbol = asor.Dane.Symbol;
            string nazwa = asor.Dane.Nazwa;
            // On failure, the validation errors are gathered through Rozszerzenia, the object is
            // released and the error text is thrown, so the caller gets no item.
            if (!asor.Zapisz())
            {
                Rozszerzenia.WypiszBledy(asor);
                wynikOperacji.Bledy = Rozszerzenia.getBledy();
                asor.Dispose();
                asor = null;
                throw new Exception(wynikOperacji.Bledy);
            }
            else
            {
                try
                {
                    // Extra units are added only after the item has been saved once. If this step
                    // throws, the saved item is deleted and disposed, so no half-built item stays.
                    wynikOperacji.DodajBledyPodOperacji(Wyszukiwacz.Dodaj_DodatkowaJm(ref asor, dTableRow, SchematImportu));
                }
                catch (Exception ex)
                {
                    asor.Usun();
                    asor.Dispose();
                    throw new Exception("Błąd przy ustawianiu dodatkowej jednostki miary: " + ex.Message);
                }
            }
            // The symbol and name captured before saving are returned with any errors collected
            // from the sub-operations.
            wynikOperacji.Symbol = symbol;
            wynikOperacji.Nazwa = nazwa;
            return wynikOperacji;
        }
    }
}
