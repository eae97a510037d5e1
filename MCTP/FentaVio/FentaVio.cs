/*
 * A broker adapter built on BaseSorBroker for domestic and overseas futures accounts. It sends
 * position queries tagged with a four-character work type, "qinv" or "finv". When results come
 * back, it parses the returned SOR tables into RpInventory arrays and raises them through
 * OnQueryInventoryReply. For new futures orders it builds either a 0x01-separated positional
 * string or a named field map, and it produces signed text for new and cancel orders through the
 * account's DigSgnCreater. Only futures are supported, so the stock order map builders throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Core.BaseBroker.BaseSorBroker;
using SorCsApi = Core.BaseBroker.BaseSorBroker.SorCsApi;
using Core.BaseBroker;
using Core.BaseBroker.Attributes;
using BraroNor;

namespace FentaVio
{
    [Description("華南期貨x64")]
    [DefaultBrokerConnectFileAttribute("華南期貨x64")]
    public class FentaVio : BaseSorBroker
    {
        /// <summary>
        /// Same text as the Description and DefaultBrokerConnectFile attributes on the class.
        /// </summary>
        public const string BROKER_NAME = "華南期貨x64";
        public override string BrokerID { get; } = "HN";
        public override string ArkOrdID { get; } = "ORDER_HN";
        protected override bool EnableDigSgn { get; } = true;

        /// <summary>
        /// Returns a fresh BraroNorCreater on each call.
        /// </summary>
        protected override DefaultDigSgnCreater CreateDigSgnCreater()
        {
            return new BraroNorCreater();
        }

        //----------------------------------------------------------------
        // 庫存查詢
        //----------------------------------------------------------------
        protected override string BuildQueryInventoryString(AccRec acc, string idTitle, string tskName)
        {
            // Starts from the base request and only appends to it, so the base layout stays
            // unchanged for both query types.
            string reqStr = base.BuildQueryInventoryString(acc, idTitle, tskName);

            // Only the overseas query gets an extra USER_ID field, added after a 0x01 separator.
            // For example, acc.ID "X" appends 0x01 followed by "USER_ID=X".
            if (idTitle == "finv")
            {
                reqStr += $"{(char)0x01}USER_ID={acc.ID}";
            }

            return (reqStr);
        }

        protected override void doQueryInventory(SorCsApi.SorClient client, AccRec acc)
        {
            // AccMarket is tested as a flag set. An account with both the Future and 是海外期貨 flags
            // sends two separate requests, and each result reaches OnQueryInventoryResult on its
            // own.
            if ((acc.AccMarket & AccMarket.Future) == AccMarket.Future)
            {
                // The first argument, "qinv" or "finv", is the work type that
                // OnQueryInventoryResult matches against, so a change here needs the same change
                // there.
                string reqStr = BuildQueryInventoryString(acc, "qinv", "QINV");
                client.SendSorRequest(0x80, reqStr);
            }

            if ((acc.AccMarket & AccMarket.是海外期貨) == AccMarket.是海外期貨)
            {
                string reqStr = BuildQueryInventoryString(acc, "finv", "sgtp.account.openPositions");
                client.SendSorRequest(0x80, reqStr);
            }
        }

        protected override void OnQueryInventoryResult(SorCsApi.SorTaskResult result)
        {
            string workid = result.WorkID;
            // Expects WorkID as a four-character type, then one skipped character, then the
            // account key. For example, "finv_12345" gives type "finv" and key "12345". A WorkID
            // shorter than five characters makes Substring throw ArgumentOutOfRangeException.
            string workType = workid.Substring(0, 4);
            string accKey = workid.Substring(5);
            AccRec acc = this.AccRecs.GetAccRec(accKey);
            // Results for an account key not found in AccRecs are dropped without logging.
            if (acc == null) return;

            // Any work type other than "qinv" or "finv" is ignored.
            if (workType.CompareTo("qinv") == 0)
            {
                ParseFutInventory(result, acc);
            }
            else if (workType.CompareTo("finv") == 0)
            {
                ParseFrFutInventory(result, acc);
            }
        }

        private void ParseFutInventory(SorCsApi.SorTaskResult result, AccRec acc)
        {
            // Positions from every table are collected here and raised together once at the end.
            List<RpInventory> rptInvs = new List<RpInventory>();
            
            uint tablesCount = result.TablesCount;
            for (uint t = 0; t < tablesCount; t++)
            {
                SorCsApi.SorTable tb = result.IndexTable(t);
                SorCsApi.SorFields fs = tb.Fields;

                // A table with a single field is treated as an error reply. Its first cell, record
                // 0 field 0, is logged as the message and the table is skipped.
                if (fs.Count == 1)
                {
                    InfoLog("內期庫存查詢失敗: 帳號=" + acc.AccKey + ", " + tb.RecordIndexField(0, 0));
                    continue;
                }

                SorCsApi.SorField futNo = fs.NameField("FutNo");
                SorCsApi.SorField totalBid = fs.NameField("TotalBid");
                SorCsApi.SorField totalAsk = fs.NameField("TotalAsk");

                // A table missing any of the three columns is skipped without a log entry.
                if (futNo == null || totalBid == null || totalAsk == null) continue;

                uint recCount = tb.RecordsCount;
                for (uint r = 0; r < recCount; r++)
                {
                    try
                    {
                        string strFutNo = tb.RecordField(r, futNo);
                        if (string.IsNullOrEmpty(strFutNo)) continue;

                        string bidStr = tb.RecordField(r, totalBid);
                        string askStr = tb.RecordField(r, totalAsk);
                        // A failed TryParse leaves 0, so an unparsable bid or ask counts as zero
                        // rather than skipping the row. For example, TotalBid "5" and TotalAsk "8"
                        // give netQty -3, which becomes Sell with Quantity 3. A flat position of 0
                        // becomes Buy with Quantity 0.
                        int.TryParse(bidStr, out int bid);
                        int.TryParse(askStr, out int ask);
                        int netQty = bid - ask;

                        RpInventory inv = new RpInventory();
                        inv.Account = acc;
                        inv.Symbol = new Symbol(strFutNo);
                        inv.BuySell = (netQty >= 0) ? BuySell.Buy : BuySell.Sell;
                        inv.Market = MarketType.TwFuture;
                        inv.Quantity = Math.Abs(netQty);
                        rptInvs.Add(inv);
                    }
                    catch (Exception ex)
                    {
                        // An exception on one record is logged, and the loop moves on to the next
                        // record.
                        WarnLog("載入庫存發生異常: " + ex.Message + ", " + acc.AccKey);
                    }
                }
            }

            // When nothing was parsed, for example because every table was an error reply, no
            // reply event is raised at all.
            if (rptInvs.Count > 0)
            {
                OnQueryInventoryReply?.Invoke(rptInvs.ToArray());
            }
        }

        private void ParseFrFutInventory(SorCsApi.SorTaskResult result, AccRec acc)
        {
            List<RpInventory> rptInvs = new List<RpInventory>();

            uint tablesCount = result.TablesCount;
            for (uint t = 0; t < tablesCount; t++)
            {
                SorCsApi.SorTable tb = result.IndexTable(t);
                SorCsApi.SorFields fs = tb.Fields;

                if (fs.Count == 1)
                {
                    InfoLog("外期庫存查詢失敗: 帳號=" + acc.AccKey + ", " + tb.RecordIndexField(0, 0));
                    continue;
                }

                // Overseas replies give the net position as one signed LONG column, rather than
                // separate bid and ask totals.
                SorCsApi.SorField symbolField = fs.NameField("SYMBOL");
                SorCsApi.SorField longField = fs.NameField("LONG");

                if (symbolField == null || longField == null) continue;

                uint recCount = tb.RecordsCount;
                for (uint r = 0; r < recCount; r++)
                {
                    try
                    {
                        string strSymbol = tb.RecordField(r, symbolField);
                        if (string.IsNullOrEmpty(strSymbol)) continue;

                        string longStr = tb.RecordField(r, longField);
                        // Unlike the domestic parser, an unparsable LONG skips the record. For
                        // example, LONG "-2" gives Sell with Quantity 2.
                        if (!int.TryParse(longStr, out int netQty)) continue;

                        RpInventory inv = new RpInventory();
                        inv.Account = acc;
                        inv.Symbol = new Symbol(strSymbol);
                        inv.BuySell = (netQty >= 0) ? BuySell.Buy : BuySell.Sell;
                        // Overseas positions are reported with MarketType.NightFuture.
                        inv.Market = MarketType.NightFuture;
                        inv.Quantity = Math.Abs(netQty);
                        rptInvs.Add(inv);
                    }
                    catch (Exception ex)
                    {
                        WarnLog("載入庫存發生異常: " + ex.Message + ", " + acc.AccKey);
                    }
                }
            }

            if (rptInvs.Count > 0)
            {
                // As with the domestic parser, the event fires only when at least one position was
                // parsed.
                OnQueryInventoryReply?.Invoke(rptInvs.ToArray());
            }
        }

        //----------------------------------------------------------------
        // 委託下單
        //----------------------------------------------------------------
        #region 委託下單(內期)

        //樣版:內期，台期自訂字串，交易所別為空
        protected string BuildTwFutureNewOrderString(Order order, string signValue = "")
        {
            OrderSide side;
            // A Side2 of PUT takes the side from O_Side2; every other value uses O_Side1.
            switch (order.Symbol.Side2)
            {
                case BrokerSymbolSide2.PUT:
                    side = order.O_Side2;
                    break;
                default:
                    side = order.O_Side1;
                    break;
            }

            // The fields are positional and joined by 0x01 in this fixed order: RegID, user
            // definition, branch, account, sub-account, side, symbol code, TIF, price type, price,
            // quantity, position effect, then the signature. There is no exchange field. With the
            // default signValue, the last field is empty.
            string reqStr = "" + $"{order.RegID}{(char)0x01}" + $"{_USER_DEF}{(char)0x01}" + $"{order.AccRec.BranchNo}{(char)0x01}" + $"{order.AccRec.AccNo}{(char)0x01}" + $"{order.AccRec.SubNo}{(char)0x01}" + $"{TransToSorSideString(side)}{(char)0x01}" + $"{order.Symbol.O_SymbolCode}{(char)0x01}" + $"{TransToSorTIFString(order.O_TIF)}{(char)0x01}" + $"{TransToSorPTypeString(order.O_PType)}{(char)0x01}" + $"{order.O_Price}{(char)0x01}" + $"{order.O_Quantity}{(char)0x01}" + $"{TransToFutureSorETypeString(order.O_EType)}{(char)0x01}" + $"{signValue}";

            return reqStr;
        }
        #endregion 委託下單(內期)

        #region 委託下單(外期)
        //樣板:外期
        protected string BuildFrFutureNewOrderString(Order order, string signValue)
        {
            // For Stop and StopLimit the trigger price goes in the first price slot and the limit
            // price in the second; other types put O_Price first. For example, StopLimit with
            // trigger 100 and limit 101 gives price 100 and price2 101.
            double price, price2;
            switch (order.O_PType)
            {
                case OrderPType.Stop:
                case OrderPType.StopLimit:
                    price = order.O_TriggerPrice;
                    price2 = order.O_Price;
                    break;
                default:
                    price = order.O_Price;
                    price2 = order.O_TriggerPrice;
                    break;
            }

            // Compared with the domestic layout, this adds the exchange, uses M_Code instead of
            // O_SymbolCode, carries two prices, and always takes O_Side1. The four empty fields
            // before the signature sit where BuildFrFutureNewOrderRequestMap has SalesNo, SegMkt,
            // ExchgMkt and GTDateYYYYMMDD.
            string reqStr = "" + $"{order.RegID}{(char)0x01}" + $"{_USER_DEF}{(char)0x01}" + $"{order.AccRec.BranchNo}{(char)0x01}" + $"{order.AccRec.AccNo}{(char)0x01}" + $"{order.AccRec.SubNo}{(char)0x01}" + $"{TransToSorSideString(order.O_Side1)}{(char)0x01}" + $"{order.Symbol.O_Exchange}{(char)0x01}" + $"{order.Symbol.M_Code}{(char)0x01}" + $"{TransToSorTIFString(order.O_TIF)}{(char)0x01}" + $"{TransToSorPTypeString(order.O_PType)}{(char)0x01}" + $"{price}{(char)0x01}" + $"{price2}{(char)0x01}" + $"{order.O_Quantity}{(char)0x01}" + $"{TransToFutureSorETypeString(order.O_EType)}{(char)0x01}" + $"{""}{(char)0x01}" + $"{""}{(char)0x01}" + $"{""}{(char)0x01}" + $"{""}{(char)0x01}" + $"{signValue}";

            return reqStr;
        }
        #endregion 委託下單(外期)

        #region 下單簽章，不同的券商依實際的需求做調整
        //下單簽章:新單
        protected override string GetSignNewOrderString(Order order)
        {
            // 'A' is kept only when O_EType matches none of the cases below. Some types share a
            // code: DayTrade and Combine2 both give 'C', and New and Combine3 both give 'D'.
            char orderTypeCode = 'A';
            switch (order.O_EType)
            {
                case OrderEType.New: orderTypeCode = 'D'; break;
                case OrderEType.Cover: orderTypeCode = 'O'; break;
                case OrderEType.DayTrade: orderTypeCode = 'C'; break;
                case OrderEType.Combine: orderTypeCode = 'G'; break;
                case OrderEType.Combine2: orderTypeCode = 'C'; break;
                case OrderEType.Combine3: orderTypeCode = 'D'; break;
            }

            // A TIF matching none of the cases keeps 'R'.
            char timeInForceCode = 'R';
            switch (order.O_TIF)
            {
                case TimeInForce.FOK: timeInForceCode = 'F'; break;
                case TimeInForce.IOC: timeInForceCode = 'I'; break;
                case TimeInForce.ROD: timeInForceCode = 'R'; break;
            }

            // The signed text uses O_Code, while the order string and map use O_SymbolCode or
            // M_Code.
            string symbolCode = order.Symbol.O_Code;
            string priceStr;
            switch (order.O_PType)
            {
                case OrderPType.Market: priceStr = "M"; break;
                case OrderPType.Limit: priceStr = order.O_Price.ToString(); break;
                // Other price types prefix the enum name to the price. For example, a Stop order
                // at 100 gives "Stop100".
                default: priceStr = order.O_PType + order.O_Price.ToString(); break;
            }

            // This changes the order itself, not just the signed text: a night-session order gets
            // O_TIF set to ROD, so anything that reads order.O_TIF afterwards sees ROD.
            if (order.Symbol.Market == MarketType.NightFuture)
            {
                order.O_TIF = TimeInForce.ROD;
                timeInForceCode = 'R';
            }

            string orderSideCode;
            // The side code follows the same PUT rule as the side chosen for the domestic order
            // string.
            switch (order.Symbol.Side2)
            {
                case BrokerSymbolSide2.PUT:
                    orderSideCode = order.O_BSCode2;
                    break;
                default:
                    orderSideCode = order.O_BSCode1;
                    break;
            }

            // For example, AccKey "A1", code "TXF", type New, TIF IOC, side code "B", a Limit
            // price of 100 and quantity 2 give "A1,TXF,DIB$100x2".
            string signStr = string.Format("{0},{1},{2}{3}{4}${5}x{6}",
                order.AccRec.AccKey,
                symbolCode,
                orderTypeCode, (timeInForceCode == (char)0) ? 'R' : timeInForceCode, orderSideCode,
                priceStr,
                order.O_Quantity);

            // The text is signed by the creator held on the order's own account, so each account
            // signs with its own DigSgnCreater.
            return order.AccRec.DigSgnCreater.Sign(signStr);
        }

        //下單簽章:刪單
        protected override string GetSignCancelOrderString(Order order)
        {
            // Produces comma-joined text starting with "Del", then symbol code, account key, order
            // number and amend key. For example: "Del,TXF,A1,N01,K1".
            string signStr = string.Format("{0},{1},{2},{3},{4}", "Del", order.Symbol.O_SymbolCode, order.AccRec.AccKey, order.OrderNo, order.AmendOrderKey);
            return order.AccRec.DigSgnCreater.Sign(signStr);
        }
        #endregion 下單簽章，不同的券商依實際的需求做調整

        #region 送table下單
        protected override Dictionary<string, string> BuildTwFutureNewOrderRequestMap(Order order)
        {
            // Holds the same values and uses the same PUT side rule as
            // BuildTwFutureNewOrderString, but keyed by field name and with no signature entry.
            Dictionary<string, string> map = new Dictionary<string, string>();
            OrderSide side;
            switch (order.Symbol.Side2)
            {
                case BrokerSymbolSide2.PUT:
                    side = order.O_Side2;
                    break;
                default:
                    side = order.O_Side1;
                    break;
            }
            map["ClOrdID"] = order.RegID;
            map["UsrDef"] = _USER_DEF;
            map["BrkNo"] = order.AccRec.BranchNo;
            map["IvacNo"] = order.AccRec.AccNo;
            map["SubacNo"] = order.AccRec.SubNo;
            map["Side"] = TransToSorSideString(side);
            map["Symbol"] = order.Symbol.O_SymbolCode;
            map["TIF"] = TransToSorTIFString(order.O_TIF);
            map["PriType"] = TransToSorPTypeString(order.O_PType);
            map["Price"] = order.O_Price.ToString();
            map["Qty"] = order.O_Quantity.ToString();
            map["PosEff"] = TransToFutureSorETypeString(order.O_EType);
            return map;
        }

        protected override Dictionary<string, string> BuildTwStockNewOrderRequestMap(Order order)
        {
            // Only futures maps are built here; both stock variants throw NotImplementedException.
            throw new NotImplementedException("不支援");
        }

        protected override Dictionary<string, string> BuildFrStockNewOrderRequestMap(Order order)
        {
            throw new NotImplementedException("不支援");
        }

        protected override Dictionary<string, string> BuildFrFutureNewOrderRequestMap(Order order)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            double price, price2;
            switch (order.O_PType)
            {
                case OrderPType.Stop:
                case OrderPType.StopLimit:
                    price = order.O_TriggerPrice;
                    price2 = order.O_Price;
                    break;
                default:
                    price = order.O_Price;
                    price2 = order.O_TriggerPrice;
                    break;
            }

            // The keys follow the overseas string layout in the same order, with the prices
            // already swapped for stop types above.
            map["ClOrdID"] = order.RegID;
            map["UsrDef"] = _USER_DEF;
            map["BrkNo"] = order.AccRec.BranchNo;
            map["IvacNo"] = order.AccRec.AccNo;
            map["SubacNo"] = order.AccRec.SubNo;
            map["Side"] = TransToSorSideString(order.O_Side1);
            map["ExchgID"] = order.Symbol.O_Exchange;
            map["Symbol"] = order.Symbol.M_Code;
            map["TIF"] = TransToSorTIFString(order.O_TIF);
            map["PriType"] = TransToSorPTypeString(order.O_PType);
            map["Price"] = price.ToString();
            map["Price2"] = price2.ToString();
            map["Qty"] = order.O_Quantity.ToString();
            map["PosEff"] = TransToFutureSorETypeString(order.O_EType);
            // These four keys are sent as empty strings, matching the four blank fields in
            // BuildFrFutureNewOrderString.
            map["SalesNo"] = "";
            map["SegMkt"] = "";
            map["ExchgMkt"] = "";
            map["GTDateYYYYMMDD"] = "";
            return map;
        }
        #endregion 送table下單
    }
}
