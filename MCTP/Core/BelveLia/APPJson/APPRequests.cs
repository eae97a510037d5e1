namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// What every request of the app carries: term names the item asked for (e.g. "Order").
    /// </summary>
    public class BasicAPPRequest
    {
        public string term { get; set; }
    }

    /// <summary>
    /// signon: the device that signs on; token becomes the current device ID.
    /// </summary>
    public class APPSignOn_Request : BasicAPPRequest
    {
        public string token { get; set; }
    }

    /// <summary>
    /// Exucute ConnectState: state 0 disconnects, 1 connects the brokers whose keys are in idx,
    /// or the whole order engine when idx is empty.
    /// </summary>
    public class APPChangeConnectState_Request : BasicAPPRequest
    {
        public string[] idx { get; set; }
        public int state { get; set; }
    }

    /// <summary>
    /// Exucute StrategyAction: state 1 puts the strategies in idxs on the shelves, 0 takes them off.
    /// </summary>
    public class APPChangeStrategyAction_Request : BasicAPPRequest
    {
        public StrategyActionData data { get; set; }

        public class StrategyActionData
        {
            public string[] idxs { get; set; }
            public int state { get; set; }
        }
    }

    /// <summary>
    /// Exucute LogUpload: the log upload form's fields, filled in on the app.
    /// </summary>
    public class APPUploadLog_Request : BasicAPPRequest
    {
        public LogUploadData data { get; set; }
    }

    /// <summary>
    /// bk: the broker names whose logs go with the upload; type: the problem category.
    /// </summary>
    public class LogUploadData
    {
        public string[] bk { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string sales { get; set; }
        public int type { get; set; }
        public string msg { get; set; }
    }
}
