/*
 * Keeps one shared account object per account key across the whole program. A static registry
 * hands out the same AccRec for the same branch, account and sub-account, and AccRecs gives each
 * broker its own locked list of those shared objects. GenerateAccKey builds keys and FetchAccRec
 * splits them back into parts, so both rely on the "-" separator. FetchAccRec creates an account
 * on a miss, while FindAccRec only looks one up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Core.BaseBroker
{
    /// <summary>
    /// 下單帳號。同一個帳號鍵在程式中只有一筆，各 Broker 共用。
    /// </summary>
    public class AccRec
    {
        /// <summary>
        /// Registry of every account created, keyed by AccKey; all reads and writes lock on this
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, AccRec> _all = new Dictionary<string, AccRec>();

        public string BranchNo { get; }
        public string AccNo { get; }
        public string SubNo { get; }
        public string AccKey { get; }

        /// <summary>
        /// 登入此帳號的連線帳號
        /// </summary>
        public string ID { get; set; }
        public string CaType { get; set; }
        public AccMarket AccMarket { get; set; }
        public DefaultDigSgnCreater DigSgnCreater { get; private set; }

        /// <summary>
        /// Private, so only FetchAccRec creates instances, which keeps one object per key; null
        /// parts become empty strings before the key is built.
        /// </summary>
        private AccRec(string branchNo, string accNo, string subNo)
        {
            BranchNo = branchNo ?? "";
            AccNo = accNo ?? "";
            SubNo = subNo ?? "";
            AccKey = GenerateAccKey(BranchNo, AccNo, SubNo);
        }

        /// <summary>
        /// 帳號鍵: 分公司-帳號-子帳號，空的部分略去
        /// </summary>
        public static string GenerateAccKey(string branchNo, string accNo, string subNo)
        {
            // Null or empty parts are dropped before joining, e.g. ("A", "B", "") gives "A-B" and
            // ("A", "", "C") gives "A-C".
            return string.Join("-", new[] { branchNo, accNo, subNo }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>
        /// 取得帳號鍵對應的帳號，沒有時建立
        /// </summary>
        public static AccRec FetchAccRec(string accKey)
        {
            // Parts are taken by position after splitting on "-": "A-B-C" gives branch A, account
            // B and sub-account C. Missing parts default to empty, anything after the third part
            // is ignored, and a null key is treated as empty.
            var parts = (accKey ?? "").Split('-');
            return FetchAccRec(parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "");
        }

        private static AccRec FetchAccRec(string branchNo, string accNo, string subNo)
        {
            // The lookup and the insert happen under one lock, so concurrent callers asking for
            // the same key receive the same instance.
            lock (_all)
            {
                string key = GenerateAccKey(branchNo, accNo, subNo);
                if (!_all.TryGetValue(key, out AccRec acc))
                {
                    acc = new AccRec(branchNo, accNo, subNo);
                    _all.Add(key, acc);
                }
                return acc;
            }
        }

        /// <summary>
        /// 找已建立的帳號，找不到傳回 null
        /// </summary>
        public static AccRec FindAccRec(string accKey)
        {
            lock (_all)
            {
                // Unlike FetchAccRec, a miss returns null and nothing is added; a null key is
                // looked up as empty.
                _all.TryGetValue(accKey ?? "", out AccRec acc);
                return acc;
            }
        }

        public static AccRec FindAccRec(string branchNo, string accNo, string subNo)
        {
            return FindAccRec(GenerateAccKey(branchNo, accNo, subNo));
        }

        /// <summary>
        /// 為帳號建立簽章器；失敗時簽章器仍留在帳號上，以便讀取 LastErr
        /// </summary>
        public bool LoadDigSgnCreater(DefaultDigSgnCreater creater, string subjectName, string userid)
        {
            // Assigned before CreateSigner runs, so a failed attempt still leaves the creator
            // reachable for its error text.
            DigSgnCreater = creater;
            return creater.CreateSigner(subjectName, userid, this, out _);
        }

        public override string ToString()
        {
            return $"{AccKey}({AccMarket})";
        }
    }

    /// <summary>
    /// 一個 Broker 可下單的帳號
    /// </summary>
    public class AccRecs : IEnumerable<AccRec>
    {
        /// <summary>
        /// Holds references to the shared AccRec objects; every member locks on this list.
        /// </summary>
        private readonly List<AccRec> _list = new List<AccRec>();

        public int Count { get { lock (_list) return _list.Count; } }

        /// <summary>
        /// 取得共用帳號並加入此清單
        /// </summary>
        public AccRec Fetch(string accKey)
        {
            var acc = AccRec.FetchAccRec(accKey);
            Add(acc);
            return acc;
        }

        public void Add(AccRec acc)
        {
            lock (_list)
            {
                // Contains compares references; because FetchAccRec hands out one object per key,
                // this also stops the same key being listed twice.
                if (!_list.Contains(acc)) _list.Add(acc);
            }
        }

        public void Remove(AccRec acc)
        {
            lock (_list) _list.Remove(acc);
        }

        public AccRec GetAccRec(string accKey)
        {
            // Linear search by key; returns null when this broker has not listed the account, even
            // if the shared registry has it.
            lock (_list) return _list.FirstOrDefault(a => a.AccKey == accKey);
        }

        /// <summary>
        /// 清單中已有同鍵帳號時，改指向清單中的那一筆並傳回 true
        /// </summary>
        public bool GetAccRec(ref AccRec acc)
        {
            var found = GetAccRec(acc.AccKey);
            if (found == null) return false;
            acc = found;
            return true;
        }

        public IEnumerator<AccRec> GetEnumerator()
        {
            // Enumerates a copy taken under the lock, so callers may Add or Remove while iterating
            // without an exception.
            lock (_list) return _list.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
