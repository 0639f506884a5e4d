/*
 * Finds or creates the property and feature dictionary entries that imported variant and model
 * data refer to, and holds small parsing helpers for cell text: yes/no values, reset keywords,
 * price strings, Google Drive links, units of measure and custom-field dictionaries. The property
 * helpers take text in the form Property:Feature[:Unique:Required:DefaultFeature].
 * Uzupelnij_Wlasciwosc creates or updates the property and, through DodajCecheDoWlasciwosci, its
 * features, then returns the property Id. Dodaj_WlasciwoscModelu uses that Id to attach the
 * property to a model. The static manager fields are shared state, and every method that reads
 * them needs them assigned first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;


namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Search for an object and if not found returns error
    /// </summary>
    public static partial class Wyszukiwacz
    {

        public static decimal Precision = 1.00000000000000m;

        /// <summary>
        /// Session handle; Dodaj_WlasciwoscAsortymentu asks it for its own property and feature
        /// managers, so it must be set before that method runs.
        /// </summary>
        static Uchwyt sfera = null;
        private static string WybranyMagazyn = "";
        /// <summary>
        /// Paths of image files saved locally during import; UsunZdjeciaTemp deletes them and
        /// starts a new empty list.
        /// </summary>
        static List<string> ZdjeciaLocalPath = new List<string>();
        static InsERT.Moria.Slowniki.IStawkiVat managerStawkiSp = null;
        static IJednostkiMiar managerJednostekMiar = null;
        static IAsortymenty managerAsortymentow = null;
        static InsERT.Moria.Waluty.IWaluty walutyManager = null;
        static InsERT.Moria.Promocje.IMinimalneMarze minimalneMarzeManager = null;
        static IDzialySprzedazy managerDzialySprzedazy = null;
        static IGrupyAsortymentu managerGrupy = null;
        static ICechyAsortymentu managerCechy = null;
        static InsERT.Moria.Klienci.IPodmioty podmiotyManager = null;
        static InsERT.Moria.Asortymenty.IJakosciDostaw jakosciDostaw = null;
        static InsERT.Moria.Asortymenty.IModele modeleManager = null;
        /// <summary>
        /// Used by Uzupelnij_Wlasciwosc and Dodaj_WlasciwoscModelu to look up and create
        /// properties, so it must be assigned before either runs.
        /// </summary>
        static InsERT.Moria.Asortymenty.IWlasciwosci wlasciwosciManager = null;

        static InsERT.Moria.Flagi.IFlagiWlasne flagiManager = null;
        static InsERT.Moria.PolaWlasne2.IProstePolaWlasne polaWlasneManager = null;
        static InsERT.Moria.Klienci.IPanstwa panstwaManager = null;

        static InsERT.Moria.BibliotekaZalacznikow.IBibliotekaZalacznikow biblioteka = null;
        static InsERT.Moria.BibliotekaDokumentow.IKategorieElementuBibliotekiDokumentow kategorieManager = null;

        #region Właściwości i Cechy

        /// <summary>
        /// Podaj właściwość w postaci Nazwa Właściwości:Nazwa Cechy
        /// </summary>
        /// <param name="daneWlasciwosci"></param>
        /// <returns></returns>
        private static WlasciwoscAsortymentu Dodaj_WlasciwoscAsortymentu(string daneWlasciwosci)
        {
            // Takes the manager from sfera rather than from the wlasciwosciManager field, and
            // later does the same for features, shadowing the managerCechy field.
            InsERT.Moria.Asortymenty.IWlasciwosci managerWlasciwosci = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IWlasciwosci>();
            InsERT.Moria.Asortymenty.IWlasciwosc wlasciwosc = null;
            string[] dane = daneWlasciwosci.Split(':');

            WlasciwoscAsortymentu wlasciwoscAsortymentu = new WlasciwoscAsortymentu();

            // Exactly two parts are accepted: "Rozmiar:XL" splits into ["Rozmiar", "XL"], while
            // "Rozmiar" gives one part and "A:B:C" three, and both of those throw.
            if (dane.Count() == 0)
            {
                throw new Exception("Nierozpoznany format Cechy Wariantu (" + daneWlasciwosci + ") - powinien być w formacie Właściwość:Cecha, np.: Rozmiar:XL");
            }
            else if (dane.Count() == 1)
            {
                throw new Exception("Zły format Cechy Wariantu (" + daneWlasciwosci + ") - brakuje części Cechy. Dane powinny być w formacie Właściwość:Cecha, np.: Rozmiar:XL, podana została tylko Właściwość");
            }
            else if (dane.Count() > 2)
            {
                throw new Exception("Nierozpoznany format Cechy Wariantu (" + daneWlasciwosci + ") - powinien być w formacie Właściwość:Cecha, np.: Rozmiar:XL, a jest kilka znaków \":\"");
            }
            else
            {
                string wlasciwoscS = dane[0];
                string cechaS = dane[1];

                // Matches the property by name only, case-insensitively; when several share a name
                // the first one wins.
                Wlasciwosc szukanaWlasciwosc = managerWlasciwosci.Dane.Wszystkie().Where(w => w.Nazwa.ToLower() == wlasciwoscS.ToLower()).FirstOrDefault();
                if (szukanaWlasciwosc != null)
                {
                    wlasciwosc = managerWlasciwosci.Znajdz(szukanaWlasciwosc);
                }
                else
                {
                    // A missing property is created with the raw text as both symbol and name; if
                    // the save fails the errors are written out and the object is disposed before
                    // throwing.
                    wlasciwosc = managerWlasciwosci.Utworz();
                    wlasciwosc.Dane.Symbol = wlasciwoscS;
                    wlasciwosc.Dane.Nazwa = wlasciwoscS;
                    if (!wlasciwosc.Zapisz())
                    {
                        wlasciwosc.WypiszBledy();
                        wlasciwosc.Dispose();
                        throw new Exception("Błąd podczas dodawania właściwości modelu " + wlasciwoscS + ": " + Rozszerzenia.getBledy());
                    }
                }

                InsERT.Moria.Asortymenty.ICechyAsortymentu managerCechy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.ICechyAsortymentu>();
                // Features are looked up by name across all features, not only those already
                // linked to this property, so an existing feature of the same name is reused.
                CechaAsortymentu cecha = managerCechy.Dane.Wszystkie().Where(c => c.Nazwa.ToLower() == cechaS.ToLower()).FirstOrDefault();
                if (cecha == null)
                {
                    //jesli nie ma cechy to trzeba ja utworzyc
                    try
                    {
                        ICechaAsortymentu nowaCecha = managerCechy.Utworz();
                        nowaCecha.Dane.Nazwa = cechaS;
                        if (!nowaCecha.Zapisz())
                        {
                            nowaCecha.WypiszBledy();
                            nowaCecha.Dispose();
                            wlasciwosc.Dispose();
                            throw new Exception(Rozszerzenia.getBledy());
                        }
                        cecha = nowaCecha.Dane;
                        nowaCecha.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Any failure while creating the feature, including the save-failure
                        // exception thrown just above, is rethrown with this prefix, so the caller
                        // sees one message.
                        throw new Exception("Dodawanie cechy niepowiodło się: " + e.Message);
                    }
                }

                //sprawdz czy ta cecha jest przypisana do właściwości; jesli nie to ją przypisz
                if (!wlasciwosc.Dane.CechyAsortymentu.Any(c => c.Id == cecha.Id))
                {
                    //przypisz cechę do właściwości
                    wlasciwosc.Dane.CechyAsortymentu.Add(cecha);
                    // The link is added from the property side and saved through the property
                    // object, unlike DodajCecheDoWlasciwosci, which links and saves from the
                    // feature side.
                    if (!wlasciwosc.Zapisz())
                    {
                        wlasciwosc.WypiszBledy();
                        wlasciwosc.Dispose();
                        throw new Exception("Błąd podczas dodawania cechy " + cechaS + " do właściwości " + wlasciwoscS + ": " + Rozszerzenia.getBledy());
                    }
                }

                // The property data is copied into the result before the business object is
                // disposed; the result carries exactly one feature, the one from the input.
                wlasciwoscAsortymentu.Wlasciwosc = wlasciwosc.Dane;
                wlasciwosc.Dispose();
                wlasciwoscAsortymentu.CechyAsortymentu.Add(cecha);
            }
            return wlasciwoscAsortymentu;
        }
        /// <summary>
        /// Podaj właściwość w postaci Nazwa Właściwości:Nazwa Cechy:Pole Unikalny:Pole Obowiązkowe:Cecha Domyślna
        /// </summary>
        /// <param name="model"></param>
        /// <param name="daneWlasciwosci"></param>
        /// <returns></returns>
        private static WlasciwoscModelu Dodaj_WlasciwoscModelu(IModel model, string daneWlasciwosci)
        {
            // Element 0 is the property, 1 a feature, 2 Unique, 3 Required and 4 the default
            // feature; any element beyond 4 is ignored.
            List<string> dane = daneWlasciwosci.Split(':').ToList();
            if (dane.Count == 0)
            {
                throw new Exception("Błędny format Właściowści Modelu. Schemat podawania: Właściwość:Cecha:CzyUnikalna:CzyWymagana, np.: Rozmiar:L:Nie:Tak");
            }

            Wlasciwosc wlas = null;
            int idWlasciwosci = -1;
            try
            {
                // Makes sure the property and the features named in elements 1 and 4 exist and are
                // linked, so the lookups below can find them by Id.
                idWlasciwosci = Uzupelnij_Wlasciwosc(daneWlasciwosci);
            }
            catch (Exception e)
            {
                throw new Exception("Błąd przy uzupełnianiu właściwości modelu: " + e.Message);
            }

            WlasciwoscModelu wlasMod = null;
            try
            {
                // Reads the property again by Id from the shared manager, because
                // Uzupelnij_Wlasciwosc disposed the business object it worked on.
                wlas = wlasciwosciManager.Dane.Wszystkie().Where(x => x.Id == idWlasciwosci).FirstOrDefault();
                // A model property counts as already present when the symbols match after trimming
                // and lowercasing; in that case it is returned unchanged and the flags in the text
                // are not applied.
                wlasMod = model.Dane.WlasciwosciModelu.Where(w => w.Wlasciwosc.Symbol.ToLower().Trim() == wlas.Symbol.ToLower().Trim()).FirstOrDefault();
                if (wlas != null && wlasMod == null)
                {
                    // The new entry is added to the model's collection here but the model is not
                    // saved; saving is left to the caller.
                    wlasMod = new WlasciwoscModelu();
                    model.Dane.WlasciwosciModelu.Add(wlasMod);

                    if (dane.Count > 2)
                        wlasMod.Unikalna = GetBoolValue(dane[2], false).GetValueOrDefault();
                    if (dane.Count > 3)
                        wlasMod.Wymagana = GetBoolValue(dane[3], false).GetValueOrDefault();
                    if (dane.Count > 4)
                    {
                        string wartosc = dane[4];
                        // The default feature is searched only among features linked to the
                        // property, which Uzupelnij_Wlasciwosc has just ensured for element 4; a
                        // name that does not match leaves the default unset.
                        CechaAsortymentu cecha = wlas.CechyAsortymentu.FirstOrDefault(c => c.Nazwa.ToLower() == wartosc.ToLower());
                        if (cecha != null)
                            wlasMod.DomyslnaCechaAsortymentu = cecha;
                    }
                    wlasMod.Wlasciwosc = wlas;
                }

                return wlasMod;
            }
            catch (Exception e)
            {
                throw new Exception("Nie dodano Właściwości do Modelu: " + e.Message);
            }
        }
        /// <summary>
        /// Uruchamiając tą metodę sprawdzasz czy istnieje/utworzysz odp. właściwość i cechę.
        ///
        /// Podaj właściwość w postaci Nazwa Właściwości:Nazwa Cechy:Pole Unikalny:Pole Obowiązkowe:Cecha Domyślna
        /// </summary>
        /// <param name="daneWlasciwosci"></param>
        private static int Uzupelnij_Wlasciwosc(string daneWlasciwosci)
        {
            // Fields 2 and 3 (Unique, Required) are not read here; only the property name and the
            // feature names in positions 1 and 4 matter.
            List<string> dane = daneWlasciwosci.Split(':').ToList();
            InsERT.Moria.Asortymenty.IWlasciwosc wlasciwosc = null;
            if (dane.Count == 0)
            {
                throw new Exception("Błędny format Właściowści Modelu. Schemat podawania: Właściwość:Cecha:CzyUnikalna:CzyWymagana, np.: Rozmiar:L:Nie:Tak");
            }

            if (dane.Count > 0)
            {
                string wlasciwoscS = dane[0];
                // Unlike Dodaj_WlasciwoscAsortymentu, this matches the property by symbol or by
                // trimmed name, both case-insensitively.
                Wlasciwosc szukanaWlasciwosc = wlasciwosciManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == wlasciwoscS.ToLower() ||
                                                                w.Nazwa.ToLower().Trim() == wlasciwoscS.ToLower().Trim()).FirstOrDefault();
                if (szukanaWlasciwosc != null)
                {
                    wlasciwosc = wlasciwosciManager.Znajdz(szukanaWlasciwosc);
                }
                else
                {
                    wlasciwosc = wlasciwosciManager.Utworz();
                    wlasciwosc.Dane.Symbol = dane[0].Trim();
                    wlasciwosc.Dane.Nazwa = dane[0].Trim();
                    if (!wlasciwosc.Zapisz())
                    {
                        wlasciwosc.WypiszBledy();
                        throw new Exception("Błąd podczas dodawania właściwości modelu " + dane[0].Trim() + ": " + Rozszerzenia.getBledy());
                    }
                }

            }
            if (dane.Count > 1)
            {
                // DodajCecheDoWlasciwosci saves the link through the feature. The property object
                // is then disposed and fetched again with Znajdz, so the following steps work on a
                // freshly found object.
                DodajCecheDoWlasciwosci(dane[1], wlasciwosc.Dane);
                Wlasciwosc wlasciwoscTemp = wlasciwosc.Dane;
                wlasciwosc.Dispose();
                wlasciwosc = wlasciwosciManager.Znajdz(wlasciwoscTemp);
            }
            if (dane.Count > 4)
            {
                // A default feature named in element 4 is also created and linked. For
                // "Rozmiar:L:Nie:Tak:M", both L and M end up linked to Rozmiar.
                DodajCecheDoWlasciwosci(dane[4], wlasciwosc.Dane);
            }

            // The Id is read before disposing, and it is what Dodaj_WlasciwoscModelu uses to find
            // the property again.
            int idWlasciwosci = wlasciwosc.Dane.Id;
            wlasciwosc?.Dispose();
            return idWlasciwosci;
        }

        /// <summary>
        /// Finds a feature by trimmed, case-insensitive name or creates it, then links it to the
        /// given property if no feature with the same Id is linked yet.
        /// </summary>
        private static void DodajCecheDoWlasciwosci(string nazwaCechy, Wlasciwosc wlasciwosc)
        {
            string cechaS = nazwaCechy.Trim();

            // Uses the managerCechy field, so that field must be assigned before this is called.
            CechaAsortymentu szukanaCecha = managerCechy.Dane.Wszystkie().Where(c => c.Nazwa.ToLower() == cechaS.ToLower()).FirstOrDefault();
            ICechaAsortymentu cecha = null;
            //jesli nie ma cechy to trzeba ja utworzyc
            if (szukanaCecha == null)
            {
                try
                {
                    cecha = managerCechy.Utworz();
                    cecha.Dane.Nazwa = cechaS;
                    if (cecha.Zapisz())
                    {
                        szukanaCecha = cecha.Dane;
                    }
                    else
                    {
                        cecha.WypiszBledy();
                        cecha.Dispose();
                        throw new Exception(Rozszerzenia.getBledy());
                    }

                }
                catch (Exception e)
                {
                    // Wraps any failure during creation, including the save error built from
                    // Rozszerzenia.getBledy, in one message with this prefix.
                    throw new Exception("Dodawanie cechy niepowiodło się: " + e.Message);
                }
            }
            else
            {
                // An existing feature is opened as a business object so it can be edited and saved
                // below.
                cecha = managerCechy.Znajdz(szukanaCecha);
            }

            //sprawdz czy ta cecha jest przypisana do właściwości; jesli nie to ją przypisz
            if (!wlasciwosc.CechyAsortymentu.Any(c => c.Id == szukanaCecha.Id))
            {
                try
                {
                    //przypisz cechę do właściwości
                    cecha.Dane.Wlasciwosci.Add(wlasciwosc);
                }
                catch (Exception e)
                {
                    cecha.Dispose();
                    throw new Exception("Błąd podczas dodawania cechy do właściwości " + cechaS + ": " + e.Message);
                }
                // The link is saved by saving the feature. When the feature is already linked,
                // nothing is saved and the object is only disposed.
                if (!cecha.Zapisz())
                {
                    cecha.WypiszBledy();
                    cecha.Dispose();
                    throw new Exception("Błąd podczas zapisywania właściwości modelu " + wlasciwosc.Nazwa + ": " + Rozszerzenia.getBledy());
                }
            }
            cecha?.Dispose();
        }
        #endregion

        /// <summary>
        /// Konwertuje obrazek na byte[]
        /// </summary>
        private static byte[] imgToByte(string path)
        {
            // Reads the whole file into memory; a missing or locked file raises the
            // File.ReadAllBytes exception to the caller.
            return File.ReadAllBytes(path);
        }

        #region Zmienianie tagów przed wpisaniem do bazy

        /// <summary>
        /// Usuwa niedozwolone w polach znaki i zamienia te formaty liczb z których domyślnie nie da się skorzystać w asortymencie
        /// </summary>
        /// <returns></returns>
        private static string CzyscCene(string cenaInput)
        {
            // Uppercases, trims, turns dots into commas, drops currency markers and removes all
            // spaces. For example, " 12.50 zł" becomes "12,50". The order matters: uppercasing
            // first lets "zł" match "ZŁ".
            return cenaInput.ToUpper().Trim().Replace(".", ",").Replace("PLN", "").Replace("ZŁ", "").Replace(" ", "");
        }
        #endregion

        public static void UsunZdjeciaTemp()
        {
            try
            {
                // Each delete has its own try block, so a file that cannot be deleted does not
                // stop the others; all errors are ignored.
                foreach (string img in ZdjeciaLocalPath)
                {
                    try
                    {
                        File.Delete(img);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception) { }
            // The list is replaced even if some deletes failed, so those paths are no longer
            // tracked.
            ZdjeciaLocalPath = new List<string>();
        }

        /// <summary>
        /// Sprawdza, czy wartość wymusza reset pola: <para>null</para><para>clear</para><para>empty</para><para>brak</para><para>czyść</para><para>czysc</para><para>reset</para>
        /// </summary>
        /// <param name="wartosc"></param>
        /// <returns>Returns yes if set to "null"</returns>
        public static bool CzyWartoscDoResetowania(string wartosc)
        {
            // Passes the value with zglaszajBlad left false, so unrecognised text returns false
            // instead of throwing.
            return GetUstawNull(wartosc);
        }

        /// <summary>
        /// Returns null for null or empty input, and for unrecognised text unless zglaszajBlad is
        /// true, in which case it throws.
        /// </summary>
        public static bool? GetBoolValue(string wartosc, bool zglaszajBlad = false)
        {
            if (!String.IsNullOrEmpty(wartosc))
            {
                // Inner spaces are removed and the text is uppercased with the invariant culture
                // before comparing, so " t a k" counts as "TAK" and gives true.
                string wartoscUpper = wartosc.Trim().Replace(" ", "").ToUpperInvariant();
                if (wartoscUpper == "1" || wartoscUpper == "TAK" || wartoscUpper == "TRUE" || wartoscUpper == "T" || wartoscUpper == "Y" || wartoscUpper == "YES")
                    return true;
                if (wartoscUpper == "0" || wartoscUpper == "NIE" || wartoscUpper == "FALSE" || wartoscUpper == "N" || wartoscUpper == "NO")
                    return false;
                else if (zglaszajBlad)
                    throw new Exception("Nieprawidłowa wartość \"" + wartosc + "\". Dostępne, to: 1/TAK/TRUE/T/Y/YES/0/NIE/FALSE/N/NO");
            }
            return null;
        }
        /// <summary>
        /// <para>null</para><para>clear</para><para>empty</para><para>brak</para><para>czyść</para><para>czysc</para><para>reset</para>
        /// </summary>
        /// <param name="wartosc"></param>
        /// <returns></returns>
        public static bool GetUstawNull(string wartosc, bool zglaszajBlad = false)
        {
            if (!String.IsNullOrEmpty(wartosc))
            {
                // Spaces are removed and the text is uppercased with the current culture, so "Czy
                // ść" becomes "CZYŚĆ" and counts as a reset keyword.
                wartosc = wartosc.Trim().Replace(" ", "");
                string wartoscUpper = wartosc.ToUpper();
                if (wartoscUpper == "NULL" || wartoscUpper == "CLEAR" || wartoscUpper == "EMPTY" || wartoscUpper == "BRAK" || wartoscUpper == "CZYŚĆ" || wartoscUpper == "CZYSC" || wartoscUpper == "RESET")
                    return true;
                else if (zglaszajBlad)
                    throw new Exception("Nieprawidłowa wartość. Dostępne, to: NULL/BRAK/CLEAR/EMPTY/CZYŚĆ/RESET");
            }
            // Null, empty and unrecognised values give false, unless zglaszajBlad is set, in which
            // case unrecognised text throws.
            return false;
        }

        /// <summary>
        /// Zamienia link Google Drive w postaci open?id= na link do bezpośredniego pobrania pliku
        /// </summary>
        /// <returns></returns>
        static string PrzerobGoogleDrive(string link)
        {
            // Only links that start with the open?id= form are changed. The prefix is swapped for
            // the uc?export=download form and the file id after it is kept; any other text,
            // including null, is returned as it is.
            if (!String.IsNullOrWhiteSpace(link))
                if (link.StartsWith(@"https://drive.google.com/open?id="))
                {
                    link = link.Replace(@"https://drive.google.com/open?id=", @"https://drive.google.com/uc?export=download&id=");
                }
            return link;
        }

        #region jednostki miar
        private static JednostkaMiary ZnajdzJm(string wartosc)
        {
            // Returns the first unit that is not in the recycle bin and whose symbol, name or any
            // alias equals the value, ignoring case; returns null for blank input or when nothing
            // matches.
            if (!String.IsNullOrWhiteSpace(wartosc))
                return managerJednostekMiar.Dane.Wszystkie().Where(x => x.IsInRecycleBin == false && (x.Symbol.ToLower() == wartosc.ToLower() ||
                                                                        x.Nazwa.ToLower() == wartosc.ToLower() ||
                                                                        x.Aliasy.Any(a => a.Alias.ToLower() == wartosc.ToLower()))).FirstOrDefault();
            return null;
        }
        #endregion

        #region Dla słowników
        public static ISlownikoweZrodloDanych PobierzSlownikAdv(IZaawansowanePoleWlasne pole)
        {
            // Fields that do not reference a dictionary give null.
            if (pole.JestReferencjaDoSlownika)
            {
                var definicjaSlownika = pole.PobierzDefinicjeSlownika();

                switch (pole.RodzajSlownika)
                {
                    // A value-list dictionary is returned typed by int key and custom dictionary
                    // item.
                    case RodzajSlownikowegoZrodlaDanych.ListaWartosci:
                        var slownikWartosci = (ISlownikoweZrodloDanych<int, PozycjaSlownikaWlasnego>)definicjaSlownika;
                        foreach (var p in slownikWartosci.UtworzZapytanieLinqTypowane())
                        {
                            var idP = p.Id;
                            var wartP = p.Wartosc;
                            var aktywnaP = p.Aktywna;
                        }
                        return slownikWartosci;

                    case RodzajSlownikowegoZrodlaDanych.PolaWlasne:
                        // A custom-field dictionary is returned typed by its key, which may be int
                        // or Guid; any other key type throws NotSupportedException with the type
                        // name.
                        if (definicjaSlownika.TypKlucza == typeof(int))
                            return (ISlownikoweZrodloDanych<int>)definicjaSlownika;
                        else if (definicjaSlownika.TypKlucza == typeof(Guid))
                            return (ISlownikoweZrodloDanych<Guid>)definicjaSlownika;
                        else
                            throw new NotSupportedException(definicjaSlownika.TypKlucza.FullName);

                    case RodzajSlownikowegoZrodlaDanych.Encje:
                        // Among entity dictionaries only currencies are supported; other entity
                        // types throw with the entity type name.
                        if (definicjaSlownika.TypEncji == typeof(Waluta))
                            return (ISlownikoweZrodloDanych<Guid, Waluta>)definicjaSlownika;
                        else
                            throw new NotSupportedException(definicjaSlownika.TypEncji.FullName);

                    default:
                        // Any other dictionary kind throws with the kind's name.
                        throw new NotSupportedException(pole.RodzajSlownika.ToString());
                }
            }
            return null;
        }
        #endregion
    }
}
