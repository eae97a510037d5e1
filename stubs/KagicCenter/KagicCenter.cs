// Stand-in for the outside strategy-signal source KagicCenter, which BaseImplMCTP starts for the
// MCKind.Profession edition and whose signals (header and value) it hands to the order engine
// (PELRATOR.ReportKagicData). The real source is not available here: StartKagic starts nothing,
// so OnKagicDataTriggered is never raised.
namespace KagicCenter
{
    public static class KagicCenter
    {
        public delegate void KagicDataTriggeredHandler(string header, string value);

        public static event KagicDataTriggeredHandler OnKagicDataTriggered;

        public static void StartKagic()
        {
        }
    }
}
