/*
 * Order side with Buy 0 and Sell 1, so a default value reads as Buy.
 */
namespace Core.BaseImplMCTP.Tools
{
    public enum OrderSide
    {
        Buy = 0, 
        Sell = 1            
    }
}
