using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.BaseBroker;
using Core.BusinessLogic.OrderSplit;
using Core.MCOrderInterface;
using Core.PELRATOR;
using Core.PELRATOR.OrderID;
using Core.PELRATOR.SettingList;
using Core.Setting;
using Core.Setting.OrderAccount;
using Core.Setting.OrderGroupList;
using ExtLib.Enum;

/// <summary>
/// 主委託: the order the engine keeps for one order of the host. It is sent as broker orders, one
/// per account and leg (split by the order setting), and its state follows their replies.
/// Quantity counts the broker orders' units; OrigOrderQty is the host's quantity.
/// </summary>
public class MasterOrder : IMCOrder
{
    public delegate void MasterOrderLogEvent(string log);

    public event MasterOrderLogEvent InfoLog;
    public event MasterOrderLogEvent WarningLog;
    public event MasterOrderLogEvent ErrorLog;

    /// <summary>
    /// The order setting's symbol text that stands for the host's symbol.
    /// </summary>
    private const string MC_SYMBOL_TEXT = "主圖代號";

    private readonly List<string> _logs = new List<string>();
    private double _origFilledQty;
    private double _origCanceledQty;

    #region IMCOrder
    public int TradeID { get; set; }
    public MasterOrderState State { get; set; }
    public int OrderID { get; set; }
    public string Account { get; set; } = "";
    public string Exchange { get; set; } = "";
    public string MC_SymbolName { get; set; } = "";
    int IMCOrder.BS { get => (int)Action; set => Action = (BuySell)value; }
    int IMCOrder.OriginalPriceType { get => (int)OriginalPtype; set => OriginalPtype = (OrderPType)value; }
    int IMCOrder.OriginalEntryType { get => (int)Etype; set => Etype = (OrderEType)value; }
    int IMCOrder.TimeInForce { get => (int)Tif; set => Tif = (TimeInForce)value; }
    public double OrigOrderPrice { get; set; }
    public double OrigOrderTriggerPrice { get; set; }
    public double MultiplePrice { get; set; } = 1;
    public double OrigQty { get => OrigOrderQty; set => OrigOrderQty = (int)value; }

    /// <summary>
    /// Dealt quantity in the host's units: 2000 of 3000 shares ordered as 3 gives 2. An order read
    /// back from its file has no broker orders and keeps the saved value.
    /// </summary>
    public double OrigFilledQty
    {
        get => Quantity > 0 ? (double)DealedQty * OrigOrderQty / Quantity : _origFilledQty;
        set => _origFilledQty = value;
    }

    public double OrigCanceledQty
    {
        get => Quantity > 0 ? (double)CanceledQty * OrigOrderQty / Quantity : _origCanceledQty;
        set => _origCanceledQty = value;
    }

    public bool DoWash { get; set; }
    public bool DoAllowance { get; set; }
    public bool IsAutoOrder { get; set; }
    public DateTime OrderGenerateTime { get; set; }
    public DateTime LastUpdateTime { get; set; }
    public bool IsGroupSymbol { get; set; }
    public bool IsAccountGroup { get; set; }
    public string LinkedStrategyName { get; set; }
    public bool IsStrategyOffShelves { get; set; }
    #endregion

    public OrderSetting OrderSetting { get; set; }
    public string OrderGroupName { get; set; } = "";
    public Setting Setting { get; set; }
    public SettingType SettingType { get; set; }
    public BuySell Action { get; set; }
    public OrderPType Ptype { get; set; }
    public OrderPType OriginalPtype { get; set; }
    public OrderEType Etype { get; set; }
    public TimeInForce Tif { get; set; }
    public OrderSymbolInfo[] OrderSymbolInfos { get; set; } = new OrderSymbolInfo[0];
    public OrderAccountInfo[] AccountInfos { get; set; } = new OrderAccountInfo[0];
    public double Price { get; set; }
    public double TriggerPrice { get; set; }
    public int Quantity { get; set; }
    public int OrigOrderQty { get; set; }
    public int DealedQty { get; set; }
    public int CanceledQty { get; set; }

    /// <summary>
    /// The broker orders sent for this order.
    /// </summary>
    public List<Order> Orders { get; } = new List<Order>();

    public DateTime? FirstSendTime { get; set; }
    public bool AutoMarketChanged { get; set; }
    public ModifyParam? ModifyingData { get; set; }
    public bool IsPreModifyOrder { get; set; }
    public bool IsPreCancelOrder { get; set; }
    public bool IsPositionFixMasterOrder { get; set; }
    public bool IsStrategyOffAndStopLimitWashed { get; set; }
    public bool APPDataChanged { get; set; }

    /// <summary>
    /// Whether a broker order was split into several by the order setting.
    /// </summary>
    public bool IsSplitedOrder { get; private set; }

    public string LinkedStrategySymbol => $"{MC_SymbolName}_{LinkedStrategyName}";
    public bool HasStrategySymbol => !string.IsNullOrEmpty(LinkedStrategyName);
    public string AppOrdKey => OrderID.ToString();
    public int MasterOrderDealedQtyForAPP => (int)OrigFilledQty;

    /// <summary>
    /// Whether a submitted order is reported dealt at its own price (委託價回報成交).
    /// </summary>
    public bool IsPreOrder => OrderSetting != null && OrderSetting.PreDeal;

    /// <summary>
    /// Dealt amount in the host's units: the average dealt price times OrigFilledQty.
    /// </summary>
    public double OrigTotalAmount
    {
        get
        {
            int filled = Orders.Sum(o => o.FilledQuantity);
            return filled > 0 ? Orders.Sum(o => o.FilledAmount) / filled * OrigFilledQty : 0;
        }
    }

    /// <summary>
    /// Dealt, cancelled or rejected as a whole, or of a state no longer known (Null, after a
    /// disconnect): nothing more is followed for it.
    /// </summary>
    public bool Finished => State == MasterOrderState.DealAll || State == MasterOrderState.Canceled
        || State == MasterOrderState.Rejected || State == MasterOrderState.Null;

    public OrderGroup OrderGroup
    {
        get
        {
            OrderGroup group = null;
            Setting?.Base.OrderGroupList.TryGetValue(OrderGroupName ?? "", out group);
            return group;
        }
    }

    /// <summary>
    /// The order's file: the order-data folder of its day, named by its ten-digit id.
    /// </summary>
    public string LinkDataPath
    {
        get
        {
            string folder = Path.Combine(Core.GlobalData.GlobalData.GetInstance().RunningDirectoryPath + "PELRATOROrderDatas", OrderIDSystem.GetDateFolderName(OrderID));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return Path.Combine(folder, OrderID.ToString("D10") + ".msOrder");
        }
    }

    /// <summary>
    /// The last step recorded
    /// </summary>
    public string Log
    {
        get { lock (_logs) return _logs.Count > 0 ? _logs[_logs.Count - 1] : ""; }
    }

    public void RecordLog(string log)
    {
        lock (_logs) _logs.Add($"{DateTime.Now:HH:mm:ss.fff} {log}");
    }

    /// <summary>
    /// Units the order comes to: accounts times the legs' quantities times the quantity.
    /// </summary>
    public int GetTrueOrderCount()
    {
        return AccountInfos.Length * OrderSymbolInfos.Sum(i => i.Qty) * Quantity;
    }

    /// <summary>
    /// Builds the broker orders: for each account and leg, the leg's symbol at the price times the
    /// price multiples, conceded by the allowance points when the order allows it, split at the
    /// order setting's largest quantity.
    /// </summary>
    public bool GenerateOrders(out string err)
    {
        err = "";
        Orders.Clear();
        foreach (OrderAccountInfo accInfo in AccountInfos)
        {
            AccRec acc = accInfo.AccRec;
            BaseBroker broker = acc == null ? null : Setting.GetBroker(acc);
            if (broker == null)
            {
                err = $"帳號[{accInfo.Key}]沒有已連線的券商";
                return false;
            }
            accInfo.Broker = broker;
            foreach (OrderSymbolInfo info in OrderSymbolInfos)
            {
                if (!TryGetOrderSymbolCode(info, out string code))
                {
                    err = $"商品轉換失敗: {info.SymbolName}({info.SymbolMod})";
                    return false;
                }
                bool isStock = info.Market == MarketType.TwStock || info.Market == MarketType.NightStock;
                Symbol symbol = new Symbol(code, Exchange, info.Market, isStock ? CommodityCategory.Stk : CommodityCategory.Futures);
                double multiple = MultiplePrice * info.MultiplePrice;
                double price = Price * multiple;
                if (DoAllowance && Ptype == OrderPType.Limit)
                    price = Setting.ConcessionCalculator.GetPrice(price, info.BS == BuySell.Buy ? BuySell.Buy : BuySell.Sell, OrderSetting.AllowancePoint);
                int qty = info.Qty * Quantity;
                AdvancedOrderParam param = new AdvancedOrderParam()
                {
                    Broker = broker,
                    AccRec = acc,
                    Symbol = symbol,
                    Price = price,
                    Quantity = info.BS == BuySell.Buy ? qty : -qty,
                    Ptype = Ptype,
                    Etype = Etype,
                    Tif = Tif,
                    Log = $"OrderID={OrderID}",
                    OrderGroupName = OrderGroupName,
                    TradeID = TradeID,
                    OrderID = OrderID,
                    O_TriggerPrice = TriggerPrice * multiple,
                    MultipleQty = info.Qty,
                    MultiplePrice = multiple,
                    OrigPrice = Price,
                    PreDeal = OrderSetting.PreDeal,
                    OrigQty = qty
                };
                Orders.AddRange(OrderSpliter.SplitOrder(broker, param, OrderSetting.AutoSpliteOrder));
            }
        }
        if (Orders.Count == 0)
        {
            err = "沒有可送出的委託";
            return false;
        }
        IsSplitedOrder = Orders.Count > AccountInfos.Length * OrderSymbolInfos.Length;
        return true;
    }

    /// <summary>
    /// The leg's symbol for the broker: the order setting's symbol text with the host's symbol,
    /// the switch month and the strike price put in for their marks.
    /// </summary>
    private bool TryGetOrderSymbolCode(OrderSymbolInfo info, out string code)
    {
        code = info.SymbolMod?.Original ?? "";
        code = code == "" ? info.SymbolName : code.Replace(MC_SYMBOL_TEXT, info.SymbolName);
        if (info.SymbolMod == null)
            return true;
        foreach (var mode in info.SymbolMod.Modes)
        {
            switch (mode.Key)
            {
                case SymbolSettingType.SwitchMonth:
                    if (!Setting.Base.TryGetSwitchMonthModeYM(mode.Value, out string ym))
                        return false;
                    code = code.Replace($"{SymbolMod.CHARACTER_SWITCH_MONTH}{mode.Value}{SymbolMod.CHARACTER_SWITCH_MONTH}", ym);
                    break;
                case SymbolSettingType.StrikePrice:
                    // "TXO+2" is the strike group TXO two strikes above the price
                    string[] fields = mode.Value.Split('+', '-');
                    int offset = 0;
                    if (fields.Length == 2 && int.TryParse(fields[1], out offset) && mode.Value.Contains("-"))
                        offset = -offset;
                    double strike = Price;
                    if (!Setting.Base.StrikePriceModelGroup.TryGetValue(fields[0], out var strikeMode) || !strikeMode.Find(ref strike, offset))
                        return false;
                    code = code.Replace($"{SymbolMod.CHARACTER_STRIKE_PRICE}{mode.Value}{SymbolMod.CHARACTER_STRIKE_PRICE}", strikeMode.ToTwNormal(strike));
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Writes each broker order built to the log.
    /// </summary>
    public void InsertDetailLog()
    {
        foreach (Order order in Orders)
            InfoLog?.Invoke($"委託明細: MasterOrderID={OrderID}, {order}");
    }

    /// <summary>
    /// The state after an order reply of a broker order; the caller has already added a reply's
    /// cancelled quantity to CanceledQty. A cancel or reject during a modify ends the modify, and
    /// a switch to market (AutoSwitching) whose cancels are all back sends the rest again (Sending).
    /// </summary>
    public MasterOrderState GetUpdateStateByOrderReply(OrderReplyFlag flag)
    {
        switch (flag)
        {
            case OrderReplyFlag.SendSucessed:
                return State == MasterOrderState.Sending ? MasterOrderState.SendOK : State;
            case OrderReplyFlag.Submited:
                return State == MasterOrderState.Sending || State == MasterOrderState.SendOK || State == MasterOrderState.Modify_Ordering ? WorkingState : State;
            case OrderReplyFlag.SendFailed:
                return Orders.All(o => o.State == OrderState.Failed) ? MasterOrderState.Rejected : State;
            case OrderReplyFlag.ModifyFail:
                return State == MasterOrderState.Cancelling || State == MasterOrderState.Modify_Cancelling ? WorkingState : State;
            default:
                if (State == MasterOrderState.Modify_Cancelling && flag != OrderReplyFlag.Changed)
                    return WorkingState;
                if (DealedQty + CanceledQty < Quantity)
                    return IsCancelling ? State : WorkingState;
                return ClosedState(flag == OrderReplyFlag.Rejected && DealedQty == 0 ? MasterOrderState.Rejected : MasterOrderState.Canceled);
        }
    }

    /// <summary>
    /// The state after a deal reply; the caller has already added the deal to DealedQty.
    /// </summary>
    public MasterOrderState GetUpdateStateByDealReply(DealReplyFlag flag)
    {
        if (flag == DealReplyFlag.Rejected)
            return State;
        if (DealedQty + CanceledQty < Quantity)
            return IsCancelling ? State : MasterOrderState.PartDeal;
        return ClosedState(MasterOrderState.Canceled);
    }

    private bool IsCancelling => State == MasterOrderState.Cancelling || State == MasterOrderState.Modify_Cancelling || State == MasterOrderState.AutoSwitching;

    private MasterOrderState WorkingState => DealedQty > 0 ? MasterOrderState.PartDeal : MasterOrderState.OrderOK;

    /// <summary>
    /// No quantity left working: all dealt, the rest sent again when switching to market, else the
    /// given end.
    /// </summary>
    private MasterOrderState ClosedState(MasterOrderState end)
    {
        if (DealedQty >= Quantity)
            return MasterOrderState.DealAll;
        return State == MasterOrderState.AutoSwitching ? MasterOrderState.Sending : end;
    }

    public MasterOrder_DataObject MakeDataObject()
    {
        return new MasterOrder_DataObject(this);
    }

    public static MasterOrder GenerateByDataObject(MasterOrder_DataObject data)
    {
        MasterOrder masterOrder = new MasterOrder();
        masterOrder.SetValueBySource(data);
        return masterOrder;
    }

    public string GetAppDataString_Notify()
    {
        return $"{MC_SymbolName} {(Action == BuySell.Buy ? "買" : "賣")} {OrigOrderQty}@{OrigOrderPrice}, 成交={OrigFilledQty}, 狀態={State.GetEnumDescription()}";
    }

    public override string ToString()
    {
        return $"OrderID={OrderID}, TradeID={TradeID}, Account={Account}, Symbol={MC_SymbolName}, OrderGroup={OrderGroupName}, {Action}, {Ptype}, {Etype}, {Tif}, Price={Price}, TriggerPrice={TriggerPrice}, Qty={Quantity}({OrigOrderQty}), Wash={DoWash}, Allowance={DoAllowance}, State={State}";
    }
}
