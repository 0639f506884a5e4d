// Stand-in for the ERP's SDK (see Sfera.cs): custom fields (InsERT.Moria.PolaWlasne2). The
// definitions of advanced custom fields are entities of the database (ZaawansowanePoleWlasne); their
// values are kept on the product (Asortyment.PolaWlasneAdv).
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.PolaWlasne2
{
    /// <summary>
    /// Definitions of advanced custom fields are ZaawansowanePoleWlasne entities read from the Baza
    /// through Zbior, and ZaawansowanePolaWlasne returns those whose TypObiektu is the requested
    /// type. PolaWlasneAdv2Accessor first looks a field's definition up by name among Asortyment
    /// fields, throwing ArgumentException when none matches. It then stores the value in the
    /// product's PolaWlasneAdv under that name, and a null value removes the entry. Dictionary
    /// reads return the definition's WartosciInt or WartosciGuid list, or every entity of the
    /// system dictionary's type, so the tylkoAktywne flag changes nothing here.
    /// </summary>
    public enum RodzajSlownikowegoZrodlaDanych
    {
        Wlasny,
        Sql,
        SystemSfery,
        ListaWartosci,
        PolaWlasne,
        Encje
    }

    public enum TypSkalarnyZaawansowanegoPolaWlasnego
    {
        Tekstowy,
        Opis,
        Data,
        LiczbaCalkowita,
        LiczbaRzeczywista,
        WartoscLogiczna
    }

    public interface ISlownikoweZrodloDanych
    {
        Type TypKlucza { get; }
        Type TypEncji { get; }
    }

    public interface ISlownikoweZrodloDanych<TKlucz> : ISlownikoweZrodloDanych
    {
    }

    public interface ISlownikoweZrodloDanych<TKlucz, TPozycja> : ISlownikoweZrodloDanych<TKlucz>
    {
        IQueryable<TPozycja> UtworzZapytanieLinqTypowane();
    }

    public class PozycjaSlownikaWlasnego
    {
        public int Id { get; set; }
        public string Wartosc { get; set; }
        public bool Aktywna { get; set; } = true;
    }

    public class PozycjaSlownika<TKlucz>
    {
        public TKlucz Klucz { get; set; }
        public string Wartosc { get; set; }
    }

    public interface IZaawansowanePoleWlasne
    {
        string Nazwa { get; }
        TypSkalarnyZaawansowanegoPolaWlasnego Typ { get; }
        bool JestReferencjaDoSlownika { get; }
        RodzajSlownikowegoZrodlaDanych RodzajSlownika { get; }
        ISlownikoweZrodloDanych PobierzDefinicjeSlownika();
    }

    /// <summary>The definition of an advanced custom field of one kind of object.</summary>
    public class ZaawansowanePoleWlasne : Encja, IZaawansowanePoleWlasne, ISlownikoweZrodloDanych<int, PozycjaSlownikaWlasnego>
    {
        public Type TypObiektu { get; set; } = typeof(Asortyment);
        public string Nazwa { get; set; }
        public TypSkalarnyZaawansowanegoPolaWlasnego Typ { get; set; }
        public RodzajSlownikowegoZrodlaDanych? Slownik { get; set; }
        public bool JestReferencjaDoSlownika => Slownik != null;
        public RodzajSlownikowegoZrodlaDanych RodzajSlownika => Slownik ?? default(RodzajSlownikowegoZrodlaDanych);
        /// <summary>The key type of a dictionary's entries (int or Guid).</summary>
        public Type TypKlucza { get; set; } = typeof(int);
        /// <summary>The entity a system dictionary lists (Waluta, Magazyn, RachunekBankowy).</summary>
        public Type TypEncji { get; set; }
        public List<PozycjaSlownika<int>> WartosciInt { get; } = new List<PozycjaSlownika<int>>();
        public List<PozycjaSlownika<Guid>> WartosciGuid { get; } = new List<PozycjaSlownika<Guid>>();

        public ISlownikoweZrodloDanych PobierzDefinicjeSlownika()
        {
            return this;
        }

        public IQueryable<PozycjaSlownikaWlasnego> UtworzZapytanieLinqTypowane()
        {
            return WartosciInt.Select(p => new PozycjaSlownikaWlasnego { Id = p.Klucz, Wartosc = p.Wartosc }).AsQueryable();
        }
    }

    public interface IProstePolaWlasne
    {
    }

    public interface IZaawansowanePolaWlasne
    {
        bool SprobujPobracZaawansowanePolaWlasne<T>(out IEnumerable<IZaawansowanePoleWlasne> pola);
    }

    public class ProstePolaWlasne : IProstePolaWlasne
    {
        public ProstePolaWlasne(Baza baza)
        {
        }
    }

    public class ZaawansowanePolaWlasne : IZaawansowanePolaWlasne
    {
        private readonly Baza baza;

        public ZaawansowanePolaWlasne(Baza baza)
        {
            this.baza = baza;
        }

        /// <summary>The fields defined for T; false when there are none.</summary>
        public bool SprobujPobracZaawansowanePolaWlasne<T>(out IEnumerable<IZaawansowanePoleWlasne> pola)
        {
            pola = baza.Zbior<ZaawansowanePoleWlasne>().Where(p => p.TypObiektu == typeof(T)).ToList();
            return pola.Any();
        }
    }

    /// <summary>Reads and writes the advanced custom fields of one product.</summary>
    public class PolaWlasneAdv2Accessor
    {
        private readonly Baza baza;
        private readonly Asortyment asortyment;

        public PolaWlasneAdv2Accessor(Baza baza, Asortyment asortyment)
        {
            this.baza = baza;
            this.asortyment = asortyment;
        }

        private ZaawansowanePoleWlasne Pole(string nazwa)
        {
            return baza.Zbior<ZaawansowanePoleWlasne>().FirstOrDefault(p => p.TypObiektu == typeof(Asortyment) && p.Nazwa == nazwa)
                ?? throw new ArgumentException("Nie ma pola własnego " + nazwa);
        }

        private void Ustaw(string nazwa, object wartosc)
        {
            Pole(nazwa);
            if (wartosc == null)
                asortyment.PolaWlasneAdv.Remove(nazwa);
            else
                asortyment.PolaWlasneAdv[nazwa] = wartosc;
        }

        public IEnumerable<PozycjaSlownika<int>> PobierzWartosciTypuSlownikWlasny(string nazwa, bool tylkoAktywne) => Pole(nazwa).WartosciInt;
        public IEnumerable<PozycjaSlownika<int>> PobierzWartosciTypuSlownikWlasnySqlByInt(string nazwa, bool tylkoAktywne) => Pole(nazwa).WartosciInt;
        public IEnumerable<PozycjaSlownika<Guid>> PobierzWartosciTypuSlownikWlasnySqlByGuid(string nazwa, bool tylkoAktywne) => Pole(nazwa).WartosciGuid;
        public IEnumerable<Waluta> PobierzWartosciTypuSlownikSystemowyWalut(string nazwa) => baza.Zbior<Waluta>();
        public IEnumerable<Magazyn> PobierzWartosciTypuSlownikSystemowyMagazynow(string nazwa) => baza.Zbior<Magazyn>();
        public IEnumerable<RachunekBankowy> PobierzWartosciTypuSlownikSystemowyRachunkowBankowych(string nazwa) => baza.Zbior<RachunekBankowy>();

        public void UstawWartoscTypuSlownikWlasny(string nazwa, int? klucz) => Ustaw(nazwa, klucz);
        public void UstawWartoscTypuSlownikWlasnySqlByInt(string nazwa, int? klucz) => Ustaw(nazwa, klucz);
        public void UstawWartoscTypuSlownikWlasnySqlByGuid(string nazwa, Guid? klucz) => Ustaw(nazwa, klucz);
        public void UstawWartoscTypuSlownikSystemowyWalut(string nazwa, int? id) => Ustaw(nazwa, id);
        public void UstawWartoscTypuSlownikSystemowyMagazynow(string nazwa, int? id) => Ustaw(nazwa, id);
        public void UstawWartoscTypuSlownikSystemowyRachunkowBankowych(string nazwa, int? id) => Ustaw(nazwa, id);
        public void UstawWartoscTypuTekst(string nazwa, string wartosc) => Ustaw(nazwa, wartosc);
        public void UstawWartoscTypuData(string nazwa, DateTime? wartosc) => Ustaw(nazwa, wartosc);
        public void UstawWartoscTypuLiczbaCalkowita(string nazwa, int? wartosc) => Ustaw(nazwa, wartosc);
        public void UstawWartoscTypuLiczbaRzeczywista(string nazwa, decimal? wartosc) => Ustaw(nazwa, wartosc);
        public void UstawWartoscTypuLogicznego(string nazwa, bool? wartosc) => Ustaw(nazwa, wartosc);
    }
}
