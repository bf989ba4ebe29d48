/*
 * Sets up a returning player's progress, opens the upgrade screen for a bear and checks prices,
 * steps, gold and the tip sequence. Progress writes completed levels, per-campaign gold and the
 * upgrade-tip flag into SettingsObject, then reloads the menu scene. OpenBear then clicks through
 * play, a campaign, upgrade and a character button, waiting 3 s after each click. The tests read
 * the panel's labels as text and compare them against SettingsObject gold, the static step
 * counters of BearC1Box and the hit points of bears and bases built in a level. Any change to
 * settings between steps needs the panel reopened or the scene reloaded before it shows.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J5 upgrades (the upgrade screen, UpgradeMenuManager) and J6 the upgrade tutorial tips.
public class UpgradeTests : Game
{
    private const string Bars = "MenuGUI/upgrade_panel/bars/";

    // Progress as a returning player has it, then the menu as the program opens it.
    private static void Progress(int completed, int gold_c1, int gold_c2 = 0, bool tips_done = true)
    {
        SettingsObject.CompletedLevel = completed;
        SettingsObject.SetPlayerGold(1, gold_c1);
        SettingsObject.SetPlayerGold(2, gold_c2);
        // tips_done defaults to true so the upgrade tips stay away in tests not about them.
        FTUManager.SetCompleted(FTUManager.FTU_TIPS.UPGRADE, tips_done);
        // Reloading the menu scene makes it open with the progress just written.
        Engine.LoadScene(0);
    }

    // play → the campaign → upgrade → the bear's button on the character bars (e.g. "character_bar_0_4/bar/top" = Box).
    private static void OpenBear(int campaign, string button)
    {
        Wait(3f);
        Click("MenuGUI/play/Button");
        Wait(3f);
        Click("MenuGUI/campaign_panel/panel/portrait_panel/Button_portrait_" + (campaign == 1 ? "one" : "two"));
        Wait(3f);
        Click("MenuGUI/upgrade/Button");
        Wait(3f);
        Click("MenuGUI/character_panel/character_bars/" + button);
        Wait(3f);
    }

    private static bool Interactable(string path) { return Find(path).GetComponent<Button>().interactable; }

    private static string Gold() { return Text("MenuGUI/upgrade_panel/gold"); }

    [Fact]
    public void J5_a_bought_life_step_costs_campaign_gold_and_the_next_battles_box_has_more_hp()
    {
        // With 1000 gold, one 250 life step leaves 750, shown on the panel and stored for campaign
        // 1.
        Progress(3, 1000);
        OpenBear(1, "character_bar_0_4/bar/top");
        Assert.Equal(UiLanguage.getText("bear_c1_box"), Text("MenuGUI/upgrade_panel/description"));
        Assert.Equal(UiLanguage.getText("upgrade life"), Text(Bars + "upgrade_bar_0/title"));
        Assert.Equal("250", Text(Bars + "upgrade_bar_0/price"));
        Assert.Equal("0/3", Text(Bars + "upgrade_bar_0/steps"));

        Click(Bars + "upgrade_bar_0/buy");
        Assert.Equal("1/3", Text(Bars + "upgrade_bar_0/steps"));
        Assert.Equal("750", Gold());
        Assert.Equal(750, SettingsObject.GetPlayerGold(1));
        Assert.Equal(1, BearC1Box.StepLife);

        // back to the levels, level 1, a Box built
        Click("MenuGUI/back/Button");
        Wait(3f);
        Click("MenuGUI/back/Button");
        Wait(4f);
        Click("MenuGUI/levels_panel/C1/bars_panel/level_I_II/icon_1");
        Wait(3f);
        // This launch answers the tutorial question unconditionally, so the panel is expected to
        // appear here.
        Click("MenuGUI/ftu_panel/no");
        Wait(5f);
        Click("GameUI/bar_bottom/bears_menu");
        Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_0");
        Wait(1f);
        Click("GameUI/bear_selected/bear_frame_1");
        BearC1Box box = null;
        // Polls up to 300 host steps for the first BearC1Box among the engine's objects.
        for (int i = 0; i < 300 && box == null; i++)
        {
            Wait(HostSetup.Step);
            box = Engine.Objects.Select(o => o.GetComponent<BearC1Box>()).FirstOrDefault(b => b != null);
        }
        Assert.NotNull(box);
        // One life step is bought, so the built Box has the base hit points plus exactly one
        // upgrade_life_value.
        Assert.Equal(BearC1Box.settings.heal_point + BearC1Box.settings.Get<int>("upgrade_life_value"), box.MAX_HP);
    }

    [Fact]
    public void J6_with_gold_the_upgrade_tips_lead_to_the_upgrade_panel_tips_then_are_done()
    {
        Progress(1, 500, tips_done: false);
        Wait(3f);
        Click("MenuGUI/play/Button");
        Wait(3f);
        Click("MenuGUI/campaign_panel/panel/portrait_panel/Button_portrait_one");
        // Each tip in the sequence appears only after the click or delay that follows the previous
        // one.
        Wait(2f);
        Assert.Equal(UiLanguage.getText("ftu_menu_upgrade_button"), Text("MenuGUI/upgrade/ftu_modul_upgrade/plate/text"));
        Wait(1f);
        Click("MenuGUI/upgrade/Button");
        Wait(3f);
        Assert.Equal(UiLanguage.getText("ftu_menu_upgrade_characters"), Text("MenuGUI/upgrade/ftu_modul_upgrade/next_0/plate/text"));
        Click("MenuGUI/character_panel/character_bars/character_bar_0_4/bar/top");
        Wait(5f);
        Assert.Equal(UiLanguage.getText("ftu_menu_upgrade_gold"), Text("MenuGUI/upgrade_panel/ftu_modul_upgrade_gold/plate/text"));
        // The tips are not marked done until the last tip, about the price, has been shown.
        Assert.False(FTUManager.GetCompleted(FTUManager.FTU_TIPS.UPGRADE));
        Wait(4f);
        Assert.Equal(UiLanguage.getText("ftu_menu_upgrade_buy_sell"), Text("MenuGUI/upgrade_panel/ftu_modul_upgrade_buy_sell/plate/text"));
        Wait(4f);
        Assert.Equal(UiLanguage.getText("ftu_menu_upgrade_price"), Text("MenuGUI/upgrade_panel/ftu_modul_upgrade_price/plate/text"));
        Wait(4f);
        Assert.True(FTUManager.GetCompleted(FTUManager.FTU_TIPS.UPGRADE));
        // The price tip's plate is gone once the sequence has finished.
        Assert.Null(GameObject.Find("MenuGUI/upgrade_panel/ftu_modul_upgrade_price/plate"));
    }

    [Fact]
    public void Upgrade_tips_wait_for_more_than_100_gold()
    {
        Progress(1, 100, tips_done: false);
        OpenBear(1, "character_bar_0_4/bar/top");
        // With exactly 100 gold, no upgrade tip appears even after 15 s, and the flag stays unset.
        Wait(15f);
        Assert.Null(GameObject.Find("MenuGUI/upgrade/ftu_modul_upgrade/plate"));
        Assert.Null(GameObject.Find("MenuGUI/upgrade_panel/ftu_modul_upgrade_gold/plate"));
        Assert.False(FTUManager.GetCompleted(FTUManager.FTU_TIPS.UPGRADE));
    }

    [Fact]
    public void Buying_without_gold_and_selling_at_step_0_change_nothing_selling_returns_the_price()
    {
        Progress(3, 249);
        OpenBear(1, "character_bar_0_4/bar/top");
        // 249 is one short of the 250 life step, and at step 0 there is nothing to sell.
        Assert.False(Interactable(Bars + "upgrade_bar_0/buy"));
        Assert.False(Interactable(Bars + "upgrade_bar_0/sell"));
        // Commands.Click reports a disabled button instead of pressing it, and gold and steps stay
        // unchanged.
        Assert.Equal("host: " + Bars + "upgrade_bar_0/buy is not interactable", Commands.Click(Bars + "upgrade_bar_0/buy"));
        Assert.Equal(249, SettingsObject.GetPlayerGold(1));
        Assert.Equal(0, BearC1Box.StepLife);

        // the damage step (price 50) is affordable: bought, then sold back for its price
        Assert.Equal("50", Text(Bars + "upgrade_bar_2/price"));
        Click(Bars + "upgrade_bar_2/buy");
        Assert.Equal("199", Gold());
        // 249 - 50 = 199 is still below 250, so the life step stays locked after the damage
        // purchase.
        Assert.False(Interactable(Bars + "upgrade_bar_0/buy"));
        Click(Bars + "upgrade_bar_2/sell");
        // Selling refunds the full 50, bringing gold back to 249 and the damage step back to 0.
        Assert.Equal("249", Gold());
        Assert.Equal(0, BearC1Box.StepDamage);
        Assert.False(Interactable(Bars + "upgrade_bar_2/sell"));
    }

    [Fact]
    public void Steps_open_one_by_one_with_the_completed_levels_of_their_mask()
    {
        // Box life: mask 292 = levels 3, 6, 9
        Progress(2, 5000);
        OpenBear(1, "character_bar_0_4/bar/top");
        Assert.Equal("0/3", Text(Bars + "upgrade_bar_0/steps"));
        Assert.False(Interactable(Bars + "upgrade_bar_0/buy"));

        // The raised level only shows after backing out and reopening the bear's panel.
        SettingsObject.CompletedLevel = 6;
        Click("MenuGUI/back/Button");
        Wait(3f);
        Click("MenuGUI/character_panel/character_bars/character_bar_0_4/bar/top");
        Wait(3f);
        Click(Bars + "upgrade_bar_0/buy");
        Click(Bars + "upgrade_bar_0/buy");
        Assert.Equal("2/3", Text(Bars + "upgrade_bar_0/steps"));
        // Levels 3 and 6 open two steps; 5000 - 2 × 250 = 4500, and the third step waits for level
        // 9.
        Assert.False(Interactable(Bars + "upgrade_bar_0/buy"));
        Assert.Equal(4500, SettingsObject.GetPlayerGold(1));
    }

    [Fact]
    public void Campaign_2_upgrades_the_base_with_campaign_2_gold()
    {
        // base life: mask 163840 = levels 16, 18; the base button opens at level 13
        Progress(16, 300, 1000);
        OpenBear(2, "character_bar_4_9/bar/bottom");
        Assert.Equal(UiLanguage.getText("bear_c2_base"), Text("MenuGUI/upgrade_panel/description"));
        // The panel shows campaign-2 gold, not the 300 of campaign 1.
        Assert.Equal("1000", Gold());
        Click(Bars + "upgrade_bar_0/buy");
        Assert.Equal("1/2", Text(Bars + "upgrade_bar_0/steps"));
        // Level 16 opens only the first of the two steps, so buy locks again after one purchase.
        Assert.False(Interactable(Bars + "upgrade_bar_0/buy"));
        Assert.Equal(750, SettingsObject.GetPlayerGold(2));
        Assert.Equal(300, SettingsObject.GetPlayerGold(1));

        Engine.LoadScene(0);
        LevelManager level = StartLevel(11);
        // The expected base is the first entry of bear_base_hp_level plus one
        // upgrade_base_life_value, matching the single bought step.
        int hp = SettingsObject.campaign_settings_2.Get<int[]>("bear_base_hp_level")[0] + SettingsObject.campaign_settings_2.Get<int>("upgrade_base_life_value");
        Assert.Equal(hp, level.BASE_BEAR.MAX_HP);
    }

    [Fact]
    public void Each_character_button_opens_its_own_bears_upgrades()
    {
        // Twenty completed levels open every character button, and no gold is needed because only
        // descriptions are read.
        Progress(20, 0);
        string[][] table =
        {
            new[] { "character_bar_0_4/bar/top", "bear_c1_box" }, new[] { "character_bar_1_5/bar/top", "bear_c1_mace" },
            new[] { "character_bar_2_6/bar/top", "bear_c1_chinese" }, new[] { "character_bar_3_7/bar/top", "bear_c1_archer" },
            new[] { "character_bar_0_4/bar/bottom", "bear_c1_gun" }, new[] { "character_bar_1_5/bar/bottom", "bear_c1_magus" },
            new[] { "character_bar_2_6/bar/bottom", "bear_c1_shield" }, new[] { "character_bar_3_7/bar/bottom", "bear_c1_fly" },
        };
        string[][] table_c2 =
        {
            new[] { "character_bar_0_5/bar/top", "bear_c2_box" }, new[] { "character_bar_1_6/bar/top", "bear_c2_pitcher" },
            new[] { "character_bar_2_7/bar/top", "bear_c2_captain" }, new[] { "character_bar_3_8/bar/top", "bear_c2_sniper" },
            new[] { "character_bar_4_9/bar/top", "bear_c2_shield" }, new[] { "character_bar_0_5/bar/bottom", "bear_c2_engineer" },
            new[] { "character_bar_1_6/bar/bottom", "bear_c2_plane" }, new[] { "character_bar_2_7/bar/bottom", "bear_c2_katiusha" },
            new[] { "character_bar_3_8/bar/bottom", "bear_c2_gunner" },
        };
        for (int c = 1; c <= 2; c++)
        {
            string[][] bears = c == 1 ? table : table_c2;
            // The first bear of each campaign is opened from the menu; the rest by backing out to
            // the character bars.
            OpenBear(c, bears[0][0]);
            for (int i = 0; i < bears.Length; i++)
            {
                if (i > 0)
                {
                    Click("MenuGUI/back/Button");
                    Wait(3f);
                    Click("MenuGUI/character_panel/character_bars/" + bears[i][0]);
                    Wait(3f);
                }
                Assert.Equal(UiLanguage.getText(bears[i][1]), Text("MenuGUI/upgrade_panel/description"));
                Assert.NotNull(GameObject.Find(Bars + "upgrade_bar_0"));
            }
            // Reloading the menu puts the next campaign's OpenBear back at the start screen.
            Engine.LoadScene(0);
        }
    }
}
