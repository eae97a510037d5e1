/*
 * Connects to an SOR service through a SorClient, signs in its accounts, and turns orders, cancels
 * and queries into separator-delimited request strings. It also turns the client's callbacks back
 * into ReplyWork items for the order pool. Connecting runs on a background thread. When the client
 * reports the AP ready, the sign result is parsed into the table manager and the account list,
 * which every later request and report lookup depends on. Each order or cancel is registered in
 * the pool under its RegID or CancelKey before it is sent. The Process*Reply overrides then update
 * the matched order and raise OnOrderReply or OnDealReply. Request maps for each market, inventory
 * queries and signer creation are left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

using Core.BaseBroker.BaseSorBroker.SorCsApi;
using Logger;
using DalraNix;
using EvriVo;
using ExtLib.String;

namespace Core.BaseBroker.BaseSorBroker
{
    /// <summary>
    /// SOR 的子OMNI下單Broker
    /// </summary>
    public abstract class BaseSorBroker : BaseBroker
    {
        /// <summary>
        /// Passed together with _USER_DEF to the AESCrypter in APReadyEncryptLogging, which
        /// encrypts the sign result before it goes to the separate login log.
        /// </summary>
        private static string ENCRYPTER_IV_API_KEY = "<ENCRYPTER_IV_API_KEY>";
        protected static string _USER_DEF = "MC12";

        /// <summary>
        /// Separate logger created in the constructor; it receives only the encrypted AP-ready
        /// result and errors from that step, kept apart from the InfoLog output.
        /// </summary>
        private Logger.MCLogger _selfLogger;

        /// <summary>
        /// SOR Client
        /// </summary>
        protected SorClient _client;

        /// <summary>
        /// 送SOR的訊號Sender
        /// </summary>
        protected SorFlowCtrlSender _sorFlowSender;
        /// <summary>
        /// True only while OnSorConnect is disconnecting after an error; an error callback that
        /// arrives in that window is ignored, so the disconnect and the Error state are not
        /// repeated.
        /// </summary>
        protected bool _outExpectDisconnting = false;

        /// <summary>
        /// Request headers put it between the key and the table ID, request bodies between field
        /// values, and report and ack lines are split on it, while newlines separate whole lines.
        /// </summary>
        protected const char _SPLIT = '\u0001';//發送訊息時欄位的切割字元

        /// <summary>
        /// 簽章時查詢的回報
        /// </summary>
        protected SorTaskResult _sgnResult;

        /// <summary>
        /// 交易序號計數器
        /// </summary>
        private int _regid = 0;

        /// <summary>
        /// When true, OnSorApReady loads a signer for accounts that lack one and new-order requests
        /// carry a DigSgn field; cancel requests are signed whatever this returns.
        /// </summary>
        protected abstract bool EnableDigSgn { get; }

        /// <summary>
        /// 帳號資訊
        /// </summary>
        protected Accs _sorAccounts = new Accs();

        protected string _title = "";
        /// <summary>
        /// SOR API指令與回傳的表
        /// </summary>
        protected SorTablesManager _tablesManager = new SorTablesManager();

        private AccRec _qiAcc;

        public override bool HasReconnect => false;

        /// <summary>
        /// Called in OnSorApReady once for each account that has no signer or no certificate; the
        /// result is handed to AccRec.LoadDigSgnCreater.
        /// </summary>
        protected abstract DefaultDigSgnCreater CreateDigSgnCreater();

        /// <summary>
        /// Receives only task results whose records table is valid and has at least one row;
        /// exceptions it throws are logged by OnSorTaskResult and not propagated.
        /// </summary>
        protected abstract void OnQueryInventoryResult(SorTaskResult result);

        /// <summary>
        /// Each map holds field names and values. BuildRequestString places the values in the
        /// request table's field order, so keys must match the SOR field names, and keys with no
        /// matching field are dropped.
        /// </summary>
        protected abstract Dictionary<string, string> BuildTwFutureNewOrderRequestMap(Order order);
        protected abstract Dictionary<string, string> BuildFrFutureNewOrderRequestMap(Order order);
        protected abstract Dictionary<string, string> BuildTwStockNewOrderRequestMap(Order order);
        protected abstract Dictionary<string, string> BuildFrStockNewOrderRequestMap(Order order);

        /// <summary>
        /// Sends the inventory request through the given client; the answer comes back through
        /// OnSorTaskResult and then OnQueryInventoryResult.
        /// </summary>
        protected abstract void doQueryInventory(SorClient client, AccRec acc);

        public BaseSorBroker()
        {
            // All handlers are attached before any connect call, so no early callback is missed;
            // the flow-control sender built next wraps this same client.
            _client = new SorClient(false);
            _client.OnSorConnectEvent = new OnSorConnectEvent(OnSorConnect);
            _client.OnSorApReadyEvent = new OnSorApReadyEvent(OnSorApReady);
            _client.OnSorTaskResultEvent = new OnSorTaskResultEvent(OnSorTaskResult);
            _client.OnSorRequestAckEvent = new OnSorRequestAckEvent(OnSorRequestAck);
            _client.OnSorReportEvent = OnSorReport;

            _sorFlowSender = new SorFlowCtrlSender(_client);
            // BrokerID and LogDefaultPath are read here in the constructor, so their values at
            // construction time decide the name and path of the login log.
            _selfLogger = MCLogger.GetInstance("BrokerLogin_" + BrokerID + "_x64",
               LogDefaultPath, 500);
        }

        public override void Init(string title)
        {
            base.Init(title);
            _title = title;
        }

        /// <summary>
        /// 建立委託單
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="symb"></param>
        /// <param name="pri"></param>
        /// <param name="qty"></param>
        /// <param name="ptype"></param>
        /// <param name="etype"></param>
        /// <param name="tif"></param>
        /// <returns></returns>
        public override Order CreateOrder(AccRec acc,
            Symbol symb,
            double pri,
            int qty,
            OrderPType ptype,
            OrderEType etype,
            TimeInForce tif, string log = "")
        {
            // Orders are created as SorOrder because ProcessOrderReply and ProcessDealReply cast
            // the matched order back to SorOrder to store its SOR state.
            return new SorOrder(acc, symb, pri, qty, ptype, etype, tif, log);
        }

        private void OnSorTaskResult(SorClient sender, SorTaskResult taskResult)
        {
            InfoLog($"[OnSorTaskResult] {taskResult.OrigResult}");
            var records = taskResult.NameTable("records");

            // Only results with a valid records table holding at least one row count as inventory
            // results; anything else is logged above and dropped.
            if (records.IsInvalid) {
                return;
            }

            if (records.RecordsCount <= 0) {
                return;
            }

            try
            {
                // A failing subclass handler is logged as a warning so that the client's callback
                // thread keeps running.
                OnQueryInventoryResult(taskResult);
            }
            catch (Exception e)
            {
                WarnLog($"[OnSorTaskResult] 庫存查詢回報發生錯誤: {e.Message}\n{e.GetSimplifiedStackTrace()}");
            }
        }

        private Symbol GetSymbol( string tname, string code)
        {
            // Table names whose first three letters are TWF in any case give a TAIFEX futures
            // symbol; any other name uses the bare code. The name needs at least three characters
            // for Substring to succeed.
            if (tname.Substring(0, 3).ToUpper() == "TWF") {
                return new Symbol(MarketType.TwFuture, "TAIFEX", CommodityCategory.Futures, code, MonthFormat.Normal, "");
            }
            else {
                return new Symbol(code);
            }
        }

        protected override bool doConnect(IBrokerConnectParam cParam)
        {
            string host = cParam.ConnectHost;
            string param_1 = cParam.ConnectParam_1;
            string param_2 = cParam.ConnectParam_2;
            string id = cParam.ConnectID;
            string pwd = cParam.ConnectPwd;
            InfoLog($"連線參數:ConnectHost={host},Param_1={param_1},Param_2={param_2}");

            // An empty host returns false with no state change. Otherwise the state goes to
            // Connecting and the method returns true at once. The real outcome arrives later
            // through OnSorConnect and OnSorApReady.
            if (host != "")
            {
                doConnectionState(StateFlag.Connecting, "連線中");
                new Thread(delegate ()
                {
                    try
                    {
                        // An exception from Connect is only logged on this thread; it does not
                        // change the connection state by itself.
                        _client.Connect(host, param_1, id, pwd);
                    }
                    catch (Exception e)
                    {
                        WarnLog($"Broker連線發生錯誤 原因:{e.Message}");
                    }
                }) { IsBackground = true }.Start();
            }
            else return false;
            return true;
        }

        protected override void doDisconnect()
        {
            // Disconnect runs on a background thread and the Disconnecting state is set right
            // after starting it, so that state may be set before or after the client has actually
            // disconnected.
            new Thread(delegate ()
            {
                try
                {
                    _client.Disconnect();
                }
                catch (Exception e)
                {
                    WarnLog($"Broker斷線發生錯誤 原因:{e.Message}");
                }
            })
            { IsBackground = true }.Start();

            doConnectionState(StateFlag.Disconnecting, "中斷連線");
        }

        private void OnSorConnect(SorClient sender, string errmsg)
        {
            // A non-empty errmsg means the connection failed or dropped; an empty one is ignored
            // here, because login completion is signalled through OnSorApReady instead.
            if (errmsg != String.Empty && !_outExpectDisconnting)
            {
                _outExpectDisconnting = true;
                try {
                    if (IsConnected) {
                        _client.Disconnect();
                        IsConnected = false;
                    }
                }
                catch (Exception e)
                {
                    WarnLog($"SORBroker連線發生錯誤:{e.Message}|{e.GetSimplifiedStackTrace()}");
                }
                
                // The flag is cleared before Error is raised, so a later error callback is handled
                // again.
                _outExpectDisconnting = false;
                doConnectionState(StateFlag.Error, errmsg);
            }
        }

        protected virtual void OnSorApReady(SorClient sender)
        {
            // The state is LoggedIn first; Connected is set only at the end, once accounts and
            // signers are loaded. With no usable account the method ends in Error instead.
            doConnectionState(StateFlag.LoggedIn, "SorApReady");
            // The sign result is kept and also parsed into _tablesManager, which every later
            // request-table, order-table and report-table lookup depends on.
            _sgnResult = sender.SgnResult;
            SorTaskResult result = sender.SgnResult;

            //帳號群簽章
            APReadyEncryptLogging(result);

            //解析
            _tablesManager.ParseSgnResult(result);

            int sgnActCode = 0;
            var mod = result.NameTable("head");
            // The two result layouts differ: sgnact is read from head, else from mod, and accounts
            // from Accs, else from records. A missing or non-numeric sgnact leaves sgnActCode at
            // 0.
            if (mod.IsInvalid) mod = result.NameTable("mod");
            int.TryParse(mod.RecordField(0, mod.Fields.NameField("sgnact")), out sgnActCode);

            var accTable = result.NameTable("Accs");
            if (accTable.IsInvalid) accTable = result.NameTable("records");

            doConnectionState(StateFlag.LoggedIn, "Load signer");
            _sorAccounts.SorTableParser(accTable);
            doConnectionState(StateFlag.LoggedIn, "Loaded signer");

            string errMessage = string.Empty;

            //帳號對應
            foreach (var sorAcc in _sorAccounts.Values)
            {
                InfoLog($"載入帳號 : {sorAcc}");
                // Each market bit set in MktFlag is OR-ed into AccMarket, so bits already on the
                // record are kept. For example, a flag with the TwStk and TwFut bits adds Stock
                // and Future.
                AccRec accRec = AccRecs.Fetch(sorAcc.Key);
                accRec.CaType = sorAcc.CaType;
                accRec.ID = ConnectID;

                if ((sorAcc.MktFlag & SorMktFlags.TwStk) == SorMktFlags.TwStk) accRec.AccMarket |= AccMarket.Stock;
                if ((sorAcc.MktFlag & SorMktFlags.TwFut) == SorMktFlags.TwFut) accRec.AccMarket |= AccMarket.Future;
                if ((sorAcc.MktFlag & SorMktFlags.FrStk) == SorMktFlags.FrStk) accRec.AccMarket |= AccMarket.是海外股票;
                if ((sorAcc.MktFlag & SorMktFlags.FrFut) == SorMktFlags.FrFut) accRec.AccMarket |= AccMarket.是海外期貨;

                if (this.EnableDigSgn) {
                    // A signer is created only when none exists or its certificate is missing, so
                    // a record that already holds a working signer keeps it.
                    if (accRec.DigSgnCreater == null || accRec.DigSgnCreater.Signer.Certificate == null) {
                        var dsc = CreateDigSgnCreater();

                        string cert = sorAcc.CertDesc;

                        if (string.IsNullOrEmpty(cert)) {
                            InfoLog("cert欄位為空");
                        }

                        InfoLog($"LoadCert=>ConnectID={ConnectID},cert={cert}");

                        // A failed load adds the account key and reason to errMessage and removes
                        // the account from AccRecs so it cannot be used for orders; the loop goes
                        // on with the next account.
                        if (!accRec.LoadDigSgnCreater(dsc, cert, ConnectID)) {
                            if (accRec.DigSgnCreater == null) {
                                errMessage += $"{accRec.AccKey}: 載入簽章失敗. ";
                            } else {
                                errMessage += $"{accRec.AccKey}: {accRec.DigSgnCreater.LastErr}. ";
                            }
                            // 帳號異常的要拿掉，以免將來下單時被拿來使用。如果只是不下單，留著也是浪費記憶體。
                            AccRecs.Remove(accRec);
                        }
                    }
                }
            }

            // With no usable accounts, Error is raised explicitly instead of staying at LoggedIn,
            // so clients waiting for Connected are not left hanging.
            if (AccRecs.Count == 0)
            {
                // Listeners get the empty account list with the collected reasons. The state then
                // becomes Error, and the method returns before PreSign, flow control and
                // Connected.
                OnCanTradeAccList?.Invoke(AccRecs, "無下單帳號可用 錯誤訊息:" + errMessage);
                // 如果主機重開，下單主機到這個地方的時候，連線狀態是【已連線】，還沒有轉為【連線完成】的狀態，
                // 所以會導致【客戶端】一直等【已連線】的狀態變成【連線完成】，但是一直等不到，就會影響到服務端的啟動
                doConnectionState(StateFlag.Error, "無下單帳號可用 錯誤訊息:" + errMessage);
                return;
            }

            // PreSign runs only when sgnact is 3; the base version does nothing.
            if (sgnActCode == 3) {
                PreSign();
            }

            OnCanTradeAccList?.Invoke(AccRecs, "");
            // Flow control is reset with both arguments 0 before Connected is raised.
            _sorFlowSender.SetFlowCtrl(0, 0);

            doConnectionState(StateFlag.Connected, "連線完成");
        }

        protected virtual void PreSign() { }

        /// <summary>
        /// Sends through the flow-control sender; any exception is logged and turned into false, so
        /// callers only check the return value.
        /// </summary>
        protected bool SendSorRequest(string msg)
        {
            InfoLog("送出請求至SorAPI\n" + msg);
            try
            {
                return _sorFlowSender.SendSorRequest(msg);
            }
            catch (Exception e)
            {
                InfoLog($"SendSorRequest Error :{e.Message}|{e.GetSimplifiedStackTrace()}");
                return false;
            }
            
        }

        private void OnSorRequestAck(SorClient sender, uint msgCode, string result)
        {
            // Only order-request acknowledgements are handled; other message codes are just
            // logged.
            InfoLog(string.Format("[解析Sor訊息] 訊息=[ 0x{0:x}, {1} ]", msgCode, result));

            if (msgCode == SorFlowCtrlSender.MSG_ORDER_REQUEST) {
                // One ack can hold several lines. For each line with at least two fields, the
                // first field is the request key and the second the SOR ID. A non-empty SOR ID
                // gives a send-OK work item and an empty one a send-failed item; shorter lines are
                // skipped.
                foreach (var line in result.Split('\n')) {
                    var flds = line.Split(_SPLIT);
                    if (flds.Length >= 2) {
                        string regSer = flds[0];
                        string sorRid = flds[1];
                        ReplyWork rw = null;
                        if (!string.IsNullOrEmpty(sorRid)) {
                            rw = ReplyWork.BuildSendOKReply(regSer, sorRid, "", result);
                        } else {
                            rw = ReplyWork.BuildSendFailedReply(regSer, sorRid, "", result);
                        }
                        // Work items go to the order pool and are not processed on this callback.
                        _orderPool.SendWork(rw);
                    }
                }
                return;
            }
        }

        protected override void ProcessSendReply(ReplyWork reply, Order order)
        {
            string statusStr = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理Sor回報] 狀態={reply.TypeString}{statusStr}, OrderID={order.OrderID}, RegID={order.RegID}, SearchKeys={reply.SearchKeys.DisplayString("|")}, ReportKey={reply.ReportKey}, 訊息=[{reply.Message}]");
            if (reply.RequestSuccess)
            {
                // The report key is saved as OrigOrderKey only for an order still Pending;
                // BuildCancelOrderStringBody later puts it in the cancel request.
                string orderNo = reply.ReportKey;

                if (order.State == OrderState.Pending)//* 委託單仍為監控中狀態(未接收NewOrder回報)
                {
                    _orderPool.OnSendOk(reply, order);
                    order.OrigOrderKey = orderNo;
                    OnOrderReply?.Invoke(OrderReplyFlag.SendSucessed, order, reply.Message, 0);
                }
                //* 委託已受理 (已接收NewOrder回報)
            }
            else
            {
                // A failed reply for a Pending order is a failed send and reports the whole
                // ordered quantity; for an order already past Pending it is treated as a failed
                // cancel or change.
                if (order.State == OrderState.Pending)
                {
                    _orderPool.OnSendFailed(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.SendFailed, order, reply.Message, order.O_Quantity);
                }
                else
                {
                    _orderPool.OnCancelFailed(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.ModifyFail, order, reply.Message, 0);
                }
            }
        }

        /// <summary>
        /// 回報需從這裡進行報價與委託單序號的轉置
        /// ESIMKey | 0 0 B Z 13 6  | ESDTest2 TwfNew E  | 
        /// rptTable | TAIEXNEW reportF601 nos rptBunCnt execF601 rptSidDesc opSidDesc rptPDesc sorRid syomanKey openCloseDesc rptdate rptCls tf_ord_flag1 tf_ord_flag2 tf_ord_flag3 tf_ord_flag4 tf_ord_flag5 tf_ord_flag6 tf_ord_flag7 tf_ord_flag8 tf_ord_flag9 tf_ord_flag10 tf_ord_flag11 rptFmaDesc syomanCode rptSymDesc rptSymbol rptPri oppPri rptQty rptPtc syomanType sorTimeHHMMSSsss opSid attrSid sorOrderStDesc onbSid wcbSid pttSid
        /// 0 1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23 24 25 26 27 28 

        /// **************新回報**************
        /// ESIMKey |0 0 B Z 13 6 | ESDTest2 TwfChg C | ESDTest2 TwfChg R | (0|915.93) |
        /// rptTable | TAIEXCHG reportD08 reportE06 nos rptBunCnt execD08 execE06 sorRidChg sorRid syomanKey prtPri rptQty rptPQty sorTimeHHMMSSsss rptStDesc errCode lastMessage opSidOmni attrVar onbVar1 onbVar2 wcbVar rptSidDesc rptStSid rptPri syomanCode rptFuKind rptcommIdNo tfsCommodityCode rptNst tfPrice1 tfPrice2 rptPSt rptPri tfType tf_ord_type tf_ord_restriction tf_ord_flag1 tf_ord_flag2 tf_ord_flag3 tf_ord_flag4 tf_ord_flag5 tf_ord_flag6 tf_ord_flag7 tf_ord_flag8 tf_ord_flag9 tf_ord_flag10 tf_ord_flag11 opSid attrSid sorOrderStDesc onbSid wcbSid pttSid
        /// 0 1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23 24 25 26 27 28 29 30 31 32 33 34 35 36 37 38 39 40 41 42 43 44 45 46 47 48 49 50 51 52 53 54 55 56 57 58 59 60 61 62 63 64 65
        /// </summary>
        /// <param name="result"></param>
        private void OnSorReport(SorClient sender, string result)
        {
            InfoLog($"[接收Sor回報] :  {result} ");
            // Lines come in pairs, a table-name line followed by its field line. The loop reads
            // the first with i++, the second with i, and the for header steps past both, so i
            // advances by two each pass.
            var fullSet = result.Split('\n');
            int count = fullSet.Length;
            List<Order> orderList = new List<Order>();
            SorOrder order = null;

            for (int i = 0; i < count; ++i)
            {
                string[] tb = fullSet[i++].Split(_SPLIT);
                string[] rptFlds = fullSet[i].Split(_SPLIT);//同個表合併在一起的，其索引及標籤都會相同

                // The first name is the order table. If it is unknown and empty, the field line
                // continues the previous report and becomes a deal detail of the last order built.
                // If it is unknown but named, the line is logged and the current order is cleared,
                // so later continuation lines are not attached to it.
                OrdTable ordTable = _tablesManager.OrdTable(tb[0]);
                if (ordTable == null)
                {
                    if (tb[0].Length == 0) { // 回報不完整
                        if (order != null) {
                            order.AddDealDetail(rptFlds);
                        }
                    }
                    else {
                        InfoLog($"[OnSorReport] 未經授權的委託回報(找不到OrdTable): {result}");
                        order = null;
                    }
                    continue;
                }

                SorFields ordFields = ordTable.SorTable.Fields; // 欄位資訊

                // A single table name means an order-query record: the broker, account and
                // sub-account fields build the AccRec key, and a SorOrder is built from the whole
                // field line. Two names mean a live report whose second name is a report table.
                if (tb.Length <= 1) {
                    // 委託回報
                    // OnOrderReply回報的是Table本身，需要有下單單號&帳號識別
                    string brokerNo = rptFlds[ordFields["BrkNo"].Index];
                    string accNo = rptFlds[ordFields["IvacNo"].Index];
                    string subNo = rptFlds[ordFields["SubacNo"].Index];
                    string accKey = AccRec.GenerateAccKey(brokerNo, accNo, subNo);
                    AccRec accRec = _AccRecs.Fetch(accKey); // subAcc

                    string code = rptFlds[ordFields["Symbol"].Index];

                    order = new SorOrder(GetSymbol(tb[0], code), rptFlds, ordFields, accRec);
                    orderList.Add(order);

                } else {
                    var rptTable = _tablesManager.RptTable(tb[1]);
                    if (rptTable != null) {
                        SorFields rptFields = rptTable.SorTable.Fields; // 欄位資訊
                        // The report type is the report-table name after its first three
                        // characters, in upper case; for example TwfChg gives CHG (change or
                        // cancel) and TwfNew gives NEW. Names ending in Deal give DEAL. Other
                        // suffixes and unknown report tables are ignored.
                        if (tb[1].Substring(3, tb[1].Length - 3).ToUpper() == "CHG") {
                            OnCancelReplyImpl(rptFlds, rptFields);
                        } else if (tb[1].Substring(3, tb[1].Length - 3).ToUpper() == "NEW") {
                            OnOrderReplyImpl(rptFlds, rptFields);
                        } else if (tb[1].Substring(3, tb[1].Length - 3).ToUpper() == "DEAL") {
                            OnDealReplyImpl(rptFlds, rptFields);
                        }
                    }
                }
            }

            // Query records from the whole batch are passed on in one call, after all lines are
            // read.
            if (orderList.Count > 0)
            {
                // 查下單，OnReply(OrderList)一次顯示
                onQueryOrderReply(orderList.ToArray());
            }
        }

        private void OnCancelReplyImpl(string[] flds, SorFields fields)
        {
            // The fields and their table travel as OriginalData, so the Process*Reply overrides
            // can read OrderSt and other fields again.
            var data = new object[] { flds, fields };
            string reqSorRID = flds[fields["ReqSorRID"].Index];
            string orgSorRID = flds[fields["OrgSorRID"].Index];
            int sorStep = -1;
            // TryParse sets the value to 0 when a field does not parse, replacing the -1 defaults;
            // the step number is then cast to TSorOrderSt.
            int.TryParse(flds[fields["ReqStep"].Index], out sorStep);
            string message = flds[fields["LastMessage"].Index];
            int reqQty = -1;
            int.TryParse(flds[fields["ReqQty"].Index], out reqQty);
            TSorOrderSt status = (TSorOrderSt)sorStep;
            double pri = -1;
            double.TryParse(flds[fields["Pri"].Index], out pri);


            // Finished, Stopped and the two Send1Ok scenarios all count as a successful cancel,
            // carrying ReqQty and Pri. NewReject is a failed cancel. Any other step is dropped
            // without a log.
            switch (status)
            {
                case TSorOrderSt.Finished:
                    _orderPool.SendWork(ReplyWork.BuildCancelOKReply(new string[] { reqSorRID, orgSorRID }, reqQty, pri, message, data));
                    break;

                case TSorOrderSt.NewReject:
                    _orderPool.SendWork(ReplyWork.BuildCancelFailedReply(new string[] { reqSorRID, orgSorRID }, message, data));
                    break;

                case TSorOrderSt.Stopped://改量失敗
                case TSorOrderSt.Send1OkRcv1Reject: //Scenario#3：送1成功 收1失敗(改量刪單)
                case TSorOrderSt.Send1OkPoll1Reject:  //Scenario#4：送1成功 拖2失敗(改量刪單)
                    _orderPool.SendWork(ReplyWork.BuildCancelOKReply(new string[] { reqSorRID, orgSorRID }, reqQty, pri, message, data));
                    break;
            }
        }

        protected override void ProcessCancelReply(ReplyWork reply, Order order)
        {
            string statusStr = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理Sor回報] 狀態={reply.TypeString}{statusStr}, OrderID={order.OrderID}, RegID={order.RegID}, SearchKeys={reply.SearchKeys.DisplayString("|")}, 訊息=[{reply.Message}]");
            if (reply.RequestSuccess)
            {
                // The quantity reported is the change in CanceledQuantity across OnCancelOk; for
                // example, 2 before and 5 after reports 3.
                int origCanQty = order.CanceledQuantity;
                _orderPool.OnCancelOk(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.Changed, order, reply.Message, order.CanceledQuantity - origCanQty);
            }
            else
            {
                _orderPool.OnCancelFailed(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.ModifyFail, order, reply.Message, 0);
            }
        }

        private void OnOrderReplyImpl(string[] flds, SorFields fields)
        {
            ReplyWork reply;
            var data = new object[] { flds, fields };
            // The OrgSorRID serves as both the search key and the request ID of the reply.
            string sorKey= flds[fields["OrgSorRID"].Index];
            string reqSorRID = sorKey;
            string orderNo = flds[fields["OrdNo"].Index];
            string message = flds[fields["LastMessage"].Index];
            int st = -1;
            int.TryParse(flds[fields["OrderSt"].Index], out st);
            TSorOrderSt status = (TSorOrderSt)st;
            double pri = -1;
            double.TryParse(flds[fields["Pri"].Index], out pri);
            // Accepted and both fill states confirm the new order, and NewReject rejects it. The
            // three exchange-kill states become cancels with quantity 0 and the report price.
            // Sending and Sent are only logged, and any other state logs every field joined by
            // commas.
            switch (status)
            {
                case TSorOrderSt.Accepted:
                case TSorOrderSt.PartFilled:
                case TSorOrderSt.FullFilled:
                    reply = ReplyWork.BuildOrderOKReply(new string[] { sorKey }, reqSorRID, orderNo, message, data);
                    _orderPool.SendWork(reply);
                    break;

                case TSorOrderSt.NewReject:
                    reply = ReplyWork.BuildOrderFailedReply(new string[] { sorKey }, reqSorRID, orderNo, message, data);
                    _orderPool.SendWork(reply);
                    break;

                case TSorOrderSt.ExchgKilled://有多種撤單的原因，不過目前仍回報撤單成功
                case TSorOrderSt.ExchgKilled2:
                case TSorOrderSt.ExchgKilled3:
                    _orderPool.SendWork(ReplyWork.BuildCancelOKReply(new string[] { sorKey, reqSorRID }, 0, pri, message, data));
                    break;

                case TSorOrderSt.Sending:
                    InfoLog($"[處理Sor回報] 狀態=傳送中, 訊息=[{message}]");
                    break;

                case TSorOrderSt.Sent:
                    InfoLog($"[處理Sor回報] 狀態=傳送完成");
                    break;

                default://ReqStep 我們會下的 有 1000:送單、3000:刪單
                    ////  Sending 委託傳送中
                    ////  Sent    委託傳送完成

                    ////其他狀態我們還不會送出來
                    ////   Accepted            委託已受理
                    ////   Finished            委託已結束
                    ////   NewReject           新單被拒絕
                    ////   Stopped             已停止	, 改量失敗
                    ////   Send1OkRcv1Reject   Scenario#3：送1成功 收1失敗 (改量刪單)
                    ////   Send1OkPoll1Reject  Scenario#4：送1成功 拖2失敗 (改量刪單)
                    string rpt = "";
                    string d = "";
                    foreach (var fld in flds)
                    {
                        rpt = rpt + d + fld;
                        d = ", ";
                    }
                    InfoLog($"委託回報 未處理的委託回報: State={(TSorOrderSt)st}, Data={rpt}");
                    break;
            }
        }

        protected override void ProcessOrderReply(ReplyWork reply, Order order)
        {
            string statusStr = reply.RequestSuccess ? "成功" : "失敗";
            InfoLog($"[處理Sor回報] 狀態={reply.TypeString}{statusStr}, OrderID={order.OrderID}, RegID={order.RegID}, SearchKeys={reply.SearchKeys.DisplayString("|")}, ReportKey={reply.ReportKey}, 訊息=[{reply.Message}]");

            SorOrder sorOrder = order as SorOrder;//強制轉型 Order ->SorOrder
            // OriginalData is the pair of fields and table built by the *ReplyImpl methods.
            // OrderSt is read again here to set SorOrderState before the pool updates the order.
            var data = (string[])(((object[])reply.OriginalData)[0]);

            SorFields fields = (SorFields)(((object[])reply.OriginalData)[1]);

            int value = 0;
            int.TryParse(data[fields["OrderSt"].Index], out value);
            sorOrder.SorOrderState = (TSorOrderSt)value;

            // Success reports Submited with quantity 0; rejection reports the whole ordered
            // quantity as affected.
            if (reply.RequestSuccess)
            {
                _orderPool.OnOrderOk(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.Submited, order, reply.Message, 0);
            }
            else
            {
                _orderPool.OnOrderFailed(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.Rejected, order, reply.Message, order.O_Quantity);
            }
        }

        private void OnDealReplyImpl(string[] flds, SorFields fields)
        {
            ReplyWork reply;
            var data = new object[] { flds, fields };
            string reqSorRID;
            // Optional fields go through TryGetFieldValue and become empty strings when absent;
            // DealPri, DealQty and OrderSt are indexed directly.
            TryGetFieldValue("OrgSorRID", flds, fields,out reqSorRID);
            string orderNo;
            TryGetFieldValue("AckKey", flds, fields, out orderNo);
            string odno;
            TryGetFieldValue("OrdNo", flds, fields, out odno);
            string message ;
            TryGetFieldValue("LastMessage", flds, fields, out message);
            string dealTime;
            TryGetFieldValue("LastDealHHMMSSsss", flds, fields, out dealTime);
            double dealPri = -1;
            double.TryParse(flds[fields["DealPri"].Index], out dealPri);
            int dealQty = -1;
            int.TryParse(flds[fields["DealQty"].Index], out dealQty);
            int st = -1;

            int.TryParse(flds[fields["OrderSt"].Index], out st);
            TSorOrderSt status = (TSorOrderSt)st;
            // Fills become deal replies keyed by OrgSorRID. Stopped and the Send1Ok scenarios
            // become cancels with quantity and price 0, keyed by AckKey and OrgSorRID. NewReject
            // becomes an order failure keyed by AckKey. Other states are ignored.
            switch (status)
            {
                case TSorOrderSt.PartFilled://部分成交
                case TSorOrderSt.FullFilled://全部成交
                    reply = ReplyWork.BuildDealReply(new string[] { reqSorRID }, dealQty, dealPri, dealTime, message, data);
                    _orderPool.SendWork(reply);
                    break;

                case TSorOrderSt.Stopped:
                case TSorOrderSt.Send1OkRcv1Reject:
                case TSorOrderSt.Send1OkPoll1Reject://刪單連線異常 //[改量]Scenario#4：送1成功 拖2失敗(改量刪單)
                    _orderPool.SendWork(ReplyWork.BuildCancelOKReply(new string[] { orderNo , reqSorRID}, 0, 0, message, data));
                    break;
                case TSorOrderSt.NewReject:
                    reply = ReplyWork.BuildOrderFailedReply(new string[] { orderNo }, reqSorRID, odno,message , data);
                    _orderPool.SendWork(reply);
                    break;
            }
        }

        protected override void ProcessDealReply(ReplyWork reply, Order order)
        {
            InfoLog($"[處理Sor回報] 狀態={reply.TypeString}, OrderID={order.OrderID}, RegID={order.RegID}, SearchKeys={reply.SearchKeys.DisplayString("|")}, 訊息=[{reply.Message}]");

            SorOrder sorOrder = order as SorOrder;//強制轉型 Order ->SorOrder
            var data = (string[])(((object[])reply.OriginalData)[0]);
            SorFields fields = (SorFields)(((object[])reply.OriginalData)[1]);
            int value = 0;
            int.TryParse(data[fields["OrderSt"].Index], out value);
            sorOrder.SorOrderState = (TSorOrderSt)value;

            // Each deal report becomes a single deal. After OnDeal updates the order, Dealed is
            // raised if the order is now Filled, otherwise Dealing.
            DealReplyData replyData = DealReplyData.BuildDealbySingle(reply.DealTime, reply.DealPrice, reply.DealQty);

            _orderPool.OnDeal(replyData, reply, order);
            DealReplyFlag flag = order.State == OrderState.Filled ? DealReplyFlag.Dealed : DealReplyFlag.Dealing;
            OnDealReply?.Invoke(flag, order, replyData, "");
        }

        #region Send Request Method

        /// <summary>
        /// 新委託下單
        /// </summary>
        /// <param name="order">委託單資訊</param>
        /// <returns></returns>
        protected override bool doSendOrder(Order order)
        {
            try
            {
                // The request is built before registering, so a build failure goes to the catch
                // and leaves no entry in the pool.
                string order_String = BuildNewOrderString(order);

                InfoLog($"委託單加入監管: {order}");
                // Registering before sending means the pool already holds the order when an
                // acknowledgement comes back.
                _orderPool.OnOrderSend(order.RegID, order);
                // A failed send is reported as a send failure, as a failure to build the request is.
                if (!SendSorRequest(order_String))
                {
                    OnOrderReply(OrderReplyFlag.SendFailed, order, "送單失敗", 0);
                    return false;
                }
                InfoLog("Sor 送單流程結束");
                return true;
            }
            catch (Exception e)
            {
                ErrorLog($"送單失敗:{e.Message}|{e.StackTrace}");
                OnOrderReply(OrderReplyFlag.SendFailed, order, "送單失敗:" + e.Message, 0);
                return false;
            }
        }

        /// <summary>
        /// 刪/改單
        /// </summary>
        /// <param name="order">委託單資訊</param>
        /// <returns></returns>
        protected override bool doCancelOrder(Order order)
        {
            try
            {
                // Each cancel gets a fresh key from the same counter as RegIDs; the key goes into
                // the request header and registers the cancel in the pool. The send result is not
                // checked, so the method returns true once building and registering succeed.
                order.CancelKey = GenerateRegID().ToString();
                string orderStr = BuildCancelOrderString(order);
                InfoLog($"委託單加入刪單監管: {order}");
                _orderPool.OnOrderCancel(order.CancelKey, order);
                SendSorRequest(orderStr);
                InfoLog("Sor 送單流程結束");
                return true;
            }
            catch (Exception e)
            {
                ErrorLog($"刪單失敗:{e.Message}|{e.StackTrace}");
                OnOrderReply(OrderReplyFlag.ModifyFail, order, "刪單失敗:" + e.Message, 0);
                return false;
            }
        }

        protected override string GetSignNewOrderString(Order order)
        {
            // The body is built with sign false, which leaves out the DigSgn field and keeps
            // BuildNewOrderStringBody from calling back here. That unsigned string is what the
            // signer signs.
            string str = BuildNewOrderStringBody(order, GetNewOrderMethodNameByOrder(order), false);
            return order.AccRec.DigSgnCreater.Sign(str);
        }

        protected override string GetSignCancelOrderString(Order order)
        {
            // Only the cancel body is signed, without the header line or the signature field.
            string str = BuildCancelOrderStringBody(order);
            return order.AccRec.DigSgnCreater.Sign(str);
        }

        /// <summary>
        /// 建立下單時的請求控制字串(送單用)
        /// </summary>
        protected string BuildNewOrderString(Order order)
        {
            string method;
            string denoteOfMsg = "";
            method = GetNewOrderMethodNameByOrder(order);

            // An account whose request tables lack this method throws here; doSendOrder catches it
            // and reports a send failure.
            if (!TryGetReqTableID(method, out denoteOfMsg))
            {
                throw new Exception("此帳號沒有" + method + "的權限");//若沒選到下單izone 目前只會到這裡 service not available 
            }

            string body = BuildNewOrderStringBody(order, method);
            if (body.Length == 0)
            {
                throw new Exception("組合電文失敗");
            }
            // Example: RegID 7 and table ID T give five dashes, 7, the separator and T on the
            // first line, then a newline and the body.
            return $"-----{order.RegID}{_SPLIT}{denoteOfMsg}\n" + body; // ReqTableID + 指令表內容
        }

        protected string GetNewOrderMethodNameByOrder(Order order)
        {
            // The night markets map to the Fr* request names; any other market gives an empty
            // name.
            switch (order.Symbol.Market) {
                case MarketType.TwFuture: return "TwfNew";
                case MarketType.TwStock: return "TwsNew";
                case MarketType.NightFuture: return "FrfNew";
                case MarketType.NightStock: return "FrsNew";
                default: return "";
            }
        }

        protected string BuildNewOrderStringBody(Order order, string method, bool sign = true)
        {
            try
            {
                //* (下單量>0) 
                DigSgnCreater digSgn = order.AccRec.DigSgnCreater;

                Dictionary<string, string> dataMap = new Dictionary<string, string>();
                switch (method)
                {
                    case "TwfNew": dataMap = BuildTwFutureNewOrderRequestMap(order); break;
                    case "TwsNew": dataMap = BuildTwStockNewOrderRequestMap(order); break;
                    case "FrfNew": dataMap = BuildFrFutureNewOrderRequestMap(order); break;
                    case "FrsNew": dataMap = BuildFrStockNewOrderRequestMap(order); break;
                }

                string str;
                // With signing on, the signature over the unsigned body is stored in DigSgn and
                // the body is rebuilt with that field included; otherwise DigSgn is left out.
                if (EnableDigSgn && sign) {
                    dataMap["DigSgn"] = GetSignNewOrderString(order);
                    str = BuildRequestString(method, dataMap, true);
                } else {
                    str = BuildRequestString(method, dataMap);
                }

                return str;
            }
            catch (Exception e)
            {
                // On failure, listeners are notified and an empty string is returned.
                // BuildNewOrderString treats an empty body as a failure and sends nothing.
                OnOrderReply?.Invoke(OrderReplyFlag.Rejected, order, $"組合電文失敗: TradeID={order.TradeID}, OrderID={order.OrderID}, RegID={order.RegID}, Symbol={order.Symbol.SymbolCode}, Qty={order.O_Quantity}, Price={order.O_Price}" + " |原因:" + e.Message + "|" + e.GetSimplifiedStackTrace(), 0);
            }

            return "";
        }

        protected virtual string BuildCancelOrderString(Order order)
        {
            string msgMethod;
            // Each market has its own change-quantity table. An account lacking it, or an unknown
            // market, throws an ArgumentException, which doCancelOrder reports as ModifyFail.
            switch (order.Symbol.Market)
            {
                case MarketType.TwStock:
                    if (!TryGetReqTableID("TwsChgQty", out msgMethod))
                    {
                        throw new ArgumentException($"無可用刪單管道[{order.Symbol.Market}](有可能是沒有權限)");
                    }
                    break;

                case MarketType.TwFuture:
                    if (!TryGetReqTableID("TwfChgQty", out msgMethod))
                    {
                        throw new ArgumentException($"無可用刪單管道[{order.Symbol.Market}](有可能是沒有權限)");
                    }
                    break;

                case MarketType.NightStock:
                    if (!TryGetReqTableID("FrsChgQty", out msgMethod))
                    {
                        throw new ArgumentException($"無可用刪單管道[{order.Symbol.Market}](有可能是沒有權限)");
                    }
                    break;

                case MarketType.NightFuture:
                    if (!TryGetReqTableID("FrfChgQty", out msgMethod))
                    {
                        throw new ArgumentException($"無可用刪單管道[{order.Symbol.Market}](有可能是沒有權限)");
                    }
                    break;

                default:
                    throw new ArgumentException($"無法識別商品市場別[{order.Symbol.M_Code}:{order.Symbol.Market}]");
            }

            string drFld = $"-----{order.CancelKey}{_SPLIT}{msgMethod}{'\n'}";

            // The signature of the body is appended after one more separator whatever EnableDigSgn
            // returns, so the account must hold a loaded signer.
            string requestMsg = BuildCancelOrderStringBody(order) +
                string.Format("{0}{1}", _SPLIT, GetSignCancelOrderString(order));

            return drFld + requestMsg;
        }

        protected virtual string BuildCancelOrderStringBody(Order order)
        {
            // The body is 0 and the separator, followed by the branch number, order number and
            // OrigOrderKey joined by hyphens.
            return string.Format("0{0}{1}-{2}-{3}", _SPLIT, order.AccRec.BranchNo, order.OrderNo, order.OrigOrderKey);
        }

        protected string TransToSorSideString(OrderSide side)
        {
            switch (side)
            {
                case OrderSide.Buy: return "B";
                case OrderSide.Sell: return "S";
                default: return "";
            }
        }

        protected string TransToFutureSorETypeString(OrderEType type)
        {
            switch (type)
            {
                // New gives D, Cover O and DayTrade C; Auto and any other value give A.
                case OrderEType.New: return "D";
                case OrderEType.Cover: return "O";
                case OrderEType.DayTrade: return "C";
                case OrderEType.Auto:
                default: return "A";
            }
        }

        protected string TransToStockSorEtypeString(OrderEType type)
        {
            switch (type)
            {
                // StkIOC gives C and StkFOK gives D; MOO and every other type fall back to G.
                case OrderEType.StkIOC: return "C";
                case OrderEType.StkFOK: return "D";
                case OrderEType.MOO:
                default: return "G";
            }
        }

        protected string TransToSorPTypeString(OrderPType type)
        {
            /*
             * M:市價
             * L:限價
             * S:停損市價（含期貨停損限價）
             * s:停損限價（只有券商單用到）（代表股票交易性）
             */
            switch (type)
            {
                case OrderPType.Market: return "M";
                case OrderPType.Limit: return "L";
                case OrderPType.Stop: return "S";
                case OrderPType.StopLimit: return "s";
                default: return "";
            }
        }

        protected string TransToSorTIFString(TimeInForce tif)
        {
            switch (tif)
            {
                case TimeInForce.ROD: return "R";
                case TimeInForce.IOC: return "I";
                case TimeInForce.FOK: return "F";
                default: return "";
            }
        }

        /// <summary>
        /// 查詢這個帳號的庫存
        /// </summary>
        /// <param name="acc"></param>
        protected override void doQueryInventory(AccRec acc)
        {
            doQueryInventory(_client, acc);
        }

        /// <summary>
        /// 查詢這個帳號的下單記錄
        /// </summary>
        /// <param name="acc"></param>
        protected override void doQueryOrder(AccRec acc)
        {
            doQueryOrder(_client, acc);
        }

        protected virtual string BuildQueryInventoryString(AccRec acc, string idTitle, string tskName)
        {
            // Example: title Q, account key K, task T, branch 1 and account 2 give five dashes,
            // Q:K, then T, bkno=1 and ivac=2 joined by the separator. A subac field is added only
            // when SubNo is set.
            string drFld = $"-----{idTitle}:{acc.AccKey}{_SPLIT}{tskName}{_SPLIT}bkno={acc.BranchNo}{_SPLIT}ivac={acc.AccNo}";
            if (!string.IsNullOrEmpty(acc.SubNo)) {
                drFld += $"{_SPLIT}subac={acc.SubNo}";
            }
            return drFld;
        }

        protected virtual void doQueryOrder(SorClient client, AccRec acc)
        {
            string drFld = "-----1";

            // Order queries go out as message code 131 with the fixed body of five dashes and 1.
            client.SendSorRequest(131u, drFld);
        }

        protected void APReadyEncryptLogging(SorTaskResult result)
        {
            try
            {
                // The raw sign result is encrypted and Base64-encoded before logging; any failure
                // is written as an error and does not stop the login.
                string hisMsg = new AESCrypter(Encoding.UTF8, ENCRYPTER_IV_API_KEY, _USER_DEF).EncryptToByteAndToBase64String(Encoding.UTF8, result.OrigResult);
                _selfLogger.WriteLog(Logger.ELogType.Info, "[OnSorAPReady]:" + hisMsg + "\n");
            }
            catch (Exception e)
            {
                _selfLogger.WriteLog(Logger.ELogType.Error, "[OnSorAPReady]Error:" + e.Message + "\n");
            }
        }
        
        private bool TryGetFieldValue(string name,string[] flds,SorFields fields,out string outString)
        {
            try
            {
                // The OrgSorRID field must exist and the line must be longer than its index before
                // the named field is read. A missing field or an exception gives an empty string
                // and false.
                if(fields["OrgSorRID"] == null)
                {
                    outString = "";
                    return false;
                }
                if (flds.Length > fields["OrgSorRID"].Index && fields.NameField(name) != null)
                {
                    outString = flds[fields.NameField(name).Index];
                    return true;
                }
                else
                {
                    outString = "";
                    return false;
                }
            }
            catch (Exception e)
            {
                WarnLog($"解析Sor欄位資訊發生錯誤: fields={name} 原因:{e.Message}|{e.GetSimplifiedStackTrace()}");
                outString = "";
                return false;
            }
        }

        private DateTime? GetSorNullableDateTime(string time)
        {
            DateTime _time;

            // A two-digit hour is tried first and a one-digit hour second; for example, 93015123
            // fails the first format and the second gives 09:30:15.123. Neither format holds a
            // date, so today's date is used, and text matching neither gives null.
            if (!DateTime.TryParseExact(time, "HHmmssfff", null, DateTimeStyles.None, out _time)) {
                return DateTime.TryParseExact(time, "Hmmssfff", null, DateTimeStyles.None, out _time) ? (DateTime?)_time : null;
            }

            return _time;
        }

        private string BuildRequestString(string requestName, Dictionary<string, string> dataMap, bool inputSignValue=false)
        {
            string d = "";
            string rtn = "";
            //* 依照每個sorField順序，將dataMap中的直帶入後輸出
            var table = _tablesManager.ReqTable(requestName);

            if (table == null) {
                throw new Exception("找不到指令表");
            }
            var reqFields = table.Fields;

            for (uint i = 0; i < reqFields.Count; i++)
            {
                SorField field = reqFields.IndexField(i);
                if (field == null)
                {
                    continue;
                }
                // DigSgn is left out unless the caller has already put the signature in the map,
                // so the unsigned text signed earlier lacks that field entirely.
                if(field.Properties.Name=="DigSgn" && !inputSignValue)
                {
                    continue;
                }
                if (dataMap.ContainsKey(field.Properties.Name))
                {
                    rtn = rtn + d + dataMap[field.Properties.Name];
                }
                else
                {
                    rtn = rtn + d;
                }
                d = _SPLIT.ToString();
            }
            return rtn;
        }

        /// <summary>
        /// Pre-increment, so the first ID is 1; doCancelOrder also draws its CancelKeys from this
        /// counter.
        /// </summary>
        protected override int GenerateRegID() { return ++_regid; }

        protected bool TryGetReqTableID(string tableName, out string tableID)
        {
            // The table IDs come from the sign result that OnSorApReady parses into the manager.
            return _tablesManager.TryGetReqTableID(tableName, out tableID);
        }

        #endregion
    }
}
