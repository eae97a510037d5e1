using System.Collections.Generic;

namespace AlriNex.Model
{
	/// <summary>
	/// 成交記錄。
	/// </summary>
	public class MatchRecord
	{
		/// <summary>
		/// 成交價格
		/// </summary>
		public decimal Price { get; }

		/// <summary>
		/// 成交數量
		/// </summary>
		public uint Qty { get; }

		/// <summary>
		/// 吃單委託
		/// </summary>
		public NewOrder TakerOrder { get; }

		/// <summary>
		/// 掛單委託
		/// </summary>
		public NewOrder MakerOrder { get; }

		/// <summary>
		/// constructor
		/// </summary>
		public MatchRecord(NewOrder taker, decimal price, uint qty, NewOrder maker)
		{
			this.TakerOrder = taker;
			this.Price = price;
			this.Qty = qty;
			this.MakerOrder = maker;
		}
	}
	/// <summary>
	/// 對應委託單的成交記錄，可以是一個或多個。
	/// </summary>
	public class MatchResult
	{
		/// <summary>
		/// 吃單者
		/// </summary>
		public NewOrder TakerOrder { get;  }
		
		/// <summary>
		/// 成交記錄
		/// </summary>
		public List<MatchRecord> Records { get; } = new List<MatchRecord>();

		/// <summary>
		/// constructor
		/// </summary>
		public MatchResult(NewOrder takeOrder)
		{
			this.TakerOrder = takeOrder;
		}

		/// <summary>
		/// Records are kept in the order they are added; nothing checks the quantities against the
		/// taker's pending quantity.
		/// </summary>
		public void AddRecord(decimal price, uint qty, NewOrder makerOrder)
		{
			var record = new MatchRecord(this.TakerOrder, price, qty, makerOrder);
			Records.Add(record);
		}
	}
}
