/*
 * Turns one spreadsheet row into an add, update or delete of a product model, and reports the
 * outcome in a WynikOperacji. Columns are matched to model fields through the schemat list, which
 * is read by the same index as the row's cells. A first pass over the cells collects symbol, name,
 * description and the delete flag. The model is then found by symbol (unless the operation kind is
 * Import), optionally stripped of photos and variants, and either deleted or created and filled. A
 * second pass attaches photos from URLs or local files, the model is saved and disposed, and every
 * downloaded temp file path is appended to the shared ZdjeciaLocalPath list.
 */
using InsERT;
using InsERT.Moria.Sfera;
using InsERT.Moria.ModelDanych;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GenericParsing;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Klienci;
using System.Data;
using SPR = InsERT.Moria.Sfera;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Returns null for a row with no model symbol, name or description, so the caller must
        /// handle a null result; otherwise errors are gathered in wynik.Bledy, except a missing
        /// name for a new model and a photo-detach failure, which throw out of the method.
        /// </summary>
        public static WynikOperacji Dodaj_Model(DataRow dTableRow, List<DGVRow> schemat)
        {
             // Status is set only on the paths below. With an empty symbol, or in Import mode,
             // nothing assigns it unless the final save fails.
             WynikOperacji wynik = new WynikOperacji();
            string _modelSymbol = null;
            string _modelNazwa = null;
            string _modelOpis = null;
            string _modelUsuńModel = null;

            // pobieram warotsci z przeslanego wiersza i szybko o tym informuje
            for (int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                // schemat[i] describes cell i, so schemat must have at least as many entries as
                // the row has cells or this indexing throws.
                string wybranePole = schemat[i].schemat.WybranePole.ToString();
                if (wybranePole.Equals("Model-Symbol"))
                    _modelSymbol = dTableRow.ItemArray[i].ToString();
                else if (wybranePole.Equals("Model-Nazwa"))
                    _modelNazwa = dTableRow.ItemArray[i].ToString();
                else if (wybranePole.Equals("Model-Opis"))
                    _modelOpis = dTableRow.ItemArray[i].ToString();
                else if (wybranePole.Equals("Model-Usuń"))
                    _modelUsuńModel = dTableRow.ItemArray[i].ToString();
            }
            // A row holding only a Model-Usuń value also counts as empty here and yields null,
            // since the delete flag alone identifies no model.
            if (string.IsNullOrWhiteSpace(_modelSymbol) && string.IsNullOrWhiteSpace(_modelNazwa) && string.IsNullOrWhiteSpace(_modelOpis))
                return null;

            bool czyUsunacModel = false;
            // The delete flag is read only when its cell is non-blank. A parse failure is recorded
            // but leaves czyUsunacModel false, so the row then goes on as an ordinary add or
            // update.
            if (!string.IsNullOrWhiteSpace(_modelUsuńModel))
            {
                // The Import kind never looks up an existing model by symbol below, so a delete
                // request cannot be honoured there and is only reported.
                if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Import)
                {
                    wynik.Bledy += "Wartość pola Model-Usuń jest pomijana przy imporcie.\n";
                }
                else
                {
                    try
                    {
                        // GetBoolValue returns a nullable bool here; a null result is read as "do
                        // not delete".
                        czyUsunacModel = GetBoolValue(_modelUsuńModel, true) ?? false;
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy = wynik.Bledy + "Błędna wartość pola Model-Usuń: " + ex.Message + "\n";
                    }
                }
            }

            // Models are looked up only by symbol, so a delete without a symbol cannot find its
            // target and the row is returned as an error before any lookup.
            if (czyUsunacModel && string.IsNullOrWhiteSpace(_modelSymbol))
            {
                wynik.Nazwa = _modelNazwa ?? "";
                wynik.RodzajOperacji = WyszukiwaczUstawienia.RodzajOperacji;
                wynik.Status = EStatusOperacji.Blad;
                wynik.CzyUsunac = true;
                wynik.Bledy += "Pole Model-Usuń wymaga podania Model-Symbol - wiersz pominięty.\n";
                return wynik;
            }

            IModel zmienianyModel = null;
            if (!string.IsNullOrWhiteSpace(_modelSymbol) && WyszukiwaczUstawienia.RodzajOperacji != ERodzajOperacji.Import) //kryterium szukania na obecna chwile tylko to, bo do tynd nie wrzucane
            {
                // Both sides are lowercased, so the comparison ignores case: a cell value "abc-1"
                // matches a stored full signature "ABC-1". The first match is taken.
                Model modelSzukany = modeleManager
                    .Dane
                    .Wszystkie()
                    .Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == _modelSymbol.ToLower())
                    .FirstOrDefault();

                // A delete of an unknown symbol is reported as an error instead of falling
                // through, which would otherwise create a new model.
                if (modelSzukany == null && czyUsunacModel)
                {
                    wynik.Symbol = _modelSymbol;
                    wynik.Nazwa = _modelNazwa ?? "";
                    wynik.RodzajOperacji = WyszukiwaczUstawienia.RodzajOperacji;
                    wynik.Status = EStatusOperacji.Blad;
                    wynik.CzyUsunac = true;
                    wynik.Bledy = wynik.Bledy + "Model o symbolu " + _modelSymbol + " nie istnieje - nie można go usunąć.\n";
                    return wynik;
                }

                if (modelSzukany != null)
                {
                    // Znajdz opens the found model for editing. The status set here is provisional
                    // and becomes Blad if the final save fails.
                    zmienianyModel = modeleManager.Znajdz(modelSzukany);
                    wynik.Status = EStatusOperacji.Zaktualizowano;

                    // With UsunZdjecia on, all photos are detached before the photo columns are
                    // processed, so the row's images replace the existing gallery. A failure here
                    // is thrown to the caller instead of being recorded.
                    if (WyszukiwaczUstawienia.UsunZdjecia)
                    {
                        try
                        {
                            var galeria = zmienianyModel.PobierzGalerieZdjec();
                            foreach (var zdj in galeria.PobierzZdjecia())
                            {
                                galeria.OdlaczZdjecie(zdj);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The original exception is wrapped with only its message, so its
                            // stack trace is lost to the caller. The model is released first.
                            zmienianyModel.Dispose();
                            throw new Exception("Błąd podczas odłączania zdjęcia - " + ex.Message);
                        }
                    }

                    // Skipped when deleting, because the delete branch unlinks the variants itself
                    // and treats a failed save as fatal.
                    if (WyszukiwaczUstawienia.UsunWariantyModelu && !czyUsunacModel)
                    {
                        // Each variant is unlinked from the model and its properties cleared. A
                        // save failure is only recorded and the loop continues with the next
                        // variant. A saved variant leaves the model's list, so a copy is walked.
                        foreach (var wariant in zmienianyModel.Dane.Asortymenty.ToList())
                        {
                            // Each variant is opened as its own editable product, so it is saved
                            // and disposed separately from the model.
                            var towar = managerAsortymentow.Znajdz(wariant);
                            towar.Dane.Model = null;
                            towar.Dane.WlasciwosciAsortymentu.Clear();

                            if (!towar.Zapisz())
                            {
                                Rozszerzenia.WypiszBledy(towar);
                                wynik.Bledy = wynik.Bledy + "Błąd usuwania wariantu z modelu: " + Rozszerzenia.getBledy() + "\n";
                            }
                            towar?.Dispose();
                        }
                    }

                    // The delete branch always returns from inside this block, so a deleted model
                    // never reaches the field updates, photo handling or final save below.
                    if (czyUsunacModel)
                    {
                        wynik.Symbol = _modelSymbol;
                        wynik.Nazwa = zmienianyModel.Dane.Nazwa ?? "";
                        wynik.RodzajOperacji = WyszukiwaczUstawienia.RodzajOperacji;
                        wynik.CzyUsunac = true;

                        try
                        {
                            bool odpieto = false;
                            // The loop walks a copy of the variant list. The first variant that
                            // fails to save throws to the catch below, so earlier variants stay
                            // unlinked while the model itself is not deleted.
                            foreach (var asort in zmienianyModel.Dane.Asortymenty.ToList())
                            {
                                using (var towarOdpiety = managerAsortymentow.Znajdz(asort))
                                {
                                    towarOdpiety.Dane.Model = null;
                                    towarOdpiety.Dane.WlasciwosciAsortymentu.Clear();
                                    if (!towarOdpiety.Zapisz())
                                    {
                                        Rozszerzenia.WypiszBledy(towarOdpiety);
                                        throw new Exception("nie udało się odpiąć wariantu " + towarOdpiety.Dane.Symbol + " - " + Rozszerzenia.getBledy());
                                    }
                                }
                                odpieto = true;
                            }

                            // The model is reloaded by Id only after at least one variant was
                            // saved, so Usun runs on a fresh instance instead of the one opened
                            // before those saves. With no variants the original instance is
                            // deleted directly.
                            if (odpieto)
                            {
                                zmienianyModel.Dispose();
                                // The lambda reads modelSzukany before the assignment completes,
                                // because FirstOrDefault runs first, so it matches on the old
                                // model's Id.
                                modelSzukany = modeleManager.Dane.Wszystkie().Where(m => m.Id == modelSzukany.Id).FirstOrDefault();
                                zmienianyModel = modelSzukany != null ? modeleManager.Znajdz(modelSzukany) : null;
                            }

                            if (zmienianyModel == null)
                            {
                                wynik.Status = EStatusOperacji.Blad;
                                wynik.Bledy = wynik.Bledy + "Nie udało się ponownie pobrać modelu " + _modelSymbol + " przed usunięciem.\n";
                            }
                            else if (zmienianyModel.Usun())
                            {
                                wynik.Status = EStatusOperacji.Usunieto;
                            }
                            else
                            {
                                Rozszerzenia.WypiszBledy(zmienianyModel);
                                wynik.Status = EStatusOperacji.Blad;
                                wynik.Bledy = wynik.Bledy + "Nie udało się usunąć modelu " + _modelSymbol + ": " + Rozszerzenia.getBledy() + "\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Status = EStatusOperacji.Blad;
                            wynik.Bledy = wynik.Bledy + "Błąd usuwania modelu " + _modelSymbol + ": " + ex.Message + "\n";
                        }
                        finally
                        {
                            // Exceptions from Dispose are swallowed so they cannot replace the
                            // status and message already stored in wynik.
                            try
                            {
                                zmienianyModel?.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        return wynik;
                    }
                }
                else
                    wynik.Status = EStatusOperacji.Dodano;
            }

            //musi być na dole, żeby usunąć taki model wcześniej
            if (zmienianyModel == null)
            {
                // A model is created when the symbol is empty, was not found, or the kind is
                // Import. Creating one requires a name; without it the exception propagates to the
                // caller.
                if (!string.IsNullOrWhiteSpace(_modelNazwa))
                {
                    zmienianyModel = modeleManager.Utworz();

                    // With no symbol given, the new model's signature is left untouched.
                    if (!string.IsNullOrWhiteSpace(_modelSymbol))
                        zmienianyModel.Dane.Sygnatura.PelnaSygnatura = _modelSymbol;
                }
                else
                {
                    throw new Exception("Pole Model-Nazwa jest puste - nie można dodać modelu.");
                }
            }

            // Null means the column is not mapped at all, and the field is left alone. A mapped
            // column with an empty cell gives "" (DBNull.ToString() is empty), so on an update it
            // clears the name or description.
            if (_modelNazwa != null)
                zmienianyModel.Dane.Nazwa = _modelNazwa;
            if (_modelOpis != null)
                zmienianyModel.Dane.Opis = _modelOpis;

            wynik.Symbol = _modelSymbol;
            wynik.Nazwa = _modelNazwa == null ? "" : _modelNazwa;
            wynik.RodzajOperacji = WyszukiwaczUstawienia.RodzajOperacji;


            // Photos are handled in a second pass because they need zmienianyModel, which exists
            // only after the lookup or creation above.
            for (int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                var wybranePole = schemat[i].schemat.WybranePole.ToString();
                var wartoscPola = dTableRow.ItemArray[i].ToString();

                // Blank cells are skipped, so an empty photo column adds nothing. This makes the
                // IsNullOrEmpty checks below always true.
                if (wartoscPola == "")
                    continue;

                if (wybranePole.Equals("Model-Zdjęcie"))
                {
                    if (!string.IsNullOrEmpty(wartoscPola))
                    {
                        if (wartoscPola.ToLower().Contains("http://") || wartoscPola.ToLower().Contains("https://")) // calosc na pobieranie zdjęc z neta
                        {
                            try
                            {
                                // The value is passed through PrzerobGoogleDrive, and the returned
                                // address is the one used for the extension checks and the
                                // download.
                                wartoscPola = PrzerobGoogleDrive(wartoscPola);
                                using (WebClient client = new WebClient())
                                {
                                    var tempPath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();

                                    if (wartoscPola.ToLower().EndsWith(".jpg"))
                                        tempPath += ".jpg";

                                    if (wartoscPola.ToLower().EndsWith(".jpeg"))
                                        tempPath += ".jpeg";

                                    if (wartoscPola.ToLower().EndsWith(".png"))
                                        tempPath += ".png";

                                    if (wartoscPola.ToLower().EndsWith(".bmp"))
                                        tempPath += ".bmp";

                                    // Downloaded temp files are collected in ZdjeciaLocalPath, before
                                    // the download, for later handling elsewhere instead of being
                                    // deleted here.
                                    ZdjeciaLocalPath.Add(tempPath);
                                    client.DownloadFile(wartoscPola, tempPath);
                                    // The downloaded file is added to the gallery from its temp
                                    // path; the file itself is not deleted in this method.
                                    zmienianyModel.PobierzGalerieZdjec().DodajZdjecie(tempPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A download or add failure is only recorded; the row goes on and
                                // the model is still saved.
                                wynik.Bledy = wynik.Bledy + "Błąd pobierania Zdjęcia: " + ex.Message;
                            }
                        }
                        else if (wartoscPola.ToLower().Contains(".jpg") || wartoscPola.ToLower().Contains(".png") || wartoscPola.ToLower().Contains(".jpeg") || wartoscPola.ToLower().Contains(".bmp") || wartoscPola.ToLower().Contains(".gif"))
                        {
                            // A missing file only adds an error message and does not stop the row.
                            if (System.IO.File.Exists(wartoscPola))
                            {
                                try
                                {
                                    zmienianyModel.PobierzGalerieZdjec().DodajZdjecie(wartoscPola);
                                }
                                catch (Exception ex)
                                {
                                    wynik.Bledy = wynik.Bledy + "Błąd dodawania Zdjęcia: " + ex.Message;
                                }
                            }
                            else
                                wynik.Bledy += "Błąd importu Zdjęcia: Nie znaleziono takiego pliku.\n";
                        }
                        else
                            wynik.Bledy += "Błąd importu Zdjęcia: Nierozpoznany format pliku.\n";
                    }
                }

                // Handled like Model-Zdjęcie, but the added photo also becomes the main one. The
                // extension choice is an else-if chain that falls back to .jpg.
                if (wybranePole.Equals("Model-ZdjęcieGłówne"))
                {
                    if (!string.IsNullOrEmpty(wartoscPola))
                    {
                        if (wartoscPola.ToLower().Contains("http://") || wartoscPola.ToLower().Contains("https://")) // calosc na pobieranie zdjęc z neta
                        {
                            try
                            {
                                wartoscPola = PrzerobGoogleDrive(wartoscPola);
                                using (WebClient client = new WebClient())
                                {
                                    var tempPath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();

                                    if (wartoscPola.ToLower().EndsWith(".jpg"))
                                        tempPath += ".jpg";
                                    else if (wartoscPola.ToLower().EndsWith(".jpeg"))
                                        tempPath += ".jpeg";
                                    else if (wartoscPola.ToLower().EndsWith(".png"))
                                        tempPath += ".png";
                                    else if (wartoscPola.ToLower().EndsWith(".bmp"))
                                        tempPath += ".bmp";
                                    else
                                        tempPath += ".jpg";

                                    ZdjeciaLocalPath.Add(tempPath);
                                    client.DownloadFile(wartoscPola, tempPath);
                                    var galeria = zmienianyModel.PobierzGalerieZdjec();
                                    galeria.DodajZdjecie(tempPath);
                                    // The photo just added is taken to be the last one the gallery
                                    // returns, and that photo is marked as the main one.
                                    var zdjGlowne = galeria.PobierzZdjecia().LastOrDefault();
                                    if (zdjGlowne != null)
                                        galeria.UstawJakoPodstawowe(zdjGlowne);
                                }
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy = wynik.Bledy + "Błąd dodawania Zdjęcia Głównego: " + ex.Message;
                            }
                        }
                        else if (wartoscPola.ToLower().Contains(".jpg") || wartoscPola.ToLower().Contains(".png") || wartoscPola.ToLower().Contains(".jpeg") || wartoscPola.ToLower().Contains(".bmp") || wartoscPola.ToLower().Contains(".gif"))
                        {
                            // For local files too, the main photo is chosen as the last gallery
                            // entry after the add.
                            if (System.IO.File.Exists(wartoscPola))
                            {
                                try
                                {
                                    var galeria = zmienianyModel.PobierzGalerieZdjec();
                                    galeria.DodajZdjecie(wartoscPola);
                                    var zdjGlowne = galeria.PobierzZdjecia().LastOrDefault();
                                    if (zdjGlowne != null)
                                        galeria.UstawJakoPodstawowe(zdjGlowne);
                                }
                                catch (Exception ex)
                                {
                                    wynik.Bledy = wynik.Bledy + "Błąd dodawania Zdjęcia Głównego: " + ex.Message;
                                }
                            }
                            else
                                wynik.Bledy += "Błąd dodawania Zdjęcia Głównego: Nie znaleziono takiego pliku.\n";
                        }
                        else
                            wynik.Bledy += "Błąd dodawania Zdjęcia Głównego: Nierozpoznany format pliku.\n";
                    }
                }
            }
            // A failed save is turned into an exception so it shares the catch with exceptions
            // thrown by Zapisz. Both set the status to Blad, overriding Dodano or Zaktualizowano.
            try
            {
                if (!zmienianyModel.Zapisz())
                {
                    Rozszerzenia.WypiszBledy(zmienianyModel);
                    throw new Exception(Rozszerzenia.getBledy());
                }
            }
            catch (Exception ex)
            {
                wynik.Status = EStatusOperacji.Blad;
                wynik.Bledy = wynik.Bledy + ex.Message + "\n";
            }

            // Disposal happens after the save, whether it succeeded or not. Photo errors recorded
            // earlier leave the status unchanged and appear only in Bledy.
            zmienianyModel?.Dispose();
            return wynik;
        }
    }
}
