using System.Collections.Generic;
using Core.BaseBroker;
using Core.Setting.OrderGroupList;

namespace Core.Setting.SymbolGroup
{
    /// <summary>
    /// One leg of a symbol group: its signed quantity (negative sells), price multiple, market
    /// and symbol.
    /// </summary>
    public class SymbolSetting
    {
        public int OrderQuantity { get; set; }
        public int MultiplePrice { get; set; } = 1;
        public MarketType Market { get; set; }
        public SymbolMod SymbolMod { get; set; }
    }

    /// <summary>
    /// 組合商品: the legs ordered for a buy and for a sell of the group. Kept in the setting's
    /// "SymbolGroup" key as "B,qty,multiple,market,symbol|S,qty,multiple,market,symbol|...".
    /// </summary>
    public class SymbolGroup
    {
        public IList<SymbolSetting> BuySymbolGroup { get; } = new List<SymbolSetting>();
        public IList<SymbolSetting> SellShortSymbolGroup { get; } = new List<SymbolSetting>();

        public SymbolGroup(string txt)
        {
            foreach (string leg in (txt ?? "").Split('|'))
            {
                string[] v = leg.Split(',');
                if (v.Length != 5)
                    continue;
                SymbolSetting setting = new SymbolSetting
                {
                    OrderQuantity = int.Parse(v[1]),
                    MultiplePrice = int.Parse(v[2]),
                    Market = (MarketType)int.Parse(v[3]),
                    SymbolMod = new SymbolMod(v[4]),
                };
                (v[0] == "S" ? SellShortSymbolGroup : BuySymbolGroup).Add(setting);
            }
        }
    }
}
