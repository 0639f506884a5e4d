// Stand-in for the ERP's SDK (see Sfera.cs): the queries over the in-memory database. As in the
// ERP's database queries, a null met on the way (a product without a barcode, a model without a
// symbol) gives an empty value instead of an exception, and a query reads the data as they are when
// it runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace InsERT.Mox.ObiektyBiznesowe
{
    internal class ZapytanieBazy<T> : IOrderedQueryable<T>
    {
        public ZapytanieBazy(DostawcaZapytanBazy dostawca, Expression wyrazenie)
        {
            Provider = dostawca;
            Expression = wyrazenie;
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider { get; }

        public IEnumerator<T> GetEnumerator() => ((DostawcaZapytanBazy)Provider).Wykonaj<T>(Expression).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A query over what the list holds when the query runs.</summary>
        public static IQueryable<T> Nad(List<T> lista)
        {
            var zrodlo = new EnumerableQuery<T>(new Migawka(lista));
            return new ZapytanieBazy<T>(new DostawcaZapytanBazy(zrodlo), ((IQueryable)zrodlo).Expression);
        }

        private class Migawka : IEnumerable<T>
        {
            private readonly List<T> lista;

            public Migawka(List<T> lista)
            {
                this.lista = lista;
            }

            public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)lista.ToArray()).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    internal class DostawcaZapytanBazy : IQueryProvider
    {
        private readonly IQueryProvider wewnetrzny;

        public DostawcaZapytanBazy(IQueryable zrodlo)
        {
            wewnetrzny = zrodlo.Provider;
        }

        public IQueryable CreateQuery(Expression wyrazenie)
        {
            Type typ = wyrazenie.Type.GetInterfaces().Concat(new[] { wyrazenie.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(ZapytanieBazy<>).MakeGenericType(typ), this, wyrazenie);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression wyrazenie) => new ZapytanieBazy<TElement>(this, wyrazenie);

        public object Execute(Expression wyrazenie) => wewnetrzny.Execute(new BezpieczneNulle().Visit(wyrazenie));

        public TResult Execute<TResult>(Expression wyrazenie) => wewnetrzny.Execute<TResult>(new BezpieczneNulle().Visit(wyrazenie));

        internal IEnumerable<T> Wykonaj<T>(Expression wyrazenie) => wewnetrzny.CreateQuery<T>(new BezpieczneNulle().Visit(wyrazenie));
    }

    /// <summary>
    /// Inside the query's lambdas, a member or method of a null gives the default value, as a
    /// database query would.
    /// </summary>
    internal class BezpieczneNulle : ExpressionVisitor
    {
        private int wLambdzie;

        protected override Expression VisitLambda<TDelegate>(Expression<TDelegate> node)
        {
            wLambdzie++;
            Expression wynik = base.VisitLambda(node);
            wLambdzie--;
            return wynik;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            Expression wynik = base.VisitMember(node);
            return wLambdzie > 0 && wynik is MemberExpression m && m.Expression != null ? GdyNull(m.Expression, m) : wynik;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            Expression wynik = base.VisitMethodCall(node);
            if (wLambdzie == 0 || !(wynik is MethodCallExpression c))
                return wynik;
            Expression cel = c.Object ?? (c.Method.IsDefined(typeof(ExtensionAttribute), false) ? c.Arguments[0] : null);
            return cel == null ? wynik : GdyNull(cel, c);
        }

        private static Expression GdyNull(Expression cel, Expression wyrazenie)
        {
            if (cel.Type.IsValueType && Nullable.GetUnderlyingType(cel.Type) == null)
                return wyrazenie;
            return Expression.Condition(Expression.Equal(cel, Expression.Constant(null, cel.Type)), Expression.Default(wyrazenie.Type), wyrazenie);
        }
    }
}
