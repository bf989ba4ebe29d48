/*
 * Builds two campaigns' balance data, keeps it as a JSON file and reads typed values back.
 * PreloadCampaign uses the saved file whenever Tools.loadFile returns text. Only on null does it
 * build the tables in Load, keyed by file name, and save them, so edits to Load go unseen while
 * loadFile returns text. Settings travel as a string key with a string array, on the campaign or
 * on a CharacterSettings, and Get<T> finds one by exact key and parses it. LoadCharacters then
 * switches on the name stored inside the settings and runs each unit class's SetupStaticData.
 */
using UnityEngine;

/// <summary>
/// Holds static helpers plus one instance field. Load, PreloadCampaign, LoadCharacters and Get are
/// all called on the class itself, so no instance is needed to load a campaign.
/// </summary>
public class CampaignSettingsController
{
    /// <summary>
    /// Evaluated each time an instance is constructed: Unity's persistent data folder with a
    /// trailing slash, so a file name can be appended directly.
    /// </summary>
    public string sound_path = Application.persistentDataPath + "/";

    public CampaignSettingsController(){}

    /// <summary>
    /// Returns the built-in defaults for a campaign file name, or null when the name matches
    /// neither case. Each case builds a fresh CampaignSettings and attaches campaign-wide keys. It
    /// then builds one CharacterSettings per unit, gives it its own keys and abilities, and adds
    /// it. Nothing is read from disk here; PreloadCampaign calls this only when no saved file was
    /// returned.
    /// </summary>
    public static CampaignSettings Load(string name)
    {
        // Matched on the exact, case-sensitive file name including the .json suffix, so
        // "Campaign_1.json" or "campaign_1" falls through to default.
        switch (name)
        {
            case "campaign_1.json":
                {
                    // The first argument, "campaign_1", is the name LoadCharacters switches on
                    // later, and it differs from the file name matched above. The two counts equal
                    // the entries built below with Prop(true, ...) (nine, BEAR ids 0 to 8) and
                    // with Prop(false, ...) (nine, VAMPIRE ids 0 to 8).
                    CampaignSettings campaign = new CampaignSettings("campaign_1", 9, 9);

                    // Single values are still passed as one-element arrays. Get<int> and
                    // Get<float> read only element 0, so Get<int>("bear_mana_start_value", ...)
                    // gives 5000.
                    campaign.AddKeys("bear_mana_start_value", new string[] { "5000" });
                    campaign.AddKeys("vampire_mana_start_value", new string[] { "5000" });
                    
                    // Ten entries, as in every per-level table of this campaign. Get<float[]>
                    // turns this into a float[10] parsed with the invariant culture, so "5.0"
                    // becomes 5f on any locale. Asking Get<int[]> instead makes int.Parse fail on
                    // each "5.0"; each such element stays 0 and is logged.
                    campaign.AddKeys("bear_mana_increase_per_sec", new string[] { "5.0", "5.0", "5.0", "8.0", "7.0", "6.0", "8.0", "9.0", "10.0", "10.0" });
                    campaign.AddKeys("vamp_mana_increase_per_sec", new string[] { "0.3", "3.0", "5.0", "7.0", "9.0", "12.0", "15.0", "15.0", "15.0", "15.0" });
                    
                    // Whole numbers, so these tables can be read with Get<int[]> as well as
                    // Get<float[]>. Both sides' tables have ten entries, like the mana tables
                    // above.
                    campaign.AddKeys("bear_base_hp_level", new string[] { "25", "800", "2000", "2000", "2000", "2000", "2500", "2500", "3000", "3000" });
                    campaign.AddKeys("vampire_base_hp_level", new string[] { "100", "800", "2000", "2000", "2000", "2000", "2500", "2500", "3000", "3000" });

                    campaign.AddKeys("vampire_start_gold", new string[] { "0", "300", "500", "650", "700", "700", "1200", "1200", "1200", "1200" });

                    // Only one value, unlike the ai_phase tables that follow, so it is read with
                    // Get<float>. Get<float> on a longer table would also return just its first
                    // entry.
                    campaign.AddKeys("ai_wait_player_build_unit_sec", new string[] { "3.0" });
                    // Ten numbered phases follow, each a pair of keys: a _time_sec table and a
                    // _vampire table, both nine entries long in every pair. The _vampire entries
                    // are whole numbers and parse with int.Parse; the _time_sec entries have a
                    // decimal point and need a float read.
                    campaign.AddKeys("ai_phase_level_1_time_sec", new string[] { "5.0", "10.0", "15.0", "10.0", "15.0", "20.0", "10.0", "10.0", "10.0" });
                    campaign.AddKeys("ai_phase_level_1_vampire", new string[] { "1", "1", "128", "128", "129", "128", "129", "128", "128" });
                    campaign.AddKeys("ai_phase_level_2_time_sec", new string[] { "50.0", "20.0", "30.0", "30.0", "50.0", "20.0", "10.0", "15.0", "75.0" });
                    campaign.AddKeys("ai_phase_level_2_vampire", new string[] { "137", "9", "128", "137", "9", "128", "137", "9", "128" });
                    campaign.AddKeys("ai_phase_level_3_time_sec", new string[] { "30.0", "50.0", "20.0", "20.0", "70.0", "10.0", "30.0", "15.0", "35.0" });
                    campaign.AddKeys("ai_phase_level_3_vampire", new string[] { "137", "138", "131", "139", "138", "131", "139", "138", "1" });
                    campaign.AddKeys("ai_phase_level_4_time_sec", new string[] { "50.0", "30.0", "20.0", "30.0", "50.0", "10.0", "40.0", "10.0", "50.0" });
                    campaign.AddKeys("ai_phase_level_4_vampire", new string[] { "155", "11", "145", "155", "11", "145", "155", "11", "145" });
                    campaign.AddKeys("ai_phase_level_5_time_sec", new string[] { "50.0", "40.0", "10.0", "30.0", "60.0", "10.0", "40.0", "20.0", "40.0" });
                    campaign.AddKeys("ai_phase_level_5_vampire", new string[] { "155", "27", "131", "155", "27", "131", "155", "27", "131" });
                    campaign.AddKeys("ai_phase_level_6_time_sec", new string[] { "50.0", "40.0", "10.0", "30.0", "60.0", "10.0", "40.0", "20.0", "40.0" });
                    campaign.AddKeys("ai_phase_level_6_vampire", new string[] { "155", "139", "131", "146", "154", "131", "155", "27", "131" });
                    campaign.AddKeys("ai_phase_level_7_time_sec", new string[] { "70.0", "50.0", "20.0", "50.0", "70.0", "20.0", "35.0", "35.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_7_vampire", new string[] { "155", "139", "131", "146", "154", "131", "155", "27", "131" });
                    campaign.AddKeys("ai_phase_level_8_time_sec", new string[] { "70.0", "50.0", "20.0", "50.0", "70.0", "20.0", "35.0", "35.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_8_vampire", new string[] { "159", "158", "11", "155", "150", "11", "27", "135", "27" });
                    campaign.AddKeys("ai_phase_level_9_time_sec", new string[] { "40.0", "80.0", "20.0", "30.0", "90.0", "20.0", "30.0", "40.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_9_vampire", new string[] { "159", "150", "139", "159", "150", "139", "159", "150", "139" });
                    campaign.AddKeys("ai_phase_level_10_time_sec", new string[] { "40.0", "80.0", "20.0", "30.0", "90.0", "20.0", "30.0", "40.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_10_vampire", new string[] { "159", "150", "139", "159", "150", "139", "159", "150", "139" });

                    // Campaign-wide single values. Campaign 2 sets the same three keys to the same
                    // numbers, so a reader shared by both campaigns finds them in either.
                    campaign.AddKeys("health_point_timer_disappear_sec", new string[] { "0.3" });
                    campaign.AddKeys("health_point_velocity", new string[] { "5.0" });
                    campaign.AddKeys("health_point_max_count", new string[] { "4" });
                    
                    // Each unit passes its slot as an enum cast to int, so renumbering
                    // CharacterSprites moves the unit to another slot. Prop's first flag is true
                    // for every BC1 unit and false for every VC1 unit in this case. The last
                    // argument is a nine-entry int table; some units pass null instead, and code
                    // reading it has to allow for that.
                    CharacterSettings box = new CharacterSettings("BC1_Box", (int)CharacterSprites.BEAR.Id.BOX, 2.12f, 2.3f, 350, 750.0f, 2.5f, 1, 1, CharacterSettings.Prop(true, false, false), new int[] { 35, 30, 25, 40, 35, 20, 0, 30, 3 });
                    // Upgrades come as triples of keys ending in _levels, _value and _price. Get
                    // matches names exactly, so each reader must ask for the spelling used here; a
                    // key asked for under any other spelling only logs "Settings not found" and
                    // reads as 0.
                    box.AddKeys("upgrade_life_levels", new string[] { "292" });
                    box.AddKeys("upgrade_life_value", new string[] { "100" });
                    box.AddKeys("upgrade_life_price", new string[] { "250" });
                    box.AddKeys("upgrade_build_time_levels", new string[] { "73" });
                    box.AddKeys("upgrade_build_time_value", new string[] { "0.2" });
                    box.AddKeys("upgrade_build_time_price", new string[] { "150" });
                    box.AddKeys("upgrade_damage_levels", new string[] { "292" });
                    box.AddKeys("upgrade_damage_value", new string[] { "10" });
                    box.AddKeys("upgrade_damage_price", new string[] { "50" });
                    campaign.AddCharacter(box);

                    // Mace is the first unit here with abilities: besides keys, AddAbility
                    // attaches AbilitySettings objects, each built from a name string and four
                    // numbers.
                    CharacterSettings mace = new CharacterSettings("BC1_Mace", (int)CharacterSprites.BEAR.Id.MACE, 2.16f, 2.3f, 300, 500.0f, 3.5f, 2, 2, CharacterSettings.Prop(true, false, false), new int[] { 30, 35, 20, 40, 50, 30, 0, 30, 5 });
                    mace.AddKeys("upgrade_life_levels", new string[] { "21" });
                    mace.AddKeys("upgrade_life_value", new string[] { "50" });
                    mace.AddKeys("upgrade_life_price", new string[] { "150" });
                    mace.AddKeys("upgrade_build_time_levels", new string[] { "340" });
                    mace.AddKeys("upgrade_build_time_value", new string[] { "0.3" });
                    mace.AddKeys("upgrade_build_time_price", new string[] { "150" });
                    mace.AddKeys("upgrade_damage_levels", new string[] { "273" });
                    mace.AddKeys("upgrade_damage_value", new string[] { "10" });
                    mace.AddKeys("upgrade_damage_price", new string[] { "150" });
                    // Each ability is also described by a group of four keys ending in _value,
                    // _levels, _price and _initially. These key names are not the same strings as
                    // the AbilitySettings names below, so a lookup by one name does not find the
                    // other.
                    mace.AddKeys("ability_personal_damage_value", new string[] { "10" });
                    mace.AddKeys("ability_personal_damage_levels", new string[] { "20" });
                    mace.AddKeys("ability_personal_damage_price", new string[] { "50" });
                    mace.AddKeys("ability_personal_damage_initially", new string[] { "10" });
                    mace.AddKeys("ability_bears_damage_value", new string[] { "15" });
                    mace.AddKeys("ability_bears_damage_levels", new string[] { "36" });
                    mace.AddKeys("ability_bears_damage_price", new string[] { "100" });
                    mace.AddKeys("ability_bears_damage_initially", new string[] { "10" });
                    mace.AddAbility(new AbilitySettings( "ability_bear_mace_damage_all", 20.0f, 10.0f, 75, -1 ));
                    mace.AddAbility(new AbilitySettings( "ability_bear_mace_damage_personal", 20.0f, 10.0f, 50, -1 ));
                    campaign.AddCharacter(mace);

                    // Passes null instead of a nine-entry table, as Shield, Gun, Fly, Seductive
                    // and Magician also do in this campaign; its per-slot damage tables are given
                    // by the stone, bomb and garlic keys below.
                    CharacterSettings chinese = new CharacterSettings("BC1_Chinese", (int)CharacterSprites.BEAR.Id.CHINESE, 2.06f, 14, 200, 400.0f, 3.0f, 1, 1, CharacterSettings.Prop(true, false, true), null);
                    chinese.AddKeys("upgrade_life_levels", new string[] { "17" });
                    chinese.AddKeys("upgrade_life_value", new string[] { "100" });
                    chinese.AddKeys("upgrade_life_price", new string[] { "250" });
                    chinese.AddKeys("upgrade_build_time_levels", new string[] { "68" });
                    chinese.AddKeys("upgrade_build_time_value", new string[] { "0.5" });
                    chinese.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    // Chinese has three damage upgrades, one triple per projectile kind, instead
                    // of the single upgrade_damage triple used by Box, Mace and Archer.
                    chinese.AddKeys("upgrade_damage_stone_levels", new string[] { "273" });
                    chinese.AddKeys("upgrade_damage_stone_value", new string[] { "10" });
                    chinese.AddKeys("upgrade_damage_stone_price", new string[] { "150" });
                    chinese.AddKeys("upgrade_damage_garlic_levels", new string[] { "36" });
                    chinese.AddKeys("upgrade_damage_garlic_value", new string[] { "15" });
                    chinese.AddKeys("upgrade_damage_garlic_price", new string[] { "100" });
                    chinese.AddKeys("upgrade_damage_bomb_levels", new string[] { "320" });
                    chinese.AddKeys("upgrade_damage_bomb_value", new string[] { "30" });
                    chinese.AddKeys("upgrade_damage_bomb_price", new string[] { "250" });
                    // Nine entries, the same length as the constructor tables.
                    // Get<int[]>("stone_damage", ...) yields {15, 6, 9, 45, 25, 5, 0, 40, 5},
                    // while Get<int>("stone_damage", ...) yields only 15, because single reads
                    // take element 0.
                    chinese.AddKeys("stone_damage", new string[] { "15", "6", "9", "45", "25", "5", "0", "40", "5" });
                    chinese.AddKeys("bomb_damage", new string[] { "85", "75", "65", "90", "90", "25", "0", "90", "40" });
                    // Radius keys hold one value, while the damage keys around them hold nine; a
                    // radius is read with Get<int> or Get<float>.
                    chinese.AddKeys("bomb_injury_radius", new string[] { "5" });
                    chinese.AddKeys("garlic_damage", new string[] { "20", "10", "2", "40", "0", "0", "2", "50", "0" });
                    chinese.AddKeys("garlic_debuff", new string[] { "25", "25", "25", "25", "25", "25", "25", "25", "25" });
                    chinese.AddKeys("garlic_injury_radius", new string[] { "10" });
                    // "3" parses under Get<int> or Get<float>, but "0.5" on the next line parses
                    // only as a float. Get<int> on it logs a FormatException and returns 0.
                    chinese.AddKeys("garlic_reek_time_sec", new string[] { "3" });
                    chinese.AddKeys("garlic_reek_damage_interval", new string[] { "0.5" });
                    // Bomb and garlic also each get an AbilitySettings entry; their names begin
                    // with ability_bear_chinese_, distinct from the bomb_ and garlic_ keys above.
                    chinese.AddAbility(new AbilitySettings( "ability_bear_chinese_bomb", 10.0f, 5.0f, 80, -2 ));
                    chinese.AddAbility(new AbilitySettings( "ability_bear_chinese_garlic", 20.0f, 10.0f, 50, -1 ));
                    campaign.AddCharacter(chinese);

                    // Archer has both a constructor table and a separate nine-entry damage_arrow
                    // table with different numbers; Get finds only the key, so the two are read
                    // independently.
                    CharacterSettings archer = new CharacterSettings("BC1_Archer", (int)CharacterSprites.BEAR.Id.ARCHER, 2.16f, 20, 300, 400.0f, 3.0f, 3, 3, CharacterSettings.Prop(true, false, true), new int[] { 35, 15, 10, 45, 45, 30, 0, 45, 40 });
                    archer.AddKeys("upgrade_life_levels", new string[] { "133" });
                    archer.AddKeys("upgrade_life_value", new string[] { "100" });
                    archer.AddKeys("upgrade_life_price", new string[] { "150" });
                    archer.AddKeys("upgrade_build_time_levels", new string[] { "129" });
                    archer.AddKeys("upgrade_build_time_value", new string[] { "0.5" });
                    archer.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    archer.AddKeys("upgrade_damage_levels", new string[] { "68" });
                    archer.AddKeys("upgrade_damage_value", new string[] { "15" });
                    archer.AddKeys("upgrade_damage_price", new string[] { "150" });
                    archer.AddKeys("damage_arrow", new string[] { "35", "20", "10", "55", "45", "30", "0", "50", "40" });
                    archer.AddKeys("velocity_arrow", new string[] { "40" });
                    campaign.AddCharacter(archer);

                    // Shield has neither a constructor table nor damage keys: only life and
                    // build-time upgrades are set.
                    CharacterSettings shield  = new CharacterSettings("BC1_Shield", (int)CharacterSprites.BEAR.Id.SHIELD, 2.32f, 2.3f, 400, 800.0f, 2.5f, 6, 6, CharacterSettings.Prop(true, false, false), null);
                    shield.AddKeys("upgrade_life_levels", new string[] { "160" });
                    shield.AddKeys("upgrade_life_value", new string[] { "200" });
                    shield.AddKeys("upgrade_life_price", new string[] { "200" });
                    shield.AddKeys("upgrade_build_time_levels", new string[] { "320" });
                    shield.AddKeys("upgrade_build_time_value", new string[] { "0.2" });
                    shield.AddKeys("upgrade_build_time_price", new string[] { "120" });
                    campaign.AddCharacter(shield);

                    // Gun carries the most keys of any campaign 1 unit, several of them nine-entry
                    // tables and the rest single values; its two abilities are added at the end,
                    // after the keys.
                    CharacterSettings gun  = new CharacterSettings("BC1_Gun", (int)CharacterSprites.BEAR.Id.GUN, 2.53f, 22.0f, 500, 150.0f, 3.0f, 4, 4, CharacterSettings.Prop(true, false, true), null);
                    gun.AddKeys("upgrade_life_levels", new string[] { "264" });
                    gun.AddKeys("upgrade_life_value", new string[] { "100" });
                    gun.AddKeys("upgrade_life_price", new string[] { "200" });
                    gun.AddKeys("upgrade_build_time_levels", new string[] { "144" });
                    gun.AddKeys("upgrade_build_time_value", new string[] { "1" });
                    gun.AddKeys("upgrade_build_time_price", new string[] { "250" });
                    gun.AddKeys("explode_damage", new string[] { "150", "150", "150", "150", "150", "150", "150", "150", "150" });
                    gun.AddKeys("explode_injury_radius", new string[] { "10" });
                    // This upgrade key is a nine-entry table, unlike the single-value _levels and
                    // _price keys beside it; Get<int> on it returns just 15.
                    gun.AddKeys("upgrade_rabbit_garlic_debuff_value", new string[] { "15", "20", "20", "0", "0", "20", "4", "0", "0" });
                    gun.AddKeys("upgrade_rabbit_garlic_debuff_levels", new string[] { "8" });
                    gun.AddKeys("upgrade_rabbit_garlic_debuff_price", new string[] { "50" });
                    gun.AddKeys("rabbit_garlic_damage", new string[] { "85", "65", "55", "90", "0", "0", "0", "120", "0" });
                    gun.AddKeys("rabbit_garlic_injury_radius", new string[] { "12" });
                    gun.AddKeys("rabbit_garlic_debuff_duration", new string[] { "10" });
                    gun.AddKeys("upgrade_ability_rabbit_bomb_levels", new string[] { "288" });
                    gun.AddKeys("upgrade_ability_rabbit_bomb_price", new string[] { "250" });
                    gun.AddKeys("upgrade_ability_rabbit_bomb_duration_value", new string[] { "1" });
                    gun.AddKeys("upgrade_ability_rabbit_bomb_damage_value", new string[] { "20" });
                    gun.AddKeys("rabbit_bomb_damage", new string[] { "170", "130", "90", "170", "170", "110", "0", "130", "140" });
                    gun.AddKeys("rabbit_bomb_injury_radius", new string[] { "5" });
                    gun.AddKeys("rabbit_holy_damage", new string[] { "100", "100", "100", "100", "100", "0", "0", "120", "100" });
                    gun.AddKeys("rabbit_holy_injury_radius", new string[] { "10" });
                    gun.AddKeys("upgrade_ability_rabbit_holy_duration_value", new string[] { "1" });
                    gun.AddKeys("upgrade_ability_rabbit_holy_levels", new string[] { "96" });
                    gun.AddKeys("upgrade_ability_rabbit_holy_price", new string[] { "150" });
                    gun.AddAbility(new AbilitySettings("ability_bear_gun_rabbit_bomb", 3.0f, 6.0f, 250, -1));
                    gun.AddAbility(new AbilitySettings("ability_bear_gun_rabbit_holy", 3.0f, 10.0f, 200, -32));
                    campaign.AddCharacter(gun);

                    // Fly is built with Prop's second flag true, as only BadSoul also is in this
                    // campaign. It has no life or build-time upgrade keys; only its barrel keys
                    // are set.
                    CharacterSettings fly = new CharacterSettings("BC1_Fly", (int)CharacterSprites.BEAR.Id.FLY, 3.0f, 0.0f, 1250, 1250.0f, 10.0f, 9, 9, CharacterSettings.Prop(true, true, false), null);
                    fly.AddKeys("barrel_damage", new string[] { "1200", "1200", "800", "1500", "1500", "1000", "0", "1100", "700" });
                    fly.AddKeys("barrel_injury_radius", new string[] { "14" });
                    fly.AddKeys("upgrade_barrel_damage_levels", new string[] { "256" });
                    fly.AddKeys("upgrade_barrel_damage_price", new string[] { "300" });
                    // A fractional value, so it must be read with Get<float>.
                    fly.AddKeys("upgrade_barrel_base_damage_value", new string[] { "0.1" });
                    campaign.AddCharacter(fly);

                    // Magus's sunrise and treats abilities use names prefixed
                    // ability_bear_magician_, while campaign 2's Engineer registers them as
                    // ability_sunrise and ability_treats. A lookup by name has to use the
                    // campaign's own string.
                    CharacterSettings magus = new CharacterSettings("BC1_Magus", (int)CharacterSprites.BEAR.Id.MAGUS, 2.58f, 12, 150, 350.0f, 1.0f, 5, 5, CharacterSettings.Prop(true, false, false), new int[] { 100, 60, 30, 120, 120, 0, 0, 150, 130 });
                    magus.AddKeys("upgrade_life_levels", new string[] { "288" });
                    magus.AddKeys("upgrade_life_value", new string[] { "60" });
                    magus.AddKeys("upgrade_life_price", new string[] { "300" });
                    magus.AddKeys("upgrade_ability_sunrise_levels", new string[] { "160" });
                    magus.AddKeys("upgrade_ability_sunrise_value", new string[] { "0.3" });
                    magus.AddKeys("upgrade_ability_sunrise_price", new string[] { "200" });
                    magus.AddKeys("upgrade_ability_treats_levels", new string[] { "80" });
                    magus.AddKeys("upgrade_ability_treats_frequency_value", new string[] { "0.2" });
                    magus.AddKeys("upgrade_ability_treats_duration_value", new string[] { "1" });
                    magus.AddKeys("upgrade_ability_treats_price", new string[] { "350" });
                    magus.AddKeys("treats_radius", new string[] { "8" });
                    magus.AddAbility(new AbilitySettings( "ability_bear_magician_sunrise", 14.0f, 7.0f, 450, -16 ));
                    magus.AddAbility(new AbilitySettings( "ability_bear_magician_treats", 10.0f, 10.0f, 10, -16 ));
                    campaign.AddCharacter(magus);

                    // Every numeric constructor argument is 0 and only three keys follow. Bat is
                    // built the same way, and campaign 2's Gunner and Flamer pass mostly zeros
                    // too.
                    CharacterSettings cannon = new CharacterSettings("BC1_Cannon", (int)CharacterSprites.BEAR.Id.CANNON, 0, 0, 0, 0, 0, 0, 0, CharacterSettings.Prop(true, false, true), new int[] { 45, 40, 35, 55, 55, 40, 0, 65, 0 });
                    cannon.AddKeys("injury_radius_cannonball", new string[] { "7" });
                    cannon.AddKeys("attack_interval", new string[] { "0.75" });
                    cannon.AddKeys("detection_distance", new string[] { "17" });
                    campaign.AddCharacter(cannon);

                    // The first VAMPIRE slot. Vampire units name their upgrades with _per_step,
                    // _per_step_gold or _gold where bears use _value and _price, e.g.
                    // upgrade_life_per_step_gold here versus upgrade_life_price on BC1_Box.
                    // Readers must use each unit's own spelling.
                    CharacterSettings claws = new CharacterSettings("VC1_Claws", (int)CharacterSprites.VAMPIRE.Id.CLAWS, 3.02f, 2.3f, 100, 450.0f, 2.0f, 1, 0, CharacterSettings.Prop(false, false, false), new int[] { 20, 15, 30, 35, 25, 35, 0, 40, 3 });
                    claws.AddKeys("upgrade_life_levels", new string[] { "292" });
                    claws.AddKeys("upgrade_life_per_step", new string[] { "150" });
                    claws.AddKeys("upgrade_life_per_step_gold", new string[] { "100" });
                    claws.AddKeys("upgrade_damage_levels", new string[] { "146" });
                    claws.AddKeys("upgrade_damage_per_step", new string[] { "15" });
                    claws.AddKeys("upgrade_damage_per_step_gold", new string[] { "50" });
                    claws.AddKeys("upgrade_build_time_per_step_sec", new string[] { "0.25" });
                    claws.AddKeys("upgrade_build_time_per_step_gold", new string[] { "50" });
                    // Claws stores its build-time level value as
                    // upgrade_build_time_per_step_levels, whereas Lance, Crossbow and Seductive
                    // use upgrade_build_time_levels. Since Get compares names exactly, these are
                    // two different keys.
                    claws.AddKeys("upgrade_build_time_per_step_levels", new string[] { "768" });
                    campaign.AddCharacter(claws);

                    // Lance adds a teleport threshold and a willtowin ability described only by
                    // keys; unlike the bear abilities it has no AddAbility call.
                    CharacterSettings lance = new CharacterSettings("VC1_Lance", (int)CharacterSprites.VAMPIRE.Id.LANCE, 3.12f, 2.3f, 500, 550.0f, 3.0f, 1, 1, CharacterSettings.Prop(false, false, false), new int[] { 50, 45, 65, 70, 35, 45, 0, 50, 10 });
                    lance.AddKeys("upgrade_life_levels", new string[] { "584" });
                    lance.AddKeys("upgrade_life_per_step", new string[] { "150" });
                    lance.AddKeys("upgrade_life_per_step_gold", new string[] { "100" });
                    lance.AddKeys("upgrade_damage_levels", new string[] { "168" });
                    lance.AddKeys("upgrade_damage_per_step", new string[] { "15" });
                    lance.AddKeys("upgrade_damage_per_step_gold", new string[] { "50" });
                    lance.AddKeys("upgrade_build_time_levels", new string[] { "584" });
                    lance.AddKeys("upgrade_build_time_per_step_sec", new string[] { "0.5" });
                    lance.AddKeys("upgrade_build_time_per_step_gold", new string[] { "50" });
                    // A fraction, 0.3, read with Get<float>.
                    lance.AddKeys("min_hp_teleport_interest", new string[] { "0.3" });
                    lance.AddKeys("ability_willtowin_levels", new string[] { "1020" });
                    lance.AddKeys("ability_willtowin_cooldown_time", new string[] { "5" });
                    lance.AddKeys("ability_willtowin_active_time", new string[] { "10" });
                    lance.AddKeys("ability_willtowin_damage", new string[] { "10" });
                    campaign.AddCharacter(lance);

                    // Scythe spells its damage upgrade keys as upgrade_damage and
                    // upgrade_damage_gold, without the _per_step used by Claws and Lance.
                    CharacterSettings scythe = new CharacterSettings("VC1_Scythe", (int)CharacterSprites.VAMPIRE.Id.SCYTHE, 2.93f, 2.3f, 300, 1100.0f, 2.0f, 8, 8, CharacterSettings.Prop(false, false, false), new int[] { 60, 50, 70, 80, 90, 120, 0, 80, 50 });
                    scythe.AddKeys("upgrade_life_levels", new string[] { "768" });
                    scythe.AddKeys("upgrade_life_per_step", new string[] { "100" });
                    scythe.AddKeys("upgrade_life_per_step_gold", new string[] { "150" });
                    scythe.AddKeys("upgrade_damage_levels", new string[] { "768" });
                    scythe.AddKeys("upgrade_damage", new string[] { "15" });
                    scythe.AddKeys("upgrade_damage_gold", new string[] { "150" });
                    // The tornado settings are plain keys. ability_tornado_start_level is a whole
                    // number, while the frequency below is fractional and needs Get<float>.
                    scythe.AddKeys("ability_tornado_start_level", new string[] { "9" });
                    scythe.AddKeys("ability_tornado_duration_sec", new string[] { "10" });
                    scythe.AddKeys("ability_tornado_radius", new string[] { "9" });
                    scythe.AddKeys("ability_tornado_frequency", new string[] { "0.5" });
                    campaign.AddCharacter(scythe);

                    // Crossbow uses _gold suffixes (upgrade_life_gold, upgrade_damage_gold,
                    // upgrade_build_time_gold) rather than the _per_step_gold of Claws and Lance.
                    CharacterSettings crossbow = new CharacterSettings("VC1_Crossbow", (int)CharacterSprites.VAMPIRE.Id.CROSSBOW, 2.79f, 14, 100, 600.0f, 2.5f, 1, 1, CharacterSettings.Prop(false, false, true), new int[] { 20, 30, 35, 30, 25, 10, 0, 20, 1 });
                    crossbow.AddKeys("velocity_bolt", new string[] { "10" });
                    crossbow.AddKeys("upgrade_life_levels", new string[] { "584" });
                    crossbow.AddKeys("upgrade_life_per_step", new string[] { "50" });
                    crossbow.AddKeys("upgrade_life_gold", new string[] { "50" });
                    crossbow.AddKeys("upgrade_damage_levels", new string[] { "292" });
                    crossbow.AddKeys("upgrade_damage_per_step", new string[] { "5" });
                    crossbow.AddKeys("upgrade_damage_gold", new string[] { "50" });
                    crossbow.AddKeys("upgrade_build_time_levels", new string[] { "292" });
                    crossbow.AddKeys("upgrade_build_time_per_step_sec", new string[] { "0.5" });
                    crossbow.AddKeys("upgrade_build_time_gold", new string[] { "100" });
                    campaign.AddCharacter(crossbow);

                    // Seductive passes null for its table and adds metamorphose keys.
                    // metamorphose_min_life_percent holds 0.65, a fraction, so it is read as a
                    // float.
                    CharacterSettings seductive = new CharacterSettings("VC1_Seductive", (int)CharacterSprites.VAMPIRE.Id.SEDUCTIVE, 3.0f, 7.8f, 150, 1100.0f, 5.0f, 4, 4, CharacterSettings.Prop(false, false, false), null);
                    seductive.AddKeys("upgrade_life_levels", new string[] { "672" });
                    seductive.AddKeys("upgrade_life_per_step", new string[] { "50" });
                    seductive.AddKeys("upgrade_life_gold", new string[] { "50" });
                    seductive.AddKeys("upgrade_build_time_levels", new string[] { "384" });
                    seductive.AddKeys("upgrade_build_time_per_step_sec", new string[] { "0.5" });
                    seductive.AddKeys("upgrade_build_time_gold", new string[] { "50" });
                    seductive.AddKeys("metamorphose_price", new string[] { "100" });
                    seductive.AddKeys("metamorphose_levels", new string[] { "1008" });
                    seductive.AddKeys("metamorphose_min_life_percent", new string[] { "0.65" });
                    seductive.AddKeys("self_metamorphose_price", new string[] { "150" });
                    seductive.AddKeys("self_metamorphose_levels", new string[] { "992" });
                    campaign.AddCharacter(seductive);

                    // Wolf's shock_wave_damage table has nine entries with 0 at position 6, the
                    // same position that holds 0 in most tables of this campaign.
                    CharacterSettings wolf = new CharacterSettings("VC1_Wolf", (int)CharacterSprites.VAMPIRE.Id.WOLF, 3.07f, 2.3f, 100, 1000.0f, 3.0f, 5, 5, CharacterSettings.Prop(false, false, false), new int[] { 150, 145, 165, 170, 90, 125, 0, 170, 35 });
                    wolf.AddKeys("shock_wave_damage", new string[] { "105", "105", "105", "105", "105", "105", "0", "105", "125" });
                    wolf.AddKeys("jump_time", new string[] { "1" });
                    // Fractional, so Get<float> gives 0.7f and Get<int> would log a
                    // FormatException and give 0.
                    wolf.AddKeys("chance_of_jump", new string[] { "0.7" });
                    wolf.AddKeys("jump_duration", new string[] { "2" });
                    wolf.AddKeys("jump_mana_cost", new string[] { "50" });
                    wolf.AddKeys("upgrade_damage_levels", new string[] { "672" });
                    wolf.AddKeys("upgrade_damage_per_step", new string[] { "40" });
                    wolf.AddKeys("upgrade_damage_gold", new string[] { "150" });
                    campaign.AddCharacter(wolf);

                    // BadSoul's table is 50 in all nine positions, the only constructor table in
                    // this campaign with a non-zero entry at position 6.
                    CharacterSettings badSoul = new CharacterSettings("VC1_BadSoul", (int)CharacterSprites.VAMPIRE.Id.BADSOUL, 3.0f, 3.0f, 100, 0, 4.0f, 6, 6, CharacterSettings.Prop(false, true, true), new int[] { 50, 50, 50, 50, 50, 50, 50, 50, 50 });
                    badSoul.AddKeys("upgrade_min_soul_interest_levels", new string[] { "992" });
                    // The step and base values are fractions (0.05 and 0.35) and need Get<float>;
                    // the gold price is a whole number.
                    badSoul.AddKeys("upgrade_min_soul_interest_step", new string[] { "0.05" });
                    badSoul.AddKeys("upgrade_min_soul_interest_gold", new string[] { "20" });
                    badSoul.AddKeys("min_soul_interest", new string[] { "0.35" });
                    campaign.AddCharacter(badSoul);

                    // Magician holds three attack kinds, meteor, tornado and plasma, each with its
                    // own damage table and a mana price key.
                    CharacterSettings magician = new CharacterSettings("VC1_Magician", (int)CharacterSprites.VAMPIRE.Id.MAGICIAN, 3.0f, 9.2f, 350, 800.0f, 3.0f, 1, 1, CharacterSettings.Prop(false, false, true), null);
                    magician.AddKeys("meteor_damage", new string[] { "35", "30", "40", "50", "55", "50", "0", "55", "25" });
                    magician.AddKeys("meteor_injury_meteor", new string[] { "5" });
                    magician.AddKeys("meteor_velocity", new string[] { "1" });
                    magician.AddKeys("meteor_duration_falling", new string[] { "5" });
                    magician.AddKeys("meteor_interval_spawn", new string[] { "0.5" });
                    magician.AddKeys("meteor_mana_price", new string[] { "100" });
                    magician.AddKeys("tornado_damage", new string[] { "40", "40", "50", "60", "65", "60", "0", "65", "35" });
                    magician.AddKeys("tornado_injury_radius", new string[] { "14" });
                    magician.AddKeys("tornado_duration", new string[] { "7" });
                    magician.AddKeys("tornado_interval_damage", new string[] { "0.5" });
                    magician.AddKeys("tornado_mana_price", new string[] { "200" });
                    // Both plasma tables have nine entries, with zeros in most positions. A "0"
                    // entry parses to 0 like any other, so Get does not treat it as missing.
                    magician.AddKeys("plasma_debuff", new string[] { "5", "20", "0", "0", "0", "40", "0", "0", "0" });
                    magician.AddKeys("plasma_damage", new string[] { "15", "0", "15", "15", "0", "20", "0", "0", "0" });
                    magician.AddKeys("plasma_damage_interval", new string[] { "3" });
                    magician.AddKeys("plasma_injury_radius", new string[] { "6" });
                    magician.AddKeys("plasma_duration", new string[] { "5" });
                    magician.AddKeys("plasma_mana_price", new string[] { "0" });
                    magician.AddKeys("upgrade_damage_levels", new string[] { "146" });
                    magician.AddKeys("upgrade_damage_per_step", new string[] { "10" });
                    magician.AddKeys("upgrade_damage_gold", new string[] { "100" });
                    magician.AddKeys("upgrade_life_levels", new string[] { "640" });
                    magician.AddKeys("upgrade_life_per_step", new string[] { "100" });
                    magician.AddKeys("upgrade_life_gold", new string[] { "150" });
                    campaign.AddCharacter(magician);

                    // Bat's table has eight entries, one fewer than the other campaign 1 tables.
                    CharacterSettings bat = new CharacterSettings("VC1_Bat", (int)CharacterSprites.VAMPIRE.Id.BAT, 0, 0, 0, 0, 0, 0, 0, CharacterSettings.Prop(false, false, true), new int[] { 30, 20, 40, 45, 10, 50, 0, 30 });
                    bat.AddKeys("attack_interval", new string[] { "0.2" });
                    // Detection distance is described by an initial value, a step size, a level
                    // key and a gold price, all whole numbers here.
                    bat.AddKeys("upgrade_detection_distance_levels", new string[] { "26" });
                    bat.AddKeys("detection_distance_step", new string[] { "5" });
                    bat.AddKeys("upgrade_detection_distance_gold", new string[] { "50" });
                    bat.AddKeys("detection_distance_initial", new string[] { "10" });
                    campaign.AddCharacter(bat);
                    // Returns the campaign as built; PreloadCampaign serializes it straight away.
                    return campaign;
                }
            // Built the same way as campaign 1 with its own unit set; per-unit tables keep nine
            // entries and per-level tables ten.
            case "campaign_2.json":
                {
                    // The counts equal the ten entries built below with Prop(true, ...) (BEAR ids
                    // 0 to 9) and the nine with Prop(false, ...): eight VAMPIRE ids plus
                    // BC2_Deserter at literal slot 7.
                    CampaignSettings campaign = new CampaignSettings("campaign_2", 10, 9);

                    campaign.AddKeys("bear_mana_start_value", new string[] { "5000" });
                    campaign.AddKeys("vampire_mana_start_value", new string[] { "5000" });
                    // Ten per-level entries, as in campaign 1, with much larger values in the last
                    // levels.
                    campaign.AddKeys("bear_mana_increase_per_sec", new string[] { "6.0", "5.0", "6.0", "8.0", "7.0", "7.0", "20.0", "15.0", "30.0", "35.0" });
                    campaign.AddKeys("vamp_mana_increase_per_sec", new string[] { "3.0", "7.0", "8.0", "10.0", "8.0", "40.0", "40.0", "30.0", "60.0", "70.0" });
                    campaign.AddKeys("bear_base_hp_level", new string[] { "1200", "1500", "2000", "2000", "2000", "2000", "2500", "2500", "3000", "3500" });
                    campaign.AddKeys("vampire_base_hp_level", new string[] { "1200", "1500", "2000", "2000", "2000", "2000", "2500", "3500", "4000", "5500" });
                    campaign.AddKeys("vampire_start_gold", new string[] { "0", "300", "800", "650", "1500", "1600", "2000", "1500", "2000", "5500" });
                    campaign.AddKeys("ai_wait_player_build_unit_sec", new string[] { "3.0" });
                    // Teleport keys exist only in campaign 2. Reading them through Get on campaign
                    // 1's keys logs "Settings not found" and returns 0.
                    campaign.AddKeys("ai_vampire_teleport_levels", new string[] { "1047552" });
                    campaign.AddKeys("ai_vampire_teleport_mana_price", new string[] { "0" });
                    campaign.AddKeys("ai_vampire_teleport_max_spawn_count", new string[] { "3" });
                    // Ten phase pairs again, each table nine entries long; the _vampire numbers
                    // differ from campaign 1's even where the times match.
                    campaign.AddKeys("ai_phase_level_1_time_sec", new string[] { "25.0", "5.0", "70.0", "88.0", "5.0", "7.0", "20.0", "5.0", "75.0" });
                    campaign.AddKeys("ai_phase_level_1_vampire", new string[] { "34", "32", "2", "34", "32", "34", "2", "34", "2" });
                    campaign.AddKeys("ai_phase_level_2_time_sec", new string[] { "50.0", "10.0", "40.0", "10.0", "30.0", "60.0", "10.0", "15.0", "75.0" });
                    campaign.AddKeys("ai_phase_level_2_vampire", new string[] { "50", "50", "2", "50", "50", "18", "2", "18", "2" });
                    campaign.AddKeys("ai_phase_level_3_time_sec", new string[] { "50.0", "15.0", "35.0", "25.0", "50.0", "25.0", "15.0", "15.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_3_vampire", new string[] { "54", "48", "6", "54", "48", "6", "54", "54", "2" });
                    campaign.AddKeys("ai_phase_level_4_time_sec", new string[] { "50.0", "30.0", "20.0", "30.0", "50.0", "10.0", "40.0", "10.0", "50.0" });
                    campaign.AddKeys("ai_phase_level_4_vampire", new string[] { "54", "44", "6", "54", "28", "6", "6", "12", "2" });
                    campaign.AddKeys("ai_phase_level_5_time_sec", new string[] { "30.0", "20.0", "30.0", "30.0", "60.0", "10.0", "30.0", "10.0", "60.0" });
                    campaign.AddKeys("ai_phase_level_5_vampire", new string[] { "60", "22", "20", "56", "60", "14", "14", "34", "42" });
                    campaign.AddKeys("ai_phase_level_6_time_sec", new string[] { "40.0", "20.0", "40.0", "30.0", "30.0", "20.0", "50.0", "20.0", "60.0" });
                    campaign.AddKeys("ai_phase_level_6_vampire", new string[] { "62", "22", "6", "126", "76", "6", "54", "68", "2" });
                    campaign.AddKeys("ai_phase_level_7_time_sec", new string[] { "60.0", "40.0", "20.0", "40.0", "60.0", "20.0", "35.0", "35.0", "60.0" });
                    campaign.AddKeys("ai_phase_level_7_vampire", new string[] { "155", "139", "131", "146", "154", "131", "155", "27", "131" });
                    campaign.AddKeys("ai_phase_level_8_time_sec", new string[] { "60.0", "40.0", "20.0", "40.0", "60.0", "20.0", "35.0", "35.0", "60.0" });
                    campaign.AddKeys("ai_phase_level_8_vampire", new string[] { "159", "158", "11", "155", "150", "123", "27", "135", "27" });
                    campaign.AddKeys("ai_phase_level_9_time_sec", new string[] { "40.0", "80.0", "20.0", "30.0", "90.0", "20.0", "30.0", "40.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_9_vampire", new string[] { "33", "32", "33", "162", "162", "162", "34", "32", "34" });
                    campaign.AddKeys("ai_phase_level_10_time_sec", new string[] { "60.0", "20.0", "80.0", "30.0", "90.0", "50.0", "30.0", "40.0", "70.0" });
                    campaign.AddKeys("ai_phase_level_10_vampire", new string[] { "20", "20", "84", "36", "84", "36", "20", "255", "84" });
                    // Per-level limits found only in campaign 2, ten entries each. Get<int[]>
                    // returns an int[10] here, while on campaign 1 the same call logs "Settings
                    // not found" and returns null, so callers must check for null.
                    campaign.AddKeys("bear_level_planes_limitation", new string[] { "1", "1", "1", "1", "1", "1", "1", "1", "5", "3" });
                    campaign.AddKeys("vampire_level_planes_limitation", new string[] { "2", "2", "1", "1", "1", "1", "1", "1", "7", "5" });
                    
                    // Base upgrades are added to the campaign rather than to a CharacterSettings,
                    // as single-value keys read with Get<int>.
                    campaign.AddKeys("upgrade_base_life_levels", new string[] { "163840" });
                    campaign.AddKeys("upgrade_base_life_value", new string[] { "100" });
                    campaign.AddKeys("upgrade_base_life_price", new string[] { "250" });
                    
                    campaign.AddKeys("base_min_upgrade_level", new string[] { "13" });

                    campaign.AddKeys("health_point_timer_disappear_sec", new string[] { "0.3" });
                    campaign.AddKeys("health_point_velocity", new string[] { "5.0" });
                    campaign.AddKeys("health_point_max_count", new string[] { "4" });
                    
                    // BC2_Box reuses BEAR.Id.BOX, slot 0, as BC1_Box does. LoadCharacters sets up
                    // only one campaign's classes per call, so the shared slot number belongs to
                    // whichever campaign is loaded.
                    CharacterSettings box = new CharacterSettings("BC2_Box", (int)CharacterSprites.BEAR.Id.BOX, 2.12f, 2.3f, 150, 1500.0f, 3.0f, 15, 15, CharacterSettings.Prop(true, false, false), new int[] { 35, 250, 20, 125, 300, 20, 100, 50, 80 });
                    box.AddKeys("upgrade_life_levels", new string[] { "212992" });
                    box.AddKeys("upgrade_life_value", new string[] { "500" });
                    box.AddKeys("upgrade_life_price", new string[] { "800" });
                    box.AddKeys("upgrade_damage_levels", new string[] { "131072" });
                    box.AddKeys("upgrade_damage_value", new string[] { "150" });
                    box.AddKeys("upgrade_damage_price", new string[] { "650" });
                    box.AddKeys("upgrade_ability_wave_damage_levels", new string[] { "131072" });
                    box.AddKeys("upgrade_ability_wave_damage_value", new string[] { "80" });
                    box.AddKeys("upgrade_ability_wave_damage_price", new string[] { "1000" });
                    box.AddKeys("upgrade_ability_push_num_levels", new string[] { "212992" });
                    box.AddKeys("upgrade_ability_push_num_price", new string[] { "800" });
                    box.AddKeys("upgrade_build_time_levels", new string[] { "163840" });
                    box.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    box.AddKeys("upgrade_build_time_price", new string[] { "200" });
                    // Get matches these spellings exactly, e.g. jump_hight and
                    // ability_shock_wave_lenght, so readers must ask for them letter for letter.
                    box.AddKeys("jump_time", new string[] { "1.5" });
                    box.AddKeys("jump_hight", new string[] { "10" });
                    box.AddKeys("ability_punch_distance", new string[] { "10" });
                    box.AddKeys("ability_punch_base_damage", new string[] { "100" });
                    box.AddKeys("ability_punch_speed", new string[] { "7" });
                    box.AddKeys("ability_shock_wave_lenght", new string[] { "15" });
                    box.AddKeys("ability_shock_wave_damage", new string[] { "300", "300", "300", "300", "300", "300", "300", "300", "300" });
                    box.AddAbility(new AbilitySettings("ability_super_wave", 5.0f, 0.0f, 100, 983040));
                    box.AddAbility(new AbilitySettings("ability_super_push", 15.0f, 0.0f, 150, 1032192));
                    campaign.AddCharacter(box);

                    // Pitcher takes slot 1, which in campaign 1 belongs to Mace; the enum gives
                    // both names the value 1.
                    CharacterSettings pitcher = new CharacterSettings("BC2_Pitcher", (int)CharacterSprites.BEAR.Id.PITCHER, 2.06f, 22, 100, 350.0f, 1.5f, 13, 13, CharacterSettings.Prop(true, false, true), new int[] { 100, 80, 65, 30, 60, 100, 40, 150, 3 });
                    pitcher.AddKeys("upgrade_life_levels", new string[] { "12288" });
                    pitcher.AddKeys("upgrade_life_value", new string[] { "50" });
                    pitcher.AddKeys("upgrade_life_price", new string[] { "200" });
                    pitcher.AddKeys("upgrade_build_time_levels", new string[] { "12288" });
                    pitcher.AddKeys("upgrade_build_time_value", new string[] { "0.6" });
                    pitcher.AddKeys("upgrade_build_time_price", new string[] { "500" });
                    pitcher.AddKeys("upgrade_shuriken_damage_levels", new string[] { "135168" });
                    pitcher.AddKeys("upgrade_shuriken_damage_value", new string[] { "80" });
                    pitcher.AddKeys("upgrade_shuriken_damage_price", new string[] { "250" });
                    pitcher.AddKeys("upgrade_ability_grenade_damage_levels", new string[] { "12288" });
                    pitcher.AddKeys("upgrade_ability_grenade_damage_value", new string[] { "50" });
                    pitcher.AddKeys("upgrade_ability_grenade_damage_price", new string[] { "400" });
                    pitcher.AddKeys("upgrade_ability_molotov_damage_levels", new string[] { "12288" });
                    pitcher.AddKeys("upgrade_ability_molotov_damage_value", new string[] { "10" });
                    pitcher.AddKeys("upgrade_ability_molotov_damage_price", new string[] { "450" });
                    pitcher.AddKeys("shuriken_throwing_power", new string[] { "25" });
                    // Nine entries, like the constructor table; Get<int[]> yields {85, 500, 500,
                    // 15, 500, 25, 300, 90, 5}.
                    pitcher.AddKeys("molotov_damage", new string[] { "85", "500", "500", "15", "500", "25", "300", "90", "5" });
                    pitcher.AddKeys("molotov_fire_injury_radius", new string[] { "5.0" });
                    pitcher.AddKeys("molotov_fire_injury_frequency", new string[] { "0.5" });
                    pitcher.AddKeys("molotov_fire_injury_duration", new string[] { "2" });
                    pitcher.AddKeys("molotov_throwing_power", new string[] { "25" });
                    pitcher.AddKeys("grenade_damage", new string[] { "20", "250", "220", "40", "200", "15", "15", "50", "70" });
                    pitcher.AddKeys("grenade_throwing_power", new string[] { "25" });
                    pitcher.AddKeys("grenade_gas_injury_radius", new string[] { "4" });
                    pitcher.AddKeys("grenade_gas_injury_time", new string[] { "3" });
                    pitcher.AddKeys("grenade_gas_injury_frequency", new string[] { "0.5" });
                    pitcher.AddAbility(new AbilitySettings("ability_molotov", 10.0f, 5.0f, 350, 1044480));
                    pitcher.AddAbility(new AbilitySettings("ability_grenade", 8.0f, 16.0f, 75, 1044480));
                    campaign.AddCharacter(pitcher);

                    // Captain's constructor table and damage_knife are separate nine-entry tables
                    // with different numbers.
                    CharacterSettings captain = new CharacterSettings("BC2_Captain", (int)CharacterSprites.BEAR.Id.CAPTAIN, 2.58f, 25, 450, 300.0f, 2.5f, 11, 11, CharacterSettings.Prop(true, false, false), new int[] { 10, 120, 90, 150, 80, 10, 400, 10, 40 });
                    captain.AddKeys("upgrade_life_levels", new string[] { "9216" });
                    captain.AddKeys("upgrade_life_value", new string[] { "200" });
                    captain.AddKeys("upgrade_life_price", new string[] { "350" });
                    captain.AddKeys("upgrade_build_time_levels", new string[] { "9216" });
                    captain.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    captain.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    captain.AddKeys("upgrade_damage_levels", new string[] { "139264" });
                    captain.AddKeys("upgrade_damage_value", new string[] { "50" });
                    captain.AddKeys("upgrade_damage_price", new string[] { "350" });
                    captain.AddKeys("upgrade_ability_artillery_damage_levels", new string[] { "32768" });
                    captain.AddKeys("upgrade_ability_artillery_damage_value", new string[] { "50" });
                    captain.AddKeys("upgrade_ability_artillery_damage_price", new string[] { "330" });
                    // The level and price keys of this upgrade differ in their middle part
                    // (..._target_count_levels versus ..._target_count_strength_price), so each
                    // must be read by its own full name.
                    captain.AddKeys("upgrade_ability_bunny_target_count_levels", new string[] { "212992" });
                    captain.AddKeys("upgrade_ability_bunny_target_count_strength_price", new string[] { "370" });
                    captain.AddKeys("damage_knife", new string[] { "15", "120", "9", "45", "25", "5", "15", "40", "5" });
                    captain.AddKeys("bullet_speed", new string[] { "50.0" });
                    captain.AddKeys("distance_melee", new string[] { "4.0" });
                    captain.AddKeys("shell_damage", new string[] { "205", "205", "205", "205", "205", "205", "200", "205", "205" });
                    captain.AddKeys("shell_damage_radius", new string[] { "10.0" });
                    captain.AddAbility(new AbilitySettings("ability_artillery", 10.0f, 0.0f, 250, 1046528));
                    captain.AddAbility(new AbilitySettings("ability_commando", 5.0f, 10.0f, 200, 1040384));
                    campaign.AddCharacter(captain);

                    // Sniper takes slot 3, Archer's slot in campaign 1.
                    CharacterSettings sniper = new CharacterSettings("BC2_Sniper", (int)CharacterSprites.BEAR.Id.SNIPER, 2.32f, 28, 600, 350.0f, 4.0f, 12, 13, CharacterSettings.Prop(true, false, true), new int[] { 100, 250, 70, 700, 250, 159, 250, 150, 20 });
                    sniper.AddKeys("upgrade_life_levels", new string[] { "12288" });
                    sniper.AddKeys("upgrade_life_value", new string[] { "100" });
                    sniper.AddKeys("upgrade_life_price", new string[] { "300" });
                    sniper.AddKeys("upgrade_build_time_levels", new string[] { "4096" });
                    sniper.AddKeys("upgrade_build_time_value", new string[] { "0.5" });
                    sniper.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    sniper.AddKeys("upgrade_damage_levels", new string[] { "20480" });
                    sniper.AddKeys("upgrade_damage_value", new string[] { "30" });
                    sniper.AddKeys("upgrade_damage_price", new string[] { "150" });
                    sniper.AddKeys("bullet_velocity", new string[] { "50.0" });
                    campaign.AddCharacter(sniper);

                    // BC2_Shield shares slot 4 with BC1_Shield, but unlike it passes a full
                    // nine-entry table and damage upgrade keys.
                    CharacterSettings shield = new CharacterSettings("BC2_Shield", (int)CharacterSprites.BEAR.Id.SHIELD, 2.32f, 5.3f, 450, 1800.0f, 2.0f, 11, 11, CharacterSettings.Prop(true, false, false), new int[] { 200, 100, 60, 150, 240, 300, 200, 300, 20 });
                    shield.AddKeys("upgrade_life_levels", new string[] { "1024" });
                    shield.AddKeys("upgrade_life_value", new string[] { "1000" });
                    shield.AddKeys("upgrade_life_price", new string[] { "350" });
                    shield.AddKeys("upgrade_build_time_levels", new string[] { "1024" });
                    shield.AddKeys("upgrade_build_time_value", new string[] { "0.5" });
                    shield.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    shield.AddKeys("upgrade_damage_levels", new string[] { "1024" });
                    shield.AddKeys("upgrade_damage_value", new string[] { "15" });
                    shield.AddKeys("upgrade_damage_price", new string[] { "100" });
                    shield.AddKeys("bullet_speed", new string[] { "50.0" });
                    campaign.AddCharacter(shield);

                    // Engineer is slot 5, the value BEAR_TYPE.ENGINEER repeats at the end of the
                    // file; in campaign 1 slot 5 is Gun.
                    CharacterSettings engineer = new CharacterSettings("BC2_Engineer", (int)CharacterSprites.BEAR.Id.ENGINEER, 2.58f, 12, 350, 700.0f, 2.5f, 16, 16, CharacterSettings.Prop(true, false, false), new int[] { 50, 60, 30, 80, 80, 90, 50, 75, 55 });
                    engineer.AddKeys("upgrade_life_levels", new string[] { "98304" });
                    engineer.AddKeys("upgrade_life_value", new string[] { "500" });
                    engineer.AddKeys("upgrade_life_price", new string[] { "150" });
                    engineer.AddKeys("upgrade_build_time_levels", new string[] { "32768" });
                    engineer.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    engineer.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    engineer.AddKeys("upgrade_ability_sunrise_damage_levels", new string[] { "32768" });
                    engineer.AddKeys("upgrade_ability_sunrise_damage_value", new string[] { "10" });
                    engineer.AddKeys("upgrade_ability_sunrise_damage_price", new string[] { "150" });
                    engineer.AddKeys("upgrade_ability_sunrise_range_levels", new string[] { "32768" });
                    engineer.AddKeys("upgrade_ability_sunrise_range_value", new string[] { "3" });
                    engineer.AddKeys("upgrade_ability_sunrise_range_price", new string[] { "150" });
                    engineer.AddKeys("upgrade_ability_treats_power_levels", new string[] { "32768" });
                    // Percentage-named values here are fractions (0.05 below, 0.5 further down),
                    // read with Get<float>.
                    engineer.AddKeys("upgrade_ability_treats_power_percentage_value", new string[] { "0.05" });
                    engineer.AddKeys("upgrade_ability_treats_power_price", new string[] { "200" });
                    engineer.AddKeys("upgrade_ability_treats_duration_levels", new string[] { "32768" });
                    engineer.AddKeys("upgrade_ability_treats_duration_value", new string[] { "1.0" });
                    engineer.AddKeys("upgrade_ability_treats_duration_price", new string[] { "200" });
                    engineer.AddKeys("upgrade_ability_treats_range_levels", new string[] { "32768" });
                    engineer.AddKeys("upgrade_ability_treats_range_value", new string[] { "3.0" });
                    engineer.AddKeys("upgrade_ability_treats_range_price", new string[] { "200" });
                    engineer.AddKeys("treats_radius", new string[] { "10.0" });
                    engineer.AddKeys("treats_frequency_value", new string[] { "0.2" });
                    engineer.AddKeys("treats_percentage_value", new string[] { "0.5" });
                    engineer.AddAbility(new AbilitySettings("ability_sunrise", 14.0f, 7.0f, 450, -16));
                    engineer.AddAbility(new AbilitySettings("ability_treats", 5.0f, 10.0f, 100, -16));
                    campaign.AddCharacter(engineer);

                    // Plane is slot 6, Fly's slot in campaign 1, and like Fly has Prop's second
                    // flag set; its table is 3 in every position.
                    CharacterSettings plane = new CharacterSettings("BC2_Plane", (int)CharacterSprites.BEAR.Id.PLANE, 6.0f, 0.0f, 1250, 1250.0f, 10.0f, 18, 18, CharacterSettings.Prop(true, true, true), new int[] { 3, 3, 3, 3, 3, 3, 3, 3, 3 });
                    plane.AddKeys("upgrade_life_levels", new string[] { "262144" });
                    plane.AddKeys("upgrade_life_value", new string[] { "500" });
                    plane.AddKeys("upgrade_life_price", new string[] { "750" });
                    plane.AddKeys("upgrade_build_time_levels", new string[] { "131072" });
                    plane.AddKeys("upgrade_build_time_value", new string[] { "3.0" });
                    plane.AddKeys("upgrade_build_time_price", new string[] { "200" });
                    plane.AddKeys("upgrade_nuclear_bomb_levels", new string[] { "131072" });
                    plane.AddKeys("upgrade_nuclear_bomb_price", new string[] { "1000" });
                    plane.AddKeys("enemy_detection_distance", new string[] { "6.0" });
                    plane.AddKeys("gas_hit_duration_sec", new string[] { "1.0" });
                    plane.AddKeys("gas_hit_frequency_sec", new string[] { "3.0" });
                    plane.AddKeys("falling_speed", new string[] { "5.0" });
                    plane.AddKeys("damage_explode", new string[] { "150", "150", "150", "150", "150", "150", "150", "150", "200" });
                    plane.AddKeys("explode_radius", new string[] { "10.0" });
                    plane.AddKeys("nuclear_bomb_damage", new string[] { "150", "150", "150", "150", "150", "150", "150", "150", "300" });
                    plane.AddKeys("nuclear_bomb_injury_radius", new string[] { "5.0" });
                    plane.AddKeys("nuclear_bomb_autodrop_level", new string[] { "524288" });
                    campaign.AddCharacter(plane);

                    // Katiusha is slot 7, Magus's slot in campaign 1.
                    CharacterSettings katiusha = new CharacterSettings("BC2_Katiusha", (int)CharacterSprites.BEAR.Id.KATIUSHA, 2.32f, 40, 400, 800.0f, 2.5f, 17, 17, CharacterSettings.Prop(true, false, true), new int[] { 5, 40, 35, 55, 55, 40, 15, 65, 50 });
                    katiusha.AddKeys("upgrade_life_levels", new string[] { "327680" });
                    katiusha.AddKeys("upgrade_life_value", new string[] { "100" });
                    katiusha.AddKeys("upgrade_life_price", new string[] { "350" });
                    katiusha.AddKeys("upgrade_build_time_levels", new string[] { "393216" });
                    katiusha.AddKeys("upgrade_build_time_value", new string[] { "1.3" });
                    katiusha.AddKeys("upgrade_build_time_price", new string[] { "200" });
                    katiusha.AddKeys("upgrade_damage_levels", new string[] { "393216" });
                    katiusha.AddKeys("upgrade_damage_value", new string[] { "20" });
                    katiusha.AddKeys("upgrade_damage_price", new string[] { "600" });
                    katiusha.AddKeys("velocity_power", new string[] { "20" });
                    katiusha.AddKeys("rocket_damage_radius", new string[] { "6.0" });
                    katiusha.AddKeys("rocket_velocity_power", new string[] { "500.0" });
                    katiusha.AddKeys("rocket_fuel", new string[] { "3.5" });
                    campaign.AddCharacter(katiusha);
                        
                    // Gunner is slot 8, Cannon's slot in campaign 1. Apart from 22 and 12, its
                    // numeric arguments are zero, and its keys are damage, range and
                    // deserter-detection upgrades.
                    CharacterSettings gunner = new CharacterSettings("BC2_Gunner", (int)CharacterSprites.BEAR.Id.GUNNER, 0.0f, 22, 0, 0.0f, 0.0f, 0, 12, CharacterSettings.Prop(true, false, true), new int[] { 25, 50, 60, 10, 65, 35, 5, 5, 0 });
                    gunner.AddKeys("upgrade_damage_levels", new string[] { "296960" });
                    gunner.AddKeys("upgrade_damage_price", new string[] { "200" });
                    gunner.AddKeys("upgrade_damage_value", new string[] { "150" });
                    gunner.AddKeys("upgrade_range_levels", new string[] { "151552" });
                    gunner.AddKeys("upgrade_range_price", new string[] { "300" });
                    gunner.AddKeys("upgrade_range_value", new string[] { "7.0" });
                    gunner.AddKeys("upgrade_deserter_detection_levels", new string[] { "4096" });
                    gunner.AddKeys("upgrade_deserter_detection_price", new string[] { "250" });
                    gunner.AddKeys("shoot_time", new string[] { "0.2" });
                    // The key is spelt ...precent and holds a fraction; Get<float> returns 0.5f
                    // only when asked for this exact spelling.
                    gunner.AddKeys("min_base_life_detection_precent", new string[] { "0.5" });
                    campaign.AddCharacter(gunner);

                    // Bunny is slot 9, the only BEAR id above 8, so campaign 2 counts ten
                    // bear-side entries.
                    CharacterSettings bunny = new CharacterSettings("BC2_Bunny", (int)CharacterSprites.BEAR.Id.BUNNY, 8.0f, 30, 0, 400.0f, 0.0f, 0, 0, CharacterSettings.Prop(true, true, true), new int[] { 400, 400, 400, 400, 400, 400, 400, 400, 130 });
                    bunny.AddKeys("on_duty_time", new string[] { "5.0" });
                    bunny.AddKeys("airborne_speed", new string[] { "3.5" });
                    bunny.AddKeys("mine_damage", new string[] { "800", "800", "800", "800", "800", "800", "800", "800", "300" });
                    campaign.AddCharacter(bunny);

                    // Syringes takes VAMPIRE slot 0, Claws's slot in campaign 1. Campaign 2
                    // vampires name their life upgrades upgrade_heal_point_* instead of
                    // upgrade_life_*.
                    CharacterSettings syringes = new CharacterSettings("VC2_Syringes", (int)CharacterSprites.VAMPIRE.Id.SYRINGES, 3.02f, 0.7f, 100, 1500.0f, 2.0f, 17, 17, CharacterSettings.Prop(false, false, false), new int[] { 50, 50, 50, 50, 50, 50, 0, 40, 30 });
                    syringes.AddKeys("upgrade_heal_point_levels", new string[] { "327680" });
                    syringes.AddKeys("upgrade_heal_point_value", new string[] { "1000" });
                    syringes.AddKeys("upgrade_heal_point_price", new string[] { "350" });
                    syringes.AddKeys("upgrade_damage_levels", new string[] { "393216" });
                    syringes.AddKeys("upgrade_damage_value", new string[] { "30" });
                    syringes.AddKeys("upgrade_damage_price", new string[] { "400" });
                    syringes.AddKeys("upgrade_build_time_levels", new string[] { "393216" });
                    syringes.AddKeys("upgrade_build_time_value", new string[] { "0.5" });
                    syringes.AddKeys("upgrade_build_time_price", new string[] { "300" });
                    syringes.AddKeys("upgrade_capsule_heal_point_capacity_levels", new string[] { "262144" });
                    syringes.AddKeys("upgrade_capsule_heal_point_capacity_value", new string[] { "70" });
                    syringes.AddKeys("upgrade_capsule_heal_point_capacity_price", new string[] { "300" });
                    syringes.AddKeys("drain_heal_point_value", new string[] { "30" });
                    // These percentages are whole numbers (85, 70), unlike the fractional
                    // percentage keys elsewhere, so they read correctly with Get<int> as well as
                    // Get<float>.
                    syringes.AddKeys("drain_enemy_heal_point_less_percentages", new string[] { "85" });
                    syringes.AddKeys("drain_self_heal_point_less_percentages", new string[] { "70" });
                    syringes.AddKeys("drain_time_frequency", new string[] { "0.25" });
                    syringes.AddKeys("capsule_heal_point_capacity", new string[] { "200" });
                    campaign.AddCharacter(syringes);

                    CharacterSettings assault = new CharacterSettings("VC2_Assault", (int)CharacterSprites.VAMPIRE.Id.ASSAULT, 2.06f, 16, 150, 250.0f, 1.0f, 11, 11, CharacterSettings.Prop(false, false, true), new int[] { 5, 120, 55, 150, 20, 150, 0, 40, 30 });
                    assault.AddKeys("upgrade_heal_point_levels", new string[] { "926720" });
                    assault.AddKeys("upgrade_heal_point_value", new string[] { "200" });
                    assault.AddKeys("upgrade_heal_point_price", new string[] { "250" });
                    assault.AddKeys("upgrade_damage_levels", new string[] { "821248" });
                    assault.AddKeys("upgrade_damage_value", new string[] { "20" });
                    assault.AddKeys("upgrade_damage_price", new string[] { "180" });
                    assault.AddKeys("upgrade_build_time_levels", new string[] { "131072" });
                    assault.AddKeys("upgrade_build_time_value", new string[] { "0.3" });
                    assault.AddKeys("upgrade_build_time_price", new string[] { "100" });
                    assault.AddKeys("bullet_speed", new string[] { "17" });
                    // A single value here, whereas grenade_damage below is a nine-entry table.
                    assault.AddKeys("rocket_damage", new string[] { "255" });
                    assault.AddKeys("rocket_velocity", new string[] { "25" });
                    assault.AddKeys("rocket_launch_cooldown", new string[] { "5.0" });
                    assault.AddKeys("grenade_damage", new string[] { "100", "200", "150", "200", "250", "0", "2", "50", "40" });
                    assault.AddKeys("grenade_throwing_power", new string[] { "25" });
                    assault.AddKeys("grenade_gas_injury_radius", new string[] { "4" });
                    campaign.AddCharacter(assault);

                    // Recruiter is slot 2, Scythe's slot in campaign 1.
                    CharacterSettings recruiter = new CharacterSettings("VC2_Recruiter", (int)CharacterSprites.VAMPIRE.Id.RECRUITER, 3.0f, 10, 250, 500.0f, 2.0f, 11, 11, CharacterSettings.Prop(false, false, false), new int[] { 100, 170, 80, 100, 120, 200, 30, 40, 3 });
                    recruiter.AddKeys("upgrade_heal_point_levels", new string[] { "606208" });
                    recruiter.AddKeys("upgrade_heal_point_value", new string[] { "50" });
                    recruiter.AddKeys("upgrade_heal_point_price", new string[] { "500" });
                    recruiter.AddKeys("upgrade_damage_levels", new string[] { "163840" });
                    recruiter.AddKeys("upgrade_damage_value", new string[] { "30" });
                    recruiter.AddKeys("upgrade_damage_price", new string[] { "300" });
                    recruiter.AddKeys("upgrade_build_time_levels", new string[] { "270336" });
                    recruiter.AddKeys("upgrade_build_time_value", new string[] { "0.5" });
                    recruiter.AddKeys("upgrade_build_time_price", new string[] { "250" });
                    recruiter.AddKeys("bullet_velocity", new string[] { "25" });
                    // A whole number, so Get<int> reads it as 60.
                    recruiter.AddKeys("metamorphose_less_life", new string[] { "60" });
                    recruiter.AddKeys("visibility_cooldown_sec", new string[] { "1.5" });
                    recruiter.AddKeys("visibility_duration_sec", new string[] { "2.0" });
                    campaign.AddCharacter(recruiter);

                    // Officer is slot 3; besides its constructor table it defines damage_melee and
                    // die_gas_damage as separate nine-entry tables.
                    CharacterSettings officer = new CharacterSettings("VC2_Officer", (int)CharacterSprites.VAMPIRE.Id.OFFICER, 3.0f, 23, 600, 800.0f, 5.0f, 14, 14, CharacterSettings.Prop(false, false, false), new int[] { 15, 250, 150, 450, 180, 250, 30, 40, 80 });
                    officer.AddKeys("upgrade_heal_point_levels", new string[] { "475136" });
                    officer.AddKeys("upgrade_heal_point_value", new string[] { "200" });
                    officer.AddKeys("upgrade_heal_point_price", new string[] { "350" });
                    officer.AddKeys("upgrade_damage_levels", new string[] { "425984" });
                    officer.AddKeys("upgrade_damage_value", new string[] { "30" });
                    officer.AddKeys("upgrade_damage_price", new string[] { "370" });
                    officer.AddKeys("upgrade_build_time_levels", new string[] { "262144" });
                    officer.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    officer.AddKeys("upgrade_build_time_price", new string[] { "530" });
                    officer.AddKeys("damage_melee", new string[] { "20", "250", "150", "450", "180", "20", "20", "50", "10" });
                    officer.AddKeys("bullet_velocity", new string[] { "25" });
                    officer.AddKeys("melee_distance", new string[] { "3.0" });
                    officer.AddKeys("gas_uptime_duration", new string[] { "5.0" });
                    officer.AddKeys("gas_cooldown_duration", new string[] { "3.0" });
                    officer.AddKeys("gas_extra_damage", new string[] { "15" });
                    officer.AddKeys("die_gas_damage", new string[] { "200", "200", "200", "400", "200", "200", "200", "200", "100" });
                    officer.AddKeys("die_gas_damage_radius", new string[] { "5.0" });
                    officer.AddKeys("die_gas_damage_duration", new string[] { "5.0" });
                    officer.AddKeys("die_gas_damage_frequency", new string[] { "0.8" });
                    campaign.AddCharacter(officer);

                    // Tesla is slot 4. Its constructor table holds small values, while
                    // lightning_attack_damage and die_explode_damage carry larger ones.
                    CharacterSettings tesla = new CharacterSettings("VC2_Tesla", (int)CharacterSprites.VAMPIRE.Id.TESLA, 3.0f, 27, 550, 600.0f, 4.5f, 11, 11, CharacterSettings.Prop(false, false, false), new int[] { 3, 5, 10, 15, 7, 15, 0, 17, 17 });
                    tesla.AddKeys("upgrade_heal_point_levels", new string[] { "409600" });
                    tesla.AddKeys("upgrade_heal_point_value", new string[] { "400" });
                    tesla.AddKeys("upgrade_heal_point_price", new string[] { "250" });
                    tesla.AddKeys("upgrade_damage_levels", new string[] { "69632" });
                    tesla.AddKeys("upgrade_damage_value", new string[] { "20" });
                    tesla.AddKeys("upgrade_damage_price", new string[] { "500" });
                    tesla.AddKeys("upgrade_build_time_levels", new string[] { "270336" });
                    tesla.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    tesla.AddKeys("upgrade_build_time_price", new string[] { "350" });
                    tesla.AddKeys("melee_distance", new string[] { "3.0" });
                    tesla.AddKeys("lightning_attack_frequency", new string[] { "0.25" });
                    tesla.AddKeys("lightning_attack_duration", new string[] { "2.0" });
                    tesla.AddKeys("lightning_attack_damage", new string[] { "15", "120", "70", "60", "90", "5", "0", "40", "25" });
                    tesla.AddKeys("die_explode_radius", new string[] { "5.0" });
                    tesla.AddKeys("die_explode_damage", new string[] { "15", "200", "200", "200", "200", "5", "0", "40", "150" });
                    campaign.AddCharacter(tesla);

                    // VC2_Plane is VAMPIRE slot 5 and has Prop's second flag set like BC2_Plane.
                    // It passes an eight-entry table, one fewer than most tables here.
                    CharacterSettings plane_vamp = new CharacterSettings("VC2_Plane", (int)CharacterSprites.VAMPIRE.Id.PLANE, 6.0f, 16.0f, 800, 250.0f, 4.0f, 11, 11, CharacterSettings.Prop(false, true, true), new int[] { 250, 60, 50, 5, 30, 50, 0, 30 });
                    plane_vamp.AddKeys("upgrade_heal_point_levels", new string[] { "458752" });
                    plane_vamp.AddKeys("upgrade_heal_point_value", new string[] { "200" });
                    plane_vamp.AddKeys("upgrade_heal_point_price", new string[] { "450" });
                    plane_vamp.AddKeys("upgrade_damage_levels", new string[] { "393216" });
                    plane_vamp.AddKeys("upgrade_damage_value", new string[] { "150" });
                    plane_vamp.AddKeys("upgrade_damage_price", new string[] { "600" });
                    plane_vamp.AddKeys("upgrade_build_time_levels", new string[] { "393216" });
                    plane_vamp.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    plane_vamp.AddKeys("upgrade_build_time_price", new string[] { "650" });
                    plane_vamp.AddKeys("enemy_detection_area", new string[] { "18.0" });
                    plane_vamp.AddKeys("shoot_time", new string[] { "0.25" });
                    plane_vamp.AddKeys("falling_speed", new string[] { "5" });
                    plane_vamp.AddKeys("damage_explode", new string[] { "150", "150", "150", "150", "150", "150", "150", "150", "20" });
                    plane_vamp.AddKeys("explode_radius", new string[] { "10.0" });
                    campaign.AddCharacter(plane_vamp);

                    // VC2_Sniper is VAMPIRE slot 6. Its mine keys mix whole numbers and fractions;
                    // mining_chance needs Get<float>.
                    CharacterSettings sniper_vamp = new CharacterSettings("VC2_Sniper", (int)CharacterSprites.VAMPIRE.Id.SNIPER, 3.0f, 31, 250, 700.0f, 5.0f, 16, 16, CharacterSettings.Prop(false, false, true), new int[] { 100, 150, 350, 10, 180, 450, 0, 300, 150 });
                    sniper_vamp.AddKeys("upgrade_heal_point_levels", new string[] { "458752" });
                    sniper_vamp.AddKeys("upgrade_heal_point_value", new string[] { "200" });
                    sniper_vamp.AddKeys("upgrade_heal_point_price", new string[] { "500" });
                    sniper_vamp.AddKeys("upgrade_damage_levels", new string[] { "393216" });
                    sniper_vamp.AddKeys("upgrade_damage_value", new string[] { "150" });
                    sniper_vamp.AddKeys("upgrade_damage_price", new string[] { "350" });
                    sniper_vamp.AddKeys("upgrade_build_time_levels", new string[] { "131072" });
                    sniper_vamp.AddKeys("upgrade_build_time_value", new string[] { "1.0" });
                    sniper_vamp.AddKeys("upgrade_build_time_price", new string[] { "500" });
                    sniper_vamp.AddKeys("upgrade_can_kill_bunny_level", new string[] { "786432" });
                    sniper_vamp.AddKeys("upgrade_can_kill_bunny_price", new string[] { "250" });
                    sniper_vamp.AddKeys("bullet_velocity", new string[] { "25" });
                    sniper_vamp.AddKeys("mine_damage", new string[] { "50", "300", "300", "300", "300", "300", "300", "40", "5" });
                    sniper_vamp.AddKeys("mine_explode_radius", new string[] { "10.0" });
                    sniper_vamp.AddKeys("max_mine_count", new string[] { "10" });
                    sniper_vamp.AddKeys("mining_chance", new string[] { "0.65" });
                    campaign.AddCharacter(sniper_vamp);

                    // Deserter passes the literal 7 instead of an enum member; 7 is the one slot
                    // between VAMPIRE SNIPER (6) and FLAMER (8) that the enum leaves unnamed in
                    // campaign 2. Prop's first flag is false, as for the vampire-side units,
                    // although the name begins with BC2 and LoadCharacters sets it up among the
                    // bear classes.
                    CharacterSettings deserter = new CharacterSettings("BC2_Deserter", 7, 3f, 10, 150, 1100f, 5f, 15, 15, CharacterSettings.Prop(false, false, false), new int[] { 100, 50, 100, 110, 25, 250, 0, 40, 30 });
                    deserter.AddKeys("upgrade_heal_point_levels", new string[] { "10240" });
                    deserter.AddKeys("upgrade_heal_point_value", new string[] { "150" });
                    deserter.AddKeys("upgrade_heal_point_price", new string[] { "330" });
                    deserter.AddKeys("upgrade_damage_levels", new string[] { "327680" });
                    deserter.AddKeys("upgrade_damage_value", new string[] { "150" });
                    deserter.AddKeys("upgrade_damage_price", new string[] { "1000" });
                    deserter.AddKeys("upgrade_bomb_set_duration_levels", new string[] { "32768" });
                    deserter.AddKeys("upgrade_bomb_set_duration_value", new string[] { "0.2" });
                    deserter.AddKeys("upgrade_bomb_set_duration_price", new string[] { "1500" });
                    deserter.AddKeys("bullet_velocity", new string[] { "25" });
                    deserter.AddKeys("dynamite_damage", new string[] { "40", "40", "50", "60", "65", "60", "0", "65", "35" });
                    deserter.AddKeys("dynamite_explode_radius", new string[] { "10" });
                    deserter.AddKeys("dynamite_explode_time", new string[] { "3" });
                    campaign.AddCharacter(deserter);

                    // Flamer is VAMPIRE slot 8 with an eight-entry table; its range and damage
                    // upgrade keys follow.
                    CharacterSettings flamer = new CharacterSettings("VC2_Flamer", (int)CharacterSprites.VAMPIRE.Id.FLAMER, 0.0f, 24, 0, 0.0f, 0.0f, 0, 0, CharacterSettings.Prop(false, false, true), new int[] { 20, 50, 80, 100, 15, 12, 0, 35 });
                    flamer.AddKeys("upgrade_range_levels", new string[] { "69632" });
                    flamer.AddKeys("upgrade_range_value", new string[] { "3" });
                    flamer.AddKeys("upgrade_range_price", new string[] { "450" });
                    flamer.AddKeys("upgrade_damage_levels", new string[] { "139264" });
                    flamer.AddKeys("upgrade_damage_value", new string[] { "15" });
                    flamer.AddKeys("upgrade_damage_price", new string[] { "350" });
                    flamer.AddKeys("attack_interval", new string[] { "0.2" });
                    campaign.AddCharacter(flamer);
                    return campaign;
                }
            // Any other name, including one without the .json suffix, returns null.
            default:
                return null;
        }
    }

    /// <summary>
    /// Turns saved JSON back into settings. JsonUtility.FromJson throws ArgumentException on
    /// malformed JSON; that is caught and replaced with a CampaignSettings whose name is null.
    /// LoadCharacters later matches neither campaign for it and sets up no unit classes.
    /// </summary>
    private static CampaignSettings CreateFromJSON(string jsonString)
    {
        try
        {
            return JsonUtility.FromJson<CampaignSettings>(jsonString);
        }
        catch (System.ArgumentException)
        {
            return new CampaignSettings(null, 0, 0);
        }
    }


    /// <summary>
    /// Serializes with JsonUtility.ToJson, producing the text that CreateFromJSON parses back.
    /// </summary>
    private static string CreateJSON(CampaignSettings game_config_data)
    {
        return JsonUtility.ToJson(game_config_data);
    }

    /// <summary>
    /// Gets a campaign by file name. A saved file wins: only when Tools.loadFile returns null are
    /// the defaults from Load built and written with Tools.saveFile. Later calls read that saved
    /// copy whenever loadFile returns it.
    /// </summary>
    public static CampaignSettings PreloadCampaign(string campaign_settings_file_name)
    {
        string settings_data = Tools.loadFile( campaign_settings_file_name );
        if(settings_data == null)
        {
            // Fresh defaults are returned directly rather than re-parsed from the JSON just
            // written.
            CampaignSettings settings = Load(campaign_settings_file_name);
            // Saved before returning, so a later call with the same name takes the file branch
            // once loadFile returns this text.
            Tools.saveFile(campaign_settings_file_name, CreateJSON(settings));
            return settings;
        }
        // Text that is not valid JSON yields the null-named settings from CreateFromJSON rather
        // than an exception.
        return CreateFromJSON(settings_data);
    }

    /// <summary>
    /// Runs SetupStaticData on every unit class of the campaign whose name the settings carry. A
    /// null argument is logged and ignored. A name other than "campaign_1" or "campaign_2",
    /// including the null name from a failed parse, matches no case and does nothing.
    /// </summary>
    public static void LoadCharacters(CampaignSettings campaign_settings)
    {
        if(campaign_settings == null)
        {
            Debug.Log("CampaignSettings is null");
            return;
        }
        // Switches on the stored name, which lacks the .json suffix that Load switches on.
        switch (campaign_settings.name)
        {
            case "campaign_1":
                {
                    // Nine bear classes, then nine vampire classes, one per unit built in Load's
                    // campaign 1 case and in the same order.
                    BearC1Box.SetupStaticData();
                    BearC1Mace.SetupStaticData();
                    BearC1Chinese.SetupStaticData();
                    BearC1Archer.SetupStaticData();
                    BearC1Shield.SetupStaticData();
                    BearC1Gun.SetupStaticData();
                    BearC1Fly.SetupStaticData();
                    BearC1Magus.SetupStaticData();
                    BearC1Cannon.SetupStaticData();

                    VampireC1Claws.SetupStaticData();
                    VampireC1Lance.SetupStaticData();
                    VampireC1Scythe.SetupStaticData();
                    VampireC1Crossbow.SetupStaticData();
                    VampireC1Seductive.SetupStaticData();
                    VampireC1Wolf.SetupStaticData();
                    VampireC1Badsoul.SetupStaticData();
                    VampireC1Magician.SetupStaticData();
                    VampireC1Bat.SetupStaticData();
                }
                break;
            case "campaign_2":
                {
                    // Eleven bear-named classes, counting BearC2Deserter, which Load builds with
                    // Prop's first flag false and slot 7.
                    BearC2Box.SetupStaticData();
                    BearC2Pitcher.SetupStaticData();
                    BearC2Captain.SetupStaticData();
                    BearC2Sniper.SetupStaticData();
                    BearC2Shield.SetupStaticData();
                    BearC2Engineer.SetupStaticData();
                    BearC2Plane.SetupStaticData();
                    BearC2Katiusha.SetupStaticData();
                    BearC2Gunner.SetupStaticData();
                    BearC2Bunny.SetupStaticData();
                    BearC2Deserter.SetupStaticData();

                    // Eight vampire classes, one per VC2 unit built in Load.
                    VampireC2Syringes.SetupStaticData();
                    VampireC2Assault.SetupStaticData();
                    VampireC2Recruiter.SetupStaticData();
                    VampireC2Officer.SetupStaticData();
                    VampireC2Tesla.SetupStaticData();
                    VampireC2Plane.SetupStaticData();
                    VampireC2Sniper.SetupStaticData();
                    VampireC2Flamer.SetupStaticData();
                }
                break;
        }
    }


    /// <summary>
    /// Returns the setting named field_name from values, parsed as T. The first pair whose KEY
    /// equals field_name exactly and whose VALUE is non-empty wins, so a later pair with the same
    /// key is never reached. Supported T are int, float, int[], float[] and string. When no pair
    /// matches, an error is logged and a default comes back: 0, 0f, null for either array type, or
    /// an empty string.
    /// </summary>
    public static T Get<T>(string field_name, KeyValueData[] values)
    {
        System.Type type = typeof(T);
        // A null or empty array skips the search and goes straight to the not-found path.
        if (values != null && values.Length > 0)
        {
            foreach (KeyValueData pair in values)
            {
                // Null pairs and null keys are skipped. A pair with an empty VALUE array is
                // skipped too, so the search moves on to any later pair with the same key.
                if (pair != null && pair.KEY != null && pair.VALUE.Length > 0 && pair.KEY.Equals(field_name) )
                {
                    try
                    {
                        // int.Parse accepts only whole numbers: "5000" gives 5000, while "5.0"
                        // throws FormatException and ends in the catch below with 0. A number
                        // beyond int range throws OverflowException, which none of these catch
                        // clauses handles, so it reaches the caller.
                        if (type == typeof(int))
                        {
                            return (T)(object)int.Parse(pair.VALUE[0]);
                        }
                        else if (type == typeof(float))
                        {
                            // Parsed with the invariant culture, so "0.3" means 0.3 even on a
                            // system whose decimal separator is a comma.
                            return (T)(object)float.Parse(pair.VALUE[0], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (type == typeof(int[]))
                        {
                            // The result has one element per stored string, e.g. nine for
                            // stone_damage.
                            int[] arr = new int[pair.VALUE.Length];
                            for (int i = 0; i < arr.Length; ++i)
                            {
                                // Each element is parsed on its own: a bad element is logged,
                                // stays 0, and the loop continues. Get<int[]> on the ten "5.0"
                                // strings of bear_mana_increase_per_sec yields ten zeros and ten
                                // log lines rather than the default null.
                                try
                                {
                                    arr[i] = int.Parse(pair.VALUE[i]);
                                }
                                catch (System.ArgumentNullException)
                                {
                                    Debug.LogError("Get(" + type + ") ArgumentNullException[" + field_name + "] = " + pair.VALUE[0]);
                                }
                                catch (System.FormatException)
                                {
                                    Debug.LogError("Get(" + type + ") FormatException[" + field_name + "] = " + pair.VALUE[0]);
                                }
                            }
                            return (T)(object)arr;
                        }
                        else if (type == typeof(float[]))
                        {
                            // Same per-element handling as the int[] branch, with the
                            // invariant-culture float parse.
                            float[] arr = new float[pair.VALUE.Length];
                            for (int i = 0; i < arr.Length; ++i)
                            {
                                try
                                {
                                    arr[i] = float.Parse(pair.VALUE[i], System.Globalization.CultureInfo.InvariantCulture);
                                }
                                catch (System.ArgumentNullException)
                                {
                                    Debug.LogError("Get(" + type + ") ArgumentNullException[" + field_name + "] = " + pair.VALUE[0]);
                                }
                                catch (System.FormatException)
                                {
                                    Debug.LogError("Get(" + type + ") FormatException[" + field_name + "] = " + pair.VALUE[0]);
                                }
                            }
                            return (T)(object)arr;
                        }
                        // Reached for any other T. With T = string it returns element 0 unparsed,
                        // e.g. Get<string>("jump_time", ...) gives "1.5" on BC2_Box.
                        return (T)(object)pair.VALUE[0];
                        
                    }
                    catch (System.ArgumentNullException)
                    {
                        // A null entry in VALUE makes the parse throw ArgumentNullException; it is
                        // logged and default(T) is returned, which is 0 or 0f for the number
                        // types.
                        Debug.LogError("Get(" + type + ") ArgumentNullException[" + field_name + "] = " + pair.VALUE[0]);
                        return default(T);
                    }
                    catch (System.FormatException)
                    {
                        Debug.LogError("Get(" + type + ") FormatException[" + field_name + "] = " + pair.VALUE[0]);
                        // For example, Get<int>("chance_of_jump", ...) on Wolf reads "0.7", fails
                        // here and returns 0 after the log.
                        return default(T);
                    }
                }
            }
        }
        // Reached when no pair matched, or when the array was null or empty.
        Debug.LogError("Get<" + type + ">(" + field_name + "); Settings not found.");
        if (type == typeof(int))
        {
            return (T)(object)0;
        }
        else if (type == typeof(float))
        {
            return (T)(object)0.0f;
        }
        else if (type == typeof(int[]))
        {
            // Array requests return null rather than an empty array, so a caller must check before
            // indexing.
            return (T)(object)null;
        }
        else if (type == typeof(float[]))
        {
            return (T)(object)null;
        }
        return (T)(object)string.Empty;
    }
}

public class CharacterSprites // slot of each unit in the campaign tables (BEARS / VAMPIRES), as the units' settings getters read them
{
    /// <summary>
    /// Campaign 1 uses BOX through CANNON (0 to 8). Campaign 2 reuses BOX and SHIELD, gives the
    /// other numbers new names and adds BUNNY = 9. C# allows several names on one value, so
    /// (int)PITCHER == (int)MACE, and Enum.ToString on a shared value may print either name.
    /// </summary>
    public class BEAR { public enum Id { BOX = 0, MACE = 1, CHINESE = 2, ARCHER = 3, SHIELD = 4, GUN = 5, FLY = 6, MAGUS = 7, CANNON = 8, PITCHER = 1, CAPTAIN = 2, SNIPER = 3, ENGINEER = 5, PLANE = 6, KATIUSHA = 7, GUNNER = 8, BUNNY = 9 } }
    /// <summary>
    /// Campaign 1 names 0 to 8, and campaign 2 names 0 to 6 and 8. Campaign 2's slot 7 has no name
    /// here, and BC2_Deserter is given the literal 7.
    /// </summary>
    public class VAMPIRE { public enum Id { CLAWS = 0, LANCE = 1, SCYTHE = 2, CROSSBOW = 3, SEDUCTIVE = 4, WOLF = 5, BADSOUL = 6, MAGICIAN = 7, BAT = 8, SYRINGES = 0, ASSAULT = 1, RECRUITER = 2, OFFICER = 3, TESLA = 4, PLANE = 5, SNIPER = 6, FLAMER = 8 } }
}
/// <summary>
/// A single-member alias for slot 5, which is Engineer in campaign 2 and Gun in campaign 1, so a
/// comparison against it matches either.
/// </summary>
public enum BEAR_TYPE { ENGINEER = (int)CharacterSprites.BEAR.Id.ENGINEER }
/// <summary>
/// Slot 1: Lance in campaign 1 and Assault in campaign 2 on the vampire side, and Mace or Pitcher
/// on the bear side.
/// </summary>
public enum CHARACTER_INDEX { LANCE = (int)CharacterSprites.VAMPIRE.Id.LANCE }
/// <summary>
/// VAMPIRE_CHARM is the literal 6. Read as a bear slot, 5 is Gun or Engineer and 6 is Fly or Plane,
/// depending on the campaign.
/// </summary>
public enum VAMPIRE_TYPE { VAMPIRE_SEDUCTIVE = (int)CharacterSprites.VAMPIRE.Id.SEDUCTIVE, VAMPIRE_WOLF = (int)CharacterSprites.VAMPIRE.Id.WOLF, VAMPIRE_CHARM = 6 } // Seductive also compares WOLF / CHARM with a bear's index
