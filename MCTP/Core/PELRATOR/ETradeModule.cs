namespace Core.PELRATOR
{
    /// <summary>
    /// Trading module. The names are also the registry value names that switch a module on ("1").
    /// </summary>
    public enum ETradeModule
    {
        Stock,
        Future,
    }
}
