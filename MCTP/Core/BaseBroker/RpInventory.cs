/*
 * Holds one position row from an inventory query and declares the connection fields a broker
 * reads.
 */
namespace Core.BaseBroker
{
    /// <summary>
    /// 庫存查詢回報的一筆部位
    /// </summary>
    public class RpInventory
    {
        public AccRec Account { get; set; }
        public Symbol Symbol { get; set; }
        public BuySell BuySell { get; set; }
        public int Quantity { get; set; }
        public MarketType Market { get; set; }
        public string Exchange { get; set; }
        /// <summary>
        /// 部位種類 (同市場別)
        /// </summary>
        public MarketType Kind => Market;

        /// <summary>
        /// A null Account gives an empty account key rather than an exception.
        /// </summary>
        public override string ToString() => $"{Account?.AccKey} {Symbol} {BuySell} {Quantity}";
    }

    /// <summary>
    /// 連線參數
    /// </summary>
    public interface IBrokerConnectParam
    {
        string ConnectHost { get; }
        string ConnectParam_1 { get; }
        string ConnectParam_2 { get; }
        string ConnectID { get; }
        string ConnectPwd { get; }
    }
}
