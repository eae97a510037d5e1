using System;
using System.Collections.Generic;
using Core.Setting.OrderGroupList;

namespace Core.PELRATOR.SettingList
{
    /// <summary>
    /// The settings of the trading modules switched on, by module.
    /// </summary>
    public class SettingList : Dictionary<ETradeModule, Setting>, IDisposable
    {
        public Setting CreateSetting(ETradeModule module, MCKind kind, string caption, string regPath, string defaultLogPath)
        {
            Setting setting = new Setting(module, kind, caption, regPath, defaultLogPath);
            this[module] = setting;
            return setting;
        }

        /// <summary>
        /// Finds the order setting of a symbol in the named order group of any module: the
        /// symbol's own setting, or the group's default setting when the group uses it. An empty
        /// group name means the first group of the first module that has one. A name as the
        /// property window offers it, "[期]name" or "[證]name", is looked for in the futures or
        /// stock module only, and comes back without the prefix.
        /// </summary>
        public OrderSetting GetOrderSetting(ref string orderGroupName, string masterSymbol, out Setting setting)
        {
            foreach (Setting item in Values)
            {
                if (string.IsNullOrEmpty(orderGroupName))
                {
                    foreach (string name in item.Base.OrderGroupList.Keys)
                    {
                        orderGroupName = name;
                        break;
                    }
                }

                string prefix = item.Module == ETradeModule.Stock ? "[證]" : "[期]";
                string groupName = orderGroupName != null && orderGroupName.StartsWith(prefix) ? orderGroupName.Substring(prefix.Length) : orderGroupName;
                OrderGroup group;
                if (groupName == null || !item.Base.OrderGroupList.TryGetValue(groupName, out group))
                    continue;

                OrderSetting orderSetting = group.Get(masterSymbol);
                if (orderSetting == null && group.UseDefault)
                    orderSetting = group.DefaultSetting;
                if (orderSetting != null)
                {
                    orderGroupName = groupName;
                    setting = item;
                    return orderSetting;
                }
            }
            setting = null;
            return null;
        }

        public void Dispose()
        {
            foreach (Setting setting in Values)
                setting.Base.Dispose();
            Clear();
        }
    }
}
