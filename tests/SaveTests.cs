using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// Save a battle from the pause panel and continue it from the menu; restart the level (job J21).
public class SaveTests : Game
{
    const string Level2 = "MenuGUI/levels_panel/C1/bars_panel/level_I_II/icon_2", Yes = "MenuGUI/continue_panel/yes";

    // Level 2 with bears chosen into the build slots (menu icons) and built once each.
    static LevelManager Battle(params int[] icons)
    {
        LevelManager lm = StartLevel(2);
        Click("GameUI/bar_bottom/bears_menu");
        Wait(1f);
        // Icons fill the build slots in the order given, so slot s holds the s-th icon. One click
        // per slot builds it once.
        foreach (int i in icons) Click("GameUI/bear_panel/icon_layer/bear_" + i);
        for (int s = 1; s <= icons.Length; s++) Click("GameUI/bear_selected/bear_frame_" + s);
        return lm;
    }

    static void PauseAndSave()
    {
        Click("GameUI/pause_panel/play");
        // The pause panel needs this time to open before its save button can be clicked.
        Wait(2f);
        Click("GameUI/pause_panel/background/save");
    }

    // From the pause panel back to the menu's levels, then the clicks there (the level's button, the answers);
    // returns the new battle right after its Awake (before its first frame).
    static LevelManager Relaunch(params string[] clicks)
    {
        // Stop leaves the battle for the menu, and it is reached only while the pause panel is
        // open.
        Click("GameUI/bar_top/stop");
        Wait(1f);
        foreach (string path in clicks)
        {
            // Each click waits for the menu panel it opens.
            Wait(2f);
            Click(path);
        }
        // Gives up after 300 steps. Find then fails with a clear message.
        for (int f = 0; f < 300 && GameObject.Find("Level") == null; f++) Wait(HostSetup.Step);
        return Find("Level").GetComponent<LevelManager>();
    }

    static List<string> Units()
    {
        // Dying and destroyed units are left out, because a killed unit stays in the list for a
        // while. The lists are compared in order.
        return LevelManager.list_bears.Concat(LevelManager.list_vampires).Where(c => c != null && !c.DIE)
            .Select(c => c.Settings.name + " " + c.transform.position + " " + c.HP).ToList();
    }

    static List<string> Items()
    {
        // Only items with a setup state are counted, so a spent item has none. The bytes are
        // Base64 encoded so equal states compare equal as strings.
        return Item.all_items.Where(i => i != null && i.SetupState != null)
            .Select(i => i.GetType().Name + " " + Convert.ToBase64String(i.SetupState)).ToList();
    }

    [Fact]
    public void J21_a_battle_saved_from_the_pause_panel_continues_from_the_menu_as_it_was_and_plays_on()
    {
        LevelManager lm = Battle(4, 0, 1);                               // Mace, Box, Chinese
        Wait(8f);
        Click("GameUI/bear_abilities/icon");
        Wait(1f);
        Click("GameUI/bear_abilities/GroupAbility/bear_0/icon");
        Wait(1f);
        Click("GameUI/bear_abilities/left");                             // the Mace's ability: 10 s, then its cooldown
        Assert.True(BearC1Mace.ability_bears_damage);
        // Waits at most 300 steps for the first item in flight.
        for (int f = 0; f < 300 && Items().Count == 0; f++) Wait(HostSetup.Step);   // a stone or a bolt in the air
        Click("GameUI/bear_selected/bear_frame_1");                      // a Mace building in slot 1
        // Read after the build click so the value matches what the save holds.
        bool ability = BearC1Mace.ability_bears_damage;
        PauseAndSave();

        GameUIController ui = lm.game_ui;
        List<string> units = Units(), items = Items();
        float mana = lm.Mana, bear_hp = lm.BASE_BEAR.HP, vampire_hp = lm.BASE_VAMPIRE.HP;
        int gold = lm.Gold;
        // Each state is compared byte for byte after the reload.
        byte[] slots = ui.State(null), abilities = ui.ability_manager.State(null), ai = lm.artificial_intelligence.State(null);
        Assert.Contains(units, u => u.StartsWith("VC1_"));
        Assert.NotEmpty(items);
        // The save must catch slot 1 in mid-build for the resumed build below to mean anything.
        Assert.True(ui.GetBearBuildButton(0).building);

        lm = Relaunch(Level2, Yes);
        Assert.Equal(units, Units());
        Assert.Equal(items, Items());
        Assert.Equal(mana, lm.Mana);
        Assert.Equal(gold, lm.Gold);
        Assert.Equal(bear_hp, lm.BASE_BEAR.HP);
        Assert.Equal(vampire_hp, lm.BASE_VAMPIRE.HP);
        Assert.Equal(slots, lm.game_ui.State(null));
        Assert.Equal(abilities, lm.game_ui.ability_manager.State(null));
        Assert.Equal(ai, lm.artificial_intelligence.State(null));
        Assert.Equal(ability, BearC1Mace.ability_bears_damage);

        int maces = BearC1Mace.characters.Count;
        Wait(4f);                                                        // it plays on
        // The restored slot finishes its build rather than restarting or losing it.
        Assert.Equal(maces + 1, BearC1Mace.characters.Count);            // the slot's Mace is built
        Assert.True(lm.Mana > mana);
        Assert.NotEqual(units, Units());
    }

    [Fact]
    public void A_saved_level_above_2_behind_the_bought_unlock_asks_to_continue_and_yes_continues_it()
    {
        LevelManager lm = StartLevel(5);                                 // the test pays the store's unlock once
        // From here a purchase fails, so continuing proves the unlock was kept, not bought again.
        UnityEngine.Purchasing.StandInStore.PurchasesSucceed = false;    // from now on the kept unlock opens the level
        Wait(2f);
        PauseAndSave();
        float mana = lm.Mana;
        // The save reports the level it holds, here 5.
        Assert.Equal(5, SaveGameManager.ExistsFileSave(1));

        lm = Relaunch("MenuGUI/levels_panel/C1/bars_panel/level_V_VI/icon_5", Yes);   // the menu takes the answer
        Assert.Equal(5, LevelManager.LEVEL);
        Assert.Equal(mana, lm.Mana);
    }

    [Fact]
    public void Continue_no_and_restart_start_the_level_afresh_and_delete_the_save()
    {
        float start_mana = SettingsObject.campaign_settings_1.Get<float>("bear_mana_start_value");
        LevelManager lm = Battle(0);
        Wait(4f);
        PauseAndSave();
        Assert.Equal(2, SaveGameManager.ExistsFileSave(1));

        lm = Relaunch(Level2, "MenuGUI/continue_panel/no");
        Assert.Empty(LevelManager.list_bears);
        // A fresh start allows at most 1 mana above the start value.
        Assert.InRange(lm.Mana, start_mana, start_mana + 1f);
        Assert.NotEqual(2, SaveGameManager.ExistsFileSave(1));

        Wait(1f);
        Click("GameUI/bear_selected/bear_frame_1");                      // the slots come back empty: build again
        Wait(4f);
        PauseAndSave();
        Assert.Equal(2, SaveGameManager.ExistsFileSave(1));
        Click("GameUI/pause_panel/background/restart");
        // Restart deletes the save at once, before the level reloads.
        Assert.NotEqual(2, SaveGameManager.ExistsFileSave(1));
        // Waits until the Level object carries a new LevelManager, meaning the restarted one.
        for (int f = 0; f < 300 && Find("Level").GetComponent<LevelManager>() == lm; f++) Wait(HostSetup.Step);
        lm = Find("Level").GetComponent<LevelManager>();
        Assert.Empty(LevelManager.list_bears);
        Assert.InRange(lm.Mana, start_mana, start_mana + 1f);
    }

    [Fact]
    public void A_save_of_another_level_is_not_loaded_and_a_dead_unit_and_a_spent_item_are_not_restored()
    {
        LevelManager lm = Battle(0, 1);                                  // Box, Chinese
        // Up to 1200 steps for a stone to be thrown and spent.
        for (int t = 0; t < 1200 && !Item.all_items.Any(i => i != null && i.SetupState == null); t++) Wait(HostSetup.Step);
        Click("GameUI/pause_panel/play");
        LevelManager.list_vampires.First(c => !c.DIE).Hit(100000);      // killed: dying, still on the field
        Click("GameUI/pause_panel/background/save");
        List<string> units = Units(), items = Items();
        // More items exist than are saved, so at least one spent item was left out.
        Assert.True(Item.all_items.Count(i => i != null) > items.Count, "a spent stone");
        Assert.True(LevelManager.list_vampires.Count(c => c != null) > units.Count(u => u.StartsWith("VC1_")), "a dead vampire");
        Wait(2f);                                                        // the pause panel opens (and the stop button with it)

        // level 1 is not level 2's battle: it starts afresh, and the save stays
        lm = Relaunch("MenuGUI/levels_panel/C1/bars_panel/level_I_II/icon_1", "MenuGUI/ftu_panel/no");
        Assert.Empty(LevelManager.list_bears);
        // Starting another level keeps level 2's save.
        Assert.Equal(2, SaveGameManager.ExistsFileSave(1));
        Wait(1f);
        // Opens the pause panel, which Relaunch's stop button needs.
        Click("GameUI/pause_panel/play");
        Wait(2f);

        lm = Relaunch(Level2, Yes);
        Assert.Equal(units, Units());
        Assert.Equal(items, Items());
        // Nothing beyond the saved items is made on load.
        Assert.Equal(items.Count, Item.all_items.Count(i => i != null));
    }

    [Fact]
    public void A_saved_rpg_rocket_keeps_its_bear_and_a_dynamite_that_went_off_is_not_saved()
    {
        // Level 11 is campaign 2 and sits behind the store, which StartLevel pays for.
        LevelManager lm = StartLevel(11);
        // With the opponent off, only the units made here act.
        AI.enable = false;
        CharacterController shield = lm.SpawnBear(LevelManager.GetName(4, CharacterController.SIDE.BEAR), false).GetComponent<CharacterController>();
        GameObject dynamite = UnityEngine.Object.Instantiate(lm.prefabs_dict_item["Dynamite"], lm.BASE_BEAR.transform.position, Quaternion.identity);
        dynamite.SetActive(true);                                        // planted at the bear base, as the deserter does
        float hp = lm.BASE_BEAR.HP;
        // Waits at most 300 steps for the blast.
        for (int f = 0; f < 300 && lm.BASE_BEAR.HP == hp; f++) Wait(HostSetup.Step);
        hp = lm.BASE_BEAR.HP;
        Assert.True(hp < lm.BASE_BEAR.MAX_HP, "the dynamite went off");
        // The rocket starts 20 units right of and 12 units above the bear, and is fired left.
        GameObject rpg = UnityEngine.Object.Instantiate(lm.prefabs_dict_item["RocketRPG"], shield.transform.position + new Vector3(20f, 12f, 0f), Quaternion.identity);
        rpg.SetActive(true);
        rpg.GetComponent<RocketRPGController>().Shoot(shield.transform, Vector2.left);   // as the assault fires it: it homes in
        Click("GameUI/pause_panel/play");
        Click("GameUI/pause_panel/background/save");                     // before the spent dynamite is gone
        Wait(2f);

        lm = Relaunch("MenuGUI/levels_panel/C2/bars_panel/level_I_II/icon_1", Yes);
        // One step so that the restored items are in place.
        Wait(HostSetup.Step);
        Assert.Empty(Item.all_items.OfType<DynamiteController>());
        Assert.Single(Item.all_items.OfType<RocketRPGController>());
        shield = LevelManager.list_bears.Single();
        float shield_hp = shield.HP;
        Wait(3f);
        Assert.Equal(hp, lm.BASE_BEAR.HP);                               // no second blast
        // Exactly one rocket hit, with no second blast and no other damage.
        Assert.Equal(shield_hp - VampireC2Assault.rocket_damage - VampireC2Assault.upgrade_damage_value - VampireC2Officer.extra_damage, shield.HP);
    }
}
