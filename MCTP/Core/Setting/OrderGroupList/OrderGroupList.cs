using System.Collections.Generic;
using System.Linq;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// The named order groups (委託模組) of one setting. All groups are kept in the registry as one
    /// string value, "name[group]name[group]", each group written by OrderGroup.ToString and read
    /// by OrderGroup.FromString.
    /// </summary>
    public class OrderGroupList : Dictionary<string, OrderGroup>
    {
        public void Load(string text)
        {
            Clear();
            foreach (string entry in (text ?? "").Split(']'))
            {
                string[] parts = entry.Split('[');
                if (parts.Length != 2)
                    continue;
                OrderGroup group = new OrderGroup(parts[1]);
                group.GroupName = parts[0];
                this[parts[0]] = group;
            }
        }

        public override string ToString()
        {
            return string.Concat(this.Select(pair => pair.Key + "[" + pair.Value + "]"));
        }
    }
}
