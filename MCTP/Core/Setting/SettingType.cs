namespace Core.Setting
{
    /// <summary>
    /// Kind of a setting; the name is also the registry sub-key of the setting.
    /// </summary>
    public enum SettingType
    {
        Stock,
        Future,
    }
}
