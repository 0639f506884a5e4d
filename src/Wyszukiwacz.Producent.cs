/*
 * Applies one spreadsheet cell to the producer data of a nexo product. The parameter name picks
 * which producer field is written, and the cell text is parsed or looked up to produce the value.
 * Producent-SymbolPodmiotu finds a Podmiot and attaches it to the product. Every other case edits
 * the object returned by asor.Dane.Producent() and records an error if it is null, so the symbol
 * column has to be applied first unless the product already has a producer. Problems with a value
 * are added as lines to wynikOperacji.Bledy instead of stopping the import, so the other cells of
 * the row are still processed.
 */
using InsERT.Moria.ModelDanych;
using System;
using System.Linq;
using InsERT.Moria.Asortymenty;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz {

        /// <summary>
        /// Ustawia dane producenta w nexo (bazujące na odczytanych z pliku xls komórkach).
        /// </summary>
        /// <param name="parametr">Parametr z mapy np. Producent-SymbolPodmiotu.</param>
        /// <param name="wartosc">Odczytana wartość komórki.</param>
        /// <param name="asor">Nexo'wy obiekt produktu.</param>
        /// <param name="wynikOperacji">Wynik operacji do zmiany/odczytania.</param>
        public static void PrzeszukajProducent(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji) {
            // A parameter name that matches no case leaves the product unchanged and records no
            // error. In every case an empty cell also leaves the field as it is, so a blank cell
            // never clears existing data.
            switch (parametr) {
                case "Producent-SymbolPodmiotu":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    {
                        // Spaces and dashes are removed only for the NIP comparison, so a cell
                        // "123-456-78-90" matches a NIP stored as "1234567890". The signature
                        // comparison below still uses the raw cell text.
                        string wartoscBezKresek = wartosc.Replace(" ", "").Replace("-", "");
                        // Matches either the full signature (case-insensitive) or the cleaned NIP
                        // and takes the first hit. If one subject's signature equals another
                        // subject's NIP, the outcome depends on the enumeration order.
                        Podmiot? producent = podmiotyManager.Dane.Wszystkie().Where(
                            p => p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() || p.NIP == wartoscBezKresek)
                            .FirstOrDefault();
                        if (producent != null) {
                            // Attaching the producer here is what makes asor.Dane.Producent()
                            // non-null for the later producer columns of the same product.
                            asor.Producent.Ustaw(producent);
                            break;
                        }
                        else {
                            // This lookup has no try/catch. Only the not-found outcome is turned
                            // into a recorded error; the lookup itself is not guarded.
                            wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-SymbolPodmiotu: Nie znaleziono takiego producenta w bazie nexo ({wartosc}).\n";
                            break;
                        }
                    }
                case "Producent-SymbolUKontrahenta":
                    // When the search key setting is SymbolProducenta, this column is ignored
                    // entirely and the producer's symbol is not overwritten from it.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.SymbolProducenta || string.IsNullOrEmpty(wartosc))
                        break;
                    try {
                        // A missing producer is reported by throwing into the local catch. The
                        // message ends up in Bledy with the column name prefixed, and processing
                        // continues with the next cell.
                        if (asor.Dane.Producent() is null) {
                            throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                        }
                        asor.Dane.Producent().Symbol = wartosc;
                    }
                    catch (Exception ex) {
                        wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-SymbolUKontrahenta: {ex.Message}\n";
                    }
                    break;
                case "Producent-NazwaUKontrahenta":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    try {
                        if (asor.Dane.Producent() is null) {
                            throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                        }
                        asor.Dane.Producent().Nazwa = wartosc;
                    }
                    catch (Exception ex) {
                        wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-NazwaUKontrahenta: {ex.Message}\n";
                    }
                    break;
                case "Producent-Ocena":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    try {
                        if (asor.Dane.Producent() is null) {
                            throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                        }
                        // Only the cell is trimmed; the stored Nazwa is not. A quality named
                        // "Dobra " in nexo would therefore not match the cell "Dobra".
                        var ocena = jakosciDostaw.Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == wartosc.Trim().ToLower()).FirstOrDefault();
                        if (ocena is not null) {
                            asor.Dane.Producent().JakoscDostawy = ocena;
                        }
                        else {
                            // An unknown quality name is reported as an error. The producer's
                            // existing JakoscDostawy is left untouched.
                            throw new Exception($"nie znaleziono jakości dostawy o nazwie [{wartosc}]. Należy dodać ją do nexo.");
                        }
                    }
                    catch (Exception ex) {
                        wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-Ocena: {ex.Message}\n";
                    }
                    break;
                case "Producent-TerminRealizacji":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    // The reset check runs before the number parse, so a reset marker clears
                    // SredniCzasDostawy to null instead of failing as a non-numeric value.
                    if (CzyWartoscDoResetowania(wartosc)) {
                        try {
                            if (asor.Dane.Producent() is null) {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                            asor.Dane.Producent().SredniCzasDostawy = null;
                        }
                        catch (Exception ex) {
                            wynikOperacji.Bledy += $"Błąd czyszczeniu pola Producent-TerminRealizacji: {ex.Message}\n";
                        }
                        break;
                    }
                    // Only whole numbers are accepted: "14" sets 14 days, while "14,5" or "14 dni"
                    // fail the parse and produce the read error below.
                    if (int.TryParse(wartosc, out int terminRealizacji)) {
                        try {
                            if (asor.Dane.Producent() is null) {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                            asor.Dane.Producent().SredniCzasDostawy = terminRealizacji;
                        }
                        catch (Exception ex) {
                            wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-TerminRealizacji: {ex.Message}\n";
                        }
                        break;
                    }
                    else {
                        wynikOperacji.Bledy += $"Błąd przy odczycie Producent-TerminRealizacji.\n";
                    }
                    break;
                case "Producent-Uwagi":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    try {
                        if (asor.Dane.Producent() is null) {
                            throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                        }
                        asor.Dane.Producent().Uwagi = wartosc;
                    }
                    catch (Exception ex) {
                        wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-Uwagi: {ex.Message}\n";
                    }
                    break;
                case "Producent-CenaDeklarowanaNetto":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    // The price text passes through CzyscCene before decimal.TryParse, which
                    // parses with the current culture.
                    wartosc = CzyscCene(wartosc);
                    if (decimal.TryParse(wartosc, out decimal cenaDeklarowanaNetto)) {
                        try {
                            if (asor.Dane.Producent() is null) {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                            asor.Dane.Producent().CenaDeklarowana = cenaDeklarowanaNetto;
                            // Net and gross prices share the CenaDeklarowana field, and only the
                            // CenaBrutto flag tells them apart. If both columns are filled,
                            // whichever is processed last wins.
                            asor.Dane.Producent().CenaBrutto = false;
                        }
                        catch (Exception ex) {
                            wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-CenaDeklarowanaNetto: {ex.Message}\n";
                        }
                        break;
                    }
                    else {
                        wynikOperacji.Bledy += $"Błąd przy odczycie Producent-CenaDeklarowanaNetto - wartość musi być liczbowa.\n";
                    }
                    break;
                case "Producent-CenaDeklarowanaBrutto":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    wartosc = CzyscCene(wartosc);
                    if (decimal.TryParse(wartosc, out decimal cenaDeklarowanaBrutto)) {
                        try {
                            if (asor.Dane.Producent() is null) {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                            asor.Dane.Producent().CenaDeklarowana = cenaDeklarowanaBrutto;
                            asor.Dane.Producent().CenaBrutto = true;
                        }
                        catch (Exception ex) {
                            wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-CenaDeklarowanaBrutto: {ex.Message}\n";
                        }
                        break;
                    }
                    else {
                        wynikOperacji.Bledy += $"Błąd przy odczycie Producent-CenaDeklarowanaBrutto - wartość musi być liczbowa.\n";
                    }
                    break;
                case "Producent-CenaDeklarowanaWaluta":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    try {
                        // The currency is looked up before the producer check. An unknown symbol
                        // is therefore reported as a currency error even when no producer is set.
                        Waluta? waluta = walutyManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == wartosc.ToLower()).FirstOrDefault();
                        if (waluta is not null) {
                            if (asor.Dane.Producent() is null) {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                            asor.Dane.Producent().WalutaCenyDeklarowanej = waluta;
                        }
                        else {
                            throw new Exception($"Nie znaleziono w nexo waluty o symbolu {wartosc}");
                        }
                    }
                    catch (Exception ex) {
                        wynikOperacji.Bledy += $"Błąd podczas ustawiania waluty ceny deklarowanej: {ex.Message}\n";
                    }
                    break;
                case "Producent-RodzajRabatu":
                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    try {
                        if (asor.Dane.Producent() is null) {
                            throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                        }
                        // The codes are compared exactly, so a lowercase "kc" or a code with
                        // surrounding spaces falls through to the error.
                        if (wartosc == "KC") {
                            asor.Dane.Producent().RodzajDeklarowanegoRabatu = 1;
                        }
                        else if (wartosc == "PC") {
                            asor.Dane.Producent().RodzajDeklarowanegoRabatu = 2;
                        }
                        else if (wartosc == "KW") {
                            asor.Dane.Producent().RodzajDeklarowanegoRabatu = 3;
                        }
                        else if (wartosc == "PW") {
                            asor.Dane.Producent().RodzajDeklarowanegoRabatu = 4;
                        }
                        else {
                            throw new Exception("Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)");
                        }
                    }
                    catch (Exception ex) {
                        wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-RodzajRabatu: {ex.Message}\n";
                    }
                    break;
                case "Producent-Rabat":
                    // Unlike the other cases, this one uses an if block instead of an early break.
                    // The effect is the same: an empty cell changes nothing.
                    if (!string.IsNullOrEmpty(wartosc)) {
                        wartosc = CzyscCene(wartosc);
                        if (decimal.TryParse(wartosc, out decimal rabat)) {
                            try {
                                if (asor.Dane.Producent() is null) {
                                    throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                                }
                                // A producer without a discount kind gets kind 2 before the value
                                // is stored. A Producent-RodzajRabatu column processed later will
                                // overwrite that default.
                                if (asor.Dane.Producent().RodzajDeklarowanegoRabatu == null) {
                                    asor.Dane.Producent().RodzajDeklarowanegoRabatu = 2;
                                }
                                // For kinds 2 and 4, a value above 1 is treated as a percentage:
                                // "15" becomes 0.15 and "7.5" becomes 0.075. Values of 1 or below,
                                // such as "0.2" or "1", are stored as they are, so a 1% discount
                                // cannot be entered as "1". Kinds 1 and 3 are never scaled. The
                                // result therefore depends on whether RodzajRabatu was applied
                                // before this column.
                                if (asor.Dane.Producent().RodzajDeklarowanegoRabatu == 2 || asor.Dane.Producent().RodzajDeklarowanegoRabatu == 4) {
                                    if (rabat > 1) {
                                        rabat /= 100;
                                    }
                                }
                                // The scaled discount value is assigned here. A non-numeric cell
                                // never reaches this line and is reported by the else branch
                                // instead.
                                asor.Dane.Producent().RabatDeklarowany = rabat;
                            }
                            catch (Exception ex) {
                                wynikOperacji.Bledy += $"Błąd podczas ustawiania Producent-Rabat: {ex.Message}\n";
                            }
                        }
                        else {
                            wynikOperacji.Bledy += $"Błąd przy odczycie Producent-Rabat - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
            }
        }

    }
}
