/*
 * Update policy choices, numbered explicitly from NoNeed 0 to Suggest 3.
 */
namespace Core.BaseImplMCTP.OEM
{
    public enum OEMUpdatePolicy
    {
        NoNeed   = 0,
        Upgrade  = 1,
        Downgrade= 2,
        Suggest  = 3
    }
}
