using System;
using System.Collections.Generic;
using AlriNex.MatchEngine;

namespace AlriNex
{
	/// <summary>
	/// 假行情系統
	/// </summary>
	public class MockQuote
	{
		/// <summary>
		/// 處理訂閱請求的委派
		/// </summary>
		/// <param name="symbol">契約代號</param>
		/// <param name="exch">交易所</param>
		public delegate void SubscribeSymbol(string symbol, string exch);

		/// <summary>
		/// 處理退訂請求的委派
		/// </summary>
		/// <param name="symbol">契約代號</param>
		/// <param name="exch">交易所</param>
		public delegate void UnsubscribeSymbol(string symbol, string exch);

		/// <summary>
		/// 訂閱事件
		/// </summary>
		public event SubscribeSymbol OnSubscribe;

		/// <summary>
		/// 退訂事件
		/// </summary>
		public event UnsubscribeSymbol OnUnsubscribeSymbol;

		#region [ Singleton ]	   
		private static object _SELF_LOCK = new object();
		private static MockQuote _SELF = null;
		/// <summary>
		/// Constructors the get instance.
		/// </summary>
		/// <returns>MockQuote.</returns>
		public static MockQuote GetInstance()
		{
			// Double-checked creation so concurrent first calls build only one instance.
			if (_SELF == null)
			{
				lock (_SELF_LOCK)
				{
					if (_SELF == null)
					{
						_SELF = new MockQuote();
					}
				}
			}
			return _SELF;
		}
		#endregion [ Singleton ]

		private object _sub_lock = new object();
		private IDictionary<String, HashSet<IMatchEngine>> _subscribers = new Dictionary<String, HashSet<IMatchEngine>>();
		private MockQuote()
		{
		}

		/// <summary>
		/// 註冊事件
		/// </summary>
		/// <param name="engine"></param>
		public void RegisterMatchEngine(IMatchEngine engine)
		{
			// Engines are grouped by engine.Symbol; the set is created and changed under the lock.
			lock (_sub_lock)
			{
				if (!_subscribers.TryGetValue(engine.Symbol, out var set))
				{
					set = new HashSet<IMatchEngine>();
					_subscribers.Add(engine.Symbol, set);
				}
				// HashSet ignores a repeated registration of the same engine.
				set.Add(engine);
			}
		}

		/// <summary>
		/// 取消註冊
		/// </summary>
		/// <param name="engine"></param>
		public void UnregisterMatchEngine(IMatchEngine engine)
		{
			lock (_sub_lock)
			{
				if (_subscribers.TryGetValue(engine.Symbol, out var set))
				{
					set.Remove(engine);
				}
			}
		}

		/// <summary>
		/// 訂閱報價
		/// </summary>
		/// <param name="symbol">合約</param>
		/// <param name="exchange">交易所</param>
		public void Subscribe(string symbol, string exchange)
		{
			// Only raises the event; nothing here registers an engine for the symbol.
			OnSubscribe?.Invoke(symbol, exchange);
		}

		/// <summary>
		/// 退訂報價
		/// </summary>
		/// <param name="symbol">合約</param>
		/// <param name="exchange">交易所</param>
		public void Unsubscribe(string symbol, string exchange)
		{
			OnUnsubscribeSymbol?.Invoke(symbol, exchange);
		}

		/// <summary>
		/// 插入報價
		/// </summary>
		/// <param name="symbol">合約</param>
		/// <param name="exchange">交易所</param>
		/// <param name="price">報價</param>
		public void InsertQuote(string symbol, string exchange, decimal price)
		{
			// Looks up "symbol|exchange", while RegisterMatchEngine stores under engine.Symbol
			// alone; engines receive this quote only when their Symbol has this combined form,
			// e.g. "ABC|XYZ".
			var key = $"{symbol}|{exchange}";
			List<IMatchEngine> engines = null;
			lock (_sub_lock)
			{
				if (_subscribers.TryGetValue(key, out var set))
				{
					engines = new List<IMatchEngine>(set);
				}
			}
			if (engines != null)
			{
				foreach (var meg in engines)
				{
					meg.ImportMarketPrice(price);
				}
			}
		}
	}
}
