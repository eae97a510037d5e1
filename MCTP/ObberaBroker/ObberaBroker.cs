/*
 * Connects trading accounts to a broker's order control (AxObberaOrd) and sends and cancels
 * domestic futures/options and overseas futures orders through it. It also turns the control's
 * asynchronous callbacks into ReplyWork items for _orderPool. Init must run first: it creates the
 * control, wires every event handler and loads the overseas price-fraction table from
 * ObberaRfProd.xml into RfProdList. Orders whose symbol market is NightFuture use the Rf calls and
 * events, and all others use the domestic ones. A send is registered in the pool under the
 * control's work id; acks match on that id and later order and fill reports on oseq_No, and the
 * Process overrides apply a matched reply to its Order and raise OnOrderReply or OnDealReply.
 * Inventory and open-order queries parse pipe-separated KEY=VALUE rows through spliteKeyValue.
 */
using AxTalreVia;
using Core.BaseBroker;
using Core.BaseBroker.Attributes;
using ExtLib.Enum;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ObberaBroker
{
    [ObberaLogUpload()]
    [Description("元大期貨")]
    [DefaultBrokerConnectFile("元大期貨")]
    public class ObberaBroker : BaseBroker
    {
        public const String BROKER_NAME = "元大期貨";
        public override String BrokerID => "YT";
        public override String ArkOrdID => "ORDER_YT";

        /// <summary>
        /// The order control is null until Init, so every connect, send, cancel and query call
        /// depends on Init having run first.
        /// </summary>
        AxObberaOrd ocx;

        /// <summary>
        /// Resolved once per instance at construction, beside the executable; only
        /// LoadRfProductDenAndJump reads it.
        /// </summary>
        private string PriceFilePath = Path.Combine(Application.StartupPath, "ObberaRfProd.xml");
        /// <summary>
        /// Per-symbol denominator and tick settings keyed by SymbolID, one entry per key. It is
        /// filled in Init and read by GetRFPrice when overseas prices are converted.
        /// </summary>
        private SortedList<string, RfPiceDen> RfProdList = new SortedList<string, RfPiceDen>();

        public ObberaBroker()
        {
        }

        /// <summary>
        /// Handlers are attached before the price table is loaded and before any connect, so no
        /// callback from the control arrives unhandled. The XML table is read only here, so edits
        /// to it take effect on the next Init.
        /// </summary>
        public override void Init(String title)
        {
            ocx = new AxObberaOrd();
            ocx.OnLogonS += Ocx_OnLogonS;
            ocx.OnOrdResult += Ocx_OnOrdResult;
            ocx.OnOrdRptF += Ocx_OnOrdRptF;
            ocx.OnOrdMatF += Ocx_OnOrdMatF;
            ocx.OnRfOrdResult += Ocx_OnRfOrdResult;
            ocx.OnRfOrdRptRF += Ocx_OnRfOrdRptRF;
            ocx.OnRfOrdMatRF += Ocx_OnRfOrdMatRF;
            ocx.OnReportQuery += ocx_OnReportQuery;
            ocx.OnRfReportQuery += ocx_OnRfReportQuery;
            ocx.OnUserDefinsFuncResult += ocx_OnUserDefineFuncResult;
            ocx.SetWaitOrdResult(0);

            LoadRfProductDenAndJump();
        }

        /// <summary>
        /// doSendOrder and doCancelOrder cast to ObberaOrder and reject any other Order type, so
        /// orders for this broker have to be built here.
        /// </summary>
        public override Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log)
        {
            return new ObberaOrder(acc, symb, pri, qty, ptype, etype, tif, log);
        }

        #region 連線

        /// <summary>
        /// ConnectHost must be "host:port". Any other number of colon-separated parts returns false
        /// without calling the control or changing state. A non-numeric port makes int.Parse throw,
        /// which the catch reports as Error. ConnectID is passed as the login id. A negative status
        /// is a failure. A true result only means the request was accepted, because the Connected
        /// state is set later in Ocx_OnLogonS.
        /// </summary>
        protected override bool doConnect(IBrokerConnectParam cParam)
        {
            Int32 status;
            var host = cParam.ConnectHost;
            var ip = cParam.ConnectID;
            var pass = cParam.ConnectPwd;
            InfoLog($"連線參數:ConnectHost=" + cParam.ConnectHost + ",Param_1=" + cParam.ConnectParam_1 + ",Param_2=" + cParam.ConnectParam_2);
            var split = host.Split(':');
            if (split.Length != 2) return false;
            try
            {
                string ipAddr = split[0];
                int port = int.Parse(split[1]);
                if ((status = ocx.SetFutOrdConnection(ip, pass, ipAddr, port)) < 0)
                {
                    doConnectionState(StateFlag.Error, "連線失敗");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorLog("host param err, host = " + host + ", msg = " + e.Message);
                doConnectionState(StateFlag.Error, "連線失敗 (" + e.Message + ")");
                return false;
            }
        }

        protected override void doDisconnect()
        {
            ocx.DoLogout();
            doConnectionState(StateFlag.Disconnected, "中斷連線");
        }

        private void Ocx_OnLogonS(Object sender, _DObberaOrdEvents_OnLogonSEvent e)
        {
            if (e.tLinkStatus == (int)LinkStatus.lsLogonOK)
            {
                // On a successful logon, accList holds ';'-separated account ids, and each one is
                // resolved through AccRec.FetchAccRec.
                string[] split = e.accList.Split(';');
                foreach (var id in split)
                {
                    var accRec = AccRec.FetchAccRec(id);
                    // Accounts that trade the Future market are also given TaiwanOption, so
                    // options orders can use the same account.
                    if (accRec.AccMarket.IsContain(AccMarket.Future))
                        accRec.AccMarket |= AccMarket.TaiwanOption;
                    // Only accounts that GetAccRec does not report as already held are stamped
                    // with ConnectID and added, so a repeated logon does not duplicate them.
                    if (!_AccRecs.GetAccRec(ref accRec)) {
                        accRec.ID = ConnectID;
                        _AccRecs.Add(accRec);
                    }
                }

                // The account list is published before Connected is reported; the message is empty
                // when at least one account is held and a no-account text otherwise.
                OnCanTradeAccList?.Invoke(_AccRecs, _AccRecs.Count > 0 ? "" : "無可用帳號");

                doConnectionState(StateFlag.Connected, "連線成功");
                return;
            }
            StateFlag flag = StateFlag.AccError;
            // Only a broken or failed link counts as Error. Any other status that is not
            // lsLogonOK, such as a password error, is reported as AccError.
            if (e.tLinkStatus == (int)LinkStatus.lsLinkBroken ||
                e.tLinkStatus == (int)LinkStatus.lsLinkFail)
                flag = StateFlag.Error;
            else
                flag = StateFlag.AccError;

            // The status is cast to LinkStatus for the message, so known values print by name and
            // any other integer prints as its number.
            doConnectionState(flag, $"連線失敗{(LinkStatus)e.tLinkStatus}: {e.accList}");
        }
        #endregion 連線

        #region 下單

        /// <summary>
        /// Appended to the preset failure text in SendTwFutureOrder, which is returned when the
        /// price type has no domestic mapping.
        /// </summary>
        const string MSG_FUTURE_NO_ORD_TYPE = "不支援停止單";

        protected override bool doSendOrder(Order order)
        {
            // A failed cast is answered with Rejected for the full quantity, and the control is
            // never called.
            ObberaOrder border = order as ObberaOrder;
            if (border == null)
            {
                OnOrderReply?.Invoke(OrderReplyFlag.Rejected, order, "下單參數異常", order.O_Quantity);
                return false;
            }

            // NightFuture (overseas futures) goes through the Rf API. Everything else is sent as a domestic
            // futures or options order.
            if (border.Symbol.Market == MarketType.NightFuture)
                return SendOverseaOrder(border);
            return SendTwFutureOrder(border);
        }

        private bool SendTwFutureOrder(ObberaOrder border)
        {
            // Used as the result when the control is not called. priType stays empty for any price
            // type other than Market or Limit, and then this string is parsed as if it had been
            // returned, giving return code 99999999 and the unsupported-type text as the message.
            string result = "|99999999|台灣期權" + MSG_FUTURE_NO_ORD_TYPE;
            string fCode = "01";
            string commodityType = "";
            // A single-leg order (no second side) maps Index and Stk to "0" and Finance to "1",
            // and any other category leaves it empty. An order with a second side is always sent
            // as "4".
            if (border.O_Side2 == OrderSide.SideLost)
            {
                switch (border.Symbol.Cate)
                {
                    case CommodityCategory.Index:
                    case CommodityCategory.Stk:
                        commodityType = "0";
                        break;
                    case CommodityCategory.Finance:
                        commodityType = "1";
                        break;
                }
            }
            else
            {
                commodityType = "4";
            }

            //分公司代號
            string branchID = border.AccRec.BranchNo;
            //帳號
            string acNo = border.AccRec.AccNo;
            //子帳號
            string subAcNo = border.AccRec.SubNo;
            //委託書號
            string ordNo = border.OrderNo;
            //B/S column 1
            string bSCode = (border.O_Side1 == OrderSide.Buy) ? "B" : "S";
            //期貨/選擇權代號
            string futNo = border.Symbol.O_Code;
            //委託價, for column 1
            string pri1 = (border.O_PType == OrderPType.Market) ? "" : border.O_Price.ToString();
            //委託量, for column 1
            string qty1 = border.O_Quantity.ToString();

            //新/平倉 column 1
            string offSet = " ";
            // Auto gives "2" and New gives "1"; any other entry type keeps the single space.
            if (border.O_EType == OrderEType.Auto)
                //自動
                offSet = "2";
            else if (border.O_EType == OrderEType.New)
                //新倉
                offSet = "1";

            string priType = String.Empty;
            string ordCond = "R";

            // Market orders go as "M" with condition "I" and an empty price. Limit orders go as
            // "L" and keep condition "R".
            switch (border.O_PType)
            {
                case OrderPType.Market:
                    priType = "M";
                    ordCond = "I";  //IOC
                    break;
                case OrderPType.Limit:
                    priType = "L";
                    break;
            }
            // For single-leg orders the second side stays empty; O_Code2 is passed as it is either
            // way.
            string bSCode2 = String.Empty;
            if (border.O_Side2 == OrderSide.Buy)
                bSCode2 = "B";
            else if (border.O_Side2 == OrderSide.Sell)
                bSCode2 = "S";

            string futNo2 = border.Symbol.O_Code2;

            if (priType != String.Empty)
            {
                InfoLog($"送單: fCode={fCode}, commodityType={commodityType}, branchID={branchID}, acNo={acNo}, subAcNo={subAcNo}, ordNo={ordNo}, bSCode={bSCode}, futNo={futNo}, pri1={pri1}, qty1={qty1}, offSet={offSet}, priType={priType}, ordCond={ordCond}, bSCode2={bSCode2}, futNo2={futNo2}");
                result = ocx.SendOrderF(fCode, commodityType, branchID, acNo, subAcNo, ordNo, bSCode, futNo, pri1, qty1, offSet, priType, ordCond, bSCode2, futNo2);
                InfoLog($"內期送單 Result={result}");
            }

            // Success needs a result with at least three pipe fields and a success return code.
            // Otherwise the order gets SendFailed for its full quantity and is not put in the
            // pool.
            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(result);
            if (!rObj.ParsedSuccess || rObj.BrokerResultCode != BrokerResultCode.Success)
            {
                //送單失敗
                OnOrderReply?.Invoke(OrderReplyFlag.SendFailed, border, $"送單失敗: TradeID={border.TradeID}, OrderID={border.OrderID}, Msg={result}", border.O_Quantity);
                return false;
            }

            // The work id parsed from the "id=" first field is stored on the order and used as its
            // pool key. Ocx_OnOrdResult builds its ack from the same e.iD as a string, which is
            // how the ack finds this order.
            int axWorkID = rObj.AxWorkID;
            border.AxWorkID = axWorkID;
            _orderPool.OnOrderSend(border.AxWorkID.ToString(), border);
            return true;
        }

        private bool SendOverseaOrder(ObberaOrder border)
        {
            var accRec = border.AccRec;
            string result = "";
            string fCode = "01";
            // Finance maps to options ("O"); every other category maps to futures ("F").
            string orderMarket = (border.Symbol.Cate == CommodityCategory.Finance) ? "O" : "F";    //O:海外選擇權 F:海外期貨
            //分公司代號
            string branchID = accRec.BranchNo;
            //帳號
            string acNo = accRec.AccNo;
            //子帳號
            string subAcNo = accRec.SubNo;
            //委託書號
            string ordNo = border.OrderNo;
            //B/S column 1
            string bSCode = (border.O_Side1 == OrderSide.Buy) ? "B" : "S";

            //期貨/選擇權代號
            string futNo = $"{border.Symbol.SymbolID}{ border.Symbol.YYYYMM % 10000:D4}";

            //1：ROD；2：IOC；4：FOK；8：MOC
            //01 限價單（Limit）
            //02 市價單（Market）
            //04 停損單（Stop）
            //08 停損限價單（Stop Limit）
            //18 限價MOC單（Limit MOC）
            //34 限價IOC單（Limit IOC）
            //74 停損FOK單（Stop FOK）
            //94 停損市價單（Stop Market）
            //98 停損市價MOC單（Stop Market MOC）
            string priceType = "1";
            string pri1 = String.Empty;
            string pri2 = String.Empty;
            // Market orders send both prices empty. Priced types send only the GetRFPrice output,
            // which for symbols missing from RfProdList is the plain ToString of the price.
            switch (border.O_PType)
            {
                case OrderPType.Limit:
                    priceType = "1";
                    // Limit price goes in pri1 and the trigger in pri2. Both are converted to the
                    // broker's fraction form through ObberaRfProd.xml.
                    GetRFPrice(border.Symbol.SymbolID, border.O_Price.ToString(), border.O_Price, out pri1);
                    break;
                case OrderPType.Market:
                    priceType = "2";
                    break;
                case OrderPType.Stop:
                    priceType = "4";
                    // The trigger is converted from O_TriggerPrice, both as the string and as the
                    // numeric value.
                    GetRFPrice(border.Symbol.SymbolID, border.O_TriggerPrice.ToString(), border.O_TriggerPrice, out pri2);
                    break;
                case OrderPType.StopLimit:
                    priceType = "8";
                    GetRFPrice(border.Symbol.SymbolID, border.O_Price.ToString(), border.O_Price, out pri1);
                    GetRFPrice(border.Symbol.SymbolID, border.O_TriggerPrice.ToString(), border.O_TriggerPrice, out pri2);
                    break;
            }

            // Unlike the domestic path, the control is called for every price type here; a type
            // not in the switch goes out with price type "1" and empty prices.
            string qty = border.O_Quantity.ToString();

            //新/平倉 column 1
            string offSet = " ";
            if (border.O_EType == OrderEType.Auto)
                //自動
                offSet = "2";
            else if (border.O_EType == OrderEType.New)
                //新倉
                offSet = "1";

            InfoLog($"外期送單: fCode={fCode}, orderMarket={orderMarket}, branchID={branchID}, acNo={acNo}, subAcNo={subAcNo}, ordNo={ordNo}, bSCode={bSCode}, futNo={futNo}, priceType={priceType}, pri1={pri1}, pri2={pri2}, qty={qty}, offSet={offSet}");

            result = ocx.RfSendOrder(fCode, orderMarket, branchID, acNo, subAcNo, ordNo, bSCode, futNo, priceType, pri1, pri2, qty, offSet);
            InfoLog($"送單 Result={result}");

            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(result);
            if (!rObj.ParsedSuccess || rObj.BrokerResultCode != BrokerResultCode.Success)
            {
                //送單失敗
                OnOrderReply?.Invoke(OrderReplyFlag.SendFailed, border, $"送單失敗: TradeID={border.TradeID}, OrderID={border.OrderID}, Msg={result}", border.O_Quantity);
                return false;
            }

            int axWorkID = rObj.AxWorkID;
            border.AxWorkID = axWorkID;
            _orderPool.OnOrderSend(border.AxWorkID.ToString(), border);
            return true;
        }

        /// <summary>
        /// Cancels use fCode "03" through the same RfSendOrder call. Prices are passed as plain
        /// ToString values without the fraction conversion used when sending, and offSet is always
        /// a single space.
        /// </summary>
        protected bool CancelOverseaOrder(ObberaOrder border)
        {
            var accRec = border.AccRec;
            string result = "";
            string fCode = "03";
            string orderMarket = (border.Symbol.Cate == CommodityCategory.Finance) ? "O" : "F";    //O:海外選擇權 F:海外期貨
            //分公司代號
            string branchID = accRec.BranchNo;
            //帳號
            string acNo = accRec.AccNo;
            //子帳號
            string subAcNo = accRec.SubNo;
            //委託書號
            string ordNo = border.OrderNo;
            //B/S column 1
            string bSCode = (border.O_Side1 == OrderSide.Buy) ? "B" : "S";

            //期貨/選擇權代號
            string futNo = $"{border.Symbol.SymbolID}{border.Symbol.YYYYMM % 10000:D4}";

            //1：ROD；2：IOC；4：FOK；8：MOC
            //01 限價單（Limit）
            //02 市價單（Market）
            //04 停損單（Stop）
            //08 停損限價單（Stop Limit）
            //18 限價MOC單（Limit MOC）
            //34 限價IOC單（Limit IOC）
            //74 停損FOK單（Stop FOK）
            //94 停損市價單（Stop Market）
            //98 停損市價MOC單（Stop Market MOC）
            string priceType = "1";
            string pri1 = String.Empty;
            string pri2 = String.Empty;
            switch (border.O_PType)
            {
                case OrderPType.Limit:
                    priceType = "1";
                    pri1 = border.O_Price.ToString();
                    break;
                case OrderPType.Market:
                    priceType = "2";
                    break;
                case OrderPType.Stop:
                    priceType = "4";
                    pri2 = border.O_TriggerPrice.ToString();
                    break;
                case OrderPType.StopLimit:
                    priceType = "8";
                    pri1 = border.O_Price.ToString();
                    pri2 = border.O_TriggerPrice.ToString();
                    break;
            }

            string qty = border.O_Quantity.ToString();

            //新/平倉 column 1
            string offSet = " ";

            InfoLog($"外期刪單: fCode={fCode}, orderMarket={orderMarket}, branchID={branchID}, acNo={acNo}, subAcNo={subAcNo}, ordNo={ordNo}, bSCode={bSCode}, futNo={futNo}, priceType={priceType}, pri1={pri1}, pri2={pri2}, qty={qty}, offSet={offSet}");

            result = ocx.RfSendOrder(fCode, orderMarket, branchID, acNo, subAcNo, ordNo, bSCode, futNo, priceType, pri1, pri2, qty, offSet);
            InfoLog($"外期刪單 Result={result}");

            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(result);
            if (!rObj.ParsedSuccess || rObj.BrokerResultCode != BrokerResultCode.Success)
            {
                //送單失敗
                OnOrderReply?.Invoke(OrderReplyFlag.ModifyFail, border, $"外期刪單: TradeID={border.TradeID}, OrderID={border.OrderID}, Msg={result}", 0);
                return false;
            }

            // The pool is told under the AxWorkID stored at send time; the id in this cancel
            // call's result is not kept.
            _orderPool.OnOrderCancel(border.AxWorkID.ToString(), border);
            return true;
        }

        /// <summary>
        /// Uses the same field mapping as SendTwFutureOrder, with fCode "03". The price is the
        /// original O_Price even for Market orders, and the control is called for every price type,
        /// whereas a send skips the call when priType is empty.
        /// </summary>
        protected bool CancelTwFutureOrder(ObberaOrder order)
        {
            string result = "";
            //01 下單 02 換單 03 刪單 04 當法人平盤單
            string fCode = "03";
            //商品類別
            string commodityType = "";
            if (order.O_Side2 == OrderSide.SideLost)
            {
                switch (order.Symbol.Cate)
                {
                    case CommodityCategory.Index:
                    case CommodityCategory.Stk:
                        commodityType = "0";
                        break;
                    case CommodityCategory.Finance:
                        commodityType = "1";
                        break;
                }
            }
            else
            {
                commodityType = "4";
            }
            //分公司代號
            string branchID = order.AccRec.BranchNo;
            //帳號
            string acNo = order.AccRec.AccNo;
            //子帳號
            string subAcNo = order.AccRec.SubNo;
            //委託書號
            string ordNo = order.OrderNo;
            //B/S column 1
            string bSCode = (order.O_Side1 == OrderSide.Buy) ? "B" : "S";
            //期貨/選擇權代號
            string futNo = order.Symbol.O_Code;
            //再刪單時，用原始的委託價, for column 1
            string pri1 = order.O_Price.ToString();
            //刪量, for column 1
            string qty1 = order.O_Quantity.ToString();

            //新/平倉 column 1
            //刪單的時候須帶入，帶入方式為：新倉=1，平倉=2，自動=2。
            string offSet = " ";
            if (order.O_EType == OrderEType.Auto)
                //自動
                offSet = "2";
            else if (order.O_EType == OrderEType.New)
                //新倉
                offSet = "1";

            string priType = String.Empty;
            string ordCond = "R";

            switch (order.O_PType)
            {
                case OrderPType.Market:
                    priType = "M";
                    ordCond = "I";  //IOC
                    break;
                case OrderPType.Limit:
                    priType = "L";
                    break;
            }

            string bSCode2 = String.Empty;
            if (order.O_Side2 == OrderSide.Buy)
                bSCode2 = "B";
            else if (order.O_Side2 == OrderSide.Sell)
                bSCode2 = "S";

            string futNo2 = order.Symbol.O_Code2;

            InfoLog($"刪單: fCode={fCode}, commodityType={commodityType}, branchID={branchID}, acNo={acNo}, subAcNo={subAcNo}, ordNo={ordNo}, bSCode={bSCode}, futNo={futNo}, pri1={pri1}, qty1={qty1}, offSet={offSet}, priType={priType}, ordCond={ordCond}, bSCode2={bSCode2}, futNo2={futNo2}");

            result = ocx.SendOrderF(fCode, commodityType, branchID, acNo, subAcNo, ordNo, bSCode, futNo, pri1, qty1, offSet, priType, ordCond, bSCode2, futNo2);
            InfoLog($"刪單 Result={result}");

            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(result);
            if (!rObj.ParsedSuccess || rObj.BrokerResultCode != BrokerResultCode.Success)
            {
                //送單失敗
                OnOrderReply?.Invoke(OrderReplyFlag.ModifyFail, order, $"刪單失敗: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={result}", 0);
                return false;
            }

            _orderPool.OnOrderCancel(order.AxWorkID.ToString(), order);
            return true;
        }

        protected override bool doCancelOrder(Order order)
        {
            ObberaOrder border = order as ObberaOrder;
            if (border == null)
            {
                OnOrderReply?.Invoke(OrderReplyFlag.ModifyFail, order, "下單參數異常", 0);
                return false;
            }

            // Uses the same market split as doSendOrder, so a cancel goes through the same API
            // that sent the order.
            if (border.Symbol.Market == MarketType.NightFuture)
                return CancelOverseaOrder(border);
            return CancelTwFutureOrder(border);
        }

        #endregion
        #region 內期下單回報
        /// <summary>
        /// Ack for a domestic send, matched by e.iD, the work id returned at send. On success the
        /// first pipe field of e.result becomes the report key, but only when it is longer than
        /// three characters and lacks the "id=" prefix; otherwise the key is null.
        /// </summary>
        private void Ocx_OnOrdResult(object sender, _DObberaOrdEvents_OnOrdResultEvent e)
        {
            InfoLog($"內期下單回報(ack) ({e.iD}, {e.result})");

            int axWorkID = e.iD;
            ReplyWork ackWork;
            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(e.result);
            if (rObj.ParsedSuccess && rObj.BrokerResultCode == BrokerResultCode.Success)
            {
                string newLoginKey = rObj.OrdKey;
                ackWork = ReplyWork.BuildSendOKReply(axWorkID.ToString(), newLoginKey, rObj.Message, e);
            }
            else
            {
                ackWork = ReplyWork.BuildSendFailedReply(axWorkID.ToString(), "", rObj.Message, e);
            }

            _orderPool.SendWork(ackWork);
        }

        private void Ocx_OnOrdRptF(object sender, _DObberaOrdEvents_OnOrdRptFEvent e)
        {
            // Trimming first means a whitespace-only err_Msg also falls back to ts_Msg.
            e.err_Msg = e.err_Msg.Trim();
            if (String.IsNullOrEmpty(e.err_Msg))
                e.err_Msg = e.ts_Msg;
            InfoLog($"內期委託回報: omkt={e.omkt}, mktt={e.mktt}, cmbf={e.cmbf}, statusc={e.statusc}, ts_Code={e.ts_Code}, ts_Msg={e.ts_Msg}, bhno={e.bhno}, acNo={e.acNo}, symb={e.symb}, " +
                $"scnam={e.scnam}, o_Kind={e.o_Kind}, o_Type={e.o_Type}, buys={e.buys}, o_Prc={e.o_Prc}, o_Qty={e.o_Qty}, work_Qty={e.work_Qty}, kill_Qty={e.kill_Qty}, deal_Qty={e.deal_Qty}, " +
                $"order_No={e.order_No}, t_Date={e.t_Date}, o_Date={e.o_Date}, o_Time={e.o_Time}, o_Src={e.o_Src}, o_Lin={e.o_Lin}, oseq_No={e.oseq_No}, err_Code={e.err_Code}, err_Msg={e.err_Msg}, r_Time={e.r_Time}, d_Flag={e.d_Flag}");
            // Reports are keyed by oseq_No.
            string ordKey = e.oseq_No;

            ReplyWork reply;
            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(ordKey, e.err_Code, e.err_Msg);
            // A kill_Qty that parses above zero marks a cancel report, judged as success or
            // failure by err_Code. An unparsable or zero kill_Qty makes it an order accept or
            // reject. ParseReturnCode treats an empty err_Code as success, so a report without an
            // error code is an accept.
            if (Int32.TryParse(e.kill_Qty, out int kQ) && kQ > 0)
            {
                if (rObj.BrokerResultCode == BrokerResultCode.Success)
                    reply = ReplyWork.BuildCancelOKReply(ordKey, 0, 0, rObj.Message, e);
                else
                    reply = ReplyWork.BuildCancelFailedReply(ordKey, rObj.Message, e);
            }
            else if (rObj.BrokerResultCode == BrokerResultCode.Success)
            {
                reply = ReplyWork.BuildOrderOKReply(ordKey, ordKey, e.order_No, rObj.Message, e);
            }
            else
            {
                reply = ReplyWork.BuildOrderFailedReply(ordKey, ordKey, e.order_No, rObj.Message, e);
            }
            _orderPool.SendWork(reply);
        }

        private void Ocx_OnOrdMatF(object sender, _DObberaOrdEvents_OnOrdMatFEvent e)
        {
            InfoLog($"內期成交回報: omkt={e.omkt}, buys={e.buys}, cmbf={e.cmbf}, bhno={e.bhno}, acNo={e.acNo}, suba={e.suba}, " +
                $"symb={e.symb}, scnam={e.scnam}, o_Kind={e.o_Kind}, s_Buys={e.s_Buys}, o_Prc={e.o_Prc}, a_Prc={e.a_Prc}, o_Qty={e.o_Qty}, deal_Qty={e.deal_Qty}, t_Date={e.t_Date}, d_Time={e.d_Time}, order_No={e.order_No}, o_Src={e.o_Src}, o_Lin={e.o_Lin}, oseq_No={e.oseq_No}");

            // A fill needs deal_Qty to parse as an integer and a_Prc as a double. Otherwise it is
            // only logged as a warning and dropped, with no reply queued.
            if (Int32.TryParse(e.deal_Qty, out int qty) &&
                Double.TryParse(e.a_Prc, out double dprice))
            {
                string key = e.oseq_No;
                // The deal time is t_Date followed by d_Time, which ProcessDealReply parses as
                // yyyyMMddHHmmss.
                string dtime = e.t_Date + e.d_Time;
                ReplyWork deal = ReplyWork.BuildDealReply(key, qty, dprice, dtime, "", e);
                _orderPool.SendWork(deal);
            }
            else
            {
                WarnLog("錯誤的成交回報");
            }
        }

        /// <summary>
        /// Same handling as Ocx_OnOrdResult, for acks of overseas sends.
        /// </summary>
        private void Ocx_OnRfOrdResult(object sender, _DObberaOrdEvents_OnRfOrdResultEvent e)
        {
            InfoLog($"外期下單回報(ack) ({e.iD}, {e.result})");

            int axWorkID = e.iD;
            ReplyWork ackWork;
            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(e.result);
            if (rObj.ParsedSuccess && rObj.BrokerResultCode == BrokerResultCode.Success)
            {
                string newLoginKey = rObj.OrdKey;
                ackWork = ReplyWork.BuildSendOKReply(axWorkID.ToString(), newLoginKey, rObj.Message, e);
            }
            else
            {
                ackWork = ReplyWork.BuildSendFailedReply(axWorkID.ToString(), "", rObj.Message, e);
            }

            _orderPool.SendWork(ackWork);
        }

        /// <summary>
        /// Same message fallback and the same cancel/accept/reject classification as Ocx_OnOrdRptF,
        /// for overseas reports.
        /// </summary>
        private void Ocx_OnRfOrdRptRF(object sender, _DObberaOrdEvents_OnRfOrdRptRFEvent e)
        {
            e.err_Msg = e.err_Msg.Trim();
            if (String.IsNullOrEmpty(e.err_Msg))
                e.err_Msg = e.ts_Msg;

            InfoLog($"外期委託回報: exchange={e.exchange}, omkt={e.omkt}, statusc={e.statusc}, ts_Code={e.ts_Code}, ts_Msg={e.ts_Msg}, bhno={e.bhno}, acNo={e.acNo}, suba={e.suba}, symb={e.symb}, scnam={e.scnam}, " +
                $"o_Kind={e.o_Kind}, buys={e.buys}, s_Buys={e.s_Buys}, priceType={e.priceType}, o_Prc1={e.o_Prc1}, o_Prc2={e.o_Prc2}, o_Qty={e.o_Qty}, work_Qty={e.work_Qty}, kill_Qty={e.kill_Qty}, " +
                $"deal_Qty={e.deal_Qty}, order_No={e.order_No}, o_Date={e.o_Date}, o_Time={e.o_Time}, o_Src={e.o_Src}, o_Lin={e.o_Lin}, a_Prc={e.a_Prc}, oseq_No={e.oseq_No}, err_Code={e.err_Code}, err_Msg={e.err_Msg}, r_Time={e.r_Time}, d_Flag={e.d_Flag}");

            string ordKey = e.oseq_No;

            ReplyWork reply;
            ObberaOrderResult rObj = ObberaOrderResult.ParseResult(ordKey, e.err_Code, e.err_Msg);
            if (Int32.TryParse(e.kill_Qty, out int kQ) && kQ > 0)
            {
                if (rObj.BrokerResultCode == BrokerResultCode.Success)
                    reply = ReplyWork.BuildCancelOKReply(ordKey, 0, 0, rObj.Message, e);
                else
                    reply = ReplyWork.BuildCancelFailedReply(ordKey, rObj.Message, e);
            }
            else if (rObj.BrokerResultCode == BrokerResultCode.Success)
            {
                reply = ReplyWork.BuildOrderOKReply(ordKey, ordKey, e.order_No, rObj.Message, e);
            }
            else
            {
                reply = ReplyWork.BuildOrderFailedReply(ordKey, ordKey, e.order_No, rObj.Message, e);
            }
            _orderPool.SendWork(reply);
        }

        private void Ocx_OnRfOrdMatRF(object sender, _DObberaOrdEvents_OnRfOrdMatRFEvent e)
        {
            InfoLog($"外期成交回報: exchange={e.exchange}, omkt={e.omkt}, bhno={e.bhno}, acNo={e.acNo}, suba={e.suba}, symb={e.symb}, scnam={e.scnam}, " +
                $"o_Kind={e.o_Kind}, buys={e.buys}, s_Buys={e.s_Buys}, priceType={e.priceType}, o_Prc1={e.o_Prc1}, o_Prc2={e.o_Prc2}, a_Prc={e.a_Prc}, o_Qty={e.o_Qty}, deal_Qty={e.deal_Qty}, o_Date={e.o_Date}, d_Time={e.d_Time}, order_No={e.order_No}, " +
                $"o_Src={e.o_Src}, o_Lin={e.o_Lin}, oseq_No={e.oseq_No}");

            if (Int32.TryParse(e.deal_Qty, out int qty) &&
                Double.TryParse(e.a_Prc, out double dprice))
            {
                string key = e.oseq_No;
                // The overseas fill joins o_Date with d_Time, where the domestic fill uses t_Date.
                string dtime = e.o_Date + e.d_Time;
                ReplyWork deal = ReplyWork.BuildDealReply(key, qty, dprice, dtime, "", e);
                _orderPool.SendWork(deal);
            }
            else
            {
                WarnLog("錯誤的成交回報");
            }
        }
        #endregion
        #region ProcessReplyMain
        /// <summary>
        /// 處理下單回報(送出成功與否)
        /// </summary>
        protected override void ProcessSendReply(ReplyWork reply, Order order)
        {
            // On success ReportKey is saved as OrigOrderKey before _orderPool.OnSendOk runs, and
            // the success event carries zero quantity. On failure the event carries the full
            // O_Quantity.
            string status = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理下單回報(Ack)] 狀態={reply.TypeString}{status}, OrderID={order.OrderID}, RegID={order.RegID}, SendingKey={reply.SearchKeys[0]}, AckKey={reply.ReportKey}, 訊息=[{reply.Message}]");

            if (reply.RequestSuccess)
            {
                order.OrigOrderKey = reply.ReportKey;
                _orderPool.OnSendOk(reply, order);

                OnOrderReply?.Invoke(OrderReplyFlag.SendSucessed, order, reply.Message, 0);
            }
            else
            {
                _orderPool.OnSendFailed(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.SendFailed, order, reply.Message, order.O_Quantity);
            }

        }

        /// <summary>
        /// 處理委託回報(處理委託可能成功回報 或 刪單? 委託後 可能還有"刪單回報")
        /// </summary>
        protected override void ProcessOrderReply(ReplyWork reply, Order order)
        {
            string status = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理委託回報(Reply)] 狀態={reply.TypeString}{status}, OrderID={order.OrderID}, RegID={order.RegID}, AckKey={reply.SearchKeys[0]}, ReplyKey={reply.ReportKey}, 訊息=[{reply.Message}]");

            // An order that already holds both AckKey and ReplyKey has any further order report
            // re-queued as a cancel failure, built from the same keys and original data. The
            // method then returns without touching the order.
            if (!String.IsNullOrEmpty(order.AckKey) && !String.IsNullOrEmpty(order.ReplyKey))
            {
                InfoLog($"此委託回報為刪單失敗回報");
                var failReply = ReplyWork.BuildCancelFailedReply(reply.SearchKeys, reply.Message, reply.OriginalData);
                _orderPool.SendWork(failReply);
                return;
            }

            // Domestic and overseas reports are handled alike. Both copy order_No into OrderNo and
            // AmendOrderKey before the pool is told. An accept raises Submited with zero quantity,
            // and a reject raises Rejected for the full quantity after OnOrderFailed.
            if (reply.OriginalData is _DObberaOrdEvents_OnOrdRptFEvent fr)
            {
                Int32.TryParse(fr.o_Date, out int ymd);
                Int32.TryParse(fr.o_Time.Replace(":", ""), out int hms);
                order.OrderNo = fr.order_No;
                order.AmendOrderKey = fr.order_No;
                order.TTime = DateTime.Today.ToString("HHmmssfff");
                if (reply.RequestSuccess)
                {
                    _orderPool.OnOrderOk(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.Submited, order, "", 0);
                }
                else
                {
                    string msg = $"內期委託回報 委託失敗: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={reply.Message}";
                    WarnLog(msg);
                    _orderPool.OnOrderFailed(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.Rejected, order, msg, order.O_Quantity);
                }
            }
            else if (reply.OriginalData is _DObberaOrdEvents_OnRfOrdRptRFEvent rf)
            {
                Int32.TryParse(rf.o_Date, out int ymd);
                Int32.TryParse(rf.o_Time.Replace(":", ""), out int hms);
                order.OrderNo = rf.order_No;
                order.AmendOrderKey = rf.order_No;
                order.TTime = DateTime.Today.ToString("HHmmssfff");
                if (reply.RequestSuccess)
                {
                    _orderPool.OnOrderOk(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.Submited, order, "", 0);
                }
                else
                {
                    string msg = $"外期委託回報 委託失敗: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={reply.Message}";
                    WarnLog(msg);
                    _orderPool.OnOrderFailed(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.Rejected, order, msg, order.O_Quantity);
                }
            }
        }

        /// <summary>
        /// 處理成交回報(第一筆成交 或 刪單)
        /// </summary>
        protected override void ProcessDealReply(ReplyWork reply, Order order)
        {
            string status = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理成交回報(Deal)] 狀態={reply.TypeString}{status}, OrderID={order.OrderID}, RegID={order.RegID}, ReplyKey={reply.SearchKeys[0]}, 訊息=[{reply.Message}]");

            // Replies whose data is neither fill event type change nothing.
            if (reply.OriginalData is _DObberaOrdEvents_OnOrdMatFEvent m)
            {
                Int32.TryParse(m.t_Date, out int ymd);
                order.OrderNo = m.order_No;
                order.AmendOrderKey = m.order_No;
                // Throws unless the date and time form exactly yyyyMMddHHmmss.
                order.LastTime = DateTime.ParseExact(m.t_Date + m.d_Time, "yyyyMMddHHmmss", null);
                DealReplyData dealData = DealReplyData.BuildDealbySummary(reply.DealTime, reply.DealPrice, reply.DealQty, order.FilledQuantity);
                // OnDeal runs before the state check, so Dealed is raised only when this fill
                // brought the order to Filled, and Dealing otherwise.
                _orderPool.OnDeal(dealData, reply, order);
                DealReplyFlag flag = (order.State == OrderState.Filled) ? DealReplyFlag.Dealed : DealReplyFlag.Dealing;
                OnDealReply?.Invoke(flag, order, dealData, "");
            }
            else if (reply.OriginalData is _DObberaOrdEvents_OnRfOrdMatRFEvent rf)
            {
                Int32.TryParse(rf.o_Date, out int ymd);
                order.OrderNo = rf.order_No;
                order.AmendOrderKey = rf.order_No;
                order.LastTime = DateTime.ParseExact(rf.o_Date + rf.d_Time, "yyyyMMddHHmmss", null);
                DealReplyData dealData = DealReplyData.BuildDealbySummary(reply.DealTime, reply.DealPrice, reply.DealQty, order.FilledQuantity);
                _orderPool.OnDeal(dealData, reply, order);
                DealReplyFlag flag = (order.State == OrderState.Filled) ? DealReplyFlag.Dealed : DealReplyFlag.Dealing;
                OnDealReply?.Invoke(flag, order, dealData, "");
            }

        }

        /// <summary>
        /// 處理刪單回報(刪單回報)
        /// </summary>
        protected override void ProcessCancelReply(ReplyWork reply, Order order)
        {
            string status = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理刪單回報(Cancel)] 狀態={reply.TypeString}{status}, OrderID={order.OrderID}, RegID={order.RegID}, Key={reply.SearchKeys[0]}, 訊息=[{reply.Message}]");

            if (reply.OriginalData is _DObberaOrdEvents_OnOrdRptFEvent fr)
            {
                Int32.TryParse(fr.o_Date, out int ymd);
                Int32.TryParse(fr.o_Time.Replace(":", ""), out int hms);
                order.OrderNo = fr.order_No;
                order.AmendOrderKey = fr.order_No;
                order.TTime = DateTime.Today.ToString("HHmmssfff");
                // Reports whose kill_Qty is not above zero only update the order numbers here.
                if (Int32.TryParse(fr.kill_Qty, out int iQty) && iQty > 0)
                {
                    if (reply.RequestSuccess)
                    {
                        // CanceledQuantity is read before OnCancelOk so the difference is what
                        // this reply cancelled; for example, 2 before and 5 after reports 3 with
                        // Changed.
                        int beforew = order.CanceledQuantity;
                        _orderPool.OnCancelOk(reply, order);
                        OnOrderReply?.Invoke(OrderReplyFlag.Changed, order, "刪單成功", order.CanceledQuantity - beforew);
                        InfoLog($"內期委託回報 刪單成功: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={reply.Message}");
                    }
                    else
                    {
                        _orderPool.OnCancelFailed(reply, order);
                        WarnLog($"內期委託回報 刪單失敗: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={reply.Message}");
                    }
                }
            }
            else if (reply.OriginalData is _DObberaOrdEvents_OnRfOrdRptRFEvent rf)
            {
                Int32.TryParse(rf.o_Date, out int ymd);
                Int32.TryParse(rf.o_Time.Replace(":", ""), out int hms);
                order.OrderNo = rf.order_No;
                order.AmendOrderKey = rf.order_No;
                order.TTime = DateTime.Today.ToString("HHmmssfff");
                if (Int32.TryParse(rf.kill_Qty, out int iQty) && iQty > 0)
                {
                    if (reply.RequestSuccess)
                    {
                        int beforew = order.CanceledQuantity;
                        _orderPool.OnCancelOk(reply, order);
                        OnOrderReply?.Invoke(OrderReplyFlag.Changed, order, "外期刪單成功", order.CanceledQuantity - beforew);
                        InfoLog($"外期委託回報 刪單成功: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={reply.Message}");
                    }
                    else
                    {
                        _orderPool.OnCancelFailed(reply, order);
                        WarnLog($"外期委託回報 刪單失敗: TradeID={order.TradeID}, OrderID={order.OrderID}, Msg={reply.Message}");
                    }
                }
            }
        }
        #endregion ProcessReplyMain

        #region 庫存查詢
        /// <summary>
        /// Sends two requests per account, tagged by workID with a domestic or overseas label
        /// followed by ':' and AccKey. ocx_OnUserDefineFuncResult picks the parser from the label
        /// and finds the account from the text after the first ':'. The answers arrive separately,
        /// so OnQueryInventoryReply fires once per market.
        /// </summary>
        protected override void doQueryInventory(AccRec acc)
        {
            string param1 =
                $"Func=FA009|Bhno={acc.BranchNo}|Acno={acc.AccNo}|Suba={acc.SubNo}|Kind=A|FC=N";
            ocx.UserDefinsFunc(param1, "查庫存:" + acc.AccKey);
            InfoLog($"內期庫存查詢(" + acc.AccKey + ")");

            string param2 =
                $"Func=RA004|Bhno={acc.BranchNo}|Acno={acc.AccNo}|Suba={acc.SubNo}";
            ocx.UserDefinsFunc(param2, "查外期庫存:" + acc.AccKey);
            InfoLog($"外期庫存查詢(" + acc.AccKey + ")");
        }
        #endregion 庫存查詢

        #region 掛單查詢
        /// <summary>
        /// Domestic results arrive in ocx_OnReportQuery and overseas results in
        /// ocx_OnRfReportQuery, and each raises onQueryOrderReply separately.
        /// </summary>
        protected override void doQueryOrder(AccRec acc)
        {
            //查期
            ocx.ReportQuery("F", acc.BranchNo, acc.AccNo, acc.SubNo, "0", "*", "1");

            //查外期
            ocx.RfReportQuery(acc.BranchNo, acc.AccNo, acc.SubNo, "0", "1", "*");
        }
        private void ocx_OnRfReportQuery(object sender, _DObberaOrdEvents_OnRfReportQueryEvent e)
        {
            // results is a single '|'-separated stream of KEY=VALUE tokens holding rowCount
            // records back to back. spliteKeyValue advances idx through the stream, so each loop
            // pass reads the next record.
            string[] splitedResult = e.results.Split('|');
            int idx = 0;

            Order[] orders = new Order[e.rowCount];
            for (int i = 0; i < e.rowCount; i++)
            {
                orders[i] = new Order();
            }

            foreach (var border in orders)
            {
                var dict = spliteKeyValue(splitedResult, ref idx);

                _ = dict.TryGetValue("BHNO", out string bhno);
                _ = dict.TryGetValue("ACNO", out string acno);
                _ = dict.TryGetValue("SUBA", out string suba);
                // A record with an empty branch, account or sub-account is skipped, but its
                // default Order stays in the array and is still passed to onQueryOrderReply.
                if (bhno == "" || acno == "" || suba == "")
                    continue;
                border.AccRec = AccRec.FindAccRec(bhno, acno, suba);

                _ = dict.TryGetValue("EXCHANGE", out string exchgF);
                _ = dict.TryGetValue("SYMB", out string symb);
                MarketType market = MarketType.NightFuture;
                // Query results are always built as NightFuture symbols carrying the EXCHANGE
                // value, and OSEQ_NO goes to AmendOrderKey.
                border.Symbol = new Symbol(market, exchgF, CommodityCategory.Stk, symb, MonthFormat.YYYYMM, "");

                _ = dict.TryGetValue("O_DATE", out string o_date);
                _ = dict.TryGetValue("O_TIME", out string o_time);

                // TryGetValue leaves null for a missing key, so both null and "" skip
                // ParseExact.
                if (!String.IsNullOrEmpty(o_date) && !String.IsNullOrEmpty(o_time))
                {
                    border.LastTime = DateTime.ParseExact(o_date + o_time, "yyyyMMddHHmmss", null);
                }
                _ = dict.TryGetValue("ORDER_NO", out string orderno);
                border.OrderNo = orderno;
                _ = dict.TryGetValue("OSEQ_NO", out string oseqno);
                border.AmendOrderKey = oseqno;

                _ = dict.TryGetValue("BUYS", out string sideS);
                // Any BUYS value other than "B", a missing one included, becomes Sell.
                border.O_Side1 = (sideS == "B") ? OrderSide.Buy : OrderSide.Sell;

                _ = dict.TryGetValue("O_PRC", out string o_prc);
                Double.TryParse(o_prc, out double o_prc_d);
                border.O_Price = o_prc_d;
                _ = dict.TryGetValue("O_QTY", out string o_qty);
                Int32.TryParse(o_qty, out int o_qty_i);
                border.O_Quantity = o_qty_i;
                _ = dict.TryGetValue("KILL_QTY", out string killS);
                Int32.TryParse(killS, out int kill_i);
                border.CanceledQuantity = kill_i;
                _ = dict.TryGetValue("T_DATE", out o_date);
                // TDayYYYYMMDD stays -1 when T_DATE is empty; a non-numeric value makes TryParse
                // set it to 0.
                int tOrderDate = -1;
                if (o_date != "")
                    Int32.TryParse(o_date, out tOrderDate);
                border.TDayYYYYMMDD = tOrderDate;

                _ = dict.TryGetValue("DEAL_QTY", out string dealS);
                Int32.TryParse(dealS, out int deal_i);
                border.FilledQuantity = deal_i;
            }

            onQueryOrderReply(orders);
        }
        /// <summary>
        /// Walks records the same way as ocx_OnRfReportQuery, for domestic orders. Here an empty
        /// SUBA is allowed, OSEQ_NO goes to OrigOrderKey, and the order state is derived from the
        /// record.
        /// </summary>
        private void ocx_OnReportQuery(object sender, _DObberaOrdEvents_OnReportQueryEvent e)
        {
            string[] splitedResult = e.results.Split('|');
            int idx = 0;

            Order[] orders = new Order[e.rowCount];
            for (int i = 0; i < e.rowCount; i++)
            {
                orders[i] = new Order();
            }

            foreach (var border in orders)
            {
                var dict = spliteKeyValue(splitedResult, ref idx);

                _ = dict.TryGetValue("BHNO", out string bhno);
                _ = dict.TryGetValue("ACNO", out string acno);
                _ = dict.TryGetValue("SUBA", out string suba);
                if (bhno == "" || acno == "")
                    continue;
                border.AccRec = AccRec.FindAccRec(bhno, acno, suba);

                _ = dict.TryGetValue("SYMB", out string symb);
                MarketType market = MarketType.TwFuture;
                border.Symbol = new Symbol(market, "TAIFEX", CommodityCategory.Stk, symb, MonthFormat.TaiwanCode, "");

                _ = dict.TryGetValue("O_DATE", out string o_date);
                _ = dict.TryGetValue("O_TIME", out string o_time);
                if (o_date != "" && o_time != "")
                {
                    border.LastTime = DateTime.ParseExact(o_date + o_time, "yyyyMMddHHmmss", null);
                }

                _ = dict.TryGetValue("ORDER_NO", out string orderno);
                border.OrderNo = orderno;
                _ = dict.TryGetValue("OSEQ_NO", out string oseqno);
                border.OrigOrderKey = oseqno;

                _ = dict.TryGetValue("BUYS", out string sideS);
                border.O_Side1 = (sideS == "B") ? OrderSide.Buy : OrderSide.Sell;

                _ = dict.TryGetValue("O_PRC", out string o_prc);
                Double.TryParse(o_prc, out double o_prc_d);
                border.O_Price = o_prc_d;
                _ = dict.TryGetValue("O_QTY", out string o_qty);
                Int32.TryParse(o_qty, out int o_qty_i);
                border.O_Quantity = o_qty_i;

                _ = dict.TryGetValue("KILL_QTY", out string killS);
                Int32.TryParse(killS, out int kill_i);
                border.CanceledQuantity = kill_i;
                _ = dict.TryGetValue("T_DATE", out o_date);
                int tOrderDate = -1;
                if (o_date != "")
                    Int32.TryParse(o_date, out tOrderDate);
                border.TDayYYYYMMDD = tOrderDate;

                _ = dict.TryGetValue("DEAL_QTY", out string dealS);
                Int32.TryParse(dealS, out int deal_i);
                border.FilledQuantity = deal_i;

                _ = dict.TryGetValue("STATUSE", out string statuse);     //0 委託可刪改 1 委託不可刪改 2 成交 3 已刪單 4 委託失敗
                // With no fills, STATUSE "0" gives Committed and any other value gives
                // EngagedOther. With fills, a filled quantity equal to O_Quantity gives Filled and
                // a smaller one gives PartDealed. One summary deal of the whole filled quantity at
                // FilledAvgPrice is then added with D_TIME.
                if (border.FilledQuantity <= 0)
                {
                    //沒有成交
                    border.State = (statuse == "0") ? OrderState.Committed : OrderState.EngagedOther;
                }
                else
                {
                    if (border.FilledQuantity == border.O_Quantity)
                        border.State = OrderState.Filled;
                    else
                        border.State = OrderState.PartDealed;

                    _ = dict.TryGetValue("D_TIME", out string timeT);
                    border.AddDeal(DealReplyData.BuildDealbySingle(timeT, border.FilledAvgPrice, border.FilledQuantity));
                }
            }

            onQueryOrderReply(orders);
        }
        #endregion

        #region ocx_OnUserDefineFuncResult
        private void ocx_OnUserDefineFuncResult(object sender, _DObberaOrdEvents_OnUserDefinsFuncResultEvent e)
        {
            // The overseas label does not contain the domestic label as a substring, so testing
            // the domestic tag first does not capture overseas replies. workIDs with neither tag
            // are ignored.
            if (e.workID.Contains("查庫存"))
            {
                // The account key is everything after the first ':', so a key that itself contains
                // ':' still comes through whole.
                int idx = e.workID.IndexOf(':') + 1;
                string accKey = e.workID.Substring(idx, e.workID.Length - idx);
                DoDealQueryByUserDefine(e.results, e.rowCount, AccRec.FindAccRec(accKey));
            }
            else if (e.workID.Contains("查外期庫存"))
            {
                int idx = e.workID.IndexOf(':') + 1;
                string accKey = e.workID.Substring(idx, e.workID.Length - idx);
                DoRfDealQueryByUserDefine(e.results, e.rowCount, AccRec.FindAccRec(accKey));
            }
        }
        private void DoDealQueryByUserDefine(string result, int rowCount, AccRec accRec)
        {
            InfoLog("內期庫存查詢回報: " + result);
            int idx = 0;
            RpInventory[] rps = new RpInventory[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                rps[i] = new RpInventory();
            }


            foreach (var rp in rps)
            {
                // The result is re-split on every pass, but idx carries across passes, so each
                // pass starts where the previous record ended.
                var kv = spliteKeyValue(result.Split('|'), ref idx);
                rp.Account = accRec;

                kv.TryGetValue("SYMB", out string symb);
                rp.Symbol = new Symbol(symb, "", MarketType.TwFuture, CommodityCategory.Oth);
                rp.Market = MarketType.TwFuture;
                string keyB = "", keyS = "";
                kv.TryGetValue("NET_LOTS_B", out keyB);
                kv.TryGetValue("NET_LOTS_S", out keyS);
                int buy = 0, sell = 0;
                // Each record nets NET_LOTS_B against NET_LOTS_S: for example, 3 bought and 5 sold
                // gives Sell 2, and equal lots give Buy 0. If either value fails to parse, the
                // side and quantity keep their defaults.
                if (Int32.TryParse(keyB, out buy) && Int32.TryParse(keyS, out sell))
                {
                    if (buy >= sell)
                    {
                        rp.BuySell = BuySell.Buy;
                        rp.Quantity = buy - sell;
                    }
                    else
                    {
                        rp.BuySell = BuySell.Sell;
                        rp.Quantity = sell - buy;
                    }
                }
            }
            OnQueryInventoryReply?.Invoke(rps);
        }
        private void DoRfDealQueryByUserDefine(string result, int rowCount, AccRec accRec)
        {
            InfoLog("外期庫存查詢回報: " + result);
            int idx = 0;
            RpInventory[] rps = new RpInventory[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                rps[i] = new RpInventory();
            }

            foreach (var rp in rps)
            {
                var kv = spliteKeyValue(result.Split('|'), ref idx);
                rp.Account = accRec;

                kv.TryGetValue("EXH", out string exch);
                kv.TryGetValue("COMNO", out string comno);
                // A COMNO ending in four digits gets a '.' inserted before them, so "XYZ2412"
                // becomes "XYZ.2412". Codes of four characters or fewer are left as they are.
                int length = comno.Length;
                if (length > 4 && Int32.TryParse(comno.Substring(length - 4), out int aTemp))
                    comno = comno.Insert(length - 4, ".");

                rp.Symbol = new Symbol(comno, exch, MarketType.NightFuture, CommodityCategory.Oth);
                rp.Market = MarketType.NightFuture;
                kv.TryGetValue("PS", out string ps);
                // Any PS value other than "B" becomes Sell. An unparsable QTY leaves Quantity at
                // its default.
                if (ps == "B")
                    rp.BuySell = BuySell.Buy;
                else
                    rp.BuySell = BuySell.Sell;

                kv.TryGetValue("QTY", out string qty);
                int iQty = 0;
                if (Int32.TryParse(qty, out iQty))
                    rp.Quantity = iQty;
            }
            OnQueryInventoryReply?.Invoke(rps);
        }

        /// <summary>
        /// 拆開成Keh1=Value1 Keh2=Value2
        /// </summary>
        private Dictionary<string,string> spliteKeyValue(String[] results, ref int idx)
        {
            var dict = new Dictionary<string, string>();
            while (idx < results.Length)
            {
                string[] c = results[idx].Split('=');
                if (c.Length != 2 || dict.ContainsKey(c[0]))
                    break;
                dict.Add(c[0], c[1]);
                idx++;
            }
            return dict;
        }
        #endregion

        /// <summary>
        /// Reads ObberaRfProd.xml under the startup folder. Each child of the root is one product
        /// with SymbolID, Denominator and Jump. Entries without a SymbolID are ignored.
        /// </summary>
        private void LoadRfProductDenAndJump()
        {
            // Any exception, such as a missing file, is logged and stops loading, and entries
            // already added are kept.
            try
            {
                XmlDocument docProducts = new XmlDocument();
                docProducts.Load(PriceFilePath);
                foreach (XmlNode xmlNode in docProducts.DocumentElement.ChildNodes)
                {
                    RfPiceDen rfPiceDen = new RfPiceDen();
                    foreach (XmlNode productNode in xmlNode.ChildNodes)
                    {
                        if (productNode.Name == "SymbolID")
                        {
                            rfPiceDen.SymbolID = productNode.InnerText;
                        }
                        else if (productNode.Name == "Denominator")
                        {
                            int iDen = 1;
                            // TryParse writes 0 on a parse failure despite the initial 1, and a
                            // missing element leaves the field's default of 0.
                            Int32.TryParse(productNode.InnerText, out iDen);
                            rfPiceDen.Denominator = iDen;
                        }
                        else if (productNode.Name == "Jump")
                        {
                            double iJump = 1;
                            Double.TryParse(productNode.InnerText, out iJump);
                            rfPiceDen.Jump = iJump;
                        }
                    }

                    // Entries without a SymbolID are dropped. A later entry for the same SymbolID
                    // replaces the earlier one.
                    if (!String.IsNullOrEmpty(rfPiceDen.SymbolID))
                    {
                        if (!RfProdList.ContainsKey(rfPiceDen.SymbolID))
                        {
                            RfProdList.Add(rfPiceDen.SymbolID, rfPiceDen);
                        }
                        else
                        {
                            RfProdList.Remove(rfPiceDen.SymbolID);
                            RfProdList.Add(rfPiceDen.SymbolID, rfPiceDen);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                InfoLog("查詢外期商品分母及跳動點Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds the broker's price string as the whole part plus the fractional numerator scaled
        /// down by RfPiceDen.length digits. For example, with Denominator 32 and Jump 1, 101.5
        /// gives P1 "101" and P2 "16" (0.5 × 32). The length is 2 ("33"), so 16 / 100 = 0.16 and
        /// Price is "101.16".
        /// </summary>
        public void GetRFPrice(string symbID, string strPrice, double dPrice, out string Price)
        {
            RfPiceDen rfPiceDen = null;
            if (RfProdList.TryGetValue(symbID, out rfPiceDen))
            {
                String P1 = "0";
                String P2 = "0";
                String P3;
                AssignPrice123(strPrice, dPrice, out P1, out P2, out P3, rfPiceDen.Denominator, rfPiceDen.Jump);
                double dblP1 = 0;
                double dblP2 = 0;
                Double.TryParse(P1, out dblP1);
                Double.TryParse(P2, out dblP2);


                if (rfPiceDen.Denominator != 1)
                {
                    if (rfPiceDen.Jump < 1)
                    {
                        // jumpDig counts Jump's decimal digits, because the substring starts at
                        // '.' and drops the last character: "0.5" gives 1 and "0.25" gives 2. With
                        // Denominator 32 and Jump 0.5, 101.515625 gives numerator 16.5. Then 16.5
                        // × 10 / 10^3 (the length of "325") = 0.165, so Price is "101.165".
                        int jumpDig = rfPiceDen.Jump.ToString().Substring(rfPiceDen.Jump.ToString().IndexOf('.'), rfPiceDen.Jump.ToString().Length - rfPiceDen.Jump.ToString().IndexOf('.') - 1).Length;
                        dblP2 = dblP2 * Math.Pow(10, jumpDig) / Math.Pow(10, rfPiceDen.length);
                    }
                    else
                        dblP2 = dblP2 / Math.Pow(10, rfPiceDen.length);

                    Price = (dblP1 + dblP2).ToString();
                }
                else
                {
                    // With Denominator 1 the two parts are simply added. When AssignPrice123
                    // returns nulls for an empty or zero price, both parse to 0 and Price is "0".
                    Price = (dblP1 + dblP2).ToString();
                }
            }
            else
            {
                // Symbols missing from ObberaRfProd.xml are sent with the plain price string,
                // unconverted.
                Price = strPrice;
            }
        }

        /// <summary>
        /// Splits a price into whole part p1, numerator p2 and denominator p3. The whole part is
        /// origpri truncated toward zero. The fractional part times den is snapped to the nearest
        /// multiple of jump when it is not already one: 16.3 with jump 0.5 gives round(32.6) = 33,
        /// times 0.5 = 16.5. Math.Round rounds halves to even, so a quotient of 2.5 becomes 2.
        /// </summary>
        public void AssignPrice123(string pri, double origpri, out string p1, out string p2, out string p3, int den,double jump)
        {
            double dPrice = 0; ;
            Double.TryParse(pri, out dPrice);
            if (string.IsNullOrEmpty(pri) || dPrice == 0)
            {
                p3 = p1 = p2 = null;
            }
            else if (den > 1 || jump != 1)
            {
                p1 = ((int)origpri).ToString();
                double decppart = (origpri - Math.Truncate(origpri)) * den;
                if ((decppart % jump) == 0)
                {
                    p2 = decppart.ToString();
                }
                else
                {
                    p2 = (Math.Round((decppart / jump), 0) * jump).ToString();
                }

                p3 = den.ToString();
            }
            else
            {
                // When den is 1 or less and jump is exactly 1, pri passes through unchanged and p2
                // stays empty.
                p1 = pri;
                p2 = string.Empty;
                p3 = "1";
            }
        }

        /// <summary>
        /// Parses two shapes of broker answer: a raw "first|code|message" string from send and ack
        /// calls, and the separate key, code and message fields of a report event.
        /// </summary>
        private class ObberaOrderResult
        {
            public static ObberaOrderResult ParseResult(string result)
            {
                return new ObberaOrderResult(result);
            }

            public static ObberaOrderResult ParseResult(string ordKey, string rtnCode, string msg)
            {
                return new ObberaOrderResult(ordKey, rtnCode, msg);
            }

            public bool ParsedSuccess { get; private set; }
            public int AxWorkID { get; private set; }
            public string OrdKey { get; private set; }
            public string RtnCode { get; private set; }
            public string Message { get; private set; }
            public BrokerResultCode BrokerResultCode { get; private set; }

            /// <summary>
            /// Always counts as parsed; the return code alone decides success.
            /// </summary>
            private ObberaOrderResult(string ordKey, string rtnCode, string msg)
            {
                OrdKey = ordKey;
                RtnCode = rtnCode;
                Message = msg;
                BrokerResultCode = ParseReturnCode(rtnCode);
                ParsedSuccess = true;
            }

            /// <summary>
            /// An empty string, or fewer than three pipe fields, leaves ParsedSuccess false and
            /// every other property at its default. A first field such as "id=57" sets AxWorkID to
            /// 57. Any other first field longer than three characters becomes OrdKey, and a first
            /// field of three characters or fewer sets neither.
            /// </summary>
            private ObberaOrderResult(string result)
            {
                if (String.IsNullOrEmpty(result))
                    return;

                string[] split = result.Split('|');
                if (split.Length < 3)
                    return;

                ParsedSuccess = true;
                RtnCode = split[1];
                Message = split[2];
                BrokerResultCode = ParseReturnCode(RtnCode);

                if (split[0].Length > 3)
                {
                    if (split[0].Substring(0, 3) == "id=")
                    {
                        Int32.TryParse(split[0].Substring(3), out int workID);
                        AxWorkID = workID;
                    }
                    else
                    {
                        OrdKey = split[0];
                    }
                }
            }

            /// <summary>
            /// An empty code is Success and "90000101" is NotLogon. Any other integer is cast
            /// directly to BrokerResultCode, and non-numeric text gives UnknownError.
            /// </summary>
            private BrokerResultCode ParseReturnCode(string rCode)
            {
                if (String.IsNullOrEmpty(rCode))
                    return BrokerResultCode.Success;
                if (RtnCode == "90000101")
                    return BrokerResultCode.NotLogon;
                if (Int64.TryParse(rCode, out long code))
                    return (BrokerResultCode)code;
                return BrokerResultCode.UnknownError;
            }
        }

        /// <summary>
        /// One product row of ObberaRfProd.xml. Its fields are set only by LoadRfProductDenAndJump
        /// and read by GetRFPrice.
        /// </summary>
        public class RfPiceDen
        {
            public String SymbolID;
            public int Denominator;
            public double Jump;

            /// <summary>
            /// Counts the digits of Denominator + Jump with the decimal point removed; GetRFPrice
            /// uses this count as the power of ten that scales the numerator. For example, 32 + 1
            /// gives "33", which is 2 digits, and 32 + 0.5 gives "32.5", which is 3.
            /// </summary>
            public int length
            {
                get { return (Denominator + Jump).ToString().Replace(".", string.Empty).Length; }
            }
        }

        /// <summary>
        /// Values match the control's tLinkStatus integers. Ocx_OnLogonS compares against
        /// lsLogonOK, lsLinkBroken and lsLinkFail and uses the names in its failure text.
        /// </summary>
        private enum LinkStatus : int
        {
            lsIdle = 0,
            lsConnected = 1,
            lsLogonOK = 2,
            lsConnecting = 3,
            lsCAError = 4,
            lsPassError = 5,
            lsQuerySending = 100,
            lsLogoning1 = 201,
            lsLogoning2 = 202,
            lsLinkBroken = -1,
            lsLinkFail = -2,
            lsInvalid = -3,
            lsInvalidAcc = -4,
            lsInvalidFunc = -5,
            lsInvalidStus = -6,
            lsInvalidKind = -7,
            lsInvalidCflg = -8,
            lsInvalidTaskName = -9,
            lsInvalidAccMkt = -10,
            lsInvalidLogonTask = -100,
            lsInvalidLogonResult = -101,
            lsInvalidLogonApiNo = -102,
        }
    }
}
