/*
 * Applies one imported column value to an assortment item's units of measure, choosing the work by
 * the column name in parametr. Most cases fetch the item's base unit through
 * PobierzPodstawowaJednostkaMiary, convert the text (decimal, integer, boolean or unit lookup) and
 * write one property of it; the remaining cases set the sales, purchase and comparison units and
 * quantities on asor.Dane. Conversion failures and failed lookups are appended to
 * wynikOperacji.Bledy and processing continues, but the sales, purchase and comparison unit cases
 * throw when the unit is not found. The unit and assortment managers and the WyszukiwaczUstawienia
 * settings (operation kind, search key, set-for-all flags) are read here but held outside this
 * file. The sales, purchase and comparison cases read the item's base unit, so it reflects
 * whatever the JednostkaMiaryPodstawowa case set if that column was applied before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Sfera;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Asortymenty;


namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Handles one column per call; an unknown parametr matches no case and changes nothing. In
        /// most cases an empty wartosc is skipped without any message, and a value accepted by
        /// GetUstawNull clears the target field instead of parsing the text. asor is passed by ref,
        /// but no case here assigns a different object to it.
        /// </summary>
        public static void PrzeszukajJm(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            switch (parametr)
            {
                case "JednostkaMiaryPodstawowa":
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        
                        // When the set-for-all option is on, every non-empty cell is replaced by
                        // the single configured unit. Empty cells still fall through to the
                        // message in the else branch.
                        if (WyszukiwaczUstawienia.UstawWszystkimPozycjom) wartosc = WyszukiwaczUstawienia.UstawJmWszystkim;

                        // Lookup ignores case and accepts a match on symbol, name or any alias,
                        // skipping units in the recycle bin; the first match wins. Example: a cell
                        // "SZT" matches a unit whose symbol is "szt".
                        JednostkaMiary jm = managerJednostekMiar.Dane.Wszystkie().Where(x => x.IsInRecycleBin == false && ((x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower() || x.Aliasy.Any(a => a.Alias.ToLower() == wartosc.ToLower())))).FirstOrDefault();
                        if (jm != null)
                        {
                            asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary = jm;
                        }
                        else
                        {
                            // No existing unit matched, so a new dictionary unit is created using
                            // the cell text as both its symbol and its name, with precision 0. The
                            // using block disposes the business object once the branch ends.
                            using (IJednostkaMiary nowa = managerJednostekMiar.Utworz())
                            {
                                nowa.Dane.Symbol = wartosc;
                                nowa.Dane.Nazwa = wartosc;
                                nowa.Dane.Precyzja = 0;
                                // The new unit is assigned to the item only after it saves
                                // successfully.
                                if (nowa.Zapisz())
                                {
                                    asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary = nowa.Dane;
                                }
                                else
                                {
                                    // The save errors are printed, and their text from
                                    // Rozszerzenia is copied into the row's error list.
                                    // Rozszerzenia.bledy is then reset so these messages do not
                                    // carry over into a later error.
                                    nowa.WypiszBledy();
                                    wynikOperacji.Bledy += "Nie udało się dodać JednostkaMiaryPodstawowa (" + Rozszerzenia.getBledy() + ").\n";
                                    if (WyszukiwaczUstawienia.RealizowanaOperacja == ERodzajDokonywanejOperacji.Dodanie)
                                    {
                                        // When a new item is being added, the default "Sztuka"
                                        // unit is used as its base unit so that it still gets one.
                                        // During an update, the item keeps its current base unit.
                                        asor.JednostkiMiary.DodajPodstawowaJednostkeMiary(managerJednostekMiar.DaneDomyslne.Sztuka);
                                    }
                                    Rozszerzenia.bledy = null;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty cell only records a note here; no unit is assigned in this
                        // method.
                        wynikOperacji.Bledy += "Pusta wartość JednostkaMiaryPodstawowa, zostanie zdefiniowana domyslna.\n";
                            
                    }
                    break;
                case "JednostkaMiaryPodstawowa-KodKreskowy":
                    
                    // Runs only when adding an item, or when updating with a search key other than
                    // barcode. Example: an update that finds items by barcode breaks out here, so
                    // the barcode used for the lookup is not rewritten. Any other operation kind
                    // also breaks out.
                    if(WyszukiwaczUstawienia.RealizowanaOperacja != ERodzajDokonywanejOperacji.Dodanie && (WyszukiwaczUstawienia.RealizowanaOperacja != ERodzajDokonywanejOperacji.Aktualizacja || WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.KodKreskowy)) break;
                    if(string.IsNullOrEmpty(wartosc)) break;
                    if (GetUstawNull(wartosc))
                    {
                        // Clearing removes the barcode that matches the current primary code
                        // (case-insensitive) and then unsets the primary. If no primary exists,
                        // the ?. yields null, no code matches, and nothing is removed.
                        JednostkaMiaryAsortymentu jmPodstawowa = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        if(jmPodstawowa == null) break;
                        KodKreskowy kkPodstawowy = jmPodstawowa.KodyKreskowe.FirstOrDefault(x => x.Kod.ToLower() == jmPodstawowa.PodstawowyKodKreskowy?.Kod.ToLower());
                        if (kkPodstawowy != null)
                            jmPodstawowa.KodyKreskowe.Remove(kkPodstawowy);
                        jmPodstawowa.PodstawowyKodKreskowy = null;
                    }
                    else
                    {
                        JednostkaMiaryAsortymentu jmPodstawowa = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // An uppercase "E" is taken to mean scientific notation, such as a
                        // spreadsheet shows for long numbers. For example, "1E3" parses to 1000
                        // and the code "1000" is stored. If parsing throws, or the result is
                        // negative, wart stays at or below -1 and the text is kept unchanged.
                        if (wartosc?.Contains("E") ?? false)
                        {
                            long wart = -1;
                            try
                            {
                                wart = long.Parse(wartosc, System.Globalization.NumberStyles.Float);
                            }
                            catch (Exception)
                            {
                            }
                            if (wart > -1)
                            {
                                wartosc = wart.ToString();
                            }
                        }
                        // With no primary barcode yet, an existing code on the unit equal to the
                        // value is promoted to primary. Otherwise a new code is added and made
                        // primary.
                        if (jmPodstawowa.PodstawowyKodKreskowy == null)
                        {
                            KodKreskowy kkPodstawowy = jmPodstawowa.KodyKreskowe.Where(x => x.Kod.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (kkPodstawowy != null)
                            {
                                jmPodstawowa.PodstawowyKodKreskowy = kkPodstawowy;
                            }
                            else
                            {
                                kkPodstawowy = new KodKreskowy();
                                kkPodstawowy.Kod = wartosc;
                                jmPodstawowa.KodyKreskowe.Add(kkPodstawowy);
                                jmPodstawowa.PodstawowyKodKreskowy = kkPodstawowy;
                            }
                        }
                        // An existing primary code whose text differs is overwritten in place
                        // rather than a new code being added. Example: primary "123" with cell
                        // "456" ends as primary "456", and the old "123" no longer exists.
                        if (jmPodstawowa.PodstawowyKodKreskowy != null)
                        {
                            if(jmPodstawowa.PodstawowyKodKreskowy.Kod.ToLower() != wartosc?.ToLower())
                            {
                                jmPodstawowa.PodstawowyKodKreskowy.Kod = wartosc;
                            }
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-KodKreskowyDodatkowy":
                    
                    // Skipped whenever items are found by barcode, whatever the operation kind.
                    if(WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.KodKreskowy) break;
                    if(string.IsNullOrEmpty(wartosc)) break;
                    // Same scientific-notation conversion as for the primary barcode: "1E3"
                    // becomes "1000", and text that fails to parse is kept as-is.
                    if (wartosc?.Contains("E") ?? false)
                    {
                        long wart = -1;
                        try
                        {
                            wart = long.Parse(wartosc, System.Globalization.NumberStyles.Float);
                        }
                        catch (Exception)
                        {
                        }
                        if (wart > -1)
                        {
                            wartosc = wart.ToString();
                        }
                    }
                    JednostkaMiaryAsortymentu jmPM = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    // An additional code is added only when the unit already has a primary barcode
                    // and no code on the unit equals the value, ignoring case. A duplicate, or a
                    // unit with no primary, adds nothing and records no message.
                    if(jmPM.PodstawowyKodKreskowy != null && !jmPM.KodyKreskowe.Any(x=>x.Kod.ToLower() == wartosc?.ToLower()))
                    {
                        KodKreskowy kk = new KodKreskowy();
                        kk.Kod = wartosc;
                        jmPM.KodyKreskowe.Add(kk);
                    }
                    break;
                case "JednostkaMiaryPodstawowa-OpakowanieZwrotne":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    JednostkaMiaryAsortymentu podJm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    if (GetUstawNull(wartosc))
                    {
                        podJm.OpakowanieZwrotne = null;
                    }
                    else
                    {
                        
                        // The returnable packaging is looked up by assortment symbol; if none is
                        // found, only an error is recorded and the current packaging stays.
                        Asortyment asorOZ = managerAsortymentow.Dane.WyszukajPoSymbolu(wartosc);
                        if (asorOZ != null)
                        {
                            podJm.OpakowanieZwrotne = asorOZ;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Nie ustawiono JednostkaMiaryPodstawowa-OpakowanieZwrotne - nie znaleziono asortymentu (" + wartosc + ").\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-WysyłajDoUF":
                    
                    JednostkaMiaryAsortymentu podJm2 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                    // This case has no empty-value check, so an empty cell also goes to
                    // GetBoolValue. Any null result is reported using the list of accepted forms
                    // shown in the message.
                    bool? wysylajUf = GetBoolValue(wartosc);
                    if (wysylajUf.HasValue)
                    {
                        podJm2.SynchronizujZUrzadzeniem = wysylajUf.Value;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO;  ";
                        
                    }
                    break;
                case "JednostkaMiaryPodstawowa-NazwaDlaUF":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    JednostkaMiaryAsortymentu podJm4 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    if (GetUstawNull(wartosc))
                    {
                        // Clearing stores an empty string, not null.
                        podJm4.NazwaAsortymentuDlaUrzadzeniaFiskalnego = "";
                    }
                    else
                    {
                        podJm4.NazwaAsortymentuDlaUrzadzeniaFiskalnego = wartosc;
                    }
                    break;
                case "JednostkaMiaryPodstawowa-KodPLU":
                    if (string.IsNullOrEmpty(wartosc)) break;
                    JednostkaMiaryAsortymentu podJm5 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    
                    int kodPlu = 0;
                    // Parsed with the current culture. A value such as "12.5" or an out-of-range
                    // number fails and records an error, leaving KodPLU unchanged.
                    if (Int32.TryParse(wartosc, out kodPlu))
                    {
                        podJm5.KodPLU = kodPlu;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-KodPLU.\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowa-MasaBrutto":
                    if (string.IsNullOrEmpty(wartosc)) break;
                    if (GetUstawNull(wartosc))
                    {
                        JednostkaMiaryAsortymentu podJm6 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                        podJm6.Masa = null;
                    }
                    else
                    {
                        JednostkaMiaryAsortymentu podJm8 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                        decimal masaBrutto = 0;
                        // Dots are replaced with commas before parsing with the current culture,
                        // so "1.25" becomes "1,25". Under a culture that uses a comma as its
                        // decimal separator, that reads as 1.25.
                        if (decimal.TryParse(wartosc.Replace(".", ","), out masaBrutto))
                        {
                            // The new gross value is compared with the current net value before it
                            // is stored. When they differ, the "net same as gross" flag is cleared
                            // so that the two masses are kept separately.
                            if (podJm8.MasaNetto != masaBrutto)
                            {
                                podJm8.MasaNettoTakaSamaJakBrutto = false;
                            }
                            podJm8.Masa = masaBrutto;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-MasaBrutto.\n";
                        }
                    }
                    break;

                case "JednostkaMiaryPodstawowa-MasaNetto":

                    if (string.IsNullOrEmpty(wartosc)) break;
                    if (GetUstawNull(wartosc))
                    {
                        JednostkaMiaryAsortymentu podJm7 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                        podJm7.MasaNetto = null;
                    }
                    else
                    {
                        JednostkaMiaryAsortymentu podJm15 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                        decimal masaNetto = 0;
                        if (decimal.TryParse(wartosc.Replace(".", ","), out masaNetto))
                        {
                            // Mirror of the gross case: the new net value is compared with the
                            // current gross value, and the "net same as gross" flag is cleared
                            // when they differ.
                            if (podJm15.Masa != masaNetto)
                            {
                                podJm15.MasaNettoTakaSamaJakBrutto = false;
                            }
                            podJm15.MasaNetto = masaNetto;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-MasaNetto.\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-MasaBruttoJm":
                    if (string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        JednostkaMiaryAsortymentu podJm9 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // ZnajdzJm resolves the unit text; a null result is reported as a missing
                        // mass unit. Any exception is caught and its message added to the errors,
                        // so it does not end the row.
                        JednostkaMiary jm = ZnajdzJm(wartosc);
                        if(jm != null)
                        {
                            podJm9.JednostkaMiaryMasy = jm;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy JednostkaMiaryPodstawowa-MasaBruttoJm: w nexo nie istnieje jednostka masy o symbolu " + wartosc + ".\n";
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-MasaBruttoJm: "+e.Message+"\n";
                    }
                    break;

                case "JednostkaMiaryPodstawowa-MasaNettoJm":

                    if (string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        JednostkaMiaryAsortymentu podJm10 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // Same as the gross mass unit, but the result is written to the net mass
                        // unit.
                        JednostkaMiary jm = ZnajdzJm(wartosc);
                        if(jm != null)
                        {
                            podJm10.JednostkaMiaryMasyNetto = jm;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy JednostkaMiaryPodstawowa-MasaNettoJm: w nexo nie istnieje jednostka masy o symbolu " + wartosc + ".\n";
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-MasaNettoJm: " + e.Message + "\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowa-Objętość":
                    if (string.IsNullOrEmpty(wartosc)) break;
                    if (GetUstawNull(wartosc))
                    {
                        JednostkaMiaryAsortymentu podJm12 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                        podJm12.Objetosc = null;
                    }
                    else
                    {
                        JednostkaMiaryAsortymentu podJm11 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();

                        decimal objetosc = 0;
                        // Unlike the mass, size and quantity cases, the value is parsed exactly as
                        // given, without trimming or replacing dots.
                        if (decimal.TryParse(wartosc, out objetosc))
                        {
                            podJm11.Objetosc = objetosc;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-Objętość.\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-ObjętośćJm":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        JednostkaMiaryAsortymentu podJm13 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // Resolved through ZnajdzJm; a missing unit or an exception is only
                        // recorded as an error.
                        JednostkaMiary jm = ZnajdzJm(wartosc);
                        if(jm != null)
                        {
                            podJm13.JednostkaMiaryObjetosci = jm;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy JednostkaMiaryPodstawowa-ObjętośćJm: w nexo nie istnieje jednostka miary o symbolu " + wartosc + ".\n";
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-ObjętośćJm: " + e.Message + "\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarWys":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        if (GetUstawNull(wartosc))
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            jm.RozmiarWysokosc = null;
                        }
                        else
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            decimal objetosc = 0;
                            // The cell is trimmed and its dots turned into commas before parsing,
                            // as in the mass cases.
                            wartosc = wartosc.Trim();
                            wartosc = wartosc.Replace(".", ",");
                            if (decimal.TryParse(wartosc, out objetosc))
                            {
                                jm.RozmiarWysokosc = objetosc;
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-RozmiarWys.\n";
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarWys: " + e.Message + "\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarSzer":
                    if (string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        if (GetUstawNull(wartosc))
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            jm.RozmiarSzerokosc = null;
                        }
                        else
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            decimal objetosc = 0;
                            // Same parsing as height: trim, dots to commas, current culture.
                            wartosc = wartosc.Trim();
                            wartosc = wartosc.Replace(".", ",");
                            if (decimal.TryParse(wartosc, out objetosc))
                            {
                                jm.RozmiarSzerokosc = objetosc;
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-RozmiarSzer.\n";
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarSzer: " + e.Message + "\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarDł":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        if (GetUstawNull(wartosc))
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            jm.RozmiarDlugosc = null;
                        }
                        else
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            decimal objetosc = 0;
                            // Same parsing as height and width.
                            wartosc = wartosc.Trim();
                            wartosc = wartosc.Replace(".", ",");
                            if (decimal.TryParse(wartosc, out objetosc))
                            {
                                jm.RozmiarDlugosc = objetosc;
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Błąd przy odczycie JednostkaMiaryPodstawowa-RozmiarDł.\n";
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarDł: " + e.Message + "\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarJm":
                    if (string.IsNullOrEmpty(wartosc)) break;
                    try
                    {
                        JednostkaMiaryAsortymentu podJm14 = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // One size unit applies to all three dimensions; a missing unit is only
                        // reported.
                        JednostkaMiary jm = ZnajdzJm(wartosc);
                        if(jm != null)
                        {
                            podJm14.JednostkaMiaryRozmiaru = jm;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd przy JednostkaMiaryPodstawowa-RozmiarJm: w nexo nie istnieje jednostka miary o symbolu " + wartosc + ".\n";
                        }
                    }
                    catch (Exception e)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarJm: " + e.Message + "\n";
                    }
                    break;
                case "Jednostka Sprzedaży":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    // The sales unit is looked up by symbol only, not by name or alias. A missing
                    // unit throws, so the exception reaches the caller instead of being recorded
                    // in Bledy.
                    JednostkaMiary jmSprzedaz = managerJednostekMiar.Dane.WyszukajPoSymbolu(wartosc);
                    if(jmSprzedaz == null)
                        throw new Exception("Błąd podczas przypisywania Jednostka Sprzedaży - jednostka nie istnieje w słowniku nexo");
                    // The unit already attached to the item is reused; otherwise it is added, with
                    // the item's current base unit passed as the second argument.
                    JednostkaMiaryAsortymentu jma = asor.JednostkiMiary.ZnajdzJednostkeMiary(jmSprzedaz);
                    if(jma == null)
                        jma = asor.JednostkiMiary.DodajJednostkeMiary(jmSprzedaz, asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary);
                    asor.Dane.JednostkaSprzedazy = jma;
                    break;
                case "Jednostka Sprzedaży Ilość":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    // Dots become commas before parsing with the current culture, as in the mass
                    // cases.
                    wartosc = wartosc.Replace(".", ",");
                    decimal iloscSprzedazy = 0.00M;
                    if(Decimal.TryParse(wartosc, out iloscSprzedazy))
                    {
                        asor.Dane.DomyslnaIloscSprzedazy = iloscSprzedazy;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie JednostkaSprzedazyIlosc.\n";
                    }
                    break;
                case "Jednostka Zakupu":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    // Same lookup as for the sales unit: symbol only, with an exception when the
                    // unit is missing.
                    JednostkaMiary jmZakup = managerJednostekMiar.Dane.WyszukajPoSymbolu(wartosc);
                    if(jmZakup == null)
                        throw new Exception("Błąd podczas przypisywania Jednostka Zakupu - jednostka nie istnieje w słowniku nexo");
                    // Reuses the item's existing unit or adds it against the base unit, as for the
                    // sales unit.
                    JednostkaMiaryAsortymentu jmaZakup = asor.JednostkiMiary.ZnajdzJednostkeMiary(jmZakup);
                    if(jmaZakup == null)
                        jmaZakup = asor.JednostkiMiary.DodajJednostkeMiary(jmZakup, asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary);
                    asor.Dane.JednostkaZakupu = jmaZakup;
                    break;
                case "Jednostka Zakupu Ilość":
                    if(string.IsNullOrEmpty(wartosc)) break;
                    // Dots become commas before parsing, as for the sales quantity.
                    wartosc = wartosc.Replace(".", ",");
                    decimal iloscZakupu = 0.00M;
                    if(Decimal.TryParse(wartosc, out iloscZakupu))
                    {
                        asor.Dane.DomyslnaIloscZakupu = iloscZakupu;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie JednostkaZakupuIlosc.\n";
                    }
                    break;
                case "Jednostka Porównawcza":
                    if(!string.IsNullOrEmpty(wartosc))
                    {
                        // Unlike the sales and purchase units, this lookup goes through ZnajdzJm,
                        // but a miss still throws to the caller.
                        var jm = ZnajdzJm(wartosc);
                        if(jm == null)
                            throw new Exception("Błąd podczas przypisywania Jednostka Porównawcza - jednostka nie istnieje w słowniku nexo");
                        // The unit is reused if already on the item; otherwise it is added against
                        // the current base unit before being set as the comparison unit.
                        JednostkaMiaryAsortymentu jmaPorownawcza = asor.JednostkiMiary.ZnajdzJednostkeMiary(jm);
                        if(jmaPorownawcza == null)
                            jmaPorownawcza = asor.JednostkiMiary.DodajJednostkeMiary(jm, asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary);
                        asor.Dane.JednostkaPorownawcza = jmaPorownawcza;
                    }
                    break;
            }
        }
    }
}
