// Stand-in for the ERP's database (see Sfera.cs): the entities stored through one connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;

namespace InsERT.Mox.ObiektyBiznesowe
{
    public partial class Baza
    {
        private readonly Dictionary<Type, IList> zbiory = new Dictionary<Type, IList>();
        private int ostatnieId;

        public Baza()
        {
            Wypelnij();
        }

        /// <summary>Operators (login, password) who may log in.</summary>
        public Dictionary<string, string> Operatorzy { get; } = new Dictionary<string, string>();

        public List<T> Zbior<T>() where T : Encja
        {
            return (List<T>)Zbior(typeof(T));
        }

        private IList Zbior(Type typ)
        {
            if (!zbiory.TryGetValue(typ, out IList zbior))
            {
                zbior = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typ));
                zbiory[typ] = zbior;
            }
            return zbior;
        }

        /// <summary>Stores a new entity under a new Id; a stored one is kept by reference.</summary>
        public void Zapisz(Encja encja)
        {
            if (encja.Id == 0)
            {
                encja.Id = ++ostatnieId;
                Zbior(encja.GetType()).Add(encja);
            }
        }

        public bool CzyZapisana(Encja encja)
        {
            return encja.Id != 0 && Zbior(encja.GetType()).Contains(encja);
        }

        public void Usun(Encja encja)
        {
            Zbior(encja.GetType()).Remove(encja);
        }

        public T Dodaj<T>(T encja) where T : Encja
        {
            Zapisz(encja);
            return encja;
        }
    }
}
