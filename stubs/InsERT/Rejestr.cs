// Stand-in for the ERP's SDK (see Sfera.cs): which manager the connection gives for each type,
// and what a new database holds.
using System;
using System.Collections.Generic;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;

namespace InsERT.Mox.ObiektyBiznesowe
{
    public partial class Baza
    {
        /// <summary>
        /// Fabryki maps each manager interface to a function that builds its manager over a given
        /// Baza. Wypelnij seeds a new database with two units, five VAT rates and four product
        /// kinds. Each kind gets a template that uses the unit SymbolSztuki and the first rate
        /// added, "23". The seed also adds a PLN currency with a price list, one warehouse and one
        /// own company. DaneDomyslne lookups in Slowniki.cs find these entities by the same
        /// symbols.
        /// </summary>
        internal const string SymbolSztuki = "szt";

        internal static readonly Dictionary<Type, Func<Baza, object>> Fabryki = new Dictionary<Type, Func<Baza, object>>
        {
            { typeof(IAsortymenty), b => new Asortymenty(b) },
            { typeof(IJednostkiMiar), b => new JednostkiMiar(b) },
            { typeof(IGrupyAsortymentu), b => new GrupyAsortymentu(b) },
            { typeof(IDzialySprzedazy), b => new DzialySprzedazy(b) },
            { typeof(ICechyAsortymentu), b => new CechyAsortymentu(b) },
            { typeof(IWlasciwosci), b => new Wlasciwosci(b) },
            { typeof(IJakosciDostaw), b => new JakosciDostaw(b) },
            { typeof(IRodzajeAsortymentu), b => new RodzajeAsortymentu(b) },
            { typeof(ISzablonyAsortymentu), b => new SzablonyAsortymentu(b) },
            { typeof(IModele), b => new Modele(b) },
            { typeof(InsERT.Moria.Slowniki.IStawkiVat), b => new InsERT.Moria.Slowniki.StawkiVat(b) },
            { typeof(InsERT.Moria.Waluty.IWaluty), b => new InsERT.Moria.Waluty.Waluty(b) },
            { typeof(InsERT.Moria.Promocje.IMinimalneMarze), b => new InsERT.Moria.Promocje.MinimalneMarze(b) },
            { typeof(InsERT.Moria.Klienci.IPodmioty), b => new InsERT.Moria.Klienci.Podmioty(b) },
            { typeof(InsERT.Moria.Klienci.IPanstwa), b => new InsERT.Moria.Klienci.Panstwa(b) },
            { typeof(InsERT.Moria.Flagi.IFlagiWlasne), b => new InsERT.Moria.Flagi.FlagiWlasne(b) },
            { typeof(InsERT.Moria.ModelOrganizacyjny.IMagazyny), b => new InsERT.Moria.ModelOrganizacyjny.Magazyny(b) },
            { typeof(InsERT.Moria.PolaWlasne2.IProstePolaWlasne), b => new InsERT.Moria.PolaWlasne2.ProstePolaWlasne(b) },
            { typeof(InsERT.Moria.PolaWlasne2.IZaawansowanePolaWlasne), b => new InsERT.Moria.PolaWlasne2.ZaawansowanePolaWlasne(b) },
            { typeof(InsERT.Moria.BibliotekaZalacznikow.IBibliotekaZalacznikow), b => new InsERT.Moria.BibliotekaZalacznikow.BibliotekaZalacznikow(b) },
            { typeof(InsERT.Moria.CennikiICeny.ICenniki), b => new InsERT.Moria.CennikiICeny.Cenniki(b) },
            { typeof(InsERT.Moria.CennikiICeny.IPozycjeCennika), b => new InsERT.Moria.CennikiICeny.PozycjeCennika(b) },
            { typeof(InsERT.Moria.BibliotekaDokumentow.IKategorieElementuBibliotekiDokumentow), b => new InsERT.Moria.BibliotekaDokumentow.KategorieElementuBibliotekiDokumentow(b) },
        };

        /// <summary>What the program takes as given in every database.</summary>
        private void Wypelnij()
        {
            Operatorzy["Szef"] = "";

            var sztuka = Dodaj(new JednostkaMiary { Symbol = SymbolSztuki, Nazwa = "sztuka" });
            Dodaj(new JednostkaMiary { Symbol = "kg", Nazwa = "kilogram", Precyzja = 3 });

            StawkaVat stawka23 = null;
            foreach (string symbol in new[] { "23", "8", "5", "0", "zw" })
            {
                var s = Dodaj(new StawkaVat { Symbol = symbol, Nazwa = symbol == "zw" ? "zw" : symbol + "%" });
                stawka23 ??= s;
            }

            foreach (var (symbol, nazwa) in new[] { ("TW", "Towar"), ("US", "Usługa"), ("OP", "Opakowanie"), ("KPL", "Komplet") })
            {
                var rodzaj = Dodaj(new RodzajAsortymentu { Symbol = symbol, Nazwa = nazwa });
                Dodaj(new SzablonAsortymentu { Nazwa = nazwa, Rodzaj = rodzaj, JednostkaMiary = sztuka, StawkaVatSprzedaz = stawka23, StawkaVatKupno = stawka23 });
            }

            var pln = Dodaj(new Waluta { Symbol = "PLN", Nazwa = "złoty polski" });
            Dodaj(new Cennik { Tytul = "Podstawowy", Waluta = pln });
            Dodaj(new Magazyn { Symbol = "MAG", Nazwa = "Magazyn główny" });
            Dodaj(new Podmiot { Sygnatura = new Sygnatura { PelnaSygnatura = "MOJA FIRMA" }, Nazwa = "Moja firma", NIP = "", NIPUE = "", MojaFirma = true });
        }
    }
}
