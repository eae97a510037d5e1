/*
 * Connection contract with a state check plus connect and disconnect calls.
 */
namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    public interface IConnectForAccs
    {
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
    }
}
