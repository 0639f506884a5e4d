/*
 * Applies imported column values to the product being edited: it adds or removes bundle
 * components, adds gallery photos from URLs or local files, and resolves the managers the class's
 * static fields hold. PrzeszukajSkladniki and PrzeszukajZdjecia dispatch on the parameter name and
 * do nothing for any other name. They record a bad value by appending text to wynikOperacji.Bledy
 * instead of throwing, so later values are still processed. Ustaw has to run first, because adding
 * a component looks up products through managerAsortymentow, which Ustaw assigns. Downloaded
 * photos are saved as temp files whose paths are collected in ZdjeciaLocalPath.
 */
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.Slowniki;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using InsERT.Moria.Asortymenty;
using System.Windows.Controls;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.BibliotekaZalacznikow;
using System.Windows.Markup;
using InsERT.Moria.BibliotekaDokumentow;
using InsERT.Moria.Klienci;
using InsERT.Moria.API;
using InsERT.Moria.Promocje;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Handles "Składnik-Dodaj" and "Składnik-Usuń". An empty value is skipped without any
        /// message. Only the product's data is changed; asor itself is never reassigned.
        /// </summary>
        public static void PrzeszukajSkladniki(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            switch (parametr)
            {
                case "Składnik-Dodaj":
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        try
                        {
                            // Only a bundle accepts components. For any other kind the throw below
                            // is caught at the end of this case and recorded as an error.
                            if (asor.Dane.Rodzaj.CzyKomplet())
                            {
                                string symbol = null;
                                decimal ilosc = 1;
                                string jm = null;
                                decimal? cena = null;

                                // A value without a colon is taken as just the symbol. The
                                // quantity stays 1, the unit stays null so the base unit is used,
                                // and the price stays null so it is left unchanged.
                                symbol = wartosc;

                                if (wartosc.Contains(":"))
                                {
                                    CultureInfo provider = CultureInfo.GetCultureInfo("pl-PL");

                                    // Fields are Symbol:Ilość:JednostkaMiary:Koszt, and trailing
                                    // fields may be omitted. For example "Towar123:5:szt:59,99"
                                    // gives symbol Towar123, quantity 5, unit "szt" and cost
                                    // 59.99. Anything after a fourth colon is ignored, and the
                                    // symbol part is not trimmed.
                                    List<string> czesci = wartosc.Split(':').ToList();

                                    if (czesci.Count == 0)
                                    {
                                        throw new Exception("Błędny format wartości Składnik-Dodaj. Schemat podawania: Symbol_Asortymentu:Ilość:JednostkaMiary:Koszt np.: Towar123:5:szt:59,99");
                                    }
                                    symbol = czesci.Count > 0 ? czesci[0] : wartosc;

                                    if (czesci.Count > 1)
                                    {
                                        decimal iloscDec = 0;
                                        // Dots become commas so both "2.5" and "2,5" parse as 2.5
                                        // under pl-PL, whose decimal separator is the comma. A
                                        // field such as "abc" fails TryParse and throws, so the
                                        // component is not added.
                                        if (!decimal.TryParse(czesci[1].Trim().Replace(".", ","), NumberStyles.Number, provider, out iloscDec))
                                        {
                                            throw new Exception("Błędna wartość Ilości składnika - wartość nie jest liczbą");
                                        }
                                        ilosc = iloscDec;
                                    }

                                    if (czesci.Count > 2)
                                    {
                                        string jmTekst = czesci[2].Trim();
                                        // A blank or whitespace unit field leaves jm null, and the
                                        // component's base unit is then used.
                                        if (!string.IsNullOrWhiteSpace(jmTekst))
                                        {
                                            jm = jmTekst;
                                        }
                                    }

                                    if (czesci.Count > 3)
                                    {
                                        decimal kosztDec = 0;
                                        // Parsed the same way as the quantity: "59.99" becomes
                                        // "59,99", which gives 59.99.
                                        if (!decimal.TryParse(czesci[3].Trim().Replace(".", ","), NumberStyles.Number, provider, out kosztDec))
                                        {
                                            throw new Exception("Błędna wartość Kosztu składnika - wartość nie jest liczbą");
                                        }
                                        cena = kosztDec;
                                    }
                                }

                                // The product is matched by symbol ignoring case, and items in the
                                // recycle bin are skipped. A null result falls to the error below
                                // naming the symbol.
                                var skladnik = managerAsortymentow.Dane.Pierwszy(x => x.Symbol.ToLower() == symbol.ToLower() && x.IsInRecycleBin == false);
                                if (skladnik != null)
                                {
                                    // An existing component is matched by exact, case-sensitive
                                    // symbol. When one is found, only its quantity and price are
                                    // updated below; its unit is not changed even if the value
                                    // names a different one.
                                    var skladnikKompletu = asor.Dane.SkladnikiKompletu.Where(x => x.Skladnik.Symbol == skladnik.Symbol).FirstOrDefault();
                                    if (skladnikKompletu == null)
                                    {
                                        // The new entry is added to the bundle's collection first,
                                        // and its product and unit are filled in afterwards. If
                                        // the unit lookup throws, the entry has already been
                                        // added.
                                        skladnikKompletu = new SkladnikKompletu();
                                        asor.Dane.SkladnikiKompletu.Add(skladnikKompletu);
                                        skladnikKompletu.Skladnik = skladnik;
                                        if (string.IsNullOrWhiteSpace(jm))
                                        {
                                            skladnikKompletu.JednostkaMiaryAsortymentu = skladnik.PodstawowaJednostkaMiaryAsortymentu;
                                        }
                                        else
                                        {
                                            // The unit may be given as the unit's symbol, its
                                            // name, or an alias, all compared without case.
                                            // It must be one of the units assigned to that
                                            // component product.
                                            var jmAsortymentu = skladnik.JednostkiMiar.FirstOrDefault(x => x.JednostkaMiary.Symbol.ToLower() == jm.ToLower() || x.JednostkaMiary.Nazwa.ToLower() == jm.ToLower() || x.JednostkaMiary.Aliasy.Any(a => a.Alias.ToLower() == jm.ToLower()));
                                            if (jmAsortymentu != null)
                                            {
                                                skladnikKompletu.JednostkaMiaryAsortymentu = jmAsortymentu;
                                            }
                                            else
                                            {
                                                throw new Exception("Błędna jednostka miary składnika - nie istnieje jednostka o symbolu " + jm + " przypisana dla asortymentu \"" + skladnik.Symbol + "\"");
                                            }
                                        }
                                    }
                                    // The quantity is always overwritten. Giving just "Towar123"
                                    // for a component already in the bundle therefore resets its
                                    // quantity to 1.
                                    skladnikKompletu.Ilosc = ilosc;
                                    // The price is set only when a fourth field was given.
                                    // Otherwise an existing component keeps its price.
                                    if (cena != null)
                                    {
                                        skladnikKompletu.Cena = (decimal)cena;
                                    }
                                }
                                else
                                {
                                    throw new Exception("W bazie nexo nie istnieje asortyment o symbolu \"" + symbol + "\"");
                                }
                            }
                            else
                            {
                                throw new Exception("Asortyment nie jest kompletem, dlatego nie można do niego dodawać składników");
                            }
                        }
                        catch (Exception exc)
                        {
                            // The error text names the raw value and ends with a newline, so each
                            // failed component is reported on its own line.
                            wynikOperacji.Bledy += "Błąd dodawania składnika (" + wartosc + ") - " + exc.Message + ".\n";
                        }
                    }
                    break;
                case "Składnik-Usuń":
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        try
                        {
                            // Removal matches the symbol exactly and case-sensitively against the
                            // whole value, with no splitting on colons. If nothing matches,
                            // nothing is removed and no error is recorded.
                            var skl = asor.Dane.SkladnikiKompletu.FirstOrDefault(x => x.Skladnik.Symbol == wartosc);
                            if (skl != null)
                            {
                                asor.Dane.SkladnikiKompletu.Remove(skl);
                            }
                        }
                        catch (Exception exc)
                        {
                            wynikOperacji.Bledy += "Błąd usuwania składnika (" + wartosc + ") - " + exc.Message + ".\n";
                        }
                    }
                    break;
            }
        }

        public static void PrzeszukajZdjecia(string parametr, string wartosc, ref IAsortyment asor, WynikOperacji wynikOperacji)
        {
            switch (parametr)
            {
                case "Zdjęcie":
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        if (wartosc.ToLower().Contains("http://") || wartosc.ToLower().Contains("https://"))
                        {
                            try
                            {
                                // The value returned by PrzerobGoogleDrive replaces the URL. That
                                // returned value is used both for the download and for the
                                // extension checks below.
                                wartosc = PrzerobGoogleDrive(wartosc);

                                using (var webClient = new WebClient())
                                {
                                    // The temp name is a new GUID in the temp folder. Only one of
                                    // the following checks can match, since ".jpeg" does not end
                                    // with ".jpg". A URL with no recognised ending, including
                                    // ".gif", is saved without an extension.
                                    var fileToSave = Path.GetTempPath() + Guid.NewGuid().ToString();
                                    if (wartosc.ToLower().EndsWith(".jpg"))
                                    {
                                        fileToSave += ".jpg";
                                    }
                                    if (wartosc.ToLower().EndsWith(".jpeg"))
                                    {
                                        fileToSave += ".jpeg";
                                    }
                                    if (wartosc.ToLower().EndsWith(".png"))
                                    {
                                        fileToSave += ".png";
                                    }
                                    if (wartosc.ToLower().EndsWith(".bmp"))
                                    {
                                        fileToSave += ".bmp";
                                    }

                                    // Only downloaded temp files are recorded here, before the
                                    // download, so a failed one is deleted too. A local source
                                    // path is never added to this list.
                                    ZdjeciaLocalPath.Add(fileToSave);
                                    webClient.DownloadFile(wartosc, fileToSave);
                                    // The gallery receives the local temp copy, not the URL.
                                    asor.PobierzGalerieZdjec().DodajZdjecie(fileToSave);
                                }
                            }
                            catch (Exception exc)
                            {
                                // Download and gallery errors are both caught here. Unlike the
                                // messages below, this one adds no newline, so a following message
                                // continues on the same line.
                                wynikOperacji.Bledy += "Błąd pobierania Zdjęcia: " + exc.Message;
                            }
                        }
                        else if (wartosc.ToLower().Contains(".jpg") || wartosc.ToLower().Contains(".png") || wartosc.ToLower().Contains(".jpeg") || wartosc.ToLower().Contains(".bmp") || wartosc.ToLower().Contains(".gif"))
                        {
                            if (File.Exists(wartosc))
                            {
                                try
                                {
                                    // The source file is passed by its own path and is never
                                    // copied to the temp folder.
                                    asor.PobierzGalerieZdjec().DodajZdjecie(wartosc);
                                }
                                catch (Exception exc)
                                {
                                    wynikOperacji.Bledy += "Błąd dodawania Zdjęcia: " + exc.Message;
                                }
                            }
                            else
                            {
                                // A missing file is reported and the photo is skipped.
                                wynikOperacji.Bledy += "Błąd importu Zdjęcia: Nie znaleziono takiego pliku.\n";
                                break;
                            }
                        }
                        else
                        {
                            // A value that is neither a URL nor contains a known extension is
                            // rejected without touching the gallery.
                            wynikOperacji.Bledy += "Błąd importu Zdjęcia: Nierozpoznany format pliku.\n";
                            break;
                        }
                    }
                    break;
                case "Zdjęcie Główne":
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        if (wartosc.ToLower().Contains("http://") || wartosc.ToLower().Contains("https://"))
                        {
                            try
                            {
                                wartosc = PrzerobGoogleDrive(wartosc);

                                using (var webClient = new WebClient())
                                {
                                    var fileToSave = Path.GetTempPath() + Guid.NewGuid().ToString();
                                    // Unlike the plain photo case, this is an else-if chain that
                                    // falls back to ".jpg". A URL such as ".../image?id=5" is
                                    // saved as GUID.jpg.
                                    if (wartosc.ToLower().EndsWith(".jpg"))
                                    {
                                        fileToSave += ".jpg";
                                    }
                                    else if (wartosc.ToLower().EndsWith(".jpeg"))
                                    {
                                        fileToSave += ".jpeg";
                                    }
                                    else if (wartosc.ToLower().EndsWith(".png"))
                                    {
                                        fileToSave += ".png";
                                    }
                                    else if (wartosc.ToLower().EndsWith(".bmp"))
                                    {
                                        fileToSave += ".bmp";
                                    }
                                    else
                                    {
                                        fileToSave += ".jpg";
                                    }

                                    ZdjeciaLocalPath.Add(fileToSave);
                                    webClient.DownloadFile(wartosc, fileToSave);
                                    var galeria = asor.PobierzGalerieZdjec();
                                    galeria.DodajZdjecie(fileToSave);
                                    // The photo just added is assumed to be the last one returned
                                    // by PobierzZdjecia, and that photo is made the main one. If
                                    // the list is empty, no main photo is set.
                                    var ostatnieZdjecie = galeria.PobierzZdjecia().LastOrDefault();
                                    if (ostatnieZdjecie != null)
                                    {
                                        galeria.UstawJakoPodstawowe(ostatnieZdjecie);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // Covers failures in the download, the add and setting the main
                                // photo. The message has no trailing newline.
                                wynikOperacji.Bledy += "Błąd dodawania Zdjęcia Głównego: " + exc.Message;
                            }
                        }
                        else if (wartosc.ToLower().Contains(".jpg") || wartosc.ToLower().Contains(".png") || wartosc.ToLower().Contains(".jpeg") || wartosc.ToLower().Contains(".bmp") || wartosc.ToLower().Contains(".gif"))
                        {
                            if (File.Exists(wartosc))
                            {
                                try
                                {
                                    var galeria = asor.PobierzGalerieZdjec();
                                    galeria.DodajZdjecie(wartosc);
                                    // Same rule as for downloads: the last photo in the gallery
                                    // becomes the main one.
                                    var ostatnieZdjecie = galeria.PobierzZdjecia().LastOrDefault();
                                    if (ostatnieZdjecie != null)
                                    {
                                        galeria.UstawJakoPodstawowe(ostatnieZdjecie);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    wynikOperacji.Bledy += "Błąd dodawania Zdjęcia Głównego: " + exc.Message;
                                }
                            }
                            else
                            {
                                wynikOperacji.Bledy += "Błąd dodawania Zdjęcia Głównego: Nie znaleziono takiego pliku.\n";
                                break;
                            }
                        }
                        else
                        {
                            // This message is added and the case ends at the break below, so the
                            // gallery is not touched.
                            wynikOperacji.Bledy += "Błąd dodawania Zdjęcia Głównego: Nierozpoznany format pliku.\n";
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the Sfera handle and resolves every manager once, replacing any set by an earlier
        /// call. Call it before PrzeszukajSkladniki, which reads managerAsortymentow, and before
        /// any other code that uses these fields.
        /// </summary>
        public static void Ustaw(Uchwyt sferaUchwyt)
        {
            sfera = sferaUchwyt;
            managerStawkiSp = sfera.PodajObiektTypu<IStawkiVat>();
            managerJednostekMiar = sfera.PodajObiektTypu<IJednostkiMiar>();
            managerAsortymentow = sfera.PodajObiektTypu<IAsortymenty>();
            walutyManager = sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>();
            minimalneMarzeManager = sfera.PodajObiektTypu<InsERT.Moria.Promocje.IMinimalneMarze>();
            managerDzialySprzedazy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IDzialySprzedazy>();
            managerGrupy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IGrupyAsortymentu>();
            managerCechy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.ICechyAsortymentu>();
            podmiotyManager = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            jakosciDostaw = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IJakosciDostaw>();
            modeleManager = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IModele>();
            wlasciwosciManager = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IWlasciwosci>();
            flagiManager = sfera.PodajObiektTypu<InsERT.Moria.Flagi.IFlagiWlasne>();
            polaWlasneManager = sfera.PodajObiektTypu<InsERT.Moria.PolaWlasne2.IProstePolaWlasne>();
            panstwaManager = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPanstwa>();
            // The attachment library comes from the handle's BibliotekaZalacznikow method, not
            // from PodajObiektTypu like the other managers.
            biblioteka = sfera.BibliotekaZalacznikow();
            kategorieManager = sfera.PodajObiektTypu<InsERT.Moria.BibliotekaDokumentow.IKategorieElementuBibliotekiDokumentow>();
        }
    }
}
