/*
 * Builds a market master order that opens or closes a strategy position, and carries master orders
 * through a stepwise send path. PositionFix checks the order ID, loads the order setting and
 * accounts, adjusts the entry type and side for stock or futures, expands a symbol group into
 * legs, then hands the master order to SendOrderStep_1. Step 1 registers the order and either goes
 * on to Steps 2 and 3 or subscribes it to the wash API. Incoming ticks feed both the wash API and
 * a queue that updates per-order wash state, and wash-state callbacks reject a washing order or
 * resend one being modified. _masterOrders is shared across these paths under _masterOrders.Lock
 * or _brokerReplyLocker.
 */
using Logger;
using System;
using System.Collections.Generic;
using System.Threading;
using Core.PELRATOR.SettingList;
using Core.BaseBroker;
using Core.BelveLia.APPJson;
using Core.Setting.SymbolGroup;
using Core.Setting.OrderGroupList;
using Core.Setting.OrderAccount;
using Core.PELRATOR.APP;
using StrategyMC = Core.MCOrderInterface;
using System.Windows.Forms;
using Core.Setting;
using System.Linq;
using libOrderVerifyApi;
using Core.Strategy;
using DalraNix;

using libKWMApi;



namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        #region 策略平倉車程
        /// <summary>
        /// Sends a market order that opens or closes a strategy position, with no wash and no
        /// allowance. Every rejection before SendOrderStep_1 logs a warning, raises OnOrderReply as
        /// Rejected with the reserved ID, and returns without registering anything.
        /// </summary>
        private void PositionFix(string account, string masterSymbol, string orderGroupName, string strategyName, BuySell action, int quantity)
        {
            #region 檢核
            // The ID is taken before any check, so even rejected requests use up an ID and report
            // it in their reply.
            int orderID = GetMCOrderID();
            // An ID at int.MaxValue counts as exhausted; only a log is written here, with no
            // OnOrderReply.
            if (orderID >= int.MaxValue)
            {
                InfoLog("策略(補/平)倉程序：下單機可用委託序號不足，無法交易");
                return;
            }
            #endregion

            #region 更新設定值
            InfoLog($"策略(補/平)倉(PELRATOR): 帳號={account}, 商品={masterSymbol}, 交易模組={orderGroupName}, 買賣別={action}, 口數={quantity}");

            // orderGroupName is passed by ref, so the group name stored on the master order is
            // whatever this lookup leaves in it. Only a null setting is treated as failure here.
            TryGetOrderSettingFormSettingList(_settingList, masterSymbol, ref orderGroupName, out OrderSetting os, out Core.PELRATOR.SettingList.Setting setting);
            if (setting == null)
            {
                string orderReplyMsg = $"策略(補/平)倉失敗-取得委託模組失敗";
                WarningLog( orderReplyMsg);
                OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                return;
            }

            InfoLog($"策略(補/平)倉檢核-委託模組內容[{orderGroupName}:{masterSymbol}]: 商品代碼={os.MasterSymbol}, 商品模組={os.SymbolMod.Original}, 市場別={os.Market}, 市價單模式={os.MarketOrder}, 限價單模式={os.LimitOrder}, 停止單模式={os.StopOrder}, 停止限價單模式={os.StopLimitOrder}, 洗價時段=({os.WashStartTime}~{os.WashEndTime}), 讓價點數={os.AllowancePoint}, 委託價回報成交={os.PreDeal}, 自動拆單={os.AutoSpliteOrder}, 當沖={os.DayTrade}, 價格倍數={os.MultiplePrice}, 進出場模式(證)={os.StockMode}");

            Setting.BaseSetting baseSetting = setting.Base;
            Setting.SettingType setTp = baseSetting.Type;

            bool isAccountGroup = false;
            // A direct account is looked up first and wins over a group of the same key; only when
            // it is missing is the key used as a group.
            Setting.OrderAccount.OrderAccountInfo userInf = setting.GetOrderAccount(account);
            Setting.OrderAccount.OrderAccountGroup accGroup = setting.GetOrderAccountGroup(account);

            Setting.OrderAccount.OrderAccountInfo[] accounts = null;
            if (userInf != null)
            {
                InfoLog($"策略(補/平)倉檢核-載入下單帳號[{account}]: {userInf.Key}");
                accounts = new Setting.OrderAccount.OrderAccountInfo[] { userInf };
            }
            else if (accGroup != null)
            {
                isAccountGroup = true;
                // An empty group is rejected rather than producing a master order with no
                // accounts.
                if (accGroup.Count <= 0)
                {
                    string orderReplyMsg = $"策略(補/平)倉失敗-無法從帳號群組載入帳號: {account}";
                    WarningLog(orderReplyMsg);
                    OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                    return;
                }

                // Every account in the group gets the same order; the joined keys below are only
                // for the log.
                accounts = accGroup.Values.ToArray();
                string accountKeys = "";
                string separator = "";
                foreach (Setting.OrderAccount.OrderAccountInfo info in accounts)
                {
                    accountKeys = accountKeys + separator + info.Key;
                    separator = ", ";
                }
                InfoLog($"策略(補/平)倉檢核-載入群組帳號[{account}]: {{ {accountKeys} }}");
            }
            else
            {
                string orderReplyMsg = $"策略(補/平)倉失敗-找不到下單帳號(群組) {account}, {masterSymbol}";
                WarningLog(orderReplyMsg);
                OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                return;
            }

            MarketType tmpMkType = os.Market;
            // Starts as New; stock settings may change both entry type and side, futures settings
            // choose DayTrade or New, and any other setting type keeps New.
            OrderEType orderEType = OrderEType.New;
            #region 根據市場別異動orderEtype

            if (setTp == Setting.SettingType.Stock)
            {
                StockInOutMode stkIO = os.StockMode;
                // On success o1 and b1 replace the entry type and the side, so the side used for
                // group legs and the order below may differ from the action passed in.
                if (TrySetStockOrder(stkIO, orderEType, action, out OrderEType o1, out BuySell b1) == false)
                {
                    string orderReplyMsg = $"策略(補/平)倉失敗-證券市場更新交易參數失敗: 證券進出場模式={stkIO}, 買賣別={action}";
                    WarningLog(orderReplyMsg);
                    OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                    return;
                }


                InfoLog($"策略(補/平)倉檢核-證券市場更新交易參數: 進出場別={orderEType}=>{o1}, 買賣別={action}=>{b1}");

                orderEType = o1;
                action = b1;
            }
            else if (setTp == Setting.SettingType.Future)
            {
                if (os.DayTrade)
                {
                    InfoLog($"策略(補/平)倉檢核-期貨市場更新交易參數: 當沖={os.DayTrade}, 進出場別={orderEType}=>{OrderEType.DayTrade}");
                    orderEType = OrderEType.DayTrade;
                }
                else
                {
                    InfoLog($"策略(補/平)倉檢核-期貨市場更新交易參數: 當沖={os.DayTrade}, 進出場別={orderEType}=>{OrderEType.New}");
                    orderEType = OrderEType.New;
                }
            }
            #endregion

            #region 轉換出單下單
            bool isGroupSymbol = false;
            string actualMasterSymbol = masterSymbol;
            SymbolMod symGrpMod = os.SymbolMod;
            // Starts empty so the length check further down can catch a group that yields no legs.
            OrderSymbolInfo[] orderSymbolInfos = new OrderSymbolInfo[] { };

            //若委託群組為組合商品，則建立相關委託單。
            if (symGrpMod.Modes.ContainsKey(SymbolSettingType.Group) == true)
            {
                isGroupSymbol = true;

                string symbolGroupName = symGrpMod.Modes[SymbolSettingType.Group];
                Setting.SymbolGroup.SymbolGroup symbolGroup = setting.Base.GetSymbolGroup(symbolGroupName);
                // The quantity check comes before the null-group check, so a missing group asked
                // for 2 units is reported as a quantity error.
                if (quantity != 1)
                {
                    string orderReplyMsg = "策略(補/平)倉失敗-組合商品單次交易數量限制為 1";
                    WarningLog(orderReplyMsg);
                    OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                    return;
                }

                if (symbolGroup == null)
                {
                    string orderReplyMsg = $"策略(補/平)倉失敗-未找到組合商品模組 {symbolGroupName}";
                    WarningLog(orderReplyMsg);
                    OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                    return;
                }

                IList<SymbolSetting> symbolSettings = null;
                // The side, after any stock adjustment, picks which leg list of the group is used.
                if (action == BuySell.Sell)
                {
                    symbolSettings = symbolGroup.SellShortSymbolGroup;
                }
                else
                {
                    symbolSettings = symbolGroup.BuySymbolGroup;
                }

                InfoLog($"策略(補/平)倉檢核-組合商品模組: 模組名稱={symbolGroupName}, 下單數量={quantity}");

                List<OrderSymbolInfo> osis = new List<OrderSymbolInfo> { };
                foreach (SymbolSetting ss in symbolSettings)
                {
                    string symbolName = masterSymbol;
                    BuySell buySell;
                    int qty;
                    // The sign of each leg's OrderQuantity sets its side: 3 becomes Buy 3, -2
                    // becomes Sell 2, and 0 becomes Buy 0.
                    if (ss.OrderQuantity >= 0)
                    {
                        buySell = BuySell.Buy;
                        qty = ss.OrderQuantity;
                    }
                    else
                    {
                        buySell = BuySell.Sell;
                        qty = -ss.OrderQuantity;
                    }

                    osis.Add(new OrderSymbolInfo()
                    {
                        SymbolName = symbolName,
                        BS = buySell,
                        MultiplePrice = ss.MultiplePrice,
                        Qty = qty,
                        Market = ss.Market,
                        SymbolMod = ss.SymbolMod
                    });
                }

                orderSymbolInfos = osis.ToArray();
            }
            else
            {
                // A plain symbol must pass the same check the market price type gets elsewhere;
                // the settings in the message are the ones that can make it fail.
                if (
                    CheckNonGroupSymbolOrder(OrderPType.Market, os) == false)
                {
                    string orderReplyMsg = $"策略(補/平)倉失敗-一般商品設定錯誤(不支援 停止限價/洗價-市價):  限價單模式={os.LimitOrder}, 停止單模式={os.StopOrder}, 停止限價單模式={os.StopLimitOrder}";
                    WarningLog(orderReplyMsg);
                    OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                    return;
                }
                actualMasterSymbol = masterSymbol;
                // A plain symbol becomes a single leg with quantity 1 and price multiple 1 on the
                // order's side and market; the real size is carried on the master order.
                orderSymbolInfos = new OrderSymbolInfo[]
                {
                    new OrderSymbolInfo()
                    {
                        SymbolName = actualMasterSymbol,
                        BS = action,
                        MultiplePrice = 1,
                        Qty = 1,
                        Market = os.Market,
                        SymbolMod = symGrpMod
                    }
                };
            }

            // Only the group path can reach this, when the chosen leg list is empty.
            if (orderSymbolInfos.Length == 0)
            {
                string orderReplyMsg = "策略(補/平)倉檢核-無可交易商品";
                WarningLog(orderReplyMsg);
                OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, orderID, "", 0, 0, orderReplyMsg);
                return;
            }

            int orderQuantity = quantity;
            if (tmpMkType == MarketType.TwStock)  //證券市場,要把使用單位切換為"張"
            {
                // For example, 3 becomes 3000 in Quantity, while OrigOrderQty below keeps 3.
                orderQuantity = quantity * 1000;
                InfoLog($"策略(補/平)倉檢核-證券更新數量(*1000) {quantity} => {orderQuantity}");
            }
            #endregion
            #endregion

            #region 建立母單
            // A hand-built market ROD order: TradeID -1, prices 0, no wash and no allowance, so
            // Step 1 always passes it straight to Step 2.
            MasterOrder masterOrder = new MasterOrder();
            masterOrder.IsAutoOrder = false;
            masterOrder.OrderGroupName = orderGroupName;
            masterOrder.TradeID = -1;
            masterOrder.OrderID = orderID;
            masterOrder.Account = account;
            masterOrder.Exchange = "";
            masterOrder.OrderSetting = os;
            masterOrder.DoWash = false;
            bool doAllowance = false;
            masterOrder.DoAllowance = doAllowance;
            masterOrder.MC_SymbolName = masterSymbol;
            masterOrder.Setting = setting;
            masterOrder.Action = action;
            masterOrder.Ptype = OrderPType.Market;
            masterOrder.OriginalPtype = OrderPType.Market;
            masterOrder.Etype = orderEType;
            masterOrder.Tif = TimeInForce.ROD;
            masterOrder.OrigOrderPrice = 0d;
            masterOrder.OrigOrderTriggerPrice = 0d;
            masterOrder.OrderSymbolInfos = orderSymbolInfos;
            masterOrder.SettingType = setTp;
            masterOrder.AccountInfos = accounts;
            masterOrder.Price = 0d;
            masterOrder.TriggerPrice = 0d;
            masterOrder.IsGroupSymbol = isGroupSymbol;
            masterOrder.IsAccountGroup = isAccountGroup;
            masterOrder.Quantity = orderQuantity;
            masterOrder.OrigOrderQty = quantity;
            // The order's log events are routed to this class's loggers; the handlers are attached
            // before RecordLog and later steps use them.
            masterOrder.InfoLog += new MasterOrder.MasterOrderLogEvent(InfoLog);
            masterOrder.WarningLog += new MasterOrder.MasterOrderLogEvent(WarningLog);
            masterOrder.ErrorLog += new MasterOrder.MasterOrderLogEvent(ErrorLog);
            masterOrder.OrderGenerateTime = System.DateTime.Now;
            masterOrder.LinkedStrategyName = strategyName;
            // Marks the master order as coming from this position fix path rather than from a
            // normal strategy signal.
            masterOrder.IsPositionFixMasterOrder = true;

            InfoLog("策略(補/平)倉程序開始：" + masterOrder.ToString());

            SendOrderStep_1(masterOrder);
            #endregion
        }
        #endregion





        /// <summary>
        /// Registers the master order, reports it as accepted, then either sends it now or parks it
        /// in the Washing state until the wash API fires.
        /// </summary>
        private void SendOrderStep_1(MasterOrder masterOrder)
        {
            InfoLog($"下單 Step 1(是否洗價轉送): TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID},限制洗價時段={masterOrder.OrderSetting.WashStartTime}~{masterOrder.OrderSetting.WashEndTime}");
            // The order goes into the full history, the classified lists and the active map; later
            // steps only remove it from _masterOrders, so rejected orders stay in the other two.
            _allMasterOrders[masterOrder.OrderID] = masterOrder;
            InsertDataToClassfiedMasterOrders(masterOrder);
            _masterOrders[masterOrder.OrderID] = masterOrder;            
            masterOrder.State = StrategyMC.MasterOrderState.PreOrder;
            // The placeholder order number marks a reply issued before any broker order number
            // exists.
            OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, PRE_ORDER_ORDERNUMBER_FLAG, masterOrder.Price, masterOrder.TriggerPrice, "下單機-委託成功");
            SendAppOrderMsg(AppOrderStateEnum.Sending, "下單機接受委託", masterOrder, null);
            masterOrder.RecordLog("Step 1");

            // A modify task is queued for every master order, whether it is sent now or washed.
            EnqueueModifyMasterOrderTask(masterOrder);
            if (masterOrder.DoWash == false)
            {
                // Allowance applies only to orders that started as market: they become IOC limit
                // orders with the trigger cleared. The price is left unchanged here.
                if (masterOrder.DoAllowance && masterOrder.OriginalPtype == OrderPType.Market)
                {
                    int allowancePoint = masterOrder.OrderSetting.AllowancePoint;
                    InfoLog($"下單-更新(委託-讓價=>限價單): TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}, 商品名稱={masterOrder.MC_SymbolName}, 買賣別={masterOrder.Action}, 委託單類別={masterOrder.OriginalPtype}=>{OrderPType.Limit}, 時間條件={masterOrder.Tif}=>{TimeInForce.IOC}, 讓價點數={allowancePoint}, 委託價={masterOrder.Price}=>{masterOrder.Price}, 觸發價={masterOrder.TriggerPrice}=>0");
                    masterOrder.Ptype = OrderPType.Limit;
                    masterOrder.Tif = TimeInForce.IOC;
                    masterOrder.TriggerPrice = 0d;
                }
                SendOrderStep_2(masterOrder);
            }
            else
            {
                // While Washing, the order waits for the wash API; UpdateWashStateData and
                // WashApi_OnSubscribeWMState act only on orders in this state.
                masterOrder.State = StrategyMC.MasterOrderState.Washing;

                double dV = 0;
                libKWMApi.EnLimitStop enLimStp = libKWMApi.EnLimitStop.BuyL;
                // A stop or stop-limit order watches its trigger price, and a limit order watches
                // its limit price. Any other type keeps BuyL with a level of 0.
                switch (masterOrder.OriginalPtype)
                {
                    case OrderPType.Stop:
                        enLimStp = masterOrder.Action == BuySell.Buy ? EnLimitStop.BuyM : EnLimitStop.SellM;
                        dV = masterOrder.TriggerPrice;
                        break;

                    case OrderPType.Limit:
                        enLimStp = masterOrder.Action == BuySell.Buy ? EnLimitStop.BuyL: EnLimitStop.SellL;
                        dV = masterOrder.Price;
                        break;

                    case OrderPType.StopLimit:
                        enLimStp = masterOrder.Action == BuySell.Buy ? EnLimitStop.CoverM : EnLimitStop.CoverL;
                        dV = masterOrder.TriggerPrice;
                        break;
                }
                
                masterOrder.RecordLog("洗價作業");
                CommonSetting commonSetting = masterOrder.Setting.Common;

                // The setting is a percentage turned into a fraction, so 2 becomes 0.02; with the
                // check off the range is 0.
                double washPriceRange = commonSetting.CheckWashPriceRange ? commonSetting.WashPriceRange * 0.01d : 0;
                InfoLog($"下單-(洗價作業 {masterOrder.Account}, {masterOrder.MC_SymbolName}): TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID},washPriceRange={washPriceRange}");

                // Qty is cast to int from OrigQty, and Hide follows whether the strategy is off
                // the shelves, so the wash view can hide the row.
                WashParamViewModel washParam = new WashParamViewModel()
                {
                    OrderID = masterOrder.OrderID,
                    Qty = (int)masterOrder.OrigQty,
                    Symbol = masterOrder.MC_SymbolName,
                    Price = dV,
                    PType = masterOrder.OriginalPtype,
                    BuySell = masterOrder.Action,
                    WashDirection = GetWashDirectCharFromType(enLimStp),
                    WashRange = washPriceRange,
                    Hide = masterOrder.IsStrategyOffShelves
                };
                masterOrder.Setting.Base.OnBeginWashOrder(masterOrder.OrderID,washParam);

                // The app wash state starts with no market price; UpdateWashStateData fills it in
                // from later ticks. o_side is 0 for Buy and 1 for anything else.
                _currentWsashStatesForApp[masterOrder.OrderID.ToString()] = new BelveLia.APPJson.WashState_ForApp()
                {
                    idx = washParam.OrderID.ToString(),
                    market = null,
                    o_side = washParam.BuySell == BuySell.Buy ? 0 : 1,
                    o_type = (int)washParam.PType,
                    w_price = (decimal)washParam.Price,
                    symb = washParam.Symbol,
                    hide = masterOrder.IsStrategyOffShelves
                };

                // Wash start and end times are multiplied by 100 before they go to the wash API;
                // for example 900 becomes 90000.
                _washApi.FunSubscribeWM(masterOrder.OrderID, masterOrder.Exchange, masterOrder.MC_SymbolName
                     , enLimStp, dV, washPriceRange, 0, masterOrder.OrderSetting.WashStartTime * 100, masterOrder.OrderSetting.WashEndTime * 100);

                // A second reply is sent in the Washing state, with the same placeholder order
                // number as the first.
                OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, PRE_ORDER_ORDERNUMBER_FLAG, masterOrder.Price, masterOrder.TriggerPrice, "下單機-洗價中");
            }
        }


        /// <summary>
        /// Sets the price multiple from the order's current type, which may be Limit after the
        /// allowance change in Step 1.
        /// </summary>
        private void SendOrderStep_2(MasterOrder masterOrder)
        {
            InfoLog($"下單 Step 2 (依轉出單別處理價格倍數): TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}");
            masterOrder.RecordLog("Step 2");
            // Only limit and stop-limit orders carry a price that gets the configured multiple;
            // market and stop orders use 1.
            if (masterOrder.Ptype == OrderPType.Limit || masterOrder.Ptype == OrderPType.StopLimit)
            {
                masterOrder.MultiplePrice = masterOrder.OrderSetting.MultiplePrice;
            }
            else
            {
                masterOrder.MultiplePrice = 1;
            }
            SendOrderStep_3(masterOrder);
        }

        /// <summary>
        /// Turns the master order into broker orders and sends each one. It goes through the wash
        /// send routine when the order was washed and the normal routine otherwise.
        /// </summary>
        private void SendOrderStep_3(MasterOrder masterOrder)
        {
            InfoLog($"下單 Step 3 (建立券商委託單): TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}");
            masterOrder.RecordLog("Step 3");
            // On failure the order is marked Rejected and taken out of _masterOrders only; it
            // stays in the history and classified lists filled in Step 1.
            if (masterOrder.GenerateOrders(out string err) == false)
            {
                string reply = "建立券商委託單失敗:" + err;
                WarningLog(reply);
                OnOrderReply?.Invoke(StrategyMC.MasterOrderState.Rejected, masterOrder.OrderID, "", masterOrder.Price, masterOrder.TriggerPrice, reply);
                SendAppOrderMsg(AppOrderStateEnum.Rejected, reply, masterOrder, null);
                masterOrder.State = StrategyMC.MasterOrderState.Rejected;
                _masterOrders.Remove(masterOrder.OrderID);
                return;
            }
            masterOrder.InsertDetailLog();
            masterOrder.State = StrategyMC.MasterOrderState.Sending;
            // Quantity is rebuilt from the generated broker orders, so it ends up as their total;
            // two orders of 2000 each give 4000.
            masterOrder.Quantity = 0;
            foreach (BaseBroker.Order order in masterOrder.Orders)
            {
                masterOrder.Quantity += order.O_Quantity;
                Func<BaseBroker.Order, string> sendOrderAction;

                // With PreDeal on, Step 4 runs once for each broker order, before that order is
                // sent.
                if (masterOrder.OrderSetting.PreDeal)
                {
                    SendOrderStep_4(masterOrder);
                }
                switch (masterOrder.DoWash)
                {
                    case true:
                        sendOrderAction = order.Broker.SendOrderfromWashingprice;
                        break;

                    case false:
                    default:
                        sendOrderAction = order.Broker.SendOrder;
                        break;
                }

                string s = $"送單({order.Broker.BrokerDesc})-TreadeID={order.TradeID}, OrderID={order.OrderID}, RegID={order.RegID}, Account=[{order.AccRec.ToString()}], Symbol={order.Symbol.O_Code}, Price={order.O_Price}, TriggerPrice={order.O_TriggerPrice}, Qty={order.O_Quantity}, PType={masterOrder.Ptype}, Etype={masterOrder.Etype}, TIF={masterOrder.Tif}";
                InfoLog(s);

                sendOrderAction(order);
            }

            // Set after the loop, so it records when the last broker order went out, not the
            // first.
            masterOrder.FirstSendTime = DateTime.Now;
            masterOrder.AutoMarketChanged = false;
        }

        /// <summary>
        /// With PreDeal on, the order is reported dealt at its own price once the broker accepts
        /// it; the app is told before the broker order goes out.
        /// </summary>
        private void SendOrderStep_4(MasterOrder masterOrder)
        {
            InfoLog($"下單 Step 4 (委託價回報成交): TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}");
            masterOrder.RecordLog("Step 4");
            SendAppOrderMsg(AppOrderStateEnum.Sending, "委託價回報成交", masterOrder, null, null, true);
        }

        #region QuoteApi OnReceive
        /// <summary>
        /// Raised by subscribers to start and stop quotes used for washing; neither event is raised
        /// in this code.
        /// </summary>
        public event WashSubscribeQuotation OnWashSubscribeQuotation;
        public event WashSubscribeQuotation OnWashUnsubscribeQuotation;

        /// <summary>
        /// Takes one tick, queues it for the wash state update, records it in the mock quote store
        /// and feeds it to the wash API. The return value is the wash API's result, or false for a
        /// bad price.
        /// </summary>
        public bool QuoteApi_OnReceive(string exch, string symbol, int tickDate, int tickTime, double tickPrice)
        {
            // This exchange code is renamed before every use below, so the mock quote store and
            // the wash API both see the new name.
            if (exch == "TWSE")
            {
                exch = "TAISE";
            }
            // A price of 0 or NaN is logged and dropped before any queue or API sees it.
            switch (tickPrice)
            {
                case 0:
                case double nan when double.IsNaN(nan):
                    WarningLog($"洗價行情不應為 0: 交易所={exch}, 商品={symbol}, Date={tickDate}, Time={tickTime}, Price={tickPrice}");
                    return false;
            }

            // The wash state update runs off the queue rather than on this caller's thread.
            _updateWashPoolDataJob.Enqueue(new Tuple<string, double>(symbol, tickPrice));
            
            AlriNex.MockQuote.GetInstance().InsertQuote(symbol, exch, (decimal)tickPrice);
            
            return _washApi.FunTickInsert(exch, symbol, tickDate, tickTime, tickPrice);
        }

        #endregion
        /// <summary>
        /// Runs from the queue for each tick and copies the tick price into every washing master
        /// order on that symbol. Errors are logged and not rethrown.
        /// </summary>
        private void UpdateWashStateData(Tuple<string, double> data)
        {
            string symbol = data.Item1;
            double mktPrice = data.Item2;

            try
            {
                // Takes _washFormLocker before _masterOrders.Lock; any other code that holds both
                // must take them in this same order or the two can deadlock.
                lock (_washFormLocker)
                {
                    lock (_masterOrders.Lock)
                    {
                        foreach (var kv in _masterOrders)
                        {
                            MasterOrder masterOrder = kv.Value;
                            // Orders on another symbol, or not in Washing, are skipped, so a sent
                            // or rejected order gets no more wash updates.
                            if (!(masterOrder.MC_SymbolName == symbol && masterOrder.State == Core.MCOrderInterface.MasterOrderState.Washing))
                            {
                                continue;
                            }
                            //記錄行情被用來洗價
                            masterOrder.Setting.Base.OnWashPriceRecieve?.Invoke(masterOrder.OrderID, mktPrice); //GUI

                            // The app entry is rebuilt with the new market price and the current
                            // hide flag; all other fields are copied over. Orders with no entry
                            // are left without one.
                            if (this._currentWsashStatesForApp.ContainsKey(masterOrder.OrderID.ToString()))
                            {
                                var oldValue = this._currentWsashStatesForApp[masterOrder.OrderID.ToString()];
                                this._currentWsashStatesForApp[masterOrder.OrderID.ToString()] = new BelveLia.APPJson.WashState_ForApp()
                                {
                                    idx = oldValue.idx,
                                    market = (decimal)mktPrice,
                                    o_side = oldValue.o_side,
                                    o_type = oldValue.o_type,
                                    symb = oldValue.symb,
                                    w_price = oldValue.w_price,
                                    hide = masterOrder.IsStrategyOffShelves
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WarningLog("洗價資訊更新失敗 原因:" + e.Message + "|" + e.GetSimplifiedStackTrace());
            }
        }
        #region API
        /// <summary>
        /// Passes the wash API trace text to the wash log.
        /// </summary>
        private void WashApi_OnTraceLog(string cMsg)
        {
            WashInfoLog(cMsg);
        }
        /// <summary>
        /// Handles a wash subscription state for a washing order, under _brokerReplyLocker. State 1
        /// counts as success; for an order not being modified, success needs no action here.
        /// </summary>
        private void WashApi_OnSubscribeWMState(int iOrderId, string symbol, int iADM, int iState)
        {
            MasterOrder masterOrder;
            lock (_brokerReplyLocker)
            {
                // Unknown IDs and orders no longer in Washing are ignored, so a late callback
                // after sending or rejection does nothing.
                if (_masterOrders.TryGetValue(iOrderId, out masterOrder) && masterOrder.State == StrategyMC.MasterOrderState.Washing)
                {
                    // A failed wash with no modification pending ends the order: it is marked
                    // Rejected, removed from the active map, the GUI and app wash rows are
                    // cleared, and a reply is raised.
                    if (!masterOrder.ModifyingData.HasValue && iState != 1)
                    {
                        InfoLog($"洗價失敗: TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}, Symbol={symbol}, State={iState}");

                        masterOrder.State = StrategyMC.MasterOrderState.Rejected;
                        _masterOrders.Remove(iOrderId);
                        masterOrder.Setting.Base.OnCancelWashOrder(iOrderId);
                        
                        if (_currentWsashStatesForApp.ContainsKey(iOrderId.ToString()))
                        {
                            _currentWsashStatesForApp.Remove(iOrderId.ToString());
                        }

                        OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, "", masterOrder.Price, masterOrder.TriggerPrice, $"wash price fail, tradeID[{iOrderId}], symbol[{symbol}], state[{iState}]");
                        return;
                    }
                    // A failure during a modification keeps the order washing with its old values;
                    // the pending data is dropped and the UI thread is told the change failed,
                    // with the old price, trigger and quantity.
                    if (masterOrder.ModifyingData.HasValue && (iState != 1))
                    {
                        InfoLog($"洗價改單發生問題:資料退回 TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}, Symbol={symbol}, State={iState}");
                        masterOrder.ModifyingData = null;
                        _ui_Control.BeginInvoke(new Action(delegate
                        {
                            OnModifyOrderFailed?.Invoke(masterOrder.OrderID, masterOrder.Price, masterOrder.TriggerPrice, masterOrder.Quantity);
                        }));
                        return;
                    }
                    // Success during a modification means the old wash order was removed, so the
                    // order is sent again with the modified data.
                    if(masterOrder.ModifyingData.HasValue && iState == 1)
                    {
                        InfoLog($"洗價改單-刪單成功，送新單 TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}, Symbol={symbol}, State={iState}");
                        ModifyResend(masterOrder);
                    }
                }
            }
        }
        #endregion

    }
}
