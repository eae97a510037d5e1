namespace Core.PELRATOR
{
    /// <summary>
    /// The order state sent to the app with an order report (sent by name).
    /// </summary>
    public enum AppOrderStateEnum
    {
        Sending,
        PreSubmitted,
        Submitted,
        PartFilled,
        FullFilled,
        Canceled,
        Rejected
    }
}
