// Stand-in for the ERP's SDK (see Sfera.cs): products and their dictionaries (InsERT.Moria.Asortymenty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Asortymenty
{
    public enum TypAtrybutuPorownywarekInternetowych : byte
    {
        Producent = 0,
        KodProducenta = 1,
        Ean = 2,
        Isbn = 3,
        Bloz12 = 4,
        Bloz7 = 5
    }

    public interface IAsortymentyDane
    {
        IQueryable<Asortyment> Wszystkie();
        IQueryable<Asortyment> Nieaktywne();
    }

    public interface IAsortymenty : IMenedzer<IAsortyment, Asortyment>
    {
    }

    public class DaneAsortymentow : ZrodloDanych<Asortyment>, IAsortymentyDane
    {
        public DaneAsortymentow(Baza baza) : base(baza)
        {
        }

        public IQueryable<Asortyment> Nieaktywne()
        {
            return Wszystkie().Where(a => !a.Aktywny);
        }
    }

    public interface IAsortyment : IObiektBiznesowy<Asortyment>
    {
        JednostkiMiaryAsortymentu JednostkiMiary { get; }
        DostawcyAsortymentu Dostawcy { get; }
        OdbiorcyAsortymentu Odbiorcy { get; }
        ProducentAsortymentu Producent { get; }
        ZamiennikiAsortymentu Zamienniki { get; }
        void Aktywuj();
        void Deaktywuj();
        void AutoSymbol();
        bool CzyJestZamiennikiem(Asortyment asortyment);
        GaleriaZdjec PobierzGalerieZdjec();
        void UstawStanMinimalny(Magazyn magazyn, decimal stan);
        void UstawStanOptymalny(Magazyn magazyn, decimal stan);
        void WypelnijNaPodstawieSzablonu(SzablonAsortymentu szablon);
        void WygenerujNazweWariantu();
        void WygenerujOpisWariantu();
    }

    public class Asortymenty : Menedzer<IAsortyment, Asortyment>, IAsortymenty, IObiektyBiznesowe<IAsortyment, Asortyment, IAsortymentyDane>
    {
        public Asortymenty(Baza baza) : base(baza, (b, d) => new AsortymentBO(b, d), a => a.Symbol)
        {
        }

        IAsortymentyDane IObiektyBiznesowe<IAsortyment, Asortyment, IAsortymentyDane>.Dane => new DaneAsortymentow(baza);
    }

    public class AsortymentBO : ObiektBiznesowy<Asortyment>, IAsortyment
    {
        public AsortymentBO(Baza baza, Asortyment dane) : base(baza, dane)
        {
            JednostkiMiary = new JednostkiMiaryAsortymentu(dane);
            Dostawcy = new DostawcyAsortymentu(dane);
            Odbiorcy = new OdbiorcyAsortymentu(dane);
            Producent = new ProducentAsortymentu(dane);
            Zamienniki = new ZamiennikiAsortymentu(dane);
        }

        public JednostkiMiaryAsortymentu JednostkiMiary { get; }
        public DostawcyAsortymentu Dostawcy { get; }
        public OdbiorcyAsortymentu Odbiorcy { get; }
        public ProducentAsortymentu Producent { get; }
        public ZamiennikiAsortymentu Zamienniki { get; }

        public void Aktywuj() => Dane.Aktywny = true;
        public void Deaktywuj() => Dane.Aktywny = false;

        /// <summary>The next free symbol of the form NNNNN.</summary>
        public void AutoSymbol()
        {
            int numer = baza.Zbior<Asortyment>().Count + 1;
            while (baza.Zbior<Asortyment>().Any(a => a.Symbol == numer.ToString("00000")))
                numer++;
            Dane.Symbol = numer.ToString("00000");
        }

        public bool CzyJestZamiennikiem(Asortyment asortyment)
        {
            return Dane.Zamienniki.Contains(asortyment);
        }

        public GaleriaZdjec PobierzGalerieZdjec()
        {
            return new GaleriaZdjec(Dane.Zdjecia);
        }

        public void UstawStanMinimalny(Magazyn magazyn, decimal stan) => Stan(magazyn).StanMinimalny = stan;
        public void UstawStanOptymalny(Magazyn magazyn, decimal stan) => Stan(magazyn).StanOptymalny = stan;

        private StanAsortymentu Stan(Magazyn magazyn)
        {
            StanAsortymentu s = Dane.Stany.FirstOrDefault(x => x.Magazyn == magazyn);
            if (s == null)
            {
                s = new StanAsortymentu { Magazyn = magazyn };
                Dane.Stany.Add(s);
            }
            return s;
        }

        public void WypelnijNaPodstawieSzablonu(SzablonAsortymentu szablon)
        {
            if (szablon.Rodzaj != null)
                Dane.Rodzaj = szablon.Rodzaj;
            Dane.StawkaVatSprzedaz = szablon.StawkaVatSprzedaz;
            Dane.StawkaVatKupno = szablon.StawkaVatKupno;
            if (Dane.PodstawowaJednostkaMiaryAsortymentu == null && szablon.JednostkaMiary != null)
                JednostkiMiary.DodajPodstawowaJednostkeMiary(szablon.JednostkaMiary);
        }

        /// <summary>The model's name followed by the variant's features.</summary>
        public void WygenerujNazweWariantu()
        {
            Dane.Nazwa = string.Join(" ", new[] { Dane.Model?.Nazwa }.Concat(Dane.WlasciwosciAsortymentu.SelectMany(w => w.CechyAsortymentu).Select(c => c.Nazwa)));
        }

        /// <summary>"Property: feature" for each of the variant's properties.</summary>
        public void WygenerujOpisWariantu()
        {
            Dane.Opis = string.Join(", ", Dane.WlasciwosciAsortymentu.Select(w => w.Wlasciwosc.Nazwa + ": " + string.Join("/", w.CechyAsortymentu.Select(c => c.Nazwa))));
        }

        protected override void Sprawdz()
        {
            Wymagane(Dane.Symbol, "Symbol");
            Wymagane(Dane.Nazwa, "Nazwa");
            Wymagane(Dane.Rodzaj, "Rodzaj");
            Wymagane(Dane.PodstawowaJednostkaMiaryAsortymentu, "Jednostka miary");
            Wymagane(Dane.StawkaVatSprzedaz, "Stawka VAT sprzedaży");
            if (Dane.Symbol != null && baza.Zbior<Asortyment>().Any(a => a != Dane && a.Symbol == Dane.Symbol))
                bledy.Add("Symbol " + Dane.Symbol + " jest już zajęty.");
        }

        /// <summary>The model's list of variants follows the product's Model.</summary>
        protected override void PrzedZapisem()
        {
            if (Dane.Sygnatura == null)
                Dane.Sygnatura = Dane.Symbol;
            foreach (Model model in baza.Zbior<Model>().Where(m => m != Dane.Model && m.Asortymenty.Contains(Dane)))
                model.Asortymenty.Remove(Dane);
            if (Dane.Model != null && !Dane.Model.Asortymenty.Contains(Dane))
                Dane.Model.Asortymenty.Add(Dane);
        }
    }

    /// <summary>The units of one product; the first added is the base unit.</summary>
    public class JednostkiMiaryAsortymentu
    {
        private readonly Asortyment asortyment;

        public JednostkiMiaryAsortymentu(Asortyment asortyment)
        {
            this.asortyment = asortyment;
        }

        public JednostkaMiaryAsortymentu PobierzPodstawowaJednostkaMiary()
        {
            return asortyment.PodstawowaJednostkaMiaryAsortymentu;
        }

        public JednostkaMiaryAsortymentu DodajPodstawowaJednostkeMiary(JednostkaMiary jednostka)
        {
            var jma = new JednostkaMiaryAsortymentu { JednostkaMiary = jednostka };
            asortyment.JednostkiMiar.Add(jma);
            asortyment.PodstawowaJednostkaMiaryAsortymentu = jma;
            return jma;
        }

        public JednostkaMiaryAsortymentu ZnajdzJednostkeMiary(JednostkaMiary jednostka)
        {
            return asortyment.JednostkiMiar.FirstOrDefault(j => j.JednostkaMiary == jednostka);
        }

        public JednostkaMiaryAsortymentu DodajJednostkeMiary(JednostkaMiary jednostka, JednostkaMiary nadrzedna, decimal liczbaPodrzednej = 1, decimal liczbaNadrzednej = 1)
        {
            return DodajJednostkeMiary(jednostka, ZnajdzJednostkeMiary(nadrzedna), liczbaPodrzednej, liczbaNadrzednej);
        }

        public JednostkaMiaryAsortymentu DodajJednostkeMiary(JednostkaMiary jednostka, JednostkaMiaryAsortymentu nadrzedna, decimal liczbaPodrzednej = 1, decimal liczbaNadrzednej = 1)
        {
            if (nadrzedna == null)
                throw new InvalidOperationException("Asortyment nie ma jednostki nadrzędnej.");
            var jma = new JednostkaMiaryAsortymentu { JednostkaMiary = jednostka };
            jma.PrzelicznikJednostkiPodrzednej.Add(new PrzelicznikJednostki { JednostkaNadrzedna = nadrzedna, LiczbaJednostkiPodrzednej = liczbaPodrzednej, LiczbaJednostkiNadrzednej = liczbaNadrzednej });
            asortyment.JednostkiMiar.Add(jma);
            return jma;
        }

        public void UsunJednostkeMiary(JednostkaMiary jednostka)
        {
            JednostkaMiaryAsortymentu jma = ZnajdzJednostkeMiary(jednostka);
            if (jma == asortyment.PodstawowaJednostkaMiaryAsortymentu)
                throw new InvalidOperationException("Nie można usunąć podstawowej jednostki miary.");
            asortyment.JednostkiMiar.Remove(jma);
        }
    }

    /// <summary>Partner entries of one role of a product.</summary>
    public abstract class PodmiotyAsortymentu
    {
        protected readonly Asortyment asortyment;

        protected PodmiotyAsortymentu(Asortyment asortyment)
        {
            this.asortyment = asortyment;
        }

        protected DaneAsortymentuDlaPodmiotu Wpis(Podmiot podmiot, Func<DaneAsortymentuDlaPodmiotu, bool> wRoli)
        {
            return asortyment.DaneAsortymentuDlaPodmiotow.FirstOrDefault(d => d.Podmiot == podmiot && wRoli(d));
        }
    }

    public class DostawcyAsortymentu : PodmiotyAsortymentu
    {
        public DostawcyAsortymentu(Asortyment asortyment) : base(asortyment)
        {
        }

        /// <summary>
        /// The main supplier; a product with one supplier has it as main. A producer's entry made
        /// the main supplier becomes the entry of a producer and supplier.
        /// </summary>
        public DaneAsortymentuDlaPodmiotu Podstawowy
        {
            get
            {
                var dostawcy = asortyment.Dostawcy().ToList();
                if (asortyment.PodstawowyDostawca != null && dostawcy.Contains(asortyment.PodstawowyDostawca))
                    return asortyment.PodstawowyDostawca;
                return dostawcy.Count == 1 ? dostawcy[0] : null;
            }
            set
            {
                if (value?.Rola == DaneAsortymentuDlaPodmiotu.RolaProducent)
                    value.Rola = DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca;
                asortyment.PodstawowyDostawca = value;
            }
        }

        /// <summary>Adds the partner as a supplier; a producer entry of the same partner becomes both.</summary>
        public DaneAsortymentuDlaPodmiotu Dodaj(Podmiot podmiot)
        {
            var wpis = Wpis(podmiot, d => d.Rola != DaneAsortymentuDlaPodmiotu.RolaOdbiorca);
            if (wpis == null)
            {
                wpis = new DaneAsortymentuDlaPodmiotu { Podmiot = podmiot, Rola = DaneAsortymentuDlaPodmiotu.RolaDostawca };
                asortyment.DaneAsortymentuDlaPodmiotow.Add(wpis);
            }
            else if (wpis.Rola == DaneAsortymentuDlaPodmiotu.RolaProducent)
                wpis.Rola = DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca;
            return wpis;
        }

        public void Usun(Podmiot podmiot)
        {
            var wpis = Wpis(podmiot, d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaDostawca || d.Rola == DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca);
            if (wpis == null)
                throw new InvalidOperationException("Podmiot nie jest dostawcą asortymentu.");
            if (wpis.Rola == DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca)
                wpis.Rola = DaneAsortymentuDlaPodmiotu.RolaProducent;
            else
                asortyment.DaneAsortymentuDlaPodmiotow.Remove(wpis);
            if (asortyment.PodstawowyDostawca == wpis)
                asortyment.PodstawowyDostawca = null;
        }
    }

    public class OdbiorcyAsortymentu : PodmiotyAsortymentu
    {
        public OdbiorcyAsortymentu(Asortyment asortyment) : base(asortyment)
        {
        }

        public DaneAsortymentuDlaPodmiotu Dodaj(Podmiot podmiot)
        {
            var wpis = Wpis(podmiot, d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaOdbiorca);
            if (wpis == null)
            {
                wpis = new DaneAsortymentuDlaPodmiotu { Podmiot = podmiot, Rola = DaneAsortymentuDlaPodmiotu.RolaOdbiorca };
                asortyment.DaneAsortymentuDlaPodmiotow.Add(wpis);
            }
            return wpis;
        }

        public void Usun(Podmiot podmiot)
        {
            var wpis = Wpis(podmiot, d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaOdbiorca);
            if (wpis == null)
                throw new InvalidOperationException("Podmiot nie jest odbiorcą asortymentu.");
            asortyment.DaneAsortymentuDlaPodmiotow.Remove(wpis);
        }
    }

    public class ProducentAsortymentu : PodmiotyAsortymentu
    {
        public ProducentAsortymentu(Asortyment asortyment) : base(asortyment)
        {
        }

        /// <summary>Makes the partner the product's only producer.</summary>
        public void Ustaw(Podmiot podmiot)
        {
            Usun();
            var wpis = Wpis(podmiot, d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaDostawca);
            if (wpis != null)
                wpis.Rola = DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca;
            else
                asortyment.DaneAsortymentuDlaPodmiotow.Add(new DaneAsortymentuDlaPodmiotu { Podmiot = podmiot, Rola = DaneAsortymentuDlaPodmiotu.RolaProducent });
        }

        public void Usun()
        {
            var wpis = asortyment.Producent();
            if (wpis == null)
                return;
            if (wpis.Rola == DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca)
                wpis.Rola = DaneAsortymentuDlaPodmiotu.RolaDostawca;
            else
                asortyment.DaneAsortymentuDlaPodmiotow.Remove(wpis);
        }
    }

    public class ZamiennikiAsortymentu
    {
        private readonly Asortyment asortyment;

        public ZamiennikiAsortymentu(Asortyment asortyment)
        {
            this.asortyment = asortyment;
        }

        public void Dolacz(Asortyment zamiennik)
        {
            if (zamiennik == asortyment)
                throw new InvalidOperationException("Asortyment nie może być swoim zamiennikiem.");
            asortyment.Zamienniki.Add(zamiennik);
            zamiennik.Zamienniki.Add(asortyment);
        }

        public void Odlacz(Asortyment zamiennik)
        {
            asortyment.Zamienniki.Remove(zamiennik);
            zamiennik.Zamienniki.Remove(asortyment);
        }

        public void OdlaczWszystkie()
        {
            foreach (Asortyment zamiennik in asortyment.Zamienniki.ToList())
                Odlacz(zamiennik);
        }
    }

    public class GaleriaZdjec
    {
        private readonly ICollection<ZdjecieAsortymentu> zdjecia;

        public GaleriaZdjec(ICollection<ZdjecieAsortymentu> zdjecia)
        {
            this.zdjecia = zdjecia;
        }

        /// <summary>Adds the image file; the first one becomes the main image.</summary>
        public void DodajZdjecie(string sciezka)
        {
            var zdjecie = new ZdjecieAsortymentu { Nazwa = Path.GetFileName(sciezka), Dane = File.ReadAllBytes(sciezka) };
            if (!zdjecia.Any())
                zdjecie.Podstawowe = true;
            zdjecia.Add(zdjecie);
        }

        public IEnumerable<ZdjecieAsortymentu> PobierzZdjecia()
        {
            return zdjecia.ToList();
        }

        public void UstawJakoPodstawowe(ZdjecieAsortymentu zdjecie)
        {
            foreach (ZdjecieAsortymentu z in zdjecia)
                z.Podstawowe = z == zdjecie;
        }

        public void OdlaczZdjecie(ZdjecieAsortymentu zdjecie)
        {
            zdjecia.Remove(zdjecie);
        }
    }

    public interface IModel : IObiektBiznesowy<Model>
    {
        GaleriaZdjec PobierzGalerieZdjec();
    }

    public interface IModele : IMenedzer<IModel, Model> { }

    public class Modele : Menedzer<IModel, Model>, IModele
    {
        public Modele(Baza baza) : base(baza, (b, d) => new ModelBO(b, d), m => m.Sygnatura.PelnaSygnatura) { }
    }

    public class ModelBO : ObiektBiznesowy<Model>, IModel
    {
        public ModelBO(Baza baza, Model dane) : base(baza, dane) { }

        public GaleriaZdjec PobierzGalerieZdjec()
        {
            return new GaleriaZdjec(Dane.Zdjecia);
        }

        protected override void Sprawdz()
        {
            Wymagane(Dane.Nazwa, "Nazwa");
            if (Dane.Sygnatura.PelnaSygnatura != null && baza.Zbior<Model>().Any(m => m != Dane && m.Sygnatura.PelnaSygnatura == Dane.Sygnatura.PelnaSygnatura))
                bledy.Add("Model o symbolu " + Dane.Sygnatura.PelnaSygnatura + " już istnieje.");
        }

        /// <summary>Each variant that the model lists belongs to it.</summary>
        protected override void PrzedZapisem()
        {
            foreach (Asortyment wariant in Dane.Asortymenty)
                wariant.Model = Dane;
        }

        protected override void PrzedUsunieciem()
        {
            if (Dane.Asortymenty.Any())
                bledy.Add("Model ma warianty.");
        }
    }
}
