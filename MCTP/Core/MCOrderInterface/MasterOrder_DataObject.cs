/*
 * Carries a master order between web and server as a JSON data model with short key names. State
 * and the two timestamps are stored in forms different from their IMCOrder properties: State goes
 * out as the integer o_state, and the times are kept as yyyyMMddHHmmss strings that the DateTime
 * properties parse and format. idx aliases OrderID and serves as the IDiffSnapshotable<int> key.
 * IsSameTarget matches two snapshots by that key, while Equals, the == operator and IsDataSame
 * compare property values through ArePropertiesEqual. The SetValueBySource extension copies every
 * IMCOrder property from any implementation, and the copy constructor uses it.
 */
using DiffSnapshotLib;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Core.MCOrderInterface
{
    /// <summary>
    /// 定義 Web、Server 互相傳遞的主單 data model
    /// </summary>
    public class MasterOrder_DataObject : IMCOrder, IDiffSnapshotable<int>
    {
        /// <summary>
        /// 原始介接編號
        /// </summary>
        [JsonProperty("o_id")]
        public int OrderID { get; set; } = 0;

        /// <summary>
        /// 原始價格單別
        /// </summary>
        [JsonProperty("o_type")]
        public int OriginalPriceType { get; set; } = 0;

        /// <summary>
        /// 買賣別
        /// </summary>
        [JsonProperty("o_side")]
        public int BS { get; set; } = 0;

        /// <summary>
        /// 原始委託價
        /// </summary>
        [JsonProperty("price")]
        public double OrigOrderPrice { get; set; } = 0.0;

        /// <summary>
        /// 原始委託停損價
        /// </summary>
        [JsonProperty("t_price")]
        public double OrigOrderTriggerPrice { get; set; } = 0.0;

        /// <summary>
        /// 原始委託數量
        /// </summary>
        [JsonProperty("qty")]
        public double OrigQty { get; set; } = 0.0;

        /// <summary>
        /// 原始已成交數量
        /// </summary>
        [JsonProperty("d_qty")]
        public double OrigFilledQty { get; set; } = 0.0;

        /// <summary>
        /// This has no setter, so it only writes the numeric State value out, and reading JSON back
        /// cannot set State through this key. For example, Rejected is written as -1.
        /// </summary>
        [JsonProperty("o_state")]
        public int o_state => (int)State;

        /// <summary>
        /// 委託產生時間
        /// </summary>
        public DateTime OrderGenerateTime
        {
            get
            {
                // The string must match exactly 14 digits in the order year, month, day, hour,
                // minute, second. The null provider means the current culture is used.
                if (DateTime.TryParseExact(o_time, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out var result))
                {
                    return result;
                }
                else
                {
                    // An empty or malformed o_time, including the "" default, yields
                    // default(DateTime), which is DateTime.MinValue, instead of throwing.
                    return new DateTime();
                }
            }
            // Formatting stops at seconds, so milliseconds are dropped and a set followed by a get
            // returns a truncated time.
            set => o_time = value.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// 最後狀態更新
        /// </summary>
        public DateTime LastUpdateTime
        {
            get
            {
                // This parses the same way as OrderGenerateTime, but reads l_time.
                if(DateTime.TryParseExact(l_time, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out var result))
                {
                    return result;
                }
                else
                {
                    // An unset or unparsable l_time gives DateTime.MinValue.
                    return new DateTime();
                }
            }
            set => l_time = value.ToString("yyyyMMddHHmmss");
        }

        [JsonProperty("auto")]
        public int auto { get; set; }

        /// <summary>
        /// 策略關聯
        /// </summary>
        [JsonProperty("strategy")]
        public string LinkedStrategyName { get; set; }

        /// <summary>
        /// This joins symbol and strategy with an underscore. For example, symbol "TXF" and
        /// strategy "S1" give "TXF_S1". A null strategy interpolates as empty and gives "TXF_".
        /// </summary>
        [JsonProperty("s_symb")]
        public string LinkedStrategySymbol => $"{MC_SymbolName}_{LinkedStrategyName}";




        [JsonProperty("symb")]
        public string MC_SymbolName { get; set; } = "";
        [JsonProperty("acct")]
        public string Account { get; set; } = "";

        /// <summary>
        /// This is the stored form behind OrderGenerateTime. The "" default makes that getter
        /// return DateTime.MinValue until a time is set.
        /// </summary>
        [JsonProperty("o_time")]
        public string o_time { get; set; } = "";
        [JsonProperty("l_time")]
        public string l_time { get; set; } = "";

        public int TradeID { get; set; }
        public MasterOrderState State { get; set; }
        public string Exchange { get; set; }
        public int OriginalEntryType { get; set; }
        public int TimeInForce { get; set; }
        public double MultiplePrice { get; set; }
        public double OrigCanceledQty { get; set; }
        public bool DoWash { get; set; }
        public bool DoAllowance { get; set; }
        public bool IsAutoOrder { get; set; }
        public bool IsGroupSymbol { get; set; }
        public bool IsAccountGroup { get; set; }
        public bool IsStrategyOffShelves { get; set; }
        /// <summary>
        /// idx is the diff-snapshot key. Reading or writing it reads or writes OrderID.
        /// </summary>
        public int idx { get => OrderID; set => OrderID = value; }

        public MasterOrder_DataObject()
        {

        }
        /// <summary>
        /// Copies all IMCOrder properties from source. A null source leaves every default in place.
        /// </summary>
        public MasterOrder_DataObject(IMCOrder source)
        {
            this.SetValueBySource(source);
        }

        /// <summary>
        /// Two nulls compare equal, and a null paired with a non-null compares unequal. Otherwise
        /// the result comes from Equals on the left operand.
        /// </summary>
        public static bool operator ==(MasterOrder_DataObject a, MasterOrder_DataObject b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }
        public static bool operator !=(MasterOrder_DataObject a, MasterOrder_DataObject b)
        {
            return !(a == b);
        }
        /// <summary>
        /// This returns false for null or for any object that is not a MasterOrder_DataObject.
        /// Otherwise it compares property values rather than references.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null) == true)
            {
                return false;
            }
            if (!(obj is MasterOrder_DataObject))
            {
                return false;
            }

            MasterOrder_DataObject buf = (MasterOrder_DataObject)obj;
            return this.ArePropertiesEqual(buf);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// This matches on idx (OrderID) alone. Two snapshots of the same order with different
        /// states or quantities still count as the same target.
        /// </summary>
        public bool IsSameTarget(MasterOrder_DataObject other)
        {
            return idx == other.idx;
        }

        /// <summary>
        /// The runtime types must be identical, so an instance of a derived class never matches.
        /// After that, the overloaded == performs the property-wise comparison.
        /// </summary>
        public bool IsDataSame(IDiffSnapshotable<int> other)
        {
            return other.GetType() == GetType() && (MasterOrder_DataObject)other == this;
        }
    }

    public static class IMCOrderExtensions
    {
        /// <summary>
        /// This walks the properties declared on IMCOrder, not on T, so members outside the
        /// interface such as auto are not copied. A null source returns without changing target.
        /// </summary>
        public static void SetValueBySource<T>(this T target, IMCOrder source) where T : IMCOrder
        {
            if (source == null)
                return;
            foreach (var prop in typeof(IMCOrder).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                var value = prop.GetValue(source);
                // Writing OrderGenerateTime and LastUpdateTime through their setters refills the
                // target's o_time and l_time strings. Copying to a MasterOrder_DataObject
                // therefore also truncates the times to whole seconds.
                prop.SetValue(target, value);
            }
        }
    }
    /// <summary>
    /// MasterOrder 狀態簡稱對應
    /// <para>負號-終止狀態無法再改變狀態</para>
    /// </summary>
    public enum MasterOrderState
    {
        /// <summary>
        /// 未知狀態
        /// </summary>
        [Description("未知狀態")]
        Null = 0,
        /// <summary>
        /// 委託成功；快速下單機可操作狀態 -> 洗價、送單
        /// </summary>
        [Description("下單機委託成功")]
        PreOrder = 1,
        /// <summary>
        /// 洗價中 -> 送單
        /// </summary>
        [Description("洗價中")]
        Washing = 2,
        /// <summary>
        /// 送單中 -> 已送單、部分成交
        /// </summary>
        [Description("送單中")]
        Sending = 3,
        /// <summary>
        /// 送單完成 -> 完成送單
        /// </summary>
        [Description("送單完成")]
        SendOK = 4,
        /// <summary>
        /// 委託成功；已送單 -> 改價、改道、刪單、成交 ； 影響點：API 選擇目標單只能作用於委託成功之後
        /// </summary>
        [Description("委託成功")]
        OrderOK = 5,
        /// <summary>
        /// 刪單中 -> 已取消
        /// </summary>
        [Description("刪單中")]
        Cancelling = 6,
        /// <summary>
        /// 改單-刪單 -> 改單-新單、已取消
        /// </summary>
        [Description("改單-刪單")]
        Modify_Cancelling = 7,
        /// <summary>
        /// 改單-新單 -> 部分成交、委託取消、委託成功
        /// </summary>
        [Description("改單-新單")]
        Modify_Ordering = 8,
        /// <summary>
        /// 委託成功；成交後有剩餘委託量 
        /// </summary>
        [Description("部分成交")]
        PartDeal = 9,
        /// <summary>
        /// 已成交
        /// </summary>
        [Description("已成交")]
        DealAll = 10,
        /// <summary>
        /// 應成交未成交轉單中 -> 已刪單、已成交
        /// </summary>
        [Description("應成交未成交轉單中")]
        AutoSwitching = 11,
        /// <summary>
        /// 半自動單已儲存 -> 掛單、已刪單
        /// </summary>
        [Description("已儲存")]
        MCSaved = 12,

        /// <summary>
        /// 作業已取消
        /// </summary>
        [Description("已取消")]
        Canceled = -2,
        /// <summary>
        /// 委託書拒絕
        /// </summary>
        [Description("委託拒絕")]
        Rejected = -1,
    }
}
