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
        /// group name means the first group of the first module that has one.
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

                OrderGroup group;
                if (orderGroupName == null || !item.Base.OrderGroupList.TryGetValue(orderGroupName, out group))
                    continue;

                OrderSetting orderSetting = group.Get(masterSymbol);
                if (orderSetting == null && group.UseDefault)
                    orderSetting = group.DefaultSetting;
                if (orderSetting != null)
                {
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
