using System.Collections.Generic;
using System.Runtime.Serialization;
using Core.BaseBroker;
using Core.BaseImplMCTP.OEM;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// One broker connection of a setting. The list of a module is kept as JSON in the module
    /// key's "Connect" value, in the same form as the brand login writes it (BrokerConnectParam).
    /// </summary>
    [DataContract]
    public class BrokerConnectInformation : BrokerConnectParam, IBrokerConnectParam
    {
        /// <summary>
        /// One connection per broker class and login, shared by the settings that name it.
        /// </summary>
        public string BrokerKey => Broker + "_" + ID;

        public string ConnectHost => Host;
        public string ConnectParam_1 => Param1;
        public string ConnectParam_2 => Param2;
        public string ConnectID => ID;
        public string ConnectPwd => Password;
    }
}
