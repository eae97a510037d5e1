using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Core.BaseBroker;
using Core.GlobalData.TimeJob;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// One broker connection of a setting: which broker class, the login and host, whether it is
    /// used, and its daily connect/disconnect jobs. Kept in a numbered sub-key of "BrokerConnect".
    /// </summary>
    public class BrokerConnectInformation : IBrokerConnectParam
    {
        /// <summary>
        /// Full name of the broker class.
        /// </summary>
        public string Broker { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public string ID { get; set; } = "";
        public string Password { get; set; } = "";
        public bool Enable { get; set; }
        public string ConnectHost { get; set; } = "";
        public string ConnectParam_1 { get; set; } = "";
        public string ConnectParam_2 { get; set; } = "";
        public List<TimeJobItem> TimeJobs { get; set; } = new List<TimeJobItem>();

        /// <summary>
        /// One connection per broker and login, shared by the settings that name it.
        /// </summary>
        public string BrokerKey => BrokerName + "_" + ID;

        public string ConnectID => ID;

        public string ConnectPwd => Password;

        public static BrokerConnectInformation Load(RegistryKey key)
        {
            BrokerConnectInformation info = new BrokerConnectInformation
            {
                Broker = key.GetValue("Broker", "").ToString(),
                BrokerName = key.GetValue("BrokerName", "").ToString(),
                ID = key.GetValue("ID", "").ToString(),
                Password = key.GetValue("Password", "").ToString(),
                Enable = key.GetValue("Enable", "0").ToString() == "1",
                ConnectHost = key.GetValue("ConnectHost", "").ToString(),
                ConnectParam_1 = key.GetValue("ConnectParam_1", "").ToString(),
                ConnectParam_2 = key.GetValue("ConnectParam_2", "").ToString(),
            };
            foreach (string text in key.GetValue("TimeJobs", "").ToString().Split(';'))
            {
                TimeJobItem job;
                if (TimeJobItem.TryParse(text, out job))
                    info.TimeJobs.Add(job);
            }
            return info;
        }

        public void Save(RegistryKey key)
        {
            key.SetValue("Broker", Broker);
            key.SetValue("BrokerName", BrokerName);
            key.SetValue("ID", ID);
            key.SetValue("Password", Password);
            key.SetValue("Enable", Enable ? "1" : "0");
            key.SetValue("ConnectHost", ConnectHost);
            key.SetValue("ConnectParam_1", ConnectParam_1);
            key.SetValue("ConnectParam_2", ConnectParam_2);
            key.SetValue("TimeJobs", string.Join(";", TimeJobs.Select(j => j.ToString())));
        }
    }
}
