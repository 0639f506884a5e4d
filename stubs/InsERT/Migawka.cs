// Stand-in for the ERP's SDK (see Sfera.cs): what a stored entity held when it was read or last
// saved, so that a refused save or WycofajZmiany leaves the database as it was. Entities stored on
// their own (a unit, a partner, another product) are other records and are not taken back.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InsERT.Moria.ModelDanych;

namespace InsERT.Mox.ObiektyBiznesowe
{
    internal class Migawka
    {
        private readonly Baza baza;
        private readonly Dictionary<object, List<(PropertyInfo, object)>> wartosci = new Dictionary<object, List<(PropertyInfo, object)>>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<object, List<object>> kolekcje = new Dictionary<object, List<object>>(ReferenceEqualityComparer.Instance);

        public Migawka(Baza baza, Encja korzen)
        {
            this.baza = baza;
            Zbierz(korzen, true);
        }

        private void Zbierz(object obiekt, bool korzen)
        {
            if (obiekt == null || wartosci.ContainsKey(obiekt) || obiekt.GetType().Assembly != typeof(Encja).Assembly)
                return;
            if (!korzen && obiekt is Encja encja && baza.CzyZapisana(encja))
                return;
            var pola = new List<(PropertyInfo, object)>();
            wartosci[obiekt] = pola;
            foreach (PropertyInfo p in obiekt.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                object wartosc = p.GetValue(obiekt);
                if (p.SetMethod?.IsPublic == true)
                    pola.Add((p, wartosc));
                if (wartosc is IList lista && !(wartosc is System.Array))
                {
                    kolekcje[lista] = lista.Cast<object>().ToList();
                    foreach (object element in lista)
                        Zbierz(element, false);
                }
                else if (wartosc is IDictionary slownik)
                {
                    var wpisy = new List<object>();
                    for (IDictionaryEnumerator w = slownik.GetEnumerator(); w.MoveNext();)
                        wpisy.Add(w.Entry);
                    kolekcje[slownik] = wpisy;
                }
                else
                    Zbierz(wartosc, false);
            }
        }

        public void Przywroc()
        {
            foreach (var obiekt in wartosci)
                foreach (var (p, wartosc) in obiekt.Value)
                    p.SetValue(obiekt.Key, wartosc);
            foreach (var kolekcja in kolekcje)
            {
                if (kolekcja.Key is IDictionary slownik)
                {
                    slownik.Clear();
                    foreach (DictionaryEntry w in kolekcja.Value)
                        slownik[w.Key] = w.Value;
                }
                else
                {
                    var lista = (IList)kolekcja.Key;
                    lista.Clear();
                    foreach (object element in kolekcja.Value)
                        lista.Add(element);
                }
            }
        }
    }
}
