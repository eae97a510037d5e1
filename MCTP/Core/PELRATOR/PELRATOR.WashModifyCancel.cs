/*
 * Handles wash-machine orders and user modify and cancel requests for master orders. _washApi
 * callbacks enter through WashApi_OnSubscribeWM. Under _brokerReplyLocker, it turns a triggered
 * Washing order into a market or limit order and hands it to SendOrderStep_2, re-watches it once
 * as a limit order, or books a simulated fill for an off-shelf strategy. ModifyOrder and
 * CancelOrder take the same lock and branch on MasterOrderState: wash orders are dropped through
 * CancelWashMechineOrder, live orders go through CancelOrders, and orders still being sent are
 * only flagged. ModifyResend applies the stored ModifyingData and resends on the UI thread, and
 * CancelAllOrder sweeps wash orders first and then every remaining order.
 */
using Logger;
using Core.BaseBroker;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Core.UI;
using Core.MCOrderInterface;
using Core.BusinessLogic.OrderSplit;
using Core.BusinessLogic.Concession;
using System.Linq;
using libOrderVerifyApi;
using Core.Setting;
using OrderGroupList = Core.Setting.OrderGroupList;
using PopupNotification;
using System.Xml.Linq;
using libKWMApi;
using Core.BelveLia;
using Core.Strategy;
using Core.BelveLia.APPJson;
using DalraNix;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        /// <summary>
        /// Trigger callback from _washApi for one watched order. washPrice is the price reported
        /// with the trigger, and MakLimit is the watch type that fired, which decides below how the
        /// order is rebuilt. All work runs under _brokerReplyLocker, the lock ModifyOrder and
        /// CancelOrder also hold, so a trigger and a user cancel or modify of the same order run
        /// one after the other.
        /// </summary>
        private void WashApi_OnSubscribeWM(int iOrderId, string symbol, double washPrice, EnLimitStop MakLimit)
        {
            lock (_brokerReplyLocker)
            {
                MasterOrder master;
                // Only orders still in Washing state act here. A trigger arriving after
                // cancel, removal or an earlier trigger is ignored.
                if (_masterOrders.TryGetValue(iOrderId, out master) && master.State == MasterOrderState.Washing)
                {

                    InfoLog(string.Format("洗價結束，繼續送單: TradeID={0}, OrderID={1}, 商品名稱={2}, 價格={3}", master.TradeID, master.OrderID, symbol, washPrice));
                    
                    // The UI-side wash entry and the app state entry are cleared before branching,
                    // so every path below leaves them gone; only the strategy re-watch path adds
                    // them back.
                    master.Setting.Base.OnCancelWashOrder(iOrderId);
                    if (_currentWsashStatesForApp.ContainsKey(iOrderId.ToString()))
                    {
                        _currentWsashStatesForApp.Remove(iOrderId.ToString());
                    }

                    // 策略下架，停損停損限價成交立刻結束，繼續洗一次變成限價單
                    if (master.IsStrategyOffShelves && master.Ptype == OrderPType.StopLimit && !master.IsStrategyOffAndStopLimitWashed)
                    {
                        // Set before resubscribing so the next trigger for this order skips this
                        // branch and reaches the off-shelf simulated fill below. Example: a
                        // StopLimit buy re-watched as BuyL keeps Ptype StopLimit, so on its second
                        // trigger the flag alone sends it to the fill path, priced at washPrice.
                        master.IsStrategyOffAndStopLimitWashed = true;
                        InfoLog("策略下架停止限價單，再次以限價單送入洗價機");

                        double price;
                        EnLimitStop type;
                        // The re-watch uses the plain limit type for the order's side, so
                        // GetWashDirectCharFromType gives Down for a buy and Up for a sell.
                        if (master.Action == Core.BaseBroker.BuySell.Buy)
                        {
                            type = EnLimitStop.BuyL;
                        }
                        else
                        {
                            type = EnLimitStop.SellL;
                        }

                        price = master.Price;
                        master.RecordLog("洗價作業");
                        var setting = master.Setting.Common;
                        // The setting is divided by 100, e.g. 0.5 becomes 0.005; with
                        // CheckWashPriceRange off the range passed is 0.
                        double washPriceRange = ((setting.CheckWashPriceRange) ? setting.WashPriceRange * 0.01 : 0);
                        InfoLog(string.Format("下單-(洗價作業 {0}, {1}): TradeID={2}, OrderID={3},washPriceRange={4}", master.Account, master.MC_SymbolName, master.TradeID, master.OrderID, washPriceRange));
                        WashParamViewModel washParam = new WashParamViewModel()
                        {
                            OrderID = master.OrderID,
                            Qty = master.Quantity,
                            Symbol = master.MC_SymbolName,
                            Price = price,
                            PType = master.OriginalPtype,
                            BuySell = master.Action,
                            WashDirection = GetWashDirectCharFromType(type),
                            WashRange = washPriceRange,
                            Hide = master.IsStrategyOffShelves
                        };

                        // Registers the new watch with the UI-side wash view, replacing the entry
                        // removed above.
                        master.Setting.Base.OnBeginWashOrder(master.OrderID, washParam);

                        // o_side is 0 for a buy and 1 for a sell; the key is the order id as a
                        // string, the same key every removal in this file uses.
                        _currentWsashStatesForApp[master.OrderID.ToString()] = new WashState_ForApp
                        {
                            idx = washParam.OrderID.ToString(),
                            market = null,
                            o_side = washParam.BuySell == BuySell.Buy ? 0 : 1,
                            o_type = (int)washParam.PType,
                            w_price = (decimal)washParam.Price,
                            symb = washParam.Symbol,
                            hide = master.IsStrategyOffShelves
                        };

                        // The state is left as Washing, so the next trigger for this order passes
                        // the guard at the top of this method again.
                        _washApi.FunSubscribeWM(master.OrderID, master.Exchange, master.MC_SymbolName, type, price, washPriceRange, 0, master.OrderSetting.WashStartTime * 100, master.OrderSetting.WashEndTime * 100);
                        // Nothing has been sent to a broker yet, so PRE_ORDER_ORDERNUMBER_FLAG
                        // goes in the order-number slot of the reply.
                        OnOrderReply?.Invoke(master.State, master.OrderID, PELRATOR.PRE_ORDER_ORDERNUMBER_FLAG, master.Price, master.TriggerPrice, "下單機-洗價中");
                    }
                    else
                    {
                        // For an off-shelf strategy the order is not sent to a broker: an order
                        // reply and a deal reply are raised locally and the master order is
                        // dropped.
                        if (master.IsStrategyOffShelves)
                        {
                            InfoLog("策略商品:[" + master.LinkedStrategySymbol + "]下架時成交");
                            OnOrderReply?.Invoke(MasterOrderState.OrderOK, master.OrderID, PELRATOR.PRE_ORDER_ORDERNUMBER_FLAG, master.Price, master.TriggerPrice, "自動下架成交處理");

                            // Stop-limit triggers (CoverM, CoverL) fill at the order's own limit
                            // price, and all other types fill at washPrice. Example: a CoverL with
                            // Price 100 triggered at 99 fills at 100, while a SellL triggered at
                            // 101 fills at 101.
                            double price = (MakLimit == EnLimitStop.CoverM || MakLimit == EnLimitStop.CoverL) ? master.Price : washPrice;
                            // The whole original quantity is booked as one deal stamped with the
                            // current time to the millisecond, and DealedQty and the DealAll state
                            // are set before OnDealReply runs.
                            int quantity = master.OrigOrderQty;
                            var dealData = DealReplyData.BuildDealbySingle(System.DateTime.Now.ToString("HHmmssfff"), price, quantity);
                            master.State = MasterOrderState.DealAll;
                            master.DealedQty = quantity;
                            OnDealReply?.Invoke(master, "下架模擬狀態成交", dealData, "下架模擬狀態成交");

                            // Removed so later triggers, modifies or cancels for this id find
                            // nothing; the return skips the send at the end.
                            if (_masterOrders.ContainsKey(master.OrderID))
                            {
                                _masterOrders.Remove(master.OrderID);
                            }
                            return;
                        }

                        var concessionCalculator = master.Setting.ConcessionCalculator;
                        var allowancePoint = master.OrderSetting.AllowancePoint;

                        // Rewrites the order by trigger type before sending. For limit and stop
                        // triggers the group setting decides: Market gives an IOC market order
                        // with both prices zero, and Concession gives a limit order at washPrice.
                        switch (MakLimit)
                        {
                            case EnLimitStop.BuyL:
                            case EnLimitStop.SellL:
                                if (master.OrderSetting.LimitOrder == OrderGroupList.LimitOrderType.Market)
                                {
                                    InfoLog(string.Format("限價單洗價-更新(洗價-市價=>市價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, TIF={5}=>IOC, 委託價={6}=>0, 觸發價={7}=>0, 原始委託價={8}=>{9}", master.TradeID, master.OrderID, symbol, master.Ptype, OrderPType.Market, master.Tif, master.Price, master.TriggerPrice, master.OrigOrderPrice, washPrice));                                
                                    master.Ptype = OrderPType.Market;
                                    master.Tif = TimeInForce.IOC;
                                    master.Price = 0;
                                    master.TriggerPrice = 0;
                                }
                                else if (master.OrderSetting.LimitOrder == OrderGroupList.LimitOrderType.Concession)
                                {
                                    InfoLog(string.Format("限價單洗價-更新(洗價-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, 委託價={5}=>{6}, 觸發價={7}=>0, 原始委託價={8}=>{9}", master.TradeID, master.OrderID, symbol, master.Ptype, OrderPType.Limit, master.Price, washPrice, master.TriggerPrice, master.OrigOrderPrice, washPrice));
                                    master.Ptype = OrderPType.Limit;
                                    master.Price = washPrice;
                                    master.TriggerPrice = 0;
                                }
                                else return; // 問題單 dont_Know               
                                break;

                            // Stop triggers get the same conversion as above, driven by StopOrder
                            // instead of LimitOrder.
                            case EnLimitStop.BuyM:
                            case EnLimitStop.SellM:
                                if (master.OrderSetting.StopOrder == OrderGroupList.StopOrderType.Market)
                                {
                                    InfoLog(string.Format("停止單洗價-更新(洗價-市價=>市價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, TIF={5}=>{6}, 委託價={7}=>0, 觸發價={8}=>0, 原始委託價={9}=>{10}", master.TradeID, master.OrderID, symbol, master.Ptype, OrderPType.Market, master.Tif, TimeInForce.IOC, master.Price, master.TriggerPrice, master.OrigOrderPrice, washPrice));
                                    master.Ptype = OrderPType.Market;
                                    master.Tif = TimeInForce.IOC;
                                    master.Price = 0;
                                    master.TriggerPrice = 0;
                                }
                                else if (master.OrderSetting.StopOrder == OrderGroupList.StopOrderType.Concession)
                                {
                                    InfoLog(string.Format("停止單洗價-更新(洗價-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, 委託價={5}=>{6}, 觸發價={7}=>0, 原始委託價={8}=>{9}", master.TradeID, master.OrderID, symbol, master.Ptype, OrderPType.Limit, master.Price, washPrice, master.TriggerPrice, master.OrigOrderPrice, washPrice));
                                    master.Ptype = OrderPType.Limit;
                                    master.Price = washPrice;
                                    master.TriggerPrice = 0;
                                }
                                else return; // 問題單 dont_Know
                                break;

                            // Stop-limit triggers always become a limit order at the order's
                            // existing limit price, whatever the group settings; only the trigger
                            // price is cleared.
                            case EnLimitStop.CoverM:
                            case EnLimitStop.CoverL:
                                {
                                    double price = master.Price;
                                    InfoLog(string.Format("停止限價單洗價-更新(洗價-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, 委託價={5}=>{6}, 觸發價={7}=>0, 原始委託價={8}=>{9}", master.TradeID, master.OrderID, symbol, master.Ptype, OrderPType.Limit, master.Price, price, master.TriggerPrice, master.OrigOrderPrice, price));
                                    master.Ptype = OrderPType.Limit;
                                    master.Price = price;
                                    master.TriggerPrice = 0;
                                }
                                break;
                        }

                        // Sending is set before SendOrderStep_2, and ModifyOrder and CancelOrder
                        // treat Sending as in flight and only flag such an order.
                        master.State = MasterOrderState.Sending;
                        SendOrderStep_2(master);
                    }
                }
            }
        }

        
        /// <summary>
        /// Each wash error message goes to both WashErrorLog and the general error log, the latter
        /// with a prefix.
        /// </summary>
        private void WashApi_OnErrorLog(string cMsg)
        {
            WashErrorLog(cMsg);
            ErrorLog("WashApi OnErrorLog: " + cMsg);
        }

        
        /// <summary>
        /// Raises OnWashSubscribeQuotation once per requested subscription, so a count of 3 gives
        /// three events and a count of 0 or less gives none.
        /// </summary>
        private void WashApi_OnSubscribeQuote(string cExch, string cComm, int count)
        {
            for (int i = 0; i < count; i++)
                OnWashSubscribeQuotation?.Invoke(cExch, cComm);
        }

        
        /// <summary>
        /// Mirror of the subscribe callback: one OnWashUnsubscribeQuotation per count, none for
        /// zero or less.
        /// </summary>
        private void WashApi_OnUnSubscribeQuote(string cExch, string cComm, int count)
        {
            for (int i = 0; i < count; i++)
                OnWashUnsubscribeQuotation?.Invoke(cExch, cComm);
        }
        
      
        /// <summary>
        /// Maps a watch type to the direction given to the UI wash view: buy limit, sell stop and
        /// CoverL map to Down; sell limit, buy stop and CoverM map to Up; any other value gives
        /// Null.
        /// </summary>
        private EWashDirection GetWashDirectCharFromType(EnLimitStop type)
        {
            switch (type)
            {
                case EnLimitStop.BuyL:
                case EnLimitStop.SellM:
                case EnLimitStop.CoverL:
                    return EWashDirection.Down;
                case EnLimitStop.SellL:
                case EnLimitStop.BuyM:
                case EnLimitStop.CoverM:
                    return EWashDirection.Up;
                default:
                    return EWashDirection.Null;
            }
        }
        

        /// <summary>
        /// 用於移進checkORder, 比對modify與cancel通用部份，並且顯示訊息
        /// </summary>
        /// <param name="Msg"></param>
        /// <param name="waitTime">Time in ms</param>
        /// <returns></returns>
        public int GetAndShowModifyRejectMessange(string Msg, int waitTime)
        {
            InfoLog(Msg);
            NotificationManager.Warning(Msg, waitTime);
            // -4 is the code ModifyOrder returns for every refused modify except a second wash
            // modify, which returns -1.
            return -4;
        }
        

        /// <summary>
        /// Starts a modify of price, trigger price and quantity. The running order is not edited at
        /// the broker: the new values are stored in ModifyingData and the current order is
        /// cancelled first, at the wash machine for Washing orders or at the broker for live ones.
        /// Returns orderId when the request is accepted or deferred, -1 if a wash modify is already
        /// pending, and -4 on any rejection.
        /// </summary>
        public int ModifyOrder(int orderId, double price, double triggerPrice, int quantity)
        {
            InfoLog(string.Format("改單: OrderID={0}, 委託價={1}, 觸發價={2}, 數量={3}", orderId, price, triggerPrice, quantity));
            MasterOrder master = null;

            // The lookup runs outside the lock, while the state check and the whole if-else chain
            // below, broker branches included, run under _brokerReplyLocker.
            if (_masterOrders.TryGetValue(orderId, out master))
            {
                // Under the wash trigger's lock, so a trigger cannot send the order between the
                // state check and the wash cancel.
                lock (_brokerReplyLocker)
                if (master.State == MasterOrderState.Washing)
                {
                    // Only this wash branch refuses a second modify; the broker branch below
                    // overwrites any pending ModifyingData.
                    if (master.ModifyingData.HasValue)
                    {
                        WarningLog("改單刪單(PELRATOR 洗價):已經有改單任務執行中");
                        return -1;
                    }

                    InfoLog(string.Format("改單刪單(PELRATOR 洗價): TradeID={0}, OrderID={1}, 原始委託價={2}, 原始觸發價={3}, 原始數量={4}", master.TradeID, orderId, master.Price, master.TriggerPrice, master.Quantity));
                    master.RecordLog(string.Format("Modify price {0} stoplimit price {1} quantity {2}", price, triggerPrice, quantity));

                    if (master.IsGroupSymbol)
                        return GetAndShowModifyRejectMessange("改單失敗:組合商品單不支援改量改價", 2000);

                    if (master.IsAccountGroup)
                        return GetAndShowModifyRejectMessange("改單失敗:帳號群組單不支援改量改價", 2000);

                    master.Setting.Base.OnCancelWashOrder(orderId);
                    if (_currentWsashStatesForApp.ContainsKey(orderId.ToString()))
                    {
                        _currentWsashStatesForApp.Remove(orderId.ToString());
                    }

                    // The state stays Washing here; ModifyingData holds the new values that
                    // ModifyResend applies and then clears.
                    master.ModifyingData = new ModifyParam() { Price = price, TriggerPrice = triggerPrice, Quantity = quantity };
                    CancelWashMechineOrder(master);
                    return orderId;
                }
                else if ((master.State == MasterOrderState.Sending)
                    || (master.State == MasterOrderState.OrderOK)
                    || (master.State == MasterOrderState.Modify_Ordering))
                {
                    InfoLog(string.Format("改單刪單(PELRATOR 委託): TradeID={0}, OrderID={1}, 原始委託價={2}, 原始觸發價={3}, 原始數量={4}", master.TradeID, orderId, master.Price, master.TriggerPrice, master.Quantity));
                    master.RecordLog(string.Format("Modify price {0} stoplimit price {1} quantity {2}", price, triggerPrice, quantity));

                    if (master.IsGroupSymbol)
                        return GetAndShowModifyRejectMessange("改單失敗:組合商品單不支援改量改價", 2000);

                    if (master.IsAccountGroup)
                        return GetAndShowModifyRejectMessange("改單失敗:帳號群組單不支援改量改價", 2000);

                    // Split orders and already-triggered wash orders are refused only in this
                    // branch; the Washing branch above checks neither.
                    if (master.IsSplitedOrder)
                        return GetAndShowModifyRejectMessange("改單失敗:拆單過的委託不支援改量改價", 2000);

                    if (master.DoWash)
                        return GetAndShowModifyRejectMessange("改單失敗:已經觸價的洗價單不支援改單", 2000);

                    master.ModifyingData = new ModifyParam() { Price = price, TriggerPrice = triggerPrice, Quantity = quantity };
                    // An order still being sent or re-sent is not cancelled yet: the modify is
                    // only flagged with IsPreModifyOrder and orderId is returned with nothing
                    // sent.
                    if ((master.State == MasterOrderState.Sending) || (master.State == MasterOrderState.Modify_Ordering))
                    {
                        InfoLog(string.Format("改單保留(PELRATOR 委託):OrderID={0} State={1}", orderId, master.State));
                        master.IsPreModifyOrder = true;
                        return orderId;
                    }
                    // Marks the order as cancelling for a modify. CancelOrders accepts this state,
                    // and isModify true makes every child order it could not cancel, filled ones
                    // included, count as a failure.
                    master.State = MasterOrderState.Modify_Cancelling;
                    if (CancelOrders(orderId, true))
                        return orderId;

                    // On failure the state and ModifyingData are rolled back, so the order is once
                    // more a plain OrderOK order that can be modified or cancelled.
                    master.State = MasterOrderState.OrderOK;
                    master.ModifyingData = null; // Clear ModifyingData
                    return GetAndShowModifyRejectMessange("改單失敗:刪單請求傳送至券商失敗", 2000);
                }
                else
                    return GetAndShowModifyRejectMessange("改單失敗:此狀態不可更改委託(" + master.State.ToString() + ")", 2000);
            }
            else
                return GetAndShowModifyRejectMessange(string.Format("改單失敗:找不到委託單 OrderID = {0}", orderId), 2000);
        }

       

        /// <summary>
        /// Rebuilds a master order from its pending ModifyingData and sends it again from step 1.
        /// ModifyingData must hold a value on entry, since every read goes through .Value. Child
        /// orders and the filled and cancelled counts are reset, so the resend starts from an empty
        /// order.
        /// </summary>
        private void ModifyResend(MasterOrder masterOrder)
        {
            masterOrder.Orders.Clear();
            masterOrder.DealedQty = 0;
            masterOrder.CanceledQty = 0;
            masterOrder.Price = masterOrder.ModifyingData.Value.Price;
            masterOrder.TriggerPrice = masterOrder.ModifyingData.Value.TriggerPrice;
            masterOrder.OrigOrderQty = masterOrder.ModifyingData.Value.Quantity;
            masterOrder.Quantity = masterOrder.ModifyingData.Value.Quantity;
            masterOrder.OrigOrderPrice = masterOrder.ModifyingData.Value.Price;

            
            // For Taiwan stock the sent quantity is the lot count times 1000: OrigOrderQty 3 gives
            // Quantity 3000, while OrigOrderQty stays 3.
            if (masterOrder.OrderSetting.Market == BaseBroker.MarketType.TwStock)
            {
                int quantity = (masterOrder.OrigOrderQty) * 1000;
                InfoLog(string.Format("改單-證券更新數量(*1000) {0} => {1}", masterOrder.OrigOrderQty, quantity));
                masterOrder.Quantity = quantity;
            }
            

            // Cleared before the send is queued, so the order no longer carries a pending modify
            // when SendOrderStep_1 runs, and a later wash-stage ModifyOrder is not refused with
            // -1.
            masterOrder.ModifyingData = null;
            // BeginInvoke queues the send on _ui_Control's thread and returns at once, so this
            // method neither waits for nor sees the send's result.
            _ui_Control.BeginInvoke(new Action<MasterOrder>((o) =>
            {
                InfoLog(string.Format("改單送單(PELRATOR 委託): TradeID={0}, OrderID={1}, 下單帳號={2}, 交易所={3}, 商品={4}, 委託模組={5}, 委託類別={6}, 有效時間={7}, 買賣別={8}, 進出場別={9}, 委託價={10}, 觸發價={11}, 數量={12}", o.TradeID, o.OrderID, o.Account, o.Exchange, o.MC_SymbolName, o.OrderGroupName, o.Ptype, o.Tif, o.Action, o.Etype, o.Price, o.TriggerPrice, o.Quantity));
                SendOrderStep_1(o); // 主圖單子檢查及組單
            }), masterOrder);

        }

      
        /// <summary>
        /// Asks _washApi to drop the watch for this order. The watch type is rebuilt from
        /// OriginalPtype and side: Stop gives BuyM or SellM, Limit gives BuyL or SellL, and
        /// StopLimit gives CoverM for a buy and CoverL for a sell. Any other type keeps the BuyL
        /// default.
        /// </summary>
        private void CancelWashMechineOrder(MasterOrder master)
        {
            master.RecordLog("Cancel");

            EnLimitStop type = EnLimitStop.BuyL;
            switch (master.OriginalPtype)
            {
                case OrderPType.Stop:
                    if (master.Action == BuySell.Buy)
                        type = EnLimitStop.BuyM;
                    else
                        type = EnLimitStop.SellM;
                    break;
                case OrderPType.Limit:
                    if (master.Action == BuySell.Buy)
                        type = EnLimitStop.BuyL;
                    else
                        type = EnLimitStop.SellL;
                    break;
                case OrderPType.StopLimit:
                    if (master.Action == BuySell.Buy)
                        type = EnLimitStop.CoverM;
                    else
                        type = EnLimitStop.CoverL;
                    break;
            }

            // Same call as the subscribing one in WashApi_OnSubscribeWM, but with range 0, both
            // times 0, and 1 in the argument the subscribe passes as 0. The return code is only
            // logged, so callers are never told of a failed drop.
            int rtn = _washApi.FunSubscribeWM(master.OrderID, master.Exchange, master.MC_SymbolName, type, master.Price, 0, 1, 0, 0);
            InfoLog(string.Format("刪單(PELRATOR 洗價): 主圖流水號={0}, 原始委託流水號={1}, 商品名稱={2}, Action={3}, 委託單別={4}, 委託價位={5}, 委託口數={6}, RTN={7}", master.TradeID, master.OrderID, master.MC_SymbolName, master.Action, master.Ptype, master.Price, master.Quantity, rtn));
        }

        /// <summary>
        /// Sends a broker cancel for each open child order of a master order. Returns false if the
        /// master is missing, its state is not OrderOK, Cancelling or Modify_Cancelling, or some
        /// child could not be cancelled. A true result only means the requests were issued, not
        /// that the broker confirmed them, and with no child orders it returns true having
        /// cancelled nothing.
        /// </summary>
        private bool CancelOrders(int orderId, bool isModify = false)
        {
            MasterOrder master;
            int deleteCount = 0;
            bool rtn = true;
            if (_masterOrders.TryGetValue(orderId, out master))
            {
                InfoLog(string.Format("刪單(PELRATOR 已委託)-OrderId={0}", orderId));

                // Callers set Cancelling or Modify_Cancelling before calling, and this is what
                // lets a PartDeal order coming from CancelOrder pass this check.
                if (master.State != MasterOrderState.OrderOK
                    && master.State != MasterOrderState.Cancelling
                    && master.State != MasterOrderState.Modify_Cancelling)
                {
                    var errMsg = "刪單失敗:此狀態不可更改委託(" + master.State.ToString() + ")";
                    InfoLog(errMsg);

                    return false;
                }

                // C# locks are reentrant, so when ModifyOrder or CancelOrder already hold
                // _brokerReplyLocker this takes it again without blocking.
                lock (_brokerReplyLocker)
                {
                    foreach (var order in master.Orders)
                    {
                        // Only Committed and PartDealed children are still open at the broker, so
                        // only they get a cancel and are counted.
                        if (order.State == OrderState.Committed || order.State == OrderState.PartDealed)
                        {
                            InfoLog(string.Format("刪單(PELRATOR 已委託): 主圖流水號={0}, 原始委託流水號={1}, 商品代碼={2}, 買賣別={3}, 委託單別={4}, 委託價位={5}, 委託口數={6}", order.TradeID, order.OrderID, order.Symbol.M_Code, order.O_BSCode1, order.O_PType, order.O_Price, order.O_Quantity));
                            order.Broker.CancelOrder(order);
                            deleteCount++;
                        }
                        else if (isModify || (order.State != OrderState.Filled && order.State != OrderState.Filled))
                        {
                            // PartDealed children are handled above, so here the filled label
                            // applies only to Filled children and the unreported label to all the
                            // rest.
                            string stateStr = (order?.State == OrderState.Filled || order?.State == OrderState.PartDealed) ? "已成交委託" : "未回報委託";
                            var msg = string.Format("刪單失敗-{0}: 主圖流水號={1}, 原始委託流水號={2}, 商品代碼={3}, 狀態={4}", stateStr, order.TradeID, order.OrderID, order.Symbol.M_Code, order.State);
                            InfoLog(msg);
                            rtn = false;
                        }
                    }
                }
            }
            else
            {
                InfoLog("刪單失敗-找不到傳送中委託");
                rtn = false;
            }

            // A run that cancelled nothing is only logged and does not change the return value.
            if (deleteCount <= 0)
            {
                InfoLog("刪單(PELRATOR):沒有委託單被刪除");
            }

            return rtn;

        }

        /// <summary>
        /// User cancel by master order id, chosen by state. Live orders are cancelled through
        /// CancelOrders, and Washing orders are unwatched and removed at once. Orders being sent or
        /// modified are only flagged with IsPreCancelOrder, and any other state is refused with a
        /// popup. Exceptions are logged, not thrown.
        /// </summary>
        public void CancelOrder(int orderId)
        {
            InfoLog(string.Format("刪單(PELRATOR): OrderID={0}", orderId));


            try
            {
                MasterOrder master = null;

                if (_masterOrders.TryGetValue(orderId, out master))
                {
                    // Under the wash trigger's lock, so a wash order is either sent by its trigger
                    // or cancelled here, never both.
                    lock (_brokerReplyLocker)
                    switch (master.State)
                    {
                        case MasterOrderState.OrderOK:
                        case MasterOrderState.PartDeal:
                            // Cancelling is set before CancelOrders, because a PartDeal order
                            // would otherwise fail that method's state check. If some child could
                            // not be cancelled the user is warned, but the state stays Cancelling.
                            master.State = MasterOrderState.Cancelling;
                            if (!CancelOrders(orderId))
                            {
                                InfoLog(string.Format("刪單警示:本刪除請求可能沒有完全刪除，請留意部位訊息 OrderID = {0}", master.OrderID));
                                NotificationManager.Warning(string.Format("刪單警示:本刪除請求可能沒有完全刪除，請留意部位訊息 OrderID = {0}", master.OrderID), 2000);
                            }
                            break;
                        case MasterOrderState.Washing:
                            // A wash order has nothing at the broker, so it is finished here: the
                            // watch is dropped, Canceled is reported with an empty order number,
                            // and the master order is removed without waiting for any reply.
                            master.State = MasterOrderState.Cancelling;

                            master.Setting.Base.OnCancelWashOrder(orderId);
                            if (_currentWsashStatesForApp.ContainsKey(orderId.ToString()))
                            {
                                _currentWsashStatesForApp.Remove(orderId.ToString());
                            }

                            CancelWashMechineOrder(master);
                            master.State = MasterOrderState.Canceled;
                            OnOrderReply?.Invoke(MasterOrderState.Canceled, master.OrderID, "", master.Price, master.TriggerPrice, "洗價刪單");
                            _masterOrders.Remove(orderId);
                            break;
                        case MasterOrderState.Sending:
                        case MasterOrderState.Modify_Ordering:
                            InfoLog(string.Format("刪單保留(PELRATOR 委託):OrderID={0} State={1}", orderId, master.State));
                            // The cancel is deferred by this flag alone; nothing is sent here.
                            master.IsPreCancelOrder = true;
                            break;
                        default:
                            InfoLog(string.Format("刪單失敗:此狀態不可刪單 OrderID = {0} State = {1}", master.OrderID, master.State));
                            NotificationManager.Warning(string.Format("刪單失敗:此狀態不可刪單 OrderID = {0} State = {1}", master.OrderID, master.State), 2000);
                            break;
                    }
                }
                else
                {
                    InfoLog("刪單失敗-找不到傳送中委託");
                }
            }
            catch (Exception ex)
            {
                // The lock sits inside the try, so an exception has already released
                // _brokerReplyLocker by the time it is logged.
                InfoLog("刪單失敗-發生錯誤，原因" + ex.Message + "|" +ex.GetSimplifiedStackTrace());
            }
        }

        


        /// <summary>
        /// Cancels every master order found in Washing state at the moment it is checked.
        /// </summary>
        private void CancelWashOrder()
        {
            int[] ids;
            // Keys are copied under the collection's lock, so CancelOrder, which removes entries,
            // can run during the loop without changing what is iterated.
            lock (_masterOrders.Lock)
            {
                ids = _masterOrders.Keys.ToArray();
            }

            foreach (var id in ids)
            {
                try
                {
                    // The state is read again for each id after the snapshot; an exception for one
                    // id is logged and the loop moves to the next.
                    if (_masterOrders[id].State == MasterOrderState.Washing)
                    {
                        InfoLog(string.Format("清除洗價委託(PELRATOR): OrderID={0}", id));
                        CancelOrder(id);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("清除所有洗價委託時發生錯誤:" + ex.Message);
                }
            }
        }


        /// <summary>
        /// Calls CancelOrder for every remaining id whatever its state; CancelOrder picks the
        /// action itself and warns for states it cannot cancel.
        /// </summary>
        private void CancelBrokerOrder()
        {
            int[] ids;
            lock (_masterOrders.Lock)
            {
                ids = _masterOrders.Keys.ToArray();
            }

            foreach (var id in ids)
            {
                try
                {
                    InfoLog(string.Format("清除券商委託(PELRATOR): OrderID={0}", id));
                    CancelOrder(id);
                }
                catch (Exception ex)
                {
                    ErrorLog("清除券商委託時發生錯誤:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Wash orders go first: CancelOrder removes them from _masterOrders, so the broker pass
        /// takes a fresh snapshot that no longer holds them.
        /// </summary>
        public void CancelAllOrder()
        {
            InfoLog("清除所有委託(PELRATOR):");
            CancelWashOrder();
            CancelBrokerOrder();
        }
    }
}
