using DiffSnapshotLib;
using Newtonsoft.Json;
using System;

namespace Core.MCOrderInterface
{
    /// <summary>
    /// Every property on this interface is copied by reflection in SetValueBySource. Adding a
    /// property here makes it part of every copy, and it must be both readable and writable on
    /// implementers.
    /// </summary>
    public interface IMCOrder
    {
        /// <summary>
        /// 內部編號
        /// </summary>
        int TradeID { get; set; }
        /// <summary>
        /// 委託狀態
        /// </summary>
        MasterOrderState State { get; set; }
        /// <summary>
        /// 原始介接編號
        /// </summary>
        int OrderID { get; set; }
        /// <summary>
        /// 下單書號
        /// </summary>
        string Account { get; set; }
        /// <summary>
        /// 下單連線別
        /// </summary>
        string Exchange { get; set; }
        /// <summary>
        /// 商品名稱
        /// </summary>
        string MC_SymbolName { get; set; }
        /// <summary>
        /// 買賣別
        /// </summary>
        int BS { get; set; }
        /// <summary>
        /// 原始價格單別
        /// </summary>
        int OriginalPriceType { get; set; }
        /// <summary>
        /// 原始開平倉別
        /// </summary>
        int OriginalEntryType { get; set; }
        /// <summary>
        /// 委託效力
        /// </summary>
        int TimeInForce { get; set; }
        /// <summary>
        /// 原始委託價
        /// </summary>
        double OrigOrderPrice { get; set; }
        /// <summary>
        /// 原始委託停損價
        /// </summary>
        double OrigOrderTriggerPrice { get; set; }
        /// <summary>
        /// 洗價機率
        /// </summary>
        double MultiplePrice { get; set; }
        /// <summary>
        /// 原始委託數量
        /// </summary>
        double OrigQty { get; set; }
        /// <summary>
        /// 原始已成交數量
        /// </summary>
        double OrigFilledQty { get; set; }
        /// <summary>
        /// 原始已取消數量
        /// </summary>
        double OrigCanceledQty { get; set; }
        /// <summary>
        /// 是否已洗價
        /// </summary>
        bool DoWash { get; set; }
        /// <summary>
        /// 是否已打偏移值
        /// </summary>
        bool DoAllowance { get; set; }
        /// <summary>
        /// 是否為自動單
        /// </summary>
        bool IsAutoOrder { get; set; }
        /// <summary>
        /// 委託產生時間
        /// </summary>
        DateTime OrderGenerateTime { get; set; }
        /// <summary>
        /// 最後狀態更新
        /// </summary>
        DateTime LastUpdateTime { get; set; }
        /// <summary>
        /// =true，委託出去的商品是群組(腳)
        /// </summary>
        bool IsGroupSymbol { get; set; }
        /// <summary>
        /// =true，委託出去的商品是群組(腳)，而且群組底下有不同帳號
        /// </summary>
        bool IsAccountGroup { get; set; }
        /// <summary>
        /// 策略關聯
        /// </summary>
        string LinkedStrategyName { get; set; }
        /// <summary>
        /// 快速單是否為下架單; true:是，刪單時必須通知策略回報
        /// </summary>
        bool IsStrategyOffShelves { get; set; }
    }
}
