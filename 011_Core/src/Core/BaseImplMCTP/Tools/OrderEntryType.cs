/*
 * Order entry kind with explicit values Entry 1 and Exit 2. No member is 0.
 */
namespace Core.BaseImplMCTP.Tools
{
    public enum OrderEntryType
    {
        Entry = 1,
        Exit = 2
    }
}
