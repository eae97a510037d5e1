namespace Core.Setting.Alarm
{
    /// <summary>
    /// 警示方式: how many alarms close ordering (FuseValue), how many have been raised, and how
    /// the user is told.
    /// </summary>
    public class AlarmSetting
    {
        /// <summary>
        /// Orders are refused once AlarmCount reaches this number; 0 never refuses.
        /// </summary>
        public uint FuseValue { get; set; } = 1;

        public uint AlarmCount { get; set; }

        public bool NoticeVoice { get; set; }

        public string VoicePath { get; set; } = "";

        public bool SendApp { get; set; }
    }
}
