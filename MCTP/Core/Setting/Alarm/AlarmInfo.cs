using System;

namespace Core.Setting.Alarm
{
    /// <summary>
    /// Counters and limits of one alarm row; a limit of 0 is not checked. Written as
    /// "Enable,OrderCount,OrderLimit,QtyCount,QtyLimit,RefuseCount,RefuseLimit,MidnightClear".
    /// </summary>
    public abstract class AlarmInfo
    {
        public bool Enable { get; set; }
        public int OrderCount { get; set; }
        public int OrderLimit { get; set; }
        public int QtyCount { get; set; }
        public int QtyLimit { get; set; }
        public int RefuseCount { get; set; }
        public int RefuseLimit { get; set; }
        public bool MidnightClear { get; set; }

        public void Clear()
        {
            OrderCount = 0;
            QtyCount = 0;
            RefuseCount = 0;
        }

        /// <summary>
        /// The first count that is over its limit, as text, or null.
        /// </summary>
        public string OverLimit()
        {
            if (!Enable)
                return null;
            if (OrderLimit > 0 && OrderCount > OrderLimit)
                return $"委託次數{OrderCount}超過{OrderLimit}";
            if (QtyLimit > 0 && QtyCount > QtyLimit)
                return $"委託口數{QtyCount}超過{QtyLimit}";
            if (RefuseLimit > 0 && RefuseCount > RefuseLimit)
                return $"退單次數{RefuseCount}超過{RefuseLimit}";
            return null;
        }

        public void FromString(string txt)
        {
            string[] v = (txt ?? "").Split(',');
            if (v.Length < 8)
                return;
            Enable = v[0] == "Y";
            OrderCount = int.Parse(v[1]);
            OrderLimit = int.Parse(v[2]);
            QtyCount = int.Parse(v[3]);
            QtyLimit = int.Parse(v[4]);
            RefuseCount = int.Parse(v[5]);
            RefuseLimit = int.Parse(v[6]);
            MidnightClear = v[7] == "Y";
        }

        public override string ToString()
        {
            return String.Join(",", Enable ? "Y" : "N", OrderCount, OrderLimit, QtyCount, QtyLimit,
                RefuseCount, RefuseLimit, MidnightClear ? "Y" : "N");
        }
    }

    /// <summary>
    /// 委託模組警示
    /// </summary>
    public class OrderAlarmInfo : AlarmInfo
    {
        public string OrderGroupName { get; set; }
    }

    /// <summary>
    /// 帳號警示
    /// </summary>
    public class AccountAlarmInfo : AlarmInfo
    {
        public string Account { get; set; }
    }
}
