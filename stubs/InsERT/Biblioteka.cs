// Stand-in for the ERP's SDK (see Sfera.cs): the attachment library (InsERT.Moria.BibliotekaZalacznikow)
// and its categories (InsERT.Moria.BibliotekaDokumentow).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.ModelDanych
{
    public class KategoriaElementuBibliotekiDokumentow : Encja
    {
        public string Nazwa { get; set; }
    }

    public class ElementBibliotekiZalacznikow : Encja
    {
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public KategoriaElementuBibliotekiDokumentow Kategoria { get; set; }
        public byte[] Zawartosc { get; set; }
        public ICollection<Asortyment> Asortymenty { get; } = new List<Asortyment>();
    }

    /// <summary>A product's link to an element of the attachment library.</summary>
    public class PowiazanieZalacznika : Encja
    {
        public ElementBibliotekiZalacznikow Zalacznik { get; set; }
    }
}

namespace InsERT.Moria.BibliotekaZalacznikow
{
    public interface IElementBibliotekiZalacznikow : IObiektBiznesowy<ElementBibliotekiZalacznikow>
    {
        void Wczytaj(string sciezka);
        void DodajPowiazanie(Asortyment asortyment);
        void UsunPowiazanie(Asortyment asortyment);
    }

    public interface IBibliotekaZalacznikow : IMenedzer<IElementBibliotekiZalacznikow, ElementBibliotekiZalacznikow> { }

    public class BibliotekaZalacznikow : Menedzer<IElementBibliotekiZalacznikow, ElementBibliotekiZalacznikow>, IBibliotekaZalacznikow
    {
        public BibliotekaZalacznikow(Baza baza) : base(baza, (b, d) => new ElementBiblioteki(b, d), e => e.Nazwa) { }

        private class ElementBiblioteki : ObiektBiznesowy<ElementBibliotekiZalacznikow>, IElementBibliotekiZalacznikow
        {
            public ElementBiblioteki(Baza baza, ElementBibliotekiZalacznikow dane) : base(baza, dane) { }

            /// <summary>Takes the file's content, and its name when none is set.</summary>
            public void Wczytaj(string sciezka)
            {
                Dane.Zawartosc = File.ReadAllBytes(sciezka);
                Dane.Nazwa ??= Path.GetFileNameWithoutExtension(sciezka);
            }

            public void DodajPowiazanie(Asortyment asortyment)
            {
                if (!Dane.Asortymenty.Contains(asortyment))
                    Dane.Asortymenty.Add(asortyment);
            }

            public void UsunPowiazanie(Asortyment asortyment)
            {
                Dane.Asortymenty.Remove(asortyment);
            }

            /// <summary>
            /// Each product lists its links; the list is replaced rather than changed, so a caller
            /// walking it while links are saved is not disturbed.
            /// </summary>
            protected override void PrzedZapisem()
            {
                foreach (Asortyment a in baza.Zbior<Asortyment>())
                {
                    bool powiazany = Dane.Asortymenty.Contains(a);
                    if (powiazany != a.BibliotekaZalacznikow.Any(p => p.Zalacznik == Dane))
                        a.BibliotekaZalacznikow = powiazany
                            ? a.BibliotekaZalacznikow.Append(new PowiazanieZalacznika { Zalacznik = Dane }).ToList()
                            : a.BibliotekaZalacznikow.Where(p => p.Zalacznik != Dane).ToList();
                }
            }

            protected override void Sprawdz()
            {
                Wymagane(Dane.Nazwa, "Nazwa");
                Wymagane(Dane.Zawartosc, "Plik");
                foreach (Asortyment a in Dane.Asortymenty)
                    if (a.Id == 0)
                        bledy.Add("Powiązany asortyment nie został zapisany.");
            }
        }
    }
}

namespace InsERT.Moria.BibliotekaDokumentow
{
    public interface IKategoriaElementuBibliotekiDokumentow : IObiektBiznesowy<KategoriaElementuBibliotekiDokumentow> { }

    public interface IKategorieElementuBibliotekiDokumentow : IMenedzer<IKategoriaElementuBibliotekiDokumentow, KategoriaElementuBibliotekiDokumentow> { }

    public class KategorieElementuBibliotekiDokumentow : Menedzer<IKategoriaElementuBibliotekiDokumentow, KategoriaElementuBibliotekiDokumentow>, IKategorieElementuBibliotekiDokumentow
    {
        public KategorieElementuBibliotekiDokumentow(Baza baza) : base(baza, (b, d) => new ObiektKategorii(b, d), k => k.Nazwa) { }

        private class ObiektKategorii : ObiektBiznesowy<KategoriaElementuBibliotekiDokumentow>, IKategoriaElementuBibliotekiDokumentow
        {
            public ObiektKategorii(Baza baza, KategoriaElementuBibliotekiDokumentow dane) : base(baza, dane) { }
        }
    }
}

namespace InsERT.Moria.API
{
    using InsERT.Moria.PolaWlasne2;
    using InsERT.Moria.Sfera;

    public static class RozszerzeniaUchwytu
    {
        public static PolaWlasneAdv2Accessor UtworzPolaWlasneAdv2Accessor(this Uchwyt uchwyt, Asortyment asortyment, bool doZapisu)
        {
            return new PolaWlasneAdv2Accessor(uchwyt.Baza, asortyment);
        }
    }
}
