/*
 * Values count up from 0, so None is 9, and inserting a member renumbers every member after it.
 */
namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    public enum LayoutType
    {
        CapitalOEM,
        ObberaOEM,
        RenraRexOEM,
        LansaBexOEM,
        ConcordOEM,
        TallaLioOEM,
        PSOEM,
        Cubic,//群益名單連線
        CTA,//統一期貨
        None
    }
}
