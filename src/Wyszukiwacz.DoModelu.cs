/*
 * Applies one imported spreadsheet row to an existing product model through the Sfera business
 * objects. Dodaj_DoModelu first maps each cell to a model action through the column schema at the
 * same position. It then takes one of two paths: detach a named variant from the model, or add
 * properties, save the model and, when the schema has a variant column, attach an assortment as a
 * variant and classify it by "name:value" features. The model business object is disposed after
 * its save on either path, and the later variant steps work on a freshly re-read model entity. It
 * uses the shared modeleManager and managerAsortymentow and reports the outcome in a
 * WynikOperacji.
 */
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows;

namespace Nexo_Import_Towarow_XLS {
    public static partial class Wyszukiwacz {
        /// <summary>
        /// Returns null for a row with no model data. Throws on fatal problems: an empty or unknown
        /// model symbol, a failed removal, a failed model save or a missing variant assortment.
        /// Non-fatal problems are collected in Bledy.
        /// </summary>
        public static WynikOperacji Dodaj_DoModelu(DataRow dTableRow, List<DGVRow> schemat) {
            WynikOperacji operation = new WynikOperacji();
            string symbolModelu = "";
            string symbolAsortymentu = "";
            List<string> dodajWlasciwosc = new List<string>();
            List<string> cechaWariantu = new List<string>();
            string wariantDoUsuniecie = null;
            InsERT.Moria.Asortymenty.IModel model = null;

            // The schema is read by cell position, so it needs at least as many entries as the row
            // has cells. Single-valued fields keep the last matching column, while property and
            // feature columns may repeat and every one is kept.
            for (int i = 0; i < dTableRow.ItemArray.Length; ++i) {
                var wybranePole = schemat[i].schemat.WybranePole.ToString();
                if (wybranePole.Equals("Model-Symbol")) {
                    symbolModelu = dTableRow.ItemArray[i].ToString();
                } else if (wybranePole.Equals("Model-UstawWariant")) {
                    symbolAsortymentu = dTableRow.ItemArray[i].ToString();
                } else if (wybranePole.Equals("Model-DodajWłaściwość")) {
                    dodajWlasciwosc.Add(dTableRow.ItemArray[i].ToString());
                } else if (wybranePole.Equals("Model-CechaWariantu")) {
                    cechaWariantu.Add(dTableRow.ItemArray[i].ToString());
                } else if (wybranePole.Equals("Model-UsuńWariant")) {
                    wariantDoUsuniecie = dTableRow.ItemArray[i].ToString();
                }
            }

            // This check runs before the no-data test below, so any row without a model symbol
            // throws, even one with no other model data.
            if (String.IsNullOrEmpty(symbolModelu)) {
                throw new Exception("Podano pusty symbol modelu");
            }

            // If the schema has a Model-UstawWariant column, the method keeps going even when the
            // row's cells are blank, so the variant validation further down can report the missing
            // value.
            if (dodajWlasciwosc.All(w => String.IsNullOrWhiteSpace(w)) &&
                cechaWariantu.All(c => String.IsNullOrWhiteSpace(c)) &&
                String.IsNullOrWhiteSpace(symbolAsortymentu) &&
                String.IsNullOrWhiteSpace(wariantDoUsuniecie) &&
                !schemat.Any(s => s.schemat.WybranePole == "Model-UstawWariant")) {
                                // wiersz nie posiada danych o modelu, przejdź dalej
                                return null;
                            }

            // Loads all models and compares full signatures case-insensitively, so "ab-1" matches
            // "AB-1", and the first match wins.
            InsERT.Moria.ModelDanych.Model modelCheck = modeleManager.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbolModelu.ToLower()).FirstOrDefault();
            if(modelCheck == null) {
                throw new Exception("Model o symbolu " + symbolModelu + " nie istnieje\n");
            } else { 
                // Opens the editable business object for the found entity. It is disposed in the
                // finally block of whichever branch runs.
                model = modeleManager.Znajdz(modelCheck);
            }

                //
                // USUWAM WARIANT
                //
                if (!String.IsNullOrWhiteSpace(wariantDoUsuniecie)) {
                    try {
                        operation.Symbol = wariantDoUsuniecie;
                        // The variant is looked up only among assortments already linked to this
                        // model, by case-insensitive symbol.
                        var wariantModelu = model.Dane.Asortymenty.FirstOrDefault(a => a.Symbol.ToLower() == wariantDoUsuniecie.ToLower());

                        if (wariantModelu == null) {
                            throw new Exception("Błąd usuwania wariantu \"" + wariantDoUsuniecie + "\" z modelu: Taki asortyment nie jest przypisany do tego modelu.");
                        }

                        if (model.Dane.Asortymenty.Any(x => x.Id == wariantModelu.Id)) {
                            using (var wariantAsortyment = managerAsortymentow.Znajdz(wariantModelu)) {
                            // Detaching clears the assortment's model reference and saves the
                            // assortment. The model itself is not saved on this path.
                            wariantAsortyment.Dane.Model = null;

                            if (wariantAsortyment.Zapisz()) {
                                operation.Status = EStatusOperacji.Usunieto;
                            } else {
                                Rozszerzenia.WypiszBledy(wariantAsortyment);
                                throw new Exception(Rozszerzenia.getBledy());
                            }
                            }
                        } else {
                            operation.Status = EStatusOperacji.Blad;
                            throw new Exception("Model nie posiada wariantu o symbolu \"" + wariantModelu.Symbol + "\"");
                        }
                        // Reports the removed variant's name alongside the symbol set above, and
                        // the rest of the method is skipped.
                        operation.Nazwa = wariantModelu.Nazwa;
                        return operation;
                    } catch (Exception ex) {
                        // Any failure here, including the not-found case, is rethrown with a
                        // prefix, so the caller gets an exception instead of this operation.
                        operation.Status = EStatusOperacji.Blad;
                        throw new Exception("Błąd usuwania wariantu: " + ex.Message);
                    } finally {
                        // Disposal errors are swallowed so they cannot hide the result or the
                        // original exception.
                        try {
                            model.Dispose();
                        } catch (Exception ex) { }
                    }
                } else {// dodawanie / aktualizacja właściwości i cech modelu jeśli nie usuwam wariantu
                        //
                        // IMPORTUJĘ DO MODELU WŁAŚCIWOŚCI
                        //
                        if (dodajWlasciwosc.Count > 0) {
                        // Each failed property is appended to Bledy and the loop goes on, so one
                        // bad entry stops neither the others nor the model save.
                        for (int i = 0; i < dodajWlasciwosc.Count; i++) {
                            if (!String.IsNullOrEmpty(dodajWlasciwosc[i])) {
                                try {
                                    Dodaj_WlasciwoscModelu(model, dodajWlasciwosc[i]);
                                } catch (Exception ex) {
                                    operation.Bledy += "Błąd podczas ustalania właściwości " + dodajWlasciwosc[i] + ": " + ex.Message;
                                }
                            }
                        }
                    }
                        //
                        // IMPORTUJĘ DO MODELU CECHY WŁAŚCIWOŚCI
                        //
                        if (cechaWariantu.Count > 0) {
                        // Feature entries go through the same helper as property entries, passing
                        // the whole raw string such as "Kolor: Czerwony", before the model is
                        // saved. Their errors are collected the same way.
                        for (int i = 0; i < cechaWariantu.Count; i++) {
                            if (!String.IsNullOrEmpty(cechaWariantu[i])) {
                                try {
                                    Dodaj_WlasciwoscModelu(model, cechaWariantu[i]);
                                } catch (Exception ex) {
                                    operation.Bledy += "Błąd podczas przypisywania właściwości " + cechaWariantu[i] + ": " + ex.Message;
                                }
                            }
                        }
                    }

                        //
                        // ZAPISUJĘ ZMIANY W URUCHOMIONYM MODELU ORAZ WYCIĄGAM ODŚWIEŻONY MODEL DO DALSZYCH OPERACJI
                        //
                        int modelId = model.Dane.Id;
                        // The Id is read before this try because the model object is disposed in
                        // the finally block.
                        try {

                            // Success marks the row as updated. This status stays even if the
                            // variant steps below add errors later.
                            if (model.Zapisz()) {
                                operation.Status = EStatusOperacji.Zaktualizowano;
                            } else {
                                Rozszerzenia.WypiszBledy(model);
                                throw new Exception(Rozszerzenia.getBledy());
                            }
                        } catch (Exception ex) {
                        // Unlike property errors, a failed model save aborts the row: the status
                        // and message are set, then a new exception is thrown.
                        operation.Status = EStatusOperacji.Blad;
                        operation.Bledy += ex.Message + "\n";
                            throw new Exception("Błąd zapisu modelu po dodaniu właściwości - " + ex.Message);
                        } finally {
                            try {
                                model.Dispose();
                            } catch (Exception ex) { }
                        }


                        // The entity is re-read by Id after the save, so variant assignment and
                        // classification see the saved properties and not the pre-save copy.
                        modelCheck = modeleManager.Dane.Wszystkie().Where(m => m.Id == modelId).FirstOrDefault();
                    }

                    //
                    // USTAWIAM WARIANT DLA MODELU - STÓŁ, HOKEJÓWKA, ITP
                    //
                    if (schemat.Any(s => s.schemat.WybranePole == "Model-UstawWariant")) {
                        // Runs only when the schema defines a variant column. For example, a row
                        // with model "M1" and an empty variant cell throws here.
                        if (symbolModelu == "" && symbolAsortymentu != "") {
                                throw new Exception("Puste pole Model-Symbol, uzupełnij je aby zdefiniować do jakiego modelu ma zostać przypisany asortyment + " + symbolAsortymentu + "\n");
                            } else if (symbolModelu != "" && symbolAsortymentu == "") {
                                throw new Exception("Puste pole Model-UstawWariant, uzupełnij je aby zdefiniować który asortyment przypisać do modelu " + symbolModelu + "\n");
                            } else if (symbolModelu == "" && symbolAsortymentu == "") {
                                return null;
                            }
                            // Searches all assortments, not just the model's own, by
                            // case-insensitive symbol, and the first match wins.
                            var asortyment = managerAsortymentow.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == symbolAsortymentu.ToLower()).FirstOrDefault();
                            InsERT.Moria.Asortymenty.IAsortyment wariant = null;
                            if (asortyment == null) {
                                throw new Exception("Asortyment o symbolu " + symbolAsortymentu + " nie istnieje\n");
                            }
                            wariant = managerAsortymentow.Znajdz(asortyment);
                            // The assortment is added only if no linked assortment has the same
                            // symbol, so importing the same row twice adds no duplicate.
                            if (!modelCheck.Asortymenty.Any(a => a.Symbol.ToLower() == symbolAsortymentu.ToLower())) {
                                modelCheck.Asortymenty.Add(asortyment);
                            }
                            // Links the variant to the refreshed model entity. This reference is
                            // persisted by the variant save at the end.
                            wariant.Dane.Model = modelCheck;

                        //
                        // klasyfikuję asortyment
                        //
                        for (int i = 0; i < cechaWariantu.Count; i++) {
                            // Blank feature cells are skipped.
                            if (!String.IsNullOrEmpty(cechaWariantu[i])) {
                                try {
                                    // Example: "Kolor: Czerwony" gives the name "Kolor" and the
                                    // value "Czerwony" after trimming. An entry with no colon or
                                    // with more than one colon is skipped without any message.
                                    string[] cechaNazwaWartosc = cechaWariantu[i].Split(':');

                                    if (cechaNazwaWartosc.Count() == 2) {
                                        cechaNazwaWartosc[0] = cechaNazwaWartosc[0].Trim(); // nazwa cechy
                                        cechaNazwaWartosc[1] = cechaNazwaWartosc[1].Trim(); // wartosc cechy
                                        // The name may match either the property's symbol or its
                                        // name, case-insensitively, with the stored side trimmed.
                                        InsERT.Moria.ModelDanych.WlasciwoscModelu wlasciwoscModelu = modelCheck.WlasciwosciModelu.Where(x => x.Wlasciwosc.Symbol.ToLower().Trim() == cechaNazwaWartosc[0].ToLower() || x.Wlasciwosc.Nazwa.ToLower().Trim() == cechaNazwaWartosc[0].ToLower()).FirstOrDefault();

                                        // This exception is caught below and appended to Bledy, so
                                        // a missing property skips only this one feature.
                                        if(wlasciwoscModelu == null) {
                        throw new Exception("Model nie ma przypisanej właściowści \"" + cechaNazwaWartosc[0] + "\". Przypisz ją najpierw, aby móc ustawiać warianty.");
                                        }

                                        // The assortment's property entry is matched to the model
                                        // property by the underlying property Id.
                                        InsERT.Moria.ModelDanych.WlasciwoscAsortymentu wlasciwoscAsortymentu = wariant.Dane.WlasciwosciAsortymentu.Where(x => x.Wlasciwosc.Id == wlasciwoscModelu.Wlasciwosc.Id).FirstOrDefault();

                                        if (wlasciwoscAsortymentu == null) {
                                            wlasciwoscAsortymentu = new InsERT.Moria.ModelDanych.WlasciwoscAsortymentu();
                                            wariant.Dane.WlasciwosciAsortymentu.Add(wlasciwoscAsortymentu);
                                            wlasciwoscAsortymentu.Wlasciwosc = wlasciwoscModelu.Wlasciwosc;
                                            // A new entry copies the required and unique flags
                                            // from the model's definition of the property.
                                            wlasciwoscAsortymentu.Wymagana = wlasciwoscModelu.Wymagana;
                                            wlasciwoscAsortymentu.Unikalna = wlasciwoscModelu.Unikalna;
                                        }

                                        if (wlasciwoscAsortymentu != null) {
                                            if (wlasciwoscAsortymentu.CechyAsortymentu.Count > 1) { // wyczyszczenie wszystkich cech i przypisanie jednej jaka ma byc, na wypadek gdyby wariant pojawił sie na imporcie drugi raz 
                                                wlasciwoscAsortymentu.CechyAsortymentu.Clear();
                                            }
                                            // If the requested value is already the single
                                            // assigned feature, nothing changes and the name and
                                            // description are not regenerated. With zero features,
                                            // the list is cleared and the value is added.
                                            if (wlasciwoscAsortymentu.CechyAsortymentu.FirstOrDefault(x => x.Nazwa.ToLower().Trim() == cechaNazwaWartosc[1].ToLower()) == null) {
                                                wlasciwoscAsortymentu.CechyAsortymentu.Clear();
                                                // The feature is looked up in the property's full
                                                // list of features by trimmed, case-insensitive
                                                // name.
                                                var cechaAsort = wlasciwoscModelu.Wlasciwosc.CechyAsortymentu.Where(c => c.Nazwa.ToLower().Trim() == cechaNazwaWartosc[1].ToLower()).FirstOrDefault();

                                                if (cechaAsort != null) {
                                                    wlasciwoscAsortymentu.CechyAsortymentu.Add(cechaAsort);
                                                } else {
                                                    // An unknown value falls back to the model
                                                    // property's default feature, and the substitution
                                                    // is noted in Bledy.
                                                    wlasciwoscAsortymentu.CechyAsortymentu.Add(wlasciwoscModelu.DomyslnaCechaAsortymentu);
                                                    operation.Bledy += "Nie znaleziono Cechy " + cechaNazwaWartosc[1] + " dla Wariantu modelu, więc przypisany domyślną";
                                                }

                                            // The description and name are regenerated only after
                                            // a feature has changed, so the variant's generated
                                            // texts follow its current classification.
                                            wariant.WygenerujOpisWariantu();
                                            wariant.WygenerujNazweWariantu();
                        }
                                        }
                                    }
                                } catch (Exception ex) {
                                    // A failure in one feature is recorded and the loop continues
                                    // with the next one.
                                    operation.Bledy += "Nie dodano Cechy do Wariantu modelu:" + ex.Message;
                                }
                            }
                        }
                        try {
                            // A failed save is appended to Bledy rather than thrown, so the status
                            // stays Zaktualizowano and the operation is still returned. The
                            // assortment is disposed on both paths, and in the catch if the save
                            // throws.
                            if (!wariant.Zapisz()) {
                                Rozszerzenia.WypiszBledy(wariant);
                                wariant.Dispose();
                                throw new Exception(Rozszerzenia.getBledy());
                            } else {
                                wariant.Dispose();
                            }
                        } catch (Exception ex) {
                            wariant.Dispose();
                            operation.Bledy += "Nie udało się dodać Wariantu do modelu:" + ex.Message;
                        }
                    }

                // The result is labeled with the model symbol and with the name from the re-read
                // entity.
                operation.Symbol = symbolModelu;
                operation.Nazwa = modelCheck.Nazwa;
                // The operation kind comes from the shared settings, not from the row.
                operation.RodzajOperacji = WyszukiwaczUstawienia.RodzajOperacji;


            // On this path the status is still Zaktualizowano from the model save, and any variant
            // problems appear only in Bledy.
            return operation;
        }
    }
}
