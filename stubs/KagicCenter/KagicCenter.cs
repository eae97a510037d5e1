// Stand-in for the outside strategy-signal source KagicCenter, which BaseImplMCTP starts for the
// MCKind.Profession edition and whose signals (header and value) it hands to the order engine
// (PELRATOR.ReportKagicData). The real source is not available: StartKagic only marks it started,
// and it raises OnKagicDataTriggered only for a signal fed to it with Feed after it was started.
namespace KagicCenter
{
    public static class KagicCenter
    {
        public delegate void KagicDataTriggeredHandler(string header, string value);

        public static event KagicDataTriggeredHandler OnKagicDataTriggered;

        private static bool _started;

        public static void StartKagic()
        {
            _started = true;
        }

        /// <summary>
        /// A signal from the source: the header holds its fields separated by '\x1F'
        /// (source, master symbol, strategy name, action rule).
        /// </summary>
        public static void Feed(string header, string value)
        {
            if (_started)
                OnKagicDataTriggered?.Invoke(header, value);
        }
    }
}
