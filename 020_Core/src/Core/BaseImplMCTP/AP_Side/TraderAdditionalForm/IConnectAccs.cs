/*
 * Defines LayoutType, a set of layout choices ending in None, and IConnectForAccs, a
 * connect/disconnect contract with a connected flag.
 */
using PopupNotification;
using Core.BaseImplMCTP.OEM;

namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    public enum LayoutType { CapitalOEM, ObberaOEM, RenraRexOEM, LansaBexOEM, ConcordOEM, TallaLioOEM, PSOEM, Cubic, CTA, None };

    public interface IConnectForAccs
    {
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
    }
}
