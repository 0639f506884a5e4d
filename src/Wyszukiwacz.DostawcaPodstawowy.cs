/*
 * Applies one spreadsheet cell to an item (asor) in the nexo database: fields of the item's
 * primary supplier, and removal of its producer, a supplier or a receiver. Each call takes a
 * column name (parametr) and the cell text (wartosc), picks the matching case and changes asor in
 * place. An empty cell skips the column, and failures do not propagate but are appended as lines
 * to wynikOperacji.Bledy. Every primary-supplier field except the supplier itself needs
 * asor.Dostawcy.Podstawowy to be set already, so within a row DostawcaPodstawowy-SymbolPodmiotu
 * has to be applied before them. Contractors, delivery qualities and currencies are looked up
 * through podmiotyManager, jakosciDostaw and walutyManager.
 */
using InsERT.Moria.API;
using InsERT.Moria.ModelDanych;
using System;
using System.Linq;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
		#region Sekcja: Dostawca Podstawowy
        /// <summary>
        /// Handles the DostawcaPodstawowy-* columns plus DostawcaPodstawowy-Usuń; any other column
        /// name reaches default and changes nothing, so the caller can offer every column to this
        /// method.
        /// </summary>
        public static void PrzeszukajDostawcaPodstawowy(string parametr, string wartosc, ref InsERT.Moria.Asortymenty.IAsortyment asor, WynikOperacji wynikOperacji)
        {
			switch (parametr)
			{
                
				/*
					z poziomu interfejsu mozna ustawiacz:
					- dostawce (podstawowy): DostawcaPodstawowy-SymbolPodmiotu
					- usunac dostawce (podstawowy): DostawcaPodstawowy-Usuń
                    
			*/

				case "DostawcaPodstawowy-SymbolPodmiotu":
			
					// An empty cell leaves the current primary supplier unchanged instead of
					// clearing it.
					if (string.IsNullOrEmpty(wartosc))
						break;

					{	
                        // Removes spaces and hyphens so a NIP typed as "123-456-78-90" is compared
                        // as "1234567890"; the full signature is still compared against the
                        // untouched text.
                        string wartoscBezKresek = wartosc.Replace(" ", "").Replace("-", "");
                        // A contractor matches on either its full signature, compared
                        // case-insensitively, or its NIP; if several match, the first one returned
                        // is used.
                        Podmiot? podmiot = podmiotyManager.Dane.Wszystkie().Where(p => 
                            p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() || p.NIP == wartoscBezKresek).FirstOrDefault();
						if (podmiot != null)
						{
                            try
                            {
                                // The contractor is added as a supplier only when the item has no
                                // per-contractor data for it yet, so the same contractor is not
                                // added twice.
                                if (!asor.Dane.DaneAsortymentuDlaPodmiotow.Any(d => d.Podmiot.Id == podmiot.Id))
                                {
									asor.Dostawcy.Dodaj(podmiot);
                                }
								// First throws if no entry exists for the contractor even after
								// Dodaj; that lands in the catch below and is reported.
								DaneAsortymentuDlaPodmiotu daneDostawcy = asor.Dane.DaneAsortymentuDlaPodmiotow.Where(d => d.Podmiot.Id == podmiot.Id).First();
								// Assigning the per-contractor entry is what makes this contractor
								// the primary supplier.
								asor.Dostawcy.Podstawowy = daneDostawcy;
								
						    }
						    catch (Exception ex)
						    {
							    wynikOperacji.Bledy += "Bład podczas ustawiania DostawcaPodstawowy-SymbolPodmiotu: " + ex.Message + "\n";
						    }
						}
						else
						{
							// A value that matches no contractor is reported, and the primary
							// supplier stays unchanged.
							wynikOperacji.Bledy += "Błąd przy ustawianiu DostawcaPodstawowy-SymbolPodmiotu - nie znaleziono takiego dostawcy w bazie (" + wartosc + ").\n";
						}
						break;
					}

                case "DostawcaPodstawowy-Usuń":

                    if (string.IsNullOrEmpty(wartosc))
                        break;
                    
                    try
                    {
						// Only an explicit true removes; a result of false or null leaves the
						// supplier in place without any error.
						bool? u = GetBoolValue(wartosc, true);
                        if (u == true)
                        {
							// With no primary supplier, p is null and reading p.Podmiot throws;
							// the catch below records that as an error.
							DaneAsortymentuDlaPodmiotu p = asor.Dostawcy.Podstawowy;
							asor.Dostawcy.Usun(p.Podmiot);
                        }
                        // Leaves the switch from inside the try; the break after the catch is
                        // reached only when an exception was caught.
                        break;
                    }
                    catch (Exception ex)
                    {
                        wynikOperacji.Bledy += "Błąd podczas operacji DostawcaPodstawowy-Usuń: " + ex.Message + "\n";
                    }
                    break;
				
				//dostawcy sa inaczej jak producent i odbiorcy:
				//1. mozemy ustalic dostawce podstawowego
				//2. edytowac jego pole `symbol u kontrachenta" i inne

				case "DostawcaPodstawowy-SymbolUKontrahenta":

                    // With KluczWyszukiwania set to SymbolDostawcy, this column is written only to a
                    // new item; a stored one keeps the symbol it was found by.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.SymbolDostawcy && asor.Dane.Id > 0)
						break;
					if (string.IsNullOrEmpty(wartosc))
						break;

                    try
                    {
                        // The same guard opens every field case below: throwing here turns a
                        // missing primary supplier into a message in Bledy rather than a crash.
                        if (asor.Dostawcy.Podstawowy == null)
                            throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
						// Stores the supplier's own symbol for this item.
						asor.Dostawcy.Podstawowy.Symbol = wartosc;
                    }
                    catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-SymbolUKontrahenta: " + ex.Message + "\n";
                    }					

                    break;

                case "DostawcaPodstawowy-NazwaUKontrahenta":

                    if (string.IsNullOrEmpty(wartosc))
                        break;

                    try
                    {
                        if (asor.Dostawcy.Podstawowy == null)
                            throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
						// Stores the supplier's own name for this item.
						asor.Dostawcy.Podstawowy.Nazwa = wartosc;
                    }
                    catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-NazwaUKontrahenta: " + ex.Message + "\n";
                    }					

                    break;

				case "DostawcaPodstawowy-Ocena":

                    if (string.IsNullOrEmpty(wartosc))
                        break;

                    try
                    {
                        if (asor.Dostawcy.Podstawowy == null)
                            throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");

						// The cell is trimmed and compared case-insensitively, so " Dobra "
						// matches a quality named "dobra"; an unknown name is reported, not
						// created.
						JakoscDostawy? jakosc = jakosciDostaw.Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == wartosc.Trim().ToLower()).FirstOrDefault();

						if (jakosc != null)
						{
							asor.Dostawcy.Podstawowy.JakoscDostawy = jakosc;
						}
						else
						{
							throw new Exception("nie znaleziono jakości dostawy o nazwie [" + wartosc + "]. Należy dodać ją do nexo.");
						}
						
                    }
                    catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-Ocena: " + ex.Message + "\n";
                    }					

                    break;

				
				case "DostawcaPodstawowy-TerminRealizacji":

                    if (string.IsNullOrEmpty(wartosc))
                        break;
					
					// A cell that CzyWartoscDoResetowania accepts clears the delivery time to null
					// instead of being parsed as a number.
					if (CzyWartoscDoResetowania(wartosc))
					{
						try
                        {
                            if (asor.Dostawcy.Podstawowy == null)
                                throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
                            asor.Dostawcy.Podstawowy.SredniCzasDostawy = null;
                        }
                        catch (Exception ex)
                        {
							wynikOperacji.Bledy += "Błąd czyszczeniu pola DostawcaPodstawowy-TerminRealizacji: " + ex.Message + "\n";
                        }
						break;
					}
					
					int termin;
					// Only whole numbers are accepted: "7" sets 7, while "7,5" or "abc" fail and
					// are reported as a read error.
					bool ok = int.TryParse(wartosc, out termin);
                    if (ok)
                    {
						try
                        {
                            if (asor.Dostawcy.Podstawowy == null)
                                throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
                            asor.Dostawcy.Podstawowy.SredniCzasDostawy = termin;
                        }
                        catch (Exception ex)
                        {
							wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowyCzasDostawy: " + ex.Message + "\n";
                        }
						break;
                    }
					else
					{
						wynikOperacji.Bledy += "Błąd przy odczycie DostawcaPodstawowy-TerminRealizacji.\n";
						break;
					}

				case "DostawcaPodstawowy-Uwagi":

                    if (string.IsNullOrEmpty(wartosc))
                        break;
					
					try
                    {
                        if (asor.Dostawcy.Podstawowy == null)
                            throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
                        asor.Dostawcy.Podstawowy.Uwagi = wartosc;
                    }
                    catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-Uwagi: " + ex.Message + "\n";
                    }

					break;

				case "DostawcaPodstawowy-CenaDeklarowanaNetto":

                    if (string.IsNullOrEmpty(wartosc))
                        break;
					
					// CzyscCene normalises the price text before parsing; the parse then follows
					// the current culture's number format.
					wartosc = CzyscCene(wartosc);

					// The starting value 1 is never used, because TryParse overwrites it whether
					// or not it succeeds.
					decimal deklaracjanetto = 1;
					ok = decimal.TryParse(wartosc, out deklaracjanetto);
                    if (ok)
                    {
						try
                        {
                            if (asor.Dostawcy.Podstawowy == null)
                                throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
                            asor.Dostawcy.Podstawowy.CenaDeklarowana = deklaracjanetto;
							// Marks the declared price as net; the Brutto column sets the same
							// price and flag, so whichever of the two columns runs later wins.
							asor.Dostawcy.Podstawowy.CenaBrutto = false;
                        }
                        catch (Exception ex)
                        {
							wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-CenaDeklarowanaNetto: " + ex.Message + "\n";
                        }
						break;
                    }
					else
					{
						wynikOperacji.Bledy += "Błąd przy odczycie DostawcaPodstawowy-CenaDeklarowanaNetto - wartość musi być liczbowa.\n";
						break;
					}

				case "DostawcaPodstawowy-CenaDeklarowanaBrutto":

                    if (string.IsNullOrEmpty(wartosc))
                        break;
					
					wartosc = CzyscCene(wartosc);

					decimal deklaracjabrutto = 1;
					ok = decimal.TryParse(wartosc, out deklaracjabrutto);
                    if (ok)
                    {
						try
                        {
                            if (asor.Dostawcy.Podstawowy == null)
                                throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
                            asor.Dostawcy.Podstawowy.CenaDeklarowana = deklaracjabrutto;
							// Marks the declared price as gross.
							asor.Dostawcy.Podstawowy.CenaBrutto = true;
                        }
                        catch (Exception ex)
                        {
							wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-CenaDeklarowanaBrutto: " + ex.Message + "\n";
                        }
						break;
                    }
					else
					{
						wynikOperacji.Bledy += "Błąd przy odczycie DostawcaPodstawowy-CenaDeklarowanaBrutto - wartość musi być liczbowa.\n";
						break;
					}

				case "DostawcaPodstawowy-CenaDeklarowanaWaluta":

                    if (string.IsNullOrEmpty(wartosc))
                        break;
					
					try
                    {
                        if (asor.Dostawcy.Podstawowy == null)
                            throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");
						
						// The currency symbol is compared case-insensitively, so "eur" matches
						// "EUR"; a symbol not present in nexo is reported.
						Waluta? waluta = walutyManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == wartosc.ToLower()).FirstOrDefault();

						if(waluta != null)
						{
							asor.Dostawcy.Podstawowy.WalutaCenyDeklarowanej = waluta;
						}
						else
						{
							throw new Exception("Nie znaleziono w nexo waluty o symbolu " + wartosc);
						}
                    }
                    catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas ustawiania waluty ceny deklarowanej: " + ex.Message + "\n";
                    }
					break;

				case "DostawcaPodstawowy-RodzajRabatu":

                    if (string.IsNullOrEmpty(wartosc))
                        break;

					try
                    {
                        if (asor.Dostawcy.Podstawowy == null)
                            throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");

						// The codes are case-sensitive and map KC→1, PC→2, KW→3, PW→4; lowercase
						// "kc" or any other text is rejected.
						if (wartosc == "KC")
                            asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu = 1;
						else if (wartosc == "PC")
                            asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu = 2;
						else if (wartosc == "KW")
                            asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu = 3;
						else if (wartosc == "PW")
                            asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu = 4;
						else
                        {
							throw new Exception("Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)");
						}


                    }
                    catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-RodzajRabatu: " + ex.Message + "\n";
                    }
					break;

				case "DostawcaPodstawowy-Rabat":

                    if (!string.IsNullOrEmpty(wartosc))
					{
						// The discount is cleaned and parsed the same way as the declared prices.
						wartosc = CzyscCene(wartosc);

						decimal rabat = 1;
						ok = decimal.TryParse(wartosc, out rabat);
						if (ok)
						{
							try
                            {
                                if (asor.Dostawcy.Podstawowy == null)
                                    throw new Exception("Najpierw zdefiniuj dostawcę używając DostawcaPodstawowy-SymbolPodmiotu\"");

								// With no discount kind set yet, kind 2 (PC) is assumed, so an
								// imported discount is then read as a percentage.
								if (asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu == null)
								{
									asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu = 2; 
								}


                                //procenty w percenty zamiana
								if (asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu == 2 || asor.Dostawcy.Podstawowy.RodzajDeklarowanegoRabatu == 4)
								{
									// Values above 1 are taken as whole percentages: "15" becomes
									// 0.15, while "0.5" and "1" are kept as they are; kinds 1 and
									// 3 are always stored as given.
									if (rabat > 1)
									{
										rabat = rabat / 100;
									}
								}

                                // The stored value depends on the discount kind already on the
                                // supplier entry, so a RodzajRabatu column must be applied before
                                // this one to take effect.
                                asor.Dostawcy.Podstawowy.RabatDeklarowany = rabat;
                            }
                            catch (Exception ex)
                            {
								wynikOperacji.Bledy += "Błąd podczas ustawiania DostawcaPodstawowy-Rabat: " + ex.Message + "\n";
                            }
						}
						else
						{
							wynikOperacji.Bledy += "Błąd przy odczycie DostawcaPodstawowy-Rabat - wartość musi być liczbowa.\n";
							break;
						}
					}
					break;

				// Columns that belong to other sections are ignored here.
				default:
					break;
			} 
        }
        #endregion

        #region Sekcja:  prod oraz dost i odb tylko do usuwania
        /// <summary>
        /// Handles only removal columns; DostawcaPodstawowy-Usuń is handled in
        /// PrzeszukajDostawcaPodstawowy.
        /// </summary>
        public static void PrzeszukajProdDostOdbDoUsuwania(string parametr, string wartosc, ref InsERT.Moria.Asortymenty.IAsortyment asor, WynikOperacji wynikOperacji)
        {
			// Only the producer, supplier and receiver removal columns are handled; any other
			// column name is ignored.
			switch (parametr)
			{
				case "Producent-Usuń":
			  		if (string.IsNullOrEmpty(wartosc))
                        break;

                    try
					{
						// As with supplier removal, only an explicit true removes the producer;
						// false or null leave it.
						bool? u = GetBoolValue(wartosc, true);
                        if (u == true)
                        {
							// Removes the item's producer; no contractor lookup is needed because
							// an item has a single producer.
							asor.Producent.Usun();
                        }
						break;
                    }
					catch (Exception ex)
                    {
						wynikOperacji.Bledy += "Błąd podczas operacji Producent-Usuń: " + ex.Message + "\n";
                    }

					break;

				case "Dostawca-Usuń":

					if (string.IsNullOrEmpty(wartosc))
                        break;

					try
					{	
                        // The supplier to remove is found the same way as in
                        // DostawcaPodstawowy-SymbolPodmiotu: by full signature, or by NIP with
                        // spaces and hyphens removed.
                        string wartoscBezKresek = wartosc.Replace(" ", "").Replace("-", "");
                        Podmiot? podmiot = podmiotyManager.Dane.Wszystkie().Where(p => 
                            p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() || p.NIP == wartoscBezKresek).FirstOrDefault();
						if (podmiot != null)
						{
                            // Removes the contractor from the item's suppliers, whether or not it
                            // is the primary one.
                            asor.Dostawcy.Usun(podmiot);
						}
						else
						{
							// A value that matches no contractor is thrown so the catch reports it
							// together with the cell text.
							throw new Exception("Nie znaleziono takiego dostawcy w bazie (" + wartosc + ")");
						}	
					}
					catch(Exception ex)
					{
						wynikOperacji.Bledy += "Błąd podczas operacji Dostawca-Usuń: " + ex.Message + "\n";
						break;
					}
				break;

				case "Odbiorca-Usuń":

					if (string.IsNullOrEmpty(wartosc))
                        break;

					try
					{	
                        // Receivers are matched with the same signature-or-NIP rule that suppliers
                        // use.
                        string wartoscBezKresek = wartosc.Replace(" ", "").Replace("-", "");
                        Podmiot? podmiot = podmiotyManager.Dane.Wszystkie().Where(p => 
                            p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() || p.NIP == wartoscBezKresek).FirstOrDefault();
						if (podmiot != null)
						{
                            // Removes the contractor from the item's receivers; a failure is
                            // recorded in Bledy and the row goes on.
                            asor.Odbiorcy.Usun(podmiot);
						}
						else
						{
							throw new Exception("Nie znaleziono takiego odbiorcy w bazie (" + wartosc + ")");
						}	
					}
					catch(Exception ex)
					{
						wynikOperacji.Bledy += "Błąd podczas operacji Odbiorca-Usuń: " + ex.Message + "\n";
						break;
					}
			    break;


                default:
					break;
			} 
        }
        #endregion
    }
}
