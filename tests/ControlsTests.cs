/*
 * Drives battles only through clicks and waits (the base class's StartLevel, Click, Wait), then
 * checks the game's static state and the result of each battle. Build and OpenAbilities are the
 * steps shared by the ability tests: they choose bears into slots, build them, then open one bear
 * group's ability buttons. The end-of-battle tests check the win or lose panel, the kept gold per
 * campaign, SettingsObject.CompletedLevel and which scene comes next. Store gating depends on
 * StandInStore.PurchasesSucceed, which StartLevel sets for levels above 2.
 */
using UnityEngine;
using UnityEngine.UI;
using Host;
using Xunit;

// Battle controls: abilities (J17), strategy (J18), the end of a battle (J22).
public class ControlsTests : Game
{
    const string Left = "GameUI/bear_abilities/left", Right = "GameUI/bear_abilities/right";

    /// <summary>
    /// Find asserts that the object is active, so a missing or hidden button fails the test rather
    /// than reading as not interactable.
    /// </summary>
    static bool Interactable(string path) { return Find(path).GetComponent<Button>().interactable; }

    // The bear menu: choose the bears (menu icons) into the build slots and build each once.
    static void Build(params int[] icons)
    {
        Click("GameUI/bar_bottom/bears_menu");
        // Lets the bear panel open before its icons are clicked.
        Wait(1f);
        foreach (int i in icons) Click("GameUI/bear_panel/icon_layer/bear_" + i);
        // Slots are numbered from 1 and are filled in the order the icons were chosen, so Build(4,
        // 0) clicks bear_frame_1 and then bear_frame_2.
        for (int s = 1; s <= icons.Length; s++) Click("GameUI/bear_selected/bear_frame_" + s);
    }

    static void OpenAbilities(int group)
    {
        Click("GameUI/bear_abilities/icon");
        Wait(1f);
        // The group index is the position of the bear group in the panel, so 0 opens the first
        // group's left and right buttons.
        Click("GameUI/bear_abilities/GroupAbility/bear_" + group + "/icon");
        Wait(1f);
    }

    [Fact]
    public void J17_an_ability_charges_its_price_runs_its_duration_then_cools_down()
    {
        LevelManager lm = StartLevel(2);
        Build(4, 0);                                     // Mace and Box
        Wait(6f);
        OpenAbilities(0);                                // the Mace group: left = damage to all bears (75 mana, 10 s, cooldown 20 s)

        float mana = lm.Mana;
        lm.Mana = 74f;                                   // short of the price: refused
        // Two host steps give the button time to refresh its interactable state from the new mana.
        Wait(HostSetup.Step * 2);
        Assert.False(Interactable(Left));
        lm.Mana = mana;
        Wait(HostSetup.Step * 2);

        mana = lm.Mana;
        Click(Left);
        // Mana is read one frame before the click and income is added in that frame, so the drop
        // is the 75 price minus less than 0.5.
        Assert.InRange(mana - lm.Mana, 74.5f, 75f);      // the price, less one frame of income
        Assert.True(BearC1Mace.ability_bears_damage);
        Wait(9.5f);
        Assert.True(BearC1Mace.ability_bears_damage);
        // 9.5 s still active and 10.5 s over brackets the 10 s duration.
        Wait(1f);
        Assert.False(BearC1Mace.ability_bears_damage);   // the duration is over

        mana = lm.Mana;
        Click(Left);                                     // cooling down: nothing fires, nothing is paid
        Assert.False(BearC1Mace.ability_bears_damage);
        // Mana only grows by income here, so >= proves nothing was charged.
        Assert.True(lm.Mana >= mana);
        Wait(20f);
        Click(Left);                                     // cooled down: it fires again
        Assert.True(BearC1Mace.ability_bears_damage);
    }

    [Fact]
    public void J17_campaign_2_captain_fires_the_artillery_its_level_allows_and_not_the_commando()
    {
        LevelManager lm = StartLevel(12);                // artillery: levels 12-20; commando: levels 14-20
        Build(4, 5);                                     // Captain and Shield
        Wait(6f);
        OpenAbilities(0);
        // Polls for up to 30 × 0.5 s = 15 s, because the button only enables once a target is in
        // reach.
        for (int i = 0; i < 30 && !Interactable(Left); i++) Wait(0.5f);   // the captain comes in range of a vampire
        Assert.True(Interactable(Left));
        Assert.False(Interactable(Right));

        float mana = lm.Mana;
        Click(Left);
        Assert.InRange(mana - lm.Mana, 249.5f, 250f);
        int shells = 0;
        // Up to 60 × 0.1 s = 6 s, waiting for any live ShellController in Item.all_items.
        for (int i = 0; i < 60 && shells == 0; i++)
        {
            Wait(0.1f);
            shells = Item.all_items.FindAll(it => it != null && it is ShellController).Count;
        }
        Assert.True(shells > 0, "the base artillery fired no shell");
    }

    [Fact]
    public void J18_strategy_teleports_a_ranged_bear_behind_the_front_then_waits_4_s()
    {
        LevelManager lm = StartLevel(2);
        Build(0);                                        // Box first, the Chinese (ranged) far behind it
        Wait(6f);
        Click("GameUI/bear_panel/icon_layer/bear_1");
        Click("GameUI/bear_selected/bear_frame_2");
        Wait(3f);
        CharacterController box = BearC1Box.characters[0], chinese = BearC1Chinese.characters[0];
        // A gap of more than 8 keeps the teleport to 4.1 behind the Box measurable.
        Assert.True(box.transform.position.x - chinese.transform.position.x > 8f);

        Click("GameUI/bar_bottom/strategy_menu");
        Assert.True(chinese.TELEPORTING);
        Assert.False(box.TELEPORTING);
        Assert.InRange(chinese.transform.position.x - (box.transform.position.x - 4.1f), -0.3f, 0.3f);
        Assert.False(Interactable("GameUI/bar_bottom/strategy_menu"));
        // Disabled at 3.8 s and enabled by 4.1 s brackets the 4 s wait.
        Wait(3.8f);
        Assert.False(Interactable("GameUI/bar_bottom/strategy_menu"));
        Wait(0.3f);
        Assert.True(Interactable("GameUI/bar_bottom/strategy_menu"));
    }

    [Fact]
    public void J22_a_destroyed_vampire_base_wins_pays_the_battle_gold_and_completes_the_level()
    {
        SettingsObject.SetPlayerGold(1, 100);
        LevelManager lm = StartLevel(1);
        lm.addGold(40);                                  // gold of the battle (vampire kills)
        int gold = lm.Gold;
        string said = Log(() => { lm.BASE_VAMPIRE.Hit(1e9f); Wait(1f); });

        Assert.True(Find("GameUI/bar_end_game/win").activeSelf);
        // GameObject.Find returns null for inactive objects, so the lose panel must be hidden or
        // absent.
        Assert.False(GameObject.Find("GameUI/bar_end_game/lose") != null);
        Assert.Contains("[ads]", said);
        // The saved campaign-1 gold grows by exactly the battle's gold, 100 + gold.
        Assert.Equal(100 + gold, SettingsObject.GetPlayerGold(1));
        Assert.Equal(1, SettingsObject.CompletedLevel);

        Click("GameUI/bar_end_game/win/next");           // from level 1: no store
        Wait(3f);
        Assert.Equal(2, LevelManager.LEVEL);
        Assert.NotSame(lm, Find("Level").GetComponent<LevelManager>());
    }

    [Fact]
    public void J22_a_destroyed_bear_base_loses_and_the_menu_goes_to_the_level_screen()
    {
        SettingsObject.SetPlayerGold(2, 100);
        LevelManager lm = StartLevel(11);
        lm.addGold(40);
        lm.BASE_BEAR.Hit(1e9f);
        Wait(1f);

        Assert.True(Find("GameUI/bar_end_game/lose").activeSelf);
        Assert.False(GameObject.Find("GameUI/bar_end_game/win") != null);
        Assert.Equal(100, SettingsObject.GetPlayerGold(2));
        // StartLevel set CompletedLevel to 10 in order to open level 11, and a loss leaves it
        // there; the campaign-2 gold stays at 100.
        Assert.Equal(10, SettingsObject.CompletedLevel);

        Click("GameUI/bar_end_game/menu");
        Wait(4f);
        Assert.Equal(SettingsObject.SCREEN.LEVELS, SettingsObject.Screen);
        Assert.True(Find("MenuGUI/levels_panel/C2").activeInHierarchy);
    }

    [Fact]
    public void Replaying_a_level_keeps_the_completed_level_and_next_from_level_2_needs_the_store()
    {
        SettingsObject.CompletedLevel = 5;
        // Reloading the menu makes it read the new CompletedLevel; StartLevel(2) keeps 5 because 5
        // ≥ 1.
        Engine.LoadScene(0);
        LevelManager lm = StartLevel(2);
        lm.BASE_VAMPIRE.Hit(1e9f);
        Wait(1f);
        Assert.Equal(5, SettingsObject.CompletedLevel);

        // StartLevel(2) does not switch the store on, so it still answers unpaid here.
        Click("GameUI/bar_end_game/win/next");           // unpaid: the game's message, the battle stays
        Wait(2f);
        Assert.True(Find("SettingsObject/Canvas/message").activeInHierarchy);
        Assert.Equal(2, LevelManager.LEVEL);
        Assert.Same(lm, Find("Level").GetComponent<LevelManager>());

        Click("SettingsObject/Canvas/message/ok");
        UnityEngine.Purchasing.StandInStore.PurchasesSucceed = true;
        Click("GameUI/bar_end_game/win/next");           // paid: the next level
        Wait(3f);
        Assert.Equal(3, LevelManager.LEVEL);
    }
}
