/*
 * Acts as a SorCs futures broker adapter. It sends inventory queries for domestic and foreign
 * futures and turns the returned tables into net position reports. It also builds signed native
 * order strings and field maps for new and cancel orders. Each query is tagged with a
 * four-character prefix plus the account key, and the result handler reads both back from the
 * WorkID to pick the account and the parser. Both parsers collect every row of every table and
 * raise OnQueryInventoryReply once per result. Stock order maps are rejected with an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using Core.BaseBroker;
using Core.BaseBroker.BaseSorBroker.SorCsApi;
using Core.BaseBroker.Attributes;
using Core.BaseBroker.BaseSorBroker;
using PresidentDigSgn;

namespace TelmeTro
{
    /// <summary>
    /// TelmeTro 期貨SorCs Broker。 
    /// </summary>
    [Description("統一期貨")]
    [DefaultBrokerConnectFileAttribute("統一期貨")]
    public class TelmeTro : BaseSorBroker
    {
        /// <summary>
        /// TelmeTro Broker名稱。 
        /// </summary>
        public const string BROKER_NAME = "統一期貨";

        /// <summary>
        /// 帳號市場別中內期的位元。
        /// </summary>
        private const int TwFutureAccMarket = 2;
        /// <summary>
        /// 帳號市場別中外期的位元。
        /// </summary>
        private const int FrFutureAccMarket = 8;

        /// <summary>
        /// TelmeTro BrokerID。
        /// </summary>
        public override string BrokerID { get; } = "PS";
        /// <summary>
        /// 券商系統中,表格名稱ORD_ID的編號。
        /// </summary>
        public override string ArkOrdID { get; } = "ORDER_PS";

        /// <summary>
        /// 啟用委託書產生。
        /// </summary>
        protected override bool EnableDigSgn { get; } = true;

        /// <summary>
        /// 建立簽帳器。
        /// </summary>
        /// <returns></returns>
        protected override DefaultDigSgnCreater CreateDigSgnCreater()
        {
            // Supplies the concrete signer type for this broker; the order-string methods below
            // sign through the DigSgnCreater held on each order's account record.
            return new PresidentDigSgnCreater();
        }


        /// <summary>
        /// 查詢庫存主機。
        /// </summary>
        protected override void doQueryInventory(SorClient client, AccRec acc)
        {
            // AccMarket is tested as a bit set, so an account carrying both bits (2 | 8 = 10)
            // sends two separate queries, one domestic and one foreign.
            if (((int)acc.AccMarket & TwFutureAccMarket) == TwFutureAccMarket)
            {
                // The "qinv" and "finv" prefixes come back in the result's WorkID, and
                // OnQueryInventoryResult compares exactly four characters, so a new prefix must
                // also be four characters long.
                string request = BuildQueryInventoryString(acc, "qinv", "QINV");
                client.SendSorRequest(128, request);
            }

            if (((int)acc.AccMarket & FrFutureAccMarket) == FrFutureAccMarket)
            {
                string request = BuildQueryInventoryString(acc, "finv", "QINVF");
                client.SendSorRequest(128, request);
            }
        }
        

        /// <summary>
        /// 處理庫存資料。
        /// </summary>
        /// <param name="result"></param>
        protected override void OnQueryInventoryResult(SorTaskResult result)
        {
            string WorkID = result.WorkID;
            // Expects a WorkID made of a four-character prefix, one separator character, then the
            // account key; for example "qinv:AC01" gives id "qinv" and accKey "AC01". A WorkID
            // shorter than five characters makes Substring throw.
            string id = WorkID.Substring(0, 4);
            string accKey = WorkID.Substring(5);

            AccRec acc = AccRecs.GetAccRec(accKey);
            // Results for an account key not found in AccRecs are dropped without logging.
            if (acc == null)
            {
                return;
            }
            // A prefix matching neither "qinv" nor "finv" is ignored.
            if (id.CompareTo("qinv") == 0)
            {
                ParseFutInventory(result, acc);
            }
          
            else if (id.CompareTo("finv") == 0)
            {
                ParseFrFutInventory(result, acc);
            }
           
        }

        /// <summary>
        /// 解析內期庫存。
        /// </summary>
        /// <param name="result"></param>
        /// <param name="acc"></param>
        private void ParseFutInventory(SorTaskResult result, AccRec acc)
        {
            // All tables in one result are merged into a single list, so listeners receive one
            // array per query result rather than one per table.
            List<RpInventory> rps = new List<RpInventory>();
            uint count = result.TablesCount;
            uint index = 0;
            while (index < count)
            {
                // The index is advanced in finally because the continue statements inside the try
                // still run finally; without it, a skipped table would be read again forever.
                try
                {
                    SorTable table = result.IndexTable(index);
                    SorFields fs = table.Fields;
                    // A table with exactly one field is treated as an error reply, and its first
                    // cell is logged as the reason.
                    if (fs.Count == 1)
                    {
                        InfoLog("內期庫存查詢失敗: 帳號=" + acc.AccKey + ", " + table.RecordIndexField((uint)0, (uint)0));
                        continue;
                    }
                    // Columns are looked up by name, and a table lacking any of the three is
                    // skipped without a log entry.
                    SorField fSymbol = fs.NameField("ProductId");
                    SorField BQty = fs.NameField("NowOTQtyB");
                    SorField SQty = fs.NameField("NowOTQtyS");
                    if (fSymbol == null
                        || BQty == null
                        || SQty == null)
                    {
                        continue;
                    }
                    uint rCount = table.RecordsCount;
                    for (uint r = 0; r < rCount; r++)
                    {
                        try
                        {
                            string symbolStr = table.RecordField((uint)r, fSymbol);
                            // Rows with an empty product id are skipped.
                            if (string.IsNullOrEmpty(symbolStr))
                            {
                                continue;
                            }
                            string b_qty = table.RecordField((uint)r, BQty);
                            string s_qty = table.RecordField((uint)r, SQty);
                            // A failed parse leaves the quantity at 0, so an unreadable buy or
                            // sell count is treated as zero.
                            int.TryParse(b_qty, out int bb);
                            int.TryParse(s_qty, out int ss);

                            // The net position is buy minus sell. For example, 5 and 3 give 2,
                            // reported as Buy 2, while 1 and 4 give -3, reported as Sell 3. A flat
                            // position of 0 is still reported as Buy 0.
                            int onHandQty = bb - ss;

                            RpInventory rp = new RpInventory();
                            rp.Account = acc;
                            rp.Symbol = new Symbol(symbolStr);
                            rp.BuySell = onHandQty >= 0 ? BuySell.Buy : BuySell.Sell;
                            rp.Market = MarketType.TwFuture;
                            rp.Quantity = Math.Abs(onHandQty);
                            rps.Add(rp);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one row is logged and the remaining rows are still
                            // parsed.
                            WarnLog("載入庫存發生異常: " + ex.Message + ", " + acc.AccKey);
                            continue;
                        }
                    }

                }
                finally
                {
                    ++index;
                }
            }

            // Nothing is raised when no rows were parsed, so an account with no positions produces
            // no reply at all.
            if (rps.Count > 0)
            {
                OnQueryInventoryReply?.Invoke(rps.ToArray());
            }
        }

        /// <summary>
        /// 解析外期庫存。
        /// </summary>
        /// <param name="result"></param>
        /// <param name="acc"></param>
        private void ParseFrFutInventory(SorTaskResult result, AccRec acc)
        {
            List<RpInventory> rps = new List<RpInventory>();
            uint count = result.TablesCount;
            uint index = 0;
            // Uses the same table loop as the domestic parser, including the finally increment
            // that keeps continue from looping on one table.
            while (index < count)
            {
                try
                {
                    SorTable table = result.IndexTable(index);
                    SorFields fs = table.Fields;
                    if (fs.Count == 1)
                    {
                        InfoLog("外期庫存查詢失敗: 帳號=" + acc.AccKey + ", " + table.RecordIndexField((uint)0, (uint)0));
                        continue;
                    }
                    SorField f_com = fs.NameField("COMNO");
                    SorField f_yy = fs.NameField("COMYM");
                    SorField f_cp = fs.NameField("CALLPUT");
                    SorField f_sp = fs.NameField("STKPRC");
                    SorField f_excg = fs.NameField("EXG");
                    SorField b_qty = fs.NameField("BCOPTQTY");
                    SorField s_qty = fs.NameField("SCOPTQTY");
                    if (f_com == null
                        || f_yy == null
                        || f_cp == null
                        || f_sp == null
                        || f_excg == null
                        || b_qty == null
                        || s_qty == null)
                    {
                        continue;
                    }
                    uint rCount = table.RecordsCount;
                    for (uint r = 0; r < rCount; r++)
                    {
                        try
                        {
                            // Builds the symbol as COMNO "." COMYM, then adds " C|P strike" for
                            // options, then "." EXG. For example, "AB", "01", "C", "15.50", "EX"
                            // gives "AB.01 C 15.5.EX".
                            string symbolStr = table.RecordField((uint)r, f_com) + "." + table.RecordField((uint)r, f_yy);
                            string cp = table.RecordField((uint)r, f_cp);
                            if (!string.IsNullOrEmpty(cp))
                            {
                                if (cp == "C" || cp == "P")
                                {
                                    // The strike is appended only when it parses as a double, and
                                    // it is re-rendered by double.ToString, so "15.50" becomes
                                    // "15.5". Both steps use the current culture.
                                    if (double.TryParse(table.RecordField((uint)r, f_sp), out double price))
                                    {
                                        symbolStr += " " + cp + " " + price.ToString();
                                    }
                                }
                            }
                            string excg = table.RecordField((uint)r, f_excg);
                            if (!string.IsNullOrEmpty(excg))
                            {
                                symbolStr += "." + excg;
                            }
                            string b_qty_S = table.RecordField((uint)r, b_qty);
                            string s_qty_S = table.RecordField((uint)r, s_qty);
                            // A failed parse leaves the quantity at 0, exactly as in the domestic
                            // parser.
                            int.TryParse(b_qty_S, out int bb);
                            int.TryParse(s_qty_S, out int ss);

                            int onHandQty = bb - ss;

                            RpInventory rp = new RpInventory();
                            rp.Account = acc;
                            rp.Symbol = new Symbol(symbolStr);
                            rp.BuySell = onHandQty >= 0 ? BuySell.Buy : BuySell.Sell;
                            rp.Quantity = Math.Abs(onHandQty);
                            rp.Exchange = excg;
                            // Foreign positions are tagged NightFuture and carry the exchange code
                            // separately from the symbol text.
                            rp.Market = MarketType.NightFuture;
                            rps.Add(rp);
                        }
                        catch (Exception ex)
                        {
                            WarnLog("載入庫存發生異常: " + ex.Message + ", " + acc.AccKey);
                            continue;
                        }
                        
                    }

                }
                finally
                {
                    ++index;
                }
            }

            if (rps.Count > 0)
            {
                OnQueryInventoryReply?.Invoke(rps.ToArray());
            }
        }

        /// <summary>
        /// 建立新單電文字串。 使用券商原生電文格式。
        /// </summary>
        /// <returns></returns>
        protected override string GetSignNewOrderString(Order order)
        {
            DefaultDigSgnCreater creater = order.AccRec.DigSgnCreater;

            // 'A' is used for any O_EType without a case. New and Combine3 both map to 'D', and
            // DayTrade and Combine2 both map to 'C'.
            char tra = 'A';
            switch (order.O_EType)
            {
                case OrderEType.New:
                    tra = 'D';
                    break;
                case OrderEType.Cover:
                    tra = 'O';
                    break;
                case OrderEType.DayTrade:
                    tra = 'C';
                    break;
                case OrderEType.Combine:
                    tra = 'G';
                    break;
                case OrderEType.Combine2:
                    tra = 'C';
                    break;
                case OrderEType.Combine3:
                    tra = 'D';
                    break;
            }
            // Any TimeInForce other than FOK, IOC or ROD leaves a blank character in the string.
            char TIF = ' ';
            switch (order.O_TIF)
            {
                case TimeInForce.FOK:
                    TIF = 'F';
                    break;
                case TimeInForce.IOC:
                    TIF = 'I';
                    break;
                case TimeInForce.ROD:
                    TIF = 'R';
                    break;
            }
            string symoblCode = order.Symbol.O_SymbolCode;
            string price = string.Empty;
            // Market orders send "M" and limit orders send the price number. Any other type sends
            // the enum name followed by the price, so a Stop order at 100 sends "Stop100".
            if (order.O_PType == OrderPType.Market)
            {
                price = "M";
            }
            else if (order.O_PType == OrderPType.Limit)
            {
                price = order.O_Price.ToString();
            }
            else
            {
                price = order.O_PType.ToString() + order.O_Price.ToString();
            }
            string tf = string.Empty;
            // When the symbol's second side is PUT, the second leg's buy/sell code is used;
            // otherwise the first leg's code is used.
            if (order.Symbol.Side2 == BrokerSymbolSide2.PUT)
            {
                tf = order.O_BSCode2;
            }
            else
            {
                tf = order.O_BSCode1;
            }

            // Produces "account,symbol,{action}{TIF}{bs}${price}x{qty}". For example, account
            // "A1", symbol "S", New, ROD, code "B", limit 100 and quantity 2 give
            // "A1,S,DRB$100x2", which is then signed.
            string orderStr = string.Format("{0},{1},{2}{3}{4}${5}x{6}", order.AccRec.AccKey, symoblCode, tra, TIF == ' ' ? ' ' : TIF, tf, price, order.O_Quantity);

            return creater.Sign(orderStr);
        }




        /// <summary>
        /// 建立刪單電文字串。 使用券商原生電文格式。
        /// </summary>
        /// <returns></returns>
        protected override string GetSignCancelOrderString(Order order)
        {
            DefaultDigSgnCreater creater = order.AccRec.DigSgnCreater;
            // Produces "Del,code,account,orderNo,amendKey" and signs it. It uses Symbol.O_Code,
            // whereas the new-order string uses O_SymbolCode.
            string cancelOrderStr = string.Format("{0},{1},{2},{3},{4}",
                "Del", order.Symbol.O_Code, order.AccRec.AccKey, order.OrderNo, order.AmendOrderKey);

            return creater.Sign(cancelOrderStr);
        }
        

        /// <summary>
        /// Builds the SorCs field map for a domestic futures new order. It picks the side the same
        /// way the signed string picks its buy/sell code.
        /// </summary>
        protected override Dictionary<string, string> BuildTwFutureNewOrderRequestMap(Order order)
        {
            Dictionary<string, string> requestMap = new Dictionary<string, string>();
            OrderSide side = OrderSide.Buy;

            if (order.Symbol.Side2 == BrokerSymbolSide2.PUT)
            {
                side = order.O_Side2;
            }
            else
            {
                // The initial Buy is always replaced by one of the two branches above.
                side = order.O_Side1;
            }


            requestMap["ClOrdID"] = order.RegID;
            requestMap["UsrDef"] = _USER_DEF;
            requestMap["BrkNo"] = order.AccRec.BranchNo;
            requestMap["IvacNo"] = order.AccRec.AccNo;
            requestMap["SubacNo"] = order.AccRec.SubNo;
            requestMap["Side"] = TransToSorSideString(side);
            requestMap["Symbol"] = order.Symbol.O_SymbolCode;
            requestMap["TIF"] = TransToSorTIFString(order.O_TIF);
            requestMap["PriType"] = TransToSorPTypeString(order.O_PType);
            requestMap["Price"] = order.O_Price.ToString();
            requestMap["Qty"] = order.O_Quantity.ToString();
            requestMap["PosEff"] = TransToFutureSorETypeString(order.O_EType);
            // The order number is carried in the SegMkt field of this request.
            requestMap["SegMkt"] = order.OrderNo;

            return requestMap;
        }


        /// <summary>
        /// Both stock channels throw NotImplementedException, so any stock order routed to this
        /// broker fails when its request map is built.
        /// </summary>
        protected override Dictionary<string, string> BuildTwStockNewOrderRequestMap(Order order)
        {
            throw new NotImplementedException("統一期貨沒有不支援股票管道");

        }
        protected override Dictionary<string, string> BuildFrStockNewOrderRequestMap(Order order)
        {
            throw new NotImplementedException("統一期貨沒有不支援股票管道");
        }

        /// <summary>
        /// Builds the SorCs field map for a foreign futures new order, using the first side only
        /// and the symbol's M_Code.
        /// </summary>
        protected override Dictionary<string, string> BuildFrFutureNewOrderRequestMap(Order order)
        {
            Dictionary<string, string> requestMap = new Dictionary<string, string>();
            //觸價價格與目前委託價格可能有兩個價格欄位，以下做邏輯區分，如果只有目前委託價產生，則目前委託價就是普通價格，如果有觸發價則目前委託價為觸發停損價。 目前委託價要放到Price2 其餘都是Price
            double price1 = 0, price2 = 0;
            // For example, a StopLimit order with trigger 101 and limit 100 sends Price "101" and
            // Price2 "100". A Limit order at 100 with no trigger sends Price "100" and Price2 from
            // the unset trigger price.
            switch (order.O_PType)
            {
                case OrderPType.Stop:
                case OrderPType.StopLimit:
                    price1 = order.O_TriggerPrice;
                    price2 = order.O_Price;
                    break;
                default:
                    price1 = order.O_Price;
                    price2 = order.O_TriggerPrice;
                    break;
            }

            requestMap["ClOrdID"] = order.RegID;
            requestMap["UsrDef"] = _USER_DEF;
            requestMap["BrkNo"] = order.AccRec.BranchNo;
            requestMap["IvacNo"] = order.AccRec.AccNo;
            requestMap["SubacNo"] = order.AccRec.SubNo;
            requestMap["Side"] = TransToSorSideString(order.O_Side1);
            requestMap["Symbol"] = order.Symbol.M_Code;
            requestMap["TIF"] = TransToSorTIFString(order.O_TIF);
            requestMap["PriType"] = TransToSorPTypeString(order.O_PType);
            requestMap["Price"] = price1.ToString();
            requestMap["Price2"] = price2.ToString();
            requestMap["Qty"] = order.O_Quantity.ToString();
            requestMap["PosEff"] = TransToFutureSorETypeString(order.O_EType);
            // Unused fields are still added with empty values, so every key is always present in
            // the map.
            requestMap["SalesNo"] = "";
            requestMap["SegMkt"] = "";
            requestMap["ExchgMkt"] = "";
            // The exchange comes from the symbol's O_Exchange rather than from the account.
            requestMap["ExchgID"] = order.Symbol.O_Exchange;
            requestMap["GTDateYYYYMMDD"] = "";

            return requestMap;
        }

    }
}
