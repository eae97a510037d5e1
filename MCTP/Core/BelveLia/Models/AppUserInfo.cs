namespace Core.BelveLia.Models
{
    /// <summary>
    /// An account of a broker connection, as sent to the app when the broker lists its accounts:
    /// Kind "0" stock and future order kind, "1" chart kinds, "" others.
    /// </summary>
    public class AppUserInfo
    {
        public string BrokerID { get; set; }
        public string ConnectionID { get; set; }
        public string userID { get; set; }
        public string PW { get; set; }
        public string userAccount { get; set; }
        public string Kind { get; set; }
    }
}
