/*
 * Adapts a Comparison delegate to IComparer through Create. Compare calls the delegate and throws
 * NullReferenceException when the comparer was created with null.
 */
using System;
using System.Collections.Generic;


namespace AlriNex.Support
{
    public class GenericComparer<T> : IComparer<T>
    {
        private Comparison<T> _expr { get; set; }

        public static IComparer<T> Create(Comparison<T> expr)
        {
            return new GenericComparer<T>(expr);
        }

        protected GenericComparer(Comparison<T> expr)
        {
            this._expr = expr;
        }

        public int Compare(T x, T y)
        {
            if (_expr == null)
            { throw new NullReferenceException("_expr is Null"); }

            return _expr(x, y);
        }
    }    
}
