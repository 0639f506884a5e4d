// Stand-in for the ERP's SDK (see Sfera.cs): the entities, plain classes with the properties that
// the program reads and writes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace InsERT.Moria.ModelDanych
{
    public class Asortyment : Encja, IZSymbolem
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string Uwagi { get; set; }
        public string StronaWWW { get; set; }
        public string PelnaCharakterystyka { get; set; }
        public string PKWiU { get; set; }
        public string KodCN { get; set; }
        public string Sygnatura { get; set; }
        public bool Aktywny { get; set; } = true;
        public bool IsInRecycleBin { get; set; }
        public RodzajAsortymentu Rodzaj { get; set; }
        public GrupaAsortymentu Grupa { get; set; }
        public StawkaVat StawkaVatSprzedaz { get; set; }
        public StawkaVat StawkaVatKupno { get; set; }
        public bool PodlegaObrotowiVATMarza { get; set; }
        public byte PodlegaOdwrotnemuObciazeniu { get; set; }
        public byte PodlegaPodzielonejPlatnosci { get; set; }
        public long GrupaAsortymentuJpkVat { get; set; }
        public bool OtwartaCena { get; set; }
        public bool PrzeznaczonyDoWazenia { get; set; }
        public byte WyliczenieZWartosci { get; set; }
        public decimal CenaEwidencyjna { get; set; }
        public Waluta WalutaCenyEwidencyjnej { get; set; }
        public MinimalnaMarza MinimalnaMarza { get; set; }
        public Asortyment UslugaRec { get; set; }
        public Asortyment AsortymentPowiazany { get; set; }
        public bool SklepInternetowy { get; set; }
        public bool SerwisAukcyjny { get; set; }
        public bool SprzedazMobilna { get; set; }
        public FlagaWlasna FlagaWlasna
        {
            get { return FlagHeader?.FlagaWlasna; }
            set { FlagHeader = value == null ? null : new FlagHeader { FlagaWlasna = value }; }
        }
        public FlagHeader FlagHeader { get; set; }
        public bool UwzglednianyWIntrastacie { get; set; }
        public byte SposobPobieraniaPanstwaPochodzenia { get; set; }
        public Panstwo DomyslnePanstwoPochodzenia { get; set; }
        public JednostkaMiaryAsortymentu UzupelniajacaJednostkaMiaryAsortymentu { get; set; }
        public Guid? FunkcjaWyliczaniaCenyStatystycznej { get; set; }
        public string OpisDoIntrastatu { get; set; }
        public byte SposobPobieraniaOpisuDoIntrastatu { get; set; }
        public int? LiczbaDniDoRealizacjiDostawcy { get; set; }
        public int? LiczbaDniDoRealizacjiOdbiorcy { get; set; }
        public bool StosujSymbolAsortymentuJakoDomyslnySymbolUDostawcy { get; set; }
        public byte SposobRozbiciaNaPartie { get; set; }
        public byte SprawdzajUnikalnoscNumerowPartii { get; set; }
        public byte WymagajNumeruPartii { get; set; }
        public bool TerminWaznosciKontrola { get; set; }
        public int? TerminWaznosciLiczbaDni { get; set; }
        public byte WymagajTerminuWaznosciPartii { get; set; }
        public decimal? DomyslnaIloscSprzedazy { get; set; }
        public decimal? DomyslnaIloscZakupu { get; set; }
        public JednostkaMiaryAsortymentu PodstawowaJednostkaMiaryAsortymentu { get; set; }
        public JednostkaMiaryAsortymentu JednostkaSprzedazy { get; set; }
        public JednostkaMiaryAsortymentu JednostkaZakupu { get; set; }
        public JednostkaMiaryAsortymentu JednostkaPorownawcza { get; set; }
        public ICollection<JednostkaMiaryAsortymentu> JednostkiMiar { get; } = new List<JednostkaMiaryAsortymentu>();
        public ICollection<AtrybutPorownywarekInternetowych> AtrybutyPorownywarekInternetowych { get; } = new List<AtrybutPorownywarekInternetowych>();
        public ICollection<CechaAsortymentu> Cechy { get; } = new List<CechaAsortymentu>();
        public ICollection<DzialSprzedazy> DzialySprzedazy { get; } = new List<DzialSprzedazy>();
        public ICollection<SkladnikKompletu> SkladnikiKompletu { get; } = new List<SkladnikKompletu>();
        public ICollection<DaneAsortymentuDlaPodmiotu> DaneAsortymentuDlaPodmiotow { get; } = new List<DaneAsortymentuDlaPodmiotu>();
        /// <summary>The main supplier's entry, kept with the product (set through Dostawcy.Podstawowy).</summary>
        internal DaneAsortymentuDlaPodmiotu PodstawowyDostawca { get; set; }
        public ICollection<Asortyment> Zamienniki { get; } = new List<Asortyment>();
        public ICollection<ZdjecieAsortymentu> Zdjecia { get; } = new List<ZdjecieAsortymentu>();
        public ICollection<PozycjaCennika> PozycjeCennika { get; set; } = new List<PozycjaCennika>();
        public ICollection<Material> Materialy { get; } = new List<Material>();
        public ICollection<PowiazanieZalacznika> BibliotekaZalacznikow { get; set; } = new List<PowiazanieZalacznika>();
        public Model Model { get; set; }
        public ICollection<WlasciwoscAsortymentu> WlasciwosciAsortymentu { get; } = new List<WlasciwoscAsortymentu>();
        public PolaWlasneAsortyment PolaWlasne { get; } = new PolaWlasneAsortyment();
        /// <summary>Values of the advanced custom fields, by field name.</summary>
        public Dictionary<string, object> PolaWlasneAdv { get; } = new Dictionary<string, object>();
        /// <summary>Minimum and optimum stock per warehouse.</summary>
        public ICollection<StanAsortymentu> Stany { get; } = new List<StanAsortymentu>();

        public IEnumerable<HistorycznaCenaAsortymentu> NajnizszeCenySprzedazy()
        {
            return JednostkiMiar.SelectMany(j => j.HistoryczneCeny);
        }

        /// <summary>The producer entry (Rola 1, or 3 for producer and supplier).</summary>
        public DaneAsortymentuDlaPodmiotu Producent()
        {
            return DaneAsortymentuDlaPodmiotow.FirstOrDefault(d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaProducent || d.Rola == DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca);
        }

        /// <summary>The supplier entries (Rola 2, or 3 for producer and supplier).</summary>
        public IEnumerable<DaneAsortymentuDlaPodmiotu> Dostawcy()
        {
            return DaneAsortymentuDlaPodmiotow.Where(d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaDostawca || d.Rola == DaneAsortymentuDlaPodmiotu.RolaProducentIDostawca);
        }

        public IEnumerable<DaneAsortymentuDlaPodmiotu> Odbiorcy()
        {
            return DaneAsortymentuDlaPodmiotow.Where(d => d.Rola == DaneAsortymentuDlaPodmiotu.RolaOdbiorca);
        }
    }

    public class PolaWlasneAsortyment
    {
        public string PoleWlasne1 { get; set; }
        public string PoleWlasne2 { get; set; }
        public string PoleWlasne3 { get; set; }
        public string PoleWlasne4 { get; set; }
        public string PoleWlasne5 { get; set; }
        public string PoleWlasne6 { get; set; }
        public string PoleWlasne7 { get; set; }
        public string PoleWlasne8 { get; set; }
    }

    public class StanAsortymentu
    {
        public Magazyn Magazyn { get; set; }
        public decimal? StanMinimalny { get; set; }
        public decimal? StanOptymalny { get; set; }
    }

    public class RodzajAsortymentu : Encja
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }

        public bool CzyOpakowanie() => Symbol == "OP";
        public bool CzyKomplet() => Symbol == "KPL";
    }

    public class SzablonAsortymentu : Encja
    {
        public string Nazwa { get; set; }
        public RodzajAsortymentu Rodzaj { get; set; }
        public JednostkaMiary JednostkaMiary { get; set; }
        public StawkaVat StawkaVatSprzedaz { get; set; }
        public StawkaVat StawkaVatKupno { get; set; }
    }

    public class JednostkaMiary : Encja, IZSymbolem
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public int Precyzja { get; set; }
        public bool IsInRecycleBin { get; set; }
        public ICollection<AliasJednostkiMiary> Aliasy { get; } = new List<AliasJednostkiMiary>();
    }

    public class AliasJednostkiMiary : Encja
    {
        public string Alias { get; set; }
        public JednostkaMiary JednostkaMiary { get; set; }
    }

    public class JednostkaMiaryAsortymentu : Encja
    {
        public JednostkaMiary JednostkaMiary { get; set; }
        public ICollection<KodKreskowy> KodyKreskowe { get; } = new List<KodKreskowy>();
        public KodKreskowy PodstawowyKodKreskowy { get; set; }
        public Asortyment OpakowanieZwrotne { get; set; }
        public bool SynchronizujZUrzadzeniem { get; set; }
        public string NazwaAsortymentuDlaUrzadzeniaFiskalnego { get; set; }
        public int? KodPLU { get; set; }
        public string KodPLUTekst => KodPLU?.ToString() ?? "";
        public decimal? Masa { get; set; }
        public decimal? MasaNetto { get; set; }
        public bool MasaNettoTakaSamaJakBrutto { get; set; } = true;
        public JednostkaMiary JednostkaMiaryMasy { get; set; }
        public JednostkaMiary JednostkaMiaryMasyNetto { get; set; }
        public decimal? Objetosc { get; set; }
        public JednostkaMiary JednostkaMiaryObjetosci { get; set; }
        public decimal? RozmiarWysokosc { get; set; }
        public decimal? RozmiarSzerokosc { get; set; }
        public decimal? RozmiarDlugosc { get; set; }
        public JednostkaMiary JednostkaMiaryRozmiaru { get; set; }
        /// <summary>How many of the parent unit one of this unit is (none for the base unit).</summary>
        public ICollection<PrzelicznikJednostki> PrzelicznikJednostkiPodrzednej { get; } = new List<PrzelicznikJednostki>();
        public ICollection<HistorycznaCenaAsortymentu> HistoryczneCeny { get; } = new List<HistorycznaCenaAsortymentu>();

        /// <summary>The current lowest-price record of this unit, if there is one.</summary>
        public HistorycznaCenaAsortymentu NajnizszaCenaSprzedazy()
        {
            return HistoryczneCeny.LastOrDefault();
        }
    }

    public class PrzelicznikJednostki : Encja
    {
        public JednostkaMiaryAsortymentu JednostkaNadrzedna { get; set; }
        public decimal LiczbaJednostkiPodrzednej { get; set; } = 1;
        public decimal LiczbaJednostkiNadrzednej { get; set; } = 1;
    }

    public class HistorycznaCenaAsortymentu : Encja
    {
        public JednostkaMiaryAsortymentu JednostkaMiary { get; set; }
        public int JednostkaMiaryId => JednostkaMiary?.Id ?? 0;
        public bool CenaWpisanaRecznie { get; set; }
        public decimal? CenaNetto { get; set; }
        public decimal? CenaBrutto { get; set; }
    }

    public class KodKreskowy : Encja
    {
        public string Kod { get; set; }
    }

    public class AtrybutPorownywarekInternetowych : Encja
    {
        public byte Typ { get; set; }
        public string Wartosc { get; set; }
    }

    public class StawkaVat : Encja
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
    }

    public class Waluta : Encja
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public byte PrecyzjaCeny { get; set; } = 2;
    }

    public class MinimalnaMarza : Encja
    {
        public string Nazwa { get; set; }
        public decimal Procent { get; set; }
    }

    public class GrupaAsortymentu : Encja
    {
        public string Nazwa { get; set; }
    }

    public class DzialSprzedazy : Encja
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public bool IsInRecycleBin { get; set; }
    }

    public class CechaAsortymentu : Encja
    {
        public string Nazwa { get; set; }
        public ICollection<Wlasciwosc> Wlasciwosci { get; } = new List<Wlasciwosc>();
    }

    public class Wlasciwosc : Encja
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public ICollection<CechaAsortymentu> CechyAsortymentu { get; } = new List<CechaAsortymentu>();
    }

    public class WlasciwoscAsortymentu : Encja
    {
        public Wlasciwosc Wlasciwosc { get; set; }
        public bool Wymagana { get; set; }
        public bool Unikalna { get; set; }
        public ICollection<CechaAsortymentu> CechyAsortymentu { get; } = new List<CechaAsortymentu>();
    }

    public class WlasciwoscModelu : Encja
    {
        public Wlasciwosc Wlasciwosc { get; set; }
        public bool Wymagana { get; set; }
        public bool Unikalna { get; set; }
        public CechaAsortymentu DomyslnaCechaAsortymentu { get; set; }
    }

    /// <summary>A model: the products in it are its variants.</summary>
    public class Model : Encja
    {
        public Sygnatura Sygnatura { get; set; } = new Sygnatura();
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public ICollection<Asortyment> Asortymenty { get; } = new List<Asortyment>();
        public ICollection<WlasciwoscModelu> WlasciwosciModelu { get; } = new List<WlasciwoscModelu>();
        public ICollection<ZdjecieAsortymentu> Zdjecia { get; } = new List<ZdjecieAsortymentu>();
    }

    public class FlagaWlasna : Encja
    {
        public string Nazwa { get; set; }
    }

    public class FlagHeader
    {
        public FlagaWlasna FlagaWlasna { get; set; }
        public string Description { get; set; }
    }

    public class Panstwo : Encja
    {
        public string KodPanstwaUE { get; set; }
        public string Nazwa { get; set; }
    }

    public class SkladnikKompletu : Encja
    {
        public Asortyment Skladnik { get; set; }
        public JednostkaMiaryAsortymentu JednostkaMiaryAsortymentu { get; set; }
        public decimal Ilosc { get; set; }
        public decimal Cena { get; set; }
        public bool BlokujIlosc { get; set; }
    }

    /// <summary>A product used up by a service.</summary>
    public class Material : Encja
    {
        public Asortyment AsortymentMaterialu { get; set; }
        public JednostkaMiaryAsortymentu JednostkaMiaryAsortymentu { get; set; }
        public decimal Ilosc { get; set; }
        public decimal Cena { get; set; }
        public bool BlokujIlosc { get; set; }
    }

    public class Magazyn : Encja
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
    }

    public class RachunekBankowy : Encja
    {
        public string Numer { get; set; }
        public string Nazwa { get; set; }
    }

    public class Podmiot : Encja
    {
        public Sygnatura Sygnatura { get; set; } = new Sygnatura();
        public string Nazwa { get; set; }
        public string NIP { get; set; }
        public string NIPUE { get; set; }
        public string NIPSformatowany => NIP;
        public bool MojaFirma { get; set; }
    }

    public class Sygnatura
    {
        public string PelnaSygnatura { get; set; }
    }

    public class JakoscDostawy : Encja
    {
        public string Nazwa { get; set; }
    }

    /// <summary>What one partner (producer, supplier, customer) has for a product.</summary>
    public class DaneAsortymentuDlaPodmiotu : Encja
    {
        public const byte RolaProducent = 1;
        public const byte RolaDostawca = 2;
        public const byte RolaProducentIDostawca = 3;
        public const byte RolaOdbiorca = 4;

        public Podmiot Podmiot { get; set; }
        public byte Rola { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public JakoscDostawy JakoscDostawy { get; set; }
        public int? SredniCzasDostawy { get; set; }
        public string Uwagi { get; set; }
        public decimal? CenaDeklarowana { get; set; }
        public bool CenaBrutto { get; set; }
        public Waluta WalutaCenyDeklarowanej { get; set; }
        public byte? RodzajDeklarowanegoRabatu { get; set; }
        public decimal? RabatDeklarowany { get; set; }
    }

    public class ZdjecieAsortymentu : Encja
    {
        public string Nazwa { get; set; }
        public byte[] Dane { get; set; }
        public bool Podstawowe { get; set; }
    }
}

namespace InsERT.Moria.Intrastat
{
    public static class WbudowaneFunkcjeWyliczaniaCenyStatystycznej
    {
        public static readonly Guid ZWartosciFakturowej = new Guid("0b7b1f6e-5f43-4b8e-9d44-6a6f4f1c0001");
        public static readonly Guid CenaEwidencyjna = new Guid("0b7b1f6e-5f43-4b8e-9d44-6a6f4f1c0002");
    }
}
