namespace Core.Strategy
{
    /// <summary>
    /// Whether a permission (web API, strategy management) is granted, and the service's message
    /// about it.
    /// </summary>
    public class PermissionState
    {
        public bool Enable { get; set; }

        public string StateMsg { get; set; }

        public override string ToString()
        {
            return $"Enable={Enable},StateMsg={StateMsg}";
        }
    }
}
