/*
 * Process-wide quote source that keeps, per key, the set of match engines that receive prices.
 * InsertQuote builds the key from symbol and exchange and passes the price to each registered
 * engine. Subscribe and Unsubscribe only raise events for listeners to act on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlriNex.MatchEngine;


namespace AlriNex
{
	public class MockQuote
	{
		private static object _SELF_LOCK = new Object();
		private static MockQuote _SELF = null;

		private object _sub_lock = new Object();
		/// <summary>
		/// Engine sets by key, read and changed only under _sub_lock.
		/// </summary>
		private IDictionary<string, HashSet<IMatchEngine>> _subscribers = new Dictionary<string, HashSet<IMatchEngine>>();
		
		public event SubscribeSymbol OnSubscribe;		
		public event UnsubscribeSymbol OnUnsubscribeSymbol;


		public delegate void SubscribeSymbol(string symbol, string exch);
		public delegate void UnsubscribeSymbol(string symbol, string exch);


        //--------------------------------------------------------------------------------------           
	    // Static Functions
        //--------------------------------------------------------------------------------------
		public static MockQuote GetInstance()
		{
			// The second null check under the lock keeps two first callers from each creating an
			// instance.
			if (_SELF == null)
			{
				lock(_SELF_LOCK)
				{
					if (_SELF == null)				
						_SELF = new MockQuote();
				}
			}

			return _SELF;
		}


        //--------------------------------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------------------------------
		private MockQuote()
		{		
		}


        //--------------------------------------------------------------------------------------           
	    // Methods
        //--------------------------------------------------------------------------------------	
		public void RegisterMatchEngine(IMatchEngine engine)
		{
			HashSet<IMatchEngine> subs;
			lock(this._sub_lock)
			{
				// Engines are filed under their Symbol as given, so InsertQuote reaches one only
				// when that Symbol equals symbol, "|" and exchange, e.g. "A|X".
				if (!this._subscribers.TryGetValue(engine.Symbol, out subs))
				{
					subs = new HashSet<IMatchEngine>();
					this._subscribers.Add(engine.Symbol, subs);
				}

				// The set ignores an engine registered twice, so that engine gets each price once.
				subs.Add(engine);
			}
		}

		public void UnregisterMatchEngine(IMatchEngine engine)
		{
			HashSet<IMatchEngine> subs;
			lock(this._sub_lock)
			{
				if (this._subscribers.TryGetValue(engine.Symbol, out subs))
				{
					// An emptied set stays in the dictionary.
					subs.Remove(engine);
				}
			}
		}

		public void Subscribe(string symbol, string exchange)
		{
			this.OnSubscribe?.Invoke(symbol, exchange);
		}

		public void Unsubscribe(string symbol, string exchange)
		{
			this.OnUnsubscribeSymbol?.Invoke(symbol, exchange);
		}

		public void InsertQuote(string symbol, string exchange, decimal price)
		{
            string key = symbol + "|" + exchange;
			HashSet<IMatchEngine> engines;
			// Engines are copied under the lock and called outside it, so registrations made
			// during the loop don't change what is iterated.
			List<IMatchEngine> snapshot = null;
			lock(this._sub_lock)
			{
				if (this._subscribers.TryGetValue(key, out engines))
					snapshot = new List<IMatchEngine>(engines);
			}
			if (snapshot != null)
			{
				foreach (var eng in snapshot)
					eng.ImportMarketPrice(price);
			}
		}
	}
}
