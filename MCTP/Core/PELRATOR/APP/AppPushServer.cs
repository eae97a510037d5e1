namespace Core.PELRATOR.APP
{
    /// <summary>
    /// The app push server that AppMsgSender posts the account, position and order reports to.
    /// The code names no address; this host does not answer.
    /// </summary>
    public static class AppPushServer
    {
        public const string Url = "https://app-push.example/api/";
    }
}
