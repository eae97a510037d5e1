/*
 * Tracks each parent order kept in _masterOrders as broker order replies and deal replies arrive,
 * under one lock. Both reply handlers look the parent up by OrderID, capture its state and
 * quantities for a before-and-after log, adjust the counts, let the parent work out its next
 * state, raise events, push an app message, and then call CheckMasterOrdersRemove. A background
 * loop finds parents whose automatic market switch is due, cancels their live child orders and
 * sets them to AutoSwitching. The cancel or deal reply that follows can then call
 * ProcessOrderResend, which replaces cancelled, partly unfilled children with new limit orders
 * sent on the UI thread. Inventory and order queries are passed to the brokers, and inventory
 * replies are also pushed to the app when a broker setting enables it.
 */
using Core.BaseBroker;
using Core.PELRATOR.SettingList;
using Core.GlobalData;
using Core.BelveLia;
using Core.MCOrderInterface;
using Core.Setting;
using Core.Setting.OrderAccount;
using Logger;
using libKWMApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalraNix;

namespace Core.PELRATOR
{
    public partial class PELRATOR:IDisposable
    {
        /// <summary>
        /// Handles one order reply for a child order. thisCancelQty is the quantity cancelled or
        /// rejected by this reply. If it is null, a Rejected or Canceled reply outside a modify
        /// flow, and any Changed reply, returns early: no state update, event or app message
        /// follows.
        /// </summary>
        private void Borker_OnOrderReply(OrderReplyFlag flag, Order order, string message, BrokerWrapper broker, int? thisCancelQty = null)
        {
            // Uses the same lock as Bk_OnDealReply, so order and deal replies never update a
            // parent's quantities and state at the same time.
            lock (_brokerReplyLocker)
            {
                InfoLog(string.Format("下單/委託回報(PELRATOR): Flag={0}, OrderID={1}, RegID={2}, 委託書號={3}, Msg={4}",
                flag, order.OrderID, order.RegID, order.OrderNo, message));
                MasterOrder masterOrder;
                // A reply whose OrderID has no parent in _masterOrders is only logged and then
                // dropped.
                if (!_masterOrders.TryGetValue(order.OrderID, out masterOrder))
                {
                    InfoLog(string.Format("下單/委託回報(PELRATOR): 轉倉單或已結案的委託單 OrderID={0}, 委託書號={1} ",
                        order.OrderID, order.OrderNo));
                    return;
                }

                //記錄狀況
                MasterOrderState state = masterOrder.State;
                // These values are captured before any change so the final log can show each value
                // as before=>after.
                int dealedQty = masterOrder.DealedQty;
                int canceledQty = masterOrder.CanceledQty;

                // Taiwan stock symbols use the Stock module and all others use Future. The module
                // picks which of the broker's settings record a reject below.
                ETradeModule eTradeModule = Symbol.IsTWStock(order.Symbol.SymbolID) ? ETradeModule.Stock : ETradeModule.Future;

                //預成交>>若為預成交啟用，且對方報已送單時，視為一成交回報
                if (masterOrder.OrderSetting.PreDeal && flag == OrderReplyFlag.Submited)
                {
                    // With PreDeal on, the Submited reply counts as a full fill. Stop orders use
                    // the original trigger price and other types use the original limit price. For
                    // example, a stop order for 3 lots with trigger 100.5 is reported as 3 filled
                    // at 100.5.
                    double price = masterOrder.OriginalPtype == OrderPType.Stop ? masterOrder.OrigOrderTriggerPrice : masterOrder.OrigOrderPrice;
                    int qty = masterOrder.OrigOrderQty;
                    // The fill time is built from the local clock as HHmmssfff.
                    DealReplyData dealReplyData = DealReplyData.BuildDealbySingle(DateTime.Now.ToString("HHmmssfff"), price, qty);
                    masterOrder.State = MasterOrderState.DealAll;
                    masterOrder.DealedQty += dealReplyData.ThisQty;
                    InfoLog(string.Format("委託回報(PELRATOR) 委託價回報成交: TraderID={0}, OrderID={1}, RegID={2}, 委託書號={3}, 模擬成交價={4}, 模擬成交量={5}",
                        order.TradeID, order.OrderID, order.RegID, order.OrderNo, dealReplyData.ThisAvgPrice, dealReplyData.ThisQty));
                    if (OnDealReply != null)
                        OnDealReply(masterOrder, order.OrderNo, dealReplyData, "委託價回報成交");

                    // The parent is removed here directly. The return skips OnOrderReply, the app
                    // message and CheckMasterOrdersRemove.
                    if (_masterOrders.ContainsKey(masterOrder.OrderID))
                        _masterOrders.Remove(masterOrder.OrderID);
                    return;
                }

                //更新狀態
                switch (flag)
                {
                    // SendSucessed only adds a log line while a cancel is in progress. The state
                    // change comes from the common step after the switch.
                    case OrderReplyFlag.SendSucessed:
                        if (masterOrder.State == MasterOrderState.Modify_Cancelling)
                        {
                            InfoLog(string.Format("委託回報(PELRATOR) 改單刪舊單-已送單: OrderID={0}", masterOrder.OrderID));
                        }
                        if (masterOrder.State == MasterOrderState.Cancelling)
                        {
                            InfoLog(string.Format("委託回報(PELRATOR) 刪單請求送單OK: OrderID={0}", masterOrder.OrderID));
                        }
                        break;
                    case OrderReplyFlag.Rejected:
                    case OrderReplyFlag.Canceled:
                        // Each setting of this broker with the matching module records the reject
                        // against the order's group name and account key.
                        foreach (SettingList.Setting setting in broker.Settings)
                        {
                            if (setting.Module == eTradeModule)
                            {
                                setting.Base.AlarmManager.UpdateRejectOrder(order.OrderGroupName, order.AccRec.AccKey);
                            }
                        }

                        // A reject during the cancel step of a modify drops the pending modify
                        // data and reports the failure through OnModifyOrderFailed on the UI
                        // control. It passes the parent's current price, trigger price and
                        // quantity.
                        if (masterOrder.State == MasterOrderState.Modify_Cancelling)
                        {
                            masterOrder.ModifyingData = null;
                            _ui_Control.Invoke(new Action(() =>
                            {
                                if (OnModifyOrderFailed != null)
                                    OnModifyOrderFailed(
                                        masterOrder.OrderID,
                                        masterOrder.Price,
                                        masterOrder.TriggerPrice,
                                        masterOrder.Quantity);
                            }));
                        }
                        // A failed cancel during an automatic switch sets the parent back to
                        // OrderOK. The switch is abandoned, and the later state update starts from
                        // OrderOK.
                        if (masterOrder.State == MasterOrderState.AutoSwitching)
                        {
                            WarningLog(string.Format("下單/委託回報(PELRATOR): 轉單流程刪單不成功 OrderID={0}", masterOrder.OrderID));
                            masterOrder.State = MasterOrderState.OrderOK;
                        }

                        // Outside a modify flow, the rejected or cancelled amount is added to
                        // CanceledQty. For example, a reject of 2 lots on a 5-lot parent with
                        // CanceledQty 0 leaves CanceledQty at 2.
                        if (masterOrder.State != MasterOrderState.Modify_Cancelling)
                        {
                            if (thisCancelQty == null)
                            {
                                WarningLog("下單/委託回報(PELRATOR): 沒有CancelQty的委託拒絕:" + order.ToString());
                                return;
                            }
                            masterOrder.CanceledQty += thisCancelQty.Value;
                            WarningLog(String.Format("下單/委託回報(PELRATOR): 委託拒絕: OrderID={0}, Msg={1}", order.OrderID, message));
                        }
                        break;
                    // Changed stands for a successful cancel or reduction. Its quantity is always
                    // added to CanceledQty before the state-specific handling.
                    case OrderReplyFlag.Changed:
                        if (thisCancelQty == null)
                        {
                            WarningLog("下單/委託回報(PELRATOR): 沒有CancelQty的刪改成功:" + order.ToString());
                            return;
                        }
                        masterOrder.CanceledQty += thisCancelQty.Value;
                        if (masterOrder.State == MasterOrderState.Modify_Cancelling)
                        {
                            // During a modify, the new order is sent only once the whole quantity
                            // is cancelled. With Quantity 5, replies of 3 and then 2 work like
                            // this: the first leaves 3 < 5 and goes on to the common update, and
                            // the second reaches 5 and calls ModifyResend.
                            if (masterOrder.CanceledQty < masterOrder.Quantity)
                            {
                                break;
                            }

                            //全部刪單成功，要再送一張新單  
                            InfoLog(String.Format("改單流程-刪單成功(PELRATOR): OrderID={0}, RegID={1}", order.OrderID, order.RegID));
                            // The events and app message after ModifyResend report whatever state
                            // it leaves. The return skips the common state update and the removal
                            // check.
                            ModifyResend(masterOrder);
                            if (OnOrderReply != null)
                                OnOrderReply(masterOrder.State, order.OrderID, order.OrderNo, order.O_Price, order.O_TriggerPrice, message);
                            // The Order overload sends only while the parent is still in
                            // _masterOrders.
                            SendAppOrderMsg(TranToAppMsgOrderState(flag), message, order);
                            return;
                        }
                        else if (masterOrder.State == MasterOrderState.AutoSwitching)
                        {
                            // In an automatic switch, the parent works out its next state from
                            // this Changed reply. If that state is Sending, the cancelled children
                            // are resent and the method returns without events or a removal check.
                            // Otherwise the common step below applies the same flag a second time.
                            masterOrder.State = masterOrder.GetUpdateStateByOrderReply(OrderReplyFlag.Changed);
                            if (masterOrder.State == MasterOrderState.Sending)
                            {
                                ProcessOrderResend("下單/委託回報(PELRATOR)", masterOrder);                                
                                return;
                            }
                        }
                        break;
                    // ModifyFail reports the modify failure the same way as a reject during a
                    // modify, but does not change CanceledQty.
                    case OrderReplyFlag.ModifyFail:
                        if (masterOrder.State == MasterOrderState.Modify_Cancelling)
                        {
                            masterOrder.ModifyingData = null;
                            _ui_Control.Invoke(new Action(() =>
                            {
                                if (OnModifyOrderFailed != null)
                                    OnModifyOrderFailed(
                                        masterOrder.OrderID,
                                        masterOrder.Price,
                                        masterOrder.TriggerPrice,
                                        masterOrder.Quantity);
                            }));
                        }
                        break;
                }
                    
                // The common step: the parent derives its next state from the flag, then the
                // change is logged, reported to subscribers and pushed to the app.
                masterOrder.State = masterOrder.GetUpdateStateByOrderReply(flag);                
                InfoLog(String.Format("下單/委託回報(PELRATOR) MasterOrder處理後狀態: 狀態=[{0}=>{1}],主圖代號={2} , OrderID={3}, 原始委託數量={4}, 原始已成交數量={5}, 實際委託數量={6}, 實際已成交數量=[{7}=>{8}], 實際已取消/拒絕數量=[{9}=>{10}]", 
                    state, masterOrder.State, masterOrder.MC_SymbolName, masterOrder.OrderID,
                    masterOrder.OrigOrderQty, masterOrder.OrigFilledQty, masterOrder.Quantity,
                    dealedQty, masterOrder.DealedQty, 
                    canceledQty, masterOrder.CanceledQty));
                if (OnOrderReply != null)
                    OnOrderReply(masterOrder.State, order.OrderID, order.OrderNo, order.O_Price, order.O_TriggerPrice, message);
                SendAppOrderMsg(TranToAppMsgOrderState(flag), message, order);

                // The removal check comes last because SendAppOrderMsg looks the parent up in
                // _masterOrders and sends nothing once it has been removed.
                CheckMasterOrdersRemove(masterOrder.OrderID); //回報後檢查狀態是否要移除
            }
        }

        /// <summary>
        /// Handles one fill for a child order. The fill is still counted while a modify, pre-cancel
        /// or pre-modify is pending; in that case only a log line warns that the chart-side view
        /// may differ from the real position.
        /// </summary>
        private void Bk_OnDealReply(DealReplyFlag flag, Order order, DealReplyData deal, string message, BrokerWrapper broker)
        {
            lock (_brokerReplyLocker)
            {
                InfoLog(string.Format("成交回報(PELRATOR) Broker委託單回報: Flag={0}, Msg={1}, TraderID={2}, OrderID={3}, RegID={4}, 委託書號={5}, 成交價={6}, 單次成交量={7}, 單次成交金額={8}, 總成交量(拆單後)={9}, 總成交金額(拆單後)={10}",
                    flag, message, order.TradeID, order.OrderID, order.RegID, order.OrderNo, deal.ThisAvgPrice, deal.ThisQty, deal.ThisAmount, order.FilledQuantity, order.FilledAmount));
                MasterOrder masterOrder;
                if (!_masterOrders.TryGetValue(order.OrderID, out masterOrder))
                {
                    InfoLog(string.Format("成交回報(PELRATOR): 轉倉單或已結案的委託單 OrderID={0}, 委託書號={1} ",
                        order.OrderID, order.OrderNo));
                    return;
                }
                if (masterOrder.ModifyingData != null || masterOrder.IsPreCancelOrder || masterOrder.IsPreModifyOrder)
                {
                    InfoLog(string.Format("成交回報(PELRATOR): 改單過程中發生成交-OrderID={0}:MC的資訊有可能與實際情形不一致", order.OrderID));
                }

                //記錄狀況
                MasterOrderState state = masterOrder.State;
                int dealedQty = masterOrder.DealedQty;
                int canceledQty = masterOrder.CanceledQty;

                // The filled amount is added before either state calculation below.
                masterOrder.DealedQty += deal.ThisQty;

                // During an automatic switch, if the state worked out from this deal flag is
                // Sending, the cancelled children are resent and the method returns without
                // events, app message or removal check. Otherwise the state is worked out again
                // from the same flag below.
                if (masterOrder.State == MasterOrderState.AutoSwitching)
                {
                    masterOrder.State = masterOrder.GetUpdateStateByDealReply(flag);
                    if (masterOrder.State == MasterOrderState.Sending)
                    {
                        ProcessOrderResend("成交回報(PELRATOR)", masterOrder);                        
                        return;
                    }
                }

                masterOrder.State = masterOrder.GetUpdateStateByDealReply(flag);
                InfoLog(String.Format("成交回報(PELRATOR) MasterOrder處理後狀態: 狀態=[{0}=>{1}],主圖代號={2} , OrderID={3}, 原始委託數量={4}, 原始已成交數量={5}, 實際委託數量={6}, 實際已成交數量=[{7}=>{8}], 實際已取消/拒絕數量=[{9}=>{10}]",
                    state, masterOrder.State, masterOrder.MC_SymbolName, masterOrder.OrderID,
                    masterOrder.OrigOrderQty, masterOrder.OrigFilledQty, masterOrder.Quantity,
                    dealedQty, masterOrder.DealedQty,
                    canceledQty, masterOrder.CanceledQty));
                if (OnDealReply != null)
                    OnDealReply(masterOrder, order.OrderNo, deal, message);                
                // The app state comes from the parent's new state, not from the deal flag. The
                // deal is passed so the message carries fill price, quantity and time.
                SendAppOrderMsg(TranToAppMsgOrderState(masterOrder.State), message, order, deal);

                CheckMasterOrdersRemove(masterOrder.OrderID); //回報後檢查狀態是否要移除
            }
        }

        /// <summary>
        /// Asks each enabled broker for its inventory. No result is returned here.
        /// </summary>
        public void QueryInventory()
        {
            foreach (KeyValuePair<string, BrokerWrapper> brokerWrapperKvp in _enableBrokerDic)
            {
                this.QueryInventory(brokerWrapperKvp.Value);
            }
        }

        public void QueryInventory(BrokerWrapper broker)
        {
            // A null broker is ignored.
            if (broker != null)
                broker.QueryInventory();
        }

        /// <summary>
        /// Subscribers get the raw reply first. The app push happens only if at least one of the
        /// broker's settings has AppSend on.
        /// </summary>
        private void Broker_OnQueryInventoryReply(RpInventory[] deals, BrokerWrapper broker)
        {
            if (OnQueryInventoryReply != null)
            {
                this.OnQueryInventoryReply(deals, broker);
            }

            bool isAppSend = false;
            foreach (SettingList.Setting setting in broker.Settings)
            {
                if (setting.Base.AppSetting.AppSend)
                {
                    isAppSend = true;
                }
            }

            if (!isAppSend)
            {
                return;
            }

            // All positions go in one message for the broker, with status fixed to "Connect". Buy
            // maps to "B" and anything else to "S", and the symbol uses M_Code. An empty deals
            // array still sends a message with an empty list.
            AppInventories appInventories = new AppInventories();
            appInventories.brokerID = broker.Broker.BrokerID;
            appInventories.status = "Connect";
            appInventories.userID = broker.ConnectInformation.ID;
            appInventories.inventories = new List<AppInventoryData>();

            foreach (RpInventory deal in deals)
            {
                AppInventoryData appInventoryData = new AppInventoryData();
                appInventoryData.accNo = deal.Account.AccKey;
                appInventoryData.bs = deal.BuySell == BuySell.Buy ? "B" : "S";
                appInventoryData.id = broker.ConnectInformation.ID;
                appInventoryData.kind = deal.Kind.ToString();
                appInventoryData.qty = deal.Quantity;
                appInventoryData.symbol = deal.Symbol.M_Code;
                InfoLog(string.Format("App推播- AppSender.SendInventMsg: Account={0}, BS={1}, ID={2}, Kind={3}, Qty={4}, Symbol={5}",
                    appInventoryData.accNo, appInventoryData.bs, appInventoryData.id, appInventoryData.kind, appInventoryData.qty, appInventoryData.symbol));
                appInventories.inventories.Add(appInventoryData);
            }

            // The sender's result string is only logged.
            string result = this._appSender.SendInventMsg(appInventories);
            InfoLog("App推播- AppSender.SendInventMsg Result: " + result);
        }

        /// <summary>
        /// Passes the query straight to the broker. Unlike QueryInventory, there is no null check
        /// here.
        /// </summary>
        public void QueryOrder(BrokerWrapper broker, AccRec account)
        {
            broker.QueryOrder(account);
        }

        private void Broker_OnQueryOrderReply(Order[] orders, BrokerWrapper broker)
        {
            if (OnQueryOrderReply != null)
                OnQueryOrderReply(orders, broker);
        }

        /// <summary>
        /// Each log wrapper drops the message when its logger is null. Order flow uses _logger,
        /// quotes use _quoteLogger and wash use _washLogger.
        /// </summary>
        public void InfoLog(string msg)
        {
            if (_logger != null)
                _logger.Info(msg);
        }


        public void WarningLog(string msg)
        {
            if (_logger != null)
                _logger.Warn(msg);
        }

        public void ErrorLog(string msg)
        {
            if (_logger != null)
                _logger.Error(msg);
        }

        public void QuoteInfoLog(string msg)
        {
            if (_quoteLogger != null)
                _quoteLogger.Info(msg);
        }

        public void QuoteWarnLog(string msg)
        {
            if (_quoteLogger != null)
                _quoteLogger.Warn(msg);
        }

        public void QuoteErrorLog(string msg)
        {
            if (_quoteLogger != null)
                _quoteLogger.Error(msg);
        }

        public void WashInfoLog(string msg)
        {
            if (this._washLogger != null)
            {
                this._washLogger.Info(msg);
            }
        }

        public void WashWarnLog(string msg)
        {
            if (this._washLogger != null)
            {
                this._washLogger.Warn(msg);
            }
        }

        public void WashErrorLog(string msg)
        {
            if (this._washLogger != null)
            {
                this._washLogger.Error(msg);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// disposedValue makes the cleanup run only once, and the disposing flag is not checked.
        /// Every wrapper in _brokerWrapperDic is disposed, not only the enabled ones.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                _settingList.Dispose();
                _washApi.Dispose();

                foreach (KeyValuePair<string, BrokerWrapper> brokerWrapperKvp in _brokerWrapperDic)
                {
                    brokerWrapperKvp.Value.Dispose();
                }

                disposedValue = true;
            }
        }

        // 加入此程式碼的目的在正確實作可處置的模式。
        public void Dispose()
        {
            // Disposes the managed members through the shared routine above.
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Maps the market to the app's short code. Any market not listed gives an empty string.
        /// </summary>
        private string TranToAppMsgMarket(MarketType market)
        {
            switch (market)
            {
                case MarketType.NightStock:
                    return "S";
                case MarketType.NightFuture:
                    return "F";
                case MarketType.TwStock:
                    return "RS";
                case MarketType.TwFuture:
                    return "RF";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Changed maps to Canceled because it reports a successful cancel or reduction. The
        /// Canceled flag, ModifyFail and any other flag map to Rejected.
        /// </summary>
        private AppOrderStateEnum TranToAppMsgOrderState(OrderReplyFlag state)
        {
            switch (state)
            {
                case OrderReplyFlag.SendSucessed:
                    return AppOrderStateEnum.PreSubmitted;
                case OrderReplyFlag.Submited:
                    return AppOrderStateEnum.Submitted;
                case OrderReplyFlag.Changed:
                    return AppOrderStateEnum.Canceled;
                case OrderReplyFlag.Rejected:
                default:
                    return AppOrderStateEnum.Rejected;
            }
        }

        /// <summary>
        /// States not listed, such as Modify_Cancelling or AutoSwitching, are reported as Rejected.
        /// </summary>
        private AppOrderStateEnum TranToAppMsgOrderState(MasterOrderState state)
        {
            switch (state)
            {
                case MasterOrderState.Canceled:
                    return AppOrderStateEnum.Canceled;
                case MasterOrderState.Rejected:
                    return AppOrderStateEnum.Rejected;
                case MasterOrderState.SendOK:
                    return AppOrderStateEnum.PreSubmitted;
                case MasterOrderState.OrderOK:
                    return AppOrderStateEnum.Submitted;
                case MasterOrderState.DealAll:
                    return AppOrderStateEnum.FullFilled;
                case MasterOrderState.PartDeal:
                    return AppOrderStateEnum.PartFilled;
                default:
                    return AppOrderStateEnum.Rejected;
            }
        }

        /// <summary>
        /// Dealing maps to a partial fill and Dealed to a full fill. Rejected and any other flag
        /// map to Rejected.
        /// </summary>
        private AppOrderStateEnum TranToAppMsgOrderState(DealReplyFlag state)
        {
            switch (state)
            {
                case DealReplyFlag.Dealing:
                    return AppOrderStateEnum.PartFilled;
                case DealReplyFlag.Dealed:
                    return AppOrderStateEnum.FullFilled;
                case DealReplyFlag.Rejected:
                default:
                    return AppOrderStateEnum.Rejected;
            }
        }

        /// <summary>
        /// Finds the parent by the child's OrderID. If the parent is no longer tracked, nothing is
        /// sent.
        /// </summary>
        private void SendAppOrderMsg(AppOrderStateEnum state, string message, Order order, DealReplyData? deal = null)
        {
            if (_masterOrders.TryGetValue(order.OrderID, out MasterOrder masterOrder))
            {
                SendAppOrderMsg(state, message, masterOrder, order, deal);
            }
        }
        /// <summary>
        /// Builds one AppOrdData and sends it once per account of the parent. UserID, accNo and
        /// brokerID on the shared object are overwritten for each account.
        /// </summary>
        private void SendAppOrderMsg(AppOrderStateEnum state, string message, MasterOrder masterOrder, Order order = null, DealReplyData? deal = null, bool preDeal = false)
        {
            try
            {
                if (!masterOrder.Setting.Base.AppSetting.AppSend)
                {
                    return;
                }

                DateTime detTime = DateTime.Now;
                // The date and time are packed as decimal digits, year-month-day and
                // hour-minute-second. For example, 9:05:07 becomes 90507.
                int orderDate = detTime.Year * 10000 + detTime.Month * 100 + detTime.Day;
                int orderTime = detTime.Hour * 10000 + detTime.Minute * 100 + detTime.Second;
                AppOrdData appOrder = new AppOrdData();
                appOrder.orderKey = masterOrder.AppOrdKey;
                appOrder.orderID = masterOrder.OrderID;
                appOrder.Market = TranToAppMsgMarket(masterOrder.OrderSetting.Market);
                appOrder.ordstatus = state.ToString();
                appOrder.sendTime = orderTime;
                appOrder.LastMsg = message;
                appOrder.DisableOrder = masterOrder.DoWash;
                // Without a child order, the fields come from the parent. Its symbol is
                // MC_SymbolName when there is more than one symbol info, otherwise the first
                // symbol's name.
                if (order == null)
                {
                    appOrder.symbol = masterOrder.OrderSymbolInfos.Length > 1 ?
                        masterOrder.MC_SymbolName :
                        masterOrder.OrderSymbolInfos.First().SymbolName;
                    appOrder.bs = masterOrder.Action == BuySell.Buy ? "B" : "S";
                    appOrder.orderQty = masterOrder.Quantity;
                    appOrder.orderPType = masterOrder.Ptype.ToString();
                    appOrder.eType = masterOrder.Etype.ToString();
                    appOrder.limitPrice = masterOrder.OrigOrderPrice.ToString();
                    appOrder.stopPrice = masterOrder.OrigOrderTriggerPrice.ToString();
                    appOrder.orderDate = orderDate;
                    appOrder.orderTime = orderTime;
                    if (String.IsNullOrEmpty(message))
                    {
                        appOrder.LastMsg = masterOrder.Log;
                    }
                }
                else
                {
                    appOrder.orderNo = order.OrderNo;
                    appOrder.canceledQty = order.CanceledQuantity;
                    appOrder.sigleFilledPrice = order.FilledAvgPrice.ToString();
                    appOrder.sigleFilledQty = order.FilledQuantity;
                    // The child's orderTime keeps only hour and minute, for example 13:45 becomes
                    // 1345. sendTime above also includes seconds.
                    appOrder.orderDate = order.SendingTime.Year * 10000 + order.SendingTime.Month * 100 + order.SendingTime.Day;
                    appOrder.orderTime = order.SendingTime.Hour * 100 + order.SendingTime.Minute;
                    appOrder.symbol = order.Symbol.SymbolCode;
                    appOrder.bs = order.O_Side1 == OrderSide.Buy ? "B" : "S";
                    appOrder.orderQty = order.O_Quantity;
                    appOrder.orderPType = order.O_PType.ToString();
                    appOrder.eType = order.O_EType.ToString();
                    appOrder.limitPrice = order.O_Price.ToString();
                    appOrder.stopPrice = order.O_TriggerPrice.ToString();
                    if (String.IsNullOrEmpty(message))
                    {
                        appOrder.LastMsg = order.LastMsg;
                    }
                }
                // The fill fields use the child's running FilledAvgPrice and FilledQuantity, not
                // the single fill in deal.
                if (deal != null)
                {
                    appOrder.filledPrice = order.FilledAvgPrice.ToString();
                    appOrder.filledQty = order.FilledQuantity;
                    appOrder.filledDate = order.LastTime.Year * 10000 + order.LastTime.Month * 100 + order.LastTime.Day;
                    appOrder.filledTime = order.LastTime.Hour * 100 + order.LastTime.Minute;
                }

                foreach (OrderAccountInfo accInfo in masterOrder.AccountInfos)
                {
                    try
                    {
                        BaseBroker.BaseBroker broker = accInfo.Broker;
                        string UserID = broker.ConnectID;
                        string accKey = accInfo.Key;
                        appOrder.UserID = UserID;
                        appOrder.accNo = accKey;
                        appOrder.brokerID = broker.BrokerID;

                        // Cuts LastMsg to 80 characters. The cut stays on the shared object for
                        // later accounts.
                        if (appOrder.LastMsg.Length > 80)
                            appOrder.LastMsg = appOrder.LastMsg.Substring(0, 80);

                        InfoLog(string.Format("APP推播- AppSender.SendOrdMsg: UserID={0}, OrderKey={1}, BrokerID={2}, OrderID={3}, AccNo={4}, Symbol={5}, OrderQty={6}, Price={7}, TriggerPrice={8}, FilldQty={9}, FilledPrice={10}, OrderTime={11}, LastTime={12}",
                            appOrder.UserID, appOrder.orderKey, appOrder.brokerID,
                            appOrder.orderID, appOrder.accNo, appOrder.symbol,
                            appOrder.orderQty, appOrder.limitPrice, appOrder.stopPrice,
                            appOrder.filledQty, appOrder.filledPrice,
                            order != null ? order.SendingTime.ToString("yyyyMMddHHmmss") : null,
                            order != null ? order.LastTime.ToString("yyyyMMddHHmmss") : null));

                        // Each account has its own try, so a failed send for one account does not
                        // stop the others.
                        string result = this._appSender.SendOrdMsg(appOrder); //發送APP下單回報(不管Tradeclient是否關閉)
                        InfoLog("App推播- AppSender.SendOrdMsg Result: " + result);
                    }
                    catch(Exception ex)
                    {
                        WarningLog("APP推播- AppSender.SendOrdMsg: 傳送失敗-" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures while building the message, which happen before any account is
                // sent.
                WarningLog("APP推播- AppSender.SendOrdMsg: 傳送失敗-" + ex.Message);
            }
        }

        /// <summary>
        /// An order is resent only when it is Cancelled and its filled quantity is below its
        /// ordered quantity.
        /// </summary>
        private void ProcessOrderResend(string source, MasterOrder masterOrder)
        {
            //Resend::start>>  掛模擬單情況通常會建兩筆單，要先判斷哪些是需要重送的，再執行送單，不然會導致模擬參考價Resend兩次的狀況
            InfoLog(String.Format("{0}: 應立即成交之讓價單轉單作業-建立委託單 OrderID = {1}", source, masterOrder.OrderID));

            // The children to resend are collected before the list is changed, so each is resent
            // once.
            List<Order> needResendOrders = masterOrder.Orders.Where((o) =>
            {
                return o.State == OrderState.Cancelled && (o.FilledQuantity < o.O_Quantity);
            }).ToList();

            // Each remaining amount becomes a new limit order parameter and is split per broker,
            // then the results are flattened into one list.
            List<Order> newOrders = needResendOrders.SelectMany((o) =>
            {
                var orderParam = GenerateResendOrderParam(o);
                return BusinessLogic.OrderSplit.OrderSpliter.SplitOrder(o.Broker, orderParam, int.MaxValue);
            }).ToList();

            //MC這筆MasterOrder狀態回復
            masterOrder.CanceledQty = 0; //清除計算量，重讓量會重新計算

            InfoLog(String.Format("{0}: 應立即成交之讓價單轉單作業-送新單 OrderID = {1}", source, masterOrder.OrderID));
            // Old children are swapped for the new ones in Orders. Each send is queued with
            // BeginInvoke on the UI control rather than made inline.
            foreach (Order order in needResendOrders)
            {
                masterOrder.Orders.Remove(order);
            }
            foreach (Order order in newOrders)
            {
                masterOrder.Orders.Add(order);
                _ui_Control.BeginInvoke(new Action(() =>
                {
                    order.Broker.SendOrder(order);
                }));
            }
            //Resend::end
        }

        /// <summary>
        /// The new quantity is what is left unfilled, negated for sells. For example, a sell of 5
        /// with 2 filled gives -3. The order is always a Limit at the old price with ROD, and
        /// OrigQty keeps the old full quantity.
        /// </summary>
        private BusinessLogic.OrderSplit.OrderParam GenerateResendOrderParam(Order oldOrder)
        {
            int quantity = oldOrder.O_Quantity - oldOrder.FilledQuantity;
            if (oldOrder.O_Side1 == OrderSide.Sell)
                quantity = -quantity;
            return new BusinessLogic.OrderSplit.AdvancedOrderParam()
            {
                Broker = oldOrder.Broker,
                AccRec = oldOrder.AccRec,
                Symbol = oldOrder.Symbol,
                Price = oldOrder.O_Price,
                Quantity = quantity,
                Ptype = OrderPType.Limit,
                Etype = oldOrder.O_EType,
                Tif = TimeInForce.ROD,
                Log = oldOrder.LastMsg,
                OrderGroupName = oldOrder.OrderGroupName,
                TradeID = oldOrder.TradeID,
                OrderID = oldOrder.OrderID,
                O_TriggerPrice = oldOrder.O_TriggerPrice,
                MultipleQty = oldOrder.MultipleQty,
                MultiplePrice = oldOrder.MultiplePrice,
                OrigPrice = oldOrder.OrigPrice,
                PreDeal = oldOrder.PreDeal,
                OrigQty = oldOrder.O_Quantity
            };
        }

        /// <summary>
        /// Runs forever, checking every 500 ms. Each pass posts the check to the UI control with
        /// BeginInvoke, and the null-conditional skips the pass when there is no control.
        /// </summary>
        private void AutoMarketSwitchOrderThread()
        {
            while (true)
            {
                try  //進入主執行續後 Try/Catch 
                {
                    _ui_Control?.BeginInvoke((new Action(() =>
                    {
                        try
                        {
                            MasterOrder[] masterOrders;
                            // 讓價單轉市價單會異常，容易Bus Error
                            lock (_masterOrders.Lock)
                            {
                                // Copies the parents under the dictionary's lock, so the loop
                                // below works on a snapshot.
                                masterOrders = _masterOrders.Values.ToArray();
                            }
                            foreach (MasterOrder masterOrder in masterOrders)
                            {
                                // Only parents whose group uses auto market, that have been sent
                                // at least once and have not yet been switched are checked.
                                if (masterOrder.OrderGroup.UseAutoMarket && masterOrder.FirstSendTime != null && !masterOrder.AutoMarketChanged)
                                {
                                    // Matches a Limit original whose setting sets MarketOrder to
                                    // NotAllowed, a Market original whose setting sets LimitOrder
                                    // to NotAllowed, or a Stop original whose setting sets
                                    // StopOrder to NotAllowed.
                                    if ((masterOrder.OriginalPtype == OrderPType.Limit && masterOrder.OrderSetting.MarketOrder == Core.Setting.OrderGroupList.MarketOrderType.NotAllowed) ||
                                        (masterOrder.OriginalPtype == OrderPType.Market && masterOrder.OrderSetting.LimitOrder == Core.Setting.OrderGroupList.LimitOrderType.NotAllowed) ||
                                        (masterOrder.OriginalPtype == OrderPType.Stop && masterOrder.OrderSetting.StopOrder == Core.Setting.OrderGroupList.StopOrderType.NotAllowed))
                                    {
                                        // Fires once more than AutoMarketSeconds × 1000 ms have
                                        // passed since the first send. With 3 seconds, it fires on
                                        // the first check after 3000 ms, which can be up to about
                                        // one loop interval late.
                                        if ((DateTime.Now - masterOrder.FirstSendTime.Value).TotalMilliseconds > masterOrder.OrderGroup.AutoMarketSeconds * 1000)
                                        {
                                            InfoLog(String.Format("應立即成交之讓價單轉單作業-開始 OrderID = {0}", masterOrder.OrderID));

                                            bool success = true;
                                            foreach (Order order in masterOrder.Orders)
                                            {
                                                // Only children in the Stockover or Sent state are
                                                // asked to cancel. A false return from CancelOrder
                                                // marks the switch as failed.
                                                if (order.State == OrderState.Stockover || order.State == OrderState.Sent)
                                                {
                                                    if (!order.Broker.CancelOrder(order))
                                                    {
                                                        InfoLog(String.Format("應立即成交之讓價單轉單作業-有刪單作業失敗，不進行轉單僅取消 OrderID = {0}", masterOrder.OrderID));
                                                        success = false;
                                                    }
                                                }
                                            }
                                            // If any cancel fails, the parent is not moved to
                                            // AutoSwitching, so no resend follows. The switch is
                                            // still marked done either way, so each parent is
                                            // tried only once.
                                            if (success)
                                            {
                                                masterOrder.State = MasterOrderState.AutoSwitching;
                                            }
                                            masterOrder.AutoMarketChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e1)  //進入主執行續後 Try/Catch 
                        {
                            WarningLog("應立即成交之讓價單轉單作業-轉單過程發生問題:Msg=" + e1.Message + ",StackTrace" + e1.GetSimplifiedStackTrace());
                        }
                    })));
                }
                catch (Exception ee)  //進入主執行續後 Try/Catch 
                {
                    WarningLog("應立即成交之讓價單轉單作業-轉單過程發生問題:Msg=" + ee.Message + ",StackTrace" + ee.GetSimplifiedStackTrace());
                }


                // The wait happens on this thread after posting. A new check is posted every
                // interval even if earlier ones have not yet run.
                Thread.Sleep(500);
            }
        }
    }
}
