namespace WeaponOils;

/// <summary>
/// Extra hints for the in-game settings window, passed as a tag in a setting's ConfigDescription.
/// The window finds them by their field names, so only the names matter; a field left null means
/// "no hint". Only the hint this plug-in uses is declared.
/// </summary>
internal sealed class ConfigurationManagerAttributes
{
    /// <summary>True hides the setting unless the player asks to see advanced settings.</summary>
    public bool? IsAdvanced;
}
