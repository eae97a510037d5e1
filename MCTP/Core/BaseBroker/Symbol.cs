/*
 * Parses an MC symbol code into a product ID and a YYYYMM month, then renders the broker code from
 * them on each read of O_Code. A static format set through SetOMonthFormat overrides every
 * symbol's own MonthFormat, including symbols already built, because O_Code is recomputed each
 * time.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Core.BaseBroker
{
    /// <summary>
    /// 下單商品。M_Code 是 MC 端的代碼，O_Code 是送券商的代碼 (依月份格式產生)。
    /// </summary>
    public class Symbol
    {
        private const string TW_MONTH_CODES = "ABCDEFGHIJKL";
        private static MonthFormat? _oMonthFormat;

        public MarketType Market { get; }
        public CommodityCategory Cate { get; }
        public MonthFormat MonthFormat { get; }
        public string M_Code { get; }
        public string SymbolCode => M_Code;
        /// <summary>
        /// 商品代號 (不含月份)
        /// </summary>
        public string SymbolID { get; }
        /// <summary>
        /// 月份，無月份的商品為 0
        /// </summary>
        public int YYYYMM { get; }
        public string O_Exchange { get; }
        public string O_Code2 { get; }
        public BrokerSymbolSide2 Side2 { get; } = BrokerSymbolSide2.None;

        public string O_Code => FormatCode(_oMonthFormat ?? MonthFormat);
        public string O_SymbolCode => O_Code;

        public Symbol(string code) : this(MarketType.TwFuture, "", CommodityCategory.Oth, code, MonthFormat.Normal, "") { }

        public Symbol(string code, string exchange, MarketType market, CommodityCategory cate)
            : this(market, exchange, cate, code, MonthFormat.Normal, "") { }

        public Symbol(MarketType market, string exchange, CommodityCategory cate, string code, MonthFormat monthFormat, string code2)
        {
            Market = market;
            O_Exchange = exchange ?? "";
            Cate = cate;
            M_Code = code ?? "";
            MonthFormat = monthFormat;
            O_Code2 = code2 ?? "";

            // Two forms yield a month: letters, an optional dot and six digits read as YYYYMM, or
            // three letters, a month letter A to L and one year digit.
            var m = Regex.Match(M_Code, @"^([A-Za-z]+)\.?(\d{6})$");
            var tw = Regex.Match(M_Code, @"^([A-Za-z]{3})([A-L])(\d)$");
            if (m.Success)
            {
                SymbolID = m.Groups[1].Value;
                YYYYMM = int.Parse(m.Groups[2].Value);
            }
            else if (tw.Success)
            {
                SymbolID = tw.Groups[1].Value;
                // The digit is placed in the current decade and moved ten years ahead when that
                // lands more than a year back; e.g. in a year ending in 9 the digit 0 goes to the
                // next decade.
                int year = DateTime.Today.Year / 10 * 10 + (tw.Groups[3].Value[0] - '0');
                if (year < DateTime.Today.Year - 1) year += 10;
                // IndexOf plus one turns A into month 1 and L into 12.
                YYYYMM = year * 100 + TW_MONTH_CODES.IndexOf(tw.Groups[2].Value[0]) + 1;
            }
            else
            {
                // Other codes keep YYYYMM at 0 and take the text before the first dot as SymbolID,
                // or the whole code when there is no dot.
                SymbolID = M_Code.Split('.')[0];
            }
        }

        /// <summary>
        /// 設定所有商品送單代碼的月份格式
        /// </summary>
        public static void SetOMonthFormat(MonthFormat format)
        {
            _oMonthFormat = format;
        }

        /// <summary>
        /// 台股代號為純數字
        /// </summary>
        public static bool IsTWStock(string symbolID)
        {
            return !string.IsNullOrEmpty(symbolID) && symbolID.All(char.IsDigit);
        }

        private string FormatCode(MonthFormat format)
        {
            // Without a month, every format returns the MC code unchanged.
            if (YYYYMM <= 0) return M_Code;
            switch (format)
            {
                case MonthFormat.YYYYMM:
                    return $"{SymbolID}{YYYYMM}";
                case MonthFormat.TaiwanCode:
                case MonthFormat.Obbera:
                    // Month 3 of a year ending in 4 for ID ABC gives ABCC4: the month picks the
                    // letter and only the last year digit is kept.
                    return $"{SymbolID}{TW_MONTH_CODES[YYYYMM % 100 - 1]}{YYYYMM / 100 % 10}";
                default:
                    return M_Code;
            }
        }

        public override string ToString() => M_Code;
    }
}
