/*
 * Copies one imported text value onto the custom fields of an assortment item, chosen by the
 * column name passed in as the parameter. PrzeszukajPolaStd writes the eight standard text fields
 * directly. PrzeszukajPolaAdv looks up an advanced field definition by name in
 * WyszukiwaczUstawienia.PolaAdv. It then converts the text to the field's scalar type, or resolves
 * it to a dictionary key, and writes it through an accessor obtained from sfera. In both methods
 * an empty or null value leaves the field untouched, and a value for which GetUstawNull returns
 * true is written as null. Only the advanced path reports failures, by appending them to
 * wynikOperacji.Bledy.
 */
using System;
using System.ComponentModel;
using System.Linq;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using Microsoft.Data.SqlClient;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Each check is a separate if on a parameter prefix, so the parameter is tested against
        /// all eight names in turn. A null or empty value skips every branch, which keeps whatever
        /// the item already holds. The text is stored as is, with no conversion.
        /// </summary>
        public static void PrzeszukajPolaStd(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            //Standardowe
            if (parametr.StartsWith("Pole Własne 1") && !string.IsNullOrEmpty(wartosc))
            {

                // The non-empty check runs before GetUstawNull, so only a non-empty marker text
                // can clear the field; an empty cell never does.
                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                // Writes straight into asor.Dane.PolaWlasne. The ref parameter itself is never
                // reassigned here.
                asor.Dane.PolaWlasne.PoleWlasne1 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 2") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                // Same pattern as field 1: an empty value skips the field, and a value for which
                // GetUstawNull is true stores null.
                asor.Dane.PolaWlasne.PoleWlasne2 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 3") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                asor.Dane.PolaWlasne.PoleWlasne3 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 4") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                // Field 4 follows the same null rule and stores the raw text unchanged.
                asor.Dane.PolaWlasne.PoleWlasne4 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 5") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                asor.Dane.PolaWlasne.PoleWlasne5 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 6") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                // Field 6 follows the same null rule and stores the raw text unchanged.
                asor.Dane.PolaWlasne.PoleWlasne6 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 7") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                asor.Dane.PolaWlasne.PoleWlasne7 = wartosc;
            }

            if (parametr.StartsWith("Pole Własne 8") && !string.IsNullOrEmpty(wartosc))
            {

                if (GetUstawNull(wartosc, false))
                    wartosc = null;

                // Last standard field; after this the method returns without touching
                // wynikOperacji.
                asor.Dane.PolaWlasne.PoleWlasne8 = wartosc;
            }


        }
        /// <summary>
        /// Only parameters starting with "Pole Adv - " and with a non-empty value are handled. The
        /// remainder of the name picks the definition, and the definition's kind decides how the
        /// text is converted. Every failure inside ends up as one line in wynikOperacji.Bledy
        /// instead of propagating, so the caller keeps going with the next column.
        /// </summary>
        public static void PrzeszukajPolaAdv(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            // Zaawansowane
            if (parametr.StartsWith("Pole Adv - ") && !string.IsNullOrEmpty(wartosc))
            {
                // The outer catch turns every exception below, including the rewrapped dictionary
                // errors, into an error line, so this method never throws for bad data.
                try
                {
                    // Example: "Pole Adv - Kolor" gives "Kolor". Replace removes every occurrence
                    // of the prefix text, not only the leading one.
                    string nazwaPola = parametr.Replace("Pole Adv - ", "");
                    // The null conversion happens before the type-specific branches, so each
                    // branch's null case is what clears a field.
                    if (GetUstawNull(wartosc, false))
                        wartosc = null;


                    // If no definition has this name, definicjaPola is null and the error below is recorded.
                    var definicjaPola = WyszukiwaczUstawienia.PolaAdv.FirstOrDefault(x => x.Nazwa == nazwaPola);
                    // A missing definition falls through to the exception at the end, which
                    // reports the field name.
                    if (definicjaPola != null)
                    {

                        // A new accessor is created over asor.Dane on every call. All setters
                        // below write through it under the same field name.
                        var polaWlasneAdv = sfera.UtworzPolaWlasneAdv2Accessor(asor.Dane, true);
                        // zapisywanie danych
                        if (definicjaPola.JestReferencjaDoSlownika)
                        {
                            // Dictionary errors are caught and rethrown with a "Błąd podczas
                            // ustawiania pola zaawansowanego" prefix. The final error line
                            // therefore carries both prefixes, and the original exception type is
                            // lost.
                            try
                            {
                                // The definition's dictionary source supplies TypKlucza for SQL
                                // dictionaries and TypEncji for system dictionaries.
                                ISlownikoweZrodloDanych slownik = definicjaPola.PobierzDefinicjeSlownika();
                                // SLOWNIK WLASNY
                                if (definicjaPola.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.Wlasny)
                                {
                                    if (wartosc == null)
                                    {
                                        // Clearing needs no lookup; null is passed as the key.
                                        polaWlasneAdv.UstawWartoscTypuSlownikWlasny(nazwaPola, null);
                                    }
                                    else
                                    {
                                        // Matching is case-insensitive through ToLower on both
                                        // sides, so "czerwony" matches an entry "Czerwony".
                                        // FirstOrDefault takes the first entry if several differ
                                        // only in case.
                                        var r = polaWlasneAdv.PobierzWartosciTypuSlownikWlasny(nazwaPola, true).FirstOrDefault(x => x.Wartosc.ToLower() == wartosc.ToLower());
                                        if (r != null)
                                        {
                                            polaWlasneAdv.UstawWartoscTypuSlownikWlasny(nazwaPola, r.Klucz);
                                        }
                                        else
                                        {
                                            // An unknown value is rejected rather than added, so
                                            // dictionary entries must exist before import.
                                            throw new Exception("Nie znaleziono w słowniku pola własnego wartości \"" + wartosc + "\". Dodaj najpierw wartość do słownika własnego.");
                                        }
                                    }
                                }
                                // SLOWNIK SQL INT
                                else if (definicjaPola.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.Sql)
                                {

                                    // For SQL dictionaries a null value is cleared through the
                                    // int-key setter, whatever the key type is.
                                    if (wartosc == null)
                                    {
                                        polaWlasneAdv.UstawWartoscTypuSlownikWlasnySqlByInt(nazwaPola, null);
                                    }
                                    else if (slownik.TypKlucza == typeof(int))
                                    {
                                        // Int-keyed SQL dictionary: the display text is matched
                                        // case-insensitively and its int key is stored.
                                        var r = polaWlasneAdv.PobierzWartosciTypuSlownikWlasnySqlByInt(nazwaPola, true).FirstOrDefault(x => x.Wartosc.ToLower() == wartosc.ToLower());
                                        if (r != null)
                                        {
                                            polaWlasneAdv.UstawWartoscTypuSlownikWlasnySqlByInt(nazwaPola, r.Klucz);
                                        }
                                        else
                                        {
                                            throw new Exception("Nie znaleziono w słowniku pola własnego wartości \"" + wartosc + "\". Dodaj najpierw wartość do słownika własnego.");
                                        }
                                    }
                                    else if (slownik.TypKlucza == typeof(Guid))
                                    {
                                        // Guid-keyed SQL dictionary: same case-insensitive match,
                                        // storing the Guid key.
                                        var r = polaWlasneAdv.PobierzWartosciTypuSlownikWlasnySqlByGuid(nazwaPola, true).FirstOrDefault(x => x.Wartosc.ToLower() == wartosc.ToLower());
                                        if (r != null)
                                        {
                                            polaWlasneAdv.UstawWartoscTypuSlownikWlasnySqlByGuid(nazwaPola, r.Klucz);
                                        }
                                        else
                                        {
                                            throw new Exception("Nie znaleziono w słowniku pola własnego wartości \"" + wartosc + "\". Dodaj najpierw wartość do słownika własnego.");
                                        }
                                    }
                                }
                                // SLOWNIK SYSTEMOWY SFERY
                                else if (definicjaPola.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.SystemSfery)
                                {
                                    // waluty
                                    if (slownik.TypEncji == typeof(Waluta))
                                    {
                                        // For currencies, null clears the field; otherwise either
                                        // symbol or name may be given.
                                        if (wartosc == null)
                                        {
                                            polaWlasneAdv.UstawWartoscTypuSlownikSystemowyWalut(nazwaPola, null);
                                        }
                                        else
                                        {
                                            // Example: "pln" matches a currency whose Symbol is
                                            // "PLN", and a name match works the same way.
                                            var r = polaWlasneAdv.PobierzWartosciTypuSlownikSystemowyWalut(nazwaPola).FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                                            if (r != null)
                                            {
                                                polaWlasneAdv.UstawWartoscTypuSlownikSystemowyWalut(nazwaPola, r.Id);
                                            }
                                            else
                                            {
                                                throw new Exception("Nie znaleziono w słowniku waluty \"" + wartosc + "\". Dodaj najpierw wartość do słownika walut.");
                                            }
                                        }
                                    }
                                    // magazyny
                                    else if (slownik.TypEncji == typeof(Magazyn))
                                    {

                                        if (wartosc == null)
                                        {
                                            polaWlasneAdv.UstawWartoscTypuSlownikSystemowyMagazynow(nazwaPola, null);
                                        }
                                        else
                                        {
                                            // Warehouses are matched like currencies, by symbol or
                                            // by name, ignoring case.
                                            var r = polaWlasneAdv.PobierzWartosciTypuSlownikSystemowyMagazynow(nazwaPola).FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                                            if (r != null)
                                            {
                                                polaWlasneAdv.UstawWartoscTypuSlownikSystemowyMagazynow(nazwaPola, r.Id);
                                            }
                                            else
                                            {
                                                throw new Exception("Nie znaleziono w słowniku magazynów \"" + wartosc + "\". Dodaj najpierw wartość do słownika magazynów.");
                                            }
                                        }

                                    }
                                    // rachunki bankowe
                                    else if (slownik.TypEncji == typeof(RachunekBankowy))
                                    {

                                        if (wartosc == null)
                                        {
                                            polaWlasneAdv.UstawWartoscTypuSlownikSystemowyRachunkowBankowych(nazwaPola, null);
                                        }
                                        else
                                        {
                                            // Account numbers are compared after lowering case and
                                            // removing dashes and spaces, so "12-3456 78" matches
                                            // a stored "12345678". Alternatively the account name
                                            // can be given, compared ignoring case.
                                            var r = polaWlasneAdv.PobierzWartosciTypuSlownikSystemowyRachunkowBankowych(nazwaPola).FirstOrDefault(x => x.Numer.ToLower().Replace("-", "").Replace(" ", "") == wartosc.ToLower().Replace("-", "").Replace(" ", "") || x.Nazwa.ToLower() == wartosc.ToLower());
                                            if (r != null)
                                            {
                                                polaWlasneAdv.UstawWartoscTypuSlownikSystemowyRachunkowBankowych(nazwaPola, r.Id);
                                            }
                                            else
                                            {
                                                throw new Exception("Nie znaleziono w słowniku rachunków bankowych \"" + wartosc + "\". Dodaj najpierw wartość do słownika rachunków bankowych.");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other system entity type is rejected; the message is
                                        // only the entity type's full name.
                                        throw new NotSupportedException(slownik.TypEncji.FullName);
                                    }

                                }
                                else
                                {
                                    // Dictionary kinds other than Wlasny, Sql and SystemSfery are
                                    // reported with the kind's value.
                                    throw new Exception("Nieobsługiwany rodzaj pola własnego słownikowego: " + definicjaPola.RodzajSlownika);
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Błąd podczas ustawiania pola zaawansowanego: " + ex.Message);
                            }
                        }
                        else if(definicjaPola.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.Tekstowy)
                        {
                            // Text fields take the value unchanged; null clears them.
                            polaWlasneAdv.UstawWartoscTypuTekst(nazwaPola, wartosc);
                        }
                        else if (definicjaPola.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.Opis)
                        {
                            // Description fields use the same text setter as plain text fields.
                            polaWlasneAdv.UstawWartoscTypuTekst(nazwaPola, wartosc);
                        }
                        else if (definicjaPola.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.Data)
                        {
                            if (wartosc == null)
                            {
                                polaWlasneAdv.UstawWartoscTypuData(nazwaPola, null);
                            }
                            else
                            {
                                DateTime? data;
                                try
                                {
                                    // DateTimeConverter parses with culture-dependent rules, so
                                    // the accepted date formats follow the culture in effect.
                                    // Unparsable text throws, and the exception is rewrapped
                                    // below.
                                    DateTimeConverter dt = new DateTimeConverter();
                                    // The converter returns a boxed DateTime, which the as cast
                                    // turns into a DateTime?.
                                    data = dt.ConvertFromString(wartosc) as DateTime?;
                                }
                                catch (Exception ex)
                                {
                                    // Keeps the converter's own message in parentheses after the
                                    // offending value.
                                    throw new Exception("To pole własne przyjmuje datę, nie udało się skonwertować wartości \"" + wartosc + "\" na datę (" + ex.Message + ")");
                                }

                                polaWlasneAdv.UstawWartoscTypuData(nazwaPola, data);
                            }
                        }
                        else if (definicjaPola.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.LiczbaCalkowita)
                        {
                            if (wartosc == null)
                            {
                                polaWlasneAdv.UstawWartoscTypuLiczbaCalkowita(nazwaPola, null);
                            }
                            else
                            {
                                int liczba;
                                // int.TryParse rejects fractions and out-of-range numbers: "12.5"
                                // or "3000000000" fail, while "-7" passes.
                                if (int.TryParse(wartosc, out liczba))
                                {
                                    polaWlasneAdv.UstawWartoscTypuLiczbaCalkowita(nazwaPola, liczba);
                                }
                                else
                                {
                                    // Failed parsing raises an exception that the outer catch
                                    // turns into an error line.
                                    throw new Exception("To pole własne przyjmuje liczbę całkowitą, nie udało się skonwertować wartości \"" + wartosc + "\" na liczbę");
                                }
                            }
                        }
                        else if (definicjaPola.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.LiczbaRzeczywista)
                        {
                            if (wartosc == null)
                            {
                                polaWlasneAdv.UstawWartoscTypuLiczbaRzeczywista(nazwaPola, null);
                            }
                            else
                            {
                                decimal liczba;
                                // decimal.TryParse uses the current culture's decimal separator,
                                // so the same text can parse differently on machines with
                                // different settings.
                                if (decimal.TryParse(wartosc, out liczba))
                                {
                                    polaWlasneAdv.UstawWartoscTypuLiczbaRzeczywista(nazwaPola, liczba);
                                }
                                else
                                {
                                    // Same reporting as the integer case, with a message naming a
                                    // real number.
                                    throw new Exception("To pole własne przyjmuje liczbę rzeczywistą, nie udało się skonwertować wartości \"" + wartosc + "\" na liczbę rzeczywistą");
                                }
                            }
                        }
                        else if (definicjaPola.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.WartoscLogiczna)
                        {
                            if (wartosc == null)
                            {
                                polaWlasneAdv.UstawWartoscTypuLogicznego(nazwaPola, null);
                            }
                            else
                            {
                                // GetBoolValue returns a nullable result. A null result is treated
                                // as unrecognised text and raises the error listing the accepted
                                // words.
                                var wartoscLogiczna = GetBoolValue(wartosc, false);
                                if (wartoscLogiczna != null)
                                {
                                    // Only a recognised true or false value reaches the setter.
                                    polaWlasneAdv.UstawWartoscTypuLogicznego(nazwaPola, wartoscLogiczna.Value);
                                }
                                else
                                {
                                    throw new Exception("To pole własne przyjmuje wartość logiczną, nie udało się skonwertować wartości \"" + wartosc + "\" na wartość logiczną. Dopuszczalne wartości, to: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO");
                                }
                            }
                        }

                    }
                    else
                    {
                        // Reached when no definition in WyszukiwaczUstawienia.PolaAdv has exactly
                        // this name; the comparison is case-sensitive.
                        throw new Exception("Nie udało się wczytać pola zaawansowanego " + nazwaPola);
                    }
                }
                catch (Exception ex)
                {
                    // Each failed column adds one line, ending in "\n", naming the full parameter
                    // and the message. Earlier lines in Bledy are kept.
                    wynikOperacji.Bledy += "Błąd przy ustawianiu " + parametr + ": " + ex.Message + "\n";
                }
            }
            // koniec zaawansowanych 
        }
    }
}
