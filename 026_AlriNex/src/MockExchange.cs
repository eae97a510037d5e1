/*
 * Simulates an exchange that takes orders as comma-separated text. It parses each message into
 * typed values, then forwards them to the matching engine for the symbol. An engine is obtained
 * lazily from EngineFactory the first time NewOrder, ModifyOrder or CancelOrder names that symbol,
 * and it is cached. At that point all six engine events are wired to handlers that re-raise them
 * on this class's events. Replies therefore arrive on whatever thread the engine raises them from.
 */
using System;
using System.Collections.Generic;
using AlriNex.Enum;
using AlriNex.Factory;
using AlriNex.MatchEngine;

namespace AlriNex
{
	public class MockExchange
	{
		public event MatchEngine.RejectReply OnReject;
		public event MatchEngine.AckReply OnAck;
		public event MatchEngine.OrderReply OnOrder;
		public event MatchEngine.DealReply OnDeal;
		public event MatchEngine.CancelReply OnCancel;
		public event MatchEngine.ModifyReply OnModify;

		public IMatchEngineFactory EngineFactory { get; }
		#region [ Constructor ]

		/// <summary>
		/// Guards the creation of engines and every read of _matchEngines.
		/// </summary>
		private object _engineLock = new object();
		private Dictionary<string, IMatchEngine> _matchEngines = new Dictionary<string, IMatchEngine>();

		private object _seqLock = new object();

		private int _seq = 0;

		/// <summary>
		/// The factory decides which engine type each symbol gets. It is only called from
		/// GetMatchEngine.
		/// </summary>
		public MockExchange(IMatchEngineFactory engineFactory)
		{
			EngineFactory = engineFactory;
		}

		#endregion [ Constructor ]
		
		#region [ NewOrder ]
		/// <summary>
		/// 新建委託單
		/// </summary>
		/// <param name="text">新委託文字內容</param>
		/// <remarks>
		/// <para>"SendKey,AccountID,Symbol,OrderType,Side,TIF,OrderQty,Price,TriggerPrice"</para> 
		/// <para>OrderType Market: M</para>
		/// <para>OrderType Limit: L</para>
		/// <para>OrderType Stop: S</para>
		/// <para>OrderType StopLimit: SL</para>
		/// <para>Side Buy: B</para>
		/// <para>Side Sell: S</para>
		/// <para>TIF IOC: I</para>
		/// <para>TIF ROD: R</para>
		/// </remarks>
		public void NewOrder(string text)
		{
			if (String.IsNullOrEmpty(text)) {
				throw new ArgumentException("電文不得為空值");
			}

			// Fields are positional, and a message with fewer than nine fields fails with
			// IndexOutOfRangeException. Extra fields are ignored. For example,
			// "K1,A01,TXF,L,B,R,2,100.5,0" becomes a Limit Buy ROD order for 2 at 100.5 with
			// trigger 0. The trigger field must be present even for market orders.
			var parts = text.Split(',');			
			var acct = parts[1];
			var origKey = parts[0];
			var symb = parts[2];
			
			EOrderType ordType;
			// Order type accepts only all-upper or all-lower codes, so "Sl" is rejected. Side and
			// TIF below are upper-case only.
			switch (parts[3])
			{
				case "M":
				case "m":
					ordType = EOrderType.Market;
					break;
				case "L":
				case "l":
					ordType = EOrderType.Limit;
					break;
				case "S":
				case "s":
					ordType = EOrderType.Stop;
					break;
				case "SL":
				case "sl":
					ordType = EOrderType.StopLimit;
					break;
				default:
					throw new ArgumentException("無法判別 OrdType: " + parts[3]);
			}
			
			EDirection dir;
			switch (parts[4]) {
				case "B":
					dir = EDirection.Buy;
					break;
				case "S":
					dir = EDirection.Sell;
					break;
				default:
					throw new ArgumentException("無法判別 Direction: " + parts[4]);
			}

			ETimeInForce tif;
			switch (parts[5])
			{
				case "I":
					tif = ETimeInForce.IOC;
					break;
				case "R":
					tif = ETimeInForce.ROD;
					break;
				default:
					throw new ArgumentException("無法判別 TIF: " + parts[5]);
			}
			
			// uint.TryParse rejects negative or non-integer quantities such as "-1" or "1.5". The
			// decimal fields are parsed with the current culture.
			if (!uint.TryParse(parts[6], out var qty)) {
				throw new ArgumentException("委託數量錯誤" + parts[6]);
			}

			if (!decimal.TryParse(parts[7], out var price)) {
				throw new ArgumentException("委託價錯誤" + parts[7]);
			}

			if (!decimal.TryParse(parts[8], out var trigger)) {
				throw new ArgumentException("觸發價錯誤" + parts[8]);
			}

			// All validation comes before this call, so a bad message never creates an engine.
			var meg = GetMatchEngine(symb);
			meg.NewOrder(origKey, acct, symb, ordType, dir, tif, qty, price, trigger);
		}
		#endregion [ NewOrder ]
		
		#region [ ModifyOrder ]

		/// <summary>
		/// 修改委託單
		/// </summary>
		/// <param name="text">新委託文字內容</param>
		/// <remarks>
		/// <para>"SendKey,OrigOrderID,Symbol,NewQty,NewPrice,NewTrigger"</para> 
		/// </remarks>
		public void ModifyOrder(string text)
		{
			if (string.IsNullOrEmpty(text)) {
				throw new ArgumentException("電文不得為空值");
			}

			// Expects "SendKey,OrigOrderID,Symbol,NewQty,NewPrice,NewTrigger". The symbol picks
			// the engine, and the engine alone decides whether OrigOrderID exists.
			var parts = text.Split(',');			
			var sendKey = parts[0];
			var origKey = parts[1];
			var symb = parts[2];

			if (!uint.TryParse(parts[3], out var newQty))
			{
				throw new ArgumentException("委託數量錯誤" + parts[3]);
			}

			if (!decimal.TryParse(parts[4], out var newPrice))
			{
				throw new ArgumentException("委託價錯誤" + parts[4]);
			}

			if (!decimal.TryParse(parts[5], out var newTrigger))
			{
				throw new ArgumentException("觸發價錯誤" + parts[5]);
			}
			
			var meg = GetMatchEngine(symb);
			meg.ModifyOrder(sendKey, origKey, newQty, newPrice, newTrigger);
		}
		#endregion [ ModifyOrder ]
		
		#region [ CancelOrder ]

		/// <summary>
		/// 取消委託單
		/// </summary>
		/// <param name="text">新委託文字內容</param>
		/// <remarks>
		/// <para>"SendKey,OrigOrderID,Symbol"</para> 
		/// </remarks>
		public void CancelOrder(string text)
		{
			if (string.IsNullOrEmpty(text)) {
				throw new ArgumentException("電文不得為空值");
			}

			// Only the first three fields are used. A message with fewer than three fields fails
			// before any engine is looked up.
			var parts = text.Split(',');
			var sendKey = parts[0];			
			var origKey = parts[1];
			var symb = parts[2];
			
			var meg = GetMatchEngine(symb);
			meg.CancelOrder(sendKey, origKey);
		}
		#endregion [ CancelOrder ]

		#region [ ImportMarketPrice ]

		/// <summary>
		/// 匯入最近市場成交價
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="price"></param>
		public void ImportMarketPrice(string symbol, decimal price)
		{
			IMatchEngine meg;
			bool found;
			// Only reads the cache and never creates an engine. A price for a symbol with no
			// orders yet is dropped.
			lock (_engineLock) {
				found = this._matchEngines.TryGetValue(symbol, out meg);
			}
			if (found) {
				meg.ImportMarketPrice(price);
			}
		}
		#endregion [ ImportMarketPrice ]

		#region [ Private Methods ]

		/// <summary>
		/// Increments under _seqLock, so concurrent callers each get a distinct value. The first
		/// call returns 1.
		/// </summary>
		private int NextSeq()
		{
			lock (this._seqLock) {
				return ++_seq;
			}
		}
		
		private IMatchEngine GetMatchEngine(string symbol)
		{
			// The lookup and the creation are made under one lock, so two threads cannot both
			// create and Add the same symbol.
			IMatchEngine meg;
			lock (_engineLock) {
				if (!_matchEngines.TryGetValue(symbol, out meg)) {
					// Handlers are attached only here, when the engine is first cached, so this
					// exchange subscribes to each cached engine once.
					meg = this.EngineFactory.GetEngineInstance(symbol);
					meg.OnAck += MatchEngine_OnAck;
					meg.OnOrder += MatchEngine_OnOrder;
					meg.OnCancel += MatchEngine_OnCancel;
					meg.OnDeal += MatchEngine_OnDeal;
					meg.OnReject += MatchEngine_OnReject;
					meg.OnModify += MatchEngine_OnModify;
					_matchEngines.Add(symbol, meg);
				}
			}
			return meg;
		}
		#endregion [ Private Methods ]
		
		#region [ EngineReply ]

		/// <summary>
		/// Each handler re-raises the engine event with the same arguments. With no outside
		/// subscriber, the ?.Invoke call does nothing.
		/// </summary>
		private void MatchEngine_OnCancel(string orderKey, uint orderQty, uint cancelQty, string msg)
		{
			OnCancel?.Invoke(orderKey, orderQty, cancelQty, msg);
		}

		private void MatchEngine_OnReject(string orderKey, string msg)
		{
			OnReject?.Invoke(orderKey, msg);
		}

		private void MatchEngine_OnDeal(string orderKey, string acct, string symb, EDirection direction, decimal dealPrice, uint dealQty, uint orderQty)
		{
			OnDeal?.Invoke(orderKey, acct, symb, direction, dealPrice, dealQty, orderQty);
		}

		private void MatchEngine_OnAck(string sendKey, string orderKey, string acct, string symb)
		{
			OnAck?.Invoke(sendKey, orderKey, acct, symb);
		}

		private void MatchEngine_OnOrder(string orderKey, string acct, string symb, EOrderType ordType, EDirection direction, uint qty, decimal price, decimal triggerPrice)
		{
			OnOrder?.Invoke(orderKey, acct, symb, ordType, direction, qty, price, triggerPrice);
		}

		private void MatchEngine_OnModify(string modifyOrderKey, string origOrderKey, string newOrderKey, string acct, string symb,
			uint newQty, decimal newPrice, decimal newTrigger)
		{
			OnModify?.Invoke(modifyOrderKey, origOrderKey, newOrderKey, acct, symb, newQty, newPrice, newTrigger);
		}
		#endregion [ EngineReply ]
	}
}
