/*
 * Takes orders as comma-separated text, parses and checks each field, and hands the result to the
 * match engine for the message's symbol. Engines come from the factory given at construction and
 * are cached per symbol. The first lookup of a symbol attaches this class's handlers, which raise
 * the same replies as its own events. Market prices reach only engines already cached.
 */
using System;
using System.Collections.Generic;

using AlriNex.MatchEngine;
using AlriNex.Enum;
using AlriNex.Factory;


namespace AlriNex
{
	public class MockExchange
	{
		/// <summary>
		/// Counter for NextSeq, changed only under _seqLock.
		/// </summary>
		private int _seq = 0;
		private object _engineLock = new Object();
		/// <summary>
		/// Engines by symbol, read and written only under _engineLock.
		/// </summary>
		private Dictionary<string, IMatchEngine> _matchEngines = new Dictionary<string, IMatchEngine>();
		private object _seqLock = new Object();

		public event RejectReply OnReject;
		public event AckReply OnAck;
		public event OrderReply OnOrder;
		public event DealReply OnDeal;
		public event CancelReply OnCancel;
		public event ModifyReply OnModify;


		public IMatchEngineFactory EngineFactory { get; }


		public MockExchange(IMatchEngineFactory engineFactory)
		{
			this.EngineFactory = engineFactory;
		}


		/// <summary>
		/// Fields by position are send key, account, symbol, order type, direction, time in force,
		/// quantity, price and trigger price. Empty text throws ArgumentException. Text with fewer
		/// than nine fields throws IndexOutOfRangeException when a missing field is read.
		/// </summary>
		public void NewOrder(string text)
		{
			// ex: 0012,8888x,2330,M,B,I,1000,0,0
			//     mockseq,acct,symbol,ordType,dir,tif,qty,price,trigPx

			if (String.IsNullOrEmpty(text)) throw new ArgumentException("電文不得為空值");

			var fields = text.Split(',');
			var sendKey = fields[0];
			var acct = fields[1];
			var symbol = fields[2];

			EOrderType ordType;
			// Order type accepts upper or lower case, but "SL" must be all one case, so "Sl" is
			// rejected.
			switch(fields[3])
			{
				case "M": case "m": ordType = EOrderType.Market; break;
				case "L": case "l": ordType = EOrderType.Limit; break;
				case "S": case "s": ordType = EOrderType.Stop; break;
				case "SL": case "sl": ordType = EOrderType.StopLimit; break;			
				default: throw new ArgumentException("無法判別 OrdType: " + fields[3]);
			}

			EDirection direction;
			// Direction and time in force accept only upper case; e.g. "b" throws.
			switch(fields[4])
			{
				case "B": direction = EDirection.Buy; break;
				case "S": direction = EDirection.Sell; break;
				default: throw new ArgumentException("無法判別 Direction: " + fields[4]);
			}

			ETimeInForce tif;
			switch(fields[5])
			{
				// Only IOC and ROD can be sent, and any other code throws.
				case "I": tif = ETimeInForce.IOC; break;
				case "R": tif = ETimeInForce.ROD; break;
				default: throw new ArgumentException("無法判別 TIF: " + fields[5]);
			}

			uint qty;
			// A negative or fractional quantity fails the uint parse and throws.
			if (!uint.TryParse(fields[6], out qty)) throw new ArgumentException("委託數量錯誤" + fields[6]);

			decimal price;
			if (!decimal.TryParse(fields[7], out price)) throw new ArgumentException("委託價錯誤" + fields[7]);

			decimal trigPx;
			if (!decimal.TryParse(fields[8], out trigPx)) throw new ArgumentException("觸發價錯誤" + fields[8]);

			// The engine is fetched only after every field parses, so a bad message creates no
			// engine.
			var matchEngine = GetMatchEngine(symbol);

				matchEngine.NewOrder(sendKey, acct, symbol, ordType, direction, tif, qty, price, trigPx);
		}

		/// <summary>
		/// Fields by position are send key, key of the order to change, symbol, new quantity, new
		/// price and new trigger price.
		/// </summary>
		public void ModifyOrder(string text)
		{
			// ex: 0016,0012,2330,900,1000.5,0
			//     mockseq,origOrderKey,symbol,newQty,NewPrice,NewTriggerPx

			if (String.IsNullOrEmpty(text)) throw new ArgumentException("電文不得為空值");

			var fields = text.Split(',');
			var sendKey = fields[0];
			var origOrderKey = fields[1];
			var symbol = fields[2];

			uint newQty;
			if (!uint.TryParse(fields[3], out newQty)) throw new ArgumentException("委託數量錯誤" + fields[3]);

			decimal newPrice;
			if (!decimal.TryParse(fields[4], out newPrice)) throw new ArgumentException("委託價錯誤" + fields[4]);

			decimal newTrigPx;
			if (!decimal.TryParse(fields[5], out newTrigPx)) throw new ArgumentException("觸發價錯誤" + fields[5]);

			var matchEngine = GetMatchEngine(symbol);

				matchEngine.ModifyOrder(sendKey, origOrderKey, newQty, newPrice, newTrigPx);
		}

		/// <summary>
		/// Only the symbol picks the engine; the engine receives the send key and the target key
		/// unchecked.
		/// </summary>
		public void CancelOrder(string text)
		{
			// ex: 0018,0012,2330
			//     cancelKey,origKey,symbol

			if (String.IsNullOrEmpty(text)) throw new ArgumentException("電文不得為空值");

			var fields = text.Split(',');
			var sendKey = fields[0];
			var origKey = fields[1];
			var symbol = fields[2];

			var matchEngine = GetMatchEngine(symbol);

			matchEngine.CancelOrder(sendKey, origKey);
		}

		public void ImportMarketPrice(string symbol, decimal price)
		{
			IMatchEngine engine;
			bool found;
			// Only the lookup is locked, and the price is passed to the engine outside the lock.
			lock(_engineLock) found = this._matchEngines.TryGetValue(symbol, out engine);
			// A symbol that no order has reached yet has no engine, so its price is dropped.
			if (found)
			{
				engine.ImportMarketPrice(price);
			}
		}


		/// <summary>
		/// Increments under its lock, so the first call returns 1 and concurrent callers get
		/// distinct values.
		/// </summary>
		private int NextSeq()
		{
			lock(_seqLock) return ++_seq;
		}


		/// <summary>
		/// One locked lookup: handlers are attached before the engine is added, so no caller
		/// gets an engine without forwarding in place.
		/// </summary>
		private IMatchEngine GetMatchEngine(string symbol)
		{
			IMatchEngine ret;
			lock(_engineLock)
			{
				if (!_matchEngines.TryGetValue(symbol, out ret))
				{
					// The factory is called only when the symbol has no cached engine.
					ret = EngineFactory.GetEngineInstance(symbol);

					ret.OnAck += MatchEngine_OnAck;
					ret.OnOrder += MatchEngine_OnOrder;
					ret.OnCancel += MatchEngine_OnCancel;
					ret.OnDeal += MatchEngine_OnDeal;
					ret.OnReject += MatchEngine_OnReject;
					ret.OnModify += MatchEngine_OnModify;

					_matchEngines.Add(symbol, ret);
				}
			}

			return ret;
		}


		/// <summary>
		/// Each handler re-raises the engine event with unchanged arguments, and with no subscriber
		/// the reply is dropped.
		/// </summary>
		private void MatchEngine_OnCancel(string orderKey, uint orderQty, uint cancelQty, string msg)
		{
			this.OnCancel?.Invoke(orderKey, orderQty, cancelQty, msg);
		}

		private void MatchEngine_OnReject(string orderKey, string msg)
		{
			this.OnReject?.Invoke(orderKey, msg);
		}

		private void MatchEngine_OnDeal(string orderKey, string acct, string symb, EDirection direction, 
										decimal dealPrice, uint dealQty, uint orderQty)
		{
			this.OnDeal?.Invoke(orderKey, acct, symb, direction, dealPrice, dealQty, orderQty);
		}

		private void MatchEngine_OnAck(string sendKey, string orderKey, string acct, string symb)
		{
			this.OnAck?.Invoke(sendKey, orderKey, acct, symb);
		}

		private void MatchEngine_OnOrder(string orderKey, string acct,  string symb, EOrderType ordType, EDirection dir,
										uint qty, decimal price, decimal triggerPrice)
		{
			this.OnOrder?.Invoke(orderKey, acct, symb, ordType, dir, qty, price, triggerPrice);
		}

		private void MatchEngine_OnModify(string modifyOrderKey, string origOrderKey, string newOrderKey, string acct,
							string symb, uint newQty, decimal newPrice, decimal newTrigger)
		{
			this.OnModify?.Invoke(modifyOrderKey, origOrderKey, newOrderKey, acct, symb, 
										newQty, newPrice, newTrigger);
		}
	}
}
