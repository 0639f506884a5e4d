/*
 * Maps single spreadsheet cells, identified by column name, onto the assortment record being
 * imported into nexo. The record gets online-shop, auction and mobile-sales switches,
 * price-comparison codes, an own flag and Intrastat data. Each public method switches on the
 * column name, converts the cell text (yes/no tokens, a case-insensitive lookup of a flag, country
 * or unit, or fixed phrases) and writes the result into asor.Dane. Rejected values and caught
 * exceptions are not thrown to the caller; each adds a line of text to wynikOperacji.Bledy, and
 * the next column is handled as usual. The flag and country lookups use flagiManager and
 * panstwaManager, and Flaga-Usuń uses WyszukiwaczUstawienia.RodzajOperacji, all declared outside
 * this file.
 */
using InsERT.Moria.ModelDanych;
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Asortymenty;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Dozwolone wartości pola typu bool, żeby uznać że jest ustawione.
        /// </summary>
        public const string DozwoloneWartosciBool = "1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO";

        /// <summary>
        /// Szuka wartości parametru dotyczącego sklepu internetowego/aukcji allegro i go ustawia w obiekcie asortymentu.
        /// </summary>
        /// <param name="parametr">Nazwa parametru.</param>
        /// <param name="wartosc">Odczytana wartość z pliku.</param>
        /// <param name="asor">Asortyment, który jest aktualnie przetwarzany.</param>
        /// <param name="wynikOperacji">Obiekt, po którym można sprawdzić wynik operacji przetwarzania.</param>
        public static void PrzeszukajDoSklepu(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            // A switch on a string compares with ordinal, case-sensitive equality, so each case
            // label must match the column header exactly. That includes Polish letters and the
            // hyphens. Any other parametr falls through with no change and no error.
            switch (parametr)
            {
                // The shop, auction and mobile-sales switch columns all follow one pattern. Text
                // that GetBoolValue cannot read leaves the current value as it was and records an
                // error. These cases have no try/catch, unlike the comparison-code cases.
                case "DoSklepuInternetowego":
                    {
                        // A null result is the only signal of unreadable text. Any non-null
                        // result, true or false, is stored directly.
                        bool? val = GetBoolValue(wartosc);
                        if (val != null)
                        {
                            asor.Dane.SklepInternetowy = val.Value;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n";
                        }
                        break;
                    }
                case "DoSklepuInternetowego-Producent":
                    {
                        try
                        {
                            // If GetUstawNull accepts the cell, the Producent entry is removed
                            // instead of being overwritten, and SklepInternetowy is left alone.
                            // The break inside the try leaves the whole switch.
                            if (GetUstawNull(wartosc))
                            {
                                UsunAtrybutPorownywarek(asor, TypAtrybutuPorownywarekInternetowych.Producent);
                                break;
                            }

                            // Filling any comparison code also turns the online shop on. A row
                            // with a code and DoSklepuInternetowego set to a false token therefore
                            // ends with SklepInternetowy set by whichever of the two columns is
                            // handled last.
                            asor.Dane.SklepInternetowy = true;
                            // The Typ looked up here must be the enum member given to a new entry
                            // below. Otherwise a later import of this column will not find the
                            // entry created earlier. The other comparison-code columns pair their
                            // lookup and their new entry the same way.
                            var at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (byte)TypAtrybutuPorownywarekInternetowych.Producent).FirstOrDefault();
                            // If no entry of this Typ exists yet, a new one is built here.
                            // Otherwise the existing entry is reused, so its Wartosc is replaced
                            // rather than a second value being kept beside it.
                            if (at == null)
                            {
                                at = new AtrybutPorownywarekInternetowych();
                                at.Typ = (byte)TypAtrybutuPorownywarekInternetowych.Producent;
                            }
                            // The cell text is stored as given. It is not trimmed and its format
                            // is not checked.
                            at.Wartosc = wartosc;
                            asor.Dane.AtrybutyPorownywarekInternetowych.Add(at);
                        }
                        catch (Exception ex)
                        {
                            // The exception message is kept as text, so a failure in one code
                            // column does not stop the remaining columns of the row.
                            wynikOperacji.Bledy += "Błąd przy ustawianiu DoSklepuInternetowego-Producent: " + ex.Message + "\n";
                        }
                        break;
                    }
                // Same steps as the Producent column, keyed on KodProducenta in the removal call,
                // the lookup and the new entry.
                case "DoSklepuInternetowego-KodProducenta":
                    {
                        try
                        {
                            if (GetUstawNull(wartosc))
                            {
                                UsunAtrybutPorownywarek(asor, TypAtrybutuPorownywarekInternetowych.KodProducenta);
                                break;
                            }

                            asor.Dane.SklepInternetowy = true;
                            var at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (byte)TypAtrybutuPorownywarekInternetowych.KodProducenta).FirstOrDefault();
                            if (at == null)
                            {
                                at = new AtrybutPorownywarekInternetowych();
                                at.Typ = (byte)TypAtrybutuPorownywarekInternetowych.KodProducenta;
                            }
                            at.Wartosc = wartosc;
                            asor.Dane.AtrybutyPorownywarekInternetowych.Add(at);
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd przy ustawianiu DoSklepuInternetowego-KodProducenta: " + ex.Message + "\n";
                        }
                        break;
                    }
                // Same steps as the Producent column, keyed on Ean. A cleared EAN removes only the
                // comparison-site entry, not any other barcode data of the assortment.
                case "DoSklepuInternetowego-EAN":
                    {
                        try
                        {
                            if (GetUstawNull(wartosc))
                            {
                                UsunAtrybutPorownywarek(asor, TypAtrybutuPorownywarekInternetowych.Ean);
                                break;
                            }

                            asor.Dane.SklepInternetowy = true;
                            var at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (byte)TypAtrybutuPorownywarekInternetowych.Ean).FirstOrDefault();
                            if (at == null)
                            {
                                at = new AtrybutPorownywarekInternetowych();
                                at.Typ = (byte)TypAtrybutuPorownywarekInternetowych.Ean;
                            }
                            at.Wartosc = wartosc;
                            asor.Dane.AtrybutyPorownywarekInternetowych.Add(at);
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd przy ustawianiu DoSklepuInternetowego-EAN: " + ex.Message + "\n";
                        }
                        break;
                    }
                // Same steps as the Producent column, keyed on Isbn.
                case "DoSklepuInternetowego-ISBN":
                    {
                        try
                        {
                            if (GetUstawNull(wartosc))
                            {
                                UsunAtrybutPorownywarek(asor, TypAtrybutuPorownywarekInternetowych.Isbn);
                                break;
                            }

                            asor.Dane.SklepInternetowy = true;
                            var at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (byte)TypAtrybutuPorownywarekInternetowych.Isbn).FirstOrDefault();
                            if (at == null)
                            {
                                at = new AtrybutPorownywarekInternetowych();
                                at.Typ = (byte)TypAtrybutuPorownywarekInternetowych.Isbn;
                            }
                            at.Wartosc = wartosc;
                            asor.Dane.AtrybutyPorownywarekInternetowych.Add(at);
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd przy ustawianiu DoSklepuInternetowego-ISBN: " + ex.Message + "\n";
                        }
                        break;
                    }
                // Same steps as the Producent column, keyed on Bloz7.
                case "DoSklepuInternetowego-BLOZ7":
                    {
                        try
                        {
                            if (GetUstawNull(wartosc))
                            {
                                UsunAtrybutPorownywarek(asor, TypAtrybutuPorownywarekInternetowych.Bloz7);
                                break;
                            }

                            asor.Dane.SklepInternetowy = true;
                            var at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (byte)TypAtrybutuPorownywarekInternetowych.Bloz7).FirstOrDefault();
                            if (at == null)
                            {
                                at = new AtrybutPorownywarekInternetowych();
                                at.Typ = (byte)TypAtrybutuPorownywarekInternetowych.Bloz7;
                            }
                            at.Wartosc = wartosc;
                            asor.Dane.AtrybutyPorownywarekInternetowych.Add(at);
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd przy ustawianiu DoSklepuInternetowego-BLOZ7: " + ex.Message + "\n";
                        }
                        break;
                    }
                // Same steps as the Producent column, keyed on Bloz12.
                case "DoSklepuInternetowego-BLOZ12":
                    {
                        try
                        {
                            if (GetUstawNull(wartosc))
                            {
                                UsunAtrybutPorownywarek(asor, TypAtrybutuPorownywarekInternetowych.Bloz12);
                                break;
                            }

                            asor.Dane.SklepInternetowy = true;
                            var at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (byte)TypAtrybutuPorownywarekInternetowych.Bloz12).FirstOrDefault();
                            if (at == null)
                            {
                                at = new AtrybutPorownywarekInternetowych();
                                at.Typ = (byte)TypAtrybutuPorownywarekInternetowych.Bloz12;
                            }
                            at.Wartosc = wartosc;
                            asor.Dane.AtrybutyPorownywarekInternetowych.Add(at);
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd przy ustawianiu DoSklepuInternetowego-BLOZ12: " + ex.Message + "\n";
                        }
                        break;
                    }
                // Auction switch. It reads yes/no exactly as DoSklepuInternetowego does, but it
                // touches neither SklepInternetowy nor the comparison codes.
                case "DoSerwisuAukcyjnego":
                    {
                        bool? val = GetBoolValue(wartosc);
                        if (val != null)
                        {
                            asor.Dane.SerwisAukcyjny = val.Value;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n";
                        }
                        break;
                    }
                // Mobile-sales switch. The label contains the letter ż, so a header typed without
                // diacritics does not reach this case and is silently ignored.
                case "DoSprzedażyMobilnej":
                    {
                        bool? val = GetBoolValue(wartosc);
                        if (val != null)
                        {
                            asor.Dane.SprzedazMobilna = val.Value;
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n";
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Shared by every comparison-code column when GetUstawNull accepts the cell. Only the
        /// first entry of the given type is removed. When none exists nothing happens, so clearing
        /// a code that was never set is not an error.
        /// </summary>
        private static void UsunAtrybutPorownywarek(IAsortyment asor, TypAtrybutuPorownywarekInternetowych typ)
        {
            AtrybutPorownywarekInternetowych? at = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (int)typ).FirstOrDefault();
            if (at != null)
            {
                asor.Dane.AtrybutyPorownywarekInternetowych.Remove(at);
            }
        }

        /// <summary>
        /// Szuka wartości parametru dotyczącego flagi i go ustawia w obiekcie asortymentu.
        /// </summary>
        /// <param name="parametr">Nazwa parametru.</param>
        /// <param name="wartosc">Odczytana wartość z pliku.</param>
        /// <param name="asor">Asortyment, który jest aktualnie przetwarzany.</param>
        /// <param name="wynikOperacji">Obiekt, po którym można sprawdzić wynik operacji przetwarzania.</param>
        public static void PrzeszukajFlagi(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            // Own-flag columns. As in the other methods, an unmatched parametr is ignored.
            switch (parametr)
            {
                case "Flaga-Nadaj":
                    {
                        // An empty cell keeps the current flag. Removing a flag goes through the
                        // Flaga-Usuń column instead.
                        if (!string.IsNullOrEmpty(wartosc))
                        {
                            // All own flags are loaded through flagiManager and compared after
                            // ToLower(), which uses the current culture. A cell "NOWOŚĆ" therefore
                            // finds a flag named "Nowość". The first match wins.
                            FlagaWlasna? flag = flagiManager.Dane.Wszystkie().Where(f => f.Nazwa.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (flag != null)
                            {
                                asor.Dane.FlagaWlasna = flag;
                            }
                            else
                            {
                                // The flag is not created here. The assortment keeps its previous
                                // flag and the import goes on.
                                wynikOperacji.Bledy += "Brak w nexo flagi o nazwie: " + wartosc + ". Należy ja dodać do nexo przed importem.\n";
                            }
                        }
                        break;
                    }
                case "Flaga-NadajKomentarz":
                    {
                        // An existing FlagHeader is required when this column is handled,
                        // otherwise the row gets an error. The cell is not checked for emptiness,
                        // so an empty cell writes an empty description.
                        if (asor.Dane.FlagHeader != null)
                        {
                            try
                            {
                                // Assignment errors raised by the model are caught and recorded
                                // with their message.
                                asor.Dane.FlagHeader.Description = wartosc;
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd ustawiania pola Flaga-NadajKomentarz: " + ex.Message + ".\n";
                            }
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Nie można wstawić komentarza, ponieważ nie ustawiono flagi.\n";
                        }
                        break;
                    }
                case "Flaga-Usuń":
                    {
                        // An empty cell means nothing is to be removed and adds no message.
                        if (!string.IsNullOrEmpty(wartosc))
                        {
                            // Removal is honoured only in the Aktualizacja mode. In any other mode
                            // a non-empty cell adds a notice to Bledy and the flag is left as it
                            // is.
                            if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                            {
                                bool? val = GetBoolValue(wartosc);
                                // True clears the flag, false keeps it, and unreadable text
                                // records an error. That error ends with a semicolon and space
                                // rather than a newline, so the next error added to Bledy
                                // continues on the same line.
                                if (val == true)
                                {
                                    asor.Dane.FlagaWlasna = null;
                                }
                                else if(val == null)
                                {
                                    wynikOperacji.Bledy += "Błędna wartość pola " + parametr + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO;  ";
                                }
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Wartość pola Flaga-Usuń jest pomijana przy imporcie.\n";
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Szuka wartości parametru dotyczącego informacji na potrzeby Intrastatu i go ustawia w obiekcie asortymentu.
        /// </summary>
        /// <param name="parametr">Nazwa parametru.</param>
        /// <param name="wartosc">Odczytana wartość z pliku.</param>
        /// <param name="asor">Asortyment, który jest aktualnie przetwarzany.</param>
        /// <param name="wynikOperacji">Obiekt, po którym można sprawdzić wynik operacji przetwarzania.</param>
        public static void PrzeszukajIntrastat(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            // Every Intrastat case skips blank or whitespace-only cells, so an empty cell never
            // clears a value. Clearing happens only through text that GetUstawNull accepts.
            switch (parametr)
            {
                case "INTRASTAT-Uwzględniaj":
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            try
                            {
                                // GetBoolValue is called here with a second argument of true. If
                                // it still returns null, the cast to bool throws
                                // InvalidOperationException, which the catch below turns into an
                                // error line.
                                bool val = (bool)GetBoolValue(wartosc, true);
                                asor.Dane.UwzglednianyWIntrastacie = val;
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd podczas ustawiania INTRASTAT-Uwzględniaj: " + ex.Message + "\n";
                            }
                        }
                        break;
                    }
                case "INTRASTAT-Domyślny kraj pochodzenia":
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            try
                            {
                                // Clearing sets the mode to 0 together with no default country.
                                // Both fields change as a pair in each branch.
                                if (GetUstawNull(wartosc))
                                {
                                    asor.Dane.SposobPobieraniaPanstwaPochodzenia = 0;
                                    asor.Dane.DomyslnePanstwoPochodzenia = null;
                                }
                                else
                                {
                                    // The cell is compared case-insensitively with both the EU
                                    // country code and the country name. For example "de" matches
                                    // a country whose KodPanstwaUE is "DE". The first matching
                                    // country is used.
                                    Panstwo? panstwo = panstwaManager.Dane.Wszystkie().FirstOrDefault(x => x.KodPanstwaUE.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                                    if (panstwo == null)
                                        throw new Exception("Nie znaleziono kraju o kodzie lub nazwie: " + wartosc);

                                    // Mode 1 is paired with an explicit default country, unlike
                                    // mode 0 set when clearing.
                                    asor.Dane.SposobPobieraniaPanstwaPochodzenia = 1;
                                    asor.Dane.DomyslnePanstwoPochodzenia = panstwo;
                                }
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd podczas ustawiania INTRASTAT-Domyślny kraj pochodzenia: " + ex.Message + "\n";
                            }
                        }
                        break;
                    }
                case "INTRASTAT-Jm uzupełniająca":
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            try
                            {
                                // Clearing removes only the supplementary unit. The units assigned
                                // to the assortment stay.
                                if (GetUstawNull(wartosc))
                                    asor.Dane.UzupelniajacaJednostkaMiaryAsortymentu = null;
                                else
                                {
                                    // Only units already in this assortment's JednostkiMiar are
                                    // candidates, matched by symbol, name or any alias. A unit
                                    // known to nexo but not yet assigned to the assortment is
                                    // rejected, so units must be in place before this column is
                                    // handled.
                                    JednostkaMiaryAsortymentu? jm = asor.Dane.JednostkiMiar.FirstOrDefault(x => x.JednostkaMiary.Symbol.ToLower() == wartosc.ToLower() || x.JednostkaMiary.Nazwa.ToLower() == wartosc.ToLower() || x.JednostkaMiary.Aliasy.Any(a => a.Alias.ToLower() == wartosc.ToLower()));
                                    if (jm == null)
                                        throw new Exception("Asortyment nie ma przypisanej j.m.: " + wartosc + " dlatego nie można jej ustawić.");

                                    asor.Dane.UzupelniajacaJednostkaMiaryAsortymentu = jm;
                                }
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd podczas ustawiania INTRASTAT-Jm uzupełniająca: " + ex.Message + "\n";
                            }
                        }
                        break;
                    }
                case "INTRASTAT-Wartość statystyczna":
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            try
                            {
                                if(GetUstawNull(wartosc))
                                {
                                    // Clearing leaves no statistical-value function set at all,
                                    // instead of picking one of the two built-in options.
                                    asor.Dane.FunkcjaWyliczaniaCenyStatystycznej = null;
                                }
                                else if (wartosc.ToLower() == "taka sama jak wartość fakturowa" || wartosc.ToLower() == "taka sama jak wartosc fakturowa" 
                                    || wartosc.ToLower() == "wartość fakturowa" || wartosc.ToLower() == "wartosc fakturowa" || wartosc.ToLower() == "fakturowa")
                                {
                                    // The accepted phrases come with and without Polish
                                    // diacritics. For example "Fakturowa" lower-cases to
                                    // "fakturowa" and selects ZWartosciFakturowej. Matching is on
                                    // the whole string, so extra words such as "wartość fakturowa
                                    // netto" fall to the error branch.
                                    asor.Dane.FunkcjaWyliczaniaCenyStatystycznej = InsERT.Moria.Intrastat.WbudowaneFunkcjeWyliczaniaCenyStatystycznej.ZWartosciFakturowej;
                                }
                                else if (wartosc.ToLower() == "wg ceny ewidencyjnej" || wartosc.ToLower() == "ceny ewidencyjnej" || wartosc.ToLower() == "ewidencyjnej"
                                    || wartosc.ToLower() == "cena ewidencyjna" || wartosc.ToLower() == "ewidencyjna")
                                {
                                    // The second group of phrases selects the registry-price
                                    // function. Any other text raises the exception below, listing
                                    // the two short accepted forms.
                                    asor.Dane.FunkcjaWyliczaniaCenyStatystycznej = InsERT.Moria.Intrastat.WbudowaneFunkcjeWyliczaniaCenyStatystycznej.CenaEwidencyjna;
                                }
                                else
                                    throw new Exception("Nierozpoznana wartość \"" + wartosc + "\". Pole przyjmuje: fakturowa/ewidencyjna.");
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd podczas ustawiania INTRASTAT-Wartość statystyczna: " + ex.Message + "\n";
                            }
                        }
                        break;
                    }
                case "INTRASTAT-Opis do deklaracji":
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            try
                            {
                                // The mode values here are the reverse of the country column. A
                                // cleared description goes with mode 1, and the description text
                                // from the cell goes with mode 0.
                                if (GetUstawNull(wartosc))
                                {
                                    asor.Dane.OpisDoIntrastatu = null;
                                    asor.Dane.SposobPobieraniaOpisuDoIntrastatu = 1;
                                }
                                else
                                {
                                    asor.Dane.SposobPobieraniaOpisuDoIntrastatu = 0;
                                    // The description is stored exactly as read, with no trimming.
                                    // Text that GetUstawNull accepts never reaches this branch.
                                    asor.Dane.OpisDoIntrastatu = wartosc;
                                }
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd podczas ustawiania INTRASTAT-Opis do deklaracji: " + ex.Message + "\n";
                            }
                        }
                        break;
                    }
            }
        }
    }
}
