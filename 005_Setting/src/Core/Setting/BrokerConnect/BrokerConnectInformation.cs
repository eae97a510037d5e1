using System.Collections.Generic;
using System.Runtime.Serialization;
using Core.BaseBroker;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// One broker connection of a setting. The list of a module is kept as JSON in the module
    /// key's "Connect" value, in the same form as the brand login writes it (BrokerConnectParam).
    /// </summary>
    [DataContract]
    public class BrokerConnectInformation : IBrokerConnectParam
    {
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// Name of the broker class.
        /// </summary>
        [DataMember]
        public string Broker { get; set; } = "";

        [DataMember]
        public string BrokerName { get; set; } = "";

        [DataMember]
        public string Host { get; set; } = "";

        [DataMember]
        public string ID { get; set; } = "";

        [DataMember]
        public string Password { get; set; } = "";

        [DataMember]
        public string Param1 { get; set; } = "";

        [DataMember]
        public string Param2 { get; set; } = "";

        /// <summary>
        /// Automatic disconnect times: trading session number to "HH:mm".
        /// </summary>
        [DataMember]
        public SortedList<int, string> TimeJobs { get; set; } = new SortedList<int, string>();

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
