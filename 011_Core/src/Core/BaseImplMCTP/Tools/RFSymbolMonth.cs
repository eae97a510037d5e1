/*
 * Maps the single-letter futures month codes to month numbers 1–12. For example, (RFSymbolMonth)3
 * is H and Z is 12. No member is 0.
 */
namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// R-Thinkski的月份代碼
    /// </summary>
    //一月=1，二月=2，三月=3，四月=4，五月=5，六月=6，七月=7，八月=8，九月=9，十月=10，十一月=11，十二月=12
    public enum RFSymbolMonth
    {
        F = 1,
        G = 2,
        H = 3,
        J = 4,
        K = 5,
        M = 6,
        N = 7,
        Q = 8,
        U = 9,
        V = 10,
        X = 11,
        Z = 12
    }
}
