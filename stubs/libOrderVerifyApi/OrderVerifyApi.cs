// Stand-in for the licence server client libOrderVerifyApi: OrderVerifyApi sends the logon of an
// order-machine ID and reports the server's answer through OnLogonState. No licence server can be
// reached here, so every logon is answered, a moment later, with the refusal code for no
// permission (30); nothing changes that.
using System;
using System.Threading;

namespace libOrderVerifyApi
{
    public enum EnBrokerage
    {
        BROKER_TPeapi,
        BROKER_Obbera,
        BROKER_Capitals,
        BROKER_KGI,
        BROKER_FBI,
        BROKER_UNI,
        BROKER_DKJ,
        BROKER_Fugle,
        BROKER_Market,
    }

    public class OrderVerifyApi
    {
        /// <summary>The server's code for an ID without permission.</summary>
        public const int STATE_NO_PERMISSION = 30;

        /// <summary>Account, password, order-machine ID, state code, message.</summary>
        public event Action<string, string, string, int, string> OnLogonState;
        public event Action<string> OnErrorLog;

        public OrderVerifyApi(EnBrokerage brokerage, string apiAllowKey)
        {
        }

        /// <summary>True when the logon was sent; the answer comes through OnLogonState.</summary>
        public bool FunLogon(string arkOrdId)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                OnLogonState?.Invoke("", "", arkOrdId, STATE_NO_PERMISSION, "no permission");
            });
            return true;
        }
    }
}
