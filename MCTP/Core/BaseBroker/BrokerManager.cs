/*
 * Keeps a process-wide registry of broker classes, each with a display name taken from the class's
 * Description attribute or else its type name. Registering the same type again is ignored, and the
 * array properties return copies taken under the list's lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Core.BaseBroker
{
    /// <summary>
    /// 已註冊的券商類別
    /// </summary>
    public class BrokerTypeInfo
    {
        public string Name { get; }
        public Type Type { get; }

        public BrokerTypeInfo(Type type)
        {
            Type = type;
            Name = type.GetCustomAttribute<DescriptionAttribute>()?.Description ?? type.Name;
        }
    }

    /// <summary>
    /// 品牌啟動時註冊可用的券商
    /// </summary>
    public class BrokerManager
    {
        private readonly List<BrokerTypeInfo> _futures = new List<BrokerTypeInfo>();
        private readonly List<BrokerTypeInfo> _stocks = new List<BrokerTypeInfo>();

        /// <summary>
        /// The single shared instance, created once for the process.
        /// </summary>
        public static BrokerManager Manager { get; } = new BrokerManager();

        public BrokerTypeInfo[] FutureTypeInfos { get { lock (_futures) return _futures.ToArray(); } }
        public BrokerTypeInfo[] StockTypeInfos { get { lock (_stocks) return _stocks.ToArray(); } }

        public void RegisterFutureBroker(Type brokerType)
        {
            lock (_futures)
            {
                // Duplicates are detected by Type, so a re-registration keeps the first entry.
                if (!_futures.Exists(i => i.Type == brokerType))
                    _futures.Add(new BrokerTypeInfo(brokerType));
            }
        }
    }
}
