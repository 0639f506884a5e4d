/*
 * Reads one imported spreadsheet row, whose columns match the schema list by position, and applies
 * it to a product. The code can set an additional unit of measure with its converter, barcode,
 * returnable packaging, fiscal-device settings, masses and sizes. It can also add an attachment
 * from a local path or an http(s) address to the attachment library, and it can record the chosen
 * stock warehouse. Both Dodaj_ methods gather cell values in a first loop and apply them
 * afterwards. They report problems by appending text to WynikOperacji.Bledy instead of throwing to
 * the caller. The unit method changes the passed product only in memory, though it may save a new
 * unit to the unit dictionary. The attachment method saves a library entry itself.
 * UstalWybranyMagazynStanow only sets the shared static field WybranyMagazyn.
 */
using GenericParsing;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.BibliotekaDokumentow;
using InsERT.Moria.BibliotekaZalacznikow;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        //Dodaje dodatkową jednostkę miary (ale nie zapisuje - towar zapisuje wywołujący)
        public static WynikOperacji Dodaj_DodatkowaJm(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            // Problems with single columns are added as messages and processing goes on, so a
            // result can carry errors while the unit is still added.
            WynikOperacji wynikOperacji = new WynikOperacji();
            // The converter defaults to 1. The flag below records whether the row really gave a
            // valid converter, so the default is never mistaken for one taken from the file.
            decimal przelicznikJm = 1;
            bool czyPrzelicznikJm = false;
            string dodatkowaJednostkaMiaryNazwa = "";
            string dodJmKK = "";
            string doJm = "";
            // This is tri-state: null means the column was absent or its value was not recognised,
            // and in that case the device sync setting is left untouched.
            bool? syncUF = null;
            string nazwaUF = "";
            // -1 means no PLU was given, and PLU is applied only when it is above -1. A parsed
            // cell of "-5" is therefore read without error but never assigned.
            int PLU = -1;
            // For these nullable values, null means not given or not parsable, so the unit's
            // existing value is kept.
            decimal? MasaBrutto = null;
            decimal? masaNetto = null;
            decimal? Objetosc = null;
            decimal? Szerokosc = null;
            decimal? Wysokosc = null;
            decimal? Dlugosc = null;
            string masaBruttoJm = "";
            string masaNettoJm = "";
            string opakowaniezwrotne = "";
            // Column i of the row is read with schema entry i, so the schema needs at least as
            // many entries as the row has cells. Columns with other field names are ignored. If a
            // field appears twice, the later column wins.
            for (int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                // The field name is compared exactly, including case and Polish diacritics, so
                // every name below must match the schema text character for character.
                string wybranePoleAsortymentu = schemat[i].schemat.WybranePole.ToString();
                if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary"))
                {
                    dodatkowaJednostkaMiaryNazwa = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-Przelicznik"))
                {
                    // An empty cell leaves the converter at 1 and the flag false, so no converter
                    // is applied later.
                    if (dTableRow.ItemArray[i].ToString() == "")
                    {
                        wynikOperacji.Bledy += "Puste pole DodatkowaJmPrzelicznik.\n ";
                    }
                    else if (!decimal.TryParse(dTableRow.ItemArray[i].ToString(), out przelicznikJm))
                    {
                        // An invalid converter is not used; the default 1 stays.
                        przelicznikJm = 1;
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJmPrzelicznik.\n ";
                    }
                    else
                    {
                        // Only this branch marks the converter as given. This decides both the
                        // converter update for an existing unit and the warning when no parent
                        // unit column is used.
                        czyPrzelicznikJm = true;
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-DoJednostki"))
                {
                    doJm = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-OpakowanieZwrotne"))
                {
                    opakowaniezwrotne = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-MasaBruttoJm"))
                {
                    masaBruttoJm = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-MasaNettoJm"))
                {
                    masaNettoJm = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-KodKreskowy"))
                {
                    dodJmKK = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-WysyłajDoUF"))
                {
                    // Unrecognised text gives null, which adds the message listing the accepted
                    // words and leaves syncUF null.
                    bool? temp = GetBoolValue(dTableRow.ItemArray[i].ToString(), false);
                    if (temp != null)
                    {
                        syncUF = temp.Value;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błędna wartość pola " + wybranePoleAsortymentu + " - musi być: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO.\n  ";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-NazwaDlaUF"))
                {
                    nazwaUF = dTableRow.ItemArray[i].ToString();
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-KodPLU"))
                {
                    // An empty PLU cell also fails int.TryParse, so a present but blank PLU column
                    // adds an error message.
                    string PLUstr = dTableRow.ItemArray[i].ToString();
                    if (int.TryParse(PLUstr, out int PLUdobre))
                    {
                        PLU = PLUdobre;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-KodPLU.\n";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-MasaBrutto"))
                {
                    // decimal.TryParse without a culture uses the current culture, so whether
                    // "2,5" or "2.5" parses depends on the machine. A blank cell adds an error and
                    // the mass stays null. The same holds for the net mass and the size columns
                    // below.
                    string mb = dTableRow.ItemArray[i].ToString();
                    if (decimal.TryParse(mb, out decimal mbb))
                    {
                        MasaBrutto = mbb;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-MasaBrutto.\n";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-MasaNetto"))
                {
                    string mn = dTableRow.ItemArray[i].ToString();
                    if (decimal.TryParse(mn, out decimal mnn))
                    {
                        masaNetto = mnn;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-MasaNetto.\n";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-Objętość"))
                {
                    string mo = dTableRow.ItemArray[i].ToString();
                    if (decimal.TryParse(mo, out decimal moo))
                    {
                        Objetosc = moo;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-Objętość.\n";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-Szerokość"))
                {
                    string ms = dTableRow.ItemArray[i].ToString();
                    if (decimal.TryParse(ms, out decimal mss))
                    {
                        Szerokosc = mss;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-Szerokość.\n";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-Wysokość"))
                {
                    string mw = dTableRow.ItemArray[i].ToString();
                    if (decimal.TryParse(mw, out decimal mww))
                    {
                        Wysokosc = mww;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-Wysokość.\n";
                    }
                }
                else if (wybranePoleAsortymentu.Equals("DodatkowaJednostkaMiary-Długość"))
                {
                    string md = dTableRow.ItemArray[i].ToString();
                    if (decimal.TryParse(md, out decimal mdd))
                    {
                        Dlugosc = mdd;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiary-Długość.\n";
                    }
                }
            }
            // Without a unit name the method returns null, not an empty result, so callers must
            // handle null. Parse messages gathered above are dropped in this case.
            if (string.IsNullOrWhiteSpace(dodatkowaJednostkaMiaryNazwa))
                return null;
            // When no existing unit is found, a new one is created in the unit dictionary below.
            JednostkaMiary? szukanaJM = ZnajdzJm(dodatkowaJednostkaMiaryNazwa);
            try
            {
                if (szukanaJM == null)
                {
                    // The new unit takes the cell text as both symbol and name. It is saved at
                    // once, separately from the product, so it stays in the dictionary even if the
                    // product is never saved.
                    using (IJednostkaMiary dodatkowaJmDoDodania = managerJednostekMiar.Utworz())
                    {
                        dodatkowaJmDoDodania.Dane.Symbol = dodatkowaJednostkaMiaryNazwa;
                        dodatkowaJmDoDodania.Dane.Nazwa = dodatkowaJednostkaMiaryNazwa;
                        if (!dodatkowaJmDoDodania.Zapisz())
                        {
                            dodatkowaJmDoDodania.WypiszBledy();
                            // The thrown exception is caught by the outer catch, so its text ends
                            // up in Bledy and not with the caller.
                            throw new SystemException("Nie udało się dodać jednostki dodatkowej " + dodatkowaJednostkaMiaryNazwa + ": " + Rozszerzenia.getBledy() + ".\n");
                        }
                        // After saving, the unit is read back from the data set by its new Id,
                        // because the entity type, not the business object, is needed to attach it
                        // to the product.
                        szukanaJM = managerJednostekMiar.Dane.Wszystkie().Where(x => x.Id == dodatkowaJmDoDodania.Dane.Id).FirstOrDefault();
                    }
                }
                if (szukanaJM == null)
                    throw new Exception("Nie udało się dodanie dodatkowej jm \"" + dodatkowaJednostkaMiaryNazwa + "\"");
                JednostkaMiaryAsortymentu jmAsortymentu = null;
                if (!string.IsNullOrWhiteSpace(doJm))
                {
                    // The parent unit is matched case-insensitively by symbol or by name, skipping
                    // units in the recycle bin, and the first match is used.
                    JednostkaMiary nadrzedna = managerJednostekMiar.Dane.Wszystkie().Where(x => x.IsInRecycleBin == false && (x.Symbol.ToLower() == doJm.ToLower() || x.Nazwa.ToLower() == doJm.ToLower())).FirstOrDefault();
                    if (nadrzedna != null)
                    {
                        // A unit the product already has is found here and changed instead of
                        // being added a second time.
                        jmAsortymentu = asor.JednostkiMiary.ZnajdzJednostkeMiary(szukanaJM);
                        if (jmAsortymentu == null)
                        {
                            // Passes 1 and the converter. With a converter of 12, the value later
                            // edited as LiczbaJednostkiNadrzednej is 12. With no converter, it is
                            // 1.
                            jmAsortymentu = asor.JednostkiMiary.DodajJednostkeMiary(szukanaJM, nadrzedna, 1, przelicznikJm);
                        }
                        else
                        {
                            // For a unit the product already has, only the first converter's count
                            // is changed, and only when the row gives a converter; its parent unit
                            // is left as it was. First() throws if the unit has no converter, and
                            // the outer catch reports that.
                            if (czyPrzelicznikJm)
                                jmAsortymentu.PrzelicznikJednostkiPodrzednej.First().LiczbaJednostkiNadrzednej = przelicznikJm;
                        }
                    }
                    else throw new Exception("Nie znaleziono jednostki \"" + doJm + "\", dlatego nie można było przypisać jednostki dodatkowej");
                }
                else
                {
                    // Without a parent-unit column, the unit is tied to the product's base unit
                    // and no converter is passed.
                    jmAsortymentu = asor.JednostkiMiary.ZnajdzJednostkeMiary(szukanaJM);
                    if (jmAsortymentu == null)
                    {
                        jmAsortymentu = asor.JednostkiMiary.DodajJednostkeMiary(szukanaJM, asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary());
                    }
                    if (czyPrzelicznikJm)
                    {
                        // A converter given here has no effect, so the row gets a message that
                        // points to the missing column.
                        wynikOperacji.Bledy += "Pominięto DodatkowaJednostkaMiary-Przelicznik: przelicznik działa tylko razem z polem DodatkowaJednostkaMiary-DoJednostki. Dodaj do schematu kolumnę DodatkowaJednostkaMiary-DoJednostki z symbolem jednostki, do której przeliczasz (zwykle jednostka podstawowa, np. szt).\n";
                    }
                }
                // All remaining settings are applied to the unit found or added above.
                if (jmAsortymentu != null)
                {
                    if (!string.IsNullOrWhiteSpace(dodJmKK))
                    {
                        // The barcode is matched exactly among this unit's codes. An existing code
                        // is reused rather than duplicated, and either way it becomes the unit's
                        // main barcode.
                        KodKreskowy kk = jmAsortymentu.KodyKreskowe.Where(x => x.Kod == dodJmKK).FirstOrDefault();
                        if (kk == null)
                        {
                            kk = new KodKreskowy();
                            kk.Kod = dodJmKK;
                            jmAsortymentu.KodyKreskowe.Add(kk);
                        }
                        jmAsortymentu.PodstawowyKodKreskowy = kk;
                    }
                    if (!string.IsNullOrWhiteSpace(opakowaniezwrotne))
                    {
                        // The packaging is looked up by symbol and must be of a packaging kind.
                        // Otherwise only a message is added and the unit's packaging is left as it
                        // was.
                        Asortyment? szukany_opakowZwrotne = managerAsortymentow.Dane.WyszukajPoSymbolu(opakowaniezwrotne);
                        if (szukany_opakowZwrotne == null)
                            wynikOperacji.Bledy += "Błąd przy polu DodatkowaJednostkaMiary-OpakowanieZwrotne: nie znaleziono asortymentu o symbolu \"" + opakowaniezwrotne + "\".\n";
                        else if (!szukany_opakowZwrotne.Rodzaj.CzyOpakowanie())
                            wynikOperacji.Bledy += "Błąd przy polu DodatkowaJednostkaMiary-OpakowanieZwrotne: Asortyment \"" + opakowaniezwrotne + "\" nie jest opakowaniem.\n";
                        else
                            jmAsortymentu.OpakowanieZwrotne = szukany_opakowZwrotne;
                    }
                    // Assigned only when the column gave a value, like the unit's other values.
                    if (syncUF.HasValue)
                    {
                        jmAsortymentu.SynchronizujZUrzadzeniem = syncUF.Value;
                    }
                    // The check is only against "", so a name made of spaces is still assigned.
                    if (nazwaUF != "")
                    {
                        jmAsortymentu.NazwaAsortymentuDlaUrzadzeniaFiskalnego = nazwaUF;
                    }
                    if (PLU > -1)
                    {
                        jmAsortymentu.KodPLU = PLU;
                    }
                    // Gross mass is written before net mass is compared with it, so the order
                    // matters. If gross and net are both 2.0, the second check sees equal values
                    // and leaves the flag alone. If net is 2.3, the flag is cleared. The flag is
                    // only ever cleared here, never set to true.
                    if (MasaBrutto.HasValue)
                    {
                        if (jmAsortymentu.MasaNetto != MasaBrutto)
                        {
                            jmAsortymentu.MasaNettoTakaSamaJakBrutto = false;
                        }
                        jmAsortymentu.Masa = MasaBrutto;
                    }
                    if (masaNetto.HasValue)
                    {
                        if (jmAsortymentu.Masa != masaNetto)
                        {
                            jmAsortymentu.MasaNettoTakaSamaJakBrutto = false;
                        }
                        jmAsortymentu.MasaNetto = masaNetto;
                    }
                    // Volume and sizes are stored as given, with no unit conversion.
                    if (Objetosc.HasValue)
                    {
                        jmAsortymentu.Objetosc = Objetosc;
                    }
                    if (Szerokosc.HasValue)
                    {
                        jmAsortymentu.RozmiarSzerokosc = Szerokosc;
                    }
                    if (Wysokosc.HasValue)
                    {
                        jmAsortymentu.RozmiarWysokosc = Wysokosc;
                    }
                    if (Dlugosc.HasValue)
                    {
                        jmAsortymentu.RozmiarDlugosc = Dlugosc;
                    }
                    // Each mass unit has its own try, so a failed lookup only adds a message and
                    // does not skip the net mass unit or abort the unit.
                    if (!string.IsNullOrWhiteSpace(masaBruttoJm))
                    {
                        try
                        {
                            // The same lookup as for the additional unit name. A null result adds
                            // a message rather than creating a unit.
                            JednostkaMiary? jm = ZnajdzJm(masaBruttoJm);
                            if (jm != null)
                            {
                                jmAsortymentu.JednostkaMiaryMasy = jm;
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Błąd przy DodatkowaJednostkaMiary-MasaBruttoJm: w nexo nie istnieje jednostka masy o symbolu " + masaBruttoJm + ".\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd podczas ustawiania DodatkowaJednostkaMiary-MasaBruttoJm: " + ex.Message + "\n";
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(masaNettoJm))
                    {
                        try
                        {
                            JednostkaMiary? jm = ZnajdzJm(masaNettoJm);
                            if (jm != null)
                            {
                                jmAsortymentu.JednostkaMiaryMasyNetto = jm;
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Błąd przy DodatkowaJednostkaMiary-MasaNettoJm: w nexo nie istnieje jednostka masy o symbolu " + masaNettoJm + ".\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd podczas ustawiania DodatkowaJednostkaMiary-MasaNettoJm: " + ex.Message + "\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures in creating or finding units, including First() on a unit
                // without a converter. Changes already made to asor before the throw stay in
                // place.
                wynikOperacji.Bledy += ex.Message + "\n";
            }
            return wynikOperacji;
        }

        //Dodaje link(opis, kategoria, nazwa)
        public static WynikOperacji Dodaj_DodajZalacznik(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            // Problems are returned as messages, and an empty result means either success or no
            // link column.
            WynikOperacji wynikOperacji = new WynikOperacji();
            string? Link = "";
            string? Nazwa = "";
            string? Opis = "";
            string? Kategoria = "";
            // True once Link points to a downloaded temporary file, which must then be deleted
            // both after saving and in the catch.
            bool czyPobranyPoHttps = false;

            try
            {

                // The positional read sits inside the try, so a schema shorter than the row is
                // reported through the catch instead of escaping.
                for (int i = 0; i < dTableRow.ItemArray.Length; i++)
                {
                    string wybranePole = schemat[i].schemat.WybranePole.ToString();
                    if (wybranePole.Equals("Załącznik-Link")) Link = dTableRow.ItemArray[i].ToString();
                    else if (wybranePole.Equals("Załącznik-Nazwa")) Nazwa = dTableRow.ItemArray[i].ToString();
                    else if (wybranePole.Equals("Załącznik-Opis")) Opis = dTableRow.ItemArray[i].ToString();
                    else if (wybranePole.Equals("Załącznik-Kategoria")) Kategoria = dTableRow.ItemArray[i].ToString();
                }

                // An empty link means the row has no attachment and nothing is done.
                if (!string.IsNullOrEmpty(Link))
                {
                    // A product not yet stored (Id 0) cannot be linked, so attachments only work
                    // when an existing product is updated.
                    if (asor.Dane == null || asor.Dane.Id == 0) throw new Exception("Załączniki można dodać tylko podczas aktualizacji towaru");

                    // The scheme check ignores case. Any other text is treated as a local file
                    // path.
                    if (Link.ToLower().StartsWith("http://") || Link.ToLower().StartsWith("https://"))
                    {
                        using (WebClient wc = new WebClient())
                        {
                            // A GUID makes the temporary name unique. Only the four image suffixes
                            // get an extension: an address ending in ".PNG" gets ".png" after
                            // lowercasing, and other files get none.
                            string tempPath = Path.GetTempPath() + Guid.NewGuid().ToString();
                            //Jeśli da się wykryć typ załącznika po nazwie strony, nadaj mu typ
                            if (Link.ToLower().EndsWith(".jpg")) tempPath += ".jpg";
                            if (Link.ToLower().EndsWith(".jpeg")) tempPath += ".jpeg";
                            if (Link.ToLower().EndsWith(".png")) tempPath += ".png";
                            if (Link.ToLower().EndsWith(".bmp")) tempPath += ".bmp";
                            try
                            {
                                // A download failure is rethrown with a prefix. The flag is still
                                // false then, so the catch deletes nothing.
                                wc.DownloadFile(Link, tempPath);
                                // From here on Link is the temp path. With Załącznik-Nazwa empty,
                                // the name searched and stored is the file name from the address,
                                // so a second import finds the entry made by the first.
                                if (string.IsNullOrEmpty(Nazwa)) Nazwa = Path.GetFileNameWithoutExtension(new Uri(Link).AbsolutePath);
                                // The downloaded file is used from here on exactly like a local
                                // file.
                                Link = tempPath;
                                czyPobranyPoHttps = true;
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Błąd pobierania załącznika: " + ex.Message);
                            }
                        }
                    }
                    // File.Exists is false both for a missing file and for one that cannot be
                    // accessed, which the message below reflects.
                    if (File.Exists(Link))
                    {
                        //Sprawdź czy nie ma w Bibliotece załączników tego pliku (wyszukiwanie po nazwie)
                        string nazwaDoSzukania = string.IsNullOrEmpty(Nazwa) ? Path.GetFileNameWithoutExtension(Link) : Nazwa;
                        // Decides whether a new library entry is created after the lookup.
                        bool znalezionoWBibliotece = false;
                        try
                        {
                            // An existing entry is matched by exact name, and the first match
                            // gains a link to the product instead of a second copy of the file. If
                            // the lookup throws, a message is added and a new entry is created
                            // because the flag stays false.
                            var szukany = biblioteka.Dane.Wszystkie().FirstOrDefault(x => x.Nazwa == nazwaDoSzukania);
                            if (szukany != null)
                            {
                                using (var zawBib = biblioteka.Znajdz(szukany))
                                {
                                    if (zawBib != null)
                                    {
                                        //Dodaj powiązanie z załącznikiem
                                        znalezionoWBibliotece = true;
                                        // The flag is set before saving, so a failed save of an
                                        // existing entry adds a message but does not fall back to
                                        // creating a new one.
                                        zawBib.DodajPowiazanie(asor.Dane);
                                        if (!zawBib.Zapisz())
                                        {
                                            zawBib.WypiszBledy();
                                            wynikOperacji.Bledy += "Błąd zapisu załącznika: " + Rozszerzenia.getBledy() + "\n";
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Błąd podczas przypisywania załącznika: " + ex.Message + "\n";
                        }
                        if (!znalezionoWBibliotece)
                        {
                            // The new entry loads the file, links the product and takes the name
                            // and description only when they are given.
                            using (var zawBib = biblioteka.Utworz())
                            {
                                //dodaj powiązanie do asor
                                zawBib.Wczytaj(Link);
                                zawBib.DodajPowiazanie(asor.Dane);
                                if (!string.IsNullOrEmpty(Nazwa))
                                {
                                    zawBib.Dane.Nazwa = Nazwa;
                                }
                                if (!string.IsNullOrEmpty(Opis))
                                {
                                    zawBib.Dane.Opis = Opis;
                                }
                                //Ustaw kategorię załącznika w bibliotece
                                if (!string.IsNullOrEmpty(Kategoria))
                                {
                                    // The category is matched by name, ignoring case. An unknown
                                    // category only adds a warning and the entry is still saved
                                    // without it.
                                    var szukanaKat = kategorieManager.Dane.Wszystkie().FirstOrDefault(x => x.Nazwa.ToLower() == Kategoria.ToLower());
                                    if (szukanaKat != null)
                                    {
                                        zawBib.Dane.Kategoria = szukanaKat;
                                    }
                                    else
                                        wynikOperacji.Bledy += "Ostrzeżenie przy zapisie załącznika: Nie znaleziono kategorii o nazwie \"" + Kategoria + "\" - należy dodać ją w nexo\n";
                                }
                                if (!zawBib.Zapisz())
                                {
                                    zawBib.WypiszBledy();
                                    wynikOperacji.Bledy += "Błąd zapisu załącznika: " + Rozszerzenia.getBledy() + "\n";
                                }
                            }
                        }
                        // The temporary copy is deleted only after the library entry has loaded
                        // and saved it.
                        if (czyPobranyPoHttps)
                        {
                            File.Delete(Link);
                        }
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Nie dodano załącznika - nie znaleziono pliku (lub brak dostępu): \"" + Link + "\"" + "\n";
                    }
                }
            }
            catch (Exception ex)
            {
                // The downloaded temp copy is deleted here too.
                if (czyPobranyPoHttps) try { File.Delete(Link); } catch (Exception) { }
                // The inner exception's text is appended when present, since the outer message
                // alone may not show the cause.
                string komunikat = ex.Message;
                if (ex.InnerException != null && ex.InnerException.Message != "")
                {
                    komunikat += "\n" + ex.InnerException.Message;
                }
                wynikOperacji.Bledy += "Błąd dodawania załącznika: " + komunikat + "\n";
            }
            return wynikOperacji;
        }

        //"StanDlaMagazynu"
        public static void UstalWybranyMagazynStanow(DataRow dTableRow, List<DGVRow> schemat)
        {
            // The last matching column wins. With no such column, WybranyMagazyn keeps the value
            // from an earlier row, because this static field is never reset here.
            for (int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                string wybranePole = schemat[i].schemat.WybranePole.ToString();
                if (wybranePole.Equals("StanDlaMagazynu"))
                {
                    WybranyMagazyn = dTableRow.ItemArray[i].ToString();
                }
            }
        }
    }
}
