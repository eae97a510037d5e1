using DiffSnapshotLib;
using Newtonsoft.Json;

namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// A broker or quote feed connection: state 1 connected, 0 not.
    /// </summary>
    public class ConnectState_ForApp : IDiffSnapshotable<string>
    {
        public string idx { get; set; }
        public string name { get; set; }
        public int state { get; set; }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is ConnectState_ForApp o && this.ArePropertiesEqual(o);
        }
    }

    /// <summary>
    /// A real position: quantity of a symbol on an account.
    /// </summary>
    public struct Realposition_ForAPP : IDiffSnapshotable<string>
    {
        public string idx { get; set; }
        public string acct { get; set; }
        public string symb { get; set; }
        public int qty { get; set; }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is Realposition_ForAPP o && this.ArePropertiesEqual(o);
        }
    }

    /// <summary>
    /// An order waiting on its price trigger (wash): o_side 0 buy, 1 sell; w_price the trigger
    /// price, market the last price seen (null before the first tick).
    /// </summary>
    public class WashState_ForApp : IDiffSnapshotable<string>
    {
        public string idx { get; set; }
        public string symb { get; set; }
        public int o_side { get; set; }
        public int o_type { get; set; }
        public decimal w_price { get; set; }
        public decimal? market { get; set; }
        public bool hide { get; set; }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is WashState_ForApp o && this.ArePropertiesEqual(o);
        }
    }

    /// <summary>
    /// An account of a connected broker.
    /// </summary>
    public class AcctInfo_ForAPP
    {
        public string acct { get; set; }
        public string bk { get; set; }

        [JsonIgnore]
        public string HashKey => bk + "|" + acct;
    }

    /// <summary>
    /// A log line: level is the log type, time yyyyMMddHHmmss.
    /// </summary>
    public class LogInfo_ForApp
    {
        public int level { get; set; }
        public string log { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// A strategy put on or taken off the shelves: s_symb the strategy symbol, time yyyyMMddHHmmss.
    /// </summary>
    public class StrategyLog_ForAPP
    {
        public string msg { get; set; }
        public string s_symb { get; set; }
        public string time { get; set; }
    }
}
