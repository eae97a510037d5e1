//Pkg : EvbeLia.CompareSupport
namespace EvbeLia.CompareSupport
{
    using System;
    using System.Collections.Generic;

    public delegate int Comparison<in T>(T x, T y);

    public class GenericComparer<T>
        : IComparer<T>
    {
        /// <summary>
        /// Holds the caller's comparison; every Compare call is delegated to it.
        /// </summary>
        private Comparison<T> _expr { get; set; }

        public static IComparer<T> Create(Comparison<T> expr)
        {
            return new GenericComparer<T>(expr);
        }

        /// <summary>
        /// The constructor is protected, so code outside subclasses must go through Create.
        /// </summary>
        protected GenericComparer(Comparison<T> expr)
        {
            this._expr = expr;
        }

        public int Compare(T x, T y)
        {
            // A null comparison is accepted at creation and only surfaces here, on the first
            // Compare call.
            if (this._expr == null)
                throw new NullReferenceException("_expr is Null");

            return this._expr(x, y);
        }
    }



    /// <summary>
    /// Maps an object to the key that equality and hashing are based on.
    /// </summary>
    public delegate Object EqualityComparison<in T>(T obj);

    public class GenericEqualityComparer<T>
        : IEqualityComparer<T> where T : class
    {
        private EqualityComparison<T> _expr { get; set; }

        protected GenericEqualityComparer(EqualityComparison<T> expr)
        {
            this._expr = expr;
        }

        public static IEqualityComparer<T> Create(EqualityComparison<T> expr)
        {
            return new GenericEqualityComparer<T>(expr);
        }

        public bool Equals(T x, T y)
        {
            var leftValue = this._expr(x);
            var rightValue = this._expr(y);
            // Keys are compared with object.Equals, so boxed value keys compare by value; a null
            // left key gives false whatever the right key is.
            return leftValue != null && leftValue.Equals(rightValue);
        }

        public int GetHashCode(T obj)
        {
            var value = this._expr(obj);
            // A null key hashes to 0, so all objects with null keys share one bucket.
            return value == null ? 0 : value.GetHashCode();
        }
    }
}
