/*
 * Tests the vampire AI by starting levels with StartLevel and stepping play one frame at a time
 * with Wait(HostSetup.Step). The AI's state is read back by parsing lines of its GetInfo text:
 * Info finds a line, Phase takes the phase number from it, and FrameBuild runs one frame to spot a
 * build that starts in it. The checks cover which vampires each phase allows, mana spending and
 * income, phase timing, the limit on planes, Bat upgrades paid from the AI's gold, and what
 * happens with AI.enable off.
 */
using System;
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

// The vampire opponent (AI, job J12), through battles launched from the menu.
public class AiTests : Game
{
    // The line of AI.GetInfo (the debug panel's text) that starts with key, without the key; null when absent.
    static string Info(AI ai, string key)
    {
        foreach (string line in ai.GetInfo().Split('\n'))
            if (line.StartsWith(key)) return line.Substring(key.Length);
        return null;
    }

    /// <summary>
    /// Takes the number before the slash and subtracts one, so a line reading "phase: 3/..." gives
    /// index 2.
    /// </summary>
    static int Phase(AI ai) { return int.Parse(Info(ai, "phase: ").Split('/')[0]) - 1; }

    static CharacterSettings Vampire(string name)
    {
        // Null entries in the array are skipped, and a name with no match gives null.
        return Array.Find(SettingsObject.GetCampaignSettings.VAMPIRES, v => v != null && v.name == name);
    }

    // One frame; the vampire whose build the AI started in it (paid for), else null.
    static CharacterSettings FrameBuild(AI ai)
    {
        // A build counts only if there was no "build: " line before the frame and there is one
        // after it; the first word of that line is the vampire's name.
        bool building = Info(ai, "build: ") != null;
        Wait(HostSetup.Step);
        string build = Info(ai, "build: ");
        return !building && build != null ? Vampire(build.Split(' ')[0]) : null;
    }

    [Fact]
    public void J12_with_no_player_input_the_ai_builds_the_vampires_its_phase_allows_paid_from_its_mana()
    {
        LevelManager lm = StartLevel(1);
        UnityEngine.Random.InitState(12);
        AI ai = lm.artificial_intelligence;
        int[] masks = SettingsObject.GetCampaignSettings.Get<int[]>("ai_phase_level_1_vampire");
        float income = SettingsObject.GetCampaignSettings.Get<float[]>("vamp_mana_increase_per_sec")[0];
        List<string> built = new List<string>();
        List<CharacterController> spawned = new List<CharacterController>();
        List<float> spawn_x = new List<float>();
        HashSet<CharacterController> seen = new HashSet<CharacterController>(LevelManager.list_vampires);
        // Steps 990 frames, checking the mana and phase rules on each frame in which a build
        // starts.
        for (int f = 0; f < 33 * 30; f++)
        {
            float mana = ai.Mana;
            CharacterSettings v = FrameBuild(ai);
            foreach (CharacterController c in LevelManager.list_vampires)
                if (seen.Add(c)) { spawned.Add(c); spawn_x.Add(c.transform.position.x); }
            if (v == null) continue;
            // The phase's mask must have the vampire's index bit set; for example, index 2 needs
            // bit value 4.
            Assert.True((masks[Phase(ai)] & (1 << v.index)) != 0, v.name + " in phase " + Phase(ai));
            // Mana after the frame must be the mana before it, minus the price, plus one step of
            // income, to two decimal places.
            Assert.Equal(mana - v.mana_price + income * HostSetup.Step, ai.Mana, 2);
            built.Add(v.name);
        }
        Assert.Contains("VC1_Claws", built);      // phases 1-2
        Assert.Contains("VC1_Magician", built);   // phases 3-4
        Assert.InRange(spawned.Count, built.Count - 1, built.Count);   // the last may still be building
        // Vampires must appear in the same order as their builds started.
        for (int i = 0; i < spawned.Count; i++) Assert.Equal(built[i], spawned[i].Settings.name);
        Wait(1f);
        for (int i = 0; i < spawned.Count; i++)
            if (spawned[i] != null) Assert.True(spawned[i].transform.position.x < spawn_x[i] - 1f, spawned[i].name + " walks at the bears");
    }

    [Fact]
    public void The_phase_changes_after_its_time_and_the_last_phase_stays()
    {
        LevelManager lm = StartLevel(1);
        AI ai = lm.artificial_intelligence;
        float[] times = SettingsObject.GetCampaignSettings.Get<float[]>("ai_phase_level_1_time_sec");
        int phase = Phase(ai);
        float changed = -1f;
        // Stops at phase index 3, or after 1200 frames.
        for (int f = 0; f < 40 * 30 && Phase(ai) < 3; f++)
        {
            Wait(HostSetup.Step);
            if (Phase(ai) == phase) continue;
            Assert.Equal(phase + 1, Phase(ai));
            // The first change is not timed because the start of that phase is not recorded; each
            // later gap must match the time set for the phase that just ended, to one decimal.
            if (changed >= 0f) Assert.Equal(times[phase], Time.timeSinceLevelLoad - changed, 1);
            phase = Phase(ai);
            changed = Time.timeSinceLevelLoad;
        }
        Assert.Equal(3, Phase(ai));
        // a saved state at the end of the last phase
        byte[] state = ai.State(null);
        Tools.set(ref state, 2, 8);
        Tools.set(ref state, 3, times[8] - 0.5f);
        // After the edited state is loaded and two seconds pass, the phase must read 8, so the
        // last phase does not advance.
        ai.State(state);
        Wait(2f);
        Assert.Equal(8, Phase(ai));
    }

    [Fact]
    public void Without_mana_for_an_allowed_vampire_the_ai_waits_for_its_income()
    {
        LevelManager lm = StartLevel(1);
        AI ai = lm.artificial_intelligence;
        while (Info(ai, "wait player: ") != null || Info(ai, "build: ") != null) Wait(HostSetup.Step);
        Assert.Equal(0, Phase(ai));   // phase 1 allows only Claws (100)
        // For example, with 40 mana this assigns 59.7, and adding it gives 99.7.
        ai.Mana = 99.7f - ai.Mana;   // the setter adds, as the vampires spend
        Assert.Equal(99.7f, ai.Mana, 3);
        CharacterSettings v = null;
        int frames = 0;
        while (v == null && frames++ < 60)
        {
            float mana = ai.Mana;
            v = FrameBuild(ai);
            // While mana is below Claws' price of 100, no build may start.
            if (v == null) Assert.True(mana < 100f, "no build with " + mana);
        }
        Assert.Equal("VC1_Claws", v.name);
        Assert.InRange(frames, 25, 35);   // 0.3 mana a second: 1 s
    }

    [Fact]
    public void Campaign_2_keeps_at_most_the_levels_vampire_planes()
    {
        LevelManager lm = StartLevel(11);   // phase 1 allows Assault and Plane; two planes at most
        UnityEngine.Random.InitState(11);
        AI ai = lm.artificial_intelligence;
        int limit = SettingsObject.GetCampaignSettings.Get<int[]>("vampire_level_planes_limitation")[0];
        Assert.Equal(2, limit);
        while (Info(ai, "build: ") != null) Wait(HostSetup.Step);
        while (VampireC2Plane.characters.Count < limit) lm.SpawnVampire("VC2_Plane", false);   // as if the AI had built them
        int assaults_at_limit = 0;
        // Runs only while phase index 0 lasts, up to 450 frames.
        for (int f = 0; f < 15 * 30 && Phase(ai) == 0; f++)
        {
            int planes = VampireC2Plane.characters.Count;
            CharacterSettings v = FrameBuild(ai);
            Assert.InRange(VampireC2Plane.characters.Count, 0, limit);
            if (v == null) continue;
            // A plane may start only if the count before the frame was below the limit.
            Assert.True(v.name != "VC2_Plane" || planes < limit, "a plane over the limit");
            if (planes == limit) assaults_at_limit++;
        }
        // At least three builds must start while at the limit, so the AI picks another vampire
        // instead of stalling.
        Assert.True(assaults_at_limit >= 3, "built at the limit: " + assaults_at_limit);
    }

    [Fact]
    public void The_ai_buys_no_bat_step_at_the_start_and_the_bat_buys_its_own_with_the_ai_gold()
    {
        VampireC1Bat.UpgradeState(new byte[8]);   // a new process: no Bat step bought yet
        LevelManager lm = null;
        string log = Log(() => lm = StartLevel(4));
        Assert.DoesNotContain("AI UPGRADE: VampireBat", log);   // its Awake sets the step from the level
        AI ai = lm.artificial_intelligence;
        AI.enable = false;
        int gold = ai.gold;
        log = Log(() => Wait(8f));   // the Bat buys from its Update every 10 s (level 4 opens one more step)
        Assert.Contains("AI UPGRADE: VampireBat", log);
        // Gold must fall by exactly one Bat detection-distance upgrade price.
        Assert.Equal(gold - VampireC1Bat.settings.Get<int>("upgrade_detection_distance_gold"), ai.gold);
    }

    [Fact]
    public void The_ai_gold_buys_upgrades_and_grows_with_bear_kills_a_crossbow_teleport_takes_100_mana_and_the_ai_off_builds_nothing()
    {
        LevelManager lm = StartLevel(2);
        AI ai = lm.artificial_intelligence;
        // Start gold is read from entry 1 of the array, matching level 2.
        Assert.True(ai.gold < SettingsObject.GetCampaignSettings.Get<int[]>("vampire_start_gold")[1], "upgrades bought at the start");
        Assert.True(Tools.getI(VampireC1Claws.UpgradeState(null), 1) > 0, "the Claws keep their bought damage");
        AI.enable = false;   // the debug panel's switch, as the tutorial does
        int vampires = LevelManager.list_vampires.Count;
        Wait(5f);
        Assert.Equal(vampires, LevelManager.list_vampires.Count);
        float mana = ai.Mana;
        CharacterController box = lm.SpawnBear("BC1_Box", false).GetComponent<CharacterController>();
        lm.SpawnVampire("VC1_Claws", false);
        CharacterController crossbow = lm.SpawnVampire("VC1_Crossbow", false).GetComponent<CharacterController>();
        // Waits up to 600 frames for the crossbow to start teleporting.
        for (int f = 0; f < 20 * 30 && !crossbow.TELEPORTING; f++) Wait(HostSetup.Step);
        Assert.True(crossbow.TELEPORTING, "the crossbow jumps to the front vampire");
        Assert.Equal(mana - 100f, ai.Mana, 3);
        // Only the two vampires spawned by the test are added, so the disabled AI builds nothing.
        Assert.Equal(vampires + 2, LevelManager.list_vampires.Count);
        int gold = ai.gold;
        box.Hit(10000);   // a bear killed pays the AI a tenth of its price
        // Integer division, so a price of 250 pays 25 gold.
        Assert.Equal(gold + BearC1Box.settings.mana_price / 10, ai.gold);
    }
}
