using System.Collections.Generic;
using System.Linq;

namespace DiffSnapshotLib
{
    /// <summary>
    /// The changes from the last pass's rows to this pass's rows, matched by idx: rows new in this
    /// pass (Add), rows whose data changed (Mod) and the keys of rows that are gone (Del).
    /// </summary>
    public class DiffDataSnapshot<TKey, TItem> where TItem : IDiffSnapshotable<TKey>
    {
        public TItem[] Add { get; }
        public TItem[] Mod { get; }
        public TKey[] Del { get; }

        public bool IsClear => Add.Length == 0 && Mod.Length == 0 && Del.Length == 0;

        public DiffDataSnapshot(TItem[] now, TItem[] last)
        {
            var lastByKey = new Dictionary<TKey, TItem>();
            foreach (var item in last)
                lastByKey[item.idx] = item;
            var nowKeys = new HashSet<TKey>(now.Select(item => item.idx));

            var add = new List<TItem>();
            var mod = new List<TItem>();
            foreach (var item in now)
            {
                if (!lastByKey.TryGetValue(item.idx, out TItem lastItem))
                    add.Add(item);
                else if (!item.IsDataSame(lastItem))
                    mod.Add(item);
            }
            Add = add.ToArray();
            Mod = mod.ToArray();
            Del = lastByKey.Keys.Where(key => !nowKeys.Contains(key)).ToArray();
        }
    }
}
