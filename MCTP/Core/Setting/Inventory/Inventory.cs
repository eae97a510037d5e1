using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Core.BaseBroker;

namespace Core.Setting.Inventory
{
    /// <summary>
    /// What happens to the kept inventory when trading starts.
    /// </summary>
    public enum InventoryUpdate
    {
        /// <summary>
        /// Cleared at start and filled again from the brokers' inventory replies.
        /// </summary>
        Refresh,
        /// <summary>
        /// Kept from the last session.
        /// </summary>
        Keep,
    }

    public class InventoryCommonSetting
    {
        public InventoryUpdate UpdateMode { get; set; }
    }

    /// <summary>
    /// The position of one symbol on one account.
    /// </summary>
    public class InventoryState
    {
        public AccRec Account { get; set; }
        public string SymbolCode { get; set; }
        public int RealQuantity { get; set; }

        public string Key => Account?.AccKey + "|" + SymbolCode;
    }

    /// <summary>
    /// The setting's inventory, kept in its "Inventory" registry key as "accKey|symbol" = quantity.
    /// </summary>
    public class InventoryGroup
    {
        private readonly Dictionary<string, InventoryState> _list = new Dictionary<string, InventoryState>();

        public IEnumerable<InventoryState> InventoryList
        {
            get { lock (_list) return _list.Values.ToArray(); }
        }

        public void Clear()
        {
            lock (_list) _list.Clear();
        }

        /// <summary>
        /// Replaces the accounts' positions with a broker's inventory reply.
        /// </summary>
        public void Refresh(RpInventory[] inventories)
        {
            lock (_list)
            {
                foreach (AccRec account in inventories.Select(i => i.Account).Distinct())
                    foreach (string key in _list.Where(p => p.Value.Account == account).Select(p => p.Key).ToArray())
                        _list.Remove(key);
                foreach (RpInventory inv in inventories)
                    Add(inv.Account, inv.Symbol.SymbolCode, inv.BuySell == BuySell.Buy ? inv.Quantity : -inv.Quantity);
            }
        }

        /// <summary>
        /// Adds a fill to the position: buys count up, sells down.
        /// </summary>
        public void ApplyDeal(Order order, DealReplyData deal)
        {
            lock (_list)
                Add(order.AccRec, order.Symbol.SymbolCode, order.O_Side1 == OrderSide.Buy ? deal.ThisQty : -deal.ThisQty);
        }

        private void Add(AccRec account, string symbolCode, int quantity)
        {
            InventoryState state = new InventoryState { Account = account, SymbolCode = symbolCode };
            InventoryState kept;
            if (_list.TryGetValue(state.Key, out kept))
                kept.RealQuantity += quantity;
            else
            {
                state.RealQuantity = quantity;
                _list.Add(state.Key, state);
            }
        }

        public void Load(RegistryKey key)
        {
            lock (_list)
            {
                _list.Clear();
                foreach (string name in key.GetValueNames())
                {
                    string[] parts = name.Split('|');
                    int qty;
                    if (parts.Length == 2 && int.TryParse(key.GetValue(name)?.ToString(), out qty))
                    {
                        InventoryState state = new InventoryState { Account = AccRec.FetchAccRec(parts[0]), SymbolCode = parts[1], RealQuantity = qty };
                        _list[state.Key] = state;
                    }
                }
            }
        }

        public void Save(RegistryKey key)
        {
            lock (_list)
            {
                foreach (string name in key.GetValueNames())
                    if (!_list.ContainsKey(name))
                        key.DeleteValue(name);
                foreach (var pair in _list)
                    key.SetValue(pair.Key, pair.Value.RealQuantity.ToString());
            }
        }
    }
}
