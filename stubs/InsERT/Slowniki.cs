// Stand-in for the ERP's SDK (see Sfera.cs): the dictionaries and their managers.
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Asortymenty
{
    /// <summary>
    /// Each dictionary pairs a business-object interface with a manager, and the manager is built
    /// on Menedzer from a factory lambda and the property that keys its entries. The business
    /// objects override Sprawdz to pass their required field to Wymagane, and a unit of measure
    /// also fails when another unit has the same symbol ignoring case. Before saving, a feature and
    /// a property each add themselves to the other's collection, which keeps the link two-sided.
    /// DaneDomyslne classes find the seeded entities by symbol with First, which throws once such
    /// an entity is missing.
    /// </summary>
    public interface IJednostkaMiary : IObiektBiznesowy<JednostkaMiary> { }
    public interface IGrupaAsortymentu : IObiektBiznesowy<GrupaAsortymentu> { }
    public interface IDzialSprzedazy : IObiektBiznesowy<DzialSprzedazy> { }
    public interface ICechaAsortymentu : IObiektBiznesowy<CechaAsortymentu> { }
    public interface IWlasciwosc : IObiektBiznesowy<Wlasciwosc> { }
    public interface IJakoscDostawy : IObiektBiznesowy<JakoscDostawy> { }
    public interface IRodzajAsortymentu : IObiektBiznesowy<RodzajAsortymentu> { }
    public interface ISzablonAsortymentu : IObiektBiznesowy<SzablonAsortymentu> { }

    public interface IJednostkiMiar : IMenedzer<IJednostkaMiary, JednostkaMiary>
    {
        DaneDomyslneJednostekMiar DaneDomyslne { get; }
    }

    public interface IGrupyAsortymentu : IMenedzer<IGrupaAsortymentu, GrupaAsortymentu> { }
    public interface IDzialySprzedazy : IMenedzer<IDzialSprzedazy, DzialSprzedazy> { }
    public interface ICechyAsortymentu : IMenedzer<ICechaAsortymentu, CechaAsortymentu> { }
    public interface IWlasciwosci : IMenedzer<IWlasciwosc, Wlasciwosc> { }
    public interface IJakosciDostaw : IMenedzer<IJakoscDostawy, JakoscDostawy> { }

    public interface IRodzajeAsortymentu : IMenedzer<IRodzajAsortymentu, RodzajAsortymentu>
    {
        DaneDomyslneRodzajowAsortymentu DaneDomyslne { get; }
    }

    public interface ISzablonyAsortymentu : IMenedzer<ISzablonAsortymentu, SzablonAsortymentu>
    {
        DaneDomyslneSzablonowAsortymentu DaneDomyslne { get; }
    }

    public class JednostkaMiaryBO : ObiektBiznesowy<JednostkaMiary>, IJednostkaMiary
    {
        public JednostkaMiaryBO(Baza baza, JednostkaMiary dane) : base(baza, dane) { }

        protected override void Sprawdz()
        {
            Wymagane(Dane.Symbol, "Symbol");
            if (Dane.Symbol != null && baza.Zbior<JednostkaMiary>().Any(j => j != Dane && j.Symbol.ToLower() == Dane.Symbol.ToLower()))
                bledy.Add("Jednostka miary o symbolu " + Dane.Symbol + " już istnieje.");
        }
    }

    public class GrupaAsortymentuBO : ObiektBiznesowy<GrupaAsortymentu>, IGrupaAsortymentu
    {
        public GrupaAsortymentuBO(Baza baza, GrupaAsortymentu dane) : base(baza, dane) { }

        protected override void Sprawdz() => Wymagane(Dane.Nazwa, "Nazwa");
    }

    public class DzialSprzedazyBO : ObiektBiznesowy<DzialSprzedazy>, IDzialSprzedazy
    {
        public DzialSprzedazyBO(Baza baza, DzialSprzedazy dane) : base(baza, dane) { }

        protected override void Sprawdz() => Wymagane(Dane.Symbol, "Symbol");
    }

    /// <summary>A feature; its properties and their features are kept in step on save.</summary>
    public class CechaAsortymentuBO : ObiektBiznesowy<CechaAsortymentu>, ICechaAsortymentu
    {
        public CechaAsortymentuBO(Baza baza, CechaAsortymentu dane) : base(baza, dane) { }

        protected override void Sprawdz() => Wymagane(Dane.Nazwa, "Nazwa");

        protected override void PrzedZapisem()
        {
            foreach (Wlasciwosc w in Dane.Wlasciwosci.Where(w => !w.CechyAsortymentu.Contains(Dane)))
                w.CechyAsortymentu.Add(Dane);
        }
    }

    public class WlasciwoscBO : ObiektBiznesowy<Wlasciwosc>, IWlasciwosc
    {
        public WlasciwoscBO(Baza baza, Wlasciwosc dane) : base(baza, dane) { }

        protected override void Sprawdz() => Wymagane(Dane.Symbol, "Symbol");

        protected override void PrzedZapisem()
        {
            foreach (CechaAsortymentu c in Dane.CechyAsortymentu.Where(c => !c.Wlasciwosci.Contains(Dane)))
                c.Wlasciwosci.Add(Dane);
        }
    }

    public class JednostkiMiar : Menedzer<IJednostkaMiary, JednostkaMiary>, IJednostkiMiar
    {
        public JednostkiMiar(Baza baza) : base(baza, (b, d) => new JednostkaMiaryBO(b, d), j => j.Symbol) { }

        public DaneDomyslneJednostekMiar DaneDomyslne => new DaneDomyslneJednostekMiar(baza);
    }

    public class GrupyAsortymentu : Menedzer<IGrupaAsortymentu, GrupaAsortymentu>, IGrupyAsortymentu
    {
        public GrupyAsortymentu(Baza baza) : base(baza, (b, d) => new GrupaAsortymentuBO(b, d), g => g.Nazwa) { }
    }

    public class DzialySprzedazy : Menedzer<IDzialSprzedazy, DzialSprzedazy>, IDzialySprzedazy
    {
        public DzialySprzedazy(Baza baza) : base(baza, (b, d) => new DzialSprzedazyBO(b, d), d => d.Symbol) { }
    }

    public class CechyAsortymentu : Menedzer<ICechaAsortymentu, CechaAsortymentu>, ICechyAsortymentu
    {
        public CechyAsortymentu(Baza baza) : base(baza, (b, d) => new CechaAsortymentuBO(b, d), c => c.Nazwa) { }
    }

    public class Wlasciwosci : Menedzer<IWlasciwosc, Wlasciwosc>, IWlasciwosci
    {
        public Wlasciwosci(Baza baza) : base(baza, (b, d) => new WlasciwoscBO(b, d), w => w.Symbol) { }
    }

    public class JakosciDostaw : Menedzer<IJakoscDostawy, JakoscDostawy>, IJakosciDostaw
    {
        public JakosciDostaw(Baza baza) : base(baza, (b, d) => new ObiektJakosciDostawy(b, d), j => j.Nazwa) { }

        private class ObiektJakosciDostawy : ObiektBiznesowy<JakoscDostawy>, IJakoscDostawy
        {
            public ObiektJakosciDostawy(Baza baza, JakoscDostawy dane) : base(baza, dane) { }
        }
    }

    public class RodzajeAsortymentu : Menedzer<IRodzajAsortymentu, RodzajAsortymentu>, IRodzajeAsortymentu
    {
        public RodzajeAsortymentu(Baza baza) : base(baza, (b, d) => new ObiektRodzaju(b, d), r => r.Symbol) { }

        public DaneDomyslneRodzajowAsortymentu DaneDomyslne => new DaneDomyslneRodzajowAsortymentu(baza);

        private class ObiektRodzaju : ObiektBiznesowy<RodzajAsortymentu>, IRodzajAsortymentu
        {
            public ObiektRodzaju(Baza baza, RodzajAsortymentu dane) : base(baza, dane) { }
        }
    }

    public class SzablonyAsortymentu : Menedzer<ISzablonAsortymentu, SzablonAsortymentu>, ISzablonyAsortymentu
    {
        public SzablonyAsortymentu(Baza baza) : base(baza, (b, d) => new ObiektSzablonu(b, d), s => s.Nazwa) { }

        public DaneDomyslneSzablonowAsortymentu DaneDomyslne => new DaneDomyslneSzablonowAsortymentu(baza);

        private class ObiektSzablonu : ObiektBiznesowy<SzablonAsortymentu>, ISzablonAsortymentu
        {
            public ObiektSzablonu(Baza baza, SzablonAsortymentu dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.Slowniki
{
    public interface IStawkaVat : IObiektBiznesowy<StawkaVat> { }

    public interface IStawkiVat : IMenedzer<IStawkaVat, StawkaVat>
    {
        DaneDomyslneStawekVat DaneDomyslne { get; }
    }

    public class StawkiVat : Menedzer<IStawkaVat, StawkaVat>, IStawkiVat
    {
        public StawkiVat(Baza baza) : base(baza, (b, d) => new ObiektStawki(b, d), s => s.Symbol) { }

        public DaneDomyslneStawekVat DaneDomyslne => new DaneDomyslneStawekVat(baza);

        private class ObiektStawki : ObiektBiznesowy<StawkaVat>, IStawkaVat
        {
            public ObiektStawki(Baza baza, StawkaVat dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.Waluty
{
    public interface IWaluta : IObiektBiznesowy<Waluta> { }
    public interface IWaluty : IMenedzer<IWaluta, Waluta> { }

    public class Waluty : Menedzer<IWaluta, Waluta>, IWaluty
    {
        public Waluty(Baza baza) : base(baza, (b, d) => new ObiektWaluty(b, d), w => w.Symbol) { }

        private class ObiektWaluty : ObiektBiznesowy<Waluta>, IWaluta
        {
            public ObiektWaluty(Baza baza, Waluta dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.Promocje
{
    public interface IMinimalnaMarza : IObiektBiznesowy<MinimalnaMarza> { }
    public interface IMinimalneMarze : IMenedzer<IMinimalnaMarza, MinimalnaMarza> { }

    public class MinimalneMarze : Menedzer<IMinimalnaMarza, MinimalnaMarza>, IMinimalneMarze
    {
        public MinimalneMarze(Baza baza) : base(baza, (b, d) => new ObiektMarzy(b, d), m => m.Nazwa) { }

        private class ObiektMarzy : ObiektBiznesowy<MinimalnaMarza>, IMinimalnaMarza
        {
            public ObiektMarzy(Baza baza, MinimalnaMarza dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.Klienci
{
    public interface IPodmiot : IObiektBiznesowy<Podmiot> { }
    public interface IPanstwo : IObiektBiznesowy<Panstwo> { }

    public interface IMojaFirma : IObiektBiznesowy<Podmiot> { }

    public interface IPodmioty : IMenedzer<IPodmiot, Podmiot>
    {
        IMojaFirma ZnajdzMojaFirme();
    }

    public interface IPanstwa : IMenedzer<IPanstwo, Panstwo> { }

    public class Podmioty : Menedzer<IPodmiot, Podmiot>, IPodmioty
    {
        public Podmioty(Baza baza) : base(baza, (b, d) => new ObiektPodmiotu(b, d), p => p.Sygnatura.PelnaSygnatura) { }

        public IMojaFirma ZnajdzMojaFirme()
        {
            return (IMojaFirma)Znajdz(baza.Zbior<Podmiot>().FirstOrDefault(p => p.MojaFirma));
        }

        private class ObiektPodmiotu : ObiektBiznesowy<Podmiot>, IPodmiot, IMojaFirma
        {
            public ObiektPodmiotu(Baza baza, Podmiot dane) : base(baza, dane) { }

            protected override void Sprawdz() => Wymagane(Dane.Sygnatura.PelnaSygnatura, "Symbol");
        }
    }

    public class Panstwa : Menedzer<IPanstwo, Panstwo>, IPanstwa
    {
        public Panstwa(Baza baza) : base(baza, (b, d) => new ObiektPanstwa(b, d), p => p.KodPanstwaUE) { }

        private class ObiektPanstwa : ObiektBiznesowy<Panstwo>, IPanstwo
        {
            public ObiektPanstwa(Baza baza, Panstwo dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.Flagi
{
    public interface IFlagaWlasna : IObiektBiznesowy<FlagaWlasna> { }
    public interface IFlagiWlasne : IMenedzer<IFlagaWlasna, FlagaWlasna> { }

    public class FlagiWlasne : Menedzer<IFlagaWlasna, FlagaWlasna>, IFlagiWlasne
    {
        public FlagiWlasne(Baza baza) : base(baza, (b, d) => new ObiektFlagi(b, d), f => f.Nazwa) { }

        private class ObiektFlagi : ObiektBiznesowy<FlagaWlasna>, IFlagaWlasna
        {
            public ObiektFlagi(Baza baza, FlagaWlasna dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.ModelOrganizacyjny
{
    public interface IMagazyn : IObiektBiznesowy<Magazyn> { }
    public interface IMagazyny : IMenedzer<IMagazyn, Magazyn> { }

    public class Magazyny : Menedzer<IMagazyn, Magazyn>, IMagazyny
    {
        public Magazyny(Baza baza) : base(baza, (b, d) => new ObiektMagazynu(b, d), m => m.Symbol) { }

        private class ObiektMagazynu : ObiektBiznesowy<Magazyn>, IMagazyn
        {
            public ObiektMagazynu(Baza baza, Magazyn dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.DaneDomyslne
{
    /// <summary>The entities that every database holds, by their fixed symbols.</summary>
    public abstract class DaneDomyslneBazy
    {
        protected readonly Baza baza;

        protected DaneDomyslneBazy(Baza baza)
        {
            this.baza = baza;
        }
    }

    public class DaneDomyslneJednostekMiar : DaneDomyslneBazy
    {
        public DaneDomyslneJednostekMiar(Baza baza) : base(baza) { }

        public JednostkaMiary Sztuka => baza.Zbior<JednostkaMiary>().First(j => j.Symbol == Baza.SymbolSztuki);
    }

    public class DaneDomyslneStawekVat : DaneDomyslneBazy
    {
        public DaneDomyslneStawekVat(Baza baza) : base(baza) { }

        public StawkaVat Stawka23 => baza.Zbior<StawkaVat>().First(s => s.Symbol == "23");
    }

    public class DaneDomyslneRodzajowAsortymentu : DaneDomyslneBazy
    {
        public DaneDomyslneRodzajowAsortymentu(Baza baza) : base(baza) { }

        public RodzajAsortymentu Towar => Rodzaj("TW");
        public RodzajAsortymentu Usluga => Rodzaj("US");
        public RodzajAsortymentu Opakowanie => Rodzaj("OP");
        public RodzajAsortymentu Komplet => Rodzaj("KPL");

        private RodzajAsortymentu Rodzaj(string symbol) => baza.Zbior<RodzajAsortymentu>().First(r => r.Symbol == symbol);
    }

    public class DaneDomyslneSzablonowAsortymentu : DaneDomyslneBazy
    {
        public DaneDomyslneSzablonowAsortymentu(Baza baza) : base(baza) { }

        public SzablonAsortymentu Towar => Szablon("TW");
        public SzablonAsortymentu Usluga => Szablon("US");
        public SzablonAsortymentu Opakowanie => Szablon("OP");
        public SzablonAsortymentu Komplet => Szablon("KPL");

        private SzablonAsortymentu Szablon(string rodzaj) => baza.Zbior<SzablonAsortymentu>().First(s => s.Rodzaj.Symbol == rodzaj);
    }
}
