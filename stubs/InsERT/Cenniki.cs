// Stand-in for the ERP's SDK (see Sfera.cs): price lists and their positions (InsERT.Moria.CennikiICeny).
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.ModelDanych
{
    public class Cennik : Encja
    {
        public string Tytul { get; set; }
        public Waluta Waluta { get; set; }
    }

    public class PozycjaCennika : Encja
    {
        public Cennik Cennik { get; set; }
        public Asortyment Asortyment { get; set; }
        public decimal IloscMinAsortymentu { get; set; }
        public decimal CenaKalkulacyjna { get; set; }
        public decimal SzacowanyKoszt { get; set; }
        public decimal CenaNetto { get; set; }
        public decimal CenaBrutto { get; set; }
        public decimal RabatDomyslny { get; set; }
        public decimal RabatDopuszczalny { get; set; }
        public bool CenaSztywnaNaDokumencie { get; set; }
    }
}

namespace InsERT.Moria.CennikiICeny
{
    public interface ICennik : IObiektBiznesowy<Cennik> { }

    public interface IPozycjaCennika : IObiektBiznesowy<PozycjaCennika>
    {
        void DodajDoCennika(Cennik cennik, Asortyment asortyment);
        /// <summary>Net price over the calculation base, as a fraction; setting it sets the net price.</summary>
        decimal? Narzut { get; set; }
        /// <summary>Net price less the calculation base, as a fraction of the net price.</summary>
        decimal? Marza { get; set; }
        decimal Zysk { get; set; }
    }

    public interface ICenniki : IMenedzer<ICennik, Cennik> { }
    public interface IPozycjeCennika : IMenedzer<IPozycjaCennika, PozycjaCennika> { }

    public class Cenniki : Menedzer<ICennik, Cennik>, ICenniki
    {
        public Cenniki(Baza baza) : base(baza, (b, d) => new ObiektCennika(b, d), c => c.Tytul) { }

        private class ObiektCennika : ObiektBiznesowy<Cennik>, ICennik
        {
            public ObiektCennika(Baza baza, Cennik dane) : base(baza, dane) { }
        }
    }

    public class PozycjeCennika : Menedzer<IPozycjaCennika, PozycjaCennika>, IPozycjeCennika
    {
        public PozycjeCennika(Baza baza) : base(baza, (b, d) => new PozycjaCennikaBO(b, d)) { }
    }

    /// <summary>A price of a product in a price list; the product lists its saved positions.</summary>
    public class PozycjaCennikaBO : ObiektBiznesowy<PozycjaCennika>, IPozycjaCennika
    {
        public PozycjaCennikaBO(Baza baza, PozycjaCennika dane) : base(baza, dane) { }

        public decimal? Narzut
        {
            get { return Dane.CenaKalkulacyjna == 0 ? (decimal?)null : (Dane.CenaNetto - Dane.CenaKalkulacyjna) / Dane.CenaKalkulacyjna; }
            set { Dane.CenaNetto = Dane.CenaKalkulacyjna * (1 + (value ?? 0)); }
        }

        public decimal? Marza
        {
            get { return Dane.CenaNetto == 0 ? (decimal?)null : (Dane.CenaNetto - Dane.CenaKalkulacyjna) / Dane.CenaNetto; }
            set
            {
                if (value >= 1)
                    throw new System.ArgumentException("Marża musi być mniejsza niż 100%.");
                Dane.CenaNetto = Dane.CenaKalkulacyjna / (1 - (value ?? 0));
            }
        }

        public decimal Zysk
        {
            get { return Dane.CenaNetto - Dane.CenaKalkulacyjna; }
            set { Dane.CenaNetto = Dane.CenaKalkulacyjna + value; }
        }

        public void DodajDoCennika(Cennik cennik, Asortyment asortyment)
        {
            Dane.Cennik = cennik;
            Dane.Asortyment = asortyment;
        }

        protected override void Sprawdz()
        {
            Wymagane(Dane.Cennik, "Cennik");
            Wymagane(Dane.Asortyment, "Asortyment");
            if (Dane.RabatDomyslny > Dane.RabatDopuszczalny)
                bledy.Add("Rabat domyślny jest wyższy niż dopuszczalny.");
        }

        /// <summary>
        /// The product's list of positions is replaced rather than changed, so a caller walking it
        /// while positions are saved or deleted is not disturbed.
        /// </summary>
        protected override void PrzedZapisem()
        {
            if (!Dane.Asortyment.PozycjeCennika.Contains(Dane))
                Dane.Asortyment.PozycjeCennika = Dane.Asortyment.PozycjeCennika.Append(Dane).ToList();
        }

        protected override void PrzedUsunieciem()
        {
            Dane.Asortyment.PozycjeCennika = Dane.Asortyment.PozycjeCennika.Where(p => p != Dane).ToList();
        }
    }
}
