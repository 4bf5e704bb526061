namespace NorviVik.Settings
{
    /// <summary>
    /// The settings a provider is given; IProvider holds one, and nothing reads it yet.
    /// </summary>
    class SettingsManager
    {
    }
}
