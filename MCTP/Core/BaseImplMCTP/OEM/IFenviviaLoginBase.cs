namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// The brands' login classes (FenviviaLogin); the updater helpers of
    /// <see cref="IFenviviaLoginBaseExtension"/> work on it.
    /// </summary>
    public interface IFenviviaLoginBase
    {
    }
}
