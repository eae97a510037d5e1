namespace Core.PELRATOR
{
    /// <summary>
    /// Which way the market must move to trigger a wash order.
    /// </summary>
    public enum EWashDirection
    {
        Null,
        Up,
        Down,
    }
}
