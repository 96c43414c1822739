/*
 * Writes a player's language file into the plug-in's translations folder and switches language. It
 * then checks which strings come from that file, which fall back to English, and how formatted
 * strings and unknown keys come out.
 */
using System.IO;
using Melvorio.Shared;
using Xunit;

namespace WeaponOils.Tests;

// The plug-in's English, a player's own language file over it, and a language change re-applying.
public class TranslationTests : InGame
{
    [Fact]
    public void A_players_own_file_wins_and_the_rest_stays_english()
    {
        Assert.Equal("Ember oil", Localization.instance.Localize("$melvorio_oil_ember"));
        string own = Path.Combine(Dir, "translations", Plugin.Guid);
        Directory.CreateDirectory(own);
        File.WriteAllText(Path.Combine(own, "German.json"),
            "{ \"melvorio_oil_ember\": \"Glutöl\", \"melvorio_weaponoils_minutes\": \"noch {0} Min.\", \"skipped\": 3 }");

        Localization.instance.SetLanguage("German");

        Assert.Equal("Glutöl", Localization.instance.Localize("$melvorio_oil_ember"));
        // Keen is missing from the German file, so it reads in English.
        Assert.Equal("Keen oil", Localization.instance.Localize("$melvorio_oil_keen"));
        Assert.Equal("noch 5 Min.", Translations.T("melvorio_weaponoils_minutes", 5));
        // An unknown key comes back as the key itself.
        Assert.Equal("no_such_key", Translations.T("no_such_key"));
    }

    [Fact]
    public void A_translation_with_broken_placeholders_falls_back_to_english()
    {
        string own = Path.Combine(Dir, "translations", Plugin.Guid);
        Directory.CreateDirectory(own);
        File.WriteAllText(Path.Combine(own, "English.json"), "{ \"melvorio_weaponoils_minutes\": \"{0 minutes\" }");

        Localization.instance.SetLanguage("English");

        // "{0 minutes" has a broken placeholder, so the built-in English "7 min left" is used
        // instead.
        Assert.Equal("7 min left", Translations.T("melvorio_weaponoils_minutes", 7));
    }
}
