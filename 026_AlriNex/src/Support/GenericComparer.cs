using System;
using System.Collections.Generic;

namespace AlriNex.Support
{
	/// <summary>
	/// 以建構 Expression 的方式產生 IComparer。
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <remarks>
	/// 應用於建立泛型 reified collection 型別，
	/// 根據指定的搜尋關鍵條件來排序
	/// </remarks>
	public class GenericComparer<T> : IComparer<T>
	{
		#region Properties

		private Comparison<T> _expr { get; set; }
		#endregion Properties

		#region Constructors

		/// <summary>
		/// 傳入 expression
		/// </summary>   
		/// <param name="expr"></param>
		/// <returns></returns>
		public static IComparer<T> Create(Comparison<T> expr)
		{
			return new GenericComparer<T>(expr);
		}

		/// <summary>
		/// 使用指定的 expression 作為搜尋條件。
		/// </summary>
		/// <param name="expr"></param>
		protected GenericComparer(Comparison<T> expr)
		{
			this._expr = expr;
		}


		#endregion Constructors


		#region IComparer Members

		/// <summary>
		/// 依照 Expresion的條件來搜尋比較。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(T x, T y)
		{
			// A null delegate is stored without complaint and fails only when Compare is first
			// called.
			if (this._expr == null)
				throw new NullReferenceException("_expr is Null");
			return this._expr(x, y);
		}
		#endregion //IComparer Members
	}
}
