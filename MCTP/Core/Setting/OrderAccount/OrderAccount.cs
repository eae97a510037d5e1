using System.Collections.Generic;
using Core.BaseBroker;

namespace Core.Setting.OrderAccount
{
    /// <summary>
    /// A named order account: the broker account it stands for and, once connected, its broker.
    /// </summary>
    public class OrderAccountInfo
    {
        /// <summary>
        /// Account key of the broker account.
        /// </summary>
        public string Key { get; set; }

        public BaseBroker.BaseBroker Broker { get; set; }

        public AccRec AccRec => AccRec.FindAccRec(Key);
    }

    /// <summary>
    /// A named group of order accounts, by account name.
    /// </summary>
    public class OrderAccountGroup : Dictionary<string, OrderAccountInfo>
    {
    }
}
