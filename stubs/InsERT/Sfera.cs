// Stand-in for the ERP's SDK (InsERT.Moria.Sfera, InsERT.Mox.ObiektyBiznesowe): the ERP is a host
// program that can't be had here. A connection is an in-memory database (Baza) that starts with
// what every database holds (see Baza.Wypelnij); managers give IQueryable views of what was stored,
// business objects store their entity on Zapisz() and refuse it, with the reasons in Bledy, when a
// value that the program treats as required is missing. A business object works on the stored
// entity itself; a refused save or WycofajZmiany takes it back to what was read or last saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;
using Microsoft.Data.SqlClient;

namespace InsERT.Mox.Product
{
    public enum ProductId
    {
        Subiekt
    }
}

namespace InsERT.Mox.ObiektyBiznesowe
{
    public interface IObiektBiznesowy : IDisposable
    {
        /// <summary>Why the last Zapisz() or Usun() failed.</summary>
        IEnumerable<string> Bledy { get; }
        bool Zapisz();
        bool Usun();
        void WycofajZmiany();
    }

    public interface IObiektBiznesowy<T> : IObiektBiznesowy where T : Encja
    {
        T Dane { get; }
    }

    /// <summary>A business object over one stored (or new) entity.</summary>
    public class ObiektBiznesowy<T> : IObiektBiznesowy<T> where T : Encja
    {
        protected readonly Baza baza;
        protected readonly List<string> bledy = new List<string>();

        private Migawka migawka;

        public ObiektBiznesowy(Baza baza, T dane)
        {
            this.baza = baza;
            Dane = dane;
            if (dane.Id != 0)
                migawka = new Migawka(baza, dane);
        }

        public T Dane { get; }
        public IEnumerable<string> Bledy => bledy;

        public bool Zapisz()
        {
            bledy.Clear();
            Sprawdz();
            if (bledy.Count > 0)
            {
                migawka?.Przywroc();
                return false;
            }
            PrzedZapisem();
            baza.Zapisz(Dane);
            migawka = new Migawka(baza, Dane);
            return true;
        }

        public bool Usun()
        {
            bledy.Clear();
            if (Dane.Id == 0)
            {
                bledy.Add("Obiekt nie został zapisany.");
                return false;
            }
            PrzedUsunieciem();
            if (bledy.Count > 0)
                return false;
            baza.Usun(Dane);
            return true;
        }

        /// <summary>Goes back to what was read or last saved; a new entity is left as it is.</summary>
        public void WycofajZmiany()
        {
            migawka?.Przywroc();
        }

        /// <summary>Adds to bledy what keeps the entity from being stored.</summary>
        protected virtual void Sprawdz()
        {
        }

        protected virtual void PrzedZapisem()
        {
        }

        /// <summary>Adds to bledy what keeps the entity from being deleted.</summary>
        protected virtual void PrzedUsunieciem()
        {
        }

        protected void Wymagane(object wartosc, string pole)
        {
            if (wartosc == null || (wartosc is string s && string.IsNullOrWhiteSpace(s)))
                bledy.Add("Pole " + pole + " jest wymagane.");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The entities a manager can see.</summary>
    public class ZrodloDanych<T> where T : Encja
    {
        protected readonly Baza baza;

        public ZrodloDanych(Baza baza)
        {
            this.baza = baza;
        }

        public IQueryable<T> Wszystkie()
        {
            return ZapytanieBazy<T>.Nad(baza.Zbior<T>());
        }

        public T Pierwszy(Expression<Func<T, bool>> warunek)
        {
            return Wszystkie().FirstOrDefault(warunek);
        }

        /// <summary>The entity with exactly this symbol, not in the recycle bin.</summary>
        public T WyszukajPoSymbolu(string symbol)
        {
            return baza.Zbior<T>().FirstOrDefault(e => e is IZSymbolem z && z.Symbol == symbol && !z.IsInRecycleBin);
        }
    }

    /// <summary>A manager seen with its own kind of data source.</summary>
    public interface IObiektyBiznesowe<TObiekt, T, TDane>
    {
        TDane Dane { get; }
        TObiekt Znajdz(T dane);
    }

    public interface IMenedzer<TObiekt, T> where T : Encja
    {
        ZrodloDanych<T> Dane { get; }
        TObiekt Utworz();
        TObiekt Znajdz(T dane);
        /// <summary>By the manager's key (a symbol or a name, without regard to case); null when there is none.</summary>
        TObiekt Znajdz(string klucz);
    }

    /// <summary>A manager of one kind of business object.</summary>
    public class Menedzer<TObiekt, T> : IMenedzer<TObiekt, T> where T : Encja, new() where TObiekt : class
    {
        protected readonly Baza baza;
        private readonly Func<Baza, T, TObiekt> obiekt;
        private readonly Func<T, string> klucz;

        public Menedzer(Baza baza, Func<Baza, T, TObiekt> obiekt, Func<T, string> klucz = null)
        {
            this.baza = baza;
            this.obiekt = obiekt;
            this.klucz = klucz;
        }

        public ZrodloDanych<T> Dane => new ZrodloDanych<T>(baza);

        public TObiekt Utworz()
        {
            return obiekt(baza, new T());
        }

        public TObiekt Znajdz(T dane)
        {
            return dane == null ? null : obiekt(baza, dane);
        }

        public TObiekt Znajdz(string wartosc)
        {
            return Znajdz(baza.Zbior<T>().FirstOrDefault(e => string.Equals(klucz(e), wartosc, StringComparison.OrdinalIgnoreCase)));
        }
    }
}

namespace InsERT.Moria.ModelDanych
{
    /// <summary>An entity of the database: Id is 0 until it is first stored.</summary>
    public class Encja
    {
        public int Id { get; set; }
    }

    public interface IZSymbolem
    {
        string Symbol { get; }
        bool IsInRecycleBin { get; }
    }
}

namespace InsERT.Moria.Sfera
{
    public class DanePolaczenia
    {
        public string Serwer { get; private set; }
        public string Baza { get; private set; }
        public bool AutentykacjaWindows { get; private set; }
        public string Uzytkownik { get; private set; }
        public string Haslo { get; private set; }

        public static DanePolaczenia Jawne(string serwer, string baza, bool autentykacjaWindows = true, string uzytkownik = null, string haslo = null)
        {
            return new DanePolaczenia { Serwer = serwer, Baza = baza, AutentykacjaWindows = autentykacjaWindows, Uzytkownik = uzytkownik, Haslo = haslo };
        }
    }

    public class MenedzerPolaczen
    {
        private static readonly Dictionary<string, Baza> bazy = new Dictionary<string, Baza>();

        /// <summary>One in-memory database per server and database name.</summary>
        public Uchwyt Polacz(DanePolaczenia dane, InsERT.Mox.Product.ProductId produkt)
        {
            if (string.IsNullOrWhiteSpace(dane.Serwer) || string.IsNullOrWhiteSpace(dane.Baza))
                throw new ArgumentException("Nie podano serwera lub bazy danych.");
            string klucz = dane.Serwer.ToLowerInvariant() + "|" + dane.Baza.ToLowerInvariant();
            lock (bazy)
            {
                if (!bazy.TryGetValue(klucz, out Baza baza))
                {
                    baza = new Baza();
                    bazy[klucz] = baza;
                }
                return new Uchwyt(baza, dane);
            }
        }
    }

    public partial class Uchwyt : IDisposable
    {
        private readonly DanePolaczenia danePolaczenia;
        private readonly Dictionary<Type, object> menedzery = new Dictionary<Type, object>();

        internal Uchwyt(Baza baza, DanePolaczenia danePolaczenia)
        {
            Baza = baza;
            this.danePolaczenia = danePolaczenia;
        }

        public Baza Baza { get; }

        public InsERT.Moria.BibliotekaZalacznikow.IBibliotekaZalacznikow BibliotekaZalacznikow()
        {
            return PodajObiektTypu<InsERT.Moria.BibliotekaZalacznikow.IBibliotekaZalacznikow>();
        }

        public T PodajObiektTypu<T>()
        {
            if (!menedzery.TryGetValue(typeof(T), out object menedzer))
            {
                if (!Baza.Fabryki.TryGetValue(typeof(T), out Func<Baza, object> fabryka))
                    throw new NotSupportedException("Brak obiektu typu " + typeof(T).FullName);
                menedzer = fabryka(Baza);
                menedzery[typeof(T)] = menedzer;
            }
            return (T)menedzer;
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            return Baza.Operatorzy.Any(o => o.Key == login && o.Value == (haslo ?? ""));
        }

        /// <summary>The operator logs in with the password that SprawdzHaslo accepts.</summary>
        public bool ZalogujOperatora(string login, string haslo)
        {
            return SprawdzHaslo(login, haslo);
        }

        /// <summary>An unopened connection built from the connection data.</summary>
        public SqlConnection PodajPolaczenie()
        {
            var budowniczy = new SqlConnectionStringBuilder
            {
                DataSource = danePolaczenia.Serwer,
                InitialCatalog = danePolaczenia.Baza,
                IntegratedSecurity = danePolaczenia.AutentykacjaWindows
            };
            if (!danePolaczenia.AutentykacjaWindows)
            {
                budowniczy.UserID = danePolaczenia.Uzytkownik ?? "";
                budowniczy.Password = danePolaczenia.Haslo ?? "";
            }
            return new SqlConnection(budowniczy.ConnectionString);
        }

        public void Dispose()
        {
        }
    }
}
