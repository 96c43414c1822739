/*
 * Each OilDef holds one oil's data: a main effect and amount, an optional second effect, a boss
 * key that gates its recipe, a cost string and a cauldron level. OilDefs.All is the fixed table of
 * twelve oils, and Get looks one up by id. Has and AmountOf merge both effect slots, so callers
 * ask one effect at a time and get a single number.
 */
using System.Collections.Generic;

namespace WeaponOils;

// What each oil gives and what it costs. Ingredients go by their internal,
// English names - prefab ids - so they hold whatever language the game runs.
internal sealed class OilDef
{
    /// <summary>
    /// Sent to other players as the glow id and used to build the "$melvorio_oil_" name key in the
    /// tooltip.
    /// </summary>
    public string Id;
    public string Biome;
    /// <summary>
    /// An empty key leaves the recipe open; otherwise, when the boss setting is on, the recipe is
    /// refused until the world holds this global key.
    /// </summary>
    public string GlobalKey;
    public OilEffect Effect;
    /// <summary>
    /// A fraction, scaled by StrengthScale. For elemental effects, ember's 0.2 at scale 1 adds 10
    /// fire to a hit with 50 physical damage.
    /// </summary>
    public float Amount;
    /// <summary>
    /// Nullable, so an oil with no second effect never matches in Has or AmountOf.
    /// </summary>
    public OilEffect? Extra;
    public float ExtraAmount;
    /// <summary>
    /// Comma-separated "prefab:count" pairs.
    /// </summary>
    public string BaseCost;
    public int CauldronLevel;

    public bool Has(OilEffect effect) => Effect == effect || Extra == effect;
    /// <summary>
    /// Both slots are added, so cinder gives 0.4 for Fire, 0.4 for Spirit and 0 for anything else.
    /// </summary>
    public float AmountOf(OilEffect effect) =>
        (Effect == effect ? Amount : 0f) + (Extra == effect ? ExtraAmount : 0f);
}

internal static class OilDefs
{
    public static readonly List<OilDef> All = new List<OilDef>
    {
        // Meadows.
        new OilDef { Id = "ember", Biome = "Meadows", GlobalKey = "",
            Effect = OilEffect.Fire, Amount = 0.2f,
            BaseCost = "Resin:8, Honey:4, Dandelion:3", CauldronLevel = 1 },
        new OilDef { Id = "keen", Biome = "Meadows", GlobalKey = "",
            Effect = OilEffect.Physical, Amount = 0.12f,
            BaseCost = "Flint:6, Resin:5, Feathers:4", CauldronLevel = 1 },
        // Black Forest.
        new OilDef { Id = "trollfat", Biome = "Black Forest", GlobalKey = "defeated_eikthyr",
            Effect = OilEffect.StaminaSaving, Amount = 0.25f,
            BaseCost = "TrollHide:2, Resin:6, Thistle:4", CauldronLevel = 1 },
        // Saves wear, with more gathering besides.
        new OilDef { Id = "barkhide", Biome = "Black Forest", GlobalKey = "defeated_eikthyr",
            Effect = OilEffect.Durability, Amount = 0.6f,
            Extra = OilEffect.Gathering, ExtraAmount = 0.3f,
            BaseCost = "RoundLog:10, Resin:6, GreydwarfEye:4", CauldronLevel = 1 },
        // Swamp.
        new OilDef { Id = "venom", Biome = "Swamp", GlobalKey = "defeated_gdking",
            Effect = OilEffect.Poison, Amount = 0.35f,
            BaseCost = "Ooze:6, Guck:3, Entrails:4", CauldronLevel = 2 },
        new OilDef { Id = "leech", Biome = "Swamp", GlobalKey = "defeated_gdking",
            Effect = OilEffect.LifeSteal, Amount = 0.06f,
            BaseCost = "Bloodbag:6, Entrails:4, Turnip:3", CauldronLevel = 2 },
        // Mountain.
        new OilDef { Id = "rime", Biome = "Mountain", GlobalKey = "defeated_bonemass",
            Effect = OilEffect.Frost, Amount = 0.35f,
            BaseCost = "FreezeGland:4, Onion:4, Resin:4, Crystal:1", CauldronLevel = 3 },
        // Plains.
        new OilDef { Id = "storm", Biome = "Plains", GlobalKey = "defeated_dragon",
            Effect = OilEffect.Lightning, Amount = 0.4f,
            BaseCost = "Needle:4, Tar:4, Barley:6", CauldronLevel = 4 },
        new OilDef { Id = "loxfat", Biome = "Plains", GlobalKey = "defeated_dragon",
            Effect = OilEffect.Stagger, Amount = 0.5f,
            BaseCost = "LoxMeat:3, Tar:3, Cloudberry:6", CauldronLevel = 4 },
        // Mistlands.
        new OilDef { Id = "wisp", Biome = "Mistlands", GlobalKey = "defeated_goblinking",
            Effect = OilEffect.Pure, Amount = 0.45f,
            BaseCost = "Wisp:2, Sap:6, MushroomJotunPuffs:4", CauldronLevel = 5 },
        new OilDef { Id = "royal", Biome = "Mistlands", GlobalKey = "defeated_goblinking",
            Effect = OilEffect.Guard, Amount = 0.4f,
            BaseCost = "RoyalJelly:4, Sap:6, Carapace:2", CauldronLevel = 5 },
        // Ashlands.
        new OilDef { Id = "cinder", Biome = "Ashlands", GlobalKey = "defeated_queen",
            Effect = OilEffect.Fire, Amount = 0.4f,
            Extra = OilEffect.Spirit, ExtraAmount = 0.4f,
            BaseCost = "SulfurStone:6, CharredBone:6, MoltenCore:1", CauldronLevel = 6 },
    };

    /// <summary>
    /// Returns the first oil with that exact id, or null if none matches.
    /// </summary>
    public static OilDef Get(string id) => All.Find(o => o.Id == id);
}
