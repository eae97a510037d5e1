/*
 * Contract for an object whose connection can be opened, closed and checked through IsConnected.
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
