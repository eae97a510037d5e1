namespace Core.Setting
{
    /// <summary>
    /// 系統設定: connection and wash-price checks, kept in the setting's "Common" registry key.
    /// </summary>
    public class CommonSetting
    {
        /// <summary>
        /// MC may not close the broker connection.
        /// </summary>
        public bool DisconnectDeny { get; set; }

        /// <summary>
        /// Check open orders before disconnecting.
        /// </summary>
        public bool CheckOrderDisconnect { get; set; }

        public bool CheckWashPriceRange { get; set; }

        /// <summary>
        /// Allowed wash price range, in percent.
        /// </summary>
        public int WashPriceRange { get; set; }

        public bool VerifyOnStart { get; set; }

        public bool SendApp { get; set; }
    }

    /// <summary>
    /// App push setting, kept in the setting's "App" registry key.
    /// </summary>
    public class AppSetting
    {
        public bool AppSend { get; set; }
    }
}
