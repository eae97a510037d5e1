// Stand-in for the SOR gateway API client (Core.BaseBroker.BaseSorBroker.SorCsApi.SorClient and its
// callbacks), called by BaseSorBroker, FentaVio and TelmeTro. A small in-process gateway: log-on
// answers with the account and request/report tables of the user (a user is opened by its first
// log-on, later log-ons must give the same password); orders and cancels are matched by AlriNex's
// MockExchange (market engine, prices from MockQuote) and acknowledged (0x81), reported and filled
// through the callbacks; inventory (0x80) and order (131) queries answer from the orders and fills
// the gateway holds.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using AlriNex;
using AlriNex.Enum;
using AlriNex.Factory;

namespace Core.BaseBroker.BaseSorBroker.SorCsApi
{
    public delegate void OnSorConnectEvent(SorClient sender, string errmsg);
    public delegate void OnSorApReadyEvent(SorClient sender);
    public delegate void OnSorTaskResultEvent(SorClient sender, SorTaskResult result);
    public delegate void OnSorRequestAckEvent(SorClient sender, uint msgCode, string result);
    public delegate void OnSorReportEvent(SorClient sender, string result);

    public class SorClient
    {
        public const uint MSG_ORDER = 0x81;
        public const uint MSG_TASK = 0x80;
        public const uint MSG_QUERY_ORDER = 131;
        private const char SPLIT = '\u0001';
        private const string BRANCH = "F001";

        private static int _seq = 0;
        private static readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        // account key -> symbol -> {bid, ask}
        private static readonly Dictionary<string, Dictionary<string, int[]>> _positions = new Dictionary<string, Dictionary<string, int[]>>();

        private readonly object _lock = new object();
        private readonly BlockingCollection<Action> _callbacks = new BlockingCollection<Action>();
        private readonly MockExchange _exchange = new MockExchange(new MarketEngineFactory());
        private readonly Dictionary<string, object> _bySendKey = new Dictionary<string, object>();
        private readonly Dictionary<string, SorOrd> _byExKey = new Dictionary<string, SorOrd>();
        private readonly Dictionary<string, SorOrd> _bySorRid = new Dictionary<string, SorOrd>();
        private readonly Dictionary<string, SorCancel> _cancelByExKey = new Dictionary<string, SorCancel>();
        private readonly List<SorOrd> _orders = new List<SorOrd>();
        private string _user;

        public OnSorConnectEvent OnSorConnectEvent { get; set; }
        public OnSorApReadyEvent OnSorApReadyEvent { get; set; }
        public OnSorTaskResultEvent OnSorTaskResultEvent { get; set; }
        public OnSorRequestAckEvent OnSorRequestAckEvent { get; set; }
        public OnSorReportEvent OnSorReportEvent { get; set; }

        public bool Flag { get; }
        public SorTaskResult SgnResult { get; private set; }

        public SorClient(bool flag)
        {
            Flag = flag;
            _exchange.OnAck += Exchange_OnAck;
            _exchange.OnOrder += (key, acct, symb, type, dir, qty, price, trig) => OnExchange(key, o => ReportAccepted(o));
            _exchange.OnDeal += Exchange_OnDeal;
            _exchange.OnCancel += Exchange_OnCancel;
            _exchange.OnReject += Exchange_OnReject;
            new Thread(() => { foreach (var cb in _callbacks.GetConsumingEnumerable()) cb(); }) { IsBackground = true, Name = "SorClient" }.Start();
        }

        #region log-on
        public void Connect(string host, string param, string id, string pwd)
        {
            string err = "";
            lock (_users)
            {
                if (string.IsNullOrEmpty(host)) err = "無連線主機";
                else if (string.IsNullOrEmpty(id)) err = "帳號錯誤";
                else if (_users.TryGetValue(id, out string known) && known != pwd) err = "密碼錯誤";
                else _users[id] = pwd;
            }
            if (err != "")
            {
                Post(() => OnSorConnectEvent?.Invoke(this, err));
                return;
            }
            _user = id;
            SgnResult = BuildSgnResult(id);
            Post(() => OnSorConnectEvent?.Invoke(this, ""));
            Post(() => OnSorApReadyEvent?.Invoke(this));
        }

        public void Disconnect()
        {
            _user = null;
            Post(() => OnSorConnectEvent?.Invoke(this, "連線已中斷"));
        }

        private static SorTaskResult BuildSgnResult(string id)
        {
            var tables = new List<SorTable>
            {
                new SorTable("head", "sgnact").Add("0"),
                // one futures account (domestic and overseas) per user, certificate by user id
                new SorTable("Accs", "BrkNo", "IvacNo", "SubacNo", "CaType", "MktFlag", "CertDesc").Add(BRANCH, id, "", "1", "10", id),
                new SorTable("ReqTables", "Name", "ID").Add("TwfNew", "1").Add("TwfChgQty", "2").Add("FrfNew", "3").Add("FrfChgQty", "4"),
                new SorTable("req.TwfNew", "ClOrdID", "UsrDef", "BrkNo", "IvacNo", "SubacNo", "Side", "Symbol", "TIF", "PriType", "Price", "Qty", "PosEff", "DigSgn"),
                new SorTable("req.FrfNew", "ClOrdID", "UsrDef", "BrkNo", "IvacNo", "SubacNo", "Side", "ExchgID", "Symbol", "TIF", "PriType", "Price", "Price2", "Qty", "PosEff", "SalesNo", "SegMkt", "ExchgMkt", "GTDateYYYYMMDD", "DigSgn"),
            };
            foreach (var p in new[] { "Twf", "Frf" })
            {
                tables.Add(new SorTable($"ord.{p}Ord", SorOrd.ORD_FIELDS));
                tables.Add(new SorTable($"rpt.{p}New", "OrgSorRID", "OrdNo", "BrkNo", "IvacNo", "SubacNo", "Symbol", "OrderSt", "Pri", "Qty", "LastMessage"));
                tables.Add(new SorTable($"rpt.{p}Chg", "ReqSorRID", "OrgSorRID", "OrdNo", "ReqStep", "ReqQty", "Pri", "LastMessage"));
                tables.Add(new SorTable($"rpt.{p}Deal", "OrgSorRID", "AckKey", "OrdNo", "OrderSt", "DealPri", "DealQty", "LastDealHHMMSSsss", "LastMessage"));
            }
            return new SorTaskResult("sgn:" + id, tables);
        }
        #endregion

        #region requests
        public void SendSorRequest(uint msgCode, string msg)
        {
            if (_user == null) throw new InvalidOperationException("尚未登入");
            switch (msgCode)
            {
                case MSG_ORDER: OnOrderRequest(msg); break;
                case MSG_TASK: OnTaskRequest(msg); break;
                case MSG_QUERY_ORDER: OnQueryOrder(); break;
                default: throw new ArgumentException($"不支援的訊息 0x{msgCode:x}");
            }
        }

        private void OnOrderRequest(string msg)
        {
            var lines = msg.Split('\n');
            var head = lines[0].Substring(5).Split(SPLIT);
            string regId = head[0];
            string tableId = head.Length > 1 ? head[1] : "";
            string[] values = lines.Length > 1 ? lines[1].Split(SPLIT) : new string[0];
            string sorRid = "";
            Action submit = null;
            try
            {
                switch (tableId)
                {
                    case "1": sorRid = NewOrder("Twf", SgnResult.NameTable("req.TwfNew").Fields, values, out submit); break;
                    case "3": sorRid = NewOrder("Frf", SgnResult.NameTable("req.FrfNew").Fields, values, out submit); break;
                    case "2":
                    case "4": sorRid = CancelOrder(values, out submit); break;
                }
            }
            catch (Exception)
            {
                sorRid = "";
                submit = null;
            }
            // the request is acknowledged before the exchange sees it
            Post(() => OnSorRequestAckEvent?.Invoke(this, MSG_ORDER, regId + SPLIT + sorRid));
            submit?.Invoke();
        }

        private string NewOrder(string prefix, SorFields fields, string[] values, out Action submit)
        {
            Func<string, string> v = name => fields[name] != null && fields[name].Index < values.Length ? values[fields[name].Index] : "";
            submit = null;
            if (v("IvacNo") != _user) return "";
            var ord = new SorOrd
            {
                SorRid = NextKey("R"),
                OrdNo = NextKey("N"),
                Prefix = prefix,
                BrkNo = v("BrkNo"),
                IvacNo = v("IvacNo"),
                SubacNo = v("SubacNo"),
                Symbol = v("Symbol"),
                Exchange = prefix == "Twf" ? "TAIFEX" : v("ExchgID"),
                Side = v("Side"),
                PriType = v("PriType"),
                TIF = v("TIF"),
                Pri = decimal.Parse(string.IsNullOrEmpty(v("Price")) ? "0" : v("Price"), CultureInfo.InvariantCulture),
                Qty = int.Parse(v("Qty")),
            };
            decimal trig = 0;
            if (prefix == "Frf" && (ord.PriType == "S" || ord.PriType == "s"))
            {
                trig = ord.Pri;
                decimal.TryParse(v("Price2"), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal p2);
                ord.Pri = p2;
            }
            string type = ord.PriType == "M" ? "M" : ord.PriType == "L" ? "L" : ord.PriType == "S" ? "S" : "SL";
            string sendKey = NextKey("S");
            lock (_lock)
            {
                _bySendKey[sendKey] = ord;
                _bySorRid[ord.SorRid] = ord;
                _orders.Add(ord);
            }
            string text = string.Join(",", sendKey, ord.AccKey, ord.ExSymbol, type, ord.Side, ord.TIF == "R" ? "R" : "I",
                ord.Qty, ord.Pri.ToString(CultureInfo.InvariantCulture), trig.ToString(CultureInfo.InvariantCulture));
            submit = () =>
            {
                try
                {
                    _exchange.NewOrder(text);
                }
                catch (ArgumentException e)
                {
                    lock (_lock)
                    {
                        ord.St = TSorOrderSt.NewReject;
                        ord.Accepted = true;
                        ReportNew(ord, e.Message);
                    }
                }
            };
            return ord.SorRid;
        }

        private string CancelOrder(string[] values, out Action submit)
        {
            // body: 0, BranchNo-OrderNo-OrigOrderKey
            submit = null;
            string origKey = values[1].Split('-').Last();
            SorOrd ord;
            lock (_lock)
            {
                if (!_bySorRid.TryGetValue(origKey, out ord) || ord.ExKey == null) return "";
            }
            var cancel = new SorCancel { SorRid = NextKey("R"), Order = ord };
            string sendKey = NextKey("S");
            lock (_lock) _bySendKey[sendKey] = cancel;
            string text = string.Join(",", sendKey, ord.ExKey, ord.ExSymbol);
            submit = () => _exchange.CancelOrder(text);
            return cancel.SorRid;
        }

        private void OnTaskRequest(string msg)
        {
            // -----workID, task, key=value...
            var flds = msg.Substring(5).Split(SPLIT);
            string workId = flds[0];
            string task = flds.Length > 1 ? flds[1] : "";
            var args = flds.Skip(2).Select(f => f.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2).ToDictionary(kv => kv[0], kv => kv[1]);
            args.TryGetValue("bkno", out string bkno);
            args.TryGetValue("ivac", out string ivac);
            args.TryGetValue("subac", out string subac);
            string accKey = AccKey(bkno, ivac, subac ?? "");

            SorTable table;
            Dictionary<string, int[]> pos;
            lock (_positions)
            {
                _positions.TryGetValue(accKey, out pos);
                pos = pos == null ? new Dictionary<string, int[]>() : pos.ToDictionary(kv => kv.Key, kv => (int[])kv.Value.Clone());
            }
            if (ivac != _user)
            {
                table = new SorTable("records", "Error").Add("無此帳號權限: " + accKey);
            }
            else if (task == "QINV")
            {
                table = new SorTable("records", "FutNo", "TotalBid", "TotalAsk", "ProductId", "NowOTQtyB", "NowOTQtyS");
                foreach (var p in pos.Where(p => p.Key.EndsWith("|TAIFEX")))
                {
                    string code = p.Key.Split('|')[0];
                    table.Add(code, p.Value[0].ToString(), p.Value[1].ToString(), code, p.Value[0].ToString(), p.Value[1].ToString());
                }
            }
            else if (task == "sgtp.account.openPositions")
            {
                table = new SorTable("records", "SYMBOL", "LONG");
                foreach (var p in pos.Where(p => !p.Key.EndsWith("|TAIFEX")))
                    table.Add(p.Key.Split('|')[0], (p.Value[0] - p.Value[1]).ToString());
            }
            else
            {
                table = new SorTable("records", "Error").Add("不支援的查詢: " + task);
            }
            var result = new SorTaskResult(workId, new[] { table });
            Post(() => OnSorTaskResultEvent?.Invoke(this, result));
        }

        private void OnQueryOrder()
        {
            var lines = new List<string>();
            lock (_lock)
            {
                foreach (var ord in _orders)
                {
                    lines.Add(ord.Prefix + "Ord");
                    lines.Add(string.Join(SPLIT.ToString(), ord.OrdRow()));
                    foreach (var deal in ord.Deals)
                    {
                        lines.Add("");
                        lines.Add(string.Join(SPLIT.ToString(), deal));
                    }
                }
            }
            if (lines.Count > 0)
            {
                string report = string.Join("\n", lines);
                Post(() => OnSorReportEvent?.Invoke(this, report));
            }
        }
        #endregion

        #region exchange replies
        private void Exchange_OnAck(string sendKey, string orderKey, string acct, string symb)
        {
            lock (_lock)
            {
                if (!_bySendKey.TryGetValue(sendKey, out object req)) return;
                if (req is SorOrd ord)
                {
                    ord.ExKey = orderKey;
                    _byExKey[orderKey] = ord;
                }
                else if (req is SorCancel cancel)
                {
                    _cancelByExKey[orderKey] = cancel;
                    cancel.Order.PendingCancel = cancel;
                }
            }
        }

        private void Exchange_OnDeal(string orderKey, string acct, string symb, EDirection dir, decimal price, uint qty, uint orderQty)
        {
            OnExchange(orderKey, ord =>
            {
                ReportAccepted(ord);
                ord.DealQty += (int)qty;
                ord.St = ord.DealQty >= ord.Qty ? TSorOrderSt.FullFilled : TSorOrderSt.PartFilled;
                string time = DateTime.Now.ToString("HHmmssfff");
                ord.Deals.Add(new[] { time, price.ToString(CultureInfo.InvariantCulture), qty.ToString() });
                lock (_positions)
                {
                    if (!_positions.TryGetValue(ord.AccKey, out var pos)) _positions[ord.AccKey] = pos = new Dictionary<string, int[]>();
                    if (!pos.TryGetValue(ord.ExSymbol, out var bidAsk)) pos[ord.ExSymbol] = bidAsk = new int[2];
                    bidAsk[ord.Side == "B" ? 0 : 1] += (int)qty;
                }
                Report(ord.Prefix + "Deal", ord.SorRid, ord.SorRid, ord.OrdNo, ((int)ord.St).ToString(), price.ToString(CultureInfo.InvariantCulture), qty.ToString(), time, "成交");
            });
        }

        private void Exchange_OnCancel(string orderKey, uint orderQty, uint cancelQty, string msg)
        {
            OnExchange(orderKey, ord =>
            {
                ReportAccepted(ord);
                ord.CancelQty += (int)cancelQty;
                var cancel = ord.PendingCancel;
                ord.PendingCancel = null;
                if (cancel != null)
                {
                    ord.St = TSorOrderSt.Finished;
                    Report(ord.Prefix + "Chg", cancel.SorRid, ord.SorRid, ord.OrdNo, ((int)TSorOrderSt.Finished).ToString(), cancelQty.ToString(), ord.Pri.ToString(CultureInfo.InvariantCulture), msg);
                }
                else
                {
                    ord.St = TSorOrderSt.ExchgKilled;
                    ReportNew(ord, msg);
                }
            });
        }

        private void Exchange_OnReject(string orderKey, string msg)
        {
            lock (_lock)
            {
                if (_cancelByExKey.TryGetValue(orderKey, out SorCancel cancel))
                {
                    var ord = cancel.Order;
                    if (ord.PendingCancel == cancel) ord.PendingCancel = null;
                    Report(ord.Prefix + "Chg", cancel.SorRid, ord.SorRid, ord.OrdNo, ((int)TSorOrderSt.NewReject).ToString(), "0", ord.Pri.ToString(CultureInfo.InvariantCulture), msg);
                    return;
                }
            }
            OnExchange(orderKey, ord =>
            {
                ord.St = TSorOrderSt.NewReject;
                ord.Accepted = true;
                ReportNew(ord, msg);
            });
        }

        private void OnExchange(string orderKey, Action<SorOrd> action)
        {
            lock (_lock)
            {
                if (_byExKey.TryGetValue(orderKey, out SorOrd ord)) action(ord);
            }
        }

        private void ReportAccepted(SorOrd ord)
        {
            if (ord.Accepted) return;
            ord.Accepted = true;
            ord.St = TSorOrderSt.Accepted;
            ReportNew(ord, "委託成功");
        }

        private void ReportNew(SorOrd ord, string msg)
        {
            Report(ord.Prefix + "New", ord.SorRid, ord.OrdNo, ord.BrkNo, ord.IvacNo, ord.SubacNo, ord.Symbol, ((int)ord.St).ToString(), ord.Pri.ToString(CultureInfo.InvariantCulture), ord.Qty.ToString(), msg);
        }

        private void Report(string rptTable, params string[] row)
        {
            string prefix = rptTable.Substring(0, 3);
            string report = prefix + "Ord" + SPLIT + rptTable + "\n" + string.Join(SPLIT.ToString(), row);
            Post(() => OnSorReportEvent?.Invoke(this, report));
        }
        #endregion

        private void Post(Action callback) => _callbacks.Add(callback);

        private static string NextKey(string prefix) => prefix + Interlocked.Increment(ref _seq).ToString("D8");

        private static string AccKey(string brkNo, string ivacNo, string subacNo) => string.IsNullOrEmpty(subacNo) ? $"{brkNo}-{ivacNo}" : $"{brkNo}-{ivacNo}-{subacNo}";

        private class SorCancel
        {
            public string SorRid;
            public SorOrd Order;
        }

        private class SorOrd
        {
            public static readonly string[] ORD_FIELDS = { "OrgSorRID", "OrdNo", "BrkNo", "IvacNo", "SubacNo", "Symbol", "Side", "PriType", "TIF", "Pri", "Qty", "DealQty", "CancelQty", "OrderSt" };

            public string SorRid, OrdNo, Prefix, BrkNo, IvacNo, SubacNo, Symbol, Exchange, Side, PriType, TIF, ExKey;
            public decimal Pri;
            public int Qty, DealQty, CancelQty;
            public bool Accepted;
            public TSorOrderSt St = TSorOrderSt.Sending;
            public SorCancel PendingCancel;
            public readonly List<string[]> Deals = new List<string[]>();

            public string AccKey => SorClient.AccKey(BrkNo, IvacNo, SubacNo);
            public string ExSymbol => Symbol + "|" + Exchange;

            public string[] OrdRow() => new[] { SorRid, OrdNo, BrkNo, IvacNo, SubacNo, Symbol, Side, PriType, TIF, Pri.ToString(CultureInfo.InvariantCulture),
                Qty.ToString(), DealQty.ToString(), CancelQty.ToString(), ((int)St).ToString() };
        }
    }
}
