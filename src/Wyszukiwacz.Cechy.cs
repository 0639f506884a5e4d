/*
 * Applies a single spreadsheet cell, given as a column name and its text, to a product business
 * object, and returns the errors and flags this produced. A switch on the column name picks the
 * target field. It turns the text into a boolean, a number, a bit flag, an enum-like code or a
 * dictionary entry found through the class's shared managers and the static WyszukiwaczUstawienia
 * settings. Some lookups create and save missing departments, groups or features at once. Most
 * problems are appended to wynik.Bledy. A few Symbol and Nazwa cases throw to the caller instead.
 * Every call then hands the same column, its possibly rewritten value and the same result to a
 * fixed series of further handlers, so one call per column covers all handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.Promocje;
using InsERT.Moria.Sfera;
using InsERT.Moria.Slowniki;
using InsERT.Moria.DaneDomyslne;
using InsERT.Mox.ObiektyBiznesowe;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        #region Walidacja Offline

        /// <summary>
        /// Callers invoke this once per column of a product row. The product is passed by ref only
        /// so that the trailing handlers get the same reference. A column name with no matching
        /// case changes nothing here and still reaches those handlers. Exceptions thrown outside a
        /// try block, as in the Symbol and Nazwa length and emptiness checks, leave the method
        /// uncaught.
        /// </summary>
        public static WynikOperacji ZnajdzCeche(string parametr, string wartosc, ref IAsortyment asor)
        {
            // One result object collects all messages for this column. Bledy grows by string
            // concatenation, so the messages from this switch and from the trailing handlers end
            // up in one text.
            var wynik = new WynikOperacji();
            // Every break below leaves only the switch, never the method, so the handler calls at
            // the end run for every column, including columns that bailed out early.
            switch (parametr)
            {
                case "Aktywny": try
                    {
                        // GetBoolValue is called with false as its second argument. A null result
                        // means the text was not recognised as a boolean.
                        bool? zmiennaOut = GetBoolValue(wartosc, false);
                        // True activates and false deactivates the product. An unrecognised
                        // non-empty value is reported. An empty or null value that maps to null
                        // leaves the state unchanged.
                        if (zmiennaOut == true)
                            asor.Aktywuj();
                        else if (zmiennaOut == false)
                            asor.Deaktywuj();
                        else if (!String.IsNullOrEmpty(wartosc))
                            wynik.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n";
                    }
                    catch (Exception e) { wynik.Bledy += "Błąd podczas ustawiania parametru Aktywny:" + e.Message + "\n"; }

                    break;
                case "Symbol":
                    // The symbol is rewritten unless the product was found by symbol and already
                    // exists with a symbol. In that case the cell only identified the product, and
                    // reassigning it would be redundant.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.Symbol || asor.Dane.Symbol == null || asor.Dane.Id <= 0)
                    {
                        if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.AktualizacjaIImport || WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                        {
                            // In either update mode, an existing product (Id above 1) keeps its
                            // symbol when NieAktualizujSymbolu is set. The break skips all further
                            // symbol handling, and only a note is added.
                            if (asor.Dane.Id > 1 && WyszukiwaczUstawienia.NieAktualizujSymbolu == true)
                            {
                                wynik.Bledy += "Towar istniał w bazie - nie zmieniono symbolu zgodnie z ustawieniem\n";
                                break;
                            }
                        }
                        // The limit is 64 characters. Reading Length requires a non-null value.
                        // With SkracajNazwy a 70-character symbol keeps its first 64 characters.
                        // Without it, the SystemException is not caught here and stops the whole
                        // column for the caller.
                        if (wartosc.Length > 64){
                            if (WyszukiwaczUstawienia.SkracajNazwy){
                                wartosc = wartosc[..64];
                            }
                            else{
                                throw new SystemException("Za długi Symbol (maksymalny możliwy może mieć 64 znaki); ");
                            }
                        }
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            // Symbols starting with "0" are assigned outside the try block, so an
                            // exception from the setter reaches the caller as raised. For other
                            // symbols the exception is rethrown with a prefixed message. When the
                            // original text contains "jest już zajęty", the new message quotes the
                            // symbol that was tried.
                            if (wartosc.StartsWith("0"))
                                asor.Dane.Symbol = wartosc;
                            else
                                try
                                {
                                    asor.Dane.Symbol = wartosc;
                                }
                                catch (Exception ex) { if (ex.Message.ToLower().Contains("jest już zajęty")){ throw new Exception($"Błąd podczas ustawiania symbolu: Symbol \"{wartosc}\" jest już zajęty"); } else { throw new Exception($"Błąd podczas ustawiania symbolu: {ex.Message}"); } }
                        }
                        else
                            throw new SystemException("Puste pole Symbol; ");
                    }
                    break;
                case "Nazwa":
                    // This mirrors the Symbol rule. A product looked up by name that already
                    // exists with a name does not get its name reassigned from the same cell.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.Nazwa || asor.Dane.Nazwa == null || asor.Dane.Id <= 0)
                    {
                        if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.AktualizacjaIImport || WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                        {
                            // In update modes, an existing product keeps its name when
                            // NieAktualizujNazwy is set. A note is recorded and the case ends.
                            if (asor.Dane.Id > 1 && WyszukiwaczUstawienia.NieAktualizujNazwy == true)
                            {
                                wynik.Bledy += "Towar istniał w bazie - nie zmieniono nazwy zgodnie z ustawieniem\n";
                                break;
                            }
                        }
                        // Names are capped at 255 characters. Truncation happens only with
                        // SkracajNazwy, and otherwise the SystemException goes to the caller. A
                        // rejection by the Nazwa setter itself, by contrast, is only recorded in
                        // Bledy.
                        if (wartosc.Length > 255){
                            if (WyszukiwaczUstawienia.SkracajNazwy){
                                wartosc = wartosc[..255];
                            }
                            else{
                                throw new SystemException("Za długa Nazwa (maks do 255 znaków); ");
                            }
                        }
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            try
                            {
                                asor.Dane.Nazwa = wartosc;
                            }
                            catch (Exception ex) { wynik.Bledy += "Błędna Nazwa: " + ex.Message + "\n"; }
                        }
                        else
                            throw new SystemException("Puste pole Nazwa; ");
                    }
                    break;
                case "Nazwa-DopiszPo":
                    {
                        // An empty append value is a no-op, so an empty cell in this column never
                        // touches the existing name.
                        if (String.IsNullOrEmpty(wartosc))
                            break;
                        // The suffix is joined to the current name before the limit is checked. A
                        // 250-character name plus a 10-character suffix gives 260 characters,
                        // which becomes the first 255 under SkracajNazwy and otherwise throws to
                        // the caller.
                        var nazwaLacz = asor.Dane.Nazwa + wartosc;
                        if (nazwaLacz.Length > 255)
                            if (WyszukiwaczUstawienia.SkracajNazwy)
                                nazwaLacz = nazwaLacz[..255];
                            else
                                throw new SystemException("Za długa Nazwa (maks do 255 znaków); ");
                        try
                        {
                            asor.Dane.Nazwa = nazwaLacz;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błąd podczas operacji Nazwa-DopiszPo: " + ex.Message + "\n"; }
                    }
                    break;
                case "Nazwa-DopiszPrzed":
                    {
                        if (String.IsNullOrEmpty(wartosc))
                            break;
                        // The prefix goes in front of the current name. When truncation applies,
                        // the cut removes characters from the end of the original name, not from
                        // the prefix.
                        var nazwaLacz = wartosc + asor.Dane.Nazwa;
                        if (nazwaLacz.Length > 255)
                            if (WyszukiwaczUstawienia.SkracajNazwy)
                                nazwaLacz = nazwaLacz[..255];
                            else
                                throw new SystemException("Za długa Nazwa (maks do 255 znaków); ");
                        try
                        {
                            asor.Dane.Nazwa = nazwaLacz;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błąd podczas operacji Nazwa-DopiszPrzed: " + ex.Message + "\n"; }
                    }
                    break;
                case "Opis":
                        // The verbatim pattern matches the four literal characters backslash, r,
                        // backslash, n typed into the cell, and turns them into a real line break.
                        // The replacement runs before the 4000-character check, so the limit
                        // counts the converted text. Unlike the append variants, an empty value is
                        // not skipped here and clears the description.
                        wartosc = wartosc.Replace(@"\r\n", Environment.NewLine);
                        if (wartosc.Length > 4000){
                            if (WyszukiwaczUstawienia.SkracajNazwy){
                                wartosc = wartosc[..4000];
                            }
                            else{
                                throw new SystemException("Za długi Opis (maks do 4000 znaków); ");
                            }
                        }
                        // Errors from the Opis setter are recorded, not thrown. Only the length
                        // rule without SkracajNazwy escapes to the caller.
                        try
                        {
                            asor.Dane.Opis = wartosc;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błędny Opis: " + ex.Message + "\n"; }

                    break;
                case "Opis-DopiszPo":
                    {
                        if (String.IsNullOrEmpty(wartosc))
                            break;
                        // Literal \r\n sequences are converted only in the appended part. The
                        // existing description is joined unchanged, and the combined text is then
                        // held to 4000 characters.
                        wartosc = wartosc.Replace(@"\r\n", Environment.NewLine);
                        var nazwaLacz = asor.Dane.Opis + wartosc;
                        if (nazwaLacz.Length > 4000)
                            if (WyszukiwaczUstawienia.SkracajNazwy)
                                nazwaLacz = nazwaLacz[..4000];
                            else
                                throw new SystemException("Za długi Opis (maks do 4000 znaków); ");
                        try
                        {
                            asor.Dane.Opis = nazwaLacz;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błąd podczas operacji Opis-DopiszPo: " + ex.Message + "\n"; }
                    }
                    break;
                case "Opis-DopiszPrzed":
                    {
                        if (String.IsNullOrEmpty(wartosc))
                            break;
                        wartosc = wartosc.Replace(@"\r\n", Environment.NewLine);
                        // The prefix is converted and placed before the existing description.
                        // Truncation to 4000 characters therefore cuts from the tail of the old
                        // text.
                        var nazwaLacz = wartosc + asor.Dane.Opis;
                        if (nazwaLacz.Length > 4000)
                            if (WyszukiwaczUstawienia.SkracajNazwy)
                                nazwaLacz = nazwaLacz[..4000];
                            else
                                throw new SystemException("Za długi Opis (maks do 4000 znaków); ");
                        try
                        {
                            asor.Dane.Opis = nazwaLacz;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błąd podczas operacji Opis-DopiszPrzed: " + ex.Message + "\n"; }
                    }
                    break;
                case "Stawka Vat Sprzedaży":
                    // An empty cell leaves the sales VAT rate unchanged.
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        StawkaVat? stawkaVat;
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            // First attempt: a case-insensitive match of the raw text against each
                            // rate's Symbol or Nazwa, so a cell holding the exact rate symbol is
                            // found without any number handling.
                            stawkaVat = managerStawkiSp.Dane.Wszystkie().FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                            if (stawkaVat == null)
                            {
                                // Fallback normalisation: the dot becomes a comma and the percent
                                // sign is dropped. Decimal.TryParse uses the current culture, so
                                // the comma only reads as a decimal separator where that culture
                                // uses one.
                                wartosc = wartosc.Replace(".", ",").Replace("%", "");
                                if (Decimal.TryParse(wartosc, out decimal stawka))
                                {
                                    // Fractions are read as percentages. For example, "0.23"
                                    // becomes "0,23", parses to 0.23, is multiplied to 23.00,
                                    // prints as "23,00" and is trimmed to "23" for the second
                                    // lookup. "8%" parses to 8, stays 8 and prints as "8".
                                    if (stawka < 1)
                                        stawka *= 100;
                                    wartosc = stawka.ToString().Replace(",00", "").Replace(",0", "");
                                }
                                stawkaVat = managerStawkiSp.Dane.Wszystkie().FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                            }
                            // When neither lookup finds a rate, the thrown exception is caught
                            // below, so the product keeps its previous rate and the error names
                            // the normalised text.
                            if (stawkaVat == null)
                                throw new Exception("Nie znaleziono stawki VAT \"" + wartosc + "\"");

                            asor.Dane.StawkaVatSprzedaz = stawkaVat;
                        }
                        else
                        {
                            asor.Dane.StawkaVatSprzedaz = managerStawkiSp.DaneDomyslne.Stawka23;
                            wynik.Bledy += "Puste pole Stawka Vat Sprzedaży. Przypisano domyślną.\n";
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Stawka Vat Sprzedaży: " + ex.Message + "\n"; }
                    break;
                case "Stawka Vat Zakupu":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        StawkaVat? stawkaVat;
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            // The purchase rate is resolved with the same two-step lookup and
                            // normalisation as the sales rate above, against the same rate
                            // manager, and then assigned to StawkaVatKupno.
                            stawkaVat = managerStawkiSp.Dane.Wszystkie().FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                            if (stawkaVat == null)
                            {
                                wartosc = wartosc.Replace(".", ",").Replace("%", "");
                                if (Decimal.TryParse(wartosc, out decimal stawka))
                                {
                                    if (stawka < 1)
                                        stawka *= 100;
                                    wartosc = stawka.ToString().Replace(",00", "").Replace(",0", "");
                                }
                                stawkaVat = managerStawkiSp.Dane.Wszystkie().FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                            }
                            if (stawkaVat == null)
                                throw new Exception("Nie znaleziono stawki VAT \"" + wartosc + "\"");

                            asor.Dane.StawkaVatKupno = stawkaVat;
                        }
                        else
                        {
                            asor.Dane.StawkaVatKupno = managerStawkiSp.DaneDomyslne.Stawka23; 
                            wynik.Bledy += "Puste pole Stawka Vat Zakupu. Przypisano domyślną.\n";
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Stawka Vat Zakupu: " + ex.Message + "\n"; }
                    break;
                case "PKWiU":{try
                        {
                            // The value is assigned as given, so an empty cell clears the PKWiU
                            // code. A setter rejection is recorded.
                            asor.Dane.PKWiU = wartosc;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błąd podczas przypisania PKWiU: " + ex.Message + "\n"; }}
                    break;
                case "Obrót Marża":{try
                        {
                            // GetBoolValue is called with true as its second argument here. If it
                            // still returns null, the (bool) cast throws
                            // InvalidOperationException, and the catch records it, leaving the
                            // flag unchanged.
                            bool? z = GetBoolValue(wartosc, true);
                            asor.Dane.PodlegaObrotowiVATMarza = (bool)z;
                        }
                        catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Obrot Marża:" + ex.Message + "\n"; }}
                    break;
                case "Odwrotne Obciążenie":
                    try
                    {
                        // An empty cell leaves the reverse-charge setting untouched. The
                        // recognised phrases map to 0 (not applied), 1 (applied without limit) and
                        // 2 (applied above a limit), and are compared case-insensitively as whole
                        // strings.
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            if ((wartosc.ToLower() == "nie stosuj") || (wartosc.ToLower() == "nie podlega")){
                                asor.Dane.PodlegaOdwrotnemuObciazeniu = 0;
                            }
                            else if ((wartosc.ToLower() == "zastosuj bez limitu") || (wartosc.ToLower() == "zastosuj") || (wartosc.ToLower() == "podlega")){
                                asor.Dane.PodlegaOdwrotnemuObciazeniu = 1;
                            }
                            else if ((wartosc.ToLower() == "zastosuj po przekroczeniu limitu") || (wartosc.ToLower() == "zastosuj z limitem") || (wartosc.ToLower() == "podlega z limitem")){
                                asor.Dane.PodlegaOdwrotnemuObciazeniu = 2;
                            }
                            else{
                                throw new Exception("Określona wartość jest nieznana dla tego pola: " + wartosc);
                            }
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Odwrotne Obciążenie:" + ex.Message + "\n"; }
                    break;
                case "Podzielona Płatność":
                    try
                    {
                        // Boolean spellings are tried first, and 1 or 0 is stored. Only text that
                        // GetBoolValue cannot map falls through to the phrases "podlega" and "nie
                        // podlega".
                        bool? z = GetBoolValue(wartosc, false);
                        if (z == true)
                            asor.Dane.PodlegaPodzielonejPlatnosci = 1;
                        else if (z == false)
                            asor.Dane.PodlegaPodzielonejPlatnosci = 0;
                        else if (!String.IsNullOrEmpty(wartosc))
                        {
                            if ((wartosc.ToLower() == "nie podlega"))
                                asor.Dane.PodlegaPodzielonejPlatnosci = 0;
                            else if ((wartosc.ToLower() == "podlega"))
                                asor.Dane.PodlegaPodzielonejPlatnosci = 1;
                            else
                                throw new Exception("Nieznana wartość pola");
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Podzielona Płatność:" + ex.Message + "\n"; }
                    break;
                case "Kod CN":
                    try
                    {
                        // The CN code is only ever set, never cleared: an empty cell is ignored.
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            asor.Dane.KodCN = wartosc;
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Kod CN:" + ex.Message + "\n"; }
                    break;
                case "Grupa JPK":
                    try
                    {
                        if (!String.IsNullOrEmpty(wartosc))
                        {
                            // Spaces are removed and the text upper-cased before matching. Input
                            // like "gtu 08" therefore becomes "GTU08".
                            wartosc = wartosc.Replace(" ", "").Trim().ToUpper();
                            // Each GTU group is a single bit, group n being 1 shifted left by n-1.
                            // "GTU08" and "8" both give 0b10000000, which is 128. BRAK or NULL
                            // clears all bits. Any other text throws, and the catch records it, so
                            // the previous group survives.
                            if (wartosc == "BRAK" || wartosc == "NULL")
                                asor.Dane.GrupaAsortymentuJpkVat = 0;
                            else if (wartosc == "1" || wartosc == "01" || wartosc == "GTU01" || wartosc == "GTU1")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b1;
                            else if (wartosc == "2" || wartosc == "02" || wartosc == "GTU02" || wartosc == "GTU2")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b10;
                            else if (wartosc == "3" || wartosc == "03" || wartosc == "GTU03" || wartosc == "GTU3")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b100;
                            else if (wartosc == "4" || wartosc == "04" || wartosc == "GTU04" || wartosc == "GTU4")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b1000;
                            else if (wartosc == "5" || wartosc == "05" || wartosc == "GTU05" || wartosc == "GTU5")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b10000;
                            else if (wartosc == "6" || wartosc == "06" || wartosc == "GTU06" || wartosc == "GTU6")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b100000;
                            else if (wartosc == "7" || wartosc == "07" || wartosc == "GTU07" || wartosc == "GTU7")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b1000000;
                            else if (wartosc == "8" || wartosc == "08" || wartosc == "GTU08" || wartosc == "GTU8")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b10000000;
                            else if (wartosc == "9" || wartosc == "09" || wartosc == "GTU09" || wartosc == "GTU9")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b100000000;
                            else if (wartosc == "10" || wartosc == "10" || wartosc == "GTU10" || wartosc == "GTU10")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b1000000000;
                            else if (wartosc == "11" || wartosc == "11" || wartosc == "GTU11" || wartosc == "GTU11")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b10000000000;
                            else if (wartosc == "12" || wartosc == "12" || wartosc == "GTU12" || wartosc == "GTU12")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b100000000000;
                            else if (wartosc == "13" || wartosc == "13" || wartosc == "GTU13" || wartosc ==  "GTU13")
                                asor.Dane.GrupaAsortymentuJpkVat = 0b1000000000000;
                            else
                                throw new Exception("Nierozpoznana wartość pola. Wpisz kod grupy, np.: 10, 5, 05, GTU08 itd.");
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas ustawiania Grupa JPK" + ex.Message + "\n"; }
                    break;

                // When GetBoolValue yields null, the open-price flag stays as it was and the
                // accepted spellings are listed in the error.
                case "OtwartaCenaNaKasieFiskalnej":{bool? z = GetBoolValue(wartosc, false);
                        if (z.HasValue)
                            asor.Dane.OtwartaCena = z.Value;
                        else
                            wynik.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n";}
                    break;
                // Same rule as the open-price flag, applied to the weighing flag.
                case "PrzeznaczonyDoWażeniaNaWadze":{bool? z = GetBoolValue(wartosc, false);
                        if (z.HasValue)
                            asor.Dane.PrzeznaczonyDoWazenia = z.Value;
                        else
                            wynik.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n";}
                    break;
                case "Przy Zmianie Wartości Pozycji":
                    // Substring tests on the lower-cased text run in this order: price, then
                    // quantity, then discount. The first hit wins, so "wylicz cenę" gives 0,
                    // "wylicz ilość" gives 1 and "wylicz rabat" gives 2. Blank or whitespace-only
                    // text changes nothing and adds no error.
                    if (wartosc.ToLower().Contains("cenę") || wartosc.ToLower().Contains("cene"))
                        asor.Dane.WyliczenieZWartosci = 0;
                    else if (wartosc.ToLower().Contains("ilość") || wartosc.ToLower().Contains("ilosc"))
                        asor.Dane.WyliczenieZWartosci = 1;
                    else if (wartosc.ToLower().Contains("rabat"))
                        asor.Dane.WyliczenieZWartosci = 2;
                    else if (!String.IsNullOrWhiteSpace(wartosc))
                        wynik.Bledy += "Błędna wartość pola Przy Zmianie Wartości Pozycj, przyjmowane wartości: \"Wylicz ilość\", \"Wylicz cenę\", \"Wylicz rabat\".\n";
                    break;
                case "Cena Ewidencyjna":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The dot becomes a comma before parsing with the current culture, so "12.5"
                    // is read as 12,5 where the comma is the decimal separator. A failed parse
                    // only adds a message.
                    wartosc = wartosc.Replace(".", ",");
                    decimal cenaEwidencyjna;
                    if (decimal.TryParse(wartosc, out cenaEwidencyjna))
                        asor.Dane.CenaEwidencyjna = cenaEwidencyjna;
                    else
                        wynik.Bledy += "Błąd przy odczycie ceny ewidencyjnej.\n";
                    break;
                case "Cena Ewidencyjna Waluta":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The currency business object is looked up with the cell text. Only its data
                    // entity is kept on the product, and the business object is disposed right
                    // after.
                    var waluta = walutyManager.Znajdz(wartosc);
                    if (waluta != null)
                    {
                        asor.Dane.WalutaCenyEwidencyjnej = waluta.Dane;
                        waluta.Dispose();
                    }
                    else
                        wynik.Bledy += "Nie znaleziono takiej waluty (" + wartosc + ").\n";
                    break;
                case "Minimalna marża":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The anonymous object holds a nullable percentage, and it is replaced instead
                    // of mutated because anonymous type properties are read-only. A null
                    // percentage means the cell was not numeric.
                    var kryterium = new { procent = (decimal?)null };
                    if (Decimal.TryParse(wartosc.Replace(".", ",").Replace("%", ""), out var odczytanyProcent))
                        kryterium = new { procent = (decimal?)odczytanyProcent };
                    MinimalnaMarza? minimalnaMarza = null;
                    if (kryterium.procent != null)
                    {
                        // Percentages above 1 are treated as whole percents. "15%" becomes 15 and
                        // then 0.15, while "0.15" stays 0.15. The record must match Procent
                        // exactly. Non-numeric text is instead matched case-insensitively against
                        // the trimmed Nazwa.
                        if (kryterium.procent > 1)
                            kryterium = new { procent = kryterium.procent / 100 };
                        minimalnaMarza = minimalneMarzeManager.Dane.Wszystkie().FirstOrDefault(x => x.Procent == kryterium.procent.Value);
                    }
                    else
                        minimalnaMarza = minimalneMarzeManager.Dane.Wszystkie().FirstOrDefault(x => x.Nazwa.ToLower() == wartosc.Trim().ToLower());

                    if (minimalnaMarza != null)
                        asor.Dane.MinimalnaMarza = minimalnaMarza;
                    else
                        wynik.Bledy += "Nie znaleziono minimalnej marży o nazwie lub wartości: " + wartosc + ".\n";
                    break;
                case "Usługa Recyklingowa":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    IAsortyment? uslugaRecyklingowa;
                    // The recycling service is found with the product manager's Znajdz, using the
                    // cell text. Only its data entity is attached, and the looked-up business
                    // object is disposed.
                    uslugaRecyklingowa = managerAsortymentow.Znajdz(wartosc);
                    if (uslugaRecyklingowa != null){

                        asor.Dane.UslugaRec = uslugaRecyklingowa.Dane;
                        uslugaRecyklingowa.Dispose();
                    }
                    else
                        wynik.Bledy += "Nie znaleziono takiej usługi recyklingowej(" + wartosc + ").\n";
                    break;
                case "Asortyment Powiązany":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    IAsortyment? asortymentPowiazany;

                    // The related product is resolved the same way as the recycling service. A
                    // miss is reported without changing the existing link.
                    asortymentPowiazany = managerAsortymentow.Znajdz(wartosc);
                    if (asortymentPowiazany != null)
                    {

                        asor.Dane.AsortymentPowiazany = asortymentPowiazany.Dane;
                        asortymentPowiazany.Dispose();
                    }
                    else
                        wynik.Bledy += "Nie znaleziono takiego Asortymentu Powiązanego(" + wartosc + ").\n";
                    break;
                case "Dział Sprzedaży":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        var nazwaDzialu = wartosc.Trim();
                        var szukanyLower = nazwaDzialu.ToLower();

                        // A department matches by symbol or name, case-insensitively, and
                        // departments in the recycle bin are ignored.
                        var dzial = managerDzialySprzedazy.Dane.Wszystkie().FirstOrDefault(x => (x.Symbol.ToLower() == szukanyLower || x.Nazwa.ToLower() == szukanyLower) && x.IsInRecycleBin == false);
                        if (dzial == null)
                        {
                            // A missing department is created and saved at once, with both symbol
                            // and name set to the trimmed cell text. It therefore exists in the
                            // database even if the product row fails later.
                            var nowyDzial = managerDzialySprzedazy.Utworz();
                            nowyDzial.Dane.Symbol = nazwaDzialu;
                            nowyDzial.Dane.Nazwa = nazwaDzialu;
                            if (!nowyDzial.Zapisz())
                            {
                                nowyDzial.WypiszBledy();
                                // After WypiszBledy, the save errors are read through
                                // Rozszerzenia.getBledy. The static Rozszerzenia.bledy is then set
                                // to null so the text is not repeated in a later message.
                                wynik.Bledy += $"Błąd przy tworzeniu Działu Sprzedaży ({nazwaDzialu}) - {Rozszerzenia.getBledy()}";
                                Rozszerzenia.bledy = null;
                            }
                            else
                                dzial = nowyDzial.Dane;
                            nowyDzial.Dispose();
                        }
                        if (dzial != null)
                        {
                            // The Id check keeps a department from being linked twice when the
                            // same value appears again for this product.
                            if (!asor.Dane.DzialySprzedazy.Any(x => x.Id == dzial.Id))
                            {
                                asor.Dane.DzialySprzedazy.Add(dzial);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd przy ustawianiu Działu Sprzedaży ({wartosc}) - {ex.Message}.\n";
                    }
                    break;
                case "Dział Sprzedaży-Usuń":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        var szukany = wartosc.Trim().ToLower();
                        // Removal looks only among the product's own departments, by symbol or
                        // name, ignoring case. The first match is removed, and a value with no
                        // match is silently ignored.
                        var dzialDoUsuniecia = asor.Dane.DzialySprzedazy.FirstOrDefault(x => x.Symbol.ToLower() == szukany || x.Nazwa.ToLower() == szukany);
                        if (dzialDoUsuniecia != null)
                        {
                            asor.Dane.DzialySprzedazy.Remove(dzialDoUsuniecia);
                        }
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd przy usuwaniu Działu Sprzedaży ({wartosc}) - {ex.Message}.\n";
                    }
                    break;
                case "Zamiennik":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        // The substitute is matched by symbol only, case-insensitively, and
                        // skipping recycle-bin items. A name in the cell will not find it.
                        var asortymentZamiennik = managerAsortymentow.Dane.Pierwszy(x => x.Symbol.ToLower() == wartosc.ToLower() && x.IsInRecycleBin == false);
                        if (asortymentZamiennik != null)
                        {
                            // Linking is skipped when the product already counts the target as a
                            // substitute, so repeated rows do not duplicate the relation.
                            if (!asor.CzyJestZamiennikiem(asortymentZamiennik))
                            {
                                asor.Zamienniki.Dolacz(asortymentZamiennik);
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Nie można było ustawić zamiennika - brak takiego towaru ({wartosc}).\n";
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas dodawania zamiennika \"" + wartosc + "\": " + ex.Message; }
                    break;
                case "Zamiennik-Usuń":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        // Same symbol lookup as for adding. Unlinking happens only if the relation
                        // exists, so removing an absent substitute is a silent no-op.
                        var asortymentZamiennikDoUsuniecia = managerAsortymentow.Dane.Pierwszy(x => x.Symbol.ToLower() == wartosc.ToLower() && x.IsInRecycleBin == false);
                        if (asortymentZamiennikDoUsuniecia != null)
                        {
                            if (asor.CzyJestZamiennikiem(asortymentZamiennikDoUsuniecia))
                            {
                                asor.Zamienniki.Odlacz(asortymentZamiennikDoUsuniecia);
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Nie można było usunąć zamiennika - brak takiego towaru ({wartosc}).\n";
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas usuwania zamiennika \"" + wartosc + "\": " + ex.Message; }
                    break;
                case "Strona WWW":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The web address is cut to 512 characters whether or not SkracajNazwy is set.
                    if (wartosc.Length > 512)
                        wartosc = wartosc[..512];
                    asor.Dane.StronaWWW = wartosc;
                    break;
                case "Uwagi":
                    // Notes are truncated to 255 characters only under SkracajNazwy. Otherwise
                    // they go to the setter as given. An empty cell is not skipped and clears the
                    // notes.
                    if (WyszukiwaczUstawienia.SkracajNazwy)
                        if (wartosc.Length > 255)
                            wartosc = wartosc[..255];
                    asor.Dane.Uwagi = wartosc;
                    break;
                case "Pełna Charakterystyka":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // Full characteristics have no length check here. An empty cell leaves the
                    // current text unchanged.
                    asor.Dane.PelnaCharakterystyka = wartosc;
                    break;
                case "Pełna Charakterystyka-DopiszPo":
                    {
                        if (String.IsNullOrEmpty(wartosc))
                            break;
                        // The appended text is joined without a separator or limit. Literal \r\n
                        // sequences are not converted, unlike in the Opis variants.
                        var nazwaLacz = asor.Dane.PelnaCharakterystyka + wartosc;
                        asor.Dane.PelnaCharakterystyka = nazwaLacz;
                    }
                    break;
                case "Pełna Charakterystyka-DopiszPrzed":
                    {
                        if (String.IsNullOrEmpty(wartosc))
                            break;
                        // The prepended text is placed before the current characteristics, joined
                        // the same way as in the append variant.
                        var nazwaLacz = wartosc + asor.Dane.PelnaCharakterystyka;
                        asor.Dane.PelnaCharakterystyka = nazwaLacz;
                    }
                    break;
                case "Pełna Charakterystyka-Plik":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        // The cell holds a file path. File.ReadAllText loads the whole file,
                        // detecting the encoding from a byte order mark and otherwise reading it
                        // as UTF-8. A missing file is reported through the catch below.
                        if (File.Exists(wartosc))
                        {
                            var text = File.ReadAllText(wartosc);
                            asor.Dane.PelnaCharakterystyka = text;
                        }
                        else
                        {
                            throw new Exception("Plik \"" + wartosc + "\" nie istnieje");
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += "Błąd podczas przypisywania Pełna Charakterystyka-Plik: " + ex.Message + "\n"; }
                    break;
                case "Grupa":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    IGrupaAsortymentu? grupa;
                    // The group is looked up with the cell text. When none is found, a new group
                    // named after the cell is created and saved immediately. The group business
                    // object is disposed on every branch after its data entity is linked, or after
                    // a failed save.
                    grupa = managerGrupy.Znajdz(wartosc);
                    if (grupa == null)
                    {
                        grupa = managerGrupy.Utworz();
                        grupa.Dane.Nazwa = wartosc;
                        // On a failed save the product's group is not changed. The save errors are
                        // read and the shared Rozszerzenia.bledy is reset, as for departments.
                        if (!grupa.Zapisz())
                        {
                            grupa.WypiszBledy();
                            wynik.Bledy += $"Błąd przy tworzeniu Grupy ({wartosc}) - {Rozszerzenia.getBledy()}";
                            Rozszerzenia.bledy = null;
                            grupa.Dispose();
                        }
                        else
                        {
                            asor.Dane.Grupa = grupa.Dane;
                            grupa.Dispose();
                        }
                    }
                    else
                    {
                        asor.Dane.Grupa = grupa.Dane;
                        grupa.Dispose();
                    }
                    break;
                case "Cecha":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        // The feature is resolved the same way as the group: it is found with the
                        // cell text, or created and saved under that name.
                        var cecha = managerCechy.Znajdz(wartosc);
                        if (cecha == null)
                        {
                            cecha = managerCechy.Utworz();
                            cecha.Dane.Nazwa = wartosc;
                            if (!cecha.Zapisz())
                            {
                                cecha.WypiszBledy();
                                wynik.Bledy += $"Błąd przy tworzeniu Cechy ({wartosc}) - {Rozszerzenia.getBledy()}";
                                Rozszerzenia.bledy = null;
                                // An unsaved feature is not added to the product.
                                cecha.Dispose();
                                cecha = null;
                            }
                        }
                        // Here cecha is null only after a failed save, so only a saved or found
                        // feature is linked. Its business object is disposed once its data entity
                        // is in Cechy.
                        if (cecha != null)
                        {
                            asor.Dane.Cechy.Add(cecha.Dane);
                            cecha.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd przy ustawianiu Cechy ({wartosc}) - {ex.Message}.\n";
                    }
                    break;
                case "Cecha-Usuń":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        // Only the first feature whose name matches, ignoring case, is removed. A
                        // name with no match changes nothing.
                        var cechaUsun = asor.Dane.Cechy.FirstOrDefault(x => x.Nazwa.ToLower() == wartosc.ToLower());
                        if (cechaUsun != null)
                        {
                            asor.Dane.Cechy.Remove(cechaUsun);
                        }
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd przy ustawianiu Cechy ({wartosc}) - {ex.Message}.\n";
                    }
                    break;
                case "StanMinimalny":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    Magazyn? magazynSMin = null;
                    // With WybranyMagazyn set, the warehouse is first tried through Znajdz and
                    // then by an exact, case-sensitive Nazwa match. A miss records a message and
                    // leaves the switch without setting the minimum. An empty WybranyMagazyn falls
                    // back to the first warehouse the manager returns.
                    if (WybranyMagazyn != "")
                    {
                        var mn = sfera.PodajObiektTypu<IMagazyny>().Znajdz(WybranyMagazyn);
                        if (mn == null)
                        {
                            magazynSMin = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().Where(m => m.Nazwa == WybranyMagazyn).FirstOrDefault();
                            if (magazynSMin is null)
                            {
                                wynik.Bledy += $"Nie znaleziono magazynu: {WybranyMagazyn}, dlatego nie ustawiono stanu minimalnego asortymentu \n";
                                break;
                            }
                        }
                        else
                            magazynSMin = mn.Dane;
                    }
                    else
                    {
                        magazynSMin = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().FirstOrDefault(); 
                    }
                    if (magazynSMin != null)
                    {
                        // The quantity is parsed with the current culture and without the
                        // dot-to-comma replacement used by the price columns. A parsed value is
                        // then applied through UstawStanMinimalny for the resolved warehouse.
                        if (Decimal.TryParse(wartosc, out var stanMinimalny))
                        {
                            stanMinimalny = Decimal.Parse(wartosc);
                            asor.UstawStanMinimalny(magazynSMin, stanMinimalny);
                        }
                        else
                            wynik.Bledy += $"Nie można było odczytać wartości dla pola StanMinimalny ({WybranyMagazyn})\n";
                    }
                    else
                        wynik.Bledy += "Nie znaleziono magazynu podstawowego, dlatego nie ustawiono stanu minimalnego asortymentu \n";
                    break;
                case "StanOptymalny":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    Magazyn? magazynOpt = null;
                    // The optimal stock level uses the same warehouse resolution as the minimum
                    // stock level. An unknown WybranyMagazyn stops the case with a message, and an
                    // empty one means the first warehouse.
                    if (WybranyMagazyn != "")
                    {
                        var mn = sfera.PodajObiektTypu<IMagazyny>().Znajdz(WybranyMagazyn);
                        if (mn == null)
                        {
                            magazynOpt = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().Where(m => m.Nazwa == WybranyMagazyn).FirstOrDefault();
                            if (magazynOpt is null)
                            {
                                wynik.Bledy += $"Nie znaleziono magazynu: {WybranyMagazyn}, dlatego nie ustawiono stanu optymalnego asortymentu \n";
                                break; }
                        }
                        else
                            magazynOpt = mn.Dane;
                    }
                    else
                    {
                        magazynOpt = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().FirstOrDefault();
                    }
                    if (magazynOpt != null)
                    {
                        // The optimal stock level is parsed like the minimum one and then set
                        // through UstawStanOptymalny.
                        if (Decimal.TryParse(wartosc, out var stanOptymalny))
                        {
                            stanOptymalny = Decimal.Parse(wartosc);
                            asor.UstawStanOptymalny(magazynOpt, stanOptymalny);
                        }
                        else
                            wynik.Bledy += $"Nie można było odczytać wartości dla pola StanOptymalny({WybranyMagazyn})\n";
                    }
                    else
                        wynik.Bledy += "Nie znaleziono magazynu podstawowego, dlatego nie ustawiono stanu optymalnego asortymentu \n";
                    break;
                case "Domyślny średni czas dostawy dla dostawcy":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The delivery time must parse as an int after the dot is turned into a comma.
                    // A decimal like "3.5" therefore fails and only adds a message.
                    if (int.TryParse(wartosc.Replace(".", ","), out var domyslnyTerminRealizacjiDostawcy))
                        asor.Dane.LiczbaDniDoRealizacjiDostawcy = domyslnyTerminRealizacjiDostawcy;
                    else
                        wynik.Bledy += $"DomyslnyTerminRealizacjiDostawcy: {wartosc} nie jest liczbą całkowitą\n";
                    break;
                case "Domyślny średni czas dostawy dla odbiorcy":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The customer-side delivery time follows the same integer rule as the
                    // supplier-side one.
                    if (int.TryParse(wartosc.Replace(".", ","), out var domyslnyTerminRealizacjiOdbiorcy))
                        asor.Dane.LiczbaDniDoRealizacjiOdbiorcy = domyslnyTerminRealizacjiOdbiorcy;
                    else
                        wynik.Bledy += $"DomyslnyTerminRealizacjiOdbiorcy: {wartosc} nie jest liczbą całkowitą\n";
                    break;
                case "Stosuj symbol asortymentu jako domyślny u kontrahenta":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // GetBoolValue is called with true as its second argument. A null result still
                    // fails the (bool) cast, and the catch records that error.
                    try { asor.Dane.StosujSymbolAsortymentuJakoDomyslnySymbolUDostawcy = (bool)GetBoolValue(wartosc, true); } catch (Exception ex) { wynik.Bledy += $"Błąd przy polu \"Stosuj symbol asortymentu jako domyślny u kontrahenta\": {ex.Message}\n"; }
                    break;
                case "Sposób rozbicia na partie":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try { 
                        // Phrases are compared in lower case as whole strings. They map to 0 (no
                        // split), 1 (single batch), 2 (single units) and 3 (manual batches), and
                        // anything else is reported without changing the setting.
                        if ((wartosc.ToLower() == "nie rozbijaj") || (wartosc.ToLower() ==  "nierozbijaj") || (wartosc.ToLower() ==  "brak"))
                            asor.Dane.SposobRozbiciaNaPartie = 0;
                        else if ((wartosc.ToLower() ==  "na jedną partię") || (wartosc.ToLower() ==  "na jedna partie") || (wartosc.ToLower() ==  "pojedyncza partia") || (wartosc.ToLower() ==  "pojedynczapartia"))
                            asor.Dane.SposobRozbiciaNaPartie = 1;
                        else if ((wartosc.ToLower() ==  "na pojedyncze jednostki w partiach") || (wartosc.ToLower() ==  "na pojedyncze jednostki") || (wartosc.ToLower() ==  "pojedyncze jednostki") || (wartosc.ToLower() ==  "pojedynczejednostki"))
                            asor.Dane.SposobRozbiciaNaPartie = 2;
                        else if ((wartosc.ToLower() ==  "ręcznie wprowadzane partie") || (wartosc.ToLower() ==  "recznie wprowadzane partie") || (wartosc.ToLower() ==  "recznie") || (wartosc.ToLower() ==  "ręcznie") || (wartosc.ToLower() ==  "partiepeczniewprowadzane"))
                            asor.Dane.SposobRozbiciaNaPartie = 3;
                        else
                            throw new Exception("Nierozpoznany sposób rozbicia, należy podać nazwę z nexo, np. \"Na jedną partię\"");
                    }
                    catch (Exception ex) { wynik.Bledy += $"Błąd przy polu \"Sposób rozbicia na partie\": {ex.Message}\n"; }
                    break;
                case "Unikalność kodu dostawy":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // "brak sprawdzania" is tested as a substring first, so any text containing it
                    // gives 0. Whole-catalogue uniqueness stores 2 and per-product uniqueness
                    // stores 1.
                    try { if (wartosc.ToLower().Contains("brak sprawdzania") || (wartosc.ToLower() ==  "brak sprawdzania unikalności") || (wartosc.ToLower() == "brak sprawdzania unikalnosci") || (wartosc.ToLower() ==  "brak"))
                            asor.Dane.SprawdzajUnikalnoscNumerowPartii = 0;
                        else if ((wartosc.ToLower() ==  "walidujcalosc") || (wartosc.ToLower() == "unikalny w całej kartotece") || (wartosc.ToLower() ==  "unikalny w calej kartotece"))
                            asor.Dane.SprawdzajUnikalnoscNumerowPartii = 2;
                        else if ((wartosc.ToLower() ==  "walidujwobrebieasortymentu") || (wartosc.ToLower() == "unikalny w obrębie tego towaru") || (wartosc.ToLower() ==  "unikalny w obrebie tego towaru"))
                            asor.Dane.SprawdzajUnikalnoscNumerowPartii = 1;
                        else
                            throw new Exception("Nierozpoznany parametr, należy podać nazwę z nexo, np. \"Unikalny w całej kartotece\"");
                    }
                    catch (Exception ex) { wynik.Bledy += $"Błąd przy polu \"Unikalność kodu dostawy\": {ex.Message}\n"; }
                    break;
                case "Przy braku kodu dostaw":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The substring tests run in order: "ostrzegaj" gives 1, then "blokuj" gives
                    // 2, then "nic" gives 0. Text containing several keywords takes the first one
                    // in this order.
                    try { if (wartosc.ToLower().Contains("ostrzegaj"))
                            asor.Dane.WymagajNumeruPartii = 1;
                        else if (wartosc.ToLower().Contains("blokuj"))
                            asor.Dane.WymagajNumeruPartii = 2;
                        else if ((wartosc.ToLower().Contains("nic nie rób")) || (wartosc.ToLower().Contains("nic nie rob"))|| (wartosc.ToLower().Contains("nic")))
                            asor.Dane.WymagajNumeruPartii = 0;
                        else
                            throw new Exception("Nierozpoznany parametr, należy podać nazwę z nexo, np. \"Blokuj\"");
                    }
                    catch (Exception ex) { wynik.Bledy += $"Błąd przy polu \"Przy braku kodu dostaw\": {ex.Message}\n"; }
                    break;
                case "Domyślny termin ważności":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The expiry-control flag uses the same GetBoolValue call with true as its
                    // second argument and the same cast, so an unmapped value ends in the catch.
                    try { asor.Dane.TerminWaznosciKontrola = (bool)GetBoolValue(wartosc, true); } catch (Exception ex) { wynik.Bledy += $"Błąd przy polu \"Domyślny termin ważności\": {ex.Message}\n"; }
                    break;
                case "Domyślny termin ważności (ilość dni)":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    wartosc = wartosc.Replace(".", ",");
                    int ilosc = 0;
                    // A parsed day count also switches expiry control on, so supplying days alone
                    // is enough to enable it.
                    if (int.TryParse(wartosc, out ilosc))
                    {
                        asor.Dane.TerminWaznosciKontrola = true;
                        asor.Dane.TerminWaznosciLiczbaDni = ilosc;
                    }
                    else
                        wynik.Bledy += "Błąd przy odczycie Kontrola terminu ważności (ilość dni).\n";
                    break;
                case "Przy braku terminu ważności":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    // The missing-expiry setting uses the same keyword order as the
                    // missing-batch-code setting: "ostrzegaj" gives 1, "blokuj" gives 2 and "nic"
                    // gives 0.
                    try { if (wartosc.ToLower().Contains("ostrzegaj"))
                            asor.Dane.WymagajTerminuWaznosciPartii = 1;
                        else if (wartosc.ToLower().Contains("blokuj"))
                            asor.Dane.WymagajTerminuWaznosciPartii = 2;
                        else if ((wartosc.ToLower().Contains("nic nie rób"))|| (wartosc.ToLower().Contains("nic")))
                            asor.Dane.WymagajTerminuWaznosciPartii = 0;
                        else
                            throw new Exception("Nierozpoznany parametr, należy podać nazwę z nexo, np. \"Blokuj\"");
                    }
                    catch (Exception ex) { wynik.Bledy += $"Błąd przy polu \"Przy braku terminu ważności\": {ex.Message}\n"; }
                    break;
                case "Najniższa cena sprzedaży netto":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        // The cell format is "price;unit", with the unit part optional. For
                        // example, "12,50;szt" targets the unit whose symbol or alias is "szt",
                        // while "12,50" targets the product's basic unit. Split always yields at
                        // least one element.
                        var args = wartosc.Split(';').ToList();

                        if (args.Count > 0)
                        {
                            var cena = CzyscCene(args[0]);
                            var wybranaJm = asor.Dane.PodstawowaJednostkaMiaryAsortymentu;
                            var jmStr = args.Count > 1 ? args[1] : null;
                            if (!String.IsNullOrEmpty(jmStr))
                            {
                                // The unit is matched against each product unit's symbol and its
                                // aliases, case-insensitively. A unit the product does not have
                                // throws and is reported by the outer catch.
                                var jmAsor = asor.Dane.JednostkiMiar.FirstOrDefault(x => x.JednostkaMiary.Symbol.ToLower() == jmStr.ToLower() || x.JednostkaMiary.Aliasy.Any(a => a.Alias.ToLower() == jmStr.ToLower()));
                                if (jmAsor == null)
                                    throw new Exception($"Asortyment nie posiada jednostki miary \"{jmStr}\"");
                                wybranaJm = jmAsor;
                            }
                            if (Decimal.TryParse(cena, out decimal decPriceN))
                            {
                                // The product unit is found again by the underlying JednostkaMiary
                                // Id. The price parsed from the CzyscCene output is written only
                                // when that unit is present.
                                try { var jm = asor.Dane.JednostkiMiar.FirstOrDefault(x => x.JednostkaMiary.Id == wybranaJm.JednostkaMiary.Id); if (jm != null) {
                                        // When the unit has no lowest-price record yet, a new
                                        // HistorycznaCenaAsortymentu is created, added to its
                                        // HistoryczneCeny and linked back to the unit before the
                                        // price is set. The record is then marked as entered by
                                        // hand.
                                        var hcen = jm.NajnizszaCenaSprzedazy();
                                        if (hcen == null) {
                                            hcen = new HistorycznaCenaAsortymentu();
                                            jm.HistoryczneCeny.Add(hcen);
                                            hcen.JednostkaMiary = jm;
                                        }
                                        hcen.CenaWpisanaRecznie = true;
                                        hcen.CenaNetto = decPriceN;
                                    }}
                                catch (Exception ex) { wynik.Bledy += $"Błąd podczas ustawiania Najniższa cena sprzedaży netto: {ex.Message}\n"; }
                            }
                            else
                                wynik.Bledy += "Błąd przy odczycie Najniższa cena sprzedaży netto - wartość musi być liczbowa.\n";
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += $"Błąd przy Najniższa cena sprzedaży netto: {ex.Message}\n"; }
                    break;
                case "Najniższa cena sprzedaży brutto":
                    if (String.IsNullOrEmpty(wartosc))
                        break;
                    try
                    {
                        var args = wartosc.Split(';').ToList();

                        if (args.Count > 0)
                        {
                            // The gross variant parses the same "price;unit" format and unit
                            // matching as the net variant.
                            var cena = CzyscCene(args[0]);
                            var jmAsorId = asor.Dane.PodstawowaJednostkaMiaryAsortymentu.Id;
                            var jmStr = args.Count > 1 ? args[1] : null;
                            if (!String.IsNullOrEmpty(jmStr))
                            {
                                var jmAsor = asor.Dane.JednostkiMiar.FirstOrDefault(x => x.JednostkaMiary.Symbol.ToLower() == jmStr.ToLower() || x.JednostkaMiary.Aliasy.Any(a => a.Alias.ToLower() == jmStr.ToLower()));
                                if (jmAsor == null)
                                    throw new Exception($"Asortyment nie posiada jednostki miary \"{jmStr}\"");
                                jmAsorId = jmAsor.Id;
                            }
                            if (Decimal.TryParse(cena, out decimal decPriceB))
                            {
                                // The gross price goes only to an existing lowest-price entry
                                // whose JednostkaMiaryId equals the chosen product unit record's
                                // Id. If no entry exists, nothing is created and no error is
                                // added.
                                try { var hcen = asor.Dane.NajnizszeCenySprzedazy().FirstOrDefault(x => x.JednostkaMiaryId == jmAsorId);
                                    if (hcen != null) {
                                        hcen.CenaWpisanaRecznie = true;
                                        hcen.CenaBrutto = decPriceB;
                                    }}
                                catch (Exception ex) { wynik.Bledy += $"Błąd podczas ustawiania Najniższa cena sprzedaży brutto: {ex.Message}\n"; } }                                                              
                            else
                                wynik.Bledy += "Błąd przy odczycie Najniższa cena sprzedaży brutto - wartość musi być liczbowa.\n";
                        }
                    }
                    catch (Exception ex) { wynik.Bledy += $"Błąd przy Najniższa cena sprzedaży brutto: {ex.Message}\n"; }
                    break;
                case "Usuń Towar":
                    // The deletion flag is honoured only in the pure update mode. In any other
                    // mode, including update-and-import, the column only adds a note.
                    if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                    {
                        var czyUsunacUzyska = GetBoolValue(wartosc, false);
                        if (czyUsunacUzyska != null)
                        {
                            // Deletion is not performed here. CzyUsunac is set on the result, and
                            // the caller decides what to do with the product.
                            wynik.CzyUsunac = (bool)czyUsunacUzyska;
                            break;
                        }
                        else
                            wynik.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO;  ";
                    }
                    else
                        wynik.Bledy += "Wartość pola UsunTowar jest pomijana przy imporcie.\n";
                break;
            }
            // The same column is passed to every handler in this fixed order. wartosc may already
            // have been rewritten above, for example a truncated symbol, an upper-cased GTU code
            // or a dot replaced by a comma, and that rewritten text is what the handlers receive.
            // Their messages accumulate in the same wynik.
            PrzeszukajJm(parametr, wartosc, ref asor, wynik);
            PrzeszukajDoSklepu(parametr, wartosc, ref asor, wynik);
            PrzeszukajFlagi(parametr, wartosc, ref asor, wynik);
            PrzeszukajSkladniki(parametr, wartosc, ref asor, wynik);
            PrzeszukajProdDostOdbDoUsuwania(parametr, wartosc, ref asor, wynik);
            PrzeszukajProducent(parametr, wartosc, ref asor, wynik);
            PrzeszukajDostawcaPodstawowy(parametr, wartosc, ref asor, wynik);
            PrzeszukajIntrastat(parametr, wartosc, ref asor, wynik);
            PrzeszukajZdjecia(parametr, wartosc, ref asor, wynik);
            PrzeszukajPolaStd(parametr, wartosc, ref asor, wynik);
            PrzeszukajPolaAdv(parametr, wartosc, ref asor, wynik);

            // The result carries the combined error text and, for the deletion column, the
            // CzyUsunac flag.
            return wynik;
        }
        #endregion
    }
}
