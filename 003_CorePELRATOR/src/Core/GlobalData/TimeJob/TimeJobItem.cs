using System;

namespace Core.GlobalData.TimeJob
{
    public enum ETimeJobAction
    {
        Connect,
        Disconnect,
    }

    /// <summary>
    /// One daily job of a broker connection: what to do and at which time of day. Written as
    /// "HH:mm:ss=Action" in the registry.
    /// </summary>
    public class TimeJobItem
    {
        public TimeSpan Time { get; set; }

        public ETimeJobAction Action { get; set; }

        public static bool TryParse(string text, out TimeJobItem job)
        {
            job = null;
            string[] parts = (text ?? "").Split('=');
            TimeSpan time;
            ETimeJobAction action;
            if (parts.Length != 2 || !TimeSpan.TryParse(parts[0], out time) || !Enum.TryParse(parts[1], out action))
                return false;
            job = new TimeJobItem { Time = time, Action = action };
            return true;
        }

        public override string ToString()
        {
            return Time.ToString(@"hh\:mm\:ss") + "=" + Action;
        }

        public override bool Equals(object obj)
        {
            TimeJobItem other = obj as TimeJobItem;
            return other != null && other.Time == Time && other.Action == Action;
        }

        public override int GetHashCode()
        {
            return Time.GetHashCode() ^ (int)Action;
        }
    }
}
