/*
 * Applies the supplier and customer columns of one imported sheet row to a product being built or
 * updated. Each method makes two passes. The first walks the row's cells, uses the column mapping
 * to pick which field each cell fills, and parses it. The second finds the business entity named
 * in the row, reuses or adds that entity's supplier or customer entry on the product, and writes
 * only the values that were actually given. Problems are added to the returned WynikOperacji.Bledy
 * text rather than raised, so a bad cell does not stop the rest of the row.
 */
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Waluty;
using InsERT.Mox.ObiektyBiznesowe;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        // DODAJ DOSTAWCĘ
        #region
        public static WynikOperacji Dodaj_DodajDostawce(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            // Collects the Dostawca-* cells of the row and applies them to the product's supplier
            // entry for the named entity. Every error, including a thrown one, ends up in
            // wy.Bledy.
            var wy = new WynikOperacji();
            // The symbol starts as null, so the "symbol without entity" check further down fires
            // only when a Dostawca-SymbolPodmiotu column exists and its cell is empty.
            string Dostawca_SymbolPodmiotu = null;
            string Dostawca_SymbolUKontrahenta = "";
            string Dostawca_NazwaUKontrahenta = null;
            string Dostawca_Ocena = null;
            string Dostawca_Uwagi = null;
            // A value of -1 means "not given". Only values greater than -1 are written later, so a
            // parsed -3 is silently ignored while -0.5 still passes.
            int Dostawca_TerminRealizacji = -1;
            decimal Dostawca_CenaDeklarowanaNetto = -1;
            decimal Dostawca_CenaDeklarowanaBrutto = -1;
            string Dostawca_CenaDeklarowanaWaluta = null;
            string Dostawca_RodzajRabatu = null;
            decimal Dostawca_Rabat = -1;

            try
            {
                // Cell i is matched to schemat[i], so schemat must hold at least as many entries
                // as the row has cells. Otherwise the indexer throws, and the outer catch turns
                // that into a single error line.
                for (int i = 0; i < dTableRow.ItemArray.Length; i++)
                {
                    // The mapping's chosen field, as text, decides which local variable a cell
                    // fills. Cells mapped to other fields are skipped here. If two columns map to
                    // the same field, the later one wins.
                    var field = schemat[i].schemat.WybranePole.ToString();

                    //symbol podmiotu
                    if (field.Equals("Dostawca-SymbolPodmiotu"))
                    {
                        Dostawca_SymbolPodmiotu = dTableRow.ItemArray[i].ToString();
                    }
                    //symbol u kontrahenta
                    else if (field.Equals("Dostawca-SymbolUKontrahenta"))
                    {
                        Dostawca_SymbolUKontrahenta = dTableRow.ItemArray[i].ToString();
                    }
                    //nazwa u kontrahenta
                    else if (field.Equals("Dostawca-NazwaUKontrahenta"))
                    {
                        Dostawca_NazwaUKontrahenta = dTableRow.ItemArray[i].ToString();
                    }
                    //uwagi
                    else if (field.Equals("Dostawca-Uwagi"))
                    {
                        Dostawca_Uwagi = dTableRow.ItemArray[i].ToString();
                    }
                    //termin realizacji
                    else if (field.Equals("Dostawca-TerminRealizacji"))
                    {
                        string term = dTableRow.ItemArray[i].ToString();
                        if (!string.IsNullOrEmpty(term))
                        {
                            // int.TryParse sets the out value to 0 on failure. The reset on the
                            // next line restores the -1 sentinel, so a bad cell is not written as
                            // a delivery time of 0.
                            if (!int.TryParse(term, out Dostawca_TerminRealizacji))
                            {
                                Dostawca_TerminRealizacji = -1;
                                wy.Bledy += "Błąd przy odczycie Dostawca-TerminRealizacji, wymagana wartość liczbowa całkowita.\n";
                            }
                        }
                    }
                    //cena deklarowana netto
                    else if (field.Equals("Dostawca-CenaDeklarowanaNetto"))
                    {
                        // The cell goes through CzyscCene before parsing. decimal.TryParse then
                        // reads it with the current culture's number format.
                        string cenaDekNet = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (!string.IsNullOrEmpty(cenaDekNet))
                        {
                            if (!decimal.TryParse(cenaDekNet, out Dostawca_CenaDeklarowanaNetto))
                            {
                                Dostawca_CenaDeklarowanaNetto = -1;
                                wy.Bledy += "Błąd przy odczycie Dostawca-CenaDeklarowanaNetto, wymagana wartość liczbowa.\n";
                            }
                        }
                    }
                    //cena deklarowana brutto
                    else if (field.Equals("Dostawca-CenaDeklarowanaBrutto"))
                    {
                        string cenaDekBru = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (!string.IsNullOrEmpty(cenaDekBru))
                        {
                            if (!decimal.TryParse(cenaDekBru, out Dostawca_CenaDeklarowanaBrutto))
                            {
                                Dostawca_CenaDeklarowanaBrutto = -1;
                                wy.Bledy += "Błąd przy odczycie Dostawca-CenaDeklarowanaBrutto, wymagana wartość liczbowa.\n";
                            }
                        }
                    }
                    //waluta ceny deklarowanej
                    else if (field.Equals("Dostawca-CenaDeklarowanaWaluta"))
                    {
                        Dostawca_CenaDeklarowanaWaluta = dTableRow.ItemArray[i].ToString();
                    }
                    //rodzaj rabatu
                    else if (field.Equals("Dostawca-RodzajRabatu"))
                    {
                        // The discount type is upper-cased and stripped of spaces, so " p c"
                        // becomes "PC". An invalid value is reported here but still kept, and it
                        // is reported a second time when the entry is filled.
                        Dostawca_RodzajRabatu = dTableRow.ItemArray[i].ToString().ToUpper().Replace(" ", "");
                        if (Dostawca_RodzajRabatu != "" && Dostawca_RodzajRabatu != "KC" && Dostawca_RodzajRabatu != "PC" && Dostawca_RodzajRabatu != "KW" && Dostawca_RodzajRabatu != "PW")
                        {
                            wy.Bledy += "Błąd przy polu Dostawca-RodzajRabatu, należ podać jedną z wartości: KC/PC/KW/PW.\n";
                        }
                    }
                    //rabat
                    else if (field.Equals("Dostawca-Rabat"))
                    {
                        // The discount is kept exactly as parsed here. Any percentage scaling
                        // happens only once the entry's discount type is known.
                        string rabat = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (!string.IsNullOrEmpty(rabat))
                        {
                            if (!decimal.TryParse(rabat, out Dostawca_Rabat))
                            {
                                Dostawca_Rabat = -1;
                                wy.Bledy += "Błąd przy odczycie Dostawca-Rabat, wymagana wartość liczbowa.\n";
                            }
                        }
                    }
                    //ocena dostawcy
                    else if (field.Equals("Dostawca-Ocena"))
                    {
                        // Only the rating is trimmed, because it must later match a delivery
                        // quality name exactly, apart from letter case.
                        Dostawca_Ocena = dTableRow.ItemArray[i].ToString().Trim();
                    }
                }
                //dodajemy dostawce do artykulu
                if (!string.IsNullOrWhiteSpace(Dostawca_SymbolPodmiotu))
                {
                    // The same text is also tried as a tax number with spaces and hyphens removed,
                    // so "123-456-78-90" is compared as "1234567890".
                    string DostNIP = Dostawca_SymbolPodmiotu.Replace(" ", "").Replace("-", "");                    
                    // An entity matches on its full signature, ignoring case, or on the cleaned
                    // tax number. If several match, the first one returned is used.
                    var podmiot = podmiotyManager.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == Dostawca_SymbolPodmiotu.ToLower()
                                                                                                 || p.NIP == DostNIP).FirstOrDefault();
                    if (podmiot != null)
                    {
                        // The product's existing entry for this entity is reused, so re-importing
                        // a row updates that entry instead of adding a duplicate.
                        var dostawca = asor.Dane.Dostawcy().Where(d => d.Podmiot.Id == podmiot.Id).FirstOrDefault();
                        if (dostawca is null)
                        {
                            dostawca = asor.Dostawcy.Dodaj(podmiot);
                        }
                        // When products are searched by supplier symbol, a stored product's symbol is
                        // left unchanged even if the sheet supplies one; a new product gets it.
                        if (!string.IsNullOrWhiteSpace(Dostawca_SymbolUKontrahenta) && (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy || asor.Dane.Id <= 0))
                        {
                            dostawca.Symbol = Dostawca_SymbolUKontrahenta;
                        }
                        // Blank cells never overwrite stored values. An empty name, note or rating
                        // leaves the entry as it was.
                        if (!string.IsNullOrWhiteSpace(Dostawca_NazwaUKontrahenta))
                        {
                            dostawca.Nazwa = Dostawca_NazwaUKontrahenta;
                        }
                        if (!string.IsNullOrWhiteSpace(Dostawca_Uwagi))
                        {
                            dostawca.Uwagi = Dostawca_Uwagi;
                        }
                        if (Dostawca_TerminRealizacji > -1)
                        {
                            dostawca.SredniCzasDostawy = Dostawca_TerminRealizacji;
                        }
                        // Net and gross are written in order, so when both cells are filled the
                        // gross price wins and CenaBrutto ends up true.
                        if (Dostawca_CenaDeklarowanaNetto > -1)
                        {
                            dostawca.CenaDeklarowana = Dostawca_CenaDeklarowanaNetto;
                            dostawca.CenaBrutto = false;
                        }
                        if (Dostawca_CenaDeklarowanaBrutto > -1)
                        {
                            dostawca.CenaDeklarowana = Dostawca_CenaDeklarowanaBrutto;
                            dostawca.CenaBrutto = true;
                        }
                        if (!string.IsNullOrWhiteSpace(Dostawca_CenaDeklarowanaWaluta))
                        {
                            try
                            {
                                // The currency is looked up by symbol, ignoring case. A missing
                                // currency is thrown and caught right here, so the error is
                                // recorded and the remaining fields are still applied.
                                var waluta = walutyManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == Dostawca_CenaDeklarowanaWaluta.ToLower()).FirstOrDefault();
                                if (waluta != null)
                                {
                                    dostawca.WalutaCenyDeklarowanej = waluta;
                                }
                                else
                                {
                                    throw new Exception("Nie znaleziono w nexo waluty o symbolu " + Dostawca_CenaDeklarowanaWaluta);
                                }
                            }
                            catch (Exception ex)
                            {
                                wy.Bledy += "Błąd podczas ustawiania waluty ceny deklarowanej: " + ex.Message + "\n";
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(Dostawca_RodzajRabatu))
                        {
                            // Each two-letter code maps to a numeric type: KC=1, PC=2, KW=3, PW=4.
                            if (Dostawca_RodzajRabatu == "KC")
                            {
                                dostawca.RodzajDeklarowanegoRabatu = 1;
                            }
                            else if (Dostawca_RodzajRabatu == "PC")
                            {
                                dostawca.RodzajDeklarowanegoRabatu = 2;
                            }
                            else if (Dostawca_RodzajRabatu == "KW")
                            {
                                dostawca.RodzajDeklarowanegoRabatu = 3;
                            }
                            else if (Dostawca_RodzajRabatu == "PW")
                            {
                                dostawca.RodzajDeklarowanegoRabatu = 4;
                            }
                            else
                            {
                                // Reached only for a code already reported during reading. The
                                // entry keeps whatever type it had before.
                                wy.Bledy += "Błąd podczas ustawiania Dostawca-RodzajRabatu: Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)";
                            }
                        }
                        if (Dostawca_Rabat > -1)
                        {
                            // Only when the entry has no type yet does the discount default to 2
                            // (PC). A type already stored on an existing entry is respected.
                            if (!dostawca.RodzajDeklarowanegoRabatu.HasValue)
                            {
                                dostawca.RodzajDeklarowanegoRabatu = 2;//domyslnie percentage
                            }
                            //dla rabatu procentowego wartość większa od 1 zamieniamy na dziesiętną, wykonując "/100"
                            if (dostawca.RodzajDeklarowanegoRabatu == 2 || dostawca.RodzajDeklarowanegoRabatu == 4)//percentage/% wartości
                            {
                                // For types 2 and 4, a value above 1 is read as a percent: 15
                                // becomes 0.15. Values of 1 or below are kept as given, so 0.15
                                // and 1 are not scaled. Types 1 and 3 are never scaled.
                                if (Dostawca_Rabat > 1)
                                {
                                    Dostawca_Rabat = Dostawca_Rabat / 100;
                                }
                            }
                            dostawca.RabatDeklarowany = Dostawca_Rabat;
                        }
                        if (!string.IsNullOrWhiteSpace(Dostawca_Ocena))
                        {
                            // The rating must match an existing delivery quality name, ignoring
                            // case. Unknown names are reported and are not created.
                            var jakosc = jakosciDostaw.Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == Dostawca_Ocena.ToLower()).FirstOrDefault();
                            if (jakosc != null)
                            {
                                dostawca.JakoscDostawy = jakosc;
                            }
                            else
                            {
                                wy.Bledy += "Błąd podczas ustawiania Dostawca-Ocena - nie znaleziono jakości dostawy o nazwie [" + Dostawca_Ocena + "]. Należy dodać ją do nexo.";
                            }
                        }
                    }
                    else
                    {
                        // No matching entity means nothing is written for the supplier. The
                        // exception goes to the outer catch with the "Błąd przy ustawianiu
                        // Dostawcy" prefix.
                        throw new Exception("Nie można ustawić Dostawcy " + Dostawca_SymbolPodmiotu + ", ponieważ podmiot o takim symbolu nie istnieje");
                    }
                }
                //nie podana sygnatura, ale podano symbol dostawcy a KluczWyszukiwania != SymbolDostawcy
                else if (Dostawca_SymbolPodmiotu == "" && Dostawca_SymbolUKontrahenta != "" && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy)
                {
                    // Reached when the entity cell is an exact empty string, a supplier symbol is
                    // given, and the search key is not the supplier symbol. Under that key the
                    // symbol alone is allowed, because it serves for finding the product.
                    throw new Exception("Aby ustawić symbol u dostawcy, należy podać również symbol podmiotu, który jest dostawcą (pole Dostawca-SymbolPodmiotu)");
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown after the entry was found leaves the fields already written
                // in place. Only the message is added here.
                wy.Bledy += "Błąd przy ustawianiu Dostawcy: " + ex.Message + "\n";
            }

            // The caller gets both the parse errors and the apply errors in this one result.
            return wy;
        }
        #endregion
        // DODAJ ODBIORCĘ
        #region
        public static WynikOperacji Dodaj_DodajOdbiorce(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            // Does the same for the Odbiorca-* cells and the product's customer entries. The flow
            // and the error handling mirror the supplier method, except for the initial values and
            // one condition.
            var wy = new WynikOperacji();
            // Unlike the supplier method, the strings start as "". This makes the "symbol without
            // entity" check apply even when no Odbiorca-SymbolPodmiotu column is mapped.
            string Odbiorca_SymbolPodmiotu = "";
            string Odbiorca_SymbolUKontrahenta = "";
            string Odbiorca_NazwaUKontrahenta = "";
            string Odbiorca_Ocena = "";
            string Odbiorca_Uwagi = "";
            int Odbiorca_TerminRealizacji = -1;
            decimal Odbiorca_CenaDeklarowanaNetto = -1;
            decimal Odbiorca_CenaDeklarowanaBrutto = -1;
            // The currency defaults to "PLN", so every found customer entry gets that currency
            // unless a mapped currency cell gives another symbol. An empty cell skips the currency
            // step altogether.
            string Odbiorca_CenaDeklarowanaWaluta = "PLN";
            string Odbiorca_RodzajRabatu = "";
            decimal Odbiorca_Rabat = -1;

            try
            {
                // Cells are matched to schemat by position, exactly as in the supplier loop, and
                // the same column count rule applies.
                for (int i = 0; i < dTableRow.ItemArray.Length; i++)
                {
                    var field = schemat[i].schemat.WybranePole.ToString();


                    //symbol podmiotu
                    if (field.Equals("Odbiorca-SymbolPodmiotu"))
                    {
                        Odbiorca_SymbolPodmiotu = dTableRow.ItemArray[i].ToString();
                    }
                    //symbol odbiorcy
                    else if (field.Equals("Odbiorca-SymbolUKontrahenta"))
                    {
                        Odbiorca_SymbolUKontrahenta = dTableRow.ItemArray[i].ToString();
                    }
                    //nazwa odbiorcy
                    else if (field.Equals("Odbiorca-NazwaUKontrahenta"))
                    {
                        Odbiorca_NazwaUKontrahenta = dTableRow.ItemArray[i].ToString();
                    }
                    //uwagi
                    else if (field.Equals("Odbiorca-Uwagi"))
                    {
                        Odbiorca_Uwagi = dTableRow.ItemArray[i].ToString();
                    }
                    //termin realizacji
                    else if (field.Equals("Odbiorca-TerminRealizacji"))
                    {
                        string term = dTableRow.ItemArray[i].ToString();
                        if (!string.IsNullOrEmpty(term))
                        {
                            // On failure TryParse leaves 0, which the next line replaces with the
                            // -1 "not given" sentinel.
                            if (!int.TryParse(term, out Odbiorca_TerminRealizacji))
                            {
                                Odbiorca_TerminRealizacji = -1;
                                wy.Bledy += "Błąd przy odczycie Odbiorca-TerminRealizacji, wymagana wartość liczbowa całkowita.\n";
                            }
                        }
                    }
                    //cena deklarowana netto
                    else if (field.Equals("Odbiorca-CenaDeklarowanaNetto"))
                    {
                        string cenaDekNet = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (!string.IsNullOrEmpty(cenaDekNet))
                        {
                            if (!decimal.TryParse(cenaDekNet, out Odbiorca_CenaDeklarowanaNetto))
                            {
                                Odbiorca_CenaDeklarowanaNetto = -1;
                                wy.Bledy += "Błąd przy odczycie Odbiorca-CenaDeklarowanaNetto, wymagana wartość liczbowa.\n";
                            }
                        }
                    }
                    //cena deklarowana brutto
                    else if (field.Equals("Odbiorca-CenaDeklarowanaBrutto"))
                    {
                        string cenaDekBru = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (!string.IsNullOrEmpty(cenaDekBru))
                        {
                            if (!decimal.TryParse(cenaDekBru, out Odbiorca_CenaDeklarowanaBrutto))
                            {
                                Odbiorca_CenaDeklarowanaBrutto = -1;
                                wy.Bledy += "Błąd przy odczycie Odbiorca-CenaDeklarowanaBrutto, wymagana wartość liczbowa.\n";
                            }
                        }
                    }
                    //waluta ceny deklarowanej
                    else if (field.Equals("Odbiorca-CenaDeklarowanaWaluta"))
                    {
                        Odbiorca_CenaDeklarowanaWaluta = dTableRow.ItemArray[i].ToString();
                    }
                    //rodzaj rabatu
                    else if (field.Equals("Odbiorca-RodzajRabatu"))
                    {
                        // Normalised like the supplier code: upper-cased with spaces removed. An
                        // invalid value is reported here and again when applied.
                        Odbiorca_RodzajRabatu = dTableRow.ItemArray[i].ToString().ToUpper().Replace(" ", "");
                        if (Odbiorca_RodzajRabatu != "" && Odbiorca_RodzajRabatu != "KC" && Odbiorca_RodzajRabatu != "PC" && Odbiorca_RodzajRabatu != "KW" && Odbiorca_RodzajRabatu != "PW")
                        {
                            wy.Bledy += "Błąd przy polu Odbiorca-RodzajRabatu, należ podać jedną z wartości: KC/PC/KW/PW.\n";
                        }
                    }
                    //rabat
                    else if (field.Equals("Odbiorca-Rabat"))
                    {
                        string rabat = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (!string.IsNullOrEmpty(rabat))
                        {
                            if (!decimal.TryParse(rabat, out Odbiorca_Rabat))
                            {
                                Odbiorca_Rabat = -1;
                                wy.Bledy += "Błąd przy odczycie Odbiorca-Rabat, wymagana wartość liczbowa.\n";
                            }
                        }
                    }
                    //ocena odbiorcy
                    else if (field.Equals("Odbiorca-Ocena"))
                    {
                        Odbiorca_Ocena = dTableRow.ItemArray[i].ToString().Trim();
                    }
                }

                // The entity text doubles as a full signature or a tax number, with the same
                // matching rules as for suppliers.
                if (!string.IsNullOrWhiteSpace(Odbiorca_SymbolPodmiotu))
                {
                    string OdbNIP = Odbiorca_SymbolPodmiotu.Replace(" ", "").Replace("-", "");
                    var podmiot = podmiotyManager.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == Odbiorca_SymbolPodmiotu.ToLower() 
                                                                                                 || p.NIP == OdbNIP).FirstOrDefault();
                    if (podmiot != null)
                    {
                        // The existing customer entry for the entity is reused. A new one is added
                        // only when the product has none.
                        var odbiorca = asor.Dane.Odbiorcy().Where(d => d.Podmiot.Id == podmiot.Id).FirstOrDefault();
                        if (odbiorca is null)
                        {
                            odbiorca = asor.Odbiorcy.Dodaj(podmiot);
                        }
                        // The same search-key rule as for suppliers applies here: with
                        // EKluczWyszukiwania.SymbolDostawcy a stored product's customer symbol is left
                        // unchanged.
                        if (!string.IsNullOrWhiteSpace(Odbiorca_SymbolUKontrahenta) && (WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy || asor.Dane.Id <= 0))
                        {
                            odbiorca.Symbol = Odbiorca_SymbolUKontrahenta;
                        }
                        // As for suppliers, only non-blank text fields overwrite the stored
                        // values.
                        if (!string.IsNullOrWhiteSpace(Odbiorca_NazwaUKontrahenta))
                        {
                            odbiorca.Nazwa = Odbiorca_NazwaUKontrahenta;
                        }
                        if (!string.IsNullOrWhiteSpace(Odbiorca_Uwagi))
                        {
                            odbiorca.Uwagi = Odbiorca_Uwagi;
                        }
                        if (Odbiorca_TerminRealizacji > -1)
                        {
                            odbiorca.SredniCzasDostawy = Odbiorca_TerminRealizacji;
                        }
                        // When both net and gross are filled, the gross value, written second, is
                        // the one kept.
                        if (Odbiorca_CenaDeklarowanaNetto > -1)
                        {
                            odbiorca.CenaDeklarowana = Odbiorca_CenaDeklarowanaNetto;
                            odbiorca.CenaBrutto = false;
                        }
                        if (Odbiorca_CenaDeklarowanaBrutto > -1)
                        {
                            odbiorca.CenaDeklarowana = Odbiorca_CenaDeklarowanaBrutto;
                            odbiorca.CenaBrutto = true;
                        }
                        if (!string.IsNullOrWhiteSpace(Odbiorca_CenaDeklarowanaWaluta))
                        {
                            try
                            {
                                // With the "PLN" default this lookup also runs for rows without a
                                // currency column. A failure is recorded locally without stopping
                                // the remaining fields.
                                var waluta = walutyManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == Odbiorca_CenaDeklarowanaWaluta.ToLower()).FirstOrDefault();
                                if (waluta != null)
                                {
                                    odbiorca.WalutaCenyDeklarowanej = waluta;
                                }
                                else
                                {
                                    throw new Exception("Nie znaleziono w nexo waluty o symbolu " + Odbiorca_CenaDeklarowanaWaluta);
                                }
                            }
                            catch (Exception ex)
                            {
                                wy.Bledy += "Błąd podczas ustawiania waluty ceny deklarowanej: " + ex.Message + "\n";
                            }
                        }
                        // The blank check here is an exact "" comparison. That is enough because
                        // the value was already stripped of spaces when read.
                        if (Odbiorca_RodzajRabatu != "")
                        {
                            if (Odbiorca_RodzajRabatu == "KC")
                            {
                                odbiorca.RodzajDeklarowanegoRabatu = 1;
                            }
                            else if (Odbiorca_RodzajRabatu == "PC")
                            {
                                odbiorca.RodzajDeklarowanegoRabatu = 2;
                            }
                            else if (Odbiorca_RodzajRabatu == "KW")
                            {
                                odbiorca.RodzajDeklarowanegoRabatu = 3;
                            }
                            else if (Odbiorca_RodzajRabatu == "PW")
                            {
                                odbiorca.RodzajDeklarowanegoRabatu = 4;
                            }
                            else
                            {
                                wy.Bledy += "Błąd podczas ustawiania Odbiorca-RodzajRabatu: Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)";
                            }
                        }
                        // The type defaults to 2 (PC) only when none is set; as for suppliers, a
                        // percentage over 1 is divided by 100.
                        if (Odbiorca_Rabat > -1)
                        {
                            if (!odbiorca.RodzajDeklarowanegoRabatu.HasValue)
                            {
                                odbiorca.RodzajDeklarowanegoRabatu = 2;//domyslnie percentage
                            }
                            // Example: type PW with a cell of 12.5 stores 0.125. Type KW with 12.5
                            // stores 12.5.
                            if ((odbiorca.RodzajDeklarowanegoRabatu == 2 || odbiorca.RodzajDeklarowanegoRabatu == 4) && Odbiorca_Rabat > 1)
                                Odbiorca_Rabat = Odbiorca_Rabat / 100;
                            odbiorca.RabatDeklarowany = Odbiorca_Rabat;
                        }
                        if (!string.IsNullOrWhiteSpace(Odbiorca_Ocena))
                        {
                            // The customer rating uses the same delivery quality list and the same
                            // case-insensitive name match as the supplier rating.
                            var jakosc = jakosciDostaw.Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == Odbiorca_Ocena.ToLower()).FirstOrDefault();
                            if (jakosc != null)
                            {
                                odbiorca.JakoscDostawy = jakosc;
                            }
                            else
                            {
                                wy.Bledy += "Błąd podczas ustawiania Odbiorca-Ocena - nie znaleziono jakości dostawy o nazwie [" + Odbiorca_Ocena + "]. Należy dodać ją do nexo.";
                            }
                        }
                    }
                    else
                    {
                        // An unknown entity stops the customer part of the row. The outer catch
                        // records it with the "Błąd przy ustawianiu Odbiorcy" prefix.
                        throw new Exception("Nie można ustawić Odbriocy " + Odbiorca_SymbolPodmiotu + ", ponieważ podmiot o takim symbolu nie istnieje");
                    }
                }
                //nie podana sygnatura, ale podano symbol odbiorcy a KluczWyszukiwania != SymbolDostawcy
                else if (Odbiorca_SymbolPodmiotu == "" && Odbiorca_SymbolUKontrahenta != "" && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy)
                {
                    // Raised when a customer symbol is given without an entity and the search key
                    // is not the supplier symbol. That key is the same one that guards the symbol
                    // write above.
                    throw new Exception("Aby ustawić symbol u odbiorcy, należy podać również symbol podmiotu, który jest dostawcą (pole Odbiorca-SymbolPodmiotu)");
                }
            }
            catch (Exception ex)
            {
                // As with suppliers, fields written before an exception stay on the entry.
                wy.Bledy += "Błąd przy ustawianiu Odbiorcy: " + ex.Message + "\n";
            }

            // The result holds only error text. The changes themselves are made on the product
            // passed in.
            return wy;
        }
        #endregion
    }
}
