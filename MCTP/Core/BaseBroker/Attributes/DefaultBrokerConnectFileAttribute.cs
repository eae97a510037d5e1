/*
 * Marks a broker class, once and without inheritance by subclasses, with the name of its default
 * connection settings file.
 */
using System;

namespace Core.BaseBroker.Attributes
{
    /// <summary>
    /// 券商預設連線設定檔的名稱
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DefaultBrokerConnectFileAttribute : Attribute
    {
        public string FileName { get; }

        public DefaultBrokerConnectFileAttribute(string fileName)
        {
            FileName = fileName;
        }
    }
}
