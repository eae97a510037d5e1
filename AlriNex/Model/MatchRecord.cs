/*
 * Records of one match: MatchResult holds the taker order and a list of MatchRecord, each a price
 * and quantity dealt against one maker.
 */
using System.Collections.Generic;


namespace AlriNex.Model
{
	public class MatchRecord
	{
        // 成交 : 價格、數量

        public decimal Price { get { return _PRICE; } }

        public uint Qty { get { return _QTY; } }

        public NewOrder TakerOrder { get; }
        public NewOrder MakerOrder { get; }


        private readonly decimal _PRICE;
        private readonly uint _QTY;

        
        public MatchRecord(NewOrder taker, decimal price, uint qty, NewOrder maker)
        {
            TakerOrder = taker;
            _PRICE = price;
            _QTY = qty;
            MakerOrder = maker;
        }
    }


    public class MatchResult
    {
        public NewOrder TakerOrder { get; }
        public List<MatchRecord> Records { get; } = new List<MatchRecord>();


        public MatchResult(NewOrder takeOrder)
        {
            this.TakerOrder = takeOrder;
        }

        /// <summary>
        /// Each record gets this result's taker, so all records share one taker, and they keep the
        /// order they are added in.
        /// </summary>
        public void AddRecord(decimal price, uint qty, NewOrder makerOrder)
        {
            var record = new MatchRecord(this.TakerOrder, price, qty, makerOrder);
            this.Records.Add(record);
        }
    }
}
