/*
 * Layout choices, where the implicit members count from 0 to 8, so None at 9 continues the
 * sequence.
 */
namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    public enum LayoutType
    {
        CapitalOEM = 0,
        ObberaOEM,
        RenraRexOEM,
        LansaBexOEM,
        ConcordOEM,
        TallaLioOEM,
        PSOEM,
        Cubic,
        CTA,
        None = 9,
    }
}
