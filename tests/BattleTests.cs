/*
 * Battle-scene tests that start a level with StartLevel, then drive the game UI by clicking object
 * paths under GameUI. Between clicks they advance the game with Wait and check the resulting
 * LevelManager, GameUIController, Time and audio state. The helpers Ui, Slots and Said read the
 * build slots and click replies, and New returns only the floating numbers created during one
 * action. Much of what they read is static or global: LevelManager.LEVEL, the unit lists,
 * Time.timeScale, GameUIController.Pause, SettingsObject.Sound. So each test starts its own level
 * before any click, and the culture test puts the process culture back in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle scene: a level starts (J10), bears are chosen and built (J11), game speed (J19), pause (J20),
// floating numbers, life bars and base sprites (J26); in campaign 1 and campaign 2.
public class BattleTests : Game
{
    /// <summary>
    /// Icon names such as "bear_0" are appended to Menu. Slot takes 1-based numbers: clicking Slot
    /// + 1 acts on GetBearBuildButton(0), the first slot.
    /// </summary>
    const string Menu = "GameUI/bear_panel/icon_layer/";
    const string Slot = "GameUI/bear_selected/bear_frame_";

    /// <summary>
    /// GameUI is looked up again on every use, so the controller of the level just started is read
    /// rather than one kept from an earlier level.
    /// </summary>
    static GameUIController Ui { get { return Find("GameUI").GetComponent<GameUIController>(); } }

    static int[] Slots()
    {
        // Reads the Id of the four build buttons in queue order; the tests expect -1 for an empty
        // slot.
        return Enumerable.Range(0, 4).Select(i => Ui.GetBearBuildButton(i).Id).ToArray();
    }

    static void Near(float expected, float actual, float tolerance = 0.1f)
    {
        // The range is inclusive on both ends. With the default tolerance, expected 5010 accepts
        // 5009.9 to 5010.1. Values that grow with frame time, such as mana, would rarely match
        // exactly.
        Assert.InRange(actual, expected - tolerance, expected + tolerance);
    }

    static string Said(string path)
    {
        // Sends the click through the host and keeps its reply text, such as "... is not
        // interactable", so a refused click can be asserted.
        string said = Host.Commands.Click(path);
        // One frame step lets the click's effect land before the caller reads any state.
        Wait(Host.HostSetup.Step);
        return said;
    }

    [Theory]
    [InlineData(1, 25, 100, 5f)]
    [InlineData(11, 1200, 1200, 6f)]
    public void J10_a_level_starts_with_its_bases_mana_hud_camera_pan_and_music(int level, int bear_hp, int vampire_hp, float income)
    {
        LevelManager lm = StartLevel(level);

        Assert.Equal(level, LevelManager.LEVEL);
        // Both campaigns put the bear base at -40 and the vampire base at 40 on x.
        Assert.Equal(-40f, lm.BASE_BEAR.transform.position.x);
        Assert.Equal(40f, lm.BASE_VAMPIRE.transform.position.x);
        Assert.Equal(bear_hp, lm.BASE_BEAR.MAX_HP);
        Assert.Equal(bear_hp, lm.BASE_BEAR.HP);
        Assert.Equal(vampire_hp, lm.BASE_VAMPIRE.MAX_HP);
        Assert.Equal(level > 10, lm.BASE_BEAR.GetBearArtillery != null);   // campaign 2's bear base carries the artillery
        Assert.NotNull(GameObject.Find(level > 10 ? "BC2_Gunner(Clone)" : "BC1_Cannon(Clone)"));

        float mana = lm.Mana;
        // With level 1's income of 5 the accepted start is 5000 to 5060, which leaves up to twelve
        // seconds for the level to finish starting.
        Assert.InRange(mana, 5000f, 5000f + income * 12f);                   // the start value plus the seconds since
        Wait(2f);
        // After 2 s at 5 a second, level 1 expects about 10 more mana; level 11 expects 12 more.
        Near(mana + 2f * income, lm.Mana);
        // The HUD shows mana truncated to a whole number, so 5012.7 reads "5012".
        Assert.Equal(((int)lm.Mana).ToString(), Text("GameUI/bar_top/mana/Text"));
        Assert.Equal("0", Text("GameUI/bar_top/gold/Text"));
        Assert.Equal("0", Text("GameUI/bar_top/unit/Text"));

        // the intro pan has brought the camera from the vampire side to the bear side's border
        Camera cam = Camera.main;
        // The expected x is -50 plus half the visible width (orthographicSize times aspect), so
        // the view's left edge sits at -50. It is checked to 2 decimal places.
        if (!CameraControl.fight) Assert.Equal(-50f + cam.orthographicSize * cam.aspect, cam.transform.position.x, 2);   // (a first hit moves it on)

        // The first AudioSource on GameUI is the music player; entry 2 of the campaign's clip list
        // is the one expected during battle.
        AudioSource music = Find("GameUI").GetComponents<AudioSource>()[0];
        Assert.Equal((level > 10 ? Ui.musicClipC2 : Ui.musicClipC1)[2], music.clip);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void J10_a_device_with_a_decimal_comma_reads_the_campaign_numbers_alike()
    {
        // The current culture is kept so the finally block can restore it even when an assertion
        // throws; a leftover French culture would change number parsing for every later test.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // fr-FR writes decimals with a comma. A level setup that parsed "5.0" with the current
            // culture would read a different income.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            LevelManager lm = StartLevel(1);
            float mana = lm.Mana;
            Wait(2f);
            Near(mana + 2f * 5f, lm.Mana);                                  // "5.0" mana a second
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData(1, "bear_0", 0, "bear_1", 2, "BC1_Chinese", 200, 3f)]
    [InlineData(11, "bear_4", 2, "bear_5", 4, "BC2_Shield", 450, 2f)]
    public void J11_bears_are_chosen_into_the_slots_built_with_mana_and_walk_out(int level, string a, int a_id, string b, int b_id,
                                                                                 string b_name, int price, float build_time)
    {
        LevelManager lm = StartLevel(level);

        Click("GameUI/bar_bottom/bears_menu");
        // Opening the bears menu switches its button's sprite to entry 2 of the UI sprites.
        Assert.Equal(Ui.sprites[2], Find("GameUI/bar_bottom/bears_menu").GetComponent<Image>().sprite);
        Click(Menu + a);
        Click(Menu + b);
        // Picks fill the slots in click order.
        Assert.Equal(new[] { a_id, b_id, -1, -1 }, Slots());
        Click(Menu + a);                                                     // taken out: the queue closes up
        Assert.Equal(new[] { b_id, -1, -1, -1 }, Slots());
        // The icon taken out of the queue goes back to NEUTRAL status.
        Assert.Equal(GameUIController.BearMenuButton.STATUS.NEUTRAL, Ui.bear_menu_buttons.First(m => m.id == a_id).status);

        float mana = lm.Mana;
        // Starts a build in the first slot; the price is paid on the click, not when the bear
        // comes out.
        Click(Slot + 1);
        // Up to one extra mana is allowed for income that arrives in the click's frame.
        Assert.InRange(lm.Mana, mana - price, mana - price + 1f);
        Assert.Equal(build_time, Ui.GetBearBuildButton(0).build_time);
        // Waiting 0.2 s less than the build time finds no bear yet. The next 0.3 s crosses the
        // build time, so the bear must appear within that 0.5 s window.
        Wait(build_time - 0.2f);
        Assert.Empty(LevelManager.list_bears);
        Wait(0.3f);
        CharacterController bear = Assert.Single(LevelManager.list_bears);
        Assert.Equal(b_name, bear.name);
        Assert.InRange(bear.transform.position.x, -40f, -39.5f);             // out at the bear base a few frames ago
        // The top bar's unit counter counts the bear just built.
        Assert.Equal("1", Text("GameUI/bar_top/unit/Text"));

        mana = lm.Mana;
        Wait(1f);
        Assert.True(bear.transform.position.x > -39f, "the bear walks out toward the vampires");
        // Mana keeps rising after the build, so income is not stopped by spending.
        Assert.True(lm.Mana > mana);
    }

    [Fact]
    public void Build_slots_hold_four_bears_and_a_build_is_refused_without_mana_or_space_or_while_building()
    {
        LevelManager lm = StartLevel(4);
        Click("GameUI/bar_bottom/bears_menu");
        // Five picks for four slots, so one pick must stay out of the queue.
        foreach (string icon in new[] { "bear_0", "bear_1", "bear_2", "bear_4", "bear_5" }) Click(Menu + icon);
        // The ids differ from the icon numbers, so the expected queue is written in ids, not in
        // click order.
        Assert.Equal(new[] { 0, 2, 5, 1 }, Slots());                        // Box, Chinese, Gun, Mace; Archer finds no slot
        // Id 3, the pick left without a slot, stays NEUTRAL.
        Assert.Equal(GameUIController.BearMenuButton.STATUS.NEUTRAL, Ui.bear_menu_buttons.First(m => m.id == 3).status);

        lm.Mana = 100f;
        // One step lets the UI refresh the slot's interactable state from the new mana before the
        // click.
        Wait(Host.HostSetup.Step);
        Assert.Contains("not interactable", Said(Slot + 1));
        Assert.False(Ui.GetBearBuildButton(0).Building());
        // Up to one mana of income may arrive; a paid build would have left far less.
        Assert.InRange(lm.Mana, 100f, 101f);                                // nothing paid

        lm.Mana = 5000f;
        lm.SpawnBear("BC1_Box", false);                                     // two bears at the base gate: -40 and -44
        lm.SpawnBear("BC1_Box", false);
        Wait(Host.HostSetup.Step);
        // With enough mana the build is still refused while the two bears stand at the base gate.
        Assert.Contains("not interactable", Said(Slot + 1));
        Wait(3f);                                                           // they walk on: space again
        Click(Slot + 1);
        // After the gate clears, the same click starts the build.
        Assert.True(Ui.GetBearBuildButton(0).building);
        Click(Menu + "bear_0");                                             // a building bear stays in its slot
        Assert.Equal(0, Slots()[0]);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(11)]
    public void J19_the_speed_button_cycles_x1_x1_5_x2_x1(int level)
    {
        LevelManager lm = StartLevel(level);
        Image icon = Find("GameUI/bar_top/speed").GetComponent<Image>();
        // Level 1 starts at sprite 3 and level 11 at sprite 9.
        int first = level > 10 ? 9 : 3;                                     // the campaign's speed sprites
        Assert.Equal(Ui.sprites[first], icon.sprite);

        // Expected timeScale after each of three clicks, starting from x1.
        float[] speeds = { 1.5f, 2f, 1f };
        for (int i = 0; i < 3; i++)
        {
            Click("GameUI/bar_top/speed");
            Assert.Equal(speeds[i], Time.timeScale);
            // The sprite offset is (2 * (i + 1)) % 6: 2, 4 and then 0. The third click goes back
            // to x1 and to the campaign's first speed sprite.
            Assert.Equal(Ui.sprites[first + (2 * (i + 1)) % 6], icon.sprite);
        }
        // Two more clicks go x1 to x1.5 to x2.
        Click("GameUI/bar_top/speed");
        Click("GameUI/bar_top/speed");
        float mana = lm.Mana;
        Wait(1f);                                                           // at x2 one second brings two seconds of mana
        // Level 1 expects about 10 mana and level 11 about 12 for the one waited second.
        Near(mana + 2f * (level > 10 ? 6f : 5f), lm.Mana);
    }

    [Fact]
    public void J20_pause_freezes_units_items_and_abilities_and_its_panel_turns_sound_off_and_on()
    {
        LevelManager lm = StartLevel(2);
        Click("GameUI/bar_bottom/bears_menu");
        foreach (string icon in new[] { "bear_0", "bear_1", "bear_4" }) Click(Menu + icon);   // Box, Chinese, Mace
        // Builds the three queued bears so that units and their thrown items are on the field.
        for (int i = 1; i <= 3; i++) Click(Slot + i);
        // An item counts as flying when it has a Rigidbody2D that is simulated and moving faster
        // than 1 unit a second.
        System.Func<Item, bool> in_flight = it => it.GetComponent<Rigidbody2D>() is Rigidbody2D rb && rb.simulated && rb.velocity.magnitude > 1f;
        // Polls up to 60 half-seconds, 30 s in all; First then throws if no item ever flew.
        for (int t = 0; t < 60 && !Item.all_items.Any(in_flight); t++) Wait(0.5f);
        Item flying = Item.all_items.First(in_flight);

        Click("GameUI/bear_abilities/icon");
        Click("GameUI/bear_abilities/GroupAbility/bear_0/icon");
        Click("GameUI/bear_abilities/left");                                // Mace: damage for all bears, 10 s
        Assert.True(BearC1Mace.ability_bears_damage);
        Assert.Equal("host: GameUI/bar_top/stop is not interactable", Host.Commands.Click("GameUI/bar_top/stop"));   // until the pause panel opens

        // Only living units are snapshotted, and the same list is reread after the pause.
        List<CharacterController> units = LevelManager.list_bears.Concat(LevelManager.list_vampires).Where(u => !u.DIE).ToList();
        Vector3[] before = units.Select(u => u.transform.position).ToArray();
        Vector3 item_before = flying.transform.position;
        float mana = lm.Mana;
        // The pause panel's play button toggles pause; it is clicked again further on to resume.
        Click("GameUI/pause_panel/play");
        Assert.True(GameUIController.Pause);
        // Twelve seconds is longer than the ability's 10 s, so an ability timer that kept running
        // during the pause would have run out.
        Wait(12f);
        Assert.Equal(before, units.Select(u => u.transform.position).ToArray());
        Assert.Equal(item_before, flying.transform.position);
        // Exact equality holds because no mana income may arrive while paused.
        Assert.Equal(mana, lm.Mana);
        Assert.True(BearC1Mace.ability_bears_damage, "the ability's 10 s do not run out while paused");
        AnimationState panel = Find("GameUI/pause_panel").GetComponent<Animation>()["pause_panel_0"];
        Assert.Equal(1f, panel.time, 3);                                    // opened: frame 60
        ImageHandler play = Find("GameUI/pause_panel/play").GetComponent<ImageHandler>();
        // While paused, the play button shows its disabled image.
        Assert.Equal(play.GetButtonDisable, Find("GameUI/pause_panel/play").GetComponent<Image>().sprite);
        // The top bar's stop button is interactable only while the pause panel is open.
        Assert.True(Find("GameUI/bar_top/stop").GetComponent<Button>().interactable);

        AudioSource music = Find("GameUI").GetComponents<AudioSource>()[0];
        // The sound toggle flips SettingsObject.Sound and stops or restarts the music; it is
        // clicked twice to check both ways.
        Click("GameUI/pause_panel/background/sound");
        Assert.False(SettingsObject.Sound);
        Assert.False(music.isPlaying);
        Click("GameUI/pause_panel/background/sound");
        Assert.True(SettingsObject.Sound);
        Assert.True(music.isPlaying);

        Click("GameUI/pause_panel/play");
        Assert.False(GameUIController.Pause);
        Wait(1.5f);
        // 1.5 s after resuming, the panel animation is back at its start.
        Assert.Equal(0f, panel.time, 3);
        Assert.Equal(play.GetImage, Find("GameUI/pause_panel/play").GetComponent<Image>().sprite);
        Assert.False(Find("GameUI/bar_top/stop").GetComponent<Button>().interactable);
        // Units may be destroyed after the game resumes; those compare as null and are replaced by
        // zero, so the reread does not throw.
        Assert.NotEqual(before, units.Select(u => u == null ? Vector3.zero : u.transform.position).ToArray());
        // The item may have been destroyed on landing, which also counts as it having moved on.
        Assert.True(flying == null || flying.transform.position != item_before);
        Assert.True(lm.Mana > mana);
        // 1.5 s plus 9 s after resuming is 10.5 s of running time, past the ability's 10 s.
        Wait(9f);
        Assert.False(BearC1Mace.ability_bears_damage);
    }

    static List<HealthPointController> Numbers()
    {
        // Scans every engine object on each call, so the result reflects the frame it is called
        // in.
        return UnityEngine.Engine.Objects.Select(o => o.GetComponent<HealthPointController>()).Where(h => h != null).ToList();
    }

    // The floating numbers that appear while the action runs.
    static List<HealthPointController> New(System.Action action)
    {
        // The except-set compares by reference, so only numbers created during the action are
        // returned; numbers already on screen are left out.
        List<HealthPointController> before = Numbers();
        action();
        return Numbers().Except(before).ToList();
    }

    [Theory]
    [InlineData(1)]
    public void J26_damage_and_heal_numbers_rise_and_vanish_life_bars_and_base_sprites_follow_hp(int level)
    {
        LevelManager lm = StartLevel(level);
        // Polls up to 10 s for a living vampire, since the level's vampires appear over time.
        for (int t = 0; t < 20 && !LevelManager.list_vampires.Any(v => v.HP > 0); t++) Wait(0.5f);
        CharacterController unit = LevelManager.list_vampires.First(v => v.HP > 0);
        Image bar = unit.transform.Find("life_bar/lifes").GetComponent<Image>();
        float hp = unit.HP;

        // Exactly one number must appear for a single hit.
        HealthPointController number = Assert.Single(New(() => unit.Hit(40)));
        Text text = number.GetComponentInChildren<Text>();
        Assert.Equal("40", text.text);
        Assert.Equal(Color.red, text.color);
        float y = number.transform.position.y;
        // The number starts 5.25 units above the unit's position, checked to 3 decimal places.
        Assert.Equal(unit.transform.position.y + 5.25f, y, 3);
        Assert.Equal(hp - 40f, unit.HP);
        // The life bar's fill is HP / MAX_HP; at 60 of 100 HP it would be 0.6.
        Assert.Equal(unit.HP / unit.MAX_HP, bar.fillAmount, 3);
        Wait(0.1f);
        Assert.True(number.transform.position.y > y, "the number rises");
        // By 0.4 s after appearing the number has been destroyed, which Unity's overloaded null
        // check reports as null.
        Wait(0.3f);
        Assert.True(number == null, "the number is gone");

        // Heal takes a fraction of MAX_HP. The number shows the truncated amount, so 0.05 of 130
        // would read "6".
        text = Assert.Single(New(() => unit.Heal(0.05f))).GetComponentInChildren<Text>();
        Assert.Equal(((int)(0.05f * unit.MAX_HP)).ToString(), text.text);
        Assert.Equal(Color.green, text.color);
        Assert.Equal(unit.HP / unit.MAX_HP, bar.fillAmount, 3);

        Base vampires = lm.BASE_VAMPIRE;
        SpriteRenderer look = vampires.transform.Find("base").GetComponent<SpriteRenderer>();
        Image base_bar = vampires.transform.Find("lifebar/bar").GetComponent<Image>();
        Assert.Equal(vampires.AnimBaseSprites[0], look.sprite);
        // HitPercent takes a fraction of MAX_HP; 0.6 of a 100 HP base shows "60" and leaves 40%.
        text = Assert.Single(New(() => vampires.HitPercent(0.6f))).GetComponentInChildren<Text>();
        Assert.Equal(Color.red, text.color);
        Assert.Equal((0.6f * vampires.MAX_HP).ToString(), text.text);
        Assert.Equal(0.4f, base_bar.fillAmount, 3);
        Assert.Equal(vampires.AnimBaseSprites[1], look.sprite);
        // Another 20% leaves 20% of life, which switches to the third base sprite while the base
        // still stands.
        vampires.HitPercent(0.2f);
        Assert.Equal(vampires.AnimBaseSprites[2], look.sprite);
        Assert.False(vampires.Destroyed);
        lm.Restart();                                                       // the tutorial's replay: full life, a whole base again
        Assert.Equal(1f, base_bar.fillAmount);
        Assert.Equal(vampires.AnimBaseSprites[0], look.sprite);
    }
}
