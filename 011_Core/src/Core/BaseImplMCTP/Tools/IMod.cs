/*
 * Contract for an object that exposes a readable and writable PersistentString.
 */
namespace Core.BaseImplMCTP.Tools
{
    public interface IMod
    {
        string PersistentString {get;set;}
    }
}
