using System.Collections.Generic;
using Microsoft.Win32;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// The named order groups (委託模組) of one setting. Each group is kept in the registry as one
    /// string value, written by OrderGroup.ToString and read by OrderGroup.FromString.
    /// </summary>
    public class OrderGroupList : Dictionary<string, OrderGroup>
    {
        public void Load(RegistryKey key)
        {
            Clear();
            foreach (string name in key.GetValueNames())
            {
                OrderGroup group = new OrderGroup(key.GetValue(name)?.ToString());
                group.GroupName = name;
                Add(name, group);
            }
        }

        public void Save(RegistryKey key)
        {
            foreach (string name in key.GetValueNames())
            {
                if (!ContainsKey(name))
                    key.DeleteValue(name);
            }
            foreach (var pair in this)
            {
                key.SetValue(pair.Key, pair.Value.ToString());
            }
        }
    }
}
